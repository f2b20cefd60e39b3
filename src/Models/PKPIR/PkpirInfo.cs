/*
 * A single record of four positional strings, P_1 to P_4, plus an error text.
 */
namespace JPK.Models.PKPIR
{
    public class PkpirInfo
    {
        public string P_1 { get; set; }
        public string P_2 { get; set; }
        public string P_3 { get; set; }
        public string P_4 { get; set; }
        public string Error { get; set; }
    }
}
