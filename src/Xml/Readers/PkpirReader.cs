/*
 * Streams a PKPIR XML file into a PkpirModel in one forward pass over the reader inherited from
 * Reader. Read walks the document in an outer loop. When it reaches the start of a known section
 * (Naglowek, Podmiot1, PKPIRInfo, PKPIRSpis, PKPIRWiersz, PKPIRCtrl), an inner loop consumes nodes
 * up to that section's closing tag and copies the text of each recognised child element into the
 * model. Each section clears validationErrorMessage on entry and stores it on its Error property
 * on exit, so messages are attributed per section. The NIP must be licensed unless the client is a
 * demo, demo clients get capped row counts, and a non-zero buffer can end the pass early.
 */
using System;
using System.Linq;

namespace JPK.Xml.Readers
{
    public class PkpirReader : Reader
    {
        /// <summary>
        /// Passes the Helpers.JpkProp.Values entry for JpkType.PKPIR2, together with the path and
        /// validate flag, to the base reader, which owns the reader field used below.
        /// </summary>
        public PkpirReader(string xmlPath, bool validate) : base(Helpers.JpkProp.Values[Helpers.JpkType.PKPIR2], xmlPath, validate) { }

        /// <summary>
        /// Returns a fresh PkpirModel on every call; buffer limits how many outer-loop reads happen
        /// before returning, with 0 meaning read to the end of the document.
        /// </summary>
        public override Models.Model Read(int buffer)
        {
            // Counts only reads made by the outer loop; nodes consumed inside a section's inner
            // loop are not counted, so a whole PKPIRWiersz element adds roughly one to this total
            // however many columns it has.
            int nodesCount = 0;
            Models.PKPIR.PkpirModel model = new Models.PKPIR.PkpirModel();
            // Starts as true and is set false only when the buffer limit stops the loop, so a
            // caller can tell a complete read from a partial one.
            model.LoadFinished = true;

            while (reader.Read())
            {
                nodesCount++;
                // Skips whitespace, comments and similar non-content nodes so the section-name
                // checks below see an element or end tag; any nodes skipped here are not added to
                // nodesCount.
                reader.MoveToContent();

                // The section checks are independent ifs rather than else-ifs. After an inner loop
                // breaks, the reader sits on that section's end tag, which every later check
                // rejects (other name or EndElement), so one outer iteration never handles two
                // sections. LocalName is compared, so namespace prefixes do not matter.
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // Cleared so the Error stored at the end of this section holds only what was
                    // written to validationErrorMessage while this section was being read.
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read())
                    {
                        // The closing Naglowek tag is the only exit from this inner loop short of
                        // the end of the document; the captured error text is stored before
                        // leaving.
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            model.Naglowek.Error = validationErrorMessage;
                            break;
                        }
                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                // The attributes are read before ReadString because ReadString
                                // moves the reader off the start tag, after which GetAttribute
                                // would no longer see this element's attributes.
                                case "KodFormularza":
                                    model.Naglowek.KodFormularza.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                    model.Naglowek.KodFormularza.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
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

                                // Unrecognised header elements are ignored and the loop simply
                                // reads on through them.
                                default: break;
                            }

                        }
                    }
                }
                if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Podmiot1") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            model.Podmiot.Error = validationErrorMessage;
                            break;
                        }
                        // Podmiot1 holds two nested groups, each consumed by its own inner loop
                        // until its closing tag. After IdentyfikatorPodmiotu ends, the reader is
                        // on that end tag, so the AdresPodmiotu check below fails in the same
                        // iteration and the next Read moves on.
                        if (reader.LocalName.Equals("IdentyfikatorPodmiotu") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                        {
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
                                            // The NIP is stored on the model before the licence
                                            // check, so it is already set even when the exception
                                            // below is thrown.
                                            model.Podmiot.NIP = reader.ReadString();

                                            // Reading continues only if the NIP is in
                                            // AppConfig.Client.NipList or the client runs in demo
                                            // mode; this break leaves the switch, not the loop.
                                            if (
                                                AppConfig.Client.NipList.Contains(model.Podmiot.NIP)
                                                || AppConfig.Client.IsDemo
                                            )
                                            {
                                                break;
                                            }
                                            else
                                            {
                                                // Throwing here abandons the whole Read call, so no
                                                // partially filled model is returned to the caller.
                                                throw new Models.NipException(Helpers.LanguageHelper.getName("msg", "brak_nip_w_licencji"));
                                            }

                                        case "PelnaNazwa":
                                            model.Podmiot.PelnaNazwa = reader.ReadString();
                                            break;

                                        case "REGON":
                                            model.Podmiot.REGON = reader.ReadString();
                                            break;

                                        default: break;
                                    }
                                }
                            }
                        }
                        // Address fields are optional in this loop: any that are absent from the
                        // file keep whatever value the PodmiotModel gave them.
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

                                        default: break;
                                    }
                                }
                            }
                        }
                    }
                }
                // PKPIRInfo is a single section, so repeated occurrences would overwrite the same
                // PkpirInfo fields rather than adding entries.
                if (reader.LocalName.Equals("PKPIRInfo") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("PKPIRInfo") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            model.PkpirInfo.Error = validationErrorMessage;
                            break;
                        }
                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "P_1":
                                    model.PkpirInfo.P_1 = reader.ReadString();
                                    break;

                                case "P_2":
                                    model.PkpirInfo.P_2 = reader.ReadString();
                                    break;

                                case "P_3":
                                    model.PkpirInfo.P_3 = reader.ReadString();
                                    break;

                                case "P_4":
                                    model.PkpirInfo.P_4 = reader.ReadString();
                                    break;

                                default: break;
                            }
                        }
                    }
                }
                // Each PKPIRSpis start tag becomes one list entry. This check and the PKPIRWiersz
                // one below are the only places where the demo cap applies.
                if (reader.LocalName.Equals("PKPIRSpis") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // In demo mode, once DemoLinesNo entries exist the element is not parsed here.
                    // If the cap were 10, the eleventh PKPIRSpis would be skipped, and the outer
                    // loop would then read through its children one by one, matching no section
                    // name.
                    if (!AppConfig.Client.IsDemo || model.PkpirSpis.Count < AppConfig.DemoLinesNo)
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";

                        // A new object per element keeps entries independent; fields of children
                        // that are not present stay at their defaults.
                        Models.PKPIR.PkpirSpis pkpirSpis = new Models.PKPIR.PkpirSpis();

                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("PKPIRSpis") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                            {
                                // The error text is attached to this entry only, so each inventory
                                // row carries its own validation result.
                                pkpirSpis.Error = validationErrorMessage;
                                break;
                            }
                            if (reader.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                switch (reader.LocalName)
                                {
                                    case "P_5A":
                                        pkpirSpis.P_5A = reader.ReadString();
                                        break;

                                    case "P_5B":
                                        pkpirSpis.P_5B = reader.ReadString();
                                        break;

                                    default: break;
                                }
                            }
                        }

                        // The entry is added even if none of its children were recognised, so the
                        // list count matches the number of PKPIRSpis elements read within the demo
                        // cap.
                        model.PkpirSpis.Add(pkpirSpis);
                    }
                }
                // Book rows are handled like PKPIRSpis: one PkpirWiersz per element, subject to
                // the same demo cap counted separately on PkpirWiersz.
                if (reader.LocalName.Equals("PKPIRWiersz") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // The cap is checked against this list's own count, so a demo client can get
                    // up to DemoLinesNo rows here in addition to up to DemoLinesNo PKPIRSpis
                    // entries.
                    if (!AppConfig.Client.IsDemo || model.PkpirWiersz.Count < AppConfig.DemoLinesNo)
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";

                        Models.PKPIR.PkpirWiersz pkpirWiersz = new Models.PKPIR.PkpirWiersz();

                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("PKPIRWiersz") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                            {
                                pkpirWiersz.Error = validationErrorMessage;
                                break;
                            }
                            if (reader.NodeType == System.Xml.XmlNodeType.Element)
                            {
                                // Every column is kept as the raw string from the file; no parsing
                                // to numbers or dates happens while reading.
                                switch (reader.LocalName)
                                {
                                    case "K_1":
                                        pkpirWiersz.K_1 = reader.ReadString();
                                        break;

                                    case "K_2":
                                        pkpirWiersz.K_2 = reader.ReadString();
                                        break;

                                    case "K_3":
                                        pkpirWiersz.K_3 = reader.ReadString();
                                        break;

                                    case "K_4":
                                        pkpirWiersz.K_4 = reader.ReadString();
                                        break;

                                    case "K_5":
                                        pkpirWiersz.K_5 = reader.ReadString();
                                        break;

                                    case "K_6":
                                        pkpirWiersz.K_6 = reader.ReadString();
                                        break;

                                    case "K_7":
                                        pkpirWiersz.K_7 = reader.ReadString();
                                        break;

                                    case "K_8":
                                        pkpirWiersz.K_8 = reader.ReadString();
                                        break;

                                    case "K_9":
                                        pkpirWiersz.K_9 = reader.ReadString();
                                        break;

                                    case "K_10":
                                        pkpirWiersz.K_10 = reader.ReadString();
                                        break;

                                    case "K_11":
                                        pkpirWiersz.K_11 = reader.ReadString();
                                        break;

                                    case "K_12":
                                        pkpirWiersz.K_12 = reader.ReadString();
                                        break;

                                    case "K_13":
                                        pkpirWiersz.K_13 = reader.ReadString();
                                        break;

                                    case "K_14":
                                        pkpirWiersz.K_14 = reader.ReadString();
                                        break;

                                    case "K_15":
                                        pkpirWiersz.K_15 = reader.ReadString();
                                        break;

                                    case "K_16A":
                                        pkpirWiersz.K_16A = reader.ReadString();
                                        break;

                                    case "K_16B":
                                        pkpirWiersz.K_16B = reader.ReadString();
                                        break;

                                    case "K_17":
                                        pkpirWiersz.K_17 = reader.ReadString();
                                        break;

                                    default: break;
                                }
                            }
                        }

                        // Appended only after the closing PKPIRWiersz tag was reached, so every
                        // added row holds all of the columns present in its element.
                        model.PkpirWiersz.Add(pkpirWiersz);
                    }
                }
                // The control totals are stored as read and are not compared with the rows
                // collected above.
                if (reader.LocalName.Equals("PKPIRCtrl") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("PKPIRCtrl") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            // Stores the error text gathered for the control section, as the other
                            // single sections do.
                            model.PkpirCtrl.Error = validationErrorMessage;
                            break;
                        }
                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "LiczbaWierszy":
                                    model.PkpirCtrl.LiczbaWierszy = reader.ReadString();
                                    break;

                                case "SumaPrzychodow":
                                    model.PkpirCtrl.SumaPrzychodow = reader.ReadString();
                                    break;

                                default: break;
                            }
                        }
                    }
                }
                // Checked after the section handlers, so a section that has started is always
                // finished before stopping. With buffer 1000, the loop stops once the outer loop
                // has made its 1000th read. The reader keeps its position, so a later call on this
                // instance starts a new model from there. Demo clients never stop early.
                if (nodesCount >= buffer && buffer != 0 && !AppConfig.Client.IsDemo)
                {
                    model.LoadFinished = false;
                    break;
                }
            }
            // Reached either at the end of the document with LoadFinished true or after a buffer
            // stop with it false.
            return model;
        }
    }
}
