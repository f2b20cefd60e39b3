/*
 * Declares the three string-only types that MagModel keeps for its Rw group: RwWartoscCtrl as its
 * one control object, RwWartoscItem rows in RwWartosc and RwWierszItem rows in RwWiersz.
 */
namespace JPK.Models.MAG
{
    #region RW
    public class RwWartoscCtrl
    {
        public string LiczbaRW { get; set; }
        public string SumaRW { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// It has the same field layout as MmWartoscItem, with SkadRW and DokadRW, and it has no
    /// partner or Fa number fields.
    /// </summary>
    public class RwWartoscItem
    {
        public string DataRW { get; set; }
        public string DataWydaniaRW { get; set; }
        public string DokadRW { get; set; }
        public string NumerRW { get; set; }
        public string SkadRW { get; set; }
        public string WartoscRW { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Quantity, unit price and position value are stored as three independent strings, and no code
    /// here derives WartoscPozycjiRW from the other two.
    /// </summary>
    public class RwWierszItem
    {
        public string CenaJednRW { get; set; }
        public string IloscWydanaRW { get; set; }
        public string JednostkaMiaryRW { get; set; }
        public string KodTowaruRW { get; set; }
        public string NazwaTowaruRW { get; set; }
        public string Numer2RW { get; set; }
        public string WartoscPozycjiRW { get; set; }
        public string Error { get; set; }
    }
#endregion
}
