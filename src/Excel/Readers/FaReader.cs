/*
 * Reads an invoice workbook into an FaModel, checks each cell, writes row messages and totals back
 * into the sheets, and saves the file in place. ReadExcel opens the package and then calls
 * getNaglowek, getFaktura, getFakturaWiersz and saveWalidacja in that order. All of them share the
 * model field and the inherited excelPackage and excelWorkBook. Each section collects its messages
 * in a local string passed by ref to the TypeConverter calls, stores the text in an Error property
 * on the model, and sets model.Naglowek.HasError. saveWalidacja copies those Error strings to
 * sheet 4, so it must run after the three readers.
 */
using OfficeOpenXml;
using JPK.Models;
using System;
using System.Linq;
using System.IO;
using JPK.Excel.Writers;
using JPK.Helpers;
using JPK.Models.FA;
using System.Windows;

namespace JPK.Excel.Readers
{
    /// <summary>
    /// Reader subclass that fills an FaModel. The constructor only stores the path, and the
    /// workbook is not opened until ReadExcel runs.
    /// </summary>
    public class FaReader : Reader
    {

        /// <summary>
        /// ReadExcel replaces this with a new FaModel on each call, so no rows or errors carry over
        /// from an earlier read. It stays null until ReadExcel has run.
        /// </summary>
        private FaModel model;

        /// <summary>
        /// Only the path is stored here. The file is not opened or checked until ReadExcel.
        /// </summary>
        public FaReader(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
        }

        public override String TestData()
        {
            return null;
        }

        /// <summary>
        /// The call order matters: the three readers fill the Error properties that saveWalidacja
        /// then writes out. The return value is HasError, so true means at least one problem was
        /// found and false means the read passed.
        /// </summary>
        protected override bool ReadExcel()
        {
            model = new FaModel();

            // The package stays open on this path, and Save below writes every change back to the
            // same xlsx file.
            excelPackage = new ExcelPackage(new FileInfo(this.xlsxPath));
            excelWorkBook = excelPackage.Workbook;

            //Sheet 1
            getNaglowek();

            //Sheet2
            getFaktura();

            //Sheet3
            getFakturaWiersz();

            //Sheet4
            saveWalidacja();

            // Persists everything written while reading: the B4 timestamp, cleared and rewritten
            // column A messages, control totals and the validation sheet. This runs even when
            // errors were found.
            excelPackage.Save();

            // Any section can raise this flag: the header block, the entity block, the license
            // check, either invoice sheet, or rows flagged through SetErrorColumn.
            return model.Naglowek.HasError;
        }

        /// <summary>
        /// Writes the collected error text into column B of sheet 4. If that sheet is absent, a
        /// localized message box is shown and nothing is written, but ReadExcel still saves the
        /// workbook.
        /// </summary>
        private void saveWalidacja()
        {
            ExcelWorksheet worksheet = this.getWorkSheet(excelWorkBook, 4, "Walidacja");
            if (worksheet == null)
            {
                MessageBox.Show(Helpers.LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }

            // Protection is switched off so the cells below can be written.
            worksheet.Protection.IsProtected = false;

            // Row mapping on the validation sheet: 2 is the header, 3 the entity data, 5 the
            // invoice totals and 7 the invoice line totals. Rows 4 and 6 are left as they are.
            worksheet.Cells[2, 2].Value = model.Naglowek.Error;
            worksheet.Cells[3, 2].Value = model.Podmiot.Error;
            worksheet.Cells[5, 2].Value = model.FakturaCtrl.Error;
            worksheet.Cells[7, 2].Value = model.FakturaWierszCtrl.Error;

            worksheet.RangeWrape("B2:B7", false);

            this.CloseWorkSheet(worksheet);
        }

        /// <summary>
        /// Reads sheet 1. Header fields come from column B and entity fields from column E. The two
        /// blocks get separate error texts, and then the NIP is checked against the client's
        /// license list.
        /// </summary>
        private void getNaglowek()
        {
            ExcelWorksheet worksheet = this.getWorkSheet(excelWorkBook, 1, "Nagłówek");
            worksheet.Protection.IsProtected = false;


            // Every converter receives err by ref. After each block, a non-empty err is treated as
            // a failure of that block.
            string err = "";

            model.Naglowek.KodFormularza.Value = TypeConverter.JpkString.ToString(worksheet.GetRange("B5"), "Kod Formularza", true, ref err);
            model.Naglowek.KodFormularza.KodSystemowy = TypeConverter.JpkString.ToString(worksheet.GetRange("B6"), "Kod Systemowy", true, ref err);
            model.Naglowek.KodFormularza.WersjaSchemy = TypeConverter.JpkString.ToString(worksheet.GetRange("B7"), "Wersja Schemy", true, ref err);

            model.Naglowek.WariantFormularza = TypeConverter.JpkString.ToString(worksheet.GetRange("B8"), "Wariant Formularza", true, ref err);
            model.Naglowek.CelZlozenia = TypeConverter.JpkString.ToString(worksheet.GetRange("B10"), "Cel Zlozenia", true, ref err);

            // The generation date comes from the current clock, not from the sheet. It is also
            // written into B4, so the saved workbook shows when this read took place.
            model.Naglowek.DataWytworzeniaJPK = TypeConverter.JpkDate.ToString(DateTime.Now);
            worksheet.SetRangeValue("B4", model.Naglowek.DataWytworzeniaJPK);

            model.Naglowek.DataOd = TypeConverter.JpkDate.ToString(worksheet.GetRange("B12"), "Data Od", true, ref err);
            model.Naglowek.DataDo = TypeConverter.JpkDate.ToString(worksheet.GetRange("B13"), "Data Do", true, ref err);

            model.Naglowek.DomyslnyKodWaluty = TypeConverter.JpkString.ToString(worksheet.GetRange("B15"), "DomyslnyKodWaluty", true, ref err);
            model.Naglowek.KodUrzedu = TypeConverter.JpkString.ToString(worksheet.GetRange("B17"), "Kod Urzedu", true, ref err);

            // Header errors are stored on Naglowek.Error. err is then reset so the entity block's
            // messages go only into Podmiot.Error.
            if (err != "")
            {
                model.Naglowek.Error = err;
                model.Naglowek.HasError = true;
                err = "";
            }

            // The boolean argument marks a field as required. Here REGON, Ulica and NrLokalu are
            // passed false. Cell order does not follow row order, for example E6 holds NIP and E5
            // holds the full name.
            model.Podmiot.NIP = TypeConverter.JpkString.ToString(worksheet.GetRange("E6"), "NIP", true, ref err);
            model.Podmiot.PelnaNazwa = TypeConverter.JpkString.ToString(worksheet.GetRange("E5"), "Pelna Nazwa", true, ref err);
            model.Podmiot.REGON = TypeConverter.JpkString.ToString(worksheet.GetRange("E7"), "REGON", false, ref err);
            model.Podmiot.KodKraju = TypeConverter.JpkString.ToString(worksheet.GetRange("E18"), "Kod Kraju", true, ref err);
            model.Podmiot.Wojewodztwo = TypeConverter.JpkString.ToString(worksheet.GetRange("E17"), "Wojewodztwo", true, ref err);
            model.Podmiot.Powiat = TypeConverter.JpkString.ToString(worksheet.GetRange("E16"), "Powiat", true, ref err);
            model.Podmiot.Gmina = TypeConverter.JpkString.ToString(worksheet.GetRange("E15"), "Gmina", true, ref err);
            model.Podmiot.Ulica = TypeConverter.JpkString.ToString(worksheet.GetRange("E9"), "Ulica", false, ref err);
            model.Podmiot.NrDomu = TypeConverter.JpkString.ToString(worksheet.GetRange("E10"), "Nr Domu", true, ref err);
            model.Podmiot.NrLokalu = TypeConverter.JpkString.ToString(worksheet.GetRange("E11"), "Nr Lokalu", false, ref err);
            model.Podmiot.Miejscowosc = TypeConverter.JpkString.ToString(worksheet.GetRange("E12"), "Miejscowosc", true, ref err);
            model.Podmiot.KodPocztowy = TypeConverter.JpkString.ToString(worksheet.GetRange("E13"), "Kod Pocztowy", true, ref err);
            model.Podmiot.Poczta = TypeConverter.JpkString.ToString(worksheet.GetRange("E14"), "Poczta", true, ref err);

            // Five tax rates are read from E20:E24, and each one is required.
            model.Stawka1 = TypeConverter.JpkProcent.ToString(worksheet.GetRange("E20"), "Stawka Podatku 1", true, ref err);
            model.Stawka2 = TypeConverter.JpkProcent.ToString(worksheet.GetRange("E21"), "Stawka Podatku 2", true, ref err);
            model.Stawka3 = TypeConverter.JpkProcent.ToString(worksheet.GetRange("E22"), "Stawka Podatku 3", true, ref err);
            model.Stawka4 = TypeConverter.JpkProcent.ToString(worksheet.GetRange("E23"), "Stawka Podatku 4", true, ref err);
            model.Stawka5 = TypeConverter.JpkProcent.ToString(worksheet.GetRange("E24"), "Stawka Podatku 5", true, ref err);

            // Naglowek.HasError is the only error flag in the model, so problems in the entity
            // block also set it.
            if (err != "")
            {
                model.Podmiot.Error = err;
                model.Naglowek.HasError = true;
            }

            this.CloseWorkSheet(worksheet);

            // Skipped in demo mode. Otherwise a NIP that is not in the client's NipList fails the
            // read. The message is appended with += to any header error text, so it does not
            // replace it.
            if (!AppConfig.Client.NipList.Contains(model.Podmiot.NIP) && !AppConfig.Client.IsDemo)
            {
                this.model.Naglowek.HasError = true;
                this.model.Naglowek.Error += Helpers.LanguageHelper.getName("msg", "brak_nip_w_licencji");
            }

        }

        /// <summary>
        /// Reads invoices from sheet 2. Data starts at row 5, and rows 1 to 4 hold headers and
        /// totals. Column A receives the per-row messages. Columns B through AZ hold 51 fields, so
        /// range index 0 is column B and index 50 is AZ.
        /// </summary>
        private void getFaktura()
        {
            string err = "";

            ExcelWorksheet worksheet = this.getWorkSheet(excelWorkBook, 2, "Faktura");
            worksheet.Protection.IsProtected = false;
            // Column A may still hold messages from an earlier run. It is cleared and lastRow is
            // measured again without them.
            int lastRow = this.getLastRowId(worksheet);

            if (lastRow > 4)
            {
                worksheet.RangeClear("A5:A" + lastRow);
                lastRow = this.getLastRowId(worksheet);
            }

            // A lastRow of 4 means there are no data rows. At least one invoice is required, so
            // this case only records an error and skips the totals.
            if (lastRow == 4)
            {
                model.Naglowek.HasError = true;
                err += Helpers.LanguageHelper.getName("msg", "wymagany_wpis") + "Faktura.\n";
            }
            else
            {
                // Demo mode caps the number of rows read. For example, with DemoCreatorLinesNo =
                // 10 and lastRow = 30, lastRow becomes 14 and only rows 5 to 14 are processed.
                if (AppConfig.Client.IsDemo && lastRow > (4 + AppConfig.DemoCreatorLinesNo))
                {
                    lastRow = 4 + AppConfig.DemoCreatorLinesNo;
                }

                double wartoscFaktur = 0;
                // Zero-based array: range[i, j] is row 5 + i, column B + j.
                object[,] range = worksheet.GetRange("B5:AZ" + lastRow) as object[,];
                // One entry per data row. SetErrorColumn fills it, and it is then written back
                // into column A.
                object[,] rangeResult = new object[range.GetLength(0), 2];

                for (int i = 0; i < range.GetLength(0); i++)
                {
                    // Messages are collected per row, so one row's problems never appear on
                    // another row.
                    string colMessage = "";

                    FakturaItem fa = new FakturaItem();

                    fa.P_1 = TypeConverter.JpkDate.ToString(range[i, 0], "P_1", true, ref colMessage);
                    fa.P_2A = TypeConverter.JpkString.ToString(range[i, 1], "P_2A", true, ref colMessage);
                    fa.P_3A = TypeConverter.JpkString.ToString(range[i, 2], "P_3A", false, ref colMessage);
                    fa.P_3B = TypeConverter.JpkString.ToString(range[i, 3], "P_3B", false, ref colMessage);
                    fa.P_3C = TypeConverter.JpkString.ToString(range[i, 4], "P_3C", true, ref colMessage);
                    fa.P_3D = TypeConverter.JpkString.ToString(range[i, 5], "P_3D", true, ref colMessage);
                    fa.P_4A = TypeConverter.JpkString.ToString(range[i, 6], "P_4A", false, ref colMessage);
                    fa.P_4B = TypeConverter.JpkString.ToString(range[i, 7], "P_4B", false, ref colMessage);
                    fa.P_5A = TypeConverter.JpkString.ToString(range[i, 8], "P_5A", false, ref colMessage);
                    fa.P_5B = TypeConverter.JpkString.ToString(range[i, 9], "P_5B", false, ref colMessage);
                    fa.P_6 = TypeConverter.JpkDate.ToString(range[i, 10], "P_6", false, ref colMessage);

                    // Each P_13_n and P_14_n pair gets its required flag from the same two cells.
                    // That means both fields of the pair have the same flag and are checked as a
                    // unit.
                    fa.P_13_1 = TypeConverter.JpkKwota.ToString(range[i, 11], "P_13_1", isRequired(range[i, 11], range[i, 12]), ref colMessage);
                    fa.P_14_1 = TypeConverter.JpkKwota.ToString(range[i, 12], "P_14_1", isRequired(range[i, 11], range[i, 12]), ref colMessage);
                    fa.P_13_2 = TypeConverter.JpkKwota.ToString(range[i, 13], "P_13_2", isRequired(range[i, 13], range[i, 14]), ref colMessage);
                    fa.P_14_2 = TypeConverter.JpkKwota.ToString(range[i, 14], "P_14_2", isRequired(range[i, 13], range[i, 14]), ref colMessage);
                    fa.P_13_3 = TypeConverter.JpkKwota.ToString(range[i, 15], "P_13_3", isRequired(range[i, 15], range[i, 16]), ref colMessage);
                    fa.P_14_3 = TypeConverter.JpkKwota.ToString(range[i, 16], "P_14_3", isRequired(range[i, 15], range[i, 16]), ref colMessage);
                    fa.P_13_4 = TypeConverter.JpkKwota.ToString(range[i, 17], "P_13_4", isRequired(range[i, 17], range[i, 18]), ref colMessage);
                    fa.P_14_4 = TypeConverter.JpkKwota.ToString(range[i, 18], "P_14_4", isRequired(range[i, 17], range[i, 18]), ref colMessage);
                    fa.P_13_5 = TypeConverter.JpkKwota.ToString(range[i, 19], "P_13_5", isRequired(range[i, 19], range[i, 20]), ref colMessage);
                    fa.P_14_5 = TypeConverter.JpkKwota.ToString(range[i, 20], "P_14_5", isRequired(range[i, 19], range[i, 20]), ref colMessage);

                    // P_13_6 and P_13_7 are never required.
                    fa.P_13_6 = TypeConverter.JpkKwota.ToString(range[i, 21], "P_13_6", false, ref colMessage);
                    fa.P_13_7 = TypeConverter.JpkKwota.ToString(range[i, 22], "P_13_7", false, ref colMessage);

                    fa.P_15 = TypeConverter.JpkKwota.ToString(range[i, 23], "P_15", true, ref colMessage);
                    fa.P_16 = TypeConverter.JpkBool.ToString(range[i, 24], "P_16", true, ref colMessage);
                    fa.P_17 = TypeConverter.JpkBool.ToString(range[i, 25], "P_17", true, ref colMessage);
                    fa.P_18 = TypeConverter.JpkBool.ToString(range[i, 26], "P_18", true, ref colMessage);
                    fa.P_19 = TypeConverter.JpkBool.ToString(range[i, 27], "P_19", true, ref colMessage);
                    fa.P_19A = TypeConverter.JpkString.ToString(range[i, 28], "P_19A", false, ref colMessage);
                    fa.P_19B = TypeConverter.JpkString.ToString(range[i, 29], "P_19B", false, ref colMessage);
                    fa.P_19C = TypeConverter.JpkString.ToString(range[i, 30], "P_19C", false, ref colMessage);
                    fa.P_20 = TypeConverter.JpkBool.ToString(range[i, 31], "P_20", true, ref colMessage);
                    // The same rule applies to groups. P_20A and P_20B share a flag, and so do
                    // P_21A to P_21C. P_22A takes its flag from columns 38 to 40, while P_22B and
                    // P_22C stay optional.
                    fa.P_20A = TypeConverter.JpkString.ToString(range[i, 32], "P_20A", isRequired(range[i, 32], range[i, 33]), ref colMessage);
                    fa.P_20B = TypeConverter.JpkString.ToString(range[i, 33], "P_20B", isRequired(range[i, 32], range[i, 33]), ref colMessage);
                    fa.P_21 = TypeConverter.JpkBool.ToString(range[i, 34], "P_21", true, ref colMessage);
                    fa.P_21A = TypeConverter.JpkString.ToString(range[i, 35], "P_21A", isRequired(range[i, 35], range[i, 36], range[i, 37]), ref colMessage);
                    fa.P_21B = TypeConverter.JpkString.ToString(range[i, 36], "P_21B", isRequired(range[i, 35], range[i, 36], range[i, 37]), ref colMessage);
                    fa.P_21C = TypeConverter.JpkString.ToString(range[i, 37], "P_21C", isRequired(range[i, 35], range[i, 36], range[i, 37]), ref colMessage);
                    fa.P_22A = TypeConverter.JpkDate.ToString(range[i, 38], "P_22A", isRequired(range[i, 38], range[i, 39], range[i, 40]), ref colMessage);
                    fa.P_22B = TypeConverter.JpkString.ToString(range[i, 39], "P_22B", false, ref colMessage);
                    fa.P_22C = TypeConverter.JpkString.ToString(range[i, 40], "P_22C", false, ref colMessage);
                    fa.P_23 = TypeConverter.JpkBool.ToString(range[i, 41], "P_23", true, ref colMessage);
                    fa.P_106E_2 = TypeConverter.JpkBool.ToString(range[i, 42], "P_106E_2", true, ref colMessage);
                    fa.P_106E_3 = TypeConverter.JpkBool.ToString(range[i, 43], "P_106E_3", isRequired(range[i, 43], range[i, 44]), ref colMessage);
                    fa.P_106E_3A = TypeConverter.JpkString.ToString(range[i, 44], "P_106E_3A", false, ref colMessage);

                    // The three correction fields share one flag computed from columns 46 to 48.
                    // The two advance payment amounts share a flag from columns 49 and 50.
                    fa.RodzajFaktury = TypeConverter.JpkString.ToString(range[i, 45], "Rodzaj Faktury", true, ref colMessage);
                    fa.PrzyczynaKorekty = TypeConverter.JpkString.ToString(range[i, 46], "Przyczyna Korekty", isRequired(range[i, 46], range[i, 47], range[i, 48]), ref colMessage);
                    fa.NrFaKorygowanej = TypeConverter.JpkString.ToString(range[i, 47], "Nr Faktury Korygowanej", isRequired(range[i, 46], range[i, 47], range[i, 48]), ref colMessage);
                    fa.OkresFaKorygowanej = TypeConverter.JpkString.ToString(range[i, 48], "Okres Faktury Korygowanej", isRequired(range[i, 46], range[i, 47], range[i, 48]), ref colMessage);
                    fa.ZALZaplata = TypeConverter.JpkKwota.ToString(range[i, 49], "Zaliczka Zaplata", isRequired(range[i, 49], range[i, 50]), ref colMessage);
                    fa.ZALPodatek = TypeConverter.JpkKwota.ToString(range[i, 50], "Zaliczka Podatek", isRequired(range[i, 49], range[i, 50]), ref colMessage);

                    // Passes this row's messages, the header model and slot i of rangeResult to
                    // the inherited SetErrorColumn, which produces the column A entry for the row.
                    SetErrorColumn(worksheet, model.Naglowek, rangeResult, i, colMessage);

                    // The total is the sum of each row's P_15 after conversion. For example, rows
                    // with 100.00 and 23.50 add up to 123.5.
                    wartoscFaktur += Helpers.Converters.ToDouble(fa.P_15);

                    // Every row is added, including rows whose colMessage is not empty. Row
                    // problems are reported through column A and not by dropping the row.
                    model.Faktura.Add(fa);
                }


                worksheet.SetRangeValue("A5:A" + (lastRow + 1), rangeResult);
                worksheet.RangeWrape("A5:A" + lastRow, false);

                // The invoice count is the number of rows added, stored as a string. The sum is
                // formatted through JpkKwota, and any message from that conversion goes into err.
                model.FakturaCtrl.LiczbaFaktur = model.Faktura.Count.ToString();
                model.FakturaCtrl.WartoscFaktur = TypeConverter.JpkKwota.ToString(wartoscFaktur, "Wartosc Faktur", true, ref err);

                // Cells is indexed as [row, column]: the count goes to A2 and the total, converted
                // back to a number, goes to B2.
                worksheet.Cells[2, 1].Value = model.FakturaCtrl.LiczbaFaktur;
                worksheet.Cells[2, 2].Value = TypeConverter.JpkKwota.ToDouble(model.FakturaCtrl.WartoscFaktur);
            }

            // err only holds the empty-sheet message or a message from converting the total.
            // Per-row messages never reach FakturaCtrl.Error.
            if (err != "")
            {
                model.FakturaCtrl.Error = err;
                model.Naglowek.HasError = true;
            }

            this.CloseWorkSheet(worksheet);
        }

        /// <summary>
        /// Follows the same steps as getFaktura for the invoice lines on sheet 3. It reads 10
        /// fields from columns B through K and totals P_11 instead of P_15.
        /// </summary>
        private void getFakturaWiersz()
        {
            string err = "";

            ExcelWorksheet worksheet = this.getWorkSheet(excelWorkBook, 3, "FakturaWiersz");
            worksheet.Protection.IsProtected = false;
            int lastRow = this.getLastRowId(worksheet);

            if (lastRow > 4)
            {
                worksheet.RangeClear("A5:A" + lastRow);
                lastRow = this.getLastRowId(worksheet);
            }

            if (lastRow == 4)
            {
                model.Naglowek.HasError = true;
                err += Helpers.LanguageHelper.getName("msg", "wymagany_wpis") + "Faktura Wiersz.\n";
            }
            else
            {
                if (AppConfig.Client.IsDemo && lastRow > (4 + AppConfig.DemoCreatorLinesNo))
                {
                    lastRow = 4 + AppConfig.DemoCreatorLinesNo;
                }

                double wartoscWierszyFaktur = 0;
                object[,] range = worksheet.GetRangeAsArray("B5:K" + lastRow);

                object[,] rangeResult = new object[range.GetLength(0), 2];

                for (int i = 0; i < range.GetLength(0); i++)
                {
                    string colMessage = "";

                    FakturaWierszItem fa = new FakturaWierszItem();

                    // Only P_2B is required. Every other line field is optional.
                    fa.P_2B = TypeConverter.JpkString.ToString(range[i, 0], "P_2B", true, ref colMessage);
                    fa.P_7 = TypeConverter.JpkString.ToString(range[i, 1], "P_7", false, ref colMessage);
                    fa.P_8A = TypeConverter.JpkString.ToString(range[i, 2], "P_8A", false, ref colMessage);
                    fa.P_8B = TypeConverter.JpkIlosc.ToString(range[i, 3], "P_8B", false, ref colMessage);
                    fa.P_9A = TypeConverter.JpkKwota.ToString(range[i, 4], "P_9A", false, ref colMessage);
                    fa.P_9B = TypeConverter.JpkKwota.ToString(range[i, 5], "P_9B", false, ref colMessage);
                    fa.P_10 = TypeConverter.JpkKwota.ToString(range[i, 6], "P_10", false, ref colMessage);
                    fa.P_11 = TypeConverter.JpkKwota.ToString(range[i, 7], "P_11", false, ref colMessage);
                    fa.P_11A = TypeConverter.JpkKwota.ToString(range[i, 8], "P_11A", false, ref colMessage);
                    fa.P_12 = TypeConverter.JpkString.ToString(range[i, 9], "P_12", false, ref colMessage);

                    SetErrorColumn(worksheet, model.Naglowek, rangeResult, i, colMessage);

                    // The line total adds up each row's P_11. For example, lines with 10 and 5.5
                    // give 15.5.
                    double wartoscWiersza = Helpers.Converters.ToDouble(fa.P_11);
                    wartoscWierszyFaktur += wartoscWiersza;

                    model.FakturaWiersz.Add(fa);
                }

                worksheet.SetRangeValue("A5:A" + (lastRow + 1), rangeResult);
                worksheet.RangeWrape("A5:A" + lastRow, false);

                // The line count and sum go into FakturaWierszCtrl and into A2 and B2 of sheet 3,
                // in the same way as for the invoice sheet.
                model.FakturaWierszCtrl.LiczbaWierszyFaktur = model.FakturaWiersz.Count.ToString();
                model.FakturaWierszCtrl.WartoscWierszyFaktur = TypeConverter.JpkKwota.ToString(wartoscWierszyFaktur, "Wartosc Wierszy Faktur", true, ref err);

                worksheet.Cells[2, 1].Value = model.FakturaWierszCtrl.LiczbaWierszyFaktur;
                worksheet.Cells[2, 2].Value = TypeConverter.JpkKwota.ToDouble(model.FakturaWierszCtrl.WartoscWierszyFaktur);
            }

            if (err != "")
            {
                model.FakturaWierszCtrl.Error = err;
                model.Naglowek.HasError = true;
            }

            this.CloseWorkSheet(worksheet);
        }


        /// <summary>
        /// Returns the model built by the last ReadExcel call. Before the first call it returns
        /// null.
        /// </summary>
        internal override Model getModel()
        {
            return this.model;
        }
    }
}
