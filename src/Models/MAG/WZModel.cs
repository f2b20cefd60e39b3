/*
 * Declares the three string-only types that MagModel keeps for its Wz group: WzWartoscCtrl as its
 * one control object, WzWartoscItem rows in WzWartosc and WzWierszItem rows in WzWiersz.
 */
namespace JPK.Models.MAG
{
    #region WZ
    public class WzWartoscCtrl
    {
        public string LiczbaWZ { get; set; }
        public string SumaWZ { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Like PzWartoscItem it has a NumerFaWZ and DataFaWZ pair, with OdbiorcaWZ where PzWartoscItem
    /// has Dostawca.
    /// </summary>
    public class WzWartoscItem
    {
        public string DataFaWZ { get; set; }
        public string DataWydaniaWZ { get; set; }
        public string DataWZ { get; set; }
        public string NumerFaWZ { get; set; }
        public string NumerWZ { get; set; }
        public string OdbiorcaWZ { get; set; }
        public string WartoscWZ { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// CenaJednWZ, IloscWydanaWZ and WartoscPozycjiWZ are independent strings, so nothing here
    /// keeps them consistent.
    /// </summary>
    public class WzWierszItem
    {
        public string CenaJednWZ { get; set; }
        public string IloscWydanaWZ { get; set; }
        public string JednostkaMiaryWZ { get; set; }
        public string KodTowaruWZ { get; set; }
        public string NazwaTowaruWZ { get; set; }
        public string Numer2WZ { get; set; }
        public string WartoscPozycjiWZ { get; set; }
        public string Error { get; set; }
    }
    #endregion

}
