/*
 * Reads a VAT3 JPK XML file into a VatModel in a single forward pass over the base class's reader.
 * The outer loop advances node by node. An opening tag of Naglowek, Podmiot1, SprzedazWiersz,
 * SprzedazCtrl, ZakupWiersz or ZakupCtrl starts an inner loop that runs to the matching closing
 * tag, copying the text of known children into the model. validationErrorMessage is cleared at
 * each section's start and saved as that section's Error at its end. A nonzero buffer can stop a
 * call early and leave LoadFinished false.
 */
using JPK.Helpers;
using JPK.Models;
using JPK.Models.VAT3;
using System.Xml;

namespace JPK.Xml.Readers
{
    /// <summary>
    /// The VAT3 layout carries NazwaSystemu in the header, and Podmiot1 holds NIP, PelnaNazwa and
    /// Email directly, with no address.
    /// </summary>
    public class Vat3Reader : Reader
    {
        /// <summary>
        /// Selects the VAT3 entry of JpkProp.Values for the base constructor; the path and the
        /// validate flag pass through unchanged.
        /// </summary>
        public Vat3Reader(string xmlPath, bool validate) : base(JpkProp.Values[JpkType.VAT3], xmlPath, validate) { }

        /// <summary>
        /// Returns what was read in this call only. The loop ends at the end of the document or at
        /// the buffer limit; a NipException from the subject section ends it with no result.
        /// </summary>
        public override Model Read(int buffer)
        {
            // Incremented once per outer Read. Everything consumed by an inner loop, such as a
            // whole purchase row, counts as that single read.
            int readCount = 0;
            VatModel returnModel = new VatModel();
            // Stays true unless the buffer check cuts the loop short.
            returnModel.LoadFinished = true;

            while (reader.Read())
            {
                readCount++;
                // Moves past non-content nodes such as whitespace, comments and processing
                // instructions to the next element, text or end tag. Those skipped nodes do not
                // add to readCount.
                reader.MoveToContent();

                #region Naglowek
                // Each section test stands alone. A finished inner loop leaves the reader on its
                // section's closing tag, which the remaining tests reject because they exclude end
                // tags or name other elements.
                if (reader.LocalName.Equals("Naglowek") && !reader.NodeType.Equals(XmlNodeType.EndElement))
                {
                    // Clears the base-class message fields so that the header's Error reflects
                    // only what was written to them during this section.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        // Exits on the header's closing tag. On a truncated document, Read returns
                        // false first and Error stays unset.
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType.Equals(XmlNodeType.EndElement))
                        {
                            returnModel.Naglowek.Error = validationErrorMessage;
                            break;
                        }
                        // Only opening tags are dispatched; text and the children's closing tags
                        // just advance the loop.
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "KodFormularza":
                                    // The attributes are read first because ReadString moves the
                                    // reader off the element, after which they can no longer be
                                    // reached. A missing attribute yields null.
                                    returnModel.Naglowek.KodFormularza.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                    returnModel.Naglowek.KodFormularza.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
                                    // ReadString gathers the element's text content, returning an
                                    // empty string for an element with no text.
                                    returnModel.Naglowek.KodFormularza.Value = reader.ReadString();
                                    break;
                                case "WariantFormularza":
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
                                // Header field used by this layout. Like DataOd and DataDo, it is
                                // kept as an unparsed string.
                                case "NazwaSystemu":
                                    returnModel.Naglowek.NazwaSystemu = reader.ReadString();
                                    break;
                                // Unknown header children are skipped, and a repeated known one
                                // overwrites the earlier value.
                                default:
                                    break;
                            }
                        }
                    }
                }
                #endregion

                #region Podmiot1
                // The subject's fields are direct children of Podmiot1 here, so a single inner
                // loop handles them.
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
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "NIP":
                                    returnModel.Podmiot.NIP = reader.ReadString();

                                    // Unless running as demo, the NIP just read must appear in
                                    // AppConfig.Client.NipList. Otherwise a NipException with a
                                    // message from LanguageHelper propagates out of Read, and the
                                    // partly built model is discarded.
                                    if (!AppConfig.Client.NipList.Contains(returnModel.Podmiot.NIP) && !AppConfig.Client.IsDemo)
                                        throw new NipException(LanguageHelper.getName("msg", "brak_nip_w_licencji"));
                                    break;
                                case "PelnaNazwa":
                                    returnModel.Podmiot.PelnaNazwa = reader.ReadString();
                                    break;
                                case "Email":
                                    returnModel.Podmiot.Email = reader.ReadString();
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                #endregion

                #region SprzedazWiersz
                if (reader.LocalName.Equals("SprzedazWiersz") && !reader.NodeType.Equals(XmlNodeType.EndElement))
                {
                    // Demo limit on sale rows. With DemoLinesNo at 5, rows 1 to 5 are parsed and
                    // added; later rows are not entered, and the outer loop steps through their
                    // child nodes, none of which matches a section name.
                    if (!AppConfig.Client.IsDemo || (AppConfig.Client.IsDemo && returnModel.Sprzedaz.Count < AppConfig.DemoLinesNo))
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";
                        // A new item per row keeps values from separate rows apart.
                        SprzedazItem item = new SprzedazItem();
                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType.Equals(XmlNodeType.EndElement))
                            {
                                // Set only when the closing tag is reached. A row truncated by the
                                // end of input is still added, without Error.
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
                                    // The amount columns K_10 to K_39 are stored verbatim as text.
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
                                    // Other child names are dropped without error.
                                    default:
                                        break;
                                }
                            }
                        }
                        // Rows are appended in document order.
                        returnModel.Sprzedaz.Add(item);
                    }
                }
                #endregion

                #region SprzedazCtrl
                // Control totals are stored as text. The row count and tax total are not checked
                // against the parsed rows here.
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
                    // Purchase rows have their own demo limit, compared against Zakup.Count,
                    // independent of how many sale rows were kept.
                    if (!AppConfig.Client.IsDemo || (AppConfig.Client.IsDemo && returnModel.Zakup.Count < AppConfig.DemoLinesNo))
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";
                        ZakupItem item = new ZakupItem();
                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("ZakupWiersz") && reader.NodeType.Equals(XmlNodeType.EndElement))
                            {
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
                                    // K_43 to K_50 are the purchase-row amounts captured, stored
                                    // as text.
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
                        // Appended once the closing tag is reached or the input runs out.
                        returnModel.Zakup.Add(item);
                    }
                }
                #endregion

                #region ZakupCtrl
                // Purchase control section, handled like the sales control.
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

                // Evaluated after any section begun in this iteration is complete, so rows are
                // never split across calls. For example, a buffer of 2000 stops after the 2000th
                // outer read. A buffer of 0 or demo mode reads to the end, and a negative buffer
                // stops after the first node.
                if (readCount >= buffer && buffer != 0 && !AppConfig.Client.IsDemo)
                {
                    // Signals an early stop. The reader is left at the current node, so a
                    // following call picks up here with a new, empty model.
                    returnModel.LoadFinished = false;
                    break;
                }
            }
            // At the end of the document, LoadFinished is still true.
            return returnModel;
        }
    }
}
