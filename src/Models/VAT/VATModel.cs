/*
 * Declares SprzedazCtrl, SprzedazItem and VatModel in JPK.Models.VAT. VatModel pairs a Sprzedaz
 * list and a SprzedazCtrl with a Zakup list and a ZakupCtrl, whose types come from ZakupItem.cs in
 * the same namespace. The constructor builds all four and sets the inherited LoadFinished to
 * false. Dispose calls Model's Dispose, then nulls the inherited Naglowek and Podmiot and both
 * control objects, and empties both lists. VAT2 and VAT3 declare classes with the same names, so a
 * file that imports two of these namespaces must qualify them.
 */
using JPK.Models;
using System.Collections.Generic;

namespace JPK.Models.VAT
{
    public class SprzedazCtrl
    {
        public string LiczbaWierszySprzedazy { get; set; }
        public string PodatekNalezny { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Holds NrDokumentu, NazwaNabywcy and AdresNabywcy with K_10 to K_38, all as strings. The VAT2
    /// and VAT3 SprzedazItem classes use Kontrahenta and DowodSprzedazy fields instead and add
    /// K_39.
    /// </summary>
    public class SprzedazItem
    {
        public string AdresNabywcy { get; set; }
        public string DataWystawienia { get; set; }
        public string LpSprzedazy { get; set; }
        public string NazwaNabywcy { get; set; }
        public string NrDokumentu { get; set; }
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
        public string DataSprzedazy { get; set; }
        public string Error { get; set; }
    }
    public class VatModel : Model
    {
        /// <summary>
        /// These four members are public fields, not properties as in the other models, so code
        /// that reflects over properties alone does not see them.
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
        /// Naglowek and Podmiot are set to null only after Model's Dispose has run. SprzedazCtrl
        /// and ZakupCtrl become null while the lists stay as empty objects, so callers must check
        /// the control fields before reading them after disposal. Unlike FaModel, KrModel and
        /// MagModel, this model also nulls Naglowek and Podmiot.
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
