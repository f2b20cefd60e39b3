/*
 * A flat row record in four blocks: identifying strings, GTU_01 to GTU_13, thirteen further named
 * strings from SW to MPP, and the K_10 to K_36 run, ending with SprzedazVAT_Marza and Error. All
 * are strings, so both a flag's presence and an amount's value depend on the text the filler
 * writes. V7KModel keeps these rows in its Sprzedaz list.
 */
namespace JPK.Models.V7K
{
    public class SprzedazItem
    {
        /// <summary>
        /// LpSprzedazy and the dates are strings, so sorting them as text puts "10" before "9" and
        /// matches date order only for zero-padded, year-first text.
        /// </summary>
        public string LpSprzedazy { get; set; }
        public string KodKrajuNadaniaTin { get; set; }
        public string NrKontrahenta { get; set; }
        public string NazwaKontrahenta { get; set; }
        public string DowodSprzedazy { get; set; }
        public string DataWystawienia { get; set; }
        public string DataSprzedazy { get; set; }
        public string TypDokumentu { get; set; }

        /// <summary>
        /// GTU_01 to GTU_13 are thirteen independent strings with no shared collection, so code
        /// that inspects them all must name each one.
        /// </summary>
        public string GTU_01 { get; set; }
        public string GTU_02 { get; set; }
        public string GTU_03 { get; set; }
        public string GTU_04 { get; set; }
        public string GTU_05 { get; set; }
        public string GTU_06 { get; set; }
        public string GTU_07 { get; set; }
        public string GTU_08 { get; set; }
        public string GTU_09 { get; set; }
        public string GTU_10 { get; set; }
        public string GTU_11 { get; set; }
        public string GTU_12 { get; set; }
        public string GTU_13 { get; set; }

        /// <summary>
        /// SW through MPP are thirteen more independent strings; none depends on another in code.
        /// </summary>
        public string SW { get; set; }
        public string EE { get; set; }
        public string TP { get; set; }
        public string TT_WNT { get; set; }
        public string TT_D { get; set; }
        public string MR_T { get; set; }
        public string MR_UZ { get; set; }
        public string I_42 { get; set; }
        public string I_63 { get; set; }
        public string B_SPV { get; set; }
        public string B_SPV_Dostawa { get; set; }
        public string B_MPV_Prowizja { get; set; }
        public string MPP { get; set; }

        /// <summary>
        /// KorektaPodstawyOpodatkowania is a single string between the two blocks; the class ties
        /// it to no K_ value.
        /// </summary>
        public string KorektaPodstawyOpodatkowania { get; set; }

        /// <summary>
        /// K_10 to K_36 is an unbroken run of 27 strings, two fewer than the Debug.VAT row type,
        /// which continues to K_38.
        /// </summary>
        public string K_10 { get; set; }
        public string K_11 { get; set; }
        public string K_12 { get; set; }
        public string K_13 { get; set; }
        public string K_14 { get; set; }
        public string K_15 { get; set; }
        public string K_16 { get; set; }
        public string K_17 { get; set; }
        public string K_18 { get; set; }
        public string K_19 { get; set; }
        public string K_20 { get; set; }
        public string K_21 { get; set; }
        public string K_22 { get; set; }
        public string K_23 { get; set; }
        public string K_24 { get; set; }
        public string K_25 { get; set; }
        public string K_26 { get; set; }
        public string K_27 { get; set; }
        public string K_28 { get; set; }
        public string K_29 { get; set; }
        public string K_30 { get; set; }
        public string K_31 { get; set; }
        public string K_32 { get; set; }
        public string K_33 { get; set; }
        public string K_34 { get; set; }
        public string K_35 { get; set; }
        public string K_36 { get; set; }
        /// <summary>
        /// SprzedazVAT_Marza sits outside the K_ run and is a plain string.
        /// </summary>
        public string SprzedazVAT_Marza { get; set; }
        public string Error { get; set; }
    }
}
