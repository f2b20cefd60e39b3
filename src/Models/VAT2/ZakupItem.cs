/*
 * Declares ZakupCtrl and ZakupItem, the string-only types behind the ZakupCtrl field and the Zakup
 * list of VatModel in JPK.Models.VAT2.
 */
namespace JPK.Models.VAT2
{
    public class ZakupCtrl
    {
        public string LiczbaWierszyZakupow { get; set; }
        public string PodatekNaliczony { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Holds Dostawcy and DowodZakupu fields with K_43 to K_50, where the VAT ZakupItem holds K_42
    /// to K_48 with Wystawcy fields. The VAT3 ZakupItem has the same fields as this one.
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
        public string K_50 { get; set; }

        public string Error { get; set; }
    }
}
