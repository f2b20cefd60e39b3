/*
 * Declares ZoisItem, a string-only row that KrModel keeps in its Zois list. It has no behaviour,
 * and each field stays null until a caller sets it.
 */
namespace JPK.Models.KR
{
    /// <summary>
    /// Values come in Ma and Winien pairs, for BilansOtwarcia, Obroty, ObrotyNarast and Saldo. Each
    /// side is stored on its own, and nothing here derives one from another.
    /// </summary>
    public class ZoisItem
    {
        public string BilansOtwarciaMa { get; set; }
        public string BilansOtwarciaWinien { get; set; }
        public string KodKategorii { get; set; }
        public string KodKonta { get; set; }
        public string KodPodkategorii { get; set; }
        public string KodZespolu { get; set; }
        public string ObrotyMa { get; set; }
        public string ObrotyMaNarast { get; set; }
        public string ObrotyWinien { get; set; }
        public string ObrotyWinienNarast { get; set; }
        public string OpisPodkategorii { get; set; }
        public string OpisKonta { get; set; }
        public string OpisZespolu { get; set; }
        public string SaldoMa { get; set; }
        public string SaldoWinien { get; set; }
        public string TypKonta { get; set; }
        public string OpisKategorii { get; set; }
        public string Error { get; set; }
    }
}
