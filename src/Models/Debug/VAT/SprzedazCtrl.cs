/*
 * Three settable strings with no logic; this class name also exists in two other namespaces.
 */
namespace JPK.Models.Debug.VAT
{
    public class SprzedazCtrl
    {
        public string LiczbaWierszySprzedazy { get; set; }
        public string PodatekNalezny { get; set; }
        public string Error { get; set; }
    }
}
