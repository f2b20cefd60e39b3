/*
 * Serializes a V7M model into an indented XML file at the inherited xmlTempPath. The output is a
 * JPK root holding a header, a taxpayer block, a declaration and an Ewidencja register of sales
 * and purchase rows. The model arrives through setModel, which must run before Write; otherwise
 * every model access in Write throws. Write walks the model once from top to bottom, so the order
 * of the calls is the order of the elements in the file. Control totals are copied from the model
 * rather than computed here, and each control block appears only when its row list is non-empty.
 */
using System.Xml;
using JPK.Models.V7M;

namespace JPK.Xml.Writers
{
    /// <summary>
    /// Writer subclass for the V7M form. The base class supplies xlsxPath and xmlTempPath, and this
    /// class supplies the model cast and the whole element layout.
    /// </summary>
    public class V7MWriter : Writer {        
        /// <summary>
        /// Only records the source spreadsheet path in the inherited field. No file is opened here,
        /// and model stays null until setModel runs.
        /// </summary>
        public V7MWriter(string xlsxPath) {
            this.xlsxPath = xlsxPath;
        }

        /// <summary>
        /// Typed copy of the model passed to setModel. Write reads every value from it and takes no
        /// other input besides xmlTempPath.
        /// </summary>
        private V7MModel model;

        /// <summary>
        /// The cast throws InvalidCastException for any model that is not a V7MModel. A null
        /// argument is stored as null, so a later Write fails on its first model access.
        /// </summary>
        internal override void setModel(JPK.Models.Model model)
        {
            this.model = (V7MModel)model;
        }

        /// <summary>
        /// Builds the whole document in one pass. The using block disposes the writer at the end,
        /// which flushes and closes the file even when an exception stops the pass midway, so a
        /// failure can leave a partly written file.
        /// </summary>
        protected override void Write()
        {
            // Indent only adds whitespace between elements; text values are written exactly as the
            // model holds them.
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true
            };using (XmlWriter xml = XmlWriter.Create(xmlTempPath, settings))
            {
                xml.WriteStartDocument();
                // The root is the only place the JPK namespace is named. Every later element
                // written without a namespace argument inherits it as the default namespace in
                // scope.
                xml.WriteStartElement("JPK", "http://crd.gov.pl/wzor/2020/05/08/9393/");
                {
                    xml.WriteStartElement("Naglowek");
                    {
                        // Attributes must come before WriteValue. Once text content is written, a
                        // further WriteAttributeString on the same element throws
                        // InvalidOperationException.
                        xml.WriteStartElement("KodFormularza");
                        {
                            xml.WriteAttributeString("kodSystemowy", model.Naglowek.KodFormularza.KodSystemowy);
                            xml.WriteAttributeString("wersjaSchemy", model.Naglowek.KodFormularza.WersjaSchemy);
                            xml.WriteValue(model.Naglowek.KodFormularza.Value);
                        }
                        xml.WriteEndElement();

                        xml.WriteElementString("WariantFormularza", model.Naglowek.WariantFormularza);
                        xml.WriteElementString("DataWytworzeniaJPK", model.Naglowek.DataWytworzeniaJPK);
                        xml.WriteElementString("NazwaSystemu", model.Naglowek.NazwaSystemu);
                        // CelZlozenia gets a fixed poz attribute of "P_7" plus the model value as
                        // text, whereas the Vat3 writer emits the same element as plain text with
                        // no attribute.
                        xml.WriteStartElement("CelZlozenia");
                        {
                            xml.WriteAttributeString("poz", "P_7");
                            xml.WriteValue(model.Naglowek.CelZlozenia);
                        }
                        xml.WriteEndElement();                        

                        xml.WriteElementString("KodUrzedu", model.Naglowek.KodUrzedu);
                        xml.WriteElementString("Rok", model.Naglowek.Rok);
                        xml.WriteElementString("Miesiac", model.Naglowek.Miesiac);
                    }
                    xml.WriteEndElement();

                    // The rola attribute is written first, before any child element, for the same
                    // attribute-before-content reason as on KodFormularza.
                    xml.WriteStartElement("Podmiot1");
                    {
                        xml.WriteAttributeString("rola", model.Podmiot.Rola);

                        // Only a null ImiePierwsze selects the company layout, OsobaNiefizyczna,
                        // which uses PelnaNazwa instead of names and a birth date. An empty string
                        // still takes this natural-person branch.
                        if (model.Podmiot.ImiePierwsze != null)
                        {
                            xml.WriteStartElement("OsobaFizyczna");
                            {
                                // These four elements use the three-argument overload with a
                                // second namespace that the root does not declare, so the writer
                                // adds a declaration for it where they are written. Email and
                                // Telefon below have no namespace argument and stay in the JPK
                                // namespace.
                                xml.WriteElementString("NIP", @"http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2020/03/11/eD/DefinicjeTypy/", model.Podmiot.NIP);
                                xml.WriteElementString("ImiePierwsze", @"http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2020/03/11/eD/DefinicjeTypy/", model.Podmiot.ImiePierwsze);
                                xml.WriteElementString("Nazwisko", @"http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2020/03/11/eD/DefinicjeTypy/", model.Podmiot.Nazwisko);
                                xml.WriteElementString("DataUrodzenia", @"http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2020/03/11/eD/DefinicjeTypy/", model.Podmiot.DataUrodzenia);

                                // Email uses the plain two-argument overload, which always emits
                                // the element, as an empty one when the value is null or empty.
                                // Telefon passes true and so goes through a different overload.
                                xml.WriteElementString("Email", model.Podmiot.Email);
                                xml.WriteElementString("Telefon", model.Podmiot.Telefon, true);
                            }
                            xml.WriteEndElement();
                        }
                        else
                        {
                            xml.WriteStartElement("OsobaNiefizyczna");
                            {
                                // The company variant keeps NIP in the JPK namespace, unlike the
                                // natural-person branch above.
                                xml.WriteElementString("NIP", model.Podmiot.NIP);
                                xml.WriteElementString("PelnaNazwa", model.Podmiot.PelnaNazwa);
                                xml.WriteElementString("Email", model.Podmiot.Email);
                                xml.WriteElementString("Telefon", model.Podmiot.Telefon, true);
                            }
                            xml.WriteEndElement();
                        }
                    }
                    xml.WriteEndElement();

                    // Deklaracja holds its own Naglowek, filled from the same model.Naglowek
                    // object as the top-level header but from its KodFormularzaDekl and
                    // WariantFormularzaDekl members.
                    xml.WriteStartElement("Deklaracja");
                    {
                        xml.WriteStartElement("Naglowek");
                        {
                            xml.WriteStartElement("KodFormularzaDekl");
                            {
                                // All four attributes must precede the WriteValue call below, as
                                // on KodFormularza.
                                xml.WriteAttributeString("kodSystemowy", model.Naglowek.KodFormularzaDekl.KodSystemowy);
                                xml.WriteAttributeString("kodPodatku", model.Naglowek.KodFormularzaDekl.KodPodatku);
                                xml.WriteAttributeString("rodzajZobowiazania", model.Naglowek.KodFormularzaDekl.RodzajZobowiazania);
                                xml.WriteAttributeString("wersjaSchemy", model.Naglowek.KodFormularzaDekl.WersjaSchemy);
                                xml.WriteValue(model.Naglowek.KodFormularzaDekl.Value);
                            }
                            xml.WriteEndElement();
                            xml.WriteElementString("WariantFormularzaDekl", model.Naglowek.WariantFormularzaDekl);
                        }
                        xml.WriteEndElement();

                        // Positions are written in fixed numeric order. Every call passes true
                        // except P_38 and P_51, which use the plain overload and so always produce
                        // an element.
                        xml.WriteStartElement("PozycjeSzczegolowe");
                        {
                            xml.WriteElementString("P_10", model.Deklaracja.P_10, true);
                            xml.WriteElementString("P_11", model.Deklaracja.P_11, true);
                            xml.WriteElementString("P_12", model.Deklaracja.P_12, true);
                            xml.WriteElementString("P_13", model.Deklaracja.P_13, true);
                            xml.WriteElementString("P_14", model.Deklaracja.P_14, true);
                            xml.WriteElementString("P_15", model.Deklaracja.P_15, true);
                            xml.WriteElementString("P_16", model.Deklaracja.P_16, true);
                            xml.WriteElementString("P_17", model.Deklaracja.P_17, true);
                            xml.WriteElementString("P_18", model.Deklaracja.P_18, true);
                            xml.WriteElementString("P_19", model.Deklaracja.P_19, true);
                            xml.WriteElementString("P_20", model.Deklaracja.P_20, true);
                            xml.WriteElementString("P_21", model.Deklaracja.P_21, true);
                            xml.WriteElementString("P_22", model.Deklaracja.P_22, true);
                            xml.WriteElementString("P_23", model.Deklaracja.P_23, true);
                            xml.WriteElementString("P_24", model.Deklaracja.P_24, true);
                            xml.WriteElementString("P_25", model.Deklaracja.P_25, true);
                            xml.WriteElementString("P_26", model.Deklaracja.P_26, true);
                            xml.WriteElementString("P_27", model.Deklaracja.P_27, true);
                            xml.WriteElementString("P_28", model.Deklaracja.P_28, true);
                            xml.WriteElementString("P_29", model.Deklaracja.P_29, true);
                            xml.WriteElementString("P_30", model.Deklaracja.P_30, true);
                            xml.WriteElementString("P_31", model.Deklaracja.P_31, true);
                            xml.WriteElementString("P_32", model.Deklaracja.P_32, true);
                            xml.WriteElementString("P_33", model.Deklaracja.P_33, true);
                            xml.WriteElementString("P_34", model.Deklaracja.P_34, true);
                            xml.WriteElementString("P_35", model.Deklaracja.P_35, true);
                            xml.WriteElementString("P_36", model.Deklaracja.P_36, true);
                            xml.WriteElementString("P_37", model.Deklaracja.P_37, true);

                            // Plain overload, so P_38 is always present: a null or empty value
                            // yields an empty P_38 element rather than being left out.
                            xml.WriteElementString("P_38", model.Deklaracja.P_38);
                            xml.WriteElementString("P_39", model.Deklaracja.P_39, true);
                            xml.WriteElementString("P_40", model.Deklaracja.P_40, true);
                            xml.WriteElementString("P_41", model.Deklaracja.P_41, true);
                            xml.WriteElementString("P_42", model.Deklaracja.P_42, true);
                            xml.WriteElementString("P_43", model.Deklaracja.P_43, true);
                            xml.WriteElementString("P_44", model.Deklaracja.P_44, true);
                            xml.WriteElementString("P_45", model.Deklaracja.P_45, true);
                            xml.WriteElementString("P_46", model.Deklaracja.P_46, true);
                            xml.WriteElementString("P_47", model.Deklaracja.P_47, true);
                            xml.WriteElementString("P_48", model.Deklaracja.P_48, true);
                            xml.WriteElementString("P_49", model.Deklaracja.P_49, true);
                            xml.WriteElementString("P_50", model.Deklaracja.P_50, true);

                            // Same as P_38: P_51 is written unconditionally through the plain
                            // overload.
                            xml.WriteElementString("P_51", model.Deklaracja.P_51);
                            xml.WriteElementString("P_52", model.Deklaracja.P_52, true);
                            xml.WriteElementString("P_53", model.Deklaracja.P_53, true);
                            xml.WriteElementString("P_54", model.Deklaracja.P_54, true);
                            xml.WriteElementString("P_55", model.Deklaracja.P_55, true);
                            xml.WriteElementString("P_56", model.Deklaracja.P_56, true);
                            xml.WriteElementString("P_57", model.Deklaracja.P_57, true);
                            xml.WriteElementString("P_58", model.Deklaracja.P_58, true);
                            xml.WriteElementString("P_59", model.Deklaracja.P_59, true);
                            xml.WriteElementString("P_60", model.Deklaracja.P_60, true);
                            xml.WriteElementString("P_61", model.Deklaracja.P_61, true);
                            xml.WriteElementString("P_62", model.Deklaracja.P_62, true);
                            xml.WriteElementString("P_63", model.Deklaracja.P_63, true);
                            xml.WriteElementString("P_64", model.Deklaracja.P_64, true);
                            xml.WriteElementString("P_65", model.Deklaracja.P_65, true);
                            xml.WriteElementString("P_66", model.Deklaracja.P_66, true);
                            xml.WriteElementString("P_67", model.Deklaracja.P_67, true);
                            xml.WriteElementString("P_68", model.Deklaracja.P_68, true);
                            xml.WriteElementString("P_69", model.Deklaracja.P_69, true);

                            // P_ORDZU closes the position list and is passed the same true flag as
                            // the optional numbered positions.
                            xml.WriteElementString("P_ORDZU", model.Deklaracja.P_ORDZU, true);
                        }
                        xml.WriteEndElement();

                        // Pouczenia sits after PozycjeSzczegolowe inside Deklaracja and uses the
                        // plain overload, so it is always present.
                        xml.WriteElementString("Pouczenia", model.Deklaracja.Pouczenia);

                    }
                    xml.WriteEndElement();

                    // Ewidencja wraps all register content in this order: every sales row, then
                    // the sales control, then every purchase row, then the purchase control.
                    xml.WriteStartElement("Ewidencja");
                    {
                        // A null Sprzedaz list throws here. An empty list writes no rows and,
                        // through the check below, no SprzedazCtrl either.
                        foreach (JPK.Models.V7M.SprzedazItem item in model.Sprzedaz)
                        {
                            xml.WriteStartElement("SprzedazWiersz");
                            {
                                // LpSprzedazy, NrKontrahenta, NazwaKontrahenta, DowodSprzedazy and
                                // DataWystawienia use the plain overload and always appear; the
                                // other fields of the row pass true.
                                xml.WriteElementString("LpSprzedazy", item.LpSprzedazy);
                                // The sales property is spelled KodKrajuNadaniaTin, while the
                                // purchase rows read KodKrajuNadaniaTIN; both write the same
                                // element name.
                                xml.WriteElementString("KodKrajuNadaniaTIN", item.KodKrajuNadaniaTin, true);
                                xml.WriteElementString("NrKontrahenta", item.NrKontrahenta);
                                xml.WriteElementString("NazwaKontrahenta", item.NazwaKontrahenta);
                                xml.WriteElementString("DowodSprzedazy", item.DowodSprzedazy);
                                xml.WriteElementString("DataWystawienia", item.DataWystawienia);
                                xml.WriteElementString("DataSprzedazy", item.DataSprzedazy, true);
                                xml.WriteElementString("TypDokumentu", item.TypDokumentu, true);
                                // GTU_01 to GTU_13 are written in numeric order, each passing true
                                // like the other optional row fields.
                                xml.WriteElementString("GTU_01", item.GTU_01, true);
                                xml.WriteElementString("GTU_02", item.GTU_02, true);
                                xml.WriteElementString("GTU_03", item.GTU_03, true);
                                xml.WriteElementString("GTU_04", item.GTU_04, true);
                                xml.WriteElementString("GTU_05", item.GTU_05, true);
                                xml.WriteElementString("GTU_06", item.GTU_06, true);
                                xml.WriteElementString("GTU_07", item.GTU_07, true);
                                xml.WriteElementString("GTU_08", item.GTU_08, true);
                                xml.WriteElementString("GTU_09", item.GTU_09, true);
                                xml.WriteElementString("GTU_10", item.GTU_10, true);
                                xml.WriteElementString("GTU_11", item.GTU_11, true);
                                xml.WriteElementString("GTU_12", item.GTU_12, true);
                                xml.WriteElementString("GTU_13", item.GTU_13, true);

                                xml.WriteElementString("SW", item.SW, true);
                                xml.WriteElementString("EE", item.EE, true);
                                xml.WriteElementString("TP", item.TP, true);
                                xml.WriteElementString("TT_WNT", item.TT_WNT, true);
                                xml.WriteElementString("TT_D", item.TT_D, true);
                                xml.WriteElementString("MR_T", item.MR_T, true);
                                xml.WriteElementString("MR_UZ", item.MR_UZ, true);
                                xml.WriteElementString("I_42", item.I_42, true);
                                xml.WriteElementString("I_63", item.I_63, true);
                                xml.WriteElementString("B_SPV", item.B_SPV, true);
                                // The element names are upper case while the properties
                                // B_SPV_Dostawa and B_MPV_Prowizja are mixed case, so renaming one
                                // side does not rename the other.
                                xml.WriteElementString("B_SPV_DOSTAWA", item.B_SPV_Dostawa, true);
                                xml.WriteElementString("B_MPV_PROWIZJA", item.B_MPV_Prowizja, true);                                

                                xml.WriteElementString("MPP", item.MPP, true);
                                // The element name is the shortened KorektaPodstawyOpodt, while
                                // the property is KorektaPodstawyOpodatkowania.
                                xml.WriteElementString("KorektaPodstawyOpodt", item.KorektaPodstawyOpodatkowania, true);

                                xml.WriteElementString("K_10", item.K_10, true);
                                xml.WriteElementString("K_11", item.K_11, true);
                                xml.WriteElementString("K_12", item.K_12, true);
                                xml.WriteElementString("K_13", item.K_13, true);
                                xml.WriteElementString("K_14", item.K_14, true);
                                // Paired fields go to a four-argument overload that receives both
                                // names and both values in one call, so K_15 and K_16 are handled
                                // together rather than as two separate elements.
                                xml.WriteElementString("K_15", item.K_15, "K_16", item.K_16, true);
                                xml.WriteElementString("K_17", item.K_17, "K_18", item.K_18, true);
                                xml.WriteElementString("K_19", item.K_19, "K_20", item.K_20, true);
                                xml.WriteElementString("K_21", item.K_21, true);
                                xml.WriteElementString("K_22", item.K_22, true);
                                xml.WriteElementString("K_23", item.K_23, "K_24", item.K_24, true);
                                xml.WriteElementString("K_25", item.K_25, "K_26", item.K_26, true);
                                xml.WriteElementString("K_27", item.K_27, "K_28", item.K_28, true);
                                xml.WriteElementString("K_29", item.K_29, "K_30", item.K_30, true);
                                xml.WriteElementString("K_31", item.K_31, true);
                                xml.WriteElementString("K_32", item.K_32, true);
                                xml.WriteElementString("K_33", item.K_33, true);
                                xml.WriteElementString("K_34", item.K_34, true);
                                xml.WriteElementString("K_35", item.K_35, true);
                                xml.WriteElementString("K_36", item.K_36, true);                                
                                xml.WriteElementString("SprzedazVAT_Marza", item.SprzedazVAT_Marza, true);
                            }
                            xml.WriteEndElement();
                        }

                        // The control block follows the rows and depends only on Count.
                        // LiczbaWierszySprzedazy and PodatekNalezny are copied from
                        // model.SprzedazCtrl as given, so with three rows the written count is
                        // whatever the model holds, not a 3 computed here.
                        if (model.Sprzedaz.Count > 0)
                        {
                            xml.WriteStartElement("SprzedazCtrl");
                            {
                                xml.WriteElementString("LiczbaWierszySprzedazy", model.SprzedazCtrl.LiczbaWierszySprzedazy);
                                xml.WriteElementString("PodatekNalezny", model.SprzedazCtrl.PodatekNalezny);
                            }
                            xml.WriteEndElement();
                        }

                        // The purchase loop mirrors the sales loop, and a null Zakup list throws
                        // here.
                        foreach (JPK.Models.V7M.ZakupItem item in model.Zakup)
                        {
                            xml.WriteStartElement("ZakupWiersz");
                            {
                                // LpZakupu, NrDostawcy, NazwaDostawcy, DowodZakupu and DataZakupu
                                // use the plain overload and are always written.
                                xml.WriteElementString("LpZakupu", item.LpZakupu);
                                xml.WriteElementString("KodKrajuNadaniaTIN", item.KodKrajuNadaniaTIN, true);
                                xml.WriteElementString("NrDostawcy", item.NrDostawcy);
                                xml.WriteElementString("NazwaDostawcy", item.NazwaDostawcy);
                                xml.WriteElementString("DowodZakupu", item.DowodZakupu);
                                xml.WriteElementString("DataZakupu", item.DataZakupu);
                                xml.WriteElementString("DataWplywu", item.DataWplywu, true);
                                xml.WriteElementString("DokumentZakupu", item.DokumentZakupu, true); 
                                xml.WriteElementString("MPP", item.MPP, true);
                                xml.WriteElementString("IMP", item.IMP, true);
                                // K_40/K_41 and K_42/K_43 go through the paired overload, like the
                                // sales pairs.
                                xml.WriteElementString("K_40", item.K_40, "K_41", item.K_41, true);
                                xml.WriteElementString("K_42", item.K_42, "K_43", item.K_43, true);
                                xml.WriteElementString("K_44", item.K_44, true);
                                xml.WriteElementString("K_45", item.K_45, true);
                                xml.WriteElementString("K_46", item.K_46, true);
                                xml.WriteElementString("K_47", item.K_47, true);   
                                // The element name ZakupVAT_Marza has an underscore that the
                                // property ZakupVATMarza lacks.
                                xml.WriteElementString("ZakupVAT_Marza", item.ZakupVATMarza, true);
                                
                            }
                            xml.WriteEndElement();
                        }

                        // Same rule as the sales control: no purchase rows means no ZakupCtrl, and
                        // its values come unchanged from model.ZakupCtrl.
                        if (model.Zakup.Count > 0)
                        {
                            xml.WriteStartElement("ZakupCtrl");
                            {
                                xml.WriteElementString("LiczbaWierszyZakupow", model.ZakupCtrl.LiczbaWierszyZakupow);
                                xml.WriteElementString("PodatekNaliczony", model.ZakupCtrl.PodatekNaliczony);
                            }
                            xml.WriteEndElement();
                        }
                    }
                    // Each WriteEndElement closes the innermost open element, so the brace blocks
                    // are only visual. Dropping one WriteEndElement would shift every later
                    // element one level deeper.
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
                // WriteEndDocument closes any elements still open; the file is finished when the
                // using block disposes the writer.
                xml.WriteEndDocument();
            }
        }
    }
}
