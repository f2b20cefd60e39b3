/*
 * Fills a debug Excel workbook, opened from a VAT2Debug template, with the contents of a VAT2
 * VatModel. Write stores the model in a field and calls four private steps in a fixed order: the
 * Nagłówek header sheet, the Walidacja error sheet, then the Sprzedaż and Zakup row sheets. Every
 * step reads the stored model. Each row sheet first builds a two-dimensional object array from its
 * model list, with per-row conversion errors gathered into column 0. It then writes that block
 * below the sheet's last used row and puts the control totals in A2 and B2.
 */
using System;
using System.Linq;
using System.Windows;
using JPK.Helpers;
using OfficeOpenXml;

namespace JPK.Excel.Writers.Debug
{
    /// <summary>
    /// Writer subclass that fills the sheets of the VAT2 debug template. It relies on the inherited
    /// excelPackage, excelWorkBook and xlsxPath fields and on the inherited sheet helpers.
    /// </summary>
    public class Vat2Writer : Writer
    {
        /// <summary>
        /// Set only by Write, so every save and get method needs Write to have assigned it first.
        /// </summary>
        private JPK.Models.Debug.VAT2.VatModel model;

        /// <summary>
        /// Loads the template at construction time, so the workbook exists before Write runs. The
        /// path passed in is only stored here.
        /// </summary>
        public Vat2Writer(String xlsxPath)
        {
            this.xlsxPath = xlsxPath;
            this.excelPackage = Helper.OpenTemplate(JPK.Helpers.JpkProp.ValuesDebug[JPK.Helpers.JpkType.VAT2Debug].ExcelTempPath);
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
        /// The cast throws InvalidCastException if anything other than a VAT2 VatModel is passed.
        /// Because ret is never changed, the method returns true whenever it returns at all, and
        /// any failure reaches the caller as an exception.
        /// </summary>
        public override bool Write(JPK.Models.Model model)
        {
            this.model = (JPK.Models.Debug.VAT2.VatModel)model;
            bool ret = true;
            try
            {
                // The order fixes which sheets are already filled if a later step throws. A
                // failure in saveSprzedaz, for example, leaves the header and Walidacja sheets
                // written but Zakup untouched.
                this.saveNaglowek();
                this.saveWalidacja();
                this.saveSprzedaz();
                this.saveZakup();
            }
            catch
            {
                // Rethrows unchanged, keeping the original stack trace; the try/catch adds no
                // handling of its own.
                throw;
            }
            return ret;
        }

        /// <summary>
        /// Writes the header and entity data only when DataWytworzeniaJPK is set; otherwise the
        /// whole sheet is left as the template has it. Protection is cleared before any cell is
        /// written.
        /// </summary>
        private void saveNaglowek()
        {
            if(model.Naglowek.DataWytworzeniaJPK != null)
            {
                var worksheetNaglowek = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                worksheetNaglowek.Protection.IsProtected = false;
                AddDemoMessage(worksheetNaglowek);

                // Naglowek values go to column B and Podmiot values to column E. Each cell is
                // assigned independently, so the order of these statements does not affect the
                // result.
                worksheetNaglowek.Cells[5, 2].Value = model.Naglowek.KodFormularza.Value;
                worksheetNaglowek.Cells[6, 2].Value = model.Naglowek.KodFormularza.KodSystemowy;
                worksheetNaglowek.Cells[7, 2].Value = model.Naglowek.KodFormularza.WersjaSchemy;

                worksheetNaglowek.Cells[8, 2].Value = model.Naglowek.WariantFormularza;

                worksheetNaglowek.Cells[10, 2].Value = model.Naglowek.CelZlozenia;

                worksheetNaglowek.Cells[4, 2].Value = model.Naglowek.DataWytworzeniaJPK;

                worksheetNaglowek.Cells[12, 2].Value = model.Naglowek.DataOd;
                worksheetNaglowek.Cells[13, 2].Value = model.Naglowek.DataDo;

                worksheetNaglowek.Cells[15, 2].Value = model.Naglowek.DomyslnyKodWaluty;
                worksheetNaglowek.Cells[17, 2].Value = model.Naglowek.KodUrzedu;

                // Podmiot fields fill E5 to E18, not in row order: NIP is E6, PelnaNazwa E5 and
                // REGON E7.
                worksheetNaglowek.Cells[6, 5].Value = model.Podmiot.NIP;
                worksheetNaglowek.Cells[5, 5].Value = model.Podmiot.PelnaNazwa;
                worksheetNaglowek.Cells[7, 5].Value = model.Podmiot.REGON;

                worksheetNaglowek.Cells[18, 5].Value = model.Podmiot.KodKraju;
                worksheetNaglowek.Cells[17, 5].Value = model.Podmiot.Wojewodztwo;
                worksheetNaglowek.Cells[16, 5].Value = model.Podmiot.Powiat;
                worksheetNaglowek.Cells[15, 5].Value = model.Podmiot.Gmina;
                worksheetNaglowek.Cells[9, 5].Value = model.Podmiot.Ulica;
                worksheetNaglowek.Cells[10, 5].Value = model.Podmiot.NrDomu;
                worksheetNaglowek.Cells[11, 5].Value = model.Podmiot.NrLokalu;
                worksheetNaglowek.Cells[12, 5].Value = model.Podmiot.Miejscowosc;
                worksheetNaglowek.Cells[13, 5].Value = model.Podmiot.KodPocztowy;
                worksheetNaglowek.Cells[14, 5].Value = model.Podmiot.Poczta;

                CloseWorkSheet(worksheetNaglowek);
            }
        }

        /// <summary>
        /// Copies the error text of the header, entity and both control sections into column B of
        /// sheet 4. B2 and B3 hold the Naglowek and Podmiot errors, B5 holds the SprzedazCtrl error
        /// and B7 the ZakupCtrl error.
        /// </summary>
        private void saveWalidacja()
        {
            var worksheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            // When the sheet is not found, a localized message box is shown and the step ends
            // without throwing, so Write goes on to the row sheets.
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
        /// Appends one worksheet row per Sprzedaz entry and then writes the control count and tax
        /// total.
        /// </summary>
        private void saveSprzedaz()
        {
            // The array is built before the sheet is fetched. A list with no entries gives a
            // zero-row array that is simply not written.
            var worksheetdata = this.getSprzedaz();

            var worksheet = getWorkSheet(excelWorkBook, 2, "Sprzedaż");
            worksheet.Protection.IsProtected = false;
            //add data
            if (model.Sprzedaz.Count > 0)
            {
                // New rows start just below the last used row. If getLastRowId returns 3 and there
                // are 2 entries, l is 4 and the range becomes A4:AM5.
                var l = getLastRowId(worksheet) + 1;
                // Columns A through AM are 39 columns, matching the 39-wide array from
                // getSprzedaz. Changing either one alone would make the range and the data
                // different sizes.
                worksheet.SetRangeValue("A" + l + ":AM" + (model.Sprzedaz.Count + l - 1), worksheetdata);
                //wraping text in cell
                worksheet.RangeWrape("A" + l + ":A" + (model.Sprzedaz.Count + l - 1));
            }
            // The control values go to A2 and B2, regardless of where the data rows end.
            SetCellIFNotNull(worksheet, 2, 1, model.SprzedazCtrl.LiczbaWierszySprzedazy);
            SetCellIFNotNull(worksheet, 2, 2, model.SprzedazCtrl.PodatekNalezny);
            CloseWorkSheet(worksheet);
        }

        private void saveZakup()
        {
            var worksheetdata = this.getZakup();

            var worksheet = getWorkSheet(excelWorkBook, 3, "Zakup");
            worksheet.Protection.IsProtected = false;

            //add data
            if (model.Zakup.Count > 0)
            {
                var l = getLastRowId(worksheet) + 1;
                worksheet.SetRangeValue("A" + l + ":Q" + (model.Zakup.Count + l - 1), worksheetdata);
                //wraping text in cell
                worksheet.RangeWrape("A" + l + ":A" + (model.Zakup.Count + l - 1));
            }
            SetCellIFNotNull(worksheet, 2, 1, model.ZakupCtrl.LiczbaWierszyZakupow);
            SetCellIFNotNull(worksheet, 2, 2, model.ZakupCtrl.PodatekNaliczony);
            CloseWorkSheet(worksheet);
        }

        /// <summary>
        /// Builds a Count-by-39 array. Index 0 is kept for error text, indexes 1 to 6 are strings,
        /// 7 and 8 are dates, and 9 to 38 are the amounts K_10 to K_39.
        /// </summary>
        private object[,] getSprzedaz()
        {
            var arr = new object[model.Sprzedaz.Count, 39];
            for(int i=0; i< model.Sprzedaz.Count; i++)
            {
                // Reset for every row, so conversion errors are collected per row and do not carry
                // over to the next one.
                string e = "";
                // Each converter gets the value, a label and a flag, and may append to e through
                // ref. The flag is true for all text fields and DataWystawienia, and false for
                // DataSprzedazy and every amount.
                arr[i, 1] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].LpSprzedazy, "Lp Sprzedazy", true, ref e);
                arr[i, 2] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].NrKontrahenta, "Nr Kontrahenta", true, ref e);
                arr[i, 3] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].NazwaKontrahenta, "Nazwa Kontrahenta", true, ref e);
                arr[i, 4] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].AdresKontrahenta, "Adres Kontrahenta", true, ref e);
                arr[i, 5] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].DowodSprzedazy, "Dowod Sprzedazy", true, ref e);
                arr[i, 6] = JPK.TypeConverter.JpkString.ToString(model.Sprzedaz[i].KodPodatku, "Kod Podatku", true, ref e);
                arr[i, 7] = JPK.TypeConverter.JpkDate.ToString(model.Sprzedaz[i].DataWystawienia, "Data Wystawienia", true, ref e);
                arr[i, 8] = JPK.TypeConverter.JpkDate.ToString(model.Sprzedaz[i].DataSprzedazy, "Data Sprzedazy", false, ref e);
                // Amounts are converted to double, so the sheet receives numbers rather than text.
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
                // Column 0 stays null when the row has neither converter errors nor its own Error.
                // Otherwise it holds both, joined by a newline when e is not empty: e "A" with
                // Error "B" gives "A\nB", while an empty e gives just "B".
                if (!string.IsNullOrEmpty(e) || !string.IsNullOrEmpty(model.Sprzedaz[i].Error))
                {
                    arr[i, 0] = e + (e == "" ? "" : "\n") + model.Sprzedaz[i].Error;
                }

            }
            return arr;
        }

        /// <summary>
        /// Same pattern as getSprzedaz, with 17 columns: error text at 0, six strings, two dates,
        /// and K_43 to K_50 at indexes 9 to 16.
        /// </summary>
        private object[,] getZakup()
        {
            // The width of 17 matches the A:Q range used in saveZakup.
            var arr = new object[model.Zakup.Count, 17];
            for (int i = 0; i < model.Zakup.Count; i++)
            {
                string e = "";
                arr[i, 1] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].LpZakupu, "Lp Zakupu", true, ref e);
                arr[i, 2] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].NrDostawcy, "Nr Dostawcy", true, ref e);
                arr[i, 3] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].NazwaDostawcy, "Nazwa Dostawcy", true, ref e);
                arr[i, 4] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].AdresDostawcy, "Adres Dostawcy", true, ref e);
                arr[i, 5] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].DowodZakupu, "Dowod Zakupu", true, ref e);
                arr[i, 6] = JPK.TypeConverter.JpkString.ToString(model.Zakup[i].KodPodatku, "Kod Podatku", true, ref e);
                arr[i, 7] = JPK.TypeConverter.JpkDate.ToString(model.Zakup[i].DataZakupu, "Data Zakupu", true, ref e);
                arr[i, 8] = JPK.TypeConverter.JpkDate.ToString(model.Zakup[i].DataWplywu, "Data Wplywu", false, ref e);
                arr[i, 9] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_43, "K_43", false, ref e);
                arr[i, 10] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_44, "K_44", false, ref e);
                arr[i, 11] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_45, "K_45", false, ref e);
                arr[i, 12] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_46, "K_46", false, ref e);
                arr[i, 13] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_47, "K_47", false, ref e);
                arr[i, 14] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_48, "K_48", false, ref e);
                arr[i, 15] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_49, "K_49", false, ref e);
                arr[i, 16] = JPK.TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_50, "K_50", false, ref e);
                // Builds the error cell the same way as in getSprzedaz: converter errors first,
                // then a newline, then the row's own Error.
                if (!string.IsNullOrEmpty(e) || !string.IsNullOrEmpty(model.Zakup[i].Error))
                {
                    arr[i, 0] = e + (e == "" ? "" : "\n") + model.Zakup[i].Error;
                }

            }
            return arr;
        }

    }
}
