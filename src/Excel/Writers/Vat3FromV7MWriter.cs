/*
 * Fills a VAT3 Excel template from a V7M model and checks the filled workbook for duplicate
 * document entries. Write copies the header, validation messages, sales rows and purchase rows
 * into worksheets 1, 4, 2 and 3, in that order. Sales and purchase rows are first built as 2-D
 * object arrays whose column 0 collects that row's conversion and model errors, then appended
 * below the last used row. The model field is set only in Write, so every save and get method
 * depends on Write having run first.
 */
using JPK.Helpers;
using JPK.TypeConverter;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using JPK.Models.V7M;
using JPK.Models;

namespace JPK.Excel.Writers
{
    public class Vat3FromV7MWriter : Writer
    {
        /// <summary>
        /// Set by Write and read by all save and get methods; the duplicate tests read only the
        /// workbook and never touch it.
        /// </summary>
        V7MModel model;
        /// <summary>
        /// Opens the VAT3 template configured in JpkProp instead of the target file; xlsxPath is
        /// only stored here for later use.
        /// </summary>
        public Vat3FromV7MWriter(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
            excelPackage = Helper.OpenTemplate(JpkProp.Values[JpkType.VAT3].ExcelTempPath);
            excelWorkBook = excelPackage.Workbook;
        }

        /// <summary>
        /// Returns a message listing values that occur more than once in column F of the sales
        /// sheet, or null when there are none.
        /// </summary>
        public string TestSprzedaz()
        {
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 2, "Sprzedaż");
            sheet.Protection.IsProtected = false;

            int iLastRow = getLastRowId(sheet);
            List<String> v = new List<string>();
            // Data rows start at row 5, so a last row of 4 or less means the sheet has no rows to
            // check.
            if (iLastRow > 4)
            {
                object[,] values = sheet.GetRange("C5:AL" + iLastRow) as object[,];
                for (int i = 0; i < values.GetLength(0); i++)
                {
                    // Index 3 of a range starting at C is column F, which is where getSprzedaz
                    // writes DowodSprzedazy, so duplicates are found among sales document numbers.
                    // For example, F values FV1, FV2, FV1 report FV1.
                    v.Add(values[i, 3]?.ToString());
                }
            }
            List<string> p = v.GroupBy(x => x).Where(g => g.Count() > 1).Select(y => y.Key).ToList();
            CloseWorkSheet(sheet);
            if (p.Count == 0)
                return null;
            // Aggregate is only reached when p has at least one item, so it cannot throw on an
            // empty sequence; the result is a localized heading, the duplicates joined by ", ",
            // then a newline.
            return LanguageHelper.getName("walidacja_vat_duplikat_sprzedaz") + " \n" + p.Aggregate((i, j) => i + ", " + j) + "\n"; ;
        }
        /// <summary>
        /// Same duplicate check on the purchase sheet, but each key combines the document number
        /// with the supplier number.
        /// </summary>
        public string TestZakup()
        {
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 3, "Zakup");
            sheet.Protection.IsProtected = false;

            int iLastRow = getLastRowId(sheet);
            List<String> v = new List<string>();
            if (iLastRow > 4)
            {
                object[,] values = sheet.GetRangeAsArray("C5:N" + iLastRow);
                for (int i = 0; i < values.GetLength(0); i++)
                {
                    // Column F (index 3) holds DowodZakupu and column C (index 0) holds
                    // NrDostawcy. Joining them with a localized separator means the same document
                    // number from two different suppliers is not reported.
                    v.Add(values[i, 3]?.ToString() + LanguageHelper.getName("walidacja_vat_duplikat_zakup_2") + values[i, 0]?.ToString());
                }
            }
            List<string> p = v.GroupBy(x => x).Where(g => g.Count() > 1).Select(y => y.Key).ToList();
            CloseWorkSheet(sheet);
            if (p.Count == 0)
                return null;
            return LanguageHelper.getName("walidacja_vat_duplikat_zakup") + " \n" + p.Aggregate((i, j) => i + ", " + j) + "\n"; ;
        }
        /// <summary>
        /// String concatenation treats null as empty, so this returns an empty string when neither
        /// sheet has duplicates. It returns one or both messages otherwise.
        /// </summary>
        public override string TestData()
        {
            return TestSprzedaz() + TestZakup();
        }

        /// <summary>
        /// The cast throws InvalidCastException for any model that is not a V7MModel. Exceptions
        /// from the save steps are rethrown unchanged, so the method either returns true or throws.
        /// </summary>
        public override bool Write(Model model)
        {
            this.model = (V7MModel)model;
            bool test = true;
            try
            {
                saveNaglowek();
                saveWalidacja();
                saveSprzedaz();
                saveZakup();
            }
            catch
            {
                throw;
            }
            return test;
        }

        /// <summary>
        /// The whole sheet, including the Podmiot cells, is skipped when DataWytworzeniaJPK is
        /// null.
        /// </summary>
        private void saveNaglowek()
        {
            if (model.Naglowek.DataWytworzeniaJPK != null)
            {
                var sheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                sheet.Protection.IsProtected = false;
                AddDemoMessage(sheet);
                // Header values go to column B rows 4, 10, 12, 13 and 15, and entity name, NIP and
                // email to column E rows 5 to 7.
                sheet.Cells[10, 2].Value = model.Naglowek.CelZlozenia;
                sheet.Cells[4, 2].Value = model.Naglowek.DataWytworzeniaJPK;
                sheet.Cells[12, 2].Value = model.Naglowek.DataOd;
                sheet.Cells[13, 2].Value = model.Naglowek.DataDo;
                sheet.Cells[15, 2].Value = model.Naglowek.NazwaSystemu;
                sheet.Cells[5, 5].Value = model.Podmiot.PelnaNazwa;
                sheet.Cells[6, 5].Value = model.Podmiot.NIP;
                sheet.Cells[7, 5].Value = model.Podmiot.Email;
                CloseWorkSheet(sheet);
            }
        }
        private void saveWalidacja()
        {
            var sheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            // A template without a validation sheet only shows a message. Write still goes on to
            // save the sales and purchase sheets.
            if (sheet == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            sheet.Protection.IsProtected = false;
            // Section errors go to column B, rows 2, 3, 5 and 7; text wrapping is then turned off
            // for B2:B7.
            SetCellIFNotNull(sheet, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(sheet, 3, 2, model.Podmiot.Error);
            SetCellIFNotNull(sheet, 5, 2, model.SprzedazCtrl.Error);
            SetCellIFNotNull(sheet, 7, 2, model.ZakupCtrl.Error);
            sheet.RangeWrape("B2:B7", false);
            CloseWorkSheet(sheet);
        }
        private void saveSprzedaz()
        {
            // Row values are built before the sheet is opened, so a conversion failure in
            // getSprzedaz leaves the sheet untouched.
            var values = getSprzedaz();
            var sheet = getWorkSheet(excelWorkBook, 2, "Sprzedaż");
            sheet.Protection.SetPassword(AppConfig.Password);
            sheet.Protection.IsProtected = false;
            if (model.Sprzedaz.Count > 0)
            {
                // Appends below existing content. For example, if the last used row is 4 and there
                // are 3 sales, the target range is A5:AL7; AL is column 38, matching the 38-column
                // array.
                var lastRow = getLastRowId(sheet) + 1;
                sheet.SetRangeValue("A" + lastRow + ":AL" + (model.Sprzedaz.Count + lastRow - 1), values);
                sheet.RangeWrape("A" + lastRow + ":A" + (model.Sprzedaz.Count + lastRow - 1), false);
            }
            // Row count and tax total go to row 2, columns A and B, even when there are no sales
            // rows.
            SetCellIFNotNull(sheet, 2, 1, model.SprzedazCtrl.LiczbaWierszySprzedazy);
            SetCellIFNotNull(sheet, 2, 2, model.SprzedazCtrl.PodatekNalezny);
            CloseWorkSheet(sheet);
        }
        private void saveZakup()
        {
            var values = getZakup();
            var sheet = getWorkSheet(excelWorkBook, 3, "Zakup");
            sheet.Protection.IsProtected = false;
            // P is column 16, matching the width of the array from getZakup; rows are appended the
            // same way as sales.
            if (model.Zakup.Count > 0)
            {
                var lastRow = getLastRowId(sheet) + 1;
                sheet.SetRangeValue("A" + lastRow + ":P" + (model.Zakup.Count + lastRow - 1), values);
                sheet.RangeWrape("A" + lastRow + ":A" + (model.Zakup.Count + lastRow - 1), false);
            }
            // Purchase row count and input tax go to row 2, columns A and B.
            SetCellIFNotNull(sheet, 2, 1, model.ZakupCtrl.LiczbaWierszyZakupow);
            SetCellIFNotNull(sheet, 2, 2, model.ZakupCtrl.PodatekNaliczony);
            CloseWorkSheet(sheet);
        }

        /// <summary>
        /// Array column index n lands in sheet column n+1 (0 → A), so indexes 4, 29, 32 and 33 are
        /// never set and stay empty cells.
        /// </summary>
        private object[,] getSprzedaz()
        {
            var values = new object[model.Sprzedaz.Count, 38];
            for (int i = 0; i < model.Sprzedaz.Count; i++)
            {
                // Each converter appends its message to this per-row error through the ref
                // parameter, so one row can collect several messages.
                var error = "";
                values[i, 1] = JpkString.ToString(model.Sprzedaz[i].LpSprzedazy, "Lp Sprzedazy", true, ref error);
                values[i, 2] = JpkString.ToString(model.Sprzedaz[i].NrKontrahenta, "Nr Kontrahenta", true, ref error);
                values[i, 3] = JpkString.ToString(model.Sprzedaz[i].NazwaKontrahenta, "Nazwa Kontrahenta", true, ref error);
                values[i, 5] = JpkString.ToString(model.Sprzedaz[i].DowodSprzedazy, "Dowod Sprzedazy", true, ref error);
                values[i, 6] = JpkDate.ToString(model.Sprzedaz[i].DataWystawienia, "Data Wystawienia", true, ref error);
                values[i, 7] = JpkDate.ToString(model.Sprzedaz[i].DataSprzedazy, "Data Sprzedazy", false, ref error);
                values[i, 8] = JpkKwota.ToDouble(model.Sprzedaz[i].K_10, "K_10", false, ref error);
                values[i, 9] = JpkKwota.ToDouble(model.Sprzedaz[i].K_11, "K_11", false, ref error);
                values[i, 10] = JpkKwota.ToDouble(model.Sprzedaz[i].K_12, "K_12", false, ref error);
                values[i, 11] = JpkKwota.ToDouble(model.Sprzedaz[i].K_13, "K_13", false, ref error);
                values[i, 12] = JpkKwota.ToDouble(model.Sprzedaz[i].K_14, "K_14", false, ref error);
                // Both amounts of a pair, such as K_15 and K_16, get the same required flag,
                // computed from the pair's two values.
                values[i, 13] = JpkKwota.ToDouble(model.Sprzedaz[i].K_15, "K_15", isRequired(model.Sprzedaz[i].K_15, model.Sprzedaz[i].K_16), ref error);
                values[i, 14] = JpkKwota.ToDouble(model.Sprzedaz[i].K_16, "K_16", isRequired(model.Sprzedaz[i].K_15, model.Sprzedaz[i].K_16), ref error);
                values[i, 15] = JpkKwota.ToDouble(model.Sprzedaz[i].K_17, "K_17", isRequired(model.Sprzedaz[i].K_17, model.Sprzedaz[i].K_18), ref error);
                values[i, 16] = JpkKwota.ToDouble(model.Sprzedaz[i].K_18, "K_18", isRequired(model.Sprzedaz[i].K_17, model.Sprzedaz[i].K_18), ref error);
                values[i, 17] = JpkKwota.ToDouble(model.Sprzedaz[i].K_19, "K_19", isRequired(model.Sprzedaz[i].K_19, model.Sprzedaz[i].K_20), ref error);
                values[i, 18] = JpkKwota.ToDouble(model.Sprzedaz[i].K_20, "K_20", isRequired(model.Sprzedaz[i].K_19, model.Sprzedaz[i].K_20), ref error);
                values[i, 19] = JpkKwota.ToDouble(model.Sprzedaz[i].K_21, "K_21", false, ref error);
                values[i, 20] = JpkKwota.ToDouble(model.Sprzedaz[i].K_22, "K_22", false, ref error);
                values[i, 21] = JpkKwota.ToDouble(model.Sprzedaz[i].K_23, "K_23", isRequired(model.Sprzedaz[i].K_23, model.Sprzedaz[i].K_24), ref error);
                values[i, 22] = JpkKwota.ToDouble(model.Sprzedaz[i].K_24, "K_24", isRequired(model.Sprzedaz[i].K_23, model.Sprzedaz[i].K_24), ref error);
                values[i, 23] = JpkKwota.ToDouble(model.Sprzedaz[i].K_25, "K_25", isRequired(model.Sprzedaz[i].K_25, model.Sprzedaz[i].K_26), ref error);
                values[i, 24] = JpkKwota.ToDouble(model.Sprzedaz[i].K_26, "K_26", isRequired(model.Sprzedaz[i].K_25, model.Sprzedaz[i].K_26), ref error);
                values[i, 25] = JpkKwota.ToDouble(model.Sprzedaz[i].K_27, "K_27", isRequired(model.Sprzedaz[i].K_27, model.Sprzedaz[i].K_28), ref error);
                values[i, 26] = JpkKwota.ToDouble(model.Sprzedaz[i].K_28, "K_28", isRequired(model.Sprzedaz[i].K_27, model.Sprzedaz[i].K_28), ref error);
                values[i, 27] = JpkKwota.ToDouble(model.Sprzedaz[i].K_29, "K_29", isRequired(model.Sprzedaz[i].K_29, model.Sprzedaz[i].K_30), ref error);
                values[i, 28] = JpkKwota.ToDouble(model.Sprzedaz[i].K_30, "K_30", isRequired(model.Sprzedaz[i].K_29, model.Sprzedaz[i].K_30), ref error);
                values[i, 30] = JpkKwota.ToDouble(model.Sprzedaz[i].K_31, "K_31", isRequired(model.Sprzedaz[i].K_31, model.Sprzedaz[i].K_32), ref error);
                values[i, 31] = JpkKwota.ToDouble(model.Sprzedaz[i].K_32, "K_32", isRequired(model.Sprzedaz[i].K_31, model.Sprzedaz[i].K_32), ref error);
                values[i, 34] = JpkKwota.ToDouble(model.Sprzedaz[i].K_33, "K_33", false, ref error);
                values[i, 35] = JpkKwota.ToDouble(model.Sprzedaz[i].K_34, "K_34", false, ref error);
                values[i, 36] = JpkKwota.ToDouble(model.Sprzedaz[i].K_35, "K_35", false, ref error);
                values[i, 37] = JpkKwota.ToDouble(model.Sprzedaz[i].K_36, "K_36", false, ref error);
                // Column 0 is filled only when there is an error. Example: conversion text "E1"
                // and model error "E2" give "E1\nE2"; with no conversion text the model error
                // stands alone, without a leading newline.
                if (!String.IsNullOrEmpty(error) || !String.IsNullOrEmpty(model.Sprzedaz[i].Error))
                {
                    values[i, 0] = error + (error == ""?"":"\n") + model.Sprzedaz[i].Error;
                }
       
            }
            return values;
        }
        /// <summary>
        /// Builds the 16-column purchase array with the same layout rules as getSprzedaz. Index 4,
        /// column E, is left empty, and K_40/K_41 and K_42/K_43 are checked as required pairs.
        /// </summary>
        private object[,] getZakup()
        {
            var values = new object[model.Zakup.Count, 16];
            for (int i = 0; i < model.Zakup.Count; i++)
            {
                var error = "";
                values[i, 1] = JpkString.ToString(model.Zakup[i].LpZakupu, "Lp Zakupu", true, ref error);
                values[i, 2] = JpkString.ToString(model.Zakup[i].NrDostawcy, "Nr Dostawcy", true, ref error);
                values[i, 3] = JpkString.ToString(model.Zakup[i].NazwaDostawcy, "Nazwa Dostawcy", true, ref error);
                values[i, 5] = JpkString.ToString(model.Zakup[i].DowodZakupu, "Dowod Zakupu", true, ref error);
                values[i, 6] = JpkDate.ToString(model.Zakup[i].DataZakupu, "Data Zakupu", true, ref error);
                values[i, 7] = JpkDate.ToString(model.Zakup[i].DataWplywu, "Data Wplywu", false, ref error);
                values[i, 8] = JpkKwota.ToDouble(model.Zakup[i].K_40, "K_40", isRequired(model.Zakup[i].K_40, model.Zakup[i].K_41), ref error);
                values[i, 9] = JpkKwota.ToDouble(model.Zakup[i].K_41, "K_41", isRequired(model.Zakup[i].K_40, model.Zakup[i].K_41), ref error);
                values[i, 10] = JpkKwota.ToDouble(model.Zakup[i].K_42, "K_42", isRequired(model.Zakup[i].K_42, model.Zakup[i].K_43), ref error);
                values[i, 11] = JpkKwota.ToDouble(model.Zakup[i].K_43, "K_43", isRequired(model.Zakup[i].K_42, model.Zakup[i].K_43), ref error);
                values[i, 12] = JpkKwota.ToDouble(model.Zakup[i].K_44, "K_44", false, ref error);
                values[i, 13] = JpkKwota.ToDouble(model.Zakup[i].K_45, "K_45", false, ref error);
                values[i, 14] = JpkKwota.ToDouble(model.Zakup[i].K_46, "K_46", false, ref error);
                values[i, 15] = JpkKwota.ToDouble(model.Zakup[i].K_47, "K_47", false, ref error);
                // The error column follows the same rule as for sales: the newline is added only
                // when conversion messages exist.
                if (!String.IsNullOrEmpty(error) || !String.IsNullOrEmpty(model.Zakup[i].Error))
                {
                    values[i, 0] = error + (error == "" ? "" : "\n") + model.Zakup[i].Error;
                }
            }
            return values;
        }
    }
}
