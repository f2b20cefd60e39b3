/*
 * Serializes an invoice model into an XML document rooted at a JPK element and saves it to the
 * temporary XML path inherited from Writer. setModel must run first to store the model, because
 * Write reads every section from that field without a null check. Write emits sections in a fixed
 * order: the header, the Podmiot1 entity block, each invoice and its control totals, each invoice
 * line and its totals, then orders and, only when there are any, their totals. Control counts and
 * sums are copied from the model rather than computed here, so they match the lists only if the
 * model built them consistently.
 */
using JPK.Models;
using JPK.Models.FA3;
using System;


using System.Xml;

namespace JPK.Xml.Writers
{
    /// <summary>
    /// Writer subclass for the invoice report; xlsxPath and xmlTempPath are inherited, and this
    /// class adds only the typed model and the serialization.
    /// </summary>
    public class Fa3Writer : Writer
    {
        /// <summary>
        /// Null until setModel runs; Write assumes it is set and that Naglowek, Podmiot,
        /// FakturaCtrl, FakturaWierszCtrl and the Faktura, FakturaWiersz and Zamowienie lists are
        /// all non-null.
        /// </summary>
        private FaModel model;
        
        //wybieramy plik / scieszke do pliku excel
        public Fa3Writer(string xlsxPath)
        {
            // Only stores the spreadsheet path on the inherited field; no file is opened or
            // checked here.
            this.xlsxPath = xlsxPath;
        }

        internal override void setModel(Model model)
        {
            // The downcast throws InvalidCastException for any Model that is not a FaModel, so
            // this writer accepts invoice models only.
            this.model = (FaModel)model;
        }

        /// <summary>
        /// Builds the whole document in one forward-only pass; XmlWriter cannot go back, so every
        /// element must be emitted in its final order and totals cannot be patched in afterwards.
        /// </summary>
        protected override void Write()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            // Indentation only adds whitespace between elements, which keeps the output readable
            // when checked by hand.
            settings.Indent = true;

            // The using block disposes the writer, which flushes buffered output to xmlTempPath;
            // creating the writer on a path replaces any file already there.
            using (XmlWriter writer = XmlWriter.Create(xmlTempPath, settings))
            {
                // Emits the XML declaration, so it has to be the first call on the writer.
                writer.WriteStartDocument();
                {
                    // The root is started with a namespace but no prefix, so that namespace
                    // becomes the default, and child elements started without a namespace argument
                    // inherit it.
                    writer.WriteStartElement("JPK", "http://jpk.mf.gov.pl/wzor/2019/09/27/09271/");
                    {
                        //HEADER
                        writer.WriteStartElement("Naglowek");
                        {

                            //KodFormularza (KodSystemowy - attribute), (WersjaSchemy - attribute), "value"
                            writer.WriteStartElement("KodFormularza");
                            {
                                // Attributes must be written before WriteValue adds text content;
                                // reversing these calls makes XmlWriter throw
                                // InvalidOperationException.
                                writer.WriteAttributeString("kodSystemowy", model.Naglowek.KodFormularza.KodSystemowy);
                                writer.WriteAttributeString("wersjaSchemy", model.Naglowek.KodFormularza.WersjaSchemy);
                                writer.WriteValue(model.Naglowek.KodFormularza.Value);
                            }
                            writer.WriteEndElement();


                            // Header fields follow the fixed sequence of the document; this
                            // standard overload writes the element even when the value is null or
                            // empty, producing an empty tag rather than omitting it.
                            writer.WriteElementString("WariantFormularza", model.Naglowek.WariantFormularza);
                            writer.WriteElementString("CelZlozenia", model.Naglowek.CelZlozenia);
                            writer.WriteElementString("DataWytworzeniaJPK", model.Naglowek.DataWytworzeniaJPK);
                            writer.WriteElementString("DataOd", model.Naglowek.DataOd);
                            writer.WriteElementString("DataDo", model.Naglowek.DataDo);
                            writer.WriteElementString("KodUrzedu", model.Naglowek.KodUrzedu);
                        }
                        // Closes Naglowek; each WriteEndElement pairs with the nearest open start
                        // element, and the braces only mirror that nesting for the reader.
                        writer.WriteEndElement();

                        //PODMIOT1
                        writer.WriteStartElement("Podmiot1");
                        {
                            //IdentyfikatorPodmiotu
                            writer.WriteStartElement("IdentyfikatorPodmiotu");
                            {
                                // Entity identification and address fields live in a separate
                                // type-definitions namespace, so they get an explicit namespace
                                // URI and the writer emits the namespace declarations they need.
                                writer.WriteElementString("NIP", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/", model.Podmiot.NIP);
                                writer.WriteElementString("PelnaNazwa", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/", model.Podmiot.PelnaNazwa);
                            }
                            writer.WriteEndElement();

                            //AdresPodmiotu
                            if (!String.IsNullOrEmpty(model.Podmiot.ZagranicznyKodKraju?.ToString()) ||
                                !String.IsNullOrEmpty(model.Podmiot.ZagranicznyKodPocztowy?.ToString()) ||
                                !String.IsNullOrEmpty(model.Podmiot.ZagranicznyMiejscowosc?.ToString()) ||
                                !String.IsNullOrEmpty(model.Podmiot.ZagranicznyUlica?.ToString()) ||
                                !String.IsNullOrEmpty(model.Podmiot.ZagranicznyNrDomu?.ToString()) ||
                                !String.IsNullOrEmpty(model.Podmiot.ZagranicznyNrLokalu?.ToString()))
                            {
                                // The foreign variant is chosen when any of the six Zagraniczny
                                // fields converts to a non-empty string; ?.ToString() turns a null
                                // field into null, which counts as empty. Example: with only
                                // ZagranicznyMiejscowosc set, this branch still runs even though
                                // KodKraju is null.
                                writer.WriteStartElement("AdresPodmiotu2");
                                {
                                    // KodKraju and Miejscowosc are written unconditionally in this
                                    // branch, as empty elements when their fields are null, while
                                    // postal code, street and numbers go through XmlForest
                                    // instead.
                                    writer.WriteElementString("KodKraju", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/", model.Podmiot.ZagranicznyKodKraju?.ToString());
                                    XmlForest(writer, "KodPocztowy", model.Podmiot.ZagranicznyKodPocztowy?.ToString(), "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/");
                                    writer.WriteElementString("Miejscowosc", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/", model.Podmiot.ZagranicznyMiejscowosc?.ToString());
                                    XmlForest(writer, "Ulica", model.Podmiot.ZagranicznyUlica?.ToString(), "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/");
                                    XmlForest(writer, "NrDomu", model.Podmiot.ZagranicznyNrDomu?.ToString(), "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/");
                                    XmlForest(writer, "NrLokalu", model.Podmiot.ZagranicznyNrLokalu?.ToString(), "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/");

                                }
                                writer.WriteEndElement();
                            }
                            else
                            {
                                // Domestic variant, reached only when all six foreign fields are
                                // null or empty; the country code is fixed to PL rather than read
                                // from the model.
                                writer.WriteStartElement("AdresPodmiotu");
                                {
                                    writer.WriteElementString("KodKraju", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/", "PL");
                                    writer.WriteElementString("Wojewodztwo", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/", model.Podmiot.Wojewodztwo);
                                    writer.WriteElementString("Powiat", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/", model.Podmiot.Powiat);
                                    writer.WriteElementString("Gmina", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/", model.Podmiot.Gmina);
                                    // Ulica and NrLokalu are handled by XmlForest while their
                                    // neighbours are written unconditionally, and the interleaving
                                    // keeps the element order of the address block.
                                    XmlForest(writer, "Ulica", model.Podmiot.Ulica, "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/");
                                    writer.WriteElementString("NrDomu", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/", model.Podmiot.NrDomu);
                                    XmlForest(writer, "NrLokalu", model.Podmiot.NrLokalu, "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/");
                                    writer.WriteElementString("Miejscowosc", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/", model.Podmiot.Miejscowosc);
                                    writer.WriteElementString("KodPocztowy", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2018/08/24/eD/DefinicjeTypy/", model.Podmiot.KodPocztowy);
                                }
                                writer.WriteEndElement();
                            };
                        }
                        // Closes Podmiot1 after whichever address variant was written.
                        writer.WriteEndElement();

                        //Faktura
                        foreach (var item in model.Faktura)
                        {
                            // One Faktura element per model entry with no filtering; an empty list
                            // yields no Faktura elements, yet FakturaCtrl below is still written.
                            writer.WriteStartElement("Faktura");
                            {
                                writer.WriteElementString("KodWaluty", item.KodWaluty);
                                writer.WriteElementString("P_1", item.P_1);
                                writer.WriteElementString("P_2A", item.P_2A);
                                writer.WriteElementString("P_3A", item.P_3A, true);
                                writer.WriteElementString("P_3B", item.P_3B, true);
                                writer.WriteElementString("P_3C", item.P_3C);
                                writer.WriteElementString("P_3D", item.P_3D);
                                writer.WriteElementString("P_4A", item.P_4A, true);
                                writer.WriteElementString("P_4B", item.P_4B, true);
                                writer.WriteElementString("P_5A", item.P_5A, true);
                                writer.WriteElementString("P_5B", item.P_5B, true);
                                writer.WriteElementString("P_6", item.P_6, true);
                                // Each of the four rate groups passes its P_13, P_14 and P_14W
                                // fields to one call, so the three values of a group are emitted
                                // together by a single overload.
                                writer.WriteElementString("P_13_1", item.P_13_1, false, "P_14_1", item.P_14_1, false, "P_14_1W", item.P_14_1W, true, true);
                                writer.WriteElementString("P_13_2", item.P_13_2, false, "P_14_2", item.P_14_2, false, "P_14_2W", item.P_14_2W, true, true);
                                writer.WriteElementString("P_13_3", item.P_13_3, false, "P_14_3", item.P_14_3, false, "P_14_3W", item.P_14_3W, true, true);
                                writer.WriteElementString("P_13_4", item.P_13_4, false, "P_14_4", item.P_14_4, false, "P_14_4W", item.P_14_4W, true, true);
                                writer.WriteElementString("P_13_5", item.P_13_5, true);
                                writer.WriteElementString("P_13_6", item.P_13_6, true);
                                writer.WriteElementString("P_13_7", item.P_13_7, true);
                                writer.WriteElementString("P_15", item.P_15);
                                writer.WriteElementString("P_16", item.P_16);
                                writer.WriteElementString("P_17", item.P_17);
                                writer.WriteElementString("P_18", item.P_18);
                                writer.WriteElementString("P_18A", item.P_18A);
                                writer.WriteElementString("P_19", item.P_19);
                                writer.WriteElementString("P_19A", item.P_19A, true);
                                writer.WriteElementString("P_19B", item.P_19B, true);
                                writer.WriteElementString("P_19C", item.P_19C, true);
                                writer.WriteElementString("P_20", item.P_20);
                                // P_20A and P_20B are paired in one call in the same way, as are
                                // the P_21 variants below.
                                writer.WriteElementString("P_20A", item.P_20A, "P_20B", item.P_20B, true);
                                writer.WriteElementString("P_21", item.P_21);
                                writer.WriteElementString("P_21A", item.P_21A, "P_21B", item.P_21B, "P_21C", item.P_21C, true);
                                writer.WriteElementString("P_22", item.P_22, true);
                                writer.WriteElementString("P_22A", item.P_22A, true);
                                writer.WriteElementString("P_22B", item.P_22B, true);
                                writer.WriteElementString("P_22C", item.P_22C, true);
                                writer.WriteElementString("P_23", item.P_23);
                                writer.WriteElementString("P_106E_2", item.P_106E_2);
                                writer.WriteElementString("P_106E_3", item.P_106E_3);
                                writer.WriteElementString("P_106E_3A", item.P_106E_3A, true);
                                writer.WriteElementString("RodzajFaktury", item.RodzajFaktury);
                                // The correction reason and the corrected invoice number are
                                // likewise handled together in one combined call.
                                writer.WriteElementString("PrzyczynaKorekty", item.PrzyczynaKorekty, "NrFaKorygowanej", item.NrFaKorygowanej, true);
                                writer.WriteElementString("OkresFaKorygowanej", item.OkresFaKorygowanej, true);
                                writer.WriteElementString("NrFaZaliczkowej", item.NrFaZaliczkowej, true);


                            }
                            writer.WriteEndElement();
                        }

                        //FakturaCtrl
                        writer.WriteStartElement("FakturaCtrl");
                        {
                            // Counts and totals are taken straight from model.FakturaCtrl; nothing
                            // here compares them with the invoices written above.
                            writer.WriteElementString("LiczbaFaktur", model.FakturaCtrl.LiczbaFaktur);
                            writer.WriteElementString("WartoscFaktur", model.FakturaCtrl.WartoscFaktur);
                        }
                        writer.WriteEndElement();

                        //FakturaWiersz
                        foreach (var item in model.FakturaWiersz)
                        {
                            // Invoice lines form their own flat list after all invoices and are
                            // not nested inside any Faktura element.
                            writer.WriteStartElement("FakturaWiersz");
                            {
                                writer.WriteElementString("P_2B", item.P_2B);
                                writer.WriteElementString("P_7", item.P_7, true);
                                writer.WriteElementString("P_8A", item.P_8A, true);
                                writer.WriteElementString("P_8B", item.P_8B, true);
                                writer.WriteElementString("P_9A", item.P_9A, true);
                                writer.WriteElementString("P_9B", item.P_9B, true);
                                writer.WriteElementString("P_10", item.P_10, true);
                                writer.WriteElementString("P_11", item.P_11, true);
                                writer.WriteElementString("P_11A", item.P_11A, true);
                                writer.WriteElementString("P_12", item.P_12, true);
                            }
                            writer.WriteEndElement();
                        }
                        ////FakturaWierszCtrl
                        writer.WriteStartElement("FakturaWierszCtrl");
                        {
                            // Line totals also come from the model unchanged, and this block is
                            // written even when there are no lines.
                            writer.WriteElementString("LiczbaWierszyFaktur", model.FakturaWierszCtrl.LiczbaWierszyFaktur);
                            writer.WriteElementString("WartoscWierszyFaktur", model.FakturaWierszCtrl.WartoscWierszyFaktur);
                        }
                        writer.WriteEndElement();

                        //Zamowienie
                        foreach (var item in model.Zamowienie)
                        {
                            // Each order is written even if every one of its rows is skipped
                            // below, leaving a Zamowienie that holds only P_2AZ and
                            // WartoscZamowienia.
                            writer.WriteStartElement("Zamowienie");
                            {
                                writer.WriteElementString("P_2AZ", item.P_2AZ);
                                writer.WriteElementString("WartoscZamowienia", item.WartoscZamowienia, true);

                                foreach (var itemzw in item.ZamowienieWiersz)
                                {
                                    // A row is skipped only when all seven fields are null; unlike
                                    // the address test above, only null counts as absent here, so
                                    // a row whose fields hold empty values still produces a
                                    // ZamowienieWiersz element.
                                    if (itemzw.P_7Z != null || itemzw.P_8AZ != null || itemzw.P_8BZ != null || itemzw.P_9AZ != null || itemzw.P_11NettoZ != null || itemzw.P_11VatZ != null || itemzw.P_12Z != null)
                                    {


                                        writer.WriteStartElement("ZamowienieWiersz");
                                        {


                                            writer.WriteElementString("P_7Z", itemzw.P_7Z, true);
                                            writer.WriteElementString("P_8AZ", itemzw.P_8AZ, true);
                                            writer.WriteElementString("P_8BZ", itemzw.P_8BZ, true);
                                            writer.WriteElementString("P_9AZ", itemzw.P_9AZ, true);
                                            writer.WriteElementString("P_11NettoZ", itemzw.P_11NettoZ, true);
                                            writer.WriteElementString("P_11VatZ", itemzw.P_11VatZ, true);
                                            writer.WriteElementString("P_12Z", itemzw.P_12Z, true);
                                        }
                                        writer.WriteEndElement();
                                    }
                                }
                            }

                            writer.WriteEndElement();
                        }
                        ////ZamowienieCtrl

                        if (model.Zamowienie.Count > 0)
                        {
                            // Emitted only when the model has at least one order, unlike the
                            // invoice control blocks which are always written; with zero orders
                            // model.ZamowienieCtrl is never read.
                            writer.WriteStartElement("ZamowienieCtrl");
                            {
                                writer.WriteElementString("LiczbaZamowien", model.ZamowienieCtrl.LiczbaZamowien);
                                writer.WriteElementString("WartoscZamowien", model.ZamowienieCtrl.WartoscZamowien);
                            }
                            writer.WriteEndElement();
                        }
                    }
                    // Closes the JPK root after the last section.
                    writer.WriteEndElement();
                }
                // WriteEndDocument closes any element still open, and the using block then flushes
                // and releases the file.
                writer.WriteEndDocument();
            }
        }
    }
}
