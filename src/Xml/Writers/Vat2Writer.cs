/*
 * Turns a filled VatModel into a JPK XML document in a temporary file, in two variants: Vat2Writer
 * for the JPK.Models.VAT2 model and VatWriter for the JPK.Models.VAT model, each under its own
 * root namespace. Both are driven through the Writer base: the caller constructs one, hands it the
 * model through setModel, then ExportToXml runs Write, which streams the document to xmlTempPath.
 * Both emit Naglowek and Podmiot1, then one SprzedazWiersz per sale item followed by SprzedazCtrl,
 * then ZakupWiersz items and ZakupCtrl. They differ in which row fields exist and in whether the
 * address children carry the second namespace. Optional and paired fields are filtered by the
 * XmlWriterExtensions overloads in Writer.cs.
 */
using JPK.Models;
using JPK.Models.VAT2;
using System.Xml;

namespace JPK.Xml.Writers
{
    /// <summary>
    /// VAT
    /// </summary>
    public class Vat2Writer : JPK.Xml.Writers.Writer
    {
        /// <summary>
        /// Set only by setModel; Write dereferences it throughout, so setModel must run before
        /// ExportToXml or Write fails with a NullReferenceException.
        /// </summary>
        private VatModel model;
        /// <summary>
        /// The base constructor has already chosen the temp output path by the time this body runs;
        /// the argument is only stored.
        /// </summary>
        public Vat2Writer(string xlsxPath)
        { this.xlsxPath = xlsxPath; }

        /// <summary>
        /// The cast throws InvalidCastException for any Model other than a
        /// JPK.Models.VAT2.VatModel, so each writer must be paired with the model type of its own
        /// variant.
        /// </summary>
        internal override void setModel(Model model)
        { this.model = (VatModel)model; }

        protected override void Write()
        {
            // Settings are built locally for this document; with Indent on, each element starts on
            // its own indented line.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;

            // XmlWriter.Create creates or overwrites the file at xmlTempPath, and disposing at the
            // end of the using block flushes and closes it, so the file is complete only after
            // Write returns.
            using (XmlWriter writer = XmlWriter.Create(xmlTempPath, settings))
            {
                writer.WriteStartDocument();
                // With no prefix given, this namespace becomes the default namespace, and every
                // later element written without a namespace argument lands in it too.
                writer.WriteStartElement("JPK", "http://jpk.mf.gov.pl/wzor/2016/10/26/10261/");

                writer.WriteStartElement("Naglowek");

                writer.WriteStartElement("KodFormularza");
                // Attributes have to be written before WriteValue: once text content starts,
                // XmlWriter no longer accepts attributes on this element.
                writer.WriteAttributeString("kodSystemowy", model.Naglowek.KodFormularza.KodSystemowy);
                writer.WriteAttributeString("wersjaSchemy", model.Naglowek.KodFormularza.WersjaSchemy);
                writer.WriteValue(model.Naglowek.KodFormularza.Value);
                writer.WriteEndElement();

                // The remaining Naglowek fields go through the plain two-argument overload, so
                // each element is always present, written as an empty element when its value is
                // null or empty.
                writer.WriteElementString("WariantFormularza", model.Naglowek.WariantFormularza);
                writer.WriteElementString("CelZlozenia", model.Naglowek.CelZlozenia);
                writer.WriteElementString("DataWytworzeniaJPK", model.Naglowek.DataWytworzeniaJPK);
                writer.WriteElementString("DataOd", model.Naglowek.DataOd);
                writer.WriteElementString("DataDo", model.Naglowek.DataDo);
                writer.WriteElementString("DomyslnyKodWaluty", model.Naglowek.DomyslnyKodWaluty);
                writer.WriteElementString("KodUrzedu", model.Naglowek.KodUrzedu);

                writer.WriteEndElement();

                writer.WriteStartElement("Podmiot1");

                writer.WriteStartElement("IdentyfikatorPodmiotu");
                // These three-string calls are the built-in (localName, ns, value) overload, which
                // places the identifier elements in a second namespace; they are not the extension
                // overloads that end with a bool.
                writer.WriteElementString("NIP", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.NIP);
                writer.WriteElementString("PelnaNazwa", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.PelnaNazwa);
                writer.WriteElementString("REGON", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.REGON);
                writer.WriteEndElement();

                writer.WriteStartElement("AdresPodmiotu");
                // Here the address children take no namespace argument and so stay in the root
                // namespace, unlike the same elements in VatWriter below.
                writer.WriteElementString("KodKraju", model.Podmiot.KodKraju);
                writer.WriteElementString("Wojewodztwo", model.Podmiot.Wojewodztwo);
                writer.WriteElementString("Powiat", model.Podmiot.Powiat);
                writer.WriteElementString("Gmina", model.Podmiot.Gmina);
                writer.WriteElementString("Ulica", model.Podmiot.Ulica);
                writer.WriteElementString("NrDomu", model.Podmiot.NrDomu);
                // NrLokalu is left out entirely when null; an empty string still produces an empty
                // element because XmlForest tests only for null.
                XmlForest(writer, "NrLokalu", model.Podmiot.NrLokalu);
                writer.WriteElementString("Miejscowosc", model.Podmiot.Miejscowosc);
                writer.WriteElementString("KodPocztowy", model.Podmiot.KodPocztowy);
                writer.WriteElementString("Poczta", model.Podmiot.Poczta);
                writer.WriteEndElement();

                writer.WriteEndElement();

                #region Sprzedaz

                // Each sale item becomes one SprzedazWiersz, in list order; nothing here renumbers
                // them, so LpSprzedazy is written exactly as the model holds it.
                foreach (SprzedazItem item in model.Sprzedaz)
                {
                    writer.WriteStartElement("SprzedazWiersz");
                    // The typ attribute has the same constant value on every row and comes before
                    // the child elements because attributes must precede content.
                    writer.WriteAttributeString("typ", "G");
                    // LpSprzedazy through DataWystawienia are always written; a trailing true, as
                    // on DataSprzedazy, routes through the extension that drops the element when
                    // its value is null or empty.
                    writer.WriteElementString("LpSprzedazy", item.LpSprzedazy);
                    writer.WriteElementString("NrKontrahenta", item.NrKontrahenta);
                    writer.WriteElementString("NazwaKontrahenta", item.NazwaKontrahenta);
                    writer.WriteElementString("AdresKontrahenta", item.AdresKontrahenta);
                    writer.WriteElementString("DowodSprzedazy", item.DowodSprzedazy);
                    writer.WriteElementString("DataWystawienia", item.DataWystawienia);
                    writer.WriteElementString("DataSprzedazy", item.DataSprzedazy, true);
                    writer.WriteElementString("K_10", item.K_10, true);
                    writer.WriteElementString("K_11", item.K_11, true);
                    writer.WriteElementString("K_12", item.K_12, true);
                    writer.WriteElementString("K_13", item.K_13, true);
                    writer.WriteElementString("K_14", item.K_14, true);
                    // Pairs are written or dropped together: if either value is non-empty both
                    // elements appear, e.g. K_15 = "100.00" with K_16 null yields K_15 with text
                    // and an empty K_16; if both are empty, neither appears.
                    writer.WriteElementString("K_15", item.K_15, "K_16", item.K_16, true);
                    writer.WriteElementString("K_17", item.K_17, "K_18", item.K_18, true);
                    writer.WriteElementString("K_19", item.K_19, "K_20", item.K_20, true);
                    writer.WriteElementString("K_21", item.K_21, true);
                    writer.WriteElementString("K_22", item.K_22, true);
                    writer.WriteElementString("K_23", item.K_23, "K_24", item.K_24, true);
                    writer.WriteElementString("K_25", item.K_25, "K_26", item.K_26, true);
                    writer.WriteElementString("K_27", item.K_27, "K_28", item.K_28, true);
                    writer.WriteElementString("K_29", item.K_29, "K_30", item.K_30, true);
                    writer.WriteElementString("K_31", item.K_31, true);
                    writer.WriteElementString("K_32", item.K_32, "K_33", item.K_33, true);
                    writer.WriteElementString("K_34", item.K_34, "K_35", item.K_35, true);
                    writer.WriteElementString("K_36", item.K_36, true);
                    writer.WriteElementString("K_37", item.K_37, true);
                    writer.WriteElementString("K_38", item.K_38, true);
                    writer.WriteElementString("K_39", item.K_39, true);
                    writer.WriteEndElement();
                }

                // The control block is written only when there is at least one sale item; its
                // count and tax total are copied from the model, not computed from the rows
                // written above.
                if (model.Sprzedaz.Count > 0)
                {
                    writer.WriteStartElement("SprzedazCtrl");
                    writer.WriteElementString("LiczbaWierszySprzedazy", model.SprzedazCtrl.LiczbaWierszySprzedazy);
                    writer.WriteElementString("PodatekNalezny", model.SprzedazCtrl.PodatekNalezny);
                    writer.WriteEndElement();
                }
                #endregion
                #region Zakup
                // Purchase rows come after all sale rows and the sale control block, so the
                // document keeps that section order.
                foreach (ZakupItem item in model.Zakup)
                {
                    writer.WriteStartElement("ZakupWiersz");
                    writer.WriteAttributeString("typ", "G");
                    writer.WriteElementString("LpZakupu", item.LpZakupu);
                    writer.WriteElementString("NrDostawcy", item.NrDostawcy);
                    writer.WriteElementString("NazwaDostawcy", item.NazwaDostawcy);
                    writer.WriteElementString("AdresDostawcy", item.AdresDostawcy);
                    writer.WriteElementString("DowodZakupu", item.DowodZakupu);
                    writer.WriteElementString("DataZakupu", item.DataZakupu);
                    writer.WriteElementString("DataWplywu", item.DataWplywu, true);
                    // K_43/K_44 and K_45/K_46 follow the same pair rule as on the sale side; K_47
                    // to K_50 are dropped one by one when empty.
                    writer.WriteElementString("K_43", item.K_43, "K_44", item.K_44, true);
                    writer.WriteElementString("K_45", item.K_45, "K_46", item.K_46, true);
                    writer.WriteElementString("K_47", item.K_47, true);
                    writer.WriteElementString("K_48", item.K_48, true);
                    writer.WriteElementString("K_49", item.K_49, true);
                    writer.WriteElementString("K_50", item.K_50, true);
                    writer.WriteEndElement();
                }

                // As with sales, an empty purchase list yields neither ZakupWiersz nor ZakupCtrl.
                if (model.Zakup.Count > 0)
                {
                    writer.WriteStartElement("ZakupCtrl");
                    writer.WriteElementString("LiczbaWierszyZakupow", model.ZakupCtrl.LiczbaWierszyZakupow);
                    writer.WriteElementString("PodatekNaliczony", model.ZakupCtrl.PodatekNaliczony);
                    writer.WriteEndElement();
                }
                #endregion
                // Closes the root element; WriteEndDocument then ends the document before the
                // using block flushes the file.
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
    }

    /// <summary>
    /// VAT
    /// </summary>
    public class VatWriter : JPK.Xml.Writers.Writer
    {
        /// <summary>
        /// Typed as the JPK.Models.VAT model, a different class from the VatModel used by
        /// Vat2Writer despite the shared short name.
        /// </summary>
        private JPK.Models.VAT.VatModel model;
        public VatWriter(string xlsxPath) 
        { this.xlsxPath = xlsxPath; }

        /// <summary>
        /// The cast throws InvalidCastException for any model that is not a
        /// JPK.Models.VAT.VatModel.
        /// </summary>
        internal override void setModel(Model model)
        { this.model = (JPK.Models.VAT.VatModel)model; }

        protected override void Write()
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;

            using (XmlWriter writer = XmlWriter.Create(xmlTempPath, settings))
            {
                writer.WriteStartDocument();
                // Same layout as Vat2Writer but under a different root namespace, which again
                // becomes the default for every child written without a namespace argument.
                writer.WriteStartElement("JPK", "http://jpk.mf.gov.pl/wzor/2016/03/09/03094/");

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

                writer.WriteStartElement("Podmiot1");

                writer.WriteStartElement("IdentyfikatorPodmiotu");
                writer.WriteElementString("NIP", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.NIP);
                writer.WriteElementString("PelnaNazwa", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.PelnaNazwa);
                writer.WriteElementString("REGON", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.REGON);
                writer.WriteEndElement();

                writer.WriteStartElement("AdresPodmiotu");
                // In this variant every AdresPodmiotu child, including the optional NrLokalu, is
                // written in the second namespace as well.
                writer.WriteElementString("KodKraju", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.KodKraju);
                writer.WriteElementString("Wojewodztwo", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Wojewodztwo);
                writer.WriteElementString("Powiat", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Powiat);
                writer.WriteElementString("Gmina", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Gmina);
                writer.WriteElementString("Ulica", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Ulica);
                writer.WriteElementString("NrDomu", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.NrDomu);
                // Passing the namespace keeps NrLokalu in line with its siblings; as elsewhere, it
                // is omitted only when null.
                XmlForest(writer, "NrLokalu", model.Podmiot.NrLokalu, "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/");
                writer.WriteElementString("Miejscowosc", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Miejscowosc);
                writer.WriteElementString("KodPocztowy", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.KodPocztowy);
                writer.WriteElementString("Poczta", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/", model.Podmiot.Poczta);
                writer.WriteEndElement();

                writer.WriteEndElement();

                #region Sprzedaz

                // Row fields here differ from Vat2Writer: DataSprzedazy comes second, NrDokumentu
                // takes the place of DowodSprzedazy, NazwaNabywcy and AdresNabywcy are optional,
                // and the row ends at K_38.
                foreach (JPK.Models.VAT.SprzedazItem item in model.Sprzedaz)
                {
                    writer.WriteStartElement("SprzedazWiersz");
                    writer.WriteAttributeString("typ", "G");
                    writer.WriteElementString("LpSprzedazy", item.LpSprzedazy);
                    writer.WriteElementString("DataSprzedazy", item.DataSprzedazy, true);
                    writer.WriteElementString("DataWystawienia", item.DataWystawienia);
                    writer.WriteElementString("NrDokumentu", item.NrDokumentu);
                    writer.WriteElementString("NazwaNabywcy", item.NazwaNabywcy, true);
                    writer.WriteElementString("AdresNabywcy", item.AdresNabywcy, true);
                    writer.WriteElementString("K_10", item.K_10, true);
                    writer.WriteElementString("K_11", item.K_11, true);
                    writer.WriteElementString("K_12", item.K_12, true);
                    writer.WriteElementString("K_13", item.K_13, true);
                    writer.WriteElementString("K_14", item.K_14, true);
                    writer.WriteElementString("K_15", item.K_15, "K_16", item.K_16, true);
                    writer.WriteElementString("K_17", item.K_17, "K_18", item.K_18, true);
                    writer.WriteElementString("K_19", item.K_19, "K_20", item.K_20, true);
                    writer.WriteElementString("K_21", item.K_21, true);
                    writer.WriteElementString("K_22", item.K_22, true);
                    writer.WriteElementString("K_23", item.K_23, "K_24", item.K_24, true);
                    writer.WriteElementString("K_25", item.K_25, "K_26", item.K_26, true);
                    writer.WriteElementString("K_27", item.K_27, "K_28", item.K_28, true);
                    writer.WriteElementString("K_29", item.K_29, "K_30", item.K_30, true);
                    writer.WriteElementString("K_31", item.K_31, true);
                    writer.WriteElementString("K_32", item.K_32, "K_33", item.K_33, true);
                    writer.WriteElementString("K_34", item.K_34, "K_35", item.K_35, true);
                    writer.WriteElementString("K_36", item.K_36, true);
                    writer.WriteElementString("K_37", item.K_37, true);
                    writer.WriteElementString("K_38", item.K_38, true);
                    writer.WriteEndElement();
                }

                if (model.Sprzedaz.Count > 0)
                {
                    writer.WriteStartElement("SprzedazCtrl");
                    writer.WriteElementString("LiczbaWierszySprzedazy", model.SprzedazCtrl.LiczbaWierszySprzedazy);
                    writer.WriteElementString("PodatekNalezny", model.SprzedazCtrl.PodatekNalezny);
                    writer.WriteEndElement();
                }
                #endregion
                #region Zakup
                // The purchase row in this variant has no purchase date and uses K_42 through
                // K_48, with K_42/K_43 and K_44/K_45 handled as pairs.
                foreach (JPK.Models.VAT.ZakupItem item in model.Zakup)
                {
                    writer.WriteStartElement("ZakupWiersz");
                    writer.WriteAttributeString("typ", "G");
                    writer.WriteElementString("LpZakupu", item.LpZakupu);
                    writer.WriteElementString("NazwaWystawcy", item.NazwaWystawcy);
                    writer.WriteElementString("AdresWystawcy", item.AdresWystawcy);
                    writer.WriteElementString("NrIdWystawcy", item.NrIdWystawcy);
                    writer.WriteElementString("NrFaktury", item.NrFaktury);
                    writer.WriteElementString("DataWplywuFaktury", item.DataWplywuFaktury, true);
                    writer.WriteElementString("K_42", item.K_42, "K_43", item.K_43, true);
                    writer.WriteElementString("K_44", item.K_44, "K_45", item.K_45, true);
                    writer.WriteElementString("K_46", item.K_46, true);
                    writer.WriteElementString("K_47", item.K_47, true);
                    writer.WriteElementString("K_48", item.K_48, true);
                    writer.WriteEndElement();
                }

                // With no purchase items, ZakupCtrl is left out, matching the sale side.
                if (model.Zakup.Count > 0)
                {
                    writer.WriteStartElement("ZakupCtrl");
                    writer.WriteElementString("LiczbaWierszyZakupow", model.ZakupCtrl.LiczbaWierszyZakupow);
                    writer.WriteElementString("PodatekNaliczony", model.ZakupCtrl.PodatekNaliczony);
                    writer.WriteEndElement();
                }
                #endregion
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
    }
}
