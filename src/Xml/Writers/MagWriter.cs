/*
 * Writes a model into the MAG JPK XML. setModel stores the model, then Write emits the shared
 * header and entity, the Magazyn value, and up to four document sections in the fixed order PZ,
 * WZ, RW, MM. Each section has the same shape: one value element per document, then one line
 * element per document line, then a control element. The control element's count and sum come
 * ready-made from the model. The order of the write calls is the element order in the file, and
 * that is the order the schema check later sees.
 */
using JPK.Models;
using JPK.Models.MAG;
using System.Xml;

namespace JPK.Xml.Writers
{
    /// <summary>
    /// MAG
    /// </summary>
    public class MagWriter : Writer
    {
        /// <summary>
        /// This is null until setModel runs, so calling Write first ends in a
        /// NullReferenceException.
        /// </summary>
        private MagModel model;
        public MagWriter(string xlsxPath)
        { this.xlsxPath = xlsxPath; }

        /// <summary>
        /// A model of any other type throws InvalidCastException here, before Write is reached.
        /// </summary>
        internal override void setModel(Model model)
        { this.model = (MagModel)model; }

        protected override void Write()
        {
            // This must come before XmlWriter.Create, which fixes the settings the writer uses.
            // Indentation changes only the layout of the file, not its content.
            settings.Indent = true;

            // The file is complete only after this using block disposes the writer, which flushes
            // and closes it.
            using (XmlWriter writer = XmlWriter.Create(xmlTempPath, settings))
            {
                writer.WriteStartDocument();
                // Later elements are written without a namespace of their own, so they all fall
                // into this default namespace.
                writer.WriteStartElement("JPK", "http://jpk.mf.gov.pl/wzor/2016/03/09/03093/");

                // The base-class helper writes the shared header and entity blocks, and Magazyn
                // follows them.
                WriteNaglowekPodmiot(writer, model);

                // This is the built-in two-argument XmlWriter call, which always writes the
                // element. An empty value gives an empty element.
                writer.WriteElementString("Magazyn", model.Magazyn);

                // A document kind is written only when its sheets hold rows. Optional values
                // (invoice number and date, from/to) are skipped when empty.
                #region PZ
                if (model.PzWartosc.Count > 0 || model.PzWiersz.Count > 0)
                {
                    // The section test is an OR of the two counts, so a sheet with lines but no
                    // values still gets a section. For example, PzWartosc.Count 0 and
                    // PzWiersz.Count 2 give a PZ with two PZWiersz and a PZCtrl.
                    writer.WriteStartElement("PZ");
                    // All value elements come before all line elements, however the rows were
                    // mixed in the source.
                    foreach (PzWartoscItem item in model.PzWartosc)
                    {
                        writer.WriteStartElement("PZWartosc");
                        writer.WriteElementString("NumerPZ", item.NumerPZ);
                        writer.WriteElementString("DataPZ", item.DataPZ);
                        writer.WriteElementString("WartoscPZ", item.WartoscPZ);
                        writer.WriteElementString("DataOtrzymaniaPZ", item.DataOtrzymaniaPZ);
                        writer.WriteElementString("Dostawca", item.Dostawca);
                        writer.WriteElementString("NumerFaPZ", item.NumerFaPZ, true);
                        writer.WriteElementString("DataFaPZ", item.DataFaPZ, true);
                        writer.WriteEndElement();
                    }
                    foreach (PzWierszItem item in model.PzWiersz)
                    {
                        writer.WriteStartElement("PZWiersz");
                        writer.WriteElementString("Numer2PZ", item.Numer2PZ);
                        // KodTowaruPZ is the only flagged column among the line fields. Every
                        // other line field is always written.
                        writer.WriteElementString("KodTowaruPZ", item.KodTowaruPZ, true);
                        writer.WriteElementString("NazwaTowaruPZ", item.NazwaTowaruPZ);
                        writer.WriteElementString("IloscPrzyjetaPZ", item.IloscPrzyjetaPZ);
                        writer.WriteElementString("JednostkaMiaryPZ", item.JednostkaMiaryPZ);
                        writer.WriteElementString("CenaJednPZ", item.CenaJednPZ);
                        writer.WriteElementString("WartoscPozycjiPZ", item.WartoscPozycjiPZ);
                        writer.WriteEndElement();
                    }
                    // LiczbaPZ and SumaPZ are taken from PzWartoscCtrl as they are. Nothing here
                    // counts the items or adds up the values.
                    writer.WriteStartElement("PZCtrl");
                    writer.WriteElementString("LiczbaPZ", model.PzWartoscCtrl.LiczbaPZ);
                    writer.WriteElementString("SumaPZ", model.PzWartoscCtrl.SumaPZ);
                    writer.WriteEndElement();
                    // Closing PZ only after PZCtrl makes the control element the last child of the
                    // section.
                    writer.WriteEndElement();
                }
                #endregion
                #region WZ
                // WZ repeats the PZ shape and its OR test. When both WZ lists are empty, no WZ
                // element is written at all.
                if (model.WzWartosc.Count > 0 || model.WzWiersz.Count > 0)
                {
                    writer.WriteStartElement("WZ");
                    foreach (WzWartoscItem item in model.WzWartosc)
                    {
                        writer.WriteStartElement("WZWartosc");
                        writer.WriteElementString("NumerWZ", item.NumerWZ);
                        writer.WriteElementString("DataWZ", item.DataWZ);
                        writer.WriteElementString("WartoscWZ", item.WartoscWZ);
                        writer.WriteElementString("DataWydaniaWZ", item.DataWydaniaWZ);
                        writer.WriteElementString("OdbiorcaWZ", item.OdbiorcaWZ);
                        // As in PZ, the flagged fields are the invoice number and date here, plus
                        // KodTowaruWZ in the lines.
                        writer.WriteElementString("NumerFaWZ", item.NumerFaWZ, true);
                        writer.WriteElementString("DataFaWZ", item.DataFaWZ, true);
                        writer.WriteEndElement();
                    }
                    foreach (WzWierszItem item in model.WzWiersz)
                    {
                        writer.WriteStartElement("WZWiersz");
                        writer.WriteElementString("Numer2WZ", item.Numer2WZ);
                        writer.WriteElementString("KodTowaruWZ", item.KodTowaruWZ, true);
                        writer.WriteElementString("NazwaTowaruWZ", item.NazwaTowaruWZ);
                        writer.WriteElementString("IloscWydanaWZ", item.IloscWydanaWZ);
                        writer.WriteElementString("JednostkaMiaryWZ", item.JednostkaMiaryWZ);
                        writer.WriteElementString("CenaJednWZ", item.CenaJednWZ);
                        writer.WriteElementString("WartoscPozycjiWZ", item.WartoscPozycjiWZ);
                        writer.WriteEndElement();
                    }
                    // The WZ control values are copied from WzWartoscCtrl, not computed from the
                    // items written above.
                    writer.WriteStartElement("WZCtrl");
                    writer.WriteElementString("LiczbaWZ", model.WzWartoscCtrl.LiczbaWZ);
                    writer.WriteElementString("SumaWZ", model.WzWartoscCtrl.SumaWZ);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                #endregion
                #region RW
                // RW value elements have SkadRW and DokadRW, both flagged, in place of a
                // counterparty. The line part matches WZ.
                if (model.RwWartosc.Count > 0 || model.RwWiersz.Count > 0)
                {
                    writer.WriteStartElement("RW");
                    // Value items are written in list order. Nothing here checks that each line's
                    // Numer2RW matches a value item.
                    foreach (RwWartoscItem item in model.RwWartosc)
                    {
                        writer.WriteStartElement("RWWartosc");
                        writer.WriteElementString("NumerRW", item.NumerRW);
                        writer.WriteElementString("DataRW", item.DataRW);
                        writer.WriteElementString("WartoscRW", item.WartoscRW);
                        writer.WriteElementString("DataWydaniaRW", item.DataWydaniaRW);
                        writer.WriteElementString("SkadRW", item.SkadRW, true);
                        writer.WriteElementString("DokadRW", item.DokadRW, true);
                        writer.WriteEndElement();
                    }
                    foreach (RwWierszItem item in model.RwWiersz)
                    {
                        writer.WriteStartElement("RWWiersz");
                        writer.WriteElementString("Numer2RW", item.Numer2RW);
                        writer.WriteElementString("KodTowaruRW", item.KodTowaruRW, true);
                        writer.WriteElementString("NazwaTowaruRW", item.NazwaTowaruRW);
                        writer.WriteElementString("IloscWydanaRW", item.IloscWydanaRW);
                        writer.WriteElementString("JednostkaMiaryRW", item.JednostkaMiaryRW);
                        writer.WriteElementString("CenaJednRW", item.CenaJednRW);
                        writer.WriteElementString("WartoscPozycjiRW", item.WartoscPozycjiRW);
                        writer.WriteEndElement();
                    }
                    // The RW count and sum are taken from RwWartoscCtrl unchanged.
                    writer.WriteStartElement("RWCtrl");
                    writer.WriteElementString("LiczbaRW", model.RwWartoscCtrl.LiczbaRW);
                    writer.WriteElementString("SumaRW", model.RwWartoscCtrl.SumaRW);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                #endregion
                #region MM
                // MM follows RW field for field, with the same flagged pair and the same optional
                // goods code.
                if (model.MmWartosc.Count > 0 || model.MmWiersz.Count > 0)
                {
                    writer.WriteStartElement("MM");
                    foreach (MmWartoscItem item in model.MmWartosc)
                    {
                        writer.WriteStartElement("MMWartosc");
                        writer.WriteElementString("NumerMM", item.NumerMM);
                        writer.WriteElementString("DataMM", item.DataMM);
                        writer.WriteElementString("WartoscMM", item.WartoscMM);
                        writer.WriteElementString("DataWydaniaMM", item.DataWydaniaMM);
                        writer.WriteElementString("SkadMM", item.SkadMM, true);
                        writer.WriteElementString("DokadMM", item.DokadMM, true);
                        writer.WriteEndElement();
                    }
                    foreach (MmWierszItem item in model.MmWiersz)
                    {
                        writer.WriteStartElement("MMWiersz");
                        writer.WriteElementString("Numer2MM", item.Numer2MM);
                        writer.WriteElementString("KodTowaruMM", item.KodTowaruMM, true);
                        writer.WriteElementString("NazwaTowaruMM", item.NazwaTowaruMM);
                        writer.WriteElementString("IloscWydanaMM", item.IloscWydanaMM);
                        writer.WriteElementString("JednostkaMiaryMM", item.JednostkaMiaryMM);
                        writer.WriteElementString("CenaJednMM", item.CenaJednMM);
                        writer.WriteElementString("WartoscPozycjiMM", item.WartoscPozycjiMM);
                        writer.WriteEndElement();
                    }
                    // The MM control values come from MmWartoscCtrl unchanged.
                    writer.WriteStartElement("MMCtrl");
                    writer.WriteElementString("LiczbaMM", model.MmWartoscCtrl.LiczbaMM);
                    writer.WriteElementString("SumaMM", model.MmWartoscCtrl.SumaMM);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                #endregion
                // This closes the root JPK element. WriteEndDocument would also close any element
                // that was still open.
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
    }
}
