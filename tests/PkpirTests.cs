/*
 * Tests the PKPIR conversion in both directions. FilledWorkbook builds a template workbook that
 * goes through the inherited ExcelToJpk with a reader, an XML writer and a validator. The test
 * then checks the XML, reads it back with the XML reader and checks the values the reader wrote
 * into the workbook. JpkFile writes a raw JPK document that the XML reader and Excel writer turn
 * into a workbook. The excelReader field carries the Excel reader from ExcelToJpk to the
 * round-trip comparison, so ExcelToJpk must run before getModel. The demo test only passes when
 * AppConfig.Client.IsDemo is true.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using JPK.Excel.Writers.Validators;
using JPK.Helpers;
using JPK.Models.PKPIR;
using OfficeOpenXml;
using Xunit;
using ExcelReaders = JPK.Excel.Readers;
using ExcelWriters = JPK.Excel.Writers;
using XmlReaders = JPK.Xml.Readers;
using XmlWriters = JPK.Xml.Writers;

namespace JPK.Tests
{
    public class PkpirTests : JpkTest
    {
        /// <summary>
        /// Namespace of the PKPIR variant 2 documents; JpkFile writes the same URI literally, and
        /// the Elements queries find nothing if the writer uses a different one.
        /// </summary>
        private static readonly XNamespace Ns = "http://jpk.mf.gov.pl/wzor/2016/10/26/10263/";

        /// <summary>
        /// A new template with dates, P_1..P_4, a blank and a filled stock-taking row and the given
        /// number of ledger rows (the first with the optional K_16/K_17 filled); change then edits
        /// the ledger sheet.
        /// </summary>
        private string FilledWorkbook(int rows, Action<ExcelWorksheet> change = null)
        {
            // Same file name as the one given to NewTemplate; the tests reopen this path after
            // package.Save, so it must be where the package is saved.
            string path = TempFile("pkpir.xlsx");
            using (var package = NewTemplate(JpkType.PKPIR2, "pkpir.xlsx"))
            {
                var naglowek = Sheet(package, "Nagłówek");
                // The start date is a DateTime cell and the end date a text cell, so both cell
                // forms go through the reader.
                naglowek.Cells["B12"].Value = new DateTime(2024, 1, 1);
                naglowek.Cells["B13"].Value = "2024-12-31";
                for (int i = 0; i < 4; i++)
                    naglowek.Cells[20 + i, 5].Value = 1000.0 * (i + 1);
                var spis = Sheet(package, "Spis");
                // Row 5 of the stock-taking sheet is left blank and row 6 filled, which is why the
                // XML gets an empty first PKPIRSpis and "2024-12-312500.75" as the second.
                spis.Cells["B6"].Value = new DateTime(2024, 12, 31);
                spis.Cells["C6"].Value = 2500.75;
                var wiersz = Sheet(package, "Wiersz");
                for (int i = 0; i < rows; i++)
                {
                    // Row 5+i gets K_2 = 2 January + i days, so three rows give 2, 3 and 4
                    // January.
                    wiersz.Cells[5 + i, 3].Value = new DateTime(2024, 1, 2 + i);
                    // Columns D..P hold K_3..K_15. K_7 is 100.5+i, and the nulls in J (K_9) and O
                    // (K_14) leave those sums to the reader: row 1 gets K_9 = 100.5+20 = 120.5 and
                    // K_14 = 30+5 = 35.
                    object[] values = { "FV/" + (i + 1), "Kontrahent", "Polna 1", "Sprzedaż", 100.5 + i, 20.0, null, 10.0, 1.0, 30.0, 5.0, null, 0.0 };
                    for (int c = 0; c < values.Length; c++)
                        wiersz.Cells[5 + i, 4 + c].Value = values[c];
                }
                // Only row 5 gets the optional K_16A/K_16B/K_17 in Q..S, so the second ledger row
                // ends at K_15 with 15 elements.
                wiersz.Cells["Q5"].Value = "Badania";
                wiersz.Cells["R5"].Value = 50.0;
                wiersz.Cells["S5"].Value = "Uwaga";
                // change runs after the defaults and overwrites them; with rows = 0, Q5:S5 stay
                // filled unless change clears them.
                change?.Invoke(wiersz);
                package.Save();
            }
            return path;
        }

        /// <summary>
        /// Builds a JPK_PKPIR variant 2 file with one ledger row per k7 value, copied verbatim into
        /// K_7 so that a non-numeric value breaks the schema. K_2 appends i+2 to "2024-01-0", which
        /// gives valid days only up to the eighth row. K_9 stays 120.00, and the control total
        /// stays 240.00 whatever K_7 holds.
        /// </summary>
        private string JpkFile(params string[] k7)
        {
            var rows = new StringBuilder();
            for (int i = 0; i < k7.Length; i++)
                rows.Append($"<PKPIRWiersz><K_1>{i + 1}</K_1><K_2>2024-01-0{i + 2}</K_2><K_3>FV/{i + 1}</K_3><K_4>Kontrahent</K_4><K_5>Polna 1</K_5><K_6>Sprzedaż</K_6>" +
                    $"<K_7>{k7[i]}</K_7><K_8>20.00</K_8><K_9>120.00</K_9><K_10>10.00</K_10><K_11>1.00</K_11><K_12>30.00</K_12><K_13>5.00</K_13><K_14>35.00</K_14><K_15>0.00</K_15>" +
                    "<K_16A>Badania</K_16A><K_16B>50.00</K_16B><K_17>Uwaga</K_17></PKPIRWiersz>");
            string path = TempFile("pkpir.xml");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<JPK xmlns=\"http://jpk.mf.gov.pl/wzor/2016/10/26/10263/\" xmlns:etd=\"http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/\">" +
                "<Naglowek><KodFormularza kodSystemowy=\"JPK_PKPIR (2)\" wersjaSchemy=\"1-0\">JPK_PKPIR</KodFormularza><WariantFormularza>2</WariantFormularza>" +
                "<CelZlozenia>1</CelZlozenia><DataWytworzeniaJPK>2025-01-10T10:00:00</DataWytworzeniaJPK><DataOd>2024-01-01</DataOd><DataDo>2024-12-31</DataDo>" +
                "<DomyslnyKodWaluty>PLN</DomyslnyKodWaluty><KodUrzedu>1471</KodUrzedu></Naglowek>" +
                "<Podmiot1><IdentyfikatorPodmiotu><etd:NIP>1111111111</etd:NIP><etd:PelnaNazwa>Firma</etd:PelnaNazwa></IdentyfikatorPodmiotu>" +
                "<AdresPodmiotu><etd:KodKraju>PL</etd:KodKraju><etd:Wojewodztwo>mazowieckie</etd:Wojewodztwo><etd:Powiat>Warszawa</etd:Powiat>" +
                "<etd:Gmina>Warszawa</etd:Gmina><etd:NrDomu>1</etd:NrDomu><etd:Miejscowosc>Warszawa</etd:Miejscowosc><etd:KodPocztowy>00-001</etd:KodPocztowy></AdresPodmiotu></Podmiot1>" +
                "<PKPIRInfo><P_1>1000.00</P_1><P_2>2000.00</P_2><P_3>3000.00</P_3><P_4>4000.00</P_4></PKPIRInfo>" +
                "<PKPIRSpis><P_5A>2024-12-31</P_5A><P_5B>2500.75</P_5B></PKPIRSpis>" +
                rows + $"<PKPIRCtrl><LiczbaWierszy>{k7.Length}</LiczbaWierszy><SumaPrzychodow>240.00</SumaPrzychodow></PKPIRCtrl></JPK>");
            return path;
        }

        /// <summary>
        /// Set by each ExcelToJpk call so a test can afterwards ask the reader for the model it
        /// built from the workbook.
        /// </summary>
        private ExcelReaders.PkpirReader excelReader;

        private bool ExcelToJpk(string xlsx, string xml)
        {
            excelReader = new ExcelReaders.PkpirReader(xlsx);
            // The reader, the XML writer and the validator all get the same workbook path, because
            // they write their row and sheet errors back into it.
            return ExcelToJpk(excelReader, new XmlWriters.PkpirWriter(xlsx), new PkpirValidator(xlsx), xml);
        }

        /// <summary>Every string property of the two objects but Error is equal (null and empty alike).</summary>
        private static void AssertSameValues(object expected, object actual)
        {
            // Compares only string-typed properties, so nested objects and lists are checked by
            // separate calls. Prefixing the name makes a failure show which property differs.
            // Concatenating a null gives the same text as an empty string, which is how null and
            // "" count as equal.
            foreach (var p in expected.GetType().GetProperties().Where(p => p.PropertyType == typeof(string) && p.Name != "Error"))
                Assert.Equal(p.Name + ":" + p.GetValue(expected), p.Name + ":" + p.GetValue(actual));
        }

        [Fact]
        public void NewTemplateHoldsHeaderAndCompanyData()
        {
            using (var package = NewTemplate(JpkType.PKPIR2, "nowy.xlsx"))
            {
                var naglowek = Sheet(package, "Nagłówek");
                // B5..B8 hold the form code, the system code, the schema version and the variant.
                Assert.Equal(new object[] { "JPK_PKPIR", "JPK_PKPIR (2)", "1-0", "2" }, new[] { "B5", "B6", "B7", "B8" }.Select(c => naglowek.Cells[c].Value));
                // checkIfSchemaIsValid takes the form code, the variant and then the version,
                // hence the order B5, B8, B7.
                Assert.True(Helper.checkIfSchemaIsValid((string)naglowek.Cells["B5"].Value, (string)naglowek.Cells["B8"].Value, (string)naglowek.Cells["B7"].Value));
                Assert.Equal(new object[] { "PLN", "1471", "Firma Testowa Sp. z o.o.", "1111111111", "123456789", "Warszawa", "PL" },
                    new[] { "B15", "B17", "E5", "E6", "E7", "E16", "E18" }.Select(c => naglowek.Cells[c].Value));
            }
        }

        [Fact]
        public void ExcelToJpkWritesValidFileThatReadsBackTheSame()
        {
            string xlsx = FilledWorkbook(2);
            string xml = TempFile("pkpir.xml");

            Assert.True(ExcelToJpk(xlsx, xml));

            var jpk = XDocument.Load(xml).Root;
            // An element's Value joins its children's text, so the blank stock-taking row gives ""
            // and the filled one gives the date followed by the amount.
            Assert.Equal(new[] { "", "2024-12-312500.75" }, jpk.Elements(Ns + "PKPIRSpis").Select(s => s.Value));
            var rows = jpk.Elements(Ns + "PKPIRWiersz").ToList();
            // K_9 appears as 120.50 although its cell was empty: 100.50 + 20.00 is derived on the
            // way. All amounts come out with two decimals.
            Assert.Equal(new[] { "1", "2024-01-02", "FV/1", "Kontrahent", "Polna 1", "Sprzedaż", "100.50", "20.00", "120.50", "10.00", "1.00", "30.00", "5.00", "35.00", "0.00", "Badania", "50.00", "Uwaga" },
                rows[0].Elements().Select(e => e.Value));
            Assert.Equal(15, rows[1].Elements().Count());
            // Two rows and a revenue total of 242.00, that is 120.50 from row 1 plus 121.50
            // (101.50+20.00) from row 2.
            Assert.Equal(new[] { "2", "242.00" }, jpk.Element(Ns + "PKPIRCtrl").Elements().Select(e => e.Value));

            // the XML reader gives back the model the Excel reader made
            var expected = (PkpirModel)excelReader.getModel();
            PkpirModel actual;
            using (var reader = new XmlReaders.PkpirReader(xml, true))
                actual = (PkpirModel)reader.Read(0);
            AssertSameValues(expected.Naglowek, actual.Naglowek);
            AssertSameValues(expected.Naglowek.KodFormularza, actual.Naglowek.KodFormularza);
            AssertSameValues(expected.Podmiot, actual.Podmiot);
            AssertSameValues(expected.PkpirInfo, actual.PkpirInfo);
            AssertSameValues(expected.PkpirCtrl, actual.PkpirCtrl);
            Assert.Equal(2, actual.PkpirSpis.Count);
            for (int i = 0; i < 2; i++)
                AssertSameValues(expected.PkpirSpis[i], actual.PkpirSpis[i]);
            Assert.Equal(2, actual.PkpirWiersz.Count);
            for (int i = 0; i < 2; i++)
                AssertSameValues(expected.PkpirWiersz[i], actual.PkpirWiersz[i]);
            Assert.Equal("4000.00", actual.PkpirInfo.P_4);

            // the reader wrote the row numbers, the derived sums and the totals into the workbook
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                var wiersz = Sheet(package, "Wiersz");
                // A2 holds the row count as text and B2 the total 242 as a number. B6 is the
                // second row's number, J6 its K_9 of 101.5+20 = 121.5 and O6 its K_14 of 30+5 =
                // 35.
                Assert.Equal(new object[] { "2", 242.0, 2.0, 121.5, 35.0 }, new[] { "A2", "B2", "B6", "J6", "O6" }.Select(c => wiersz.Cells[c].Value));
            }
        }

        [Fact]
        public void ExcelToJpkRefusesBadValuesAndMarksThemInWorkbook()
        {
            // a date that is not a date: the reader stops and marks the row
            string xlsx = FilledWorkbook(2, w => w.Cells["C6"].Value = "32.13.2024");
            // C6 is K_2 of the second ledger row; the first row stays valid.
            Assert.False(ExcelToJpk(xlsx, TempFile("a.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                // A row that passed the reader keeps a null error cell, while a row that failed
                // names the offending element.
                Assert.Null(Sheet(package, "Wiersz").Cells["A5"].Value);
                Assert.Contains("K_2", (string)Sheet(package, "Wiersz").Cells["A6"].Value);
            }

            // no ledger rows: the reader stops and says so on the validation sheet
            xlsx = FilledWorkbook(0, w => w.Cells["Q5:S5"].Clear());
            Assert.False(ExcelToJpk(xlsx, TempFile("b.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
                Assert.Contains("Wiersz", (string)Sheet(package, "Walidacja").Cells["B6"].Value);

            // a description longer than the schema allows: the validator stops and marks the row
            xlsx = FilledWorkbook(2, w => w.Cells["D6"].Value = new string('x', 241));
            Assert.False(ExcelToJpk(xlsx, TempFile("c.xml")));
            // No XML file is left when validation fails.
            Assert.False(File.Exists(TempFile("c.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                // After the validator ran, a valid row's error cell holds "" rather than null.
                Assert.Equal("", Sheet(package, "Wiersz").Cells["A5"].Value);
                Assert.Contains("K_3", (string)Sheet(package, "Wiersz").Cells["A6"].Value);
            }
        }

        [Fact]
        public void JpkToExcelWritesLedgerAndSchemaErrors()
        {
            string xlsx = TempFile("wynik.xlsx");

            // The second row's K_7 "abc" is not a decimal and only breaks the schema; the two rows
            // carry distinct document numbers.
            string output = JpkToExcel(new XmlReaders.PkpirReader(JpkFile("100.00", "abc"), true), new ExcelWriters.PkpirWriter(TempFile("t.xlsx")), xlsx);

            Assert.Null(output);
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                var naglowek = Sheet(package, "Nagłówek");
                // E13 is the postal code, and E20/E23 are P_1 and P_4 turned into numbers.
                Assert.Equal(new object[] { "JPK_PKPIR", "2", "1111111111", "00-001", 1000.0, 4000.0 }, new[] { "B5", "B8", "E6", "E13", "E20", "E23" }.Select(c => naglowek.Cells[c].Value));
                var spis = Sheet(package, "Spis");
                // Stock-taking data lands in row 5 with an empty error cell, the date as text and
                // the amount as a number.
                Assert.Equal(new object[] { null, "2024-12-31", 2500.75 }, Enumerable.Range(1, 3).Select(c => spis.Cells[5, c].Value));
                var wiersz = Sheet(package, "Wiersz");
                // Row 5 holds an empty error cell, then K_1 and K_2 as text, then the amounts as
                // numbers.
                Assert.Equal(new object[] { null, "1", "2024-01-02", "FV/1", "Kontrahent", "Polna 1", "Sprzedaż", 100.0, 20.0, 120.0, 10.0, 1.0, 30.0, 5.0, 35.0, 0.0, "Badania", 50.0, "Uwaga" },
                    Enumerable.Range(1, 19).Select(c => wiersz.Cells[5, c].Value));
                Assert.Contains("K_7", (string)wiersz.Cells["A6"].Value);
                // Here the row count in A2 is a number (from LiczbaWierszy) and B2 is the file's
                // 240.00, not a sum of the rows.
                Assert.Equal(new object[] { 2.0, 240.0 }, new[] { "A2", "B2" }.Select(c => wiersz.Cells[c].Value));
            }
        }

        [Fact]
        public void DemoKeepsOnlyTheFirstRowsAndNeverSplitsTheLoad()
        {
            // Holds only in a demo configuration; otherwise the test fails at this point.
            Assert.True(AppConfig.Client.IsDemo);

            string xml = TempFile("demo.xml");
            // Three rows go in, but only DemoCreatorLinesNo of them are written.
            Assert.True(ExcelToJpk(FilledWorkbook(3), xml));
            Assert.Equal(AppConfig.DemoCreatorLinesNo, XDocument.Load(xml).Root.Elements(Ns + "PKPIRWiersz").Count());

            // a buffer of one node still reads the whole file, capped, in one go
            using (var reader = new XmlReaders.PkpirReader(JpkFile("1", "2", "3", "4", "5", "6"), true))
            {
                // Even with 1 as the argument, one call returns a finished load capped at
                // DemoLinesNo rows, while the control count keeps the file's own value of 6.
                var model = (PkpirModel)reader.Read(1);
                Assert.True(model.LoadFinished);
                Assert.Equal(AppConfig.DemoLinesNo, model.PkpirWiersz.Count);
                Assert.Equal("6", model.PkpirCtrl.LiczbaWierszy);
            }
        }
    }
}
