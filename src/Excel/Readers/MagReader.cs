/*
 * Reads a JPK_MAG Excel workbook into a MagModel and writes validation results back into the same
 * file. ReadExcel opens the package and runs one reader per worksheet in a fixed order: the header
 * sheet, then a summary sheet and a line-item sheet for each of the PZ, WZ, RW and MM document
 * types, and finally the validation sheet. Each reader converts cells through the JPK type
 * converters, collects messages in a string passed by ref, and records failures on the model. The
 * summary readers also write each sheet's row count and value total back into that sheet. All
 * readers share the model and the open workbook, so each one depends on ReadExcel having created
 * them first.
 */
using System;
using System.IO;
using OfficeOpenXml;
using JPK.Helpers;
using JPK.Models.MAG;

namespace JPK.Excel.Readers
{
    /// <summary>
    /// The workbook is taken from the path given to the constructor. It is opened, read and saved
    /// in a single ReadExcel pass, and the result is exposed through getModel.
    /// </summary>
    public class MagReader: Reader
    {

        /// <summary>
        /// Recreated on every ReadExcel call. Every get method appends to its lists and error
        /// fields, and saveWalidacja reads those error fields back, so this field is the only state
        /// the steps share.
        /// </summary>
        private JPK.Models.MAG.MagModel model;

        /// <summary>
        /// Only stores the path in the inherited field. The file is not opened or checked until
        /// ReadExcel runs.
        /// </summary>
        public MagReader(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
        }

        /// <summary>
        /// Returns null; this reader supplies no test data.
        /// </summary>
        public override string TestData()
        {
            return null;
        }


        /// <summary>
        /// Returns true when any step marked the header as failed (HasError), not when reading
        /// succeeded, so callers must read the result as "has errors". The order matters:
        /// getNaglowek assigns Naglowek.Error with "=", so later steps that append with "+=" must
        /// run after it, and saveWalidacja must run last because it copies every section's Error
        /// text into the validation sheet.
        /// </summary>
        protected override bool ReadExcel()
        {
            // A fresh model keeps lists from a previous call from leaking in, so the Liczba counts
            // written later equal the rows read in this run.
            model = new JPK.Models.MAG.MagModel();
            excelPackage = new ExcelPackage(new System.IO.FileInfo(this.xlsxPath));
            excelWorkBook = excelPackage.Workbook;
            this.getNaglowek();
            this.getPzWartosc();
            this.getPzWiersz();
            this.getWzWartosc();
            this.getWzWiersz();
            this.getRwWartosc();
            this.getRwWiersz();
            this.getMmWartosc();
            this.getMmWiersz();
            // Runs after all readers so the per-section error texts it copies are final.
            this.saveWalidacja();
            // Writes back everything the readers changed: the B4 creation timestamp, the rewritten
            // column A error markers, and the count and sum cells. This save still happens when
            // saveWalidacja finds no validation sheet.
            excelPackage.Save();            
            // Header failures, per-row failures reported through SetErrorColumn, sum conversion
            // failures and the licence check all end up in this one flag.
            return model.Naglowek.HasError;
        }

        /// <summary>
        /// Copies each section's error text into column B of the validation sheet: header in B2,
        /// entity data in B3, then the PZ, WZ, RW and MM summary errors in B6, B9, B12 and B15.
        /// Line-item sheets have no cell of their own here. Their messages, if any, go into
        /// Naglowek.Error and appear in B2.
        /// </summary>
        private void saveWalidacja()
        {
            ExcelWorksheet workSheet = this.getWorkSheet(this.excelWorkBook, (int)LP.Walidacja, "Walidacja");
            // A missing validation sheet is reported to the user and the error texts are not
            // written, but ReadExcel still saves the workbook and returns the flag.
            if (workSheet == null)
            {
                System.Windows.MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja")); 
                return;
            }
            // Protection is lifted before the cells are written; the other readers do the same on
            // their sheets.
            workSheet.Protection.IsProtected = false;
            workSheet.Cells[2, 2].Value = model.Naglowek.Error;
            workSheet.Cells[3, 2].Value = model.Podmiot.Error;
            workSheet.Cells[6, 2].Value = model.PzWartoscCtrl.Error;
            workSheet.Cells[9, 2].Value = model.WzWartoscCtrl.Error;
            workSheet.Cells[12, 2].Value = model.RwWartoscCtrl.Error;
            workSheet.Cells[15, 2].Value = model.MmWartoscCtrl.Error;
            // Wrapping the whole B2:B15 block lets multi-line error texts show in full, including
            // the rows between the ones written here.
            ExcelWorksheetExtension.RangeWrape(workSheet, "B2:B15");
            this.CloseWorkSheet(workSheet);
        }


        /// <summary>
        /// Reads the header sheet in two groups, each with its own error accumulator. Form codes,
        /// variant, purpose, dates, currency and office code come from column B and feed
        /// Naglowek.Error. Entity and address fields, plus the warehouse, come from column E and
        /// feed Podmiot.Error. A licence check on the NIP then runs. Any failure in either group
        /// sets Naglowek.HasError.
        /// </summary>
        private void getNaglowek()
        {
            ExcelWorksheet workSheet = this.getWorkSheet(this.excelWorkBook, (int)LP.Naglowek, "Nagłówek");
            // This sheet is used without a null check, so the header sheet must exist at index
            // LP.Naglowek.
            workSheet.Protection.IsProtected = false;
            // Each converter call appends its own message to this string when a cell fails, so one
            // string gathers all problems for the group.
            string errors = "";
            this.model.Naglowek.KodFormularza.Value = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("B5"), "Kod Formularza", true, ref errors);
            this.model.Naglowek.KodFormularza.KodSystemowy = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("B6"), "Kod Systemowy", true, ref errors);
            this.model.Naglowek.KodFormularza.WersjaSchemy = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("B7"), "Wersja Schemy", true, ref errors);
            this.model.Naglowek.WariantFormularza = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("B8"), "Wariant Formularza", true, ref errors);
            this.model.Naglowek.CelZlozenia = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("B10"), "Cel Zlozenia", true, ref errors);
            // The creation timestamp is taken from the clock rather than the sheet, then written
            // to B4 so the saved file shows the value that was used.
            this.model.Naglowek.DataWytworzeniaJPK = JPK.TypeConverter.JpkDate.ToString(DateTime.Now);
            ExcelWorksheetExtension.SetRangeValue(workSheet, "B4", this.model.Naglowek.DataWytworzeniaJPK);
            this.model.Naglowek.DataOd = JPK.TypeConverter.JpkDate.ToString(workSheet.GetRange("B12"), "Data Od", true, ref errors);
            this.model.Naglowek.DataDo = JPK.TypeConverter.JpkDate.ToString(workSheet.GetRange("B13"), "Data Do", true, ref errors);
            this.model.Naglowek.DomyslnyKodWaluty = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("B15"), "DomyslnyKodWaluty", true, ref errors);
            this.model.Naglowek.KodUrzedu = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("B17"), "Kod Urzedu", true, ref errors);
            // Errors are cleared after being stored so the next group's messages start empty and
            // go only to Podmiot.Error.
            if (errors != "")
            {
                this.model.Naglowek.Error = errors;
                this.model.Naglowek.HasError = true;
                errors = "";
            }
            // REGON, Ulica and Nr Lokalu pass false as the boolean argument, while every other
            // field in this group passes true.
            this.model.Podmiot.NIP = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("E6"), "NIP", true, ref errors);
            this.model.Podmiot.PelnaNazwa = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("E5"), "Pelna Nazwa", true, ref errors);
            this.model.Podmiot.REGON = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("E7"), "REGON", false, ref errors);
            this.model.Podmiot.KodKraju = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("E18"), "Kod Kraju", true, ref errors);
            this.model.Podmiot.Wojewodztwo = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("E17"), "Wojewodztwo", true, ref errors);
            this.model.Podmiot.Powiat = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("E16"), "Powiat", true, ref errors);
            this.model.Podmiot.Gmina = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("E15"), "Gmina", true, ref errors);
            this.model.Podmiot.Ulica = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("E9"), "Ulica", false, ref errors);
            this.model.Podmiot.NrDomu = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("E10"), "Nr Domu", true, ref errors);
            this.model.Podmiot.NrLokalu = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("E11"), "Nr Lokalu", false, ref errors);
            this.model.Podmiot.Miejscowosc = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("E12"), "Miejscowosc", true, ref errors);
            this.model.Podmiot.KodPocztowy = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("E13"), "Kod Pocztowy", true, ref errors);
            this.model.Podmiot.Poczta = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("E14"), "Poczta", true, ref errors);
            // The warehouse is stored on the model itself but read in the Podmiot group, so a
            // failure here shows in Podmiot.Error.
            this.model.Magazyn = JPK.TypeConverter.JpkString.ToString(workSheet.GetRange("E21"), "Magazyn", true, ref errors);
            if (errors != "")
            {
                // Podmiot failures still set the header flag, because ReadExcel reports only
                // Naglowek.HasError.
                this.model.Podmiot.Error = errors;
                this.model.Naglowek.HasError = true;
            }
            // The sheet is closed before the licence check, which reads only the model and
            // configuration.
            this.CloseWorkSheet(workSheet);
            // Fails only when both hold: the NIP read from E6 is not in the licensed list and the
            // client is not in demo mode. A demo client passes with any NIP. The message is
            // appended, so it follows any header errors already stored.
            if (!AppConfig.Client.NipList.Contains(model.Podmiot.NIP) && !AppConfig.Client.IsDemo)
            {
                model.Naglowek.HasError = true;
                model.Naglowek.Error += LanguageHelper.getName("msg", "brak_nip_w_licencji");
            }
        }

        /// <summary>
        /// Reads PZ summary rows from row 5 down, columns B–H. It rebuilds column A with per-row
        /// error markers and adds up the document values. It then stores the row count in A2 and
        /// the total in D2, and also on the model's control record.
        /// </summary>
        private void getPzWartosc()
        {
            // Only the total's conversion writes into this string; per-row problems go through err
            // and SetErrorColumn.
            string error = "";
            ExcelWorksheet workSheet = this.getWorkSheet(this.excelWorkBook, (int)LP.PzWartosc, "PZ Wartość");
            workSheet.Protection.IsProtected = false;
            // Rows 1–4 are the template heading, so data exists only when the last row is past 4.
            // Column A is cleared first so markers from an earlier run do not remain. The last row
            // is then recomputed, so the count reflects the sheet after the clearing.
            int lastRow = getLastRowId(workSheet);
            if (lastRow > 4)
            {
                ExcelWorksheetExtension.RangeClear(workSheet, "A5:A" + lastRow.ToString());
                lastRow = getLastRowId(workSheet);
            }
            // Example: data in rows 5–12 gives lastRow 12 and reads 8 rows. A sheet holding only
            // the heading skips the block, leaving the list empty and A2 and D2 unchanged.
            if (lastRow > 4)
            {
                // Demo clients read at most DemoCreatorLinesNo rows. Example: with a limit of 10
                // and lastRow 20, lastRow becomes 14 and rows 5–14 are read. The extra rows are
                // ignored and get no error marker.
                if (AppConfig.Client.IsDemo && lastRow > 4 + AppConfig.DemoCreatorLinesNo) lastRow = 4 + AppConfig.DemoCreatorLinesNo;
                double sum = 0.0;
                // B–H gives seven columns, indexed 0–6 below in sheet order: number, date, value,
                // receipt date, supplier, invoice number, invoice date.
                object[,] range = workSheet.GetRange("B5:H" + lastRow.ToString()) as object[,];
                // One buffer row per sheet row. SetErrorColumn fills it and it is written back to
                // column A after the loop.
                object[,] errTab = new object[range.GetLength(0), 2];
                for (int i = 0; i < range.GetLength(0); i++)
                {
                    // Reset for each row so a row's marker shows only its own problems.
                    string err = "";
                    JPK.Models.MAG.PzWartoscItem item = new JPK.Models.MAG.PzWartoscItem();
                    item.NumerPZ = JPK.TypeConverter.JpkString.ToString(range[i, 0], "Numer", true, ref err);
                    item.DataPZ = JPK.TypeConverter.JpkDate.ToString(range[i, 1], "Data", true, ref err);
                    item.WartoscPZ = JPK.TypeConverter.JpkKwota.ToString(range[i, 2], "Wartosc", true, ref err);
                    item.DataOtrzymaniaPZ = JPK.TypeConverter.JpkDate.ToString(range[i, 3], "Data Otrzymania", true, ref err);
                    item.Dostawca = JPK.TypeConverter.JpkString.ToString(range[i, 4], "Dostawca", true, ref err);
                    item.NumerFaPZ = JPK.TypeConverter.JpkString.ToString(range[i, 5], "Numer Faktury", false, ref err);
                    item.DataFaPZ = JPK.TypeConverter.JpkDate.ToString(range[i, 6], "Data Faktury", false, ref err);
                    // Called for every row, including rows with empty err. It gets the header
                    // object, errTab and the row index, so the row's marker is placed in
                    // errTab[i].
                    SetErrorColumn(workSheet, model.Naglowek, errTab, i, err);
                    // The sum uses the converted value string, not the raw cell. Example: rows
                    // worth 100.50 and 20 give a sum of 120.5.
                    double itemD = Helpers.Converters.ToDouble(item.WartoscPZ);
                    sum += itemD;
                    this.model.PzWartosc.Add(item);
                }
                // Written after the loop, in one call, from the filled buffer.
                ExcelWorksheetExtension.SetRangeValue(workSheet, "A5:A" + (lastRow + 1).ToString(), errTab);
                ExcelWorksheetExtension.RangeWrape(workSheet, "A5:A" + lastRow.ToString());
                // Since the model is fresh per run, this equals the number of rows read, after any
                // demo limit.
                this.model.PzWartoscCtrl.LiczbaPZ = model.PzWartosc.Count.ToString();
                // The double total is converted back through JpkKwota, and any failure lands in
                // error and so in PzWartoscCtrl.Error.
                this.model.PzWartoscCtrl.SumaPZ = JPK.TypeConverter.JpkKwota.ToString(sum, "Suma PZ", true, ref error);
                // Cells[2,1] is A2 and Cells[2,4] is D2. D2 gets the total parsed back to a number
                // so the sheet holds a numeric value, e.g. 120.5.
                workSheet.Cells[2, 1].Value = this.model.PzWartoscCtrl.LiczbaPZ;
                workSheet.Cells[2, 4].Value = JPK.TypeConverter.JpkKwota.ToDouble(this.model.PzWartoscCtrl.SumaPZ);
            }
            if (error != "")
            {
                this.model.PzWartoscCtrl.Error = error;
                this.model.Naglowek.HasError = true;
            }
            this.CloseWorkSheet(workSheet);
        }

        /// <summary>
        /// Reads PZ line items from columns B–H starting at row 5. It uses the same clearing, demo
        /// limit and column A marker steps as the summary reader, but computes no count or total.
        /// Rows are appended to model.PzWiersz in sheet order.
        /// </summary>
        private void getPzWiersz()
        {
            string error = "";
            ExcelWorksheet workSheet = this.getWorkSheet(this.excelWorkBook, (int)LP.PzWiersz, "PZ Wiersz");
            workSheet.Protection.IsProtected = false;
            int lastRow = getLastRowId(workSheet);
            if (lastRow > 4)
            {
                ExcelWorksheetExtension.RangeClear(workSheet, "A5:A" + lastRow.ToString());
                lastRow = getLastRowId(workSheet);
            }
            if (lastRow > 4)
            {
                if (AppConfig.Client.IsDemo && lastRow > 4 + AppConfig.DemoCreatorLinesNo) lastRow = 4 + AppConfig.DemoCreatorLinesNo;
                // The seven columns, indexed 0–6, hold number, product code, product name,
                // quantity received, unit, unit price and line value.
                object[,] range = workSheet.GetRange("B5:H" + lastRow.ToString()) as object[,];
                object[,] errTab = new object[range.GetLength(0), 2];
                for (int i = 0; i < range.GetLength(0); i++)
                {
                    string err = "";
                    JPK.Models.MAG.PzWierszItem item = new JPK.Models.MAG.PzWierszItem();
                    item.Numer2PZ = JPK.TypeConverter.JpkString.ToString(range[i, 0], "Numer", true, ref err);
                    // Product code passes false as the boolean argument; the other six fields pass
                    // true.
                    item.KodTowaruPZ = JPK.TypeConverter.JpkString.ToString(range[i, 1], "Kod Towaru", false, ref err);
                    item.NazwaTowaruPZ = JPK.TypeConverter.JpkString.ToString(range[i, 2], "Nazwa Towaru", true, ref err);
                    item.IloscPrzyjetaPZ = JPK.TypeConverter.JpkIlosc.ToString(range[i, 3], "Ilość Przyjęta", true, ref err);
                    item.JednostkaMiaryPZ = JPK.TypeConverter.JpkString.ToString(range[i, 4], "Jednostka Miary", true, ref err);
                    item.CenaJednPZ = JPK.TypeConverter.JpkKwota.ToString(range[i, 5], "Cena Jedn.", true, ref err);
                    item.WartoscPozycjiPZ = JPK.TypeConverter.JpkKwota.ToString(range[i, 6], "Wartość Pozycji", true, ref err);
                    SetErrorColumn(workSheet, model.Naglowek, errTab, i, err);
                    this.model.PzWiersz.Add(item);
                }
                ExcelWorksheetExtension.SetRangeValue(workSheet, "A5:A" + (lastRow + 1).ToString(), errTab);
                ExcelWorksheetExtension.RangeWrape(workSheet, "A5:A" + lastRow.ToString());
            }
            if (error != "")
            {
                this.model.Naglowek.Error += error;
                this.model.Naglowek.HasError = true;
            }
            this.CloseWorkSheet(workSheet);
        }

        /// <summary>
        /// Reads WZ summary rows from columns B–H starting at row 5. It uses the same steps as the
        /// PZ summary reader, with recipient in place of supplier, and writes the row count to A2
        /// and the value total to D2.
        /// </summary>
        private void getWzWartosc()
        {
            string error = "";
            ExcelWorksheet workSheet = this.getWorkSheet(this.excelWorkBook, (int)LP.WzWartosc, "WZ Wartość");
            workSheet.Protection.IsProtected = false;
            int lastRow = getLastRowId(workSheet);
            if (lastRow > 4)
            {
                ExcelWorksheetExtension.RangeClear(workSheet, "A5:A" + lastRow.ToString());
                lastRow = getLastRowId(workSheet);
            }
            if (lastRow > 4)
            {
                if (AppConfig.Client.IsDemo && lastRow > 4 + AppConfig.DemoCreatorLinesNo) lastRow = 4 + AppConfig.DemoCreatorLinesNo;
                double sum = 0.0;
                object[,] range = workSheet.GetRange("B5:H" + lastRow.ToString()) as object[,];
                object[,] errTab = new object[range.GetLength(0), 1];
                for (int i = 0; i < range.GetLength(0); i++)
                {
                    string err = "";
                    JPK.Models.MAG.WzWartoscItem item = new JPK.Models.MAG.WzWartoscItem();
                    // Columns 0–6 hold number, date, value, issue date, recipient, invoice number
                    // and invoice date.
                    item.NumerWZ = JPK.TypeConverter.JpkString.ToString(range[i, 0], "Numer", true, ref err);
                    item.DataWZ = JPK.TypeConverter.JpkDate.ToString(range[i, 1], "Data", true, ref err);
                    item.WartoscWZ = JPK.TypeConverter.JpkKwota.ToString(range[i, 2], "Wartość", true, ref err);
                    item.DataWydaniaWZ = JPK.TypeConverter.JpkDate.ToString(range[i, 3], "Data Wydania", true, ref err);
                    item.OdbiorcaWZ = JPK.TypeConverter.JpkString.ToString(range[i, 4], "Odbiorca", true, ref err);
                    item.NumerFaWZ = JPK.TypeConverter.JpkString.ToString(range[i, 5], "Numer Faktury", false, ref err);
                    item.DataFaWZ = JPK.TypeConverter.JpkDate.ToString(range[i, 6], "Data Faktury", false, ref err);                   
                    SetErrorColumn(workSheet, model.Naglowek, errTab, i, err);
                    double itemD = Helpers.Converters.ToDouble(item.WartoscWZ);
                    sum += itemD;
                    this.model.WzWartosc.Add(item);
                }
                ExcelWorksheetExtension.SetRangeValue(workSheet, "A5:A" + (lastRow + 1).ToString(), errTab);
                ExcelWorksheetExtension.RangeWrape(workSheet, "A5:A" + lastRow.ToString());
                // The count and total are stored on WzWartoscCtrl, and any total conversion error
                // goes to its Error, which saveWalidacja puts in B9.
                this.model.WzWartoscCtrl.LiczbaWZ = this.model.WzWartosc.Count.ToString();
                this.model.WzWartoscCtrl.SumaWZ = JPK.TypeConverter.JpkKwota.ToString(sum, "Suma WZ", true, ref error);
                workSheet.Cells[2, 1].Value = this.model.WzWartoscCtrl.LiczbaWZ;
                workSheet.Cells[2, 4].Value = JPK.TypeConverter.JpkKwota.ToDouble(this.model.WzWartoscCtrl.SumaWZ);
            }
            if (error != "")
            {
                this.model.WzWartoscCtrl.Error = error;
                this.model.Naglowek.HasError = true;
            }
            this.CloseWorkSheet(workSheet);
        }

 

        /// <summary>
        /// Reads WZ line items from columns B–H starting at row 5 into model.WzWiersz. It uses the
        /// same clearing, demo limit and column A marker steps as the other line-item readers.
        /// </summary>
        private void getWzWiersz()
        {
            string error = "";
            ExcelWorksheet workSheet = this.getWorkSheet(this.excelWorkBook, (int)LP.WzWiersz, "WZ Wiersz");
            workSheet.Protection.IsProtected = false;
            int lastRow = getLastRowId(workSheet);
            if (lastRow > 4)
            {
                ExcelWorksheetExtension.RangeClear(workSheet, "A5:A" + lastRow.ToString());
                lastRow = getLastRowId(workSheet);
            }
            if (lastRow > 4)
            {
                if (AppConfig.Client.IsDemo && lastRow > 4 + AppConfig.DemoCreatorLinesNo) lastRow = 4 + AppConfig.DemoCreatorLinesNo;
                object[,] range = workSheet.GetRange("B5:H" + lastRow.ToString()) as object[,];
                object[,] errTab = new object[range.GetLength(0), 2];
                for (int i = 0; i < range.GetLength(0); i++)
                {
                    string err = "";
                    JPK.Models.MAG.WzWierszItem item = new JPK.Models.MAG.WzWierszItem();
                    item.Numer2WZ = JPK.TypeConverter.JpkString.ToString(range[i, 0], "Numer", true, ref err);
                    item.KodTowaruWZ = JPK.TypeConverter.JpkString.ToString(range[i, 1], "Kod Towaru", false, ref err);
                    item.NazwaTowaruWZ = JPK.TypeConverter.JpkString.ToString(range[i, 2], "Nazwa Towaru", true, ref err);
                    // Quantity goes through JpkIlosc while price and line value go through
                    // JpkKwota, so quantities and amounts are converted by different rules.
                    item.IloscWydanaWZ = JPK.TypeConverter.JpkIlosc.ToString(range[i, 3], "Ilość Wydana", true, ref err);
                    item.JednostkaMiaryWZ = JPK.TypeConverter.JpkString.ToString(range[i, 4], "Jednostka Miary", true, ref err);
                    item.CenaJednWZ = JPK.TypeConverter.JpkKwota.ToString(range[i, 5], "Cena Jedn.", true, ref err);
                    item.WartoscPozycjiWZ = JPK.TypeConverter.JpkKwota.ToString(range[i, 6], "Wartość Pozycji", true, ref err);
                    SetErrorColumn(workSheet, model.Naglowek, errTab, i, err);
                    this.model.WzWiersz.Add(item);
                }
                ExcelWorksheetExtension.SetRangeValue(workSheet, "A5:A" + (lastRow + 1).ToString(), errTab);
                ExcelWorksheetExtension.RangeWrape(workSheet, "A5:A" + lastRow.ToString());
            }
            if (error != "")
            {
                this.model.Naglowek.Error = error;
                this.model.Naglowek.HasError = true;
            }
            this.CloseWorkSheet(workSheet);
        }

        /// <summary>
        /// Reads RW summary rows, which use six columns, B–G, rather than seven. It clears and
        /// rebuilds column A, sums the values, and writes the row count to A2 and the total to D2.
        /// </summary>
        private void getRwWartosc()
        {
            string error = "";
            ExcelWorksheet workSheet = this.getWorkSheet(this.excelWorkBook, (int)LP.RwWartosc, "RW Wartość");
            workSheet.Protection.IsProtected = false;
            int lastRow = getLastRowId(workSheet);
            if (lastRow > 4)
            {
                ExcelWorksheetExtension.RangeClear(workSheet, "A5:A" + lastRow.ToString());
                lastRow = getLastRowId(workSheet);
            }
            if (lastRow > 4)
            {
                if (AppConfig.Client.IsDemo && lastRow > 4 + AppConfig.DemoCreatorLinesNo) lastRow = 4 + AppConfig.DemoCreatorLinesNo;
                double sum = 0.0;
                // Columns 0–5 hold number, date, value, issue date, source and destination. Source
                // and destination both pass false as the boolean argument.
                object[,] range = workSheet.GetRange("B5:G" + lastRow.ToString()) as object[,];
                object[,] errTab = new object[range.GetLength(0), 2];
                for (int i = 0; i < range.GetLength(0); i++)
                {
                    string err = "";
                    JPK.Models.MAG.RwWartoscItem item = new JPK.Models.MAG.RwWartoscItem();
                    item.NumerRW = JPK.TypeConverter.JpkString.ToString(range[i, 0], "Numer", true, ref err);
                    item.DataRW = JPK.TypeConverter.JpkDate.ToString(range[i, 1], "Data", true, ref err);
                    item.WartoscRW = JPK.TypeConverter.JpkKwota.ToString(range[i, 2], "Wartość", true, ref err);
                    item.DataWydaniaRW = JPK.TypeConverter.JpkDate.ToString(range[i, 3], "Data Wydania", true, ref err);
                    item.SkadRW = JPK.TypeConverter.JpkString.ToString(range[i, 4], "Skąd", false, ref err);
                    item.DokadRW = JPK.TypeConverter.JpkString.ToString(range[i, 5], "Dokąd", false, ref err);
                    SetErrorColumn(workSheet, model.Naglowek, errTab, i, err);
                    double itemD = Helpers.Converters.ToDouble(item.WartoscRW);
                    sum += itemD;
                    this.model.RwWartosc.Add(item);
                }
                ExcelWorksheetExtension.SetRangeValue(workSheet, "A5:A" + (lastRow + 1).ToString(), errTab);
                ExcelWorksheetExtension.RangeWrape(workSheet, "A5:A" + lastRow.ToString());
                // Stored on RwWartoscCtrl, whose Error saveWalidacja copies to B12.
                this.model.RwWartoscCtrl.LiczbaRW = this.model.RwWartosc.Count.ToString();
                this.model.RwWartoscCtrl.SumaRW = JPK.TypeConverter.JpkKwota.ToString(sum, "Suma RW", true, ref error);
                workSheet.Cells[2, 1].Value = this.model.RwWartoscCtrl.LiczbaRW;
                workSheet.Cells[2, 4].Value = JPK.TypeConverter.JpkKwota.ToDouble(this.model.RwWartoscCtrl.SumaRW);
            }
            if (error != "")
            {
                this.model.RwWartoscCtrl.Error = error;
                this.model.Naglowek.HasError = true;
            }
            this.CloseWorkSheet(workSheet);
        }
        /// <summary>
        /// Reads RW line items from columns B–H starting at row 5 into model.RwWiersz, with the
        /// same column layout as the other line-item sheets: number, code, name, quantity issued,
        /// unit, unit price, line value.
        /// </summary>
        private void getRwWiersz()
        {
            string error = "";
            ExcelWorksheet workSheet = this.getWorkSheet(this.excelWorkBook, (int)LP.RwWiersz, "RW Wiersz");
            workSheet.Protection.IsProtected = false;
            int lastRow = getLastRowId(workSheet);
            if (lastRow > 4)
            {
                ExcelWorksheetExtension.RangeClear(workSheet, "A5:A" + lastRow.ToString());
                lastRow = getLastRowId(workSheet);
            }
            if (lastRow > 4)
            {
                if (AppConfig.Client.IsDemo && lastRow > 4 + AppConfig.DemoCreatorLinesNo) lastRow = 4 + AppConfig.DemoCreatorLinesNo;
                object[,] range = workSheet.GetRange("B5:H" + lastRow.ToString()) as object[,];
                object[,] errTab = new object[range.GetLength(0), 2];
                for (int i = 0; i < range.GetLength(0); i++)
                {
                    string err = "";
                    JPK.Models.MAG.RwWierszItem item = new JPK.Models.MAG.RwWierszItem();
                    item.Numer2RW = JPK.TypeConverter.JpkString.ToString(range[i, 0], "Numer", true, ref err);
                    item.KodTowaruRW = JPK.TypeConverter.JpkString.ToString(range[i, 1], "Kod Towaru", false, ref err);
                    item.NazwaTowaruRW = JPK.TypeConverter.JpkString.ToString(range[i, 2], "Nazwa Towaru", true, ref err);
                    item.IloscWydanaRW = JPK.TypeConverter.JpkIlosc.ToString(range[i, 3], "Ilość Wydana", true, ref err);
                    item.JednostkaMiaryRW = JPK.TypeConverter.JpkString.ToString(range[i, 4], "Jednostka Miary", true, ref err);
                    item.CenaJednRW = JPK.TypeConverter.JpkKwota.ToString(range[i, 5], "Cena Jedn.", true, ref err);
                    item.WartoscPozycjiRW = JPK.TypeConverter.JpkKwota.ToString(range[i, 6], "Wartość Pozycji", true, ref err);
                    SetErrorColumn(workSheet, model.Naglowek, errTab, i, err);
                    this.model.RwWiersz.Add(item);
                }
                ExcelWorksheetExtension.SetRangeValue(workSheet, "A5:A" + (lastRow + 1).ToString(), errTab);
                ExcelWorksheetExtension.RangeWrape(workSheet, "A5:A" + lastRow.ToString());
            }
            if (error != "")
            {
                this.model.Naglowek.Error += error;
                this.model.Naglowek.HasError = true;
            }
            this.CloseWorkSheet(workSheet);
        }

        /// <summary>
        /// Reads MM summary rows from the six columns B–G, using the same layout and steps as the
        /// RW summary reader. Count and total go to A2 and D2 and to MmWartoscCtrl.
        /// </summary>
        private void getMmWartosc()
        {
            string error = "";
            ExcelWorksheet workSheet = this.getWorkSheet(this.excelWorkBook, (int)LP.MmWartosc, "MM Wartość");
            workSheet.Protection.IsProtected = false;
            int lastRow = getLastRowId(workSheet);
            if (lastRow > 4)
            {
                ExcelWorksheetExtension.RangeClear(workSheet, "A5:A" + lastRow.ToString());
                lastRow = getLastRowId(workSheet);
            }
            if (lastRow > 4)
            {
                if (AppConfig.Client.IsDemo && lastRow > 4 + AppConfig.DemoCreatorLinesNo) lastRow = 4 + AppConfig.DemoCreatorLinesNo;
                double sum = 0.0;
                // Columns 0–5 hold number, date, value, issue date, source and destination.
                object[,] range = workSheet.GetRange("B5:G" + lastRow.ToString()) as object[,];
                object[,] errTab = new object[range.GetLength(0), 2];
                for (int i = 0; i < range.GetLength(0); i++)
                {
                    string err = "";
                    JPK.Models.MAG.MmWartoscItem item = new JPK.Models.MAG.MmWartoscItem();
                    item.NumerMM = JPK.TypeConverter.JpkString.ToString(range[i, 0], "Numer", true, ref err);
                    item.DataMM = JPK.TypeConverter.JpkDate.ToString(range[i, 1], "Data", true, ref err);
                    item.WartoscMM = JPK.TypeConverter.JpkKwota.ToString(range[i, 2], "Wartość", true, ref err);
                    item.DataWydaniaMM = JPK.TypeConverter.JpkDate.ToString(range[i, 3], "Data Wydania", true, ref err);
                    item.SkadMM = JPK.TypeConverter.JpkString.ToString(range[i, 4], "Skąd", false, ref err);
                    item.DokadMM = JPK.TypeConverter.JpkString.ToString(range[i, 5], "Dokąd", false, ref err);
                    SetErrorColumn(workSheet, model.Naglowek, errTab, i, err);
                    double itemD = Helpers.Converters.ToDouble(item.WartoscMM);
                    sum += itemD;
                    this.model.MmWartosc.Add(item);
                }
                ExcelWorksheetExtension.SetRangeValue(workSheet, "A5:A" + (lastRow + 1).ToString(), errTab);
                ExcelWorksheetExtension.RangeWrape(workSheet, "A5:A" + lastRow.ToString());
                // MmWartoscCtrl.Error, filled only by the total conversion, is copied by
                // saveWalidacja to B15.
                this.model.MmWartoscCtrl.LiczbaMM = this.model.MmWartosc.Count.ToString();
                this.model.MmWartoscCtrl.SumaMM = JPK.TypeConverter.JpkKwota.ToString(sum, "Suma MM", true, ref error);
                workSheet.Cells[2, 1].Value = this.model.MmWartoscCtrl.LiczbaMM;
                workSheet.Cells[2, 4].Value = JPK.TypeConverter.JpkKwota.ToDouble(this.model.MmWartoscCtrl.SumaMM);
            }
            if (error != "")
            {
                this.model.MmWartoscCtrl.Error = error;
                this.model.Naglowek.HasError = true;
            }
            this.CloseWorkSheet(workSheet);
        }
        /// <summary>
        /// Reads MM line items from columns B–H starting at row 5 into model.MmWiersz. This is the
        /// last sheet reader, so saveWalidacja runs directly after it.
        /// </summary>
        private void getMmWiersz()
        {
            string error = "";
            ExcelWorksheet workSheet = this.getWorkSheet(this.excelWorkBook, (int)LP.MmWiersz, "MM Wiersz");
            workSheet.Protection.IsProtected = false;
            int lastRow = getLastRowId(workSheet);
            if (lastRow > 4)
            {
                ExcelWorksheetExtension.RangeClear(workSheet, "A5:A" + lastRow.ToString());
                lastRow = getLastRowId(workSheet);
            }
            if (lastRow > 4)
            {
                if (AppConfig.Client.IsDemo && lastRow > 4 + AppConfig.DemoCreatorLinesNo) lastRow = 4 + AppConfig.DemoCreatorLinesNo;
                object[,] range = workSheet.GetRange("B5:H" + lastRow.ToString()) as object[,];
                object[,] errTab = new object[range.GetLength(0), 2];
                for (int i = 0; i < range.GetLength(0); i++)
                {
                    string err = "";
                    JPK.Models.MAG.MmWierszItem item = new JPK.Models.MAG.MmWierszItem();
                    item.Numer2MM = JPK.TypeConverter.JpkString.ToString(range[i, 0], "Numer", true, ref err);
                    item.KodTowaruMM = JPK.TypeConverter.JpkString.ToString(range[i, 1], "Kod Towaru", false, ref err);
                    item.NazwaTowaruMM = JPK.TypeConverter.JpkString.ToString(range[i, 2], "Nazwa Towaru", true, ref err);
                    item.IloscWydanaMM = JPK.TypeConverter.JpkIlosc.ToString(range[i, 3], "Ilość Wydana", true, ref err);
                    item.JednostkaMiaryMM = JPK.TypeConverter.JpkString.ToString(range[i, 4], "Jednostka Miary", true, ref err);
                    item.CenaJednMM = JPK.TypeConverter.JpkKwota.ToString(range[i, 5], "Cena Jedn.", true, ref err);
                    item.WartoscPozycjiMM = JPK.TypeConverter.JpkKwota.ToString(range[i, 6], "Wartość Pozycji", true, ref err);
                    SetErrorColumn(workSheet, model.Naglowek, errTab, i, err);
                    this.model.MmWiersz.Add(item);
                }
                ExcelWorksheetExtension.SetRangeValue(workSheet, "A5:A" + (lastRow + 1).ToString(), errTab);
                ExcelWorksheetExtension.RangeWrape(workSheet, "A5:A" + lastRow.ToString());
            }
            if (error != "")
            {
                this.model.Naglowek.Error += error;
                this.model.Naglowek.HasError = true;
            }
            this.CloseWorkSheet(workSheet);
        }

        /// <summary>
        /// Returns the model built by the latest ReadExcel call. Before any call it is null, and
        /// each call replaces the object returned earlier.
        /// </summary>
        internal override Models.Model getModel()
        {
            return model;
        }

    }

    /// <summary>
    /// Pozycje arkuszy w szablonie JPK_MAG.
    /// </summary>
    internal enum LP { Naglowek = 1, PzWartosc = 2, PzWiersz = 3, WzWartosc = 4, WzWiersz = 5, RwWartosc = 6, RwWiersz = 7, MmWartosc = 8, MmWiersz = 9, Walidacja = 10 }
}
