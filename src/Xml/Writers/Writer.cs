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

        public Writer()
        {
            // Each writer instance gets a unique file in the temp folder, so instances do not
            // overwrite each other's output.
            xmlTempPath = Path.GetTempPath() + Guid.NewGuid().ToString() + ".xml";
            errorMessage = "";
            settings = new XmlWriterSettings();
        }

        /// <summary>
        /// validateXml is not read here; the method returns true or rethrows the exception raised
        /// in Write.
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

        protected abstract void Write();

        public string GetXmlPath()
        { return xmlTempPath; }

        /// <summary>
        /// Overwrites filePath if it already exists; any failure is wrapped with its cause kept as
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
        /// Skips only null; a null ns writes the element without a namespace, so it takes the
        /// default one in scope.
        /// </summary>
        internal void XmlForest(XmlWriter writer, string name, string value, string ns = null)
        {
            if (value != null)
                writer.WriteElementString(name, ns, value);
        }

        internal abstract void setModel(Model model);
    }

    internal static class XmlWriterExtensions
    {
        public static void WriteElementString(this XmlWriter writer, string localName, string value, bool ifNotEmptyOnly)
        {
            // With the flag false the element is always written; with it true, null and empty
            // values are skipped.
            if (ifNotEmptyOnly && !string.IsNullOrEmpty(value) || !ifNotEmptyOnly)
                writer.WriteElementString(localName, value);
        }

        public static void WriteElementString(
            this XmlWriter writer,
            string localName1,
            string value1,
            string localName2,
            string value2,
            bool ifAtLeastOneNotEmptyOnly)
        {
            // Example: ("K_15", "", "K_16", "5", true) writes both <K_15/> and <K_16>5</K_16>.
            if (ifAtLeastOneNotEmptyOnly && (!string.IsNullOrEmpty(value1) || !string.IsNullOrEmpty(value2)) || !ifAtLeastOneNotEmptyOnly)
            {
                writer.WriteElementString(localName1, value1);
                writer.WriteElementString(localName2, value2);
            }
        }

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

        public static void WriteElementString(
            this XmlWriter writer,
            string localName1,
            string value1,
            bool isValue1NotEmptyOnly,
            string localName2,
            string value2,
            bool isValue2NotEmptyOnly)
        {
            // The outer either-non-empty test always applies; each flag then decides separately
            // whether an empty value is still written.
            if (!string.IsNullOrEmpty(value1) || !string.IsNullOrEmpty(value2))
            {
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
            // When ifAtLeastOneNotEmptyOnly is false, nothing is written at all.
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
