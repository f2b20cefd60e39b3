/*
 * Declares ZakupCtrl and ZakupItem, the string-only types that VatModel in this namespace uses for
 * its ZakupCtrl field and its Zakup list.
 */
namespace JPK.Models.VAT
{
    public class ZakupCtrl
    {
        public string LiczbaWierszyZakupow { get; set; }
        public string PodatekNaliczony { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Values here run from K_42 to K_48 with NrIdWystawcy, NazwaWystawcy and NrFaktury. The VAT2
    /// and VAT3 ZakupItem classes hold K_43 to K_50 with Dostawcy fields instead.
    /// </summary>
    public class ZakupItem
    {
        public string AdresWystawcy { get; set; }
        public string DataWplywuFaktury { get; set; }
        public string K_42 { get; set; }
        public string K_43 { get; set; }
        public string K_44 { get; set; }
        public string K_45 { get; set; }
        public string K_46 { get; set; }
        public string K_47 { get; set; }
        public string K_48 { get; set; }
        public string LpZakupu { get; set; }
        public string NazwaWystawcy { get; set; }
        public string NrFaktury { get; set; }
        public string NrIdWystawcy { get; set; }
        public string Error { get; set; }
    }
}
