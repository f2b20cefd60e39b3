/*
 * Reads a KR document into a KrModel with the same one-pass pattern as the FA reader: an outer
 * loop over nodes and a nested loop per recognised section, running up to that section's closing
 * tag. Header and subject data fill single objects, as do the DziennikCtrl and KontoZapisCtrl
 * control totals, while each ZOiS, Dziennik and KontoZapis element appends a new item to its own
 * list. The validation message fields are cleared at each section start and copied into Error at
 * its end. A nonzero buffer can end a call early, and the next call continues from the shared
 * reader's position.
 */
using JPK.Helpers;
using JPK.Models;
using JPK.Models.KR;
using System;
using System.Xml;

namespace JPK.Xml.Readers
{
    /// <summary>
    /// Reader for KR documents; Read does all the parsing over the inherited reader and message
    /// fields.
    /// </summary>
    public class KrReader : Reader
    {
        /// <summary>
        /// Supplies the base class with the JpkProp.Values entry for JpkType.KR plus the path and
        /// validate flag.
        /// </summary>
        public KrReader(String xmlPath, bool validate)
            : base(JpkProp.Values[JpkType.KR], xmlPath, validate)
        {

        }

        /// <summary>
        /// Builds a new KrModel per call from the reader's current position. buffer 0 means read to
        /// the end. A positive buffer limits outer-loop steps, and each whole section counts as one
        /// step however many nodes it contains.
        /// </summary>
        public override Model Read(int buffer)
        {
            // Outer-loop step counter for the buffer limit; nested section loops do not increment
            // it.
            int rcount = 0;
            KrModel kr = new KrModel();
            // Stays true unless the buffer limit ends the call before input runs out.
            kr.LoadFinished = true;
            while (reader.Read())
            {
                rcount++;
                // Moves past non-content nodes so the checks below meet elements, end tags or
                // text.
                reader.MoveToContent();
                // Every section check requires a non-end node, and after a section loop the reader
                // rests on that section's end tag. Later checks in the same step therefore cannot
                // match, even though they are plain ifs.
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Reset so the message text captured at the closing tag belongs to this
                    // section alone.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            kr.Naglowek.Error = validationErrorMessage;
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "KodFormularza":
                                    // Attributes come first because ReadString moves the reader
                                    // off the element; a missing attribute gives null.
                                    kr.Naglowek.KodFormularza.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                    kr.Naglowek.KodFormularza.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
                                    // ReadString returns the element's text, or an empty string
                                    // for an empty element, and leaves the reader on its end tag.
                                    kr.Naglowek.KodFormularza.Value = reader.ReadString();
                                    break;
                                case "WariantFormularza":
                                    kr.Naglowek.WariantFormularza = reader.ReadString();
                                    break;
                                case "CelZlozenia":
                                    kr.Naglowek.CelZlozenia = reader.ReadString();
                                    break;
                                case "DataWytworzeniaJPK":
                                    kr.Naglowek.DataWytworzeniaJPK = reader.ReadString();
                                    break;
                                case "DataOd":
                                    kr.Naglowek.DataOd = reader.ReadString();
                                    break;
                                case "DataDo":
                                    kr.Naglowek.DataDo = reader.ReadString();
                                    break;
                                case "DomyslnyKodWaluty":
                                    kr.Naglowek.DomyslnyKodWaluty = reader.ReadString();
                                    break;
                                case "KodUrzedu":
                                    kr.Naglowek.KodUrzedu = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }

                // Identifier and address groups are read by their own nested loops, but both write
                // into kr.Podmiot and share one Error.
                if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Podmiot1") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            // Messages from both nested groups accumulate here, since neither
                            // group clears the fields.
                            kr.Podmiot.Error = validationErrorMessage;
                            break;
                        }
                        else
                        {
                            // Nodes under Podmiot1 outside these two groups are not read into the
                            // model.
                            if (reader.LocalName.Equals("IdentyfikatorPodmiotu") && reader.NodeType != XmlNodeType.EndElement)
                            {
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
                                                kr.Podmiot.NIP = reader.ReadString();
                                                // Unless in demo mode, a NIP absent from
                                                // AppConfig.Client.NipList throws. This happens
                                                // during reading, so later sections are never
                                                // processed.
                                                if (!AppConfig.Client.NipList.Contains(kr.Podmiot.NIP) && !AppConfig.Client.IsDemo)
                                                {
                                                    // The throw exits Read without returning kr, and the
                                                    // caller receives only the exception with its
                                                    // localised message.
                                                    throw new NipException(LanguageHelper.getName("msg", "brak_nip_w_licencji"));
                                                }
                                                break;
                                            case "PelnaNazwa":
                                                kr.Podmiot.PelnaNazwa = reader.ReadString();
                                                break;
                                            case "REGON":
                                                kr.Podmiot.REGON = reader.ReadString();
                                                break;
                                        }
                                    }
                                }
                            }
                            else if (reader.LocalName.Equals("AdresPodmiotu") && reader.NodeType != XmlNodeType.EndElement)
                            {
                                // Drains the address group up to its own end tag, then control
                                // returns to the Podmiot1 loop.
                                while (reader.Read())
                                {
                                    if (reader.LocalName.Equals("AdresPodmiotu") && reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        break;
                                    }
                                    else if (reader.NodeType == XmlNodeType.Element)
                                    {
                                        switch (reader.LocalName)
                                        {
                                            case "KodKraju":
                                                kr.Podmiot.KodKraju = reader.ReadString();
                                                break;
                                            case "Wojewodztwo":
                                                kr.Podmiot.Wojewodztwo = reader.ReadString();
                                                break;
                                            case "Powiat":
                                                kr.Podmiot.Powiat = reader.ReadString();
                                                break;
                                            case "Gmina":
                                                kr.Podmiot.Gmina = reader.ReadString();
                                                break;
                                            case "Ulica":
                                                kr.Podmiot.Ulica = reader.ReadString();
                                                break;
                                            case "NrDomu":
                                                kr.Podmiot.NrDomu = reader.ReadString();
                                                break;
                                            case "NrLokalu":
                                                kr.Podmiot.NrLokalu = reader.ReadString();
                                                break;
                                            case "Miejscowosc":
                                                kr.Podmiot.Miejscowosc = reader.ReadString();
                                                break;
                                            case "KodPocztowy":
                                                kr.Podmiot.KodPocztowy = reader.ReadString();
                                                break;
                                            case "Poczta":
                                                kr.Podmiot.Poczta = reader.ReadString();
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Each ZOiS element adds one ZoisItem to kr.Zois, in document order.
                if (reader.LocalName.Equals("ZOiS") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // In demo mode the list stops growing at DemoLinesNo. With DemoLinesNo = 5,
                    // the sixth ZOiS sees Count 5 and is skipped.
                    if (AppConfig.Client.IsDemo && kr.Zois.Count >= AppConfig.DemoLinesNo)
                    {
                        // The skipped element's children are then visited by the outer loop, where
                        // no section name matches them, so they are read past without being
                        // stored.
                        continue;
                    }

                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    // A new item per ZOiS element; values for absent children stay at ZoisItem's
                    // defaults.
                    ZoisItem zoisItem = new ZoisItem();
                    while (reader.Read())
                    {
                        // Child names differ from "ZOiS", so this matches only the closing tag of
                        // the current account entry.
                        if (reader.LocalName.Equals("ZOiS") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            zoisItem.Error = validationErrorMessage;
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "KodKonta":
                                    zoisItem.KodKonta = reader.ReadString();
                                    break;
                                case "OpisKonta":
                                    zoisItem.OpisKonta = reader.ReadString();
                                    break;
                                case "TypKonta":
                                    zoisItem.TypKonta = reader.ReadString();
                                    break;
                                case "KodZespolu":
                                    zoisItem.KodZespolu = reader.ReadString();
                                    break;
                                case "OpisZespolu":
                                    zoisItem.OpisZespolu = reader.ReadString();
                                    break;
                                case "KodKategorii":
                                    zoisItem.KodKategorii = reader.ReadString();
                                    break;
                                case "OpisKategorii":
                                    zoisItem.OpisKategorii = reader.ReadString();
                                    break;
                                case "KodPodkategorii":
                                    zoisItem.KodPodkategorii = reader.ReadString();
                                    break;
                                case "OpisPodkategorii":
                                    zoisItem.OpisPodkategorii = reader.ReadString();
                                    break;
                                case "BilansOtwarciaWinien":
                                    zoisItem.BilansOtwarciaWinien = reader.ReadString();
                                    break;
                                case "BilansOtwarciaMa":
                                    zoisItem.BilansOtwarciaMa = reader.ReadString();
                                    break;
                                case "ObrotyWinien":
                                    zoisItem.ObrotyWinien = reader.ReadString();
                                    break;
                                case "ObrotyMa":
                                    zoisItem.ObrotyMa = reader.ReadString();
                                    break;
                                case "ObrotyWinienNarast":
                                    zoisItem.ObrotyWinienNarast = reader.ReadString();
                                    break;
                                case "ObrotyMaNarast":
                                    zoisItem.ObrotyMaNarast = reader.ReadString();
                                    break;
                                case "SaldoWinien":
                                    zoisItem.SaldoWinien = reader.ReadString();
                                    break;
                                case "SaldoMa":
                                    zoisItem.SaldoMa = reader.ReadString();
                                    break;
                            }
                        }
                    }
                    // Added once the loop ends, including when input ends before the closing tag,
                    // in which case Error stays unassigned.
                    kr.Zois.Add(zoisItem);
                }

                // Journal entries are capped and collected independently of the ZOiS and
                // KontoZapis lists.
                if (reader.LocalName.Equals("Dziennik") && reader.NodeType != XmlNodeType.EndElement)
                {
                    if (AppConfig.Client.IsDemo && kr.Dziennik.Count >= AppConfig.DemoLinesNo)
                    {
                        continue;
                    }

                    // Creating the item before the reset has no effect on it; only the message
                    // fields are cleared.
                    DziennikItem dziennikItem = new DziennikItem();
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        // Stops at Dziennik's own end tag, while end tags of children such as
                        // DataOperacji are passed over.
                        if (reader.LocalName.Equals("Dziennik") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            dziennikItem.Error = validationErrorMessage;
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "LpZapisuDziennika":
                                    dziennikItem.LpZapisuDziennika = reader.ReadString();
                                    break;
                                case "NrZapisuDziennika":
                                    dziennikItem.NrZapisuDziennika = reader.ReadString();
                                    break;
                                case "OpisDziennika":
                                    dziennikItem.OpisDziennika = reader.ReadString();
                                    break;
                                case "NrDowoduKsiegowego":
                                    dziennikItem.NrDowoduKsiegowego = reader.ReadString();
                                    break;
                                case "RodzajDowodu":
                                    dziennikItem.RodzajDowodu = reader.ReadString();
                                    break;
                                case "DataOperacji":
                                    dziennikItem.DataOperacji = reader.ReadString();
                                    break;
                                case "DataDowodu":
                                    dziennikItem.DataDowodu = reader.ReadString();
                                    break;
                                case "DataKsiegowania":
                                    dziennikItem.DataKsiegowania = reader.ReadString();
                                    break;
                                case "KodOperatora":
                                    dziennikItem.KodOperatora = reader.ReadString();
                                    break;
                                case "OpisOperacji":
                                    dziennikItem.OpisOperacji = reader.ReadString();
                                    break;
                                case "DziennikKwotaOperacji":
                                    dziennikItem.DziennikKwotaOperacji = reader.ReadString();
                                    break;
                            }
                        }
                    }
                    // One DziennikItem per Dziennik element, whether or not all of its children
                    // were present.
                    kr.Dziennik.Add(dziennikItem);
                }

                // Control totals are single values on kr.DziennikCtrl, so a later DziennikCtrl
                // element would replace earlier ones.
                if (reader.LocalName.Equals("DziennikCtrl") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("DziennikCtrl") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            kr.DziennikCtrl.Error = validationErrorMessage;
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "LiczbaWierszyDziennika":
                                    kr.DziennikCtrl.LiczbaWierszyDziennika = reader.ReadString();
                                    break;
                                case "SumaKwotOperacji":
                                    kr.DziennikCtrl.SumaKwotOperacji = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }

                // Each KontoZapis element becomes a KontoZapisItem in kr.KontoZapis, subject to
                // its own demo cap.
                if (reader.LocalName.Equals("KontoZapis") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // The cap counts only KontoZapis items, so demo loads can keep up to
                    // DemoLinesNo entries in each of the three lists.
                    if (AppConfig.Client.IsDemo && kr.KontoZapis.Count >= AppConfig.DemoLinesNo)
                    {
                        continue;
                    }

                    // Fresh item per element; missing debit or credit children leave those fields
                    // at their defaults.
                    KontoZapisItem kontoZapisItem = new KontoZapisItem();
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("KontoZapis") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            kontoZapisItem.Error = validationErrorMessage;
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "LpZapisu":
                                    kontoZapisItem.LpZapisu = reader.ReadString();
                                    break;
                                case "NrZapisu":
                                    kontoZapisItem.NrZapisu = reader.ReadString();
                                    break;
                                case "KodKontaWinien":
                                    kontoZapisItem.KodKontaWinien = reader.ReadString();
                                    break;
                                case "KwotaWinien":
                                    kontoZapisItem.KwotaWinien = reader.ReadString();
                                    break;
                                case "KwotaWinienWaluta":
                                    kontoZapisItem.KwotaWinienWaluta = reader.ReadString();
                                    break;
                                case "KodWalutyWinien":
                                    kontoZapisItem.KodWalutyWinien = reader.ReadString();
                                    break;
                                case "OpisZapisuWinien":
                                    kontoZapisItem.OpisZapisuWinien = reader.ReadString();
                                    break;
                                case "KodKontaMa":
                                    kontoZapisItem.KodKontaMa = reader.ReadString();
                                    break;
                                case "KwotaMa":
                                    kontoZapisItem.KwotaMa = reader.ReadString();
                                    break;
                                case "KwotaMaWaluta":
                                    kontoZapisItem.KwotaMaWaluta = reader.ReadString();
                                    break;
                                case "KodWalutyMa":
                                    kontoZapisItem.KodWalutyMa = reader.ReadString();
                                    break;
                                case "OpisZapisuMa":
                                    kontoZapisItem.OpisZapisuMa = reader.ReadString();
                                    break;
                            }
                        }
                    }
                    // Appended after the loop whether it ended at the closing tag or at end of
                    // input.
                    kr.KontoZapis.Add(kontoZapisItem);
                }

                // Reads the count and the debit and credit sums into the single KontoZapisCtrl
                // object.
                if (reader.LocalName.Equals("KontoZapisCtrl") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("KontoZapisCtrl") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            kr.KontoZapisCtrl.Error = validationErrorMessage;
                            break;
                        }
                        else if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                // The match is on the exact local name written in this case label.
                                case "LiczbaWierszyKontoZapisj":
                                    kr.KontoZapisCtrl.LiczbaWierszyKontoZapis = reader.ReadString();
                                    break;
                                case "SumaWinien":
                                    kr.KontoZapisCtrl.SumaWinien = reader.ReadString();
                                    break;
                                case "SumaMa":
                                    kr.KontoZapisCtrl.SumaMa = reader.ReadString();
                                    break;
                            }
                        }
                    }
                }

                // For example, buffer = 200 outside demo mode stops after the 200th outer step.
                // Demo runs ignore buffer and read everything, relying on the list caps.
                if (rcount >= buffer && buffer != 0 && !AppConfig.Client.IsDemo)
                {
                    // Marks the result as partial. The reader keeps its position, so the next call
                    // starts a new model at the following node.
                    kr.LoadFinished = false;
                    break;
                }
            }
            // Holds only the sections and items read during this call.
            return kr;
        }
    }
}
