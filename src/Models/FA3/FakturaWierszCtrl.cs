/*
 * Three settable strings with no logic, each null until assigned.
 */
namespace JPK.Models.FA3
{
    public class FakturaWierszCtrl
    {
        public string LiczbaWierszyFaktur { get; set; }
        public string WartoscWierszyFaktur { get; set; }
        public string Error { get; set; }
    }
}
