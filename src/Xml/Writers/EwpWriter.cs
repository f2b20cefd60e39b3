/*
 * Turns an EwpModel into the EWP JPK XML. setModel stores the model, then Write emits the shared
 * header and entity blocks through the base class, one EWPWiersz per model row and an EWPCtrl
 * block. The file goes to the base class's temporary path, not to the workbook path. The count and
 * sum in EWPCtrl are copied from the model rather than recounted here, so they are only as correct
 * as the model that produced them.
 */
using JPK.Models;
using JPK.Models.EWP;
using System.Xml;

namespace JPK.Xml.Writers
{
    /// <summary>
    /// EWP
    /// </summary>
    public class EwpWriter : JPK.Xml.Writers.Writer
    {
        private EwpModel model;
        public EwpWriter(string xlsxPath)
        { this.xlsxPath = xlsxPath; }

        /// <summary>
        /// The cast throws InvalidCastException for any other model type. setModel must run before
        /// Write, because Write dereferences model.
        /// </summary>
        internal override void setModel(Model model)
        { this.model = (EwpModel)model; }

        protected override void Write()
        {
            // This has to be set before XmlWriter.Create, because the writer takes its settings
            // when it is created.
            settings.Indent = true;

            // Disposing the writer flushes and closes the file, so the file is complete only after
            // this block ends.
            using (XmlWriter writer = XmlWriter.Create(xmlTempPath, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("JPK", "http://jpk.mf.gov.pl/wzor/2016/03/09/03096/");

                WriteNaglowekPodmiot(writer, model);
                #region EWPWiersz
                // K_12 is the only optional column; the Excel reader leaves it empty when not given.
                foreach (EwpWiersz item in model.EwpWiersz)
                {
                    writer.WriteStartElement("EWPWiersz");
                    // Every row carries the same typ attribute, "G".
                    writer.WriteAttributeString("typ", "G");
                    writer.WriteElementString("K_1", item.K_1);
                    writer.WriteElementString("K_2", item.K_2);
                    writer.WriteElementString("K_3", item.K_3);
                    writer.WriteElementString("K_4", item.K_4);
                    writer.WriteElementString("K_5", item.K_5);
                    writer.WriteElementString("K_6", item.K_6);
                    writer.WriteElementString("K_7", item.K_7);
                    writer.WriteElementString("K_8", item.K_8);
                    writer.WriteElementString("K_9", item.K_9);
                    writer.WriteElementString("K_10", item.K_10);
                    writer.WriteElementString("K_11", item.K_11);
                    // The round-trip test shows the effect of the flag: a row without K_12 is
                    // written with eleven children instead of twelve.
                    writer.WriteElementString("K_12", item.K_12, true);
                    writer.WriteEndElement();
                }

                writer.WriteStartElement("EWPCtrl");
                writer.WriteElementString("LiczbaWierszy", model.EwpCtrl.LiczbaWierszy);
                writer.WriteElementString("SumaPrzychodow", model.EwpCtrl.SumaPrzychodow);
                writer.WriteEndElement();
                #endregion
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
    }
}
