using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using JPK.Helpers;

namespace JPK.Xml.Readers
{
    /// <summary>
    /// Base for JPK file readers: keeps one XmlReader open on the file, so that each Read(buffer)
    /// goes on where the previous one stopped. With validation on, every schema error or warning
    /// is appended to validationErrorMessage or validationWarningMessage instead of being thrown.
    /// </summary>
    public abstract class Reader : IDisposable
    {
        protected XmlReader reader;
        protected string validationErrorMessage = "";
        protected string validationWarningMessage = "";

        protected Reader(JpkProperties properties, string xmlPath, bool validate)
        {
            reader = Create(properties, xmlPath, validate, ValidationEventHandler);
        }

        public abstract Models.Model Read(int buffer);

        public void Dispose()
        {
            reader?.Close();
        }

        private void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            AddMessage(e, ref validationErrorMessage, ref validationWarningMessage);
        }

        /// <summary>
        /// Appends the schema error or warning, one message a line.
        /// </summary>
        internal static void AddMessage(ValidationEventArgs e, ref string errors, ref string warnings)
        {
            if (e.Severity == XmlSeverityType.Error)
                errors += (string.IsNullOrEmpty(errors) ? "" : "\n") + e.Message;
            else
                warnings += (string.IsNullOrEmpty(warnings) ? "" : "\n") + e.Message;
        }

        /// <summary>
        /// Opens xmlPath; with validate the reader checks it against the embedded schema of the
        /// form and the shared schemas of SchemaPath.
        /// </summary>
        internal static XmlReader Create(JpkProperties properties, string xmlPath, bool validate, ValidationEventHandler handler)
        {
            if (!validate)
                return XmlReader.Create(xmlPath);

            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema };
            var assembly = Assembly.GetExecutingAssembly();
            foreach (FieldInfo field in typeof(SchemaPath).GetFields(BindingFlags.Static | BindingFlags.NonPublic))
                using (Stream stream = assembly.GetManifestResourceStream((string)field.GetValue(null)))
                    if (stream != null)
                        settings.Schemas.Add(null, XmlReader.Create(stream));
            using (Stream stream = assembly.GetManifestResourceStream(properties.XmlSchema))
                settings.Schemas.Add(null, XmlReader.Create(stream));
            settings.ValidationEventHandler += handler;
            return XmlReader.Create(xmlPath, settings);
        }
    }
}
