/*
 * A line record of ten P_ strings plus an error text; none of these P_ names also occurs on
 * FakturaItem.
 */
namespace JPK.Models.FA3
{
    public class FakturaWierszItem
    {
        public string P_10 { get; set; }
        public string P_11 { get; set; }
        /// <summary>
        /// P_11 and P_11A are separate strings; nothing computes one from the other.
        /// </summary>
        public string P_11A { get; set; }
        public string P_12 { get; set; }
        public string P_2B { get; set; }
        public string P_7 { get; set; }
        public string P_8A { get; set; }
        public string P_8B { get; set; }
        public string P_9A { get; set; }
        public string P_9B { get; set; }
        public string Error { get; set; }
    }
}
