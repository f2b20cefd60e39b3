/*
 * Reads a WB JPK XML file with the same outer-loop and nested-section scheme as VatReader and
 * fills a WbModel. The header and subject are handled exactly as in the VAT reader. After them
 * come the account number, the opening and closing balances, each WyciagWiersz row and the control
 * totals, all stored as raw strings. The error messages from the account number and balances are
 * appended to the header's Error rather than kept separately. The buffer cap and the demo row
 * limit work as in the VAT reader.
 */
using System;
using System.Linq;

namespace JPK.Xml.Readers
{
    public class WbReader : Reader
    {
        /// <summary>
        /// Passes the JpkProp.Values entry for JpkType.WB to the base constructor, together with
        /// the file path and the validate flag.
        /// </summary>
        public WbReader(string xmlPath, bool validate)
            : base(Helpers.JpkProp.Values[Helpers.JpkType.WB], xmlPath, validate)
        {
        }

        /// <summary>
        /// Returns a new WbModel on each call. A buffer of 0 reads to the end of input. Any other
        /// value stops after that many outer steps, unless demo mode is on.
        /// </summary>
        public override Models.Model Read(int buffer)
        {
            // Only outer passes are counted, so a statement row read by its nested loop costs
            // about one step.
            int bufferCounter = 0;
            var WB = new Models.WB.WbModel();
            // Stays true unless the buffer cap ends the loop.
            WB.LoadFinished = true;

            while (reader.Read())
            {
                bufferCounter++;
                reader.MoveToContent();

                #region Naglowek
                // The section tests skip end tags. A block that has just finished leaves the
                // reader on its own end tag, so the later tests do not fire on that node.
                if (reader.LocalName.Equals("Naglowek") &&
                   reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Naglowek") &&
                       reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            // This assigns the header error, whereas the account and balance
                            // blocks below append to it. For their messages to survive, Naglowek
                            // has to come before them in the file.
                            WB.Naglowek.Error = validationErrorMessage;
                            break;
                        }

                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                            switch (reader.LocalName)
                            {
                                case "KodFormularza":
                                    // The attributes must be read before ReadString moves the
                                    // reader off the KodFormularza start tag.
                                    WB.Naglowek.KodFormularza.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                    WB.Naglowek.KodFormularza.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
                                    WB.Naglowek.KodFormularza.Value = reader.ReadString();
                                    break;

                                case "WariantFormularza":
                                    WB.Naglowek.WariantFormularza = reader.ReadString();
                                    break;

                                case "CelZlozenia":
                                    WB.Naglowek.CelZlozenia = reader.ReadString();
                                    break;

                                case "DataWytworzeniaJPK":
                                    WB.Naglowek.DataWytworzeniaJPK = reader.ReadString();
                                    break;

                                case "DataOd":
                                    WB.Naglowek.DataOd = reader.ReadString();
                                    break;

                                case "DataDo":
                                    WB.Naglowek.DataDo = reader.ReadString();
                                    break;

                                case "DomyslnyKodWaluty":
                                    WB.Naglowek.DomyslnyKodWaluty = reader.ReadString();
                                    break;

                                case "KodUrzedu":
                                    WB.Naglowek.KodUrzedu = reader.ReadString();
                                    break;

                            }
                    }
                }
                #endregion

                #region Podmiot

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
                            WB.Podmiot.Error = validationErrorMessage;
                            break;
                        }
                        // When the identifier loop ends, the reader rests on the
                        // IdentyfikatorPodmiotu end tag, so the AdresPodmiotu test below does not
                        // fire on that node.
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
                                            WB.Podmiot.NIP = reader.ReadString();
                                            // Outside demo mode a NIP that is not in
                                            // AppConfig.Client.NipList throws NipException out of
                                            // Read, and nothing read so far is returned.
                                            if (!AppConfig.Client.NipList.Contains(WB.Podmiot.NIP) && !AppConfig.Client.IsDemo)
                                                throw new Models.NipException(Helpers.LanguageHelper.getName("msg", "brak_nip_w_licencji"));
                                            break;

                                        case "PelnaNazwa":
                                            WB.Podmiot.PelnaNazwa = reader.ReadString();
                                            break;

                                        case "REGON":
                                            WB.Podmiot.REGON = reader.ReadString();
                                            break;

                                    }
                            }
                        }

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
                                            WB.Podmiot.KodKraju = reader.ReadString();
                                            break;

                                        case "Wojewodztwo":
                                            WB.Podmiot.Wojewodztwo = reader.ReadString();
                                            break;

                                        case "Powiat":
                                            WB.Podmiot.Powiat = reader.ReadString();
                                            break;

                                        case "Gmina":
                                            WB.Podmiot.Gmina = reader.ReadString();
                                            break;

                                        case "Ulica":
                                            WB.Podmiot.Ulica = reader.ReadString();
                                            break;

                                        case "NrDomu":
                                            WB.Podmiot.NrDomu = reader.ReadString();
                                            break;

                                        case "NrLokalu":
                                            WB.Podmiot.NrLokalu = reader.ReadString();
                                            break;

                                        case "Miejscowosc":
                                            WB.Podmiot.Miejscowosc = reader.ReadString();
                                            break;

                                        case "KodPocztowy":
                                            WB.Podmiot.KodPocztowy = reader.ReadString();
                                            break;

                                        case "Poczta":
                                            WB.Podmiot.Poczta = reader.ReadString();
                                            break;

                                    }
                            }
                        }
                    }
                }

                #endregion

                #region WB
                // NumerRachunku is a single text element with no children, so it is read directly
                // in the outer loop with no nested loop.
                if (reader.LocalName.Equals("NumerRachunku") &&
                    reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    // ReadString leaves the reader on the NumerRachunku end tag, which the
                    // following tests ignore.
                    WB.NumerRachunku = reader.ReadString();
                    
                    // Appended with +=, so this message is added after whatever the header block
                    // stored.
                    WB.Naglowek.Error += validationErrorMessage;
                }

                // Both balances are stored on the model itself. This block's error is added to the
                // header's Error too.
                if (reader.LocalName.Equals("Salda") &&
                    reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Salda") &&
                       reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            WB.Naglowek.Error += validationErrorMessage;
                            break;
                        }

                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                            switch (reader.LocalName)
                            {
                                case "SaldoPoczatkowe":
                                    WB.SaldoPoczatkowe = reader.ReadString();
                                    break;

                                case "SaldoKoncowe":
                                    WB.SaldoKoncowe = reader.ReadString();
                                    break;
                            }
                    }               
                }

                // In demo mode only the first DemoLinesNo rows are parsed. A later row is not
                // consumed here; the outer loop passes over its children because none of them
                // match a section name.
                if (reader.LocalName.Equals("WyciagWiersz") &&
                    reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    if (!AppConfig.Client.IsDemo || WB.Wyciag.Count < AppConfig.DemoLinesNo)
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";

                        var item = new Models.WB.WyciagItem();

                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("WyciagWiersz") &&
                           reader.NodeType == System.Xml.XmlNodeType.EndElement)
                            {
                                // Each row keeps only the error recorded between its reset and its
                                // end tag.
                                item.Error = validationErrorMessage;
                                break;
                            }

                            if (reader.NodeType == System.Xml.XmlNodeType.Element)
                                switch (reader.LocalName)
                                {
                                    case "NumerWiersza":
                                        item.NumerWiersza = reader.ReadString();
                                        break;

                                    case "DataOperacji":
                                        item.DataOperacji = reader.ReadString();
                                        break;

                                    case "NazwaPodmiotu":
                                        item.NazwaPodmiotu = reader.ReadString();
                                        break;

                                    case "OpisOperacji":
                                        item.OpisOperacji = reader.ReadString();
                                        break;

                                    case "KwotaOperacji":
                                        item.KwotaOperacji = reader.ReadString();
                                        break;

                                    case "SaldoOperacji":
                                        item.SaldoOperacji = reader.ReadString();
                                        break;
                                }
                        }
                        // Added once the loop ends, either at the WyciagWiersz end tag or at end
                        // of input, so a row cut off by the end of the file is still added with
                        // the fields read so far.
                        WB.Wyciag.Add(item);
                    }
                }

                // The control count and the debit and credit sums are stored as text. They are not
                // checked against the rows parsed above.
                if (reader.LocalName.Equals("WyciagCtrl") &&
                    reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("WyciagCtrl") &&
                       reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            WB.WyciagCtrl.Error = validationErrorMessage;
                            break;
                        }

                        if (reader.NodeType == System.Xml.XmlNodeType.Element)
                            switch (reader.LocalName)
                            {
                                case "LiczbaWierszy":
                                    WB.WyciagCtrl.LiczbaWierszy = reader.ReadString();
                                    break;

                                case "SumaObciazen":
                                    WB.WyciagCtrl.SumaObciazen = reader.ReadString();
                                    break;

                                case "SumaUznan":
                                    WB.WyciagCtrl.SumaUznan = reader.ReadString();
                                    break;
                            }
                    }                
                }
                #endregion

                #region Buffer
                // Checked after the step's section has been read in full, so the cap never splits
                // a row. For example, buffer 200 stops after the 200th outer step with
                // LoadFinished false.
                if (bufferCounter >= buffer && buffer != 0 && !AppConfig.Client.IsDemo)
                {
                    WB.LoadFinished = false;
                    break;
                }
                #endregion
            }
            // Returned after the cap break, or at end of input with LoadFinished still true.
            return WB;
        }
    }
}
