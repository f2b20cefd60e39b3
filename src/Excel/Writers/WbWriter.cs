/*
 * Fills the bank statement template from a WbModel. Write puts the header, entity and account
 * number on sheet 1, error texts on the validation sheet (sheet 3), then the statement rows on
 * sheet 2. getWyciag builds each row as an object array, with column A reserved for errors. Every
 * step reads the model field set by Write, and TestData does no checking for this type.
 */
using JPK;
using JPK.Helpers;
using JPK.Models.WB;
using OfficeOpenXml;
using System;
using System.Linq;
using System.Windows;

namespace JPK.Excel.Writers
{
    public class WbWriter : Writer
    {
        /// <summary>
        /// Set by Write and read by every save and get method; stays null until Write is called.
        /// </summary>
        private WbModel model;

        /// <summary>
        /// Helper is created by the base constructor before this body runs, so the WB template can
        /// be opened here; the path is only stored.
        /// </summary>
        public WbWriter(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
            excelPackage = Helper.OpenTemplate(JpkProp.Values[JpkType.WB].ExcelTempPath);
            excelWorkBook = excelPackage.Workbook;
        }

        /// <summary>
        /// Statements have no duplicate check, so this returns null and callers see no findings.
        /// </summary>
        public override string TestData()
        {
            return null;
        }

        /// <summary>
        /// The cast throws for any model other than WbModel. An exception from any step propagates
        /// to the caller; otherwise true is returned.
        /// </summary>
        public override bool Write(Models.Model model)
        {
            this.model = (WbModel)model;
            bool result = true;
            try
            {
                saveNaglowek();
                saveWalidacja();
                saveWyciag();
            }
            catch { throw; }

            return result;
        }

        /// <summary>
        /// Uses the same cell layout as the VAT header, plus the account number in row 21, column
        /// E. When DataWytworzeniaJPK is null, nothing is written.
        /// </summary>
        private void saveNaglowek()
        {
            if (model.Naglowek.DataWytworzeniaJPK != null)
            {
                ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                sheet.Protection.IsProtected = false;

                AddDemoMessage(sheet);

                sheet.Cells[5, 2].Value = model.Naglowek.KodFormularza.Value;
                sheet.Cells[6, 2].Value = model.Naglowek.KodFormularza.KodSystemowy;
                sheet.Cells[7, 2].Value = model.Naglowek.KodFormularza.WersjaSchemy;
                sheet.Cells[8, 2].Value = model.Naglowek.WariantFormularza;
                sheet.Cells[10, 2].Value = model.Naglowek.CelZlozenia;
                sheet.Cells[4, 2].Value = model.Naglowek.DataWytworzeniaJPK;
                sheet.Cells[12, 2].Value = model.Naglowek.DataOd;
                sheet.Cells[13, 2].Value = model.Naglowek.DataDo;
                sheet.Cells[15, 2].Value = model.Naglowek.DomyslnyKodWaluty;
                sheet.Cells[17, 2].Value = model.Naglowek.KodUrzedu;

                //Podmiot
                sheet.Cells[6, 5].Value = model.Podmiot.NIP;
                sheet.Cells[5, 5].Value = model.Podmiot.PelnaNazwa;
                sheet.Cells[7, 5].Value = model.Podmiot.REGON;

                sheet.Cells[18, 5].Value = model.Podmiot.KodKraju;
                sheet.Cells[17, 5].Value = model.Podmiot.Wojewodztwo;
                sheet.Cells[16, 5].Value = model.Podmiot.Powiat;

                sheet.Cells[15, 5].Value = model.Podmiot.Gmina;
                sheet.Cells[9, 5].Value = model.Podmiot.Ulica;
                sheet.Cells[10, 5].Value = model.Podmiot.NrDomu;
                sheet.Cells[11, 5].Value = model.Podmiot.NrLokalu;
                sheet.Cells[12, 5].Value = model.Podmiot.Miejscowosc;
                sheet.Cells[13, 5].Value = model.Podmiot.KodPocztowy;
                sheet.Cells[14, 5].Value = model.Podmiot.Poczta;

                sheet.Cells[21, 5].Value = model.NumerRachunku;

                CloseWorkSheet(sheet);
            }
        }

        /// <summary>
        /// If the validation sheet is missing, the method only shows a message and the statement
        /// rows are still written. Errors go to rows 2 to 4 of column B, and empty ones are
        /// skipped.
        /// </summary>
        private void saveWalidacja()
        {
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 3, "Walidacja");
            if (sheet == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            sheet.Protection.IsProtected = false;

            SetCellIFNotNull(sheet, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(sheet, 3, 2, model.Podmiot.Error);
            SetCellIFNotNull(sheet, 4, 2, model.WyciagCtrl.Error);

            sheet.RangeWrape("B2:B5", false);

            CloseWorkSheet(sheet);
        }

        /// <summary>
        /// Rows are appended below the last used row. G is the 7th column, matching the 7 columns
        /// from getWyciag, so a last row of 4 with 10 entries fills A5:G14.
        /// </summary>
        private void saveWyciag()
        {
            object[,] data = getWyciag();
            ExcelWorksheet workSheet = getWorkSheet(excelWorkBook, 2, "Wyciag");
            workSheet.Protection.IsProtected = false;
            if (model.Wyciag.Count > 0)
            {
                int headerRow = getLastRowId(workSheet) + 1;
                workSheet.SetRangeValue("A" + headerRow + ":G" + (model.Wyciag.Count + headerRow - 1), data);
                workSheet.RangeWrape("A" + headerRow + ":A" + (model.Wyciag.Count + headerRow - 1), false);
            }
            // Row 2 gets LiczbaWierszy, SumaObciazen, SumaUznan, SaldoPoczatkowe and SaldoKoncowe
            // in columns A to E, each stored as a number when it converts as an amount.
            SetCellIFNotNull(workSheet, 2, 1, model.WyciagCtrl.LiczbaWierszy);
            SetCellIFNotNull(workSheet, 2, 2, model.WyciagCtrl.SumaObciazen);
            SetCellIFNotNull(workSheet, 2, 3, model.WyciagCtrl.SumaUznan);
            SetCellIFNotNull(workSheet, 2, 4, model.SaldoPoczatkowe);
            SetCellIFNotNull(workSheet, 2, 5, model.SaldoKoncowe);

            CloseWorkSheet(workSheet);
        }

        /// <summary>
        /// Every field is converted with the required flag set. Any conversion messages and the
        /// model error are combined into column A, as in the VAT writer.
        /// </summary>
        private object[,] getWyciag()
        {
            object[,] data = new object[model.Wyciag.Count, 7];
            for (int i = 0; i < model.Wyciag.Count; i++)
            {
                string error = "";
                data[i, 1] = TypeConverter.JpkString.ToString(model.Wyciag[i].NumerWiersza, "Numer Wiersza", true, ref error);
                data[i, 2] = TypeConverter.JpkDate.ToString(model.Wyciag[i].DataOperacji, "Data Operacji", true, ref error);
                data[i, 3] = TypeConverter.JpkString.ToString(model.Wyciag[i].NazwaPodmiotu, "Nazwa Podmiotu", true, ref error);
                data[i, 4] = TypeConverter.JpkString.ToString(model.Wyciag[i].OpisOperacji, "Opis Operacji", true, ref error);
                data[i, 5] = TypeConverter.JpkKwota.ToDouble(model.Wyciag[i].KwotaOperacji, "Kwota Operacji", true, ref error);
                data[i, 6] = TypeConverter.JpkKwota.ToDouble(model.Wyciag[i].SaldoOperacji, "Saldo Operacji", true, ref error);

                // Testy
                if (!string.IsNullOrEmpty(error) || !string.IsNullOrEmpty(model.Wyciag[i].Error))
                    data[i, 0] = error + (error == "" ? "" : "\n") + model.Wyciag[i].Error;
            }
            return data;
        }
    }
}
