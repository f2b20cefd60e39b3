/*
 * Checks the JPK_FA conversions in both directions for variants 1, 2 and 3 and for the debug form.
 * Workbook fills a new template through TemplateCreator and EPPlus, and Xml writes a JPK_FA file
 * straight from a string, so each direction starts from known input. The variant-indexed factories
 * pick the matching Excel reader, XML writer and validator, or the matching XML reader and Excel
 * writer. Those pieces go to the base-class ExcelToJpk and JpkToExcel, and the tests then inspect
 * the written XML with LINQ to XML and the written workbooks with EPPlus. SaveCompany stores the
 * company that the next template is filled from, so Workbook calls it before creating the file.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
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
    /// <summary>JPK_FA variants 1, 2 and 3 and the debug form, through the classes the windows pick.</summary>
    public class FaTests : JpkTest
    {
        /// <summary>
        /// Root namespace of each variant, indexed by the variant number so that Ns[v] serves v =
        /// 1..3. It is used both to build test files and to look up elements in the files the
        /// writers produce.
        /// </summary>
        private static readonly string[] Ns = { null, "http://jpk.mf.gov.pl/wzor/2016/03/09/03095/", "http://jpk.mf.gov.pl/wzor/2019/03/21/03211/", "http://jpk.mf.gov.pl/wzor/2019/09/27/09271/" };
        /// <summary>
        /// Template type per variant with the same indexing as Ns, so Types[2] is FA2 and Types[3]
        /// is FA3.
        /// </summary>
        private static readonly JpkType[] Types = { JpkType.FA, JpkType.FA, JpkType.FA2, JpkType.FA3 };
        /// <summary>
        /// Space-separated names of the boolean invoice columns that Workbook sets to "false" on
        /// every invoice row; variant 3 appends three more names.
        /// </summary>
        private const string Flags = "P_16 P_17 P_18 P_19 P_20 P_21 P_23 P_106E_2";

        /// <summary>
        /// v == 1 picks the Fa classes, v == 2 the Fa2 classes, and any other value the Fa3
        /// classes. The cast on the middle branch gives the nested conditional a common base type.
        /// </summary>
        private static ExcelReaders.Reader ExcelReader(int v, string x) => v == 1 ? new ExcelReaders.FaReader(x) : v == 2 ? (ExcelReaders.Reader)new ExcelReaders.Fa2Reader(x) : new ExcelReaders.Fa3Reader(x);
        /// <summary>
        /// Same variant choice for the XML writer, which receives the workbook path.
        /// </summary>
        private static XmlWriters.Writer XmlWriter(int v, string x) => v == 1 ? new XmlWriters.FaWriter(x) : v == 2 ? (XmlWriters.Writer)new XmlWriters.Fa2Writer(x) : new XmlWriters.Fa3Writer(x);
        /// <summary>
        /// Validator for the variant, also built on the workbook path.
        /// </summary>
        private static Validator Validator(int v, string x) => v == 1 ? new FaValidator(x) : v == 2 ? (Validator)new Fa2Validator(x) : new Fa3Validator(x);
        /// <summary>
        /// XML reader for the variant on the given file, following the same variant choice.
        /// </summary>
        private static XmlReaders.Reader XmlReader(int v, string x) => v == 1 ? new XmlReaders.FaReader(x, true) : v == 2 ? (XmlReaders.Reader)new XmlReaders.Fa2Reader(x, true) : new XmlReaders.Fa3Reader(x, true);
        /// <summary>
        /// Instance method because TempFile comes from the base class; every writer gets the
        /// scratch path "t.xlsx".
        /// </summary>
        private ExcelWriters.Writer ExcelWriter(int v) => v == 1 ? new ExcelWriters.FaWriter(TempFile("t.xlsx")) : v == 2 ? (ExcelWriters.Writer)new ExcelWriters.Fa2Writer(TempFile("t.xlsx")) : new ExcelWriters.Fa3Writer(TempFile("t.xlsx"));

        /// <summary>
        /// Runs the Excel-to-XML conversion with reader, writer and validator all built on the same
        /// workbook path; the result is the success flag the tests assert on.
        /// </summary>
        private static bool ExcelToJpk(int v, string xlsx, string xml) => ExcelToJpk(ExcelReader(v, xlsx), XmlWriter(v, xlsx), Validator(v, xlsx), xml);

        /// <summary>Column of the template whose header (row 4) is the field name.</summary>
        private static int Col(ExcelWorksheet sheet, string name) => Enumerable.Range(1, 70).First(c => sheet.Cells[4, c].Text == name);

        /// <summary>
        /// fields alternates column names and values, so Put(s, 5, "P_1", d, "P_2A", "FV/1") sets
        /// two cells of row 5. Col throws when a name is not among the first 70 headers of row 4.
        /// </summary>
        private static void Put(ExcelWorksheet sheet, int row, params object[] fields)
        {
            // Steps by two: fields[i] is the header name and fields[i + 1] its value.
            for (int i = 0; i < fields.Length; i += 2)
                sheet.Cells[row, Col(sheet, (string)fields[i])].Value = fields[i + 1];
        }

        /// <summary>
        /// Returns the raw Value rather than Text, so tests can tell a double 100.0 from the string
        /// "false".
        /// </summary>
        private static object Get(ExcelWorksheet sheet, int row, string name) => sheet.Cells[row, Col(sheet, name)].Value;

        /// <summary>
        /// Opens an existing workbook, applies the edit and saves it back to the same file;
        /// disposing the package releases the file for the conversion that follows.
        /// </summary>
        private static void Edit(string path, Action<ExcelPackage> edit)
        {
            using (var package = new ExcelPackage(new FileInfo(path)))
            {
                edit(package);
                package.Save();
            }
        }

        /// <summary>New template of the variant with one invoice and one line per P_15 amount.</summary>
        private string Workbook(int v, string kodKraju, params object[] p15)
        {
            // A fresh temporary path per call.
            string path = TempFile("fa.xlsx");
            // The template is filled from the company saved here, so the country must be set
            // before CreateNewFile.
            SaveCompany(kodKraju);
            // The Types entry maps the variant number to its template type.
            new Templates.TemplateCreator().CreateNewFile(Nip, Types[v], path, false);
            Edit(path, package =>
            {
                var naglowek = Sheet(package, "Nagłówek");
                // Reporting period from 1 to 31 January 2024 in B12 and B13.
                naglowek.Cells["B12"].Value = new DateTime(2024, 1, 1);
                naglowek.Cells["B13"].Value = new DateTime(2024, 1, 31);
                // Tax rates go into E20..E24 only for variants 1 and 2. They are written as
                // percentages, which the XML output turns into StawkiPodatku values such as
                // "23.00".
                for (int i = 0; v != 3 && i < 5; i++)
                    naglowek.Cells[20 + i, 5].Value = new[] { 23.0, 8, 5, 0, 0 }[i];
                // Data rows start at row 5 because row 4 holds the headers that Col searches.
                var faktura = Sheet(package, "Faktura");
                // Invoice i gets date 2 January + i and number FV/(i+1). For example, p15 =
                // {100.5, 200.0} gives FV/1 on 2024-01-02 and FV/2 on 2024-01-03.
                for (int i = 0; i < p15.Length; i++)
                {
                    // P_13_1 and P_14_1 are the same on every row; only P_15 varies, so the
                    // control sum reflects the p15 arguments alone.
                    Put(faktura, 5 + i, "P_1", new DateTime(2024, 1, 2 + i), "P_2A", "FV/" + (i + 1), "P_3C", "Firma", "P_3D", "Polna 1",
                        "P_13_1", 100.0, "P_14_1", 23.0, "P_15", p15[i], "RodzajFaktury", "VAT");
                    // The flags are written as the string "false". Variant 3 also needs P_18A,
                    // P_22 and P_106E_3.
                    foreach (string flag in (Flags + (v == 3 ? " P_18A P_22 P_106E_3" : "")).Split(' '))
                        Put(faktura, 5 + i, flag, "false");
                    // Variant 3 keeps the currency on each invoice, whereas the header of variants
                    // 1 and 2 carries a default currency.
                    if (v == 3)
                        Put(faktura, 5 + i, "KodWaluty", "PLN");
                    // One invoice line per invoice, tied to it by P_2B = P_2A, with net amount
                    // P_11 of 100.
                    Put(Sheet(package, "FakturaWiersz"), 5 + i, "P_2B", "FV/" + (i + 1), "P_7", "Towar", "P_11", 100.0);
                }
            });
            return path;
        }

        /// <summary>A JPK_FA file of the variant with one invoice and one line per P_15 amount.</summary>
        private string Xml(int v, params string[] p15)
        {
            // The shared definitions namespace differs between variant 1 and variants 2 and 3.
            string etd = "http://crd.gov.pl/xml/schematy/dziedzinowe/mf/" + (v == 1 ? "2016/01/25" : "2018/08/24") + "/eD/DefinicjeTypy/";
            // Variants 1 and 2 put typ="G" on Faktura and FakturaWiersz; variant 3 puts no
            // attribute there.
            string typ = v == 3 ? "" : " typ=\"G\"";
            // The header carries DomyslnyKodWaluty only for variants 1 and 2, matching the
            // per-invoice KodWaluty that variant 3 uses instead.
            var xml = new StringBuilder($"<?xml version=\"1.0\" encoding=\"UTF-8\"?><JPK xmlns=\"{Ns[v]}\" xmlns:etd=\"{etd}\"><Naglowek>" +
                $"<KodFormularza kodSystemowy=\"JPK_FA ({v})\" wersjaSchemy=\"1-0\">JPK_FA</KodFormularza><WariantFormularza>{v}</WariantFormularza><CelZlozenia>1</CelZlozenia>" +
                "<DataWytworzeniaJPK>2024-02-01T10:00:00</DataWytworzeniaJPK><DataOd>2024-01-01</DataOd><DataDo>2024-01-31</DataDo>" +
                (v == 3 ? "" : "<DomyslnyKodWaluty>PLN</DomyslnyKodWaluty>") + "<KodUrzedu>1471</KodUrzedu></Naglowek>" +
                "<Podmiot1><IdentyfikatorPodmiotu><etd:NIP>1111111111</etd:NIP><etd:PelnaNazwa>Firma</etd:PelnaNazwa></IdentyfikatorPodmiotu>" +
                "<AdresPodmiotu><etd:KodKraju>PL</etd:KodKraju><etd:Wojewodztwo>mazowieckie</etd:Wojewodztwo><etd:Powiat>Warszawa</etd:Powiat><etd:Gmina>Warszawa</etd:Gmina>" +
                "<etd:NrDomu>1</etd:NrDomu><etd:Miejscowosc>Warszawa</etd:Miejscowosc><etd:KodPocztowy>00-001</etd:KodPocztowy></AdresPodmiotu></Podmiot1>");
            // Every invoice shares one date. P_15 is inserted as a raw string, so values such as
            // "abc" reach the reader unchanged and can trigger schema errors.
            for (int i = 0; i < p15.Length; i++)
                xml.Append($"<Faktura{typ}>" + (v == 3 ? "<KodWaluty>PLN</KodWaluty>" : "") + $"<P_1>2024-01-02</P_1><P_2A>FV/{i + 1}</P_2A><P_3C>Firma</P_3C><P_3D>Polna 1</P_3D>" +
                    $"<P_15>{p15[i]}</P_15><P_16>false</P_16><P_17>false</P_17><P_18>false</P_18>" + (v == 3 ? "<P_18A>false</P_18A><P_19>false</P_19>" : "<P_19>false</P_19><P_19A/><P_19B/><P_19C/>") +
                    "<P_20>false</P_20><P_21>false</P_21><P_23>false</P_23><P_106E_2>false</P_106E_2><P_106E_3>false</P_106E_3>" + (v == 3 ? "" : "<P_106E_3A/>") + "<RodzajFaktury>VAT</RodzajFaktury></Faktura>");
            // LiczbaFaktur is the real count, while WartoscFaktur is written as 0.00 whatever the
            // amounts.
            xml.Append($"<FakturaCtrl><LiczbaFaktur>{p15.Length}</LiczbaFaktur><WartoscFaktur>0.00</WartoscFaktur></FakturaCtrl>");
            // Tax rates exist only in variants 1 and 2.
            if (v != 3)
                xml.Append("<StawkiPodatku><Stawka1>0.23</Stawka1><Stawka2>0.08</Stawka2><Stawka3>0.05</Stawka3><Stawka4>0.00</Stawka4><Stawka5>0.00</Stawka5></StawkiPodatku>");
            // One line per invoice with P_11 = 10.00; the control block below again carries the
            // count and a 0.00 sum.
            for (int i = 0; i < p15.Length; i++)
                xml.Append($"<FakturaWiersz{typ}><P_2B>FV/{i + 1}</P_2B><P_11>10.00</P_11></FakturaWiersz>");
            xml.Append($"<FakturaWierszCtrl><LiczbaWierszyFaktur>{p15.Length}</LiczbaWierszyFaktur><WartoscWierszyFaktur>0.00</WartoscWierszyFaktur></FakturaWierszCtrl></JPK>");
            string path = TempFile("fa.xml");
            File.WriteAllText(path, xml.ToString());
            return path;
        }

        /// <summary>
        /// Variants 1 and 2 yield Models.FA.FaModel, and anything else is cast to the FA3 model, so
        /// another model type would throw InvalidCastException.
        /// </summary>
        private static int Invoices(Model model) => model is Models.FA.FaModel fa ? fa.Faktura.Count : ((Models.FA3.FaModel)model).Faktura.Count;

        [Fact]
        public void NewFa2TemplateHoldsHeaderAndCompanyData()
        {
            // B5..B8 hold form code, system code, schema version and variant. The schema check
            // confirms the template's triple is known, and the E cells and B15/B17 come from the
            // saved company.
            using (var package = NewTemplate(JpkType.FA2, "nowy.xlsx"))
            {
                var naglowek = Sheet(package, "Nagłówek");
                Assert.Equal(new object[] { "JPK_FA", "JPK_FA (2)", "1-0", "2" }, new[] { "B5", "B6", "B7", "B8" }.Select(c => naglowek.Cells[c].Value));
                Assert.True(Helper.checkIfSchemaIsValid("JPK_FA", "2", "1-0"));
                Assert.Equal(new object[] { "Firma Testowa Sp. z o.o.", "1111111111", "123456789", "Polna", "PL" }, new[] { "E5", "E6", "E7", "E9", "E18" }.Select(c => naglowek.Cells[c].Value));
                Assert.Equal(new object[] { "PLN", "1471" }, new[] { "B15", "B17" }.Select(c => naglowek.Cells[c].Value));
            }
        }

        [Fact]
        public void NewFa3TemplateFillsDomesticOrForeignAddressByCountry()
        {
            // Builds one template per country, each under its own file name, so the two runs never
            // share a workbook.
            foreach (string kodKraju in new[] { "PL", "DE" })
            {
                SaveCompany(kodKraju);
                string path = TempFile(kodKraju + ".xlsx");
                new Templates.TemplateCreator().CreateNewFile(Nip, JpkType.FA3, path, false);
                using (var package = new ExcelPackage(new FileInfo(path)))
                {
                    var naglowek = Sheet(package, "Nagłówek");
                    Assert.Equal(new object[] { "JPK_FA", "JPK_FA (3)", "1-0", "3" }, new[] { "B5", "B6", "B7", "B8" }.Select(c => naglowek.Cells[c].Value));
                    Assert.True(Helper.checkIfSchemaIsValid("JPK_FA", "3", "1-0"));
                    Assert.Equal(new object[] { "1471", "Firma Testowa Sp. z o.o.", "1111111111" }, new[] { "B15", "E4", "E5" }.Select(c => naglowek.Cells[c].Value));
                    // Domestic address fields sit in E7..E14 and foreign ones in E16..E21. The
                    // country decides which block is filled and which stays empty.
                    var domestic = Enumerable.Range(7, 8).Select(r => naglowek.Cells[r, 5].Value).ToArray();
                    var foreign = Enumerable.Range(16, 6).Select(r => naglowek.Cells[r, 5].Value).ToArray();
                    if (kodKraju == "PL")
                    {
                        Assert.Equal(new object[] { "Polna", "1", "2", "Warszawa", "00-001", "Warszawa", "Warszawa", "mazowieckie" }, domestic);
                        Assert.All(foreign, Assert.Null);
                    }
                    else
                    {
                        Assert.Equal(new object[] { "DE", "00-001", "Warszawa", "Polna", "1", "2" }, foreign);
                        Assert.All(domestic, Assert.Null);
                    }
                }
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void ExcelToJpkWritesValidFile(int v)
        {
            // Two invoices of 100.5 and 200.0, so the expected totals are 300.50 for invoices and
            // 200.00 for their two 100-unit lines.
            string xlsx = Workbook(v, "PL", 100.5, 200.0);
            string xml = TempFile("fa.xml");

            // True means the reader, validator and writer all succeeded and the XML file was
            // written.
            Assert.True(ExcelToJpk(v, xlsx, xml));

            XNamespace ns = Ns[v];
            var jpk = XDocument.Load(xml).Root;
            Assert.Equal(ns, jpk.Name.Namespace);
            Assert.Equal($"JPK_FA ({v})", (string)jpk.Element(ns + "Naglowek").Element(ns + "KodFormularza").Attribute("kodSystemowy"));
            Assert.Equal("1111111111", jpk.Descendants().First(e => e.Name.LocalName == "NIP").Value);
            // The first child of AdresPodmiotu is the country code, taken from the company saved
            // in Workbook.
            Assert.Equal("PL", jpk.Element(ns + "Podmiot1").Element(ns + "AdresPodmiotu").Elements().First().Value);
            var faktury = jpk.Elements(ns + "Faktura").ToList();
            Assert.Equal(new[] { "FV/1", "FV/2" }, faktury.Select(f => (string)f.Element(ns + "P_2A")));
            Assert.Equal(new[] { "2024-01-02", "2024-01-03" }, faktury.Select(f => (string)f.Element(ns + "P_1")));
            // Amounts are written with two decimals: 100.5 becomes "100.50".
            Assert.Equal(new[] { "100.50", "200.00" }, faktury.Select(f => (string)f.Element(ns + "P_15")));
            Assert.Equal(new[] { "100.00", "23.00" }, new[] { "P_13_1", "P_14_1" }.Select(n => (string)faktury[0].Element(ns + n)));
            // Unlike the hand-made XML, the writer computes the control: count 2 and sum 100.50 +
            // 200.00 = 300.50.
            Assert.Equal(new[] { "2", "300.50" }, jpk.Element(ns + "FakturaCtrl").Elements().Select(e => e.Value));
            Assert.Equal(new[] { "FV/1", "Towar", "100.00" }, jpk.Element(ns + "FakturaWiersz").Elements().Select(e => e.Value));
            Assert.Equal(new[] { "2", "200.00" }, jpk.Element(ns + "FakturaWierszCtrl").Elements().Select(e => e.Value));
            // Rates typed as 23, 8, 5, 0, 0 come out as "23.00" and so on; variant 3 has no rates
            // block but a per-invoice currency.
            if (v != 3)
                Assert.Equal(new[] { "23.00", "8.00", "5.00", "0.00", "0.00" }, jpk.Element(ns + "StawkiPodatku").Elements().Select(e => e.Value));
            else
                Assert.Equal("PLN", (string)faktury[0].Element(ns + "KodWaluty"));
            // The conversion also writes a summary into the workbook: Faktura A2 holds the count
            // as the string "2" and B2 the sum 300.5.
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
                Assert.Equal(new object[] { "2", 300.5 }, new[] { "A2", "B2" }.Select(c => Sheet(package, "Faktura").Cells[c].Value));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void ExcelToJpkRefusesBadValuesAndMarksThemInWorkbook(int v)
        {
            // a date that is no date: the reader stops and marks the row
            string xlsx = Workbook(v, "PL", 10.0, 20.0);
            // Row 6 gets an impossible date while row 5 stays valid.
            Edit(xlsx, p => Put(Sheet(p, "Faktura"), 6, "P_1", "32.13.2024"));
            Assert.False(ExcelToJpk(v, xlsx, TempFile("fa.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                // Only the bad row is marked: A5 stays empty, while A6 names the P_1 column.
                Assert.Null(Sheet(package, "Faktura").Cells["A5"].Value);
                Assert.Contains("P_1]", (string)Sheet(package, "Faktura").Cells["A6"].Value);
            }

            // a tax office code the schema refuses: the validator stops and writes the error
            xlsx = Workbook(v, "PL", 10.0);
            // The tax office cell is B15 in variant 3 and B17 in variants 1 and 2.
            Edit(xlsx, p => Sheet(p, "Nagłówek").Cells[v == 3 ? "B15" : "B17"].Value = "14");
            // The validator fails, so no XML file is written, and the schema message lands on the
            // Walidacja sheet.
            Assert.False(ExcelToJpk(v, xlsx, TempFile("fa2.xml")));
            Assert.False(File.Exists(TempFile("fa2.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
                Assert.Contains("KodUrzedu", (string)Sheet(package, "Walidacja").Cells["B2"].Value);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void JpkToExcelWritesInvoicesAndSchemaErrors(int v)
        {
            string xlsx = TempFile("wynik.xlsx");

            // The second invoice's P_15 is "abc". JpkToExcel still returns null, because the
            // schema error goes into the workbook rather than into the returned text.
            Assert.Null(JpkToExcel(XmlReader(v, Xml(v, "100.00", "abc")), ExcelWriter(v), xlsx));

            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                var naglowek = Sheet(package, "Nagłówek");
                // Header values come back as strings, including the date "2024-01-01" and the
                // variant number.
                Assert.Equal(new object[] { "JPK_FA", $"JPK_FA ({v})", "1-0", v.ToString(), "2024-01-01", "1471" },
                    new[] { "B5", "B6", "B7", "B8", "B12", v == 3 ? "B15" : "B17" }.Select(c => naglowek.Cells[c].Value));
                Assert.Equal("1111111111", naglowek.Cells[v == 3 ? "E5" : "E6"].Value);
                // Variants 1 and 2 write the first rate as the string "0.23"; variant 3 has no
                // rates.
                Assert.Equal(v == 3 ? null : "0.23", naglowek.Cells["E20"].Value);
                var faktura = Sheet(package, "Faktura");
                // A valid row has an empty Błędy cell. P_15 is stored as the double 100.0 and
                // flags as the string "false".
                Assert.Equal(new object[] { null, "2024-01-02", "FV/1", "Firma", 100.0, "false" }, new[] { "Błędy", "P_1", "P_2A", "P_3C", "P_15", "P_16" }.Select(n => Get(faktura, 5, n)));
                Assert.Equal("FV/2", Get(faktura, 6, "P_2A"));
                // The invalid row is still written, with its error text in column A naming P_15.
                Assert.Contains("P_15", (string)faktura.Cells["A6"].Value);
                // Here the invoice count in A2 is the double 2.0, whereas the Excel-to-XML
                // direction left the string "2".
                Assert.Equal(2.0, faktura.Cells["A2"].Value);
                var wiersz = Sheet(package, "FakturaWiersz");
                Assert.Equal(new object[] { "FV/1", 10.0 }, new[] { "P_2B", "P_11" }.Select(n => Get(wiersz, 5, n)));
            }
        }

        /// <summary>
        /// A debug file carries JPK_FA_DEBUG and KursWaluty, which the production schema its
        /// reader validates against does not allow: the values are still written, amounts
        /// converted by the rate, and the schema errors land in the header and row error cells.
        /// </summary>
        [Theory]
        [InlineData("pl-PL")]
        [InlineData("en-GB")] // the culture that SetLanguage sets for English
        public void DebugFormIsAcceptedAndConvertsAmountsByRate(string culture)
        {
            // The culture is set on the current thread and not restored, so number parsing of 4.5
            // and the amounts runs under both Polish and British rules.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
            // The debug form has its own entry among the known schemas.
            Assert.True(Helper.checkIfSchemaIsValid("JPK_FA_DEBUG", "1", "1-0"));
            string xml = Xml(1, "100.00", "200.00");
            // Every "JPK_FA" becomes "JPK_FA_DEBUG", changing both the KodFormularza text and
            // kodSystemowy, and each invoice gains a KursWaluty of 4.5 before its closing tag.
            File.WriteAllText(xml, File.ReadAllText(xml).Replace("JPK_FA", "JPK_FA_DEBUG").Replace("</Faktura>", "<KursWaluty>4.5</KursWaluty></Faktura>"));
            string xlsx = TempFile("debug.xlsx");

            // Debug reader and writer; null again means that schema errors are kept in the
            // workbook.
            Assert.Null(JpkToExcel(new XmlReaders.Debug.FaReader(xml, true), new ExcelWriters.Debug.FaWriter(TempFile("t.xlsx")), xlsx));

            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                Assert.Equal(new object[] { "JPK_FA_DEBUG", "JPK_FA_DEBUG (1)" }, new[] { "B5", "B6" }.Select(c => Sheet(package, "Nagłówek").Cells[c].Value));
                Assert.Contains("KodFormularza", (string)Sheet(package, "Walidacja").Cells["B2"].Value);
                var faktura = Sheet(package, "Faktura");
                // Second invoice: P_15 200 × rate 4.5 = 900 in the "P_15 PLN" column, with the
                // rate itself kept as the string "4.5".
                Assert.Equal(new object[] { "FV/2", 200.0, "4.5", 900.0 }, new[] { "P_2A", "P_15", "KursWaluty", "P_15 PLN" }.Select(n => Get(faktura, 6, n)));
                // Text is used here so the assertion works whatever type the error cell holds.
                Assert.Contains("KursWaluty", faktura.Cells["A6"].Text);
            }
        }

        [Fact]
        public void Fa3ForeignAddressAndOrdersGoBothWays()
        {
            // A foreign company (DE) with one invoice of 50.
            string xlsx = Workbook(3, "DE", 50.0);
            Edit(xlsx, p =>
            {
                var zamowienia = Sheet(p, "Zamowienia");
                // Two order rows sharing P_2AZ "ZAM/1"; only the first carries the order total
                // 123, and each row is one order line.
                Put(zamowienia, 5, "P_2AZ", "ZAM/1", "WartoscZamowienia", 123.0, "P_7Z", "Towar", "P_11NettoZ", 100.0);
                Put(zamowienia, 6, "P_2AZ", "ZAM/1", "P_7Z", "Usługa", "P_11NettoZ", 23.0);
            });
            string xml = TempFile("fa3.xml");

            // The XML for a foreign company drops AdresPodmiotu in favour of AdresPodmiotu2.
            Assert.True(ExcelToJpk(3, xlsx, xml));

            XNamespace ns = Ns[3];
            var jpk = XDocument.Load(xml).Root;
            Assert.Null(jpk.Element(ns + "Podmiot1").Element(ns + "AdresPodmiotu"));
            Assert.Equal(new[] { "DE", "00-001", "Warszawa", "Polna", "1", "2" }, jpk.Element(ns + "Podmiot1").Element(ns + "AdresPodmiotu2").Elements().Select(e => e.Value));
            // Rows with the same order number merge into one Zamowienie holding two
            // ZamowienieWiersz, with total 123.00 and control count 1.
            var zamowienie = jpk.Elements(ns + "Zamowienie").ToList();
            Assert.Equal(new[] { "ZAM/1", "123.00" }, zamowienie.Single().Elements().Take(2).Select(e => e.Value));
            Assert.Equal(new[] { "Towar|100.00", "Usługa|23.00" }, zamowienie[0].Elements(ns + "ZamowienieWiersz").Select(w => string.Join("|", w.Elements().Select(e => e.Value))));
            Assert.Equal(new[] { "1", "123.00" }, jpk.Element(ns + "ZamowienieCtrl").Elements().Select(e => e.Value));

            // back to a workbook, with a bad order line and a bad order total
            File.WriteAllText(xml, File.ReadAllText(xml).Replace(">23.00</P_11NettoZ>", ">x</P_11NettoZ>").Replace(">123.00</WartoscZamowien>", ">y</WartoscZamowien>"));
            string wynik = TempFile("wynik.xlsx");
            // Read back with the variant 3 reader and writer; the foreign address returns to
            // E16..E18 and the domestic E10 stays empty.
            Assert.Null(JpkToExcel(XmlReader(3, xml), ExcelWriter(3), wynik));
            using (var package = new ExcelPackage(new FileInfo(wynik)))
            {
                Assert.Equal(new object[] { "DE", "00-001", "Warszawa" }, new[] { "E16", "E17", "E18" }.Select(c => Sheet(package, "Nagłówek").Cells[c].Value));
                Assert.Null(Sheet(package, "Nagłówek").Cells["E10"].Value);
                var zamowienia = Sheet(package, "Zamowienia");
                // Row 5 has no error and still shows 123.0, so the second replacement did not
                // reach the order's own total.
                Assert.Equal(new object[] { null, "ZAM/1", 123.0, "Towar", 100.0 }, new[] { "Błędy", "P_2AZ", "WartoscZamowienia", "P_7Z", "P_11NettoZ" }.Select(n => Get(zamowienia, 5, n)));
                Assert.Equal(new object[] { "ZAM/1", null, "Usługa" }, new[] { "P_2AZ", "WartoscZamowienia", "P_7Z" }.Select(n => Get(zamowienia, 6, n)));
                // The bad line amount is reported on its own row, A6.
                Assert.Contains("P_11NettoZ", (string)zamowienia.Cells["A6"].Value);
                var walidacja = Sheet(package, "Walidacja");
                // The WartoscZamowien error appears in Walidacja B8 rather than on an order row,
                // while B7 stays empty.
                Assert.Contains("WartoscZamowien", (string)walidacja.Cells["B8"].Value);
                Assert.Null(walidacja.Cells["B7"].Value);
            }

            // an order row without its number: the reader stops and marks the row
            Edit(xlsx, p => Put(Sheet(p, "Zamowienia"), 6, "P_2AZ", null));
            Assert.False(ExcelToJpk(3, xlsx, TempFile("fa3b.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
                Assert.Contains("P_2AZ", (string)Sheet(package, "Zamowienia").Cells["A6"].Value);

            // an order number longer than the schema allows: the validator stops and marks the order
            Edit(xlsx, p =>
            {
                // A 300-character order number passes the reader but fails the schema. Row 6
                // becomes its own order ZAM/2 with total 23.
                Put(Sheet(p, "Zamowienia"), 5, "P_2AZ", new string('Z', 300));
                Put(Sheet(p, "Zamowienia"), 6, "P_2AZ", "ZAM/2", "WartoscZamowienia", 23.0);
            });
            Assert.False(ExcelToJpk(3, xlsx, TempFile("fa3c.xml")));
            // As with other validator failures, no XML file is written.
            Assert.False(File.Exists(TempFile("fa3c.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
                Assert.Contains("P_2AZ", (string)Sheet(package, "Zamowienia").Cells["A5"].Value);

            // orders whose total is too long for the control sum: the validator marks the summary sheet
            Edit(xlsx, p =>
            {
                // Two orders of 6e17 each add up to 1.2e18, which does not fit the control sum, so
                // the error lands on Walidacja B8.
                Put(Sheet(p, "Zamowienia"), 5, "P_2AZ", "ZAM/1", "WartoscZamowienia", 6e17);
                Put(Sheet(p, "Zamowienia"), 6, "WartoscZamowienia", 6e17);
            });
            Assert.False(ExcelToJpk(3, xlsx, TempFile("fa3d.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
                Assert.Contains("WartoscZamowien", (string)Sheet(package, "Walidacja").Cells["B8"].Value);
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void DemoCapsRowsAndReadsTheFileInOneChunk(int v)
        {
            // The demo limits are asserted only when the client runs as demo; otherwise this fails
            // at once.
            Assert.True(AppConfig.Client.IsDemo);

            string xml = TempFile("demo.xml");
            // Three invoices go in, but the output holds DemoCreatorLinesNo invoices and the same
            // number of lines.
            Assert.True(ExcelToJpk(v, Workbook(v, "PL", 1.0, 2.0, 3.0), xml));
            var jpk = XDocument.Load(xml).Root;
            Assert.Equal(AppConfig.DemoCreatorLinesNo, jpk.Elements(XName.Get("Faktura", Ns[v])).Count());
            Assert.Equal(AppConfig.DemoCreatorLinesNo, jpk.Elements(XName.Get("FakturaWiersz", Ns[v])).Count());

            // the demo ignores the chunk size: one read takes the whole file, capped at DemoLinesNo
            using (var reader = XmlReader(v, Xml(v, "1", "2", "3", "4", "5", "6")))
            {
                // The chunk size of 1 is ignored: one read takes the whole file, capped at
                // DemoLinesNo, and sets LoadFinished.
                Model model = reader.Read(1);
                Assert.True(model.LoadFinished);
                Assert.Equal(AppConfig.DemoLinesNo, Invoices(model));
                // A further read after the load has finished yields no invoices.
                Assert.Equal(0, Invoices(reader.Read(1)));
            }
        }
    }
}
