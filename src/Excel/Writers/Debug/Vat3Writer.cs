/*
 * Fills a debug Excel workbook, opened from the VAT3Debug template, with the contents of a VAT3
 * VatModel. Write stores the model and runs the header, Walidacja, Sprzedaż and Zakup steps in
 * that order, all reading the stored field. The header sheet carries NazwaSystemu and the entity's
 * Email, and the Zakup rows carry an extra K_49_NETTO amount, so that sheet is 18 columns wide.
 * Row sheets get an object array built per list, with conversion and row errors joined in column
 * 0, written below the last used row, followed by the control totals in A2 and B2.
 */
using System;
using System.Linq;
using System.Windows;
using JPK.Helpers;
using OfficeOpenXml;

namespace JPK.Excel.Writers.Debug
{
    /// <summary>
    /// Writer subclass for the VAT3 debug template. It uses the inherited package, workbook and
    /// sheet helpers.
    /// </summary>
    public class Vat3Writer : Writer
    {
        /// <summary>
        /// Assigned only in Write; the save and get methods read it and need Write to run first.
        /// </summary>
        private JPK.Models.Debug.VAT3.VatModel model;

        /// <summary>
        /// Opens the template keyed by VAT3Debug when the writer is constructed; xlsxPath is only
        /// stored here.
        /// </summary>
        public Vat3Writer(String xlsxPath)
        {
            this.xlsxPath = xlsxPath;
            this.excelPackage = Helper.OpenTemplate(JPK.Helpers.JpkProp.ValuesDebug[JPK.Helpers.JpkType.VAT3Debug].ExcelTempPath);
            this.excelWorkBook = excelPackage.Workbook;
        }

        /// <summary>
        /// Gives no test data for this writer.
        /// </summary>
        public override string TestData()
        {
            return null;
        }

        /// <summary>
        /// Casting to the VAT3 model throws for any other model type. The result is true whenever
        /// the method returns, since ret is never changed and failures propagate as exceptions.
        /// </summary>
        public override bool Write(JPK.Models.Model model)
        {
            this.model = (JPK.Models.Debug.VAT3.VatModel)model;
            bool ret = true;
            try
            {
                // Steps run in sequence with no rollback, so an exception leaves the earlier
                // sheets filled.
                this.saveNaglowek();
                this.saveWalidacja();
                this.saveSprzedaz();
                this.saveZakup();
            }
            catch
            {
                // Rethrows the same exception with its stack trace intact.
                throw;
            }
            return ret;
        }

        /// <summary>
        /// Skips the whole header sheet when DataWytworzeniaJPK is null. Otherwise it clears
        /// protection and writes Naglowek values to column B and Podmiot values to E5 to E7.
        /// </summary>
        private void saveNaglowek()
        {
            if (model.Naglowek.DataWytworzeniaJPK != null)
            {
                var worksheetNaglowek = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                worksheetNaglowek.Protection.IsProtected = false;
                AddDemoMessage(worksheetNaglowek);

                worksheetNaglowek.Cells[5, 2].Value = model.Naglowek.KodFormularza.Value;
                worksheetNaglowek.Cells[6, 2].Value = model.Naglowek.KodFormularza.KodSystemowy;
                worksheetNaglowek.Cells[7, 2].Value = model.Naglowek.KodFormularza.WersjaSchemy;

                worksheetNaglowek.Cells[8, 2].Value = model.Naglowek.WariantFormularza;

                worksheetNaglowek.Cells[10, 2].Value = model.Naglowek.CelZlozenia;

                worksheetNaglowek.Cells[4, 2].Value = model.Naglowek.DataWytworzeniaJPK;

                worksheetNaglowek.Cells[12, 2].Value = model.Naglowek.DataOd;
                worksheetNaglowek.Cells[13, 2].Value = model.Naglowek.DataDo;
                // B15 holds NazwaSystemu on this sheet layout.
                worksheetNaglowek.Cells[15, 2].Value = model.Naglowek.NazwaSystemu;

                worksheetNaglowek.Cells[5, 5].Value = model.Podmiot.PelnaNazwa;
                worksheetNaglowek.Cells[6, 5].Value = model.Podmiot.NIP;
                // Email goes to E7, after PelnaNazwa in E5 and NIP in E6.
                worksheetNaglowek.Cells[7, 5].Value = model.Podmiot.Email;

                CloseWorkSheet(worksheetNaglowek);
            }
        }

        /// <summary>
        /// Writes the four error texts to B2, B3, B5 and B7 of sheet 4, then wraps B2:B7.
        /// </summary>
        private void saveWalidacja()
        {
            var worksheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            // A missing sheet shows a localized message and returns, without stopping the
            // remaining steps.
            if(worksheet==null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            worksheet.Protection.IsProtected = false;
            SetCellIFNotNull(worksheet, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(worksheet, 3, 2, model.Podmiot.Error);

            SetCellIFNotNull(worksheet, 5, 2, model.SprzedazCtrl.Error);
            SetCellIFNotNull(worksheet, 7, 2, model.ZakupCtrl.Error);
            //wraping text in cell
            worksheet.RangeWrape("B2:B7");
            CloseWorkSheet(worksheet);
        }

        /// <summary>
        /// Appends the Sprzedaz rows below the last used row, then writes the control count and the
        /// tax total to A2 and B2.
        /// </summary>
        private void saveSprzedaz()
        {
            var worksheetdata = this.getSprzedaz();

            var worksheet = getWorkSheet(excelWorkBook, 2, "Sprzedaż");
            // A password is set on the sheet's protection before IsProtected is cleared, so the
            // protection settings carry that password while the sheet is left unprotected.
            worksheet.Protection.SetPassword(AppConfig.Password);
            worksheet.Protection.IsProtected = false;
            //add data
            if (model.Sprzedaz.Count > 0)
            {
                // With a last used row of 5 and 3 entries, l is 6 and the data range is A6:AM8.
                var l = getLastRowId(worksheet) + 1;
                // A through AM is 39 columns, the same width as the array from getSprzedaz.
                worksheet.SetRangeValue("A" + l + ":AM" + (model.Sprzedaz.Count + l - 1), worksheetdata);
                //wraping text in cell
                worksheet.RangeWrape("A" + l + ":A" + (model.Sprzedaz.Count + l - 1));
            }
            SetCellIFNotNull(worksheet, 2, 1, model.SprzedazCtrl.LiczbaWierszySprzedazy);
            SetCellIFNotNull(worksheet, 2, 2, model.SprzedazCtrl.PodatekNalezny);
            CloseWorkSheet(worksheet);
        }

        /// <summary>
        /// Same flow as saveSprzedaz, for the Zakup list and its control values.
        /// </summary>
        private void saveZakup()
        {
            var worksheetdata = this.getZakup();

            var worksheet = getWorkSheet(excelWorkBook, 3, "Zakup");
            worksheet.Protection.IsProtected = false;

            //add data
            if (model.Zakup.Count > 0)
            {
                var l = getLastRowId(worksheet) + 1;
                // The range ends at R (18 columns) to fit the 18-wide array that includes
                // K_49_NETTO.
                worksheet.SetRangeValue("A" + l + ":R" + (model.Zakup.Count + l - 1), worksheetdata);
                //wraping text in cell
                worksheet.RangeWrape("A" + l + ":A" + (model.Zakup.Count + l - 1));
            }
            SetCellIFNotNull(worksheet, 2, 1, model.ZakupCtrl.LiczbaWierszyZakupow);
            SetCellIFNotNull(worksheet, 2, 2, model.ZakupCtrl.PodatekNaliczony);
            CloseWorkSheet(worksheet);
        }

        /// <summary>
        /// Builds a Count-by-39 array: error text at 0, strings at 1 to 6, dates at 7 and 8, and
        /// amounts K_10 to K_39 at 9 to 38.
        /// </summary>
        private object[,] getSprzedaz()
        {
            var arr = new object[model.Sprzedaz.Count, 39];
            for(int i=0; i< model.Sprzedaz.Count; i++)
            {
                // Collects the conversion errors of the current row only.
                string e = "";
                arr[i, 1] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].LpSprzedazy, "Lp Sprzedazy", true, ref e);
                arr[i, 2] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].NrKontrahenta, "Nr Kontrahenta", true, ref e);
                arr[i, 3] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].NazwaKontrahenta, "Nazwa Kontrahenta", true, ref e);
                arr[i, 4] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].AdresKontrahenta, "Adres Kontrahenta", true, ref e);
                arr[i, 5] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].DowodSprzedazy, "Dowod Sprzedazy", true, ref e);
                // KodPodatku is converted with the flag set to false, unlike the other text fields
                // and DataWystawienia, which pass true.
                arr[i, 6] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].KodPodatku, "Kod Podatku", false, ref e);
                arr[i, 7] = JPK.TypeConverter.JpkDate.ToString(model.Sprzedaz[i].DataWystawienia, "Data Wystawienia", true, ref e);
                arr[i, 8] = JPK.TypeConverter.JpkDate.ToString(model.Sprzedaz[i].DataSprzedazy, "Data Sprzedazy", false, ref e);
                arr[i, 9] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_10, "K_10", false, ref e);
                arr[i, 10] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_11, "K_11", false, ref e);
                arr[i, 11] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_12, "K_12", false, ref e);
                arr[i, 12] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_13, "K_13", false, ref e);
                arr[i, 13] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_14, "K_14", false, ref e);
                arr[i, 14] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_15, "K_15", false, ref e);
                arr[i, 15] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_16, "K_16", false, ref e);
                arr[i, 16] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_17, "K_17", false, ref e);
                arr[i, 17] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_18, "K_18", false, ref e);
                arr[i, 18] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_19, "K_19", false, ref e);
                arr[i, 19] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_20, "K_20", false, ref e);
                arr[i, 20] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_21, "K_21", false, ref e);
                arr[i, 21] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_22, "K_22", false, ref e);
                arr[i, 22] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_23, "K_23", false, ref e);
                arr[i, 23] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_24, "K_24", false, ref e);
                arr[i, 24] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_25, "K_25", false, ref e);
                arr[i, 25] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_26, "K_26", false, ref e);
                arr[i, 26] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_27, "K_27", false, ref e);
                arr[i, 27] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_28, "K_28", false, ref e);
                arr[i, 28] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_29, "K_29", false, ref e);
                arr[i, 29] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_30, "K_30", false, ref e);
                arr[i, 30] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_31, "K_31", false, ref e);
                arr[i, 31] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_32, "K_32", false, ref e);
                arr[i, 32] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_33, "K_33", false, ref e);
                arr[i, 33] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_34, "K_34", false, ref e);
                arr[i, 34] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_35, "K_35", false, ref e);
                arr[i, 35] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_36, "K_36", false, ref e);
                arr[i, 36] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_37, "K_37", false, ref e);
                arr[i, 37] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_38, "K_38", false, ref e);
                arr[i, 38] = JPK.TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_39, "K_39", false, ref e);
                // The error cell is written only if something went wrong, as converter errors, a
                // newline and the row Error; an empty e leaves just the row Error.
                if (!string.IsNullOrEmpty(e) || !string.IsNullOrEmpty(model.Sprzedaz[i].Error))
                {
                    arr[i, 0] = e + (e == "" ? "" : "\n") + model.Sprzedaz[i].Error;
                }

            }
            return arr;
        }

        /// <summary>
        /// Builds an 18-column array in which K_49_NETTO sits at index 16, moving K_50 to index 17.
        /// </summary>
        private object[,] getZakup()
        {
            var arr = new object[model.Zakup.Count, 18];
            for (int i = 0; i < model.Zakup.Count; i++)
            {
                string e = "";
                arr[i, 1] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].LpZakupu, "Lp Zakupu", true, ref e);
                arr[i, 2] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].NrDostawcy, "Nr Dostawcy", true, ref e);
                arr[i, 3] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].NazwaDostawcy, "Nazwa Dostawcy", true, ref e);
                arr[i, 4] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].AdresDostawcy, "Adres Dostawcy", true, ref e);
                arr[i, 5] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].DowodZakupu, "Dowod Zakupu", true, ref e);
                arr[i, 6] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].KodPodatku, "Kod Podatku", false, ref e);
                arr[i, 7] = JPK.TypeConverter.JpkDate.ToString(model.Zakup[i].DataZakupu, "Data Zakupu", true, ref e);
                arr[i, 8] = JPK.TypeConverter.JpkDate.ToString(model.Zakup[i].DataWplywu, "Data Wplywu", false, ref e);
                arr[i, 9] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_43, "K_43", false, ref e);
                arr[i, 10] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_44, "K_44", false, ref e);
                arr[i, 11] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_45, "K_45", false, ref e);
                arr[i, 12] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_46, "K_46", false, ref e);
                arr[i, 13] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_47, "K_47", false, ref e);
                arr[i, 14] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_48, "K_48", false, ref e);
                arr[i, 15] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_49, "K_49", false, ref e);
                // Inserting a column here changes both the array width and the A:R range in
                // saveZakup, so all three must stay in step.
                arr[i, 16] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_49_NETTO, "K_49_NETTO", false, ref e);
                arr[i, 17] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_50, "K_50", false, ref e);
                // Column 0 gets the combined error text only when the converters or the row itself
                // reported an error; otherwise it stays null.
                if (!string.IsNullOrEmpty(e) || !string.IsNullOrEmpty(model.Zakup[i].Error))
                {
                    arr[i, 0] = e + (e == "" ? "" : "\n") + model.Zakup[i].Error;
                }

            }
            return arr;
        }

    }
}
