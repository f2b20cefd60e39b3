/*
 * Creates an indented XmlWriter for the given path at construction and writes the XML declaration
 * at once, keeping the writer and path in private fields.
 */
using System;
using System.Xml;

namespace JPK.Xml.Writers
{
    class XmlWriterHelper
    {
        private XmlWriter writer;
        private String path;

        internal XmlWriterHelper(string path)
        {
            var settings = new XmlWriterSettings();
            settings.Indent = true;

            this.writer = XmlWriter.Create(path, settings);
            this.path = path;
            writer.WriteStartDocument();
        }
    }
}
