/*
 * Fills a JPK_V7K Excel template from a V7K model and checks the filled sales and purchase sheets
 * for repeated document keys. The constructor opens the template once, and every later step works
 * on that one workbook held in inherited fields. Write stores the model in a field and calls the
 * five save methods in a fixed order; each fetches one sheet by index and name, switches its
 * protection off, writes single cells or a block built by a matching get method, and closes the
 * sheet. getSprzedaz and getZakup put each row's conversion messages and model error into array
 * column 0. TestData reads the sales and purchase sheets back and reports keys that occur more
 * than once.
 */
using JPK.Helpers;
using JPK.Models.V7K;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace JPK.Excel.Writers
{
    /// <summary>
    /// Writer for the V7K variant; the workbook, package and target path are fields that this class
    /// does not declare, so they come from the base class and are set in the constructor.
    /// </summary>
    public class V7KWriter : JPK.Excel.Writers.Writer
    {
        /// <summary>
        /// Model being written; it is null until Write assigns it, and every save and get method
        /// reads it, so those private methods can only run through Write.
        /// </summary>
        JPK.Models.V7K.V7KModel model;

        /// <summary>
        /// opens the jpk_v7k excel template into which the data is written
        /// </summary>
        /// <param name="xlsxPath">
        /// the path of the target excel file
        /// </param>
        public V7KWriter(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
            // The template path is looked up in JpkProp.Values under JpkType.V7K, so the writer
            // starts from the V7K template and not from the file at xlsxPath.
            this.excelPackage = Helper.OpenTemplate(JpkProp.Values[JpkType.V7K].ExcelTempPath);
            // Cached so every sheet lookup below goes through the same workbook object.
            this.excelWorkBook = this.excelPackage.Workbook;

        }

        /// <summary>
        /// Test records in sell
        /// </summary>
        /// <returns></returns>
        public string TestSprzedaz()
        {

            // Sheet 3 is the sales register; only column F from row 6 down is read as the document
            // number, and rows above 6 are template header rows.
            ExcelWorksheet excelWorkSheet_S = getWorkSheet(this.excelWorkBook, 3, "Sprzedaż");
            // Protection is switched off before the sheet is read, and the sheet is closed again
            // once the column has been collected.
            excelWorkSheet_S.Protection.IsProtected = false;
            // When the last row is 4 or less the list stays empty, so no repeats can be reported.
            int last_row_S = getLastRowId(excelWorkSheet_S);
            List<string> data_List_Invoic1 = new List<string>();
            if (last_row_S > 4)//4 - variable but is still the same in the template when moving the table
            {
                // Each row of F6:F{last} gives one entry. For a last row of 9 the range is F6:F9,
                // a 4 by 1 array whose column index 0 is column F. Column F is where saveSprzedaz
                // writes DowodSprzedazy, because array column 5 lands in the sixth sheet column.
                object[,] data_P = excelWorkSheet_S.GetRange("F6:F" + last_row_S) as object[,];
                for (int i = 0; i < data_P.GetLength(0); i++)
                {
                    // ToString turns each key into a string, and the ?. operator gives null for an
                    // empty cell.
                    data_List_Invoic1.Add(data_P[i, 0]?.ToString());
                }
            }
            // GroupBy keeps first-seen order, so each repeated value is listed once in the order
            // it first appears. For F values A, B, A, C, B the result is A, B.
            List<string> Dupliacte_Data_Invoice = data_List_Invoic1.GroupBy(x => x)
                        .Where(g => g.Count() > 1)
                        .Select(y => y.Key).ToList();

            // The sheet is closed before the result is built, so both return paths leave it
            // closed.
            CloseWorkSheet(excelWorkSheet_S);

            // null means no repeats. Otherwise the result is the localized heading, a space and a
            // newline, the values joined by comma and space, and a final newline, for example
            // heading \nA, B\n. Aggregate needs at least one item, which the else branch
            // guarantees.
            if (Dupliacte_Data_Invoice.Count == 0)//not have dupliacte codes in the invoice
                return null;
            else
                return JPK.Helpers.LanguageHelper.getName("walidacja_vat_duplikat_sprzedaz") + " \n" + Dupliacte_Data_Invoice.Aggregate((i, j) => i + ", " + j) + "\n";

        }

        /// <summary>
        /// Test records in Buy
        /// </summary>
        /// <returns></returns>
        public string TestZakup()
        {

            // Sheet 4 is the purchase register. It is read from row 6 down in the same way as the
            // sales sheet.
            ExcelWorksheet excelWorkSheet_Z = getWorkSheet(this.excelWorkBook, 4, "Zakup");
            excelWorkSheet_Z.Protection.IsProtected = false;
            int last_row_Z = getLastRowId(excelWorkSheet_Z);
            List<string> data_List_Buy1 = new List<string>();
            if (last_row_Z > 4)//4 - variable but is still the same in the template when moving the table
            {
                // D6:F{last} gives three columns per row. Index 0 is column D, where saveZakup
                // writes NrDostawcy, and index 2 is column F, where it writes DowodZakupu.
                object[,] data_Z = excelWorkSheet_Z.GetRangeAsArray("D6:F" + last_row_Z);
                for (int i = 0; i < data_Z.GetLength(0); i++)
                {
                    // The key is the column F value, then a localized separator, then the column D
                    // value. A row counts as a repeat only when both parts match, so the same
                    // document number under two different D values is not reported. With separator
                    // S, F = FV/1 and D = 123 give FV/1S123.
                    data_List_Buy1.Add(data_Z[i, 2]?.ToString()+ JPK.Helpers.LanguageHelper.getName("walidacja_vat_duplikat_zakup_2") + data_Z[i, 0]?.ToString());

                }
            }
            // Repeated combined keys come out once each, in first-seen order.
            List<string> Dupliacte_Data_Buy = data_List_Buy1.GroupBy(x => x)
                        .Where(g => g.Count() > 1)
                        .Select(y => y.Key).ToList();

            CloseWorkSheet(excelWorkSheet_Z);

            // The report has the same shape as in TestSprzedaz but uses the purchase heading, and
            // the listed items are the combined keys built above.
            if (Dupliacte_Data_Buy.Count == 0)//not have dupliacte codes in the invoice
                return null;
            else
                return JPK.Helpers.LanguageHelper.getName("walidacja_vat_duplikat_zakup") + " \n" + Dupliacte_Data_Buy.Aggregate((i, j) => i + ", " + j) + "\n";

        }

        /// <summary>
        /// test the data in the excel file
        /// </summary>
        /// <returns></returns>
        public override string TestData()
        {
            // C# treats a null string operand as empty when concatenating. The result is the sales
            // report followed by the purchase report, and an empty string, not null, when neither
            // check finds repeats.
            return TestSprzedaz() + TestZakup();
        }

        /// <summary>
        /// write/save data into the excel file
        /// </summary>
        /// <param name="model">
        /// it will serialize the given model to the jpk_v7k excel file
        /// </param>
        /// <returns>
        /// returns if data is saved or not
        /// </returns>
        public override bool Write(JPK.Models.Model model)
        {
            // isSaved is not changed after this line, so every normal return gives true and
            // failures leave the method as exceptions.
            bool isSaved = true;
            // The cast throws InvalidCastException for any other Model type, before any sheet is
            // touched.
            this.model = (JPK.Models.V7K.V7KModel)model;
            // The catch rethrows with the original stack. A step that fails leaves the sheets of
            // earlier steps already written and the later sheets as they came from the template.
            try
            {
                // Order is header, declaration, validation, sales, purchases, and each step opens
                // and closes its own sheet.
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
            return isSaved;
        }

        /// <summary>
        /// writes header data like:
        /// should write only header data
        /// </summary>
        private void saveNaglowek()
        {
            // Without DataWytworzeniaJPK the whole header sheet is left as it came from the
            // template, including the demo message.
            if (model.Naglowek.DataWytworzeniaJPK != null)
            {

                ExcelWorksheet excelWorkSheet2 = this.getWorkSheet(this.excelWorkBook, 1, "Nagłówek");
                excelWorkSheet2.Protection.IsProtected = false;
                this.AddDemoMessage(excelWorkSheet2);
                // Column 2 is B and column 5 is E. Form code data goes into B4 to B17 and skips
                // B9, B11 and B15. Declaration form code and Podmiot data go into E4 to E21 and
                // skip E10, E12, E14 and E18.
                excelWorkSheet2.Cells[4, 2].Value = model.Naglowek.DataWytworzeniaJPK;
                // KodFormularza, KodFormularzaDekl and Podmiot are dereferenced with no null
                // check, so they must be set whenever DataWytworzeniaJPK is, or a
                // NullReferenceException ends Write.
                excelWorkSheet2.Cells[5, 2].Value = model.Naglowek.KodFormularza.Value;
                excelWorkSheet2.Cells[6, 2].Value = model.Naglowek.KodFormularza.KodSystemowy;
                excelWorkSheet2.Cells[7, 2].Value = model.Naglowek.KodFormularza.WersjaSchemy;
                excelWorkSheet2.Cells[8, 2].Value = model.Naglowek.WariantFormularza;
                excelWorkSheet2.Cells[10, 2].Value = model.Naglowek.CelZlozenia;
                excelWorkSheet2.Cells[12, 2].Value = model.Naglowek.Rok;
                excelWorkSheet2.Cells[13, 2].Value = model.Naglowek.Miesiac;
                excelWorkSheet2.Cells[14, 2].Value = model.Naglowek.Kwartal;
                excelWorkSheet2.Cells[16, 2].Value = model.Naglowek.NazwaSystemu;
                excelWorkSheet2.Cells[17, 2].Value = model.Naglowek.KodUrzedu;
                excelWorkSheet2.Cells[4, 5].Value = model.Naglowek.KodFormularzaDekl.Value;
                excelWorkSheet2.Cells[5, 5].Value = model.Naglowek.KodFormularzaDekl.KodSystemowy;
                excelWorkSheet2.Cells[6, 5].Value = model.Naglowek.KodFormularzaDekl.KodPodatku;
                excelWorkSheet2.Cells[7, 5].Value = model.Naglowek.KodFormularzaDekl.RodzajZobowiazania;
                excelWorkSheet2.Cells[8, 5].Value = model.Naglowek.KodFormularzaDekl.WersjaSchemy;
                excelWorkSheet2.Cells[9, 5].Value = model.Naglowek.WariantFormularzaDekl;
                excelWorkSheet2.Cells[11, 5].Value = model.Podmiot.Rola;
                excelWorkSheet2.Cells[13, 5].Value = model.Podmiot.PelnaNazwa;
                excelWorkSheet2.Cells[15, 5].Value = model.Podmiot.ImiePierwsze;
                excelWorkSheet2.Cells[16, 5].Value = model.Podmiot.Nazwisko;
                excelWorkSheet2.Cells[17, 5].Value = model.Podmiot.DataUrodzenia;
                excelWorkSheet2.Cells[19, 5].Value = model.Podmiot.NIP;
                excelWorkSheet2.Cells[20, 5].Value = model.Podmiot.Email;
                excelWorkSheet2.Cells[21, 5].Value = model.Podmiot.Telefon;
                CloseWorkSheet(excelWorkSheet2);
            }
        }

        private void saveWalidacja()
        {
            // A missing Walidacja sheet does not stop the run: the user gets a message box and
            // Write goes on to the sales sheet.
            ExcelWorksheet excelWorkSheet = this.getWorkSheet(this.excelWorkBook, 5, "Walidacja");
            if (excelWorkSheet == null)
            {
                MessageBox.Show(JPK.Helpers.LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            excelWorkSheet.Protection.IsProtected = false;
            // Each part's Error goes to column B on its own row: 2, 3, 4, 6 and 8. Rows 5 and 7
            // are not written here.
            SetCellIFNotNull(excelWorkSheet, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(excelWorkSheet, 3, 2, model.Podmiot.Error);
            SetCellIFNotNull(excelWorkSheet, 4, 2, model.Deklaracja.Error);
            SetCellIFNotNull(excelWorkSheet, 6, 2, model.SprzedazCtrl.Error);
            SetCellIFNotNull(excelWorkSheet, 8, 2, model.ZakupCtrl.Error);
            // RangeWrape covers B2:B8, the whole span of the error rows.
            excelWorkSheet.RangeWrape("B2:B8");
            CloseWorkSheet(excelWorkSheet);
        }

        private void saveDeklaracja()
        {
            // The 55 by 2 block is built completely before the sheet is opened.
            object[,] declaration = getDeklaracja();

            ExcelWorksheet excelWorkSheet = this.getWorkSheet(this.excelWorkBook, 2, "Deklaracja");
            // The declaration and sales sheets get AppConfig.Password set before protection is
            // switched off; the purchase sheet only has protection switched off.
            excelWorkSheet.Protection.SetPassword(AppConfig.Password);
            excelWorkSheet.Protection.IsProtected = false;
            // C3:D57 is 55 rows by 2 columns, the same shape as the array. _out[r, 0] lands in
            // column C and _out[r, 1] in column D, both on row r + 3, so _out[5, 1] (P_16) goes to
            // D8.
            excelWorkSheet.SetRangeValue("C3:D57", declaration);
            CloseWorkSheet(excelWorkSheet);
        }

        private void saveSprzedaz()
        {
            object[,] sprzedaz = getSprzedaz();
            ExcelWorksheet excelWorkSheet = this.getWorkSheet(this.excelWorkBook, 3, "Sprzedaż");
            excelWorkSheet.Protection.SetPassword(AppConfig.Password);
            excelWorkSheet.Protection.IsProtected = false;
            // With no sales rows nothing is appended, but the two control values in row 2 are
            // still passed to SetCellIFNotNull.
            if (model.Sprzedaz.Count > 0)
            {
                // New rows start one below the row getLastRowId returns. With a last row of 10 and
                // 3 sales, the block goes to A11:BM13.
                int lastIndex = getLastRowId(excelWorkSheet) + 1;
                excelWorkSheet.SetRangeValue("A" + lastIndex + ":BM" + (model.Sprzedaz.Count + lastIndex - 1), sprzedaz);
                // Only column A of the new rows is wrapped, the column that holds each row's error
                // text.
                excelWorkSheet.RangeWrape("A" + lastIndex + ":A" + (model.Sprzedaz.Count + lastIndex - 1));//jak nic po zduj litery to dalej jest maksymalna litera
            }
            SetCellIFNotNull(excelWorkSheet, 2, 1, model.SprzedazCtrl.LiczbaWierszySprzedazy);
            SetCellIFNotNull(excelWorkSheet, 2, 2, model.SprzedazCtrl.PodatekNalezny);
            CloseWorkSheet(excelWorkSheet);
        }

        private void saveZakup()
        {
            // getZakup builds one row per purchase, 20 columns wide.
            object[,] zakup = getZakup();
            ExcelWorksheet excelWorkSheet = this.getWorkSheet(this.excelWorkBook, 4, "Zakup");
            excelWorkSheet.Protection.IsProtected = false;
            if (model.Zakup.Count > 0)
            {
                // The append rule is the same as for sales. With a last row of 7 and 2 purchases
                // the block goes to A8:T9, and A:T is 20 columns, matching the getZakup array
                // width.
                int lastIndex = getLastRowId(excelWorkSheet) + 1;
                excelWorkSheet.SetRangeValue("A" + lastIndex + ":T" + (model.Zakup.Count + lastIndex - 1), zakup);
                excelWorkSheet.RangeWrape("A" + lastIndex + ":A" + (model.Zakup.Count + lastIndex - 1));//jak nic po zduj litery to dalej jest maksymalna litera
            }
            // The control values go to A2 and B2 even when there are no purchase rows.
            SetCellIFNotNull(excelWorkSheet, 2, 1, model.ZakupCtrl.LiczbaWierszyZakupow);
            SetCellIFNotNull(excelWorkSheet, 2, 2, model.ZakupCtrl.PodatekNaliczony);
            CloseWorkSheet(excelWorkSheet);
        }

        private object[,] getDeklaracja()
        {
            // Array row r is sheet row r + 3, column 0 is C and column 1 is D. Indexes 21, 22, 41
            // and 52 are never assigned, so both cells of those rows stay null in the array, as do
            // the unused halves of the other rows.
            object[,] _out = new object[55, 2];
            string err = "";
            _out[0, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_10, "P_10", false, ref err);
            // For P_11/P_12 and P_13/P_14, only the first field gets its required flag from
            // isRequired over the pair, and the second is passed as optional. From P_15/P_16 on,
            // both members of a pair get the same isRequired result and share one row, the first
            // in C and the second in D.
            _out[1, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_11, "P_11", isRequired(model.Deklaracja.P_11, model.Deklaracja.P_12), ref err);
            _out[2, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_12, "P_12", false, ref err);
            _out[3, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_13, "P_13", isRequired(model.Deklaracja.P_13, model.Deklaracja.P_14), ref err);
            _out[4, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_14, "P_14", false, ref err);
            _out[5, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_15, "P_15", isRequired(model.Deklaracja.P_15, model.Deklaracja.P_16), ref err);
            _out[5, 1] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_16, "P_16", isRequired(model.Deklaracja.P_15, model.Deklaracja.P_16), ref err);
            _out[6, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_17, "P_17", isRequired(model.Deklaracja.P_17, model.Deklaracja.P_18), ref err);
            _out[6, 1] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_18, "P_18", isRequired(model.Deklaracja.P_17, model.Deklaracja.P_18), ref err);
            _out[7, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_19, "P_19", isRequired(model.Deklaracja.P_19, model.Deklaracja.P_20), ref err);
            _out[7, 1] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_20, "P_20", isRequired(model.Deklaracja.P_19, model.Deklaracja.P_20), ref err);
            _out[8, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_21, "P_21", false, ref err);
            _out[9, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_22, "P_22", false, ref err);
            _out[10, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_23, "P_23", isRequired(model.Deklaracja.P_23, model.Deklaracja.P_24), ref err);
            _out[10, 1] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_24, "P_24", isRequired(model.Deklaracja.P_23, model.Deklaracja.P_24), ref err);
            _out[11, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_25, "P_25", isRequired(model.Deklaracja.P_25, model.Deklaracja.P_26), ref err);
            _out[11, 1] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_26, "P_26", isRequired(model.Deklaracja.P_25, model.Deklaracja.P_26), ref err);
            _out[12, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_27, "P_27", isRequired(model.Deklaracja.P_27, model.Deklaracja.P_28), ref err);
            _out[12, 1] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_28, "P_28", isRequired(model.Deklaracja.P_27, model.Deklaracja.P_28), ref err);
            _out[13, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_29, "P_29", isRequired(model.Deklaracja.P_29, model.Deklaracja.P_30), ref err);
            _out[13, 1] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_30, "P_30", isRequired(model.Deklaracja.P_29, model.Deklaracja.P_30), ref err);
            _out[14, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_31, "P_31", isRequired(model.Deklaracja.P_31, model.Deklaracja.P_32), ref err);
            _out[14, 1] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_32, "P_32", isRequired(model.Deklaracja.P_31, model.Deklaracja.P_32), ref err);
            // P_33 to P_36 use TKwotaCNieujemna and each stands alone in column D, on rows 18 to
            // 21.
            _out[15, 1] = TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_33, "P_33", false, ref err);
            _out[16, 1] = TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_34, "P_34", false, ref err);
            _out[17, 1] = TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_35, "P_35", false, ref err);
            _out[18, 1] = TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_36, "P_36", false, ref err);
            _out[19, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_37, "P_37", false, ref err);
            // P_38, P_51 and P_69 are the only declaration fields passed as always required.
            _out[20, 1] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_38, "P_38", true, ref err);
            // The index jumps from 20 to 23, so rows 24 and 25 (indexes 21 and 22) are left empty.
            _out[23, 1] = TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_39, "P_39", false, ref err);
            _out[24, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_40, "P_40", isRequired(model.Deklaracja.P_40, model.Deklaracja.P_41), ref err);
            _out[24, 1] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_41, "P_41", isRequired(model.Deklaracja.P_40, model.Deklaracja.P_41), ref err);
            _out[25, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_42, "P_42", isRequired(model.Deklaracja.P_42, model.Deklaracja.P_43), ref err);
            _out[25, 1] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_43, "P_43", isRequired(model.Deklaracja.P_42, model.Deklaracja.P_43), ref err);
            _out[26, 1] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_44, "P_44", false, ref err);
            _out[27, 1] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_45, "P_45", false, ref err);
            _out[28, 1] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_46, "P_46", false, ref err);
            _out[29, 1] = TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_47, "P_47", false, ref err);
            _out[30, 1] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_48, "P_48", false, ref err);
            _out[31, 1] = TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_49, "P_49", false, ref err);
            _out[32, 1] = TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_50, "P_50", false, ref err);
            _out[33, 1] = TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_51, "P_51", true, ref err);
            _out[34, 1] = TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_52, "P_52", false, ref err);
            _out[35, 1] = TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_53, "P_53", false, ref err);
            // P_54's required flag comes from the four choice fields P_55 to P_58, which are
            // themselves written as optional.
            _out[36, 1] = TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_54, "P_54", isRequired(model.Deklaracja.P_55, model.Deklaracja.P_56, model.Deklaracja.P_57, model.Deklaracja.P_58), ref err);
            _out[37, 1] = TypeConverter.TWybor1.ToString(model.Deklaracja.P_55, "P_55", false, ref err);
            _out[38, 1] = TypeConverter.TWybor1.ToString(model.Deklaracja.P_56, "P_56", false, ref err);
            _out[39, 1] = TypeConverter.TWybor1.ToString(model.Deklaracja.P_57, "P_57", false, ref err);
            _out[40, 1] = TypeConverter.TWybor1.ToString(model.Deklaracja.P_58, "P_58", false, ref err);

            // P_59, P_60 and P_61 share one three-way isRequired result and so carry the same
            // required flag. Index 41, row 44, is left empty before them.
            _out[42, 1] = TypeConverter.TWybor1.ToString(model.Deklaracja.P_59, "P_59", isRequired(model.Deklaracja.P_59, model.Deklaracja.P_60, model.Deklaracja.P_61), ref err);
            _out[43, 1] = TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_60, "P_60", isRequired(model.Deklaracja.P_59, model.Deklaracja.P_60, model.Deklaracja.P_61), ref err);
            _out[44, 1] = TypeConverter.TZnakowy.ToString(model.Deklaracja.P_61, "P_61", isRequired(model.Deklaracja.P_59, model.Deklaracja.P_60, model.Deklaracja.P_61), ref err);
            _out[45, 1] = TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_62, "P_62", false, ref err);
            _out[46, 1] = TypeConverter.TWybor1.ToString(model.Deklaracja.P_63, "P_63", false, ref err);
            _out[47, 1] = TypeConverter.TWybor1.ToString(model.Deklaracja.P_64, "P_64", false, ref err);
            _out[48, 1] = TypeConverter.TWybor1.ToString(model.Deklaracja.P_65, "P_65", false, ref err);
            _out[49, 1] = TypeConverter.TWybor1.ToString(model.Deklaracja.P_66, "P_66", false, ref err);
            _out[50, 1] = TypeConverter.TWybor1.ToString(model.Deklaracja.P_67, "P_67", false, ref err);
            // P_68 and P_69 share row 54 (index 51), in C and D. Index 52, row 55, stays empty.
            _out[51, 0] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_68, "P_68", false, ref err);
            _out[51, 1] = TypeConverter.TKwotaC.ToString(model.Deklaracja.P_69, "P_69", true, ref err);
            // P_ORDZU goes to C56 and Pouczenia to D57, the last cell of the C3:D57 range.
            _out[53, 0] = TypeConverter.TZnakowy.ToString(model.Deklaracja.P_ORDZU, "P_ORDZU", false, ref err);
            _out[54, 1] = TypeConverter.TZnakowy.ToString(model.Deklaracja.Pouczenia, "Pouczenia", false, ref err);
            return _out;
        }

        private object[,] getSprzedaz()
        {
            // There is one array row per sale and 64 columns. Column 0 is kept for the row's error
            // text, and array column c lands in sheet column number c + 1 counted from A, so
            // column 5 (DowodSprzedazy) is F.
            object[,] _out = new object[model.Sprzedaz.Count, 64];
            for (int i = 0; i < model.Sprzedaz.Count; i++)
            {
                // err is reset for each row, so a row's messages stay with that row.
                string err = "";
                // Identity fields use JpkString and dates use JpkDate. LpSprzedazy, NrKontrahenta,
                // NazwaKontrahenta, DowodSprzedazy and DataWystawienia are passed as required, and
                // the rest of this group as optional.
                _out[i, 1] = TypeConverter.JpkString.ToString(model.Sprzedaz[i].LpSprzedazy, "Lp Sprzedazy", true, ref err);
                _out[i, 2] = TypeConverter.JpkString.ToString(model.Sprzedaz[i].KodKrajuNadaniaTin, "Kod Kraju Nadania TIN", false, ref err);
                _out[i, 3] = TypeConverter.JpkString.ToString(model.Sprzedaz[i].NrKontrahenta, "Nr Kontrahenta", true, ref err);
                _out[i, 4] = TypeConverter.JpkString.ToString(model.Sprzedaz[i].NazwaKontrahenta, "Nazwa Kontrahenta", true, ref err);
                _out[i, 5] = TypeConverter.JpkString.ToString(model.Sprzedaz[i].DowodSprzedazy, "Dowod Sprzedazy", true, ref err);
                _out[i, 6] = TypeConverter.JpkDate.ToString(model.Sprzedaz[i].DataWystawienia, "Data Wystawienia", true, ref err);
                _out[i, 7] = TypeConverter.JpkDate.ToString(model.Sprzedaz[i].DataSprzedazy, "Data Sprzedazy", false, ref err);
                _out[i, 8] = TypeConverter.JpkString.ToString(model.Sprzedaz[i].TypDokumentu, "Typ dokumentu", false, ref err);

                _out[i, 9] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_01, "GTU_01", false, ref err);
                _out[i, 10] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_02, "GTU_02", false, ref err);
                _out[i, 11] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_03, "GTU_03", false, ref err);
                _out[i, 12] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_04, "GTU_04", false, ref err);
                _out[i, 13] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_05, "GTU_05", false, ref err);
                _out[i, 14] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_06, "GTU_06", false, ref err);
                _out[i, 15] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_07, "GTU_07", false, ref err);
                _out[i, 16] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_08, "GTU_08", false, ref err);
                _out[i, 17] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_09, "GTU_09", false, ref err);
                _out[i, 18] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_10, "GTU_10", false, ref err);
                _out[i, 19] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_11, "GTU_11", false, ref err);
                _out[i, 20] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_12, "GTU_12", false, ref err);
                _out[i, 21] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_13, "GTU_13", false, ref err);

                _out[i, 22] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].SW, "SW", false, ref err);
                _out[i, 23] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].EE, "EE", false, ref err);
                _out[i, 24] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].TP, "TP", false, ref err);
                _out[i, 25] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].TT_WNT, "TT_WNT", false, ref err);
                _out[i, 26] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].TT_D, "TT_D", false, ref err);
                _out[i, 27] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].MR_T, "MR_T", false, ref err);
                _out[i, 28] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].MR_UZ, "MR_UZ", false, ref err);
                _out[i, 29] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].I_42, "I_42", false, ref err);
                _out[i, 30] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].I_63, "I_63", false, ref err);
                _out[i, 31] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].B_SPV, "B_SPV", false, ref err);
                _out[i, 32] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].B_SPV_Dostawa, "B_SPV Dostawa", false, ref err);
                _out[i, 33] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].B_MPV_Prowizja, "B_MPV Prowizja", false, ref err);
                _out[i, 34] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].MPP, "MPP", false, ref err);
                _out[i, 35] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].KorektaPodstawyOpodatkowania, "KorektaPodstawyOpodatkowania", false, ref err);

                // K_10 to K_14, K_21, K_22 and K_33 to K_36 are optional. The other K fields come
                // in pairs, 15/16 through 31/32, and both members of a pair get the same
                // isRequired result over the two.
                _out[i, 36] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_10, "K_10", false, ref err);
                _out[i, 37] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_11, "K_11", false, ref err);
                _out[i, 38] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_12, "K_12", false, ref err);
                _out[i, 39] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_13, "K_13", false, ref err);
                _out[i, 40] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_14, "K_14", false, ref err);
                _out[i, 41] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_15, "K_15", isRequired(model.Sprzedaz[i].K_15, model.Sprzedaz[i].K_16), ref err);
                _out[i, 42] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_16, "K_16", isRequired(model.Sprzedaz[i].K_15, model.Sprzedaz[i].K_16), ref err);
                _out[i, 43] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_17, "K_17", isRequired(model.Sprzedaz[i].K_17, model.Sprzedaz[i].K_18), ref err);
                _out[i, 44] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_18, "K_18", isRequired(model.Sprzedaz[i].K_17, model.Sprzedaz[i].K_18), ref err);
                _out[i, 45] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_19, "K_19", isRequired(model.Sprzedaz[i].K_19, model.Sprzedaz[i].K_20), ref err);
                _out[i, 46] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_20, "K_20", isRequired(model.Sprzedaz[i].K_19, model.Sprzedaz[i].K_20), ref err);
                _out[i, 47] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_21, "K_21", false, ref err);
                _out[i, 48] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_22, "K_22", false, ref err);
                _out[i, 49] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_23, "K_23", isRequired(model.Sprzedaz[i].K_23, model.Sprzedaz[i].K_24), ref err);
                _out[i, 50] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_24, "K_24", isRequired(model.Sprzedaz[i].K_23, model.Sprzedaz[i].K_24), ref err);
                _out[i, 51] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_25, "K_25", isRequired(model.Sprzedaz[i].K_25, model.Sprzedaz[i].K_26), ref err);
                _out[i, 52] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_26, "K_26", isRequired(model.Sprzedaz[i].K_25, model.Sprzedaz[i].K_26), ref err);
                _out[i, 53] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_27, "K_27", isRequired(model.Sprzedaz[i].K_27, model.Sprzedaz[i].K_28), ref err);
                _out[i, 54] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_28, "K_28", isRequired(model.Sprzedaz[i].K_27, model.Sprzedaz[i].K_28), ref err);
                _out[i, 55] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_29, "K_29", isRequired(model.Sprzedaz[i].K_29, model.Sprzedaz[i].K_30), ref err);
                _out[i, 56] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_30, "K_30", isRequired(model.Sprzedaz[i].K_29, model.Sprzedaz[i].K_30), ref err);
                _out[i, 57] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_31, "K_31", isRequired(model.Sprzedaz[i].K_31, model.Sprzedaz[i].K_32), ref err);
                _out[i, 58] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_32, "K_32", isRequired(model.Sprzedaz[i].K_31, model.Sprzedaz[i].K_32), ref err);
                _out[i, 59] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_33, "K_33", false, ref err);
                _out[i, 60] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_34, "K_34", false, ref err);
                _out[i, 61] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_35, "K_35", false, ref err);
                _out[i, 62] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_36, "K_36", false, ref err);
                _out[i, 63] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].SprzedazVAT_Marza, "SprzedazVAT Marza", false, ref err);

                // Column 0 is filled only when err or the model's Error is non-empty. err "X" with
                // Error "Y" gives X\nY, and an empty err with Error "Y" gives just Y. When both
                // are empty the cell stays null.
                if (!(string.IsNullOrEmpty(err) && string.IsNullOrEmpty(model.Sprzedaz[i].Error)))
                    _out[i, 0] = err + (err == "" ? "" : "\n") + model.Sprzedaz[i].Error;
            }
            return _out;
        }

        private object[,] getZakup()
        {
            // 20 columns match the A:T range in saveZakup, and column 0 again holds the row's
            // error text.
            object[,] _out = new object[model.Zakup.Count, 20];
            for (int i = 0; i < model.Zakup.Count; i++)
            {
                string err = "";

                // LpZakupu, NrDostawcy, NazwaDostawcy, DowodZakupu and DataZakupu are passed as
                // required. NrDostawcy (column D) and DowodZakupu (column F) are the pair
                // TestZakup reads back.
                _out[i, 1] = TypeConverter.JpkString.ToString(model.Zakup[i].LpZakupu, "Lp Zakupu", true, ref err);
                _out[i, 2] = TypeConverter.JpkString.ToString(model.Zakup[i].KodKrajuNadaniaTIN, "Kod Kraju Nadania TIN", false, ref err);
                _out[i, 3] = TypeConverter.JpkString.ToString(model.Zakup[i].NrDostawcy, "Nr Dostawcy", true, ref err);
                _out[i, 4] = TypeConverter.JpkString.ToString(model.Zakup[i].NazwaDostawcy, "Nazwa Dostawcy", true, ref err);
                _out[i, 5] = TypeConverter.JpkString.ToString(model.Zakup[i].DowodZakupu, "Dowod Zakupu", true, ref err);
                _out[i, 6] = TypeConverter.JpkDate.ToString(model.Zakup[i].DataZakupu, "Data Zakupu", true, ref err);
                _out[i, 7] = TypeConverter.JpkDate.ToString(model.Zakup[i].DataWplywu, "Data Wplywu", false, ref err);
                _out[i, 8] = TypeConverter.JpkString.ToString(model.Zakup[i].DokumentZakupu, "Dokument Zakupu", false, ref err);
                _out[i, 9] = TypeConverter.TWybor1.ToString(model.Zakup[i].MPP, "MPP", false, ref err);
                _out[i, 10] = TypeConverter.TWybor1.ToString(model.Zakup[i].IMP, "IMP", false, ref err);


                // K_40/K_41 and K_42/K_43 each share one isRequired result. K_44 to K_47 and
                // ZakupVATMarza are optional.
                _out[i, 11] = TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_40, "K_40", isRequired(model.Zakup[i].K_40, model.Zakup[i].K_41), ref err);
                _out[i, 12] = TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_41, "K_41", isRequired(model.Zakup[i].K_40, model.Zakup[i].K_41), ref err);
                _out[i, 13] = TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_42, "K_42", isRequired(model.Zakup[i].K_42, model.Zakup[i].K_43), ref err);
                _out[i, 14] = TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_43, "K_43", isRequired(model.Zakup[i].K_42, model.Zakup[i].K_43), ref err);
                _out[i, 15] = TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_44, "K_44", false, ref err);
                _out[i, 16] = TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_45, "K_45", false, ref err);
                _out[i, 17] = TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_46, "K_46", false, ref err);
                _out[i, 18] = TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_47, "K_47", false, ref err);
                _out[i, 19] = TypeConverter.JpkKwota.ToDouble(model.Zakup[i].ZakupVATMarza, "Zakup VAT Marza", false, ref err);

                // Same error cell rule as in getSprzedaz: column 0 stays null unless err or the
                // purchase's Error is non-empty.
                if (!(string.IsNullOrEmpty(err) && string.IsNullOrEmpty(model.Zakup[i].Error)))
                    _out[i, 0] = err + (err == "" ? "" : "\n") + model.Zakup[i].Error;
            }
            return _out;
        }
    }
}
