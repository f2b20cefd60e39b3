/*
 * Serializes a V7K model into one indented XML document whose root is JPK, in the namespace given
 * at the root. The document has four parts in a fixed order: a header, the filing subject, a
 * declaration block with numbered positions, and a register of sales rows and purchase rows.
 * setModel must run before Write, because Write reads only the model field and that field stays
 * null until setModel assigns it. Every value is copied from the model as it stands; no totals or
 * counts are computed here.
 */
using JPK.Models.V7K;

namespace JPK.Xml.Writers
{
    /// <summary>
    /// Writer subclass for the V7K layout; the output path it writes to comes from the inherited
    /// xmlTempPath, and the spreadsheet path from its constructor.
    /// </summary>
    public class V7KWriter : Writer
    {
        /// <summary>
        /// Set only by setModel; Write dereferences it from its first element onward, so calling
        /// Write on a fresh instance throws a NullReferenceException.
        /// </summary>
        V7KModel model;

        /// <summary>
        /// Only records the spreadsheet path in the inherited field; no model is attached yet, so
        /// setModel still has to be called before any write.
        /// </summary>
        public V7KWriter(string xlsxPath) { this.xlsxPath = xlsxPath; }

        /// <summary>
        /// The cast throws an InvalidCastException when handed any Model that is not a V7KModel, so
        /// a mismatched model fails here rather than later inside Write.
        /// </summary>
        internal override void setModel(Models.Model model) { this.model = (V7KModel)model; }

        /// <summary>
        /// Emits the whole document in one pass in strict call order, so the element order in the
        /// file is exactly the order of the calls below, and moving a call moves its element.
        /// </summary>
        protected override void Write()
        {
            // Disposing the writer at the end of the using block flushes the buffered output and
            // closes the file; Indent only adds line breaks and leading spaces and does not change
            // the data.
            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(xmlTempPath, new System.Xml.XmlWriterSettings() { Indent = true }))
            {
                writer.WriteStartDocument();
                // Writing the root with a namespace makes it the default namespace, so every later
                // element started without a namespace lands in that same namespace.
                writer.WriteStartElement("JPK", "http://crd.gov.pl/wzor/2020/05/08/9394/");

                // This top-level header and the second Naglowek inside Deklaracja both read from
                // the one model.Naglowek object, each taking its own subset of its fields.
                writer.WriteStartElement("Naglowek");
                // Both attributes must come before WriteValue, because an XmlWriter throws an
                // InvalidOperationException when an attribute is added after element content.
                writer.WriteStartElement("KodFormularza");
                writer.WriteAttributeString("kodSystemowy", model.Naglowek.KodFormularza.KodSystemowy);
                writer.WriteAttributeString("wersjaSchemy", model.Naglowek.KodFormularza.WersjaSchemy);
                writer.WriteValue(model.Naglowek.KodFormularza.Value);
                writer.WriteEndElement();
                writer.WriteElementString("WariantFormularza", model.Naglowek.WariantFormularza);
                writer.WriteElementString("DataWytworzeniaJPK", model.Naglowek.DataWytworzeniaJPK);
                writer.WriteElementString("NazwaSystemu", model.Naglowek.NazwaSystemu);

                // The poz attribute is the fixed text P_7 and does not come from the model; only
                // the element text comes from CelZlozenia.
                writer.WriteStartElement("CelZlozenia");
                writer.WriteAttributeString("poz", "P_7");
                writer.WriteValue(model.Naglowek.CelZlozenia);
                writer.WriteEndElement();

                writer.WriteElementString("KodUrzedu", model.Naglowek.KodUrzedu);
                writer.WriteElementString("Rok", model.Naglowek.Rok);
                writer.WriteElementString("Miesiac", model.Naglowek.Miesiac);
                writer.WriteEndElement();//Naglowek

                // Podmiot1 holds exactly one child: OsobaFizyczna or OsobaNiefizyczna, never both.
                writer.WriteStartElement("Podmiot1");
                writer.WriteAttributeString("rola", model.Podmiot.Rola);

                // The branch depends only on whether ImiePierwsze is null; an empty string still
                // selects the OsobaFizyczna branch, while a null first name selects
                // OsobaNiefizyczna even when the other personal fields are set.
                if (model.Podmiot.ImiePierwsze != null)
                {
                    writer.WriteStartElement("OsobaFizyczna");

                    // These four elements carry a second namespace, so the writer declares it with
                    // a generated prefix; in the other branch NIP stays in the root's default
                    // namespace.
                    writer.WriteElementString("NIP", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2020/03/11/eD/DefinicjeTypy/", model.Podmiot.NIP);
                    writer.WriteElementString("ImiePierwsze", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2020/03/11/eD/DefinicjeTypy/", model.Podmiot.ImiePierwsze);
                    writer.WriteElementString("Nazwisko", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2020/03/11/eD/DefinicjeTypy/", model.Podmiot.Nazwisko);
                    writer.WriteElementString("DataUrodzenia", "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2020/03/11/eD/DefinicjeTypy/", model.Podmiot.DataUrodzenia);

                    // Plain XmlWriter.WriteElementString writes the element even when the value is
                    // null or empty, as an empty tag, so Email is always present; Telefon below
                    // goes through the project helper with its flag instead.
                    writer.WriteElementString("Email", model.Podmiot.Email);
                    XmlWriterExtensions.WriteElementString(writer, "Telefon", model.Podmiot.Telefon, true);

                    writer.WriteEndElement();//OsobaFizyczna
                }
                else
                {
                    // For this branch only NIP, PelnaNazwa, Email and Telefon are read;
                    // ImiePierwsze, Nazwisko and DataUrodzenia are ignored.
                    writer.WriteStartElement("OsobaNiefizyczna");

                    writer.WriteElementString("NIP", model.Podmiot.NIP);
                    writer.WriteElementString("PelnaNazwa", model.Podmiot.PelnaNazwa);
                    writer.WriteElementString("Email", model.Podmiot.Email);
                    XmlWriterExtensions.WriteElementString(writer, "Telefon", model.Podmiot.Telefon, true);

                    writer.WriteEndElement();//OsobaNiefizyczna
                }

                writer.WriteEndElement();//Podmiot1

                // Deklaracja wraps its own Naglowek, the numbered positions, and Pouczenia, in
                // that order.
                writer.WriteStartElement("Deklaracja");
                writer.WriteStartElement("Naglowek");

                // As with KodFormularza above, all four attributes have to be written before the
                // element text.
                writer.WriteStartElement("KodFormularzaDekl");
                writer.WriteAttributeString("kodSystemowy", model.Naglowek.KodFormularzaDekl.KodSystemowy);
                writer.WriteAttributeString("kodPodatku", model.Naglowek.KodFormularzaDekl.KodPodatku);
                writer.WriteAttributeString("rodzajZobowiazania", model.Naglowek.KodFormularzaDekl.RodzajZobowiazania);
                writer.WriteAttributeString("wersjaSchemy", model.Naglowek.KodFormularzaDekl.WersjaSchemy);
                writer.WriteValue(model.Naglowek.KodFormularzaDekl.Value);
                writer.WriteEndElement();//KodFormularzaDekl

                // WariantFormularzaDekl and Kwartal are written with the plain writer call, so
                // they appear even when their model values are null.
                writer.WriteElementString("WariantFormularzaDekl", model.Naglowek.WariantFormularzaDekl);
                writer.WriteElementString("Kwartal", model.Naglowek.Kwartal);

                writer.WriteEndElement();//Naglowek

                // Positions P_10 to P_69, then P_ORDZU, are written in ascending order; their
                // presence is decided per call, depending on which write method each one uses.
                writer.WriteStartElement("PozycjeSzczegolowe");

                // Every position written through XmlWriterExtensions.WriteElementString passes the
                // same true flag; what that flag does is decided inside the helper, not here.
                XmlWriterExtensions.WriteElementString(writer, "P_10", model.Deklaracja.P_10, true);
                XmlWriterExtensions.WriteElementString(writer, "P_11", model.Deklaracja.P_11, true);
                XmlWriterExtensions.WriteElementString(writer, "P_12", model.Deklaracja.P_12, true);
                XmlWriterExtensions.WriteElementString(writer, "P_13", model.Deklaracja.P_13, true);
                XmlWriterExtensions.WriteElementString(writer, "P_14", model.Deklaracja.P_14, true);
                XmlWriterExtensions.WriteElementString(writer, "P_15", model.Deklaracja.P_15, true);
                XmlWriterExtensions.WriteElementString(writer, "P_16", model.Deklaracja.P_16, true);
                XmlWriterExtensions.WriteElementString(writer, "P_17", model.Deklaracja.P_17, true);
                XmlWriterExtensions.WriteElementString(writer, "P_18", model.Deklaracja.P_18, true);
                XmlWriterExtensions.WriteElementString(writer, "P_19", model.Deklaracja.P_19, true);
                XmlWriterExtensions.WriteElementString(writer, "P_20", model.Deklaracja.P_20, true);
                XmlWriterExtensions.WriteElementString(writer, "P_21", model.Deklaracja.P_21, true);
                XmlWriterExtensions.WriteElementString(writer, "P_22", model.Deklaracja.P_22, true);
                XmlWriterExtensions.WriteElementString(writer, "P_23", model.Deklaracja.P_23, true);
                XmlWriterExtensions.WriteElementString(writer, "P_24", model.Deklaracja.P_24, true);
                XmlWriterExtensions.WriteElementString(writer, "P_25", model.Deklaracja.P_25, true);
                XmlWriterExtensions.WriteElementString(writer, "P_26", model.Deklaracja.P_26, true);
                XmlWriterExtensions.WriteElementString(writer, "P_27", model.Deklaracja.P_27, true);
                XmlWriterExtensions.WriteElementString(writer, "P_28", model.Deklaracja.P_28, true);
                XmlWriterExtensions.WriteElementString(writer, "P_29", model.Deklaracja.P_29, true);
                XmlWriterExtensions.WriteElementString(writer, "P_30", model.Deklaracja.P_30, true);
                XmlWriterExtensions.WriteElementString(writer, "P_31", model.Deklaracja.P_31, true);
                XmlWriterExtensions.WriteElementString(writer, "P_32", model.Deklaracja.P_32, true);
                XmlWriterExtensions.WriteElementString(writer, "P_33", model.Deklaracja.P_33, true);
                XmlWriterExtensions.WriteElementString(writer, "P_34", model.Deklaracja.P_34, true);
                XmlWriterExtensions.WriteElementString(writer, "P_35", model.Deklaracja.P_35, true);
                XmlWriterExtensions.WriteElementString(writer, "P_36", model.Deklaracja.P_36, true);
                XmlWriterExtensions.WriteElementString(writer, "P_37", model.Deklaracja.P_37, true);
                // P_38 goes through the plain XmlWriter call, unlike its neighbours, so it is
                // emitted in every document, as an empty element when the model value is null or
                // empty.
                writer.WriteElementString("P_38", model.Deklaracja.P_38);
                XmlWriterExtensions.WriteElementString(writer, "P_39", model.Deklaracja.P_39, true);
                XmlWriterExtensions.WriteElementString(writer, "P_40", model.Deklaracja.P_40, true);
                XmlWriterExtensions.WriteElementString(writer, "P_41", model.Deklaracja.P_41, true);
                XmlWriterExtensions.WriteElementString(writer, "P_42", model.Deklaracja.P_42, true);
                XmlWriterExtensions.WriteElementString(writer, "P_43", model.Deklaracja.P_43, true);
                XmlWriterExtensions.WriteElementString(writer, "P_44", model.Deklaracja.P_44, true);
                XmlWriterExtensions.WriteElementString(writer, "P_45", model.Deklaracja.P_45, true);
                XmlWriterExtensions.WriteElementString(writer, "P_46", model.Deklaracja.P_46, true);
                XmlWriterExtensions.WriteElementString(writer, "P_47", model.Deklaracja.P_47, true);
                XmlWriterExtensions.WriteElementString(writer, "P_48", model.Deklaracja.P_48, true);
                XmlWriterExtensions.WriteElementString(writer, "P_49", model.Deklaracja.P_49, true);
                XmlWriterExtensions.WriteElementString(writer, "P_50", model.Deklaracja.P_50, true);
                // P_51, like P_38, uses the plain call and so is always present in the output.
                writer.WriteElementString("P_51", model.Deklaracja.P_51);
                XmlWriterExtensions.WriteElementString(writer, "P_52", model.Deklaracja.P_52, true);
                XmlWriterExtensions.WriteElementString(writer, "P_53", model.Deklaracja.P_53, true);
                XmlWriterExtensions.WriteElementString(writer, "P_54", model.Deklaracja.P_54, true);
                XmlWriterExtensions.WriteElementString(writer, "P_55", model.Deklaracja.P_55, true);
                XmlWriterExtensions.WriteElementString(writer, "P_56", model.Deklaracja.P_56, true);
                XmlWriterExtensions.WriteElementString(writer, "P_57", model.Deklaracja.P_57, true);
                XmlWriterExtensions.WriteElementString(writer, "P_58", model.Deklaracja.P_58, true);
                XmlWriterExtensions.WriteElementString(writer, "P_59", model.Deklaracja.P_59, true);
                XmlWriterExtensions.WriteElementString(writer, "P_60", model.Deklaracja.P_60, true);
                XmlWriterExtensions.WriteElementString(writer, "P_61", model.Deklaracja.P_61, true);
                XmlWriterExtensions.WriteElementString(writer, "P_62", model.Deklaracja.P_62, true);
                XmlWriterExtensions.WriteElementString(writer, "P_63", model.Deklaracja.P_63, true);
                XmlWriterExtensions.WriteElementString(writer, "P_64", model.Deklaracja.P_64, true);
                XmlWriterExtensions.WriteElementString(writer, "P_65", model.Deklaracja.P_65, true);
                XmlWriterExtensions.WriteElementString(writer, "P_66", model.Deklaracja.P_66, true);
                XmlWriterExtensions.WriteElementString(writer, "P_67", model.Deklaracja.P_67, true);
                XmlWriterExtensions.WriteElementString(writer, "P_68", model.Deklaracja.P_68, true);
                XmlWriterExtensions.WriteElementString(writer, "P_69", model.Deklaracja.P_69, true);
                XmlWriterExtensions.WriteElementString(writer, "P_ORDZU", model.Deklaracja.P_ORDZU, true);

                writer.WriteEndElement();//PozycjeSzczegolowe

                // Pouczenia follows PozycjeSzczegolowe and is written with the plain call, so it
                // always appears inside Deklaracja.
                writer.WriteElementString("Pouczenia", model.Deklaracja.Pouczenia);

                writer.WriteEndElement();//Deklaracja

                // Ewidencja lists every sales row, then the sales control block, then every
                // purchase row, then the purchase control block, always in that order.
                writer.WriteStartElement("Ewidencja");

                // A null model.Sprzedaz throws a NullReferenceException here; an empty list just
                // writes no SprzedazWiersz elements.
                foreach (SprzedazItem Sprzedaz in model.Sprzedaz)
                {
                    writer.WriteStartElement("SprzedazWiersz");

                    // LpSprzedazy and the four contractor and document fields after it use the
                    // plain call, so each row always carries them; the remaining row fields go
                    // through the helper.
                    writer.WriteElementString("LpSprzedazy", Sprzedaz.LpSprzedazy);
                    XmlWriterExtensions.WriteElementString(writer, "KodKrajuNadaniaTIN", Sprzedaz.KodKrajuNadaniaTin, true);
                    writer.WriteElementString("NrKontrahenta", Sprzedaz.NrKontrahenta);
                    writer.WriteElementString("NazwaKontrahenta", Sprzedaz.NazwaKontrahenta);
                    writer.WriteElementString("DowodSprzedazy", Sprzedaz.DowodSprzedazy);
                    writer.WriteElementString("DataWystawienia", Sprzedaz.DataWystawienia);
                    XmlWriterExtensions.WriteElementString(writer, "DataSprzedazy", Sprzedaz.DataSprzedazy, true);
                    XmlWriterExtensions.WriteElementString(writer, "TypDokumentu", Sprzedaz.TypDokumentu, true);
                    XmlWriterExtensions.WriteElementString(writer, "GTU_01", Sprzedaz.GTU_01, true);
                    XmlWriterExtensions.WriteElementString(writer, "GTU_02", Sprzedaz.GTU_02, true);
                    XmlWriterExtensions.WriteElementString(writer, "GTU_03", Sprzedaz.GTU_03, true);
                    XmlWriterExtensions.WriteElementString(writer, "GTU_04", Sprzedaz.GTU_04, true);
                    XmlWriterExtensions.WriteElementString(writer, "GTU_05", Sprzedaz.GTU_05, true);
                    XmlWriterExtensions.WriteElementString(writer, "GTU_06", Sprzedaz.GTU_06, true);
                    XmlWriterExtensions.WriteElementString(writer, "GTU_07", Sprzedaz.GTU_07, true);
                    XmlWriterExtensions.WriteElementString(writer, "GTU_08", Sprzedaz.GTU_08, true);
                    XmlWriterExtensions.WriteElementString(writer, "GTU_09", Sprzedaz.GTU_09, true);
                    XmlWriterExtensions.WriteElementString(writer, "GTU_10", Sprzedaz.GTU_10, true);
                    XmlWriterExtensions.WriteElementString(writer, "GTU_11", Sprzedaz.GTU_11, true);
                    XmlWriterExtensions.WriteElementString(writer, "GTU_12", Sprzedaz.GTU_12, true);
                    XmlWriterExtensions.WriteElementString(writer, "GTU_13", Sprzedaz.GTU_13, true);
                    XmlWriterExtensions.WriteElementString(writer, "SW", Sprzedaz.SW, true);
                    XmlWriterExtensions.WriteElementString(writer, "EE", Sprzedaz.EE, true);
                    XmlWriterExtensions.WriteElementString(writer, "TP", Sprzedaz.TP, true);
                    XmlWriterExtensions.WriteElementString(writer, "TT_WNT", Sprzedaz.TT_WNT, true);
                    XmlWriterExtensions.WriteElementString(writer, "TT_D", Sprzedaz.TT_D, true);
                    XmlWriterExtensions.WriteElementString(writer, "MR_T", Sprzedaz.MR_T, true);
                    XmlWriterExtensions.WriteElementString(writer, "MR_UZ", Sprzedaz.MR_UZ, true);
                    XmlWriterExtensions.WriteElementString(writer, "I_42", Sprzedaz.I_42, true);
                    XmlWriterExtensions.WriteElementString(writer, "I_63", Sprzedaz.I_63, true);
                    XmlWriterExtensions.WriteElementString(writer, "B_SPV", Sprzedaz.B_SPV, true);
                    XmlWriterExtensions.WriteElementString(writer, "B_SPV_DOSTAWA", Sprzedaz.B_SPV_Dostawa, true);
                    XmlWriterExtensions.WriteElementString(writer, "B_MPV_PROWIZJA", Sprzedaz.B_MPV_Prowizja, true);
                    XmlWriterExtensions.WriteElementString(writer, "MPP", Sprzedaz.MPP, true);
                    XmlWriterExtensions.WriteElementString(writer, "KorektaPodstawyOpodt", Sprzedaz.KorektaPodstawyOpodatkowania, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_10", Sprzedaz.K_10, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_11", Sprzedaz.K_11, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_12", Sprzedaz.K_12, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_13", Sprzedaz.K_13, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_14", Sprzedaz.K_14, true);
                    // K_15/K_16 and the other value pairs below go through a two-name overload of
                    // the helper, which receives both names and both values in one call, unlike
                    // the single-field calls around them.
                    XmlWriterExtensions.WriteElementString(writer, "K_15", Sprzedaz.K_15, "K_16", Sprzedaz.K_16, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_17", Sprzedaz.K_17, "K_18", Sprzedaz.K_18, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_19", Sprzedaz.K_19, "K_20", Sprzedaz.K_20, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_21", Sprzedaz.K_21, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_22", Sprzedaz.K_22, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_23", Sprzedaz.K_23, "K_24", Sprzedaz.K_24, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_25", Sprzedaz.K_25, "K_26", Sprzedaz.K_26, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_27", Sprzedaz.K_27, "K_28", Sprzedaz.K_28, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_29", Sprzedaz.K_29, "K_30", Sprzedaz.K_30, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_31", Sprzedaz.K_31, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_32", Sprzedaz.K_32, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_33", Sprzedaz.K_33, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_34", Sprzedaz.K_34, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_35", Sprzedaz.K_35, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_36", Sprzedaz.K_36, true);
                    XmlWriterExtensions.WriteElementString(writer, "SprzedazVAT_Marza", Sprzedaz.SprzedazVAT_Marza, true);

                    // Closes SprzedazWiersz; each loop pass must open and close exactly one row
                    // element.
                    writer.WriteEndElement();
                }

                // The control block is tied to the row count: with 0 sales rows neither rows nor
                // SprzedazCtrl are written, and with 3 rows the file gets 3 SprzedazWiersz
                // followed by one SprzedazCtrl. Its figures are copied from model.SprzedazCtrl and
                // are not checked against the rows.
                if (model.Sprzedaz.Count > 0)
                {
                    writer.WriteStartElement("SprzedazCtrl");

                    writer.WriteElementString("LiczbaWierszySprzedazy", model.SprzedazCtrl.LiczbaWierszySprzedazy);
                    writer.WriteElementString("PodatekNalezny", model.SprzedazCtrl.PodatekNalezny);

                    writer.WriteEndElement();
                }

                // Same pattern as the sales loop: a null model.Zakup throws, an empty list writes
                // nothing.
                foreach (ZakupItem Zakup in model.Zakup)
                {
                    writer.WriteStartElement("ZakupWiersz");

                    // LpZakupu, the supplier fields and DataZakupu always appear through the plain
                    // call; DataWplywu, DokumentZakupu and the flags and amounts after them go
                    // through the helper.
                    writer.WriteElementString("LpZakupu", Zakup.LpZakupu);
                    XmlWriterExtensions.WriteElementString(writer, "KodKrajuNadaniaTIN", Zakup.KodKrajuNadaniaTIN, true);
                    writer.WriteElementString("NrDostawcy", Zakup.NrDostawcy);
                    writer.WriteElementString("NazwaDostawcy", Zakup.NazwaDostawcy);
                    writer.WriteElementString("DowodZakupu", Zakup.DowodZakupu);
                    writer.WriteElementString("DataZakupu", Zakup.DataZakupu);
                    XmlWriterExtensions.WriteElementString(writer, "DataWplywu", Zakup.DataWplywu, true);
                    XmlWriterExtensions.WriteElementString(writer, "DokumentZakupu", Zakup.DokumentZakupu, true);
                    XmlWriterExtensions.WriteElementString(writer, "MPP", Zakup.MPP, true);
                    XmlWriterExtensions.WriteElementString(writer, "IMP", Zakup.IMP, true);
                    // K_40/K_41 and K_42/K_43 use the paired overload; K_44 to K_47 are written
                    // one at a time.
                    XmlWriterExtensions.WriteElementString(writer, "K_40", Zakup.K_40, "K_41", Zakup.K_41, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_42", Zakup.K_42, "K_43", Zakup.K_43, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_44", Zakup.K_44, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_45", Zakup.K_45, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_46", Zakup.K_46, true);
                    XmlWriterExtensions.WriteElementString(writer, "K_47", Zakup.K_47, true);
                    XmlWriterExtensions.WriteElementString(writer, "ZakupVAT_Marza", Zakup.ZakupVATMarza, true);

                    writer.WriteEndElement();
                }

                // ZakupCtrl is written only when at least one purchase row exists, with its two
                // values taken as given from model.ZakupCtrl.
                if (model.Zakup.Count > 0)
                {
                    writer.WriteStartElement("ZakupCtrl");

                    writer.WriteElementString("LiczbaWierszyZakupow", model.ZakupCtrl.LiczbaWierszyZakupow);
                    writer.WriteElementString("PodatekNaliczony", model.ZakupCtrl.PodatekNaliczony);

                    writer.WriteEndElement();
                }

                // These two calls close Ewidencja and the root; each WriteEndElement closes the
                // innermost open element, so they must match the earlier starts one for one.
                writer.WriteEndElement();//Ewidencja
                writer.WriteEndElement();//JPK
                // WriteEndDocument would also close any elements still open, but the explicit
                // calls above keep the nesting visible and balanced.
                writer.WriteEndDocument();
            }
        }
    }
}
