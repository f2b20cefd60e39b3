/*
 * Streams a VAT2 JPK XML file into a VatModel in one forward pass over the reader held by the
 * Reader base class. An outer loop steps through the document node by node. When it reaches the
 * opening tag of a known section (header, subject, each sale row, sales control, each purchase
 * row, purchase control), an inner loop consumes nodes up to that section's closing tag and copies
 * the text of known child elements into the model as strings. The base-class field
 * validationErrorMessage is cleared when each section starts and copied into that section's Error
 * when it closes. A nonzero buffer can end a call early with LoadFinished false; Read never
 * reopens the reader, so a later call continues from where the previous one stopped.
 */
using JPK.Helpers;
using JPK.Models;
using JPK.Models.VAT2;
using System.Xml;

namespace JPK.Xml.Readers
{
    /// <summary>
    /// Pairs the base Reader's streaming setup with element matching for the VAT2 layout, where the
    /// subject's fields sit in the nested groups IdentyfikatorPodmiotu and AdresPodmiotu.
    /// </summary>
    public class Vat2Reader : Reader
    {
        /// <summary>
        /// Selects the VAT2 entry of JpkProp.Values for the base constructor; the path and the
        /// validate flag are passed through unchanged.
        /// </summary>
        public Vat2Reader(string xmlPath, bool validate) : base(JpkProp.Values[JpkType.VAT2], xmlPath, validate) { }

        /// <summary>
        /// Reads until the document ends or until buffer outer-loop nodes have been consumed,
        /// whichever comes first. A buffer of 0 means no limit, and demo mode ignores the limit.
        /// The returned model holds only what this call read, so header and subject stay at their
        /// defaults if an earlier call already consumed them.
        /// </summary>
        public override Model Read(int buffer)
        {
            // Counts outer-loop reads only. Nodes consumed inside a section's inner loop are not
            // counted, so a whole sale row with 40 child elements adds just 1.
            int readCount = 0;
            VatModel returnModel = new VatModel();
            // Assumed complete unless the buffer check below stops the loop early; reaching the
            // end of the document leaves it true.
            returnModel.LoadFinished = true;

            while (reader.Read())
            {
                readCount++;
                // MoveToContent skips whitespace, comments and processing instructions that the
                // Read above landed on, so the name tests below see an element, text or end tag.
                // The skipped nodes do not add to readCount.
                reader.MoveToContent();

                #region Naglowek
                // The sections are tested with separate ifs, not else-if. After an inner loop
                // finishes, the reader sits on that section's closing tag, which every later test
                // rejects, so at most one section is read per outer iteration. LocalName ignores
                // namespace prefixes, so a same-named element in any namespace also matches.
                if (reader.LocalName.Equals("Naglowek") && !reader.NodeType.Equals(XmlNodeType.EndElement))
                {
                    // Clearing these base-class fields here means the text copied into
                    // Naglowek.Error at the closing tag covers only what was written to them while
                    // the header's nodes were read.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        // The header's closing tag ends the inner loop. If the document ends
                        // first, Read returns false, the loop exits and Error is never set.
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType.Equals(XmlNodeType.EndElement))
                        {
                            returnModel.Naglowek.Error = validationErrorMessage;
                            break;
                        }
                        // Only opening tags are dispatched; text, whitespace and the children's
                        // closing tags simply fall through to the next Read.
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "KodFormularza":
                                    // Attributes are reachable only while the reader is on the
                                    // element, so both GetAttribute calls must come before
                                    // ReadString, which moves off it. GetAttribute yields null
                                    // when the attribute is absent.
                                    returnModel.Naglowek.KodFormularza.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                    returnModel.Naglowek.KodFormularza.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
                                    returnModel.Naglowek.KodFormularza.Value = reader.ReadString();
                                    break;
                                case "WariantFormularza":
                                    // ReadString returns the element's concatenated text, or an
                                    // empty string for an element with no text. Values are stored
                                    // unparsed, so dates and codes are not checked here.
                                    returnModel.Naglowek.WariantFormularza = reader.ReadString();
                                    break;
                                case "CelZlozenia":
                                    returnModel.Naglowek.CelZlozenia = reader.ReadString();
                                    break;
                                case "DataWytworzeniaJPK":
                                    returnModel.Naglowek.DataWytworzeniaJPK = reader.ReadString();
                                    break;
                                case "DataOd":
                                    returnModel.Naglowek.DataOd = reader.ReadString();
                                    break;
                                case "DataDo":
                                    returnModel.Naglowek.DataDo = reader.ReadString();
                                    break;
                                case "DomyslnyKodWaluty":
                                    returnModel.Naglowek.DomyslnyKodWaluty = reader.ReadString();
                                    break;
                                case "KodUrzedu":
                                    returnModel.Naglowek.KodUrzedu = reader.ReadString();
                                    break;
                                // Header children with other names are skipped, and a repeated
                                // known element overwrites the earlier value.
                                default:
                                    break;
                            }
                        }
                    }
                }
                #endregion

                #region Podmiot1
                // The subject's fields are read only from inside the two nested groups below;
                // elements placed directly under Podmiot1 outside those groups are not captured.
                if (reader.LocalName.Equals("Podmiot1") && !reader.NodeType.Equals(XmlNodeType.EndElement))
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Podmiot1") && reader.NodeType.Equals(XmlNodeType.EndElement))
                        {
                            returnModel.Podmiot.Error = validationErrorMessage;
                            break;
                        }
                        // Each nested group has its own inner loop ending at its own closing tag.
                        // The reader is left there, so the Podmiot1 loop carries on with the next
                        // sibling; the AdresPodmiotu test just below rejects that end tag.
                        if (reader.LocalName.Equals("IdentyfikatorPodmiotu") && !reader.NodeType.Equals(XmlNodeType.EndElement))
                        {
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("IdentyfikatorPodmiotu") && reader.NodeType.Equals(XmlNodeType.EndElement))
                                    break;
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "NIP":
                                            returnModel.Podmiot.NIP = reader.ReadString();

                                            // Outside demo mode the NIP must be listed in
                                            // AppConfig.Client.NipList. Otherwise a NipException
                                            // carrying a message from LanguageHelper aborts the
                                            // whole Read, and no model is returned. In demo mode
                                            // any NIP passes.
                                            if (!AppConfig.Client.NipList.Contains(returnModel.Podmiot.NIP) && !AppConfig.Client.IsDemo)
                                                throw new NipException(LanguageHelper.getName("msg", "brak_nip_w_licencji"));
                                            break;
                                        case "PelnaNazwa":
                                            returnModel.Podmiot.PelnaNazwa = reader.ReadString();
                                            break;
                                        case "REGON":
                                            returnModel.Podmiot.REGON = reader.ReadString();
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                        // Address group, walked the same way as the identity group. KodKraju
                        // through Poczta are copied as text.
                        if (reader.LocalName.Equals("AdresPodmiotu") && !reader.NodeType.Equals(XmlNodeType.EndElement))
                        {
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("AdresPodmiotu") && reader.NodeType.Equals(XmlNodeType.EndElement))
                                    break;
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "KodKraju":
                                            returnModel.Podmiot.KodKraju = reader.ReadString();
                                            break;
                                        case "Wojewodztwo":
                                            returnModel.Podmiot.Wojewodztwo = reader.ReadString();
                                            break;
                                        case "Powiat":
                                            returnModel.Podmiot.Powiat = reader.ReadString();
                                            break;
                                        case "Gmina":
                                            returnModel.Podmiot.Gmina = reader.ReadString();
                                            break;
                                        case "Ulica":
                                            returnModel.Podmiot.Ulica = reader.ReadString();
                                            break;
                                        case "NrDomu":
                                            returnModel.Podmiot.NrDomu = reader.ReadString();
                                            break;
                                        case "NrLokalu":
                                            returnModel.Podmiot.NrLokalu = reader.ReadString();
                                            break;
                                        case "Miejscowosc":
                                            returnModel.Podmiot.Miejscowosc = reader.ReadString();
                                            break;
                                        case "KodPocztowy":
                                            returnModel.Podmiot.KodPocztowy = reader.ReadString();
                                            break;
                                        case "Poczta":
                                            returnModel.Podmiot.Poczta = reader.ReadString();
                                            break;
                                        default:
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion

                #region SprzedazWiersz
                if (reader.LocalName.Equals("SprzedazWiersz") && !reader.NodeType.Equals(XmlNodeType.EndElement))
                {
                    // In demo mode only the first AppConfig.DemoLinesNo sale rows are kept. With
                    // DemoLinesNo at 10, the 11th row fails this test and its children are not
                    // consumed here; the outer loop then walks through them one node at a time,
                    // matching no section name. Outside demo mode every row is kept.
                    if (!AppConfig.Client.IsDemo || (AppConfig.Client.IsDemo && returnModel.Sprzedaz.Count < AppConfig.DemoLinesNo))
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";
                        // A fresh item per row keeps fields from one row out of the next.
                        SprzedazItem item = new SprzedazItem();
                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType.Equals(XmlNodeType.EndElement))
                            {
                                // Reached only when the closing tag is seen. A row cut off by the
                                // end of the document is still added below, with Error unset.
                                item.Error = validationErrorMessage;
                                break;
                            }
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.LocalName)
                                {
                                    case "LpSprzedazy":
                                        item.LpSprzedazy = reader.ReadString();
                                        break;
                                    case "NrKontrahenta":
                                        item.NrKontrahenta = reader.ReadString();
                                        break;
                                    case "NazwaKontrahenta":
                                        item.NazwaKontrahenta = reader.ReadString();
                                        break;
                                    case "AdresKontrahenta":
                                        item.AdresKontrahenta = reader.ReadString();
                                        break;
                                    case "DowodSprzedazy":
                                        item.DowodSprzedazy = reader.ReadString();
                                        break;
                                    case "DataWystawienia":
                                        item.DataWystawienia = reader.ReadString();
                                        break;
                                    case "DataSprzedazy":
                                        item.DataSprzedazy = reader.ReadString();
                                        break;
                                    // K_10 through K_39 are stored as text exactly as found; no
                                    // amounts are parsed or summed here.
                                    case "K_10":
                                        item.K_10 = reader.ReadString();
                                        break;
                                    case "K_11":
                                        item.K_11 = reader.ReadString();
                                        break;
                                    case "K_12":
                                        item.K_12 = reader.ReadString();
                                        break;
                                    case "K_13":
                                        item.K_13 = reader.ReadString();
                                        break;
                                    case "K_14":
                                        item.K_14 = reader.ReadString();
                                        break;
                                    case "K_15":
                                        item.K_15 = reader.ReadString();
                                        break;
                                    case "K_16":
                                        item.K_16 = reader.ReadString();
                                        break;
                                    case "K_17":
                                        item.K_17 = reader.ReadString();
                                        break;
                                    case "K_18":
                                        item.K_18 = reader.ReadString();
                                        break;
                                    case "K_19":
                                        item.K_19 = reader.ReadString();
                                        break;
                                    case "K_20":
                                        item.K_20 = reader.ReadString();
                                        break;
                                    case "K_21":
                                        item.K_21 = reader.ReadString();
                                        break;
                                    case "K_22":
                                        item.K_22 = reader.ReadString();
                                        break;
                                    case "K_23":
                                        item.K_23 = reader.ReadString();
                                        break;
                                    case "K_24":
                                        item.K_24 = reader.ReadString();
                                        break;
                                    case "K_25":
                                        item.K_25 = reader.ReadString();
                                        break;
                                    case "K_26":
                                        item.K_26 = reader.ReadString();
                                        break;
                                    case "K_27":
                                        item.K_27 = reader.ReadString();
                                        break;
                                    case "K_28":
                                        item.K_28 = reader.ReadString();
                                        break;
                                    case "K_29":
                                        item.K_29 = reader.ReadString();
                                        break;
                                    case "K_30":
                                        item.K_30 = reader.ReadString();
                                        break;
                                    case "K_31":
                                        item.K_31 = reader.ReadString();
                                        break;
                                    case "K_32":
                                        item.K_32 = reader.ReadString();
                                        break;
                                    case "K_33":
                                        item.K_33 = reader.ReadString();
                                        break;
                                    case "K_34":
                                        item.K_34 = reader.ReadString();
                                        break;
                                    case "K_35":
                                        item.K_35 = reader.ReadString();
                                        break;
                                    case "K_36":
                                        item.K_36 = reader.ReadString();
                                        break;
                                    case "K_37":
                                        item.K_37 = reader.ReadString();
                                        break;
                                    case "K_38":
                                        item.K_38 = reader.ReadString();
                                        break;
                                    case "K_39":
                                        item.K_39 = reader.ReadString();
                                        break;
                                    // Children not listed, including any K_ field outside 10 to
                                    // 39, are ignored.
                                    default:
                                        break;
                                }
                            }
                        }
                        // Added after the row has been fully read, so rows keep their document
                        // order.
                        returnModel.Sprzedaz.Add(item);
                    }
                }
                #endregion

                #region SprzedazCtrl
                // Control totals are stored as read. Nothing here compares LiczbaWierszySprzedazy
                // with the rows collected, or PodatekNalezny with the row amounts.
                if (reader.LocalName.Equals("SprzedazCtrl") && !reader.NodeType.Equals(XmlNodeType.EndElement))
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("SprzedazCtrl") && reader.NodeType.Equals(XmlNodeType.EndElement))
                        {
                            returnModel.SprzedazCtrl.Error = validationErrorMessage;
                            break;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "LiczbaWierszySprzedazy":
                                    returnModel.SprzedazCtrl.LiczbaWierszySprzedazy = reader.ReadString();
                                    break;
                                case "PodatekNalezny":
                                    returnModel.SprzedazCtrl.PodatekNalezny = reader.ReadString();
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                #endregion

                #region ZakupWiersz
                if (reader.LocalName.Equals("ZakupWiersz") && !reader.NodeType.Equals(XmlNodeType.EndElement))
                {
                    // Purchase rows follow the sale-row pattern with their own demo count.
                    // Zakup.Count is checked, so a demo file can keep up to DemoLinesNo sale rows
                    // and, separately, as many purchase rows.
                    if (!AppConfig.Client.IsDemo || (AppConfig.Client.IsDemo && returnModel.Zakup.Count < AppConfig.DemoLinesNo))
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";
                        ZakupItem item = new ZakupItem();
                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("ZakupWiersz") && reader.NodeType.Equals(XmlNodeType.EndElement))
                            {
                                // As with sale rows, a purchase row truncated by the end of input
                                // is still added, without Error.
                                item.Error = validationErrorMessage;
                                break;
                            }
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.LocalName)
                                {
                                    case "LpZakupu":
                                        item.LpZakupu = reader.ReadString();
                                        break;
                                    case "NrDostawcy":
                                        item.NrDostawcy = reader.ReadString();
                                        break;
                                    case "NazwaDostawcy":
                                        item.NazwaDostawcy = reader.ReadString();
                                        break;
                                    case "AdresDostawcy":
                                        item.AdresDostawcy = reader.ReadString();
                                        break;
                                    case "DowodZakupu":
                                        item.DowodZakupu = reader.ReadString();
                                        break;
                                    case "DataZakupu":
                                        item.DataZakupu = reader.ReadString();
                                        break;
                                    case "DataWplywu":
                                        item.DataWplywu = reader.ReadString();
                                        break;
                                    // K_43 through K_50 are the only amount fields taken from a
                                    // purchase row, stored as text.
                                    case "K_43":
                                        item.K_43 = reader.ReadString();
                                        break;
                                    case "K_44":
                                        item.K_44 = reader.ReadString();
                                        break;
                                    case "K_45":
                                        item.K_45 = reader.ReadString();
                                        break;
                                    case "K_46":
                                        item.K_46 = reader.ReadString();
                                        break;
                                    case "K_47":
                                        item.K_47 = reader.ReadString();
                                        break;
                                    case "K_48":
                                        item.K_48 = reader.ReadString();
                                        break;
                                    case "K_49":
                                        item.K_49 = reader.ReadString();
                                        break;
                                    case "K_50":
                                        item.K_50 = reader.ReadString();
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        returnModel.Zakup.Add(item);
                    }
                }
                #endregion

                #region ZakupCtrl
                // Purchase control totals, read and stored like the sales ones without any
                // cross-check.
                if (reader.LocalName.Equals("ZakupCtrl") && !reader.NodeType.Equals(XmlNodeType.EndElement))
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("ZakupCtrl") && reader.NodeType.Equals(XmlNodeType.EndElement))
                        {
                            returnModel.ZakupCtrl.Error = validationErrorMessage;
                            break;
                        }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "LiczbaWierszyZakupow":
                                    returnModel.ZakupCtrl.LiczbaWierszyZakupow = reader.ReadString();
                                    break;
                                case "PodatekNaliczony":
                                    returnModel.ZakupCtrl.PodatekNaliczony = reader.ReadString();
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                #endregion

                // Checked once per outer iteration, after any section entered in it has been fully
                // read, so a call never stops in the middle of a row. With buffer 500, the 500th
                // outer read ends the call. A negative buffer stops after the first node, since
                // readCount 1 already exceeds it. A buffer of 0 and demo mode both disable the
                // stop.
                if (readCount >= buffer && buffer != 0 && !AppConfig.Client.IsDemo)
                {
                    // Tells the caller that nodes remain. The reader is not reset, so another call
                    // continues from this point into a new model.
                    returnModel.LoadFinished = false;
                    break;
                }
            }
            // Also reached when Read returns false at the end of the document, with LoadFinished
            // still true.
            return returnModel;
        }
    }
}
