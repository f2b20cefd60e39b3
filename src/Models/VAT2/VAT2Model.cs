/*
 * Declares SprzedazCtrl, SprzedazItem and VatModel in JPK.Models.VAT2, with the same class names
 * as VAT and VAT3, so the namespace imported decides which set a file gets. VatModel joins a
 * Sprzedaz list and a SprzedazCtrl with a Zakup list and a ZakupCtrl taken from ZakupItem.cs in
 * this namespace. The constructor fills all four and sets the inherited LoadFinished to false.
 * Dispose runs Model's Dispose before nulling Naglowek, Podmiot and both control objects and
 * emptying both lists. The member lists here match VAT3 field for field.
 */
using JPK.Models;
using System.Collections.Generic;

namespace JPK.Models.VAT2
{
    public class SprzedazCtrl
    {
        public string LiczbaWierszySprzedazy { get; set; }
        public string PodatekNalezny { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Compared with the VAT SprzedazItem, this class names its partner and document through
    /// NrKontrahenta, NazwaKontrahenta, AdresKontrahenta and DowodSprzedazy, and it adds K_39.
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
    }
    public class VatModel : Model
    {
        /// <summary>
        /// These are public fields rather than properties, so code that looks only at properties
        /// through reflection skips them, and a caller can replace them with null.
        /// </summary>
        public SprzedazCtrl SprzedazCtrl;
        public List<SprzedazItem> Sprzedaz;
        public ZakupCtrl ZakupCtrl;
        public List<ZakupItem> Zakup;
        public VatModel()
        {
            SprzedazCtrl = new SprzedazCtrl();
            Sprzedaz = new List<SprzedazItem>();
            ZakupCtrl = new ZakupCtrl();
            Zakup = new List<ZakupItem>();
            LoadFinished = false;
        }

        /// <summary>
        /// Model's Dispose runs while Naglowek and Podmiot are still set. Afterwards both control
        /// fields are null but Sprzedaz and Zakup remain empty list objects, and Clear empties the
        /// same lists that any outside reference points to.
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
}
