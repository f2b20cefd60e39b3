/*
 * Three settable strings with no logic, each null until assigned.
 */
namespace JPK.Models.EWP
{
    public class EwpCtrl
    {
        public string LiczbaWierszy { get; set; }
        public string SumaPrzychodow { get; set; }
        public string Error { get; set; }
    }
}
