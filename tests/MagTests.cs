using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using JPK.Excel.Writers.Validators;
using JPK.Helpers;
using JPK.Models.MAG;
using OfficeOpenXml;
using Xunit;
using ExcelReaders = JPK.Excel.Readers;
using ExcelWriters = JPK.Excel.Writers;
using XmlReaders = JPK.Xml.Readers;
using XmlWriters = JPK.Xml.Writers;

namespace JPK.Tests
{
    public class MagTests : JpkTest
    {
        private static readonly XNamespace Ns = "http://jpk.mf.gov.pl/wzor/2016/03/09/03093/";
        private static readonly string[] Kinds = { "PZ", "WZ", "RW", "MM" };

        /// <summary>
        /// A new MAG workbook with the given number of rows on each of the eight data sheets: row i
        /// of kind k is document "k/i" worth 10.50 × i; only the first row has the optional values.
        /// </summary>
        private string FilledWorkbook(int rows = 2, Action<ExcelPackage> change = null)
        {
            string path = TempFile("mag.xlsx");
            using (var package = NewTemplate(JpkType.MAG, "mag.xlsx"))
            {
                var naglowek = Sheet(package, "Nagłówek");
                naglowek.Cells["B12"].Value = new DateTime(2024, 1, 1);
                naglowek.Cells["B13"].Value = "2024-01-31";
                naglowek.Cells["E21"].Value = "M1";
                foreach (string k in Kinds)
                    for (int i = 0; i < rows; i++)
                    {
                        object data = new DateTime(2024, 1, 2 + i);
                        bool fa = k == "PZ" || k == "WZ";
                        object[] wartosc = { k + "/" + (i + 1), data, 10.5 * (i + 1), data, fa ? "Kontrahent" : "Hala", i > 0 ? null : fa ? "FV/1" : "Sklep", i == 0 && fa ? data : null };
                        object[] wiersz = { k + "/" + (i + 1), i == 0 ? "T1" : null, "Towar", 1.5, "szt", 7, 10.5 * (i + 1) };
                        for (int c = 0; c < 7; c++)
                        {
                            Sheet(package, k + " Wartość").Cells[5 + i, 2 + c].Value = wartosc[c];
                            Sheet(package, k + " Wiersz").Cells[5 + i, 2 + c].Value = wiersz[c];
                        }
                    }
                change?.Invoke(package);
                package.Save();
            }
            return path;
        }

        private bool ExcelToJpk(string xlsx, string xml, ExcelReaders.MagReader reader = null)
        {
            return ExcelToJpk(reader ?? new ExcelReaders.MagReader(xlsx), new XmlWriters.MagWriter(xlsx), new MagValidator(xlsx), xml);
        }

        /// <summary>Every text value of the model (errors left out), for comparing two models.</summary>
        private static string Dump(MagModel m)
        {
            var items = new object[] { m.Naglowek, m.Naglowek.KodFormularza, m.Podmiot, m.PzWartoscCtrl, m.WzWartoscCtrl, m.RwWartoscCtrl, m.MmWartoscCtrl }
                .Concat(new IEnumerable[] { m.PzWartosc, m.PzWiersz, m.WzWartosc, m.WzWiersz, m.RwWartosc, m.RwWiersz, m.MmWartosc, m.MmWiersz }.SelectMany(l => l.Cast<object>()));
            return m.Magazyn + string.Concat(items.Select(o => "\n" + string.Join(";", o.GetType().GetProperties()
                .Where(p => p.PropertyType == typeof(string) && p.Name != "Error").Select(p => p.Name + "=" + p.GetValue(o)))));
        }

        [Fact]
        public void NewTemplateHoldsHeaderCompanyDataAndSheets()
        {
            using (var package = NewTemplate(JpkType.MAG, "nowy.xlsx"))
            {
                Assert.Equal(new[] { "Nagłówek", "PZ Wartość", "PZ Wiersz", "WZ Wartość", "WZ Wiersz", "RW Wartość", "RW Wiersz", "MM Wartość", "MM Wiersz", "Walidacja" },
                    package.Workbook.Worksheets.Select(w => w.Name));
                var naglowek = Sheet(package, "Nagłówek");
                Assert.Equal(new object[] { "JPK_MAG", "JPK_MAG (1)", "1-0", "1" }, new[] { "B5", "B6", "B7", "B8" }.Select(c => naglowek.Cells[c].Value));
                Assert.True(Helper.checkIfSchemaIsValid("JPK_MAG", "1", "1-0"));
                Assert.Equal("1111111111", naglowek.Cells["E6"].Value);
                Assert.Equal("Firma Testowa Sp. z o.o.", naglowek.Cells["E5"].Value);
                Assert.Equal("PLN", naglowek.Cells["B15"].Value);
                Assert.Equal("1471", naglowek.Cells["B17"].Value);
                Assert.Equal("PL", naglowek.Cells["E18"].Value);
            }
        }

        [Fact]
        public void ExcelToJpkWritesAllKindsAndReadsBackTheSameModel()
        {
            string xlsx = FilledWorkbook();
            string xml = TempFile("mag.xml");
            var excelReader = new ExcelReaders.MagReader(xlsx);

            Assert.True(ExcelToJpk(xlsx, xml, excelReader));

            var jpk = XDocument.Load(xml).Root;
            Assert.Equal("M1", (string)jpk.Element(Ns + "Magazyn"));
            Assert.Equal(new[] { "PZ/1", "2024-01-02", "10.50", "2024-01-02", "Kontrahent", "FV/1", "2024-01-02" }, jpk.Element(Ns + "PZ").Element(Ns + "PZWartosc").Elements().Select(e => e.Value));
            Assert.Equal(new[] { "RW/1", "2024-01-02", "10.50", "2024-01-02", "Hala", "Sklep" }, jpk.Element(Ns + "RW").Element(Ns + "RWWartosc").Elements().Select(e => e.Value));
            foreach (string k in Kinds)
            {
                var section = jpk.Element(Ns + k);
                Assert.Equal(new[] { "10.50", "21.00" }, section.Elements(Ns + k + "Wartosc").Select(w => (string)w.Element(Ns + "Wartosc" + k)));
                Assert.Null(section.Elements(Ns + k + "Wartosc").Last().Element(Ns + (k == "PZ" || k == "WZ" ? "NumerFa" : "Dokad") + k));
                Assert.Equal(new[] { k + "/2", "Towar", "1.500000", "szt", "7.00", "21.00" }, section.Elements(Ns + k + "Wiersz").Last().Elements().Select(e => e.Value));
                Assert.Equal(new[] { "2", "31.50" }, section.Element(Ns + k + "Ctrl").Elements().Select(e => e.Value));
            }

            // the file read back gives the model the workbook gave
            using (var xmlReader = new XmlReaders.MagReader(xml, true))
                Assert.Equal(Dump((MagModel)excelReader.getModel()), Dump((MagModel)xmlReader.Read(0)));
        }

        [Fact]
        public void ExcelToJpkRefusesBadValuesAndMarksThemInWorkbook()
        {
            // an amount that is not a number and a missing warehouse: the reader stops
            string xlsx = FilledWorkbook(change: p =>
            {
                Sheet(p, "WZ Wartość").Cells["D6"].Value = "dziesięć";
                Sheet(p, "Nagłówek").Cells["E21"].Value = null;
            });
            Assert.False(ExcelToJpk(xlsx, TempFile("mag.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                Assert.Null(Sheet(package, "WZ Wartość").Cells["A5"].Value);
                Assert.Contains("Wartość", (string)Sheet(package, "WZ Wartość").Cells["A6"].Value);
                Assert.Contains("Magazyn", (string)Sheet(package, "Walidacja").Cells["B3"].Value);
            }

            // a name longer than the schema allows: the validator stops and marks the row
            xlsx = FilledWorkbook(change: p => Sheet(p, "MM Wiersz").Cells["D6"].Value = new string('x', 241));
            Assert.False(ExcelToJpk(xlsx, TempFile("mag2.xml")));
            Assert.False(File.Exists(TempFile("mag2.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                Assert.Equal("", Sheet(package, "MM Wiersz").Cells["A5"].Value);
                Assert.Contains("NazwaTowaruMM", (string)Sheet(package, "MM Wiersz").Cells["A6"].Value);
            }
        }

        [Fact]
        public void JpkToExcelWritesAllKindsAndSchemaErrors()
        {
            string xml = TempFile("mag.xml");
            Assert.True(ExcelToJpk(FilledWorkbook(), xml));
            var doc = XDocument.Load(xml);
            var wz = doc.Root.Element(Ns + "WZ");
            wz.Elements(Ns + "WZWiersz").Last().Element(Ns + "IloscWydanaWZ").Value = "abc";
            wz.Element(Ns + "WZCtrl").Element(Ns + "LiczbaWZ").Value = "x";
            doc.Save(xml);
            string xlsx = TempFile("wynik.xlsx");

            string output = JpkToExcel(new XmlReaders.MagReader(xml, true), new ExcelWriters.MagWriter(TempFile("t.xlsx")), xlsx);

            Assert.Null(output);
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                var naglowek = Sheet(package, "Nagłówek");
                Assert.Equal(new object[] { "JPK_MAG", "1111111111", "M1" }, new[] { "B5", "E6", "E21" }.Select(c => naglowek.Cells[c].Value));
                var pz = Sheet(package, "PZ Wartość");
                Assert.Equal(new object[] { null, "PZ/1", "2024-01-02", 10.5, "2024-01-02", "Kontrahent", "FV/1", "2024-01-02" }, Enumerable.Range(1, 8).Select(c => pz.Cells[5, c].Value));
                var mm = Sheet(package, "MM Wartość");
                Assert.Equal(new object[] { null, "MM/2", "2024-01-03", 21.0, "2024-01-03", "Hala", null }, Enumerable.Range(1, 7).Select(c => mm.Cells[6, c].Value));
                foreach (string k in Kinds)
                {
                    var wiersz = Sheet(package, k + " Wiersz");
                    Assert.Equal(new object[] { null, k + "/1", "T1", "Towar", 1.5, "szt", 7.0, 10.5 }, Enumerable.Range(1, 8).Select(c => wiersz.Cells[5, c].Value));
                    Assert.Equal(31.5, Sheet(package, k + " Wartość").Cells["D2"].Value);
                }
                Assert.Equal(2.0, pz.Cells["A2"].Value);
                Assert.Contains("IloscWydanaWZ", (string)Sheet(package, "WZ Wiersz").Cells["A6"].Value);
                Assert.Equal("x", Sheet(package, "WZ Wartość").Cells["A2"].Value);
                var walidacja = Sheet(package, "Walidacja");
                Assert.Contains("LiczbaWZ", (string)walidacja.Cells["B9"].Value);
                Assert.Null(walidacja.Cells["B6"].Value);
            }
        }

        [Fact]
        public void DemoCapsRowsAndReadsTheWholeFileAtOnce()
        {
            Assert.True(AppConfig.Client.IsDemo);

            // Excel → JPK keeps DemoCreatorLinesNo rows of every sheet
            string xml = TempFile("demo.xml");
            Assert.True(ExcelToJpk(FilledWorkbook(3), xml));
            var doc = XDocument.Load(xml);
            foreach (string k in Kinds)
            {
                var section = doc.Root.Element(Ns + k);
                Assert.Equal(AppConfig.DemoCreatorLinesNo, section.Elements(Ns + k + "Wartosc").Count());
                Assert.Equal(AppConfig.DemoCreatorLinesNo, section.Elements(Ns + k + "Wiersz").Count());
                Assert.Equal(AppConfig.DemoCreatorLinesNo.ToString(), (string)section.Element(Ns + k + "Ctrl").Element(Ns + "Liczba" + k));
            }

            // JPK → Excel keeps DemoLinesNo rows, and a small buffer does not split the file
            var pz = doc.Root.Element(Ns + "PZ");
            for (int i = 0; i < 4; i++)
            {
                pz.Element(Ns + "PZWartosc").AddAfterSelf(new XElement(pz.Element(Ns + "PZWartosc")));
                pz.Element(Ns + "PZWiersz").AddAfterSelf(new XElement(pz.Element(Ns + "PZWiersz")));
            }
            doc.Save(xml);
            using (var reader = new XmlReaders.MagReader(xml, true))
            {
                var model = (MagModel)reader.Read(1);
                Assert.True(model.LoadFinished);
                Assert.Equal(AppConfig.DemoLinesNo, model.PzWartosc.Count);
                Assert.Equal(AppConfig.DemoLinesNo, model.PzWiersz.Count);
                Assert.Equal(2, model.MmWiersz.Count);
                Assert.Equal("2", model.PzWartoscCtrl.LiczbaPZ);
            }
        }
    }
}
