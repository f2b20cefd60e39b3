/*
 * A flat row record of identifying strings, the K_40 to K_47 run and several trailing strings, all
 * held as text with no parsing or checks; V7KModel keeps these rows in its Zakup list.
 */
namespace JPK.Models.V7K
{
    public class ZakupItem
    {
        public string LpZakupu { get; set; }
        public string KodKrajuNadaniaTIN { get; set; }
        public string NrDostawcy { get; set; }
        public string NazwaDostawcy { get; set; }
        public string DowodZakupu { get; set; }
        public string DataZakupu { get; set; }
        public string DataWplywu { get; set; }

        /// <summary>
        /// K_40 to K_47 is eight strings; unlike the V7M row type there are no _Netto companions
        /// for K_46 and K_47.
        /// </summary>
        public string K_40 { get; set; }
        public string K_41 { get; set; }
        public string K_42 { get; set; }
        public string K_43 { get; set; }
        public string K_44 { get; set; }
        public string K_45 { get; set; }
        public string K_46 { get; set; }
        public string K_47 { get; set; }
        public string ZakupVATMarza { get; set; }
        public string Error { get; set; }
        /// <summary>
        /// DokumentZakupu, MPP and IMP come after Error; MPP also appears on the Sprzedaz row, with
        /// no link between the two.
        /// </summary>
        public string DokumentZakupu { get; set; }
        public string MPP { get; set; }
        public string IMP { get; set; }
    }
}
