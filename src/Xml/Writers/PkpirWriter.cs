/*
 * Writes a model into the PKPIR JPK XML. After setModel stores the model, Write emits the shared
 * header and entity blocks, one PKPIRInfo block, one PKPIRSpis per stock-taking row, one
 * PKPIRWiersz per ledger row and a closing PKPIRCtrl. The output goes to the base class's
 * temporary path. The control count and sum are copied from the model, not recomputed.
 */
using JPK.Models;
using JPK.Models.PKPIR;
using System.Xml;

namespace JPK.Xml.Writers
{
    /// <summary>
    /// PKPIR
    /// </summary>
    public class PkpirWriter : JPK.Xml.Writers.Writer
    {
        private PkpirModel model;
        public PkpirWriter(string xlsxPath)
        { this.xlsxPath = xlsxPath; }

        /// <summary>
        /// Any other model type throws InvalidCastException. Write relies on setModel having run
        /// first.
        /// </summary>
        internal override void setModel(Model model)
        { this.model = (PkpirModel)model; }

        protected override void Write()
        {
            // This has to be set before XmlWriter.Create for the writer to use it.
            settings.Indent = true;

            // The XML is complete only once this block disposes the writer and the file is closed.
            using (XmlWriter writer = XmlWriter.Create(xmlTempPath, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("JPK", "http://jpk.mf.gov.pl/wzor/2016/10/26/10263/");

                WriteNaglowekPodmiot(writer, model);
                #region PKPIRInfo
                // PKPIRInfo is written exactly once, and P_1 to P_4 are always present even when
                // they are empty.
                writer.WriteStartElement("PKPIRInfo");
                writer.WriteElementString("P_1", model.PkpirInfo.P_1);
                writer.WriteElementString("P_2", model.PkpirInfo.P_2);
                writer.WriteElementString("P_3", model.PkpirInfo.P_3);
                writer.WriteElementString("P_4", model.PkpirInfo.P_4);
                writer.WriteEndElement();
                #endregion
                #region PKPIRSpis
                // One element per sheet row, so the validator's row errors land on the right rows;
                // a blank row gives an element without children, closed by a full end tag because
                // the readers look for that end tag.
                foreach (PkpirSpis spis in model.PkpirSpis)
                {
                    writer.WriteStartElement("PKPIRSpis");
                    // The paired overload takes both columns and the optional flag in a single
                    // call.
                    writer.WriteElementString("P_5A", spis.P_5A, "P_5B", spis.P_5B, true);
                    writer.WriteFullEndElement();
                }
                #endregion
                #region PKPIRWiersz
                // Rows are written in model order. K_1 to K_15 are always written, even when
                // empty.
                foreach (PkpirWiersz item in model.PkpirWiersz)
                {
                    writer.WriteStartElement("PKPIRWiersz");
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
                    writer.WriteElementString("K_12", item.K_12);
                    writer.WriteElementString("K_13", item.K_13);
                    writer.WriteElementString("K_14", item.K_14);
                    writer.WriteElementString("K_15", item.K_15);
                    // K_16A and K_16B go through the same paired, optional call as P_5A and P_5B,
                    // and K_17 is flagged alone.
                    writer.WriteElementString("K_16A", item.K_16A, "K_16B", item.K_16B, true);
                    writer.WriteElementString("K_17", item.K_17, true);
                    writer.WriteEndElement();
                }
                #endregion
                #region PKPIRCtrl
                // LiczbaWierszy and SumaPrzychodow come straight from PkpirCtrl; nothing here adds
                // up K_ columns.
                writer.WriteStartElement("PKPIRCtrl");
                writer.WriteElementString("LiczbaWierszy", model.PkpirCtrl.LiczbaWierszy);
                writer.WriteElementString("SumaPrzychodow", model.PkpirCtrl.SumaPrzychodow);
                writer.WriteEndElement();
                #endregion
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
    }
}
