/*
 * One flat record of 57 string properties with no logic, so every amount, date and code must be
 * parsed by whoever uses it. Several groups share a prefix: P_3A to P_3D, P_13_1 to P_13_7, P_14_1
 * to P_14_4 with W-suffixed twins, and the P_19, P_20, P_21 and P_22 letter variants. Each
 * property is independent; nothing derives one from another.
 */
namespace JPK.Models.FA3
{
    public class FakturaItem
    {
        public string NrFaKorygowanej { get; set; }
        public string OkresFaKorygowanej { get; set; }
        public string PrzyczynaKorekty { get; set; }
        public string P_1 { get; set; }
        /// <summary>
        /// P_106E_3 and P_106E_3A are separate strings; setting one leaves the other untouched.
        /// </summary>
        public string P_106E_2 { get; set; }
        public string P_106E_3 { get; set; }
        public string P_106E_3A { get; set; }
        /// <summary>
        /// The P_13_ group runs to seven entries while the P_14_ group stops at four.
        /// </summary>
        public string P_13_1 { get; set; }
        public string P_13_2 { get; set; }
        public string P_13_3 { get; set; }
        public string P_13_4 { get; set; }
        public string P_13_5 { get; set; }
        public string P_13_6 { get; set; }
        public string P_13_7 { get; set; }
        public string P_14_1 { get; set; }
        public string P_14_2 { get; set; }
        public string P_14_3 { get; set; }
        public string P_14_4 { get; set; }
        /// <summary>
        /// Each of P_14_1 to P_14_4 has a W-suffixed twin declared after the group; the pairs are
        /// independent strings and can disagree.
        /// </summary>
        public string P_14_1W { get; set; }
        public string P_14_2W { get; set; }
        public string P_14_3W { get; set; }
        public string P_14_4W { get; set; }
        public string P_15 { get; set; }
        public string P_16 { get; set; }
        public string P_17 { get; set; }
        public string P_18 { get; set; }
        public string P_19 { get; set; }
        public string P_19A { get; set; }
        public string P_19B { get; set; }
        public string P_19C { get; set; }
        public string P_20 { get; set; }
        public string P_20A { get; set; }
        public string P_20B { get; set; }
        public string P_21 { get; set; }
        public string P_21A { get; set; }
        public string P_21B { get; set; }
        public string P_22 { get; set; }
        /// <summary>
        /// P_21C is declared after P_22, out of numeric sequence; lookups by name are unaffected.
        /// </summary>
        public string P_21C { get; set; }
        public string P_22A { get; set; }
        public string P_22B { get; set; }
        public string P_22C { get; set; }
        public string P_23 { get; set; }
        public string P_2A { get; set; }
        public string P_3A { get; set; }
        public string P_3B { get; set; }
        public string P_3C { get; set; }
        public string P_3D { get; set; }
        public string P_4A { get; set; }
        public string P_4B { get; set; }
        public string P_5A { get; set; }
        public string P_5B { get; set; }
        public string P_6 { get; set; }
        public string RodzajFaktury { get; set; }
        public string Error { get; set; }
        /// <summary>
        /// P_18A, NrFaZaliczkowej and KodWaluty are declared after Error rather than beside
        /// similarly named members.
        /// </summary>
        public string P_18A { get; set; }
        public string NrFaZaliczkowej { get; set; }
        public string KodWaluty { get; set; }
    }
}
