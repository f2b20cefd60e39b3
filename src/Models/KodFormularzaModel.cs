/*
 * Plain holder of five string properties; NaglowekModel creates two of them up front, for
 * KodFormularza and KodFormularzaDekl.
 */
namespace JPK.Models
{
    public class KodFormularzaModel
    {
        public string KodSystemowy { get; set; }
        public string Value { get; set; }
        public string WersjaSchemy { get; set; }

        public string KodPodatku { get; set; }
        public string RodzajZobowiazania { get; set; }
    }
}
