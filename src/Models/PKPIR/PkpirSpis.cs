/*
 * A pair of strings, P_5A and P_5B, plus an error text.
 */
namespace JPK.Models.PKPIR
{
    public class PkpirSpis
    {
        public string P_5A { get; set; }
        public string P_5B { get; set; }
        public string Error { get; set; }
    }
}
