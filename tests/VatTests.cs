/*
 * Tests JPK_VAT variants 1–3 in both directions, the debug forms and the variant 2 to 3
 * conversion. A variant number v indexes Ns and Types directly and selects the reader, writer and
 * validator in the ExcelToJpk and JpkToExcel switches. Workbook builds Excel input for the
 * Excel-to-XML path, and JpkFile builds XML input for the XML-to-Excel path. Assertions find
 * columns through the offset o, which is 0 for variant 1 and 1 otherwise. Demo tests only pass
 * when AppConfig.Client.IsDemo is true.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using JPK.Excel.Writers.Validators;
using JPK.Helpers;
using OfficeOpenXml;
using Xunit;
using ExcelReaders = JPK.Excel.Readers;
using ExcelWriters = JPK.Excel.Writers;
using XmlReaders = JPK.Xml.Readers;
using XmlWriters = JPK.Xml.Writers;

namespace JPK.Tests
{
    /// <summary>
    /// JPK_VAT variants 1, 2 and 3, the debug form JPK_VAT_DEBUG and the VAT-2 → VAT-3 conversion.
    /// Columns: variant 1 has the dates first (document in E, K_10 in H); variants 2 and 3 start
    /// with the contractor (document in F, K_10 in I); the debug forms add KodPodatku after the
    /// document, moving every K_ column one to the right.
    /// </summary>
    public class VatTests : JpkTest
    {
        /// <summary>
        /// Slot 0 is empty, so Ns[v] is the namespace of variant v; Types[0] is never indexed by
        /// the tests.
        /// </summary>
        private static readonly XNamespace[] Ns = { null, "http://jpk.mf.gov.pl/wzor/2016/03/09/03094/", "http://jpk.mf.gov.pl/wzor/2016/10/26/10261/", "http://jpk.mf.gov.pl/wzor/2017/11/13/1113/" };
        private static readonly JpkType[] Types = { JpkType.VAT, JpkType.VAT, JpkType.VAT2, JpkType.VAT3 };
        /// <summary>
        /// Written into every date cell; the XML side expects it as "2024-01-05".
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 1, 5);

        /// <summary>A workbook of the variant with one sales and one purchase row per K_20 value.</summary>
        private string Workbook(int v, params object[] k20)
        {
            // Variants 2 and 3 have one more column before the amounts, so o shifts K_19/K_20 from
            // Q/R to R/S and the purchase amounts from H/I to I/J.
            int o = v == 1 ? 0 : 1;
            using (var package = NewTemplate(Types[v], "vat.xlsx"))
            {
                var naglowek = Sheet(package, "Nagłówek");
                naglowek.Cells["B12"].Value = new DateTime(2024, 1, 1);
                naglowek.Cells["B13"].Value = "2024-01-31";
                // With no K_20 values no sales or purchase row is written, which is how the
                // empty-sheet case is built.
                for (int i = 0; i < k20.Length; i++)
                {
                    var s = Sheet(package, "Sprzedaż");
                    // Starting in column C, variant 1 writes two dates, the document, the buyer
                    // and the address (document in E, name in F). The other variants write NIP,
                    // name, address, document and two dates (name in D, document in F).
                    s.Cells[5 + i, 3].LoadFromArrays(new[] { v == 1 ? new object[] { Day, Day, "FV/" + (i + 1), "Nabywca", "Adres" } : new object[] { "5260001246", "Nabywca", "Adres", "FV/" + (i + 1), Day, Day } });
                    s.Cells[5 + i, 17 + o].Value = 100.0;
                    // K_20 is written as the object it was given, so a text value such as
                    // "dziesięć" reaches the cell as text.
                    s.Cells[5 + i, 18 + o].Value = k20[i];
                    var z = Sheet(package, "Zakup");
                    // Purchase rows put the document in column F in every variant; variant 1
                    // writes name, address and NIP before it, the others NIP, name and address.
                    z.Cells[5 + i, 3].LoadFromArrays(new[] { v == 1 ? new object[] { "Dostawca", "Adres", "5260001246", "FZ/" + (i + 1), Day } : new object[] { "5260001246", "Dostawca", "Adres", "FZ/" + (i + 1), Day, Day } });
                    z.Cells[5 + i, 8 + o].Value = 50.0;
                    z.Cells[5 + i, 9 + o].Value = 11.5;
                }
                package.Save();
            }
            // Returned after the using block, so the path points at the saved workbook.
            return TempFile("vat.xlsx");
        }

        /// <summary>Creator's Excel → JPK with the trio exportToJpk picks for the variant.</summary>
        private static bool ExcelToJpk(int v, string xlsx, string xml)
        {
            // Any v other than 1 or 2 falls to the variant 3 trio.
            switch (v)
            {
                case 1: return ExcelToJpk(new ExcelReaders.VatReader(xlsx), new XmlWriters.VatWriter(xlsx), new VatValidator(xlsx), xml);
                case 2: return ExcelToJpk(new ExcelReaders.Vat2Reader(xlsx), new XmlWriters.Vat2Writer(xlsx), new Vat2Validator(xlsx), xml);
                default: return ExcelToJpk(new ExcelReaders.Vat3Reader(xlsx), new XmlWriters.Vat3Writer(xlsx), new Vat3Validator(xlsx), xml);
            }
        }

        /// <summary>The Excel program's JPK → Excel with the pair export_Button_Click picks.</summary>
        private string JpkToExcel(int v, bool debug, string xml, string xlsx)
        {
            // The Excel writer gets its own temporary path, and the result goes to xlsx.
            string temp = TempFile("t.xlsx");
            if (debug)
                switch (v)
                {
                    case 1: return JpkToExcel(new XmlReaders.Debug.VatReader(xml, true), new ExcelWriters.Debug.VatWriter(temp), xlsx);
                    case 2: return JpkToExcel(new XmlReaders.Debug.Vat2Reader(xml, true), new ExcelWriters.Debug.Vat2Writer(temp), xlsx);
                    default: return JpkToExcel(new XmlReaders.Debug.Vat3Reader(xml, true), new ExcelWriters.Debug.Vat3Writer(temp), xlsx);
                }
            switch (v)
            {
                case 1: return JpkToExcel(new XmlReaders.VatReader(xml, true), new ExcelWriters.VatWriter(temp), xlsx);
                case 2: return JpkToExcel(new XmlReaders.Vat2Reader(xml, true), new ExcelWriters.Vat2Writer(temp), xlsx);
                default: return JpkToExcel(new XmlReaders.Vat3Reader(xml, true), new ExcelWriters.Vat3Writer(temp), xlsx);
            }
        }

        /// <summary>
        /// A file of the variant with one sales row per K_20 value (document FV/&lt;value&gt;, and
        /// K_39 from variant 2 on) and one purchase row; a debug file has the debug form code and a
        /// KodPodatku in each row.
        /// </summary>
        private string JpkFile(int v, bool debug, params string[] k20)
        {
            // kp follows the document number in every row, typ="G" marks rows in variants 1 and 2
            // only, and p prefixes the address elements with etd: only in variant 1.
            string kp = debug ? "<KodPodatku>A</KodPodatku>" : "", typ = v == 3 ? "" : " typ=\"G\"", p = v == 1 ? "etd:" : "";
            // The system code is "JPK_VAT (v)"; variant 3 uses schema version 1-1 and CelZlozenia
            // 0, the others 1-0 and 1.
            var x = new StringBuilder($"<?xml version=\"1.0\" encoding=\"UTF-8\"?><JPK xmlns=\"{Ns[v].NamespaceName}\" xmlns:etd=\"http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2016/01/25/eD/DefinicjeTypy/\">" +
                $"<Naglowek><KodFormularza kodSystemowy=\"JPK_VAT ({v})\" wersjaSchemy=\"{(v == 3 ? "1-1" : "1-0")}\">{(debug ? "JPK_VAT_DEBUG" : "JPK_VAT")}</KodFormularza><WariantFormularza>{v}</WariantFormularza>" +
                $"<CelZlozenia>{(v == 3 ? 0 : 1)}</CelZlozenia><DataWytworzeniaJPK>2024-02-01T10:00:00</DataWytworzeniaJPK><DataOd>2024-01-01</DataOd><DataDo>2024-01-31</DataDo>");
            // Variant 3 ends the header with a system name and uses a flat Podmiot1 with NIP and
            // name; the others add currency, office code, the etd identifier and an address.
            if (v == 3)
                x.Append("<NazwaSystemu>System</NazwaSystemu></Naglowek><Podmiot1><NIP>1111111111</NIP><PelnaNazwa>Firma</PelnaNazwa></Podmiot1>");
            else
                x.Append("<DomyslnyKodWaluty>PLN</DomyslnyKodWaluty><KodUrzedu>1471</KodUrzedu></Naglowek><Podmiot1><IdentyfikatorPodmiotu><etd:NIP>1111111111</etd:NIP>" +
                    "<etd:PelnaNazwa>Firma</etd:PelnaNazwa></IdentyfikatorPodmiotu><AdresPodmiotu>" + string.Concat(new[] { "KodKraju>PL", "Wojewodztwo>mazowieckie", "Powiat>Warszawa",
                    "Gmina>Warszawa", "NrDomu>1", "Miejscowosc>Warszawa", "KodPocztowy>00-001" }.Select(e => $"<{p}{e}</{p}{e.Split('>')[0]}>")) + "</AdresPodmiotu></Podmiot1>");
            // The document number is FV/ followed by the K_20 text, so repeated K_20 values give
            // repeated document numbers; variants 2 and 3 add K_39 = 1.00.
            for (int i = 0; i < k20.Length; i++)
                x.Append($"<SprzedazWiersz{typ}><LpSprzedazy>{i + 1}</LpSprzedazy>" + (v == 1
                    ? $"<DataWystawienia>2024-01-05</DataWystawienia><NrDokumentu>FV/{k20[i]}</NrDokumentu>{kp}<K_19>100.00</K_19><K_20>{k20[i]}</K_20>"
                    : $"<NrKontrahenta>5260001246</NrKontrahenta><NazwaKontrahenta>Nabywca</NazwaKontrahenta><AdresKontrahenta>Adres</AdresKontrahenta><DowodSprzedazy>FV/{k20[i]}</DowodSprzedazy>{kp}" +
                      $"<DataWystawienia>2024-01-05</DataWystawienia><K_19>100.00</K_19><K_20>{k20[i]}</K_20><K_39>1.00</K_39>") + "</SprzedazWiersz>");
            // The sales control counts the rows but keeps a fixed tax of 23.00. The single
            // purchase row FZ/1 carries 50.00/11.50 as K_42/K_43 in variant 1, and as K_43/K_44
            // plus K_50 = 2.00 otherwise.
            x.Append($"<SprzedazCtrl><LiczbaWierszySprzedazy>{k20.Length}</LiczbaWierszySprzedazy><PodatekNalezny>23.00</PodatekNalezny></SprzedazCtrl><ZakupWiersz{typ}><LpZakupu>1</LpZakupu>" + (v == 1
                ? $"<NazwaWystawcy>Dostawca</NazwaWystawcy><AdresWystawcy>Adres</AdresWystawcy><NrIdWystawcy>5260001246</NrIdWystawcy><NrFaktury>FZ/1</NrFaktury>{kp}<K_42>50.00</K_42><K_43>11.50</K_43>"
                : $"<NrDostawcy>5260001246</NrDostawcy><NazwaDostawcy>Dostawca</NazwaDostawcy><AdresDostawcy>Adres</AdresDostawcy><DowodZakupu>FZ/1</DowodZakupu>{kp}<DataZakupu>2024-01-05</DataZakupu>" +
                  "<K_43>50.00</K_43><K_44>11.50</K_44><K_50>2.00</K_50>") +
                "</ZakupWiersz><ZakupCtrl><LiczbaWierszyZakupow>1</LiczbaWierszyZakupow><PodatekNaliczony>11.50</PodatekNaliczony></ZakupCtrl></JPK>");
            string path = TempFile("vat.xml");
            File.WriteAllText(path, x.ToString());
            return path;
        }

        /// <summary>
        /// Returns the given columns of one row in order, ready to compare with an object array.
        /// </summary>
        private static object[] Cells(ExcelWorksheet sheet, int row, params int[] columns)
        {
            return columns.Select(c => sheet.Cells[row, c].Value).ToArray();
        }

        [Fact]
        public void NewVat3TemplateHoldsHeaderAndCompanyData()
        {
            using (var package = NewTemplate(JpkType.VAT3, "nowy.xlsx"))
            {
                var naglowek = Sheet(package, "Nagłówek");
                Assert.Equal(new object[] { "JPK_VAT", "JPK_VAT (3)", "1-1", "3" }, new[] { "B5", "B6", "B7", "B8" }.Select(c => naglowek.Cells[c].Value));
                Assert.True(Helper.checkIfSchemaIsValid((string)naglowek.Cells["B5"].Value, (string)naglowek.Cells["B8"].Value, (string)naglowek.Cells["B7"].Value));
                // Variant 3 has no office code; B15 holds the system name and E7 an e-mail
                // address.
                Assert.Equal(new object[] { "System", "Firma Testowa Sp. z o.o.", "1111111111", "biuro@firma.example" }, new[] { "B15", "E5", "E6", "E7" }.Select(c => naglowek.Cells[c].Value));
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void ExcelToJpkWritesValidFile(int v)
        {
            // Two rows with K_20 of 23.0 and 4.6.
            string xlsx = Workbook(v, 23.0, 4.6), xml = TempFile("vat.xml");

            Assert.True(ExcelToJpk(v, xlsx, xml));

            var jpk = XDocument.Load(xml).Root;
            XNamespace ns = Ns[v];
            // Found by local name because variants 1 and 2 place NIP in the etd namespace and
            // variant 3 in the main one.
            Assert.Equal("1111111111", jpk.Descendants().First(e => e.Name.LocalName == "NIP").Value);
            var sprzedaz = jpk.Elements(ns + "SprzedazWiersz").ToList();
            Assert.Equal(new[] { "FV/1", "FV/2" }, sprzedaz.Select(w => (string)w.Element(ns + (v == 1 ? "NrDokumentu" : "DowodSprzedazy"))));
            Assert.Equal(new[] { "2024-01-05", "2024-01-05" }, sprzedaz.Select(w => (string)w.Element(ns + "DataWystawienia")));
            Assert.Equal(new[] { "23.00", "4.60" }, sprzedaz.Select(w => (string)w.Element(ns + "K_20")));
            // Two sales rows and a tax total of 27.60 = 23.00 + 4.60.
            Assert.Equal(new[] { "2", "27.60" }, jpk.Element(ns + "SprzedazCtrl").Elements().Select(e => e.Value));
            Assert.Equal(new[] { "FZ/1", "FZ/2" }, jpk.Elements(ns + "ZakupWiersz").Select(w => (string)w.Element(ns + (v == 1 ? "NrFaktury" : "DowodZakupu"))));
            // Two purchase rows, each with 11.50 tax, give 23.00.
            Assert.Equal(new[] { "2", "23.00" }, jpk.Element(ns + "ZakupCtrl").Elements().Select(e => e.Value));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
                Assert.Equal(new object[] { 2.0, "2", 27.6 }, Cells(Sheet(package, "Sprzedaż"), 6, 2).Concat(Cells(Sheet(package, "Sprzedaż"), 2, 1, 2)));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void ExcelToJpkRefusesBadValuesAndMarksThemInWorkbook(int v)
        {
            // an amount that is not a number: the reader stops and marks the row
            string xlsx = Workbook(v, 10.0, "dziesięć");
            // Only the second sales row has the bad K_20.
            Assert.False(ExcelToJpk(v, xlsx, TempFile("vat.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                Assert.Null(Sheet(package, "Sprzedaż").Cells["A5"].Value);
                Assert.Contains("K_20", (string)Sheet(package, "Sprzedaż").Cells["A6"].Value);
            }

            // a NIP and a buyer name the schema refuses: the validator writes both errors
            xlsx = Workbook(v, 10.0, 20.0);
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                // A five-digit NIP is refused at header level, and the 241-character buyer name
                // (column F in variant 1, D otherwise) at row level.
                Sheet(package, "Nagłówek").Cells["E6"].Value = "12345";
                Sheet(package, "Sprzedaż").Cells[6, v == 1 ? 6 : 4].Value = new string('x', 241);
                package.Save();
            }
            Assert.False(ExcelToJpk(v, xlsx, TempFile("vat2.xml")));
            // No XML file is left when validation fails.
            Assert.False(File.Exists(TempFile("vat2.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                Assert.Contains("NIP", (string)Sheet(package, "Walidacja").Cells["B3"].Value);
                Assert.True(string.IsNullOrEmpty((string)Sheet(package, "Sprzedaż").Cells["A5"].Value));
                Assert.Contains(v == 1 ? "NazwaNabywcy" : "NazwaKontrahenta", (string)Sheet(package, "Sprzedaż").Cells["A6"].Value);
            }

            // variant 1 alone wants at least one row in each sheet
            if (v == 1)
            {
                // No rows at all; variant 1 reports the empty purchase sheet in B7 of the
                // validation sheet.
                xlsx = Workbook(v);
                Assert.False(ExcelToJpk(v, xlsx, TempFile("vat3.xml")));
                using (var package = new ExcelPackage(new FileInfo(xlsx)))
                    Assert.Contains("Zakup", (string)Sheet(package, "Walidacja").Cells["B7"].Value);
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void JpkToExcelWritesRowsSchemaErrorsAndDuplicates(int v)
        {
            string xlsx = TempFile("wynik.xlsx");
            int o = v == 1 ? 0 : 1;

            // Rows 1 and 3 share document FV/23.00, and row 2's "abc" breaks the schema.
            string output = JpkToExcel(v, false, JpkFile(v, false, "23.00", "abc", "23.00"), xlsx);

            // The returned text lists the repeated document number and leaves out the unique one.
            Assert.Contains("FV/23.00", output);
            Assert.DoesNotContain("FV/abc", output);
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                var naglowek = Sheet(package, "Nagłówek");
                Assert.Equal(new object[] { "JPK_VAT", "1111111111", "Firma" }, new[] { "B5", "E6", "E5" }.Select(c => naglowek.Cells[c].Value));
                // The header is valid, so the header error cell stays empty.
                Assert.Null(Sheet(package, "Walidacja").Cells["B2"].Value);
                var s = Sheet(package, "Sprzedaż");
                // In row 5 the error cell is null, K_1 is text, and the document, K_19 and K_20
                // sit at the shifted columns.
                Assert.Equal(new object[] { null, "1", "FV/23.00", 100.0, 23.0 }, Cells(s, 5, 1, 2, 5 + o, 17 + o, 18 + o));
                Assert.Contains("K_20", (string)s.Cells[6, 1].Value);
                // A2 = 3 rows and B2 = 23.00 come from the control element, not from summing the
                // rows.
                Assert.Equal(new object[] { 3.0, 23.0 }, Cells(s, 2, 1, 2));
                Assert.Equal(new object[] { "FZ/1", 50.0, 11.5 }, Cells(Sheet(package, "Zakup"), 5, 6, 8 + o, 9 + o));
                if (v > 1)
                    Assert.Equal(new object[] { 1.0, 2.0 }, new[] { s.Cells[5, 38].Value, Sheet(package, "Zakup").Cells[5, 16].Value });
            }
        }

        /// <summary>
        /// A debug file carries JPK_VAT_DEBUG and KodPodatku, which the production schemas its
        /// readers validate against do not allow: the values are still written and the schema
        /// errors land in the header and row error cells.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void DebugJpkToExcelWritesRowsWithTaxCode(int v)
        {
            string xlsx = TempFile("debug.xlsx");
            int o = v == 1 ? 0 : 1;

            // Null because FV/23.00 and FV/4.60 do not repeat.
            Assert.Null(JpkToExcel(v, true, JpkFile(v, true, "23.00", "4.60"), xlsx));

            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                Assert.Equal(new object[] { "JPK_VAT_DEBUG", $"JPK_VAT ({v})", "1111111111" }, new[] { "B5", "B6", "E6" }.Select(c => Sheet(package, "Nagłówek").Cells[c].Value));
                Assert.Contains("KodFormularza", (string)Sheet(package, "Walidacja").Cells["B2"].Value);
                var s = Sheet(package, "Sprzedaż");
                // The debug layout puts KodPodatku right after the document, shifting K_19/K_20 to
                // 18+o/19+o.
                Assert.Equal(new object[] { "1", "FV/23.00", "A", 100.0, 23.0 }, Cells(s, 5, 2, 5 + o, 6 + o, 18 + o, 19 + o));
                Assert.Equal(new object[] { "FV/4.60", 4.6 }, Cells(s, 6, 5 + o, 19 + o));
                Assert.Contains("KodPodatku", (string)s.Cells[5, 1].Value);
                var z = Sheet(package, "Zakup");
                // In purchase rows the document is in F and KodPodatku in G, so the amounts move
                // to 9+o/10+o.
                Assert.Equal(new object[] { "FZ/1", "A", 50.0, 11.5 }, Cells(z, 5, 6, 7, 9 + o, 10 + o));
                if (v > 1)
                    Assert.Equal(new object[] { 1.0, 2.0 }, new[] { s.Cells[5, 39].Value, z.Cells[5, v == 2 ? 17 : 18].Value });
            }
        }

        [Fact]
        public void Vat2FileConvertsIntoVat3Workbook()
        {
            string xlsx = TempFile("vat3.xlsx");

            // The variant 2 reader feeds the variant 3 writer; with no repeated documents this
            // pair returns "" rather than null.
            Assert.Equal("", JpkToExcel(new XmlReaders.Vat2Reader(JpkFile(2, false, "23.00", "4.60"), true), new ExcelWriters.Vat3From2Writer(TempFile("t.xlsx")), xlsx));

            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                var naglowek = Sheet(package, "Nagłówek");
                Assert.Equal(new object[] { "JPK_VAT", "JPK_VAT (3)", "1-1", "3", "1111111111" }, new[] { "B5", "B6", "B7", "B8", "E6" }.Select(c => naglowek.Cells[c].Value));
                // Row 6 follows the variant 3 layout: NIP in C, document in F, date in G, K_20 in
                // S and K_39 in AL.
                Assert.Equal(new object[] { null, "2", "5260001246", "FV/4.60", "2024-01-05", 4.6, 1.0 }, Cells(Sheet(package, "Sprzedaż"), 6, 1, 2, 3, 6, 7, 19, 38));
                // The purchase K_44 lands in column J (9+1) and K_50 in column P.
                Assert.Equal(new object[] { "FZ/1", 11.5, 2.0 }, Cells(Sheet(package, "Zakup"), 5, 6, 10, 16));
                // variant 2 has no system name, which variant 3 needs
                naglowek.Cells["B15"].Value = "System";
                package.Save();
            }

            string xml = TempFile("vat3.xml");
            // The converted workbook goes through the variant 3 trio and keeps both K_20 values.
            Assert.True(ExcelToJpk(3, xlsx, xml));
            XNamespace ns = Ns[3];
            Assert.Equal(new[] { "23.00", "4.60" }, XDocument.Load(xml).Root.Elements(ns + "SprzedazWiersz").Select(w => (string)w.Element(ns + "K_20")));
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(3)]
        public void DemoKeepsOnlyTheFirstRows(int v)
        {
            Assert.True(AppConfig.Client.IsDemo);

            string xml = TempFile("demo.xml");
            // Three rows go in; only DemoCreatorLinesNo sales rows come out.
            Assert.True(ExcelToJpk(v, Workbook(v, 1.0, 2.0, 3.0), xml));
            Assert.Equal(AppConfig.DemoCreatorLinesNo, XDocument.Load(xml).Root.Elements(Ns[v] + "SprzedazWiersz").Count());

            var rows = new[] { "1.00", "2.00", "3.00", "4.00", "5.00", "6.00" };
            foreach (bool debug in new[] { false, true })
            {
                // The same six-row file is read in both the normal and the debug form.
                JpkToExcel(v, debug, JpkFile(v, debug, rows), TempFile("demo.xlsx"));
                using (var package = new ExcelPackage(new FileInfo(TempFile("demo.xlsx"))))
                    Assert.Equal(4 + AppConfig.DemoLinesNo, Sheet(package, "Sprzedaż").Dimension.End.Row);
            }
        }

        [Fact]
        public void DemoReadsTheWholeFileInOneChunk()
        {
            using (var reader = new XmlReaders.Vat3Reader(JpkFile(3, false, "1.00", "2.00", "3.00"), true))
            {
                // An argument of 1 still yields a finished load with all three sales rows and the
                // single purchase row.
                var model = (Models.VAT3.VatModel)reader.Read(1);
                Assert.True(model.LoadFinished);
                Assert.Equal(new[] { "1.00", "2.00", "3.00" }, model.Sprzedaz.Select(w => w.K_20));
                Assert.Single(model.Zakup);
            }
        }
    }
}
