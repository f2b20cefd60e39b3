/*
 * Three settable strings with no logic, each null until assigned.
 */
namespace JPK.Models.FA3
{
    public class ZamowienieCtrl
    {
        public string LiczbaZamowien { get; set; }
        public string WartoscZamowien { get; set; }
        public string Error { get; set; }
    }
}
