/*
 * A row of twelve positional string columns, K_1 to K_12, plus an error text; no column is typed,
 * so null and an empty string are both possible and distinct.
 */
namespace JPK.Models.EWP
{
    public class EwpWiersz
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
        public string Error { get; set; }
    }
}
