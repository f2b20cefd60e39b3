/*
 * Reads a VAT workbook with EPPlus into a VatModel, checks it, and writes results back into the
 * same file. ReadExcel drives the sequence: it builds a fresh model, reads the header and entity
 * data, then the sales and purchase rows, writes the collected error texts into the validation
 * sheet, and saves the package. Each reader collects messages through a ref error string and
 * raises model.Naglowek.HasError, which ReadExcel returns, so true means problems were found. The
 * sales and purchase readers also write per-row output and control totals back into their sheets.
 * Once ReadExcel has filled the model, TestData reports duplicate document numbers from it.
 */
using JPK.Helpers;
using JPK.Models.VAT;
using JPK.TypeConverter;
using OfficeOpenXml;
using OfficeOpenXml.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace JPK.Excel.Readers
{
    public class VatReader : Reader
    {
        /// <summary>
        /// Assigned only in ReadExcel, so TestSprzedaz, TestZakup, TestData and getModel depend on
        /// ReadExcel having run first.
        /// </summary>
        VatModel model;
        /// <summary>
        /// Only stores the path; the file is not opened until ReadExcel.
        /// </summary>
        public VatReader(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
        }
        /// <summary>
        /// Returns null when every sales document number is unique; otherwise returns the localized
        /// heading followed by the duplicated numbers, each listed once.
        /// </summary>
        public string TestSprzedaz()
        {
            // Groups the numbers by value and keeps the keys that occur more than once. For
            // example, "FV/1", "FV/2", "FV/1" yields ["FV/1"], so the result is the heading, a
            // newline, "FV/1" and a newline.
            List<string> dups = (from w in model.Sprzedaz.Select(w => w.NrDokumentu).ToList()
                                 group w by w into g
                                 where g.Count() > 1
                                 select g.Key).ToList();
            // This early return also keeps Aggregate from running on an empty list, where it would
            // throw.
            if (dups.Count == 0)
                return null;
            return (LanguageHelper.getName("walidacja_vat_duplikat_sprzedaz") + "\n") +
                dups.Aggregate((i, j) => i + ", " + j) + "\n";
        }
        public string TestZakup()
        {
            // The key joins the invoice number and the issuer id with a localized separator. The
            // same invoice number from two different issuers is therefore not a duplicate, and the
            // separator text appears in the reported list.
            List<string> dups = (from w in model.Zakup.Select(w => w.NrFaktury + LanguageHelper.getName("walidacja_vat_duplikat_zakup_2") + w.NrIdWystawcy).ToList()
                                 group w by w into g
                                 where g.Count() > 1
                                 select g.Key).ToList();
            if (dups.Count == 0)
                return null;
            return (LanguageHelper.getName("walidacja_vat_duplikat_zakup") + " \n") +
                dups.Aggregate((i, j) => i + ", " + j) + "\n";
        }
        /// <summary>
        /// Concatenating null strings in C# yields the empty string, so this returns "" when
        /// neither test finds duplicates, never null.
        /// </summary>
        public override string TestData()
        {
            return TestSprzedaz()+TestZakup();
        }

        /// <summary>
        /// Each call replaces the model, so data from an earlier read does not carry over.
        /// </summary>
        protected override bool ReadExcel()
        {
            model = new VatModel();
            excelPackage = new ExcelPackage(new System.IO.FileInfo(xlsxPath));
            excelWorkBook = excelPackage.Workbook;
            // The header is read first because the sales and purchase readers set
            // model.Naglowek.HasError and pass model.Naglowek on to SetErrorAndNoColumn.
            getNaglowek();
            getSprzedaz();
            getZakup();
            // Runs after all three readers so that every error field it copies has already been
            // filled.
            saveWalidacja();
            // Saves to the same file, including the cleared and rewritten columns, the generation
            // date and the control totals written by the readers.
            excelPackage.Save();
            return model.Naglowek.HasError;
        }
        /// <summary>
        /// Copies the error texts of the header, entity, sales control and purchase control into
        /// column B of the fourth sheet.
        /// </summary>
        private void saveWalidacja()
        {
            ExcelWorksheet excelWorkSheet;
            excelWorkSheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            // With the sheet missing, the user gets a message and no errors are written, but
            // ReadExcel still saves the package and returns HasError.
            if (excelWorkSheet == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            excelWorkSheet.Protection.IsProtected = false;
            // EPPlus Cells takes row then column, both 1-based, so [2, 2] is B2. The four errors
            // land in B2, B3, B5 and B7.
            excelWorkSheet.Cells[2, 2].Value = model.Naglowek.Error;
            excelWorkSheet.Cells[3, 2].Value = model.Podmiot.Error;
            excelWorkSheet.Cells[5, 2].Value = model.SprzedazCtrl.Error;
            excelWorkSheet.Cells[7, 2].Value = model.ZakupCtrl.Error;
            excelWorkSheet.RangeWrape("B2:B7", false);
            CloseWorkSheet(excelWorkSheet);
        }
        /// <summary>
        /// Header fields come from column B and entity fields from column E of the first sheet. The
        /// two groups collect errors separately, so each group's text goes to its own row of the
        /// validation sheet.
        /// </summary>
        private void getNaglowek()
        {
            ExcelWorksheet excelWorkSheet;
            excelWorkSheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
            excelWorkSheet.Protection.IsProtected = false;
            string error = "";
            // The boolean is the same flag that isRequired supplies for the amount columns. Every
            // message is appended to the shared error string through ref.
            model.Naglowek.KodFormularza.Value = JpkString.ToString(excelWorkSheet.GetRange("B5"), "Kod Formularza", true, ref error);
            model.Naglowek.KodFormularza.KodSystemowy = JpkString.ToString(excelWorkSheet.GetRange("B6"), "Kod Systemowy", true, ref error);
            model.Naglowek.KodFormularza.WersjaSchemy = JpkString.ToString(excelWorkSheet.GetRange("B7"), "Wersja Schemy", true, ref error);
            model.Naglowek.WariantFormularza = JpkString.ToString(excelWorkSheet.GetRange("B8"), "Wariant Formularza", true, ref error);
            model.Naglowek.CelZlozenia = JpkString.ToString(excelWorkSheet.GetRange("B10"), "Cel Zlozenia", true, ref error);
            // The generation date comes from the clock, not the sheet, and is written to B4 so the
            // saved file shows when it was produced.
            model.Naglowek.DataWytworzeniaJPK = JpkDate.ToString(DateTime.Now);
            excelWorkSheet.SetRangeValue("B4",model.Naglowek.DataWytworzeniaJPK);
            model.Naglowek.DataOd = JpkDate.ToString(excelWorkSheet.GetRange("B12"), "Data Od", true, ref error);
            model.Naglowek.DataDo = JpkDate.ToString(excelWorkSheet.GetRange("B13"), "Data Do", true, ref error);
            model.Naglowek.DomyslnyKodWaluty = JpkString.ToString(excelWorkSheet.GetRange("B15"), "DomyslnyKodWaluty", true, ref error);
            model.Naglowek.KodUrzedu = JpkString.ToString(excelWorkSheet.GetRange("B17"), "Kod Urzedu", true, ref error);
            // Resetting error after storing it keeps header messages out of the entity error
            // collected below.
            if (error != "")
            {
                model.Naglowek.Error = error;
                model.Naglowek.HasError = true;
                error = "";
            }
            model.Podmiot.NIP = JpkString.ToString(excelWorkSheet.GetRange("E6"), "NIP", true, ref error);
            model.Podmiot.PelnaNazwa = JpkString.ToString(excelWorkSheet.GetRange("E5"), "Pelna Nazwa", true, ref error);
            model.Podmiot.REGON = JpkString.ToString(excelWorkSheet.GetRange("E7"), "REGON", false, ref error);
            model.Podmiot.KodKraju = JpkString.ToString(excelWorkSheet.GetRange("E18"), "Kod Kraju", true, ref error);
            model.Podmiot.Wojewodztwo = JpkString.ToString(excelWorkSheet.GetRange("E17"), "Wojewodztwo", true, ref error);
            model.Podmiot.Powiat = JpkString.ToString(excelWorkSheet.GetRange("E16"), "Powiat", true, ref error);
            model.Podmiot.Gmina = JpkString.ToString(excelWorkSheet.GetRange("E15"), "Gmina", true, ref error);
            model.Podmiot.Ulica = JpkString.ToString(excelWorkSheet.GetRange("E9"), "Ulica", false, ref error);
            model.Podmiot.NrDomu = JpkString.ToString(excelWorkSheet.GetRange("E10"), "Nr Domu", true, ref error);
            model.Podmiot.NrLokalu = JpkString.ToString(excelWorkSheet.GetRange("E11"), "Nr Lokalu", false, ref error);
            model.Podmiot.Miejscowosc = JpkString.ToString(excelWorkSheet.GetRange("E12"), "Miejscowosc", true, ref error);
            model.Podmiot.KodPocztowy = JpkString.ToString(excelWorkSheet.GetRange("E13"), "Kod Pocztowy", true, ref error);
            model.Podmiot.Poczta = JpkString.ToString(excelWorkSheet.GetRange("E14"), "Poczta", true, ref error);
            // Unlike the header block, error is not reset here. Nothing reads it after this point.
            if (error != "")
            {
                model.Podmiot.Error = error;
                model.Naglowek.HasError = true;
            }
            CloseWorkSheet(excelWorkSheet);
            // Runs whether or not the entity fields had errors. Outside demo mode, a NIP missing
            // from the licence list appends a message to the header error and marks the model as
            // failed.
            if (!AppConfig.Client.NipList.Contains(model.Podmiot.NIP) && !AppConfig.Client.IsDemo)
            {
                model.Naglowek.HasError = true;
                model.Naglowek.Error += LanguageHelper.getName("msg", "brak_nip_w_licencji");
            }
        }
        /// <summary>
        /// Reads sales rows from row 5 of the second sheet down to the last used row. It builds a
        /// SprzedazItem per row, totals the output tax, and writes row output to A:B and the count
        /// and total to A2 and B2.
        /// </summary>
        private void getSprzedaz()
        {
            string error = "";
            ExcelWorksheet excelWorkSheet;

            excelWorkSheet = getWorkSheet(excelWorkBook, 2, "Sprzedaż");

            excelWorkSheet.Protection.IsProtected = false;
            // Row 4 is the last row before data, so a last row id of 4 means there are no data
            // rows.
            int lastRowId = getLastRowId(excelWorkSheet);
            //czyszczenie
            if (lastRowId > 4)
            {
                // Clears the A:B output left by an earlier run, then recomputes the last row,
                // because rows that held only that output no longer count.
                excelWorkSheet.RangeClear("A5:B" + lastRowId);
                lastRowId = getLastRowId(excelWorkSheet);
            }
            //walidacja czy nie puste
            if (lastRowId == 4)
            {
                model.Naglowek.HasError = true;
                error += LanguageHelper.getName("msg", "wymagany_wpis") + "Sprzedaż.\n";
            }
            else
            {
                // In demo mode only the first DemoCreatorLinesNo rows are read. For example, with
                // a limit of 10 and data up to row 30, lastRowId becomes 14. The clearing above
                // still covered the full range.
                if (AppConfig.Client.IsDemo && lastRowId > (4 + AppConfig.DemoCreatorLinesNo))
                    lastRowId = 4 + AppConfig.DemoCreatorLinesNo;

                double sum = 0;
                // C through AJ is 34 columns, so data[i, 0] is column C and data[i, 33] is column
                // AJ. Row i of the array is sheet row i + 5.
                object[,] data = excelWorkSheet.GetRange("C5:AJ" + lastRowId) as object[,];
                // One row per data row, with two columns matching A:B, where it is written after
                // the loop.
                object[,] showValue = new object[data.GetLength(0), 2];
                for (int i = 0; i < data.GetLength(0); i++)
                {
                    string errorLine = "";
                    SprzedazItem item = new SprzedazItem();
                    // The item number counts only the rows read, starting at 1, regardless of the
                    // sheet's own numbering.
                    item.LpSprzedazy = (i + 1).ToString();
                    item.DataSprzedazy = JpkDate.ToString(data[i, 0], "Data Sprzedazy", false, ref errorLine);
                    item.DataWystawienia = JpkDate.ToString(data[i, 1], "Data Wystawienia", true, ref errorLine);
                    item.NrDokumentu = JpkString.ToString(data[i, 2], "Nr Dokumentu", true, ref errorLine);
                    item.NazwaNabywcy = JpkString.ToString(data[i, 3], "Nazwa Nabywcy", false, ref errorLine);
                    item.AdresNabywcy = JpkString.ToString(data[i, 4], "Adres Nabywcy", false, ref errorLine);
                    item.K_10 = JpkKwota.ToString(data[i, 5], "K_10", false, ref errorLine);
                    item.K_11 = JpkKwota.ToString(data[i, 6], "K_11", false, ref errorLine);
                    item.K_12 = JpkKwota.ToString(data[i, 7], "K_12", false, ref errorLine);
                    item.K_13 = JpkKwota.ToString(data[i, 8], "K_13", false, ref errorLine);
                    item.K_14 = JpkKwota.ToString(data[i, 9], "K_14", false, ref errorLine);
                    // Paired amount columns pass both cells to isRequired, and both members of a
                    // pair get the same result, so the pair is checked as a unit.
                    item.K_15 = JpkKwota.ToString(data[i, 10], "K_15", isRequired(data[i, 10], data[i, 11]), ref errorLine);
                    item.K_16 = JpkKwota.ToString(data[i, 11], "K_16", isRequired(data[i, 10], data[i, 11]), ref errorLine);
                    item.K_17 = JpkKwota.ToString(data[i, 12], "K_17", isRequired(data[i, 12], data[i, 13]), ref errorLine);
                    item.K_18 = JpkKwota.ToString(data[i, 13], "K_18", isRequired(data[i, 12], data[i, 13]), ref errorLine);
                    item.K_19 = JpkKwota.ToString(data[i, 14], "K_19", isRequired(data[i, 14], data[i, 15]), ref errorLine);
                    item.K_20 = JpkKwota.ToString(data[i, 15], "K_20", isRequired(data[i, 14], data[i, 15]), ref errorLine);
                    item.K_21 = JpkKwota.ToString(data[i, 16], "K_21", false, ref errorLine);
                    item.K_22 = JpkKwota.ToString(data[i, 17], "K_22", false, ref errorLine);
                    item.K_23 = JpkKwota.ToString(data[i, 18], "K_23", isRequired(data[i, 18], data[i, 19]), ref errorLine);
                    item.K_24 = JpkKwota.ToString(data[i, 19], "K_24", isRequired(data[i, 18], data[i, 19]), ref errorLine);
                    item.K_25 = JpkKwota.ToString(data[i, 20], "K_25", isRequired(data[i, 20], data[i, 21]), ref errorLine);
                    item.K_26 = JpkKwota.ToString(data[i, 21], "K_26", isRequired(data[i, 20], data[i, 21]), ref errorLine);
                    item.K_27 = JpkKwota.ToString(data[i, 22], "K_27", isRequired(data[i, 22], data[i, 23]), ref errorLine);
                    item.K_28 = JpkKwota.ToString(data[i, 23], "K_28", isRequired(data[i, 22], data[i, 23]), ref errorLine);
                    item.K_29 = JpkKwota.ToString(data[i, 24], "K_29", isRequired(data[i, 24], data[i, 25]), ref errorLine);
                    item.K_30 = JpkKwota.ToString(data[i, 25], "K_30", isRequired(data[i, 24], data[i, 25]), ref errorLine);
                    item.K_31 = JpkKwota.ToString(data[i, 26], "K_31", false, ref errorLine);
                    item.K_32 = JpkKwota.ToString(data[i, 27], "K_32", isRequired(data[i, 27], data[i, 28]), ref errorLine);
                    item.K_33 = JpkKwota.ToString(data[i, 28], "K_33", isRequired(data[i, 27], data[i, 28]), ref errorLine);
                    item.K_34 = JpkKwota.ToString(data[i, 29], "K_34", isRequired(data[i, 29], data[i, 30]), ref errorLine);
                    item.K_35 = JpkKwota.ToString(data[i, 30], "K_35", isRequired(data[i, 29], data[i, 30]), ref errorLine);
                    item.K_36 = JpkKwota.ToString(data[i, 31], "K_36", false, ref errorLine);
                    item.K_37 = JpkKwota.ToString(data[i, 32], "K_37", false, ref errorLine);
                    item.K_38 = JpkKwota.ToString(data[i, 33], "K_38", false, ref errorLine);
                    // Passes the row's collected messages and the header model. Row i of showValue
                    // is filled here for the later write to A:B.
                    SetErrorAndNoColumn(excelWorkSheet,model.Naglowek, showValue, i,  errorLine);

                    // Output tax for the row is the sum of K_16, 18, 20, 24, 26, 28, 30, 33, 35,
                    // 36 and 37, minus K_38. For example, K_16 = 23, K_18 = 8 and K_38 = 5 give
                    // 26, which is added to the sheet total.
                    double group = Converters.ToDouble(item.K_16);
                    group = group + Converters.ToDouble(item.K_18);
                    group = group + Converters.ToDouble(item.K_20);
                    group = group + Converters.ToDouble(item.K_24);
                    group = group + Converters.ToDouble(item.K_26);
                    group = group + Converters.ToDouble(item.K_28);
                    group = group + Converters.ToDouble(item.K_30);
                    group = group + Converters.ToDouble(item.K_33);
                    group = group + Converters.ToDouble(item.K_35);
                    group = group + Converters.ToDouble(item.K_36);
                    group = group + Converters.ToDouble(item.K_37);
                    group = group - Converters.ToDouble(item.K_38);
                    sum = sum + group;
                    model.Sprzedaz.Add(item);

                }
                // The target range has exactly as many rows as data, so each showValue row lines
                // up with its source row.
                excelWorkSheet.SetRangeValue("A5:B" + lastRowId, showValue);
                excelWorkSheet.RangeWrape("A5:A" + lastRowId, false);
                model.SprzedazCtrl.LiczbaWierszySprzedazy = model.Sprzedaz.Count.ToString();
                // Formatting the total goes through the sheet-level error, so a problem there is
                // stored in SprzedazCtrl.Error rather than in a row.
                model.SprzedazCtrl.PodatekNalezny = JpkKwota.ToString(sum, "PodatekNalezny", true, ref error);
                excelWorkSheet.Cells[2, 1].Value = model.SprzedazCtrl.LiczbaWierszySprzedazy;
                // A2 gets the row count as text. B2 gets the formatted total converted back to a
                // number.
                excelWorkSheet.Cells[2, 2].Value = JpkKwota.ToDouble(model.SprzedazCtrl.PodatekNalezny);
            }
            if (error != "")
            {
                model.SprzedazCtrl.Error = error;
                model.Naglowek.HasError = true;
            }
            CloseWorkSheet(excelWorkSheet);
        }
        /// <summary>
        /// Mirrors getSprzedaz for the purchase rows on the third sheet, with the same row-4 empty
        /// check, demo cap, A:B output and control cells A2 and B2.
        /// </summary>
        private void getZakup()
        {
            string error = "";
            ExcelWorksheet excelWorkSheet;

            excelWorkSheet = getWorkSheet(excelWorkBook, 3, "Zakup");
            excelWorkSheet.Protection.IsProtected = false;
            int lastRowId = getLastRowId(excelWorkSheet);
            //czyszczenie
            if (lastRowId > 4)
            {
                excelWorkSheet.RangeClear("A5:B" + lastRowId);
                lastRowId = getLastRowId(excelWorkSheet);
            }
            //walidacja czy nie puste
            if (lastRowId == 4)
            {
                model.Naglowek.HasError = true;
                error += LanguageHelper.getName("msg", "wymagany_wpis") + "Zakup.\n";
            }
            else
            {
                if (AppConfig.Client.IsDemo && lastRowId > (4 + AppConfig.DemoCreatorLinesNo))
                    lastRowId = 4 + AppConfig.DemoCreatorLinesNo;

                double sum = 0;
                // C through N is 12 columns, mapped to data[i, 0] through data[i, 11].
                object[,] data = excelWorkSheet.GetRangeAsArray("C5:N" + lastRowId);
                object[,] showValue = new object[data.GetLength(0), 2];
                for (int i = 0; i < data.GetLength(0); i++)
                {
                    string errorLine = "";
                    ZakupItem item = new ZakupItem();
                    item.LpZakupu = (i + 1).ToString();
                    item.NazwaWystawcy = JpkString.ToString(data[i, 0], "Nazwa Wystawcy", true, ref errorLine);
                    item.AdresWystawcy = JpkString.ToString(data[i, 1], "Adres Wystawcy", true, ref errorLine);
                    item.NrIdWystawcy = JpkString.ToString(data[i, 2], "Nr Id Wystawcy", true, ref errorLine);
                    item.NrFaktury = JpkString.ToString(data[i, 3], "Nr Faktury", true, ref errorLine);
                    item.DataWplywuFaktury = JpkDate.ToString(data[i, 4], "Data Wplywu Faktury", false, ref errorLine);
                    // K_42/K_43 and K_44/K_45 are checked as pairs through isRequired, like the
                    // sales amounts.
                    item.K_42 = JpkKwota.ToString(data[i, 5], "K_42", isRequired(data[i, 5], data[i, 6]), ref errorLine);
                    item.K_43 = JpkKwota.ToString(data[i, 6], "K_43", isRequired(data[i, 5], data[i, 6]), ref errorLine);
                    item.K_44 = JpkKwota.ToString(data[i, 7], "K_44", isRequired(data[i, 7], data[i, 8]), ref errorLine);
                    item.K_45 = JpkKwota.ToString(data[i, 8], "K_45", isRequired(data[i, 7], data[i, 8]), ref errorLine);
                    item.K_46 = JpkKwota.ToString(data[i, 9], "K_46", false, ref errorLine);
                    item.K_47 = JpkKwota.ToString(data[i, 10], "K_47", false, ref errorLine);
                    item.K_48 = JpkKwota.ToString(data[i, 11], "K_48", false, ref errorLine);
                    SetErrorAndNoColumn(excelWorkSheet, model.Naglowek, showValue, i,  errorLine);

                    // Input tax for the row is K_43 + K_45 + K_46 + K_47 + K_48, with no
                    // subtracted column. For example, 23 + 8 gives 31.
                    double group = Converters.ToDouble(item.K_43);
                    group = group + Converters.ToDouble(item.K_45);
                    group = group + Converters.ToDouble(item.K_46);
                    group = group + Converters.ToDouble(item.K_47);
                    group = group + Converters.ToDouble(item.K_48);
                    sum = sum + group;
                    model.Zakup.Add(item);
                }
                excelWorkSheet.SetRangeValue("A5:B" + lastRowId,showValue);
                excelWorkSheet.RangeWrape("A5:A" + lastRowId, false);
                // The count is the number of items added, which after the demo cap can be lower
                // than the sheet's row count.
                model.ZakupCtrl.LiczbaWierszyZakupow = model.Zakup.Count.ToString();
                model.ZakupCtrl.PodatekNaliczony = JpkKwota.ToString(sum, "PodatekNaliczony", true, ref error);
                excelWorkSheet.Cells[2, 1].Value = model.ZakupCtrl.LiczbaWierszyZakupow;
                excelWorkSheet.Cells[2, 2].Value = JpkKwota.ToDouble(model.ZakupCtrl.PodatekNaliczony);
            }
            if (error != "")
            {
                model.ZakupCtrl.Error = error;
                model.Naglowek.HasError = true;
            }
            CloseWorkSheet(excelWorkSheet);
        }
        /// <summary>
        /// Returns the model from the last ReadExcel run, or null if ReadExcel has not run.
        /// </summary>
        internal override Models.Model getModel()
        {
            return model;
        }
    }
}
