/*
 * Extends Model with three list and Ctrl pairs: Faktura, FakturaWiersz and Zamowienie. The
 * constructor creates all six, so each starts non-null, and Dispose empties the three lists and
 * drops the three Ctrl objects. Nothing here checks that a Ctrl agrees with its list.
 */
using System.Collections.Generic;

namespace JPK.Models.FA3
{
    public class FaModel : Model
    {
        public FaModel()
        {
            Faktura = new List<FakturaItem>();
            FakturaCtrl = new FakturaCtrl();
            FakturaWiersz = new List<FakturaWierszItem>();
            FakturaWierszCtrl = new FakturaWierszCtrl();
            Zamowienie = new List<ZamowienieItem>();
            ZamowienieCtrl = new ZamowienieCtrl();
        }

        /// <summary>
        /// Auto-properties, so callers may swap in a new list; Dispose clears whichever list is
        /// current at that moment.
        /// </summary>
        public List<FakturaItem> Faktura { get; set; }
        public List<FakturaWierszItem> FakturaWiersz { get; set; }
        public FakturaCtrl FakturaCtrl { get; set; }
        public FakturaWierszCtrl FakturaWierszCtrl { get; set; }
        public List<ZamowienieItem> Zamowienie { get; set; }
        public ZamowienieCtrl ZamowienieCtrl { get; set; }

        /// <summary>
        /// Clear empties each list in place rather than replacing it; the Ctrl properties become
        /// null, so reading FakturaCtrl.LiczbaFaktur afterwards throws NullReferenceException.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Faktura.Clear();
            FakturaCtrl = null;
            FakturaWiersz.Clear();
            FakturaWierszCtrl = null;
            Zamowienie.Clear();
            ZamowienieCtrl = null;
        }
    }
}
