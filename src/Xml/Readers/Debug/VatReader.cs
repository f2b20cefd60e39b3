/*
 * Streams a JPK VAT XML file into a VatModel. On reaching a Naglowek, Podmiot1, SprzedazCtrl or
 * ZakupCtrl start tag, or a SprzedazWiersz or ZakupWiersz row, Read runs an inner loop that
 * consumes that element up to its end tag and copies child texts into the model as strings. Before
 * each section the shared validationErrorMessage and validationWarningMessage are cleared, and at
 * the section's end tag the error text is stored on that part of the model. A nonzero buffer can
 * stop the walk early, and a later Read continues where this one left off.
 */
using JPK.Helpers;
using JPK.Models;
using JPK.Models.Debug.VAT;
using System;
using System.Linq;
using System.Windows;
using System.Xml;

namespace JPK.Xml.Readers.Debug
{
    /// <summary>
    /// Depends on the reader, validationErrorMessage and validationWarningMessage members inherited
    /// from Reader; each Read resumes at the reader's current position.
    /// </summary>
    public class VatReader : Reader
    {
        /// <summary>
        /// Selects the JpkType.VATDebug entry of JpkProp.ValuesDebug and hands it, with the path
        /// and the validate flag, to the base constructor.
        /// </summary>
        public VatReader(string xmlPath, bool validate)
            : base(JpkProp.ValuesDebug[JpkType.VATDebug], xmlPath, validate)
        {
        }

        /// <summary>
        /// Reads until the document ends or, when buffer is nonzero and the client is not a demo,
        /// until i reaches buffer; a buffer of 0 reads everything in one call. LoadFinished tells
        /// the caller which of the two happened. A NipException from the subject block leaves the
        /// method without returning any model.
        /// </summary>
        public override Model Read(int buffer)
        {
            // Counts passes of the outer loop, not rows: a fully read section or row takes one
            // pass, because its inner loop advances the reader itself.
            int i = 0;
            

            // A fresh model for each call, so a buffered read returns each chunk's rows
            // separately.
            VatModel ret = new VatModel();
            // Assumed complete until the buffer check below breaks out early.
            ret.LoadFinished = true;

            // Each pass advances the shared reader; once Read returns false the document is
            // exhausted and LoadFinished stays true.
            while (reader.Read())
            {
                // Counted before any section is handled, so the first pass already counts as 1.
                i++;

                // Skips whitespace, comments and similar nodes so the name checks see a content
                // node. The checks below are separate ifs, not else-ifs: after a section the
                // reader sits on that section's end tag, which none of the later start-tag checks
                // match.
                reader.MoveToContent();

                //NAGLOWEK
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Starting with empty messages means Naglowek.Error holds only what was
                    // gathered while the header was read; every later section resets the same way.
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    // Each reader.Read here advances inside Naglowek, so the outer loop resumes
                    // after the header's end tag.
                    while (reader.Read())
                    {
                        // The loop ends on the header's own end tag; text nodes and child end tags
                        // fall through both branches.
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            ret.Naglowek.Error = validationErrorMessage;
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            // Children are matched by name only, so their order in the file does
                            // not matter, and unknown names are ignored.
                            switch (reader.LocalName)
                            {
                                case "KodFormularza":
                                    // Attributes are read before ReadString because ReadString
                                    // moves the reader off the start tag, where GetAttribute would
                                    // no longer see them.
                                    ret.Naglowek.KodFormularza.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                    ret.Naglowek.KodFormularza.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
                                    // ReadString returns the element's text; every field in this
                                    // method is stored as the raw string read.
                                    ret.Naglowek.KodFormularza.Value = reader.ReadString();
                                    break;
                                case "WariantFormularza":
                                    ret.Naglowek.WariantFormularza = reader.ReadString();
                                    break;
                                case "CelZlozenia":
                                    ret.Naglowek.CelZlozenia = reader.ReadString();
                                    break;
                                case "DataWytworzeniaJPK":
                                    ret.Naglowek.DataWytworzeniaJPK = reader.ReadString();
                                    break;
                                case "DataOd":
                                    ret.Naglowek.DataOd = reader.ReadString();
                                    break;
                                case "DataDo":
                                    ret.Naglowek.DataDo = reader.ReadString();
                                    break;
                                case "DomyslnyKodWaluty":
                                    ret.Naglowek.DomyslnyKodWaluty = reader.ReadString();
                                    break;
                                case "KodUrzedu":
                                    ret.Naglowek.KodUrzedu = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }
                //PODMIOT1
                if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    // Podmiot1 holds two nested blocks, each read by its own inner loop that stops
                    // at that block's end tag before control returns here.
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Podmiot1") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            // Podmiot.Error is set only on Podmiot1's end tag, so it covers both
                            // nested blocks.
                            ret.Podmiot.Error = validationErrorMessage;
                            break;
                        }
                        else if (reader.LocalName.Equals("IdentyfikatorPodmiotu") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // Exits on IdentyfikatorPodmiotu's end tag and hands control back to
                            // the Podmiot1 loop.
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
                                            ret.Podmiot.NIP = reader.ReadString();

                                            // Unless the client is in demo mode, the NIP must
                                            // appear in AppConfig.Client.NipList; otherwise the
                                            // thrown NipException ends the whole Read with no
                                            // model returned.
                                            if (AppConfig.Client.NipList.Contains(ret.Podmiot.NIP) || AppConfig.Client.IsDemo == true)
                                            {
                                            }
                                            else
                                                throw new NipException(LanguageHelper.getName("msg", "brak_nip_w_licencji"));

                                            break;
                                        case "PelnaNazwa":
                                            ret.Podmiot.PelnaNazwa = reader.ReadString();
                                            break;
                                        case "REGON":
                                            ret.Podmiot.REGON = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                        }
                        else if (reader.LocalName.Equals("AdresPodmiotu") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // Address fields are read the same way as the identifier block, with
                            // child elements matched by name.
                            while (reader.Read())
                            {
                                // Stops on the address block's own end tag, leaving Podmiot1's
                                // loop to wait for its own end tag.
                                if (reader.LocalName.Equals("AdresPodmiotu") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    break;
                                }
                                else if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "KodKraju":
                                            ret.Podmiot.KodKraju = reader.ReadString();
                                            break;
                                        case "Wojewodztwo":
                                            ret.Podmiot.Wojewodztwo = reader.ReadString();
                                            break;
                                        case "Powiat":
                                            ret.Podmiot.Powiat = reader.ReadString();
                                            break;
                                        case "Gmina":
                                            ret.Podmiot.Gmina = reader.ReadString();
                                            break;
                                        case "Ulica":
                                            ret.Podmiot.Ulica = reader.ReadString();
                                            break;
                                        case "NrDomu":
                                            ret.Podmiot.NrDomu = reader.ReadString();
                                            break;
                                        case "NrLokalu":
                                            ret.Podmiot.NrLokalu = reader.ReadString();
                                            break;
                                        case "Miejscowosc":
                                            ret.Podmiot.Miejscowosc = reader.ReadString();
                                            break;
                                        case "KodPocztowy":
                                            ret.Podmiot.KodPocztowy = reader.ReadString();
                                            break;
                                        case "Poczta":
                                            ret.Podmiot.Poczta = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
                //SPRZEDAZ
                if (reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Decides whether this row is kept: in demo mode only the first
                    // AppConfig.DemoLinesNo rows are read, so with 10 the 11th and later rows are
                    // passed over.
                    bool readLines = false;
                    if (AppConfig.Client.IsDemo == true)
                    {
                        // Count is the number of rows added so far; since demo mode never stops at
                        // the buffer check, one call sees the whole file.
                        if (ret.Sprzedaz.Count < AppConfig.DemoLinesNo)
                        {
                            readLines = true;
                        }
                    }
                    else
                    {
                        readLines = true;
                    }

                    // A passed-over row is left to the outer loop, whose name checks match none of
                    // its children, so they are walked without effect and each adds to i.
                    if (readLines == true)
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";

                        // One item per row, appended once the inner loop ends.
                        SprzedazItem item = new SprzedazItem();
                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                // The row's error text is captured on its own end tag, just before
                                // the item is added.
                                item.Error = validationErrorMessage;
                                break;
                            }
                            else if (reader.NodeType == XmlNodeType.Element)
                            {
                                // Row children are matched by name, so their order does not
                                // matter; each K_ field keeps its text as read.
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
                                    case "KodPodatku":
                                        item.KodPodatku = reader.ReadString();
                                        break;
                                    case "NazwaNabywcy":
                                        item.NazwaNabywcy = reader.ReadString();
                                        break;
                                    case "AdresNabywcy":
                                        item.AdresNabywcy = reader.ReadString();
                                        break;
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
                        }

                        ret.Sprzedaz.Add(item);
                    }
                }

                // Read regardless of demo mode. With a nonzero buffer, this block lands in the
                // model of whichever call reaches it, so earlier partial models keep what a new
                // VatModel holds.
                if (reader.LocalName.Equals("SprzedazCtrl") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("SprzedazCtrl") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            // Stored on the end tag, like every other section.
                            ret.SprzedazCtrl.Error = validationErrorMessage;
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "LiczbaWierszySprzedazy":
                                    // The row count and the tax total are kept as the raw text
                                    // from the file.
                                    ret.SprzedazCtrl.LiczbaWierszySprzedazy = reader.ReadString();
                                    break;
                                case "PodatekNalezny":
                                    ret.SprzedazCtrl.PodatekNalezny = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }

                //ZAKUP
                if (reader.LocalName.Equals("ZakupWiersz") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Same demo cap as for sales rows, counted separately against ret.Zakup.
                    bool readLines = false;
                    if (AppConfig.Client.IsDemo == true)
                    {
                        if (ret.Zakup.Count < AppConfig.DemoLinesNo)
                        {
                            readLines = true;
                        }
                    }
                    else
                    {
                        readLines = true;
                    }

                    if (readLines == true)
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";

                        // Built like a sales row: fields are set by element name, Error is
                        // captured at the row's end tag, and the item is added after the loop.
                        ZakupItem item = new ZakupItem();
                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("ZakupWiersz") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                item.Error = validationErrorMessage;
                                break;
                            }
                            else if (reader.NodeType == XmlNodeType.Element)
                            {
                                switch (reader.LocalName)
                                {
                                    // Purchase rows fill only the fields named in this switch; any
                                    // other child name is left unset.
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
                                    case "KodPodatku":
                                        item.KodPodatku = reader.ReadString();
                                        break;
                                    case "DataWplywuFaktury":
                                        item.DataWplywuFaktury = reader.ReadString();
                                        break;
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
                        }

                        // Added in file order, like sales rows.
                        ret.Zakup.Add(item);
                    }
                }

                // Mirrors the sales control block: both values stay text, and ZakupCtrl.Error
                // takes the messages gathered inside it.
                if (reader.LocalName.Equals("ZakupCtrl") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("ZakupCtrl") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            ret.ZakupCtrl.Error = validationErrorMessage;
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "LiczbaWierszyZakupow":
                                    ret.ZakupCtrl.LiczbaWierszyZakupow = reader.ReadString();
                                    break;
                                case "PodatekNaliczony":
                                    ret.ZakupCtrl.PodatekNaliczony = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }

                // Checked once per outer pass, after any section has been consumed, so a split
                // never falls inside a header, block or row. For example, with buffer 500 a
                // non-demo client stops after the 500th pass, while demo clients never stop here.
                if (i >= buffer && buffer != 0 && AppConfig.Client.IsDemo == false)
                {
                    ret.LoadFinished = false;
                    // The break leaves the reader on the node just handled, and the next Read call
                    // starts by advancing past it.
                    break;
                }
            }

            // Holds only the sections and rows gathered by this call.
            return ret;
        }
    }
}
