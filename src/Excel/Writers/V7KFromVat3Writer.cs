/*
 * Fills a V7K Excel workbook, opened from its template, with VAT3 data, and checks that workbook's
 * sales and purchase sheets for repeated document numbers. The Write method stores the model in a
 * field and then fills the sheets in a fixed order: header, declaration, validation, sales,
 * purchases. Each sheet step reads that stored model. The sales and purchase steps first build a
 * 2D object array, one row per model entry, and then place it below the sheet's last used row.
 * TestData reads the same workbook back and reports duplicates as localized text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using OfficeOpenXml;
using JPK.Models.VAT3;
using JPK.TypeConverter;
using JPK.Helpers;

namespace JPK.Excel.Writers
{
    using Model = JPK.Models.VAT3.VatModel;

    public class V7KFromVat3Writer : Writer
    {
        /// <summary>
        /// Set only by Write; every save and get method reads it, so they must not run before
        /// Write.
        /// </summary>
        private Model model;


        /// <summary>
        /// Loads the V7K template given by JpkProp rather than the file at xlsxPath, and keeps its
        /// workbook for all later sheet access; the three assigned fields are not declared in this
        /// class.
        /// </summary>
        public V7KFromVat3Writer(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
            excelPackage = Helper.OpenTemplate(JpkProp.Values[JpkType.V7K].ExcelTempPath);
            excelWorkBook = excelPackage.Workbook;
        }

        #region "Test Data"
        /// <summary>
        /// Returns null when sheet 3 has no repeated values in column F; otherwise it returns a
        /// localized heading, then the repeated values joined with ", " and a closing newline.
        /// </summary>
        public string TestSprzedaz()
        {
            var sheet = getWorkSheet(excelWorkBook, 3, "Sprzedaż");
            sheet.Protection.IsProtected = false;
            int lastRow = getLastRowId(sheet);
            List<string> invDate = new List<string>();
            //Validacja sprzedaż
            if (lastRow > 4)
            {
                // A single-column range, so each value sits at [i, 0]; empty cells become null
                // entries, and two or more of them are reported as one empty duplicate.
                object[,] valuesArray = sheet.GetRange("F6:F" + lastRow) as object[,];
                for (int i = 0; i < valuesArray.GetLength(0); i++)
                    invDate.Add(valuesArray[i, 0]?.ToString());
            }

            // For example, F values "A", "B", "A" group into A(2) and B(1), so only "A" is kept.
            var invoce = invDate
                .GroupBy(x => x)
                .Where(g => g.Count() > 1)
                .Select(y => y.Key).ToList();

            CloseWorkSheet(sheet);

            if (invoce.Count == 0)
                return null;

            // Aggregate joins the keys pairwise, so ["A","C"] gives "A, C"; the Count check above
            // keeps it away from an empty list.
            return LanguageHelper.getName("walidacja_vat_duplikat_sprzedaz") + " \n" + invoce.Aggregate((i, j) => i + ", " + j) + "\n";
        }
        /// <summary>
        /// Like TestSprzedaz, but on sheet 4, and a purchase row counts as a duplicate only when
        /// its column F and column D values both repeat together.
        /// </summary>
        public string TestZakup()
        {
            var sheet = getWorkSheet(excelWorkBook, 4, "Zakup");
            sheet.Protection.IsProtected = false;
            int lastRow = getLastRowId(sheet);

            List<string> invDate = new List<string>();
            //Validacja zakup
            if (lastRow > 4)
            {
                // The range result goes through dynamic to reach object[,]; columns D..F map to
                // indexes 0..2.
                dynamic tmp = sheet.GetRange("D6:F" + lastRow);
                object[,] valuesArray = tmp;
                for (int i = 0; i < valuesArray.GetLength(0); i++)
                    invDate.Add(valuesArray[i, 2]?.ToString() + LanguageHelper.getName("walidacja_vat_duplikat_zakup_2") + valuesArray[i, 0]?.ToString());
            }

            var invoce = invDate
                .GroupBy(x => x)
                .Where(g => g.Count() > 1)
                .Select(y => y.Key).ToList();

            CloseWorkSheet(sheet);

            if (invoce.Count == 0)
                return null;

            return LanguageHelper.getName("walidacja_vat_duplikat_zakup") + " \n" + invoce.Aggregate((i, j) => i + ", " + j) + "\n";
        }

        /// <summary>
        /// C# concatenation treats null as empty, so when neither sheet has duplicates this returns
        /// "" rather than null.
        /// </summary>
        public override string TestData()
        {
            return TestSprzedaz() + TestZakup();
        }
        #endregion



        #region Write

        /// <summary>
        /// The cast throws InvalidCastException for any model that is not a VatModel; the result is
        /// true whenever no step throws, and any exception from a step reaches the caller
        /// unchanged.
        /// </summary>
        public override bool Write(Models.Model model)
        {
            this.model = (Model)model;

            bool writeSuccess = true;
            try
            {
                saveNaglowek();
                saveDeklaracja();
                saveWalidacja();
                saveSprzedaz();
                saveZakup();
            }
            catch
            {
                throw;
            }

            return writeSuccess;
        }

        /// <summary>
        /// The whole sheet, including the taxpayer block in column E, is written only when the
        /// creation date is set; otherwise sheet 1 stays untouched.
        /// </summary>
        private void saveNaglowek()
        {
            if (model.Naglowek.DataWytworzeniaJPK != null)
            {
                // Header values go to column B (rows 4 to 17) and the taxpayer's details to column
                // E (rows 13 to 21), at the template's fixed cell positions.
                var sheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                sheet.Protection.IsProtected = false;
                AddDemoMessage(sheet);
                sheet.Cells[4, 2].Value = model.Naglowek.DataWytworzeniaJPK;   //DataWytworzeniaJPK
                sheet.Cells[10, 2].Value = model.Naglowek.CelZlozenia;   //CelZlozenia;
                sheet.Cells[12, 2].Value = model.Naglowek.Rok;   //Rok;
                sheet.Cells[13, 2].Value = model.Naglowek.Miesiac;   //Miesiac;
                sheet.Cells[14, 2].Value = model.Naglowek.Kwartal;   //Kwartal;
                sheet.Cells[16, 2].Value = model.Naglowek.NazwaSystemu;   //NazwaSystemu;
                sheet.Cells[17, 2].Value = model.Naglowek.KodUrzedu;   //KodUrzedu;

                //Dane podmiotu
                sheet.Cells[13, 5].Value = model.Podmiot.PelnaNazwa;   //PelnaNazwa;
                sheet.Cells[15, 5].Value = model.Podmiot.ImiePierwsze;   //ImiePierwsze;
                sheet.Cells[16, 5].Value = model.Podmiot.Nazwisko;   //Nazwisko;
                sheet.Cells[17, 5].Value = model.Podmiot.DataUrodzenia;   //DataUrodzenia;
                sheet.Cells[19, 5].Value = model.Podmiot.NIP;   //NIP;
                sheet.Cells[20, 5].Value = model.Podmiot.Email;   //Email;
                sheet.Cells[21, 5].Value = model.Podmiot.Telefon;   //Telefon;
                CloseWorkSheet(sheet);
            }
        }
        /// <summary>
        /// Writes the error texts of the header, taxpayer, sales and purchase control sections into
        /// column B, rows 2, 3, 6 and 8.
        /// </summary>
        private void saveWalidacja()
        {
            var sheet = getWorkSheet(excelWorkBook, 5, "Walidacja");
            // A template without this sheet gets a message box instead of an exception, and Write
            // carries on with sales and purchases.
            if (sheet == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            sheet.Protection.IsProtected = false;

            SetCellIFNotNull(sheet, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(sheet, 3, 2, model.Podmiot.Error);
            SetCellIFNotNull(sheet, 6, 2, model.SprzedazCtrl.Error);
            SetCellIFNotNull(sheet, 8, 2, model.ZakupCtrl.Error);
            sheet.RangeWrape("B2:B8", false);
            CloseWorkSheet(sheet);
        }
        /// <summary>
        /// The array from getDeklaracja is 55 rows by 2 columns, which matches C3:D57 (rows 3 to
        /// 57, columns C and D).
        /// </summary>
        private void saveDeklaracja()
        {
            object[,] tmp = getDeklaracja();

            var sheet = getWorkSheet(excelWorkBook, 2, "Deklaracja");
            // The password is set before protection is turned off, the same order saveSprzedaz
            // uses.
            sheet.Protection.SetPassword(AppConfig.Password);
            sheet.Protection.IsProtected = false;

            sheet.SetRangeValue("C3:D57", tmp);
            CloseWorkSheet(sheet);
        }
        /// <summary>
        /// New rows are appended below the existing data, e.g. last row 5 and 3 entries gives rows
        /// 6 to 8; the control count and tax totals then go to row 2, columns A and B.
        /// </summary>
        private void saveSprzedaz()
        {
            object[,] tmp = getSprzedaz();

            var sheet = getWorkSheet(excelWorkBook, 3, "Sprzedaż");
            sheet.Protection.SetPassword(AppConfig.Password);
            sheet.Protection.IsProtected = false;

            // With no sales entries, only the row 2 totals are written.
            if (model.Sprzedaz.Count > 0)
            {
                int lastRow = getLastRowId(sheet) + 1;
                sheet.SetRangeValue("A" + lastRow + ":BM" + (model.Sprzedaz.Count + lastRow - 1), tmp);
                sheet.RangeWrape("A" + lastRow + ":A" + (model.Sprzedaz.Count + lastRow - 1), false);
            }
            SetCellIFNotNull(sheet, 2, 1, model.SprzedazCtrl.LiczbaWierszySprzedazy);
            SetCellIFNotNull(sheet, 2, 2, model.SprzedazCtrl.PodatekNalezny);
            CloseWorkSheet(sheet);
        }
        /// <summary>
        /// Follows saveSprzedaz but without setting a password; columns A..T are 20 wide, the same
        /// as the array from getZakup.
        /// </summary>
        private void saveZakup()
        {
            object[,] tmp = getZakup();

            var sheet = getWorkSheet(excelWorkBook, 4, "Zakup");
            sheet.Protection.IsProtected = false;

            if (model.Zakup.Count > 0)
            {
                int lastRow = getLastRowId(sheet) + 1;
                sheet.SetRangeValue("A" + lastRow + ":T" + (model.Zakup.Count + lastRow - 1), tmp);
                sheet.RangeWrape("A" + lastRow + ":A" + (model.Zakup.Count + lastRow - 1), false);
            }
            SetCellIFNotNull(sheet, 2, 1, model.ZakupCtrl.LiczbaWierszyZakupow);
            SetCellIFNotNull(sheet, 2, 2, model.ZakupCtrl.PodatekNaliczony);
            CloseWorkSheet(sheet);
        }

        /// <summary>
        /// Every cell stays null; only its size is fixed to fit the declaration range.
        /// </summary>
        private object[,] getDeklaracja()
        {
            object[,] val = new object[55, 2];
            return val;
        }
        /// <summary>
        /// Builds one 64-column row per sales entry: column 0 holds the error text, columns 1 and 3
        /// to 7 hold identifiers and dates, and columns 36 to 62 hold amounts; all other columns
        /// stay null.
        /// </summary>
        private object[,] getSprzedaz()
        {
            object[,] val = new object[model.Sprzedaz.Count, 64];
            for (int i = 0; i < model.Sprzedaz.Count; i++)
            {
                // The converters add their messages to this string through ref, so it collects
                // every problem in the row and is reset for each entry.
                string error = "";
                val[i, 1] = JpkString.ToString(model.Sprzedaz[i].LpSprzedazy, "Lp Sprzedazy", true, ref error);  //SprzedazWiersz
                val[i, 3] = JpkString.ToString(model.Sprzedaz[i].NrKontrahenta, "Nr Kontrahenta", true, ref error); //SprzedazWiersz
                val[i, 4] = JpkString.ToString(model.Sprzedaz[i].NazwaKontrahenta, "Nazwa Kontrahenta", true, ref error); //SprzedazWiersz
                val[i, 5] = JpkString.ToString(model.Sprzedaz[i].DowodSprzedazy, "Dowod Sprzedazy", true, ref error);
                val[i, 6] = JpkDate.ToString(model.Sprzedaz[i].DataWystawienia, "Data Wystawienia", true, ref error);//SprzedazWiersz
                val[i, 7] = JpkDate.ToString(model.Sprzedaz[i].DataSprzedazy, "Data Sprzedazy", false, ref error);   //SprzedazWiersz
                val[i, 36] = JpkKwota.ToDouble(model.Sprzedaz[i].K_10, "K_10", false, ref error);   //SprzedazWiersz
                val[i, 37] = JpkKwota.ToDouble(model.Sprzedaz[i].K_11, "K_11", false, ref error);  //SprzedazWiersz
                val[i, 38] = JpkKwota.ToDouble(model.Sprzedaz[i].K_12, "K_12", false, ref error);  //SprzedazWiersz
                val[i, 39] = JpkKwota.ToDouble(model.Sprzedaz[i].K_13, "K_13", false, ref error);  //SprzedazWiersz
                val[i, 40] = JpkKwota.ToDouble(model.Sprzedaz[i].K_14, "K_14", false, ref error);  //SprzedazWiersz
                // The required flag for the paired fields K_15/K_16 and the later pairs comes from
                // isRequired, which always gets both members of the pair, so the two fields share
                // one flag.
                val[i, 41] = JpkKwota.ToDouble(model.Sprzedaz[i].K_15, "K_15", isRequired(model.Sprzedaz[i].K_15, model.Sprzedaz[i].K_16), ref error);  //SprzedazWiersz
                val[i, 42] = JpkKwota.ToDouble(model.Sprzedaz[i].K_16, "K_16", isRequired(model.Sprzedaz[i].K_15, model.Sprzedaz[i].K_16), ref error);  //SprzedazWiersz
                val[i, 43] = JpkKwota.ToDouble(model.Sprzedaz[i].K_17, "K_17", isRequired(model.Sprzedaz[i].K_17, model.Sprzedaz[i].K_18), ref error);   //SprzedazWiersz
                val[i, 44] = JpkKwota.ToDouble(model.Sprzedaz[i].K_18, "K_18", isRequired(model.Sprzedaz[i].K_17, model.Sprzedaz[i].K_18), ref error);   //SprzedazWiersz
                val[i, 45] = JpkKwota.ToDouble(model.Sprzedaz[i].K_19, "K_19", isRequired(model.Sprzedaz[i].K_19, model.Sprzedaz[i].K_20), ref error);   //SprzedazWiersz
                val[i, 46] = JpkKwota.ToDouble(model.Sprzedaz[i].K_20, "K_20", isRequired(model.Sprzedaz[i].K_19, model.Sprzedaz[i].K_20), ref error);   //SprzedazWiersz
                val[i, 47] = JpkKwota.ToDouble(model.Sprzedaz[i].K_21, "K_21", false, ref error); //SprzedazWiersz
                val[i, 48] = JpkKwota.ToDouble(model.Sprzedaz[i].K_22, "K_22", false, ref error); //SprzedazWiersz
                val[i, 49] = JpkKwota.ToDouble(model.Sprzedaz[i].K_23, "K_23", isRequired(model.Sprzedaz[i].K_23, model.Sprzedaz[i].K_24), ref error); //SprzedazWiersz
                val[i, 50] = JpkKwota.ToDouble(model.Sprzedaz[i].K_24, "K_24", isRequired(model.Sprzedaz[i].K_23, model.Sprzedaz[i].K_24), ref error); //SprzedazWiersz
                val[i, 51] = JpkKwota.ToDouble(model.Sprzedaz[i].K_25, "K_25", isRequired(model.Sprzedaz[i].K_25, model.Sprzedaz[i].K_26), ref error); //SprzedazWiersz
                val[i, 52] = JpkKwota.ToDouble(model.Sprzedaz[i].K_26, "K_26", isRequired(model.Sprzedaz[i].K_25, model.Sprzedaz[i].K_26), ref error); //SprzedazWiersz
                val[i, 53] = JpkKwota.ToDouble(model.Sprzedaz[i].K_27, "K_27", isRequired(model.Sprzedaz[i].K_27, model.Sprzedaz[i].K_28), ref error); //SprzedazWiersz
                val[i, 54] = JpkKwota.ToDouble(model.Sprzedaz[i].K_28, "K_28", isRequired(model.Sprzedaz[i].K_27, model.Sprzedaz[i].K_28), ref error); //SprzedazWiersz
                val[i, 55] = JpkKwota.ToDouble(model.Sprzedaz[i].K_29, "K_29", isRequired(model.Sprzedaz[i].K_29, model.Sprzedaz[i].K_30), ref error); //SprzedazWiersz
                val[i, 56] = JpkKwota.ToDouble(model.Sprzedaz[i].K_30, "K_30", isRequired(model.Sprzedaz[i].K_29, model.Sprzedaz[i].K_30), ref error); //SprzedazWiersz
                val[i, 57] = JpkKwota.ToDouble(model.Sprzedaz[i].K_32, "K_32", isRequired(model.Sprzedaz[i].K_32, model.Sprzedaz[i].K_33), ref error); //SprzedazWiersz
                val[i, 58] = JpkKwota.ToDouble(model.Sprzedaz[i].K_33, "K_33", isRequired(model.Sprzedaz[i].K_32, model.Sprzedaz[i].K_33), ref error); //SprzedazWiersz
                val[i, 59] = JpkKwota.ToDouble(model.Sprzedaz[i].K_36, "K_36", false, ref error); //SprzedazWiersz
                val[i, 60] = JpkKwota.ToDouble(model.Sprzedaz[i].K_37, "K_37", false, ref error); //SprzedazWiersz
                val[i, 61] = JpkKwota.ToDouble(model.Sprzedaz[i].K_38, "K_38", false, ref error); //SprzedazWiersz
                val[i, 62] = JpkKwota.ToDouble(model.Sprzedaz[i].K_39, "K_39", false, ref error); //SprzedazWiersz
                // Combines the converter messages with the entry's own Error, with a newline
                // between them only when converter messages exist, e.g. "bad date" plus "X" gives
                // "bad date\nX", and "" plus "X" gives "X".
                if (!string.IsNullOrEmpty(error) || !string.IsNullOrEmpty(model.Sprzedaz[i].Error))
                    val[i, 0] = (error + (error == "" ? "" : "\n") + model.Sprzedaz[i].Error);
            }
            return val;
        }
        /// <summary>
        /// Builds one 20-column row per purchase entry: column 0 holds errors, columns 1 and 3 to 7
        /// hold the supplier and document fields, and columns 11 to 18 hold amounts; columns 2, 8
        /// to 10 and 19 stay null.
        /// </summary>
        private object[,] getZakup()
        {
            object[,] val = new object[model.Zakup.Count, 20];
            for (int i = 0; i < model.Zakup.Count; i++)
            {
                string error = "";
                val[i, 1] = JpkString.ToString(model.Zakup[i].LpZakupu, "Lp Zakupu", true, ref error); //ZakupWiersz
                val[i, 3] = JpkString.ToString(model.Zakup[i].NrDostawcy, "Nr Dostawcy", true, ref error); //ZakupWiersz
                val[i, 4] = JpkString.ToString(model.Zakup[i].NazwaDostawcy, "Nazwa Dostawcy", true, ref error);//ZakupWiersz
                val[i, 5] = JpkString.ToString(model.Zakup[i].DowodZakupu, "Dowod Zakupu", true, ref error);//ZakupWiersz
                val[i, 6] = JpkDate.ToString(model.Zakup[i].DataZakupu, "Data Zakupu", true, ref error);//ZakupWiersz
                val[i, 7] = JpkDate.ToString(model.Zakup[i].DataWplywu, "Data Wplywu", false, ref error); //ZakupWiersz
                // K_43/K_44 and K_45/K_46 each get one required flag from isRequired on the pair;
                // K_47 to K_50 are always optional.
                val[i, 11] = JpkKwota.ToDouble(model.Zakup[i].K_43, "K_43", isRequired(model.Zakup[i].K_43, model.Zakup[i].K_44), ref error); //ZakupWiersz
                val[i, 12] = JpkKwota.ToDouble(model.Zakup[i].K_44, "K_44", isRequired(model.Zakup[i].K_43, model.Zakup[i].K_44), ref error); //ZakupWiersz
                val[i, 13] = JpkKwota.ToDouble(model.Zakup[i].K_45, "K_45", isRequired(model.Zakup[i].K_45, model.Zakup[i].K_46), ref error); //ZakupWiersz
                val[i, 14] = JpkKwota.ToDouble(model.Zakup[i].K_46, "K_46", isRequired(model.Zakup[i].K_45, model.Zakup[i].K_46), ref error); //ZakupWiersz
                val[i, 15] = JpkKwota.ToDouble(model.Zakup[i].K_47, "K_47", false, ref error); //ZakupWiersz
                val[i, 16] = JpkKwota.ToDouble(model.Zakup[i].K_48, "K_48", false, ref error); //ZakupWiersz
                val[i, 17] = JpkKwota.ToDouble(model.Zakup[i].K_49, "K_49", false, ref error); //ZakupWiersz
                val[i, 18] = JpkKwota.ToDouble(model.Zakup[i].K_50, "K_50", false, ref error); //ZakupWiersz
                // Uses the same error merge as getSprzedaz, so an entry with no problems leaves
                // column 0 null.
                if (!string.IsNullOrEmpty(error) || !string.IsNullOrEmpty(model.Zakup[i].Error))
                    val[i, 0] = (error + (error == "" ? "" : "\n") + model.Zakup[i].Error);
            }
            return val;
        }
        #endregion
    }
}
