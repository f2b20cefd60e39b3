/*
 * Fills the spreadsheet template registered for JpkType.VAT3 from a VatModel of the
 * JPK.Models.VAT2 namespace, with one worksheet per section, and checks the sales and purchase
 * sheets for repeated documents. Write stores the model in a field and then runs four steps in
 * fixed order: header, validation, sales rows and purchase rows. Each step that finds its sheet
 * lifts protection, writes, then closes the sheet. The row steps first build a whole object[,]
 * block whose columns follow SprzedazColMap or ZakupColMap, with index 0 kept for per-row error
 * text, and place it below the sheet's last used row. TestData reads the data rows back from row 5
 * down and reports keys that occur more than once.
 */
using JPK.Helpers;
using JPK.Models.VAT2;
using JPK.TypeConverter;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace JPK.Excel.Writers
{
    /// <summary>
    /// The template is opened once in the constructor, so Write and the Test methods on one
    /// instance work on the same workbook object through the base Writer's excelWorkBook.
    /// </summary>
    public class Vat3From2Writer : Writer
    {
        /// <summary>
        /// Set only by Write; every private save and get method reads it, so they work only after
        /// Write has assigned it.
        /// </summary>
        VatModel model;

        /// <summary>
        /// The path is only stored here; the package comes from the VAT3 template path, not from
        /// xlsxPath.
        /// </summary>
        public Vat3From2Writer(String xlsxPath)
        {
            this.xlsxPath = xlsxPath;
            this.excelPackage = Helper.OpenTemplate(JpkProp.Values[JpkType.VAT3].ExcelTempPath);
            excelWorkBook = excelPackage.Workbook;
        }

        /// <summary>
        /// Returns null when no value repeats, otherwise a localized heading followed by the
        /// repeated values joined with ", ".
        /// </summary>
        public string TestSprzedaz()
        {
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 2, "Sprzedaż");
            ws.Protection.IsProtected = false;

            int lastView = getLastRowId(ws);
            List<string> items = new List<string>();

            // Data starts at row 5, so a last row of 4 or less means the sheet has no data rows
            // and the list stays empty.
            if (lastView > 4)
            {
                Object[,] tmp = ws.GetRange("C5:AL" + lastView) as Object[,];
                for (int i = 0; i < tmp.GetLength(0); i++)
                {
                    // Index 3 is counted from column C, so this reads column F. When saveSprzedaz
                    // writes from column A, array slot 5 (DowodSprzedazy) lands there.
                    items.Add(tmp[i, 3]?.ToString());
                }
            }

            // Example: column values FV1, FV2, FV1, FV1 give groups FV1×3 and FV2×1, so the result
            // is just FV1. Each repeated value is listed once, however often it occurs.
            List<string> duplikaty = items.GroupBy(x => x).Where(g => g.Count() > 1).Select(y => y.Key).ToList();

            CloseWorkSheet(ws);
            if (duplikaty.Count == 0)
                return null;

            // Aggregate without a seed throws on an empty list, which the Count check just above
            // rules out.
            return LanguageHelper.getName("walidacja_vat_duplikat_sprzedaz") + " \n" + duplikaty.Aggregate((i, j) => i + ", " + j) + "\n";
        }

        /// <summary>
        /// Same scan as TestSprzedaz over sheet 3, but the key joins two columns, so a row counts
        /// as a repeat only if both parts match.
        /// </summary>
        public string TestZakup()
        {
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 3, "Zakup");
            ws.Protection.IsProtected = false;

            int lastView = getLastRowId(ws);
            List<string> items = new List<string>();

            if (lastView > 4)
            {
                Object[,] tmp = ws.GetRangeAsArray("C5:N" + lastView);
                for (int i = 0; i < tmp.GetLength(0); i++)
                {
                    // Key is column F (offset 3 from C, slot DowodZakupu) plus a localized
                    // separator plus column C (slot NrDostawcy). The same document number from two
                    // different suppliers is therefore not reported.
                    items.Add(tmp[i, 3]?.ToString() + LanguageHelper.getName("walidacja_vat_duplikat_zakup_2") + tmp[i, 0]?.ToString());
                }
            }

            List<string> duplikaty = items.GroupBy(x => x).Where(g => g.Count() > 1).Select(y => y.Key).ToList();

            CloseWorkSheet(ws);

            if (duplikaty.Count == 0)
                return null;
            return LanguageHelper.getName("walidacja_vat_duplikat_zakup") + " \n" + duplikaty.Aggregate((i, j) => i + ", " + j) + "\n";
        }

        /// <summary>
        /// C# string concatenation treats null as empty, so this returns "" when neither sheet has
        /// repeats and otherwise joins both messages.
        /// </summary>
        public override string TestData()
        {
            return TestSprzedaz() + TestZakup();
        }

        /// <summary>
        /// The model must be a VatModel, or the cast throws InvalidCastException before any sheet
        /// is touched.
        /// </summary>
        public override bool Write(Models.Model model)
        {
            this.model = (VatModel)model;
            bool result = true;
            try
            {
                this.saveNaglowek();
                this.saveWalidacja();
                this.saveSprzedaz();
                this.saveZakup();
            }
            catch
            {
                // Rethrows with the stack intact, so any failure in a step reaches the caller. The
                // sheets written by earlier steps stay changed, and result is never set to false.
                throw;
            }
            return result;
        }
        /// <summary>
        /// Fills fixed cells: B4, B10, B12, B13 and B15 from the header, and E5 to E7 from the
        /// entity.
        /// </summary>
        private void saveNaglowek()
        {
            // When the creation date is null, the whole sheet is skipped, including the entity
            // name, NIP and email.
            if (model.Naglowek.DataWytworzeniaJPK != null)
            {
                ExcelWorksheet ws = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                ws.Protection.IsProtected = false;
                this.AddDemoMessage(ws);
                ws.Cells[10, 2].Value = model.Naglowek.CelZlozenia;
                ws.Cells[4, 2].Value = model.Naglowek.DataWytworzeniaJPK;
                ws.Cells[12, 2].Value = model.Naglowek.DataOd;
                ws.Cells[13, 2].Value = model.Naglowek.DataDo;
                ws.Cells[15, 2].Value = model.Naglowek.NazwaSystemu;

                ws.Cells[5, 5].Value = model.Podmiot.PelnaNazwa;
                ws.Cells[6, 5].Value = model.Podmiot.NIP;
                ws.Cells[7, 5].Value = model.Podmiot.Email;

                this.CloseWorkSheet(ws);
            }
        }
        /// <summary>
        /// Copies the model's section errors into column B of sheet 4: header in B2, entity in B3,
        /// sales control in B5 and purchase control in B7.
        /// </summary>
        private void saveWalidacja()
        {
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 4, "Walidacja");
            // A missing sheet only shows a message and returns. Write still goes on to the sales
            // and purchase sheets.
            if (ws == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            ws.Protection.IsProtected = false;

            this.SetCellIFNotNull(ws, 2, 2, model.Naglowek.Error);
            this.SetCellIFNotNull(ws, 3, 2, model.Podmiot.Error);

            this.SetCellIFNotNull(ws, 5, 2, model.SprzedazCtrl.Error);
            this.SetCellIFNotNull(ws, 7, 2, model.ZakupCtrl.Error);

            ws.RangeWrape("B2:B7", false);

            this.CloseWorkSheet(ws);
        }
        private void saveSprzedaz()
        {
            // The block is built before the sheet is opened; a row whose conversions report
            // problems still goes in, with its text in column A.
            Object[,] values = this.getSprzedaz();
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 2, "Sprzedaż");
            ws.Protection.IsProtected = false;
            if (model.Sprzedaz.Count > 0)
            {
                // Example: if the last used row is 4 and there are 3 sales rows, lastRow is 5 and
                // the range is A5:AL7. A to AL is 38 columns, which matches the width of the block
                // from getSprzedaz.
                int lastRow = this.getLastRowId(ws) + 1;
                ws.SetRangeValue("A" + lastRow + ":AL" + (model.Sprzedaz.Count + lastRow - 1), values);
                ws.RangeWrape("A" + lastRow + ":A" + (model.Sprzedaz.Count + lastRow - 1), false);

            }
            // The control count and tax total go to row 2, columns 1 and 2, even when there are no
            // sales rows.
            this.SetCellIFNotNull(ws, 2, 1, model.SprzedazCtrl.LiczbaWierszySprzedazy);
            this.SetCellIFNotNull(ws, 2, 2, model.SprzedazCtrl.PodatekNalezny);
            this.CloseWorkSheet(ws);
        }
        /// <summary>
        /// Same flow as saveSprzedaz. The range A to P is 16 columns, which matches the width of
        /// getZakup's block.
        /// </summary>
        private void saveZakup()
        {
            Object[,] values = this.getZakup();
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 3, "Zakup");
            ws.Protection.IsProtected = false;
            if (model.Zakup.Count > 0)
            {
                int lastRow = this.getLastRowId(ws) + 1;
                ws.SetRangeValue("A" + lastRow + ":P" + (model.Zakup.Count + lastRow - 1), values);
                ws.RangeWrape("A" + lastRow + ":A" + (model.Zakup.Count + lastRow - 1), false);
            }
            // Control values for the purchase sheet also go to row 2, columns 1 and 2, whether or
            // not rows were written.
            this.SetCellIFNotNull(ws, 2, 1, model.ZakupCtrl.LiczbaWierszyZakupow);
            this.SetCellIFNotNull(ws, 2, 2, model.ZakupCtrl.PodatekNaliczony);
            this.CloseWorkSheet(ws);
        }

        /// <summary>
        /// Builds one row per sale with 38 columns: index 0 for error text and 1 to 37 from
        /// SprzedazColMap, whose last member NALEZNY is 37.
        /// </summary>
        private object[,] getSprzedaz()
        {
            Object[,] values = new Object[model.Sprzedaz.Count, 38];
            for (int x = 0; x < model.Sprzedaz.Count; x++)
            {
                // Reset for each row; every converter call below adds its message through ref, so
                // column A describes only this row.
                string error = "";
                values[x, (int)SprzedazColMap.Number] = JpkString.ToString(model.Sprzedaz[x].LpSprzedazy, "Lp Sprzedazy", true, ref error);
                values[x, (int)SprzedazColMap.NrKontrahenta] = JpkString.ToString(model.Sprzedaz[x].NrKontrahenta, "Nr Kontrahenta", true, ref error);
                values[x, (int)SprzedazColMap.NazwaKontrahenta] = JpkString.ToString(model.Sprzedaz[x].NazwaKontrahenta, "Nazwa Kontrahenta", true, ref error);
                values[x, (int)SprzedazColMap.AdresKontrahenta] = JpkString.ToString(model.Sprzedaz[x].AdresKontrahenta, "Adres Kontrahenta", true, ref error);
                values[x, (int)SprzedazColMap.DowodSprzedazy] = JpkString.ToString(model.Sprzedaz[x].DowodSprzedazy, "Dowod Sprzedazy", true, ref error);

                values[x, (int)SprzedazColMap.DataWystawienia] = JpkDate.ToString(model.Sprzedaz[x].DataWystawienia, "Data Wystawienia", true, ref error);
                values[x, (int)SprzedazColMap.DataSprzedazy] = JpkDate.ToString(model.Sprzedaz[x].DataSprzedazy, "Data Sprzedazy", false, ref error);
                values[x, (int)SprzedazColMap.K_10] = JpkKwota.ToDouble(model.Sprzedaz[x].K_10, "K_10", false, ref error);
                values[x, (int)SprzedazColMap.K_11] = JpkKwota.ToDouble(model.Sprzedaz[x].K_11, "K_11", false, ref error);
                values[x, (int)SprzedazColMap.K_12] = JpkKwota.ToDouble(model.Sprzedaz[x].K_12, "K_12", false, ref error);
                values[x, (int)SprzedazColMap.K_13] = JpkKwota.ToDouble(model.Sprzedaz[x].K_13, "K_13", false, ref error);
                values[x, (int)SprzedazColMap.K_14] = JpkKwota.ToDouble(model.Sprzedaz[x].K_14, "K_14", false, ref error);
                // For these paired amount columns, the third argument comes from isRequired over
                // the pair, not from a fixed true or false.
                values[x, (int)SprzedazColMap.K_15_B] = JpkKwota.ToDouble(model.Sprzedaz[x].K_15, "K_15", this.isRequired(model.Sprzedaz[x].K_15, model.Sprzedaz[x].K_16), ref error);
                values[x, (int)SprzedazColMap.K_16] = JpkKwota.ToDouble(model.Sprzedaz[x].K_16, "K_16", this.isRequired(model.Sprzedaz[x].K_15, model.Sprzedaz[x].K_16), ref error);
                values[x, (int)SprzedazColMap.K_17_B] = JpkKwota.ToDouble(model.Sprzedaz[x].K_17, "K_17", this.isRequired(model.Sprzedaz[x].K_17, model.Sprzedaz[x].K_18), ref error);
                values[x, (int)SprzedazColMap.K_18] = JpkKwota.ToDouble(model.Sprzedaz[x].K_18, "K_18", this.isRequired(model.Sprzedaz[x].K_17, model.Sprzedaz[x].K_18), ref error);
                values[x, (int)SprzedazColMap.K_19_B] = JpkKwota.ToDouble(model.Sprzedaz[x].K_19, "K_19", this.isRequired(model.Sprzedaz[x].K_19, model.Sprzedaz[x].K_19), ref error);
                values[x, (int)SprzedazColMap.K_20] = JpkKwota.ToDouble(model.Sprzedaz[x].K_20, "K_20", this.isRequired(model.Sprzedaz[x].K_19, model.Sprzedaz[x].K_19), ref error);
                values[x, (int)SprzedazColMap.K_21] = JpkKwota.ToDouble(model.Sprzedaz[x].K_21, "K_21", false, ref error);
                values[x, (int)SprzedazColMap.K_22] = JpkKwota.ToDouble(model.Sprzedaz[x].K_22, "K_22", false, ref error);
                values[x, (int)SprzedazColMap.K_23_B] = JpkKwota.ToDouble(model.Sprzedaz[x].K_23, "K_23", this.isRequired(model.Sprzedaz[x].K_23, model.Sprzedaz[x].K_24), ref error);
                values[x, (int)SprzedazColMap.K_24] = JpkKwota.ToDouble(model.Sprzedaz[x].K_24, "K_24", this.isRequired(model.Sprzedaz[x].K_23, model.Sprzedaz[x].K_24), ref error);
                values[x, (int)SprzedazColMap.K_25_B] = JpkKwota.ToDouble(model.Sprzedaz[x].K_25, "K_25", this.isRequired(model.Sprzedaz[x].K_25, model.Sprzedaz[x].K_26), ref error);
                values[x, (int)SprzedazColMap.K_26] = JpkKwota.ToDouble(model.Sprzedaz[x].K_26, "K_26", this.isRequired(model.Sprzedaz[x].K_25, model.Sprzedaz[x].K_26), ref error);
                values[x, (int)SprzedazColMap.K_27_B] = JpkKwota.ToDouble(model.Sprzedaz[x].K_27, "K_27", this.isRequired(model.Sprzedaz[x].K_27, model.Sprzedaz[x].K_28), ref error);
                values[x, (int)SprzedazColMap.K_28] = JpkKwota.ToDouble(model.Sprzedaz[x].K_28, "K_28", this.isRequired(model.Sprzedaz[x].K_27, model.Sprzedaz[x].K_28), ref error);
                values[x, (int)SprzedazColMap.K_29_B] = JpkKwota.ToDouble(model.Sprzedaz[x].K_29, "K_29", this.isRequired(model.Sprzedaz[x].K_29, model.Sprzedaz[x].K_30), ref error);
                values[x, (int)SprzedazColMap.K_30] = JpkKwota.ToDouble(model.Sprzedaz[x].K_30, "K_30", this.isRequired(model.Sprzedaz[x].K_29, model.Sprzedaz[x].K_30), ref error);
                values[x, (int)SprzedazColMap.K_31] = JpkKwota.ToDouble(model.Sprzedaz[x].K_31, "K_31", false, ref error);
                values[x, (int)SprzedazColMap.K_32_B] = JpkKwota.ToDouble(model.Sprzedaz[x].K_32, "K_32", this.isRequired(model.Sprzedaz[x].K_32, model.Sprzedaz[x].K_33), ref error);
                values[x, (int)SprzedazColMap.K_33] = JpkKwota.ToDouble(model.Sprzedaz[x].K_33, "K_33", this.isRequired(model.Sprzedaz[x].K_32, model.Sprzedaz[x].K_33), ref error);
                values[x, (int)SprzedazColMap.K_34_B] = JpkKwota.ToDouble(model.Sprzedaz[x].K_34, "K_34", this.isRequired(model.Sprzedaz[x].K_34, model.Sprzedaz[x].K_35), ref error);
                values[x, (int)SprzedazColMap.K_35] = JpkKwota.ToDouble(model.Sprzedaz[x].K_35, "K_35", this.isRequired(model.Sprzedaz[x].K_34, model.Sprzedaz[x].K_35), ref error);
                values[x, (int)SprzedazColMap.K_36_B] = JpkKwota.ToDouble(model.Sprzedaz[x].K_36, "K_36", false, ref error);
                values[x, (int)SprzedazColMap.K_37] = JpkKwota.ToDouble(model.Sprzedaz[x].K_37, "K_37", false, ref error);
                values[x, (int)SprzedazColMap.K_38] = JpkKwota.ToDouble(model.Sprzedaz[x].K_38, "K_38", false, ref error);
                // The model's K_39 value goes into the column named NALEZNY.
                values[x, (int)SprzedazColMap.NALEZNY] = JpkKwota.ToDouble(model.Sprzedaz[x].K_39, "K_39", false, ref error);
                // Example: converter text "X" and row Error "E" give "X\nE"; an empty converter
                // text with row Error "E" gives just "E". When both are empty, column A stays
                // null.
                if (!string.IsNullOrEmpty(error) || !string.IsNullOrEmpty(model.Sprzedaz[x].Error))
                {
                    values[x, 0] = error + (error == "" ? "" : "\n") + model.Sprzedaz[x].Error;
                }
            }
            return values;
        }
        /// <summary>
        /// Builds one row per purchase with 16 columns: index 0 for error text and 1 to 15 from
        /// ZakupColMap, which ends at K_50.
        /// </summary>
        private object[,] getZakup()
        {
            Object[,] values = new Object[model.Zakup.Count, 16];
            for (int x = 0; x < model.Zakup.Count; x++)
            {
                string error = "";
                values[x, (int)ZakupColMap.Number] = JpkString.ToString(model.Zakup[x].LpZakupu, "Lp Zakupu", true, ref error);
                values[x, (int)ZakupColMap.NrDostawcy] = JpkString.ToString(model.Zakup[x].NrDostawcy, "Nr Dostawcy", true, ref error);
                values[x, (int)ZakupColMap.NazwaDostawcy] = JpkString.ToString(model.Zakup[x].NazwaDostawcy, "Nazwa Dostawcy", true, ref error);
                values[x, (int)ZakupColMap.AdresDostawcy] = JpkString.ToString(model.Zakup[x].AdresDostawcy, "Adres Dostawcy", true, ref error);
                values[x, (int)ZakupColMap.DowodZakupu] = JpkString.ToString(model.Zakup[x].DowodZakupu, "Dowod Zakupu", true, ref error);

                // Data Zakupu is passed true and Data Wplywu false; in getSprzedaz, Data
                // Wystawienia and Data Sprzedazy get true and false in the same way.
                values[x, (int)ZakupColMap.DataZakupu] = JpkDate.ToString(model.Zakup[x].DataZakupu, "Data Zakupu", true, ref error);
                values[x, (int)ZakupColMap.DataWplywu] = JpkDate.ToString(model.Zakup[x].DataWplywu, "Data Wplywu", false, ref error);
                // K_43/K_44 and K_45/K_46 take their third argument from isRequired over each
                // pair; K_47 to K_50 pass false.
                values[x, (int)ZakupColMap.K_43] = JpkKwota.ToDouble(model.Zakup[x].K_43, "K_43", this.isRequired(model.Zakup[x].K_43, model.Zakup[x].K_44), ref error);
                values[x, (int)ZakupColMap.K_44] = JpkKwota.ToDouble(model.Zakup[x].K_44, "K_44", this.isRequired(model.Zakup[x].K_43, model.Zakup[x].K_44), ref error);
                values[x, (int)ZakupColMap.K_45_B] = JpkKwota.ToDouble(model.Zakup[x].K_45, "K_45", this.isRequired(model.Zakup[x].K_45, model.Zakup[x].K_46), ref error);
                values[x, (int)ZakupColMap.K_46] = JpkKwota.ToDouble(model.Zakup[x].K_46, "K_46", this.isRequired(model.Zakup[x].K_45, model.Zakup[x].K_46), ref error);
                values[x, (int)ZakupColMap.K_47] = JpkKwota.ToDouble(model.Zakup[x].K_47, "K_47", false, ref error);
                values[x, (int)ZakupColMap.K_48] = JpkKwota.ToDouble(model.Zakup[x].K_48, "K_48", false, ref error);
                values[x, (int)ZakupColMap.K_49] = JpkKwota.ToDouble(model.Zakup[x].K_49, "K_49", false, ref error);
                values[x, (int)ZakupColMap.K_50] = JpkKwota.ToDouble(model.Zakup[x].K_50, "K_50", false, ref error);
                // Same error merge as in getSprzedaz: converter messages first, a newline only
                // when there are some, then the row's own Error.
                if (!string.IsNullOrEmpty(error) || !string.IsNullOrEmpty(model.Zakup[x].Error))
                {
                    values[x, 0] = error + (error == "" ? "" : "\n") + model.Zakup[x].Error;
                }
            }
            return values;
        }
    }

    /// <summary>
    /// Kolumny arkusza sprzedaży szablonu JPK_VAT (3).
    /// </summary>
    internal enum SprzedazColMap { Number = 1, NrKontrahenta, NazwaKontrahenta, AdresKontrahenta, DowodSprzedazy, DataWystawienia, DataSprzedazy, K_10, K_11, K_12, K_13, K_14, K_15_B, K_16, K_17_B, K_18, K_19_B, K_20, K_21, K_22, K_23_B, K_24, K_25_B, K_26, K_27_B, K_28, K_29_B, K_30, K_31, K_32_B, K_33, K_34_B, K_35, K_36_B, K_37, K_38, NALEZNY }

    /// <summary>
    /// Kolumny arkusza zakupów szablonu JPK_VAT (3).
    /// </summary>
    internal enum ZakupColMap { Number = 1, NrDostawcy, NazwaDostawcy, AdresDostawcy, DowodZakupu, DataZakupu, DataWplywu, K_43, K_44, K_45_B, K_46, K_47, K_48, K_49, K_50 }
}
