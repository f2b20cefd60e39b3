/*
 * Reads a VAT workbook into a VatModel, checks it, and writes the results back into the same file.
 * ReadExcel creates a fresh model, opens the package, then reads the header and taxpayer sheet,
 * the sales sheet and the purchase sheet in that order. Each step unprotects its sheet and
 * converts cells with helpers that receive an error string by ref; any collected text sets
 * Naglowek.HasError, which ReadExcel returns. The sales and purchase steps also write per-row
 * results into columns A:B and a row count and tax total into row 2. saveWalidacja then copies the
 * section errors into the fourth sheet before the package is saved, and TestData looks for
 * duplicate documents in the filled model.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using JPK.Models;
using JPK.Models.VAT3;
using JPK.Helpers;
using JPK.TypeConverter;
using OfficeOpenXml;

namespace JPK.Excel.Readers
{
    public class Vat3Reader : Reader
    {
        /// <summary>
        /// Stays null until ReadExcel runs, and each ReadExcel call replaces it, so TestSprzedaz,
        /// TestZakup, TestData and getModel depend on ReadExcel having run first.
        /// </summary>
        VatModel model;

        /// <summary>
        /// Only stores the path; the workbook is not opened until ReadExcel.
        /// </summary>
        public Vat3Reader(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
        }

        /// <summary>
        /// Groups the sales by DowodSprzedazy and keeps each value that occurs more than once,
        /// listing it only once. For example, documents A, B, A, A give the single key A. It
        /// returns null when there are none.
        /// </summary>
        public string TestSprzedaz()
        {
            var SprzedazRepeatList = model.Sprzedaz.Select(w => w.DowodSprzedazy).ToList()
                .GroupBy(x => x).Where(g => g.Count() > 1).Select(y => y.Key).ToList();

            if (SprzedazRepeatList.Count == 0)
                return null;
            else
            {
                // Aggregate throws on an empty sequence, but the Count check above guarantees at
                // least one key. Keys X1 and X2 give the message, a newline, "X1, X2" and a final
                // newline.
                return LanguageHelper.getName("walidacja_vat_duplikat_sprzedaz") + "\n" +
                    SprzedazRepeatList.Aggregate((i, j) => i + ", " + j) + "\n";
            }
        }

        public string TestZakup()
        {
            // The key joins the document number, a localized text and the supplier number. The
            // same document number from two different suppliers therefore gives two keys and is
            // not reported; only a matching document and supplier pair counts as a duplicate.
            var ZakupRepeatList = model.Zakup.Select(w => w.DowodZakupu
                + LanguageHelper.getName("walidacja_vat_duplikat_zakup_2") + w.NrDostawcy).ToList()
                .GroupBy(x => x).Where(g => g.Count() > 1).Select(y => y.Key).ToList();

            if (ZakupRepeatList.Count == 0)
                return null;
            else
            {
                return LanguageHelper.getName("walidacja_vat_duplikat_zakup") + " \n" +
                    ZakupRepeatList.Aggregate((i, j) => i + ", " + j) + "\n";
            }
        }

        public override string TestData()
        {
            string text = "";
            // Appending a null string to a string adds nothing in C#, so the result is "" when
            // neither test finds a duplicate.
            text += TestSprzedaz();
            text += TestZakup();
            return text;
        }

        protected override bool ReadExcel()
        {
            // A new model on each call keeps rows from an earlier read out of the lists and the
            // counts.
            model = new VatModel();
              
            excelPackage = new ExcelPackage(new FileInfo(xlsxPath));
            excelWorkBook = excelPackage.Workbook;

            getNaglowek();
            getSprzedaz();
            getZakup();

            // Runs after all three readers because it writes the error texts they set. Save then
            // stores the timestamp, the per-row results and the row-2 totals back into the file.
            saveWalidacja();

            excelPackage.Save();
            // True means some section collected errors; false means the data converted cleanly.
            return model.Naglowek.HasError;
        }

        private void saveWalidacja()
        {
            // Fourth sheet. If it is missing, only a message is shown. The errors are then not
            // written, but ReadExcel still saves the workbook.
            var ws = getWorkSheet(excelWorkBook, 4, "Walidacja");
            if (ws == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }

            ws.Protection.IsProtected = false;
            // Cells B2, B3, B5 and B7 take the header, taxpayer, sales and purchase errors.
            // Row-level errors are not here; they sit in columns A:B of the sales and purchase
            // sheets.
            ws.SetRangeValue("B2", model.Naglowek.Error);
            ws.SetRangeValue("B3", model.Podmiot.Error);
            ws.SetRangeValue("B5", model.SprzedazCtrl.Error);
            ws.SetRangeValue("B7", model.ZakupCtrl.Error);
            ws.RangeWrape("B2:B7", false);
            CloseWorkSheet(ws);
        }

        private void getNaglowek()
        {
            var ws = getWorkSheet(excelWorkBook, 1, "Nagłówek");
            ws.Protection.IsProtected = false;
            string errors = "";

            model.Naglowek.KodFormularza.Value = JpkString.ToString(ws.GetRange("B5"), "Kod Formularza", true, ref errors);
            model.Naglowek.KodFormularza.KodSystemowy = JpkString.ToString(ws.GetRange("B6"), "Kod Systemowy", true, ref errors);
            model.Naglowek.KodFormularza.WersjaSchemy = JpkString.ToString(ws.GetRange("B7"), "Wersja Schemy", true, ref errors);
            model.Naglowek.WariantFormularza = JpkString.ToString(ws.GetRange("B8"), "Wariant Formularza", true, ref errors);
            model.Naglowek.CelZlozenia = JpkString.ToString(ws.GetRange("B10"), "Cel Zlozenia", true, ref errors);
            // The creation date comes from the current clock, not from the sheet. It is written
            // into B4 so that the saved workbook shows the value that was used.
            model.Naglowek.DataWytworzeniaJPK = JpkDate.ToString(DateTime.Now);
            ws.SetRangeValue("B4", model.Naglowek.DataWytworzeniaJPK);

            model.Naglowek.DataOd = JpkDate.ToString(ws.GetRange("B12"), "Data Od", true, ref errors);
            model.Naglowek.DataDo = JpkDate.ToString(ws.GetRange("B13"), "Data Do", true, ref errors);
            model.Naglowek.NazwaSystemu = JpkString.ToString(ws.GetRange("B15"), "NazwaSystemu", true, ref errors);

            // The header errors are stored, then errors are reset so that taxpayer errors are
            // collected apart from them. Both sets still mark Naglowek.HasError.
            if (errors != "")
            {
                model.Naglowek.Error = errors;
                model.Naglowek.HasError = true;
                errors = "";
            }

            // These conversions start from the emptied errors string, so only taxpayer messages
            // reach Podmiot.Error.
            model.Podmiot.PelnaNazwa = JpkString.ToString(ws.GetRange("E5"), "Pelna Nazwa", true, ref errors);
            model.Podmiot.NIP = JpkString.ToString(ws.GetRange("E6"), "NIP", true, ref errors);
            model.Podmiot.Email = JpkString.ToString(ws.GetRange("E7"), "Email", false, ref errors);

            if (errors != "")
            {
                model.Podmiot.Error = errors;
                model.Naglowek.HasError = true;
            }
            CloseWorkSheet(ws);

            //Client nip check
            if (!AppConfig.Client.NipList.Contains(model.Podmiot.NIP) && !AppConfig.Client.IsDemo)
            {
                // The licence message is appended to Naglowek.Error after the header errors were
                // stored. It therefore appears in B2 even when every cell converted. Demo clients
                // skip this check.
                model.Naglowek.HasError = true;
                model.Naglowek.Error += LanguageHelper.getName("msg", "brak_nip_w_licencji");
            }
        }

        private void getSprzedaz()
        {
            string errors = "";
            // Second sheet. Data rows start at row 5; columns A:B of those rows are output written
            // by this method, and the data is read from column C onward.
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 2, "Sprzedaż");
            ws.Protection.IsProtected = false;
            int end = getLastRowId(ws);

            //Clean old errors
            if (end > 4)
            {
                // Clears the A:B output of an earlier run, then measures the last row again,
                // because the cleared cells may have set the first value.
                ws.RangeClear("A5:B" + end);
                end = getLastRowId(ws);
            }

            if (end > 4)
            {
                // Demo clients read at most DemoCreatorLinesNo rows. For example, with 10 the end
                // becomes 14, so only rows 5 to 14 are read and counted.
                if(AppConfig.Client.IsDemo && end > 4 + AppConfig.DemoCreatorLinesNo)
                    end = 4 + AppConfig.DemoCreatorLinesNo;

                double K16 = 0;
                // C through AL is 36 columns, matching indices 0 to 35. Array row i is sheet row 5
                // + i.
                object[,] rows = ws.GetRange("C5:AL" + end) as object[,];
                // Holds two result cells per data row. It is filled inside the loop and written to
                // A:B in one range after it.
                object[,] error = new object[rows.GetLength(0), 2];
                for (int i = 0; i < rows.GetLength(0); i++)
                {
                    string rowErrors = "";
                    var w = new SprzedazItem();
                    // The numbering follows the position in the read range, starting at 1, so
                    // sheet row 5 becomes 1.
                    w.LpSprzedazy = (i + 1).ToString();
                    w.NrKontrahenta = JpkString.ToString(rows[i, 0], "Nr Kontrahenta", true, ref rowErrors);
                    w.NazwaKontrahenta = JpkString.ToString(rows[i, 1], "Nazwa Kontrahenta", true, ref rowErrors);
                    w.AdresKontrahenta = JpkString.ToString(rows[i, 2], "Adres Kontrahenta", true, ref rowErrors);
                    w.DowodSprzedazy = JpkString.ToString(rows[i, 3], "Dowod Sprzedazy", true, ref rowErrors);
                    w.DataWystawienia = JpkDate.ToString(rows[i, 4], "Data Wystawienia", true, ref rowErrors);
                    w.DataSprzedazy = JpkDate.ToString(rows[i, 5], "Data Sprzedazy", false, ref rowErrors);

                    w.K_10 = JpkKwota.ToString(rows[i, 6], "K_10", false, ref rowErrors);
                    w.K_11 = JpkKwota.ToString(rows[i, 7], "K_11", false, ref rowErrors);
                    w.K_12 = JpkKwota.ToString(rows[i, 8], "K_12", false, ref rowErrors);
                    w.K_13 = JpkKwota.ToString(rows[i, 9], "K_13", false, ref rowErrors);
                    w.K_14 = JpkKwota.ToString(rows[i, 10], "K_14", false, ref rowErrors);
                    // Paired amounts such as K_15 and K_16 get their required flag from isRequired
                    // over both cells of the pair, so both halves of a pair always get the same
                    // flag.
                    w.K_15 = JpkKwota.ToString(rows[i, 11], "K_15", isRequired(rows[i, 11], rows[i, 12]), ref rowErrors);
                    w.K_16 = JpkKwota.ToString(rows[i, 12], "K_16", isRequired(rows[i, 11], rows[i, 12]), ref rowErrors);
                    w.K_17 = JpkKwota.ToString(rows[i, 13], "K_17", isRequired(rows[i, 13], rows[i, 14]), ref rowErrors);
                    w.K_18 = JpkKwota.ToString(rows[i, 14], "K_18", isRequired(rows[i, 13], rows[i, 14]), ref rowErrors);
                    w.K_19 = JpkKwota.ToString(rows[i, 15], "K_19", isRequired(rows[i, 15], rows[i, 16]), ref rowErrors);
                    w.K_20 = JpkKwota.ToString(rows[i, 16], "K_20", isRequired(rows[i, 15], rows[i, 16]), ref rowErrors);
                    w.K_21 = JpkKwota.ToString(rows[i, 17], "K_21", false, ref rowErrors);
                    w.K_22 = JpkKwota.ToString(rows[i, 18], "K_22", false, ref rowErrors);
                    w.K_23 = JpkKwota.ToString(rows[i, 19], "K_23", isRequired(rows[i, 19], rows[i, 20]), ref rowErrors);
                    w.K_24 = JpkKwota.ToString(rows[i, 20], "K_24", isRequired(rows[i, 19], rows[i, 20]), ref rowErrors);
                    w.K_25 = JpkKwota.ToString(rows[i, 21], "K_25", isRequired(rows[i, 21], rows[i, 22]), ref rowErrors);
                    w.K_26 = JpkKwota.ToString(rows[i, 22], "K_26", isRequired(rows[i, 21], rows[i, 22]), ref rowErrors);
                    w.K_27 = JpkKwota.ToString(rows[i, 23], "K_27", isRequired(rows[i, 23], rows[i, 24]), ref rowErrors);
                    w.K_28 = JpkKwota.ToString(rows[i, 24], "K_28", isRequired(rows[i, 23], rows[i, 24]), ref rowErrors);
                    w.K_29 = JpkKwota.ToString(rows[i, 25], "K_29", isRequired(rows[i, 25], rows[i, 26]), ref rowErrors);
                    w.K_30 = JpkKwota.ToString(rows[i, 26], "K_30", isRequired(rows[i, 25], rows[i, 26]), ref rowErrors);
                    w.K_31 = JpkKwota.ToString(rows[i, 27], "K_31", false, ref rowErrors);
                    w.K_32 = JpkKwota.ToString(rows[i, 28], "K_32", isRequired(rows[i, 28], rows[i, 29]), ref rowErrors);
                    w.K_33 = JpkKwota.ToString(rows[i, 29], "K_33", isRequired(rows[i, 28], rows[i, 29]), ref rowErrors);
                    w.K_34 = JpkKwota.ToString(rows[i, 30], "K_34", isRequired(rows[i, 30], rows[i, 31]), ref rowErrors);
                    w.K_35 = JpkKwota.ToString(rows[i, 31], "K_35", isRequired(rows[i, 30], rows[i, 31]), ref rowErrors);
                    w.K_36 = JpkKwota.ToString(rows[i, 32], "K_36", false, ref rowErrors);
                    w.K_37 = JpkKwota.ToString(rows[i, 33], "K_37", false, ref rowErrors);
                    w.K_38 = JpkKwota.ToString(rows[i, 34], "K_38", false, ref rowErrors);
                    w.K_39 = JpkKwota.ToString(rows[i, 35], "K_39", false, ref rowErrors);

                    SetErrorAndNoColumn(ws, model.Naglowek, error, i, rowErrors);
                    // Adds K_16, K_18, K_20, K_24, K_26, K_28, K_30, K_33, K_35, K_36 and K_37,
                    // and subtracts K_38 and K_39. For example, K_16 = 23, K_18 = 8 and K_38 = 5
                    // give 26 for the row.
                    K16 += w.K_16.ToDouble();
                    K16 += w.K_18.ToDouble();
                    K16 += w.K_20.ToDouble();
                    K16 += w.K_24.ToDouble();
                    K16 += w.K_26.ToDouble();
                    K16 += w.K_28.ToDouble();
                    K16 += w.K_30.ToDouble();
                    K16 += w.K_33.ToDouble();
                    K16 += w.K_35.ToDouble();
                    K16 += w.K_36.ToDouble();
                    K16 += w.K_37.ToDouble();
                    K16 -= w.K_38.ToDouble();
                    K16 -= w.K_39.ToDouble();

                    model.Sprzedaz.Add(w);
                }
                ws.SetRangeValue("A5:B" + end, error);
                ws.RangeWrape("A5:A" + end, false);

                // Equals the number of rows read in this run, including the demo cap, because the
                // model is new.
                model.SprzedazCtrl.LiczbaWierszySprzedazy = model.Sprzedaz.Count.ToString();
                // The total's conversion error goes into the sheet-level errors, not a row's error,
                // so it shows up in SprzedazCtrl.Error.
                model.SprzedazCtrl.PodatekNalezny = JpkKwota.ToString(K16, "PodatekNalezny", true, ref errors);

                // Cells[2, 1] is A2 and Cells[2, 2] is B2. The total is turned back into a number
                // so that B2 holds a numeric cell rather than the formatted text.
                ws.Cells[2, 1].Value = model.SprzedazCtrl.LiczbaWierszySprzedazy;
                ws.Cells[2, 2].Value = JpkKwota.ToDouble(model.SprzedazCtrl.PodatekNalezny);
            }

            // Row messages go to rowErrors and SetErrorAndNoColumn, so here errors can only hold
            // the total's message. With no data rows (end ≤ 4), nothing is read and row 2 is left
            // as it was.
            if (errors != "")
            {
                model.SprzedazCtrl.Error = errors;
                model.Naglowek.HasError = true;
            }
            CloseWorkSheet(ws);
        }

        /// <summary>
        /// Same flow as getSprzedaz, but for the third sheet and the purchase fields.
        /// </summary>
        private void getZakup()
        {
            string errors = "";
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 3, "Zakup");
            ws.Protection.IsProtected = false;
            int end = getLastRowId(ws);

            //Clean old errors
            if (end > 4)
            {
                ws.RangeClear("A5:B" + end);
                end = getLastRowId(ws);
            }

            if (end > 4)
            {
                if (AppConfig.Client.IsDemo && end > 4 + AppConfig.DemoCreatorLinesNo)
                    end = 4 + AppConfig.DemoCreatorLinesNo;

                double K46 = 0;
                // C through P is 14 columns, matching indices 0 to 13.
                object[,] rows = ws.GetRangeAsArray("C5:P" + end);
                object[,] error = new object[rows.GetLength(0), 2];
                for (int i = 0; i < rows.GetLength(0); i++)
                {
                    string rowErrors = "";
                    var w = new ZakupItem();
                    w.LpZakupu = (i + 1).ToString();
                    w.NrDostawcy = JpkString.ToString(rows[i, 0], "Nr Dostawcy", true, ref rowErrors);
                    w.NazwaDostawcy = JpkString.ToString(rows[i, 1], "Nazwa Dostawcy", true, ref rowErrors);
                    w.AdresDostawcy = JpkString.ToString(rows[i, 2], "Adres Dostawcy", true, ref rowErrors);
                    w.DowodZakupu = JpkString.ToString(rows[i, 3], "Dowod Zakupu", true, ref rowErrors);
                    w.DataZakupu = JpkDate.ToString(rows[i, 4], "Data Zakupu", true, ref rowErrors);
                    w.DataWplywu = JpkDate.ToString(rows[i, 5], "Data Wplywu", false, ref rowErrors);

                    // K_43 with K_44 and K_45 with K_46 are the required pairs. K_47 to K_50 are
                    // always optional.
                    w.K_43 = JpkKwota.ToString(rows[i, 6], "K_43", isRequired(rows[i, 6], rows[i, 7]), ref rowErrors);
                    w.K_44 = JpkKwota.ToString(rows[i, 7], "K_44", isRequired(rows[i, 6], rows[i, 7]), ref rowErrors);
                    w.K_45 = JpkKwota.ToString(rows[i, 8], "K_45", isRequired(rows[i, 8], rows[i, 9]), ref rowErrors);
                    w.K_46 = JpkKwota.ToString(rows[i, 9], "K_46", isRequired(rows[i, 8], rows[i, 9]), ref rowErrors);
                    w.K_47 = JpkKwota.ToString(rows[i, 10], "K_47", false, ref rowErrors);
                    w.K_48 = JpkKwota.ToString(rows[i, 11], "K_48", false, ref rowErrors);
                    w.K_49 = JpkKwota.ToString(rows[i, 12], "K_49", false, ref rowErrors);
                    w.K_50 = JpkKwota.ToString(rows[i, 13], "K_50", false, ref rowErrors);

                    SetErrorAndNoColumn(ws, model.Naglowek, error, i, rowErrors);
                    // Sums K_44, K_46, K_47, K_48, K_49 and K_50 with no subtractions. For
                    // example, K_44 = 23, K_46 = 10 and K_47 = 2 give 35.
                    K46 += w.K_44.ToDouble();
                    K46 += w.K_46.ToDouble();
                    K46 += w.K_47.ToDouble();
                    K46 += w.K_48.ToDouble();
                    K46 += w.K_49.ToDouble();
                    K46 += w.K_50.ToDouble();

                    model.Zakup.Add(w);
                }
                ws.SetRangeValue("A5:B" + end, error);
                ws.RangeWrape("A5:A" + end, false);

                model.ZakupCtrl.LiczbaWierszyZakupow = model.Zakup.Count.ToString();
                model.ZakupCtrl.PodatekNaliczony = JpkKwota.ToString(K46, "PodatekNaliczony", true, ref errors);

                // A2 gets the row count and B2 the numeric total, as on the sales sheet.
                ws.Cells[2, 1].Value = model.ZakupCtrl.LiczbaWierszyZakupow;
                ws.Cells[2, 2].Value = JpkKwota.ToDouble(model.ZakupCtrl.PodatekNaliczony);
            }

            if (errors != "")
            {
                model.ZakupCtrl.Error = errors;
                model.Naglowek.HasError = true;
            }
            CloseWorkSheet(ws);
        }

        /// <summary>
        /// Returns null until ReadExcel has run.
        /// </summary>
        internal override Model getModel()
        {
            return model;
        }
    }
}
