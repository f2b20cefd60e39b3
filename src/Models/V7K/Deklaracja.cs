/*
 * A flat record of sixty numbered strings, P_10 to P_69, plus P_ORDZU, Error and Pouczenia, with
 * no logic. Nothing here parses amounts, checks that numbered values agree, or derives one from
 * another. V7KModel creates one in its constructor, so the record exists before loading.
 */
namespace JPK.Models.V7K
{
    public class Deklaracja
    {
        /// <summary>
        /// The numbered run is unbroken from P_10 to P_69, sixty properties in all. Every value,
        /// amounts included, is a string, so a caller must parse before doing arithmetic and decide
        /// how to treat null or blank.
        /// </summary>
        public string P_10 { get; set; }
        public string P_11 { get; set; }
        public string P_12 { get; set; }
        public string P_13 { get; set; }
        public string P_14 { get; set; }
        public string P_15 { get; set; }
        public string P_16 { get; set; }
        public string P_17 { get; set; }
        public string P_18 { get; set; }
        public string P_19 { get; set; }
        public string P_20 { get; set; }
        public string P_21 { get; set; }
        public string P_22 { get; set; }
        public string P_23 { get; set; }
        public string P_24 { get; set; }
        public string P_25 { get; set; }
        public string P_26 { get; set; }
        public string P_27 { get; set; }
        public string P_28 { get; set; }
        public string P_29 { get; set; }
        public string P_30 { get; set; }
        public string P_31 { get; set; }
        public string P_32 { get; set; }
        public string P_33 { get; set; }
        public string P_34 { get; set; }
        public string P_35 { get; set; }
        public string P_36 { get; set; }
        public string P_37 { get; set; }
        public string P_38 { get; set; }
        public string P_39 { get; set; }
        public string P_40 { get; set; }
        public string P_41 { get; set; }
        public string P_42 { get; set; }
        public string P_43 { get; set; }
        public string P_44 { get; set; }
        public string P_45 { get; set; }
        public string P_46 { get; set; }
        public string P_47 { get; set; }
        public string P_48 { get; set; }
        public string P_49 { get; set; }
        public string P_50 { get; set; }
        public string P_51 { get; set; }
        public string P_52 { get; set; }
        public string P_53 { get; set; }
        public string P_54 { get; set; }
        public string P_55 { get; set; }
        public string P_56 { get; set; }
        public string P_57 { get; set; }
        public string P_58 { get; set; }
        public string P_59 { get; set; }
        public string P_60 { get; set; }
        public string P_61 { get; set; }
        public string P_62 { get; set; }
        public string P_63 { get; set; }
        public string P_64 { get; set; }
        public string P_65 { get; set; }
        public string P_66 { get; set; }
        public string P_67 { get; set; }
        public string P_68 { get; set; }
        public string P_69 { get; set; }
        /// <summary>
        /// P_ORDZU follows the numbered run but is not numbered; it is a plain string like the
        /// rest.
        /// </summary>
        public string P_ORDZU { get; set; }
        public string Error { get; set; }
        /// <summary>
        /// Pouczenia is declared after Error; all three trailing properties are null until set.
        /// </summary>
        public string Pouczenia { get; set; }
    }
}
