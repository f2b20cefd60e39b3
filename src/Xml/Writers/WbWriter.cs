/*
 * Writes a WbModel as a JPK XML document to the base class's temporary path: Naglowek, Podmiot1,
 * NumerRachunku, a Salda block, one WyciagWiersz per item of model.Wyciag, and WyciagCtrl, in that
 * order. Like the VAT writers, it must receive its model through setModel before ExportToXml calls
 * Write. Unlike them, every field element here except NrLokalu is written unconditionally, and the
 * control block appears even when the list is empty.
 */
using JPK.Models;
using JPK.Models.WB;
using System.Xml;

namespace JPK.Xml.Writers
{
    /// <summary>
    /// WB
    /// </summary>
    public class WbWriter : JPK.Xml.Writers.Writer
    {
        /// <summary>
        /// Null until setModel runs; Write reads it throughout.
        /// </summary>
        private WbModel model;
        public WbWriter(string xlsxPath) 
        { this.xlsxPath = xlsxPath; }

        /// <summary>
        /// Throws InvalidCastException for any model that is not a WbModel.
        /// </summary>
        internal override void setModel(Model model)
        { this.model = (WbModel)model; }

        protected override void Write()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;

            using (XmlWriter writer = XmlWriter.Create(xmlTempPath, settings))
            {
                writer.WriteStartDocument();
                // The root namespace becomes the default, so the elements below that are written
                // without a namespace argument inherit it.
                writer.WriteStartElement("JPK", "http://jpk.mf.gov.pl/wzor/2016/03/09/03092/");

                #region Naglowek
                writer.WriteStartElement("Naglowek");

                writer.WriteStartElement("KodFormularza");
                writer.WriteAttributeString("kodSystemowy", model.Naglowek.KodFormularza.KodSystemowy);
                writer.WriteAttributeString("wersjaSchemy", model.Naglowek.KodFormularza.WersjaSchemy);
                writer.WriteValue(model.Naglowek.KodFormularza.Value);
                writer.WriteEndElement();

                writer.WriteElementString("WariantFormularza", model.Naglowek.WariantFormularza);
                writer.WriteElementString("CelZlozenia", model.Naglowek.CelZlozenia);
                writer.WriteElementString("DataWytworzeniaJPK", model.Naglowek.DataWytworzeniaJPK);
                writer.WriteElementString("DataOd", model.Naglowek.DataOd);
                writer.WriteElementString("DataDo", model.Naglowek.DataDo);
                writer.WriteElementString("DomyslnyKodWaluty", model.Naglowek.DomyslnyKodWaluty);
                writer.WriteElementString("KodUrzedu", model.Naglowek.KodUrzedu);

                writer.WriteEndElement();
                #endregion
                #region Podmiot1
                writer.WriteStartElement("Podmiot1");

                writer.WriteStartElement("IdentyfikatorPodmiotu");
                // The built-in (localName, ns, value) overload puts every identifier and address
                // field into the second namespace.
                writer.WriteElementString("NIP", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.NIP);
                writer.WriteElementString("PelnaNazwa", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.PelnaNazwa);
                writer.WriteElementString("REGON", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.REGON);
                writer.WriteEndElement();

                writer.WriteStartElement("AdresPodmiotu");
                writer.WriteElementString("KodKraju", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.KodKraju);
                writer.WriteElementString("Wojewodztwo", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Wojewodztwo);
                writer.WriteElementString("Powiat", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Powiat);
                writer.WriteElementString("Gmina", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Gmina);
                writer.WriteElementString("Ulica", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Ulica);
                writer.WriteElementString("NrDomu", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.NrDomu);
                // Omitted when null; an empty string still yields an empty element.
                XmlForest(writer, "NrLokalu", model.Podmiot.NrLokalu, "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/");
                writer.WriteElementString("Miejscowosc", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Miejscowosc);
                writer.WriteElementString("KodPocztowy", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.KodPocztowy);
                writer.WriteElementString("Poczta", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Poczta);
                writer.WriteEndElement();

                writer.WriteEndElement();
                #endregion

                // NumerRachunku sits directly under the root between Podmiot1 and Salda; both
                // Salda values are always written, as empty elements if the model holds null or
                // empty strings.
                writer.WriteElementString("NumerRachunku", model.NumerRachunku);

                #region Salda
                writer.WriteStartElement("Salda");
                writer.WriteElementString("SaldoPoczatkowe", model.SaldoPoczatkowe);
                writer.WriteElementString("SaldoKoncowe", model.SaldoKoncowe);
                writer.WriteEndElement();
                #endregion
                #region Wyciag
                // Every field of each item is written even when empty, so each WyciagWiersz always
                // has all six children.
                foreach (WyciagItem item in model.Wyciag)
                {
                    writer.WriteStartElement("WyciagWiersz");
                    writer.WriteAttributeString("typ", "G");
                    writer.WriteElementString("NumerWiersza", item.NumerWiersza);
                    writer.WriteElementString("DataOperacji", item.DataOperacji);
                    writer.WriteElementString("NazwaPodmiotu", item.NazwaPodmiotu);
                    writer.WriteElementString("OpisOperacji", item.OpisOperacji);
                    writer.WriteElementString("KwotaOperacji", item.KwotaOperacji);
                    writer.WriteElementString("SaldoOperacji", item.SaldoOperacji);
                    writer.WriteEndElement();
                }

                // Written unconditionally, unlike SprzedazCtrl and ZakupCtrl: an empty Wyciag list
                // still produces WyciagCtrl, and its totals are copied from the model rather than
                // recomputed from the rows.
                writer.WriteStartElement("WyciagCtrl");
                writer.WriteElementString("LiczbaWierszy", model.WyciagCtrl.LiczbaWierszy);
                writer.WriteElementString("SumaObciazen", model.WyciagCtrl.SumaObciazen);
                writer.WriteElementString("SumaUznan", model.WyciagCtrl.SumaUznan);
                writer.WriteEndElement();
                #endregion
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
    }
}
