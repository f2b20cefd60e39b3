/*
 * A row of positional string columns K_1 to K_17, where position 16 is split into K_16A and K_16B,
 * followed by an error text; all values stay strings.
 */
namespace JPK.Models.PKPIR
{
    public class PkpirWiersz
    {
        public string K_1 { get; set; }
        public string K_2 { get; set; }
        public string K_3 { get; set; }
        public string K_4 { get; set; }
        public string K_5 { get; set; }
        public string K_6 { get; set; }
        public string K_7 { get; set; }
        public string K_8 { get; set; }
        public string K_9 { get; set; }
        public string K_10 { get; set; }
        public string K_11 { get; set; }
        public string K_12 { get; set; }
        public string K_13 { get; set; }
        public string K_14 { get; set; }
        public string K_15 { get; set; }
        /// <summary>
        /// There is no K_16 property, so name-based mapping for that column must target K_16A or
        /// K_16B.
        /// </summary>
        public string K_16A { get; set; }
        public string K_16B { get; set; }
        public string K_17 { get; set; }
        public string Error { get; set; }
    }
}
