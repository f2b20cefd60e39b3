/*
 * Reads an FA invoice workbook into an FaModel and writes the validation results back into the
 * same file. ReadExcel opens the package and then runs four steps in a fixed order: header and
 * issuer data from sheet 1, invoices from sheet 2, invoice lines from sheet 3, and finally the
 * collected messages into sheet 4 before saving. Each reading step gathers converter messages in a
 * local error string. When that string is not empty, the step stores it in its part of the model
 * and sets model.Naglowek.HasError, which is what ReadExcel returns. saveWalidacja must run last,
 * because it copies the Error texts the earlier steps filled in.
 */
using System;
using System.Linq;
using OfficeOpenXml;
using JPK.Models;
using JPK.Models.FA;
using System.Windows;
using System.IO;
using JPK.Helpers;
using JPK.TypeConverter;

namespace JPK.Excel.Readers
{
    /// <summary>
    /// Uses xlsxPath, excelPackage and excelWorkBook, which are not declared in this class. The
    /// model field is replaced with a new FaModel on every ReadExcel call.
    /// </summary>
    public class Fa2Reader : Reader
    {
        /* PRIVATE FIELDS */
        FaModel model;

        /* KONSTRUKTORY */
        public Fa2Reader(string xlsxPath)
        {
            // Only the path is stored here; the workbook is not opened until ReadExcel runs.
            this.xlsxPath = xlsxPath;
        }

        public override string TestData()
        {
            // Always returns null.
            return null;
        }

        /* FUNCTIONS */
        protected override bool ReadExcel()
        {
            /* ZMIENNE */
            model = new FaModel();
            // The workbook is opened from xlsxPath, and excelPackage.Save below writes every
            // change made by the steps (error columns, totals, timestamp, validation texts) back
            // into that same file.
            excelPackage = new ExcelPackage(new FileInfo(xlsxPath));
            excelWorkBook = excelPackage.Workbook;

            /* NAGLOWEK */
            getNaglowek();

            /* FAKTURA */
            getFaktura();

            /* Faktura Wiersz */
            getFakturaWiersz();

            /* WALIDACJA */
            saveWalidacja();

            /* ZAPIS PLIKU*/
            excelPackage.Save();
            // A true result means at least one step found a problem, not success.
            return model.Naglowek.HasError;
        }

        /// <summary>
        /// Copies the error text of each model part into column B of the validation sheet, at rows
        /// 2, 3, 5 and 7; rows 4 and 6 are not written.
        /// </summary>
        private void saveWalidacja()
        {
            var worksheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            // If the sheet cannot be found, the user only sees a message box and nothing is
            // written, but ReadExcel still goes on to save the workbook.
            if (worksheet == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }

            // Protection is lifted so the cells below can be written; getNaglowek, getFaktura and
            // getFakturaWiersz do the same for their sheets.
            worksheet.Protection.IsProtected = false;
            // Cells takes row then column, both counted from 1, so [2, 2] is B2.
            worksheet.Cells[2, 2].Value = model.Naglowek.Error;
            worksheet.Cells[3, 2].Value = model.Podmiot.Error;
            worksheet.Cells[5, 2].Value = model.FakturaCtrl.Error;
            worksheet.Cells[7, 2].Value = model.FakturaWierszCtrl.Error;

            worksheet.RangeWrape("B2:B7", false);

            CloseWorkSheet(worksheet);
        }

        private void getNaglowek()
        {
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
            worksheet.Protection.IsProtected = false;
            // Every converter call receives this string by ref, so messages from all header fields
            // add up before the check below.
            string error = "";

            /* Kod Formularza */
            model.Naglowek.KodFormularza.Value = JpkString.ToString(worksheet.GetRange("B5"), "Kod Formularza", true, ref error);
            model.Naglowek.KodFormularza.KodSystemowy = JpkString.ToString(worksheet.GetRange("B6"), "Kod Systemowy", true, ref error);
            model.Naglowek.KodFormularza.WersjaSchemy = JpkString.ToString(worksheet.GetRange("B7"), "Wersja Schemy", true, ref error);
            model.Naglowek.WariantFormularza = JpkString.ToString(worksheet.GetRange("B8"), "Wariant Formularza", true, ref error);
            model.Naglowek.CelZlozenia = JpkString.ToString(worksheet.GetRange("B10"), "Cel Zlozenia", true, ref error);

            // The generation timestamp comes from the clock, not the sheet, and is written to B4
            // so the sheet shows the same value the model holds.
            model.Naglowek.DataWytworzeniaJPK = JpkDate.ToString(DateTime.Now);
            worksheet.SetRangeValue("B4", model.Naglowek.DataWytworzeniaJPK);

            model.Naglowek.DataOd = JpkDate.ToString(worksheet.GetRange("B12"), "Data Od", true, ref error);
            model.Naglowek.DataDo = JpkDate.ToString(worksheet.GetRange("B13"), "Data Do", true, ref error);

            model.Naglowek.DomyslnyKodWaluty = JpkString.ToString(worksheet.GetRange("B15"), "DomyslnyKodWaluty", true, ref error);
            model.Naglowek.KodUrzedu = JpkString.ToString(worksheet.GetRange("B17"), "Kod Urzedu", true, ref error);

            // After header messages move into Naglowek.Error, the buffer is reset. Without the
            // reset they would be repeated in Podmiot.Error.
            if (error != "")
            {
                model.Naglowek.Error = error;
                model.Naglowek.HasError = true;
                error = "";
            }

            /* Emitent */
            model.Podmiot.NIP = JpkString.ToString(worksheet.GetRange("E6"), "NIP", true, ref error);
            // Issuer cells are read out of address order (E6, E5, E7, E18 and so on); each field
            // is tied to its cell by the address alone.
            model.Podmiot.PelnaNazwa = JpkString.ToString(worksheet.GetRange("E5"), "Pelna Nazwa", true, ref error);
            // REGON, Ulica and NrLokalu are the only issuer fields passed false as the third
            // argument; every other field here passes true.
            model.Podmiot.REGON = JpkString.ToString(worksheet.GetRange("E7"), "REGON", false, ref error);
            model.Podmiot.KodKraju = JpkString.ToString(worksheet.GetRange("E18"), "Kod Kraju", true, ref error);
            model.Podmiot.Wojewodztwo = JpkString.ToString(worksheet.GetRange("E17"), "Wojewodztwo", true, ref error);
            model.Podmiot.Powiat = JpkString.ToString(worksheet.GetRange("E16"), "Powiat", true, ref error);
            model.Podmiot.Gmina = JpkString.ToString(worksheet.GetRange("E15"), "Gmina", true, ref error);
            model.Podmiot.Ulica = JpkString.ToString(worksheet.GetRange("E9"), "Ulica", false, ref error);
            model.Podmiot.NrDomu = JpkString.ToString(worksheet.GetRange("E10"), "Nr Domu", true, ref error);
            model.Podmiot.NrLokalu = JpkString.ToString(worksheet.GetRange("E11"), "Nr Lokalu", false, ref error);
            model.Podmiot.Miejscowosc = JpkString.ToString(worksheet.GetRange("E12"), "Miejscowosc", true, ref error);
            model.Podmiot.KodPocztowy = JpkString.ToString(worksheet.GetRange("E13"), "Kod Pocztowy", true, ref error);
            model.Podmiot.Poczta = JpkString.ToString(worksheet.GetRange("E14"), "Poczta", true, ref error);

            /* Tax */
            model.Stawka1 = JpkProcent.ToString(worksheet.GetRange("E20"), "Stawka Podatku 1", true, ref error);
            // The five tax rates come from E20 to E24 and share the issuer's error buffer, so
            // their messages end up in Podmiot.Error.
            model.Stawka2 = JpkProcent.ToString(worksheet.GetRange("E21"), "Stawka Podatku 2", true, ref error);
            model.Stawka3 = JpkProcent.ToString(worksheet.GetRange("E22"), "Stawka Podatku 3", true, ref error);
            model.Stawka4 = JpkProcent.ToString(worksheet.GetRange("E23"), "Stawka Podatku 4", true, ref error);
            model.Stawka5 = JpkProcent.ToString(worksheet.GetRange("E24"), "Stawka Podatku 5", true, ref error);

            // The buffer is not reset here because it is not used again in this method.
            if (error != "")
            {
                model.Podmiot.Error = error;
                model.Naglowek.HasError = true;
            }

            // The sheet is closed before the licence check, which works only on values already in
            // the model.
            CloseWorkSheet(worksheet);

            /* WALIDACJA NIP W LICENCJI */
            if (!AppConfig.Client.NipList.Contains(model.Podmiot.NIP) && !AppConfig.Client.IsDemo)
            {
                // The check fails when the issuer NIP is not in the client's NIP list, unless the
                // client is a demo. The message is appended with +=, so it follows any header
                // messages already stored.
                model.Naglowek.HasError = true;
                model.Naglowek.Error += LanguageHelper.getName("msg", "brak_nip_w_licencji");
            }
        }

        /// <summary>
        /// Reads every data row of the invoice sheet into model.Faktura, writes per-row messages
        /// into column A, and writes the row count and the total of P_15 into A2 and B2.
        /// </summary>
        private void getFaktura()
        {
            string error = "";

            var worksheet = getWorkSheet(excelWorkBook, 2, "Faktura");
            worksheet.Protection.IsProtected = false;

            // Data rows start at row 5. Column A holds row messages from an earlier run, so it is
            // cleared and the last row is measured again, because the first value may have come
            // from those old messages.
            var lastRowId = getLastRowId(worksheet);
            if (lastRowId > 4)
            {
                worksheet.RangeClear("A5:A" + lastRowId);
                lastRowId = getLastRowId(worksheet);
            }

            // A last row of 4 means the sheet has no data rows. This is reported as a missing
            // required entry and nothing is read.
            if (lastRowId == 4)
            {
                model.Naglowek.HasError = true;
                error += LanguageHelper.getName("msg", "wymagany_wpis") + "Faktura.\n";
            }
            else
            {
                // Demo clients are capped; with DemoCreatorLinesNo = 10, only rows 5 to 14 are
                // read, even if the sheet goes further.
                if (AppConfig.Client.IsDemo && lastRowId > 4 + AppConfig.DemoCreatorLinesNo)
                    lastRowId = 4 + AppConfig.DemoCreatorLinesNo;

                double sum = 0;

                // Array index 0 is column B, so arr[i, 11] is column M and arr[i, 45] is column
                // AU. Moving a column in the sheet shifts every index after it.
                object[,] arr = worksheet.GetRange("B5:AZ" + lastRowId) as object[,];
                object[,] arrErr = new object[arr.GetLength(0), 2];

                for (int i = 0; i < arr.GetLength(0); i++)
                {
                    // Each row has its own err string, which goes to that row's column A cell
                    // through SetErrorColumn, not into FakturaCtrl.Error.
                    string err = "";
                    FakturaItem item = new FakturaItem();

                    item.P_1 = JpkDate.ToString(arr[i, 0], "P_1", true, ref err);
                    item.P_2A = JpkString.ToString(arr[i, 1], "P_2A", true, ref err);
                    item.P_3A = JpkString.ToString(arr[i, 2], "P_3A", false, ref err);
                    item.P_3B = JpkString.ToString(arr[i, 3], "P_3B", false, ref err);
                    item.P_3C = JpkString.ToString(arr[i, 4], "P_3C", true, ref err);
                    item.P_3D = JpkString.ToString(arr[i, 5], "P_3D", true, ref err);
                    item.P_4A = JpkString.ToString(arr[i, 6], "P_4A", false, ref err);
                    item.P_4B = JpkString.ToString(arr[i, 7], "P_4B", false, ref err);
                    item.P_5A = JpkString.ToString(arr[i, 8], "P_5A", false, ref err);
                    item.P_5B = JpkString.ToString(arr[i, 9], "P_5B", false, ref err);
                    item.P_6 = JpkDate.ToString(arr[i, 10], "P_6", false, ref err);

                    // For each P_13/P_14 pair, both conversions receive the same flag, computed by
                    // isRequired from both cells of the pair.
                    item.P_13_1 = JpkKwota.ToString(arr[i, 11], "P_13_1", isRequired(arr[i, 11], arr[i, 12]), ref err);
                    item.P_14_1 = JpkKwota.ToString(arr[i, 12], "P_14_1", isRequired(arr[i, 11], arr[i, 12]), ref err);

                    item.P_13_2 = JpkKwota.ToString(arr[i, 13], "P_13_2", isRequired(arr[i, 13], arr[i, 14]), ref err);
                    item.P_14_2 = JpkKwota.ToString(arr[i, 14], "P_14_2", isRequired(arr[i, 13], arr[i, 14]), ref err);

                    item.P_13_3 = JpkKwota.ToString(arr[i, 15], "P_13_3", isRequired(arr[i, 15], arr[i, 16]), ref err);
                    item.P_14_3 = JpkKwota.ToString(arr[i, 16], "P_14_3", isRequired(arr[i, 15], arr[i, 16]), ref err);

                    item.P_13_4 = JpkKwota.ToString(arr[i, 17], "P_13_4", isRequired(arr[i, 17], arr[i, 18]), ref err);
                    item.P_14_4 = JpkKwota.ToString(arr[i, 18], "P_14_4", isRequired(arr[i, 17], arr[i, 18]), ref err);

                    item.P_13_5 = JpkKwota.ToString(arr[i, 19], "P_13_5", isRequired(arr[i, 19], arr[i, 20]), ref err);
                    item.P_14_5 = JpkKwota.ToString(arr[i, 20], "P_14_5", isRequired(arr[i, 19], arr[i, 20]), ref err);

                    // P_13_6 and P_13_7 have no partner cell and are always passed false.
                    item.P_13_6 = JpkKwota.ToString(arr[i, 21], "P_13_6", false, ref err);
                    item.P_13_7 = JpkKwota.ToString(arr[i, 22], "P_13_7", false, ref err);

                    item.P_15 = JpkKwota.ToString(arr[i, 23], "P_15", true, ref err);
                    item.P_16 = JpkBool.ToString(arr[i, 24], "P_16", true, ref err);
                    item.P_17 = JpkBool.ToString(arr[i, 25], "P_17", true, ref err);
                    item.P_18 = JpkBool.ToString(arr[i, 26], "P_18", true, ref err);
                    item.P_19 = JpkBool.ToString(arr[i, 27], "P_19", true, ref err);
                    item.P_19A = JpkString.ToString(arr[i, 28], "P_19A", false, ref err);
                    item.P_19B = JpkString.ToString(arr[i, 29], "P_19B", false, ref err);
                    item.P_19C = JpkString.ToString(arr[i, 30], "P_19C", false, ref err);

                    item.P_20 = JpkBool.ToString(arr[i, 31], "P_20", true, ref err);
                    item.P_20A = JpkString.ToString(arr[i, 32], "P_20A", isRequired(arr[i, 32], arr[i, 33]), ref err);
                    item.P_20B = JpkString.ToString(arr[i, 33], "P_20B", isRequired(arr[i, 32], arr[i, 33]), ref err);
                    item.P_21 = JpkBool.ToString(arr[i, 34], "P_21", true, ref err);
                    // The three P_21 fields share one flag, computed from all three cells.
                    item.P_21A = JpkString.ToString(arr[i, 35], "P_21A", isRequired(arr[i, 35], arr[i, 36], arr[i, 37]), ref err);
                    item.P_21B = JpkString.ToString(arr[i, 36], "P_21B", isRequired(arr[i, 35], arr[i, 36], arr[i, 37]), ref err);
                    item.P_21C = JpkString.ToString(arr[i, 37], "P_21C", isRequired(arr[i, 35], arr[i, 36], arr[i, 37]), ref err);
                    // P_22A's flag depends on all three P_22 cells, while P_22B and P_22C are
                    // always passed false.
                    item.P_22A = JpkDate.ToString(arr[i, 38], "P_22A", isRequired(arr[i, 38], arr[i, 39], arr[i, 40]), ref err);
                    item.P_22B = JpkString.ToString(arr[i, 39], "P_22B", false, ref err);
                    item.P_22C = JpkString.ToString(arr[i, 40], "P_22C", false, ref err);
                    item.P_23 = JpkBool.ToString(arr[i, 41], "P_23", true, ref err);

                    item.P_106E_2 = JpkBool.ToString(arr[i, 42], "P_106E_2", true, ref err);
                    // P_106E_3's flag depends on its own cell and P_106E_3A, while P_106E_3A
                    // itself is passed false.
                    item.P_106E_3 = JpkBool.ToString(arr[i, 43], "P_106E_3", isRequired(arr[i, 43], arr[i, 44]), ref err);
                    item.P_106E_3A = JpkString.ToString(arr[i, 44], "P_106E_3A", false, ref err);

                    item.RodzajFaktury = JpkString.ToString(arr[i, 45], "Rodzaj Faktury", true, ref err);
                    // The three correction fields share one flag computed from columns 46 to 48.
                    // The two advance-payment amounts below share one computed from their pair.
                    item.PrzyczynaKorekty = JpkString.ToString(arr[i, 46], "Przyczyna Korekty", isRequired(arr[i, 46], arr[i, 47], arr[i, 48]), ref err);
                    item.NrFaKorygowanej = JpkString.ToString(arr[i, 47], "Nr Faktury Korygowanej", isRequired(arr[i, 46], arr[i, 47], arr[i, 48]), ref err);
                    item.OkresFaKorygowanej = JpkString.ToString(arr[i, 48], "Okres Faktury Korygowanej", isRequired(arr[i, 46], arr[i, 47], arr[i, 48]), ref err);
                    item.ZALZaplata = JpkKwota.ToString(arr[i, 49], "Zaliczka Zaplata", isRequired(arr[i, 49], arr[i, 50]), ref err);
                    item.ZALPodatek = JpkKwota.ToString(arr[i, 50], "Zaliczka Podatek", isRequired(arr[i, 49], arr[i, 50]), ref err);

                    // SetErrorColumn receives the header model, the message array and the row
                    // index.
                    SetErrorColumn(worksheet, model.Naglowek, arrErr, i, err);

                    // Every row is summed and added to the model, whether err is empty or not.
                    // P_15 goes through its converted string and back to a double.
                    sum += Converters.ToDouble(item.P_15);
                    model.Faktura.Add(item);
                }

                // The message array lands in column A starting at row 5, so each message sits
                // beside the row it describes.
                worksheet.SetRangeValue("A5:A" + (lastRowId + 1), arrErr);
                worksheet.RangeWrape("A5:A" + lastRowId, false);

                // The count is the number of rows actually read; for example, 12 data rows in rows
                // 5 to 16 give "12", and a demo cap lowers it.
                model.FakturaCtrl.LiczbaFaktur = model.Faktura.Count.ToString();
                model.FakturaCtrl.WartoscFaktur = JpkKwota.ToString(sum, "Wartosc Faktur", true, ref error);

                worksheet.Cells[2, 1].Value = model.FakturaCtrl.LiczbaFaktur;
                // The total is converted back to a number so that B2 holds a numeric value rather
                // than text.
                worksheet.Cells[2, 2].Value = JpkKwota.ToDouble(model.FakturaCtrl.WartoscFaktur);
            }

            // This buffer holds only the empty-sheet message or a message from converting the
            // total; per-row problems are not part of it.
            if (error != "")
            {
                model.FakturaCtrl.Error = error;
                model.Naglowek.HasError = true;
            }

            CloseWorkSheet(worksheet);
        }

        /// <summary>
        /// Follows the same steps as getFaktura on sheet 3, but reads ten columns and totals P_11
        /// instead of P_15.
        /// </summary>
        private void getFakturaWiersz()
        {
            string error = "";

            var worksheet = getWorkSheet(excelWorkBook, 3, "FakturaWiersz");
            worksheet.Protection.IsProtected = false;

            var lastRowId = getLastRowId(worksheet);
            if (lastRowId > 4)
            {
                worksheet.RangeClear("A5:A" + lastRowId);
                lastRowId = getLastRowId(worksheet);
            }

            if (lastRowId == 4)
            {
                model.Naglowek.HasError = true;
                error += LanguageHelper.getName("msg", "wymagany_wpis") + "Faktura Wiersz.\n";
            }
            else
            {
                if (AppConfig.Client.IsDemo && lastRowId > 4 + AppConfig.DemoCreatorLinesNo)
                    lastRowId = 4 + AppConfig.DemoCreatorLinesNo;

                double sum = 0;

                // Columns B to K map to indexes 0 to 9, so arr[i, 7] is column I, which holds
                // P_11.
                object[,] arr = worksheet.GetRangeAsArray("B5:K" + lastRowId);
                object[,] arrErr = new object[arr.GetLength(0), 2];

                for (int i = 0; i < arr.GetLength(0); i++)
                {
                    string err = "";
                    FakturaWierszItem item = new FakturaWierszItem();

                    item.P_2B = JpkString.ToString(arr[i, 0], "P_2B", true, ref err);
                    item.P_7 = JpkString.ToString(arr[i, 1], "P_7", false, ref err);
                    item.P_8A = JpkString.ToString(arr[i, 2], "P_8A", false, ref err);
                    item.P_8B = JpkIlosc.ToString(arr[i, 3], "P_8B", false, ref err);
                    item.P_9A = JpkKwota.ToString(arr[i, 4], "P_9A", false, ref err);
                    item.P_9B = JpkKwota.ToString(arr[i, 5], "P_9B", false, ref err);
                    item.P_10 = JpkKwota.ToString(arr[i, 6], "P_10", false, ref err);
                    item.P_11 = JpkKwota.ToString(arr[i, 7], "P_11", false, ref err);
                    item.P_11A = JpkKwota.ToString(arr[i, 8], "P_11A", false, ref err);
                    item.P_12 = JpkString.ToString(arr[i, 9], "P_12", false, ref err);

                    SetErrorColumn(worksheet, model.Naglowek, arrErr, i, err);

                    // The running total of P_11 becomes WartoscWierszyFaktur below; as in
                    // getFaktura, rows with messages still count.
                    double a = Converters.ToDouble(item.P_11);
                    sum += a;
                    model.FakturaWiersz.Add(item);
                }

                worksheet.SetRangeValue("A5:A" + (lastRowId + 1), arrErr);
                worksheet.RangeWrape("A5:A" + lastRowId, false);

                // The row count and total are written to A2 and B2 of this sheet, matching the
                // layout of the invoice sheet.
                model.FakturaWierszCtrl.LiczbaWierszyFaktur = model.FakturaWiersz.Count.ToString();
                model.FakturaWierszCtrl.WartoscWierszyFaktur = JpkKwota.ToString(sum, "Wartosc Wierszy Faktur", true, ref error);

                worksheet.Cells[2, 1].Value = model.FakturaWierszCtrl.LiczbaWierszyFaktur;
                worksheet.Cells[2, 2].Value = JpkKwota.ToDouble(model.FakturaWierszCtrl.WartoscWierszyFaktur);
            }

            if (error != "")
            {
                // As in getFaktura, only the empty-sheet message or the total's conversion message
                // is stored here.
                model.FakturaWierszCtrl.Error = error;
                model.Naglowek.HasError = true;
            }

            CloseWorkSheet(worksheet);
        }

        internal override Model getModel()
        {
            // The field is only assigned in ReadExcel, so this returns null until ReadExcel has
            // run.
            return model;
        }
    }
}
