/*
 * Groups three sets of string-only rows under KrModel, a subclass of Model: ZoisItem rows,
 * DziennikItem rows with one DziennikCtrl, and KontoZapisItem rows with one KontoZapisCtrl. Zois
 * has no control object in this model. The constructor creates every list and control object up
 * front. Dispose calls Model's Dispose before emptying the lists and setting the two control
 * objects to null.
 */
using JPK.Models;
using System.Collections.Generic;

namespace JPK.Models.KR
{
    public class DziennikCtrl
    {
        public string LiczbaWierszyDziennika { get; set; }
        public string SumaKwotOperacji { get; set; }
        public string Error { get; set; }
    }

    public class DziennikItem
    {
        public string DataDowodu { get; set; }
        public string DataKsiegowania { get; set; }
        public string DataOperacji { get; set; }
        public string DziennikKwotaOperacji { get; set; }
        public string KodOperatora { get; set; }
        public string LpZapisuDziennika { get; set; }
        public string NrDowoduKsiegowego { get; set; }
        public string NrZapisuDziennika { get; set; }
        public string OpisDziennika { get; set; }
        public string OpisOperacji { get; set; }
        public string RodzajDowodu { get; set; }
        public string Error { get; set; }
    }
    /// <summary>
    /// SumaMa and SumaWinien are kept as two separate strings, side by side with the Ma and Winien
    /// fields of KontoZapisItem. Nothing here checks that they agree with the rows.
    /// </summary>
    public class KontoZapisCtrl
    {
        public string LiczbaWierszyKontoZapis { get; set; }
        public string SumaMa { get; set; }
        public string SumaWinien { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// Each row stores its Ma and Winien sides separately, each side with a Kwota, a Waluta amount,
    /// a KodWaluty and an Opis, all as text.
    /// </summary>
    public class KontoZapisItem
    {
        public string KodKontaMa { get; set; }
        public string KodKontaWinien { get; set; }
        public string OpisZapisuMa { get; set; }
        public string KodWalutyWinien { get; set; }
        public string KwotaMa { get; set; }
        public string KwotaMaWaluta { get; set; }
        public string KwotaWinien { get; set; }
        public string KwotaWinienWaluta { get; set; }
        public string LpZapisu { get; set; }
        public string NrZapisu { get; set; }
        public string OpisZapisuWinien { get; set; }
        public string KodWalutyMa { get; set; }
        public string Error { get; set; }
    }

    public class KrModel : Model
    {
        /// <summary>
        /// ZoisItem is declared in its own file in this namespace but is created and cleared here
        /// like the other lists.
        /// </summary>
        public KrModel()
        {
            Zois = new List<ZoisItem>();
            Dziennik = new List<DziennikItem>();
            DziennikCtrl = new DziennikCtrl();
            KontoZapis = new List<KontoZapisItem>();
            KontoZapisCtrl = new KontoZapisCtrl();
        }
        #region Properties
        public List<ZoisItem> Zois { get; set; }
        public List<KontoZapisItem> KontoZapis { get; set; }

        public List<DziennikItem> Dziennik { get; set; }
        public DziennikCtrl DziennikCtrl { get; set; }
        public KontoZapisCtrl KontoZapisCtrl { get; set; }

        #endregion Properties

        /// <summary>
        /// After this call Zois, Dziennik and KontoZapis remain usable but empty lists, while
        /// DziennikCtrl and KontoZapisCtrl are null, so code that runs after disposal must check
        /// them first. Clear works on the list objects themselves, so any outside reference to
        /// those lists is emptied too.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            Zois.Clear();
            Dziennik.Clear();
            DziennikCtrl = null;
            KontoZapis.Clear();
            KontoZapisCtrl = null;
        }
    }
}
