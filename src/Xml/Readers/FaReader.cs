/*
 * Reads an FA document with a forward-only XML reader and fills an FaModel section by section.
 * Read walks top-level nodes in one loop and, when it meets the opening tag of a known section,
 * drains that section in a nested loop up to its closing tag. Header, subject, control and
 * tax-rate data land in single objects, while each Faktura and FakturaWiersz element becomes a new
 * list item. The validation message fields are cleared at each section start and copied into that
 * section's Error at its end. A nonzero buffer can stop the walk early, and a later call carries
 * on from where the shared reader stopped.
 */
using JPK.Helpers;
using JPK.Models;
using JPK.Models.FA;
using System;
using System.Xml;

namespace JPK.Xml.Readers
{
    /// <summary>
    /// Reader for FA documents; all parsing lives in Read, and the reader and the validation
    /// message fields it uses are inherited.
    /// </summary>
    public class FaReader : Reader
    {
        /// <summary>
        /// Hands the base class the JpkProp.Values entry for JpkType.FA, together with the file
        /// path and the validate flag, so the reader field used in Read is set up there.
        /// </summary>
        public FaReader(String xmlPath, bool validate)
            : base(JpkProp.Values[JpkType.FA], xmlPath, validate)
        {

        }

        /// <summary>
        /// Returns a fresh FaModel on every call, filled from the reader's current position onward.
        /// A buffer of 0 reads to the end of input. Otherwise reading stops after that many
        /// outer-loop steps and LoadFinished is false. Only the outer loop counts toward buffer, so
        /// a whole Faktura with all its children is one step, not dozens of nodes.
        /// </summary>
        public override Model Read(int buffer)
        {
            // Counts outer-loop iterations only; nodes consumed inside a section's nested loop are
            // not counted.
            int rcount = 0;
            FaModel fa = new FaModel();
            // Assumed complete until the buffer check below breaks out early; reaching the end of
            // input leaves it true.
            fa.LoadFinished = true;
            // Reader.Read returns false at end of input, which ends the walk and returns whatever
            // has been collected so far.
            while (reader.Read())
            {
                rcount++;
                // Skips whitespace, comments and processing instructions, so the name and
                // node-type tests below see an element, end tag or text node.
                reader.MoveToContent();
                // The section tests are separate ifs, not else-ifs, yet at most one section is
                // entered per step. After a nested loop finishes, the reader sits on that
                // section's end tag, and every later test needs a non-end node. LocalName ignores
                // any namespace prefix.
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Cleared here so that the text these fields hold when the closing tag is
                    // reached covers only this section.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        // Only the end tag of Naglowek itself leaves the loop; end tags of its
                        // child elements fall through and are ignored.
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            fa.Naglowek.Error = validationErrorMessage;
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Child elements with names not listed here are skipped without error,
                            // and their text nodes never reach this switch because they are not
                            // elements.
                            switch (reader.LocalName)
                            {
                                case "KodFormularza":
                                    // The attributes must be read before ReadString, because
                                    // ReadString moves the reader off the start tag. GetAttribute
                                    // gives null when an attribute is absent.
                                    fa.Naglowek.KodFormularza.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                    fa.Naglowek.KodFormularza.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
                                    // ReadString joins the element's text and CDATA up to the
                                    // first markup and leaves the reader on the closing tag. An
                                    // empty element yields an empty string, not null.
                                    fa.Naglowek.KodFormularza.Value = reader.ReadString();
                                    break;
                                case "WariantFormularza":
                                    fa.Naglowek.WariantFormularza = reader.ReadString();
                                    break;
                                case "CelZlozenia":
                                    fa.Naglowek.CelZlozenia = reader.ReadString();
                                    break;
                                case "DataWytworzeniaJPK":
                                    fa.Naglowek.DataWytworzeniaJPK = reader.ReadString();
                                    break;
                                case "DataOd":
                                    fa.Naglowek.DataOd = reader.ReadString();
                                    break;
                                case "DataDo":
                                    fa.Naglowek.DataDo = reader.ReadString();
                                    break;
                                case "DomyslnyKodWaluty":
                                    fa.Naglowek.DomyslnyKodWaluty = reader.ReadString();
                                    break;
                                case "KodUrzedu":
                                    fa.Naglowek.KodUrzedu = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }

                // Podmiot1 holds two nested groups, an identifier group and an address group, each
                // drained by its own loop. All of their values go into the same fa.Podmiot object.
                if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Podmiot1") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            // The nested groups do not clear the message fields, so this single
                            // Error covers the identifier and address data together.
                            fa.Podmiot.Error = validationErrorMessage;
                            break;
                        }
                        else
                        {
                            // Elements directly under Podmiot1 other than these two groups are
                            // passed over.
                            if (reader.LocalName.Equals("IdentyfikatorPodmiotu") && reader.NodeType != XmlNodeType.EndElement)
                            {
                                // Stops at the identifier group's own end tag. Control then
                                // returns to the Podmiot1 loop, which reads on from that end tag.
                                while (reader.Read())
                                {
                                    if (reader.LocalName.Equals("IdentyfikatorPodmiotu") && reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        break;
                                    }
                                    else if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        switch (reader.LocalName)
                                        {
                                            case "NIP":
                                                fa.Podmiot.NIP = reader.ReadString();
                                                // The NIP must appear in the client's NipList unless
                                                // the client is in demo mode. For example, with
                                                // NipList holding only one number, any other NIP
                                                // throws right here.
                                                if (!AppConfig.Client.NipList.Contains(fa.Podmiot.NIP) && !AppConfig.Client.IsDemo)
                                                {
                                                    // The exception leaves Read at once, so the partly
                                                    // built model is never returned and the reader stays
                                                    // positioned inside Podmiot1.
                                                    throw new NipException(LanguageHelper.getName("msg", "brak_nip_w_licencji"));
                                                }
                                                break;
                                            case "PelnaNazwa":
                                                fa.Podmiot.PelnaNazwa = reader.ReadString();
                                                break;
                                            case "REGON":
                                                fa.Podmiot.REGON = reader.ReadString();
                                                break;
                                        }
                                    }
                                }
                            }
                            else if (reader.LocalName.Equals("AdresPodmiotu") && reader.NodeType != XmlNodeType.EndElement)
                            {
                                // Same drain pattern as the identifier group, ending at the
                                // address group's own end tag.
                                while (reader.Read())
                                {
                                    if (reader.LocalName.Equals("AdresPodmiotu") && reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        break;
                                    }
                                    else if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        switch (reader.LocalName)
                                        {
                                            case "KodKraju":
                                                fa.Podmiot.KodKraju = reader.ReadString();
                                                break;
                                            case "Wojewodztwo":
                                                fa.Podmiot.Wojewodztwo = reader.ReadString();
                                                break;
                                            case "Powiat":
                                                fa.Podmiot.Powiat = reader.ReadString();
                                                break;
                                            case "Gmina":
                                                fa.Podmiot.Gmina = reader.ReadString();
                                                break;
                                            case "Ulica":
                                                fa.Podmiot.Ulica = reader.ReadString();
                                                break;
                                            case "NrDomu":
                                                fa.Podmiot.NrDomu = reader.ReadString();
                                                break;
                                            case "NrLokalu":
                                                fa.Podmiot.NrLokalu = reader.ReadString();
                                                break;
                                            case "Miejscowosc":
                                                fa.Podmiot.Miejscowosc = reader.ReadString();
                                                break;
                                            case "KodPocztowy":
                                                fa.Podmiot.KodPocztowy = reader.ReadString();
                                                break;
                                            case "Poczta":
                                                fa.Podmiot.Poczta = reader.ReadString();
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Each Faktura start tag produces one new FakturaItem appended to fa.Faktura, so
                // repeated elements accumulate in document order.
                if (reader.LocalName.Equals("Faktura") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // In demo mode only DemoLinesNo invoices are kept. With DemoLinesNo = 10, the
                    // first ten Faktura elements are added, and the eleventh is met with Count 10
                    // >= 10 and skipped.
                    if (AppConfig.Client.IsDemo && fa.Faktura.Count >= AppConfig.DemoLinesNo)
                    {
                        // Skipping leaves the element unread, so the outer loop steps through its
                        // children one by one. None of their names match a section test, so they
                        // fall through, and the buffer check is bypassed for this step.
                        continue;
                    }

                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    // A new item per element keeps each invoice's values separate. Fields whose
                    // child elements are missing keep whatever FakturaItem initialises them to.
                    FakturaItem fakturaItem = new FakturaItem();
                    while (reader.Read())
                    {
                        // Faktura's child names never equal "Faktura", so the first matching end
                        // tag is the one that closes this invoice.
                        if (reader.LocalName.Equals("Faktura") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            fakturaItem.Error = validationErrorMessage;
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                // Each case reads the text through ReadString and leaves the
                                // reader on the child's end tag. The next Read then moves past it,
                                // and that end tag matches nothing.
                                case "P_1":
                                    fakturaItem.P_1 = reader.ReadString();
                                    break;
                                case "P_2A":
                                    fakturaItem.P_2A = reader.ReadString();
                                    break;
                                case "P_3A":
                                    fakturaItem.P_3A = reader.ReadString();
                                    break;
                                case "P_3B":
                                    fakturaItem.P_3B = reader.ReadString();
                                    break;
                                case "P_3C":
                                    fakturaItem.P_3C = reader.ReadString();
                                    break;
                                case "P_3D":
                                    fakturaItem.P_3D = reader.ReadString();
                                    break;
                                case "P_4A":
                                    fakturaItem.P_4A = reader.ReadString();
                                    break;
                                case "P_4B":
                                    fakturaItem.P_4B = reader.ReadString();
                                    break;
                                case "P_5A":
                                    fakturaItem.P_5A = reader.ReadString();
                                    break;
                                case "P_5B":
                                    fakturaItem.P_5B = reader.ReadString();
                                    break;
                                case "P_6":
                                    fakturaItem.P_6 = reader.ReadString();
                                    break;
                                case "P_13_1":
                                    fakturaItem.P_13_1 = reader.ReadString();
                                    break;
                                case "P_14_1":
                                    fakturaItem.P_14_1 = reader.ReadString();
                                    break;
                                case "P_13_2":
                                    fakturaItem.P_13_2 = reader.ReadString();
                                    break;
                                case "P_14_2":
                                    fakturaItem.P_14_2 = reader.ReadString();
                                    break;
                                case "P_13_3":
                                    fakturaItem.P_13_3 = reader.ReadString();
                                    break;
                                case "P_14_3":
                                    fakturaItem.P_14_3 = reader.ReadString();
                                    break;
                                case "P_13_4":
                                    fakturaItem.P_13_4 = reader.ReadString();
                                    break;
                                case "P_14_4":
                                    fakturaItem.P_14_4 = reader.ReadString();
                                    break;
                                case "P_13_5":
                                    fakturaItem.P_13_5 = reader.ReadString();
                                    break;
                                case "P_14_5":
                                    fakturaItem.P_14_5 = reader.ReadString();
                                    break;
                                case "P_13_6":
                                    fakturaItem.P_13_6 = reader.ReadString();
                                    break;
                                case "P_13_7":
                                    fakturaItem.P_13_7 = reader.ReadString();
                                    break;
                                case "P_15":
                                    fakturaItem.P_15 = reader.ReadString();
                                    break;
                                case "P_16":
                                    fakturaItem.P_16 = reader.ReadString();
                                    break;
                                case "P_17":
                                    fakturaItem.P_17 = reader.ReadString();
                                    break;
                                case "P_18":
                                    fakturaItem.P_18 = reader.ReadString();
                                    break;
                                case "P_19":
                                    fakturaItem.P_19 = reader.ReadString();
                                    break;
                                case "P_19A":
                                    fakturaItem.P_19A = reader.ReadString();
                                    break;
                                case "P_19B":
                                    fakturaItem.P_19B = reader.ReadString();
                                    break;
                                case "P_19C":
                                    fakturaItem.P_19C = reader.ReadString();
                                    break;
                                case "P_20":
                                    fakturaItem.P_20 = reader.ReadString();
                                    break;
                                case "P_20A":
                                    fakturaItem.P_20A = reader.ReadString();
                                    break;
                                case "P_20B":
                                    fakturaItem.P_20B = reader.ReadString();
                                    break;
                                case "P_21":
                                    fakturaItem.P_21 = reader.ReadString();
                                    break;
                                case "P_21A":
                                    fakturaItem.P_21A = reader.ReadString();
                                    break;
                                case "P_21B":
                                    fakturaItem.P_21B = reader.ReadString();
                                    break;
                                case "P_21C":
                                    fakturaItem.P_21C = reader.ReadString();
                                    break;
                                case "P_22A":
                                    fakturaItem.P_22A = reader.ReadString();
                                    break;
                                case "P_22B":
                                    fakturaItem.P_22B = reader.ReadString();
                                    break;
                                case "P_22C":
                                    fakturaItem.P_22C = reader.ReadString();
                                    break;
                                case "P_23":
                                    fakturaItem.P_23 = reader.ReadString();
                                    break;
                                case "P_106E_2":
                                    fakturaItem.P_106E_2 = reader.ReadString();
                                    break;
                                case "P_106E_3":
                                    fakturaItem.P_106E_3 = reader.ReadString();
                                    break;
                                case "P_106E_3A":
                                    fakturaItem.P_106E_3A = reader.ReadString();
                                    break;
                                case "RodzajFaktury":
                                    fakturaItem.RodzajFaktury = reader.ReadString();
                                    break;
                                case "PrzyczynaKorekty":
                                    fakturaItem.PrzyczynaKorekty = reader.ReadString();
                                    break;
                                case "NrFaKorygowanej":
                                    fakturaItem.NrFaKorygowanej = reader.ReadString();
                                    break;
                                case "OkresFaKorygowanej":
                                    fakturaItem.OkresFaKorygowanej = reader.ReadString();
                                    break;
                                case "ZALZaplata":
                                    fakturaItem.ZALZaplata = reader.ReadString();
                                    break;
                                case "ZALPodatek":
                                    fakturaItem.ZALPodatek = reader.ReadString();
                                    break;
                            }
                        }
                    }
                    // Added after the loop, whether it ended at the closing tag or at end of
                    // input. In the latter case Error is never assigned for this item.
                    fa.Faktura.Add(fakturaItem);
                }

                // The control section sets single fields, so a second FakturaCtrl element would
                // overwrite the values from the first.
                if (reader.LocalName.Equals("FakturaCtrl") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("FakturaCtrl") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            fa.FakturaCtrl.Error = validationErrorMessage;
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "LiczbaFaktur":
                                    fa.FakturaCtrl.LiczbaFaktur = reader.ReadString();
                                    break;
                                case "WartoscFaktur":
                                    fa.FakturaCtrl.WartoscFaktur = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }

                // The rate values are stored directly on fa, and this section's messages are
                // appended to the header's Error rather than kept separately.
                if (reader.LocalName.Equals("StawkiPodatku") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("StawkiPodatku") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            // The += appends to the Error text stored when Naglowek closed. For
                            // example, header text "A" and rate text "B" give "AB". If Naglowek
                            // never appeared, this appends to Error's initial value.
                            fa.Naglowek.Error += validationErrorMessage;
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "Stawka1":
                                    fa.Stawka1 = reader.ReadString();
                                    break;
                                case "Stawka2":
                                    fa.Stawka2 = reader.ReadString();
                                    break;
                                case "Stawka3":
                                    fa.Stawka3 = reader.ReadString();
                                    break;
                                case "Stawka4":
                                    fa.Stawka4 = reader.ReadString();
                                    break;
                                case "Stawka5":
                                    fa.Stawka5 = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }

                // Each FakturaWiersz becomes one FakturaWierszItem appended to fa.FakturaWiersz.
                // These are counted and limited separately from the Faktura list.
                if (reader.LocalName.Equals("FakturaWiersz") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // The demo cap applies to this list on its own count, so a demo load can hold
                    // up to DemoLinesNo invoices and DemoLinesNo lines.
                    if (AppConfig.Client.IsDemo && fa.FakturaWiersz.Count >= AppConfig.DemoLinesNo)
                    {
                        continue;
                    }

                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    // A fresh item per element; unmatched children leave its fields at their
                    // initial values.
                    FakturaWierszItem fakturaWierszItem = new FakturaWierszItem();
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("FakturaWiersz") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            fakturaWierszItem.Error = validationErrorMessage;
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "P_2B":
                                    fakturaWierszItem.P_2B = reader.ReadString();
                                    break;
                                case "P_7":
                                    fakturaWierszItem.P_7 = reader.ReadString();
                                    break;
                                case "P_8A":
                                    fakturaWierszItem.P_8A = reader.ReadString();
                                    break;
                                case "P_8B":
                                    fakturaWierszItem.P_8B = reader.ReadString();
                                    break;
                                case "P_9A":
                                    fakturaWierszItem.P_9A = reader.ReadString();
                                    break;
                                case "P_9B":
                                    fakturaWierszItem.P_9B = reader.ReadString();
                                    break;
                                case "P_10":
                                    fakturaWierszItem.P_10 = reader.ReadString();
                                    break;
                                case "P_11":
                                    fakturaWierszItem.P_11 = reader.ReadString();
                                    break;
                                case "P_11A":
                                    fakturaWierszItem.P_11A = reader.ReadString();
                                    break;
                                case "P_12":
                                    fakturaWierszItem.P_12 = reader.ReadString();
                                    break;
                            }
                        }
                    }
                    // Appended even when end of input cut the element short, as with Faktura
                    // items.
                    fa.FakturaWiersz.Add(fakturaWierszItem);
                }

                // As with FakturaCtrl, these are single values, and a repeated element replaces
                // them.
                if (reader.LocalName.Equals("FakturaWierszCtrl") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("FakturaWierszCtrl") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            fa.FakturaWierszCtrl.Error = validationErrorMessage;
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "LiczbaWierszyFaktur":
                                    fa.FakturaWierszCtrl.LiczbaWierszyFaktur = reader.ReadString();
                                    break;
                                case "WartoscWierszyFaktur":
                                    fa.FakturaWierszCtrl.WartoscWierszyFaktur = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }

                // With buffer = 500 and no demo, the 500th outer step stops the loop here. In demo
                // mode the whole file is always read, because the list caps above already bound
                // its size.
                if (rcount >= buffer && buffer != 0 && !AppConfig.Client.IsDemo)
                {
                    // Signals a partial load. The reader field keeps its position, so the next
                    // Read call starts with a new model and rcount back at 0 from the next node.
                    fa.LoadFinished = false;
                    break;
                }
            }
            // The model holds only what this call read; earlier partial loads are not merged into
            // it.
            return fa;
        }
    }
}
