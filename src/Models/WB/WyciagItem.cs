/*
 * Declares WyciagItem, a single row of string values plus an Error string. Nothing in it parses,
 * checks or totals those values.
 */
namespace JPK.Models.WB
{
    #region CORE
    public class WyciagItem
    {
        public string DataOperacji { get; set; }
        public string KwotaOperacji { get; set; }
        public string NazwaPodmiotu { get; set; }
        public string NumerWiersza { get; set; }
        public string OpisOperacji { get; set; }
        public string SaldoOperacji { get; set; }
        public string Error { get; set; }
    }
    #endregion
}
