/*
 * Tests the EWP path in both directions through the base class's ExcelToJpk and JpkToExcel
 * helpers. One direction fills a template, exports it, checks the written XML, reads it back with
 * the validating XML reader and compares the two models. The tests also check which error texts
 * land in column A of the Wiersz sheet and on the Walidacja sheet. FilledWorkbook builds input
 * workbooks, while JpkFile writes a small EWP document by hand for the import side. The tests
 * expect the demo client, so row caps and chunking follow its rules.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using JPK.Excel.Writers.Validators;
using JPK.Helpers;
using JPK.Models.EWP;
using OfficeOpenXml;
using Xunit;
using ExcelReaders = JPK.Excel.Readers;
using ExcelWriters = JPK.Excel.Writers;
using XmlReaders = JPK.Xml.Readers;
using XmlWriters = JPK.Xml.Writers;

namespace JPK.Tests
{
    public class EwpTests : JpkTest
    {
        /// <summary>
        /// Every element of an EWP file sits in this namespace, so LINQ lookups must qualify names
        /// with it.
        /// </summary>
        private static readonly XNamespace Ns = "http://jpk.mf.gov.pl/wzor/2016/03/09/03096/";

        /// <summary>A new template with DataOd/DataDo and one row per K_5 amount (K_6–K_9 = 1, K_11 = 0).</summary>
        private string FilledWorkbook(string dataOd, params object[] k5)
        {
            string path = TempFile("ewp.xlsx");
            using (var package = NewTemplate(JpkType.EWP, "ewp.xlsx"))
            {
                var naglowek = Sheet(package, "Nagłówek");
                // A null dataOd leaves B12 empty, and the refusal test relies on exactly that.
                naglowek.Cells["B12"].Value = dataOd;
                naglowek.Cells["B13"].Value = new DateTime(2024, 1, 31);
                var wiersz = Sheet(package, "Wiersz");
                // Data rows start at sheet row 5. Column B (K_1) and column K (K_10) are left
                // blank for the Excel reader to fill. With k5 amounts of 10.5 and 2.0, it writes
                // K_10 values of 14.5 and 6.0, that is K_5 plus the four ones.
                for (int i = 0; i < k5.Length; i++)
                {
                    wiersz.Cells[5 + i, 3].Value = new DateTime(2024, 1, 2 + i);
                    wiersz.Cells[5 + i, 4].Value = "2024-01-0" + (2 + i);
                    wiersz.Cells[5 + i, 5].Value = "FV/" + (i + 1);
                    // The value is stored unconverted, so a string such as "dziesięć" reaches the
                    // reader as text.
                    wiersz.Cells[5 + i, 6].Value = k5[i];
                    for (int c = 7; c <= 10; c++)
                        wiersz.Cells[5 + i, c].Value = 1.0;
                    wiersz.Cells[5 + i, 12].Value = 0.0;
                }
                // Only the first row gets column M (K_12), so the exported first row has twelve
                // children and the second has eleven.
                if (k5.Length > 0)
                    wiersz.Cells["M5"].Value = new DateTime(2024, 2, 1);
                package.Save();
            }
            return path;
        }

        private bool ExcelToJpk(string xlsx, string xml, ExcelReaders.EwpReader reader = null)
        {
            // Passing in an existing reader lets the caller inspect that reader's model after the
            // export.
            return ExcelToJpk(reader ?? new ExcelReaders.EwpReader(xlsx), new XmlWriters.EwpWriter(xlsx), new EwpValidator(xlsx), xml);
        }

        private string JpkFile(params string[] k5)
        {
            var rows = new StringBuilder();
            // The day is built by appending i + 2 to a fixed prefix, so the text stays a
            // single-digit day only for up to eight rows.
            for (int i = 0; i < k5.Length; i++)
                rows.Append($"<EWPWiersz typ=\"G\"><K_1>{i + 1}</K_1><K_2>2024-01-0{i + 2}</K_2><K_3>2024-01-0{i + 2}</K_3><K_4>FV/{i + 1}</K_4>" +
                    $"<K_5>{k5[i]}</K_5><K_6>1.00</K_6><K_7>2.00</K_7><K_8>3.00</K_8><K_9>4.00</K_9><K_10>10.00</K_10><K_11>0.50</K_11></EWPWiersz>");
            string path = TempFile("ewp.xml");
            // LiczbaWierszy follows the number of rows, but SumaPrzychodow is fixed at 20.00. K_5
            // values are inserted raw, so a non-number fails the schema check.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<JPK xmlns=\"http://jpk.mf.gov.pl/wzor/2016/03/09/03096/\" xmlns:etd=\"http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/\">" +
                "<Naglowek><KodFormularza kodSystemowy=\"JPK_EWP (1)\" wersjaSchemy=\"1-0\">JPK_EWP</KodFormularza><WariantFormularza>1</WariantFormularza>" +
                "<CelZlozenia>1</CelZlozenia><DataWytworzeniaJPK>2024-02-01T10:00:00</DataWytworzeniaJPK><DataOd>2024-01-01</DataOd><DataDo>2024-01-31</DataDo>" +
                "<DomyslnyKodWaluty>PLN</DomyslnyKodWaluty><KodUrzedu>1471</KodUrzedu></Naglowek>" +
                "<Podmiot1><IdentyfikatorPodmiotu><etd:NIP>1111111111</etd:NIP><etd:PelnaNazwa>Firma</etd:PelnaNazwa></IdentyfikatorPodmiotu>" +
                "<AdresPodmiotu><etd:KodKraju>PL</etd:KodKraju><etd:Wojewodztwo>mazowieckie</etd:Wojewodztwo><etd:Powiat>Warszawa</etd:Powiat>" +
                "<etd:Gmina>Warszawa</etd:Gmina><etd:NrDomu>1</etd:NrDomu><etd:Miejscowosc>Warszawa</etd:Miejscowosc><etd:KodPocztowy>00-001</etd:KodPocztowy>" +
                "<etd:Poczta>Warszawa</etd:Poczta></AdresPodmiotu></Podmiot1>" +
                rows + $"<EWPCtrl><LiczbaWierszy>{k5.Length}</LiczbaWierszy><SumaPrzychodow>20.00</SumaPrzychodow></EWPCtrl></JPK>");
            return path;
        }

        [Fact]
        public void NewTemplateHoldsHeaderAndCompanyData()
        {
            using (var package = NewTemplate(JpkType.EWP, "nowy.xlsx"))
            {
                var naglowek = Sheet(package, "Nagłówek");
                // B5 to B8 hold the form code, the system code, the schema version and the
                // variant, and checkIfSchemaIsValid accepts this exact triple.
                Assert.Equal(new object[] { "JPK_EWP", "JPK_EWP (1)", "1-0", "1" }, new[] { "B5", "B6", "B7", "B8" }.Select(c => naglowek.Cells[c].Value));
                Assert.True(Helper.checkIfSchemaIsValid("JPK_EWP", "1", "1-0"));
                Assert.Equal(new object[] { "PLN", "1471", "Firma Testowa Sp. z o.o.", "1111111111", "Warszawa", "PL" },
                    new[] { "B15", "B17", "E5", "E6", "E14", "E18" }.Select(c => naglowek.Cells[c].Value));
            }
        }

        /// <summary>Also the XML writer's test: the XML reader gets back the Excel reader's model.</summary>
        [Fact]
        public void ExcelToJpkWritesValidFileThatReadsBackToTheSameModel()
        {
            string xlsx = FilledWorkbook("2024-01-01", 10.5, 2.0);
            string xml = TempFile("ewp.xml");
            var excelReader = new ExcelReaders.EwpReader(xlsx);

            Assert.True(ExcelToJpk(xlsx, xml, excelReader));

            var jpk = XDocument.Load(xml).Root;
            var rows = jpk.Elements(Ns + "EWPWiersz").ToList();
            // K_10 is derived by the export: 10.50 + 1 + 1 + 1 + 1 = 14.50 for row 1 and 2.00 + 4
            // = 6.00 for row 2. EWPCtrl then holds 2 rows and 14.50 + 6.00 = 20.50.
            Assert.Equal(new[] { "1", "2024-01-02", "2024-01-02", "FV/1", "10.50", "1.00", "1.00", "1.00", "1.00", "14.50", "0.00", "2024-02-01" },
                rows[0].Elements().Select(e => e.Value));
            Assert.Equal(new[] { "2", "2024-01-03", "2024-01-03", "FV/2", "2.00", "1.00", "1.00", "1.00", "1.00", "6.00", "0.00" },
                rows[1].Elements().Select(e => e.Value));
            Assert.Equal(new[] { "2", "20.50" }, jpk.Element(Ns + "EWPCtrl").Elements().Select(e => e.Value));

            var sent = (EwpModel)excelReader.getModel();
            EwpModel read;
            using (var xmlReader = new XmlReaders.EwpReader(xml, true))
                read = (EwpModel)xmlReader.Read(0);
            // An absent K_12 is compared as an empty string on both sides, whichever reader leaves
            // it null.
            Func<EwpWiersz, string[]> k = w => new[] { w.K_1, w.K_2, w.K_3, w.K_4, w.K_5, w.K_6, w.K_7, w.K_8, w.K_9, w.K_10, w.K_11, w.K_12 ?? "" };
            Assert.Equal(sent.EwpWiersz.Select(k), read.EwpWiersz.Select(k));
            // An empty Error on every row means the validating reader raised no schema message for
            // that row.
            Assert.All(read.EwpWiersz, w => Assert.Equal("", w.Error));
            Assert.Equal(new[] { sent.EwpCtrl.LiczbaWierszy, sent.EwpCtrl.SumaPrzychodow }, new[] { read.EwpCtrl.LiczbaWierszy, read.EwpCtrl.SumaPrzychodow });
            Func<Models.Model, string[]> h = m => new[] { m.Naglowek.KodFormularza.Value, m.Naglowek.KodFormularza.KodSystemowy, m.Naglowek.DataWytworzeniaJPK,
                m.Naglowek.DataOd, m.Naglowek.DataDo, m.Naglowek.KodUrzedu, m.Podmiot.NIP, m.Podmiot.REGON, m.Podmiot.Ulica, m.Podmiot.NrLokalu, m.Podmiot.Poczta };
            Assert.Equal(h(sent), h(read));

            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                var wiersz = Sheet(package, "Wiersz");
                // After a successful export, the workbook holds what the reader derived: A is
                // empty for clean rows, B holds K_1 as numbers and K holds the K_10 sums. A2 and
                // B2 hold the count as text and the sum as a number.
                Assert.Equal(new object[] { "", 1.0, 14.5, "", 2.0, 6.0 }, new[] { "A5", "B5", "K5", "A6", "B6", "K6" }.Select(c => wiersz.Cells[c].Value));
                Assert.Equal(new object[] { "2", 20.5 }, new[] { "A2", "B2" }.Select(c => wiersz.Cells[c].Value));
                Assert.Equal(sent.Naglowek.DataWytworzeniaJPK, Sheet(package, "Nagłówek").Cells["B4"].Value);
            }
        }

        [Fact]
        public void ExcelToJpkRefusesBadValuesAndMarksThemInWorkbook()
        {
            // an amount that is not a number: the reader stops and marks the row
            string xlsx = FilledWorkbook("2024-01-01", 10.0, "dziesięć");
            // The reader stops at the bad row and writes nothing into the row above it, so A5
            // stays null while A6 names K_5.
            Assert.False(ExcelToJpk(xlsx, TempFile("ewp.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                Assert.Null(Sheet(package, "Wiersz").Cells["A5"].Value);
                Assert.Contains("K_5", (string)Sheet(package, "Wiersz").Cells["A6"].Value);
            }

            // a document number longer than the schema allows: the validator stops and marks the row
            xlsx = FilledWorkbook("2024-01-01", 10.0, 20.0);
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                Sheet(package, "Wiersz").Cells["E6"].Value = new string('x', 241);
                package.Save();
            }
            // This time the Excel reader accepts the rows and only the schema check fails. The
            // target XML is not created when validation fails.
            Assert.False(ExcelToJpk(xlsx, TempFile("ewp2.xml")));
            Assert.False(File.Exists(TempFile("ewp2.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                // The validator writes an empty string for a clean row, whereas the reader in the
                // case above left A5 null.
                Assert.Equal("", Sheet(package, "Wiersz").Cells["A5"].Value);
                Assert.Contains("K_4", (string)Sheet(package, "Wiersz").Cells["A6"].Value);
            }
        }

        [Fact]
        public void WorkbookWithoutRowsOrRequiredHeaderIsRefused()
        {
            // A single null argument binds to dataOd and leaves k5 empty, so there is neither
            // DataOd nor any row. Both problems are reported on Walidacja, in B2 and B5.
            string xlsx = FilledWorkbook(null);
            Assert.False(ExcelToJpk(xlsx, TempFile("ewp.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                var walidacja = Sheet(package, "Walidacja");
                Assert.Contains("Data Od", (string)walidacja.Cells["B2"].Value);
                Assert.Equal("Wymagany jest przynajmniej jeden wpis w arkuszu: Wiersz.\n", walidacja.Cells["B5"].Value);
            }
        }

        [Fact]
        public void JpkToExcelWritesRowsAndSchemaErrors()
        {
            string xlsx = TempFile("wynik.xlsx");

            // "abc" as K_5 breaks the schema, and the reader validates because its flag is true.
            string output = JpkToExcel(new XmlReaders.EwpReader(JpkFile("10.00", "abc"), true), new ExcelWriters.EwpWriter(TempFile("t.xlsx")), xlsx);

            // The import still returns null. The schema error of one row is written into A6, not
            // returned.
            Assert.Null(output);
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                var naglowek = Sheet(package, "Nagłówek");
                Assert.Equal(new object[] { "2024-02-01T10:00:00", "JPK_EWP", "JPK_EWP (1)", "2024-01-01", "1471", "1111111111", "Firma", "Warszawa" },
                    new[] { "B4", "B5", "B6", "B12", "B17", "E6", "E5", "E14" }.Select(c => naglowek.Cells[c].Value));
                var wiersz = Sheet(package, "Wiersz");
                // Values read from XML keep K_1 and the dates as text and turn the amounts into
                // doubles. An absent K_12 becomes "".
                Assert.Equal(new object[] { null, "1", "2024-01-02", "2024-01-02", "FV/1", 10.0, 1.0, 2.0, 3.0, 4.0, 10.0, 0.5, "" },
                    Enumerable.Range(1, 13).Select(c => wiersz.Cells[5, c].Value));
                Assert.Contains("K_5", (string)wiersz.Cells["A6"].Value);
                Assert.Null(wiersz.Cells["B7"].Value);
                // Here the count lands as the number 2.0, whereas the export test finds the text
                // "2" in A2.
                Assert.Equal(new object[] { 2.0, 20.0 }, new[] { "A2", "B2" }.Select(c => wiersz.Cells[c].Value));
                Assert.Null(Sheet(package, "Walidacja").Cells["B5"].Value);
            }
        }

        [Fact]
        public void DemoKeepsOnlyTheFirstRows()
        {
            // The remaining checks hold only for the demo client, so this assertion guards them.
            Assert.True(AppConfig.Client.IsDemo);

            string xml = TempFile("demo.xml");
            Assert.True(ExcelToJpk(FilledWorkbook("2024-01-01", 1.0, 2.0, 3.0), xml));
            // On the export side the demo cap is AppConfig.DemoCreatorLinesNo rows, even though
            // three rows were filled.
            Assert.Equal(AppConfig.DemoCreatorLinesNo, XDocument.Load(xml).Root.Elements(Ns + "EWPWiersz").Count());

            using (var reader = new XmlReaders.EwpReader(JpkFile("1", "2", "3", "4", "5", "6"), true))
            {
                var model = (EwpModel)reader.Read(0);
                // The XML reader keeps the first five of six rows, but LiczbaWierszy stays 6 as
                // written in the file, not the number of rows kept.
                Assert.Equal(new[] { "1", "2", "3", "4", "5" }, model.EwpWiersz.Select(w => w.K_1));
                Assert.Equal("6", model.EwpCtrl.LiczbaWierszy);
            }
        }

        /// <summary>
        /// The demo client reads the whole file in one chunk whatever the buffer; the Excel writer
        /// appends each further chunk below the rows already written.
        /// </summary>
        [Fact]
        public void ChunksAreAppendedBelowEarlierRows()
        {
            var writer = new ExcelWriters.EwpWriter(TempFile("t.xlsx"));
            using (var reader = new XmlReaders.EwpReader(JpkFile("1.00", "2.00", "3.00"), true))
            {
                // A buffer of 1 still returns all three rows and sets LoadFinished in one call.
                var first = (EwpModel)reader.Read(1);
                Assert.True(first.LoadFinished);
                Assert.Equal(3, first.EwpWiersz.Count);
                writer.Write(first);
            }
            // A hand-built second chunk stands in for the next Read result.
            var next = new EwpModel { LoadFinished = true };
            next.EwpWiersz.Add(new EwpWiersz { K_1 = "4", K_2 = "2024-01-09", K_3 = "2024-01-09", K_4 = "FV/4", K_5 = "4.00", K_6 = "0", K_7 = "0", K_8 = "0", K_9 = "0", K_10 = "4.00", K_11 = "0" });
            writer.Write(next);
            string xlsx = TempFile("wynik.xlsx");
            Assert.True(writer.SaveFileAs(xlsx));

            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                var wiersz = Sheet(package, "Wiersz");
                // Rows 5 to 8 hold K_1 values 1 to 4 and row 9 is empty: the second Write
                // continued right below the first chunk's last row.
                Assert.Equal(new object[] { "1", "2", "3", "4", null }, Enumerable.Range(5, 5).Select(r => wiersz.Cells[r, 2].Value));
                Assert.Equal(new object[] { 1.0, 2.0, 3.0, 4.0 }, Enumerable.Range(5, 4).Select(r => wiersz.Cells[r, 6].Value));
            }
        }
    }
}
