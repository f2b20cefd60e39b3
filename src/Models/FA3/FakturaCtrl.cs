/*
 * Three settable strings with no logic, each null until assigned.
 */
namespace JPK.Models.FA3
{
    public class FakturaCtrl
    {
        public string LiczbaFaktur { get; set; }
        public string WartoscFaktur { get; set; }
        public string Error { get; set; }
    }
}
