/*
 * Reads a debug VAT3 XML file in one forward pass and fills a VatModel with the header, the
 * subject, sale rows, purchase rows and their control totals, all kept as raw strings. Read's
 * outer loop moves node by node and hands each recognised section start tag to an inner loop,
 * which consumes the section through its end tag. Validation messages in the inherited fields are
 * reset at each section start and copied into that section's Error at its end. The subject's NIP
 * is checked against the client's licence, demo mode limits rows, and a non-zero buffer splits the
 * file over several calls.
 */
namespace JPK.Xml.Readers.Debug
{
    using System;
    using System.Xml;
    using JPK.Helpers;
    using JPK.Models;
    using JPK.Models.Debug.VAT3;

    /// <summary>
    /// State lives in the base Reader: the reader field that Read advances and the two validation
    /// message fields it resets.
    /// </summary>
    public class Vat3Reader : Reader
    {
        /// <summary>
        /// Selects the VAT3 debug entry of JpkProp.ValuesDebug for the base class; path and
        /// validate are passed on unchanged.
        /// </summary>
        public Vat3Reader(string xmlPath, bool validate)
            : base(JpkProp.ValuesDebug[JpkType.VAT3Debug], xmlPath, validate)
        {
        }

        /// <summary>
        /// Builds a new VatModel on each call, starting from wherever the reader stands. For
        /// example, with buffer 200 and a non-demo client, the model comes back after 200 outer
        /// iterations with LoadFinished false; with buffer 0, or for a demo client, it reads to the
        /// end. A NIP that is not licensed raises NipException instead of returning.
        /// </summary>
        public override Model Read(int buffer)
        {
            // One step per outer iteration; a section consumed by an inner loop counts once,
            // however many child nodes it has.
            int rows = 0;
            var vat = new VatModel();
            // Cleared only by the buffer break, so returning after the last node reports a
            // complete load.
            vat.LoadFinished = true;
            // Each Read here moves one node; the inner loops below advance the same reader, so the
            // outer loop resumes after whatever they consumed.
            while (this.reader.Read())
            {
                ++rows;
                // Without this, whitespace between elements would reach the name checks; after it,
                // the reader sits on an element or end tag.
                this.reader.MoveToContent();
                // LocalName matching accepts the element under any prefix, and the start-tag test
                // keeps a closing tag with the same name from opening the section.
                if (this.reader.LocalName.Equals("Naglowek") && this.reader.NodeType != XmlNodeType.EndElement)
                {
                    this.validationErrorMessage = string.Empty;
                    this.validationWarningMessage = string.Empty;
                    // Reads to the closing Naglowek. If Read returns false at end of input, the
                    // loop ends and no Error is stored.
                    while (this.reader.Read())
                    {
                        if (this.reader.LocalName.Equals("Naglowek") && this.reader.NodeType == XmlNodeType.EndElement)
                        {
                            vat.Naglowek.Error = this.validationErrorMessage;
                            break;
                        }

                        // Only start tags are looked at; the end tag a field leaves behind after
                        // ReadString is stepped over by the next Read.
                        if (this.reader.NodeType == XmlNodeType.Element)
                        {
                            switch (this.reader.LocalName)
                            {
                                case "KodFormularza":
                                    // The attributes are read before ReadString, because ReadString
                                    // moves the reader off the element, and GetAttribute would
                                    // then no longer see them. A missing attribute
                                    // yields null.
                                    vat.Naglowek.KodFormularza.KodSystemowy = this.reader.GetAttribute("kodSystemowy");
                                    vat.Naglowek.KodFormularza.WersjaSchemy = this.reader.GetAttribute("wersjaSchemy");
                                    vat.Naglowek.KodFormularza.Value = this.reader.ReadString();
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
                                // Only the seven names in this switch are kept; any other header
                                // element is passed over.
                                case "NazwaSystemu":
                                    vat.Naglowek.NazwaSystemu = this.reader.ReadString();
                                    continue;
                            }
                        }
                    }
                }

                // Podmiot1 is read as one flat list: NIP, PelnaNazwa and Email are matched at
                // whatever depth they appear before the closing Podmiot1, so wrapper elements
                // around them need no handling.
                if (this.reader.LocalName.Equals("Podmiot1") && this.reader.NodeType != XmlNodeType.EndElement)
                {
                    this.validationErrorMessage = string.Empty;
                    this.validationWarningMessage = string.Empty;
                    while (this.reader.Read())
                    {
                        if (this.reader.LocalName.Equals("Podmiot1") && this.reader.NodeType == XmlNodeType.EndElement)
                        {
                            // Any message raised while any part of the subject was read ends up in
                            // this single Error.
                            vat.Podmiot.Error = this.validationErrorMessage;
                            break;
                        }

                        if (this.reader.NodeType == XmlNodeType.Element)
                        {
                            switch (this.reader.LocalName)
                            {
                                case "NIP":
                                    vat.Podmiot.NIP = this.reader.ReadString();
                                    // A NIP missing from AppConfig.Client.NipList stops the whole
                                    // read with NipException unless the client is in demo mode,
                                    // and this call's model is then never returned. If the file
                                    // has no NIP element, the check never runs.
                                    if (!(AppConfig.Client.NipList.Contains(vat.Podmiot.NIP) || AppConfig.Client.IsDemo))
                                    {
                                        throw new NipException(LanguageHelper.getName("msg", "brak_nip_w_licencji"));
                                    }

                                    continue;
                                case "PelnaNazwa":
                                    vat.Podmiot.PelnaNazwa = this.reader.ReadString();
                                    continue;
                                case "Email":
                                    vat.Podmiot.Email = this.reader.ReadString();
                                    continue;
                            }
                        }
                    }
                }

                // Start of one sale row; its columns are gathered into a new SprzedazItem.
                if (this.reader.LocalName.Equals("SprzedazWiersz") && this.reader.NodeType != XmlNodeType.EndElement)
                {
                    // For a demo client, a row is taken only while fewer than DemoLinesNo rows are
                    // stored. With a limit of 5, rows six onwards are not opened, and the outer
                    // loop steps through their child nodes without matching any section.
                    if (!AppConfig.Client.IsDemo || vat.Sprzedaz.Count < AppConfig.DemoLinesNo)
                    {
                        this.validationErrorMessage = string.Empty;
                        this.validationWarningMessage = string.Empty;
                        // Each row starts from a new item, so a column missing from one row is not
                        // filled from the row before it.
                        var sprzedaz = new SprzedazItem();
                        while (this.reader.Read())
                        {
                            // The closing SprzedazWiersz binds the messages gathered since this
                            // row began to this item.
                            if (this.reader.LocalName.Equals("SprzedazWiersz") && this.reader.NodeType == XmlNodeType.EndElement)
                            {
                                sprzedaz.Error = this.validationErrorMessage;
                                break;
                            }

                            // Non-element nodes and unlisted names are skipped; a column that
                            // appears twice keeps its last value.
                            if (this.reader.NodeType == XmlNodeType.Element)
                            {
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
                                    // Sale columns K_10 to K_39 are copied verbatim as text; the
                                    // format and sign of amounts are not checked here.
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

                        // The item joins the list only after its closing tag, together with the
                        // error gathered for that row.
                        vat.Sprzedaz.Add(sprzedaz);
                    }
                }

                // Sales control totals are stored but never compared with the rows read.
                if (this.reader.LocalName.Equals("SprzedazCtrl") && this.reader.NodeType != XmlNodeType.EndElement)
                {
                    this.validationErrorMessage = string.Empty;
                    this.validationWarningMessage = string.Empty;
                    while (this.reader.Read())
                    {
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

                // Purchase rows mirror sale rows but fill ZakupItem and the Zakup list.
                if (this.reader.LocalName.Equals("ZakupWiersz") && this.reader.NodeType != XmlNodeType.EndElement)
                {
                    // Purchase rows have their own demo count, independent of the sale rows.
                    if (!AppConfig.Client.IsDemo || vat.Zakup.Count < AppConfig.DemoLinesNo)
                    {
                        this.validationErrorMessage = string.Empty;
                        this.validationWarningMessage = string.Empty;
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
                                // Matching is by local name only, so the order of columns inside a
                                // row does not matter.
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
                                    // K_49_NETTO sits between K_49 and K_50 in this switch, but
                                    // its position has no effect: each element is matched by name
                                    // wherever it appears in the row.
                                    case "K_49_NETTO":
                                        zakup.K_49_NETTO = this.reader.ReadString();
                                        continue;
                                    case "K_50":
                                        zakup.K_50 = this.reader.ReadString();
                                        continue;
                                }
                            }
                        }

                        // Appended after the row closes; in demo mode this Add is what makes later
                        // rows fail the count check.
                        vat.Zakup.Add(zakup);
                    }
                }

                // Purchase control: the row count and input tax are kept as text without being
                // checked.
                if (this.reader.LocalName.Equals("ZakupCtrl") && this.reader.NodeType != XmlNodeType.EndElement)
                {
                    this.validationErrorMessage = string.Empty;
                    this.validationWarningMessage = string.Empty;
                    while (this.reader.Read())
                    {
                        if (this.reader.LocalName.Equals("ZakupCtrl") && this.reader.NodeType == XmlNodeType.EndElement)
                        {
                            // Stores whatever the message field holds at the closing ZakupCtrl.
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

                // The break can happen only between top-level nodes, after any section opened in
                // this iteration has been read to its end, so a row is never split across calls. A
                // follow-up call continues with a new model, which means the header and subject
                // are present only in the model of the call that read them.
                if (rows >= buffer && buffer != 0 && !AppConfig.Client.IsDemo)
                {
                    vat.LoadFinished = false;
                    break;
                }
            }

            // When the document runs out, this returns with LoadFinished still true; a later call
            // would find nothing left and return a fresh model to which nothing has been added.
            return vat;
        }
    }
}
