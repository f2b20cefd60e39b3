/*
 * Reads a JPK VAT workbook with four sheets (header, sales, purchases, validation) into a VatModel
 * and writes results back into the same file. ReadExcel opens the package, fills the header and
 * subject, then the sales and purchase rows, then copies the collected error texts onto the
 * validation sheet and saves. The sales and purchase passes number each row, write per-row
 * messages into columns A and B, and put a row count and a tax total into row 2. Every stage sets
 * model.Naglowek.HasError on failure, and ReadExcel returns that flag. TestData, TestSprzedaz,
 * TestZakup and getModel read the model, so they need a ReadExcel run first.
 */
using JPK.Models.VAT2;
using JPK.TypeConverter;
using OfficeOpenXml;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using JPK.Helpers;
using JPK.Models;
using System.Resources;

namespace JPK.Excel.Readers {
    public class Vat2Reader : Reader {

        /// <summary>
        /// Built fresh by each ReadExcel call and read by the Test methods and getModel, so it
        /// stays null until a read has run.
        /// </summary>
        VatModel model;
        /// <summary>
        /// Only stores the path; the workbook is opened later in ReadExcel.
        /// </summary>
        public Vat2Reader(string xlsxPath) {
            this.xlsxPath = xlsxPath;
        }

        /// <summary>
        /// Finds sale document numbers that occur more than once, e.g. F1, F2, F1, F1 gives just
        /// F1. Returns null when there are none, otherwise a localized heading followed by the
        /// duplicates joined with ", ".
        /// </summary>
        public string TestSprzedaz() {
            List<string> dwodySprzedazy = model.Sprzedaz.Select(w => w.DowodSprzedazy).ToList().GroupBy(x => x)
                .Where(g => g.Count() > 1).Select(y => y.Key).ToList();

            // The empty check must come before Aggregate, because Aggregate without a seed throws
            // on an empty list.
            if (dwodySprzedazy.Count == 0) {
                return null;
            }
            else {
                return LanguageHelper.getName("walidacja_vat_duplikat_sprzedaz")
                        + "\n" + dwodySprzedazy.Aggregate((i, j) => i + ", " + j) + "\n";
            }
        }
        /// <summary>
        /// Same duplicate check for purchases, but the key is the document number joined to the
        /// supplier number by a localized separator. An equal document number from two different
        /// suppliers therefore does not count as a duplicate.
        /// </summary>
        public string TestZakup() {
            List<string> dwodyZakupu = model.Zakup.Select(w => w.DowodZakupu
                        + LanguageHelper.getName("walidacja_vat_duplikat_zakup_2") + w.NrDostawcy).ToList().GroupBy(x => x)
                        .Where(g => g.Count() > 1).Select(y => y.Key).ToList();
            if (dwodyZakupu.Count == 0) {
                return null;
            }
            else {
                return LanguageHelper.getName("walidacja_vat_duplikat_zakup") 
                    + " \n" + dwodyZakupu.Aggregate((i, j) => i + ", " + j) + "\n";
            }
        }
        public override string TestData() {
            // String concatenation treats null as empty, so this returns "" when neither check
            // finds duplicates, and otherwise the messages that were found, sales first.
            return TestSprzedaz() + TestZakup();
        }
        /// <summary>
        /// The order matters: the header pass creates the error state and the license check, the
        /// row passes add to it, and saveWalidacja runs last so it sees every Error field. Save
        /// then writes the numbering, control cells and creation date back to the file. The result
        /// is true when any stage reported an error.
        /// </summary>
        protected override bool ReadExcel() {
            model = new VatModel();
            excelPackage = new ExcelPackage(new FileInfo(xlsxPath));
            excelWorkBook = excelPackage.Workbook;

            getNaglowek();
            getSprzedaz();
            getZakup();

            saveWalidacja();

            excelPackage.Save();
            return model.Naglowek.HasError;
        }

        /// <summary>
        /// Copies the error texts to column B of the validation sheet: header to B2, subject to B3,
        /// sales control to B5 and purchase control to B7.
        /// </summary>
        private void saveWalidacja() {
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            // Without the sheet the user only gets a message box; ReadExcel still saves the other
            // sheets afterwards.
            if (sheet == null) {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            sheet.Protection.IsProtected = false;
            sheet.SetRangeValue("B" + 2, model.Naglowek.Error);
            sheet.SetRangeValue("B" + 3, model.Podmiot.Error);
            sheet.SetRangeValue("B" + 5, model.SprzedazCtrl.Error);
            sheet.SetRangeValue("B" + 7, model.ZakupCtrl.Error);
            sheet.RangeWrape("B2:B" + 7, false);

            CloseWorkSheet(sheet);

        }

        /// <summary>
        /// Reads header fields from column B and subject fields from column E of the first sheet.
        /// Each converter call gets a field label and a required flag and appends its problems to
        /// the shared error string through ref.
        /// </summary>
        private void getNaglowek() {
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
            sheet.Protection.IsProtected = false;
            string error = "";

            model.Naglowek.KodFormularza.Value = JpkString.ToString(sheet.GetRange("B5"), "Kod Formularza", true, ref error);
            model.Naglowek.KodFormularza.KodSystemowy = JpkString.ToString(sheet.GetRange("B6"), "Kod Systemowy", true, ref error);
            model.Naglowek.KodFormularza.WersjaSchemy = JpkString.ToString(sheet.GetRange("B7"), "Wersja Schemy", true, ref error);
            model.Naglowek.WariantFormularza = JpkString.ToString(sheet.GetRange("B8"), "Wariant Formularza", true, ref error);
            model.Naglowek.CelZlozenia = JpkString.ToString(sheet.GetRange("B10"), "Cel Zlozenia", true, ref error);

            // The creation timestamp comes from the current clock, not from the sheet, and is
            // written to B4 so the saved workbook shows when it was produced.
            model.Naglowek.DataWytworzeniaJPK = JpkDate.ToString(System.DateTime.Now);
            sheet.SetRangeValue("B" + 4, model.Naglowek.DataWytworzeniaJPK);

            model.Naglowek.DataOd = JpkDate.ToString(sheet.GetRange("B12"), "Data Od", true, ref error);
            model.Naglowek.DataDo = JpkDate.ToString(sheet.GetRange("B13"), "Data Do", true, ref error);
            model.Naglowek.DomyslnyKodWaluty = JpkString.ToString(sheet.GetRange("B15"), "DomyslnyKodWaluty", true, ref error);
            model.Naglowek.KodUrzedu = JpkString.ToString(sheet.GetRange("B17"), "Kod Urzedu", true, ref error);

            // Header problems are stored on their own and the buffer is reset, so the subject
            // block below collects only its own messages.
            if (error != "") {
                model.Naglowek.Error = error;
                model.Naglowek.HasError = true;
                error = "";
            }

            model.Podmiot.NIP = JpkString.ToString(sheet.GetRange("E6"), "NIP", true, ref error);
            model.Podmiot.PelnaNazwa = JpkString.ToString(sheet.GetRange("E5"), "Pelna Nazwa", true, ref error);
            // REGON, Ulica and NrLokalu are passed as not required; all other subject fields are
            // required.
            model.Podmiot.REGON = JpkString.ToString(sheet.GetRange("E7"), "REGON", false, ref error);
            model.Podmiot.KodKraju = JpkString.ToString(sheet.GetRange("E18"), "Kod Kraju", true, ref error);
            model.Podmiot.Wojewodztwo = JpkString.ToString(sheet.GetRange("E17"), "Wojewodztwo", true, ref error);
            model.Podmiot.Powiat = JpkString.ToString(sheet.GetRange("E16"), "Powiat", true, ref error);
            model.Podmiot.Gmina = JpkString.ToString(sheet.GetRange("E15"), "Gmina", true, ref error);
            model.Podmiot.Ulica = JpkString.ToString(sheet.GetRange("E9"), "Ulica", false, ref error);
            model.Podmiot.NrDomu = JpkString.ToString(sheet.GetRange("E10"), "Nr Domu", true, ref error);
            model.Podmiot.NrLokalu = JpkString.ToString(sheet.GetRange("E11"), "Nr Lokalu", false, ref error);
            model.Podmiot.Miejscowosc = JpkString.ToString(sheet.GetRange("E12"), "Miejscowosc", true, ref error);
            model.Podmiot.KodPocztowy = JpkString.ToString(sheet.GetRange("E13"), "Kod Pocztowy", true, ref error);
            model.Podmiot.Poczta = JpkString.ToString(sheet.GetRange("E14"), "Poczta", true, ref error);

            if (error != "") {
                model.Podmiot.Error = error;
                model.Naglowek.HasError = true;
            }

            CloseWorkSheet(sheet);
            // Outside demo mode the NIP read from E6 must appear in the client's licensed NIP
            // list; if not, a localized message is appended to the header error and the read is
            // marked as failed.
            if (!AppConfig.Client.NipList.Contains(model.Podmiot.NIP) && !AppConfig.Client.IsDemo) {
                model.Naglowek.HasError = true;
                model.Naglowek.Error += LanguageHelper.getName("msg", "brak_nip_w_licencji");
            }
        }

        /// <summary>
        /// Reads sale rows starting at row 5 of the second sheet into SprzedazItem objects and
        /// totals the output tax for the control row.
        /// </summary>
        private void getSprzedaz() {
            string error = "";

            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 2, "Sprzedaż");
            sheet.Protection.IsProtected = false;
            int rows = getLastRowId(sheet);
            // Columns A and B are output written by this method. They are cleared first, and the
            // last row is found again so the row count reflects the sheet without that earlier
            // output.
            if (rows > 4) {
                sheet.RangeClear("A5:B" + rows);
                rows = getLastRowId(sheet);
            }
            if (rows > 4) {

                // In demo mode the data rows are capped; for example with DemoCreatorLinesNo = 10,
                // rows becomes 14, so only rows 5 to 14 are read.
                if (AppConfig.Client.IsDemo && rows > (4 + AppConfig.DemoCreatorLinesNo)) {
                    rows = 4 + AppConfig.DemoCreatorLinesNo;
                }

                double K_16 = 0;// sprzedaz podstawowa - efekt
                // C to AL spans columns 3 to 38, which is 36 cells per row, indexed 0 to 35 below.
                // Index 0 is column C and index 35 is K_39.
                object[,] sprzedaz = sheet.GetRange("C5:AL" + rows) as object[,];
                // Holds two output cells for each row, columns A and B, which SetErrorAndNoColumn
                // fills from the row's collected messages.
                object[,] noLp = new object[sprzedaz.GetLength(0), 2];
                for (int i = 0; i < sprzedaz.GetLength(0); i++) {
                    // Collects the conversion messages of this row only, starting empty for each
                    // row.
                    string column = "";
                    SprzedazItem item = new SprzedazItem();
                    // The ordinal is the row's 1-based position in reading order, not a value
                    // taken from the sheet.
                    item.LpSprzedazy = (i + 1).ToString();
                    item.NrKontrahenta = JpkString.ToString(sprzedaz[i, 0], "Nr Kontrahenta", true, ref column);
                    item.NazwaKontrahenta = JpkString.ToString(sprzedaz[i, 1], "Nazwa Kontrahenta", true, ref column);
                    item.AdresKontrahenta = JpkString.ToString(sprzedaz[i, 2], "Adres Kontrahenta", true, ref column);
                    item.DowodSprzedazy = JpkString.ToString(sprzedaz[i, 3], "Dowod Sprzedazy", true, ref column);
                    item.DataWystawienia = JpkDate.ToString(sprzedaz[i, 4], "Data Wystawienia", true, ref column);
                    item.DataSprzedazy = JpkDate.ToString(sprzedaz[i, 5], "Data Sprzedazy", false, ref column);
                    item.K_10 = JpkKwota.ToString(sprzedaz[i, 6], "K_10", false, ref column);
                    item.K_11 = JpkKwota.ToString(sprzedaz[i, 7], "K_11", false, ref column);
                    item.K_12 = JpkKwota.ToString(sprzedaz[i, 8], "K_12", false, ref column);
                    item.K_13 = JpkKwota.ToString(sprzedaz[i, 9], "K_13", false, ref column);
                    item.K_14 = JpkKwota.ToString(sprzedaz[i, 10], "K_14", false, ref column);
                    // For each pair of adjacent amount columns, both fields get the same required
                    // flag, which isRequired computes from the pair's two cells.
                    item.K_15 = JpkKwota.ToString(sprzedaz[i, 11], "K_15", isRequired(sprzedaz[i, 11], sprzedaz[i, 12]), ref column);
                    item.K_16 = JpkKwota.ToString(sprzedaz[i, 12], "K_16", isRequired(sprzedaz[i, 11], sprzedaz[i, 12]), ref column);
                    item.K_17 = JpkKwota.ToString(sprzedaz[i, 13], "K_17", isRequired(sprzedaz[i, 13], sprzedaz[i, 14]), ref column);
                    item.K_18 = JpkKwota.ToString(sprzedaz[i, 14], "K_18", isRequired(sprzedaz[i, 13], sprzedaz[i, 14]), ref column);
                    item.K_19 = JpkKwota.ToString(sprzedaz[i, 15], "K_19", isRequired(sprzedaz[i, 15], sprzedaz[i, 16]), ref column);
                    item.K_20 = JpkKwota.ToString(sprzedaz[i, 16], "K_20", isRequired(sprzedaz[i, 15], sprzedaz[i, 16]), ref column);
                    item.K_21 = JpkKwota.ToString(sprzedaz[i, 17], "K_21", false, ref column);
                    item.K_22 = JpkKwota.ToString(sprzedaz[i, 18], "K_22", false, ref column);

                    item.K_23 = JpkKwota.ToString(sprzedaz[i, 19], "K_23", isRequired(sprzedaz[i, 19], sprzedaz[i, 20]), ref column);
                    item.K_24 = JpkKwota.ToString(sprzedaz[i, 20], "K_24", isRequired(sprzedaz[i, 19], sprzedaz[i, 20]), ref column);
                    item.K_25 = JpkKwota.ToString(sprzedaz[i, 21], "K_25", isRequired(sprzedaz[i, 21], sprzedaz[i, 22]), ref column);
                    item.K_26 = JpkKwota.ToString(sprzedaz[i, 22], "K_26", isRequired(sprzedaz[i, 21], sprzedaz[i, 22]), ref column);
                    item.K_27 = JpkKwota.ToString(sprzedaz[i, 23], "K_27", isRequired(sprzedaz[i, 23], sprzedaz[i, 24]), ref column);
                    item.K_28 = JpkKwota.ToString(sprzedaz[i, 24], "K_28", isRequired(sprzedaz[i, 23], sprzedaz[i, 24]), ref column);
                    item.K_29 = JpkKwota.ToString(sprzedaz[i, 25], "K_29", isRequired(sprzedaz[i, 25], sprzedaz[i, 26]), ref column);
                    item.K_30 = JpkKwota.ToString(sprzedaz[i, 26], "K_30", isRequired(sprzedaz[i, 25], sprzedaz[i, 26]), ref column);
                    item.K_31 = JpkKwota.ToString(sprzedaz[i, 27], "K_31", false, ref column);
                    item.K_32 = JpkKwota.ToString(sprzedaz[i, 28], "K_32", isRequired(sprzedaz[i, 28], sprzedaz[i, 29]), ref column);
                    item.K_33 = JpkKwota.ToString(sprzedaz[i, 29], "K_33", isRequired(sprzedaz[i, 28], sprzedaz[i, 29]), ref column);
                    item.K_34 = JpkKwota.ToString(sprzedaz[i, 30], "K_34", isRequired(sprzedaz[i, 30], sprzedaz[i, 31]), ref column);
                    item.K_35 = JpkKwota.ToString(sprzedaz[i, 31], "K_35", isRequired(sprzedaz[i, 30], sprzedaz[i, 31]), ref column);
                    item.K_36 = JpkKwota.ToString(sprzedaz[i, 32], "K_36", false, ref column);
                    item.K_37 = JpkKwota.ToString(sprzedaz[i, 33], "K_37", false, ref column);
                    item.K_38 = JpkKwota.ToString(sprzedaz[i, 34], "K_38", false, ref column);
                    item.K_39 = JpkKwota.ToString(sprzedaz[i, 35], "K_39", false, ref column);
                    SetErrorAndNoColumn(sheet, model.Naglowek, noLp, i, column);
                    // The running total adds K_16, K_18, K_20, K_24, K_26, K_28, K_30, K_33, K_35,
                    // K_36 and K_37 and subtracts K_38 and K_39. For example a row with K_16 = 23,
                    // K_20 = 5 and K_38 = 2 adds 26.
                    K_16 += Converters.ToDouble(item.K_16);
                    K_16 += Converters.ToDouble(item.K_18);
                    K_16 += Converters.ToDouble(item.K_20);
                    K_16 += Converters.ToDouble(item.K_24);
                    K_16 += Converters.ToDouble(item.K_26);
                    K_16 += Converters.ToDouble(item.K_28);
                    K_16 += Converters.ToDouble(item.K_30);
                    K_16 += Converters.ToDouble(item.K_33);
                    K_16 += Converters.ToDouble(item.K_35);
                    K_16 += Converters.ToDouble(item.K_36);
                    K_16 += Converters.ToDouble(item.K_37);
                    K_16 -= Converters.ToDouble(item.K_38);
                    K_16 -= Converters.ToDouble(item.K_39);
                    model.Sprzedaz.Add(item);
                }
                // The collected row numbers and messages are written back in one range write over
                // A5:B.
                sheet.SetRangeValue("A5:B" + rows, noLp);
                sheet.RangeWrape("A5:A" + rows, false);
                model.SprzedazCtrl.LiczbaWierszySprzedazy = model.Sprzedaz.Count.ToString();
                // Only this conversion writes to the method's error string; per-row problems go
                // through SetErrorAndNoColumn instead.
                model.SprzedazCtrl.PodatekNalezny = JpkKwota.ToString(K_16, "PodatekNalezny", true, ref error);
                // Row 2 gets the row count in column A and the tax total in column B, stored as a
                // number.
                sheet.Cells[2, 1].Value = model.SprzedazCtrl.LiczbaWierszySprzedazy;
                sheet.Cells[2, 2].Value = JpkKwota.ToDouble(model.SprzedazCtrl.PodatekNalezny);
            }

            // When there are no data rows past row 4, nothing is read, the control values stay
            // unset, and error stays empty.
            if (error != "") {
                model.SprzedazCtrl.Error = error;
                model.Naglowek.HasError = true;
            }
            CloseWorkSheet(sheet);
        }

        /// <summary>
        /// Purchase counterpart of getSprzedaz, reading the third sheet into ZakupItem objects and
        /// totalling input tax.
        /// </summary>
        private void getZakup() {
            string error = "";

            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 3, "Zakup");
            sheet.Protection.IsProtected = false;
            int rows = getLastRowId(sheet);
            if (rows > 4) {
                sheet.RangeClear("A5:B" + rows);
                rows = getLastRowId(sheet);
            }
            if (rows > 4) {
                if (AppConfig.Client.IsDemo && rows > (4 + AppConfig.DemoCreatorLinesNo)) {
                    rows = 4 + AppConfig.DemoCreatorLinesNo;
                }

                double K_47 = 0;// zakup podstawowa - efekt
                // C to P spans columns 3 to 16, which is 14 cells per row, indexed 0 to 13. Index
                // 13 is K_50.
                object[,] zakup = sheet.GetRangeAsArray("C5:P" + rows);
                object[,] noLp = new object[zakup.GetLength(0), 2];
                for (int i = 0; i < zakup.GetLength(0); i++) {
                    string column = "";
                    ZakupItem item = new ZakupItem();
                    item.LpZakupu = (i + 1).ToString();
                    item.NrDostawcy = JpkString.ToString(zakup[i, 0], "Nr Dostawcy", true, ref column);
                    item.NazwaDostawcy = JpkString.ToString(zakup[i, 1], "Nazwa Dostawcy", true, ref column);
                    item.AdresDostawcy = JpkString.ToString(zakup[i, 2], "Adres Dostawcy", true, ref column);
                    item.DowodZakupu = JpkString.ToString(zakup[i, 3], "Dowod Zakupu", true, ref column);
                    item.DataZakupu = JpkDate.ToString(zakup[i, 4], "Data Zakupu", true, ref column);
                    item.DataWplywu = JpkDate.ToString(zakup[i, 5], "Data Wplywu", false, ref column);

                    // K_43 and K_44 share a required flag, as do K_45 and K_46; K_47 to K_50 are
                    // optional.
                    item.K_43 = JpkKwota.ToString(zakup[i, 6], "K_43", isRequired(zakup[i, 6], zakup[i, 7]), ref column);
                    item.K_44 = JpkKwota.ToString(zakup[i, 7], "K_44", isRequired(zakup[i, 6], zakup[i, 7]), ref column);
                    item.K_45 = JpkKwota.ToString(zakup[i, 8], "K_45", isRequired(zakup[i, 8], zakup[i, 9]), ref column);
                    item.K_46 = JpkKwota.ToString(zakup[i, 9], "K_46", isRequired(zakup[i, 8], zakup[i, 9]), ref column);
                    item.K_47 = JpkKwota.ToString(zakup[i, 10], "K_47", false, ref column);
                    item.K_48 = JpkKwota.ToString(zakup[i, 11], "K_48", false, ref column);
                    item.K_49 = JpkKwota.ToString(zakup[i, 12], "K_49", false, ref column);
                    item.K_50 = JpkKwota.ToString(zakup[i, 13], "K_50", false, ref column);
                    SetErrorAndNoColumn(sheet, model.Naglowek, noLp, i, column);
                    // The input tax total is K_44 + K_46 + K_47 + K_48 + K_49 + K_50. For example
                    // 23 + 0 + 0 + 0 + 0 + 5 gives 28; the local K_47 holds this total and is
                    // separate from item.K_47.
                    K_47 += Converters.ToDouble(item.K_44);
                    K_47 += Converters.ToDouble(item.K_46);
                    K_47 += Converters.ToDouble(item.K_47);
                    K_47 += Converters.ToDouble(item.K_48);
                    K_47 += Converters.ToDouble(item.K_49);
                    K_47 += Converters.ToDouble(item.K_50);
                    model.Zakup.Add(item);
                }
                sheet.SetRangeValue("A5:B" + rows, noLp);
                sheet.RangeWrape("A5:A" + rows, false);
                // Fills the purchase control values and row 2 of the sheet the same way as the
                // sales control row.
                model.ZakupCtrl.LiczbaWierszyZakupow = model.Zakup.Count.ToString();
                model.ZakupCtrl.PodatekNaliczony = JpkKwota.ToString(K_47, "PodatekNaliczony", true, ref error);
                sheet.Cells[2, 1].Value = model.ZakupCtrl.LiczbaWierszyZakupow;
                sheet.Cells[2, 2].Value = JpkKwota.ToDouble(model.ZakupCtrl.PodatekNaliczony);

            }

            if (error != "") {
                model.ZakupCtrl.Error = error;
                model.Naglowek.HasError = true;
            }
            CloseWorkSheet(sheet);
        }

        /// <summary>
        /// Returns the model from the last ReadExcel call, or null if no read has run yet.
        /// </summary>
        internal override JPK.Models.Model getModel() {
            return model;
        }
    }
}
