/*
 * Debug VAT model built the same way as the VAT2 one: VatModel creates a sales section and a
 * purchase section, each a control object and a row list, and clears them in Dispose. The row
 * types match VAT2 except that ZakupItem adds K_49_NETTO between K_49 and K_50.
 */
using System;
using JPK.Helpers;
using System.Collections.Generic;

namespace JPK.Models.Debug.VAT3
{

    public class VatModel : Model, IDisposable
    {
        public SprzedazCtrl SprzedazCtrl;
        public List<SprzedazItem> Sprzedaz;
        public ZakupCtrl ZakupCtrl;
        public List<ZakupItem> Zakup;

        /// <summary>
        /// Sections are allocated before LoadFinished is cleared, so a fresh model is empty but
        /// never has null sections.
        /// </summary>
        public VatModel()
        {
            SprzedazCtrl = new SprzedazCtrl();
            Sprzedaz = new List<SprzedazItem>();
            ZakupCtrl = new ZakupCtrl();
            Zakup = new List<ZakupItem>();

            //LOAD DATA STATUS
            LoadFinished = false;
        }

        /// <summary>
        /// Base cleanup comes first. Afterwards SprzedazCtrl and ZakupCtrl are null while Sprzedaz
        /// and Zakup are empty lists, so code reading a disposed model gets NullReferenceException
        /// only on the control blocks.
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

    public class SprzedazCtrl
    {
        public string LiczbaWierszySprzedazy { get; set; }
        public string PodatekNalezny { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Every field is a string, including the thirty K_ columns and KodPodatku, so blank and
    /// malformed values pass through unchanged.
    /// </summary>
    public class SprzedazItem
    {
        public string LpSprzedazy { get; set; }
        public string NrKontrahenta { get; set; }
        public string NazwaKontrahenta { get; set; }
        public string AdresKontrahenta { get; set; }
        public string DowodSprzedazy { get; set; }
        public string DataWystawienia { get; set; }
        public string DataSprzedazy { get; set; }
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

    /// <summary>
    /// KodPodatku is typed object while the rest are strings, so assigning a number or other object
    /// compiles, and a reader has to cast or format it.
    /// </summary>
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
        /// <summary>
        /// K_49_NETTO is a separate string property, filled and read independently of K_49.
        /// </summary>
        public string K_49_NETTO { get; set; }
        public string K_50 { get; set; }
        public string Error { get; set; }
        public object KodPodatku { get; set; }
    }
}
