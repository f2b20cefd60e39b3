/*
 * Three settable strings with no logic; a separate type from the same-named classes in other
 * namespaces.
 */
namespace JPK.Models.V7K
{
    public class SprzedazCtrl
    {
        public string LiczbaWierszySprzedazy { get; set; }
        public string PodatekNalezny { get; set; }
        public string Error { get; set; }
    }
}
