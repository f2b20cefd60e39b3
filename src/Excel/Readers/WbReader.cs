/*
 * Reads a bank-statement workbook into a WbModel, checks each value, and writes derived values and
 * validation results back into the same .xlsx file. ReadExcel runs the steps in a fixed order:
 * header and entity data from sheet 1, statement rows from sheet 2, then the collected error texts
 * into sheet 3, and finally saves the package. Error texts pile up in the model's Naglowek,
 * Podmiot and WyciagCtrl parts, and any failure sets Naglowek.HasError. The validation step must
 * run last because it only copies the error texts gathered by the two reading steps.
 */
using System;
using System.Windows;
using JPK.Models.WB;
using JPK.TypeConverter;
using JPK.Helpers;

namespace JPK.Excel.Readers
{
    public class WbReader : Reader
    {
        /// <summary>
        /// Built fresh on every ReadExcel call and returned by getModel, so getModel reflects the
        /// last read.
        /// </summary>
        private WbModel model;

        public WbReader(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
        }

        public override string TestData()
        {
            return null;
        }

        /// <summary>
        /// The return value is Naglowek.HasError, so true means the data has errors. Save runs even
        /// when the validation sheet is missing, so the dates, numbering and balances written by
        /// the readers are still stored in the file.
        /// </summary>
        protected override bool ReadExcel()
        {
            model = new WbModel();
            excelPackage = new OfficeOpenXml.ExcelPackage(new System.IO.FileInfo(xlsxPath));
            excelWorkBook = excelPackage.Workbook;
            getNaglowek();
            getWyciag();
            saveWalidacja();
            excelPackage.Save();
            return model.Naglowek.HasError;
        }
        private void saveWalidacja()
        {
            // When the sheet is missing, the user is told and nothing is written, but the reading
            // results stay in the model.
            var ws = getWorkSheet(excelWorkBook, 3, "Walidacja");
            if (ws == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }

            ws.Protection.IsProtected = false;

            //wpisanie wyników pobranych z arkuszy Naglowek, Podmiot, Wyciag (kolumna B wiersze od 2 do 4).
            ws.Cells[2, 2].Value = model.Naglowek.Error;
            ws.Cells[3, 2].Value = model.Podmiot.Error;
            ws.Cells[4, 2].Value = model.WyciagCtrl.Error;
            // The range runs one row past the three error cells written above.
            ws.RangeWrape("B2:B5", false);

            //zamknięcie

            CloseWorkSheet(ws);
        }


        /// <summary>
        /// Reads the header block from column B and the entity data from column E of the first
        /// sheet. Each conversion call appends its message to error when a value is invalid or a
        /// required value is empty.
        /// </summary>
        private void getNaglowek()
        {
            var worksheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
            worksheet.Protection.IsProtected = false;
            string error = "";

            model.Naglowek.KodFormularza.Value = JpkString.ToString(worksheet.GetRange("B5"), "Kod Formularza", true, ref error);
            model.Naglowek.KodFormularza.KodSystemowy = JpkString.ToString(worksheet.GetRange("B6"), "Kod Systemowy", true, ref error);
            model.Naglowek.KodFormularza.WersjaSchemy = JpkString.ToString(worksheet.GetRange("B7"), "Wersja Schemy", true, ref error);
            model.Naglowek.WariantFormularza = JpkString.ToString(worksheet.GetRange("B8"), "Wariant Formularza", true, ref error);
            model.Naglowek.CelZlozenia = JpkString.ToString(worksheet.GetRange("B10"), "Cel Zlozenia", true, ref error);
            // The creation date is the current time and not a cell value; it is written back to B4
            // so the sheet shows what the model holds.
            model.Naglowek.DataWytworzeniaJPK = JpkDate.ToString(DateTime.Now);
            worksheet.SetRangeValue("B4", model.Naglowek.DataWytworzeniaJPK);
            model.Naglowek.DataOd = JpkDate.ToString(worksheet.GetRange("B12"), "Data Od", true, ref error);
            model.Naglowek.DataDo = JpkDate.ToString(worksheet.GetRange("B13"), "Data Do", true, ref error);
            model.Naglowek.DomyslnyKodWaluty = JpkString.ToString(worksheet.GetRange("B15"), "DomyslnyKodWaluty", true, ref error);
            model.Naglowek.KodUrzedu = JpkString.ToString(worksheet.GetRange("B17"), "Kod Urzedu", true, ref error);

            // Header errors are kept in Naglowek.Error, and error is then cleared so the entity
            // block below collects only its own messages.
            if (error != "")
            {
                model.Naglowek.Error = error;
                model.Naglowek.HasError = true;
                error = "";
            }

            model.Podmiot.NIP = JpkString.ToString(worksheet.GetRange("E6"), "NIP", true, ref error);
            model.Podmiot.PelnaNazwa = JpkString.ToString(worksheet.GetRange("E5"), "Pelna Nazwa", true, ref error);
            model.Podmiot.REGON = JpkString.ToString(worksheet.GetRange("E7"), "REGON", false, ref error);
            model.Podmiot.KodKraju = JpkString.ToString(worksheet.GetRange("E18"), "Kod Kraju", true, ref error);
            model.Podmiot.Wojewodztwo = JpkString.ToString(worksheet.GetRange("E17"), "Wojewodztwo", true, ref error);
            model.Podmiot.Powiat = JpkString.ToString(worksheet.GetRange("E16"), "Powiat", true, ref error);
            model.Podmiot.Gmina = JpkString.ToString(worksheet.GetRange("E15"), "Gmina", true, ref error);
            model.Podmiot.Ulica = JpkString.ToString(worksheet.GetRange("E9"), "Ulica", false, ref error);
            model.Podmiot.NrDomu = JpkString.ToString(worksheet.GetRange("E10"), "Nr Domu", true, ref error);
            model.Podmiot.NrLokalu = JpkString.ToString(worksheet.GetRange("E11"), "Nr Lokalu", false, ref error);
            model.Podmiot.Miejscowosc = JpkString.ToString(worksheet.GetRange("E12"), "Miejscowosc", true, ref error);
            model.Podmiot.KodPocztowy = JpkString.ToString(worksheet.GetRange("E13"), "Kod Pocztowy", true, ref error);
            model.Podmiot.Poczta = JpkString.ToString(worksheet.GetRange("E14"), "Poczta", true, ref error);

            // The account number goes into the model root, but its errors count toward
            // Podmiot.Error.
            model.NumerRachunku = JpkString.ToString(worksheet.GetRange("E21"), "NumerRachunku", true, ref error);

            if (error != "")
            {
                model.Podmiot.Error = error;
                model.Naglowek.HasError = true;
            }

            CloseWorkSheet(worksheet);

            // Outside demo mode the NIP read from E6 must be on the client's NIP list. When it is
            // not, the message is added to Naglowek.Error after the sheet has been closed.
            if (!AppConfig.Client.NipList.Contains(model.Podmiot.NIP) && !AppConfig.Client.IsDemo)
            {
                model.Naglowek.HasError = true;
                model.Naglowek.Error += LanguageHelper.getName("msg", "brak_nip_w_licencji");
            }

        }

        /// <summary>
        /// Reads the statement rows from columns C to F. It fills the row numbering and error cells
        /// in columns A and B and the running balance in column G. It writes the totals to row 2.
        /// </summary>
        private void getWyciag()
        {
            var error = "";
            var errors = "";

            var worksheet = getWorkSheet(excelWorkBook, 2, "Wyciag");
            worksheet.Protection.IsProtected = false;

            model.SaldoPoczatkowe = JpkKwota.ToString(worksheet.GetRange("D2"), "Saldo Poczatkowe", true, ref error);

            if (error != "")
            {
                // The opening balance error is added to Podmiot.Error, after any text getNaglowek
                // put there.
                model.Podmiot.Error += error;
                model.Naglowek.HasError = true;
            }

            double sumaObciazen = 0;
            double sumaUznan = 0;

            int lastRow = getLastRowId(worksheet);
            
            // Columns A:B and G are generated output, so they are cleared before lastRow is
            // measured again. This way only the input columns decide how many data rows there are.
            if(lastRow > 4)
            {
                worksheet.RangeClear("A5:B" + lastRow);
                worksheet.RangeClear("G5:G" + lastRow);
                lastRow = getLastRowId(worksheet);
            }

            // A last row of 4 means no data rows follow the header area. Statement data is
            // required, so this case is an error.
            if (lastRow == 4)
            {
                model.Naglowek.HasError = true;
                errors += LanguageHelper.getName("msg", "wymagany_wpis") + "Wyciąg.\n";
            }
            else
            {
                // In demo mode the rows read are capped. For example, with a cap of 10 and a last
                // row of 50, only rows 5 to 14 are read.
                if (AppConfig.Client.IsDemo && lastRow > 4 + AppConfig.DemoCreatorLinesNo)
                {
                    lastRow = 4 + AppConfig.DemoCreatorLinesNo;
                }
                object[,] data = worksheet.GetRangeAsArray("C5:F" + lastRow);

                // id holds the two generated columns A:B and salda holds column G. Each has one
                // row per data row, so the columns can be written in one block each after the
                // loop.
                var id = new object[data.GetLength(0), 2];
                var salda = new object[data.GetLength(0), 1];

                double saldo = Converters.ToDouble(model.SaldoPoczatkowe);

                for (int i = 0; i < data.GetLength(0); i++)
                {
                    string err = "";
                    WyciagItem item = new WyciagItem();
                    item.NumerWiersza = (i + 1).ToString();
                    item.DataOperacji = JpkDate.ToString(data[i, 0], "Data Operacji", true, ref err);
                    item.NazwaPodmiotu = JpkString.ToString(data[i, 1], "Nazwa Podmiotu", true, ref err);
                    item.OpisOperacji = JpkString.ToString(data[i, 2], "Opis Operacji", true, ref err);
                    item.KwotaOperacji = JpkKwota.ToString(data[i, 3], "Kwota Operacji", true, ref err);
                    // Row errors from the four conversions go to SetErrorAndNoColumn, which is
                    // given the id array, the row index and the header part of the model.
                    SetErrorAndNoColumn(worksheet, model.Naglowek, id, i, err);

                    var kwota = Converters.ToDouble(item.KwotaOperacji);
                    // The running balance starts at the opening balance. For example, with 100 and
                    // rows +50 and -30, column G gets 150 and then 120.
                    saldo += kwota;
                    item.SaldoOperacji = JpkKwota.ToString(saldo, "Saldo Operacji", true, ref err);

                    salda[i, 0] = item.SaldoOperacji;

                    // A positive amount is a credit. Anything else, zero included, is added to
                    // debits as a positive value, so -30 adds 30 to sumaObciazen.
                    if (kwota > 0)
                    {
                        sumaUznan += kwota;
                    }
                    else
                    {
                        sumaObciazen += -kwota;
                    }
                    model.Wyciag.Add(item);
                }
                worksheet.SetRangeValue("A5:B" + lastRow, id);
                worksheet.SetRangeValue("G5:G" + lastRow, salda);
                worksheet.RangeWrape("A5:A" + lastRow, false);


            }
            model.WyciagCtrl.LiczbaWierszy = model.Wyciag.Count.ToString();
            model.WyciagCtrl.SumaObciazen = JpkKwota.ToString(sumaObciazen, "SumaObciazen", true, ref errors);
            model.WyciagCtrl.SumaUznan = JpkKwota.ToString(sumaUznan, "SumaUznan", true, ref errors);
            // The closing balance comes from the totals and not from the loop balance. In the
            // example above it is 100 - 30 + 50 = 120, which matches the last running balance.
            model.SaldoKoncowe = JpkKwota.ToString(Converters.ToDouble(model.SaldoPoczatkowe) - sumaObciazen + sumaUznan, "SaldoKoncowe", true, ref errors);

            // Row 2 gets the row count in A, debits in B, credits in C and the closing balance in
            // E. The opening balance in D is left as it is.
            worksheet.Cells[2, 1].Value = model.WyciagCtrl.LiczbaWierszy;
            worksheet.Cells[2, 2].Value = JpkKwota.ToDouble(model.WyciagCtrl.SumaObciazen);
            worksheet.Cells[2, 3].Value = JpkKwota.ToDouble(model.WyciagCtrl.SumaUznan);
            worksheet.Cells[2, 5].Value = JpkKwota.ToDouble(model.SaldoKoncowe);

            if (errors != "")
            {
                model.WyciagCtrl.Error = errors;
                model.Naglowek.HasError = true;
            }

            CloseWorkSheet(worksheet);
        }

        internal override JPK.Models.Model getModel()
        {
            return model;
        }
    }
}
