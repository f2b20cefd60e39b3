/*
 * Serializes a VAT3 model into an indented XML file at the inherited xmlTempPath, under the same
 * contract as the V7M writer: setModel first, then Write. The layout is flatter. After the header
 * comes a Podmiot1 block with only NIP, PelnaNazwa and Email, and then the sales rows, sales
 * control, purchase rows and purchase control sit directly under the JPK root, with no Ewidencja
 * or Deklaracja wrapper. Control blocks appear only for non-empty row lists and copy their values
 * from the model.
 */
using System.Xml;
using JPK.Models.VAT3;

namespace JPK.Xml.Writers
{
    public class Vat3Writer : Writer {        
        /// <summary>
        /// Only stores the spreadsheet path in the inherited field; model stays null until
        /// setModel.
        /// </summary>
        public Vat3Writer(string xlsxPath) {
            this.xlsxPath = xlsxPath;
        }

        private VatModel model;

        /// <summary>
        /// The cast throws InvalidCastException for any other model type, including a V7MModel.
        /// </summary>
        internal override void setModel(JPK.Models.Model model)
        {
            this.model = (VatModel)model;
        }

        protected override void Write()
        {
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true
            };using (XmlWriter xml = XmlWriter.Create(xmlTempPath, settings))
            {
                xml.WriteStartDocument();
                // The root namespace differs from the V7M one; all child elements written without
                // a namespace argument inherit it.
                xml.WriteStartElement("JPK", "http://jpk.mf.gov.pl/wzor/2017/11/13/1113/");
                {
                    xml.WriteStartElement("Naglowek");
                    {
                        xml.WriteStartElement("KodFormularza");
                        {
                            // Attributes are written before WriteValue, because XmlWriter rejects
                            // attributes after text content.
                            xml.WriteAttributeString("kodSystemowy", model.Naglowek.KodFormularza.KodSystemowy);
                            xml.WriteAttributeString("wersjaSchemy", model.Naglowek.KodFormularza.WersjaSchemy);
                            xml.WriteValue(model.Naglowek.KodFormularza.Value);
                        }
                        xml.WriteEndElement();

                        xml.WriteElementString("WariantFormularza", model.Naglowek.WariantFormularza);
                        // Here CelZlozenia is plain text with no poz attribute, and the period is
                        // given as DataOd and DataDo instead of Rok and Miesiac.
                        xml.WriteElementString("CelZlozenia", model.Naglowek.CelZlozenia);
                        xml.WriteElementString("DataWytworzeniaJPK", model.Naglowek.DataWytworzeniaJPK);
                        xml.WriteElementString("DataOd", model.Naglowek.DataOd);
                        xml.WriteElementString("DataDo", model.Naglowek.DataDo);
                        xml.WriteElementString("NazwaSystemu", model.Naglowek.NazwaSystemu);
                    }
                    xml.WriteEndElement();

                    // There is no rola attribute and no person/company branch: NIP and PelnaNazwa
                    // always appear, and only Email passes the true flag.
                    xml.WriteStartElement("Podmiot1");
                    {
                        xml.WriteElementString("NIP", model.Podmiot.NIP);
                        xml.WriteElementString("PelnaNazwa", model.Podmiot.PelnaNazwa);
                        xml.WriteElementString("Email", model.Podmiot.Email, true);
                    }
                    xml.WriteEndElement();

                    // Rows sit directly under the root. A null Sprzedaz throws here, and an empty
                    // one writes neither rows nor SprzedazCtrl.
                    foreach (JPK.Models.VAT3.SprzedazItem item in model.Sprzedaz)
                    {
                        xml.WriteStartElement("SprzedazWiersz");
                        {
                            xml.WriteElementString("LpSprzedazy", item.LpSprzedazy);
                            xml.WriteElementString("NrKontrahenta", item.NrKontrahenta);
                            xml.WriteElementString("NazwaKontrahenta", item.NazwaKontrahenta);
                            // AdresKontrahenta uses the plain overload, so it is always written,
                            // as an empty element when the value is null or empty.
                            xml.WriteElementString("AdresKontrahenta", item.AdresKontrahenta);
                            xml.WriteElementString("DowodSprzedazy", item.DowodSprzedazy);
                            xml.WriteElementString("DataWystawienia", item.DataWystawienia);
                            xml.WriteElementString("DataSprzedazy", item.DataSprzedazy, true);
                            xml.WriteElementString("K_10", item.K_10, true);
                            xml.WriteElementString("K_11", item.K_11, true);
                            xml.WriteElementString("K_12", item.K_12, true);
                            xml.WriteElementString("K_13", item.K_13, true);
                            xml.WriteElementString("K_14", item.K_14, true);
                            xml.WriteElementString("K_15", item.K_15, "K_16", item.K_16, true);
                            xml.WriteElementString("K_17", item.K_17, "K_18", item.K_18, true);
                            xml.WriteElementString("K_19", item.K_19, "K_20", item.K_20, true);
                            xml.WriteElementString("K_21", item.K_21, true);
                            xml.WriteElementString("K_22", item.K_22, true);
                            xml.WriteElementString("K_23", item.K_23, "K_24", item.K_24, true);
                            xml.WriteElementString("K_25", item.K_25, "K_26", item.K_26, true);
                            xml.WriteElementString("K_27", item.K_27, "K_28", item.K_28, true);
                            xml.WriteElementString("K_29", item.K_29, "K_30", item.K_30, true);
                            xml.WriteElementString("K_31", item.K_31, true);
                            // Unlike the V7M layout, K_32/K_33 and K_34/K_35 are written as pairs
                            // here.
                            xml.WriteElementString("K_32", item.K_32, "K_33", item.K_33, true);
                            xml.WriteElementString("K_34", item.K_34, "K_35", item.K_35, true);
                            xml.WriteElementString("K_36", item.K_36, true);
                            xml.WriteElementString("K_37", item.K_37, true);
                            xml.WriteElementString("K_38", item.K_38, true);
                            xml.WriteElementString("K_39", item.K_39, true);
                        }
                        xml.WriteEndElement();
                    }

                    // The control values are copied from model.SprzedazCtrl, not counted or summed
                    // from the rows written above.
                    if (model.Sprzedaz.Count > 0)
                    {
                        xml.WriteStartElement("SprzedazCtrl");
                        {
                            xml.WriteElementString("LiczbaWierszySprzedazy", model.SprzedazCtrl.LiczbaWierszySprzedazy);
                            xml.WriteElementString("PodatekNalezny", model.SprzedazCtrl.PodatekNalezny);
                        }
                        xml.WriteEndElement();
                    }

                    foreach (JPK.Models.VAT3.ZakupItem item in model.Zakup)
                    {
                        xml.WriteStartElement("ZakupWiersz");
                        {
                            xml.WriteElementString("LpZakupu", item.LpZakupu);
                            xml.WriteElementString("NrDostawcy", item.NrDostawcy);
                            xml.WriteElementString("NazwaDostawcy", item.NazwaDostawcy);
                            // AdresDostawcy, like the other identifying fields, is always written.
                            xml.WriteElementString("AdresDostawcy", item.AdresDostawcy);
                            xml.WriteElementString("DowodZakupu", item.DowodZakupu);
                            xml.WriteElementString("DataZakupu", item.DataZakupu);
                            xml.WriteElementString("DataWplywu", item.DataWplywu, true);
                            // The purchase pairs are K_43/K_44 and K_45/K_46, numbered differently
                            // from the V7M purchase pairs.
                            xml.WriteElementString("K_43", item.K_43, "K_44", item.K_44, true);
                            xml.WriteElementString("K_45", item.K_45, "K_46", item.K_46, true);
                            xml.WriteElementString("K_47", item.K_47, true);
                            xml.WriteElementString("K_48", item.K_48, true);
                            xml.WriteElementString("K_49", item.K_49, true);
                            xml.WriteElementString("K_50", item.K_50, true);
                        }
                        xml.WriteEndElement();
                    }

                    // ZakupCtrl is written only when at least one purchase row exists, and its
                    // values come unchanged from model.ZakupCtrl.
                    if (model.Zakup.Count > 0)
                    {
                        xml.WriteStartElement("ZakupCtrl");
                        {
                            xml.WriteElementString("LiczbaWierszyZakupow", model.ZakupCtrl.LiczbaWierszyZakupow);
                            xml.WriteElementString("PodatekNaliczony", model.ZakupCtrl.PodatekNaliczony);
                        }
                        xml.WriteEndElement();
                    }
                }
                // Closes the JPK root; WriteEndDocument then closes anything still open before
                // disposal flushes the file.
                xml.WriteEndElement();
                xml.WriteEndDocument();
            }
        }
    }
}
