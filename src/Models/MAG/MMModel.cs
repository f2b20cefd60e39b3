/*
 * Declares the three string-only types that MagModel keeps for its Mm group: MmWartoscCtrl as its
 * one control object, MmWartoscItem rows in MmWartosc and MmWierszItem rows in MmWiersz.
 */
namespace JPK.Models.MAG
{
    #region MM
    public class MmWartoscCtrl
    {
        public string LiczbaMM { get; set; }
        public string SumaMM { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// It has the same shape as RwWartoscItem, with SkadMM and DokadMM fields in place of a partner
    /// name.
    /// </summary>
    public class MmWartoscItem
    {
        public string DataMM { get; set; }
        public string DataWydaniaMM { get; set; }
        public string DokadMM { get; set; }
        public string NumerMM { get; set; }
        public string SkadMM { get; set; }
        public string WartoscMM { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// CenaJednMM, IloscWydanaMM and WartoscPozycjiMM are three separate strings. Nothing here
    /// computes one from the others, so a caller must keep them consistent.
    /// </summary>
    public class MmWierszItem
    {
        public string CenaJednMM { get; set; }
        public string IloscWydanaMM { get; set; }
        public string JednostkaMiaryMM { get; set; }
        public string KodTowaruMM { get; set; }
        public string NazwaTowaruMM { get; set; }
        public string Numer2MM { get; set; }
        public string WartoscPozycjiMM { get; set; }
        public string Error { get; set; }
    }
#endregion
}
