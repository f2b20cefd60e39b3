using System.IO;
using System.Xml;
using System.Xml.Schema;
using JPK.Helpers;
using OfficeOpenXml;

namespace JPK.Excel.Writers.Validators
{
    /// <summary>
    /// Base for the validators: checks a written JPK file against its schema and lets the
    /// subclass write the errors of each section and row back into the workbook.
    /// </summary>
    public abstract class Validator : ExcelHelper
    {
        protected XmlReader reader;
        protected string validationErrorMessage = "";
        protected string validationWarningMessage = "";
        private readonly JpkProperties properties;
        private readonly string xlsxPath;

        protected Validator(JpkProperties properties, string xlsxPath)
        {
            this.properties = properties;
            this.xlsxPath = xlsxPath;
        }

        /// <summary>
        /// Returns true when the file is valid.
        /// </summary>
        protected abstract bool ValidateXml();

        /// <summary>
        /// Validates xmlPath and saves the workbook with the error texts; true when valid.
        /// </summary>
        public bool IsValid(string xmlPath)
        {
            excelPackage = new ExcelPackage(new FileInfo(xlsxPath));
            excelWorkBook = excelPackage.Workbook;
            try
            {
                reader = Xml.Readers.Reader.Create(properties, xmlPath, true, ValidationEventHandler);
                bool valid = ValidateXml();
                excelPackage.Save();
                return valid;
            }
            finally
            {
                reader?.Close();
                excelPackage.Dispose();
            }
        }

        private void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            Xml.Readers.Reader.AddMessage(e, ref validationErrorMessage, ref validationWarningMessage);
        }
    }
}
