/*
 * Streams a debug VAT2 XML file through the inherited forward-only reader and copies the text of
 * recognised elements into a VatModel: the header, the subject, sale rows, purchase rows and both
 * control blocks. An outer loop walks the document node by node. When it lands on the start tag of
 * a known section, an inner loop consumes that section up to its own end tag, which leaves the
 * outer loop on that end tag. The shared validation message fields are cleared per section, and
 * their content at the end tag becomes that object's Error. A non-zero buffer lets one call stop
 * early, leaving the reader positioned for the next call.
 */
namespace JPK.Xml.Readers.Debug
{
    using System;
    using System.Xml;
    using JPK.Helpers;
    using JPK.Models;
    using JPK.Models.Debug.VAT2;

    /// <summary>
    /// Read advances the inherited reader field, so successive calls continue from where the
    /// previous one stopped instead of starting the document over.
    /// </summary>
    public class Vat2Reader : Reader
    {
        /// <summary>
        /// Holds no state of its own: the base class gets the VAT2 debug entry of
        /// JpkProp.ValuesDebug together with the file path and the validate flag, and everything
        /// Read uses comes from the base.
        /// </summary>
        public Vat2Reader(string xmlPath, bool validate)
            : base(JpkProp.ValuesDebug[JpkType.VAT2Debug], xmlPath, validate)
        {
        }

        /// <summary>
        /// Returns one VatModel filled from the nodes read in this call. With buffer 500 and a
        /// non-demo client, the call stops after the 500th outer iteration and marks the model
        /// unfinished. With buffer 0, or for any demo client, it reads to the end of the document.
        /// Throws NipException when the subject's NIP is not licensed.
        /// </summary>
        public override Model Read(int buffer)
        {
            // Counts outer-loop iterations only. Nodes consumed by the inner section loops are not
            // counted, so a whole SprzedazWiersz row with forty children adds a single step.
            int rows = 0;
            // A new model per call, so rows returned by one call are never repeated in the next.
            var vat = new VatModel();
            // Stays true unless the buffer limit at the bottom cuts the call short, so reaching
            // the end of the document reports the load as finished.
            vat.LoadFinished = true;
            // Read returns false at the end of input, which is the normal way this loop ends when
            // no buffer limit applies.
            while (this.reader.Read())
            {
                ++rows;
                // Skips whitespace, comments and processing instructions so the name checks below
                // see the next element or end tag. On the first iteration this also moves the
                // reader past any XML declaration onto the root.
                this.reader.MoveToContent();
                // Only a start tag opens a section, and LocalName matching ignores any namespace
                // prefix. The section checks that follow are separate ifs rather than else-ifs.
                // This works because each inner loop leaves the reader on an end tag, which every
                // check rejects.
                if (this.reader.LocalName.Equals("Naglowek") && this.reader.NodeType != XmlNodeType.EndElement)
                {
                    // Clears messages left from earlier nodes, so that Error receives only what
                    // was gathered while this header was read.
                    this.validationErrorMessage = string.Empty;
                    this.validationWarningMessage = string.Empty;
                    // Reads every descendant of Naglowek, however deeply nested, until its closing
                    // tag. If input ends first, the loop stops without storing an Error.
                    while (this.reader.Read())
                    {
                        // The header's own end tag ends the inner loop; the error collected so far
                        // is attached just before breaking.
                        if (this.reader.LocalName.Equals("Naglowek") && this.reader.NodeType == XmlNodeType.EndElement)
                        {
                            vat.Naglowek.Error = this.validationErrorMessage;
                            break;
                        }

                        // Text, whitespace and the end tags of fields fall through. An element
                        // whose name is not listed is ignored, and a repeated element overwrites
                        // the earlier value.
                        if (this.reader.NodeType == XmlNodeType.Element)
                        {
                            switch (this.reader.LocalName)
                            {
                                case "KodFormularza":
                                    // KodFormularza is the only header field that also carries
                                    // attributes, so three properties are filled from this single
                                    // element.
                                    vat.Naglowek.KodFormularza.KodSystemowy = this.reader.GetAttribute("kodSystemowy");
                                    vat.Naglowek.KodFormularza.WersjaSchemy = this.reader.GetAttribute("wersjaSchemy");
                                    vat.Naglowek.KodFormularza.Value = this.reader.ReadString();
                                    // continue restarts the while loop, not the switch. ReadString
                                    // stops at the field's end tag, and the next Read steps beyond
                                    // it.
                                    continue;
                                case "WariantFormularza":
                                    vat.Naglowek.WariantFormularza = this.reader.ReadString();
                                    continue;
                                case "CelZlozenia":
                                    vat.Naglowek.CelZlozenia = this.reader.ReadString();
                                    continue;
                                case "DataWytworzeniaJPK":
                                    vat.Naglowek.DataWytworzeniaJPK = this.reader.ReadString();
                                    continue;
                                case "DataOd":
                                    vat.Naglowek.DataOd = this.reader.ReadString();
                                    continue;
                                case "DataDo":
                                    vat.Naglowek.DataDo = this.reader.ReadString();
                                    continue;
                                case "DomyslnyKodWaluty":
                                    vat.Naglowek.DomyslnyKodWaluty = this.reader.ReadString();
                                    continue;
                                case "KodUrzedu":
                                    vat.Naglowek.KodUrzedu = this.reader.ReadString();
                                    continue;
                            }
                        }
                    }
                }

                // Podmiot1 is read through two nested groups; elements directly inside it but
                // outside IdentyfikatorPodmiotu and AdresPodmiotu are passed over.
                if (this.reader.LocalName.Equals("Podmiot1") && this.reader.NodeType != XmlNodeType.EndElement)
                {
                    this.validationErrorMessage = string.Empty;
                    this.validationWarningMessage = string.Empty;
                    while (this.reader.Read())
                    {
                        if (this.reader.LocalName.Equals("Podmiot1") && this.reader.NodeType == XmlNodeType.EndElement)
                        {
                            // Both nested groups share this one Error, because the message fields
                            // are cleared only on entry to Podmiot1.
                            vat.Podmiot.Error = this.validationErrorMessage;
                            break;
                        }

                        // This sub-loop ends on the IdentyfikatorPodmiotu end tag. The
                        // AdresPodmiotu check below then rejects that node because it is an end
                        // tag, and the Podmiot1 loop reads on.
                        if (this.reader.LocalName.Equals("IdentyfikatorPodmiotu") && this.reader.NodeType != XmlNodeType.EndElement)
                        {
                            while (this.reader.Read())
                            {
                                if (this.reader.LocalName.Equals("IdentyfikatorPodmiotu") && this.reader.NodeType == XmlNodeType.EndElement)
                                {
                                    break;
                                }

                                if (this.reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (this.reader.LocalName)
                                    {
                                        case "NIP":
                                            vat.Podmiot.NIP = this.reader.ReadString();
                                            // The NIP is checked as soon as it is read. Unless the
                                            // client's NipList contains it or the client is in
                                            // demo mode, a NipException carrying a localised
                                            // message aborts the whole Read, and nothing gathered
                                            // so far is returned. A file with no NIP element never
                                            // reaches this check.
                                            if (!(AppConfig.Client.NipList.Contains(vat.Podmiot.NIP) || AppConfig.Client.IsDemo))
                                            {
                                                throw new NipException(LanguageHelper.getName("msg", "brak_nip_w_licencji"));
                                            }

                                            continue;
                                        case "PelnaNazwa":
                                            vat.Podmiot.PelnaNazwa = this.reader.ReadString();
                                            continue;
                                        case "REGON":
                                            vat.Podmiot.REGON = this.reader.ReadString();
                                            continue;
                                    }
                                }
                            }
                        }

                        // Address fields go to the same Podmiot object as the identifiers; address
                        // elements that are absent leave those properties as they were.
                        if (this.reader.LocalName.Equals("AdresPodmiotu") && this.reader.NodeType != XmlNodeType.EndElement)
                        {
                            while (this.reader.Read())
                            {
                                if (this.reader.LocalName.Equals("AdresPodmiotu") && this.reader.NodeType == XmlNodeType.EndElement)
                                {
                                    break;
                                }

                                // Like the identifier group, only start tags are acted on; the
                                // loop exits at the closing AdresPodmiotu, not at the end of
                                // Podmiot1.
                                if (this.reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (this.reader.LocalName)
                                    {
                                        case "KodKraju":
                                            vat.Podmiot.KodKraju = this.reader.ReadString();
                                            continue;
                                        case "Wojewodztwo":
                                            vat.Podmiot.Wojewodztwo = this.reader.ReadString();
                                            continue;
                                        case "Powiat":
                                            vat.Podmiot.Powiat = this.reader.ReadString();
                                            continue;
                                        case "Gmina":
                                            vat.Podmiot.Gmina = this.reader.ReadString();
                                            continue;
                                        case "Ulica":
                                            vat.Podmiot.Ulica = this.reader.ReadString();
                                            continue;
                                        case "NrDomu":
                                            vat.Podmiot.NrDomu = this.reader.ReadString();
                                            continue;
                                        case "NrLokalu":
                                            vat.Podmiot.NrLokalu = this.reader.ReadString();
                                            continue;
                                        case "Miejscowosc":
                                            vat.Podmiot.Miejscowosc = this.reader.ReadString();
                                            continue;
                                        case "KodPocztowy":
                                            vat.Podmiot.KodPocztowy = this.reader.ReadString();
                                            continue;
                                        case "Poczta":
                                            vat.Podmiot.Poczta = this.reader.ReadString();
                                            continue;
                                    }
                                }
                            }
                        }
                    }
                }

                // Each SprzedazWiersz start tag becomes at most one SprzedazItem.
                if (this.reader.LocalName.Equals("SprzedazWiersz") && this.reader.NodeType != XmlNodeType.EndElement)
                {
                    // In demo mode only the first AppConfig.DemoLinesNo rows are kept. With a
                    // limit of 10, the eleventh row skips this block. Its children are then walked
                    // one by one by the outer loop, where no section name matches them, so the row
                    // is dropped.
                    if (!AppConfig.Client.IsDemo || vat.Sprzedaz.Count < AppConfig.DemoLinesNo)
                    {
                        this.validationErrorMessage = string.Empty;
                        this.validationWarningMessage = string.Empty;
                        // A fresh item per row, so values from one row never carry into the next.
                        var sprzedaz = new SprzedazItem();
                        while (this.reader.Read())
                        {
                            // The row is finished at its own end tag. The collected error belongs
                            // to this row alone, since the messages were cleared on entry.
                            if (this.reader.LocalName.Equals("SprzedazWiersz") && this.reader.NodeType == XmlNodeType.EndElement)
                            {
                                sprzedaz.Error = this.validationErrorMessage;
                                break;
                            }

                            if (this.reader.NodeType == XmlNodeType.Element)
                            {
                                // Column elements are matched by exact local name; names not
                                // listed, including K_ columns outside K_10 to K_39, are ignored.
                                switch (this.reader.LocalName)
                                {
                                    case "LpSprzedazy":
                                        sprzedaz.LpSprzedazy = this.reader.ReadString();
                                        continue;
                                    case "NrKontrahenta":
                                        sprzedaz.NrKontrahenta = this.reader.ReadString();
                                        continue;
                                    case "NazwaKontrahenta":
                                        sprzedaz.NazwaKontrahenta = this.reader.ReadString();
                                        continue;
                                    case "AdresKontrahenta":
                                        sprzedaz.AdresKontrahenta = this.reader.ReadString();
                                        continue;
                                    case "DowodSprzedazy":
                                        sprzedaz.DowodSprzedazy = this.reader.ReadString();
                                        continue;
                                    case "KodPodatku":
                                        sprzedaz.KodPodatku = this.reader.ReadString();
                                        continue;
                                    case "DataWystawienia":
                                        sprzedaz.DataWystawienia = this.reader.ReadString();
                                        continue;
                                    case "DataSprzedazy":
                                        sprzedaz.DataSprzedazy = this.reader.ReadString();
                                        continue;
                                    // Every value, amounts included, is stored as the raw element
                                    // text; no parsing or number check happens here.
                                    case "K_10":
                                        sprzedaz.K_10 = this.reader.ReadString();
                                        continue;
                                    case "K_11":
                                        sprzedaz.K_11 = this.reader.ReadString();
                                        continue;
                                    case "K_12":
                                        sprzedaz.K_12 = this.reader.ReadString();
                                        continue;
                                    case "K_13":
                                        sprzedaz.K_13 = this.reader.ReadString();
                                        continue;
                                    case "K_14":
                                        sprzedaz.K_14 = this.reader.ReadString();
                                        continue;
                                    case "K_15":
                                        sprzedaz.K_15 = this.reader.ReadString();
                                        continue;
                                    case "K_16":
                                        sprzedaz.K_16 = this.reader.ReadString();
                                        continue;
                                    case "K_17":
                                        sprzedaz.K_17 = this.reader.ReadString();
                                        continue;
                                    case "K_18":
                                        sprzedaz.K_18 = this.reader.ReadString();
                                        continue;
                                    case "K_19":
                                        sprzedaz.K_19 = this.reader.ReadString();
                                        continue;
                                    case "K_20":
                                        sprzedaz.K_20 = this.reader.ReadString();
                                        continue;
                                    case "K_21":
                                        sprzedaz.K_21 = this.reader.ReadString();
                                        continue;
                                    case "K_22":
                                        sprzedaz.K_22 = this.reader.ReadString();
                                        continue;
                                    case "K_23":
                                        sprzedaz.K_23 = this.reader.ReadString();
                                        continue;
                                    case "K_24":
                                        sprzedaz.K_24 = this.reader.ReadString();
                                        continue;
                                    case "K_25":
                                        sprzedaz.K_25 = this.reader.ReadString();
                                        continue;
                                    case "K_26":
                                        sprzedaz.K_26 = this.reader.ReadString();
                                        continue;
                                    case "K_27":
                                        sprzedaz.K_27 = this.reader.ReadString();
                                        continue;
                                    case "K_28":
                                        sprzedaz.K_28 = this.reader.ReadString();
                                        continue;
                                    case "K_29":
                                        sprzedaz.K_29 = this.reader.ReadString();
                                        continue;
                                    case "K_30":
                                        sprzedaz.K_30 = this.reader.ReadString();
                                        continue;
                                    case "K_31":
                                        sprzedaz.K_31 = this.reader.ReadString();
                                        continue;
                                    case "K_32":
                                        sprzedaz.K_32 = this.reader.ReadString();
                                        continue;
                                    case "K_33":
                                        sprzedaz.K_33 = this.reader.ReadString();
                                        continue;
                                    case "K_34":
                                        sprzedaz.K_34 = this.reader.ReadString();
                                        continue;
                                    case "K_35":
                                        sprzedaz.K_35 = this.reader.ReadString();
                                        continue;
                                    case "K_36":
                                        sprzedaz.K_36 = this.reader.ReadString();
                                        continue;
                                    case "K_37":
                                        sprzedaz.K_37 = this.reader.ReadString();
                                        continue;
                                    case "K_38":
                                        sprzedaz.K_38 = this.reader.ReadString();
                                        continue;
                                    case "K_39":
                                        sprzedaz.K_39 = this.reader.ReadString();
                                        continue;
                                }
                            }
                        }

                        // Added only after the end tag, so the list never holds a half-read row.
                        // In demo mode, the count checked above grows with each Add.
                        vat.Sprzedaz.Add(sprzedaz);
                    }
                }

                // Sales control block: the row count and tax total are kept as given and are not
                // compared with the rows read.
                if (this.reader.LocalName.Equals("SprzedazCtrl") && this.reader.NodeType != XmlNodeType.EndElement)
                {
                    this.validationErrorMessage = string.Empty;
                    this.validationWarningMessage = string.Empty;
                    while (this.reader.Read())
                    {
                        // Ends at the closing SprzedazCtrl; its Error holds only messages raised
                        // inside this block.
                        if (this.reader.LocalName.Equals("SprzedazCtrl") && this.reader.NodeType == XmlNodeType.EndElement)
                        {
                            vat.SprzedazCtrl.Error = this.validationErrorMessage;
                            break;
                        }

                        if (this.reader.NodeType == XmlNodeType.Element)
                        {
                            switch (this.reader.LocalName)
                            {
                                case "LiczbaWierszySprzedazy":
                                    vat.SprzedazCtrl.LiczbaWierszySprzedazy = this.reader.ReadString();
                                    continue;
                                case "PodatekNalezny":
                                    vat.SprzedazCtrl.PodatekNalezny = this.reader.ReadString();
                                    continue;
                            }
                        }
                    }
                }

                // Purchase rows are handled the way sale rows are, with their own list.
                if (this.reader.LocalName.Equals("ZakupWiersz") && this.reader.NodeType != XmlNodeType.EndElement)
                {
                    // The demo cap counts Zakup separately from Sprzedaz, so a demo client can
                    // keep DemoLinesNo rows of each.
                    if (!AppConfig.Client.IsDemo || vat.Zakup.Count < AppConfig.DemoLinesNo)
                    {
                        this.validationErrorMessage = string.Empty;
                        this.validationWarningMessage = string.Empty;
                        // New item per purchase row; its Error is set at the row's end tag below.
                        var zakup = new ZakupItem();
                        while (this.reader.Read())
                        {
                            if (this.reader.LocalName.Equals("ZakupWiersz") && this.reader.NodeType == XmlNodeType.EndElement)
                            {
                                zakup.Error = this.validationErrorMessage;
                                break;
                            }

                            if (this.reader.NodeType == XmlNodeType.Element)
                            {
                                switch (this.reader.LocalName)
                                {
                                    case "LpZakupu":
                                        zakup.LpZakupu = this.reader.ReadString();
                                        continue;
                                    case "NrDostawcy":
                                        zakup.NrDostawcy = this.reader.ReadString();
                                        continue;
                                    case "NazwaDostawcy":
                                        zakup.NazwaDostawcy = this.reader.ReadString();
                                        continue;
                                    case "AdresDostawcy":
                                        zakup.AdresDostawcy = this.reader.ReadString();
                                        continue;
                                    case "DowodZakupu":
                                        zakup.DowodZakupu = this.reader.ReadString();
                                        continue;
                                    case "KodPodatku":
                                        zakup.KodPodatku = this.reader.ReadString();
                                        continue;
                                    case "DataZakupu":
                                        zakup.DataZakupu = this.reader.ReadString();
                                        continue;
                                    case "DataWplywu":
                                        zakup.DataWplywu = this.reader.ReadString();
                                        continue;
                                    // Purchase columns K_43 to K_50 are copied as text; other
                                    // names inside the row are ignored.
                                    case "K_43":
                                        zakup.K_43 = this.reader.ReadString();
                                        continue;
                                    case "K_44":
                                        zakup.K_44 = this.reader.ReadString();
                                        continue;
                                    case "K_45":
                                        zakup.K_45 = this.reader.ReadString();
                                        continue;
                                    case "K_46":
                                        zakup.K_46 = this.reader.ReadString();
                                        continue;
                                    case "K_47":
                                        zakup.K_47 = this.reader.ReadString();
                                        continue;
                                    case "K_48":
                                        zakup.K_48 = this.reader.ReadString();
                                        continue;
                                    case "K_49":
                                        zakup.K_49 = this.reader.ReadString();
                                        continue;
                                    case "K_50":
                                        zakup.K_50 = this.reader.ReadString();
                                        continue;
                                }
                            }
                        }

                        // Appended once the row's end tag is reached, whether or not an error was
                        // recorded for it.
                        vat.Zakup.Add(zakup);
                    }
                }

                // Purchase control block: as with sales, values are stored as text without being
                // checked against the rows.
                if (this.reader.LocalName.Equals("ZakupCtrl") && this.reader.NodeType != XmlNodeType.EndElement)
                {
                    this.validationErrorMessage = string.Empty;
                    this.validationWarningMessage = string.Empty;
                    while (this.reader.Read())
                    {
                        if (this.reader.LocalName.Equals("ZakupCtrl") && this.reader.NodeType == XmlNodeType.EndElement)
                        {
                            // Attaches any message gathered between the opening and closing
                            // ZakupCtrl tags.
                            vat.ZakupCtrl.Error = this.validationErrorMessage;
                            break;
                        }

                        if (this.reader.NodeType == XmlNodeType.Element)
                        {
                            switch (this.reader.LocalName)
                            {
                                case "LiczbaWierszyZakupow":
                                    vat.ZakupCtrl.LiczbaWierszyZakupow = this.reader.ReadString();
                                    continue;
                                case "PodatekNaliczony":
                                    vat.ZakupCtrl.PodatekNaliczony = this.reader.ReadString();
                                    continue;
                            }
                        }
                    }
                }

                // Stops early only when a non-zero buffer is reached and the client is not in demo
                // mode. The check runs after any section opened in this iteration is fully
                // consumed, so a row is never split between calls. Since rows and vat are locals,
                // a later call returns a new model from the next node. With buffer 1000 and 2500
                // outer steps, the file takes three calls, and only the last returns LoadFinished
                // true.
                if (rows >= buffer && buffer != 0 && !AppConfig.Client.IsDemo)
                {
                    // Tells the caller that more of the document remains. The header and subject
                    // appear only in the model of the call that read them.
                    vat.LoadFinished = false;
                    break;
                }
            }

            // On an early stop this model holds only the rows read during this call.
            return vat;
        }
    }
}
