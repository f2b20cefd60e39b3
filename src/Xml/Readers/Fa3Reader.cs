/*
 * Reads an FA3 JPK XML file forward-only into an FaModel, turning each known section (Naglowek,
 * Podmiot1, Faktura, FakturaCtrl, FakturaWiersz, FakturaWierszCtrl, Zamowienie, ZamowienieCtrl)
 * into model properties or list items that hold the raw element text. Read walks the document with
 * the inherited reader. When a section's start tag appears, an inner loop consumes that section up
 * to its matching end tag and then hands control back to the outer loop. Before each section or
 * repeated item, the inherited validationErrorMessage and validationWarningMessage fields are
 * cleared, and at its end tag the error text is copied into that part's Error property. Demo
 * clients have repeated items admitted only while a list count stays below AppConfig.DemoLinesNo,
 * while other clients must have the subject's NIP on their list and may read in chunks bounded by
 * the buffer argument.
 */
using System;
using System.Linq;
using JPK.Models;
using JPK.Models.FA3;
using JPK.Helpers;
using System.Xml.Schema;
using System.Windows;

namespace JPK.Xml.Readers
{
    /// <summary>
    /// Reader subclass for the FA3 layout. All parsing lives in Read, which uses the base class's
    /// reader and the two validation message fields as state shared across every section.
    /// </summary>
    public class Fa3Reader : Reader
    {
        /// <summary>
        /// Picks the FA3 entry from JpkProp.Values and passes it, together with the file path and
        /// the validation flag, to the Reader constructor; no state of its own is set up here.
        /// </summary>
        public Fa3Reader(string xmlPath, bool validate) : base(JpkProp.Values[JpkType.FA3], xmlPath, validate){}

        /// <summary>
        /// Parses from the reader's current position until the document ends or the buffer limit
        /// stops it, and returns the filled FaModel. A buffer of 0 means no limit; otherwise the
        /// loop stops after buffer outer Read calls, for non-demo clients only. Because reader is a
        /// field and is not created here, a later call carries on where this one stopped, but fills
        /// a new FaModel.
        /// </summary>
        public override Model Read(int buffer)
        {
            // Counts outer-loop Read calls only. Nodes consumed inside a section's inner loop are
            // not counted, so a whole Faktura with dozens of children adds just one here.
            int currentLines = 0;
            FaModel model = new FaModel();

            // Assumed complete up front; only the chunk stop at the bottom of the loop clears it,
            // so a caller can tell a partial read from a full one.
            model.LoadFinished = true;

            // Each pass reads one node and tests it against every section name in turn. The tests
            // are separate ifs, not else-ifs, which works because a matched section's inner loop
            // leaves the reader on that section's end tag, and that end tag passes none of the
            // later tests.
            while (reader.Read())
            {
                currentLines++;
                // Skips whitespace, comments and processing instructions, so the name tests below
                // see an element, text or end tag; the counter has already been bumped once for
                // this pass.
                reader.MoveToContent();
                // The NodeType test, repeated on every section check, keeps a closing tag from
                // opening a section; it matters where the outer loop meets a closing tag itself,
                // as with repeated items skipped in demo mode.
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // Cleared so that the Error stored at this section's end tag holds only what
                    // was put into the field after this point, not text left over from an earlier
                    // section.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    // Consumes the section's children up to its closing tag; if the document ends
                    // first, Read returns false and the loop ends without storing Error.
                    while (reader.Read())
                    {
                        // Matching is by local name, so namespace prefixes do not matter. The
                        // reader is left on this end tag, which is what stops the later section
                        // tests in the same outer pass.
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            model.Naglowek.Error = validationErrorMessage;
                            break;
                        }
                        // Only start tags are dispatched; text nodes and the end tags that
                        // ReadString leaves the reader on fall through to the next Read.
                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            // Children with names not listed are ignored, and a repeated child
                            // overwrites the value stored by an earlier one.
                            switch (reader.LocalName)
                            {
                                case "KodFormularza":
                                    // Attributes are read first because ReadString moves the
                                    // reader off the start tag, after which GetAttribute would no
                                    // longer see this element's attributes; a missing attribute
                                    // yields null.
                                    model.Naglowek.KodFormularza.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                    model.Naglowek.KodFormularza.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
                                    // ReadString returns the element's text and, for a text-only
                                    // element, leaves the reader on its end tag, so the next Read
                                    // moves to the following sibling.
                                    model.Naglowek.KodFormularza.Value = reader.ReadString();
                                    break;
                                case "WariantFormularza":
                                    model.Naglowek.WariantFormularza = reader.ReadString();
                                    break;
                                case "CelZlozenia":
                                    model.Naglowek.CelZlozenia = reader.ReadString();
                                    break;
                                // Dates and codes are kept as the raw strings from the file;
                                // nothing here parses them or checks their format.
                                case "DataWytworzeniaJPK":
                                    model.Naglowek.DataWytworzeniaJPK = reader.ReadString();
                                    break;
                                case "DataOd":
                                    model.Naglowek.DataOd = reader.ReadString();
                                    break;
                                case "DataDo":
                                    model.Naglowek.DataDo = reader.ReadString();
                                    break;
                                case "KodUrzedu":
                                    model.Naglowek.KodUrzedu = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }
                // Subject section. Its three nested blocks each get their own loop bounded by
                // their own end tag, so child names such as KodKraju that occur in both address
                // blocks land in different properties.
                if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // Reset only here and not in the nested blocks, so Podmiot.Error collects
                    // whatever was set during the whole Podmiot1 element.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Podmiot1") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            model.Podmiot.Error = validationErrorMessage;
                            break;
                        }
                        // Identifier block; it holds the NIP that is checked against
                        // AppConfig.Client.NipList below.
                        if (reader.LocalName.Equals("IdentyfikatorPodmiotu") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                        {
                            // Runs until the block's own closing tag, after which the Podmiot1
                            // loop resumes and tests the same end tag against the address block
                            // names, which it does not match.
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("IdentyfikatorPodmiotu") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                {
                                    break;
                                }
                                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "NIP":
                                            model.Podmiot.NIP = reader.ReadString();
                                            // Non-demo clients must have this NIP in
                                            // AppConfig.Client.NipList, while demo clients skip
                                            // the check. For example, a non-demo client whose list
                                            // holds only one number and a file with a different
                                            // NIP gets the exception here, so nothing that follows
                                            // in the file is loaded.
                                            if (!AppConfig.Client.NipList.Contains(model.Podmiot.NIP) && !AppConfig.Client.IsDemo)
                                            {
                                                // The exception propagates out of Read, so the
                                                // partly filled model is never returned.
                                                throw new NipException(LanguageHelper.getName("msg", "brak_nip_w_licencji"));
                                            }
                                            break;
                                        case "PelnaNazwa":
                                            model.Podmiot.PelnaNazwa = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                        }
                        // Domestic address block; each recognised child maps one to one onto a
                        // Podmiot property of the same name.
                        if (reader.LocalName.Equals("AdresPodmiotu") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                        {
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("AdresPodmiotu") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                {
                                    break;
                                }
                                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        // These names also occur in AdresPodmiotu2; only the
                                        // enclosing loop decides which set of properties receives
                                        // the value.
                                        case "KodKraju":
                                            model.Podmiot.KodKraju= reader.ReadString();
                                            break;
                                        case "Wojewodztwo":
                                            model.Podmiot.Wojewodztwo = reader.ReadString();
                                            break;
                                        case "Powiat":
                                            model.Podmiot.Powiat = reader.ReadString();
                                            break;
                                        case "Gmina":
                                            model.Podmiot.Gmina = reader.ReadString();
                                            break;
                                        case "Ulica":
                                            model.Podmiot.Ulica = reader.ReadString();
                                            break;
                                        case "NrDomu":
                                            model.Podmiot.NrDomu = reader.ReadString();
                                            break;
                                        case "NrLokalu":
                                            model.Podmiot.NrLokalu = reader.ReadString();
                                            break;
                                        case "Miejscowosc":
                                            model.Podmiot.Miejscowosc = reader.ReadString();
                                            break;
                                        case "KodPocztowy":
                                            model.Podmiot.KodPocztowy = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                        }
                        // Second address block, whose children reuse the names from AdresPodmiotu
                        // but are stored in the Zagraniczny-prefixed properties; NrDomu, Ulica and
                        // the rest follow the same mapping.
                        if (reader.LocalName.Equals("AdresPodmiotu2") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                        {
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("AdresPodmiotu2") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                {
                                    break;
                                }
                                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "KodKraju":
                                            model.Podmiot.ZagranicznyKodKraju = reader.ReadString();
                                            break;
                                        case "KodPocztowy":
                                            model.Podmiot.ZagranicznyKodPocztowy = reader.ReadString();
                                            break;
                                        case "Miejscowosc":
                                            model.Podmiot.ZagranicznyMiejscowosc = reader.ReadString();
                                            break;
                                        case "Ulica":
                                            model.Podmiot.ZagranicznyUlica = reader.ReadString();
                                            break;
                                        case "NrDomu":
                                            model.Podmiot.ZagranicznyNrDomu = reader.ReadString();
                                            break;
                                        case "NrLokalu":
                                            model.Podmiot.ZagranicznyNrLokalu = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Invoice header, repeated once per invoice; each start tag that passes the gate
                // creates one FakturaItem appended to model.Faktura.
                if (reader.LocalName.Equals("Faktura") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // Non-demo clients read every invoice. In demo mode with DemoLinesNo of 3, the
                    // first three are read, and from the fourth on this block is skipped: the
                    // outer loop walks through that invoice's children node by node, matches no
                    // section name, and its closing tag is turned away by the EndElement tests.
                    if (!AppConfig.Client.IsDemo || model.Faktura.Count < AppConfig.DemoLinesNo)
                    {
                        // Reset per invoice so that each item's Error holds only what was set
                        // while that invoice was read.
                        validationErrorMessage = "";
                        validationWarningMessage = "";
                        // A new item per element, so no values carry over from the previous
                        // invoice; children absent from this invoice leave FakturaItem's defaults
                        // in place.
                        FakturaItem obj = new FakturaItem();
                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("Faktura") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                            {
                                // Error is stored only when the closing tag is reached; if the
                                // document runs out first, the item is still added below with
                                // Error unchanged.
                                obj.Error = validationErrorMessage;
                                break;
                            }
                            if (reader.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                switch (reader.LocalName)
                                {
                                    // Every recognised child is copied as text into the property
                                    // of the same name. Their order within the invoice does not
                                    // matter, and unknown children are passed over.
                                    case "KodWaluty":
                                        obj.KodWaluty = reader.ReadString();
                                        break;
                                    case "P_1":
                                        obj.P_1 = reader.ReadString();
                                        break;
                                    case "P_2A":
                                        obj.P_2A = reader.ReadString();
                                        break;
                                    case "P_3A":
                                        obj.P_3A = reader.ReadString();
                                        break;
                                    case "P_3B":
                                        obj.P_3B = reader.ReadString();
                                        break;
                                    case "P_3C":
                                        obj.P_3C = reader.ReadString();
                                        break;
                                    case "P_3D":
                                        obj.P_3D = reader.ReadString();
                                        break;
                                    case "P_4A":
                                        obj.P_4A = reader.ReadString();
                                        break;
                                    case "P_4B":
                                        obj.P_4B = reader.ReadString();
                                        break;
                                    case "P_5A":
                                        obj.P_5A = reader.ReadString();
                                        break;
                                    case "P_5B":
                                        obj.P_5B = reader.ReadString();
                                        break;
                                    case "P_6":
                                        obj.P_6 = reader.ReadString();
                                        break;
                                    case "P_13_1":
                                        obj.P_13_1 = reader.ReadString();
                                        break;
                                    case "P_14_1":
                                        obj.P_14_1 = reader.ReadString();
                                        break;
                                    case "P_14_1W":
                                        obj.P_14_1W = reader.ReadString();
                                        break;
                                    case "P_13_2":
                                        obj.P_13_2 = reader.ReadString();
                                        break;
                                    case "P_14_2":
                                        obj.P_14_2 = reader.ReadString();
                                        break;
                                    case "P_14_2W":
                                        obj.P_14_2W = reader.ReadString();
                                        break;
                                    case "P_13_3":
                                        obj.P_13_3 = reader.ReadString();
                                        break;
                                    case "P_14_3":
                                        obj.P_14_3 = reader.ReadString();
                                        break;
                                    case "P_14_3W":
                                        obj.P_14_3W = reader.ReadString();
                                        break;
                                    case "P_13_4":
                                        obj.P_13_4 = reader.ReadString();
                                        break;
                                    case "P_14_4":
                                        obj.P_14_4 = reader.ReadString();
                                        break;
                                    case "P_14_4W":
                                        obj.P_14_4W = reader.ReadString();
                                        break;
                                    case "P_13_5":
                                        obj.P_13_5 = reader.ReadString();
                                        break;
                                    case "P_13_6":
                                        obj.P_13_6 = reader.ReadString();
                                        break;
                                    case "P_13_7":
                                        obj.P_13_7 = reader.ReadString();
                                        break;
                                    case "P_15":
                                        obj.P_15 = reader.ReadString();
                                        break;
                                    case "P_16":
                                        obj.P_16 = reader.ReadString();
                                        break;
                                    case "P_17":
                                        obj.P_17 = reader.ReadString();
                                        break;
                                    case "P_18":
                                        obj.P_18 = reader.ReadString();
                                        break;
                                    case "P_18A":
                                        obj.P_18A = reader.ReadString();
                                        break;
                                    case "P_19":
                                        obj.P_19 = reader.ReadString();
                                        break;
                                    case "P_19A":
                                        obj.P_19A = reader.ReadString();
                                        break;
                                    case "P_19B":
                                        obj.P_19B = reader.ReadString();
                                        break;
                                    case "P_19C":
                                        obj.P_19C = reader.ReadString();
                                        break;
                                    case "P_20":
                                        obj.P_20 = reader.ReadString();
                                        break;
                                    case "P_20A":
                                        obj.P_20A = reader.ReadString();
                                        break;
                                    case "P_20B":
                                        obj.P_20B = reader.ReadString();
                                        break;
                                    case "P_21":
                                        obj.P_21 = reader.ReadString();
                                        break;
                                    case "P_21A":
                                        obj.P_21A = reader.ReadString();
                                        break;
                                    case "P_21B":
                                        obj.P_21B = reader.ReadString();
                                        break;
                                    case "P_21C":
                                        obj.P_21C = reader.ReadString();
                                        break;
                                    case "P_22":
                                        obj.P_22 = reader.ReadString();
                                        break;
                                    case "P_22A":
                                        obj.P_22A = reader.ReadString();
                                        break;
                                    case "P_22B":
                                        obj.P_22B = reader.ReadString();
                                        break;
                                    case "P_22C":
                                        obj.P_22C = reader.ReadString();
                                        break;
                                    case "P_23":
                                        obj.P_23 = reader.ReadString();
                                        break;
                                    case "P_106E_2":
                                        obj.P_106E_2 = reader.ReadString();
                                        break;
                                    case "P_106E_3":
                                        obj.P_106E_3 = reader.ReadString();
                                        break;
                                    case "P_106E_3A":
                                        obj.P_106E_3A = reader.ReadString();
                                        break;
                                    case "RodzajFaktury":
                                        obj.RodzajFaktury = reader.ReadString();
                                        break;
                                    case "PrzyczynaKorekty":
                                        obj.PrzyczynaKorekty = reader.ReadString();
                                        break;
                                    case "NrFaKorygowanej":
                                        obj.NrFaKorygowanej = reader.ReadString();
                                        break;
                                    case "OkresFaKorygowanej":
                                        obj.OkresFaKorygowanej = reader.ReadString();
                                        break;
                                    case "NrFaZaliczkowej":
                                        obj.NrFaZaliczkowej = reader.ReadString();
                                        break;
                                }
                            }
                        }
                        // Added only after the inner loop has finished, so the list never holds a
                        // half-read invoice while parsing continues.
                        model.Faktura.Add(obj);
                    }
                }
                // Invoice control block, read once into model.FakturaCtrl. Its count and total are
                // stored as text and are not compared here with the invoices collected above.
                if (reader.LocalName.Equals("FakturaCtrl") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("FakturaCtrl") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            model.FakturaCtrl.Error = validationErrorMessage;
                            break;
                        }
                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                // A second FakturaCtrl element in the file would overwrite these
                                // values, since the same model.FakturaCtrl object is reused.
                                case "LiczbaFaktur":
                                    model.FakturaCtrl.LiczbaFaktur = reader.ReadString();
                                    break;
                                case "WartoscFaktur":
                                    model.FakturaCtrl.WartoscFaktur = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }
                // Invoice line, repeated; it works like Faktura but fills a FakturaWierszItem. In
                // demo mode the gate checks the number of lines already in model.FakturaWiersz.
                if (reader.LocalName.Equals("FakturaWiersz") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    if (!AppConfig.Client.IsDemo || model.FakturaWiersz.Count < AppConfig.DemoLinesNo)
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";
                        // Fresh item per line; children not present keep FakturaWierszItem's
                        // defaults.
                        FakturaWierszItem obj = new FakturaWierszItem();
                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("FakturaWiersz") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                            {
                                obj.Error = validationErrorMessage;
                                break;
                            }
                            if (reader.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                switch (reader.LocalName)
                                {
                                    // Line fields are copied as text into properties of the same
                                    // name; any other child is skipped.
                                    case "P_2B":
                                        obj.P_2B = reader.ReadString();
                                        break;
                                    case "P_7":
                                        obj.P_7 = reader.ReadString();
                                        break;
                                    case "P_8A":
                                        obj.P_8A = reader.ReadString();
                                        break;
                                    case "P_8B":
                                        obj.P_8B = reader.ReadString();
                                        break;
                                    case "P_9A":
                                        obj.P_9A = reader.ReadString();
                                        break;
                                    case "P_9B":
                                        obj.P_9B = reader.ReadString();
                                        break;
                                    case "P_10":
                                        obj.P_10 = reader.ReadString();
                                        break;
                                    case "P_11":
                                        obj.P_11 = reader.ReadString();
                                        break;
                                    case "P_11A":
                                        obj.P_11A = reader.ReadString();
                                        break;
                                    case "P_12":
                                        obj.P_12 = reader.ReadString();
                                        break;
                                }
                            }
                        }
                        // Appended after its closing tag, in document order, so list positions
                        // follow the order of lines in the file.
                        model.FakturaWiersz.Add(obj);
                    }
                }
                // Control block for invoice lines, read once into model.FakturaWierszCtrl, again
                // as unparsed text.
                if (reader.LocalName.Equals("FakturaWierszCtrl") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("FakturaWierszCtrl") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            model.FakturaWierszCtrl.Error = validationErrorMessage;
                            break;
                        }
                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "LiczbaWierszyFaktur":
                                    model.FakturaWierszCtrl.LiczbaWierszyFaktur = reader.ReadString();
                                    break;
                                case "WartoscWierszyFaktur":
                                    model.FakturaWierszCtrl.WartoscWierszyFaktur = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }
                // Order element, repeated. Unlike the other sections it mixes plain fields with
                // nested ZamowienieWiersz rows, and the rows are gathered into the order's own
                // list.
                if (reader.LocalName.Equals("Zamowienie") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // In demo mode the order is read only while model.FakturaWiersz.Count is below
                    // DemoLinesNo; otherwise its contents pass through the outer loop unread.
                    if (!AppConfig.Client.IsDemo || model.FakturaWiersz.Count < AppConfig.DemoLinesNo)
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";
                        ZamowienieItem obj = new ZamowienieItem();
                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("Zamowienie") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                            {
                                obj.Error = validationErrorMessage;
                                break;
                            }
                            // The two order fields are matched by name with an EndElement test
                            // instead of a switch on start tags. After ReadString, the reader sits
                            // on the field's end tag, which fails this test, the next one and the
                            // ZamowienieWiersz test.
                            if (reader.LocalName.Equals("P_2AZ") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                            {
                                obj.P_2AZ = reader.ReadString();
                            }
                            if (reader.LocalName.Equals("WartoscZamowienia") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                            {
                                 obj.WartoscZamowienia = reader.ReadString();
                            }
                            // Each row start tag that passes the gate builds one
                            // ZamowienieWierszItem; the row's inner loop ends at its closing tag,
                            // and the order loop then carries on with the next sibling.
                            if (reader.LocalName.Equals("ZamowienieWiersz") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                            {
                                // Same gate as for the order, tested again for every row. A
                                // skipped row's children are passed over by the order loop, since
                                // none of them is named P_2AZ, WartoscZamowienia or
                                // ZamowienieWiersz.
                                if (!AppConfig.Client.IsDemo || model.FakturaWiersz.Count < AppConfig.DemoLinesNo)
                                {
                                    // Clearing here means the row's Error holds only what was set
                                    // while this row was read.
                                    validationErrorMessage = "";
                                    validationWarningMessage = "";
                                    ZamowienieWierszItem obj1 = new ZamowienieWierszItem();
                                    // The row copies the order-level values read so far, so it
                                    // carries them only if P_2AZ and WartoscZamowienia come before
                                    // the row in the file; a row that precedes them gets whatever
                                    // the new ZamowienieItem held.
                                    obj1.P_2AZ = obj.P_2AZ;
                                    obj1.WartoscZamowienia = obj.WartoscZamowienia;
                                    while (reader.Read())
                                    {
                                        if (reader.LocalName.Equals("ZamowienieWiersz") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                        {
                                            obj1.Error = validationErrorMessage;
                                            break;
                                        }
                                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                                        {
                                            switch (reader.LocalName)
                                            {
                                                // Row fields are copied as text; unknown children
                                                // inside a row are ignored.
                                                case "P_7Z":
                                                    obj1.P_7Z = reader.ReadString();
                                                    break;
                                                case "P_8AZ":
                                                    obj1.P_8AZ = reader.ReadString();
                                                    break;
                                                case "P_8BZ":
                                                    obj1.P_8BZ = reader.ReadString();
                                                    break;
                                                case "P_9AZ":
                                                    obj1.P_9AZ = reader.ReadString();
                                                    break;
                                                case "P_11NettoZ":
                                                    obj1.P_11NettoZ = reader.ReadString();
                                                    break;
                                                case "P_11VatZ":
                                                    obj1.P_11VatZ = reader.ReadString();
                                                    break;
                                                case "P_12Z":
                                                    obj1.P_12Z = reader.ReadString();
                                                    break;
                                            }
                                        }
                                    }
                                    // Rows go into the order's own ZamowienieWiersz list, not into
                                    // the model, so they reach the model only through
                                    // model.Zamowienie.
                                    obj.ZamowienieWiersz.Add(obj1);
                                }
                            }
                        }
                        // The order is added after its closing tag, together with every row
                        // gathered for it above.
                        model.Zamowienie.Add(obj);
                    }
                }
                // Control block for orders, read once into model.ZamowienieCtrl as unparsed text.
                if (reader.LocalName.Equals("ZamowienieCtrl") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("ZamowienieCtrl") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            model.ZamowienieCtrl.Error = validationErrorMessage;
                            break;
                        }
                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "LiczbaZamowien":
                                    model.ZamowienieCtrl.LiczbaZamowien = reader.ReadString();
                                    break;
                                case "WartoscZamowien":
                                    model.ZamowienieCtrl.WartoscZamowien = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }
                // Chunk stop, checked once per outer pass after any matched section has been fully
                // consumed, so a section is never cut in half. With buffer 1000, the loop breaks
                // on the pass where currentLines reaches 1000; with buffer 0, or for a demo
                // client, it runs to the end of the document.
                if (currentLines >= buffer && buffer != 0 && !AppConfig.Client.IsDemo)
                {
                    // Marks the model as partial. The reader keeps its position, so another Read
                    // call resumes from the next node into a fresh FaModel, and header and subject
                    // sections already passed are not seen again.
                    model.LoadFinished = false;
                    break;
                }
            }
            // Returned both when the document is exhausted and when the chunk limit stops the
            // loop; LoadFinished tells the two cases apart.
            return model;
        }
    }
}
