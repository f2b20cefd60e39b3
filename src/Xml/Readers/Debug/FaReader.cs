/*
 * Reads an FA XML file (the variant selected by JpkType.FADebug) into a FaModel by walking it
 * forward once with the inherited XmlReader. One outer loop looks at each content node, and when
 * it lands on the start of a known section (Naglowek, Podmiot1, Faktura, FakturaCtrl,
 * StawkiPodatku, FakturaWiersz, FakturaWierszCtrl) an inner loop reads that section's child
 * elements until the matching end element. Before each section the inherited validation message
 * fields are cleared, and the error text gathered while that section is read is copied onto the
 * matching model part. The loop can stop early after a given number of iterations, and
 * LoadFinished tells the caller whether the whole file was read.
 */
using JPK.Helpers;
using JPK.Models;
using JPK.Xml.Readers;
using System.Xml;

namespace JPK.Xml.Readers.Debug
{
    /// <summary>
    /// Reader for the FA debug format; all parsing is in Read, and the XmlReader, the validate flag
    /// and the validation message fields come from the Reader base class.
    /// </summary>
    public class FaReader : Reader
    {
        /// <summary>
        /// Looks up the FADebug entry in JpkProp.ValuesDebug and passes it, with the file path and
        /// the validate flag, to the base constructor, which sets up the reader that Read consumes.
        /// </summary>
        public FaReader(string xmlPath, bool validate)
            : base(JpkProp.ValuesDebug[JpkType.FADebug], xmlPath, validate)
        {

        }

        /// <summary>
        /// Wczytuje wszystkie wartości z pliku XML do obiektu
        /// </summary>
        /// <param name="buffer">Liczba rekordów do wczytania (0 - bez limitu)</param>
        /// <returns>Obiekt z danymi o pliku</returns>
        public override Model Read(int buffer)
        {
            /* Zmienne pomocnicze używane w pętli wczytującej dane z pliku XML (FaModel) */
            int counter = 0;
            // A new model is built on every call, so whatever is read goes only into the object
            // that this call returns.
            Models.Debug.FA.FaModel model = new Models.Debug.FA.FaModel();
            // This flag is cleared only where the buffer limit ends the loop early, so a file read
            // to its end leaves it true.
            model.LoadFinished = true; // zakładamy pełne załadowanie pliku

            // Each pass handles one content node, or one whole section when that node starts a
            // known section, because the section's inner loop consumes everything up to its end
            // element before control returns here.
            while (reader.Read())
            {
                // Counts outer passes, not records. An unknown start element, a text node or an
                // end element each count as one pass, and a recognised section also counts as one
                // however many children it has. The buffer check at the bottom compares against
                // this value.
                counter++;
                // MoveToContent skips whitespace, comments and processing instructions, so the
                // LocalName and NodeType tests below see a real element or text node.
                reader.MoveToContent();
                /* NAGLOWEK */
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // The validation message fields are cleared here so that the text later copied
                    // to Naglowek.Error holds only what was gathered while this section was being
                    // read.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    // Reads the header's descendants until its own end element. Each ReadString
                    // below leaves the reader on the child's end tag, and the next Read moves past
                    // it.
                    while (reader.Read())
                    {
                        // The end-element test must come before the element filter, because the
                        // element filter would skip this node and the loop would never stop at the
                        // section's end.
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            model.Naglowek.Error = validationErrorMessage;
                            break;
                        }
                        // Text, end tags and other non-element nodes carry no field of their own,
                        // so only start elements are matched against the field names.
                        if (reader.NodeType != XmlNodeType.Element) continue;
                        // Element names map one-to-one onto same-named properties. Names not
                        // listed are ignored, and a repeated element overwrites the value from its
                        // earlier occurrence.
                        switch (reader.LocalName)
                        {
                            case "KodFormularza":
                                // The attributes are read while the reader still sits on the start
                                // tag. ReadString moves the reader away from that tag, so calling
                                // it first would make GetAttribute read from the wrong node.
                                model.Naglowek.KodFormularza.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                model.Naglowek.KodFormularza.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
                                // ReadString returns the element's text content and leaves the
                                // reader on its end tag.
                                model.Naglowek.KodFormularza.Value = reader.ReadString();
                                break;
                            case "WariantFormularza":
                                model.Naglowek.WariantFormularza = reader.ReadString();
                                break;
                            case "CelZlozenia":
                                model.Naglowek.CelZlozenia = reader.ReadString();
                                break;
                            case "DataWytworzeniaJPK":
                                model.Naglowek.DataWytworzeniaJPK = reader.ReadString();
                                break;
                            case "DataOd":
                                model.Naglowek.DataOd = reader.ReadString();
                                break;
                            case "DataDo":
                                model.Naglowek.DataDo = reader.ReadString();
                                break;
                            case "DomyslnyKodWaluty":
                                model.Naglowek.DomyslnyKodWaluty = reader.ReadString();
                                break;
                            case "KodUrzedu":
                                model.Naglowek.KodUrzedu = reader.ReadString();
                                break;

                        }
                    }
                }
                /* PODMIOT1 */
                if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Cleared for the same reason as in the header: Podmiot.Error should reflect
                    // only this section.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    // This loop applies no NodeType filter at its own level. Every node inside
                    // Podmiot1 is tested against the two nested group names, and any node that is
                    // not one of those groups and not the closing Podmiot1 is simply passed over.
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Podmiot1") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            model.Podmiot.Error = validationErrorMessage;
                            break;
                        }
                        // The nested group is read in its own loop. When it breaks on the group's
                        // end element, the AdresPodmiotu test below sees that end element and does
                        // nothing, and control returns to the Podmiot1 loop.
                        if (reader.LocalName.Equals("IdentyfikatorPodmiotu") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            while (reader.Read())
                            {
                                // The nested loops repeat the same three-step pattern: check for
                                // the closing tag, skip non-elements, then dispatch on the element
                                // name.
                                if (reader.LocalName.Equals("IdentyfikatorPodmiotu") && reader.NodeType == XmlNodeType.EndElement) break;
                                if (reader.NodeType != XmlNodeType.Element) continue;
                                switch (reader.LocalName)
                                {
                                    case "NIP":
                                        model.Podmiot.NIP = reader.ReadString();
                                        // The NIP is checked as soon as it is read. Outside demo
                                        // mode, a NIP that is not in the client's NipList throws a
                                        // NipException. That exception leaves Read, so no model is
                                        // returned and the rest of the file is not read.
                                        if (!AppConfig.Client.NipList.Contains(model.Podmiot.NIP) && !AppConfig.Client.IsDemo)
                                        {
                                            // The message text is looked up through LanguageHelper
                                            // under the "msg" group and the given key.
                                            throw new NipException(LanguageHelper.getName("msg", "brak_nip_w_licencji"));
                                        }
                                        break;
                                    case "PelnaNazwa":
                                        model.Podmiot.PelnaNazwa = reader.ReadString();
                                        break;
                                    case "REGON":
                                        model.Podmiot.REGON = reader.ReadString();
                                        break;
                                }
                            }
                        }
                        // Address fields use the same pattern as the identifier group and fill the
                        // same Podmiot object.
                        if (reader.LocalName.Equals("AdresPodmiotu") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("AdresPodmiotu") && reader.NodeType == XmlNodeType.EndElement) break;
                                if (reader.NodeType != XmlNodeType.Element) continue;
                                switch (reader.LocalName)
                                {
                                    case "KodKraju":
                                        model.Podmiot.KodKraju = reader.ReadString();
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
                                    case "Poczta":
                                        model.Podmiot.Poczta = reader.ReadString();
                                        break;

                                }
                            }
                        }
                    }
                }
                /* FAKTURA */
                if (reader.LocalName.Equals("Faktura") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // In demo mode only the first AppConfig.DemoLinesNo invoices are read. For
                    // example, with a limit of 10, the 11th and later Faktura start elements skip
                    // this block. The outer loop then steps through their child nodes one by one,
                    // and none of those names match a section, so they are dropped.
                    if (!AppConfig.Client.IsDemo || model.Faktura.Count < AppConfig.DemoLinesNo)
                    {
                        // Each invoice starts with empty messages, so the error text stored in
                        // row.Error belongs to that invoice alone.
                        validationErrorMessage = "";
                        validationWarningMessage = "";
                        // A fresh item is created for each Faktura element, and it is added to the
                        // list only after its end element has been reached.
                        Models.Debug.FA.FakturaItem row = new Models.Debug.FA.FakturaItem();
                        while (reader.Read())
                        {
                            // When the closing Faktura tag is reached, the row takes the error
                            // text gathered for it and the loop ends. Without a closing tag, Read
                            // runs to the end of the file and the row is still added.
                            if (reader.LocalName.Equals("Faktura") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                row.Error = validationErrorMessage;
                                break;
                            }
                            if (reader.NodeType != XmlNodeType.Element) continue;
                            // Fields not present in the element stay at whatever default
                            // FakturaItem gives them, because only the names that appear are
                            // assigned.
                            switch (reader.LocalName)
                            {
                                case "P_1":
                                    row.P_1 = reader.ReadString();
                                    break;
                                case "P_2A":
                                    row.P_2A = reader.ReadString();
                                    break;
                                case "P_3A":
                                    row.P_3A = reader.ReadString();
                                    break;
                                case "P_3B":
                                    row.P_3B = reader.ReadString();
                                    break;
                                case "P_3C":
                                    row.P_3C = reader.ReadString();
                                    break;
                                case "P_3D":
                                    row.P_3D = reader.ReadString();
                                    break;
                                case "P_4A":
                                    row.P_4A = reader.ReadString();
                                    break;
                                case "P_4B":
                                    row.P_4B = reader.ReadString();
                                    break;
                                case "P_5A":
                                    row.P_5A = reader.ReadString();
                                    break;
                                case "P_5B":
                                    row.P_5B = reader.ReadString();
                                    break;
                                case "P_6":
                                    row.P_6 = reader.ReadString();
                                    break;
                                case "P_13_1":
                                    row.P_13_1 = reader.ReadString();
                                    break;
                                case "P_14_1":
                                    row.P_14_1 = reader.ReadString();
                                    break;
                                case "P_13_2":
                                    row.P_13_2 = reader.ReadString();
                                    break;
                                case "P_14_2":
                                    row.P_14_2 = reader.ReadString();
                                    break;
                                case "P_13_3":
                                    row.P_13_3 = reader.ReadString();
                                    break;
                                case "P_14_3":
                                    row.P_14_3 = reader.ReadString();
                                    break;
                                case "P_13_4":
                                    row.P_13_4 = reader.ReadString();
                                    break;
                                case "P_14_4":
                                    row.P_14_4 = reader.ReadString();
                                    break;
                                case "P_13_5":
                                    row.P_13_5 = reader.ReadString();
                                    break;
                                case "P_14_5":
                                    row.P_14_5 = reader.ReadString();
                                    break;
                                case "P_13_6":
                                    row.P_13_6 = reader.ReadString();
                                    break;
                                case "P_13_7":
                                    row.P_13_7 = reader.ReadString();
                                    break;
                                case "P_15":
                                    row.P_15 = reader.ReadString();
                                    break;
                                case "P_16":
                                    row.P_16 = reader.ReadString();
                                    break;
                                case "P_17":
                                    row.P_17 = reader.ReadString();
                                    break;
                                case "P_18":
                                    row.P_18 = reader.ReadString();
                                    break;
                                case "P_19":
                                    row.P_19 = reader.ReadString();
                                    break;
                                case "P_19A":
                                    row.P_19A = reader.ReadString();
                                    break;
                                case "P_19B":
                                    row.P_19B = reader.ReadString();
                                    break;
                                case "P_19C":
                                    row.P_19C = reader.ReadString();
                                    break;
                                case "P_20":
                                    row.P_20 = reader.ReadString();
                                    break;
                                case "P_20A":
                                    row.P_20A = reader.ReadString();
                                    break;
                                case "P_20B":
                                    row.P_20B = reader.ReadString();
                                    break;
                                case "P_21":
                                    row.P_21 = reader.ReadString();
                                    break;
                                case "P_21A":
                                    row.P_21A = reader.ReadString();
                                    break;
                                case "P_21B":
                                    row.P_21B = reader.ReadString();
                                    break;
                                case "P_21C":
                                    row.P_21C = reader.ReadString();
                                    break;
                                case "P_22A":
                                    row.P_22A = reader.ReadString();
                                    break;
                                case "P_22B":
                                    row.P_22B = reader.ReadString();
                                    break;
                                case "P_22C":
                                    row.P_22C = reader.ReadString();
                                    break;
                                case "P_23":
                                    row.P_23 = reader.ReadString();
                                    break;
                                case "P_106E_2":
                                    row.P_106E_2 = reader.ReadString();
                                    break;
                                case "P_106E_3":
                                    row.P_106E_3 = reader.ReadString();
                                    break;
                                case "P_106E_3A":
                                    row.P_106E_3A = reader.ReadString();
                                    break;
                                case "RodzajFaktury":
                                    row.RodzajFaktury = reader.ReadString();
                                    break;
                                case "PrzyczynaKorekty":
                                    row.PrzyczynaKorekty = reader.ReadString();
                                    break;
                                case "NrFaKorygowanej":
                                    row.NrFaKorygowanej = reader.ReadString();
                                    break;
                                case "OkresFaKorygowanej":
                                    row.OkresFaKorygowanej = reader.ReadString();
                                    break;
                                case "ZALZaplata":
                                    row.ZALZaplata = reader.ReadString();
                                    break;
                                case "ZALPodatek":
                                    row.ZALPodatek = reader.ReadString();
                                    break;
                                case "KursWaluty":
                                    row.KursWaluty = reader.ReadString();
                                    break;
                            }
                        }
                        // The item is added after its inner loop has ended, so each invoice in the
                        // list has had all of its child elements read.
                        model.Faktura.Add(row);
                    }
                }
                /* FAKTURA CTRL */
                if (reader.LocalName.Equals("FakturaCtrl") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // The control section is read only once per occurrence. If the file contains
                    // more than one FakturaCtrl, the later one overwrites the earlier values.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("FakturaCtrl") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            // The control totals are stored as the raw strings from the file. This
                            // method does not compare them with the invoices it read.
                            model.FakturaCtrl.Error = validationErrorMessage;
                            break;
                        }
                        if (reader.NodeType != XmlNodeType.Element) continue;
                        switch (reader.LocalName)
                        {
                            case "LiczbaFaktur":
                                model.FakturaCtrl.LiczbaFaktur = reader.ReadString();
                                break;
                            case "WartoscFaktur":
                                model.FakturaCtrl.WartoscFaktur = reader.ReadString();
                                break;

                        }
                    }
                }
                /* STAWKI PODATKU */
                if (reader.LocalName.Equals("StawkiPodatku") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // These fields are cleared like the others, but the collected text is appended
                    // to the header's error rather than to an error of its own.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("StawkiPodatku") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            // This uses += where the other sections use =. If StawkiPodatku
                            // follows Naglowek, the header's error keeps its own text with these
                            // messages added after it. If Naglowek came later, its plain
                            // assignment would replace this text.
                            model.Naglowek.Error += validationErrorMessage;
                            break;
                        }
                        if (reader.NodeType != XmlNodeType.Element) continue;
                        switch (reader.LocalName)
                        {
                            case "Stawka1":
                                // The rates are stored directly on the model rather than on a
                                // sub-object, and like every other field they stay strings.
                                model.Stawka1 = reader.ReadString();
                                break;
                            case "Stawka2":
                                model.Stawka2 = reader.ReadString();
                                break;
                            case "Stawka3":
                                model.Stawka3 = reader.ReadString();
                                break;
                            case "Stawka4":
                                model.Stawka4 = reader.ReadString();
                                break;
                            case "Stawka5":
                                model.Stawka5 = reader.ReadString();
                                break;

                        }
                    }
                }
                /* FAKTURAWIERSZ */
                if (reader.LocalName.Equals("FakturaWiersz") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // This applies the same demo cap as for invoices, but it is counted separately
                    // against FakturaWiersz, so a demo file keeps up to DemoLinesNo of each.
                    if (!AppConfig.Client.IsDemo || model.FakturaWiersz.Count < AppConfig.DemoLinesNo)
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";
                        // A new line item is built for each FakturaWiersz element and filled from
                        // its children in the same way as an invoice row.
                        Models.Debug.FA.FakturaWierszItem wierszrow = new Models.Debug.FA.FakturaWierszItem();
                        while (reader.Read())
                        {
                            // The line item's error text is stored when its closing tag is
                            // reached, before the item is added below.
                            if (reader.LocalName.Equals("FakturaWiersz") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                wierszrow.Error = validationErrorMessage;
                                break;
                            }
                            if (reader.NodeType != XmlNodeType.Element) continue;
                            switch (reader.LocalName)
                            {
                                case "P_2B":
                                    wierszrow.P_2B = reader.ReadString();
                                    break;
                                case "P_7":
                                    wierszrow.P_7 = reader.ReadString();
                                    break;
                                case "P_8A":
                                    wierszrow.P_8A = reader.ReadString();
                                    break;
                                case "P_8B":
                                    wierszrow.P_8B = reader.ReadString();
                                    break;
                                case "P_9A":
                                    wierszrow.P_9A = reader.ReadString();
                                    break;
                                case "P_9B":
                                    wierszrow.P_9B = reader.ReadString();
                                    break;
                                case "P_10":
                                    wierszrow.P_10 = reader.ReadString();
                                    break;
                                case "P_11":
                                    wierszrow.P_11 = reader.ReadString();
                                    break;
                                case "P_11A":
                                    wierszrow.P_11A = reader.ReadString();
                                    break;
                                case "P_12":
                                    wierszrow.P_12 = reader.ReadString();
                                    break;

                            }
                        }
                        // Line items are kept in a separate list from invoices. This method does
                        // not link a line to its invoice apart from the fields it reads.
                        model.FakturaWiersz.Add(wierszrow);
                    }
                }
                /* FAKTURAWIERSZCTRL */
                if (reader.LocalName.Equals("FakturaWierszCtrl") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // This section is read like FakturaCtrl, and its error text is stored on
                    // FakturaWierszCtrl.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("FakturaWierszCtrl") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            // The totals stay as text, and this method does not check them against
                            // the line items read above.
                            model.FakturaWierszCtrl.Error = validationErrorMessage;
                            break;
                        }
                        if (reader.NodeType != XmlNodeType.Element) continue;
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

                // po wczytaniu X wierszy (razów pętli) przerywamy
                if (counter >= buffer && buffer != 0 && !AppConfig.Client.IsDemo)
                {
                    // The early stop runs only when buffer is non-zero and the client is not in
                    // demo mode, so demo reads always scan to the end of the file. Because the
                    // check comes after the section handlers, a record is never cut off midway.
                    // For example, with buffer 2, the loop stops after its second pass even if
                    // that pass read a whole Faktura. A negative buffer stops after the first
                    // pass, since counter is 1 and 1 is already greater than or equal to the
                    // limit.
                    model.LoadFinished = false;
                    break;
                }
            }


            // The model is returned whether the loop ended at the end of the file or at the buffer
            // limit. LoadFinished tells these two cases apart.
            return model;
        }
    }

}
