/*
 * Streams a V7K JPK XML file through the base Reader's forward-only XmlReader and copies element
 * text into one V7KModel. Read makes one pass over the document. When the cursor lands on the
 * start tag of a known section (Naglowek, Podmiot1, Deklaracja or Ewidencja), it runs a nested
 * loop up to that section's matching end tag, switches on child element names and stores each
 * value as a raw string. The base class's validationErrorMessage and validationWarningMessage are
 * cleared when a section opens, and the error text is copied into the section's Error at its end
 * tag, so those shared fields carry per-section state. Sales and purchase rows become one object
 * per row element, with a row cap in demo mode and, outside demo mode, a check of the NIP against
 * AppConfig.Client.NipList. A nonzero buffer can end the Ewidencja pass early, and LoadFinished
 * set to false reports that.
 */
using System;
using System.Linq; 
using System.Windows;
using System.Xml; 

using JPK.Models; 
using JPK.Models.V7K;
using JPK.Helpers; 

namespace JPK.Xml.Readers
{
    /// <summary>
    /// V7K reader built on the base Reader, which provides the reader cursor and the
    /// validationErrorMessage and validationWarningMessage fields that Read clears and copies but
    /// never declares.
    /// </summary>
    public class V7KReader : Reader
    {
        /// <summary>
        /// Does no work of its own: it hands the V7K entry of JpkProp.Values, the path and the
        /// validate flag to the base constructor.
        /// </summary>
        public V7KReader(string xmlPath, bool validate) : base(JpkProp.Values[JpkType.V7K], xmlPath, validate) {}
        
        /// <summary>
        /// Builds a V7KModel in one forward pass from the reader's current position and returns it.
        /// buffer is compared with the outer-loop count inside the Ewidencja section, and 0 turns
        /// that limit off. A NipException from the NIP check, or any exception the XmlReader
        /// throws, propagates out of Read and no model is returned.
        /// </summary>
        public override Model Read(int buffer)
        {
            // Counts outer-loop iterations only. Nodes consumed inside the section loops below
            // never advance it, so an entire section, however long, adds just one.
            decimal mark = 0;

            // Each section object the switches below write into (Naglowek, Podmiot, Deklaracja,
            // SprzedazCtrl, ZakupCtrl and the two row lists) is taken from this one instance, and
            // Read never reassigns them.
            var info = new V7KModel();
            // Starts true and is only set false by the buffer check in the Ewidencja loop, so a
            // pass in demo mode, or with buffer 0, always returns true here.
            info.LoadFinished = true;

            // Each outer iteration advances one node and offers it to the four section checks in
            // order. A matching section consumes its own nodes, and the next outer Read moves past
            // that section's end tag.
            while(reader.Read())
            {
                // Incremented before MoveToContent, so nodes that MoveToContent skips over are not
                // counted.
                mark++;

                // MoveToContent skips comments, processing instructions, whitespace and similar
                // non-content nodes, so the LocalName tests below see an element, end tag, text or
                // CDATA node rather than noise.
                reader.MoveToContent();

                #region HEADER
                // The NodeType test makes only the start tag open the header. The Naglowek nested
                // in Deklaracja is consumed by the Deklaracja loop, so it never reaches this
                // check.
                if(reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Both fields are emptied so that whatever validationErrorMessage holds at the
                    // Naglowek end tag comes from reading this section, not from nodes before it.
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    // Runs until the matching end tag. If the document ends first, Read returns
                    // false, the loop exits and Naglowek.Error is never assigned.
                    while(reader.Read())
                    {
                        if(reader.LocalName.Equals("Naglowek") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            // Only the error text is stored. After the break, the reader sits on
                            // this end tag, and the remaining section checks in the same outer
                            // iteration do not match it.
                            info.Naglowek.Error = validationErrorMessage;
                            break;
                        }

                        // Text, whitespace and child end tags are skipped, so the switch sees only
                        // start tags. An element name not listed in the switch is ignored rather
                        // than reported.
                        if(reader.NodeType != XmlNodeType.Element) continue;

                        switch(reader.LocalName)
                        {
                            // The attributes must be read before ReadString, because ReadString
                            // moves the reader off the start tag, and GetAttribute then no longer
                            // refers to KodFormularza. GetAttribute returns null for an absent
                            // attribute.
                            case "KodFormularza": {
                                info.Naglowek.KodFormularza.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                info.Naglowek.KodFormularza.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
                                info.Naglowek.KodFormularza.Value = reader.ReadString();
                                break;
                            }
                            case "WariantFormularza": {
                                info.Naglowek.WariantFormularza = reader.ReadString();
                                break;
                            }
                            // Dates, like Rok and Miesiac below, are kept as the raw element text.
                            // A malformed value is not rejected by this reader.
                            case "DataWytworzeniaJPK": {
                                info.Naglowek.DataWytworzeniaJPK = reader.ReadString();
                                break;
                            }
                            case "NazwaSystemu": {
                                info.Naglowek.NazwaSystemu = reader.ReadString();
                                break;
                            }
                            case "CelZlozenia": {
                                info.Naglowek.CelZlozenia = reader.ReadString();
                                break;
                            }
                            case "KodUrzedu": {
                                info.Naglowek.KodUrzedu = reader.ReadString();
                                break;
                            }
                            // An empty Rok or Miesiac element yields an empty string from
                            // ReadString, not null, so code that reads the model sees "" for an
                            // empty element.
                            case "Rok": {
                                info.Naglowek.Rok = reader.ReadString();
                                break;
                            }
                            case "Miesiac": {
                                info.Naglowek.Miesiac = reader.ReadString();
                                break;
                            }
                        }
                    }
                }
                #endregion
                #region PODMIOT

                // Both OsobaFizyczna and OsobaNiefizyczna below write into the same info.Podmiot.
                // If both appeared, the later block's NIP, Email and Telefon would replace the
                // earlier values.
                if(reader.LocalName.Equals("Podmiot1") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    
                    // rola is read while the reader is still on the Podmiot1 start tag, before the
                    // inner loop moves it away.
                    info.Podmiot.Rola = reader.GetAttribute("rola");

                    while(reader.Read())
                    {
                        // This assignment replaces what a nested block stored in Podmiot.Error.
                        // The nested block cleared the messages on entry, so this final text
                        // covers that block and any nodes after it, but not the nodes between
                        // Podmiot1's start tag and the nested block.
                        if(reader.LocalName.Equals("Podmiot1") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            info.Podmiot.Error = validationErrorMessage;
                            break;
                        }
                        // Tested on every node inside Podmiot1, not only elements. After this
                        // nested loop breaks, the reader is on the OsobaFizyczna end tag, which
                        // the OsobaNiefizyczna check that follows does not match.
                        if(reader.LocalName.Equals("OsobaFizyczna") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // Clearing again here drops any message raised between the Podmiot1
                            // start tag and this block.
                            validationErrorMessage = "";
                            validationWarningMessage = "";

                            while(reader.Read())
                            {
                                if(reader.LocalName.Equals("OsobaFizyczna") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    // Set here for the nested block, then assigned again when the
                                    // Podmiot1 end tag is reached.
                                    info.Podmiot.Error = validationErrorMessage;
                                    break;
                                }
                                
                                if(reader.NodeType != XmlNodeType.Element) continue;

                                switch(reader.LocalName)
                                {
                                    // The NIP is stored first and then looked up in
                                    // AppConfig.Client.NipList as it stands, with no trimming.
                                    // Outside demo mode, a value that is not found throws
                                    // NipException built from a LanguageHelper message, and Read
                                    // ends at once. In demo mode any NIP is accepted.
                                    case "NIP": {
                                        info.Podmiot.NIP = reader.ReadString(); 
                                        
                                        if(!AppConfig.Client.NipList.Contains(info.Podmiot.NIP) && !AppConfig.Client.IsDemo)
                                            throw new NipException(LanguageHelper.getName("msg", "brak_nip_w_licencji")); 

                                        break;
                                    }
                                    case "Email": {
                                        info.Podmiot.Email = reader.ReadString();
                                        break;
                                    }
                                    case "Telefon": {
                                        info.Podmiot.Telefon = reader.ReadString();
                                        break;
                                    }
                                    case "ImiePierwsze": {
                                        info.Podmiot.ImiePierwsze = reader.ReadString();
                                        break;
                                    }
                                    case "Nazwisko": {
                                        info.Podmiot.Nazwisko = reader.ReadString();
                                        break;
                                    }
                                    case "DataUrodzenia": {
                                        info.Podmiot.DataUrodzenia = reader.ReadString();
                                        break;
                                    }
                                }
                            }
                        }
                        // Handled in the same way as OsobaFizyczna, with the same Podmiot fields
                        // and the same NIP check. It adds PelnaNazwa and has no ImiePierwsze,
                        // Nazwisko or DataUrodzenia cases.
                        if(reader.LocalName.Equals("OsobaNiefizyczna") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // The messages are cleared on entry, so Podmiot.Error for this block
                            // reflects only what is raised from here on.
                            validationErrorMessage = "";
                            validationWarningMessage = "";

                            while (reader.Read())
                            {
                                if(reader.LocalName.Equals("OsobaNiefizyczna") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    info.Podmiot.Error = validationErrorMessage;
                                    break;
                                }

                                if(reader.NodeType != XmlNodeType.Element) continue;

                                switch(reader.LocalName)
                                {
                                    // Same NIP lookup and NipException as the OsobaFizyczna
                                    // branch. A change to the rule in one branch needs the same
                                    // change in the other.
                                    case "NIP": {
                                        info.Podmiot.NIP = reader.ReadString(); 
                                        
                                        if(!AppConfig.Client.NipList.Contains(info.Podmiot.NIP) && !AppConfig.Client.IsDemo)
                                            throw new NipException(LanguageHelper.getName("msg", "brak_nip_w_licencji")); 

                                        break;
                                    }
                                    case "PelnaNazwa": {
                                        info.Podmiot.PelnaNazwa = reader.ReadString();
                                        break;
                                    }
                                    case "Email": {
                                        info.Podmiot.Email = reader.ReadString();
                                        break;
                                    }
                                    case "Telefon": {
                                        info.Podmiot.Telefon = reader.ReadString();
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                #endregion
                #region DEKLARACJA

                // Deklaracja holds its own nested Naglowek plus the P_ fields. That nested header
                // is handled inside this loop, so the file-level header check never sees it.
                if(reader.LocalName.Equals("Deklaracja") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while(reader.Read())
                    {
                        if(reader.LocalName.Equals("Deklaracja") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            // The nested Naglowek does not clear the messages on its way out, so
                            // text raised inside it appears both in Naglowek.Error and in
                            // Deklaracja.Error.
                            info.Deklaracja.Error = validationErrorMessage;
                            break;
                        }
                        // This inner Naglowek writes into the same info.Naglowek as the file-level
                        // header, adding the Dekl form code and Kwartal. Its Error is added to the
                        // one stored by the file-level header block.
                        if(reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // Clearing here discards messages raised between the Deklaracja start
                            // tag and the nested header.
                            validationErrorMessage = "";
                            validationWarningMessage = "";

                            while(reader.Read())
                            {
                                if(reader.LocalName.Equals("Naglowek") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    // Uses += rather than =, so the file-level header's error text
                                    // stays in front and this nested header's text is joined
                                    // directly after it, with no separator.
                                    info.Naglowek.Error += validationErrorMessage;
                                    break;
                                }

                                if(reader.NodeType != XmlNodeType.Element) continue;

                                switch(reader.LocalName)
                                {
                                    // All four attributes are read before ReadString moves the
                                    // reader off the KodFormularzaDekl start tag. GetAttribute
                                    // returns null for any attribute that is missing.
                                    case "KodFormularzaDekl": {
                                        info.Naglowek.KodFormularzaDekl.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                        info.Naglowek.KodFormularzaDekl.KodPodatku = reader.GetAttribute("kodPodatku");
                                        info.Naglowek.KodFormularzaDekl.RodzajZobowiazania = reader.GetAttribute("rodzajZobowiazania");
                                        info.Naglowek.KodFormularzaDekl.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
                                        info.Naglowek.KodFormularzaDekl.Value = reader.ReadString();
                                        break;
                                    }
                                    case "WariantFormularzaDekl": {
                                        info.Naglowek.WariantFormularzaDekl = reader.ReadString();
                                        break;
                                    }
                                    // Kwartal is filled only from this nested header. The
                                    // file-level header switch has no case for it.
                                    case "Kwartal": {
                                        info.Naglowek.Kwartal = reader.ReadString();
                                        break;
                                    }
                                }
                            }
                        }

                        // Also reached just after the nested header's loop, when the reader is on
                        // the Naglowek end tag. This test skips that end tag.
                        if(reader.NodeType != XmlNodeType.Element) continue;

                        // P_10 through P_69 each fill the Deklaracja property of the same name
                        // with the raw text. A missing element leaves its property untouched, and
                        // a P_ name outside that range has no case and is ignored.
                        switch(reader.LocalName)
                        {
                            case "P_10": {
                                info.Deklaracja.P_10 = reader.ReadString();
                                break;
                            }
                            case "P_11": {
                                info.Deklaracja.P_11 = reader.ReadString();
                                break;
                            }
                            case "P_12": {
                                info.Deklaracja.P_12 = reader.ReadString();
                                break;
                            }
                            case "P_13": {
                                info.Deklaracja.P_13 = reader.ReadString();
                                break;
                            }
                            case "P_14": {
                                info.Deklaracja.P_14 = reader.ReadString();
                                break;
                            }
                            case "P_15": {
                                info.Deklaracja.P_15 = reader.ReadString();
                                break;
                            }
                            case "P_16": {
                                info.Deklaracja.P_16 = reader.ReadString();
                                break;
                            }
                            case "P_17": {
                                info.Deklaracja.P_17 = reader.ReadString();
                                break;
                            }
                            case "P_18": {
                                info.Deklaracja.P_18 = reader.ReadString();
                                break;
                            }
                            case "P_19": {
                                info.Deklaracja.P_19 = reader.ReadString();
                                break;
                            }
                            case "P_20": {
                                info.Deklaracja.P_20 = reader.ReadString();
                                break;
                            }
                            case "P_21": {
                                info.Deklaracja.P_21 = reader.ReadString();
                                break;
                            }
                            case "P_22": {
                                info.Deklaracja.P_22 = reader.ReadString();
                                break;
                            }
                            case "P_23": {
                                info.Deklaracja.P_23 = reader.ReadString();
                                break;
                            }
                            case "P_24": {
                                info.Deklaracja.P_24 = reader.ReadString();
                                break;
                            }
                            case "P_25": {
                                info.Deklaracja.P_25 = reader.ReadString();
                                break;
                            }
                            case "P_26": {
                                info.Deklaracja.P_26 = reader.ReadString();
                                break;
                            }
                            case "P_27": {
                                info.Deklaracja.P_27 = reader.ReadString();
                                break;
                            }
                            case "P_28": {
                                info.Deklaracja.P_28 = reader.ReadString();
                                break;
                            }
                            case "P_29": {
                                info.Deklaracja.P_29 = reader.ReadString();
                                break;
                            }
                            case "P_30": {
                                info.Deklaracja.P_30 = reader.ReadString();
                                break;
                            }
                            case "P_31": {
                                info.Deklaracja.P_31 = reader.ReadString();
                                break;
                            }
                            case "P_32": {
                                info.Deklaracja.P_32 = reader.ReadString();
                                break;
                            }
                            case "P_33": {
                                info.Deklaracja.P_33 = reader.ReadString();
                                break;
                            }
                            case "P_34": {
                                info.Deklaracja.P_34 = reader.ReadString();
                                break;
                            }
                            case "P_35": {
                                info.Deklaracja.P_35 = reader.ReadString();
                                break;
                            }
                            case "P_36": {
                                info.Deklaracja.P_36 = reader.ReadString();
                                break;
                            }
                            case "P_37": {
                                info.Deklaracja.P_37 = reader.ReadString();
                                break;
                            }
                            case "P_38": {
                                info.Deklaracja.P_38 = reader.ReadString();
                                break;
                            }
                            case "P_39": {
                                info.Deklaracja.P_39 = reader.ReadString();
                                break;
                            }
                            case "P_40": {
                                info.Deklaracja.P_40 = reader.ReadString();
                                break;
                            }
                            case "P_41": {
                                info.Deklaracja.P_41 = reader.ReadString();
                                break;
                            }
                            case "P_42": {
                                info.Deklaracja.P_42 = reader.ReadString();
                                break;
                            }
                            case "P_43": {
                                info.Deklaracja.P_43 = reader.ReadString();
                                break;
                            }
                            case "P_44": {
                                info.Deklaracja.P_44 = reader.ReadString();
                                break;
                            }
                            case "P_45": {
                                info.Deklaracja.P_45 = reader.ReadString();
                                break;
                            }
                            case "P_46": {
                                info.Deklaracja.P_46 = reader.ReadString();
                                break;
                            }
                            case "P_47": {
                                info.Deklaracja.P_47 = reader.ReadString();
                                break;
                            }
                            case "P_48": {
                                info.Deklaracja.P_48 = reader.ReadString();
                                break;
                            }
                            case "P_49": {
                                info.Deklaracja.P_49 = reader.ReadString();
                                break;
                            }
                            case "P_50": {
                                info.Deklaracja.P_50 = reader.ReadString();
                                break;
                            }
                            case "P_51": {
                                info.Deklaracja.P_51 = reader.ReadString();
                                break;
                            }
                            case "P_52": {
                                info.Deklaracja.P_52 = reader.ReadString();
                                break;
                            }
                            case "P_53": {
                                info.Deklaracja.P_53 = reader.ReadString();
                                break;
                            }
                            case "P_54": {
                                info.Deklaracja.P_54 = reader.ReadString();
                                break;
                            }
                            case "P_55": {
                                info.Deklaracja.P_55 = reader.ReadString();
                                break;
                            }
                            case "P_56": {
                                info.Deklaracja.P_56 = reader.ReadString();
                                break;
                            }
                            case "P_57": {
                                info.Deklaracja.P_57 = reader.ReadString();
                                break;
                            }
                            case "P_58": {
                                info.Deklaracja.P_58 = reader.ReadString();
                                break;
                            }
                            case "P_59": {
                                info.Deklaracja.P_59 = reader.ReadString();
                                break;
                            }
                            case "P_60": {
                                info.Deklaracja.P_60 = reader.ReadString();
                                break;
                            }
                            case "P_61": {
                                info.Deklaracja.P_61 = reader.ReadString();
                                break;
                            }
                            case "P_62": {
                                info.Deklaracja.P_62 = reader.ReadString();
                                break;
                            }
                            case "P_63": {
                                info.Deklaracja.P_63 = reader.ReadString();
                                break;
                            }
                            case "P_64": {
                                info.Deklaracja.P_64 = reader.ReadString();
                                break;
                            }
                            case "P_65": {
                                info.Deklaracja.P_65 = reader.ReadString();
                                break;
                            }
                            case "P_66": {
                                info.Deklaracja.P_66 = reader.ReadString();
                                break;
                            }
                            case "P_67": {
                                info.Deklaracja.P_67 = reader.ReadString();
                                break;
                            }
                            case "P_68": {
                                info.Deklaracja.P_68 = reader.ReadString();
                                break;
                            }
                            case "P_69": {
                                info.Deklaracja.P_69 = reader.ReadString();
                                break;
                            }
                            
                            // P_ORDZU and Pouczenia are copied as plain text, like the numbered
                            // fields.
                            case "P_ORDZU": {
                                info.Deklaracja.P_ORDZU = reader.ReadString();
                                break;
                            }
                            // Pouczenia is the last recognised Deklaracja child. Any other element
                            // name inside Deklaracja, apart from the nested Naglowek, falls
                            // through the switch.
                            case "Pouczenia": {
                                info.Deklaracja.Pouczenia = reader.ReadString();
                                break;
                            }
                        }
                    }
                }
                #endregion
                #region EWIDENCJA

                // Ewidencja holds sales rows, purchase rows and their two control blocks. It does
                // not clear the validation messages itself, so each row or control block clears
                // them on entry.
                if(reader.LocalName.Equals("Ewidencja") && reader.NodeType != XmlNodeType.EndElement)
                {
                    while(reader.Read())
                    {
                        // Leaves the register loop with the reader on the Ewidencja end tag, and
                        // the outer loop resumes from the next node.
                        if(reader.LocalName.Equals("Ewidencja") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            break;
                        }

                        #region SPRZEDAŻ

                        // Each SprzedazWiersz start tag begins one sales row.
                        if(reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // Once the cap is reached in demo mode, the row is not consumed here.
                            // The reader stays on its start tag, and the Ewidencja loop steps
                            // through the row's child nodes one by one; none of them match a
                            // check. For example, if DemoLinesNo were 10, rows 11 and later would
                            // be skipped, but SprzedazCtrl would still be read in full.
                            if(!AppConfig.Client.IsDemo || info.Sprzedaz.Count < AppConfig.DemoLinesNo) {
                                validationErrorMessage = "";
                                validationWarningMessage = "";

                                // A fresh SprzedazItem is created for each row, so no value
                                // carries over from the previous row.
                                var s = new SprzedazItem();
                                
                                while(reader.Read())
                                {
                                    // The row's Error is set on its end tag. If the document ends
                                    // inside a row, the loop exits on Read returning false, and
                                    // the row is still added below with Error unassigned.
                                    if(reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        s.Error = validationErrorMessage;
                                        break;
                                    }

                                    if(reader.NodeType != XmlNodeType.Element) continue;

                                    // Tag names are matched exactly and case-sensitively, and
                                    // several differ from the property they fill:
                                    // KodKrajuNadaniaTIN fills KodKrajuNadaniaTin, B_SPV_DOSTAWA
                                    // fills B_SPV_Dostawa, B_MPV_PROWIZJA fills B_MPV_Prowizja,
                                    // and KorektaPodstawyOpodt fills KorektaPodstawyOpodatkowania.
                                    switch(reader.LocalName)
                                    {
                                        case "LpSprzedazy": {
                                            s.LpSprzedazy = reader.ReadString(); 
                                            break;
                                        }
                                        case "NrKontrahenta": { 
                                            s.NrKontrahenta = reader.ReadString(); 
                                            break;
                                        }
                                        case "KodKrajuNadaniaTIN": {
                                            s.KodKrajuNadaniaTin = reader.ReadString();
                                            break;
                                        }
                                        case "NazwaKontrahenta": {
                                            s.NazwaKontrahenta = reader.ReadString();
                                            break;
                                        }
                                        case "DowodSprzedazy": {
                                            s.DowodSprzedazy = reader.ReadString(); 
                                            break;
                                        }
                                        case "DataWystawienia": {
                                            s.DataWystawienia = reader.ReadString();
                                            break;
                                        }
                                        case "DataSprzedazy": {
                                            s.DataSprzedazy = reader.ReadString();
                                            break;
                                        }
                                        case "TypDokumentu": {
                                            s.TypDokumentu = reader.ReadString();
                                            break;
                                        }
                                        // GTU_01 through GTU_13 each fill the property of the same
                                        // name. An empty element stores an empty string, and an
                                        // absent one leaves the property as the new SprzedazItem
                                        // set it.
                                        case "GTU_01": {
                                            s.GTU_01 = reader.ReadString(); 
                                            break;
                                        }
                                        case "GTU_02": {
                                            s.GTU_02 = reader.ReadString(); 
                                            break;
                                        }
                                        case "GTU_03": {
                                            s.GTU_03 = reader.ReadString(); 
                                            break;
                                        }
                                        case "GTU_04": {
                                            s.GTU_04 = reader.ReadString(); 
                                            break;
                                        }
                                        case "GTU_05": {
                                            s.GTU_05 = reader.ReadString(); 
                                            break;
                                        }
                                        case "GTU_06": {
                                            s.GTU_06 = reader.ReadString(); 
                                            break;
                                        }
                                        case "GTU_07": {
                                            s.GTU_07 = reader.ReadString(); 
                                            break;
                                        }
                                        case "GTU_08": {
                                            s.GTU_08 = reader.ReadString(); 
                                            break;
                                        }
                                        case "GTU_09": {
                                            s.GTU_09= reader.ReadString(); 
                                            break;
                                        }
                                        case "GTU_10": {
                                            s.GTU_10 = reader.ReadString(); 
                                            break;
                                        }
                                        case "GTU_11": {
                                            s.GTU_11 = reader.ReadString(); 
                                            break;
                                        }
                                        case "GTU_12": {
                                            s.GTU_12 = reader.ReadString(); 
                                            break;
                                        }
                                        case "GTU_13": {
                                            s.GTU_13 = reader.ReadString();
                                            break;
                                        }
                                        // The elements from SW through MPP are each copied
                                        // verbatim into the property of the same name. No
                                        // conversion to another type happens here.
                                        case "SW": {
                                            s.SW = reader.ReadString();
                                            break;
                                        }
                                        case "EE": {
                                            s.EE = reader.ReadString();
                                            break;
                                        }
                                        case "TP": {
                                            s.TP = reader.ReadString();
                                            break;
                                        }
                                        case "TT_WNT": {
                                            s.TT_WNT = reader.ReadString();
                                            break;
                                        }
                                        case "TT_D": {
                                            s.TT_D = reader.ReadString();
                                            break;
                                        }
                                        case "MR_T": {
                                            s.MR_T = reader.ReadString();
                                            break;
                                        }
                                        case "MR_UZ": {
                                            s.MR_UZ = reader.ReadString();
                                            break;
                                        }
                                        case "I_42": {
                                            s.I_42 = reader.ReadString();
                                            break;
                                        }
                                        case "I_63": {
                                            s.I_63 = reader.ReadString();
                                            break;
                                        }
                                        case "B_SPV": {
                                            s.B_SPV = reader.ReadString();
                                            break;
                                        }
                                        case "B_SPV_DOSTAWA": {
                                            s.B_SPV_Dostawa = reader.ReadString();
                                            break;
                                        }
                                        case "B_MPV_PROWIZJA": {
                                            s.B_MPV_Prowizja = reader.ReadString();
                                            break;
                                        }
                                        case "MPP": {
                                            s.MPP = reader.ReadString();
                                            break;
                                        }
                                        // The tag name here is shorter than the property it fills,
                                        // so a search for the property name will not find this
                                        // case.
                                        case "KorektaPodstawyOpodt": {
                                            s.KorektaPodstawyOpodatkowania = reader.ReadString();
                                            break;
                                        }
                                        // K_10 through K_36 are stored as strings. Nothing in this
                                        // reader adds them up or compares them with the totals in
                                        // SprzedazCtrl.
                                        case "K_10": {
                                            s.K_10 = reader.ReadString();
                                            break;
                                        }
                                        case "K_11": {
                                            s.K_11 = reader.ReadString();
                                            break;
                                        }
                                        case "K_12": {
                                            s.K_12 = reader.ReadString();
                                            break;
                                        }
                                        case "K_13": {
                                            s.K_13 = reader.ReadString();
                                            break;
                                        }
                                        case "K_14": {
                                            s.K_14 = reader.ReadString();
                                            break;
                                        }
                                        case "K_15": {
                                            s.K_15 = reader.ReadString();
                                            break;
                                        }
                                        case "K_16": {
                                            s.K_16 = reader.ReadString();
                                            break;
                                        }
                                        case "K_17": {
                                            s.K_17 = reader.ReadString();
                                            break;
                                        }
                                        case "K_18": {
                                            s.K_18 = reader.ReadString();
                                            break;
                                        }
                                        case "K_19": {
                                            s.K_19 = reader.ReadString();
                                            break;
                                        }
                                        case "K_20": {
                                            s.K_20 = reader.ReadString();
                                            break;
                                        }
                                        case "K_21": {
                                            s.K_21 = reader.ReadString();
                                            break;
                                        }
                                        case "K_22": {
                                            s.K_22 = reader.ReadString();
                                            break;
                                        }
                                        case "K_23": {
                                            s.K_23 = reader.ReadString();
                                            break;
                                        }
                                        case "K_24": {
                                            s.K_24 = reader.ReadString();
                                            break;
                                        }
                                        case "K_25": {
                                            s.K_25 = reader.ReadString();
                                            break;
                                        }
                                        case "K_26": {
                                            s.K_26 = reader.ReadString();
                                            break;
                                        }
                                        case "K_27": {
                                            s.K_27 = reader.ReadString();
                                            break;
                                        }
                                        case "K_28": {
                                            s.K_28 = reader.ReadString();
                                            break;
                                        }
                                        case "K_29": {
                                            s.K_29 = reader.ReadString();
                                            break;
                                        }
                                        case "K_30": {
                                            s.K_30 = reader.ReadString();
                                            break;
                                        }
                                        case "K_31": {
                                            s.K_31 = reader.ReadString();
                                            break; 
                                        }
                                        case "K_32": {
                                            s.K_32 = reader.ReadString();
                                            break;
                                        }
                                        case "K_33": {
                                            s.K_33 = reader.ReadString();
                                            break;
                                        }
                                        case "K_34": {
                                            s.K_34 = reader.ReadString();
                                            break;
                                        }
                                        case "K_35": {
                                            s.K_35 = reader.ReadString();
                                            break;
                                        }
                                        case "K_36": {
                                            s.K_36 = reader.ReadString();
                                            break;
                                        }
                                        // SprzedazVAT_Marza is the last recognised sales row
                                        // field. Any later unknown child falls through the switch.
                                        case "SprzedazVAT_Marza": {
                                            s.SprzedazVAT_Marza = reader.ReadString();
                                            break;
                                        }
                                    }
                                }

                                // The row is added after its loop, so the demo cap compares
                                // against rows already in the list. With a cap of N, Count runs
                                // from 0 to N-1 while rows 1 to N are built; at Count N the test
                                // fails and every later row is skipped.
                                info.Sprzedaz.Add(s); 
                            }
                        }

                        // The control block is read whether or not the demo cap skipped rows, so
                        // its values describe the file, not the shortened list.
                        if(reader.LocalName.Equals("SprzedazCtrl") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            validationErrorMessage = "";
                            validationWarningMessage = "";

                            while(reader.Read())
                            {
                                if(reader.LocalName.Equals("SprzedazCtrl") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    // The Error is set from messages cleared on this block's start
                                    // tag.
                                    info.SprzedazCtrl.Error = validationErrorMessage;
                                    break;
                                }

                                if(reader.NodeType != XmlNodeType.Element) continue;

                                switch(reader.LocalName)
                                {
                                    // Both control values are kept as text. They are not checked
                                    // against the number of rows actually read.
                                    case "LiczbaWierszySprzedazy": {
                                        info.SprzedazCtrl.LiczbaWierszySprzedazy = reader.ReadString();
                                        break;
                                    }
                                    case "PodatekNalezny": {
                                        info.SprzedazCtrl.PodatekNalezny = reader.ReadString();
                                        break;
                                    }
                                }
                            }
                        }
                        #endregion
                        #region ZAKUP
                        
                        // Purchase rows follow the same pattern as sales rows.
                        if(reader.LocalName.Equals("ZakupWiersz") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // The demo cap is counted separately against info.Zakup, so demo mode
                            // keeps up to DemoLinesNo rows of each kind.
                            if(!AppConfig.Client.IsDemo || info.Zakup.Count < AppConfig.DemoLinesNo) { 
                                validationErrorMessage = "";
                                validationWarningMessage = "";

                                // One ZakupItem is created per row; despite the name i, it holds a
                                // row, not an index.
                                var i = new ZakupItem();
                                
                                while(reader.Read())
                                {
                                    // As with sales rows, a purchase row cut off by the end of the
                                    // document is still added, with Error unassigned.
                                    if(reader.LocalName.Equals("ZakupWiersz") && reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        i.Error = validationErrorMessage;
                                        break;
                                    }

                                    if(reader.NodeType != XmlNodeType.Element) continue;

                                    // Matching is exact and case-sensitive. Unlike SprzedazItem,
                                    // KodKrajuNadaniaTIN keeps its capitals in ZakupItem, while
                                    // ZakupVAT_Marza fills ZakupVATMarza.
                                    switch(reader.LocalName)
                                    {
                                        case "LpZakupu": {
                                            i.LpZakupu = reader.ReadString(); 
                                            break;
                                        }
                                        case "KodKrajuNadaniaTIN": {
                                            i.KodKrajuNadaniaTIN = reader.ReadString(); 
                                            break;
                                        }
                                        case "NrDostawcy": {
                                            i.NrDostawcy = reader.ReadString();
                                            break; 
                                        }
                                        case "NazwaDostawcy": {
                                            i.NazwaDostawcy = reader.ReadString();
                                            break;
                                        }
                                        case "DowodZakupu": {
                                            i.DowodZakupu = reader.ReadString();
                                            break;
                                        }
                                        case "DataZakupu": {
                                            i.DataZakupu = reader.ReadString();
                                            break;
                                        }
                                        case "DataWplywu": {
                                            i.DataWplywu = reader.ReadString();
                                            break;
                                        }
                                        // DokumentZakupu is the purchase row's counterpart of
                                        // TypDokumentu in sales rows, and it is likewise copied as
                                        // raw text.
                                        case "DokumentZakupu": {
                                            i.DokumentZakupu = reader.ReadString();
                                            break;
                                        }
                                        case "MPP": {
                                            i.MPP = reader.ReadString();
                                            break;
                                        }
                                        case "IMP": {
                                            i.IMP = reader.ReadString();
                                            break;
                                        }
                                        // K_40 through K_47 are the purchase row's K_ fields, kept
                                        // as strings like the sales K_ fields.
                                        case "K_40": {
                                            i.K_40 = reader.ReadString();
                                            break;
                                        }
                                        case "K_41": {
                                            i.K_41 = reader.ReadString();
                                            break;
                                        }
                                        case "K_42": {
                                            i.K_42 = reader.ReadString();
                                            break;
                                        }
                                        case "K_43": {
                                            i.K_43 = reader.ReadString();
                                            break;
                                        }
                                        case "K_44": {
                                            i.K_44 = reader.ReadString();
                                            break;
                                        }
                                        case "K_45": {
                                            i.K_45 = reader.ReadString();
                                            break;
                                        }
                                        case "K_46": {
                                            i.K_46 = reader.ReadString();
                                            break;
                                        }
                                        case "K_47": {
                                            i.K_47 = reader.ReadString();
                                            break; 
                                        }
                                        // The last recognised purchase row field; other child
                                        // names are ignored.
                                        case "ZakupVAT_Marza": {
                                            i.ZakupVATMarza = reader.ReadString();
                                            break;
                                        }
                                    }
                                }

                                // Added even when the row loop ended because the document ran out,
                                // not because the end tag was reached.
                                info.Zakup.Add(i); 
                            }
                        } 
                        
                        // Read in full even in demo mode, when purchase rows beyond the cap have
                        // been skipped.
                        if(reader.LocalName.Equals("ZakupCtrl") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            validationErrorMessage = "";
                            validationWarningMessage = "";

                            while(reader.Read())
                            {
                                if(reader.LocalName.Equals("ZakupCtrl") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    // The Error is set from messages cleared on this block's start
                                    // tag.
                                    info.ZakupCtrl.Error = validationErrorMessage;
                                    break;
                                }

                                if(reader.NodeType != XmlNodeType.Element) continue;

                                switch(reader.LocalName)
                                {
                                    // Kept as text, not compared with info.Zakup.Count.
                                    case "LiczbaWierszyZakupow": {
                                        info.ZakupCtrl.LiczbaWierszyZakupow = reader.ReadString();
                                        break;
                                    }
                                    case "PodatekNaliczony": {
                                        info.ZakupCtrl.PodatekNaliczony = reader.ReadString();
                                        break;
                                    }
                                }
                            }
                        }
                        #endregion
                    
                        // Tested once per Ewidencja iteration, after any row or control block
                        // begun in that iteration has been fully read and added, so stopping never
                        // leaves a half-built row. mark does not change inside this loop, so its
                        // value is the outer count from when Ewidencja opened. With buffer 0, or
                        // in demo mode, the test is always false.
                        if(mark >= buffer && buffer != 0 && !AppConfig.Client.IsDemo) {
                            // Tells the caller the register was not read to its end tag. The break
                            // leaves only the Ewidencja loop, not the outer loop.
                            info.LoadFinished = false;
                            break;
                        }
                    }
                }
                #endregion
            }
            
            // Returned once the outer Read returns false at the end of the document. Sections
            // absent from the file leave their parts of the model as V7KModel's constructor set
            // them.
            return info;
        }
    }
}
