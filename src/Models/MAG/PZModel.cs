/*
 * Declares the three string-only types that MagModel keeps for its Pz group: PzWartoscCtrl as its
 * one control object, PzWartoscItem rows in PzWartosc and PzWierszItem rows in PzWiersz.
 */
namespace JPK.Models.MAG
{
    #region PZ
    public class PzWartoscCtrl
    {
        public string LiczbaPZ { get; set; }
        public string SumaPZ { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Unlike the Mm and Rw rows, this row carries Dostawca and a NumerFaPZ and DataFaPZ pair
    /// instead of Skad and Dokad fields.
    /// </summary>
    public class PzWartoscItem
    {
        public string DataFaPZ { get; set; }
        public string DataOtrzymaniaPZ { get; set; }
        public string DataPZ { get; set; }
        public string Dostawca { get; set; }
        public string NumerFaPZ { get; set; }
        public string NumerPZ { get; set; }
        public string WartoscPZ { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// CenaJednPZ, IloscPrzyjetaPZ and WartoscPozycjiPZ are separate strings. Nothing here computes
    /// or checks one against the others.
    /// </summary>
    public class PzWierszItem
    {
        public string CenaJednPZ { get; set; }
        public string IloscPrzyjetaPZ { get; set; }
        public string JednostkaMiaryPZ { get; set; }
        public string KodTowaruPZ { get; set; }
        public string NazwaTowaruPZ { get; set; }
        public string Numer2PZ { get; set; }
        public string WartoscPozycjiPZ { get; set; }
        public string Error { get; set; }
    }
#endregion
}
