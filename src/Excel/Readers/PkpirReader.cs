/*
 * Reads a PKPIR workbook of four sheets into a PkpirModel and writes results back into the same
 * workbook. ReadExcel opens the file and runs the sheet readers in a fixed order: header and
 * subject, then the Spis rows, then the Wiersz rows. Each reader collects converter messages into
 * Error fields on model parts and raises model.Naglowek.HasError. SaveWalidacja then copies those
 * messages to the Walidacja sheet, so it must run last. Finally the package is saved and the
 * caller gets the error flag.
 */
using JPK.Helpers;
using JPK.Models;
using JPK.Models.PKPIR;
using OfficeOpenXml;
using System;
using System.IO;
using System.Linq;
using JPK.TypeConverter;

namespace JPK.Excel.Readers
{
    public class PkpirReader : Reader
    {
        /// <summary>
        /// A new instance is created on each ReadExcel call, so getModel returns null until the
        /// workbook has been read.
        /// </summary>
        private PkpirModel model;
        
        /// <summary>
        /// Only stores the path. The workbook is not opened until ReadExcel runs.
        /// </summary>
        public PkpirReader(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
        }

        public override string TestData()
        {
            return null;
        }

        /// <summary>
        /// Returns true when any sheet reported an error, not when reading succeeded. The sheets
        /// are looked up by position and name through the base class helper.
        /// </summary>
        protected override bool ReadExcel()
        {
            model = new PkpirModel();

            excelPackage = new ExcelPackage(new FileInfo(xlsxPath));
            excelWorkBook = excelPackage.Workbook;

            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
            ReadNaglowek(worksheet);

            worksheet = getWorkSheet(excelWorkBook, 2, "Spis");
            ReadSpis(worksheet);

            worksheet = getWorkSheet(excelWorkBook, 3, "Wiersz");
            ReadWiersz(worksheet);

            worksheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            SaveWalidacja(worksheet);

            // Saving writes back what the readers put into the cells: the timestamp, row numbers,
            // computed columns, totals and validation texts.
            excelPackage.Save();

            return (model.Naglowek.HasError);
        }
        
        /// <summary>
        /// Header errors go to B2, subject and PkpirInfo errors go to B3, and errors about the
        /// Wiersz rows go to B6. A missing sheet only shows a message box, and the other results
        /// are still saved.
        /// </summary>
        private void SaveWalidacja(ExcelWorksheet worksheet)
        {
            if (worksheet == null)
            {
                System.Windows.MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }

            worksheet.Protection.IsProtected = false;
            worksheet.Cells[2, 2].Value = model.Naglowek.Error;
            worksheet.Cells[3, 2].Value = model.Podmiot.Error;
            worksheet.Cells[6, 2].Value = model.PkpirCtrl.Error;
            worksheet.RangeWrape("B2:B6", false);
            CloseWorkSheet(worksheet);
        }

        /// <summary>
        /// Reads from fixed cells. Header values come from column B and subject and PkpirInfo
        /// values from column E. The same error string is passed by reference to every converter,
        /// so messages build up across a block.
        /// </summary>
        private void ReadNaglowek(ExcelWorksheet worksheet)
        {
            worksheet.Protection.IsProtected = false;
            string error = "";
            model.Naglowek.KodFormularza.Value = JpkString.ToString(worksheet.GetRange("B5"), "Kod Formularza", true, ref error);
            model.Naglowek.KodFormularza.KodSystemowy = JpkString.ToString(worksheet.GetRange("B6"), "Kod Systemowy", true, ref error);
            model.Naglowek.KodFormularza.WersjaSchemy = JpkString.ToString(worksheet.GetRange("B7"), "Wersja Schemy", true, ref error);
            model.Naglowek.WariantFormularza = JpkString.ToString(worksheet.GetRange("B8"), "Wariant Formularza", true, ref error);
            model.Naglowek.CelZlozenia = JpkString.ToString(worksheet.GetRange("B10"), "Cel Zlozenia", true, ref error);
            // The generation time is the current moment, not a sheet value. It is written back to
            // B4 so the workbook shows the time stamped into the model.
            model.Naglowek.DataWytworzeniaJPK = JpkDate.ToString(DateTime.Now);
            worksheet.SetRangeValue("B4", model.Naglowek.DataWytworzeniaJPK);
            model.Naglowek.DataOd = JpkDate.ToString(worksheet.GetRange("B12"), "Data Od", true, ref error);
            model.Naglowek.DataDo = JpkDate.ToString(worksheet.GetRange("B13"), "Data Do", true, ref error);
            model.Naglowek.DomyslnyKodWaluty = JpkString.ToString(worksheet.GetRange("B15"), "DomyslnyKodWaluty", true, ref error);
            model.Naglowek.KodUrzedu = JpkString.ToString(worksheet.GetRange("B17"), "Kod Urzedu", true, ref error);
            if (error != "")
            {
                model.Naglowek.Error = error;
                model.Naglowek.HasError = true;
                // Clearing error here keeps header messages out of the subject block, so each
                // block's messages land in its own Error field.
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

            // These amounts share the error string with the subject block. Their messages
            // therefore end up in Podmiot.Error, which SaveWalidacja places in B3.
            model.PkpirInfo.P_1 = JpkKwota.ToString(worksheet.GetRange("E20"), "P_1", true, ref error);
            model.PkpirInfo.P_2 = JpkKwota.ToString(worksheet.GetRange("E21"), "P_2", true, ref error);
            model.PkpirInfo.P_3 = JpkKwota.ToString(worksheet.GetRange("E22"), "P_3", true, ref error);
            model.PkpirInfo.P_4 = JpkKwota.ToString(worksheet.GetRange("E23"), "P_4", true, ref error);
            if (error != "")
            {
                model.Podmiot.Error = error;
                model.Naglowek.HasError = true;
            }
            CloseWorkSheet(worksheet);

            // Runs after the header block, so it appends to Naglowek.Error whether or not that
            // block reported anything. Demo clients skip the NIP licence check.
            if (!AppConfig.Client.NipList.Contains(model.Podmiot.NIP) && !AppConfig.Client.IsDemo)
            {
                model.Naglowek.HasError = true;
                model.Naglowek.Error += LanguageHelper.getName("msg", "brak_nip_w_licencji");
            }
        }

        /// <summary>
        /// Data starts at row 5, and rows 1 to 4 are headings. Column A is cleared first and the
        /// last row found again, so old row numbers or error marks do not count as data.
        /// </summary>
        private void ReadSpis(ExcelWorksheet worksheet)
        {
            string Error = "";
            worksheet.Protection.IsProtected = false;

            int rowMax = getLastRowId(worksheet);
            if (rowMax > 4)
            {
                worksheet.RangeClear("A5:A" + rowMax);
                rowMax = getLastRowId(worksheet);
            }
            if (rowMax > 4)
            {
                // In demo mode only the first DemoCreatorLinesNo data rows are read. For example,
                // with a limit of 3, rows 5 to 7 are read and later rows are ignored.
                if (AppConfig.Client.IsDemo && rowMax > (4 + AppConfig.DemoCreatorLinesNo))
                    rowMax = 4 + AppConfig.DemoCreatorLinesNo;

                object[,] data = worksheet.GetRange("B5:C" + rowMax) as object[,];
                object[,] noRange = new object[data.GetLength(0), 1];
                for (int i = 0; i < data.GetLength(0); i++)
                {
                    string errorTmp = "";
                    PkpirSpis spis = new PkpirSpis();
                    // Whether the date and the amount are required is decided from the pair of
                    // values together, through isRequired.
                    spis.P_5A = JpkDate.ToString(data[i, 0], "P_5A", isRequired(data[i, 0], data[i, 1], null, null), ref errorTmp);
                    spis.P_5B = JpkKwota.ToString(data[i, 1], "P_5B", isRequired(data[i, 0], data[i, 1], null, null), ref errorTmp);
                    // Each row's messages go through noRange, which is then written back to column
                    // A next to that row.
                    SetErrorColumn(worksheet, model.Naglowek, noRange, i, errorTmp);

                    model.PkpirSpis.Add(spis);
                }
                worksheet.SetRangeValue("A5:A" + (rowMax + 1), noRange);
                worksheet.RangeWrape("A5:A" + rowMax, false);
            }

            if (Error != "")
            {
                model.PkpirCtrl.Error = Error;
                model.Naglowek.HasError = true;
            }
            CloseWorkSheet(worksheet);
        }

        /// <summary>
        /// Uses the same row-5 layout as Spis, but clears A:B, which hold the row number and error
        /// columns. A sheet with no data rows is itself an error.
        /// </summary>
        private void ReadWiersz(ExcelWorksheet worksheet)
        {
            string Error = "";
            worksheet.Protection.IsProtected = false;

            int rowMax = getLastRowId(worksheet);
            if (rowMax > 4)
            {
                worksheet.RangeClear("A5:B" + rowMax);
                rowMax = getLastRowId(worksheet);
            }
            if (rowMax == 4)
            {
                model.Naglowek.HasError = true;
                Error += LanguageHelper.getName("msg", "wymagany_wpis") + "Wiersz.\n";
            }
            else
            {
                if (AppConfig.Client.IsDemo && rowMax > (4 + AppConfig.DemoCreatorLinesNo))
                    rowMax = 4 + AppConfig.DemoCreatorLinesNo;

                double sum_przychody = 0;
                // C to S gives 17 columns, indexed 0 to 16. Index 7 (column J) and index 12
                // (column O) are never read, because K_9 and K_14 are computed instead.
                object[,] data = worksheet.GetRangeAsArray("C5:S" + rowMax);
                object[,] noRange = new object[data.GetLength(0), 2];
                object[,] K_9Range = new object[data.GetLength(0), 1];
                object[,] K_14Range = new object[data.GetLength(0), 1];
                for (int i = 0; i < data.GetLength(0); i++)
                {
                    string errorTmp = "";
                    PkpirWiersz wiersz = new PkpirWiersz();
                    // K_1 is the position in the read order, starting at 1. It does not come from
                    // the sheet.
                    wiersz.K_1 = (i + 1).ToString();
                    wiersz.K_2 = JpkDate.ToString(data[i, 0], "K_2", true, ref errorTmp);
                    wiersz.K_3 = JpkString.ToString(data[i, 1], "K_3", true, ref errorTmp);
                    wiersz.K_4 = JpkString.ToString(data[i, 2], "K_4", true, ref errorTmp);
                    wiersz.K_5 = JpkString.ToString(data[i, 3], "K_5", true, ref errorTmp);
                    wiersz.K_6 = JpkString.ToString(data[i, 4], "K_6", true, ref errorTmp);
                    wiersz.K_7 = JpkKwota.ToString(data[i, 5], "K_7", true, ref errorTmp);
                    wiersz.K_8 = JpkKwota.ToString(data[i, 6], "K_8", true, ref errorTmp);
                    // K_9 is the sum of K_7 and K_8. For example, 100 and 50 give 150, which is
                    // later written to column J.
                    wiersz.K_9 = JpkKwota.ToString(Converters.ToDouble(wiersz.K_7) + Converters.ToDouble(wiersz.K_8), "K_9", true, ref errorTmp);
                    wiersz.K_10 = JpkKwota.ToString(data[i, 8], "K_10", true, ref errorTmp);
                    wiersz.K_11 = JpkKwota.ToString(data[i, 9], "K_11", true, ref errorTmp);
                    wiersz.K_12 = JpkKwota.ToString(data[i, 10], "K_12", true, ref errorTmp);
                    wiersz.K_13 = JpkKwota.ToString(data[i, 11], "K_13", true, ref errorTmp);
                    // K_14 is the sum of K_12 and K_13, and it is written back to column O.
                    wiersz.K_14 = JpkKwota.ToString(Converters.ToDouble(wiersz.K_12) + Converters.ToDouble(wiersz.K_13), "K_14", true, ref errorTmp);
                    wiersz.K_15 = JpkKwota.ToString(data[i, 13], "K_15", true, ref errorTmp);
                    // Whether K_16A and K_16B are required is judged from both values together, as
                    // with the Spis pair.
                    wiersz.K_16A = JpkString.ToString(data[i, 14], "K_16A", isRequired(data[i, 14], data[i, 15], null, null), ref errorTmp);
                    wiersz.K_16B = JpkKwota.ToString(data[i, 15], "K_16B", isRequired(data[i, 14], data[i, 15], null, null), ref errorTmp);
                    wiersz.K_17 = JpkString.ToString(data[i, 16], "K_17", false, ref errorTmp);

                    SetErrorAndNoColumn(worksheet, model.Naglowek, noRange, i, errorTmp);
                    K_9Range[i, 0] = Converters.ToDouble(wiersz.K_9);
                    K_14Range[i, 0] = Converters.ToDouble(wiersz.K_14);

                    // The income total adds up the computed K_9 of every row read. In demo mode
                    // that is only the capped rows.
                    sum_przychody += Converters.ToDouble(wiersz.K_9);
                    model.PkpirWiersz.Add(wiersz);
                }
                // These write-backs cover rows 5 to rowMax, so each computed value lands on the
                // row it came from.
                worksheet.SetRangeValue("A5:B" + rowMax, noRange);
                worksheet.SetRangeValue("J5:J" + rowMax, K_9Range);
                worksheet.SetRangeValue("O5:O" + rowMax, K_14Range);
                worksheet.RangeWrape("A5:A" + rowMax, false);

                // The row count and income total form the control record. They are also shown in
                // A2 and B2, with the total converted back to a number.
                model.PkpirCtrl.LiczbaWierszy = model.PkpirWiersz.Count.ToString();
                model.PkpirCtrl.SumaPrzychodow = JpkKwota.ToString(sum_przychody, "Suma Przychodow", true, ref Error);
                worksheet.Cells[2, 1].Value = model.PkpirCtrl.LiczbaWierszy;
                worksheet.Cells[2, 2].Value = JpkKwota.ToDouble(model.PkpirCtrl.SumaPrzychodow);
            }

            // This error comes only from the empty-sheet case or the total's conversion. Row-level
            // messages went into the sheet columns through SetErrorAndNoColumn.
            if (Error != "")
            {
                model.PkpirCtrl.Error = Error;
                model.Naglowek.HasError = true;
            }
            CloseWorkSheet(worksheet);
        }

        /// <summary>
        /// Gives the base class the model built by the last ReadExcel call.
        /// </summary>
        internal override Model getModel()
        {
            return model;
        }
    }
}
