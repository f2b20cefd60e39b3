/*
 * A flat row record in which every value, dates and amounts included, is held as a string, so
 * nothing here parses, rounds or validates. Any conversion belongs to the code that fills or reads
 * it, and null (the default) and an empty string stay distinct.
 */
namespace JPK.Models.Debug.VAT
{
    public class SprzedazItem
    {
        public string AdresNabywcy { get; set; }
        public string DataWystawienia { get; set; }
        public string LpSprzedazy { get; set; }
        public string NazwaNabywcy { get; set; }
        public string NrDokumentu { get; set; }
        public string KodPodatku { get; set; }
        /// <summary>
        /// K_10 to K_38 is an unbroken run of 29 strings, two more than the V7K and V7M row types,
        /// which stop at K_36 and add GTU_ and other named strings this type lacks.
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
        public string K_37 { get; set; }
        public string K_38 { get; set; }
        /// <summary>
        /// DataSprzedazy is declared after the K_ run, away from DataWystawienia; lookups by name
        /// are unaffected, but anything following declaration order meets it last but one.
        /// </summary>
        public string DataSprzedazy { get; set; }
        /// <summary>
        /// Error is an ordinary settable string like the rest; nothing in this class sets or reads
        /// it.
        /// </summary>
        public string Error { get; set; }
    }
}
