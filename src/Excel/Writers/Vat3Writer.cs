/*
 * Fills a workbook opened from the VAT3 Excel template with a VatModel's header, validation
 * messages, sales rows and purchase rows, each on its own worksheet looked up by index and name.
 * Write casts the incoming model and stores it in a field that every save and get method reads. It
 * then runs the header, validation, sales and purchase steps in that order. The sales and purchase
 * rows are first built as two-dimensional object arrays, and each array is then written below the
 * last used row of its sheet. TestSprzedaz and TestZakup read the data area back to report
 * repeated keys, and TestData joins their two messages.
 */
using JPK;
using JPK.Helpers;
using JPK.Models.VAT3;
using JPK.TypeConverter;
using Microsoft.Win32;
using OfficeOpenXml;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;




namespace JPK.Excel.Writers
{
    public class Vat3Writer : Writer
    {
        /// <summary>
        /// Null until Write assigns it, so every save and get method below depends on Write having
        /// run first.
        /// </summary>
        private Models.VAT3.VatModel model;

        /// <summary>
        /// Keeps the target path and opens the VAT3 template into the inherited package and
        /// workbook fields, which all later sheet lookups use.
        /// </summary>
        public Vat3Writer(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;

            excelPackage = Helper.OpenTemplate(Helpers.JpkProp.Values[JpkType.VAT3].ExcelTempPath);
            excelWorkBook = excelPackage.Workbook;
        }

        /// <summary>
        /// Reads each data row's cell at offset 3 from column C, which is column F, where
        /// getSprzedaz places DowodSprzedazy, and lists every value that occurs more than once.
        /// </summary>
        public string TestSprzedaz()
        {
            var sheet = getWorkSheet(excelWorkBook, 2, "Sprzedaż");
            sheet.Protection.IsProtected = false;
            var last = getLastRowId(sheet);
            var listSpr = new List<string>();
            // Rows up to 4 belong to the template above the data, which starts at row 5, so a last
            // row of 4 or less leaves the list empty.
            if (last > 4)
            {
                var arraySp = sheet.GetRange("C5:AL" + last) as object[,];


                for (var j = 0; j < arraySp.GetLength(0); j++)
                {
                    // An empty cell gives null here; GroupBy groups null keys like any other
                    // value, so several such rows also count as a repeat.
                    listSpr.Add(arraySp[j, 3]?.ToString());
                }
            }

            var dup = listSpr
                .GroupBy(x => x)
                .Where(g => g.Count() > 1)
                .Select(y => y.Key).ToList();
            CloseWorkSheet(sheet);
            // With no repeats this returns null, and string concatenation in TestData treats a
            // null operand as empty.
            if (dup.Count == 0) return null;
            // Repeated keys are joined with ", ", so repeats "FV/1" and "FV/2" give the localized
            // heading, a space, a newline, "FV/1, FV/2" and a final newline.
            return LanguageHelper.getName("walidacja_vat_duplikat_sprzedaz") + " " + "\n"
                                + dup.Aggregate((i, j) => i + ", " + j) + "\n";
        }
        /// <summary>
        /// Same check as TestSprzedaz, but the key joins the value at offset 3 (column F,
        /// DowodZakupu) and the value at offset 0 (column C, NrDostawcy) with a localized
        /// separator.
        /// </summary>
        public string TestZakup()
        {
            var sheet = getWorkSheet(excelWorkBook, 3, "Zakup");
            sheet.Protection.IsProtected = false;
            var last = getLastRowId(sheet);
            var listSpr = new List<string>();
            if (last > 4)
            {
                object[,] arraySp = sheet.GetRangeAsArray("C5:N" + last);


                for (var j = 0; j < arraySp.GetLength(0); j++)
                {
                    // With the combined key, the same purchase document number from two different
                    // suppliers is not reported as a repeat.
                    listSpr.Add(arraySp[j, 3]?.ToString() + LanguageHelper.getName("walidacja_vat_duplikat_zakup_2") + arraySp[j, 0]?.ToString());
                }
            }

            var dup = listSpr
                .GroupBy(x => x)
                .Where(g => g.Count() > 1)
                .Select(y => y.Key).ToList();
            CloseWorkSheet(sheet);
            if (dup.Count == 0) return null;
            return LanguageHelper.getName("walidacja_vat_duplikat_zakup") + " " + "\n"
                                + dup.Aggregate((i, j) => i + ", " + j) + "\n";
        }

        /// <summary>
        /// Sales messages come first, then purchase messages; when neither method finds a repeat
        /// the result is an empty string, not null.
        /// </summary>
        public override string TestData()
        {
            return TestSprzedaz() + TestZakup();
        }

        /// <summary>
        /// Returns true once all four steps finish. Any exception thrown by them reaches the caller
        /// unchanged through the rethrow.
        /// </summary>
        public override bool Write(Models.Model model)
        {
            this.model = (Models.VAT3.VatModel)model;
            var status = true;
            try
            {
                // The sales and purchase steps append after the current last row, so running Write
                // again on the same workbook adds the rows a second time.
                saveNaglowek();
                saveWalidacja();
                saveSprzedaz();
                saveZakup();
            }
            catch
            {
                throw;
            }
            return status;
        }

        /// <summary>
        /// Does nothing when DataWytworzeniaJPK is null, and the header sheet then keeps its
        /// template contents.
        /// </summary>
        private void saveNaglowek()
        {
            if (model.Naglowek.DataWytworzeniaJPK != null)
            {
                var sheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                sheet.Protection.IsProtected = false;
                AddDemoMessage(sheet);
                // Cells takes a 1-based row and column, so these write the form code, system code
                // and schema version into B5, B6 and B7.
                sheet.Cells[5, 2].Value = model.Naglowek.KodFormularza.Value;
                sheet.Cells[6, 2].Value = model.Naglowek.KodFormularza.KodSystemowy;
                sheet.Cells[7, 2].Value = model.Naglowek.KodFormularza.WersjaSchemy;
                sheet.Cells[8, 2].Value = model.Naglowek.WariantFormularza;
                sheet.Cells[10, 2].Value = model.Naglowek.CelZlozenia;
                sheet.Cells[4, 2].Value = model.Naglowek.DataWytworzeniaJPK;
                sheet.Cells[12, 2].Value = model.Naglowek.DataOd;
                sheet.Cells[13, 2].Value = model.Naglowek.DataDo;
                sheet.Cells[15, 2].Value = model.Naglowek.NazwaSystemu;

                // Subject name, NIP and e-mail go into column E, beside the header values in
                // column B.
                sheet.Cells[5, 5].Value = model.Podmiot.PelnaNazwa;
                sheet.Cells[6, 5].Value = model.Podmiot.NIP;
                sheet.Cells[7, 5].Value = model.Podmiot.Email;
                CloseWorkSheet(sheet);
            }
        }
        /// <summary>
        /// A missing validation sheet shows a localized message and skips this step, but Write
        /// still goes on to the sales and purchase sheets.
        /// </summary>
        private void saveWalidacja()
        {
            var sheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            if (sheet == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            sheet.Protection.IsProtected = false;
            // Header, subject, sales and purchase errors go into B2, B3, B5 and B7;
            // SetCellIFNotNull is called with each of them regardless of its value.
            SetCellIFNotNull(sheet, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(sheet, 3, 2, model.Podmiot.Error);
            SetCellIFNotNull(sheet, 5, 2, model.SprzedazCtrl.Error);
            SetCellIFNotNull(sheet, 7, 2, model.ZakupCtrl.Error);
            // Called with false on B2:B7, a range that covers every cell written above.
            sheet.RangeWrape("B2:B7", false);
            CloseWorkSheet(sheet);
        }

        /// <summary>
        /// Builds the array before opening the sheet. This is the only save step that sets a
        /// password before it clears IsProtected.
        /// </summary>
        private void saveSprzedaz()
        {

            var data = getSprzedaz();
            var sheet = getWorkSheet(excelWorkBook, 2, "Sprzedaż");
            sheet.Protection.SetPassword(AppConfig.Password);
            sheet.Protection.IsProtected = false;
            if (model.Sprzedaz.Count > 0)
            {

                // Example: if the last used row is 4 and there are 3 sales rows, firstRow is 5 and
                // the target range is A5:AL7. AL is column 38, which matches the width of the
                // array from getSprzedaz.
                var firstRow = getLastRowId(sheet) + 1;
                sheet.SetRangeValue("A" + firstRow + ":AL" + ((model.Sprzedaz.Count + firstRow) - 1), data);
                sheet.RangeWrape("A" + firstRow + ":A" + ((model.Sprzedaz.Count + firstRow) - 1), false);
            }

            // Row count and output tax go into A2 and B2. These two writes run even when there are
            // no sales rows.
            SetCellIFNotNull(sheet, 2, 1, model.SprzedazCtrl.LiczbaWierszySprzedazy);
            SetCellIFNotNull(sheet, 2, 2, model.SprzedazCtrl.PodatekNalezny);

            CloseWorkSheet(sheet);
        }

        private void saveZakup()
        {
            var data = getZakup();
            var sheet = getWorkSheet(excelWorkBook, 3, "Zakup");
            sheet.Protection.IsProtected = false;
            if (model.Zakup.Count > 0)
            {

                var firstRow = getLastRowId(sheet) + 1;
                // P is column 16, which matches the width of the array from getZakup. A last row
                // of 10 and 2 purchases give A11:P12.
                sheet.SetRangeValue("A" + firstRow + ":P" + ((model.Zakup.Count + firstRow) - 1), data);
                sheet.RangeWrape("A" + firstRow + ":A" + ((model.Zakup.Count + firstRow) - 1), false);
            }

            // Purchase row count and input tax go into A2 and B2, the same cells the sales sheet
            // uses.
            SetCellIFNotNull(sheet, 2, 1, model.ZakupCtrl.LiczbaWierszyZakupow);
            SetCellIFNotNull(sheet, 2, 2, model.ZakupCtrl.PodatekNaliczony);

            CloseWorkSheet(sheet);
        }


        /// <summary>
        /// Column 0 of each row holds error text, and columns 1 to 37 hold the converted fields in
        /// the sheet's column order B to AL.
        /// </summary>
        private object[,] getSprzedaz()
        {
            var data = new object[model.Sprzedaz.Count, 38];

            for (int i = 0; i < model.Sprzedaz.Count; i++)
            {
                // Reset for each row and passed by ref to every converter, so it gathers the
                // conversion messages for this row only.
                var error = "";
                data[i, 1] = JpkString.ToString(model.Sprzedaz[i].LpSprzedazy, "Lp Sprzedazy", true, ref error);
                data[i, 2] = JpkString.ToString(model.Sprzedaz[i].NrKontrahenta, "Nr Kontrahenta", true, ref error);
                data[i, 3] = JpkString.ToString(model.Sprzedaz[i].NazwaKontrahenta, "Nazwa Kontrahenta", true, ref error);
                data[i, 4] = JpkString.ToString(model.Sprzedaz[i].AdresKontrahenta, "Adres Kontrahenta", true, ref error);
                data[i, 5] = JpkString.ToString(model.Sprzedaz[i].DowodSprzedazy, "Dowod Sprzedazy", true, ref error);
                data[i, 6] = JpkDate.ToString(model.Sprzedaz[i].DataWystawienia, "Data Wystawienia", true, ref error);
                data[i, 7] = JpkDate.ToString(model.Sprzedaz[i].DataSprzedazy, "Data Sprzedazy", false, ref error);
                data[i, 8] = JpkKwota.ToDouble(model.Sprzedaz[i].K_10, "K_10", false, ref error);
                data[i, 9] = JpkKwota.ToDouble(model.Sprzedaz[i].K_11, "K_11", false, ref error);
                data[i, 10] = JpkKwota.ToDouble(model.Sprzedaz[i].K_12, "K_12", false, ref error);
                data[i, 11] = JpkKwota.ToDouble(model.Sprzedaz[i].K_13, "K_13", false, ref error);
                data[i, 12] = JpkKwota.ToDouble(model.Sprzedaz[i].K_14, "K_14", false, ref error);
                // Both members of each K pair (15/16, 17/18, 19/20, 23/24, 25/26, 27/28, 29/30,
                // 32/33, 34/35) get the same isRequired result, computed from the two values
                // together.
                data[i, 13] = JpkKwota.ToDouble(model.Sprzedaz[i].K_15, "K_15", isRequired(model.Sprzedaz[i].K_15, model.Sprzedaz[i].K_16), ref error);
                data[i, 14] = JpkKwota.ToDouble(model.Sprzedaz[i].K_16, "K_16", isRequired(model.Sprzedaz[i].K_15, model.Sprzedaz[i].K_16), ref error);
                data[i, 15] = JpkKwota.ToDouble(model.Sprzedaz[i].K_17, "K_17", isRequired(model.Sprzedaz[i].K_17, model.Sprzedaz[i].K_18), ref error);
                data[i, 16] = JpkKwota.ToDouble(model.Sprzedaz[i].K_18, "K_18", isRequired(model.Sprzedaz[i].K_17, model.Sprzedaz[i].K_18), ref error);
                data[i, 17] = JpkKwota.ToDouble(model.Sprzedaz[i].K_19, "K_19", isRequired(model.Sprzedaz[i].K_19, model.Sprzedaz[i].K_20), ref error);
                data[i, 18] = JpkKwota.ToDouble(model.Sprzedaz[i].K_20, "K_20", isRequired(model.Sprzedaz[i].K_19, model.Sprzedaz[i].K_20), ref error);
                data[i, 19] = JpkKwota.ToDouble(model.Sprzedaz[i].K_21, "K_21", false, ref error);
                data[i, 20] = JpkKwota.ToDouble(model.Sprzedaz[i].K_22, "K_22", false, ref error);
                data[i, 21] = JpkKwota.ToDouble(model.Sprzedaz[i].K_23, "K_23", isRequired(model.Sprzedaz[i].K_23, model.Sprzedaz[i].K_24), ref error);
                data[i, 22] = JpkKwota.ToDouble(model.Sprzedaz[i].K_24, "K_24", isRequired(model.Sprzedaz[i].K_23, model.Sprzedaz[i].K_24), ref error);
                data[i, 23] = JpkKwota.ToDouble(model.Sprzedaz[i].K_25, "K_25", isRequired(model.Sprzedaz[i].K_25, model.Sprzedaz[i].K_26), ref error);
                data[i, 24] = JpkKwota.ToDouble(model.Sprzedaz[i].K_26, "K_26", isRequired(model.Sprzedaz[i].K_25, model.Sprzedaz[i].K_26), ref error);
                data[i, 25] = JpkKwota.ToDouble(model.Sprzedaz[i].K_27, "K_27", isRequired(model.Sprzedaz[i].K_27, model.Sprzedaz[i].K_28), ref error);
                data[i, 26] = JpkKwota.ToDouble(model.Sprzedaz[i].K_28, "K_28", isRequired(model.Sprzedaz[i].K_27, model.Sprzedaz[i].K_28), ref error);
                data[i, 27] = JpkKwota.ToDouble(model.Sprzedaz[i].K_29, "K_29", isRequired(model.Sprzedaz[i].K_29, model.Sprzedaz[i].K_30), ref error);
                data[i, 28] = JpkKwota.ToDouble(model.Sprzedaz[i].K_30, "K_30", isRequired(model.Sprzedaz[i].K_29, model.Sprzedaz[i].K_30), ref error);
                data[i, 29] = JpkKwota.ToDouble(model.Sprzedaz[i].K_31, "K_31", false, ref error);
                data[i, 30] = JpkKwota.ToDouble(model.Sprzedaz[i].K_32, "K_32", isRequired(model.Sprzedaz[i].K_32, model.Sprzedaz[i].K_33), ref error);
                data[i, 31] = JpkKwota.ToDouble(model.Sprzedaz[i].K_33, "K_33", isRequired(model.Sprzedaz[i].K_32, model.Sprzedaz[i].K_33), ref error);
                data[i, 32] = JpkKwota.ToDouble(model.Sprzedaz[i].K_34, "K_34", isRequired(model.Sprzedaz[i].K_34, model.Sprzedaz[i].K_35), ref error);
                data[i, 33] = JpkKwota.ToDouble(model.Sprzedaz[i].K_35, "K_35", isRequired(model.Sprzedaz[i].K_34, model.Sprzedaz[i].K_35), ref error);
                data[i, 34] = JpkKwota.ToDouble(model.Sprzedaz[i].K_36, "K_36", false, ref error);
                data[i, 35] = JpkKwota.ToDouble(model.Sprzedaz[i].K_37, "K_37", false, ref error);
                data[i, 36] = JpkKwota.ToDouble(model.Sprzedaz[i].K_38, "K_38", false, ref error);
                data[i, 37] = JpkKwota.ToDouble(model.Sprzedaz[i].K_39, "K_39", false, ref error);

                // Column 0 stays null when the row has no conversion error and no model error, so
                // clean rows leave column A empty.
                if (!string.IsNullOrEmpty(error) || !string.IsNullOrEmpty(model.Sprzedaz[i].Error))
                {
                    // Conversion errors "X" with model error "Y" give "X\nY"; with no conversion
                    // error the cell is just "Y", with no leading newline.
                    data[i, 0] = error + (error == "" ? "" : "\n") + model.Sprzedaz[i].Error;
                }
            }
            return data;
        }
        /// <summary>
        /// Builds the same layout as getSprzedaz, 16 columns wide, with supplier and purchase
        /// fields in columns 1 to 7 and amounts K_43 to K_50 in columns 8 to 15.
        /// </summary>
        private object[,] getZakup()
        {
            var data = new object[model.Zakup.Count, 16];
            for (int i = 0; i < model.Zakup.Count; i++)
            {
                var error = "";
                data[i, 1] = JpkString.ToString(model.Zakup[i].LpZakupu, "Lp Zakupu", true, ref error);
                data[i, 2] = JpkString.ToString(model.Zakup[i].NrDostawcy, "Nr Dostawcy", true, ref error);
                data[i, 3] = JpkString.ToString(model.Zakup[i].NazwaDostawcy, "Nazwa Dostawcy", true, ref error);
                data[i, 4] = JpkString.ToString(model.Zakup[i].AdresDostawcy, "Adres Dostawcy", true, ref error);
                data[i, 5] = JpkString.ToString(model.Zakup[i].DowodZakupu, "Dowod Zakupu", true, ref error);
                data[i, 6] = JpkDate.ToString(model.Zakup[i].DataZakupu, "Data Zakupu", true, ref error);
                data[i, 7] = JpkDate.ToString(model.Zakup[i].DataWplywu, "Data Wplywu", false, ref error); ;
                // K_43/K_44 and K_45/K_46 share one isRequired result per pair, while K_47 to K_50
                // are passed false.
                data[i, 8] = JpkKwota.ToDouble(model.Zakup[i].K_43, "K_43", isRequired(model.Zakup[i].K_43, model.Zakup[i].K_44), ref error);
                data[i, 9] = JpkKwota.ToDouble(model.Zakup[i].K_44, "K_44", isRequired(model.Zakup[i].K_43, model.Zakup[i].K_44), ref error);
                data[i, 10] = JpkKwota.ToDouble(model.Zakup[i].K_45, "K_45", isRequired(model.Zakup[i].K_45, model.Zakup[i].K_46), ref error);
                data[i, 11] = JpkKwota.ToDouble(model.Zakup[i].K_46, "K_46", isRequired(model.Zakup[i].K_45, model.Zakup[i].K_46), ref error);
                data[i, 12] = JpkKwota.ToDouble(model.Zakup[i].K_47, "K_47", false, ref error);
                data[i, 13] = JpkKwota.ToDouble(model.Zakup[i].K_48, "K_48", false, ref error);
                data[i, 14] = JpkKwota.ToDouble(model.Zakup[i].K_49, "K_49", false, ref error);
                data[i, 15] = JpkKwota.ToDouble(model.Zakup[i].K_50, "K_50", false, ref error);

                // Uses the same merge rule as sales: conversion messages come first, a newline
                // follows only if there were any, then the row's model error.
                if (!string.IsNullOrEmpty(error) || !string.IsNullOrEmpty(model.Zakup[i].Error))
                {
                    data[i, 0] = error + (error == "" ? "" : "\n") + model.Zakup[i].Error;
                }
            }
            return data;
        }
    }
}
