/*
 * Supplies the shared lifecycle and helpers for the JPK XML writers. Each subclass gets a unique
 * temporary .xml path from the base constructor, receives its model through setModel, and produces
 * the document when ExportToXml calls its Write; GetXmlPath exposes that temp file and SaveXml
 * copies it to a chosen place. XmlForest and WriteNaglowekPodmiot are helpers for Write
 * implementations, and XmlWriterExtensions adds WriteElementString overloads that leave out single
 * elements or groups of elements when their values are empty.
 */
using System;
using System.IO;
using System.Xml;
using JPK.Models;

namespace JPK.Xml.Writers
{
    public abstract class Writer
    {
        protected string xlsxPath;
        protected string xmlTempPath;
        protected string decimalSeparator;

        protected string errorMessage, globalErrorMessage;

        protected XmlWriterSettings settings;

        /// <summary>
        /// Runs before every subclass constructor, so the temp path is set before setModel or Write
        /// can be called.
        /// </summary>
        public Writer()
        {
            // Path.GetTempPath ends with a directory separator, so plain concatenation is enough;
            // the new GUID gives each writer instance its own file, so two exports in one run do
            // not overwrite each other. The constructor itself creates no file.
            xmlTempPath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".xml";
            errorMessage = "";
            settings = new XmlWriterSettings();
        }

        /// <summary>
        /// Returns true whenever Write completes; any failure reaches the caller as an exception
        /// instead of a false result.
        /// </summary>
        public bool ExportToXml(bool validateXml)
        {
            bool returnValue = true;
            try
            {
                Write();
            }
            catch (Exception)
            {
                throw;
            }
            return returnValue;
        }

        /// <summary>
        /// Must write a complete document to xmlTempPath; the writers here open it with
        /// XmlWriter.Create, which replaces any earlier content.
        /// </summary>
        protected abstract void Write();

        /// <summary>
        /// The path names a real file only after ExportToXml has run.
        /// </summary>
        public string GetXmlPath()
        { return xmlTempPath; }

        /// <summary>
        /// Overwrites filePath if it exists. Any failure, including a missing temp file when
        /// ExportToXml has not run, is rethrown as a plain Exception with the original exception as
        /// InnerException.
        /// </summary>
        public void SaveXml(string filePath)
        {
            try
            {
                File.Copy(xmlTempPath, filePath, true);
            }
            catch (Exception exc)
            {
                throw new Exception("Błąd zapisu pliku excel.", exc);
            }
        }

        /// <summary>
        /// Tests only for null: null omits the element, while an empty string writes an empty one.
        /// With ns null the element takes the namespace in scope, the same as the two-argument
        /// WriteElementString.
        /// </summary>
        internal void XmlForest(XmlWriter writer, string name, string value, string ns = null)
        {
            if (value != null)
                writer.WriteElementString(name, ns, value);
        }

        /// <summary>
        /// Each subclass casts to its own model type here, and it has to be called before
        /// ExportToXml.
        /// </summary>
        internal abstract void setModel(Model model);

        /// <summary>
        /// Writes Naglowek and Podmiot1 with the subject in the 2016/01/25 definitions namespace,
        /// as the MAG, PKPIR and EWP files have them.
        /// </summary>
        internal void WriteNaglowekPodmiot(XmlWriter writer, Model model)
        {
            // Every IdentyfikatorPodmiotu and AdresPodmiotu child below is written in this
            // namespace, while Naglowek stays in whatever default namespace the caller's root
            // element set.
            const string etd = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/";
            #region Naglowek
            writer.WriteStartElement("Naglowek");
            // Both attributes must be written before WriteValue, because XmlWriter rejects
            // attributes once element content has started.
            writer.WriteStartElement("KodFormularza");
            writer.WriteAttributeString("kodSystemowy", model.Naglowek.KodFormularza.KodSystemowy);
            writer.WriteAttributeString("wersjaSchemy", model.Naglowek.KodFormularza.WersjaSchemy);
            writer.WriteValue(model.Naglowek.KodFormularza.Value);
            writer.WriteEndElement();
            writer.WriteElementString("WariantFormularza", model.Naglowek.WariantFormularza);
            writer.WriteElementString("CelZlozenia", model.Naglowek.CelZlozenia);
            writer.WriteElementString("DataWytworzeniaJPK", model.Naglowek.DataWytworzeniaJPK);
            writer.WriteElementString("DataOd", model.Naglowek.DataOd);
            writer.WriteElementString("DataDo", model.Naglowek.DataDo);
            writer.WriteElementString("DomyslnyKodWaluty", model.Naglowek.DomyslnyKodWaluty);
            writer.WriteElementString("KodUrzedu", model.Naglowek.KodUrzedu);
            writer.WriteEndElement();
            #endregion
            #region Podmiot1
            writer.WriteStartElement("Podmiot1");
            writer.WriteStartElement("IdentyfikatorPodmiotu");
            writer.WriteElementString("NIP", etd, model.Podmiot.NIP);
            writer.WriteElementString("PelnaNazwa", etd, model.Podmiot.PelnaNazwa);
            // REGON, Ulica and NrLokalu are optional in the workbook (null when empty), so
            // they are left out rather than written empty.
            XmlForest(writer, "REGON", model.Podmiot.REGON, etd);
            writer.WriteEndElement();
            writer.WriteStartElement("AdresPodmiotu");
            writer.WriteElementString("KodKraju", etd, model.Podmiot.KodKraju);
            writer.WriteElementString("Wojewodztwo", etd, model.Podmiot.Wojewodztwo);
            writer.WriteElementString("Powiat", etd, model.Podmiot.Powiat);
            writer.WriteElementString("Gmina", etd, model.Podmiot.Gmina);
            XmlForest(writer, "Ulica", model.Podmiot.Ulica, etd);
            writer.WriteElementString("NrDomu", etd, model.Podmiot.NrDomu);
            XmlForest(writer, "NrLokalu", model.Podmiot.NrLokalu, etd);
            writer.WriteElementString("Miejscowosc", etd, model.Podmiot.Miejscowosc);
            writer.WriteElementString("KodPocztowy", etd, model.Podmiot.KodPocztowy);
            writer.WriteElementString("Poczta", etd, model.Podmiot.Poczta);
            writer.WriteEndElement();
            writer.WriteEndElement();
            #endregion
        }
    }

    internal static class XmlWriterExtensions
    {
        /// <summary>
        /// Operator precedence makes the test (flag &amp;&amp; non-empty) || !flag. With the flag
        /// false the element is always written, empty for null or "". With it true, e.g. "" writes
        /// nothing and "7" writes the element.
        /// </summary>
        public static void WriteElementString(this XmlWriter writer, string localName, string value, bool ifNotEmptyOnly)
        {
            if (ifNotEmptyOnly && !string.IsNullOrEmpty(value) || !ifNotEmptyOnly)
                writer.WriteElementString(localName, value);
        }

        /// <summary>
        /// One test decides for the whole pair, so an empty partner is still emitted as an empty
        /// element when the other has a value; with the flag false, both are always written.
        /// </summary>
        public static void WriteElementString(
            this XmlWriter writer,
            string localName1,
            string value1,
            string localName2,
            string value2,
            bool ifAtLeastOneNotEmptyOnly)
        {
            if (ifAtLeastOneNotEmptyOnly && (!string.IsNullOrEmpty(value1) || !string.IsNullOrEmpty(value2)) || !ifAtLeastOneNotEmptyOnly)
            {
                writer.WriteElementString(localName1, value1);
                writer.WriteElementString(localName2, value2);
            }
        }

        /// <summary>
        /// Same rule over three elements: any one non-empty value brings in all three, each written
        /// through the plain two-argument overload.
        /// </summary>
        public static void WriteElementString(
            this XmlWriter writer,
            string localName1,
            string value1,
            string localName2,
            string value2,
            string localName3,
            string value3,
            bool ifAtLeastOneNotEmptyOnly)
        {
            if (ifAtLeastOneNotEmptyOnly && (!string.IsNullOrEmpty(value1) || !string.IsNullOrEmpty(value2) || !string.IsNullOrEmpty(value3)) || !ifAtLeastOneNotEmptyOnly)
            {
                writer.WriteElementString(localName1, value1);
                writer.WriteElementString(localName2, value2);
                writer.WriteElementString(localName3, value3);
            }
        }

        /// <summary>
        /// Unlike the overloads above, this gate has no flag: if both values are null or empty,
        /// nothing is written. Past the gate each element follows its own flag, e.g. value1 "5" and
        /// value2 "" with isValue2NotEmptyOnly true writes only localName1.
        /// </summary>
        public static void WriteElementString(
            this XmlWriter writer,
            string localName1,
            string value1,
            bool isValue1NotEmptyOnly,
            string localName2,
            string value2,
            bool isValue2NotEmptyOnly)
        {
            if (!string.IsNullOrEmpty(value1) || !string.IsNullOrEmpty(value2))
            {
                // Called unqualified, this binds to this class's single-element overload, which
                // applies the per-value flag.
                WriteElementString(writer, localName1, value1, isValue1NotEmptyOnly);
                WriteElementString(writer, localName2, value2, isValue2NotEmptyOnly);
            }
        }

        public static void WriteElementString(
            this XmlWriter writer,
            string localName1,
            string value1,
            bool isValue1NotEmptyOnly,
            string localName2,
            string value2,
            bool isValue2NotEmptyOnly,
            string localName3,
            string value3,
            bool isValue3NotEmptyOnly,
            bool ifAtLeastOneNotEmptyOnly)
        {
            // With the gate on, at least one non-empty value is needed; each element then follows
            // its own flag, so a flagged empty value is dropped while an unflagged one is written
            // as an empty element.
            if (ifAtLeastOneNotEmptyOnly)
            {
                if (!string.IsNullOrEmpty(value1) || !string.IsNullOrEmpty(value2) || !string.IsNullOrEmpty(value3))
                {
                    if (!isValue1NotEmptyOnly || !string.IsNullOrEmpty(value1))
                        WriteElementString(writer, localName1, value1, isValue1NotEmptyOnly);

                    if (!isValue2NotEmptyOnly || !string.IsNullOrEmpty(value2))
                        WriteElementString(writer, localName2, value2, isValue2NotEmptyOnly);

                    if (!isValue3NotEmptyOnly || !string.IsNullOrEmpty(value3))
                        WriteElementString(writer, localName3, value3, isValue3NotEmptyOnly);
                }
            }
        }
    }
}
