/*
 * Reads an EWP workbook with EPPlus into an EwpModel, checking each cell and writing results back
 * into the same file. ReadExcel opens the file, then getNaglowek fills the header and entity from
 * the first sheet and getEwp builds the rows from the second. Then saveWalidacja writes the
 * gathered error texts to the third sheet, and the package is saved. Each section collects its
 * messages in a string passed by ref to the converter calls, and a non-empty section sets
 * model.Naglowek.HasError. getModel returns the model that the most recent ReadExcel call built.
 */
using System;
using System.Linq;
using JPK.Models.EWP;
using System.Security.Cryptography;
using System.IO;
using JPK.TypeConverter;
using System.Windows;
using JPK.Models;
using System.Security.Cryptography.X509Certificates;
using OfficeOpenXml;
using System.IO.Compression;
using OfficeOpenXml.Style;
using OfficeOpenXml.DataValidation;
using JPK.Helpers;
using OfficeOpenXml.Table;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Drawing.Chart;
using OfficeOpenXml.Drawing.Vml;
using OfficeOpenXml.ConditionalFormatting;

namespace JPK.Excel.Readers
{
    public class EwpReader: Reader
    {
        #region Definicje
        /// <summary>
        /// Replaced on every ReadExcel call, so rows from an earlier read are not kept.
        /// </summary>
        private EwpModel model;

        /// <summary>
        /// Only stores the path; the file is not opened until ReadExcel runs.
        /// </summary>
        public EwpReader(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
        }

        public override string TestData()
        {
            return null;
        }
        #endregion

        protected override bool ReadExcel()
        {
            model = new EwpModel();
            //Otwarcie plik
            excelPackage = new ExcelPackage(new FileInfo(xlsxPath));
            excelWorkBook = excelPackage.Workbook;
            getNaglowek();
            getEwp();
            // Must run after both readers, because it copies the error texts they leave on the
            // model.
            saveWalidacja();         
            // Persists the values written back (generation date, row numbers, control totals,
            // validation texts) into the source file.
            excelPackage.Save();
            // Returns true when errors were found, not when reading succeeded.
            return model.Naglowek.HasError;
        }

        private void saveWalidacja()
        {
            var ws = getWorkSheet(excelWorkBook, 3, "Walidacja");
            // When the sheet is missing the user is told and nothing is written, but ReadExcel
            // still saves the package.
            if (ws == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            ws.Protection.IsProtected = false;
            // Header errors go to B2, entity errors to B3 and row-section errors to B5; row 4 is
            // left untouched.
            ws.Cells[2, 2].Value = model.Naglowek.Error;
            ws.Cells[3, 2].Value = model.Podmiot.Error;
            ws.Cells[5, 2].Value = model.EwpCtrl.Error;
            ws.RangeWrape("B2:B5");

            CloseWorkSheet(ws);
        }



        private void getNaglowek()
        {
            //Inicjalizacja zmiennych 
            var ws = getWorkSheet(excelWorkBook, 1, "Nagłówek");
            // Unprotected because B4 is written below.
            ws.Protection.IsProtected = false;
            string error = "";
          
            //Nagłówek
            model.Naglowek.KodFormularza.Value = JpkString.ToString(ws.GetRange("B5"), "Kod Formularza", true, ref error);
            model.Naglowek.KodFormularza.KodSystemowy = JpkString.ToString(ws.GetRange("B6"), "Kod Systemowy", true, ref error);
            model.Naglowek.KodFormularza.WersjaSchemy = JpkString.ToString(ws.GetRange("B7"), "Wersja Schemy", true, ref error);
            model.Naglowek.WariantFormularza = JpkString.ToString(ws.GetRange("B8"), "Wariant Formularza", true, ref error);
            model.Naglowek.CelZlozenia = JpkString.ToString(ws.GetRange("B10"), "Cel Zlozenia", true, ref error);
            // The generation time is taken from the clock, not from the sheet, and is then shown
            // in B4.
            model.Naglowek.DataWytworzeniaJPK = JpkDate.ToString(DateTime.Now);
            ws.SetRangeValue("B4", model.Naglowek.DataWytworzeniaJPK);
            model.Naglowek.DataOd = JpkDate.ToString(ws.GetRange("B12"), "Data Od", true, ref error);
            model.Naglowek.DataDo = JpkDate.ToString(ws.GetRange("B13"), "Data Do", true, ref error);
            model.Naglowek.DomyslnyKodWaluty = JpkString.ToString(ws.GetRange("B15"), "DomyslnyKodWaluty", true, ref error);
            model.Naglowek.KodUrzedu = JpkString.ToString(ws.GetRange("B17"), "Kod Urzedu", true, ref error);

            //Nagłówek błedy
            if (error != "")
            {
                model.Naglowek.Error = error;
                model.Naglowek.HasError = true;
                // Cleared so that entity errors are stored apart from header errors.
                error = ""; //czyszczenie błędu
            }

            //Podmiot

            model.Podmiot.NIP = JpkString.ToString(ws.GetRange("E6"), "NIP", true, ref error);
            model.Podmiot.PelnaNazwa = JpkString.ToString(ws.GetRange("E5"), "Pelna Nazwa", true, ref error);
            // The false flag marks REGON, Ulica and NrLokalu as optional; every other field here
            // is required.
            model.Podmiot.REGON = JpkString.ToString(ws.GetRange("E7"), "REGON", false, ref error);
            model.Podmiot.KodKraju = JpkString.ToString(ws.GetRange("E18"), "Kod Kraju", true, ref error);
            model.Podmiot.Wojewodztwo = JpkString.ToString(ws.GetRange("E17"), "Wojewodztwo", true, ref error);
            model.Podmiot.Powiat = JpkString.ToString(ws.GetRange("E16"), "Powiat", true, ref error);
            model.Podmiot.Gmina = JpkString.ToString(ws.GetRange("E15"), "Gmina", true, ref error);
            model.Podmiot.Ulica = JpkString.ToString(ws.GetRange("E9"), "Ulica", false, ref error);
            model.Podmiot.NrDomu = JpkString.ToString(ws.GetRange("E10"), "Nr Domu", true, ref error);
            model.Podmiot.NrLokalu = JpkString.ToString(ws.GetRange("E11"), "Nr Lokalu", false, ref error);
            model.Podmiot.Miejscowosc = JpkString.ToString(ws.GetRange("E12"), "Miejscowosc", true, ref error);
            model.Podmiot.KodPocztowy = JpkString.ToString(ws.GetRange("E13"), "Kod Pocztowy", true, ref error);
            model.Podmiot.Poczta = JpkString.ToString(ws.GetRange("E14"), "Poczta", true, ref error);

            //Podmiot błędy
            if (error != "")
            {
                model.Podmiot.Error = error;
                model.Naglowek.HasError = true;
            }
            CloseWorkSheet(ws);

            // Checked after the sheet is closed; in demo mode it is skipped, otherwise a NIP
            // absent from the licence list appends a message to the header error.
            if (!AppConfig.Client.NipList.Contains(model.Podmiot.NIP) && !AppConfig.Client.IsDemo)
            {
                model.Naglowek.HasError = true;
                model.Naglowek.Error += LanguageHelper.getName("msg", "brak_nip_w_licencji");
            }
            
            
            
        }

        private void getEwp()
        {
            string error = "";
            var ws = getWorkSheet(excelWorkBook, 2, "Wiersz");
            ws.Protection.IsProtected = false;
            // Data rows start at row 5; rows 1 to 4 hold the control totals and headings.
            int lastId = getLastRowId(ws);
           
            if (lastId > 4)
            {
                // Columns A and B hold output from earlier runs, so they are cleared and the last
                // row found again, keeping old output from extending the data range.
                ws.RangeClear("A5:B" + lastId);
                lastId = getLastRowId(ws);

            }

            // A last row of 4 means the sheet has no data rows, which is an error.
            if (lastId == 4)
            {
                model.Naglowek.HasError = true;
                error += LanguageHelper.getName("msg","wymagany_wpis") + "Wiersz.\n";
            }
            else
            {
                // With DemoCreatorLinesNo of 10, only rows 5 to 14 are read in demo mode.
                if (AppConfig.Client.IsDemo && lastId > 4 + AppConfig.DemoCreatorLinesNo)     
                {
                    lastId = 4 + AppConfig.DemoCreatorLinesNo;
                }
                double suma = 0;

                // Columns C to M map to indexes 0 to 10; index 8 (column K) is never read, because
                // K is overwritten below with the computed K_10.
                var rows = ws.GetRangeAsArray("C5:M" + lastId);
                // Buffer for columns A and B, written in one call after the loop.
                var rowId = new object[rows.GetLength(0), 2];
                var K11 = new object[rows.GetLength(0), 1];
                for (int i = 0; i < rows.GetLength(0); i++)
                {
                    string errorW = "";
                    EwpWiersz row = new EwpWiersz();
                    // K_1 is the running number from 1, not a sheet value.
                    row.K_1 = (i+1).ToString();
                    row.K_2 = JpkDate.ToString(rows[i, 0], "K_2", true, ref errorW);
                    row.K_3 = JpkDate.ToString(rows[i, 1], "K_3", true, ref errorW);
                    row.K_4 = JpkString.ToString(rows[i, 2], "K_4", true, ref errorW);
                    row.K_5 = JpkKwota.ToString(rows[i, 3], "K_5", true, ref errorW);
                    row.K_6 = JpkKwota.ToString(rows[i, 4], "K_6", true, ref errorW);
                    row.K_7 = JpkKwota.ToString(rows[i, 5], "K_7", true, ref errorW);
                    row.K_8 = JpkKwota.ToString(rows[i, 6], "K_8", true, ref errorW);
                    row.K_9 = JpkKwota.ToString(rows[i, 7], "K_9", true, ref errorW);

                    // K_10 is the sum of K_5 to K_9, for example 100 + 0 + 50 + 0 + 0 = 150.
                    row.K_10 = JpkKwota.ToString(row.K_5.ToDouble() + row.K_6.ToDouble() + row.K_7.ToDouble() + row.K_8.ToDouble() + row.K_9.ToDouble(), "K_10", true, ref errorW);
                    row.K_11 = JpkKwota.ToString(rows[i, 9], "K_11", true, ref errorW);
                    row.K_12 = JpkDate.ToString(rows[i, 10], "K_12", false, ref errorW);

                    // Hands the row's own error text, its index and the A:B buffer to
                    // SetErrorAndNoColumn together with the header model.
                    SetErrorAndNoColumn(ws, model.Naglowek, rowId, i, errorW);
                    // The numeric K_10 goes into column K so the sheet shows the computed total.
                    K11[i, 0] = JpkKwota.ToDouble(row.K_10);
                    // The running sum of K_10 over all rows becomes SumaPrzychodow.
                    suma += row.K_10.ToDouble();
                    model.EwpWiersz.Add(row);

                }
                ws.SetRangeValue("A5:B" + lastId, rowId);
                ws.SetRangeValue("K5:K" + lastId, K11);
                ws.RangeWrape("A5:A" + lastId);
                // The count reflects the demo cap when it applies.
                model.EwpCtrl.LiczbaWierszy = model.EwpWiersz.Count.ToString();
                model.EwpCtrl.SumaPrzychodow = JpkKwota.ToString(suma, "SumaPrzychodow", true, ref error);
                // Control totals go to A2 (row count) and B2 (income sum).
                ws.Cells[2, 1].Value = model.EwpCtrl.LiczbaWierszy;
                ws.Cells[2, 2].Value = JpkKwota.ToDouble(model.EwpCtrl.SumaPrzychodow);
            }
            // Only a missing data row or a failed SumaPrzychodow conversion reaches this error
            // string; per-row texts stay in errorW.
            if (error != "")
            {
                model.EwpCtrl.Error = error;
                model.Naglowek.HasError = true;
            }
            CloseWorkSheet(ws);

        }

        /// <summary>
        /// Returns the model from the last ReadExcel call, or null if it never ran.
        /// </summary>
        internal override Model getModel()
        {
            return model;
        }
    }
}
