/*
 * Three settable strings with no logic, each null until assigned.
 */
namespace JPK.Models.PKPIR
{
    public class PkpirCtrl
    {
        public string LiczbaWierszy { get; set; }
        public string SumaPrzychodow { get; set; }
        public string Error { get; set; }
    }
}
