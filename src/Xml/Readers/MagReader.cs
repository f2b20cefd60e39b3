/*
 * Streams a MAG-type JPK XML file through the inherited forward-only reader into a MagModel. It
 * reads the header (Naglowek), the subject block (Podmiot1), the single Magazyn value, and four
 * document groups, PZ, WZ, RW and MM. Each group holds value items, line items and a control
 * block. One outer loop advances the reader. A section whose start tag is seen is consumed
 * completely by nested loops, which copy the text of recognised child elements into the model as
 * strings. The inherited validationErrorMessage is cleared at the start of each item or block and
 * copied to its Error at the end tag. An optional pass limit reports an early stop through
 * LoadFinished, and in demo mode each item list is capped at AppConfig.DemoLinesNo.
 */
using System;
using System.Xml;
using JPK.Helpers;
using JPK.Models;
using JPK.Models.MAG;

namespace JPK.Xml.Readers
{
    /// <summary>
    /// Holds only the MAG parsing loop; the XML reader and the validation message fields it uses
    /// are inherited from Reader.
    /// </summary>
    public class MagReader : Reader
    {
        /// <summary>
        /// Passes the MAG entry of JpkProp.Values, the file path and the validation flag to the
        /// base constructor.
        /// </summary>
        public MagReader(string xmlPath, bool validate)
            : base(JpkProp.Values[JpkType.MAG], xmlPath, validate)
        {
        }

        /// <summary>
        /// Returns a new MagModel on every call. buffer bounds the number of outer passes, and 0
        /// means unbounded. LoadFinished is false only when that bound stopped the loop before
        /// reader.Read ran out of nodes.
        /// </summary>
        public override JPK.Models.Model Read(int buffer)
        {
            // Incremented once per outer pass. A whole PZ, WZ, RW or MM group, with all its items,
            // is consumed inside a single pass and so counts as one.
            int i = 0;
            var model = new MagModel();
            // Stays true unless the buffer check at the end of the loop fires.
            model.LoadFinished = true;
            while (reader.Read())
            {
                i++;
                // Moves past whitespace, comments and processing instructions but not past end
                // tags, so each section test below must reject EndElement itself.
                reader.MoveToContent();
                // The section tests run one after another in the same pass. After a nested loop
                // stops on a section's end tag, every later test sees that end tag and fails, so
                // one pass consumes at most one section.
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Cleared so the header's Error receives only what was written to the field
                    // while the header was read. The warning text is cleared but never stored in
                    // the model.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        // End tag first: it stores the header's Error and leaves the loop before
                        // the switch could run on it. If reader.Read returns false first, Error is
                        // not set.
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType == XmlNodeType.EndElement) { model.Naglowek.Error = validationErrorMessage; break; }
                        // Only start tags reach the switch. Unknown names are ignored, and a child
                        // that appears twice keeps its last value.
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            switch (reader.LocalName)
                            {
                                case "KodFormularza":
                                    // Read while the reader is still on the start tag, because
                                    // ReadString moves off it. A missing attribute yields null.
                                    model.Naglowek.KodFormularza.KodSystemowy = reader.GetAttribute("kodSystemowy");
                                    model.Naglowek.KodFormularza.WersjaSchemy = reader.GetAttribute("wersjaSchemy");
                                    // ReadString returns the text of a text-only element and stops
                                    // on its end tag, which the loop's next Read passes.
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

                // The subject block has no fields of its own. Its loop only looks for the
                // identifier and address child blocks and stores the block's Error at the Podmiot1
                // end tag.
                if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Podmiot1") && reader.NodeType == XmlNodeType.EndElement) { model.Podmiot.Error = validationErrorMessage; break; }
                        // Its own loop ends on the IdentyfikatorPodmiotu end tag. Control then
                        // falls to the address test below while the reader is still on that end
                        // tag, so that test fails on this node.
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
                                            // A NIP not found in AppConfig.Client.NipList throws
                                            // NipException at once, with text from
                                            // LanguageHelper.getName. The whole Read is abandoned
                                            // and none of the partly built model is returned. In
                                            // demo mode the check is skipped.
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
                        // Reached only on a later pass of the Podmiot1 loop that lands on the
                        // address start tag. The ten address fields are matched by exact local
                        // name.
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

                // Magazyn is a single text element, not a block. ReadString takes its text
                // directly, and no Error field receives the messages cleared here.
                if (reader.LocalName.Equals("Magazyn") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    model.Magazyn = reader.ReadString();
                }

                // PZ is a container with no Error of its own. Its loop tests every node against
                // the three child kinds, PZWartosc, PZWiersz and PZCtrl, until the PZ end tag, and
                // the outer counter does not advance meanwhile.
                if (reader.LocalName.Equals("PZ") && reader.NodeType != XmlNodeType.EndElement)
                {
                    while (reader.Read())
                    {
                        // Exact local-name match, so children such as NumerPZ or DataPZ do not end
                        // the group.
                        if (reader.LocalName.Equals("PZ") && reader.NodeType == XmlNodeType.EndElement) { break; }
                        if (reader.LocalName.Equals("PZWartosc") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // Demo cap on the value items: continue restarts the PZ loop, not the
                            // outer one, with the reader still on the PZWartosc start tag. The
                            // next Read enters the item's children, and these are passed over
                            // because none is named PZ, PZWartosc, PZWiersz or PZCtrl. With
                            // DemoLinesNo 10, for example, the eleventh item and later ones are
                            // dropped.
                            if (AppConfig.Client.IsDemo && model.PzWartosc.Count >= AppConfig.DemoLinesNo)
                            {
                                continue;
                            }

                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            // One new object per PZWartosc. Fields whose child element is absent
                            // keep the defaults of a new PzWartoscItem.
                            var e = new PzWartoscItem();
                            while (reader.Read())
                            {
                                // Only this item's end tag stops the loop. Child elements such as
                                // NumerPZ are read with ReadString, so their end tags never reach
                                // this test as a start tag.
                                if (reader.LocalName.Equals("PZWartosc") && reader.NodeType == XmlNodeType.EndElement) { e.Error = validationErrorMessage; break; }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "NumerPZ":
                                            e.NumerPZ = reader.ReadString();
                                            break;
                                        case "DataPZ":
                                            e.DataPZ = reader.ReadString();
                                            break;
                                        case "WartoscPZ":
                                            e.WartoscPZ = reader.ReadString();
                                            break;
                                        case "DataOtrzymaniaPZ":
                                            e.DataOtrzymaniaPZ = reader.ReadString();
                                            break;
                                        case "Dostawca":
                                            e.Dostawca = reader.ReadString();
                                            break;
                                        case "NumerFaPZ":
                                            e.NumerFaPZ = reader.ReadString();
                                            break;
                                        case "DataFaPZ":
                                            e.DataFaPZ = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                            // Added when the item loop ends, whether on the end tag or because
                            // reader.Read returned false.
                            model.PzWartosc.Add(e);
                        }

                        // Runs in the same PZ-loop pass right after the PZWartosc test. When a
                        // value item has just been consumed, the reader is on its end tag and this
                        // test fails, so line items are picked up on later passes.
                        if (reader.LocalName.Equals("PZWiersz") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // PzWiersz has its own cap, separate from PzWartosc. With DemoLinesNo
                            // 10, up to ten value items and ten line items are kept from the PZ
                            // group.
                            if (AppConfig.Client.IsDemo && model.PzWiersz.Count >= AppConfig.DemoLinesNo)
                            {
                                continue;
                            }

                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            // Line items are kept in their own list, and nothing here links
                            // Numer2PZ to the NumerPZ of a value item.
                            var e = new PzWierszItem();
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("PZWiersz") && reader.NodeType == XmlNodeType.EndElement) { e.Error = validationErrorMessage; break; }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "Numer2PZ":
                                            e.Numer2PZ = reader.ReadString();
                                            break;
                                        case "KodTowaruPZ":
                                            e.KodTowaruPZ = reader.ReadString();
                                            break;
                                        case "NazwaTowaruPZ":
                                            e.NazwaTowaruPZ = reader.ReadString();
                                            break;
                                        case "IloscPrzyjetaPZ":
                                            e.IloscPrzyjetaPZ = reader.ReadString();
                                            break;
                                        case "JednostkaMiaryPZ":
                                            e.JednostkaMiaryPZ = reader.ReadString();
                                            break;
                                        case "CenaJednPZ":
                                            e.CenaJednPZ = reader.ReadString();
                                            break;
                                        case "WartoscPozycjiPZ":
                                            e.WartoscPozycjiPZ = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                            // Appended in document order, so the list order matches the file.
                            model.PzWiersz.Add(e);
                        }

                        // The PZ totals are stored on PzWartoscCtrl. LiczbaPZ and SumaPZ stay
                        // strings and are not checked against the items read.
                        if (reader.LocalName.Equals("PZCtrl") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            while (reader.Read())
                            {
                                // Copies the messages collected since the control block started
                                // into PzWartoscCtrl.Error.
                                if (reader.LocalName.Equals("PZCtrl") && reader.NodeType == XmlNodeType.EndElement) { model.PzWartoscCtrl.Error = validationErrorMessage; break; }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "LiczbaPZ":
                                            model.PzWartoscCtrl.LiczbaPZ = reader.ReadString();
                                            break;
                                        case "SumaPZ":
                                            model.PzWartoscCtrl.SumaPZ = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Same three-part layout as PZ, with WZ element names, filling WzWartosc, WzWiersz
                // and WzWartoscCtrl. Like PZ, the whole group is consumed in one outer pass.
                if (reader.LocalName.Equals("WZ") && reader.NodeType != XmlNodeType.EndElement)
                {
                    while (reader.Read())
                    {
                        // Matches only the exact name WZ, so children such as NumerWZ or
                        // OdbiorcaWZ do not end the group.
                        if (reader.LocalName.Equals("WZ") && reader.NodeType == XmlNodeType.EndElement) { break; }
                        if (reader.LocalName.Equals("WZWartosc") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // continue resumes the WZ loop on the item's start tag, so the
                            // children of a skipped item are read past and ignored. The cap counts
                            // only WzWartosc.
                            if (AppConfig.Client.IsDemo && model.WzWartosc.Count >= AppConfig.DemoLinesNo)
                            {
                                continue;
                            }

                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            // A new object per value item. Missing children leave the defaults of
                            // a new WzWartoscItem.
                            var e = new WzWartoscItem();
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("WZWartosc") && reader.NodeType == XmlNodeType.EndElement) { e.Error = validationErrorMessage; break; }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "NumerWZ":
                                            e.NumerWZ = reader.ReadString();
                                            break;
                                        case "DataWZ":
                                            e.DataWZ = reader.ReadString();
                                            break;
                                        case "WartoscWZ":
                                            e.WartoscWZ = reader.ReadString();
                                            break;
                                        case "DataWydaniaWZ":
                                            e.DataWydaniaWZ = reader.ReadString();
                                            break;
                                        case "OdbiorcaWZ":
                                            e.OdbiorcaWZ = reader.ReadString();
                                            break;
                                        case "NumerFaWZ":
                                            e.NumerFaWZ = reader.ReadString();
                                            break;
                                        case "DataFaWZ":
                                            e.DataFaWZ = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                            // Stored even if the loop ended because the input ran out rather than
                            // on the end tag.
                            model.WzWartosc.Add(e);
                        }

                        // Checked right after the value-item test in the same pass. It can only
                        // match on a later Read, because a just-finished value item leaves the
                        // reader on its end tag.
                        if (reader.LocalName.Equals("WZWiersz") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // The cap on WZ line items is independent of the cap on WZ value
                            // items.
                            if (AppConfig.Client.IsDemo && model.WzWiersz.Count >= AppConfig.DemoLinesNo)
                            {
                                continue;
                            }

                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            var e = new WzWierszItem();
                            while (reader.Read())
                            {
                                // Storing the Error on the end tag ties the messages gathered
                                // since this item's start to this item alone.
                                if (reader.LocalName.Equals("WZWiersz") && reader.NodeType == XmlNodeType.EndElement) { e.Error = validationErrorMessage; break; }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "Numer2WZ":
                                            e.Numer2WZ = reader.ReadString();
                                            break;
                                        case "KodTowaruWZ":
                                            e.KodTowaruWZ = reader.ReadString();
                                            break;
                                        case "NazwaTowaruWZ":
                                            e.NazwaTowaruWZ = reader.ReadString();
                                            break;
                                        case "IloscWydanaWZ":
                                            e.IloscWydanaWZ = reader.ReadString();
                                            break;
                                        case "JednostkaMiaryWZ":
                                            e.JednostkaMiaryWZ = reader.ReadString();
                                            break;
                                        case "CenaJednWZ":
                                            e.CenaJednWZ = reader.ReadString();
                                            break;
                                        case "WartoscPozycjiWZ":
                                            e.WartoscPozycjiWZ = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                            // Appended in document order.
                            model.WzWiersz.Add(e);
                        }

                        // LiczbaWZ and SumaWZ are kept as written and go to WzWartoscCtrl. They
                        // are not compared with the WZ items read.
                        if (reader.LocalName.Equals("WZCtrl") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("WZCtrl") && reader.NodeType == XmlNodeType.EndElement) { model.WzWartoscCtrl.Error = validationErrorMessage; break; }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "LiczbaWZ":
                                            model.WzWartoscCtrl.LiczbaWZ = reader.ReadString();
                                            break;
                                        case "SumaWZ":
                                            model.WzWartoscCtrl.SumaWZ = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }

                // Same container pattern for RW, filling RwWartosc, RwWiersz and RwWartoscCtrl.
                // The value items have SkadRW and DokadRW children in place of the Dostawca,
                // Odbiorca and invoice children of PZ and WZ.
                if (reader.LocalName.Equals("RW") && reader.NodeType != XmlNodeType.EndElement)
                {
                    while (reader.Read())
                    {
                        // Exact name match again, so children ending in RW, such as NumerRW, leave
                        // the loop running.
                        if (reader.LocalName.Equals("RW") && reader.NodeType == XmlNodeType.EndElement) { break; }
                        if (reader.LocalName.Equals("RWWartosc") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // Inner continue: the reader stays on the RWWartosc start tag, and the
                            // RW loop then walks over the skipped item's children.
                            if (AppConfig.Client.IsDemo && model.RwWartosc.Count >= AppConfig.DemoLinesNo)
                            {
                                continue;
                            }

                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            // A new object per RW value item, with six recognised children. Others
                            // are ignored.
                            var e = new RwWartoscItem();
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("RWWartosc") && reader.NodeType == XmlNodeType.EndElement) { e.Error = validationErrorMessage; break; }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "NumerRW":
                                            e.NumerRW = reader.ReadString();
                                            break;
                                        case "DataRW":
                                            e.DataRW = reader.ReadString();
                                            break;
                                        case "WartoscRW":
                                            e.WartoscRW = reader.ReadString();
                                            break;
                                        case "DataWydaniaRW":
                                            e.DataWydaniaRW = reader.ReadString();
                                            break;
                                        case "SkadRW":
                                            e.SkadRW = reader.ReadString();
                                            break;
                                        case "DokadRW":
                                            e.DokadRW = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                            // Added once the item's loop has exited.
                            model.RwWartosc.Add(e);
                        }

                        // Tested after the value-item test in the same pass of the RW loop, and
                        // fails on a value item's end tag.
                        if (reader.LocalName.Equals("RWWiersz") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // RwWiersz is capped separately from RwWartosc.
                            if (AppConfig.Client.IsDemo && model.RwWiersz.Count >= AppConfig.DemoLinesNo)
                            {
                                continue;
                            }

                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            // Children are matched by exact name, so Numer2RW and NumerRW go to
                            // different objects only through their different parent elements.
                            var e = new RwWierszItem();
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("RWWiersz") && reader.NodeType == XmlNodeType.EndElement) { e.Error = validationErrorMessage; break; }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "Numer2RW":
                                            e.Numer2RW = reader.ReadString();
                                            break;
                                        case "KodTowaruRW":
                                            e.KodTowaruRW = reader.ReadString();
                                            break;
                                        case "NazwaTowaruRW":
                                            e.NazwaTowaruRW = reader.ReadString();
                                            break;
                                        case "IloscWydanaRW":
                                            e.IloscWydanaRW = reader.ReadString();
                                            break;
                                        case "JednostkaMiaryRW":
                                            e.JednostkaMiaryRW = reader.ReadString();
                                            break;
                                        case "CenaJednRW":
                                            e.CenaJednRW = reader.ReadString();
                                            break;
                                        case "WartoscPozycjiRW":
                                            e.WartoscPozycjiRW = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                            // Appended in document order.
                            model.RwWiersz.Add(e);
                        }

                        // LiczbaRW and SumaRW go to RwWartoscCtrl unchanged as strings.
                        if (reader.LocalName.Equals("RWCtrl") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("RWCtrl") && reader.NodeType == XmlNodeType.EndElement) { model.RwWartoscCtrl.Error = validationErrorMessage; break; }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "LiczbaRW":
                                            model.RwWartoscCtrl.LiczbaRW = reader.ReadString();
                                            break;
                                        case "SumaRW":
                                            model.RwWartoscCtrl.SumaRW = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }

                // MM uses the same layout, filling MmWartosc, MmWiersz and MmWartoscCtrl. Its
                // value items also have SkadMM and DokadMM children.
                if (reader.LocalName.Equals("MM") && reader.NodeType != XmlNodeType.EndElement)
                {
                    while (reader.Read())
                    {
                        // Ends only on the MM end tag itself, not on children whose names contain
                        // MM.
                        if (reader.LocalName.Equals("MM") && reader.NodeType == XmlNodeType.EndElement) { break; }
                        if (reader.LocalName.Equals("MMWartosc") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // In demo mode, MM value items beyond DemoLinesNo are skipped by
                            // continuing the MM loop, which then steps through their children.
                            if (AppConfig.Client.IsDemo && model.MmWartosc.Count >= AppConfig.DemoLinesNo)
                            {
                                continue;
                            }

                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            // A new object per MM value item. Absent children keep the defaults of
                            // a new MmWartoscItem.
                            var e = new MmWartoscItem();
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("MMWartosc") && reader.NodeType == XmlNodeType.EndElement) { e.Error = validationErrorMessage; break; }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "NumerMM":
                                            e.NumerMM = reader.ReadString();
                                            break;
                                        case "DataMM":
                                            e.DataMM = reader.ReadString();
                                            break;
                                        case "WartoscMM":
                                            e.WartoscMM = reader.ReadString();
                                            break;
                                        case "DataWydaniaMM":
                                            e.DataWydaniaMM = reader.ReadString();
                                            break;
                                        case "SkadMM":
                                            e.SkadMM = reader.ReadString();
                                            break;
                                        case "DokadMM":
                                            e.DokadMM = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                            // Added when its loop ends, on the end tag or at end of input.
                            model.MmWartosc.Add(e);
                        }

                        // Matches only on a later pass of the MM loop than any value item just
                        // finished, because that item leaves the reader on its end tag.
                        if (reader.LocalName.Equals("MMWiersz") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // Separate cap for MM line items.
                            if (AppConfig.Client.IsDemo && model.MmWiersz.Count >= AppConfig.DemoLinesNo)
                            {
                                continue;
                            }

                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            // One object per MMWiersz, filled from seven children matched by exact
                            // name.
                            var e = new MmWierszItem();
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("MMWiersz") && reader.NodeType == XmlNodeType.EndElement) { e.Error = validationErrorMessage; break; }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "Numer2MM":
                                            e.Numer2MM = reader.ReadString();
                                            break;
                                        case "KodTowaruMM":
                                            e.KodTowaruMM = reader.ReadString();
                                            break;
                                        case "NazwaTowaruMM":
                                            e.NazwaTowaruMM = reader.ReadString();
                                            break;
                                        case "IloscWydanaMM":
                                            e.IloscWydanaMM = reader.ReadString();
                                            break;
                                        case "JednostkaMiaryMM":
                                            e.JednostkaMiaryMM = reader.ReadString();
                                            break;
                                        case "CenaJednMM":
                                            e.CenaJednMM = reader.ReadString();
                                            break;
                                        case "WartoscPozycjiMM":
                                            e.WartoscPozycjiMM = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                            // Appended in document order.
                            model.MmWiersz.Add(e);
                        }

                        // The MM control totals go to MmWartoscCtrl as read, without any
                        // comparison against the items.
                        if (reader.LocalName.Equals("MMCtrl") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("MMCtrl") && reader.NodeType == XmlNodeType.EndElement) { model.MmWartoscCtrl.Error = validationErrorMessage; break; }
                                if (reader.NodeType == XmlNodeType.Element)
                                {
                                    switch (reader.LocalName)
                                    {
                                        case "LiczbaMM":
                                            model.MmWartoscCtrl.LiczbaMM = reader.ReadString();
                                            break;
                                        case "SumaMM":
                                            model.MmWartoscCtrl.SumaMM = reader.ReadString();
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }

                    // Runs only after the current pass's section has been fully consumed, so no
                    // group or item is ever split between calls. buffer counts passes, not items:
                    // with buffer 3 a single pass that consumes a PZ group of 5000 items returns
                    // all 5000 at once. When the limit stops the loop, LoadFinished is false and a
                    // later call builds a fresh model from the reader's current position. buffer 0
                    // or demo mode turns the check off.
                    if (i >= buffer && buffer != 0 && !AppConfig.Client.IsDemo)
                    {
                        model.LoadFinished = false;
                        break;
                    }
            }
            // Returned both after the input is exhausted and after a buffer stop. A NipException
            // thrown earlier means nothing is returned.
            return model;
        }
    }
}
