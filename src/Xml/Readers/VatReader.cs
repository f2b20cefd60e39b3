/*
 * Reads a VAT JPK XML file one node at a time through the inherited reader and fills a VatModel
 * with the header, the subject, each sales and purchase row, and the two control sections. An
 * outer loop walks the document. When it meets the start tag of a known section, a nested loop
 * reads up to that section's end tag and copies child element text as raw strings. Each section
 * clears the inherited validation messages first and saves the error text at its end tag, so every
 * part of the model holds only its own messages. Reading can stop after a set number of outer
 * steps, and LoadFinished then shows whether the file was read to the end.
 */
using System;
using System.Linq;

namespace JPK.Xml.Readers
{
    public class VatReader : Reader
    {
        /// <summary>
        /// Passes the JpkProp.Values entry for JpkType.VAT to the base constructor, together with
        /// the file path and the validate flag.
        /// </summary>
        public VatReader(string xmlPath, bool validate)
            : base(Helpers.JpkProp.Values[Helpers.JpkType.VAT], xmlPath, validate)
        {
        }

        /// <summary>
        /// Builds a new VatModel on every call. The reader position is inherited state, so after a
        /// call that stops at the buffer cap, a further call continues from where the reader was
        /// left and fills a fresh model. A buffer of 0 means no cap.
        /// </summary>
        public override Models.Model Read(int buffer)
        {
            // Counts only passes of the outer loop. Nodes read inside a section's nested loop are
            // not counted, so a whole SprzedazWiersz with dozens of children costs about one step.
            int bufferCounter = 0;

            var Vat = new Models.VAT.VatModel();
            // Starts true and is cleared only when the buffer cap ends the loop. Reaching the end
            // of the input leaves it true.
            Vat.LoadFinished = true;

            while (reader.Read())
            {
                bufferCounter++;
                // MoveToContent skips whitespace, comments and processing instructions, so the
                // name checks below see a content node such as a start tag, end tag or text.
                reader.MoveToContent();

                #region Naglowek
                // The section tests are separate ifs, not else-if. After a nested loop returns,
                // the reader sits on that section's end tag, and every later test excludes end
                // tags, so no second section opens on the same node. The same exclusion keeps an
                // end tag met by the outer loop from reopening a section.
                if (reader.LocalName.Equals("Naglowek") &&
                   reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // Cleared here so the error saved at the end tag covers only what was recorded
                    // while this section was read. Every section below starts with the same reset.
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    // Consumes the section node by node. The end-tag test runs before the switch,
                    // so the closing tag is never treated as a child.
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Naglowek") &&
                       reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            Vat.Naglowek.Error = validationErrorMessage;
                            break;
                        }

                        // Only start tags are matched. Text and end-tag nodes reached by Read are
                        // passed over, and child names not listed fall through the switch.
                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                            switch (reader.LocalName)
                            {
                                case "KodFormularza":
                                    // Both attributes are read before ReadString because
                                    // ReadString moves the reader off the start tag, and after
                                    // that GetAttribute would no longer see this element's
                                    // attributes.
                                    Vat.Naglowek.KodFormularza.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                    Vat.Naglowek.KodFormularza.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
                                    // ReadString returns the element's text and leaves the reader
                                    // on its end tag, which the next Read steps past. Dates, codes
                                    // and amounts in this method are all stored as unparsed
                                    // strings.
                                    Vat.Naglowek.KodFormularza.Value = reader.ReadString();
                                    break;

                                case "WariantFormularza":
                                    Vat.Naglowek.WariantFormularza = reader.ReadString();
                                    break;

                                case "CelZlozenia":
                                    Vat.Naglowek.CelZlozenia = reader.ReadString();
                                    break;

                                case "DataWytworzeniaJPK":
                                    Vat.Naglowek.DataWytworzeniaJPK = reader.ReadString();
                                    break;

                                case "DataOd":
                                    Vat.Naglowek.DataOd = reader.ReadString();
                                    break;

                                case "DataDo":
                                    Vat.Naglowek.DataDo = reader.ReadString();
                                    break;

                                case "DomyslnyKodWaluty":
                                    Vat.Naglowek.DomyslnyKodWaluty = reader.ReadString();
                                    break;

                                case "KodUrzedu":
                                    Vat.Naglowek.KodUrzedu = reader.ReadString();
                                    break;

                            }
                    }
                }
                #endregion

                #region Podmiot
                // Podmiot1 contains two groups, and each is read by its own inner loop until its
                // own end tag. Control then falls back to the Podmiot1 loop, which keeps reading
                // until the Podmiot1 end tag.
                if (reader.LocalName.Equals("Podmiot1") &&
                    reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Podmiot1") &&
                    reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            Vat.Podmiot.Error = validationErrorMessage;
                            break;
                        }
                        // When this group's loop breaks, the reader is on the
                        // IdentyfikatorPodmiotu end tag. The AdresPodmiotu test below therefore
                        // fails for that node, and the next Podmiot1 pass moves on.
                        if (reader.LocalName.Equals("IdentyfikatorPodmiotu") &&
                  reader.NodeType != System.Xml.XmlNodeType.EndElement)
                        {
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("IdentyfikatorPodmiotu") &&
                         reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                    break;
                                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                                    switch (reader.LocalName)
                                    {
                                        case "NIP":
                                            Vat.Podmiot.NIP = reader.ReadString();
                                            // Outside demo mode the NIP must be in
                                            // AppConfig.Client.NipList. If it is not, a
                                            // NipException with a localized message leaves Read
                                            // and the partly built model is not returned. In demo
                                            // mode any NIP is accepted.
                                            if (!AppConfig.Client.NipList.Contains(Vat.Podmiot.NIP) && !AppConfig.Client.IsDemo)
                                                throw new Models.NipException(Helpers.LanguageHelper.getName("msg", "brak_nip_w_licencji"));
                                            break;

                                        case "PelnaNazwa":
                                            Vat.Podmiot.PelnaNazwa = reader.ReadString();
                                            break;

                                        case "REGON":
                                            Vat.Podmiot.REGON = reader.ReadString();
                                            break;

                                    }
                            }
                        }

                        // Address fields are copied by the same pattern as the identifier group:
                        // loop until the AdresPodmiotu end tag and fill each listed field from its
                        // element text.
                        if (reader.LocalName.Equals("AdresPodmiotu") &&
                        reader.NodeType != System.Xml.XmlNodeType.EndElement)
                        {
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("AdresPodmiotu") &&
                         reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                    break;
                                if (reader.NodeType == System.Xml.XmlNodeType.Element)
                                    switch (reader.LocalName)
                                    {
                                        case "KodKraju":
                                            Vat.Podmiot.KodKraju = reader.ReadString();
                                            break;

                                        case "Wojewodztwo":
                                            Vat.Podmiot.Wojewodztwo = reader.ReadString();
                                            break;

                                        case "Powiat":
                                            Vat.Podmiot.Powiat = reader.ReadString();
                                            break;

                                        case "Gmina":
                                            Vat.Podmiot.Gmina = reader.ReadString();
                                            break;

                                        case "Ulica":
                                            Vat.Podmiot.Ulica = reader.ReadString();
                                            break;

                                        case "NrDomu":
                                            Vat.Podmiot.NrDomu = reader.ReadString();
                                            break;

                                        case "NrLokalu":
                                            Vat.Podmiot.NrLokalu = reader.ReadString();
                                            break;

                                        case "Miejscowosc":
                                            Vat.Podmiot.Miejscowosc = reader.ReadString();
                                            break;

                                        case "KodPocztowy":
                                            Vat.Podmiot.KodPocztowy = reader.ReadString();
                                            break;

                                        case "Poczta":
                                            Vat.Podmiot.Poczta = reader.ReadString();
                                            break;

                                    }
                            }
                        }
                    }
                }
                #endregion

                #region Sprzedaz
                if (reader.LocalName.Equals("SprzedazWiersz") &&
                    reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // In demo mode only the first DemoLinesNo rows are parsed. A row past that
                    // limit is not consumed here, so the outer loop walks its children one by one;
                    // none of them match a section name, and the row is dropped. For example, with
                    // DemoLinesNo 10 the eleventh SprzedazWiersz leaves Sprzedaz.Count at 10.
                    // Outside demo mode every row is kept.
                    if (!AppConfig.Client.IsDemo || Vat.Sprzedaz.Count < AppConfig.DemoLinesNo)
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";

                        // One new item per row. Fields whose elements are missing from the row are
                        // left as the item was created.
                        var item = new Models.VAT.SprzedazItem();

                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("SprzedazWiersz") &&
                           reader.NodeType == System.Xml.XmlNodeType.EndElement)
                            {
                                // The row's error is attached before the item is added, so each
                                // row carries only the messages raised within its own span.
                                item.Error = validationErrorMessage;
                                break;
                            }

                            if (reader.NodeType == System.Xml.XmlNodeType.Element)
                                switch (reader.LocalName)
                                {
                                    case "LpSprzedazy":
                                        item.LpSprzedazy = reader.ReadString();
                                        break;

                                    case "DataSprzedazy":
                                        item.DataSprzedazy = reader.ReadString();
                                        break;

                                    case "DataWystawienia":
                                        item.DataWystawienia = reader.ReadString();
                                        break;

                                    case "NrDokumentu":
                                        item.NrDokumentu = reader.ReadString();
                                        break;

                                    case "NazwaNabywcy":
                                        item.NazwaNabywcy = reader.ReadString();
                                        break;

                                    case "AdresNabywcy":
                                        item.AdresNabywcy = reader.ReadString();
                                        break;

                                    // Each K_ element fills the property of the same name. Sales
                                    // rows handle K_10 through K_38, and any other K_ name here is
                                    // skipped by the switch.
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
                                }
                        }
                        // Runs after the inner loop ends, either at the row's end tag or because
                        // Read returned false at end of input. In the second case the partly
                        // filled item is still added.
                        Vat.Sprzedaz.Add(item);
                    }
                }

                // The control count and tax total are stored as text. This method does not compare
                // them with the rows parsed above.
                if (reader.LocalName.Equals("SprzedazCtrl") &&
                    reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("SprzedazCtrl") &&
                       reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            Vat.SprzedazCtrl.Error = validationErrorMessage;
                            break;
                        }

                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                            switch (reader.LocalName)
                            {
                                case "LiczbaWierszySprzedazy":
                                    Vat.SprzedazCtrl.LiczbaWierszySprzedazy = reader.ReadString();
                                    break;

                                case "PodatekNalezny":
                                    Vat.SprzedazCtrl.PodatekNalezny = reader.ReadString();
                                    break;
                            }
                    }
                }
                #endregion

                #region Zakup
                if (reader.LocalName.Equals("ZakupWiersz") &&
                    reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // The demo limit is checked against Zakup.Count, so purchase rows have their
                    // own quota of DemoLinesNo, separate from sales rows.
                    if (!AppConfig.Client.IsDemo || Vat.Zakup.Count < AppConfig.DemoLinesNo)
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";

                        var item = new Models.VAT.ZakupItem();

                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("ZakupWiersz") &&
                           reader.NodeType == System.Xml.XmlNodeType.EndElement)
                            {
                                // As with sales rows, the error is saved on the item before it
                                // joins the list.
                                item.Error = validationErrorMessage;
                                break;
                            }

                            if (reader.NodeType == System.Xml.XmlNodeType.Element)
                                switch (reader.LocalName)
                                {
                                    case "LpZakupu":
                                        item.LpZakupu = reader.ReadString();
                                        break;

                                    case "NazwaWystawcy":
                                        item.NazwaWystawcy = reader.ReadString();
                                        break;

                                    case "AdresWystawcy":
                                        item.AdresWystawcy = reader.ReadString();
                                        break;

                                    case "NrIdWystawcy":
                                        item.NrIdWystawcy = reader.ReadString();
                                        break;

                                    case "NrFaktury":
                                        item.NrFaktury = reader.ReadString();
                                        break;

                                    case "DataWplywuFaktury":
                                        item.DataWplywuFaktury = reader.ReadString();
                                        break;

                                    // Purchase rows handle K_42 through K_48. Other K_ names in a
                                    // purchase row are skipped.
                                    case "K_42":
                                        item.K_42 = reader.ReadString();
                                        break;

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
                                }
                        }
                        // Added once the loop ends, whether at the ZakupWiersz end tag or at end
                        // of input.
                        Vat.Zakup.Add(item);
                    }
                }

                // Same handling as SprzedazCtrl: the count and the tax total are stored as raw
                // strings.
                if (reader.LocalName.Equals("ZakupCtrl") &&
                    reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("ZakupCtrl") &&
                       reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            Vat.ZakupCtrl.Error = validationErrorMessage;
                            break;
                        }

                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                            switch (reader.LocalName)
                            {
                                case "LiczbaWierszyZakupow":
                                    Vat.ZakupCtrl.LiczbaWierszyZakupow = reader.ReadString();
                                    break;

                                case "PodatekNaliczony":
                                    Vat.ZakupCtrl.PodatekNaliczony = reader.ReadString();
                                    break;
                            }
                    }
                }
                #endregion

                #region Buffer
                // Checked at the end of each outer pass, so any section opened on this step has
                // already been read in full and a row is never split between calls. For example,
                // buffer 500 stops after the 500th outer step. When buffer is 0 or demo mode is
                // on, the loop runs until the input ends.
                if (bufferCounter >= buffer && buffer != 0 && !AppConfig.Client.IsDemo)
                {
                    // Marks the load as partial. The reader is left on the last node processed.
                    Vat.LoadFinished = false;
                    break;
                }
                #endregion              
            }

            // Reached either by the buffer break or when Read returns false at end of input.
            return Vat;
        }
    }
}
