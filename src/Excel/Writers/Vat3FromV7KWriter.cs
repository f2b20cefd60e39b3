/*
 * Fills the VAT3 Excel template from a V7K model and checks the filled sales and purchase sheets
 * for repeated document numbers. The constructor opens the template and keeps its workbook. Write
 * stores the model and then fills the header, validation, sales and purchase sheets in that order.
 * Each save method fetches a sheet by index and name, lifts its protection, writes cells and
 * closes the sheet. getSprzedaz and getZakup turn model rows into 2D arrays, one array column per
 * sheet column, and keep column 0 for the row's error text. TestData joins the two duplicate
 * checks into one message.
 */
using JPK.Helpers;
using JPK.Models.V7K;
using JPK.TypeConverter;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace JPK.Excel.Writers
{
    public class Vat3FromV7KWriter : Writer
    {
        /// <summary>
        /// Set only by Write; the save and get methods all read it, so none of them may run before
        /// Write has been called.
        /// </summary>
        V7KModel model;

        /// <summary>
        /// Stores the output path and opens the VAT3 template named in JpkProp, so every writer
        /// starts from a fresh copy of that template rather than from an existing file.
        /// </summary>
        public Vat3FromV7KWriter(string xlsxPath)
            : base()
        {
            this.xlsxPath = xlsxPath;
            this.excelPackage = Helper.OpenTemplate(JpkProp.Values[JpkType.VAT3].ExcelTempPath);
            this.excelWorkBook = this.excelPackage.Workbook;  
        }

        public string TestSprzedaz()
        {
            // Worksheet 2 holds the sales rows; data begins on row 5, below a four-row header
            // block.
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 2, "Sprzedaż");
            worksheet.Protection.IsProtected = false;
            int alllastrow = getLastRowId(worksheet);
            List<string> duplikats = new List<string>();
            // Nothing is read when the sheet has no rows past the header, and the method then
            // returns null.
            if (alllastrow > 4)
            {
                // Range index 3 is column F, which saveSprzedaz fills from DowodSprzedazy (array
                // index 5), so the check compares sales document numbers.
                object[,] range = worksheet.GetRange("C5:AL" + alllastrow) as object[,];
                for (int row = 0; row < range.GetLength(0); row++)
                {
                    // Empty cells add null entries to the list.
                    duplikats.Add(range[row, 3]?.ToString());
                }

            }
            // Keeps each value seen more than once, once: ["FV1", "FV2", "FV1"] gives ["FV1"].
            List<string> dup = duplikats.GroupBy(x => x)
                .Where(g => g.Count() > 1)
                .Select(y => y.Key).ToList();
            CloseWorkSheet(worksheet);

            if (dup.Count == 0)
                return null;
            // Aggregate has no seed, but it is only reached with at least one duplicate. Two
            // duplicates "A" and "B" give the message, a newline, "A, B" and a final newline.
            return LanguageHelper.getName("walidacja_vat_duplikat_sprzedaz")+" \n"+ dup.Aggregate((i, j) => i + ", " + j) + "\n";
        }

        public string TestZakup()
        {
            // Worksheet 3 holds the purchase rows, with the same four-row header as the sales
            // sheet.
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 3, "Zakup");
            worksheet.Protection.IsProtected = false;
            int alllastrow = getLastRowId(worksheet);
            List<string> duplikats = new List<string>();
            if (alllastrow > 4)
            {
                object[,] range = worksheet.GetRangeAsArray("C5:N" + alllastrow);
                for (int row = 0; row < range.GetLength(0); row++)
                {
                    // Range index 3 is column F (DowodZakupu) and index 0 is column C
                    // (NrDostawcy). The document number and supplier number are joined by a
                    // localized separator, so a number repeats only when the same supplier uses it
                    // again.
                    duplikats.Add(range[row, 3]?.ToString() + LanguageHelper.getName("walidacja_vat_duplikat_zakup_2") + range[row, 0]?.ToString());
                }
            }
            List<string> dup = duplikats.GroupBy(x => x)
                .Where(g => g.Count() > 1)
                .Select(y => y.Key).ToList();
            CloseWorkSheet(worksheet);
            if (dup.Count == 0)
                return null;
            // Built the same way as the sales message, under the purchase heading.
            return LanguageHelper.getName("walidacja_vat_duplikat_zakup") + " \n" + dup.Aggregate((i, j) => i + ", " + j) + "\n";        
        }

        public override string TestData()
        {
            // Each test returns null when it finds nothing, and C# treats null as "" in string
            // concatenation, so a clean workbook gives "" here, not null.
            return TestSprzedaz()+TestZakup();
        }

        /// <summary>
        /// The cast throws InvalidCastException for any model that is not a V7KModel.
        /// </summary>
        public override bool Write(Models.Model model)
        {
            this.model = (V7KModel)model;
            
            bool res = true;
            // Exceptions from any save step reach the caller, so a returned value is always true.
            // Sheets filled before the failing step stay changed in the workbook.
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
            return res;
        }

        private void saveNaglowek()
        {
            // Without a creation date the header sheet is left as it is, including the demo
            // message.
            if (model.Naglowek.DataWytworzeniaJPK != null)
            {
                ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                worksheet.Protection.IsProtected = false;

                AddDemoMessage(worksheet);

                // Cells take row then column: CelZlozenia goes to B10, the creation date to B4,
                // the period to B12:B13 and the system name to B15. The entity's name, NIP and
                // email go to E5:E7.
                worksheet.Cells[10, 2].Value = model.Naglowek.CelZlozenia;
                worksheet.Cells[4, 2].Value = model.Naglowek.DataWytworzeniaJPK;
                worksheet.Cells[12, 2].Value = model.Naglowek.DataOd;
                worksheet.Cells[13, 2].Value = model.Naglowek.DataDo;
                worksheet.Cells[15, 2].Value = model.Naglowek.NazwaSystemu;

                worksheet.Cells[5, 5].Value = model.Podmiot.PelnaNazwa;
                worksheet.Cells[6, 5].Value = model.Podmiot.NIP;
                worksheet.Cells[7, 5].Value = model.Podmiot.Email;
                CloseWorkSheet(worksheet);
            }
           
        }

        void saveWalidacja()
        {
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            // Only this sheet is checked for absence. A message is shown and the method returns,
            // so Write still goes on to fill the sales and purchase sheets.
            if (worksheet == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            worksheet.Protection.IsProtected = false;

            // Errors go to column B, rows 2, 3, 5 and 7. Rows 4 and 6 are not written here.
            SetCellIFNotNull(worksheet, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(worksheet, 3, 2, model.Podmiot.Error);
            SetCellIFNotNull(worksheet, 5, 2, model.SprzedazCtrl.Error);
            SetCellIFNotNull(worksheet, 7, 2, model.ZakupCtrl.Error);

            worksheet.RangeWrape("B2:B7", false);
            CloseWorkSheet(worksheet);
        }

        void saveSprzedaz()
        {
            object[,] sprzedaz = getSprzedaz();
            
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 2, "Sprzedaż");
            // Sets the sheet password from AppConfig, then lifts the protection so the rows can be
            // written.
            worksheet.Protection.SetPassword(AppConfig.Password);
            worksheet.Protection.IsProtected = false;
            if (model.Sprzedaz.Count > 0)
            {
                // New rows are added after the last used row. With the last row at 4 and 3 sales,
                // the target is A5:AL7. AL is column 38, which matches the width of the array.
                int lastrow = getLastRowId(worksheet) + 1;
                worksheet.SetRangeValue("A" + lastrow + ":AL" + (model.Sprzedaz.Count + lastrow - 1), sprzedaz);
                worksheet.RangeWrape("A" + lastrow + ":A" + (model.Sprzedaz.Count + lastrow -1), false);
            }

            // A2 and B2 take the sales control row count and the output-tax total.
            SetCellIFNotNull(worksheet, 2, 1, model.SprzedazCtrl.LiczbaWierszySprzedazy);
            SetCellIFNotNull(worksheet, 2, 2, model.SprzedazCtrl.PodatekNalezny);

           
            CloseWorkSheet(worksheet);

        }
        void saveZakup()
        {
            object[,] zakup = getZakup();

            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 3, "Zakup");
            worksheet.Protection.IsProtected = false;
            if (model.Zakup.Count > 0)
            {
                int lastrow = getLastRowId(worksheet) + 1;
                // A to P covers the 16 columns built by getZakup. With the last row at 10 and 2
                // purchases, the target is A11:P12.
                worksheet.SetRangeValue("A" + lastrow + ":P" + (model.Zakup.Count + lastrow - 1), zakup);
                worksheet.RangeWrape("A" + lastrow + ":A" + (model.Zakup.Count + lastrow - 1), false);
            }

            // A2 and B2 take the purchase control row count and the input-tax total.
            SetCellIFNotNull(worksheet, 2, 1, model.ZakupCtrl.LiczbaWierszyZakupow);
            SetCellIFNotNull(worksheet, 2, 2, model.ZakupCtrl.PodatekNaliczony);

          
            CloseWorkSheet(worksheet);
        }

        object[,] getSprzedaz()
        { 
            
            // Index 0 (column A) holds errors. Indexes 4, 29, 32 and 33 (columns E, AD, AG, AH)
            // are never set and stay null.
            object[,] sprzedaz = new object[model.Sprzedaz.Count, 38];
            for (int i = 0; i < model.Sprzedaz.Count; i++)
            {
                // Each converter gets the field label and a required flag, and can append messages
                // to errors through ref. The string is new for each row, so messages stay with
                // their own row.
                string errors = "";
                sprzedaz[i, 1] = JpkString.ToString(model.Sprzedaz[i].LpSprzedazy, "Lp Sprzedazy", true, ref errors);
                sprzedaz[i, 2] = JpkString.ToString(model.Sprzedaz[i].NrKontrahenta, "Nr Kontrahenta", true, ref errors);
                sprzedaz[i, 3] = JpkString.ToString(model.Sprzedaz[i].NazwaKontrahenta, "Nazwa Kontrahenta", true, ref errors);

                sprzedaz[i, 5] = JpkString.ToString(model.Sprzedaz[i].DowodSprzedazy, "Dowod Sprzedazy", true, ref errors);
                sprzedaz[i, 6] = JpkDate.ToString(model.Sprzedaz[i].DataWystawienia, "Data Wystawienia", true, ref errors);
                sprzedaz[i, 7] = JpkDate.ToString(model.Sprzedaz[i].DataSprzedazy, "Data Sprzedazy", false, ref errors);

                sprzedaz[i, 8] = JpkKwota.ToDouble(model.Sprzedaz[i].K_10, "K_10", false, ref errors);
                sprzedaz[i, 9] = JpkKwota.ToDouble(model.Sprzedaz[i].K_11, "K_11", false, ref errors);
                sprzedaz[i, 10] = JpkKwota.ToDouble(model.Sprzedaz[i].K_12, "K_12", false, ref errors);
                sprzedaz[i, 11] = JpkKwota.ToDouble(model.Sprzedaz[i].K_13, "K_13", false, ref errors);
                sprzedaz[i, 12] = JpkKwota.ToDouble(model.Sprzedaz[i].K_14, "K_14", false, ref errors);

                // isRequired is called for each pair of values from that pair, and its result
                // applies to both fields of the pair (K_15/K_16 here), so the two are checked
                // together.
                bool required1 = isRequired(model.Sprzedaz[i].K_15, model.Sprzedaz[i].K_16, null, null);
                sprzedaz[i, 13] = JpkKwota.ToDouble(model.Sprzedaz[i].K_15, "K_15", required1, ref errors);
                sprzedaz[i, 14] = JpkKwota.ToDouble(model.Sprzedaz[i].K_16, "K_16", required1, ref errors);
                bool required2 = isRequired(model.Sprzedaz[i].K_17, model.Sprzedaz[i].K_18, null, null);
                sprzedaz[i, 15] = JpkKwota.ToDouble(model.Sprzedaz[i].K_17, "K_17", required2, ref errors);
                sprzedaz[i, 16] = JpkKwota.ToDouble(model.Sprzedaz[i].K_18, "K_18", required2, ref errors);
                bool required3 = isRequired(model.Sprzedaz[i].K_19, model.Sprzedaz[i].K_20, null, null);
                sprzedaz[i, 17] = JpkKwota.ToDouble(model.Sprzedaz[i].K_19, "K_19", required3, ref errors);
                sprzedaz[i, 18] = JpkKwota.ToDouble(model.Sprzedaz[i].K_20, "K_20", required3, ref errors);
                sprzedaz[i, 19] = JpkKwota.ToDouble(model.Sprzedaz[i].K_21, "K_21", false, ref errors);
                sprzedaz[i, 20] = JpkKwota.ToDouble(model.Sprzedaz[i].K_22, "K_22", false, ref errors);
                bool required4 = isRequired(model.Sprzedaz[i].K_23, model.Sprzedaz[i].K_24, null, null);
                sprzedaz[i, 21] = JpkKwota.ToDouble(model.Sprzedaz[i].K_23, "K_23", required4, ref errors);
                sprzedaz[i, 22] = JpkKwota.ToDouble(model.Sprzedaz[i].K_24, "K_24", required4, ref errors);
                bool required5 = isRequired(model.Sprzedaz[i].K_25, model.Sprzedaz[i].K_26, null, null);
                sprzedaz[i, 23] = JpkKwota.ToDouble(model.Sprzedaz[i].K_25, "K_25", required5, ref errors);
                sprzedaz[i, 24] = JpkKwota.ToDouble(model.Sprzedaz[i].K_26, "K_26", required5, ref errors);
                bool required6 = isRequired(model.Sprzedaz[i].K_27, model.Sprzedaz[i].K_28, null, null);
                sprzedaz[i, 25] = JpkKwota.ToDouble(model.Sprzedaz[i].K_27, "K_27", required6, ref errors);
                sprzedaz[i, 26] = JpkKwota.ToDouble(model.Sprzedaz[i].K_28, "K_28", required6, ref errors);
                bool required7 = isRequired(model.Sprzedaz[i].K_29, model.Sprzedaz[i].K_30, null, null);
                sprzedaz[i, 27] = JpkKwota.ToDouble(model.Sprzedaz[i].K_29, "K_29", required7, ref errors);
                sprzedaz[i, 28] = JpkKwota.ToDouble(model.Sprzedaz[i].K_30, "K_30", required7, ref errors);
                bool required8 = isRequired(model.Sprzedaz[i].K_31, model.Sprzedaz[i].K_32, null, null);
                // K_31 and K_32 go to indexes 30 and 31, which skips index 29.
                sprzedaz[i, 30] = JpkKwota.ToDouble(model.Sprzedaz[i].K_31, "K_31", required8, ref errors);
                sprzedaz[i, 31] = JpkKwota.ToDouble(model.Sprzedaz[i].K_32, "K_32", required8, ref errors);

                // K_33 to K_36 go to indexes 34 to 37, after the gap at 32 and 33.
                sprzedaz[i, 34] = JpkKwota.ToDouble(model.Sprzedaz[i].K_33, "K_33", false, ref errors);
                sprzedaz[i, 35] = JpkKwota.ToDouble(model.Sprzedaz[i].K_34, "K_34", false, ref errors);
                sprzedaz[i, 36] = JpkKwota.ToDouble(model.Sprzedaz[i].K_35, "K_35", false, ref errors);
                sprzedaz[i, 37] = JpkKwota.ToDouble(model.Sprzedaz[i].K_36, "K_36", false, ref errors);

                // Converter errors come first, then the model's own row error, joined by a newline
                // only when both are present. errors "X" with Error "Y" gives "X\nY"; an empty
                // errors gives just "Y". A row with neither leaves column A empty.
                if (!string.IsNullOrEmpty(errors) || !string.IsNullOrEmpty(model.Sprzedaz[i].Error))
                {
                    sprzedaz[i, 0] = errors + (errors == "" ? "" : "\n") + model.Sprzedaz[i].Error;
                }
                
            }
            return sprzedaz;
        }

        object[,] getZakup()
        {

            // 16 columns, A to P. Index 0 holds errors and index 4 (column E) is never set.
            object[,] zakup = new object[model.Zakup.Count, 16];
            for (int i = 0; i < model.Zakup.Count; i++)
            {
                string errors = "";
                zakup[i, 1] = JpkString.ToString(model.Zakup[i].LpZakupu, "Lp Zakupu", true, ref errors);
                zakup[i, 2] = JpkString.ToString(model.Zakup[i].NrDostawcy, "Nr Dostawcy", true, ref errors);
                zakup[i, 3] = JpkString.ToString(model.Zakup[i].NazwaDostawcy, "Nazwa Dostawcy", true, ref errors);

                zakup[i, 5] = JpkString.ToString(model.Zakup[i].DowodZakupu, "Dowod Zakupu", true, ref errors);
                zakup[i, 6] = JpkDate.ToString(model.Zakup[i].DataZakupu, "Data Zakupu", true, ref errors);
                zakup[i, 7] = JpkDate.ToString(model.Zakup[i].DataWplywu, "Data Wplywu", false, ref errors);

                // Amounts K_40/K_41 and K_42/K_43 are paired the same way as the sales amounts;
                // K_44 to K_47 are never required.
                bool required1 = isRequired(model.Zakup[i].K_40, model.Zakup[i].K_41, null, null);
                zakup[i, 8] = JpkKwota.ToDouble(model.Zakup[i].K_40, "K_40", required1, ref errors);
                zakup[i, 9] = JpkKwota.ToDouble(model.Zakup[i].K_41, "K_41", required1, ref errors);
                bool required2 = isRequired(model.Zakup[i].K_42, model.Zakup[i].K_43, null, null);
                zakup[i, 10] = JpkKwota.ToDouble(model.Zakup[i].K_42, "K_42", required2, ref errors);
                zakup[i, 11] = JpkKwota.ToDouble(model.Zakup[i].K_43, "K_43", required2, ref errors);

                zakup[i, 12] = JpkKwota.ToDouble(model.Zakup[i].K_44, "K_44", false, ref errors);
                zakup[i, 13] = JpkKwota.ToDouble(model.Zakup[i].K_45, "K_45", false, ref errors);
                zakup[i, 14] = JpkKwota.ToDouble(model.Zakup[i].K_46, "K_46", false, ref errors);
                zakup[i, 15] = JpkKwota.ToDouble(model.Zakup[i].K_47, "K_47", false, ref errors);
                // Merges the errors the same way as the sales rows.
                if (!string.IsNullOrEmpty(errors) || !string.IsNullOrEmpty(model.Zakup[i].Error))
                {
                    zakup[i, 0] = errors + (errors == "" ? "" : "\n") + model.Zakup[i].Error;
                }
             
            }

            return zakup;
        }
    }
}
