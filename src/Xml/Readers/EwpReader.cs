/*
 * Streams an EWP-type JPK XML file through the inherited forward-only reader and fills an EwpModel
 * one section at a time: the header (Naglowek), the subject block (Podmiot1, with its identifier
 * and address), each EWPWiersz row and the EWPCtrl totals. One outer loop advances the reader.
 * When the current node is the start tag of a known section, a nested loop consumes that section
 * up to its matching end tag and copies the text of each recognised child element into the model
 * as a string. The inherited validationErrorMessage field is cleared at each section's start and
 * copied to that section's Error at its end. Reading can stop early after a given number of outer
 * passes, which is reported through LoadFinished, and demo mode caps the number of rows.
 */
using System;
using System.Xml;
using JPK.Helpers;
using JPK.Models;
using JPK.Models.EWP;

namespace JPK.Xml.Readers
{
    /// <summary>
    /// Holds only the EWP parsing loop; the XML reader and the two validation message fields it
    /// uses are inherited from Reader.
    /// </summary>
    public class EwpReader : Reader
    {
        /// <summary>
        /// Passes the EWP entry of JpkProp.Values, the file path and the validation flag to the
        /// base constructor and sets up nothing else.
        /// </summary>
        public EwpReader(string xmlPath, bool validate)
            : base(JpkProp.Values[JpkType.EWP], xmlPath, validate)
        {
        }

        /// <summary>
        /// Builds a new EwpModel on every call. buffer limits how many outer passes run before
        /// returning, and 0 means no limit. LoadFinished comes back true when reader.Read ran out
        /// of nodes and false when the buffer limit stopped the loop.
        /// </summary>
        public override JPK.Models.Model Read(int buffer)
        {
            // Counts outer-loop passes, not XML nodes: a whole section consumed by a nested loop
            // adds only one.
            int i = 0;
            var model = new EwpModel();
            // Assumed complete until the buffer check at the bottom of the loop turns it off.
            model.LoadFinished = true;
            while (reader.Read())
            {
                i++;
                // Skips whitespace, comments and processing instructions so the tests below see a
                // content node. End tags are not skipped, which is why every section test also
                // rejects EndElement.
                reader.MoveToContent();
                // The section tests run in turn within the same pass. Once a nested loop has
                // stopped on a section's end tag, every later test sees that end tag and fails, so
                // at most one section is consumed per pass.
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Cleared so the Error stored at this section's end tag holds only what was
                    // written to the field while this section was read. validationWarningMessage
                    // is cleared too but is never copied into the model here.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        // The end-tag test runs before the element switch. If reader.Read returns
                        // false first, the loop exits without setting Error.
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType == XmlNodeType.EndElement) { model.Naglowek.Error = validationErrorMessage; break; }
                        // Only start tags are dispatched. Text nodes, child end tags and unknown
                        // names fall through, and a repeated child overwrites the earlier value.
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "KodFormularza":
                                    // Attributes are read before ReadString because ReadString
                                    // moves the reader off the start tag. GetAttribute gives null
                                    // when the attribute is absent.
                                    model.Naglowek.KodFormularza.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                    model.Naglowek.KodFormularza.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
                                    // ReadString returns the element's text. For a text-only
                                    // element it stops on that element's end tag, which the next
                                    // Read steps past.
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
                }

                if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Podmiot1") && reader.NodeType == XmlNodeType.EndElement) { model.Podmiot.Error = validationErrorMessage; break; }
                        // Podmiot1 holds two child blocks, and each is read by its own loop that
                        // ends on its own end tag and then returns control to the Podmiot1 loop.
                        if (reader.LocalName.Equals("IdentyfikatorPodmiotu") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("IdentyfikatorPodmiotu") && reader.NodeType == XmlNodeType.EndElement) { break; }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "NIP":
                                            model.Podmiot.NIP = reader.ReadString();
                                            // The check runs as soon as NIP is read. A value
                                            // missing from AppConfig.Client.NipList aborts the
                                            // whole Read with a NipException whose text comes from
                                            // LanguageHelper.getName, so nothing parsed so far is
                                            // returned. Demo clients skip the check.
                                            if (!AppConfig.Client.NipList.Contains(model.Podmiot.NIP) && !AppConfig.Client.IsDemo)
                                                throw new NipException(LanguageHelper.getName("msg", "brak_nip_w_licencji"));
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
                        }
                        // Runs in the same pass just after the identifier test. If that block was
                        // just consumed, the reader is on its end tag, so this test fails until a
                        // later pass of the Podmiot1 loop reaches the address start tag.
                        if (reader.LocalName.Equals("AdresPodmiotu") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("AdresPodmiotu") && reader.NodeType == XmlNodeType.EndElement) { break; }
                                if (reader.NodeType == XmlNodeType.Element)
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
                                    }
                                }
                            }
                        }
                    }
                }

                if (reader.LocalName.Equals("EWPWiersz") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Demo cap: once DemoLinesNo rows are stored, further rows are not parsed.
                    // continue returns to the outer loop with the reader still on the row's start
                    // tag, so the row's K_ children are then walked one per outer pass and
                    // ignored, because none matches a section name. With DemoLinesNo 10, for
                    // example, the 11th and later rows add nothing, but EWPCtrl is still read.
                    if (AppConfig.Client.IsDemo && model.EwpWiersz.Count >= AppConfig.DemoLinesNo)
                    {
                        continue;
                    }

                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    // A fresh row object for each EWPWiersz. Children that are absent keep
                    // whatever value a new EwpWiersz starts with.
                    var e = new EwpWiersz();
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("EWPWiersz") && reader.NodeType == XmlNodeType.EndElement) { e.Error = validationErrorMessage; break; }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "K_1":
                                    e.K_1 = reader.ReadString();
                                    break;
                                case "K_2":
                                    e.K_2 = reader.ReadString();
                                    break;
                                case "K_3":
                                    e.K_3 = reader.ReadString();
                                    break;
                                case "K_4":
                                    e.K_4 = reader.ReadString();
                                    break;
                                case "K_5":
                                    e.K_5 = reader.ReadString();
                                    break;
                                case "K_6":
                                    e.K_6 = reader.ReadString();
                                    break;
                                case "K_7":
                                    e.K_7 = reader.ReadString();
                                    break;
                                case "K_8":
                                    e.K_8 = reader.ReadString();
                                    break;
                                case "K_9":
                                    e.K_9 = reader.ReadString();
                                    break;
                                case "K_10":
                                    e.K_10 = reader.ReadString();
                                    break;
                                case "K_11":
                                    e.K_11 = reader.ReadString();
                                    break;
                                case "K_12":
                                    e.K_12 = reader.ReadString();
                                    break;
                            }
                        }
                    }
                    // Added once the nested loop exits, whether it ended on the row's end tag or
                    // because reader.Read returned false.
                    model.EwpWiersz.Add(e);
                }

                // LiczbaWierszy and SumaPrzychodow are kept exactly as written. Nothing here
                // compares them with the rows actually read.
                if (reader.LocalName.Equals("EWPCtrl") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("EWPCtrl") && reader.NodeType == XmlNodeType.EndElement) { model.EwpCtrl.Error = validationErrorMessage; break; }
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "LiczbaWierszy":
                                    model.EwpCtrl.LiczbaWierszy = reader.ReadString();
                                    break;
                                case "SumaPrzychodow":
                                    model.EwpCtrl.SumaPrzychodow = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }

                    // Reached once per pass after any section has been fully consumed, so a row is
                    // never split between calls. With buffer 500 the loop stops after its 500th
                    // pass, which is at most 500 rows because each row starts a pass of its own. A
                    // later call then builds a new model from the reader's current position, so
                    // header and subject data appear only in the first model. buffer 0 or demo
                    // mode disables the limit.
                    if (i >= buffer && buffer != 0 && !AppConfig.Client.IsDemo)
                    {
                        model.LoadFinished = false;
                        break;
                    }
            }

            return model;
        }
    }
}
