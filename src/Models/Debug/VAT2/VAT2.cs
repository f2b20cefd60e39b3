/*
 * Debug VAT model in which VatModel holds a sales section and a purchase section, each a control
 * object plus a list of row items created in the constructor. SprzedazItem carries contractor and
 * document fields plus columns K_10 to K_39, and ZakupItem carries supplier fields plus K_43 to
 * K_50. Dispose empties the lists and drops the control objects, and the constructor marks the
 * load as unfinished.
 */
using System;
using JPK.Helpers;
using System.Collections.Generic;

namespace JPK.Models.Debug.VAT2
{

    public class VatModel : Model, IDisposable
    {
        public SprzedazCtrl SprzedazCtrl;
        public List<SprzedazItem> Sprzedaz;
        public ZakupCtrl ZakupCtrl;
        public List<ZakupItem> Zakup;

        public VatModel()
        {
            // All four sections exist before any data arrives, so code filling the model can add
            // rows and set control values without null checks.
            SprzedazCtrl = new SprzedazCtrl();
            Sprzedaz = new List<SprzedazItem>();
            ZakupCtrl = new ZakupCtrl();
            Zakup = new List<ZakupItem>();

            //LOAD DATA STATUS
            LoadFinished = false;
        }

        /// <summary>
        /// After this returns, Sprzedaz.Count and Zakup.Count are 0 but SprzedazCtrl and ZakupCtrl
        /// are null. Because the list fields are public, a null assigned to either makes Clear
        /// throw NullReferenceException.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            Naglowek = null;
            Podmiot = null;

            SprzedazCtrl = null;
            ZakupCtrl = null;

            Sprzedaz.Clear();
            Zakup.Clear();
        }
    }

    /// <summary>
    /// Control block for the sales list; the count and tax total are strings, so they must be
    /// converted before any arithmetic.
    /// </summary>
    public class SprzedazCtrl
    {

        public string LiczbaWierszySprzedazy { get; set; }
        public string PodatekNalezny { get; set; }
        public string Error { get; set; }
    }

    public class SprzedazItem
    {
        public string LpSprzedazy { get; set; }
        public string NrKontrahenta { get; set; }
        public string NazwaKontrahenta { get; set; }
        public string AdresKontrahenta { get; set; }
        public string DowodSprzedazy { get; set; }
        public string DataWystawienia { get; set; }
        public string DataSprzedazy { get; set; }
        /// <summary>
        /// Thirty K_ columns, K_10 through K_39, all strings.
        /// </summary>
        public string K_10 { get; set; }
        public string K_11 { get; set; }
        public string K_12 { get; set; }
        public string K_13 { get; set; }
        public string K_14 { get; set; }
        public string K_15 { get; set; }
        public string K_16 { get; set; }
        public string K_17 { get; set; }
        public string K_18 { get; set; }
        public string K_19 { get; set; }
        public string K_20 { get; set; }
        public string K_21 { get; set; }
        public string K_22 { get; set; }
        public string K_23 { get; set; }
        public string K_24 { get; set; }
        public string K_25 { get; set; }
        public string K_26 { get; set; }
        public string K_27 { get; set; }
        public string K_28 { get; set; }
        public string K_29 { get; set; }
        public string K_30 { get; set; }
        public string K_31 { get; set; }
        public string K_32 { get; set; }
        public string K_33 { get; set; }
        public string K_34 { get; set; }
        public string K_35 { get; set; }
        public string K_36 { get; set; }
        public string K_37 { get; set; }
        public string K_38 { get; set; }
        public string K_39 { get; set; }
        public string Error { get; set; }
        public string KodPodatku { get; set; }
    }

    public class ZakupCtrl
    {
        public string LiczbaWierszyZakupow { get; set; }
        public string PodatekNaliczony { get; set; }
        public string Error { get; set; }
    }

    public class ZakupItem
    {
        public string LpZakupu { get; set; }
        public string NrDostawcy { get; set; }
        public string NazwaDostawcy { get; set; }
        public string AdresDostawcy { get; set; }
        public string DowodZakupu { get; set; }
        public string DataZakupu { get; set; }
        public string DataWplywu { get; set; }
        public string K_43 { get; set; }
        public string K_44 { get; set; }
        public string K_45 { get; set; }
        public string K_46 { get; set; }
        public string K_47 { get; set; }
        public string K_48 { get; set; }
        public string K_49 { get; set; }
        public string K_50 { get; set; }
        public string Error { get; set; }
        /// <summary>
        /// Unlike every other field in this file, KodPodatku is typed object, so any value can be
        /// stored, and a reader must cast it or call ToString.
        /// </summary>
        public object KodPodatku { get; set; }
    }
}
