/*
 * Loads a VAT workbook into a fresh V7KModel and writes results back into the same file. ReadExcel
 * opens the file at the stored path and reads the header and subject data, then the declaration
 * fields, then the sales rows and then the purchase rows. Each cell passes through a
 * Jpk/TKwota/TWybor1 converter that returns the converted value and appends any message to a
 * shared error string. The collected errors go to the validation sheet before the package is
 * saved. The model field is the shared state: each read step fills one part of it and sets
 * model.Naglowek.HasError on failure, which ReadExcel returns. TestData and getModel read the
 * model left by the last ReadExcel.
 */
using JPK.Helpers;
using JPK.Models;
using JPK.Models.V7K;
using JPK.TypeConverter;
using OfficeOpenXml;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace JPK.Excel.Readers
{
    /// <summary>
    /// Uses xlsxPath, excelPackage and excelWorkBook from Reader, along with its sheet helpers
    /// (getWorkSheet, CloseWorkSheet, getLastRowId, SetErrorAndNoColumn, isRequired).
    /// </summary>
    public class V7KReader : Reader
    {
        /// <summary>
        /// Stays null until ReadExcel runs. Each ReadExcel replaces it with a new instance, so a
        /// second read does not append rows to the lists from the previous one.
        /// </summary>
        V7KModel model = null;

        /// <summary>
        /// Only stores the path; the workbook is not opened until ReadExcel.
        /// </summary>
        public V7KReader(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
        }

        /// <summary>
        /// Reports sales document numbers that occur more than once. Needs ReadExcel to have filled
        /// model first.
        /// </summary>
        public string TestSprzedaz()
        {
            // Groups the DowodSprzedazy values and keeps each value seen at least twice, once. For
            // example, the list F1, F2, F1, F1 gives the group F1 with count 3 and F2 with count
            // 1, so the result is just F1.
            var potRetVal = model.Sprzedaz.Select(w => w.DowodSprzedazy).ToList()
                .GroupBy(x => x)
                .Where(g => g.Count() > 1)
                .Select(y => y.Key).ToList();
            // Null, not an empty string, signals that nothing was found. TestData concatenates the
            // two results, and C# treats a null string as empty in concatenation.
            if (potRetVal.Count == 0)
                return null;
            // Aggregate without a seed throws on an empty sequence. The count check above
            // guarantees at least one key, so the keys are joined as "F1, F7" under a localized
            // heading.
            return JPK.Helpers.LanguageHelper.getName("walidacja_vat_duplikat_sprzedaz") + "\n" + potRetVal.Aggregate((i, j) => i + ", " + j) + "\n";
        }
        public string TestZakup()
        {
            // Builds the key from the document number, a localized separator and the supplier
            // number. The same purchase document number from two different suppliers therefore
            // gives two different keys and is not reported. Only repeats of the same document from
            // the same supplier count.
            var potRetVal = (from w in model.Zakup select w.DowodZakupu + JPK.Helpers.LanguageHelper.getName("walidacja_vat_duplikat_zakup_2") + w.NrDostawcy).ToList()
                .GroupBy(x => x)
                .Where(g => g.Count() > 1)
                .Select(y => y.Key).ToList();
            if (potRetVal.Count == 0)
                return null;
            return JPK.Helpers.LanguageHelper.getName("walidacja_vat_duplikat_zakup") + " \n" + potRetVal.Aggregate((i, j) => i + ", " + j) + "\n";
        }

        /// <summary>
        /// Returns the sales report followed by the purchase report. When neither finds duplicates,
        /// both are null and the result is the empty string.
        /// </summary>
        public override string TestData()
        {
            return TestSprzedaz() + TestZakup();
        }

        /// <summary>
        /// Returns true when any step recorded an error. The order of calls matters. Every get step
        /// writes into the model created here. saveWalidacja must run last because it copies the
        /// Error texts those steps set. Save must follow all of them so the changed cells are
        /// stored in the file.
        /// </summary>
        protected override bool ReadExcel()
        {
            // A fresh model for every read, so state from a previous call never mixes in.
            model = new V7KModel();
            // Opens the workbook at the path given to the constructor. The package is kept in the
            // inherited field and saved at the end of this method.
            excelPackage = new ExcelPackage(new FileInfo(xlsxPath));
            excelWorkBook = excelPackage.Workbook;
            getNaglowek();
            getDeklaracja();
            getSprzedaz();
            getZakup();
            // Runs even when earlier steps failed, so the user sees every collected message in the
            // workbook.
            saveWalidacja();
            // Persists what the steps wrote: the generation date, the per-row A:B columns, the
            // control totals and the validation texts.
            excelPackage.Save();
            return model.Naglowek.HasError;
        }

        /// <summary>
        /// Writes each section's error text into a fixed cell of the validation sheet.
        /// </summary>
        private void saveWalidacja()
        {
            // Looks for the validation sheet by position 5 and name "Walidacja".
            ExcelWorksheet workSheet = getWorkSheet(excelWorkBook, 5, "Walidacja");
            // Without the sheet, only a message box is shown. ReadExcel still saves the workbook
            // and returns the error flag.
            if (workSheet == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            // Protection is switched off before writing, as in every other step.
            workSheet.Protection.IsProtected = false;
            // Fixed cell map: B2 header, B3 subject, B4 declaration, B6 sales control totals, B8
            // purchase control totals. The NIP licence message is added to the header text, so it
            // also appears in B2.
            workSheet.SetRangeValue("B2", model.Naglowek.Error);
            workSheet.SetRangeValue("B3", model.Podmiot.Error);
            workSheet.SetRangeValue("B4", model.Deklaracja.Error);
            workSheet.SetRangeValue("B6", model.SprzedazCtrl.Error);
            workSheet.SetRangeValue("B8", model.ZakupCtrl.Error);
            workSheet.RangeWrape("B2:B6", false);
            CloseWorkSheet(workSheet);
        }

        /// <summary>
        /// Reads the header and the subject (Podmiot) from sheet 1. Errors go into two separate
        /// buckets: the header group plus Rola, then the subject group.
        /// </summary>
        private void getNaglowek()
        {
            ExcelWorksheet workSheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
            workSheet.Protection.IsProtected = false;
            string error = "";

            // The generation time is always the current moment, not a cell value. It is also
            // written to B4, so the saved workbook shows when the file was produced.
            model.Naglowek.DataWytworzeniaJPK = JpkDate.ToString(DateTime.Now);
            workSheet.SetRangeValue("B4", model.Naglowek.DataWytworzeniaJPK);
            // Each converter returns the converted text and appends a message to error when the
            // cell fails. The boolean marks the field as required. All calls share the same error
            // string, so one text collects every failing field of the group.
            model.Naglowek.KodFormularza.Value = JpkString.ToString(workSheet.GetRange("B5"), "Kod Formularza", true, ref error);
            model.Naglowek.KodFormularza.KodSystemowy = JpkString.ToString(workSheet.GetRange("B6"), "Kod Systemowy", true, ref error);
            model.Naglowek.KodFormularza.WersjaSchemy = JpkString.ToString(workSheet.GetRange("B7"), "Wersja Schemy", true, ref error);
            model.Naglowek.WariantFormularza = JpkString.ToString(workSheet.GetRange("B8"), "Wariant Formularza", true, ref error);
            model.Naglowek.CelZlozenia = JpkString.ToString(workSheet.GetRange("B10"), "Cel Zlozenia", true, ref error);
            model.Naglowek.Rok = JpkString.ToString(workSheet.GetRange("B12"), "Rok", true, ref error);
            model.Naglowek.Miesiac = JpkString.ToString(workSheet.GetRange("B13"), "Miesiąc", true, ref error);
            model.Naglowek.Kwartal = JpkString.ToString(workSheet.GetRange("B14"), "Kwartał", true, ref error);
            model.Naglowek.NazwaSystemu = JpkString.ToString(workSheet.GetRange("B16"), "NazwaSystemu", true, ref error);
            model.Naglowek.KodUrzedu = JpkString.ToString(workSheet.GetRange("B17"), "Kod Urzędu", true, ref error);


            // The declaration form codes sit in column E, rows 4 to 9, next to the file form codes
            // in column B.
            model.Naglowek.KodFormularzaDekl.Value = JpkString.ToString(workSheet.GetRange("E4"), "Kod Formularza Deklaracji", true, ref error);
            model.Naglowek.KodFormularzaDekl.KodSystemowy = JpkString.ToString(workSheet.GetRange("E5"), "Kod Systemowy Deklaracji", true, ref error);
            model.Naglowek.KodFormularzaDekl.KodPodatku = JpkString.ToString(workSheet.GetRange("E6"), "Kod Podatku", true, ref error);
            model.Naglowek.KodFormularzaDekl.RodzajZobowiazania = JpkString.ToString(workSheet.GetRange("E7"), "Rodzaj Zobowiązania", true, ref error);
            model.Naglowek.KodFormularzaDekl.WersjaSchemy = JpkString.ToString(workSheet.GetRange("E8"), "Wersja Schemy Deklaracji", true, ref error);
            model.Naglowek.WariantFormularzaDekl = JpkString.ToString(workSheet.GetRange("E9"), "Wariant Formularza Deklaracji", true, ref error);

            model.Podmiot.Rola = JpkString.ToString(workSheet.GetRange("E11"), "Rola", true, ref error);
            // Closes the header group. error is cleared after being stored, so the subject fields
            // below start with an empty bucket and their messages go only to Podmiot.Error.
            if (error != "")
            {
                model.Naglowek.Error = error;
                model.Naglowek.HasError = true;
                error = "";
            }
            // Name, first name, surname, birth date and phone are optional here. NIP and Email are
            // required.
            model.Podmiot.PelnaNazwa = JpkString.ToString(workSheet.GetRange("E13"), "Pelna Nazwa", false, ref error);
            model.Podmiot.ImiePierwsze = JpkString.ToString(workSheet.GetRange("E15"), "Imię", false, ref error);
            model.Podmiot.Nazwisko = JpkString.ToString(workSheet.GetRange("E16"), "Nazwisko", false, ref error);
            model.Podmiot.DataUrodzenia = JpkDate.ToString(workSheet.GetRange("E17"), "Data urodzenia", false, ref error);
            model.Podmiot.NIP = JpkString.ToString(workSheet.GetRange("E19"), "NIP", true, ref error);
            model.Podmiot.Email = JpkString.ToString(workSheet.GetRange("E20"), "Email", true, ref error);
            model.Podmiot.Telefon = JpkString.ToString(workSheet.GetRange("E21"), "Telefon", false, ref error);
            // Subject errors still set the flag on Naglowek, because HasError there is the single
            // flag ReadExcel returns.
            if (error != "")
            {
                model.Podmiot.Error = error;
                model.Naglowek.HasError = true;
            }
            CloseWorkSheet( workSheet);
            // Runs after the sheet is closed because it only uses the model. The NIP read from E19
            // must be in the licence list unless the client is a demo client. Otherwise a
            // localized message is appended to the header error text.
            if (!AppConfig.Client.NipList.Contains(model.Podmiot.NIP) && !AppConfig.Client.IsDemo)
            {
                model.Naglowek.HasError = true;
                model.Naglowek.Error += LanguageHelper.getName("msg", "brak_nip_w_licencji");
            }
        }

        /// <summary>
        /// Reads the declaration amounts and choices from sheet 2 into model.Deklaracja and
        /// collects all their errors in one string.
        /// </summary>
        private void getDeklaracja()
        {
            ExcelWorksheet workSheet = getWorkSheet(excelWorkBook, 2, "Deklaracja");
            workSheet.Protection.IsProtected = false;
            // Reads C3:D57 in one block. Index [r, 0] is column C and [r, 1] is column D of sheet
            // row r + 3. For example, [0, 0] is C3, [5, 1] is D8 and [51, 0] is C54.
            object[,] workSheetCells = workSheet.GetRange("C3:D57") as object[,];
            string tmpErr = "";

            model.Deklaracja.P_10 = TKwotaC.ToString(workSheetCells[0, 0], "P_10", false, ref tmpErr);
            // P_11's required flag is computed from its own cell C4 and the P_12 cell C5.
            model.Deklaracja.P_11 = TKwotaC.ToString(workSheetCells[1, 0], "P_11", isRequired(workSheetCells[1, 0], workSheetCells[2, 0]), ref tmpErr);
            model.Deklaracja.P_12 = TKwotaC.ToString(workSheetCells[2, 0], "P_12", false, ref tmpErr);
            model.Deklaracja.P_13 = TKwotaC.ToString(workSheetCells[3, 0], "P_13", isRequired(workSheetCells[3, 0], workSheetCells[4, 0]), ref tmpErr);
            model.Deklaracja.P_14 = TKwotaC.ToString(workSheetCells[4, 0], "P_14", false, ref tmpErr);
            // Both fields of a pair get the flag from the same two cells, so the pair is required
            // or optional together. For example, P_15 and P_16 both depend on C8 and D8.
            model.Deklaracja.P_15 = TKwotaC.ToString(workSheetCells[5, 0], "P_15", isRequired(workSheetCells[5, 0], workSheetCells[5, 1]), ref tmpErr);
            model.Deklaracja.P_16 = TKwotaC.ToString(workSheetCells[5, 1], "P_16", isRequired(workSheetCells[5, 0], workSheetCells[5, 1]), ref tmpErr);
            model.Deklaracja.P_17 = TKwotaC.ToString(workSheetCells[6, 0], "P_17", isRequired(workSheetCells[6, 0], workSheetCells[6, 1]), ref tmpErr);
            model.Deklaracja.P_18 = TKwotaC.ToString(workSheetCells[6, 1], "P_18", isRequired(workSheetCells[6, 0], workSheetCells[6, 1]), ref tmpErr);
            model.Deklaracja.P_19 = TKwotaC.ToString(workSheetCells[7, 0], "P_19", isRequired(workSheetCells[7, 0], workSheetCells[7, 1]), ref tmpErr);
            model.Deklaracja.P_20 = TKwotaC.ToString(workSheetCells[7, 1], "P_20", isRequired(workSheetCells[7, 0], workSheetCells[7, 1]), ref tmpErr);
            model.Deklaracja.P_21 = TKwotaC.ToString(workSheetCells[8, 0], "P_21", false, ref tmpErr);
            model.Deklaracja.P_22 = TKwotaC.ToString(workSheetCells[9, 0], "P_22", false, ref tmpErr);
            model.Deklaracja.P_23 = TKwotaC.ToString(workSheetCells[10, 0], "P_23", isRequired(workSheetCells[10, 0], workSheetCells[10, 1]), ref tmpErr);
            model.Deklaracja.P_24 = TKwotaC.ToString(workSheetCells[10, 1], "P_24", isRequired(workSheetCells[10, 0], workSheetCells[10, 1]), ref tmpErr);
            model.Deklaracja.P_25 = TKwotaC.ToString(workSheetCells[11, 0], "P_25", isRequired(workSheetCells[11, 0], workSheetCells[11, 1]), ref tmpErr);
            model.Deklaracja.P_26 = TKwotaC.ToString(workSheetCells[11, 1], "P_26", isRequired(workSheetCells[11, 0], workSheetCells[11, 1]), ref tmpErr);
            model.Deklaracja.P_27 = TKwotaC.ToString(workSheetCells[12, 0], "P_27", isRequired(workSheetCells[12, 0], workSheetCells[12, 1]), ref tmpErr);
            model.Deklaracja.P_28 = TKwotaC.ToString(workSheetCells[12, 1], "P_28", isRequired(workSheetCells[12, 0], workSheetCells[12, 1]), ref tmpErr);
            model.Deklaracja.P_29 = TKwotaC.ToString(workSheetCells[13, 0], "P_29", isRequired(workSheetCells[13, 0], workSheetCells[13, 1]), ref tmpErr);
            model.Deklaracja.P_30 = TKwotaC.ToString(workSheetCells[13, 1], "P_30", isRequired(workSheetCells[13, 0], workSheetCells[13, 1]), ref tmpErr);
            model.Deklaracja.P_31 = TKwotaC.ToString(workSheetCells[14, 0], "P_31", isRequired(workSheetCells[14, 0], workSheetCells[14, 1]), ref tmpErr);
            model.Deklaracja.P_32 = TKwotaC.ToString(workSheetCells[14, 1], "P_32", isRequired(workSheetCells[14, 0], workSheetCells[14, 1]), ref tmpErr);
            // From P_33 on, most single values come from column D, not C.
            model.Deklaracja.P_33 = TKwotaCNieujemna.ToString(workSheetCells[15, 1], "P_33", false, ref tmpErr);
            model.Deklaracja.P_34 = TKwotaCNieujemna.ToString(workSheetCells[16, 1], "P_34", false, ref tmpErr);
            model.Deklaracja.P_35 = TKwotaCNieujemna.ToString(workSheetCells[17, 1], "P_35", false, ref tmpErr);
            model.Deklaracja.P_36 = TKwotaCNieujemna.ToString(workSheetCells[18, 1], "P_36", false, ref tmpErr);
            model.Deklaracja.P_37 = TKwotaC.ToString(workSheetCells[19, 0], "P_37", false, ref tmpErr);
            // P_38 (D23) is always required. Sheet rows 24 and 25 (indices 21 and 22) are not
            // read.
            model.Deklaracja.P_38 = TKwotaC.ToString(workSheetCells[20, 1], "P_38", true, ref tmpErr);
            model.Deklaracja.P_39 = TKwotaCNieujemna.ToString(workSheetCells[23, 1], "P_39", false, ref tmpErr);
            model.Deklaracja.P_40 = TKwotaC.ToString(workSheetCells[24, 0], "P_40", isRequired(workSheetCells[24, 0], workSheetCells[24, 1]), ref tmpErr);
            model.Deklaracja.P_41 = TKwotaC.ToString(workSheetCells[24, 1], "P_41", isRequired(workSheetCells[24, 0], workSheetCells[24, 1]), ref tmpErr);
            model.Deklaracja.P_42 = TKwotaC.ToString(workSheetCells[25, 0], "P_42", isRequired(workSheetCells[25, 0], workSheetCells[25, 1]), ref tmpErr);
            model.Deklaracja.P_43 = TKwotaC.ToString(workSheetCells[25, 1], "P_43", isRequired(workSheetCells[25, 0], workSheetCells[25, 1]), ref tmpErr);
            model.Deklaracja.P_44 = TKwotaC.ToString(workSheetCells[26, 1], "P_44", false, ref tmpErr);
            model.Deklaracja.P_45 = TKwotaC.ToString(workSheetCells[27, 1], "P_45", false, ref tmpErr);
            model.Deklaracja.P_46 = TKwotaC.ToString(workSheetCells[28, 1], "P_46", false, ref tmpErr);
            model.Deklaracja.P_47 = TKwotaCNieujemna.ToString(workSheetCells[29, 1], "P_47", false, ref tmpErr);
            model.Deklaracja.P_48 = TKwotaC.ToString(workSheetCells[30, 1], "P_48", false, ref tmpErr);
            model.Deklaracja.P_49 = TKwotaCNieujemna.ToString(workSheetCells[31, 1], "P_49", false, ref tmpErr);
            model.Deklaracja.P_50 = TKwotaCNieujemna.ToString(workSheetCells[32, 1], "P_50", false, ref tmpErr);
            model.Deklaracja.P_51 = TKwotaCNieujemna.ToString(workSheetCells[33, 1], "P_51", true, ref tmpErr);
            model.Deklaracja.P_52 = TKwotaCNieujemna.ToString(workSheetCells[34, 1], "P_52", false, ref tmpErr);
            model.Deklaracja.P_53 = TKwotaCNieujemna.ToString(workSheetCells[35, 1], "P_53", false, ref tmpErr);
            // P_54 (D39) depends on the P_55 to P_58 cells D40 to D43, not on its own cell.
            model.Deklaracja.P_54 = TKwotaCNieujemna.ToString(workSheetCells[36, 1], "P_54", isRequired(workSheetCells[37, 1], workSheetCells[38, 1], workSheetCells[39, 1], workSheetCells[40, 1]), ref tmpErr);
            model.Deklaracja.P_55 = TWybor1.ToString(workSheetCells[37, 1], "P_55", false, ref tmpErr);
            model.Deklaracja.P_56 = TWybor1.ToString(workSheetCells[38, 1], "P_56", false, ref tmpErr);
            model.Deklaracja.P_57 = TWybor1.ToString(workSheetCells[39, 1], "P_57", false, ref tmpErr);
            model.Deklaracja.P_58 = TWybor1.ToString(workSheetCells[40, 1], "P_58", false, ref tmpErr);
            // P_59, P_60 and P_61 share one flag computed from all three of their cells, D45, D46
            // and D47, and each is read with a different converter.
            model.Deklaracja.P_59 = TWybor1.ToString(workSheetCells[42, 1], "P_59", isRequired(workSheetCells[42, 1], workSheetCells[43, 1], workSheetCells[44, 1]), ref tmpErr);
            model.Deklaracja.P_60 = TKwotaCNieujemna.ToString(workSheetCells[43, 1], "P_60", isRequired(workSheetCells[42, 1], workSheetCells[43, 1], workSheetCells[44, 1]), ref tmpErr);
            model.Deklaracja.P_61 = TZnakowy.ToString(workSheetCells[44, 1], "P_61", isRequired(workSheetCells[42, 1], workSheetCells[43, 1], workSheetCells[44, 1]), ref tmpErr);
            model.Deklaracja.P_62 = TKwotaCNieujemna.ToString(workSheetCells[45, 1], "P_62", false, ref tmpErr);
            model.Deklaracja.P_63 = TWybor1.ToString(workSheetCells[46, 1], "P_63", false, ref tmpErr);
            model.Deklaracja.P_64 = TWybor1.ToString(workSheetCells[47, 1], "P_64", false, ref tmpErr);
            model.Deklaracja.P_65 = TWybor1.ToString(workSheetCells[48, 1], "P_65", false, ref tmpErr);
            model.Deklaracja.P_66 = TWybor1.ToString(workSheetCells[49, 1], "P_66", false, ref tmpErr);
            model.Deklaracja.P_67 = TWybor1.ToString(workSheetCells[50, 1], "P_67", false, ref tmpErr);
            model.Deklaracja.P_68 = TKwotaC.ToString(workSheetCells[51, 0], "P_68", false, ref tmpErr);
            // P_69 (D54) is required.
            model.Deklaracja.P_69 = TKwotaC.ToString(workSheetCells[51, 1], "P_69", true, ref tmpErr);
            // P_ORDZU comes from C56 and Pouczenia from D57, the last row of the block.
            model.Deklaracja.P_ORDZU = TZnakowy.ToString(workSheetCells[53, 0], "P_ORDZU", false, ref tmpErr);
            model.Deklaracja.Pouczenia = TZnakowy.ToString(workSheetCells[54, 1], "Pouczenia", false, ref tmpErr);
            // Any declaration error is stored whole in Deklaracja.Error and raises the shared
            // header flag.
            if (tmpErr != "")
            {
                model.Deklaracja.Error = tmpErr;
                model.Naglowek.HasError = true;
            }

            CloseWorkSheet( workSheet);
        }

        /// <summary>
        /// Reads the sales rows of sheet 3 into model.Sprzedaz and writes the row count and tax
        /// total back to the sheet.
        /// </summary>
        private void getSprzedaz()
        {
            // Collects only the control-total conversion error. Each row uses its own tmpErr.
            string error = "";
            ExcelWorksheet sprzedazSheet = getWorkSheet(excelWorkBook, 3, "Sprzedaż");
            sprzedazSheet.Protection.IsProtected = false;
            // Data rows start at sheet row 6, so a value of 5 or less means there are no data
            // rows.
            int lastRowId = getLastRowId(sprzedazSheet);

            if (lastRowId > 5)
            {
                // Clears columns A:B, where earlier runs wrote their per-row results. The last row
                // is then taken again, so the range read below is based on the sheet without those
                // old values.
                sprzedazSheet.RangeClear("A6:B" + lastRowId);
                lastRowId = getLastRowId(sprzedazSheet);
            }

            if (lastRowId > 5)
            {
                // Demo clients are capped at DemoCreatorLinesNo rows. For example, with a cap of
                // 10 and lastRowId 40, lastRowId becomes 15, and sheet rows 6 to 15 are read.
                if (AppConfig.Client.IsDemo && lastRowId > 5 + AppConfig.DemoCreatorLinesNo) lastRowId = 5 + AppConfig.DemoCreatorLinesNo;

                double POdatekNalezny = 0;
                // Columns C through BM. Index [i, 0] is column C of sheet row i + 6, and the loop
                // uses indices 0 to 61.
                object[,] sprzedazSheetCells = sprzedazSheet.GetRange("C6:BM" + lastRowId) as object[,];
                // One row per data row, two columns. It is filled row by row and written to A:B in
                // a single call after the loop.
                object[,] noCol = new object[sprzedazSheetCells.GetLength(0), 2];

                for (int index = 0; index < sprzedazSheetCells.GetLength(0); index++)
                {
                    // Reset for every row, so one row's messages never attach to the next.
                    string tmpErr = "";
                    SprzedazItem item = new SprzedazItem();
                    // The row number is the position in the read range, starting at 1, not the
                    // sheet row.
                    item.LpSprzedazy = (index + 1).ToString();
                    item.KodKrajuNadaniaTin = JpkString.ToString(sprzedazSheetCells[index, 0], "Kod Kraju Nadania TIN", false, ref tmpErr);
                    // Contractor number, name, document number and issue date are required in
                    // every row. The remaining text fields and the TWybor1 flags are optional.
                    item.NrKontrahenta = JpkString.ToString(sprzedazSheetCells[index, 1], "Nr Kontrahenta", true, ref tmpErr);
                    item.NazwaKontrahenta = JpkString.ToString(sprzedazSheetCells[index, 2], "Nazwa Kontrahenta", true, ref tmpErr);
                    item.DowodSprzedazy = JpkString.ToString(sprzedazSheetCells[index, 3], "Dowod Sprzedazy", true, ref tmpErr);
                    item.DataWystawienia = JpkDate.ToString(sprzedazSheetCells[index, 4], "Data Wystawienia", true, ref tmpErr);
                    item.DataSprzedazy = JpkDate.ToString(sprzedazSheetCells[index, 5], "Data Sprzedazy", false, ref tmpErr);
                    item.TypDokumentu = JpkString.ToString(sprzedazSheetCells[index, 6], "Typ Dokumentu", false, ref tmpErr);
                    item.GTU_01 = TWybor1.ToString(sprzedazSheetCells[index, 7], "GTU_01", false, ref tmpErr);
                    item.GTU_02 = TWybor1.ToString(sprzedazSheetCells[index, 8], "GTU_02", false, ref tmpErr);
                    item.GTU_03 = TWybor1.ToString(sprzedazSheetCells[index, 9], "GTU_03", false, ref tmpErr);
                    item.GTU_04 = TWybor1.ToString(sprzedazSheetCells[index, 10], "GTU_04", false, ref tmpErr);
                    item.GTU_05 = TWybor1.ToString(sprzedazSheetCells[index, 11], "GTU_05", false, ref tmpErr);
                    item.GTU_06 = TWybor1.ToString(sprzedazSheetCells[index, 12], "GTU_06", false, ref tmpErr);
                    item.GTU_07 = TWybor1.ToString(sprzedazSheetCells[index, 13], "GTU_07", false, ref tmpErr);
                    item.GTU_08 = TWybor1.ToString(sprzedazSheetCells[index, 14], "GTU_08", false, ref tmpErr);
                    item.GTU_09 = TWybor1.ToString(sprzedazSheetCells[index, 15], "GTU_09", false, ref tmpErr);
                    item.GTU_10 = TWybor1.ToString(sprzedazSheetCells[index, 16], "GTU_10", false, ref tmpErr);
                    item.GTU_11 = TWybor1.ToString(sprzedazSheetCells[index, 17], "GTU_11", false, ref tmpErr);
                    item.GTU_12 = TWybor1.ToString(sprzedazSheetCells[index, 18], "GTU_12", false, ref tmpErr);
                    item.GTU_13 = TWybor1.ToString(sprzedazSheetCells[index, 19], "GTU_13", false, ref tmpErr);
                    item.SW = TWybor1.ToString(sprzedazSheetCells[index, 20], "SW", false, ref tmpErr);
                    item.EE = TWybor1.ToString(sprzedazSheetCells[index, 21], "EE", false, ref tmpErr);
                    item.TP = TWybor1.ToString(sprzedazSheetCells[index, 22], "TP", false, ref tmpErr);
                    item.TT_WNT = TWybor1.ToString(sprzedazSheetCells[index, 23], "TT_WNT", false, ref tmpErr);
                    item.TT_D = TWybor1.ToString(sprzedazSheetCells[index, 24], "TT_D", false, ref tmpErr);
                    item.MR_T = TWybor1.ToString(sprzedazSheetCells[index, 25], "MR_T", false, ref tmpErr);
                    item.MR_UZ = TWybor1.ToString(sprzedazSheetCells[index, 26], "MR_UZ", false, ref tmpErr);
                    item.I_42 = TWybor1.ToString(sprzedazSheetCells[index, 27], "I_42", false, ref tmpErr);
                    item.I_63 = TWybor1.ToString(sprzedazSheetCells[index, 28], "I_63", false, ref tmpErr);
                    item.B_SPV = TWybor1.ToString(sprzedazSheetCells[index, 29], "B_SPV", false, ref tmpErr);
                    item.B_SPV_Dostawa = TWybor1.ToString(sprzedazSheetCells[index, 30], "B_SPV Dostawa", false, ref tmpErr);
                    item.B_MPV_Prowizja = TWybor1.ToString(sprzedazSheetCells[index, 31], "B_MPV Prowizja", false, ref tmpErr);
                    item.MPP = TWybor1.ToString(sprzedazSheetCells[index, 32], "MPP", false, ref tmpErr);
                    item.KorektaPodstawyOpodatkowania = TWybor1.ToString(sprzedazSheetCells[index, 33], "Korekta Podstawy Opodatkowania", false, ref tmpErr);
                    item.K_10 = JpkKwota.ToString(sprzedazSheetCells[index, 34], "K_10", false, ref tmpErr);
                    item.K_11 = JpkKwota.ToString(sprzedazSheetCells[index, 35], "K_11", false, ref tmpErr);
                    item.K_12 = JpkKwota.ToString(sprzedazSheetCells[index, 36], "K_12", false, ref tmpErr);
                    item.K_13 = JpkKwota.ToString(sprzedazSheetCells[index, 37], "K_13", false, ref tmpErr);
                    item.K_14 = JpkKwota.ToString(sprzedazSheetCells[index, 38], "K_14", false, ref tmpErr);
                    // K_15 and K_16 share a flag computed from both cells. K_17 to K_32 follow the
                    // same pairing, while K_21, K_22 and K_33 to K_36 are optional.
                    item.K_15 = JpkKwota.ToString(sprzedazSheetCells[index, 39], "K_15", isRequired(sprzedazSheetCells[index, 39], sprzedazSheetCells[index, 40]), ref tmpErr);
                    item.K_16 = JpkKwota.ToString(sprzedazSheetCells[index, 40], "K_16", isRequired(sprzedazSheetCells[index, 39], sprzedazSheetCells[index, 40]), ref tmpErr);
                    item.K_17 = JpkKwota.ToString(sprzedazSheetCells[index, 41], "K_17", isRequired(sprzedazSheetCells[index, 41], sprzedazSheetCells[index, 42]), ref tmpErr);
                    item.K_18 = JpkKwota.ToString(sprzedazSheetCells[index, 42], "K_18", isRequired(sprzedazSheetCells[index, 41], sprzedazSheetCells[index, 42]), ref tmpErr);
                    item.K_19 = JpkKwota.ToString(sprzedazSheetCells[index, 43], "K_19", isRequired(sprzedazSheetCells[index, 43], sprzedazSheetCells[index, 44]), ref tmpErr);
                    item.K_20 = JpkKwota.ToString(sprzedazSheetCells[index, 44], "K_20", isRequired(sprzedazSheetCells[index, 43], sprzedazSheetCells[index, 44]), ref tmpErr);
                    item.K_21 = JpkKwota.ToString(sprzedazSheetCells[index, 45], "K_21", false, ref tmpErr);
                    item.K_22 = JpkKwota.ToString(sprzedazSheetCells[index, 46], "K_22", false, ref tmpErr);
                    item.K_23 = JpkKwota.ToString(sprzedazSheetCells[index, 47], "K_23", isRequired(sprzedazSheetCells[index, 47], sprzedazSheetCells[index, 48]), ref tmpErr);
                    item.K_24 = JpkKwota.ToString(sprzedazSheetCells[index, 48], "K_24", isRequired(sprzedazSheetCells[index, 47], sprzedazSheetCells[index, 48]), ref tmpErr);
                    item.K_25 = JpkKwota.ToString(sprzedazSheetCells[index, 49], "K_25", isRequired(sprzedazSheetCells[index, 49], sprzedazSheetCells[index, 50]), ref tmpErr);
                    item.K_26 = JpkKwota.ToString(sprzedazSheetCells[index, 50], "K_26", isRequired(sprzedazSheetCells[index, 49], sprzedazSheetCells[index, 50]), ref tmpErr);
                    item.K_27 = JpkKwota.ToString(sprzedazSheetCells[index, 51], "K_27", isRequired(sprzedazSheetCells[index, 51], sprzedazSheetCells[index, 52]), ref tmpErr);
                    item.K_28 = JpkKwota.ToString(sprzedazSheetCells[index, 52], "K_28", isRequired(sprzedazSheetCells[index, 51], sprzedazSheetCells[index, 52]), ref tmpErr);
                    item.K_29 = JpkKwota.ToString(sprzedazSheetCells[index, 53], "K_29", isRequired(sprzedazSheetCells[index, 53], sprzedazSheetCells[index, 54]), ref tmpErr);
                    item.K_30 = JpkKwota.ToString(sprzedazSheetCells[index, 54], "K_30", isRequired(sprzedazSheetCells[index, 53], sprzedazSheetCells[index, 54]), ref tmpErr);
                    item.K_31 = JpkKwota.ToString(sprzedazSheetCells[index, 55], "K_31", isRequired(sprzedazSheetCells[index, 55], sprzedazSheetCells[index, 56]), ref tmpErr);
                    item.K_32 = JpkKwota.ToString(sprzedazSheetCells[index, 56], "K_32", isRequired(sprzedazSheetCells[index, 55], sprzedazSheetCells[index, 56]), ref tmpErr);
                    item.K_33 = JpkKwota.ToString(sprzedazSheetCells[index, 57], "K_33", false, ref tmpErr);
                    item.K_34 = JpkKwota.ToString(sprzedazSheetCells[index, 58], "K_34", false, ref tmpErr);
                    item.K_35 = JpkKwota.ToString(sprzedazSheetCells[index, 59], "K_35", false, ref tmpErr);
                    item.K_36 = JpkKwota.ToString(sprzedazSheetCells[index, 60], "K_36", false, ref tmpErr);
                    item.SprzedazVAT_Marza = JpkKwota.ToString(sprzedazSheetCells[index, 61], "Sprzedaz VAT Marza", false, ref tmpErr);
                    // Receives model.Naglowek, the row's error text and the row's index into
                    // noCol.
                    SetErrorAndNoColumn(sprzedazSheet, model.Naglowek, noCol, index, tmpErr);
                    // Rows with document type "FP" are still added and counted, but add nothing to
                    // the tax total. For other rows, the tax is K_16 + K_18 + K_20 + K_24 + K_26 +
                    // K_28 + K_30 + K_32 + K_33 + K_34 − K_35 − K_36. For example, K_16 = 23, K_18
                    // = 8 and K_35 = 5 add 26.
                    if (item.TypDokumentu != "FP")
                    {
                        POdatekNalezny += item.K_16.ToDouble();
                        POdatekNalezny += item.K_18.ToDouble();
                        POdatekNalezny += item.K_20.ToDouble();
                        POdatekNalezny += item.K_24.ToDouble();
                        POdatekNalezny += item.K_26.ToDouble();
                        POdatekNalezny += item.K_28.ToDouble();
                        POdatekNalezny += item.K_30.ToDouble();
                        POdatekNalezny += item.K_32.ToDouble();
                        POdatekNalezny += item.K_33.ToDouble();
                        POdatekNalezny += item.K_34.ToDouble();
                        POdatekNalezny -= item.K_35.ToDouble();
                        POdatekNalezny -= item.K_36.ToDouble();
                    }
                    model.Sprzedaz.Add(item);
                }
                // Writes the per-row results in one call over the same rows that were read, A6 to
                // B at lastRowId. With the demo cap, that is only the capped rows.
                sprzedazSheet.SetRangeValue("A6:B" + lastRowId, noCol);
                sprzedazSheet.RangeWrape("A6:A" + lastRowId, false);
                // The count includes every row read, "FP" rows included.
                model.SprzedazCtrl.LiczbaWierszySprzedazy = model.Sprzedaz.Count.ToString();
                // The running double is turned into the amount text through the same converter as
                // the row amounts, with the field marked as required. Its message, if any, goes
                // into error.
                model.SprzedazCtrl.PodatekNalezny = JpkKwota.ToString(POdatekNalezny, "PodatekNalezny", true, ref error);

                // Cells is 1-based as (row, column), so the count goes to A2 and the tax total,
                // converted back to a number, to B2.
                sprzedazSheet.Cells[2, 1].Value = model.SprzedazCtrl.LiczbaWierszySprzedazy;
                sprzedazSheet.Cells[2, 2].Value = JpkKwota.ToDouble(model.SprzedazCtrl.PodatekNalezny);
            }
            // Only the control-total error is handled here. With no data rows, the control fields
            // stay unset and error stays empty.
            if (error != "")
            {
                model.SprzedazCtrl.Error = error;
                model.Naglowek.HasError = true;
            }
            CloseWorkSheet(sprzedazSheet);
        }

        /// <summary>
        /// Reads the purchase rows of sheet 4 into model.Zakup. The steps match getSprzedaz: clear
        /// A:B, find the rows, apply the demo cap, convert each row, then write row results and
        /// control totals back.
        /// </summary>
        private void getZakup()
        {
            string error = "";
            ExcelWorksheet zakupSheet = getWorkSheet(excelWorkBook, 4, "Zakup");
            zakupSheet.Protection.IsProtected = false;
            // Data rows start at sheet row 6, so a value of 5 or less means there are no data
            // rows.
            int lastRowId = getLastRowId(zakupSheet);

            if (lastRowId > 5)
            {
                // Clears the old A:B results, then takes the last row again for the range below.
                zakupSheet.RangeClear("A6:B" + lastRowId);
                lastRowId = getLastRowId(zakupSheet);
            }

            if (lastRowId > 5)
            {

                // Demo cap: with DemoCreatorLinesNo 10, at most sheet rows 6 to 15 are read.
                if (AppConfig.Client.IsDemo && lastRowId > 5 + AppConfig.DemoCreatorLinesNo) lastRowId = 5 + AppConfig.DemoCreatorLinesNo;

                double POdatekNalezny = 0;
                // Columns C through T are 18 columns, so indices 0 to 17 are all used. Index [i,
                // 0] is column C of sheet row i + 6.
                object[,] zakupSheetCells = zakupSheet.GetRangeAsArray("C6:T" + lastRowId);
                object[,] noColZakup = new object[zakupSheetCells.GetLength(0), 2];

                for (int index = 0; index < zakupSheetCells.GetLength(0); index++)
                {
                    // Per-row error bucket, reset for each row.
                    string tmpErr = "";
                    ZakupItem item = new ZakupItem();
                    item.LpZakupu = (index + 1).ToString();
                    item.KodKrajuNadaniaTIN = JpkString.ToString(zakupSheetCells[index, 0], "Kod Kraju Nadania TIN", false, ref tmpErr);
                    // Supplier number, supplier name, document number and purchase date are
                    // required.
                    item.NrDostawcy = JpkString.ToString(zakupSheetCells[index, 1], "Nr Dostawcy", true, ref tmpErr);
                    item.NazwaDostawcy = JpkString.ToString(zakupSheetCells[index, 2], "Nazwa Dostawcy", true, ref tmpErr);
                    item.DowodZakupu = JpkString.ToString(zakupSheetCells[index, 3], "Dowod Zakupu", true, ref tmpErr);
                    item.DataZakupu = JpkDate.ToString(zakupSheetCells[index, 4], "Data Zakupu", true, ref tmpErr);
                    item.DataWplywu = JpkDate.ToString(zakupSheetCells[index, 5], "Data Wplywu", false, ref tmpErr);
                    item.DokumentZakupu = JpkString.ToString(zakupSheetCells[index, 6], "Dokument Zakupu", false, ref tmpErr);
                    item.MPP = TWybor1.ToString(zakupSheetCells[index, 7], "MPP", false, ref tmpErr);
                    item.IMP = TWybor1.ToString(zakupSheetCells[index, 8], "IMP", false, ref tmpErr);
                    // K_40 and K_41 share one flag from both their cells, and so do K_42 and K_43.
                    item.K_40 = JpkKwota.ToString(zakupSheetCells[index, 9], "K_40", isRequired(zakupSheetCells[index, 9],zakupSheetCells[index,10]), ref tmpErr);
                    item.K_41 = JpkKwota.ToString(zakupSheetCells[index, 10], "K_41", isRequired(zakupSheetCells[index, 9], zakupSheetCells[index, 10]), ref tmpErr);
                    item.K_42 = JpkKwota.ToString(zakupSheetCells[index, 11], "K_42", isRequired(zakupSheetCells[index, 11], zakupSheetCells[index, 12]), ref tmpErr);
                    item.K_43 = JpkKwota.ToString(zakupSheetCells[index, 12], "K_43", isRequired(zakupSheetCells[index, 11], zakupSheetCells[index, 12]), ref tmpErr);
                    item.K_44 = JpkKwota.ToString(zakupSheetCells[index, 13], "K_44", false, ref tmpErr);
                    item.K_45 = JpkKwota.ToString(zakupSheetCells[index, 14], "K_45", false, ref tmpErr);
                    item.K_46 = JpkKwota.ToString(zakupSheetCells[index, 15], "K_46", false, ref tmpErr);
                    item.K_47 = JpkKwota.ToString(zakupSheetCells[index, 16], "K_47", false, ref tmpErr);
                    item.ZakupVATMarza = JpkKwota.ToString(zakupSheetCells[index, 17], "Zakup VAT Marza", false, ref tmpErr);
                    // Receives model.Naglowek, the row's error text and the row's index into
                    // noColZakup.
                    SetErrorAndNoColumn(zakupSheet, model.Naglowek, noColZakup, index, tmpErr);
                    // Unlike sales, there is no document-type filter, so every row adds its K_41,
                    // K_43, K_44, K_45, K_46 and K_47. For example, K_41 = 23 and K_43 = 4.6 add
                    // 27.6. The sum is stored as PodatekNaliczony.
                    POdatekNalezny += item.K_41.ToDouble();
                    POdatekNalezny += item.K_43.ToDouble();
                    POdatekNalezny += item.K_44.ToDouble();
                    POdatekNalezny += item.K_45.ToDouble();
                    POdatekNalezny += item.K_46.ToDouble();
                    POdatekNalezny += item.K_47.ToDouble();
                    model.Zakup.Add(item);
                }
                // The row results go to A:B for the rows read, after the demo cap.
                zakupSheet.SetRangeValue("A6:B" + lastRowId, noColZakup);
                zakupSheet.RangeWrape("A6:A" + lastRowId, false);
                model.ZakupCtrl.LiczbaWierszyZakupow = model.Zakup.Count.ToString();
                model.ZakupCtrl.PodatekNaliczony = JpkKwota.ToString(POdatekNalezny, "PodatekNaliczony", true, ref error);
                // Writes the count to A2 and the total, converted back to a number, to B2 of the
                // purchase sheet.
                zakupSheet.Cells[2, 1].Value = model.ZakupCtrl.LiczbaWierszyZakupow;
                zakupSheet.Cells[2, 2].Value = JpkKwota.ToDouble(model.ZakupCtrl.PodatekNaliczony);
            }
            // Records only the control-total conversion error, together with the shared flag.
            if (error != "")
            {
                model.ZakupCtrl.Error = error;
                model.Naglowek.HasError = true;
            }
            CloseWorkSheet(zakupSheet);
        }

        /// <summary>
        /// Returns the model from the last ReadExcel, or null if none has run.
        /// </summary>
        internal override Models.Model getModel()
        {
            return model;
        }
    }
}
