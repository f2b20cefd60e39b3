/*
 * Fills a PKPIR Excel template from a PkpirModel. The constructor opens the template workbook, and
 * Write stores the model, then fills the header, validation, Spis and Wiersz sheets in that order.
 * Each save step unprotects its worksheet, writes cells and hands the sheet to CloseWorkSheet.
 * getSpis and getWiersz turn model lists into object grids whose first column holds per-row error
 * text, and each grid is written in one range call below the sheet's last used row.
 */
using System;
using OfficeOpenXml;
using JPK.Models;
using JPK.Models.PKPIR;
using JPK.Helpers;

namespace JPK.Excel.Writers
{
    public class PkpirWriter : Writer
    {
        /// <summary>
        /// Assigned only by Write, and every save and get method reads it, so none of them may run
        /// before Write has set it.
        /// </summary>
        private PkpirModel model;
        /// <summary>
        /// The workbook is opened from the PKPIR2 template path in JpkProp, not from xlsxPath,
        /// which is only stored in the inherited field here.
        /// </summary>
        public PkpirWriter(String xlsxPath)
        {
            this.xlsxPath = xlsxPath;
            excelPackage = Helper.OpenTemplate(JpkProp.Values[JpkType.PKPIR2].ExcelTempPath);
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
            // Throws InvalidCastException for any model that is not a PkpirModel.
            this.model = (PkpirModel) model;
            bool Result = true;
            try
            {
                saveNaglowek();
                saveWalidacja();
                saveSpis();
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
            if (model.Naglowek.DataWytworzeniaJPK != null)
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
            wsh.Cells[20, 5].Value = TypeConverter.JpkKwota.ToDouble(model.PkpirInfo.P_1);
            wsh.Cells[21, 5].Value = TypeConverter.JpkKwota.ToDouble(model.PkpirInfo.P_2);
            wsh.Cells[22, 5].Value = TypeConverter.JpkKwota.ToDouble(model.PkpirInfo.P_3);
            wsh.Cells[23, 5].Value = TypeConverter.JpkKwota.ToDouble(model.PkpirInfo.P_4);
            CloseWorkSheet(wsh);
        }
        }

        /// <summary>
        /// If worksheet 4 cannot be obtained, a localized message is shown and the validation cells
        /// are skipped, but Write still goes on to saveSpis and saveWiersz.
        /// </summary>
        private void saveWalidacja()
        {
            ExcelWorksheet wsh = getWorkSheet(excelWorkBook, 4, "Walidacja");
            if (wsh == null)
            {
                System.Windows.MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            wsh.Protection.IsProtected = false;
            // Header, Podmiot and control errors go to B2, B3 and B6; B4 and B5 are left as the
            // template has them.
            SetCellIFNotNull(wsh, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(wsh, 3, 2, model.Podmiot.Error);
            SetCellIFNotNull(wsh, 6, 2, model.PkpirCtrl.Error);
            wsh.RangeWrape("B2:B6", false);
            CloseWorkSheet(wsh);
        }

        private void saveSpis()
        {
            // The grid has one row per PkpirSpis entry and 3 columns, matching A through C: error
            // text, P_5A and P_5B.
            object[,] s = getSpis();
            ExcelWorksheet wsh = getWorkSheet(excelWorkBook, 2, "Spis");
            wsh.Protection.IsProtected = false;
            if (model.PkpirSpis.Count > 0)
            {
                // With 2 entries and a getLastRowId result of 7, lr is 8 and the range written is
                // A8:C9.
                int lr = getLastRowId(wsh) + 1;
                wsh.SetRangeValue("A" + lr + ":C" + (model.PkpirSpis.Count + lr - 1), s);
                wsh.RangeWrape("A" + lr + ":A" + (model.PkpirSpis.Count + lr - 1), false);
            }
            CloseWorkSheet(wsh);
        }

        private void saveWiersz()
        {
            // The grid has one row per PkpirWiersz entry and 19 columns, matching A through S:
            // error text plus eighteen fields, K_16 being split into K_16A and K_16B.
            object[,] s = getWiersz();
            ExcelWorksheet wsh = getWorkSheet(excelWorkBook, 3, "Wiersz");
            wsh.Protection.IsProtected = false;
            if (model.PkpirWiersz.Count > 0)
            {
                int lr = getLastRowId(wsh) + 1;
                wsh.SetRangeValue("A" + lr + ":S" + (model.PkpirWiersz.Count + lr - 1), s);
                wsh.RangeWrape("A" + lr + ":A" + (model.PkpirWiersz.Count + lr - 1), false);
            }
            // The control count and income sum go to A2 and B2 even when there are no rows.
            SetCellIFNotNull(wsh, 2, 1, model.PkpirCtrl.LiczbaWierszy);
            SetCellIFNotNull(wsh, 2, 2, model.PkpirCtrl.SumaPrzychodow);
            CloseWorkSheet(wsh);
        }

        private Object[,] getSpis()
        {
            Object[,] o = new Object[model.PkpirSpis.Count, 3];
            for (int i = 0; i < model.PkpirSpis.Count; i++)
            {
                String loc_err = "";
                // Both fields of the pair get their third argument from isRequired called with
                // P_5A and P_5B, so both always get the same flag.
                o[i, 1] = TypeConverter.JpkDate.ToString(model.PkpirSpis[i].P_5A, "P_5A",  isRequired(model.PkpirSpis[i].P_5A, model.PkpirSpis[i].P_5B), ref loc_err);
                o[i, 2] = TypeConverter.JpkKwota.ToDouble(model.PkpirSpis[i].P_5B, "P_5B",isRequired(model.PkpirSpis[i].P_5A, model.PkpirSpis[i].P_5B), ref loc_err);
                // Error text is set only when loc_err or the entry's own Error is non-empty. They
                // are joined by a newline, so "a" and "b" give "a\nb", while an empty loc_err
                // gives just "b"; with neither, column 0 stays null.
                if (!String.IsNullOrEmpty(loc_err) || !String.IsNullOrEmpty(model.PkpirSpis[i].Error))
                {
                    o[i, 0] = loc_err + (loc_err == ""?"":"\n") + model.PkpirSpis[i].Error;
                }
            }
            return o;
        }

        private Object[,] getWiersz()
        {
            Object[,] o = new object[model.PkpirWiersz.Count, 19];
            for (int i = 0; i < model.PkpirWiersz.Count; i++)
            {
                // loc_err starts empty for each row and is passed by reference to every converter
                // in the row, so whatever they leave in it belongs to that row only.
                String loc_err = "";
                // K_1 to K_6 go through the text converter and K_7 to K_15 through the amount
                // converter, all passed true as the third argument.
                o[i, 1] = TypeConverter.JpkString.ToString(model.PkpirWiersz[i].K_1, "K_1", true, ref loc_err);
                o[i, 2] = TypeConverter.JpkString.ToString(model.PkpirWiersz[i].K_2, "K_2", true, ref loc_err);
                o[i, 3] = TypeConverter.JpkString.ToString(model.PkpirWiersz[i].K_3, "K_3", true, ref loc_err);
                o[i, 4] = TypeConverter.JpkString.ToString(model.PkpirWiersz[i].K_4, "K_4", true, ref loc_err);
                o[i, 5] = TypeConverter.JpkString.ToString(model.PkpirWiersz[i].K_5, "K_5", true, ref loc_err);
                o[i, 6] = TypeConverter.JpkString.ToString(model.PkpirWiersz[i].K_6, "K_6", true, ref loc_err);
                o[i, 7] = TypeConverter.JpkKwota.ToDouble(model.PkpirWiersz[i].K_7, "K_7", true, ref loc_err);
                o[i, 8] = TypeConverter.JpkKwota.ToDouble(model.PkpirWiersz[i].K_8, "K_8", true, ref loc_err);
                o[i, 9] = TypeConverter.JpkKwota.ToDouble(model.PkpirWiersz[i].K_9, "K_9", true, ref loc_err);
                o[i, 10] = TypeConverter.JpkKwota.ToDouble(model.PkpirWiersz[i].K_10, "K_10", true, ref loc_err);
                o[i, 11] = TypeConverter.JpkKwota.ToDouble(model.PkpirWiersz[i].K_11, "K_11", true, ref loc_err);
                o[i, 12] = TypeConverter.JpkKwota.ToDouble(model.PkpirWiersz[i].K_12, "K_12", true, ref loc_err);
                o[i, 13] = TypeConverter.JpkKwota.ToDouble(model.PkpirWiersz[i].K_13, "K_13", true, ref loc_err);
                o[i, 14] = TypeConverter.JpkKwota.ToDouble(model.PkpirWiersz[i].K_14, "K_14", true, ref loc_err);
                o[i, 15] = TypeConverter.JpkKwota.ToDouble(model.PkpirWiersz[i].K_15, "K_15", true, ref loc_err);
                // K_16A and K_16B share one flag from isRequired called with both values, so the
                // pair is always judged together.
                o[i, 16] = TypeConverter.JpkString.ToString(model.PkpirWiersz[i].K_16A, "K_16A", isRequired(model.PkpirWiersz[i].K_16A, model.PkpirWiersz[i].K_16B), ref loc_err);
                o[i, 17] = TypeConverter.JpkKwota.ToDouble(model.PkpirWiersz[i].K_16B, "K_16B", isRequired(model.PkpirWiersz[i].K_16A, model.PkpirWiersz[i].K_16B), ref loc_err);
                // K_17 is the only field passed a fixed false as the third argument.
                o[i, 18] = TypeConverter.JpkString.ToString(model.PkpirWiersz[i].K_17, "K_17", false, ref loc_err);
                // The error cell follows the same joining rule as in getSpis: loc_err, then a
                // newline if loc_err is non-empty, then the row's own Error.
                if (!String.IsNullOrEmpty(loc_err) || !String.IsNullOrEmpty(model.PkpirWiersz[i].Error))
                {
                    o[i, 0] = loc_err + (loc_err == "" ? "": "\n") + model.PkpirWiersz[i].Error;
                }
            }
            return o;
        }
    }
}
