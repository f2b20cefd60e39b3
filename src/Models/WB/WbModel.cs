/*
 * Extends Model with string-typed account and balance values, a control record and a list of
 * items; the constructor creates both the record and the list, so neither is null on a new
 * instance.
 */
using System;
using System.Collections.Generic;

namespace JPK.Models.WB
{
    public class WbModel : Model, IDisposable
    {

        public WbModel()
        {
            WyciagCtrl = new WyciagCtrl();
            Wyciag = new List<WyciagItem>();

        }
        public string NumerRachunku { get; set; }
        public string SaldoPoczatkowe { get; set; }
        public string SaldoKoncowe { get; set; }
        /// <summary>
        /// Public fields rather than properties, unlike the other members of the model.
        /// </summary>
        public WyciagCtrl WyciagCtrl;
        public List<WyciagItem> Wyciag;

        public override void Dispose()
        {
            // Runs first, so Naglowek and Podmiot are dropped before this class clears its own
            // data.
            base.Dispose();
            NumerRachunku = null;
            SaldoPoczatkowe = null;
            SaldoKoncowe = null;
            WyciagCtrl = null;
            // The list is cleared rather than nulled, so after Dispose Wyciag is an empty list
            // while WyciagCtrl is null.
            Wyciag.Clear();
        }


    }

    /// <summary>
    /// Row count and totals stored as strings, with an Error text of their own.
    /// </summary>
    public class WyciagCtrl
    {
        public string LiczbaWierszy { get; set; }
        public string SumaObciazen { get; set; }
        public string SumaUznan { get; set; }
        public string Error { get; set; }

    }
}
