/*
 * Checks JPK_V7M and JPK_V7K conversions in both directions, the V7M debug form, and conversion
 * between the V7 forms and VAT-3. JpkFile writes a V7 file from sales and purchase fragments built
 * by Sprzedaz and Zakup, and Vat3File writes a VAT-3 file. FilledWorkbook fills a new template at
 * fixed cell addresses. The form name picks reader, writer and validator, which run through the
 * base-class ExcelToJpk and JpkToExcel. Tests then check the produced XML, the workbook cells, the
 * row and Walidacja error cells, and the duplicate-document text that JpkToExcel returns, whose
 * expected form Duplicates builds from localized strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
    /// <summary>
    /// JPK_V7M and JPK_V7K (the same layout; V7K adds the quarter), the V7M debug form and the
    /// V7M/V7K ⇄ VAT-3 conversions.
    /// </summary>
    public class V7Tests : JpkTest
    {
        /// <summary>
        /// The two forms share the namespace path and differ only in the last segment.
        /// </summary>
        private static XNamespace Ns(string form) { return "http://crd.gov.pl/wzor/2020/05/08/" + (form == "V7K" ? "9394/" : "9393/"); }

        /// <summary>A V7M/V7K file; the rows are built with Sprzedaz and Zakup.</summary>
        private string JpkFile(string form, string sprzedaz, string zakup, string kod = "JPK_VAT", string urzad = "1471")
        {
            // V7K adds Kwartal to the declaration header. kod replaces the KodFormularza text, and
            // urzad the office code, so tests can inject a debug code or a refused office.
            bool k = form == "V7K";
            string path = TempFile(form + ".xml");
            // Declaration values and both control blocks are fixed: 2 rows and 115.00 for sales, 2
            // rows and 100.00 for purchases, whatever fragments are passed.
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                $"<JPK xmlns=\"{Ns(form)}\" xmlns:etd=\"http://crd.gov.pl/xml/schematy/dziedzinowe/mf/2020/03/11/eD/DefinicjeTypy/\">" +
                $"<Naglowek><KodFormularza kodSystemowy=\"JPK_{form} (1)\" wersjaSchemy=\"1-2E\">{kod}</KodFormularza><WariantFormularza>1</WariantFormularza>" +
                "<DataWytworzeniaJPK>2024-02-01T10:00:00</DataWytworzeniaJPK><NazwaSystemu>System</NazwaSystemu><CelZlozenia poz=\"P_7\">1</CelZlozenia>" +
                $"<KodUrzedu>{urzad}</KodUrzedu><Rok>2024</Rok><Miesiac>3</Miesiac></Naglowek>" +
                "<Podmiot1 rola=\"Podatnik\"><OsobaFizyczna><etd:NIP>1111111111</etd:NIP><etd:ImiePierwsze>Jan</etd:ImiePierwsze><etd:Nazwisko>Nowak</etd:Nazwisko>" +
                "<etd:DataUrodzenia>1980-05-01</etd:DataUrodzenia><Email>jan@firma.example</Email></OsobaFizyczna></Podmiot1>" +
                "<Deklaracja><Naglowek><KodFormularzaDekl kodSystemowy=\"VAT-7 (21)\" kodPodatku=\"VAT\" rodzajZobowiazania=\"Z\" wersjaSchemy=\"1-2E\">VAT-7</KodFormularzaDekl>" +
                $"<WariantFormularzaDekl>21</WariantFormularzaDekl>{(k ? "<Kwartal>1</Kwartal>" : "")}</Naglowek>" +
                "<PozycjeSzczegolowe><P_15>500</P_15><P_16>115</P_16><P_38>115</P_38><P_51>15</P_51></PozycjeSzczegolowe><Pouczenia>1</Pouczenia></Deklaracja>" +
                $"<Ewidencja>{sprzedaz}<SprzedazCtrl><LiczbaWierszySprzedazy>2</LiczbaWierszySprzedazy><PodatekNalezny>115.00</PodatekNalezny></SprzedazCtrl>" +
                $"{zakup}<ZakupCtrl><LiczbaWierszyZakupow>2</LiczbaWierszyZakupow><PodatekNaliczony>100.00</PodatekNaliczony></ZakupCtrl></Ewidencja></JPK>");
            return path;
        }

        /// <summary>
        /// One sales row per K_16 value. A null dowod gives FS/1, FS/2 and so on, while a given
        /// number is repeated on every row, which produces duplicate documents.
        /// </summary>
        private static string Sprzedaz(string dowod, params string[] k16)
        {
            // The date is "2024-03-0" plus i + 1, so up to nine rows give valid dates; the
            // counterparty number ends in the row index.
            return string.Concat(k16.Select((k, i) => $"<SprzedazWiersz><LpSprzedazy>{i + 1}</LpSprzedazy><NrKontrahenta>222222222{i}</NrKontrahenta>" +
                $"<NazwaKontrahenta>Odbiorca {i + 1}</NazwaKontrahenta><DowodSprzedazy>{dowod ?? "FS/" + (i + 1)}</DowodSprzedazy><DataWystawienia>2024-03-0{i + 1}</DataWystawienia>" +
                $"<GTU_01>1</GTU_01><K_15>500.00</K_15><K_16>{k}</K_16></SprzedazWiersz>"));
        }

        /// <summary>
        /// One purchase row per document number, all from supplier 3333333333, so a repeated number
        /// is a duplicate from that supplier.
        /// </summary>
        private static string Zakup(params string[] dowody)
        {
            return string.Concat(dowody.Select((d, i) => $"<ZakupWiersz><LpZakupu>{i + 1}</LpZakupu><NrDostawcy>3333333333</NrDostawcy><NazwaDostawcy>Dostawca</NazwaDostawcy>" +
                $"<DowodZakupu>{d}</DowodZakupu><DataZakupu>2024-03-10</DataZakupu><K_42>200.00</K_42><K_43>46.00</K_43><K_46>4.00</K_46></ZakupWiersz>"));
        }

        /// <summary>
        /// Anything other than "V7K" maps to V7M.
        /// </summary>
        private static JpkType Type(string form) { return form == "V7K" ? JpkType.V7K : JpkType.V7M; }

        /// <summary>The K_16 of the sales rows, then the document numbers of the purchases.</summary>
        private static IEnumerable<string> Rows(Model model)
        {
            // V7K is checked first. When the model is neither type, m is null and the call throws
            // NullReferenceException.
            var k = model as Models.V7K.V7KModel;
            var m = model as Models.V7M.V7MModel;
            // Sales K_16 values come before purchase numbers, so one list covers both registers in
            // file order.
            return k != null ? k.Sprzedaz.Select(w => w.K_16).Concat(k.Zakup.Select(w => w.DowodZakupu))
                : m.Sprzedaz.Select(w => w.K_16).Concat(m.Zakup.Select(w => w.DowodZakupu));
        }

        /// <summary>
        /// Expected duplicate report: the sales header, the number, the purchase header, the
        /// number, a second text and the supplier number. The texts come from LanguageHelper, so
        /// they follow the current language.
        /// </summary>
        private static string Duplicates(string sprzedaz, string zakup)
        {
            return LanguageHelper.getName("walidacja_vat_duplikat_sprzedaz") + " \n" + sprzedaz + "\n" +
                LanguageHelper.getName("walidacja_vat_duplikat_zakup") + " \n" + zakup + LanguageHelper.getName("walidacja_vat_duplikat_zakup_2") + "3333333333\n";
        }

        /// <summary>A new template filled as a user fills it: the period, the office, two sales and two purchases.</summary>
        private string FilledWorkbook(string form, object dataWystawienia2 = null, string kodKraju = null, int sprzedazRows = 2)
        {
            // V7K inserts the quarter at B14, which shifts the office cell from B16 to B17.
            bool k = form == "V7K";
            // The returned path is TempFile of the same name handed to NewTemplate.
            string path = TempFile(form + ".xlsx");
            using (var package = NewTemplate(Type(form), form + ".xlsx"))
            {
                var naglowek = Sheet(package, "Nagłówek");
                // Year and month are numbers; the writer turns them into "2024" and "3".
                naglowek.Cells["B12"].Value = 2024.0;
                naglowek.Cells["B13"].Value = 3.0;
                if (k) naglowek.Cells["B14"].Value = 1.0;
                naglowek.Cells[k ? "B17" : "B16"].Value = "1471";
                var deklaracja = Sheet(package, "Deklaracja");
                deklaracja.Cells["C8"].Value = 1000.0;   // P_15
                deklaracja.Cells["D8"].Value = 230.0;    // P_16
                deklaracja.Cells["D23"].Value = 230.0;   // P_38
                deklaracja.Cells["D36"].Value = 184.0;   // P_51
                deklaracja.Cells["D54"].Value = 0.0;     // P_69
                var sprzedaz = Sheet(package, "Sprzedaż");
                // Sales rows start at row 6. Column 3 is the country code and stays empty when
                // kodKraju is null.
                for (int i = 0; i < sprzedazRows; i++)
                {
                    int r = 6 + i;
                    sprzedaz.Cells[r, 3].Value = kodKraju;
                    sprzedaz.Cells[r, 4].Value = "222222222" + i;
                    sprzedaz.Cells[r, 5].Value = "Odbiorca " + (i + 1);
                    sprzedaz.Cells[r, 6].Value = "FS/" + (i + 1);
                    // dataWystawienia2 replaces only the second row's date, so tests can place an
                    // unreadable value on one row.
                    sprzedaz.Cells[r, 7].Value = i == 1 && dataWystawienia2 != null ? dataWystawienia2 : new DateTime(2024, 3, 1 + i);
                    sprzedaz.Cells["J" + r].Value = 1.0;       // GTU_01
                    sprzedaz.Cells["AP" + r].Value = 500.0;    // K_15
                    // K_16 of 115 on each row gives the expected SprzedazCtrl sum of 230.00.
                    sprzedaz.Cells["AQ" + r].Value = 115.0;    // K_16
                }
                var zakup = Sheet(package, "Zakup");
                // Two purchases with K_43 of 46 each give the ZakupCtrl sum of 92.00.
                for (int i = 0; i < 2; i++)
                {
                    int r = 6 + i;
                    zakup.Cells[r, 4].Value = "3333333333";
                    zakup.Cells[r, 5].Value = "Dostawca";
                    zakup.Cells[r, 6].Value = "FZ/" + (i + 1);
                    zakup.Cells[r, 7].Value = new DateTime(2024, 3, 10);
                    zakup.Cells["N" + r].Value = 200.0;   // K_42
                    zakup.Cells["O" + r].Value = 46.0;    // K_43
                }
                package.Save();
            }
            return path;
        }

        private static bool ExcelToJpk(string form, string xlsx, string xml)
        {
            // Reader, writer and validator of one form, all built on the same workbook path.
            return form == "V7K"
                ? ExcelToJpk(new ExcelReaders.V7KReader(xlsx), new XmlWriters.V7KWriter(xlsx), new V7KValidator(xlsx), xml)
                : ExcelToJpk(new ExcelReaders.V7MReader(xlsx), new XmlWriters.V7MWriter(xlsx), new V7MValidator(xlsx), xml);
        }

        private static XmlReaders.Reader XmlReader(string form, string path)
        {
            // The V7K or V7M reader on the given file.
            return form == "V7K" ? (XmlReaders.Reader)new XmlReaders.V7KReader(path, true) : new XmlReaders.V7MReader(path, true);
        }

        /// <summary>
        /// The V7K or V7M Excel writer on the given scratch path.
        /// </summary>
        private static ExcelWriters.Writer ExcelWriter(string form, string path)
        {
            return form == "V7K" ? (ExcelWriters.Writer)new ExcelWriters.V7KWriter(path) : new ExcelWriters.V7MWriter(path);
        }

        [Theory, InlineData("V7M"), InlineData("V7K")]
        public void NewTemplateHoldsHeaderAndCompanyData(string form)
        {
            // The template is created as in FilledWorkbook but left unfilled.
            using (var package = NewTemplate(Type(form), "nowy.xlsx"))
            {
                var naglowek = Sheet(package, "Nagłówek");
                Assert.Equal(new object[] { "JPK_VAT", $"JPK_{form} (1)", "1-2E", "1" }, new[] { "B5", "B6", "B7", "B8" }.Select(c => naglowek.Cells[c].Value));
                // Checks the schema using the template's own B5, B8 and B7 values.
                Assert.True(Helper.checkIfSchemaIsValid((string)naglowek.Cells["B5"].Value, (string)naglowek.Cells["B8"].Value, (string)naglowek.Cells["B7"].Value));
                // NazwaSystemu moves down one row in V7K because of the quarter.
                Assert.Equal("System", naglowek.Cells[form == "V7K" ? "B16" : "B15"].Value);
                Assert.Equal("Firma Testowa Sp. z o.o.", naglowek.Cells["E13"].Value);
                Assert.Equal("1111111111", naglowek.Cells["E19"].Value);
                Assert.Equal("biuro@firma.example", naglowek.Cells["E20"].Value);
            }
        }

        [Theory, InlineData("V7M"), InlineData("V7K")]
        public void ExcelToJpkWritesValidFile(string form)
        {
            string xml = TempFile("out.xml");

            // True means the whole Excel-to-XML chain succeeded and the file exists.
            Assert.True(ExcelToJpk(form, FilledWorkbook(form), xml));

            XNamespace ns = Ns(form);
            var jpk = XDocument.Load(xml).Root;
            var naglowek = jpk.Element(ns + "Naglowek");
            Assert.Equal($"JPK_{form} (1)", (string)naglowek.Element(ns + "KodFormularza").Attribute("kodSystemowy"));
            Assert.Equal(new[] { "1471", "2024", "3" }, new[] { "KodUrzedu", "Rok", "Miesiac" }.Select(n => (string)naglowek.Element(ns + n)));
            // The template's company is written as OsobaNiefizyczna, unlike the OsobaFizyczna in
            // the hand-made files.
            Assert.Equal("1111111111", (string)jpk.Element(ns + "Podmiot1").Element(ns + "OsobaNiefizyczna").Element(ns + "NIP"));
            var deklaracja = jpk.Element(ns + "Deklaracja");
            // The quarter is written only for V7K; a missing element casts to null.
            Assert.Equal(form == "V7K" ? "1" : null, (string)deklaracja.Element(ns + "Naglowek").Element(ns + "Kwartal"));
            // Declaration amounts are written as whole numbers: 1000.0 becomes "1000".
            Assert.Equal(new[] { "1000", "230", "230", "184", "0" }, new[] { "P_15", "P_16", "P_38", "P_51", "P_69" }.Select(n => (string)deklaracja.Element(ns + "PozycjeSzczegolowe").Element(ns + n)));
            var ewidencja = jpk.Element(ns + "Ewidencja");
            var sprzedaz = ewidencja.Elements(ns + "SprzedazWiersz").ToList();
            Assert.Equal(new[] { "FS/1", "FS/2" }, sprzedaz.Select(w => (string)w.Element(ns + "DowodSprzedazy")));
            Assert.Equal(new[] { "2024-03-01", "2024-03-02" }, sprzedaz.Select(w => (string)w.Element(ns + "DataWystawienia")));
            Assert.Equal(new[] { "1", "500.00", "115.00" }, new[] { "GTU_01", "K_15", "K_16" }.Select(n => (string)sprzedaz[1].Element(ns + n)));
            // Controls are computed from the rows: 2 × 115 = 230.00 for sales, and 2 × 46 = 92.00
            // for purchases below.
            Assert.Equal(new[] { "2", "230.00" }, ewidencja.Element(ns + "SprzedazCtrl").Elements().Select(e => e.Value));
            Assert.Equal(new[] { "FZ/1", "FZ/2" }, ewidencja.Elements(ns + "ZakupWiersz").Select(w => (string)w.Element(ns + "DowodZakupu")));
            Assert.Equal(new[] { "2", "92.00" }, ewidencja.Element(ns + "ZakupCtrl").Elements().Select(e => e.Value));
        }

        [Theory, InlineData("V7M"), InlineData("V7K")]
        public void ExcelToJpkRefusesBadValuesAndMarksThemInWorkbook(string form)
        {
            // a date the reader cannot read: the reader stops and marks the row
            string xlsx = FilledWorkbook(form, dataWystawienia2: "32.13.2024");
            Assert.False(ExcelToJpk(form, xlsx, TempFile("a.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                var sprzedaz = Sheet(package, "Sprzedaż");
                Assert.Null(sprzedaz.Cells["A6"].Value);
                // The reader marks row 7 with a message naming the column, and column B holds its
                // ordinal 2.0.
                Assert.Contains("Data Wystawienia", (string)sprzedaz.Cells["A7"].Value);
                Assert.Equal(2.0, sprzedaz.Cells["B7"].Value);
            }

            // a country code the schema refuses: the validator stops, writes the row errors and saves no file
            xlsx = FilledWorkbook(form, kodKraju: "pl");
            Assert.False(ExcelToJpk(form, xlsx, TempFile("b.xml")));
            Assert.False(File.Exists(TempFile("b.xml")));
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                Assert.Contains("KodKrajuNadaniaTIN", (string)Sheet(package, "Sprzedaż").Cells["A6"].Value);
                Assert.Contains("KodKrajuNadaniaTIN", (string)Sheet(package, "Sprzedaż").Cells["A7"].Value);
                // Purchases stay unmarked and Walidacja B2 holds an empty string rather than null.
                Assert.Null(Sheet(package, "Zakup").Cells["A6"].Value);
                Assert.Empty((string)Sheet(package, "Walidacja").Cells["B2"].Value);
            }
        }

        [Theory, InlineData("V7M"), InlineData("V7K")]
        public void JpkToExcelWritesRegistersAndSchemaErrors(string form)
        {
            string xlsx = TempFile("wynik.xlsx");

            // Sales share FS/1 and the second K_16 has three decimals; purchases share FZ/1;
            // office "14" fails the schema.
            string output = JpkToExcel(XmlReader(form, JpkFile(form, Sprzedaz("FS/1", "115.00", "1.234"), Zakup("FZ/1", "FZ/1"), urzad: "14")), ExcelWriter(form, TempFile("t.xlsx")), xlsx);

            // The returned text is the duplicate report alone; schema errors go into the workbook.
            Assert.Equal(Duplicates("FS/1", "FZ/1"), output);
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                var naglowek = Sheet(package, "Nagłówek");
                Assert.Equal(new object[] { "JPK_VAT", $"JPK_{form} (1)", "2024", "3" }, new[] { "B5", "B6", "B12", "B13" }.Select(c => naglowek.Cells[c].Value));
                // Only V7K fills the quarter cell.
                Assert.Equal(form == "V7K" ? "1" : null, naglowek.Cells["B14"].Value);
                // First name, surname, birth date and NIP of the person appear as strings.
                Assert.Equal(new object[] { "Jan", "Nowak", "1980-05-01", "1111111111" }, new[] { "E15", "E16", "E17", "E19" }.Select(c => naglowek.Cells[c].Value));
                Assert.Equal(new object[] { "500", "115", "115", "15" }, new[] { "C8", "D8", "D23", "D36" }.Select(c => Sheet(package, "Deklaracja").Cells[c].Value));
                var sprzedaz = Sheet(package, "Sprzedaż");
                // Ordinal, counterparty and document fields come back as strings, and the empty
                // country as null.
                Assert.Equal(new object[] { null, "1", null, "2222222220", "Odbiorca 1", "FS/1", "2024-03-01" }, Enumerable.Range(1, 7).Select(c => sprzedaz.Cells[6, c].Value));
                Assert.Equal(new object[] { 1.0, 500.0, 115.0 }, new[] { "J6", "AP6", "AQ6" }.Select(c => sprzedaz.Cells[c].Value));
                Assert.Contains(":K_16'", (string)sprzedaz.Cells["A7"].Value);
                // The refused K_16 is still written as 1.234, with the error in A7.
                Assert.Equal(1.234, sprzedaz.Cells["AQ7"].Value);
                // B2 holds 115.0, which equals the file's PodatekNalezny, not 115 + 1.234 =
                // 116.234.
                Assert.Equal(new object[] { 2.0, 115.0 }, new[] { "A2", "B2" }.Select(c => sprzedaz.Cells[c].Value));
                var zakup = Sheet(package, "Zakup");
                Assert.Equal(new object[] { null, "FZ/1", "2024-03-10", 200.0, 46.0, 4.0 }, new[] { "A7", "F7", "G7", "N7", "O7", "R7" }.Select(c => zakup.Cells[c].Value));
                Assert.Null(zakup.Cells["A6"].Value);
                // The office error lands in Walidacja B2.
                Assert.Contains(":KodUrzedu'", (string)Sheet(package, "Walidacja").Cells["B2"].Value);
            }
        }

        /// <summary>
        /// A debug file carries JPK_VAT_DEBUG and K_46_NETTO, which the V7M schema its reader validates
        /// against does not allow: the values are still written and the errors land in the error cells.
        /// </summary>
        [Fact]
        public void DebugJpkToExcelShowsNetAmountsAndSchemaErrors()
        {
            string xlsx = TempFile("debug.xlsx");
            // Inserts K_46_NETTO after the first "</K_46>" only (its length is 7), so the first
            // purchase row carries it and the second does not.
            string rows = Zakup("FZ/1", "FZ/1");
            rows = rows.Insert(rows.IndexOf("</K_46>") + 7, "<K_46_NETTO>20.00</K_46_NETTO>");
            // This time the first sales row has the refused K_16.
            string jpk = JpkFile("V7M", Sprzedaz("FS/1", "1.234", "115.00"), rows, "JPK_VAT_DEBUG");

            string output = JpkToExcel(new XmlReaders.Debug.V7MReader(jpk, true), new ExcelWriters.Debug.V7MWriter(TempFile("t.xlsx")), xlsx);

            // The duplicate report is the same as in the production form.
            Assert.Equal(Duplicates("FS/1", "FZ/1"), output);
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                Assert.Equal(new object[] { "JPK_VAT_DEBUG", "JPK_V7M (1)" }, new[] { "B5", "B6" }.Select(c => Sheet(package, "Nagłówek").Cells[c].Value));
                // The debug form code itself is reported as a schema error.
                Assert.Contains(":KodFormularza'", (string)Sheet(package, "Walidacja").Cells["B2"].Value);
                Assert.Equal("115", Sheet(package, "Deklaracja").Cells["D23"].Value);
                var sprzedaz = Sheet(package, "Sprzedaż");
                Assert.Contains(":K_16'", (string)sprzedaz.Cells["A6"].Value);
                Assert.Equal(new object[] { null, "2", "FS/1", 115.0 }, new[] { "A7", "B7", "F7", "AQ7" }.Select(c => sprzedaz.Cells[c].Value));
                var zakup = Sheet(package, "Zakup");
                // K_46 lands in R6 and its net amount in S6, while T6 stays empty.
                Assert.Equal(new object[] { "FZ/1", 4.0, 20.0, null }, new[] { "F6", "R6", "S6", "T6" }.Select(c => zakup.Cells[c].Value));
                Assert.Contains("'K_46_NETTO'", (string)zakup.Cells["A6"].Value);
                // The purchase without K_46_NETTO has no error.
                Assert.Null(zakup.Cells["A7"].Value);
            }
        }

        [Theory, InlineData("V7M"), InlineData("V7K")]
        public void DemoKeepsOnlyTheFirstRows(string form)
        {
            // Demo limits apply only when the client runs as demo.
            Assert.True(AppConfig.Client.IsDemo);

            string xml = TempFile("demo.xml");
            // Three sales rows go in; both the rows and the control count are capped at
            // DemoCreatorLinesNo.
            Assert.True(ExcelToJpk(form, FilledWorkbook(form, sprzedazRows: 3), xml));
            XNamespace ns = Ns(form);
            var ewidencja = XDocument.Load(xml).Root.Element(ns + "Ewidencja");
            Assert.Equal(AppConfig.DemoCreatorLinesNo, ewidencja.Elements(ns + "SprzedazWiersz").Count());
            Assert.Equal(AppConfig.DemoCreatorLinesNo.ToString(), (string)ewidencja.Element(ns + "SprzedazCtrl").Element(ns + "LiczbaWierszySprzedazy"));

            // Seven entries serve both as K_16 values and as purchase document numbers.
            var rows = Enumerable.Repeat("1.00", 7).ToArray();
            using (var reader = XmlReader(form, JpkFile(form, Sprzedaz(null, rows), Zakup(rows))))
                Assert.Equal(2 * AppConfig.DemoLinesNo, Rows(reader.Read(0)).Count());
        }

        [Theory, InlineData("V7M"), InlineData("V7K")]
        public void ReadingInChunksGivesTheSameRows(string form)
        {
            // Three sales and one purchase, so reads of any size must give four values in file
            // order.
            string path = JpkFile(form, Sprzedaz(null, "1.00", "2.00", "3.00"), Zakup("FZ/1"));
            // Reads until LoadFinished with the given chunk size and collects the rows of every
            // model returned.
            List<string> Chunks(int buffer)
            {
                var rows = new List<string>();
                using (var reader = XmlReader(form, path))
                {
                    Model model;
                    do
                    {
                        model = reader.Read(buffer);
                        rows.AddRange(Rows(model));
                    } while (!model.LoadFinished);
                }
                return rows;
            }

            Assert.Equal(new[] { "1.00", "2.00", "3.00", "FZ/1" }, Chunks(0));
            // Chunks of one row yield exactly what a single read yields.
            Assert.Equal(Chunks(0), Chunks(1));
        }

        // ---- conversions offered by the Creator's JPK → Excel: V7M/V7K file → VAT-3 workbook and back

        private string Vat3File(params string[] k20)
        {
            string path = TempFile("vat3.xml");
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-8\"?><JPK xmlns=\"http://jpk.mf.gov.pl/wzor/2017/11/13/1113/\">" +
                "<Naglowek><KodFormularza kodSystemowy=\"JPK_VAT (3)\" wersjaSchemy=\"1-1\">JPK_VAT</KodFormularza><WariantFormularza>3</WariantFormularza><CelZlozenia>0</CelZlozenia>" +
                "<DataWytworzeniaJPK>2024-02-01T10:00:00</DataWytworzeniaJPK><DataOd>2024-03-01</DataOd><DataDo>2024-03-31</DataDo><NazwaSystemu>System</NazwaSystemu></Naglowek>" +
                "<Podmiot1><NIP>1111111111</NIP><PelnaNazwa>Firma</PelnaNazwa></Podmiot1>" +
                string.Concat(k20.Select((k, i) => $"<SprzedazWiersz><LpSprzedazy>{i + 1}</LpSprzedazy><NrKontrahenta>222222222{i}</NrKontrahenta><NazwaKontrahenta>Odbiorca {i + 1}</NazwaKontrahenta>" +
                    $"<AdresKontrahenta>Adres</AdresKontrahenta><DowodSprzedazy>FS/1</DowodSprzedazy><DataWystawienia>2024-03-0{i + 1}</DataWystawienia><K_19>100.00</K_19><K_20>{k}</K_20></SprzedazWiersz>")) +
                "<SprzedazCtrl><LiczbaWierszySprzedazy>2</LiczbaWierszySprzedazy><PodatekNalezny>23.00</PodatekNalezny></SprzedazCtrl>" +
                string.Concat(k20.Select((k, i) => $"<ZakupWiersz><LpZakupu>{i + 1}</LpZakupu><NrDostawcy>3333333333</NrDostawcy><NazwaDostawcy>Dostawca</NazwaDostawcy><AdresDostawcy>Adres</AdresDostawcy>" +
                    "<DowodZakupu>FZ/1</DowodZakupu><DataZakupu>2024-03-10</DataZakupu><K_45>200.00</K_45><K_46>46.00</K_46><K_50>4.00</K_50></ZakupWiersz>")) +
                "<ZakupCtrl><LiczbaWierszyZakupow>2</LiczbaWierszyZakupow><PodatekNaliczony>100.00</PodatekNaliczony></ZakupCtrl></JPK>");
            return path;
        }

        [Theory, InlineData("V7M"), InlineData("V7K")]
        public void V7FileConvertsIntoVat3Workbook(string form)
        {
            string xlsx = TempFile("vat3.xlsx"), temp = TempFile("t.xlsx");
            // Writers that lay out VAT-3 sheets from a V7K or V7M model.
            var writer = form == "V7K" ? (ExcelWriters.Writer)new ExcelWriters.Vat3FromV7KWriter(temp) : new ExcelWriters.Vat3FromV7MWriter(temp);

            // Same input as the V7-to-workbook test, so the same duplicate report and office error
            // are expected.
            string output = JpkToExcel(XmlReader(form, JpkFile(form, Sprzedaz("FS/1", "115.00", "1.234"), Zakup("FZ/1", "FZ/1"), urzad: "14")), writer, xlsx);

            Assert.Equal(Duplicates("FS/1", "FZ/1"), output);
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                var naglowek = Sheet(package, "Nagłówek");
                // The VAT-3 header takes the creation time into B4 and the purpose code into B10.
                Assert.Equal(new object[] { "JPK_VAT (3)", "2024-02-01T10:00:00", "1", "System", "1111111111" }, new[] { "B6", "B4", "B10", "B15", "E6" }.Select(c => naglowek.Cells[c].Value));
                Assert.Contains(":KodUrzedu'", (string)Sheet(package, "Walidacja").Cells["B2"].Value);
                var sprzedaz = Sheet(package, "Sprzedaż");
                // VAT-3 sales start at row 5 and K_15/K_16 move to columns N/O.
                Assert.Equal(new object[] { null, "1", "2222222220", "Odbiorca 1", null, "FS/1", "2024-03-01", 500.0, 115.0 }, new[] { "A5", "B5", "C5", "D5", "E5", "F5", "G5", "N5", "O5" }.Select(c => sprzedaz.Cells[c].Value));
                // The three-decimal K_16 is marked on row 6.
                Assert.Contains(":K_16'", (string)sprzedaz.Cells["A6"].Value);
                Assert.Equal(new object[] { 2.0, 115.0 }, new[] { "A2", "B2" }.Select(c => sprzedaz.Cells[c].Value));
                var zakup = Sheet(package, "Zakup");
                // Purchases also start at row 5, so row 6 holds ordinal "2"; K_42, K_43 and K_46
                // go to K, L and O.
                Assert.Equal(new object[] { "2", "3333333333", "FZ/1", "2024-03-10", 200.0, 46.0, 4.0 }, new[] { "B6", "C6", "F6", "G6", "K6", "L6", "O6" }.Select(c => zakup.Cells[c].Value));
            }
        }

        [Theory, InlineData("V7M"), InlineData("V7K")]
        public void Vat3FileConvertsIntoV7Workbook(string form)
        {
            bool k = form == "V7K";
            string xlsx = TempFile("v7.xlsx"), temp = TempFile("t.xlsx");
            var writer = k ? (ExcelWriters.Writer)new ExcelWriters.V7KFromVat3Writer(temp) : new ExcelWriters.V7MFromVat3Writer(temp);

            // A VAT-3 reader on two rows, the second with the refused K_20 value 1.234.
            string output = JpkToExcel(new XmlReaders.Vat3Reader(Vat3File("23.00", "1.234"), true), writer, xlsx);

            Assert.Equal(Duplicates("FS/1", "FZ/1"), output);
            using (var package = new ExcelPackage(new FileInfo(xlsx)))
            {
                var naglowek = Sheet(package, "Nagłówek");
                // The VAT-3 purpose code 0 and creation time carry over; NazwaSystemu sits at B16
                // for V7K.
                Assert.Equal(new object[] { $"JPK_{form} (1)", "2024-02-01T10:00:00", "0", "System", "Firma", "1111111111" },
                    new[] { "B6", "B4", "B10", k ? "B16" : "B15", "E13", "E19" }.Select(c => naglowek.Cells[c].Value));
                // VAT-3 has no declaration, so the whole Deklaracja area stays empty.
                Assert.All(Sheet(package, "Deklaracja").Cells["C3:D57"], c => Assert.Null(c.Value));
                var sprzedaz = Sheet(package, "Sprzedaż");
                // K_19 and K_20 become the V7 net and tax columns AT/AU on row 6.
                Assert.Equal(new object[] { null, "1", null, "2222222220", "Odbiorca 1", "FS/1", "2024-03-01", 100.0, 23.0 }, new[] { "A6", "B6", "C6", "D6", "E6", "F6", "G6", "AT6", "AU6" }.Select(c => sprzedaz.Cells[c].Value));
                Assert.Contains(":K_20'", (string)sprzedaz.Cells["A7"].Value);
                var zakup = Sheet(package, "Zakup");
                // The second purchase lands on row 7, with K_45, K_46 and K_50 in N, O and S.
                Assert.Equal(new object[] { "2", "3333333333", "FZ/1", "2024-03-10", 200.0, 46.0, 4.0 }, new[] { "B7", "D7", "F7", "G7", "N7", "O7", "S7" }.Select(c => zakup.Cells[c].Value));
            }
        }
    }
}
