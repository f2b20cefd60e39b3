/*
 * Fills the V7M Excel template with data from a V7MModel and checks the filled sheets for repeated
 * documents. The constructor opens the template and keeps its workbook. Write then stores the
 * model and runs five steps in a fixed order: header, declaration, validation, sales and
 * purchases. Each step fetches a sheet by index and name, turns its protection off, writes values
 * and hands the sheet to CloseWorkSheet. The declaration, sales and purchase steps first build an
 * object array through the type converters and write it as one block, with per-row conversion
 * notices and model errors gathered into column A. TestSprzedaz and TestZakup read back sales and
 * purchase rows from row 6 and report repeated keys, and TestData joins their two reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JPK.Helpers;
using JPK.Models;
using JPK.Models.V7M;
using JPK.TypeConverter;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace JPK.Excel.Writers
{
    /// <summary>
    /// Writes one V7M model into the workbook held by the Writer base. The model field must be set
    /// by Write before any save step runs, because every save and get method reads it.
    /// </summary>
    public class V7MWriter : Writer
    {
        /// <summary>
        /// Set only by Write, from the model passed to it; the private save and get methods read it
        /// directly.
        /// </summary>
        private V7MModel model;

        /// <summary>
        /// Opens the template whose path JpkProp stores for JpkType.V7M and keeps its workbook for
        /// every later sheet lookup. In this class xlsxPath is only stored.
        /// </summary>
        public V7MWriter(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
            this.excelPackage = Helper.OpenTemplate(JpkProp.Values[JpkType.V7M].ExcelTempPath);
            excelWorkBook = excelPackage.Workbook;
        }

        /// <summary>
        /// Looks for repeated values in column F of the sales sheet, starting at row 6. It returns
        /// null when nothing repeats. Otherwise it returns a localized heading, then each repeated
        /// value once, joined with ", ".
        /// </summary>
        public string TestSprzedaz()
        {
            // Sheet index 3 named "Sprzedaż" is the same sheet saveSprzedaz fills, so when this
            // runs after Write it sees the rows written there.
            ExcelWorksheet excelWorkSheet = getWorkSheet(excelWorkBook, 3, "Sprzedaż");
            excelWorkSheet.Protection.IsProtected = false;
            // Values start at row 6, so the scan runs only when getLastRowId reports a row beyond
            // 4. Otherwise data stays empty and the method returns null.
            int lastRow = getLastRowId(excelWorkSheet);

            List<string> data = new List<string>();
            if (lastRow > 4)
            {
                // Reads column F from row 6 to the last row as a two-dimensional array with one
                // column, so each row's value is range[i, 0]. Empty cells give null rather than
                // being skipped, and GroupBy treats null as a key like any other.
                var range = excelWorkSheet.GetRange($"F6:F{lastRow}") as object[,];
                for (int i = 0; i < range.GetLength(0); i++)
                {
                    data.Add(range[i, 0]?.ToString());
                }
            }

            // Keeps each value that occurs more than once, once, in the order of its first
            // occurrence. Example: F values A, B, A, C, B, A give the groups A (3), B (2) and C
            // (1), so msg is [A, B].
            var msg = (data.GroupBy(x => x).Where(g => g.Count() > 1).Select(y => y.Key)).ToList();
            // The sheet is handed to CloseWorkSheet on both the null path and the message path.
            CloseWorkSheet(excelWorkSheet);
            if (msg.Count == 0)
                return null;
            // Continuing the example, Aggregate joins [A, B] into "A, B", giving heading + " \n" +
            // "A, B" + "\n". With a single repeated value, Aggregate returns that value unchanged.
            return LanguageHelper.getName("walidacja_vat_duplikat_sprzedaz") + " \n" + msg.Aggregate((i, j) => i + ", " + j) + "\n";
        }


        /// <summary>
        /// Reports purchase rows on sheet 4 "Zakup", from row 6, whose pair of column F and column
        /// D values repeats. Returns null when no pair repeats; otherwise returns a localized
        /// heading followed by each repeated pair once, joined with ", ".
        /// </summary>
        public string TestZakup()
        {
            ExcelWorksheet excelWorkSheet = getWorkSheet(excelWorkBook, 4, "Zakup");
            excelWorkSheet.Protection.IsProtected = false;
            int lastRow = getLastRowId(excelWorkSheet);

            List<string> data = new List<string>();
            if (lastRow > 4)
            {   
                // D6:F{lastRow} has three columns, so index 0 is column D and index 2 is column F.
                // Column E is read but takes no part in the key.
                object[,] range = excelWorkSheet.GetRangeAsArray($"D6:F{lastRow}");
                for (int i = 0; i < range.GetLength(0); i++)
                {             
                    // The key puts column F first, then a localized separator, then column D, so
                    // two rows count as repeated only when both columns match. Example: F "FV/1"
                    // with D "111" and F "FV/1" with D "222" give different keys, while two rows
                    // with F "FV/1" and D "111" share a key and are reported.
                    data.Add(range[i, 2]?.ToString()+ LanguageHelper.getName("walidacja_vat_duplikat_zakup_2") + range[i, 0]?.ToString() );
                }
            }

            // Same grouping as in TestSprzedaz: each key seen more than once is kept once, in
            // first-seen order.
            var msg = (data.GroupBy(x => x).Where(g => g.Count() > 1).Select(y => y.Key)).ToList();
            CloseWorkSheet(excelWorkSheet);
            if (msg.Count == 0)
                return null;
            return LanguageHelper.getName("walidacja_vat_duplikat_zakup") + " \n" + msg.Aggregate((i, j) => i + ", " + j) + "\n";
        }

        /// <summary>
        /// Concatenates the two reports, sales first. In C# string concatenation a null report adds
        /// nothing, so when neither sheet has repeats the result is an empty string, not null. When
        /// only purchases repeat, the result is the purchase report alone.
        /// </summary>
        public override string TestData()
        {
            return TestSprzedaz() + TestZakup();
        }

        /// <summary>
        /// Casts the generic model to V7MModel, so any other Model type throws InvalidCastException
        /// before anything is written. An exception in any step propagates and leaves the later
        /// sheets unwritten. The return value is true whenever no exception occurs.
        /// </summary>
        public override bool Write(JPK.Models.Model model)
        {
            this.model = (V7MModel)model;
            var def = true;
            try
            {
                this.saveNaglowek();
                this.saveDeklaracja();
                this.saveWalidacja();
                this.saveSprzedaz();
                this.saveZakup();
            }
            catch
            {
                throw;
            }

            return def;
        }

        /// <summary>
        /// Writes the header and subject data only when DataWytworzeniaJPK is set. When it is null
        /// the whole sheet, Podmiot fields included, keeps its template content. Column B (2) holds
        /// the JPK form code and period fields; column E (5) holds the declaration form code and
        /// the Podmiot fields.
        /// </summary>
        private void saveNaglowek()
        {
            if (this.model.Naglowek.DataWytworzeniaJPK != null)
            {
                var sheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                sheet.Protection.IsProtected = false;
                AddDemoMessage(sheet);
                sheet.Cells[4, 2].Value = this.model.Naglowek.DataWytworzeniaJPK;
                sheet.Cells[5, 2].Value = this.model.Naglowek.KodFormularza.Value;
                sheet.Cells[6, 2].Value = this.model.Naglowek.KodFormularza.KodSystemowy;
                sheet.Cells[7, 2].Value = this.model.Naglowek.KodFormularza.WersjaSchemy;

                // Rows 9, 11 and 14 of column B are not written, so those template cells keep
                // their content. The row numbers here must match the template layout.
                sheet.Cells[8, 2].Value = this.model.Naglowek.WariantFormularza;
                sheet.Cells[10, 2].Value = this.model.Naglowek.CelZlozenia;
                sheet.Cells[12, 2].Value = this.model.Naglowek.Rok;
                sheet.Cells[13, 2].Value = this.model.Naglowek.Miesiac;

                sheet.Cells[15, 2].Value = this.model.Naglowek.NazwaSystemu;
                sheet.Cells[16, 2].Value = this.model.Naglowek.KodUrzedu;

                sheet.Cells[4, 5].Value = this.model.Naglowek.KodFormularzaDekl.Value;
                sheet.Cells[5, 5].Value = this.model.Naglowek.KodFormularzaDekl.KodSystemowy;
                sheet.Cells[6, 5].Value = this.model.Naglowek.KodFormularzaDekl.KodPodatku;
                sheet.Cells[7, 5].Value = this.model.Naglowek.KodFormularzaDekl.RodzajZobowiazania;
                sheet.Cells[8, 5].Value = this.model.Naglowek.KodFormularzaDekl.WersjaSchemy;

                sheet.Cells[9, 5].Value = this.model.Naglowek.WariantFormularzaDekl;
                // From row 11 of column E the Podmiot fields follow, skipping rows 12, 14 and 18.
                // Any change to the template's rows must be mirrored in these indexes.
                sheet.Cells[11, 5].Value = this.model.Podmiot.Rola;
                sheet.Cells[13, 5].Value = this.model.Podmiot.PelnaNazwa;
                sheet.Cells[15, 5].Value = this.model.Podmiot.ImiePierwsze;
                sheet.Cells[16, 5].Value = this.model.Podmiot.Nazwisko;
                sheet.Cells[17, 5].Value = this.model.Podmiot.DataUrodzenia;
                sheet.Cells[19, 5].Value = this.model.Podmiot.NIP;
                sheet.Cells[20, 5].Value = this.model.Podmiot.Email;
                sheet.Cells[21, 5].Value = this.model.Podmiot.Telefon;
                CloseWorkSheet(sheet);
            }
        }

        #region Walidacja

        /// <summary>
        /// Writes each section's Error text to column B: header in row 2, Podmiot in row 3,
        /// declaration in row 4, sales control in row 6 and purchase control in row 8. Rows 5 and 7
        /// are not written but fall inside B2:B8, which is then passed to RangeWrape.
        /// </summary>
        private void saveWalidacja()
        {
            var sheet = getWorkSheet(excelWorkBook, 5, "Walidacja");
            // When the template lacks this sheet, a localized message box is shown and the method
            // returns without writing any errors. Write then continues with the sales step.
            if (sheet == null)
            {
                System.Windows.MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            
            sheet.Protection.IsProtected = false;
            this.SetCellIFNotNull(sheet, 2, 2,this.model.Naglowek.Error);
            this.SetCellIFNotNull(sheet, 3, 2,this.model.Podmiot.Error);
            this.SetCellIFNotNull(sheet, 4, 2,this.model.Deklaracja.Error);
            this.SetCellIFNotNull(sheet, 6, 2,this.model.SprzedazCtrl.Error);
            this.SetCellIFNotNull(sheet, 8, 2,this.model.ZakupCtrl.Error);
            sheet.RangeWrape("B2:B8");

            CloseWorkSheet(sheet);
        }

        #endregion

        #region Deklaracja

        /// <summary>
        /// The array is built before the sheet is fetched. Its 55 rows by 2 columns match C3:D57
        /// exactly: rows 3 to 57 are 55 rows, and C and D are 2 columns. Entry tab[r, c] lands in
        /// sheet row r + 3, in column C for c = 0 and column D for c = 1. For example, tab[20, 1]
        /// (P_38) lands in D23.
        /// </summary>
        private void saveDeklaracja()
        {
            var tab = this.getDeklaracja();
            var sheet = getWorkSheet(excelWorkBook, 2, "Deklaracja");
            sheet.Protection.SetPassword(AppConfig.Password);
            sheet.Protection.IsProtected = false;
            sheet.SetRangeValue("C3:D57", tab);
            CloseWorkSheet(sheet);
        }

        /// <summary>
        /// Builds the declaration block by converting each P_ field with a converter that takes the
        /// value, the field name and a required flag. Notice is passed by reference to every
        /// conversion. Entries never assigned stay null: the whole of rows 21, 22, 41 and 52, and
        /// column C of most rows from 15 on.
        /// </summary>
        private object[,] getDeklaracja()
        {
            var tab = new Object[55, 2];
            string Notice = "";
            tab[0, 0] = TKwotaC.ToString(this.model.Deklaracja.P_10, "P_10", false, ref Notice);
            tab[1, 0] = TKwotaC.ToString(this.model.Deklaracja.P_11, "P_11", isRequired(this.model.Deklaracja.P_11, this.model.Deklaracja.P_12), ref Notice);
            tab[2, 0] = TKwotaC.ToString(this.model.Deklaracja.P_12, "P_12", false, ref Notice);
            tab[3, 0] = TKwotaC.ToString(this.model.Deklaracja.P_13, "P_13", isRequired(this.model.Deklaracja.P_13, this.model.Deklaracja.P_14), ref Notice);
            tab[4, 0] = TKwotaC.ToString(this.model.Deklaracja.P_14, "P_14", false, ref Notice);
            // From P_15 to P_32 each row holds a pair in columns C and D. Both conversions in a
            // pair take their required flag from the same two fields, so the pair is flagged as a
            // whole.
            tab[5, 0] = TKwotaC.ToString(this.model.Deklaracja.P_15, "P_15", isRequired(this.model.Deklaracja.P_15, this.model.Deklaracja.P_16), ref Notice);
            tab[5, 1] = TKwotaC.ToString(this.model.Deklaracja.P_16, "P_16", isRequired(this.model.Deklaracja.P_15, this.model.Deklaracja.P_16), ref Notice);
            tab[6, 0] = TKwotaC.ToString(this.model.Deklaracja.P_17, "P_17", isRequired(this.model.Deklaracja.P_17, this.model.Deklaracja.P_18), ref Notice);
            tab[6, 1] = TKwotaC.ToString(this.model.Deklaracja.P_18, "P_18", isRequired(this.model.Deklaracja.P_17, this.model.Deklaracja.P_18), ref Notice);
            tab[7, 0] = TKwotaC.ToString(this.model.Deklaracja.P_19, "P_19", isRequired(this.model.Deklaracja.P_19, this.model.Deklaracja.P_20), ref Notice);
            tab[7, 1] = TKwotaC.ToString(this.model.Deklaracja.P_20, "P_20", isRequired(this.model.Deklaracja.P_19, this.model.Deklaracja.P_20), ref Notice);
            tab[8, 0] = TKwotaC.ToString(this.model.Deklaracja.P_21, "P_21", false, ref Notice);
            tab[9, 0] = TKwotaC.ToString(this.model.Deklaracja.P_22, "P_22", false, ref Notice);
            tab[10, 0] = TKwotaC.ToString(this.model.Deklaracja.P_23, "P_23", isRequired(this.model.Deklaracja.P_23, this.model.Deklaracja.P_24), ref Notice);
            tab[10, 1] = TKwotaC.ToString(this.model.Deklaracja.P_24, "P_24", isRequired(this.model.Deklaracja.P_23, this.model.Deklaracja.P_24), ref Notice);
            tab[11, 0] = TKwotaC.ToString(this.model.Deklaracja.P_25, "P_25", isRequired(this.model.Deklaracja.P_25, this.model.Deklaracja.P_26), ref Notice);
            tab[11, 1] = TKwotaC.ToString(this.model.Deklaracja.P_26, "P_26", isRequired(this.model.Deklaracja.P_25, this.model.Deklaracja.P_26), ref Notice);
            tab[12, 0] = TKwotaC.ToString(this.model.Deklaracja.P_27, "P_27", isRequired(this.model.Deklaracja.P_27, this.model.Deklaracja.P_28), ref Notice);
            tab[12, 1] = TKwotaC.ToString(this.model.Deklaracja.P_28, "P_28", isRequired(this.model.Deklaracja.P_27, this.model.Deklaracja.P_28), ref Notice);
            tab[13, 0] = TKwotaC.ToString(this.model.Deklaracja.P_29, "P_29", isRequired(this.model.Deklaracja.P_29, this.model.Deklaracja.P_30), ref Notice);
            tab[13, 1] = TKwotaC.ToString(this.model.Deklaracja.P_30, "P_30", isRequired(this.model.Deklaracja.P_29, this.model.Deklaracja.P_30), ref Notice);
            tab[14, 0] = TKwotaC.ToString(this.model.Deklaracja.P_31, "P_31", isRequired(this.model.Deklaracja.P_31, this.model.Deklaracja.P_32), ref Notice);
            tab[14, 1] = TKwotaC.ToString(this.model.Deklaracja.P_32, "P_32", isRequired(this.model.Deklaracja.P_31, this.model.Deklaracja.P_32), ref Notice);

            // From row 15 most values go to column D only. P_33 to P_36 use TKwotaCNieujemna and
            // are passed false as the required flag.
            tab[15, 1] = TKwotaCNieujemna.ToString(this.model.Deklaracja.P_33, "P_33", false, ref Notice);
            tab[16, 1] = TKwotaCNieujemna.ToString(this.model.Deklaracja.P_34, "P_34", false, ref Notice);
            tab[17, 1] = TKwotaCNieujemna.ToString(this.model.Deklaracja.P_35, "P_35", false, ref Notice);
            tab[18, 1] = TKwotaCNieujemna.ToString(this.model.Deklaracja.P_36, "P_36", false, ref Notice);
            tab[19, 0] = TKwotaC.ToString(this.model.Deklaracja.P_37, "P_37", false, ref Notice);
            // P_38, and further down P_51 and P_69, are the only declaration fields passed a
            // constant true required flag.
            tab[20, 1] = TKwotaC.ToString(this.model.Deklaracja.P_38, "P_38", true, ref Notice);
            tab[23, 1] = TKwotaCNieujemna.ToString(this.model.Deklaracja.P_39, "P_39", false, ref Notice);

            tab[24, 0] = TKwotaC.ToString(this.model.Deklaracja.P_40, "P_40", isRequired(this.model.Deklaracja.P_40, this.model.Deklaracja.P_41), ref Notice);
            tab[24, 1] = TKwotaC.ToString(this.model.Deklaracja.P_41, "P_41", isRequired(this.model.Deklaracja.P_40, this.model.Deklaracja.P_41), ref Notice);
            tab[25, 0] = TKwotaC.ToString(this.model.Deklaracja.P_42, "P_42", isRequired(this.model.Deklaracja.P_42, this.model.Deklaracja.P_42), ref Notice);
            tab[25, 1] = TKwotaC.ToString(this.model.Deklaracja.P_43, "P_43", isRequired(this.model.Deklaracja.P_42, this.model.Deklaracja.P_42), ref Notice);
            tab[26, 1] = TKwotaC.ToString(this.model.Deklaracja.P_44, "P_44", false, ref Notice);
            tab[27, 1] = TKwotaC.ToString(this.model.Deklaracja.P_45, "P_45", false, ref Notice);
            tab[28, 1] = TKwotaC.ToString(this.model.Deklaracja.P_46, "P_46", false, ref Notice);
            tab[29, 1] = TKwotaCNieujemna.ToString(this.model.Deklaracja.P_47, "P_47", false, ref Notice);
            tab[30, 1] = TKwotaC.ToString(this.model.Deklaracja.P_48, "P_48", false, ref Notice);
            tab[31, 1] = TKwotaCNieujemna.ToString(this.model.Deklaracja.P_49, "P_49", false, ref Notice);
            tab[32, 1] = TKwotaCNieujemna.ToString(this.model.Deklaracja.P_50, "P_50", false, ref Notice);
            tab[33, 1] = TKwotaCNieujemna.ToString(this.model.Deklaracja.P_51, "P_51", true, ref Notice);
            tab[34, 1] = TKwotaCNieujemna.ToString(this.model.Deklaracja.P_52, "P_52", false, ref Notice);
            tab[35, 1] = TKwotaCNieujemna.ToString(this.model.Deklaracja.P_53, "P_53", false, ref Notice);

            // P_54's required flag depends on P_55 to P_58 rather than on P_54 itself. P_54 lands
            // in D39, and those four fields land in the rows just below it, D40 to D43.
            tab[36, 1] = TKwotaCNieujemna.ToString(this.model.Deklaracja.P_54, "P_54", isRequired(this.model.Deklaracja.P_55,this.model.Deklaracja.P_56,this.model.Deklaracja.P_57,this.model.Deklaracja.P_58), ref Notice);
            tab[37, 1] = TWybor1.ToString(this.model.Deklaracja.P_55 , "P_55", false, ref Notice);
            tab[38, 1] = TWybor1.ToString(this.model.Deklaracja.P_56, "P_56", false, ref Notice);
            tab[39, 1] = TWybor1.ToString(this.model.Deklaracja.P_57, "P_57", false, ref Notice);
            tab[40, 1] = TWybor1.ToString(this.model.Deklaracja.P_58, "P_58", false, ref Notice);
            // P_59, P_60 and P_61 form a group of three: each takes its required flag from all
            // three values. They land in D45 to D47, after sheet row 44, which stays null.
            tab[42, 1] = TWybor1.ToString(this.model.Deklaracja.P_59 , "P_59", isRequired(this.model.Deklaracja.P_59,this.model.Deklaracja.P_60, this.model.Deklaracja.P_61), ref Notice);
            tab[43, 1] = TKwotaCNieujemna.ToString(this.model.Deklaracja.P_60, "P_60", isRequired(this.model.Deklaracja.P_59, this.model.Deklaracja.P_60, this.model.Deklaracja.P_61), ref Notice);
            tab[44, 1] = TZnakowy.ToString(this.model.Deklaracja.P_61, "P_61", isRequired(this.model.Deklaracja.P_59, this.model.Deklaracja.P_60, this.model.Deklaracja.P_61), ref Notice);
            tab[45, 1] = TKwotaCNieujemna.ToString(this.model.Deklaracja.P_62, "P_62", false, ref Notice);

            tab[46, 1] = TWybor1.ToString(this.model.Deklaracja.P_63, "P_63", false, ref Notice);
            tab[47, 1] = TWybor1.ToString(this.model.Deklaracja.P_64, "P_64", false, ref Notice);
            tab[48, 1] = TWybor1.ToString(this.model.Deklaracja.P_65, "P_65", false, ref Notice);
            tab[49, 1] = TWybor1.ToString(this.model.Deklaracja.P_66, "P_66", false, ref Notice);
            tab[50, 1] = TWybor1.ToString(this.model.Deklaracja.P_67 , "P_67", false, ref Notice);
            tab[51, 0] = TKwotaC.ToString(this.model.Deklaracja.P_68, "P_68", false, ref Notice);
            tab[51, 1] = TKwotaC.ToString(this.model.Deklaracja.P_69, "P_69", true, ref Notice);
            // P_ORDZU goes to column C of row 56, and Pouczenia to column D of row 57, the last
            // row of the block.
            tab[53, 0] = TZnakowy.ToString(this.model.Deklaracja.P_ORDZU, "P_ORDZU", false, ref Notice);
            tab[54, 1] = TZnakowy.ToString(this.model.Deklaracja.Pouczenia, "Pouczenia", false, ref Notice);
            return tab;
        }

        #endregion

        #region Sprzedaż
        
        /// <summary>
        /// Appends the sales rows below the sheet's last used row, then writes the control count
        /// and tax total to row 2, columns A and B. The block is written only when the model has
        /// rows, but the control cells are set in either case.
        /// </summary>
        private void saveSprzedaz()
        {
            var Tab = this.getSprzedaz();
            var sheet = getWorkSheet(excelWorkBook, 3, "Sprzedaż");
            sheet.Protection.SetPassword(AppConfig.Password);
            sheet.Protection.IsProtected = false;

            if (this.model.Sprzedaz.Count > 0)
            {
                // Example: with getLastRowId returning 5 and 3 sales rows, start is 6 and the
                // block covers rows 6 to 8. The same rows of column A, which holds the per-row
                // messages, go to RangeWrape.
                int start = getLastRowId(sheet) + 1;
                sheet.SetRangeValue("A" + start + ":BM" + (this.model.Sprzedaz.Count + start - 1), Tab);
                sheet.RangeWrape("A" + start + ":A" + (this.model.Sprzedaz.Count + start - 1));
            }
            this.SetCellIFNotNull(sheet, 2, 1,this.model.SprzedazCtrl.LiczbaWierszySprzedazy);
            this.SetCellIFNotNull(sheet, 2, 2,this.model.SprzedazCtrl.PodatekNalezny);
            CloseWorkSheet(sheet);
        }

        private object[,] getSprzedaz()
        {
            var tab = new Object[this.model.Sprzedaz.Count, 64];
            for (int i = 0; i < this.model.Sprzedaz.Count; i++)
            {
                string notice = "";
                // Lp, contractor number and name, document number and issue date are passed as
                // required. The other text and date fields here are not.
                tab[i, 1] = JpkString.ToString(this.model.Sprzedaz[i].LpSprzedazy, "Lp Sprzedazy", true, ref notice);
                tab[i, 2] = JpkString.ToString(this.model.Sprzedaz[i].KodKrajuNadaniaTin, "Kod Kraju Nadania TIN", false, ref notice);
                tab[i, 3] = JpkString.ToString(this.model.Sprzedaz[i].NrKontrahenta, "Nr Kontrahenta", true, ref notice);
                tab[i, 4] = JpkString.ToString(this.model.Sprzedaz[i].NazwaKontrahenta, "Nazwa Kontrahenta", true, ref notice);
                tab[i, 5] = JpkString.ToString(this.model.Sprzedaz[i].DowodSprzedazy, "Dowod Sprzedazy", true, ref notice);
                tab[i, 6] = JpkDate.ToString(this.model.Sprzedaz[i].DataWystawienia, "Data Wystawienia", true, ref notice);
                tab[i, 7] = JpkDate.ToString(this.model.Sprzedaz[i].DataSprzedazy, "Data Sprzedazy", false, ref notice);
                tab[i, 8] = JpkString.ToString(this.model.Sprzedaz[i].TypDokumentu, "Typ dokumentu", false, ref notice);

                tab[i, 9] = JpkKwota.ToDouble(this.model.Sprzedaz[i].GTU_01, "GTU_01", false, ref notice);
                tab[i, 10] = JpkKwota.ToDouble(this.model.Sprzedaz[i].GTU_02, "GTU_02", false, ref notice);
                tab[i, 11] = JpkKwota.ToDouble(this.model.Sprzedaz[i].GTU_03, "GTU_03", false, ref notice);
                tab[i, 12] = JpkKwota.ToDouble(this.model.Sprzedaz[i].GTU_04, "GTU_04", false, ref notice);
                tab[i, 13] = JpkKwota.ToDouble(this.model.Sprzedaz[i].GTU_05, "GTU_05", false, ref notice);
                tab[i, 14] = JpkKwota.ToDouble(this.model.Sprzedaz[i].GTU_06, "GTU_06", false, ref notice);
                tab[i, 15] = JpkKwota.ToDouble(this.model.Sprzedaz[i].GTU_07, "GTU_07", false, ref notice);
                tab[i, 16] = JpkKwota.ToDouble(this.model.Sprzedaz[i].GTU_08, "GTU_08", false, ref notice);
                tab[i, 17] = JpkKwota.ToDouble(this.model.Sprzedaz[i].GTU_09, "GTU_09", false, ref notice);
                tab[i, 18] = JpkKwota.ToDouble(this.model.Sprzedaz[i].GTU_10, "GTU_10", false, ref notice);
                tab[i, 19] = JpkKwota.ToDouble(this.model.Sprzedaz[i].GTU_11, "GTU_11", false, ref notice);
                tab[i, 20] = JpkKwota.ToDouble(this.model.Sprzedaz[i].GTU_12, "GTU_12", false, ref notice);
                tab[i, 21] = JpkKwota.ToDouble(this.model.Sprzedaz[i].GTU_13, "GTU_13", false, ref notice);

                tab[i, 22] = JpkKwota.ToDouble(this.model.Sprzedaz[i].SW, "SW", false, ref notice);
                tab[i, 23] = JpkKwota.ToDouble(this.model.Sprzedaz[i].EE, "EE", false, ref notice);
                tab[i, 24] = JpkKwota.ToDouble(this.model.Sprzedaz[i].TP, "TP", false, ref notice);
                tab[i, 25] = JpkKwota.ToDouble(this.model.Sprzedaz[i].TT_WNT, "TT_WNT", false, ref notice);
                tab[i, 26] = JpkKwota.ToDouble(this.model.Sprzedaz[i].TT_D, "TT_D", false, ref notice);
                tab[i, 27] = JpkKwota.ToDouble(this.model.Sprzedaz[i].MR_T, "MR_T", false, ref notice);
                tab[i, 28] = JpkKwota.ToDouble(this.model.Sprzedaz[i].MR_UZ, "MR_UZ", false, ref notice);
                tab[i, 29] = JpkKwota.ToDouble(this.model.Sprzedaz[i].I_42, "I_42", false, ref notice);
                tab[i, 30] = JpkKwota.ToDouble(this.model.Sprzedaz[i].I_63, "I_63", false, ref notice);
                tab[i, 31] = JpkKwota.ToDouble(this.model.Sprzedaz[i].B_SPV, "B_SPV", false, ref notice);
                tab[i, 32] = JpkKwota.ToDouble(this.model.Sprzedaz[i].B_SPV_Dostawa, "B_SPV Dostawa", false, ref notice);
                tab[i, 33] = JpkKwota.ToDouble(this.model.Sprzedaz[i].B_MPV_Prowizja, "B_MPV Prowizja", false, ref notice);
                tab[i, 34] = JpkKwota.ToDouble(this.model.Sprzedaz[i].MPP, "MPP", false, ref notice);
                tab[i, 35] = JpkKwota.ToDouble(this.model.Sprzedaz[i].KorektaPodstawyOpodatkowania, "KorektaPodstawyOpodatkowania", false, ref notice);
                tab[i, 36] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_10, "K_10", false, ref notice);
                tab[i, 37] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_11, "K_11", false, ref notice);
                tab[i, 38] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_12, "K_12", false, ref notice);
                tab[i, 39] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_13, "K_13", false, ref notice);
                tab[i, 40] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_14, "K_14", false, ref notice);
                // K_15/K_16, K_17/K_18 and K_23 to K_32 are checked in pairs, each member taking
                // its required flag from the pair's two values. K_21, K_22 and K_33 to K_36 are
                // passed false.
                tab[i, 41] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_15, "K_15", isRequired(this.model.Sprzedaz[i].K_15, this.model.Sprzedaz[i].K_16), ref notice);
                tab[i, 42] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_16, "K_16", isRequired(this.model.Sprzedaz[i].K_15, this.model.Sprzedaz[i].K_16), ref notice);
                tab[i, 43] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_17, "K_17", isRequired(this.model.Sprzedaz[i].K_17, this.model.Sprzedaz[i].K_18), ref notice);
                tab[i, 44] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_18, "K_18", isRequired(this.model.Sprzedaz[i].K_17, this.model.Sprzedaz[i].K_18), ref notice);
                tab[i, 45] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_19, "K_19", isRequired(this.model.Sprzedaz[i].K_19, this.model.Sprzedaz[i].K_19), ref notice);
                tab[i, 46] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_20, "K_20", isRequired(this.model.Sprzedaz[i].K_19, this.model.Sprzedaz[i].K_19), ref notice);
                tab[i, 47] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_21, "K_21", false, ref notice);
                tab[i, 48] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_22, "K_22", false, ref notice);
                tab[i, 49] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_23, "K_23", isRequired(this.model.Sprzedaz[i].K_23, this.model.Sprzedaz[i].K_24), ref notice);
                tab[i, 50] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_24, "K_24", isRequired(this.model.Sprzedaz[i].K_23, this.model.Sprzedaz[i].K_24), ref notice);
                tab[i, 51] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_25, "K_25", isRequired(this.model.Sprzedaz[i].K_25, this.model.Sprzedaz[i].K_26), ref notice);
                tab[i, 52] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_26, "K_26", isRequired(this.model.Sprzedaz[i].K_25, this.model.Sprzedaz[i].K_26), ref notice);
                tab[i, 53] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_27, "K_27", isRequired(this.model.Sprzedaz[i].K_27, this.model.Sprzedaz[i].K_28), ref notice);
                tab[i, 54] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_28, "K_28", isRequired(this.model.Sprzedaz[i].K_27, this.model.Sprzedaz[i].K_28), ref notice);
                tab[i, 55] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_29, "K_29", isRequired(this.model.Sprzedaz[i].K_29, this.model.Sprzedaz[i].K_30), ref notice);
                tab[i, 56] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_30, "K_30", isRequired(this.model.Sprzedaz[i].K_29, this.model.Sprzedaz[i].K_30), ref notice);
                tab[i, 57] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_31, "K_31", isRequired(this.model.Sprzedaz[i].K_31, this.model.Sprzedaz[i].K_32), ref notice);
                tab[i, 58] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_32, "K_32", isRequired(this.model.Sprzedaz[i].K_31, this.model.Sprzedaz[i].K_32), ref notice);
                tab[i, 59] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_33, "K_33", false, ref notice);
                tab[i, 60] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_34, "K_34", false, ref notice);
                tab[i, 61] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_35, "K_35", false, ref notice);
                tab[i, 62] = JpkKwota.ToDouble(this.model.Sprzedaz[i].K_36, "K_36", false, ref notice);
                tab[i, 63] = JpkKwota.ToDouble(this.model.Sprzedaz[i].SprzedazVAT_Marza, "SprzedazVAT Marza", false, ref notice);

                // Column 0 is filled only when the row has a conversion notice or a model error;
                // otherwise it stays null. Example: notice "X" with Error "Y" gives "X\nY", an
                // empty notice with Error "Y" gives "Y", and notice "X" with a null Error gives
                // "X\n".
                if (!String.IsNullOrEmpty(notice) || !String.IsNullOrEmpty(this.model.Sprzedaz[i].Error))
                {
                    tab[i, 0] = notice + (notice == "" ? "" : "\n") + this.model.Sprzedaz[i].Error;
                }
            }
            return tab;
        }

        #endregion

        #region Zakup

        /// <summary>
        /// Follows the same flow as saveSprzedaz for the purchase sheet. Rows are appended below
        /// the last used row across columns A to T, which are 20 columns and match the array width.
        /// The purchase control count and tax total then go to row 2, columns A and B.
        /// </summary>
        private void saveZakup()
        {
            var Tab = this.getZakup();
            var sheet = getWorkSheet(excelWorkBook, 4, "Zakup");
            sheet.Protection.IsProtected = false;
            if (this.model.Zakup.Count > 0)
            {
                // Example: with getLastRowId returning 5 and 2 purchases, start is 6 and the block
                // is A6:T7.
                int start = getLastRowId(sheet) + 1;
                sheet.SetRangeValue("A" + start + ":T" + (this.model.Zakup.Count + start - 1), Tab);
                sheet.RangeWrape("A" + start + ":A" + (this.model.Zakup.Count + start - 1));
            }
            this.SetCellIFNotNull(sheet, 2, 1,this.model.ZakupCtrl.LiczbaWierszyZakupow);
            this.SetCellIFNotNull(sheet, 2, 2,this.model.ZakupCtrl.PodatekNaliczony);
            CloseWorkSheet(sheet);
        }

        private object[,] getZakup()
        {
            var Tab = new Object[this.model.Zakup.Count, 20];
            for (int i = 0; i < this.model.Zakup.Count; i++)
            {
                string notice = "";
                // Lp, supplier number and name, document number and purchase date are passed as
                // required; the receipt date and document type are not.
                Tab[i, 1] = JpkString.ToString(this.model.Zakup[i].LpZakupu, "Lp Zakupu", true, ref notice);
                Tab[i, 2] = JpkString.ToString(this.model.Zakup[i].KodKrajuNadaniaTIN, "Kod Kraju Nadania TIN", false, ref notice);
                Tab[i, 3] = JpkString.ToString(this.model.Zakup[i].NrDostawcy, "Nr Dostawcy", true, ref notice);
                Tab[i, 4] = JpkString.ToString(this.model.Zakup[i].NazwaDostawcy, "Nazwa Dostawcy", true, ref notice);
                Tab[i, 5] = JpkString.ToString(this.model.Zakup[i].DowodZakupu, "Dowod Zakupu", true, ref notice);
                Tab[i, 6] = JpkDate.ToString(this.model.Zakup[i].DataZakupu, "Data Zakupu", true, ref notice);
                Tab[i, 7] = JpkDate.ToString(this.model.Zakup[i].DataWplywu, "Data Wplywu", false, ref notice);
                Tab[i, 8] = JpkString.ToString(this.model.Zakup[i].DokumentZakupu, "Dokument Zakupu", false, ref notice);
                Tab[i, 9] = TWybor1.ToString(this.model.Zakup[i].MPP, "MPP", false, ref notice);
                Tab[i, 10] = TWybor1.ToString(this.model.Zakup[i].IMP, "IMP", false, ref notice);
                // K_40/K_41 and K_42/K_43 are checked as pairs sharing a required flag. K_44 to
                // K_47 and ZakupVATMarza are passed false.
                Tab[i, 11] = JpkKwota.ToDouble(this.model.Zakup[i].K_40, "K_40", isRequired(this.model.Zakup[i].K_40, this.model.Zakup[i].K_41), ref notice);
                Tab[i, 12] = JpkKwota.ToDouble(this.model.Zakup[i].K_41, "K_41", isRequired(this.model.Zakup[i].K_40, this.model.Zakup[i].K_41), ref notice);
                Tab[i, 13] = JpkKwota.ToDouble(this.model.Zakup[i].K_42, "K_42", isRequired(this.model.Zakup[i].K_42, this.model.Zakup[i].K_43), ref notice);
                Tab[i, 14] = JpkKwota.ToDouble(this.model.Zakup[i].K_43, "K_43", isRequired(this.model.Zakup[i].K_42, this.model.Zakup[i].K_43), ref notice);
                Tab[i, 15] = JpkKwota.ToDouble(this.model.Zakup[i].K_44, "K_44", false, ref notice);
                Tab[i, 16] = JpkKwota.ToDouble(this.model.Zakup[i].K_45, "K_45", false, ref notice);
                Tab[i, 17] = JpkKwota.ToDouble(this.model.Zakup[i].K_46, "K_46", false, ref notice);
                Tab[i, 18] = JpkKwota.ToDouble(this.model.Zakup[i].K_47, "K_47", false, ref notice);
                Tab[i, 19] = JpkKwota.ToDouble(this.model.Zakup[i].ZakupVATMarza, "Zakup VAT Marza", false, ref notice);

                // Uses the same message rule as the sales rows: column A stays null unless there
                // is a notice or an error. When the notice is not empty, notice and error are
                // joined by a newline.
                if (!String.IsNullOrEmpty(notice) || !String.IsNullOrEmpty(this.model.Zakup[i].Error))
                {
                    Tab[i, 0] = notice + (notice == "" ? "" : "\n") + this.model.Zakup[i].Error;
                }
            }
            return Tab;
        }

        #endregion
    }
}
