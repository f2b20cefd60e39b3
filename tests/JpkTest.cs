using System;
using System.Globalization;
using System.IO;
using System.Threading;
using JPK.Excel.Writers.Validators;
using JPK.Helpers;
using JPK.Models;
using OfficeOpenXml;
using Xunit;
using ExcelReaders = JPK.Excel.Readers;
using ExcelWriters = JPK.Excel.Writers;
using XmlReaders = JPK.Xml.Readers;
using XmlWriters = JPK.Xml.Writers;

namespace JPK.Tests
{
    /// <summary>
    /// Base of the tests: the program's culture (pl-PL, set by the start), a temp folder, and the
    /// two conversions joined as the windows join them.
    /// </summary>
    public abstract class JpkTest : IDisposable
    {
        protected const string Nip = "1111111111";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "jpk-tests-" + Guid.NewGuid());

        protected JpkTest()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pl-PL");
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        protected string TempFile(string name)
        {
            return Path.Combine(dir, name);
        }

        /// <summary>Stores the company data of the licensed NIP, as the company window does.</summary>
        protected static PodmiotModel SaveCompany(string kodKraju = "PL")
        {
            var podmiot = new PodmiotModel
            {
                NIP = Nip, PelnaNazwa = "Firma Testowa Sp. z o.o.", REGON = "123456789", Email = "biuro@firma.example",
                Ulica = "Polna", NrDomu = "1", NrLokalu = "2", Miejscowosc = "Warszawa", KodPocztowy = "00-001",
                Poczta = "Warszawa", Gmina = "Warszawa", Powiat = "Warszawa", Wojewodztwo = "mazowieckie", KodKraju = kodKraju,
                DomyslnyKodWaluty = "PLN", KodUrzedu = "1471", NazwaSystemu = "System"
            };
            new PodmiotList().SaveData(podmiot);
            return podmiot;
        }

        /// <summary>Creates a new template of the type for the licensed NIP and opens it.</summary>
        internal ExcelPackage NewTemplate(JpkType type, string name)
        {
            SaveCompany();
            string path = TempFile(name);
            new Templates.TemplateCreator().CreateNewFile(Nip, type, path, false);
            return new ExcelPackage(new FileInfo(path));
        }

        /// <summary>
        /// Creator's Excel → JPK: read the workbook, write the XML, validate it and save it to
        /// xmlPath when valid. Returns false where the window stops with an error.
        /// </summary>
        internal static bool ExcelToJpk(ExcelReaders.Reader reader, XmlWriters.Writer writer, Validator validator, string xmlPath)
        {
            if (!reader.Read())
                return false;
            writer.setModel(reader.getModel());
            writer.ExportToXml(true);
            if (!validator.IsValid(writer.GetXmlPath()))
                return false;
            writer.SaveXml(xmlPath);
            return true;
        }

        /// <summary>
        /// The Excel program's JPK → Excel: read the file in chunks, write each into the workbook
        /// and save it to xlsxPath. Returns the result of the additional tests.
        /// </summary>
        internal static string JpkToExcel(XmlReaders.Reader reader, ExcelWriters.Writer writer, string xlsxPath)
        {
            try
            {
                bool eof = false;
                while (!eof)
                    using (Model model = reader.Read(AppConfig.BufferSize))
                    {
                        writer.Write(model);
                        eof = model.LoadFinished;
                    }
                string output = writer.TestData();
                Assert.True(writer.SaveFileAs(xlsxPath));
                return output;
            }
            finally
            {
                writer.Dispose();
                reader.Dispose();
            }
        }

        protected static ExcelWorksheet Sheet(ExcelPackage package, string name)
        {
            return package.Workbook.Worksheets[name];
        }
    }
}
