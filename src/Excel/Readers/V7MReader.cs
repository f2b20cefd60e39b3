/*
 * Reads a monthly VAT workbook into a V7MModel, checks every cell it takes in, and writes the
 * results back into the same file. ReadExcel drives the work. It opens the package, then fills the
 * model sheet by sheet: header and taxpayer, declaration, sales, then purchases. After that it
 * copies the collected error texts onto the validation sheet and saves the workbook. Each reader
 * method gathers converter messages through a ref string and raises model.Naglowek.HasError, which
 * ReadExcel returns. TestSprzedaz and TestZakup work on the filled model afterwards to report
 * duplicate document numbers.
 */
using System;
using System.IO;
using System.Linq;
using OfficeOpenXml;
using JPK.Helpers;
using JPK.Models.V7M;
using JPK.Models;
using JPK.TypeConverter;

namespace JPK.Excel.Readers
{
    /// <summary>
    /// Reader for the V7M workbook layout. xlsxPath, excelPackage and excelWorkBook are not
    /// declared here, so they come from Reader, and ReadExcel sets the last two.
    /// </summary>
    public class V7MReader : Reader
    {
        /// <summary>
        /// Holds the result of the last ReadExcel call. It is null until ReadExcel runs, so
        /// TestSprzedaz, TestZakup and getModel all need ReadExcel to have run first.
        /// </summary>
        private JPK.Models.V7M.V7MModel model;

        /// <summary>
        /// Only stores the path. The file is not opened until ReadExcel.
        /// </summary>
        public V7MReader(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
        }

        /// <summary>
        /// Groups sales rows by their DowodSprzedazy value and keeps each value seen more than
        /// once. For example, the values A, B, A give "A", and A, A, B, B give "A, B". It returns
        /// null when there are none. Otherwise it returns the localized heading, a newline and the
        /// comma-joined duplicates.
        /// </summary>
        public string TestSprzedaz()
        {
            // ToList before GroupBy evaluates the projection once. Each duplicated value appears
            // once in the result, however often it repeats.
            var duplikat = model
                .Sprzedaz
                .Select( w => w.DowodSprzedazy )
                .ToList()
                .GroupBy(x => x)
                .Where(g => g.Count() > 1)
                .Select(y => y.Key)
                .ToList();

            // Aggregate below throws on an empty sequence, so this early return also protects it.
            if( duplikat.Count == 0 ) return null; 

            return LanguageHelper.getName("walidacja_vat_duplikat_sprzedaz") 
                + "\n" + duplikat.Aggregate((i, j) => i + ", " +j) + "\n";
        }

        /// <summary>
        /// The grouping key joins the purchase document number, a localized separator text and the
        /// supplier number. So the same DowodZakupu from two different NrDostawcy values is not
        /// reported, and the reported key itself reads as document plus supplier.
        /// </summary>
        public string TestZakup()
        {
            var duplikat = model
                .Zakup
                .Select(w => w.DowodZakupu + LanguageHelper.getName("walidacja_vat_duplikat_zakup_2") + w.NrDostawcy)
                .ToList()
                .GroupBy(x => x)
                .Where(g => g.Count() > 1)
                .Select(y => y.Key)
                .ToList();

            // Returns null instead of calling Aggregate, which would throw on an empty list.
            if (duplikat.Count == 0) return null;

            return LanguageHelper.getName("walidacja_vat_duplikat_zakup") 
                + " \n" + duplikat.Aggregate((i, j) => i + ", " + j)
                + "\n";
        }

        /// <summary>
        /// C# string concatenation treats null as empty. So when neither test finds duplicates,
        /// this returns an empty string, not null. When both do, the two messages follow each
        /// other.
        /// </summary>
        public override string TestData()
        {
            return TestSprzedaz() + TestZakup();
        }

        /// <summary>
        /// The order of calls matters. getNaglowek creates the first Error texts, and the later
        /// readers only add theirs. saveWalidacja must come after all four because it copies their
        /// Error fields. Save comes last so every value written to cells goes into the file.
        /// </summary>
        protected override bool ReadExcel()
        {
            // A new model on each call means HasError and the Error texts never carry over from an
            // earlier read.
            model = new JPK.Models.V7M.V7MModel();
            // The package is opened on the same path it is later saved to, so the input file is
            // rewritten in place.
            excelPackage = new ExcelPackage(new FileInfo(xlsxPath));
            excelWorkBook = excelPackage.Workbook;

            // getNaglowek dereferences its worksheet without a null check, as do getDeklaracja,
            // getSprzedaz and getZakup. Only saveWalidacja handles a missing sheet.
            getNaglowek();
            getDeklaracja();
            getSprzedaz();
            getZakup();
            // Runs even when earlier steps found errors, so the user sees them on the validation
            // sheet.
            saveWalidacja();
            // The save happens whether or not errors were found. It keeps the new creation date,
            // the rewritten A:B columns, the control cells and the validation texts.
            excelPackage.Save();

            // True means at least one step found a problem. No step here ever sets the flag back
            // to false.
            return model.Naglowek.HasError;

        }

        /// <summary>
        /// Copies the section error texts into column B of the fifth sheet. Header goes to B2,
        /// taxpayer to B3, declaration to B4, sales control to B6 and purchase control to B8.
        /// </summary>
        private void saveWalidacja()
        {
            ExcelWorksheet w = getWorkSheet(excelWorkBook, 5, "Walidacja");
            // When the sheet is missing, the user gets a localized message and nothing is written.
            // ReadExcel still saves the workbook and returns the error flag.
            if (w == null)
            {
                System.Windows.MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }

            // The sheet is unprotected before writing into it. Each reader method does the same
            // with its own sheet.
            w.Protection.IsProtected = false;
            w.SetRangeValue("B2", this.model.Naglowek.Error);
            w.SetRangeValue("B3", this.model.Podmiot.Error);
            w.SetRangeValue("B4", this.model.Deklaracja.Error);
            w.SetRangeValue("B6", this.model.SprzedazCtrl.Error );
            w.SetRangeValue("B8", this.model.ZakupCtrl.Error);
            // Turns wrapping off for B2:B6, as the call's false argument suggests.
            w.RangeWrape("B2:B6", false);
            CloseWorkSheet(w);
        }

        /// <summary>
        /// Reads sheet 1. Column B holds the form header: form code, system code, schema version,
        /// variant, purpose, year, month, system name and office code. Column E holds the
        /// declaration form codes and the taxpayer data. The third argument of each converter is
        /// the required flag, and problems are added to error.
        /// </summary>
        private void getNaglowek()
        {
            ExcelWorksheet w = getWorkSheet(excelWorkBook, 1, "Nagłówek");
            w.Protection.IsProtected = false;

            string error = "";

            // The creation timestamp is not read from the sheet. It is set to the current time,
            // then written to B4 so the workbook shows the value that was used.
            model.Naglowek.DataWytworzeniaJPK = JpkDate.ToString(DateTime.Now);
            w.SetRangeValue("B4", model.Naglowek.DataWytworzeniaJPK);

            model.Naglowek.KodFormularza.Value = JpkString.ToString(w.GetRange("B5"), "Kod Formularza", true, ref error);
            model.Naglowek.KodFormularza.KodSystemowy = JpkString.ToString(w.GetRange("B6"), "Kod Systemowy", true, ref error);
            model.Naglowek.KodFormularza.WersjaSchemy = JpkString.ToString(w.GetRange("B7"), "Wersja Schemy", true, ref error);
            model.Naglowek.WariantFormularza = JpkString.ToString(w.GetRange("B8"), "Wariant Formularza", true, ref error);
            model.Naglowek.CelZlozenia = JpkString.ToString(w.GetRange("B10"), "Cel Zlozenia", true, ref error);
            model.Naglowek.Rok = JpkString.ToString(w.GetRange("B12"), "Rok", true, ref error);
            model.Naglowek.Miesiac = JpkString.ToString(w.GetRange("B13"), "Miesiąc", true, ref error);
            model.Naglowek.NazwaSystemu = JpkString.ToString(w.GetRange("B15"), "NazwaSystemu", true, ref error);
            model.Naglowek.KodUrzedu = JpkString.ToString(w.GetRange("B16"), "Kod Urzędu", true, ref error);

            model.Naglowek.KodFormularzaDekl.Value = JpkString.ToString(w.GetRange("E4"), "Kod Formularza Deklaracji", true, ref error);
            model.Naglowek.KodFormularzaDekl.KodSystemowy = JpkString.ToString(w.GetRange("E5"), "Kod Systemowy Deklaracji", true, ref error);
            model.Naglowek.KodFormularzaDekl.KodPodatku = JpkString.ToString(w.GetRange("E6"), "Kod Podatku", true, ref error);
            model.Naglowek.KodFormularzaDekl.RodzajZobowiazania = JpkString.ToString(w.GetRange("E7"), "Rodzaj Zobowiązania", true, ref error);
            model.Naglowek.KodFormularzaDekl.WersjaSchemy = JpkString.ToString(w.GetRange("E8"), "Wersja Schemy Deklaracji", true, ref error);
            model.Naglowek.WariantFormularzaDekl = JpkString.ToString(w.GetRange("E9"), "Wariant Formularza Deklaracji", true, ref error);

            // Rola is read before the first flush below, so its errors are counted as header
            // errors, not taxpayer errors.
            model.Podmiot.Rola = JpkString.ToString(w.GetRange("E11"), "Rola", true, ref error);
            // Header problems are stored in Naglowek.Error, and error is then cleared. This keeps
            // the taxpayer fields that follow in their own text, Podmiot.Error.
            if (error != "")
            {
                model.Naglowek.Error = error;
                model.Naglowek.HasError = true;
                error = "";
            }
            // Name, first name, surname, birth date and phone are optional here. NIP and Email are
            // required.
            model.Podmiot.PelnaNazwa = JpkString.ToString(w.GetRange("E13"), "Pelna Nazwa", false, ref error);
            model.Podmiot.ImiePierwsze = JpkString.ToString(w.GetRange("E15"), "Imię", false, ref error);
            model.Podmiot.Nazwisko = JpkString.ToString(w.GetRange("E16"), "Nazwisko", false, ref error);
            model.Podmiot.DataUrodzenia = JpkDate.ToString(w.GetRange("E17"), "Data urodzenia", false, ref error);
            model.Podmiot.NIP = JpkString.ToString(w.GetRange("E19"), "NIP", true, ref error);
            model.Podmiot.Email = JpkString.ToString(w.GetRange("E20"), "Email", true, ref error);
            model.Podmiot.Telefon = JpkString.ToString(w.GetRange("E21"), "Telefon", false, ref error);

            // Only taxpayer messages reach this point, because error was cleared after the header
            // block.
            if (error != "")
            {
                model.Podmiot.Error = error;
                model.Naglowek.HasError = true;
            }

            CloseWorkSheet(w);

            // Outside demo mode, the NIP read from E19 must be in the client's licensed NIP list.
            // Otherwise HasError is set and a localized message is added to any header error text.
            // The check runs even when NIP itself failed to convert.
            if (
                   !AppConfig.Client.NipList.Contains(model.Podmiot.NIP)
                && !AppConfig.Client.IsDemo
               )
            {
                model.Naglowek.HasError = true;
                model.Naglowek.Error += LanguageHelper.getName("msg","brak_nip_w_licencji");
            }

        }

        /// <summary>
        /// Reads the declaration sheet as one block, C3:D57. Row r of the array is sheet row r + 3,
        /// column 0 is C and column 1 is D. For example, w[5, 1] is D8, the P_16 cell. Some rows
        /// are skipped, such as w[21, ·], w[22, ·] and w[41, ·], so a row added to or removed from
        /// the sheet layout moves every later index.
        /// </summary>
        private void getDeklaracja()
        {
            ExcelWorksheet wsDeklaracja = getWorkSheet(excelWorkBook, 2, "Deklaracja");
            wsDeklaracja.Protection.IsProtected = false;
            
            // The block must come back as an object[,] for the indexing below to work.
            object[,] w = wsDeklaracja.GetRange("C3:D57") as object[,];

            // Every field's message goes into this one text, which becomes Deklaracja.Error.
            string txtError = "";
                  
            model.Deklaracja.P_10        = TKwotaC.ToString(w[0, 0], "P_10", false, ref txtError);
            model.Deklaracja.P_11        = TKwotaC.ToString(w[1, 0], "P_11", isRequired(w[1, 0], w[2, 0]), ref txtError);
            model.Deklaracja.P_12        = TKwotaC.ToString(w[2, 0], "P_12", false, ref txtError);
            model.Deklaracja.P_13        = TKwotaC.ToString(w[3, 0], "P_13", isRequired(w[3, 0], w[4, 0]), ref txtError);
            model.Deklaracja.P_14        = TKwotaC.ToString(w[4, 0], "P_14", false, ref txtError);
            // Paired fields, here P_15 in C8 and P_16 in D8, share one isRequired result computed
            // from both cells of their row. So each pair is validated as a unit.
            model.Deklaracja.P_15        = TKwotaC.ToString(w[5, 0], "P_15", isRequired(w[5, 0], w[5, 1]), ref txtError);
            model.Deklaracja.P_16        = TKwotaC.ToString(w[5, 1], "P_16", isRequired(w[5, 0], w[5, 1]), ref txtError);
            model.Deklaracja.P_17        = TKwotaC.ToString(w[6, 0], "P_17", isRequired(w[6, 0], w[6, 1]), ref txtError);
            model.Deklaracja.P_18        = TKwotaC.ToString(w[6, 1], "P_18", isRequired(w[6, 0], w[6, 1]), ref txtError);
            model.Deklaracja.P_19        = TKwotaC.ToString(w[7, 0], "P_19", isRequired(w[7, 0], w[7, 1]), ref txtError);
            model.Deklaracja.P_20        = TKwotaC.ToString(w[7, 1], "P_20", isRequired(w[7, 0], w[7, 1]), ref txtError);
            model.Deklaracja.P_21        = TKwotaC.ToString(w[8,  0], "P_21", false, ref txtError);
            model.Deklaracja.P_22        = TKwotaC.ToString(w[9,  0], "P_22", false, ref txtError);
            model.Deklaracja.P_23        = TKwotaC.ToString(w[10, 0], "P_23", isRequired( w[10, 0], w[10, 1]), ref txtError);
            model.Deklaracja.P_24        = TKwotaC.ToString(w[10, 1], "P_24", isRequired( w[10, 0], w[10, 1]), ref txtError);
            model.Deklaracja.P_25        = TKwotaC.ToString(w[11, 0], "P_25", isRequired( w[11, 0], w[11, 1]), ref txtError);
            model.Deklaracja.P_26        = TKwotaC.ToString(w[11, 1], "P_26", isRequired( w[11, 0], w[11, 1]), ref txtError);
            model.Deklaracja.P_27        = TKwotaC.ToString(w[12, 0], "P_27", isRequired( w[12, 0], w[12, 1]), ref txtError);
            model.Deklaracja.P_28        = TKwotaC.ToString(w[12, 1], "P_28", isRequired( w[12, 0], w[12, 1]), ref txtError);
            model.Deklaracja.P_29        = TKwotaC.ToString(w[13, 0], "P_29", isRequired( w[13, 0], w[13, 1]), ref txtError);
            model.Deklaracja.P_30        = TKwotaC.ToString(w[13, 1], "P_30", isRequired( w[13, 0], w[13, 1]), ref txtError);
            model.Deklaracja.P_31        = TKwotaC.ToString(w[14, 0], "P_31", isRequired( w[14, 0], w[14, 1]), ref txtError);
            model.Deklaracja.P_32        = TKwotaC.ToString(w[14, 1], "P_32", isRequired( w[14, 0], w[14, 1]), ref txtError);
            // P_33 to P_36 use the non-negative amount converter and read column D only. P_37 and
            // later mix columns C and D as the sheet layout dictates.
            model.Deklaracja.P_33        = TKwotaCNieujemna.ToString(w[15, 1], "P_33", false, ref txtError);
            model.Deklaracja.P_34        = TKwotaCNieujemna.ToString(w[16, 1], "P_34", false, ref txtError);
            model.Deklaracja.P_35        = TKwotaCNieujemna.ToString(w[17, 1], "P_35", false, ref txtError);
            model.Deklaracja.P_36        = TKwotaCNieujemna.ToString(w[18, 1], "P_36", false, ref txtError);
            model.Deklaracja.P_37        = TKwotaC.ToString(w[19, 0], "P_37", false, ref txtError);
            // P_38 and P_51 are always required, whatever the other cells hold.
            model.Deklaracja.P_38        = TKwotaC.ToString(w[20, 1], "P_38", true, ref txtError);
            model.Deklaracja.P_39        = TKwotaCNieujemna.ToString(w[23, 1], "P_39", false, ref txtError);
            model.Deklaracja.P_40        = TKwotaC.ToString(w[24, 0], "P_40", isRequired( w[24, 0], w[24, 1]), ref txtError);
            model.Deklaracja.P_41        = TKwotaC.ToString(w[24, 1], "P_41", isRequired( w[24, 0], w[24, 1]), ref txtError);
            model.Deklaracja.P_42        = TKwotaC.ToString(w[25, 0], "P_42", isRequired( w[25, 0], w[25, 1]), ref txtError);
            model.Deklaracja.P_43        = TKwotaC.ToString(w[25, 1], "P_43", isRequired( w[25, 0], w[25, 1]), ref txtError);
            model.Deklaracja.P_44        = TKwotaC.ToString(w[26, 1], "P_44", false, ref txtError);
            model.Deklaracja.P_45        = TKwotaC.ToString(w[27, 1], "P_45", false, ref txtError);
            model.Deklaracja.P_46        = TKwotaC.ToString(w[28, 1], "P_46", false, ref txtError);
            model.Deklaracja.P_47        = TKwotaCNieujemna.ToString(w[29, 1], "P_47", false, ref txtError);
            model.Deklaracja.P_48        = TKwotaC.ToString(w[30, 1], "P_48", false, ref txtError);
            model.Deklaracja.P_49        = TKwotaCNieujemna.ToString(w[31, 1], "P_49", false, ref txtError);
            model.Deklaracja.P_50        = TKwotaCNieujemna.ToString(w[32, 1], "P_50", false, ref txtError);
            model.Deklaracja.P_51        = TKwotaCNieujemna.ToString(w[33, 1], "P_51", true, ref txtError);
            model.Deklaracja.P_52        = TKwotaCNieujemna.ToString(w[34, 1], "P_52", false, ref txtError);
            model.Deklaracja.P_53        = TKwotaCNieujemna.ToString(w[35, 1], "P_53", false, ref txtError);
            // P_54 does not depend on its own cell. It is required according to isRequired over
            // the four P_55 to P_58 cells just below it, D40 to D43.
            model.Deklaracja.P_54        = TKwotaCNieujemna.ToString(w[36, 1], "P_54", isRequired(w[37, 1], w[38, 1], w[39, 1], w[40, 1]), ref txtError);
            model.Deklaracja.P_55        = TWybor1.ToString(w[37, 1], "P_55", false, ref txtError);
            model.Deklaracja.P_56        = TWybor1.ToString(w[38, 1], "P_56", false, ref txtError);
            model.Deklaracja.P_57        = TWybor1.ToString(w[39, 1], "P_57", false, ref txtError);
            model.Deklaracja.P_58        = TWybor1.ToString(w[40, 1], "P_58", false, ref txtError);
            // P_59, P_60 and P_61 share one three-cell isRequired check, so all three carry the
            // same required flag.
            model.Deklaracja.P_59        = TWybor1.ToString(w[42, 1], "P_59", isRequired(w[42, 1], w[43, 1], w[44, 1]), ref txtError);
            model.Deklaracja.P_60        = TKwotaCNieujemna.ToString(w[43, 1], "P_60", isRequired(w[42, 1], w[43, 1], w[44, 1]), ref txtError);
            model.Deklaracja.P_61        = TZnakowy.ToString(w[44, 1], "P_61", isRequired(w[42, 1], w[43, 1], w[44, 1]), ref txtError);
            model.Deklaracja.P_62        = TKwotaCNieujemna.ToString(w[45, 1], "P_62", false, ref txtError);
            model.Deklaracja.P_63        = TWybor1.ToString(w[46, 1], "P_63", false, ref txtError);
            model.Deklaracja.P_64        = TWybor1.ToString(w[47, 1], "P_64", false, ref txtError);
            model.Deklaracja.P_65        = TWybor1.ToString(w[48, 1], "P_65", false, ref txtError);
            model.Deklaracja.P_66        = TWybor1.ToString(w[49, 1], "P_66", false, ref txtError);
            model.Deklaracja.P_67        = TWybor1.ToString(w[50, 1], "P_67", false, ref txtError);
            model.Deklaracja.P_68        = TKwotaC.ToString(w[51, 0], "P_68", false, ref txtError);
            // P_69 is always required, while P_68 from the same row is optional.
            model.Deklaracja.P_69        = TKwotaC.ToString(w[51, 1], "P_69", true, ref txtError);
            // P_ORDZU reads column C of row 56, and Pouczenia reads column D of row 57.
            model.Deklaracja.P_ORDZU     = TZnakowy.ToString(w[53, 0], "P_ORDZU", false, ref txtError);
            model.Deklaracja.Pouczenia   = TZnakowy.ToString(w[54, 1], "Pouczenia", false, ref txtError);

            if (txtError != "")
            {
                model.Deklaracja.Error = txtError;
                model.Naglowek.HasError = true;
            }

            CloseWorkSheet(wsDeklaracja);
        }

        /// <summary>
        /// Reads the sales sheet, which has data from row 6 and columns C to BM. It builds one
        /// SprzedazItem per row and writes per-row error text and numbering into columns A and B.
        /// It also computes the row count and output-tax total, which it stores in SprzedazCtrl and
        /// in cells A2 and B2.
        /// </summary>
        private void getSprzedaz()
        {
            string errorGlobalny = "";
            
            ExcelWorksheet w = getWorkSheet(excelWorkBook, 3, "Sprzedaż");
            w.Protection.IsProtected = false;

            // Rows 1 to 5 are not data. A value of 5 or less means there are no sales rows, and
            // the whole block is skipped, leaving SprzedazCtrl unset.
            int liczbaWierszy = getLastRowId(w);

            if (liczbaWierszy > 5)
            {
                // Clears the A and B output of the previous run, then measures again. A row that
                // held only that old output no longer counts, so the count may drop.
                w.RangeClear("A6:B" + liczbaWierszy);
                liczbaWierszy = getLastRowId(w);
            }

            if (liczbaWierszy > 5)
            {
                // In demo mode the rows are capped. For example, with DemoCreatorLinesNo set to
                // 10, only rows 6 to 15 are read and the rest are ignored.
                if (AppConfig.Client.IsDemo && liczbaWierszy > 5 + AppConfig.DemoCreatorLinesNo)
                {
                    liczbaWierszy = 5 + AppConfig.DemoCreatorLinesNo;
                }

                double podatek_nalezny = 0;

                // Columns C to BM are 63 columns, so o[x, 0] is column C and o[x, 61] is column
                // BL. Array row x is sheet row x + 6.
                object[,] o = w.GetRange("C6:BM" + liczbaWierszy) as object[,];

                // Holds columns A and B for every read row, written back in one call after the
                // loop.
                object[,] errorsColumns = new object[o.GetLength(0), 2]; // i 2 bo chcemy zapisac kolumny A i B

                for (int x = 0; x < o.GetLength(0); x++)
                {
                    // A fresh error text per row keeps messages from running into the next row.
                    String error = "";
                    SprzedazItem item = new SprzedazItem();

                    // The item number comes from the row position, not from the sheet. Row 6
                    // becomes 1.
                    item.LpSprzedazy = (x + 1).ToString();
                    item.KodKrajuNadaniaTin = JpkString.ToString(o[x, 0], "Kod Kraju Nadania TIN", false, ref error);
                    item.NrKontrahenta = JpkString.ToString(o[x, 1], "Nr Kontrahenta", true, ref error);
                    item.NazwaKontrahenta = JpkString.ToString(o[x, 2], "Nazwa Kontrahenta", true, ref error);
                    item.DowodSprzedazy = JpkString.ToString(o[x, 3], "Dowod Sprzedazy", true, ref error);
                    item.DataWystawienia = JpkDate.ToString(o[x, 4], "Data Wystawienia", true, ref error);
                    item.DataSprzedazy = JpkDate.ToString(o[x, 5], "Data Sprzedazy", false, ref error);
                    item.TypDokumentu = JpkString.ToString(o[x, 6], "Typ Dokumentu", false, ref error);
                    item.GTU_01 = TWybor1.ToString(o[x, 7], "GTU_01", false, ref error);
                    item.GTU_02 = TWybor1.ToString(o[x, 8], "GTU_02", false, ref error);
                    item.GTU_03 = TWybor1.ToString(o[x, 9], "GTU_03", false, ref error);
                    item.GTU_04 = TWybor1.ToString(o[x, 10], "GTU_04", false, ref error);
                    item.GTU_05 = TWybor1.ToString(o[x, 11], "GTU_05", false, ref error);
                    item.GTU_06 = TWybor1.ToString(o[x, 12], "GTU_06", false, ref error);
                    item.GTU_07 = TWybor1.ToString(o[x, 13], "GTU_07", false, ref error);
                    item.GTU_08 = TWybor1.ToString(o[x, 14], "GTU_08", false, ref error);
                    item.GTU_09 = TWybor1.ToString(o[x, 15], "GTU_09", false, ref error);
                    item.GTU_10 = TWybor1.ToString(o[x, 16], "GTU_10", false, ref error);
                    item.GTU_11 = TWybor1.ToString(o[x, 17], "GTU_11", false, ref error);
                    item.GTU_12 = TWybor1.ToString(o[x, 18], "GTU_12", false, ref error);
                    item.GTU_13 = TWybor1.ToString(o[x, 19], "GTU_13", false, ref error);
                    item.SW = TWybor1.ToString(o[x, 20], "SW", false, ref error);
                    item.EE = TWybor1.ToString(o[x, 21], "EE", false, ref error);
                    item.TP = TWybor1.ToString(o[x, 22], "TP", false, ref error);
                    item.TT_WNT = TWybor1.ToString(o[x, 23], "TT_WNT", false, ref error);
                    item.TT_D = TWybor1.ToString(o[x, 24], "TT_D", false, ref error);
                    item.MR_T = TWybor1.ToString(o[x, 25], "MR_T", false, ref error);
                    item.MR_UZ = TWybor1.ToString(o[x, 26], "MR_UZ", false, ref error);
                    item.I_42 = TWybor1.ToString(o[x, 27], "I_42", false, ref error);
                    item.I_63 = TWybor1.ToString(o[x, 28], "I_63", false, ref error);
                    item.B_SPV = TWybor1.ToString(o[x, 29], "B_SPV", false, ref error);
                    item.B_SPV_Dostawa = TWybor1.ToString(o[x, 30], "B_SPV Dostawa", false, ref error);
                    item.B_MPV_Prowizja = TWybor1.ToString(o[x, 31], "B_MPV Prowizja", false, ref error);
                    item.MPP = TWybor1.ToString(o[x, 32], "MPP", false, ref error);
                    item.KorektaPodstawyOpodatkowania = TWybor1.ToString(o[x, 33], "Korekta Podstawy Opodatkowania", false, ref error);
                    item.K_10 = JpkKwota.ToString(o[x, 34], "K_10", false, ref error);
                    item.K_11 = JpkKwota.ToString(o[x, 35], "K_11", false, ref error);
                    item.K_12 = JpkKwota.ToString(o[x, 36], "K_12", false, ref error);
                    item.K_13 = JpkKwota.ToString(o[x, 37], "K_13", false, ref error);
                    item.K_14 = JpkKwota.ToString(o[x, 38], "K_14", false, ref error);
                    // Each net amount and tax amount pair, such as K_15 and K_16, shares one
                    // isRequired result computed from both cells.
                    item.K_15 = JpkKwota.ToString(o[x, 39], "K_15", isRequired(o[x, 39], o[x, 40]), ref error);
                    item.K_16 = JpkKwota.ToString(o[x, 40], "K_16", isRequired(o[x, 39], o[x, 40]), ref error);
                    item.K_17 = JpkKwota.ToString(o[x, 41], "K_17", isRequired(o[x, 41], o[x, 42]), ref error);
                    item.K_18 = JpkKwota.ToString(o[x, 42], "K_18", isRequired(o[x, 41], o[x, 42]), ref error);
                    item.K_19 = JpkKwota.ToString(o[x, 43], "K_19", isRequired(o[x, 43], o[x, 44]), ref error);
                    item.K_20 = JpkKwota.ToString(o[x, 44], "K_20", isRequired(o[x, 43], o[x, 44]), ref error);
                    item.K_21 = JpkKwota.ToString(o[x, 45], "K_21", false, ref error);
                    item.K_22 = JpkKwota.ToString(o[x, 46], "K_22", false, ref error);
                    item.K_23 = JpkKwota.ToString(o[x, 47], "K_23", isRequired(o[x, 47], o[x, 48]), ref error);
                    item.K_24 = JpkKwota.ToString(o[x, 48], "K_24", isRequired(o[x, 47], o[x, 48]), ref error);
                    item.K_25 = JpkKwota.ToString(o[x, 49], "K_25", isRequired(o[x, 49], o[x, 50]), ref error);
                    item.K_26 = JpkKwota.ToString(o[x, 50], "K_26", isRequired(o[x, 49], o[x, 50]), ref error);
                    item.K_27 = JpkKwota.ToString(o[x, 51], "K_27", isRequired(o[x, 51], o[x, 52]), ref error);
                    item.K_28 = JpkKwota.ToString(o[x, 52], "K_28", isRequired(o[x, 51], o[x, 52]), ref error);
                    item.K_29 = JpkKwota.ToString(o[x, 53], "K_29", isRequired(o[x, 53], o[x, 54]), ref error);
                    item.K_30 = JpkKwota.ToString(o[x, 54], "K_30", isRequired(o[x, 53], o[x, 54]), ref error);
                    item.K_31 = JpkKwota.ToString(o[x, 55], "K_31", isRequired(o[x, 55], o[x, 56]), ref error);
                    item.K_32 = JpkKwota.ToString(o[x, 56], "K_32", isRequired(o[x, 55], o[x, 56]), ref error);
                    item.K_33 = JpkKwota.ToString(o[x, 57], "K_33", false, ref error);
                    item.K_34 = JpkKwota.ToString(o[x, 58], "K_34", false, ref error);
                    item.K_35 = JpkKwota.ToString(o[x, 59], "K_35", false, ref error);
                    item.K_36 = JpkKwota.ToString(o[x, 60], "K_36", false, ref error);
                    item.SprzedazVAT_Marza = JpkKwota.ToString(o[x, 61], "Sprzedaz VAT Marza", false, ref error);

                    // The row's error text, the header model and errorsColumns are passed
                    // together. errorsColumns is later written to A:B. A row with errors is still
                    // added to the model and still counts toward the totals.
                    SetErrorAndNoColumn(w, model.Naglowek, errorsColumns, x, error);

                    // Rows whose TypDokumentu is "FP" stay in the list but add nothing to the tax
                    // total.
                    if(item.TypDokumentu != "FP") 
                    {
                        // Output tax is K_16, 18, 20, 24, 26, 28, 30, 32, 33 and 34 added up,
                        // minus K_35 and K_36. For example, K_16 = 23, K_18 = 8 and K_36 = 5, with
                        // the rest empty, give 26.
                        podatek_nalezny += JPK.Helpers.Converters.ToDouble(item.K_16); //16
                        podatek_nalezny += JPK.Helpers.Converters.ToDouble(item.K_18); //18
                        podatek_nalezny += JPK.Helpers.Converters.ToDouble(item.K_20); //20
                        podatek_nalezny += JPK.Helpers.Converters.ToDouble(item.K_24); //24
                        podatek_nalezny += JPK.Helpers.Converters.ToDouble(item.K_26); //26
                        podatek_nalezny += JPK.Helpers.Converters.ToDouble(item.K_28); //28
                        podatek_nalezny += JPK.Helpers.Converters.ToDouble(item.K_30); //30
                        podatek_nalezny += JPK.Helpers.Converters.ToDouble(item.K_32); //32
                        podatek_nalezny += JPK.Helpers.Converters.ToDouble(item.K_33); //33
                        podatek_nalezny += JPK.Helpers.Converters.ToDouble(item.K_34); //34   
                        podatek_nalezny -= JPK.Helpers.Converters.ToDouble(item.K_35); //35   
                        podatek_nalezny -= JPK.Helpers.Converters.ToDouble(item.K_36); //36   
                    }

                    model.Sprzedaz.Add(item);
                }

                //Wpisujemy kolumny A i B
                w.SetRangeValue("A6:B" + liczbaWierszy, errorsColumns);
                // Turns wrapping off for column A over the data rows.
                w.RangeWrape("A6:A" + liczbaWierszy, false);

                // Kończymu zczytywane sprzedaży. Ostatni dwa kroki. Ustawiamy kontrolne
                model.SprzedazCtrl.LiczbaWierszySprzedazy = model.Sprzedaz.Count.ToString();
                // Converting the total is required. A problem with it goes into errorGlobalny,
                // which becomes SprzedazCtrl.Error, not into a row's error text.
                model.SprzedazCtrl.PodatekNalezny = JpkKwota.ToString(podatek_nalezny, "PodatekNalezny", true, ref errorGlobalny);

                // Cells uses row and column numbers, so [2, 1] is A2 and [2, 2] is B2. The total
                // is written as a number, not as the model's string.
                w.Cells[2, 1].Value = model.SprzedazCtrl.LiczbaWierszySprzedazy;
                w.Cells[2, 2].Value = JpkKwota.ToDouble(model.SprzedazCtrl.PodatekNalezny);
            }

            // errorGlobalny only takes problems with the control total, never row errors. Those
            // are handled through SetErrorAndNoColumn.
            if (errorGlobalny != "")
            {
                model.SprzedazCtrl.Error = errorGlobalny;
                model.Naglowek.HasError = true;
            }

            CloseWorkSheet(w);
        }

        /// <summary>
        /// Purchase counterpart of getSprzedaz, run on sheet 4 over columns C to T from row 6. It
        /// follows the same steps: clear A:B and measure again, apply the demo cap, read rows,
        /// write A:B, then set ZakupCtrl and cells A2 and B2.
        /// </summary>
        private void getZakup()
        {
            string errorGlobalny = "";

            ExcelWorksheet w = getWorkSheet(excelWorkBook, 4, "Zakup");
            w.Protection.IsProtected = false;

            int liczbaWierszy = getLastRowId(w);

            // Clears the earlier A and B output before measuring again, so stale error text does
            // not extend the row range.
            if (liczbaWierszy > 5)
            {
                w.RangeClear("A6:B" + liczbaWierszy);
                liczbaWierszy = getLastRowId(w);
            }

            if (liczbaWierszy > 5)
            {
                // With the demo cap, only the first DemoCreatorLinesNo data rows are read.
                if (AppConfig.Client.IsDemo && liczbaWierszy > 5 + AppConfig.DemoCreatorLinesNo)
                {
                    liczbaWierszy = 5 + AppConfig.DemoCreatorLinesNo;
                }

                double podatek_nalezny = 0;

                // Columns C to T are 18 columns, so o[x, 17] is column T.
                object[,] o = w.GetRangeAsArray("C6:T" + liczbaWierszy);

                object[,] errorsColumns = new object[o.GetLength(0),2]; // i 2 bo chcemy zapisac kolumny A i B 

                for (int x = 0; x < o.GetLength(0); x++)
                {
                    string error = "";
                    ZakupItem item = new ZakupItem();

                    // As with sales, the number is the row's position in the read block.
                    item.LpZakupu = (x + 1).ToString();
                    item.KodKrajuNadaniaTIN = JpkString.ToString(o[x, 0], "Kod Kraju Nadania TIN", false, ref error);
                    item.NrDostawcy = JpkString.ToString(o[x, 1], "Nr Dostawcy", true, ref error);
                    item.NazwaDostawcy = JpkString.ToString(o[x, 2], "Nazwa Dostawcy", true, ref error);
                    item.DowodZakupu = JpkString.ToString(o[x, 3], "Dowod Zakupu", true, ref error);
                    item.DataZakupu = JpkDate.ToString(o[x, 4], "Data Zakupu", true, ref error);
                    item.DataWplywu = JpkDate.ToString(o[x, 5], "Data Wplywu", false, ref error);
                    item.DokumentZakupu = JpkString.ToString(o[x, 6], "Dokument Zakupu", false, ref error);
                    item.MPP = TWybor1.ToString(o[x, 7], "MPP", false, ref error);
                    item.IMP = TWybor1.ToString(o[x, 8], "IMP", false, ref error);
                    // K_40 and K_41, like K_42 and K_43, are each checked as a pair with one
                    // shared isRequired result.
                    item.K_40 = JpkKwota.ToString(o[x, 9], "K_40", isRequired(o[x, 9], o[x, 10]), ref error);
                    item.K_41 = JpkKwota.ToString(o[x, 10], "K_41", isRequired(o[x, 9], o[x, 10]), ref error);
                    item.K_42 = JpkKwota.ToString(o[x, 11], "K_42", isRequired(o[x, 11], o[x, 12]), ref error);
                    item.K_43 = JpkKwota.ToString(o[x, 12], "K_43", isRequired(o[x, 11], o[x, 12]), ref error);
                    item.K_44 = JpkKwota.ToString(o[x, 13], "K_44", false, ref error);
                    item.K_45 = JpkKwota.ToString(o[x, 14], "K_45", false, ref error);
                    item.K_46 = JpkKwota.ToString(o[x, 15], "K_46", false, ref error);
                    item.K_47 = JpkKwota.ToString(o[x, 16], "K_47", false, ref error);
                    item.ZakupVATMarza = JpkKwota.ToString(o[x, 17], "Zakup VAT Marza", false, ref error);

                    // Sprawdzanie czy błąd
                    SetErrorAndNoColumn(w, model.Naglowek, errorsColumns, x, error);

                    // Input tax is the sum of K_41, K_43, K_44, K_45, K_46 and K_47, with no
                    // document-type exclusion. For example, K_41 = 23 and K_43 = 8 give 31.
                    podatek_nalezny += JPK.Helpers.Converters.ToDouble(item.K_41);
                    podatek_nalezny += JPK.Helpers.Converters.ToDouble(item.K_43);
                    podatek_nalezny += JPK.Helpers.Converters.ToDouble(item.K_44);
                    podatek_nalezny += JPK.Helpers.Converters.ToDouble(item.K_45);
                    podatek_nalezny += JPK.Helpers.Converters.ToDouble(item.K_46);
                    podatek_nalezny += JPK.Helpers.Converters.ToDouble(item.K_47);

                    model.Zakup.Add(item);
                }

                //Wpisujemy kolumny A i B
                w.SetRangeValue("A6:B" + liczbaWierszy, errorsColumns);
                // Turns wrapping off for column A over the data rows.
                w.RangeWrape("A6:A" + liczbaWierszy, false);

                // Kończymu zczytywane zakupy. Ostatni dwa kroki. Ustawiamy kontrolne
                model.ZakupCtrl.LiczbaWierszyZakupow = model.Zakup.Count.ToString();
                // The running total is stored as PodatekNaliczony. As a required amount, any
                // conversion problem ends up in ZakupCtrl.Error.
                model.ZakupCtrl.PodatekNaliczony = JpkKwota.ToString(podatek_nalezny, "PodatekNaliczony", true, ref errorGlobalny);

                // Writes the count to A2 and the total, as a number, to B2 of the purchase sheet.
                w.Cells[2, 1].Value = model.ZakupCtrl.LiczbaWierszyZakupow;
                w.Cells[2, 2].Value = JpkKwota.ToDouble(model.ZakupCtrl.PodatekNaliczony);

            }

            
            // Only the control-total conversion can fill errorGlobalny here.
            if (errorGlobalny != "")
            {
                model.ZakupCtrl.Error = errorGlobalny;
                model.Naglowek.HasError = true;
            }

            CloseWorkSheet(w);

        }

        /// <summary>
        /// Returns the model built by the last ReadExcel. It is null before the first call.
        /// </summary>
        internal override Models.Model getModel()
        {
            return model;
        }
    }
}
