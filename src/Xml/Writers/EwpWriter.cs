using JPK.Models;
using JPK.Models.EWP;
using System.Xml;

namespace JPK.Xml.Writers
{
    /// <summary>
    /// EWP
    /// </summary>
    public class EwpWriter : JPK.Xml.Writers.Writer
    {
        private EwpModel model;
        public EwpWriter(string xlsxPath)
        { this.xlsxPath = xlsxPath; }

        internal override void setModel(Model model)
        { this.model = (EwpModel)model; }

        protected override void Write()
        {
            settings.Indent = true;

            using (XmlWriter writer = XmlWriter.Create(xmlTempPath, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("JPK", "http://jpk.mf.gov.pl/wzor/2016/03/09/03096/");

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
                // REGON, Ulica and NrLokalu are optional in the workbook, so they are written only
                // when given.
                writer.WriteStartElement("Podmiot1");

                writer.WriteStartElement("IdentyfikatorPodmiotu");
                writer.WriteElementString("NIP", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.NIP);
                writer.WriteElementString("PelnaNazwa", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.PelnaNazwa);
                XmlForest(writer, "REGON", model.Podmiot.REGON, "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/");
                writer.WriteEndElement();

                writer.WriteStartElement("AdresPodmiotu");
                writer.WriteElementString("KodKraju", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.KodKraju);
                writer.WriteElementString("Wojewodztwo", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Wojewodztwo);
                writer.WriteElementString("Powiat", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Powiat);
                writer.WriteElementString("Gmina", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Gmina);
                XmlForest(writer, "Ulica", model.Podmiot.Ulica, "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/");
                writer.WriteElementString("NrDomu", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.NrDomu);
                XmlForest(writer, "NrLokalu", model.Podmiot.NrLokalu, "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/");
                writer.WriteElementString("Miejscowosc", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Miejscowosc);
                writer.WriteElementString("KodPocztowy", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.KodPocztowy);
                writer.WriteElementString("Poczta", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Poczta);
                writer.WriteEndElement();

                writer.WriteEndElement();
                #endregion
                #region EWPWiersz
                // K_12 is the only optional column; the Excel reader leaves it empty when not given.
                foreach (EwpWiersz item in model.EwpWiersz)
                {
                    writer.WriteStartElement("EWPWiersz");
                    writer.WriteAttributeString("typ", "G");
                    writer.WriteElementString("K_1", item.K_1);
                    writer.WriteElementString("K_2", item.K_2);
                    writer.WriteElementString("K_3", item.K_3);
                    writer.WriteElementString("K_4", item.K_4);
                    writer.WriteElementString("K_5", item.K_5);
                    writer.WriteElementString("K_6", item.K_6);
                    writer.WriteElementString("K_7", item.K_7);
                    writer.WriteElementString("K_8", item.K_8);
                    writer.WriteElementString("K_9", item.K_9);
                    writer.WriteElementString("K_10", item.K_10);
                    writer.WriteElementString("K_11", item.K_11);
                    writer.WriteElementString("K_12", item.K_12, true);
                    writer.WriteEndElement();
                }

                writer.WriteStartElement("EWPCtrl");
                writer.WriteElementString("LiczbaWierszy", model.EwpCtrl.LiczbaWierszy);
                writer.WriteElementString("SumaPrzychodow", model.EwpCtrl.SumaPrzychodow);
                writer.WriteEndElement();
                #endregion
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
    }
}
