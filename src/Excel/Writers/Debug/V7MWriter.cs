/*
 * Fills the Excel debug template for the V7M JPK variant from a V7MModel, and checks the filled
 * sheets for repeated document numbers. The constructor opens the template and keeps its workbook.
 * Write stores the model in a field, then fills the header, declaration, validation, sales and
 * purchase sheets in that order. Each of those steps fetches its own worksheet by index and name,
 * unprotects it and closes it again. The declaration and register data are first built into object
 * arrays by the get* methods and then written as one block. TestData runs the sales and purchase
 * duplicate checks over the workbook's current contents and joins their messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JPK.Helpers;
using JPK.Models.V7M;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace JPK.Excel.Writers.Debug
{
    /// <summary>
    /// Klasa zapisuje plik Excel dla parametrów JPK w wersji wsadowej
    /// </summary>
    public class V7MWriter : Writer
    {
        /// <summary>
        /// Model being written, set by Write at its start. Every save* and get* method reads it, so
        /// they can only run after Write has assigned it; before that it is null.
        /// </summary>
        private V7MModel model;

        /// <summary>
        /// Konstruktor inicjalizuje podstawowe parametry pliku
        /// </summary>
        /// <param name="xlsxPath">Plik Excel z formularzem wsadowy</param>
        public V7MWriter(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
            // The template path is looked up in JpkProp.ValuesDebug under JpkType.V7MDebug. The
            // dictionary indexer throws KeyNotFoundException if that key is absent, so
            // construction fails before any sheet is touched.
            excelPackage = Helper.OpenTemplate(JpkProp.ValuesDebug[JpkType.V7MDebug].ExcelTempPath);
            excelWorkBook = excelPackage.Workbook;
        }

        /// <summary>
        /// Returns null when no value in column F of the sales sheet appears more than once.
        /// Otherwise it returns a localized header followed by the repeated values. In the layout
        /// built by getSprzedaz, array column 5 lands in sheet column F and holds DowodSprzedazy,
        /// so this check looks for sale documents listed twice.
        /// </summary>
        public string TestSprzedaz()
        {
            // Sheet index 3 and name "Sprzedaż" are the same pair saveSprzedaz uses, so the check
            // reads the sheet that Write fills. It sees the written rows only if Write has already
            // run on this package.
            var worksheet = getWorkSheet(excelWorkBook, 3, "Sprzedaż");
            worksheet.Protection.IsProtected = false;
            // Rows are read from row 6 up to this row. When the reported last row is 4 or less,
            // the range is skipped and the list stays empty, giving a null result.
            int lastRow = getLastRowId(worksheet);

            var nr = new List<string>();
            //  F6
            if (lastRow > 4)
            {
                // The range is read as a two-dimensional array with one column. Index [i, 0]
                // therefore walks the cells F6, F7, … in order.
                var arr = worksheet.GetRange("F6:F" + lastRow) as object[,];
                for (int i = 0; i<arr.GetLength(0); i++)
                {
                    // Empty cells give a null entry through the null-conditional operator instead
                    // of throwing. Non-null values are compared as their string form.
                    nr.Add(arr[i, 0]?.ToString());
                }
            }

            // Keys that occur more than once are kept, each listed once. Example: F6..F8 holding
            // "FV/1", "FV/2", "FV/1" give a single key "FV/1".
            var duplikaty = nr.GroupBy(x => x)
                    .Where(g => g.Count() > 1)
                    .Select(y => y.Key)
                    .ToList();

            // The sheet is closed before the result is built, so the early null return and the
            // message return both leave it closed.
            CloseWorkSheet(worksheet);

            if (duplikaty.Count == 0)
            {
                return null;
            }
            // Builds the message as the header, " \n", the repeated keys joined with ", ", and a
            // final "\n". Example: keys "FV/1" and "FV/3" give header + " \nFV/1, FV/3\n".
            // Aggregate is only reached with at least one key, so it never runs on an empty list.
            return LanguageHelper.getName("walidacja_vat_duplikat_sprzedaz") + " \n" + duplikaty.Aggregate((i, j) => i + ", " + j) + "\n";
        }


        /// <summary>
        /// Same scheme as TestSprzedaz, but for the purchase sheet, and the key is a combination of
        /// two columns. A row counts as a duplicate only when both columns match another row.
        /// </summary>
        public string TestZakup()
        {
            var worksheet = getWorkSheet(excelWorkBook, 4, "Zakup");
            worksheet.Protection.IsProtected = false;
            int lastRow = getLastRowId(worksheet);

            var nr = new List<string>();
            //  D,E,F
            if (lastRow > 4)
            {
                // Reads columns D to F from row 6 on. Index 0 is sheet column D (NrDostawcy in
                // getZakup's layout) and index 2 is column F (DowodZakupu). Index 1, column E, is
                // not used.
                object[,] arr = worksheet.GetRangeAsArray("D6:F" + lastRow);
                for (int i = 0; i < arr.GetLength(0); i++)
                {
                    // The key is the column F value, then a localized separator text, then the
                    // column D value. Example: document "FZ/7" from supplier "123" in two rows
                    // yields the same key twice, so it is reported. The same document number from
                    // two different suppliers is not reported.
                    nr.Add(arr[i, 2]?.ToString() + LanguageHelper.getName("walidacja_vat_duplikat_zakup_2") + arr[i, 0]?.ToString() );
                }
            }

            var duplikaty = nr.GroupBy(x => x)
                    .Where(g => g.Count() > 1)
                    .Select(y => y.Key)
                    .ToList();

            CloseWorkSheet(worksheet);

            if (duplikaty.Count == 0)
            {
                return null;
            }
            // Message format matches TestSprzedaz, with the purchase header instead of the sales
            // one.
            return LanguageHelper.getName("walidacja_vat_duplikat_zakup")+ " \n" + duplikaty.Aggregate((i, j) => i + ", " + j) + "\n";
        }

        public override string TestData()
        {
            // C# string concatenation treats a null operand as empty. So when neither check finds
            // duplicates, this returns "" rather than null, and when only one does, its message is
            // returned alone.
            return TestSprzedaz() + TestZakup();
        }

        /// <summary>
        /// Always returns true when it returns. Any exception from a save step is rethrown
        /// unchanged by the catch block and reaches the caller instead of a false result.
        /// </summary>
        public override bool Write(JPK.Models.Model model)
        {
            // A direct cast, so passing a model that is not a V7MModel throws InvalidCastException
            // before any sheet is written.
            this.model = (V7MModel)model;
            var isSaved = true;

            // Steps run in this fixed order and each one opens and closes its own worksheet. An
            // exception in one step stops the later ones, leaving those sheets as they were in the
            // template.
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

            return isSaved;
        }

        /// <summary>
        /// Nagłowek definicja w wersji wsadowej
        /// </summary>
        private void saveNaglowek()
        {
            // The whole header sheet, including the Podmiot block in column E, is written only
            // when DataWytworzeniaJPK is set. Without it the sheet keeps its template contents and
            // no demo message is added.
            if (model.Naglowek.DataWytworzeniaJPK != null)
            {
                var worksheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                worksheet.Protection.IsProtected = false;

                AddDemoMessage(worksheet);
                // Column B (column 2) receives the form and period header fields, starting at row
                // 4. Rows 9, 11 and 14 in this column are not written.
                worksheet.Cells[4, 2].Value = model.Naglowek.DataWytworzeniaJPK;
                worksheet.Cells[5, 2].Value = model.Naglowek.KodFormularza.Value;
                worksheet.Cells[6, 2].Value = model.Naglowek.KodFormularza.KodSystemowy;
                worksheet.Cells[7, 2].Value = model.Naglowek.KodFormularza.WersjaSchemy;
                worksheet.Cells[8, 2].Value = model.Naglowek.WariantFormularza;
                worksheet.Cells[10, 2].Value = model.Naglowek.CelZlozenia;
                worksheet.Cells[12, 2].Value = model.Naglowek.Rok;
                worksheet.Cells[13, 2].Value = model.Naglowek.Miesiac;
                worksheet.Cells[15, 2].Value = model.Naglowek.NazwaSystemu;
                worksheet.Cells[16, 2].Value = model.Naglowek.KodUrzedu;

                // Column E (column 5) receives the declaration form code fields from row 4 to 9,
                // then the Podmiot data from row 11 to 21. Rows 10, 12, 14 and 18 are left out.
                worksheet.Cells[4, 5].Value = model.Naglowek.KodFormularzaDekl.Value;
                worksheet.Cells[5, 5].Value = model.Naglowek.KodFormularzaDekl.KodSystemowy;
                worksheet.Cells[6, 5].Value = model.Naglowek.KodFormularzaDekl.KodPodatku;
                worksheet.Cells[7, 5].Value = model.Naglowek.KodFormularzaDekl.RodzajZobowiazania;
                worksheet.Cells[8, 5].Value = model.Naglowek.KodFormularzaDekl.WersjaSchemy;
                worksheet.Cells[9, 5].Value = model.Naglowek.WariantFormularzaDekl;
                worksheet.Cells[11, 5].Value = model.Podmiot.Rola;
                worksheet.Cells[13, 5].Value = model.Podmiot.PelnaNazwa;
                worksheet.Cells[15, 5].Value = model.Podmiot.ImiePierwsze;
                worksheet.Cells[16, 5].Value = model.Podmiot.Nazwisko;
                worksheet.Cells[17, 5].Value = model.Podmiot.DataUrodzenia;
                worksheet.Cells[19, 5].Value = model.Podmiot.NIP;
                worksheet.Cells[20, 5].Value = model.Podmiot.Email;
                worksheet.Cells[21, 5].Value = model.Podmiot.Telefon;
                CloseWorkSheet(worksheet);
            }
        }

        /// <summary>
        /// Walidacja w wersji wsadowej
        /// </summary>
        private void saveWalidacja()
        {
            // When sheet 5 cannot be found, a localized message box is shown and the method
            // returns. Write then continues with the sales and purchase sheets instead of failing.
            var worksheet = getWorkSheet(excelWorkBook, 5, "Walidacja");

            if (worksheet == null)
            {
                System.Windows.MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }

            worksheet.Protection.IsProtected = false;

            // Error texts go to column B: rows 2, 3 and 4 for header, subject and declaration, row
            // 6 for the sales totals and row 8 for the purchase totals. Rows 5 and 7 are not
            // written here.
            SetCellIFNotNull(worksheet, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(worksheet, 3, 2, model.Podmiot.Error);
            SetCellIFNotNull(worksheet, 4, 2, model.Deklaracja.Error);
            SetCellIFNotNull(worksheet, 6, 2, model.SprzedazCtrl.Error);
            SetCellIFNotNull(worksheet, 8, 2, model.ZakupCtrl.Error);

            // The B2:B8 range passed here covers every row written above.
            worksheet.RangeWrape("B2:B8", false);
            CloseWorkSheet(worksheet);
        }

        /// <summary>
        /// Deklaracja w wersji wsadowej
        /// </summary>
        private void saveDeklaracja()
        {
            // The array is fully built before the sheet is opened. A converter that throws
            // therefore leaves the declaration sheet untouched.
            var declarationRange = getDeklaracja();
            var worksheet = getWorkSheet(excelWorkBook, 2, "Deklaracja");
            
            // A password is set on the protection before protection is turned off, so it applies
            // once the sheet is protected again later.
            worksheet.Protection.SetPassword(AppConfig.Password);
            worksheet.Protection.IsProtected = false;

            // The 55 x 2 array maps onto C3:D57. Array row r goes to sheet row r + 3, column 0 to
            // C and column 1 to D. Example: declarationRange[5, 1] lands in D8. Array slots never
            // assigned are null in the written block.
            worksheet.SetRangeValue("C3:D57", declarationRange);
            CloseWorkSheet(worksheet);
        }

        /// <summary>
        /// Sprzedaż w wersji wsadowej
        /// </summary>
        private void saveSprzedaz()
        {
            // Sales rows are converted first and written as one block below the rows the sheet
            // already has.
            var merchRange = getSprzedaz();
            var worksheet = getWorkSheet(excelWorkBook, 3, "Sprzedaż");
            
            worksheet.Protection.SetPassword(AppConfig.Password);
            worksheet.Protection.IsProtected = false;

            // With an empty sales list no rows are written, but the control values in row 2 are
            // still set below.
            if (model.Sprzedaz.Count > 0)
            {
                // Writing starts one row below the row number returned by getLastRowId. Example: a
                // last row of 5 and 3 sales entries give rows 6 to 8, that is A6:BM8.
                int firstRowID = getLastRowId(worksheet) + 1;
                worksheet.SetRangeValue("A" + firstRowID + ":BM" + (model.Sprzedaz.Count + firstRowID - 1), merchRange);
                // Only column A of the new rows is passed to RangeWrape. That is the column where
                // getSprzedaz puts the per-row error text.
                worksheet.RangeWrape("A" + firstRowID + ":A" + (model.Sprzedaz.Count + firstRowID - 1), false);
            }

            // Control values go to row 2: A2 gets the row count and B2 gets the output tax total.
            SetCellIFNotNull(worksheet, 2, 1, model.SprzedazCtrl.LiczbaWierszySprzedazy);
            SetCellIFNotNull(worksheet, 2, 2, model.SprzedazCtrl.PodatekNalezny);

            CloseWorkSheet(worksheet);
        }

        /// <summary>
        /// Zakup w wersji wsadowej
        /// </summary>
        private void saveZakup()
        {
            // Same append scheme as saveSprzedaz, for the purchase register on sheet index 4.
            // Unlike sales, no password is set here before unprotecting.
            var purchaseRange = getZakup();
            var worksheet = getWorkSheet(excelWorkBook, 4, "Zakup");
            
            worksheet.Protection.IsProtected = false;
            
            if (model.Zakup.Count > 0)
            {
                int firstRowID = getLastRowId(worksheet) + 1;
                // The range runs from column A to V, 22 columns, which matches the 22-column array
                // from getZakup. Example: a last row of 10 and 2 entries give A11:V12.
                worksheet.SetRangeValue("A" + firstRowID + ":V" + (model.Zakup.Count + firstRowID - 1), purchaseRange);
                worksheet.RangeWrape("A" + firstRowID + ":A" +(model.Zakup.Count + firstRowID - 1), false);
            }

            // Row 2 control values: A2 gets the purchase row count and B2 gets the input tax
            // total.
            SetCellIFNotNull(worksheet, 2, 1, model.ZakupCtrl.LiczbaWierszyZakupow);
            SetCellIFNotNull(worksheet, 2, 2, model.ZakupCtrl.PodatekNaliczony);

            CloseWorkSheet(worksheet);
        }

        /// <summary>
        /// Mapowanie definicji JPK na plik Excel
        /// </summary>
        /// <returns>Mapa dla deklaracji</returns>
        private object[,] getDeklaracja()
        {
            // 55 rows match sheet rows 3 to 57 and 2 columns match C and D. The comment above each
            // assignment names its target cell. Array rows 21, 22, 41 and 52 are never assigned,
            // so D24, D25, D44 and row 55 receive null.
            var declarationRange = new object[55, 2];

            // Passed by ref to every converter call below, so all of them share one string. Its
            // final value is not returned or written to the sheet by this method.
            var toolTipError = "";
            //  C3
            declarationRange[0, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_10, nameof(model.Deklaracja.P_10), false, ref toolTipError);
            //  C4
            declarationRange[1, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_11, nameof(model.Deklaracja.P_11), isRequired(model.Deklaracja.P_11, model.Deklaracja.P_12), ref toolTipError);
            //  C5
            declarationRange[2, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_12, nameof(model.Deklaracja.P_12), false, ref toolTipError);
            //  C6
            declarationRange[3, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_13, nameof(model.Deklaracja.P_13), isRequired(model.Deklaracja.P_13, model.Deklaracja.P_14), ref toolTipError);
            //  C7
            declarationRange[4, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_14, nameof(model.Deklaracja.P_14), false, ref toolTipError);
            //  C8
            declarationRange[5, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_15, nameof(model.Deklaracja.P_15), isRequired(model.Deklaracja.P_15, model.Deklaracja.P_16), ref toolTipError);
            //  D8
            declarationRange[5, 1] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_16, nameof(model.Deklaracja.P_16), isRequired(model.Deklaracja.P_15, model.Deklaracja.P_16), ref toolTipError);
            //  C9
            declarationRange[6, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_17, nameof(model.Deklaracja.P_17), isRequired(model.Deklaracja.P_17, model.Deklaracja.P_18), ref toolTipError);
            //  D9
            declarationRange[6, 1] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_18, nameof(model.Deklaracja.P_18), isRequired(model.Deklaracja.P_17, model.Deklaracja.P_18), ref toolTipError);
            //  C10
            declarationRange[7, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_19, nameof(model.Deklaracja.P_19), isRequired(model.Deklaracja.P_19, model.Deklaracja.P_20), ref toolTipError);
            //  D10
            declarationRange[7, 1] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_20, nameof(model.Deklaracja.P_20), isRequired(model.Deklaracja.P_19, model.Deklaracja.P_20), ref toolTipError);
            //  C11
            declarationRange[8, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_21, nameof(model.Deklaracja.P_21), false, ref toolTipError);
            //  C12
            declarationRange[9, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_22, nameof(model.Deklaracja.P_22), false, ref toolTipError);
            //  C13
            declarationRange[10, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_23, nameof(model.Deklaracja.P_23), isRequired(model.Deklaracja.P_23, model.Deklaracja.P_24), ref toolTipError);
            //  D13
            declarationRange[10, 1] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_24, nameof(model.Deklaracja.P_24), isRequired(model.Deklaracja.P_23, model.Deklaracja.P_24), ref toolTipError);
            //  C14
            declarationRange[11, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_25, nameof(model.Deklaracja.P_25), isRequired(model.Deklaracja.P_25, model.Deklaracja.P_26), ref toolTipError);
            //  D14
            declarationRange[11, 1] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_26, nameof(model.Deklaracja.P_26), isRequired(model.Deklaracja.P_25, model.Deklaracja.P_26), ref toolTipError);
            //  C15
            declarationRange[12, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_27, nameof(model.Deklaracja.P_27), isRequired(model.Deklaracja.P_27, model.Deklaracja.P_28), ref toolTipError);
            //  D15
            declarationRange[12, 1] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_28, nameof(model.Deklaracja.P_28), isRequired(model.Deklaracja.P_27, model.Deklaracja.P_28), ref toolTipError);
            //  C16
            declarationRange[13, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_29, nameof(model.Deklaracja.P_29), isRequired(model.Deklaracja.P_29, model.Deklaracja.P_30), ref toolTipError);
            //  D16
            declarationRange[13, 1] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_30, nameof(model.Deklaracja.P_30), isRequired(model.Deklaracja.P_29, model.Deklaracja.P_30), ref toolTipError);
            //  C17
            declarationRange[14, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_31, nameof(model.Deklaracja.P_31), isRequired(model.Deklaracja.P_31, model.Deklaracja.P_32), ref toolTipError);
            //  D17
            declarationRange[14, 1] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_32, nameof(model.Deklaracja.P_32), isRequired(model.Deklaracja.P_31, model.Deklaracja.P_32), ref toolTipError);
            //  D18
            declarationRange[15, 1] = JPK.TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_33, nameof(model.Deklaracja.P_33), false, ref toolTipError);
            //  D19
            declarationRange[16, 1] = JPK.TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_34, nameof(model.Deklaracja.P_34), false, ref toolTipError);
            //  D20
            declarationRange[17, 1] = JPK.TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_35, nameof(model.Deklaracja.P_35), false, ref toolTipError);
            //  D21
            declarationRange[18, 1] = JPK.TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_36, nameof(model.Deklaracja.P_36), false, ref toolTipError);
            //  C22
            declarationRange[19, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_37, nameof(model.Deklaracja.P_37), false, ref toolTipError);
            //  D23
            declarationRange[20, 1] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_38, nameof(model.Deklaracja.P_38), true, ref toolTipError);
            //  D26
            declarationRange[23, 1] = JPK.TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_39, nameof(model.Deklaracja.P_39), false, ref toolTipError);
            //  C27
            declarationRange[24, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_40, nameof(model.Deklaracja.P_40), isRequired(model.Deklaracja.P_40, model.Deklaracja.P_41), ref toolTipError);
            //  D27
            declarationRange[24, 1] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_41, nameof(model.Deklaracja.P_41), isRequired(model.Deklaracja.P_40, model.Deklaracja.P_41), ref toolTipError);
            //  C28
            declarationRange[25, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_42, nameof(model.Deklaracja.P_42), isRequired(model.Deklaracja.P_42, model.Deklaracja.P_43), ref toolTipError);
            //  D28
            declarationRange[25, 1] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_43, nameof(model.Deklaracja.P_43), isRequired(model.Deklaracja.P_42, model.Deklaracja.P_43), ref toolTipError);
            //  D29
            declarationRange[26, 1] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_44, nameof(model.Deklaracja.P_44), false, ref toolTipError);
            //  D30
            declarationRange[27, 1] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_45, nameof(model.Deklaracja.P_45), false, ref toolTipError);
            //  D31
            declarationRange[28, 1] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_46, nameof(model.Deklaracja.P_46), false, ref toolTipError);
            //  D32
            declarationRange[29, 1] = JPK.TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_47, nameof(model.Deklaracja.P_47), false, ref toolTipError);
            //  D33
            declarationRange[30, 1] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_48, nameof(model.Deklaracja.P_48), false, ref toolTipError);
            //  D34
            declarationRange[31, 1] = JPK.TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_49, nameof(model.Deklaracja.P_49), false, ref toolTipError);
            //  D35
            declarationRange[32, 1] = JPK.TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_50, nameof(model.Deklaracja.P_50), false, ref toolTipError);
            //  D36
            declarationRange[33, 1] = JPK.TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_51, nameof(model.Deklaracja.P_51), true, ref toolTipError);
            //  D37
            declarationRange[34, 1] = JPK.TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_52, nameof(model.Deklaracja.P_52), false, ref toolTipError);
            //  D38
            declarationRange[35, 1] = JPK.TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_53, nameof(model.Deklaracja.P_53), false, ref toolTipError);
            //  D39
            declarationRange[36, 1] = JPK.TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_54, nameof(model.Deklaracja.P_54), isRequired(model.Deklaracja.P_55, model.Deklaracja.P_56, model.Deklaracja.P_57, model.Deklaracja.P_58), ref toolTipError);
            //  D40
            declarationRange[37, 1] = JPK.TypeConverter.TWybor1.ToString(model.Deklaracja.P_55, nameof(model.Deklaracja.P_55), false, ref toolTipError);
            //  D41
            declarationRange[38, 1] = JPK.TypeConverter.TWybor1.ToString(model.Deklaracja.P_56, nameof(model.Deklaracja.P_56), false, ref toolTipError);
            //  D42
            declarationRange[39, 1] = JPK.TypeConverter.TWybor1.ToString(model.Deklaracja.P_57, nameof(model.Deklaracja.P_57), false, ref toolTipError);
            //  D43
            declarationRange[40, 1] = JPK.TypeConverter.TWybor1.ToString(model.Deklaracja.P_58, nameof(model.Deklaracja.P_58), false, ref toolTipError);
            //  D45
            declarationRange[42, 1] = JPK.TypeConverter.TWybor1.ToString(model.Deklaracja.P_59, nameof(model.Deklaracja.P_59), isRequired(model.Deklaracja.P_59, model.Deklaracja.P_60, model.Deklaracja.P_61), ref toolTipError);
            //  D46
            declarationRange[43, 1] = JPK.TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_60, nameof(model.Deklaracja.P_60), isRequired(model.Deklaracja.P_59, model.Deklaracja.P_60, model.Deklaracja.P_61), ref toolTipError);
            //  D47
            declarationRange[44, 1] = JPK.TypeConverter.TZnakowy.ToString(model.Deklaracja.P_61, nameof(model.Deklaracja.P_61), isRequired(model.Deklaracja.P_59, model.Deklaracja.P_60, model.Deklaracja.P_61), ref toolTipError);
            //  D48
            declarationRange[45, 1] = JPK.TypeConverter.TKwotaCNieujemna.ToString(model.Deklaracja.P_62, nameof(model.Deklaracja.P_62), false, ref toolTipError);
            //  D49
            declarationRange[46, 1] = JPK.TypeConverter.TWybor1.ToString(model.Deklaracja.P_63, nameof(model.Deklaracja.P_63), false, ref toolTipError);
            //  D50
            declarationRange[47, 1] = JPK.TypeConverter.TWybor1.ToString(model.Deklaracja.P_64, nameof(model.Deklaracja.P_64), false, ref toolTipError);
            //  D51
            declarationRange[48, 1] = JPK.TypeConverter.TWybor1.ToString(model.Deklaracja.P_65, nameof(model.Deklaracja.P_65), false, ref toolTipError);
            //  D52
            declarationRange[49, 1] = JPK.TypeConverter.TWybor1.ToString(model.Deklaracja.P_66, nameof(model.Deklaracja.P_66), false, ref toolTipError);
            //  D53
            declarationRange[50, 1] = JPK.TypeConverter.TWybor1.ToString(model.Deklaracja.P_67, nameof(model.Deklaracja.P_67), false, ref toolTipError);
            //  C54
            declarationRange[51, 0] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_68, nameof(model.Deklaracja.P_68), false, ref toolTipError);
            //  D54
            declarationRange[51, 1] = JPK.TypeConverter.TKwotaC.ToString(model.Deklaracja.P_69, nameof(model.Deklaracja.P_69), true, ref toolTipError);
            //  C56
            declarationRange[53, 0] = JPK.TypeConverter.TZnakowy.ToString(model.Deklaracja.P_ORDZU, nameof(model.Deklaracja.P_ORDZU), false, ref toolTipError);
            //  D57
            declarationRange[54, 1] = JPK.TypeConverter.TZnakowy.ToString(model.Deklaracja.Pouczenia, nameof(model.Deklaracja.Pouczenia), false, ref toolTipError);

            // The third argument of each converter call is its required flag. Fields in a pair,
            // such as P_15 and P_16, get the same flag from isRequired over both values. P_54's
            // flag is computed from P_55 to P_58 only, P_59 to P_61 share one flag computed from
            // all three, and P_38, P_51 and P_69 are always required.
            return declarationRange;
        }

        /// <summary>
        /// Mapowanie definicji JPK na plik Excel
        /// </summary>
        /// <returns>Mapa dla deklaracji</returns>
        private object[,] getSprzedaz()
        {
            // One array row per sales entry, 64 columns. Column 0 is kept for the row's error text
            // and columns 1 to 63 hold the converted fields, so array column c lands in sheet
            // column A + c.
            var declarationRange = new object[model.Sprzedaz.Count, 64];

            for (int i = 0; i < (model.Sprzedaz.Count); i++) {

                // Reset for each entry so that conversion errors of one row never appear in the
                // next row's error cell.
                string toolTipError = "";

                // Lp, contractor number and name, document number and issue date are passed as
                // required. The labels given as second arguments are the texts the converters
                // receive for each field.
                declarationRange[i, 1] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].LpSprzedazy, "Lp Sprzedazy", true, ref toolTipError);
                declarationRange[i, 2] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].KodKrajuNadaniaTin, "Kod Kraju Nadania TIN", false, ref toolTipError);
                declarationRange[i, 3] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].NrKontrahenta, "Nr Kontrahenta", true, ref toolTipError);
                declarationRange[i, 4] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].NazwaKontrahenta, "Nazwa Kontrahenta", true, ref toolTipError);
                declarationRange[i, 5] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].DowodSprzedazy, "Dowod Sprzedazy", true, ref toolTipError);
                declarationRange[i, 6] = JPK.TypeConverter.JpkDate.ToString(model.Sprzedaz[i].DataWystawienia, "Data Wystawienia", true, ref toolTipError);
                declarationRange[i, 7] = JPK.TypeConverter.JpkDate.ToString(model.Sprzedaz[i].DataSprzedazy, "Data Sprzedazy", false, ref toolTipError);
                declarationRange[i, 8] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].TypDokumentu, "Typ dokumentu", false, ref toolTipError);
                declarationRange[i, 9] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_01, "GTU_01", false, ref toolTipError);
                declarationRange[i, 10] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_02, "GTU_02", false, ref toolTipError);
                declarationRange[i, 11] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_03, "GTU_03", false, ref toolTipError);
                declarationRange[i, 12] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_04, "GTU_04", false, ref toolTipError);
                declarationRange[i, 13] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_05, "GTU_05", false, ref toolTipError);
                declarationRange[i, 14] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_06, "GTU_06", false, ref toolTipError);
                declarationRange[i, 15] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_07, "GTU_07", false, ref toolTipError);
                declarationRange[i, 16] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_08, "GTU_08", false, ref toolTipError);
                declarationRange[i, 17] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_09, "GTU_09", false, ref toolTipError);
                declarationRange[i, 18] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_10, "GTU_10", false, ref toolTipError);
                declarationRange[i, 19] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_11, "GTU_11", false, ref toolTipError);
                declarationRange[i, 20] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_12, "GTU_12", false, ref toolTipError);
                declarationRange[i, 21] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].GTU_13, "GTU_13", false, ref toolTipError);
                declarationRange[i, 22] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].SW, "SW", false, ref toolTipError);
                declarationRange[i, 23] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].EE, "EE", false, ref toolTipError);
                declarationRange[i, 24] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].TP, "TP", false, ref toolTipError);
                declarationRange[i, 25] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].TT_WNT, "TT_WNT", false, ref toolTipError);
                declarationRange[i, 26] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].TT_D, "TT_D", false, ref toolTipError);
                declarationRange[i, 27] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].MR_T, "MR_T", false, ref toolTipError);
                declarationRange[i, 28] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].MR_UZ, "MR_UZ", false, ref toolTipError);
                declarationRange[i, 29] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].I_42, "I_42", false, ref toolTipError);
                declarationRange[i, 30] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].I_63, "I_63", false, ref toolTipError);
                declarationRange[i, 31] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].B_SPV, "B_SPV", false, ref toolTipError);
                declarationRange[i, 32] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].B_SPV_Dostawa, "B_SPV Dostawa", false, ref toolTipError);
                declarationRange[i, 33] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].B_MPV_Prowizja, "B_MPV Prowizja", false, ref toolTipError);
                declarationRange[i, 34] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].MPP, "MPP", false, ref toolTipError);
                declarationRange[i, 35] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].KorektaPodstawyOpodatkowania, "KorektaPodstawyOpodatkowania", false, ref toolTipError);
                declarationRange[i, 36] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_10, "K_10", false, ref toolTipError);
                declarationRange[i, 37] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_11, "K_11", false, ref toolTipError);
                declarationRange[i, 38] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_12, "K_12", false, ref toolTipError);
                declarationRange[i, 39] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_13, "K_13", false, ref toolTipError);
                declarationRange[i, 40] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_14, "K_14", false, ref toolTipError);
                // Amount pairs like K_15/K_16 share one required flag computed from both values.
                // Single fields such as K_10 to K_14, K_21, K_22 and K_33 to K_36 are never
                // required.
                declarationRange[i, 41] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_15, "K_15", isRequired(model.Sprzedaz[i].K_15, model.Sprzedaz[i].K_16), ref toolTipError);
                declarationRange[i, 42] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_16, "K_16", isRequired(model.Sprzedaz[i].K_15, model.Sprzedaz[i].K_16), ref toolTipError);
                declarationRange[i, 43] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_17, "K_17", isRequired(model.Sprzedaz[i].K_17, model.Sprzedaz[i].K_18), ref toolTipError);
                declarationRange[i, 44] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_18, "K_18", isRequired(model.Sprzedaz[i].K_17, model.Sprzedaz[i].K_18), ref toolTipError);
                declarationRange[i, 45] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_19, "K_19", isRequired(model.Sprzedaz[i].K_19, model.Sprzedaz[i].K_20), ref toolTipError);
                declarationRange[i, 46] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_20, "K_20", isRequired(model.Sprzedaz[i].K_19, model.Sprzedaz[i].K_20), ref toolTipError);
                declarationRange[i, 47] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_21, "K_21", false, ref toolTipError);
                declarationRange[i, 48] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_22, "K_22", false, ref toolTipError);
                declarationRange[i, 49] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_23, "K_23", isRequired(model.Sprzedaz[i].K_23, model.Sprzedaz[i].K_24), ref toolTipError);
                declarationRange[i, 50] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_24, "K_24", isRequired(model.Sprzedaz[i].K_23, model.Sprzedaz[i].K_24), ref toolTipError);
                declarationRange[i, 51] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_25, "K_25", isRequired(model.Sprzedaz[i].K_25, model.Sprzedaz[i].K_26), ref toolTipError);
                declarationRange[i, 52] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_26, "K_26", isRequired(model.Sprzedaz[i].K_25, model.Sprzedaz[i].K_26), ref toolTipError);
                declarationRange[i, 53] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_27, "K_27", isRequired(model.Sprzedaz[i].K_27, model.Sprzedaz[i].K_28), ref toolTipError);
                declarationRange[i, 54] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_28, "K_28", isRequired(model.Sprzedaz[i].K_27, model.Sprzedaz[i].K_28), ref toolTipError);
                declarationRange[i, 55] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_29, "K_29", isRequired(model.Sprzedaz[i].K_29, model.Sprzedaz[i].K_30), ref toolTipError);
                declarationRange[i, 56] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_30, "K_30", isRequired(model.Sprzedaz[i].K_29, model.Sprzedaz[i].K_30), ref toolTipError);
                declarationRange[i, 57] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_31, "K_31", isRequired(model.Sprzedaz[i].K_31, model.Sprzedaz[i].K_32), ref toolTipError);
                declarationRange[i, 58] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_32, "K_32", isRequired(model.Sprzedaz[i].K_31, model.Sprzedaz[i].K_32), ref toolTipError);
                declarationRange[i, 59] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_33, "K_33", false, ref toolTipError);
                declarationRange[i, 60] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_34, "K_34", false, ref toolTipError);
                declarationRange[i, 61] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_35, "K_35", false, ref toolTipError);
                declarationRange[i, 62] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_36, "K_36", false, ref toolTipError);
                declarationRange[i, 63] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].SprzedazVAT_Marza, "SprzedazVAT Marza", false, ref toolTipError);


                // The error cell is written only when there is converter text or an entry Error. A
                // newline separates the two only when converter text exists. Example: "X" and "Y"
                // give "X\nY", while "" and "Y" give "Y". With neither, column A of that row stays
                // null.
                if (!String.IsNullOrEmpty(toolTipError) || !String.IsNullOrEmpty(model.Sprzedaz[i].Error))
                    declarationRange[i, 0] = toolTipError + (toolTipError == "" ? "" : "\n") + model.Sprzedaz[i].Error;

            }

            return declarationRange;
        }

        /// <summary>
        /// Mapowanie definicji JPK na plik Excel
        /// </summary>
        /// <returns>Mapa dla deklaracji</returns>
        private object[,] getZakup()
        {
            // One array row per purchase entry, 22 columns, matching A:V in saveZakup. Column 0
            // holds the error text, so DowodZakupu sits in column 5 (F) and NrDostawcy in column 3
            // (D), the two columns TestZakup compares.
            var declarationRange = new object[model.Zakup.Count, 22];

            for (int i = 0; i < (model.Zakup.Count); i++)
            {

                // Reset per entry, as in getSprzedaz, so each row's error cell reflects only its
                // own fields.
                string toolTipError = "";
                
                declarationRange[i, 1] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].LpZakupu, "Lp Zakupu", true, ref toolTipError);
                declarationRange[i, 2] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].KodKrajuNadaniaTIN, "Kod Kraju Nadania TIN", false, ref toolTipError);
                declarationRange[i, 3] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].NrDostawcy, "Nr Dostawcy", true, ref toolTipError);
                declarationRange[i, 4] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].NazwaDostawcy, "Nazwa Dostawcy", true, ref toolTipError);
                declarationRange[i, 5] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].DowodZakupu, "Dowod Zakupu", true, ref toolTipError);
                declarationRange[i, 6] = JPK.TypeConverter.JpkDate.ToString(model.Zakup[i].DataZakupu, "Data Zakupu", true, ref toolTipError);
                declarationRange[i, 7] = JPK.TypeConverter.JpkDate.ToString(model.Zakup[i].DataWplywu, "Data Wplywu", false, ref toolTipError);
                declarationRange[i, 8] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].DokumentZakupu, "Dokument Zakupu", false, ref toolTipError);
                // MPP and IMP here go through TWybor1 rather than JpkKwota, unlike the sales MPP
                // column.
                declarationRange[i, 9] = JPK.TypeConverter.TWybor1.ToString(model.Zakup[i].MPP, "MPP", false, ref toolTipError);
                declarationRange[i, 10] = JPK.TypeConverter.TWybor1.ToString(model.Zakup[i].IMP, "IMP", false, ref toolTipError);
                // K_40/K_41 and K_42/K_43 are checked as pairs with a shared required flag. K_44
                // to K_47, the _Netto fields and ZakupVATMarza are never required.
                declarationRange[i, 11] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_40, "K_40", isRequired(model.Zakup[i].K_40, model.Zakup[i].K_41), ref toolTipError);
                declarationRange[i, 12] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_41, "K_41", isRequired(model.Zakup[i].K_40, model.Zakup[i].K_41), ref toolTipError);
                declarationRange[i, 13] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_42, "K_42", isRequired(model.Zakup[i].K_42, model.Zakup[i].K_43), ref toolTipError);
                declarationRange[i, 14] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_43, "K_43", isRequired(model.Zakup[i].K_42, model.Zakup[i].K_43), ref toolTipError);
                declarationRange[i, 15] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_44, "K_44", false, ref toolTipError);
                declarationRange[i, 16] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_45, "K_45", false, ref toolTipError);
                declarationRange[i, 17] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_46, "K_46", false, ref toolTipError);
                declarationRange[i, 18] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_46_Netto, "K_46_NETTO", false, ref toolTipError);
                declarationRange[i, 19] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_47, "K_47", false, ref toolTipError);
                declarationRange[i, 20] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_47_Netto, "K_47_NETTO", false, ref toolTipError);
                declarationRange[i, 21] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].ZakupVATMarza, "Zakup VAT Marza", false, ref toolTipError);


                // Same joining rule as in getSprzedaz. Example: converter text "X" with no entry
                // Error gives "X\n" followed by the Error value, which adds nothing when it is
                // empty or null.
                if (!String.IsNullOrEmpty(toolTipError) || !String.IsNullOrEmpty(model.Zakup[i].Error))
                    declarationRange[i, 0] = toolTipError + (toolTipError == "" ? "" : "\n") + model.Zakup[i].Error;

            }

            return declarationRange;
        }
    }
}
