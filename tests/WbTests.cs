/*
 * Tests the JPK_WB bank statement conversion in both directions, from workbook to JPK XML and from
 * JPK XML to workbook, using helpers inherited from JpkTest. Two private builders create the
 * inputs: one fills a WB Excel template, and the other writes a minimal JPK_WB document whose
 * amounts are inserted as given. Each test passes these inputs through the Excel or XML reader,
 * the writer and the validator, then checks the output XML elements or workbook cells. The tests
 * also cover refusal of bad values with error marking, the demo row limits and reading in chunks.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using JPK.Excel.Writers.Validators;
using JPK.Helpers;
using JPK.Models.WB;
using OfficeOpenXml;
using Xunit;
using ExcelReaders = JPK.Excel.Readers;
using ExcelWriters = JPK.Excel.Writers;
using XmlReaders = JPK.Xml.Readers;
using XmlWriters = JPK.Xml.Writers;

namespace JPK.Tests
{
    public class WbTests : JpkTest
    {
        /// <summary>
        /// Matches the default xmlns written by JpkFile; every element lookup on produced or parsed
        /// JPK documents must carry it, or Element returns null.
        /// </summary>
        private static readonly XNamespace Ns = "http://jpk.mf.gov.pl/wzor/2016/03/09/03092/";

        /// <summary>
        /// Row i of the statement goes to sheet row 5+i: the date in column C, the counterparty in
        /// D, the description in E and the amount in F. The opening balance in D2 is fixed at 100,
        /// so a test passing 10 and 20 should see balances of 110 and 130. Amounts are typed object
        /// so that tests can mix numbers with text, such as "50,5" or a word.
        /// </summary>
        private string FilledWorkbook(string rachunek, params object[] kwoty)
        {
            string path = TempFile("wb.xlsx");
            using (var package = NewTemplate(JpkType.WB, "wb.xlsx"))
            {
                var naglowek = Sheet(package, "Nagłówek");
                // The period start is stored as a DateTime and the end as text, so the reader is
                // exercised on both cell kinds.
                naglowek.Cells["B12"].Value = new DateTime(2024, 1, 1);
                naglowek.Cells["B13"].Value = "2024-01-31";
                naglowek.Cells["E21"].Value = rachunek;
                var wyciag = Sheet(package, "Wyciag");
                wyciag.Cells["D2"].Value = 100.0;
                for (int i = 0; i < kwoty.Length; i++)
                {
                    // The day is 2+i in January, so more than 30 amounts would make the DateTime
                    // constructor throw.
                    wyciag.Cells[5 + i, 3].Value = new DateTime(2024, 1, 2 + i);
                    wyciag.Cells[5 + i, 4].Value = "Kontrahent " + (i + 1);
                    wyciag.Cells[5 + i, 5].Value = "Operacja " + (i + 1);
                    wyciag.Cells[5 + i, 6].Value = kwoty[i];
                }
                package.Save();
            }
            return path;
        }

        private bool ExcelToJpk(string xlsx, string xml)
        {
            // The reader, writer and validator all receive the same workbook path, which is also
            // where row errors and Walidacja messages are written back.
            return ExcelToJpk(new ExcelReaders.WbReader(xlsx), new XmlWriters.WbWriter(xlsx), new WbValidator(xlsx), xml);
        }

        /// <summary>
        /// Each amount string goes verbatim into KwotaOperacji, so a value like "abc" yields a row
        /// the schema rejects. LiczbaWierszy follows the number of amounts, while SaldoKoncowe
        /// 150.00, SumaUznan 50.00 and every SaldoOperacji 0.00 stay fixed whatever the amounts
        /// are.
        /// </summary>
        private string JpkFile(params string[] kwoty)
        {
            var rows = new StringBuilder();
            for (int i = 0; i < kwoty.Length; i++)
                rows.Append($"<WyciagWiersz typ=\"G\"><NumerWiersza>{i + 1}</NumerWiersza><DataOperacji>2024-01-0{i + 2}</DataOperacji>" +
                    $"<NazwaPodmiotu>Kontrahent</NazwaPodmiotu><OpisOperacji>Przelew</OpisOperacji><KwotaOperacji>{kwoty[i]}</KwotaOperacji><SaldoOperacji>0.00</SaldoOperacji></WyciagWiersz>");
            string path = TempFile("wb.xml");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                "<JPK xmlns=\"http://jpk.mf.gov.pl/wzor/2016/03/09/03092/\" xmlns:etd=\"http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/\">" +
                "<Naglowek><KodFormularza kodSystemowy=\"JPK_WB (1)\" wersjaSchemy=\"1-0\">JPK_WB</KodFormularza><WariantFormularza>1</WariantFormularza>" +
                "<CelZlozenia>1</CelZlozenia><DataWytworzeniaJPK>2024-02-01T10:00:00</DataWytworzeniaJPK><DataOd>2024-01-01</DataOd><DataDo>2024-01-31</DataDo>" +
                "<DomyslnyKodWaluty>PLN</DomyslnyKodWaluty><KodUrzedu>1471</KodUrzedu></Naglowek>" +
                "<Podmiot1><IdentyfikatorPodmiotu><etd:NIP>1111111111</etd:NIP><etd:PelnaNazwa>Firma</etd:PelnaNazwa></IdentyfikatorPodmiotu>" +
                "<AdresPodmiotu><etd:KodKraju>PL</etd:KodKraju><etd:Wojewodztwo>mazowieckie</etd:Wojewodztwo><etd:Powiat>Warszawa</etd:Powiat>" +
                "<etd:Gmina>Warszawa</etd:Gmina><etd:NrDomu>1</etd:NrDomu><etd:Miejscowosc>Warszawa</etd:Miejscowosc><etd:KodPocztowy>00-001</etd:KodPocztowy></AdresPodmiotu></Podmiot1>" +
                "<NumerRachunku>PL61109010140000071219812874</NumerRachunku><Salda><SaldoPoczatkowe>100.00</SaldoPoczatkowe><SaldoKoncowe>150.00</SaldoKoncowe></Salda>" +
                rows + $"<WyciagCtrl><LiczbaWierszy>{kwoty.Length}</LiczbaWierszy><SumaObciazen>0.00</SumaObciazen><SumaUznan>50.00</SumaUznan></WyciagCtrl></JPK>");
            return path;
        }

        [Fact]
        public void NewTemplateHoldsHeaderAndCompanyData()
        {
            using (var package = NewTemplate(JpkType.WB, "nowy.xlsx"))
            {
                var naglowek = Sheet(package, "Nagłówek");
                // B5 to B8 hold the form code, system code, schema version and variant in that
                // order; the next line checks that this triple is one the helper accepts.
                Assert.Equal(new object[] { "JPK_WB", "JPK_WB (1)", "1-0", "1" }, new[] { "B5", "B6", "B7", "B8" }.Select(c => naglowek.Cells[c].Value));
                Assert.True(Helper.checkIfSchemaIsValid("JPK_WB", "1", "1-0"));
                Assert.Equal("1111111111", naglowek.Cells["E6"].Value);
                Assert.Equal("Firma Testowa Sp. z o.o.", naglowek.Cells["E5"].Value);
                Assert.Equal("1471", naglowek.Cells["B17"].Value);
                Assert.Equal("PL", naglowek.Cells["E18"].Value);
            }
        }

        [Theory]
        [InlineData("pl-PL")]
        [InlineData("en-GB")] // the culture that SetLanguage sets for English
        public void ExcelToJpkWritesValidFile(string culture)
        {
            // Sets the thread culture, which stays changed for later code on this thread, so that
            // the text "50,5" and the numeric output are checked under both cultures.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
            string xlsx = FilledWorkbook("PL61109010140000071219812874", "50,5", -20.25); // the first as text with a decimal comma
            string xml = TempFile("wb.xml");

            Assert.True(ExcelToJpk(xlsx, xml));

            var jpk = XDocument.Load(xml).Root;
            Assert.Equal("PL61109010140000071219812874", (string)jpk.Element(Ns + "NumerRachunku"));
            // With an opening balance of 100, the running balances are 100+50.50=150.50 and
            // 150.50−20.25=130.25, and the closing balance equals the last of these.
            Assert.Equal(new[] { "50.50", "-20.25" }, jpk.Elements(Ns + "WyciagWiersz").Select(w => (string)w.Element(Ns + "KwotaOperacji")));
            Assert.Equal(new[] { "150.50", "130.25" }, jpk.Elements(Ns + "WyciagWiersz").Select(w => (string)w.Element(Ns + "SaldoOperacji")));
            Assert.Equal("130.25", (string)jpk.Element(Ns + "Salda").Element(Ns + "SaldoKoncowe"));
            var ctrl = jpk.Element(Ns + "WyciagCtrl");
            // The control children in order are LiczbaWierszy, SumaObciazen and SumaUznan: 2 rows,
            // debits 20.25 taken from the negative amount, and credits 50.50.
            Assert.Equal(new[] { "2", "20.25", "50.50" }, ctrl.Elements().Select(e => e.Value));
        }

        [Fact]
        public void ExcelToJpkRefusesBadValuesAndMarksThemInWorkbook()
        {
            // an amount that is not a number: the reader stops and marks the row
            string xlsx = FilledWorkbook("PL61109010140000071219812874", 10.0, "dziesięć");
            Assert.False(ExcelToJpk(xlsx, TempFile("wb.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                // Row 5 holds a valid amount and gets no mark; only the bad row 6 gets a message
                // in column A naming the column.
                Assert.Null(Sheet(package, "Wyciag").Cells["A5"].Value);
                Assert.Contains("Kwota Operacji", (string)Sheet(package, "Wyciag").Cells["A6"].Value);
            }

            // an account number the schema refuses: the validator stops and writes the error
            xlsx = FilledWorkbook("123", 10.0);
            Assert.False(ExcelToJpk(xlsx, TempFile("wb2.xml")));
            // When validation fails, no XML file is left at the output path.
            Assert.False(File.Exists(TempFile("wb2.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
                Assert.Contains("NumerRachunku", (string)Sheet(package, "Walidacja").Cells["B2"].Value);
        }

        [Fact]
        public void JpkToExcelWritesStatementRowsAndSchemaErrors()
        {
            string xlsx = TempFile("wynik.xlsx");

            // The second amount "abc" is not numeric, so the schema error is expected in the
            // workbook rather than in the returned value.
            string output = JpkToExcel(new XmlReaders.WbReader(JpkFile("50.00", "abc"), true), new ExcelWriters.WbWriter(TempFile("t.xlsx")), xlsx);

            Assert.Null(output);
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                var naglowek = Sheet(package, "Nagłówek");
                Assert.Equal("1111111111", naglowek.Cells["E6"].Value);
                Assert.Equal("PL61109010140000071219812874", naglowek.Cells["E21"].Value);
                var wyciag = Sheet(package, "Wyciag");
                // Columns A to G of the first row: no error, the row number and date as text, then
                // the name, the description, the amount as a double and the balance 0.0 from
                // SaldoOperacji.
                Assert.Equal(new object[] { null, "1", "2024-01-02", "Kontrahent", "Przelew", 50.0, 0.0 }, Enumerable.Range(1, 7).Select(c => wyciag.Cells[5, c].Value));
                Assert.Contains("KwotaOperacji", (string)wyciag.Cells["A6"].Value);
                // E2 receives SaldoKoncowe 150.00 from Salda, not a value computed from the rows.
                Assert.Equal(150.0, wyciag.Cells["E2"].Value);
            }
        }

        [Fact]
        public void DemoKeepsOnlyTheFirstRows()
        {
            // The client config must be in demo mode. The assertions below pass only if
            // DemoCreatorLinesNo is at most 3 and DemoLinesNo at most 6, because fewer rows than
            // the limit would give a smaller count.
            Assert.True(AppConfig.Client.IsDemo);

            string xml = TempFile("demo.xml");
            Assert.True(ExcelToJpk(FilledWorkbook("PL61109010140000071219812874", 1.0, 2.0, 3.0), xml));
            Assert.Equal(AppConfig.DemoCreatorLinesNo, XDocument.Load(xml).Root.Elements(Ns + "WyciagWiersz").Count());

            using (var reader = new XmlReaders.WbReader(JpkFile("1", "2", "3", "4", "5", "6"), true))
                Assert.Equal(AppConfig.DemoLinesNo, ((WbModel)reader.Read(0)).Wyciag.Count);
        }

        [Fact]
        public void ReadingInChunksGivesTheSameRows()
        {
            string path = JpkFile("1.00", "2.00", "3.00");
            var whole = new XmlReaders.WbReader(path, true);
            // Read(0) is treated as reading the file in one call; its amounts form the reference
            // list.
            var rows = ((WbModel)whole.Read(0)).Wyciag.Select(w => w.KwotaOperacji).ToList();
            whole.Dispose();

            var chunked = new XmlReaders.WbReader(path, true);
            var chunks = new System.Collections.Generic.List<string>();
            WbModel model;
            // Read(1) is called repeatedly until LoadFinished is set, each time adding that call's
            // rows; for three rows the amount lists must match in the same order.
            do
            {
                model = (WbModel)chunked.Read(1);
                chunks.AddRange(model.Wyciag.Select(w => w.KwotaOperacji));
            } while (!model.LoadFinished);
            chunked.Dispose();

            Assert.Equal(rows, chunks);
        }
    }
}
