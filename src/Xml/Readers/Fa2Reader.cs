/*
 * Streams an FA2 XML document through the base class's reader and fills one FaModel section by
 * section. The outer loop in Read looks at each content node. When it meets the opening tag of a
 * known section (Naglowek, Podmiot1, Faktura, FakturaCtrl, StawkiPodatku, FakturaWiersz,
 * FakturaWierszCtrl), an inner loop consumes that section up to its closing tag, copies the text
 * of each recognised child element into the model and skips everything else. The validation
 * message fields shared with the base class are cleared when a section starts and copied into that
 * section's Error when it ends. Read can stop early after a node budget, and demo clients get
 * capped invoice and row lists instead.
 */
using System;
using JPK.Helpers;
using JPK.Models;
using JPK.Models.FA;
using System.Xml;

namespace JPK.Xml.Readers
{
    /// <summary>
    /// Depends on the base class for reader, validationErrorMessage and validationWarningMessage.
    /// Read uses the reader but never opens, rewinds or closes it, so each call continues from
    /// wherever the previous call left it.
    /// </summary>
    public class Fa2Reader : Reader
    {
        /// <summary>
        /// Hands the base class the JpkProp.Values entry for JpkType.FA2 together with the file
        /// path and the validate flag. Setting up the reader is left entirely to the base class.
        /// </summary>
        public Fa2Reader(string xmlPath, bool validate) : base(JpkProp.Values[JpkType.FA2], xmlPath, validate)
        {

        }

        #region Read
        /// <summary>
        /// buffer is a budget of outer-loop iterations, and 0 means no limit. With buffer 500 and a
        /// non-demo client, the loop stops after the 500th outer node, sets LoadFinished to false
        /// and returns what it has so far. A caller wanting the rest must call Read again and
        /// combine the separate models, because each call starts a fresh FaModel.
        /// </summary>
        public override Models.Model Read(int buffer)
        {
            // Only the outer loop increments this counter. A whole section consumed by an inner
            // loop, however many nodes it contains, therefore costs a single unit of the budget.
            int readNodes = 0;
            FaModel tmpREmodel = new FaModel();
            // Starts as true and is cleared only by the buffer break below. Running out of
            // document leaves it true, which tells the caller the file was read to the end.
            tmpREmodel.LoadFinished = true;
            {
                #region Read
                while (reader.Read())
                {
                    readNodes++;

                    // Skips whitespace, comments and similar non-content nodes. This puts the
                    // reader on an element or text node before the section-name checks below run.
                    reader.MoveToContent();
                    // Naglowek open element 
                    if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                    {
                        // Clearing both fields first means the Error stored at the section's
                        // closing tag carries no text left over from an earlier section. The
                        // warning text is reset here but never stored anywhere in this method.
                        validationErrorMessage = string.Empty;
                        validationWarningMessage = string.Empty;
                        while (reader.Read())
                        {
                            // The closing-tag test comes before the child switch, so the loop
                            // leaves with the reader positioned on </Naglowek>. None of the later
                            // section checks match that node.
                            if (reader.LocalName.Equals("Naglowek") && reader.NodeType == XmlNodeType.EndElement) { tmpREmodel.Naglowek.Error = validationErrorMessage; break; }

                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.LocalName)
                                {
                                    // Both attributes are read before ReadString because
                                    // ReadString moves the reader off the start tag. After that,
                                    // GetAttribute would no longer see the element's attributes.
                                    case "KodFormularza": tmpREmodel.Naglowek.KodFormularza.KodSystemowy = reader.GetAttribute("kodSystemowy"); tmpREmodel.Naglowek.KodFormularza.WersjaSchemy = reader.GetAttribute("wersjaSchemy"); tmpREmodel.Naglowek.KodFormularza.Value = reader.ReadString(); break;
                                    case "WariantFormularza": tmpREmodel.Naglowek.WariantFormularza = reader.ReadString(); break;
                                    case "CelZlozenia": tmpREmodel.Naglowek.CelZlozenia = reader.ReadString(); break;
                                    case "DataWytworzeniaJPK": tmpREmodel.Naglowek.DataWytworzeniaJPK = reader.ReadString(); break;
                                    case "DataOd": tmpREmodel.Naglowek.DataOd = reader.ReadString(); break;
                                    case "DataDo": tmpREmodel.Naglowek.DataDo = reader.ReadString(); break;
                                    case "KodUrzedu": tmpREmodel.Naglowek.KodUrzedu = reader.ReadString(); break;
                                    case "DomyslnyKodWaluty": tmpREmodel.Naglowek.DomyslnyKodWaluty = reader.ReadString(); break;
                                }
                            }
                        }
                    }

                    // Podmiot1 open element 
                    if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != XmlNodeType.EndElement)
                    {
                        // Podmiot1 contains two nested groups, each with its own inner loop. Only
                        // the Podmiot1 closing tag records the error text, so messages raised
                        // inside either group all end up in Podmiot.Error.
                        validationErrorMessage = string.Empty;
                        validationWarningMessage = string.Empty;
                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("Podmiot1") && reader.NodeType == XmlNodeType.EndElement) { tmpREmodel.Podmiot.Error = validationErrorMessage; break; }

                            // IdentyfikatorPodmiotu
                            if (reader.LocalName.Equals("IdentyfikatorPodmiotu") && reader.NodeType != XmlNodeType.EndElement)
                            {
                                while (reader.Read())
                                {
                                    // Stopping at </IdentyfikatorPodmiotu> returns control to the
                                    // Podmiot1 loop. That loop then reads onward and can meet
                                    // AdresPodmiotu or the Podmiot1 closing tag.
                                    if (reader.LocalName.Equals("IdentyfikatorPodmiotu") && reader.NodeType == XmlNodeType.EndElement) { break; }

                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        switch (reader.LocalName)
                                        {
                                            case "NIP": tmpREmodel.Podmiot.NIP = reader.ReadString();
                                                // The licence check runs as soon as the NIP is read.
                                                // For a non-demo client whose NipList lacks this
                                                // value, the NipException aborts the whole Read and
                                                // no partial model is returned. Demo clients pass
                                                // whatever NIP the file holds.
                                                if (AppConfig.Client.NipList.Contains(tmpREmodel.Podmiot.NIP) || AppConfig.Client.IsDemo == true) { }
                                                else { throw new NipException(LanguageHelper.getName("msg", "brak_nip_w_licencji")); } break;
                                            case "PelnaNazwa": tmpREmodel.Podmiot.PelnaNazwa = reader.ReadString(); break;
                                            case "REGON": tmpREmodel.Podmiot.REGON = reader.ReadString(); break;
                                        }
                                    }
                                }
                            }

                            // AdresPodmiotu
                            if (reader.LocalName.Equals("AdresPodmiotu") && reader.NodeType != XmlNodeType.EndElement)
                            {
                                while (reader.Read())
                                {
                                    // Same pattern as the identifier group: address children are
                                    // copied into flat fields on Podmiot, and unknown children are
                                    // ignored.
                                    if (reader.LocalName.Equals("AdresPodmiotu") && reader.NodeType == XmlNodeType.EndElement) { break; }

                                    if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        switch (reader.LocalName)
                                        {
                                            case "KodKraju": tmpREmodel.Podmiot.KodKraju = reader.ReadString(); break;
                                            case "Wojewodztwo": tmpREmodel.Podmiot.Wojewodztwo = reader.ReadString(); break;
                                            case "Powiat": tmpREmodel.Podmiot.Powiat = reader.ReadString(); break;
                                            case "Gmina": tmpREmodel.Podmiot.Gmina = reader.ReadString(); break;
                                            case "Ulica": tmpREmodel.Podmiot.Ulica = reader.ReadString(); break;
                                            case "NrDomu": tmpREmodel.Podmiot.NrDomu = reader.ReadString(); break;
                                            case "NrLokalu": tmpREmodel.Podmiot.NrLokalu = reader.ReadString(); break;
                                            case "Miejscowosc": tmpREmodel.Podmiot.Miejscowosc = reader.ReadString(); break;
                                            case "KodPocztowy": tmpREmodel.Podmiot.KodPocztowy = reader.ReadString(); break;
                                            case "Poczta": tmpREmodel.Podmiot.Poczta = reader.ReadString(); break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Faktura open element
                    if (reader.LocalName.Equals("Faktura") && reader.NodeType != XmlNodeType.EndElement)
                    {
                        // In demo mode, once DemoLinesNo invoices are stored, later Faktura
                        // elements are not consumed here. For example, with DemoLinesNo 10 the
                        // eleventh invoice's children are then met one by one by the outer loop.
                        // None of their names match a section, so they are dropped, although each
                        // one uses an outer iteration.
                        if (AppConfig.Client.IsDemo == true && tmpREmodel.Faktura.Count >= AppConfig.DemoLinesNo) { }
                      else
                       {
                           validationErrorMessage = string.Empty;
                           validationWarningMessage = string.Empty;
                           // Each Faktura gets its own item. Fields absent from the XML keep
                           // whatever default FakturaItem gives them.
                           FakturaItem tmpFAKTURA = new FakturaItem();
                           while (reader.Read())
                           {
                               // The error text is attached to this invoice only, so one invoice's
                               // validation messages do not spill into the next.
                               if (reader.LocalName.Equals("Faktura") && reader.NodeType == XmlNodeType.EndElement) { tmpFAKTURA.Error = validationErrorMessage; break; }

                               if (reader.NodeType == XmlNodeType.Element)
                               {
                                   switch (reader.LocalName)
                                   {
                                       case "P_1": tmpFAKTURA.P_1 = reader.ReadString(); break;
                                       case "P_2A": tmpFAKTURA.P_2A = reader.ReadString(); break;
                                       case "P_3A": tmpFAKTURA.P_3A = reader.ReadString(); break;
                                       case "P_3B": tmpFAKTURA.P_3B = reader.ReadString(); break;
                                       case "P_3C": tmpFAKTURA.P_3C = reader.ReadString(); break;
                                       case "P_3D": tmpFAKTURA.P_3D = reader.ReadString(); break;
                                       case "P_4A": tmpFAKTURA.P_4A = reader.ReadString(); break;
                                       case "P_4B": tmpFAKTURA.P_4B = reader.ReadString(); break;
                                       case "P_5A": tmpFAKTURA.P_5A = reader.ReadString(); break;
                                       case "P_5B": tmpFAKTURA.P_5B = reader.ReadString(); break;
                                       case "P_6": tmpFAKTURA.P_6 = reader.ReadString(); break;
                                       case "P_13_1": tmpFAKTURA.P_13_1 = reader.ReadString(); break;
                                       case "P_14_1": tmpFAKTURA.P_14_1 = reader.ReadString(); break;
                                       case "P_13_2": tmpFAKTURA.P_13_2 = reader.ReadString(); break;
                                       case "P_14_2": tmpFAKTURA.P_14_2 = reader.ReadString(); break;
                                       case "P_13_3": tmpFAKTURA.P_13_3 = reader.ReadString(); break;
                                       case "P_14_3": tmpFAKTURA.P_14_3 = reader.ReadString(); break;
                                       case "P_13_4": tmpFAKTURA.P_13_4 = reader.ReadString(); break;
                                       case "P_14_4": tmpFAKTURA.P_14_4 = reader.ReadString(); break;
                                       case "P_13_5": tmpFAKTURA.P_13_5 = reader.ReadString(); break;
                                       case "P_14_5": tmpFAKTURA.P_14_5 = reader.ReadString(); break;
                                       case "P_13_6": tmpFAKTURA.P_13_6 = reader.ReadString(); break;
                                       case "P_13_7": tmpFAKTURA.P_13_7 = reader.ReadString(); break;
                                       case "P_15": tmpFAKTURA.P_15 = reader.ReadString(); break;
                                       case "P_16": tmpFAKTURA.P_16 = reader.ReadString(); break;
                                       case "P_17": tmpFAKTURA.P_17 = reader.ReadString(); break;
                                       case "P_18": tmpFAKTURA.P_18 = reader.ReadString(); break;
                                       case "P_19": tmpFAKTURA.P_19 = reader.ReadString(); break;
                                       case "P_19A": tmpFAKTURA.P_19A = reader.ReadString(); break;
                                       case "P_19B": tmpFAKTURA.P_19B = reader.ReadString(); break;
                                       case "P_19C": tmpFAKTURA.P_19C = reader.ReadString(); break;
                                       case "P_20": tmpFAKTURA.P_20 = reader.ReadString(); break;
                                       case "P_20A": tmpFAKTURA.P_20A = reader.ReadString(); break;
                                       case "P_20B": tmpFAKTURA.P_20B = reader.ReadString(); break;
                                       case "P_21": tmpFAKTURA.P_21 = reader.ReadString(); break;
                                       case "P_21A": tmpFAKTURA.P_21A = reader.ReadString(); break;
                                       case "P_21B": tmpFAKTURA.P_21B = reader.ReadString(); break;
                                       case "P_21C": tmpFAKTURA.P_21C = reader.ReadString(); break;
                                       case "P_22A": tmpFAKTURA.P_22A = reader.ReadString(); break;
                                       case "P_22B": tmpFAKTURA.P_22B = reader.ReadString(); break;
                                       case "P_22C": tmpFAKTURA.P_22C = reader.ReadString(); break;
                                       case "P_23": tmpFAKTURA.P_23 = reader.ReadString(); break;
                                       case "P_106E_2": tmpFAKTURA.P_106E_2 = reader.ReadString(); break;
                                       case "P_106E_3": tmpFAKTURA.P_106E_3 = reader.ReadString(); break;
                                       case "P_106E_3A": tmpFAKTURA.P_106E_3A = reader.ReadString(); break;
                                       case "RodzajFaktury": tmpFAKTURA.RodzajFaktury = reader.ReadString(); break;
                                       case "PrzyczynaKorekty": tmpFAKTURA.PrzyczynaKorekty = reader.ReadString(); break;
                                       case "NrFaKorygowanej": tmpFAKTURA.NrFaKorygowanej = reader.ReadString(); break;
                                       case "OkresFaKorygowanej": tmpFAKTURA.OkresFaKorygowanej = reader.ReadString(); break;
                                       case "ZALZaplata": tmpFAKTURA.ZALZaplata = reader.ReadString(); break;
                                       case "ZALPodatek": tmpFAKTURA.ZALPodatek = reader.ReadString(); break;
                                   }
                               }
                           }
                           // This line is also reached if the document ends before </Faktura>. In
                           // that case the partly filled item is still added to the list.
                           tmpREmodel.Faktura.Add(tmpFAKTURA);
                       }
                    }

                    // FakturaCtrl open element
                    if (reader.LocalName.Equals("FakturaCtrl") && reader.NodeType != XmlNodeType.EndElement)
                    {
                        validationErrorMessage = string.Empty;
                        validationWarningMessage = string.Empty;
                        while (reader.Read())
                        {
                            // The control section holds LiczbaFaktur and WartoscFaktur as raw
                            // strings. This method does not compare them with the number or value
                            // of the invoices actually read.
                            if (reader.LocalName.Equals("FakturaCtrl") && reader.NodeType == XmlNodeType.EndElement) { tmpREmodel.FakturaCtrl.Error = validationErrorMessage; break; }

                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.LocalName)
                                {
                                    case "LiczbaFaktur": tmpREmodel.FakturaCtrl.LiczbaFaktur = reader.ReadString(); break;
                                    case "WartoscFaktur": tmpREmodel.FakturaCtrl.WartoscFaktur = reader.ReadString(); break;
                                }
                            }
                        }
                    }

                    // StawkiPodatku open element
                    if (reader.LocalName.Equals("StawkiPodatku") && reader.NodeType != XmlNodeType.EndElement)
                    {
                        validationErrorMessage = string.Empty;
                        validationWarningMessage = string.Empty;
                        while (reader.Read())
                        {
                            // This section has no Error of its own in the model. Messages raised
                            // while reading it are appended to the header's error text with +=, so
                            // text already stored there at </Naglowek> is kept.
                            if (reader.LocalName.Equals("StawkiPodatku") && reader.NodeType == XmlNodeType.EndElement) { tmpREmodel.Naglowek.Error += validationErrorMessage; break; }

                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.LocalName)
                                {
                                    // The five Stawka values are stored on the model itself rather
                                    // than on any invoice, so every invoice shares them.
                                    case "Stawka1": tmpREmodel.Stawka1 = reader.ReadString(); break;
                                    case "Stawka2": tmpREmodel.Stawka2 = reader.ReadString(); break;
                                    case "Stawka3": tmpREmodel.Stawka3 = reader.ReadString(); break;
                                    case "Stawka4": tmpREmodel.Stawka4 = reader.ReadString(); break;
                                    case "Stawka5": tmpREmodel.Stawka5 = reader.ReadString(); break;
                                }
                            }
                        }
                    }

                    // FakturaWiersz open element
                    if (reader.LocalName.Equals("FakturaWiersz") && reader.NodeType != XmlNodeType.EndElement)
                    {
                        // Invoice rows have their own demo cap, counted separately from the
                        // Faktura list. With DemoLinesNo 10, up to ten invoices and ten rows can
                        // be kept.
                        if (AppConfig.Client.IsDemo  == true && tmpREmodel.FakturaWiersz.Count >= AppConfig.DemoLinesNo) { }
                       else
                        {
                            validationErrorMessage = string.Empty;
                            validationWarningMessage = string.Empty;
                            // A new row item is created for each FakturaWiersz. The local name
                            // tmpFAKTURA is reused here for a FakturaWierszItem.
                            FakturaWierszItem tmpFAKTURA = new FakturaWierszItem();
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("FakturaWiersz") && reader.NodeType == XmlNodeType.EndElement) { tmpFAKTURA.Error = validationErrorMessage; break; }

                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "P_2B": tmpFAKTURA.P_2B = reader.ReadString(); break;
                                        case "P_7": tmpFAKTURA.P_7 = reader.ReadString(); break;
                                        case "P_8A": tmpFAKTURA.P_8A = reader.ReadString(); break;
                                        case "P_8B": tmpFAKTURA.P_8B = reader.ReadString(); break;
                                        case "P_9A": tmpFAKTURA.P_9A = reader.ReadString(); break;
                                        case "P_9B": tmpFAKTURA.P_9B = reader.ReadString(); break;
                                        case "P_10": tmpFAKTURA.P_10 = reader.ReadString(); break;
                                        case "P_11": tmpFAKTURA.P_11 = reader.ReadString(); break;
                                        case "P_11A": tmpFAKTURA.P_11A = reader.ReadString(); break;
                                        case "P_12": tmpFAKTURA.P_12 = reader.ReadString(); break;
                                    }
                                }
                            }
                            // As with invoices, a row is added even if the document ends before
                            // its closing tag is reached.
                            tmpREmodel.FakturaWiersz.Add(tmpFAKTURA);
                        }
                    }

                    // FakturaWierszCtrl open element
                    if (reader.LocalName.Equals("FakturaWierszCtrl") && reader.NodeType != XmlNodeType.EndElement)
                    {
                        validationErrorMessage = string.Empty;
                        validationWarningMessage = string.Empty;
                        while (reader.Read())
                        {
                            // Row-control totals are copied as read. They are not checked against
                            // the rows collected above.
                            if (reader.LocalName.Equals("FakturaWierszCtrl") && reader.NodeType == XmlNodeType.EndElement) { tmpREmodel.FakturaWierszCtrl.Error = validationErrorMessage; break; }

                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.LocalName)
                                {
                                    case "LiczbaWierszyFaktur": tmpREmodel.FakturaWierszCtrl.LiczbaWierszyFaktur = reader.ReadString(); break;
                                    case "WartoscWierszyFaktur": tmpREmodel.FakturaWierszCtrl.WartoscWierszyFaktur = reader.ReadString(); break;
                                }
                            }
                        }
                    }

                    // read buffer break
                    if (readNodes >= buffer && buffer != 0 && AppConfig.Client.IsDemo == false)
                    {
                        // With buffer 100, this break fires at the end of the 100th outer
                        // iteration, after any section started on that node has been fully
                        // consumed, so a section is never cut in half. Demo clients never reach
                        // here because the condition requires IsDemo to be false.
                        tmpREmodel.LoadFinished = false;
                        break;
                    }
                }
                #endregion
            }

            // The model may be complete, cut short by the buffer (LoadFinished false), or trimmed
            // by the demo caps. A licence failure never reaches this line, since it throws
            // instead.
            return tmpREmodel;
        }
        #endregion
    }
}
