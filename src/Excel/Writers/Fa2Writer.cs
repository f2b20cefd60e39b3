/*
 * Fills an FA2 Excel template from an invoice model across four sheets: header, invoice, invoice
 * line and validation. The constructor opens the template found under the FA2 entry of
 * JpkProp.Values and keeps its workbook. Write stores the model in a field that every save step
 * reads, then runs the header, validation, invoice and invoice-line steps in that order. Invoice
 * and line records are first converted into two-dimensional object arrays, with column 0 holding
 * error text and the other columns holding field values. Each array is then written as one block
 * below the sheet's last used row, and control totals go into row 2 of the same sheet.
 */
namespace JPK.Excel.Writers
{
    using System;
    using System.Linq;
    using OfficeOpenXml;
    using JPK.Helpers;
    using JPK.TypeConverter;
    using System.Windows;
    using JPK.Models.FA;
    using JPK.Models;

    public class Fa2Writer : Writer
    {
        /// <summary>
        /// Set by Write and read by every save and array-building method, so none of them may run
        /// before Write has assigned it.
        /// </summary>
        FaModel model;

        /// <summary>
        /// Stores the target path and opens the FA2 template, so the workbook is ready before Write
        /// is called.
        /// </summary>
        public Fa2Writer(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;

            excelPackage = Helper.OpenTemplate(JpkProp.Values[JpkType.FA2].ExcelTempPath);
            excelWorkBook = excelPackage.Workbook;
        }

        /// <summary>
        /// This writer supplies no test data and returns null.
        /// </summary>
        public override string TestData()
        {
            return null;
        }

        /// <summary>
        /// The argument must be an FaModel, or the cast throws an InvalidCastException before any
        /// sheet is touched. Returns true once all four steps have finished, and any exception from
        /// them reaches the caller unchanged.
        /// </summary>
        public override bool Write(Models.Model model)
        {
            this.model = (FaModel)model;

            bool result = true;
            try
            {
                saveNaglowek();
                saveWalidacja();
                saveFaktura();
                saveFakturaWiersz();
            }
            catch
            {
                throw;
            }
            return result;
        }

        #region Zapis
        /// <summary>
        /// Fills sheet 1 only when the generation date is present. If that date is null, the sheet
        /// is left entirely unchanged, including the demo message.
        /// </summary>
        private void saveNaglowek()
        {
            if (model.Naglowek.DataWytworzeniaJPK != null)
            {
                var worksheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                // Protection is turned off before any cell is written on each sheet this class
                // fills.
                worksheet.Protection.IsProtected = false;                

                AddDemoMessage(worksheet);

                // Column B (index 2) takes the form code fields, the purpose, the generation date,
                // the period, the default currency and the office code. Rows 9, 11, 14 and 16 of
                // that column are not written.
                worksheet.Cells[5, 2].Value = model.Naglowek.KodFormularza.Value;
                worksheet.Cells[6, 2].Value = model.Naglowek.KodFormularza.KodSystemowy;
                worksheet.Cells[7, 2].Value = model.Naglowek.KodFormularza.WersjaSchemy;
                worksheet.Cells[8, 2].Value = model.Naglowek.WariantFormularza;

                worksheet.Cells[10, 2].Value = model.Naglowek.CelZlozenia;
                worksheet.Cells[4, 2].Value = model.Naglowek.DataWytworzeniaJPK;

                worksheet.Cells[12, 2].Value = model.Naglowek.DataOd;
                worksheet.Cells[13, 2].Value = model.Naglowek.DataDo;
                worksheet.Cells[15, 2].Value = model.Naglowek.DomyslnyKodWaluty;
                
                worksheet.Cells[17, 2].Value = model.Naglowek.KodUrzedu;


                // Column E (index 5) takes the subject's identity and address in rows 5 to 18.
                // Rows 6 and 5 are swapped relative to field order, with NIP in row 6 and the full
                // name in row 5.
                worksheet.Cells[6, 5].Value = model.Podmiot.NIP;
                worksheet.Cells[5, 5].Value = model.Podmiot.PelnaNazwa;
                worksheet.Cells[7, 5].Value = model.Podmiot.REGON;

                worksheet.Cells[18, 5].Value = model.Podmiot.KodKraju;
                worksheet.Cells[17, 5].Value = model.Podmiot.Wojewodztwo;
                worksheet.Cells[16, 5].Value = model.Podmiot.Powiat;
                worksheet.Cells[15, 5].Value = model.Podmiot.Gmina;
                worksheet.Cells[9, 5].Value = model.Podmiot.Ulica;
                worksheet.Cells[10, 5].Value = model.Podmiot.NrDomu;
                worksheet.Cells[11, 5].Value = model.Podmiot.NrLokalu;
                worksheet.Cells[12, 5].Value = model.Podmiot.Miejscowosc;
                worksheet.Cells[13, 5].Value = model.Podmiot.KodPocztowy;
                worksheet.Cells[14, 5].Value = model.Podmiot.Poczta;

                // The five tax rates of the model go into E20 through E24, one per row.
                worksheet.Cells[20, 5].Value = model.Stawka1;
                worksheet.Cells[21, 5].Value = model.Stawka2;
                worksheet.Cells[22, 5].Value = model.Stawka3;
                worksheet.Cells[23, 5].Value = model.Stawka4;
                worksheet.Cells[24, 5].Value = model.Stawka5;

                CloseWorkSheet(worksheet);
            }
        }

        /// <summary>
        /// Writes the error text of the header, the subject and both control sections to column B
        /// of sheet 4. If that sheet cannot be found, a message is shown and this step returns
        /// without throwing, so the invoice sheets are still written afterwards.
        /// </summary>
        private void saveWalidacja()
        {
            var worksheet = getWorkSheet(excelWorkBook, 4, "Walidacja");

            if (worksheet == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }

            worksheet.Protection.IsProtected = false;

            // The values land in B2, B3, B5 and B7. Rows 4 and 6 of column B are not written here.
            SetCellIFNotNull(worksheet, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(worksheet, 3, 2, model.Podmiot.Error);
            SetCellIFNotNull(worksheet, 5, 2, model.FakturaCtrl.Error);
            SetCellIFNotNull(worksheet, 7, 2, model.FakturaWierszCtrl.Error);
            worksheet.RangeWrape("B2:B7", false);
            CloseWorkSheet(worksheet);
        }

        /// <summary>
        /// The array is built before the sheet is opened, so a conversion error appears only in
        /// column A of the data and never stops the write.
        /// </summary>
        private void saveFaktura()
        {
            object[,] outData = getFaktura();

            var worksheet = getWorkSheet(excelWorkBook, 2, "Faktura");
            worksheet.Protection.IsProtected = false;
            // With no invoices, no data block is written, but the control totals below are still
            // set.
            if (model.Faktura.Count > 0)
            {
                // Data starts on the first row after the last used one. For example, if the last
                // used row is 3 and there are 5 invoices, the block is A4:AZ8. A to AZ is 52
                // columns, which matches the array width built in getFaktura.
                int firstRow = getLastRowId(worksheet) + 1;
                worksheet.SetRangeValue("A" + firstRow + ":AZ" + (model.Faktura.Count + firstRow - 1), outData);

                // Only column A, the error column, gets this formatting call over the new rows.
                worksheet.RangeWrape("A" + firstRow + ":A" + (model.Faktura.Count + firstRow - 1), false);
            }

            
            // The invoice count and the total invoice value are written to A2 and B2.
            SetCellIFNotNull(worksheet, 2, 1, model.FakturaCtrl.LiczbaFaktur);
            SetCellIFNotNull(worksheet, 2, 2, model.FakturaCtrl.WartoscFaktur);
            CloseWorkSheet(worksheet);
        }

        /// <summary>
        /// Same pattern as saveFaktura, applied to sheet 3 and the invoice-line records.
        /// </summary>
        private void saveFakturaWiersz()
        {
            object[,] outData = getFakturaWiersz();

            var worksheet = getWorkSheet(excelWorkBook, 3, "FakturaWiersz");
            worksheet.Protection.IsProtected = false;
            if (model.FakturaWiersz.Count > 0)
            {
                int firstRow = getLastRowId(worksheet) + 1;
                // A to K is 11 columns, which matches the array width in getFakturaWiersz. For
                // example, if the last used row is 1 and there are 3 lines, the range is A2:K4.
                worksheet.SetRangeValue("A" + firstRow + ":K" + (model.FakturaWiersz.Count + firstRow - 1), outData);

                worksheet.RangeWrape("A" + firstRow + ":A" + (model.FakturaWiersz.Count + firstRow - 1), false);
            }

            // The line count and the total line value are written to A2 and B2 of this sheet.
            SetCellIFNotNull(worksheet, 2, 1, model.FakturaWierszCtrl.LiczbaWierszyFaktur);            
            SetCellIFNotNull(worksheet, 2, 2, model.FakturaWierszCtrl.WartoscWierszyFaktur);
            CloseWorkSheet(worksheet);
        }
        #endregion

        #region Tworzenie array'ow
        /// <summary>
        /// Builds one row per invoice with 52 columns. Index 0 is kept for error text, and indexes
        /// 1 to 51 hold the converted fields in the template's column order B to AZ. Each converter
        /// gets the raw value, the field name and a required flag, and can add text to the shared
        /// error through the ref parameter.
        /// </summary>
        private object[,] getFaktura()
        {
            object[,] outData = new object[model.Faktura.Count, 52];

            for (int i = 0; i < model.Faktura.Count; i++)
            {
                // The error text is reset for every invoice, so messages from one row never carry
                // over into the next.
                string error = "";
                outData[i, 1] = JpkDate.ToString(model.Faktura[i].P_1, "P_1", true, ref error);
                outData[i, 2] = JpkString.ToString(model.Faktura[i].P_2A, "P_2A", true, ref error);
                outData[i, 3] = JpkString.ToString(model.Faktura[i].P_3A, "P_3A", false, ref error);
                outData[i, 4] = JpkString.ToString(model.Faktura[i].P_3B, "P_3B", false, ref error);
                outData[i, 5] = JpkString.ToString(model.Faktura[i].P_3C, "P_3C", true, ref error);
                outData[i, 6] = JpkString.ToString(model.Faktura[i].P_3D, "P_3D", true, ref error);
                outData[i, 7] = JpkString.ToString(model.Faktura[i].P_4A, "P_4A", false, ref error);
                outData[i, 8] = JpkString.ToString(model.Faktura[i].P_4B, "P_4B", false, ref error);
                outData[i, 9] = JpkString.ToString(model.Faktura[i].P_5A, "P_5A", false, ref error);
                outData[i, 10] = JpkString.ToString(model.Faktura[i].P_5B, "P_5B", false, ref error);
                outData[i, 11] = JpkDate.ToString(model.Faktura[i].P_6, "P_6", false, ref error);

                // Each net and tax pair (P_13_n with P_14_n, for n from 1 to 5) gives both fields
                // the same required flag, computed by isRequired from the pair. P_13_6 and P_13_7
                // are always passed as optional.
                outData[i, 12] = JpkKwota.ToDouble(model.Faktura[i].P_13_1, "P_13_1", isRequired(model.Faktura[i].P_13_1, model.Faktura[i].P_14_1), ref error);
                outData[i, 13] = JpkKwota.ToDouble(model.Faktura[i].P_14_1, "P_14_1", isRequired(model.Faktura[i].P_13_1, model.Faktura[i].P_14_1), ref error);
                outData[i, 14] = JpkKwota.ToDouble(model.Faktura[i].P_13_2, "P_13_2", isRequired(model.Faktura[i].P_13_2, model.Faktura[i].P_14_2), ref error);
                outData[i, 15] = JpkKwota.ToDouble(model.Faktura[i].P_14_2, "P_14_2", isRequired(model.Faktura[i].P_13_2, model.Faktura[i].P_14_2), ref error);
                outData[i, 16] = JpkKwota.ToDouble(model.Faktura[i].P_13_3, "P_13_3", isRequired(model.Faktura[i].P_13_3, model.Faktura[i].P_14_3), ref error);
                outData[i, 17] = JpkKwota.ToDouble(model.Faktura[i].P_14_3, "P_14_3", isRequired(model.Faktura[i].P_13_3, model.Faktura[i].P_14_3), ref error);
                outData[i, 18] = JpkKwota.ToDouble(model.Faktura[i].P_13_4, "P_13_4", isRequired(model.Faktura[i].P_13_4, model.Faktura[i].P_14_4), ref error);
                outData[i, 19] = JpkKwota.ToDouble(model.Faktura[i].P_14_4, "P_14_4", isRequired(model.Faktura[i].P_13_4, model.Faktura[i].P_14_4), ref error);
                outData[i, 20] = JpkKwota.ToDouble(model.Faktura[i].P_13_5, "P_13_5", isRequired(model.Faktura[i].P_13_5, model.Faktura[i].P_14_5), ref error);
                outData[i, 21] = JpkKwota.ToDouble(model.Faktura[i].P_14_5, "P_14_5", isRequired(model.Faktura[i].P_13_5, model.Faktura[i].P_14_5), ref error);
                outData[i, 22] = JpkKwota.ToDouble(model.Faktura[i].P_13_6, "P_13_6", false, ref error);
                outData[i, 23] = JpkKwota.ToDouble(model.Faktura[i].P_13_7, "P_13_7", false, ref error);

                outData[i, 24] = JpkKwota.ToDouble(model.Faktura[i].P_15, "P_15", true, ref error);

                outData[i, 25] = JpkBool.ToString(model.Faktura[i].P_16, "P_16", true, ref error);
                outData[i, 26] = JpkBool.ToString(model.Faktura[i].P_17, "P_17", true, ref error);
                outData[i, 27] = JpkBool.ToString(model.Faktura[i].P_18, "P_18", true, ref error);
                outData[i, 28] = JpkBool.ToString(model.Faktura[i].P_19, "P_19", true, ref error);
                outData[i, 29] = JpkString.ToString(model.Faktura[i].P_19A, "P_19A", false, ref error);
                outData[i, 30] = JpkString.ToString(model.Faktura[i].P_19B, "P_19B", false, ref error);
                outData[i, 31] = JpkString.ToString(model.Faktura[i].P_19C, "P_19C", false, ref error);
                outData[i, 32] = JpkBool.ToString(model.Faktura[i].P_20, "P_20", true, ref error);
                // Fields that belong together (P_20A and P_20B; P_21A, P_21B and P_21C) share one
                // required flag computed from the whole group.
                outData[i, 33] = JpkString.ToString(model.Faktura[i].P_20A, "P_20A", isRequired(model.Faktura[i].P_20A, model.Faktura[i].P_20B), ref error);
                outData[i, 34] = JpkString.ToString(model.Faktura[i].P_20B, "P_20B", isRequired(model.Faktura[i].P_20A, model.Faktura[i].P_20B), ref error);
                outData[i, 35] = JpkBool.ToString(model.Faktura[i].P_21, "P_21", true, ref error);
                outData[i, 36] = JpkString.ToString(model.Faktura[i].P_21A, "P_21A", isRequired(model.Faktura[i].P_21A, model.Faktura[i].P_21B, model.Faktura[i].P_21C), ref error);
                outData[i, 37] = JpkString.ToString(model.Faktura[i].P_21B, "P_21B", isRequired(model.Faktura[i].P_21A, model.Faktura[i].P_21B, model.Faktura[i].P_21C), ref error);
                outData[i, 38] = JpkString.ToString(model.Faktura[i].P_21C, "P_21C", isRequired(model.Faktura[i].P_21A, model.Faktura[i].P_21B, model.Faktura[i].P_21C), ref error);
                outData[i, 39] = JpkDate.ToString(model.Faktura[i].P_22A, "P_22A", false, ref error);
                outData[i, 40] = JpkString.ToString(model.Faktura[i].P_22B, "P_22B", false, ref error);
                outData[i, 41] = JpkString.ToString(model.Faktura[i].P_22C, "P_22C", false, ref error);                

                outData[i, 42] = JpkBool.ToString(model.Faktura[i].P_23, "P_23", true, ref error);
                outData[i, 43] = JpkBool.ToString(model.Faktura[i].P_106E_2, "P_106E_2", true, ref error);
                // P_106E_3 takes its flag from itself together with P_106E_3A, while P_106E_3A is
                // always passed as optional.
                outData[i, 44] = JpkBool.ToString(model.Faktura[i].P_106E_3, "P_106E_3", isRequired(model.Faktura[i].P_106E_3, model.Faktura[i].P_106E_3A), ref error);
                outData[i, 45] = JpkString.ToString(model.Faktura[i].P_106E_3A, "P_106E_3A", false, ref error);
                outData[i, 46] = JpkString.ToString(model.Faktura[i].RodzajFaktury, "RodzajFaktury", true, ref error);
                // OkresFaKorygowanej helps decide whether the correction reason and the corrected
                // invoice number are required, but it is itself passed as optional.
                outData[i, 47] = JpkString.ToString(model.Faktura[i].PrzyczynaKorekty, "PrzyczynaKorekty", isRequired(model.Faktura[i].PrzyczynaKorekty, model.Faktura[i].NrFaKorygowanej, model.Faktura[i].OkresFaKorygowanej), ref error);
                outData[i, 48] = JpkString.ToString(model.Faktura[i].NrFaKorygowanej, "NrFaKorygowanej", isRequired(model.Faktura[i].PrzyczynaKorekty, model.Faktura[i].NrFaKorygowanej, model.Faktura[i].OkresFaKorygowanej), ref error);
                outData[i, 49] = JpkString.ToString(model.Faktura[i].OkresFaKorygowanej, "OkresFaKorygowanej", false, ref error);

                // The advance payment and advance tax share one flag computed from both fields.
                outData[i, 50] = JpkKwota.ToDouble(model.Faktura[i].ZALZaplata, "ZALZaplata", isRequired(model.Faktura[i].ZALPodatek, model.Faktura[i].ZALZaplata), ref error);
                outData[i, 51] = JpkKwota.ToDouble(model.Faktura[i].ZALPodatek, "ZALPodatek", isRequired(model.Faktura[i].ZALPodatek, model.Faktura[i].ZALZaplata), ref error);

                // Column 0 stays null for a row without conversion errors and without a model
                // error. Otherwise, the conversion text comes first, then a newline only if that
                // text is non-empty, then the model's own Error. For example, "X" and "Y" give
                // "X\nY", while an empty conversion text and "Y" give just "Y".
                if (!string.IsNullOrEmpty(error) || !string.IsNullOrEmpty(model.Faktura[i].Error))
                {
                    outData[i, 0] = error + (error == "" ? "" : "\n") + model.Faktura[i].Error;
                }
            }

            return outData;
        }

        /// <summary>
        /// Builds one row per invoice line with 11 columns. Index 0 holds error text, and indexes 1
        /// to 10 hold the line fields in template columns B to K.
        /// </summary>
        private object[,] getFakturaWiersz()
        {
            object[,] outData = new object[model.FakturaWiersz.Count, 11];

            for (int i = 0; i < model.FakturaWiersz.Count; i++)
            {
                string error = "";
                // P_2B is the only field passed as required. All the other line fields are
                // optional.
                outData[i, 1] = JpkString.ToString(model.FakturaWiersz[i].P_2B, "P_2B", true, ref error);
                outData[i, 2] = JpkString.ToString(model.FakturaWiersz[i].P_7, "P_7", false, ref error);
                outData[i, 3] = JpkString.ToString(model.FakturaWiersz[i].P_8A, "P_8A", false, ref error);
                // P_8B is converted with JpkIlosc, while the price and amount fields use JpkKwota.
                outData[i, 4] = JpkIlosc.ToDouble(model.FakturaWiersz[i].P_8B, "P_8B", false, ref error);
                outData[i, 5] = JpkKwota.ToDouble(model.FakturaWiersz[i].P_9A, "P_9A", false, ref error);
                outData[i, 6] = JpkKwota.ToDouble(model.FakturaWiersz[i].P_9B, "P_9B", false, ref error);
                outData[i, 7] = JpkKwota.ToDouble(model.FakturaWiersz[i].P_10, "P_10", false, ref error);
                outData[i, 8] = JpkKwota.ToDouble(model.FakturaWiersz[i].P_11, "P_11", false, ref error);
                outData[i, 9] = JpkKwota.ToDouble(model.FakturaWiersz[i].P_11A, "P_11A", false, ref error);
                outData[i, 10] = JpkString.ToString(model.FakturaWiersz[i].P_12, "P_12", false, ref error);

                // The error text is combined in the same way as in getFaktura, so clean rows leave
                // column 0 null.
                if (!string.IsNullOrEmpty(error) || !string.IsNullOrEmpty(model.FakturaWiersz[i].Error))
                {
                    outData[i, 0] = error + (error == "" ? "" : "\n") + model.FakturaWiersz[i].Error;                    
                }
            }

            return outData;
        }
        #endregion
    }
}
