/*
 * Fills an EWP Excel template from an EwpModel. The constructor opens the template workbook, and
 * Write stores the model, then fills the header sheet, the validation sheet and the row sheet in
 * that order. Each save step unprotects its worksheet, writes cells and hands the sheet to
 * CloseWorkSheet. getWiersz first turns the rows into an object grid whose first column holds
 * per-row error text, and saveWiersz writes that grid in one range call below the last used row.
 */
using System;
using OfficeOpenXml;
using JPK.Models;
using JPK.Models.EWP;
using JPK.Helpers;

namespace JPK.Excel.Writers
{
    public class EwpWriter : Writer
    {
        /// <summary>
        /// Assigned only by Write, and every save and get method reads it, so none of them may run
        /// before Write has set it.
        /// </summary>
        private EwpModel model;
        /// <summary>
        /// The workbook is opened from the EWP template path in JpkProp, not from xlsxPath, which
        /// is only stored in the inherited field here.
        /// </summary>
        public EwpWriter(String xlsxPath)
        {
            this.xlsxPath = xlsxPath;
            excelPackage = Helper.OpenTemplate(JpkProp.Values[JpkType.EWP].ExcelTempPath);
            excelWorkBook = excelPackage.Workbook;

        }

        public override string TestData()
        {
            return null;
        }

        /// <summary>
        /// Any exception from the save steps reaches the caller unchanged, so whenever this method
        /// returns, it returns true.
        /// </summary>
        public override bool Write(Model model)
        {
            // Throws InvalidCastException for any model that is not an EwpModel.
            this.model = (EwpModel)model;
            bool Result = true;
            try
            {
                saveNaglowek();
                saveWalidacja();
                saveWiersz();

            }
            catch
            {
                throw;
            }
            return Result;
        }

        /// <summary>
        /// The header sheet is filled only when DataWytworzeniaJPK is set; otherwise it keeps the
        /// template contents. Naglowek fields go to column 2 (B) and Podmiot fields to column 5
        /// (E), at fixed template rows that are not written in row order.
        /// </summary>
        private void saveNaglowek()
        {
            if(model.Naglowek.DataWytworzeniaJPK != null)
            {
                ExcelWorksheet wsh = getWorkSheet(excelWorkBook, 1, "Nagłówek");
            wsh.Protection.IsProtected = false;
            AddDemoMessage(wsh);
            wsh.Cells[5, 2].Value = model.Naglowek.KodFormularza.Value;
            wsh.Cells[6, 2].Value = model.Naglowek.KodFormularza.KodSystemowy;
            wsh.Cells[7, 2].Value = model.Naglowek.KodFormularza.WersjaSchemy;
            wsh.Cells[8, 2].Value = model.Naglowek.WariantFormularza;
            wsh.Cells[10, 2].Value = model.Naglowek.CelZlozenia;
            wsh.Cells[4, 2].Value = model.Naglowek.DataWytworzeniaJPK;
            wsh.Cells[12, 2].Value = model.Naglowek.DataOd;
            wsh.Cells[13, 2].Value = model.Naglowek.DataDo;
            wsh.Cells[15, 2].Value = model.Naglowek.DomyslnyKodWaluty;
            wsh.Cells[17, 2].Value = model.Naglowek.KodUrzedu;
            wsh.Cells[6, 5].Value = model.Podmiot.NIP;
            wsh.Cells[5, 5].Value = model.Podmiot.PelnaNazwa;
            wsh.Cells[7, 5].Value = model.Podmiot.REGON;
            wsh.Cells[18, 5].Value = model.Podmiot.KodKraju;
            wsh.Cells[17, 5].Value = model.Podmiot.Wojewodztwo;
            wsh.Cells[16, 5].Value = model.Podmiot.Powiat;
            wsh.Cells[15, 5].Value = model.Podmiot.Gmina;
            wsh.Cells[9, 5].Value = model.Podmiot.Ulica;
            wsh.Cells[10, 5].Value = model.Podmiot.NrDomu;
            wsh.Cells[11, 5].Value = model.Podmiot.NrLokalu;
            wsh.Cells[12, 5].Value = model.Podmiot.Miejscowosc;
            wsh.Cells[13, 5].Value = model.Podmiot.KodPocztowy;
            wsh.Cells[14, 5].Value = model.Podmiot.Poczta;
            CloseWorkSheet(wsh);
            }
        }

        /// <summary>
        /// If worksheet 3 cannot be obtained, a localized message is shown and the validation cells
        /// are skipped, but Write still goes on to saveWiersz.
        /// </summary>
        private void saveWalidacja()
        {
            ExcelWorksheet wsh = getWorkSheet(excelWorkBook, 3, "Walidacja");
            if (wsh == null)
            {
                System.Windows.MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            wsh.Protection.IsProtected = false;
            // Header, Podmiot and control errors go to B2, B3 and B5; B4 is left as the template
            // has it.
            SetCellIFNotNull(wsh, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(wsh, 3, 2, model.Podmiot.Error);
            SetCellIFNotNull(wsh, 5, 2, model.EwpCtrl.Error);
            wsh.RangeWrape("B2:B5", false);
            CloseWorkSheet(wsh);
        }

        private void saveWiersz()
        {
            // The grid is built before the sheet is opened and has one row per EwpWiersz entry and
            // 13 columns, matching A through M.
            object[,] s = getWiersz();
            ExcelWorksheet wsh = getWorkSheet(excelWorkBook, 2, "Wiersz");
            wsh.Protection.IsProtected = false;
            if (model.EwpWiersz.Count > 0)
            {
                // With 3 entries and a getLastRowId result of 4, lr is 5 and the range written is
                // A5:M7.
                int lr = getLastRowId(wsh) + 1;
                wsh.SetRangeValue("A" + lr + ":M" + (model.EwpWiersz.Count + lr - 1), s);
                wsh.RangeWrape("A" + lr + ":A" + (model.EwpWiersz.Count + lr - 1), false);
            }
            // The control count and income sum go to A2 and B2 even when there are no rows.
            SetCellIFNotNull(wsh, 2, 1, model.EwpCtrl.LiczbaWierszy);
            SetCellIFNotNull(wsh, 2, 2, model.EwpCtrl.SumaPrzychodow);
            CloseWorkSheet(wsh);
        }

        /// <summary>
        /// Column 0 is kept for error text, and columns 1 to 12 hold K_1 to K_12, each passed
        /// through a text, date or amount converter.
        /// </summary>
        private Object[,] getWiersz()
        {
            Object[,] o = new Object[model.EwpWiersz.Count, 13];
            for (int i = 0; i < model.EwpWiersz.Count; i++)
            {
                // loc_err starts empty for each row and is passed by reference to all twelve
                // converters, so whatever they leave in it belongs to that row only.
                String loc_err = "";
                o[i, 1] = TypeConverter.JpkString.ToString(model.EwpWiersz[i].K_1, "K_1", true, ref loc_err);
                o[i, 2] = TypeConverter.JpkDate.ToString(model.EwpWiersz[i].K_2, "K_2", true, ref loc_err);
                o[i, 3] = TypeConverter.JpkDate.ToString(model.EwpWiersz[i].K_3, "K_3", true, ref loc_err);
                o[i, 4] = TypeConverter.JpkString.ToString(model.EwpWiersz[i].K_4, "K_4", true, ref loc_err);
                o[i, 5] = TypeConverter.JpkKwota.ToDouble(model.EwpWiersz[i].K_5, "K_5", true, ref loc_err);
                o[i, 6] = TypeConverter.JpkKwota.ToDouble(model.EwpWiersz[i].K_6, "K_6", true, ref loc_err);
                o[i, 7] = TypeConverter.JpkKwota.ToDouble(model.EwpWiersz[i].K_7, "K_7", true, ref loc_err);
                o[i, 8] = TypeConverter.JpkKwota.ToDouble(model.EwpWiersz[i].K_8, "K_8", true, ref loc_err);
                o[i, 9] = TypeConverter.JpkKwota.ToDouble(model.EwpWiersz[i].K_9, "K_9", true, ref loc_err);
                o[i, 10] = TypeConverter.JpkKwota.ToDouble(model.EwpWiersz[i].K_10, "K_10", true, ref loc_err);
                o[i, 11] = TypeConverter.JpkKwota.ToDouble(model.EwpWiersz[i].K_11, "K_11", true, ref loc_err);
                // K_12 is the only field passed false as the third argument; K_1 to K_11 are
                // passed true.
                o[i, 12] = TypeConverter.JpkDate.ToString(model.EwpWiersz[i].K_12, "K_12", false, ref loc_err);
                // Error text is set only when loc_err or the row's own Error is non-empty. They
                // are joined by a newline, so "a" and "b" give "a\nb", while an empty loc_err
                // gives just "b"; with neither, column 0 stays null.
                if (!String.IsNullOrEmpty(loc_err) || !String.IsNullOrEmpty(model.EwpWiersz[i].Error))
                {
                    o[i, 0] = loc_err + (loc_err == "" ? "" : "\n") + model.EwpWiersz[i].Error;
                }
            }
            return o;
        }
    }
}
