/*
 * Three settable strings with no logic, each null until assigned.
 */
namespace JPK.Models.V7M
{
    public class ZakupCtrl
    {
        public string LiczbaWierszyZakupow { get; set; }
        public string PodatekNaliczony { get; set; }
        public string Error { get; set; }
    }
}
