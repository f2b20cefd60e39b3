/*
 * Gathers four parallel groups, Pz, Wz, Rw and Mm, under MagModel, a subclass of Model. Each group
 * is a Wiersz list, a Wartosc list and one WartoscCtrl object, and its types come from the PZ, WZ,
 * RW and MM files of this namespace. The constructor builds all twelve list and control members so
 * none start null. Dispose calls Model's Dispose, then empties the eight lists and sets the four
 * control objects to null.
 */
using JPK.Models;
using System.Collections.Generic;

namespace JPK.Models.MAG
{
    public class MagModel : Model
    {
        public MagModel()
        {
            PzWiersz = new List<PzWierszItem>();
            PzWartosc = new List<PzWartoscItem>();
            PzWartoscCtrl = new PzWartoscCtrl();

            WzWiersz = new List<WzWierszItem>();
            WzWartosc = new List<WzWartoscItem>();
            WzWartoscCtrl = new WzWartoscCtrl();

            RwWiersz = new List<RwWierszItem>();
            RwWartosc = new List<RwWartoscItem>();
            RwWartoscCtrl = new RwWartoscCtrl();

            MmWiersz = new List<MmWierszItem>();
            MmWartosc = new List<MmWartoscItem>();
            MmWartoscCtrl = new MmWartoscCtrl();
        }
        #region Properties

        public List<PzWierszItem> PzWiersz { get; set; }
        public List<PzWartoscItem> PzWartosc { get; set; }
        public PzWartoscCtrl PzWartoscCtrl { get; set; }

        public List<WzWierszItem> WzWiersz { get; set; }
        public List<WzWartoscItem> WzWartosc { get; set; }
        public WzWartoscCtrl WzWartoscCtrl { get; set; }


        public List<RwWierszItem> RwWiersz { get; set; }
        public List<RwWartoscItem> RwWartosc { get; set; }
        public RwWartoscCtrl RwWartoscCtrl { get; set; }

        public List<MmWierszItem> MmWiersz { get; set; }
        public List<MmWartoscItem> MmWartosc { get; set; }
        public MmWartoscCtrl MmWartoscCtrl { get; set; }
        /// <summary>
        /// Magazyn is neither set by the constructor nor reset by Dispose, so it starts null and
        /// keeps its value after disposal.
        /// </summary>
        public string Magazyn { get; set; }


        #endregion Properties

        /// <summary>
        /// The lists are emptied in place, so outside references to them see the change. After this
        /// the four WartoscCtrl properties are null and must be checked before use. A list set to
        /// null through its public setter would make its Clear call throw.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            PzWiersz.Clear();
            PzWartosc.Clear();
            PzWartoscCtrl = null;

            WzWiersz.Clear();
            WzWartosc.Clear();
            WzWartoscCtrl = null;

            RwWiersz.Clear();
            RwWartosc.Clear();
            RwWartoscCtrl = null;

            MmWiersz.Clear();
            MmWartosc.Clear();
            MmWartoscCtrl = null;
        }
    }
}
