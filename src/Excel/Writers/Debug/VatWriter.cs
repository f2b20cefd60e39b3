/*
 * Fills a VAT debug Excel template from a VatModel, putting header and entity data, validation
 * messages, sale rows and purchase rows on separate worksheets. Write stores the model in a field
 * and then runs the private save methods in a fixed order: header, validation, sales, purchases.
 * For sales and purchases, getSprzedaz and getZakup first turn the model rows into two-dimensional
 * object arrays. Each array is written as one block starting after the row that getLastRowId
 * reports. While converting a row, each field converter can add text to a per-row string, and that
 * string is combined with the row's own Error text in the first column.
 */
using System;
using System.Linq;
using OfficeOpenXml;
using JPK.Models.Debug.VAT;
using OfficeOpenXml.Style;
using JPK.Models;
using System.Windows;
using JPK.Helpers;

namespace JPK.Excel.Writers.Debug
{
    public class VatWriter : Writer
    {
        /// <summary>
        /// Set only by Write and read by every save and get method, so those methods depend on
        /// Write having assigned it first.
        /// </summary>
        VatModel model;

        /// <summary>
        /// Keeps the output path and opens the template registered for JpkType.VATDebug. Those two
        /// fields and excelWorkBook are not declared in this class; the save methods later fetch
        /// worksheets from excelWorkBook.
        /// </summary>
        public VatWriter(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
            excelPackage = Helper.OpenTemplate(JpkProp.ValuesDebug[JpkType.VATDebug].ExcelTempPath);
            excelWorkBook = excelPackage.Workbook;
        }

        /// <summary>
        /// Returns null for this writer.
        /// </summary>
        public override string TestData()
        {
            return null;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the argument is any Model that is not a
        /// VatModel. The catch only rethrows, so an exception from any save step stops the
        /// remaining steps and reaches the caller. The method returns true only when all four steps
        /// finish.
        /// </summary>
        public override bool Write(Model model)
        {
            this.model = (VatModel)model;
            var wrote = true;
            try
            {
                saveNaglowek();
                saveWalidacja();
                saveSprzedaz();
                saveZakup();
            }
            catch
            {
                throw;
            }

            return wrote;
        }

        private void saveNaglowek()
        {
            // The header sheet is filled only when the generation date is present. Otherwise the
            // template's first sheet is left as it was.
            if (model.Naglowek.DataWytworzeniaJPK != null)
            {
                ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                // Protection is switched off before cell values are assigned. The same happens on
                // every sheet this class writes to.
                worksheet.Protection.IsProtected = false;

                AddDemoMessage(worksheet);

                // Form identification and period data go into column B. The entity's name,
                // identifiers and address go into column E, each in the row the template reserves
                // for it.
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
                CloseWorkSheet(worksheet);
            }
        }

        private void saveWalidacja()
        {
            // The validation sheet is looked up at index 4 under its name. If it is not found, a
            // localized message box is shown and no error text is written.
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 4, "Walidacja");

            if (worksheet == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }

            worksheet.Protection.IsProtected = false;

            // Messages are stored in column B: header errors in row 2, entity errors in row 3,
            // sales control errors in row 5, purchase control errors in row 7.
            SetCellIFNotNull(worksheet, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(worksheet, 3, 2, model.Podmiot.Error);
            SetCellIFNotNull(worksheet, 5, 2, model.SprzedazCtrl.Error);
            SetCellIFNotNull(worksheet, 7, 2, model.ZakupCtrl.Error);

            // The range B2:B7 covers all four message cells.
            worksheet.RangeWrape("B2:B7", false);

            CloseWorkSheet(worksheet);
        }

        private void saveSprzedaz()
        {
            // The array is built before the sheet is opened. Its row count equals
            // model.Sprzedaz.Count.
            object[,] sprzedaz = getSprzedaz();

            ExcelWorksheet sprzedazProtectedWorksheet = getWorkSheet(excelWorkBook, 2, "Sprzedaż");

            sprzedazProtectedWorksheet.Protection.IsProtected = false;
            // An empty list skips the block write. With zero rows the range would end before it
            // starts, for example A5:AK4 when iStart is 5.
            if (model.Sprzedaz.Count > 0)
            {

                // Data rows start right after the row number returned by getLastRowId. For
                // example, if it returns 4 and there are 3 sale rows, the block covers A5:AK7.
                int iStart = getLastRowId(sprzedazProtectedWorksheet) + 1;


                // AK is the 37th column, which matches the 37 columns of the array, so each array
                // column maps to one sheet column from A onward.
                sprzedazProtectedWorksheet.SetRangeValue("A" + iStart + ":AK" + (model.Sprzedaz.Count + iStart - 1), sprzedaz);
                // Only column A, which holds the per-row messages, gets the RangeWrape call.
                sprzedazProtectedWorksheet.RangeWrape("A" + iStart + ":A" + (model.Sprzedaz.Count + iStart - 1), false);

            }
            // The control count and output tax go to row 2, columns A and B. This happens even
            // when there are no sale rows.
            SetCellIFNotNull(sprzedazProtectedWorksheet, 2, 1, model.SprzedazCtrl.LiczbaWierszySprzedazy);
            SetCellIFNotNull(sprzedazProtectedWorksheet, 2, 2, model.SprzedazCtrl.PodatekNalezny);
            CloseWorkSheet(sprzedazProtectedWorksheet);
        }

        private void saveZakup()
        {
            // The purchase array has 15 columns. The target range ends at O, the 15th column, so
            // the widths match.
            object[,] zakup = getZakup();
            ExcelWorksheet zakupProtectedWorksheet = getWorkSheet(excelWorkBook, 3, "Zakup");

            zakupProtectedWorksheet.Protection.IsProtected = false;


            if (model.Zakup.Count > 0)
            {
                // Rows are appended the same way as for sales. For example, a return value of 4
                // with 2 purchases gives A5:O6.
                int iStart = getLastRowId(zakupProtectedWorksheet) + 1;

                zakupProtectedWorksheet.SetRangeValue("A" + iStart + ":O" + (model.Zakup.Count + iStart - 1), zakup);
                zakupProtectedWorksheet.RangeWrape("A" + iStart + ":A" + (model.Zakup.Count + iStart - 1), false);

            }
            // The purchase control count and input tax are written to row 2 in the same way as the
            // sales totals.
            SetCellIFNotNull(zakupProtectedWorksheet, 2, 1, model.ZakupCtrl.LiczbaWierszyZakupow);
            SetCellIFNotNull(zakupProtectedWorksheet, 2, 2, model.ZakupCtrl.PodatekNaliczony);


            CloseWorkSheet(zakupProtectedWorksheet);
        }

        private object[,] getSprzedaz()
        {

            // Index 0 is reserved for messages, and indexes 1 to 36 hold the converted fields.
            // Amounts K_10 to K_38 land at index n minus 2, so K_10 goes to index 8 and K_38 to
            // index 36.
            object[,] tableSprzedaz = new object[model.Sprzedaz.Count, 37];

            for (int iWiersz = 0; iWiersz < model.Sprzedaz.Count; iWiersz++)
            {
                // Collects text from the converters for this row only. It is reset for each row
                // through the ref argument.
                string wiersz = "";

                tableSprzedaz[iWiersz, 1] = TypeConverter.JpkString.ToString(model.Sprzedaz[iWiersz].LpSprzedazy, "Lp Sprzedazy", true, ref wiersz);
                tableSprzedaz[iWiersz, 2] = TypeConverter.JpkDate.ToString(model.Sprzedaz[iWiersz].DataSprzedazy, "Data Sprzedazy", false, ref wiersz);
                tableSprzedaz[iWiersz, 3] = TypeConverter.JpkDate.ToString(model.Sprzedaz[iWiersz].DataWystawienia, "Data Wystawienia", true, ref wiersz);
                tableSprzedaz[iWiersz, 4] = TypeConverter.JpkString.ToString(model.Sprzedaz[iWiersz].NrDokumentu, "Nr Dokumentu", true, ref wiersz);
                tableSprzedaz[iWiersz, 5] = TypeConverter.JpkString.ToString(model.Sprzedaz[iWiersz].KodPodatku, "Kod Podatku", true, ref wiersz);
                tableSprzedaz[iWiersz, 6] = TypeConverter.JpkString.ToString(model.Sprzedaz[iWiersz].NazwaNabywcy, "Nazwa Nabywcy", false, ref wiersz);
                tableSprzedaz[iWiersz, 7] = TypeConverter.JpkString.ToString(model.Sprzedaz[iWiersz].AdresNabywcy, "Adres Nabywcy", false, ref wiersz);

                tableSprzedaz[iWiersz, 8] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_10, "K_10", false, ref wiersz);
                tableSprzedaz[iWiersz, 9] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_11, "K_11", false, ref wiersz);
                tableSprzedaz[iWiersz, 10] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_12, "K_12", false, ref wiersz);
                tableSprzedaz[iWiersz, 11] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_13, "K_13", false, ref wiersz);
                tableSprzedaz[iWiersz, 12] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_14, "K_14", false, ref wiersz);
                tableSprzedaz[iWiersz, 13] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_15, "K_15", false, ref wiersz);
                tableSprzedaz[iWiersz, 14] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_16, "K_16", false, ref wiersz);
                tableSprzedaz[iWiersz, 15] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_17, "K_17", false, ref wiersz);
                tableSprzedaz[iWiersz, 16] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_18, "K_18", false, ref wiersz);
                tableSprzedaz[iWiersz, 17] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_19, "K_19", false, ref wiersz);
                tableSprzedaz[iWiersz, 18] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_20, "K_20", false, ref wiersz);
                tableSprzedaz[iWiersz, 19] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_21, "K_21", false, ref wiersz);
                tableSprzedaz[iWiersz, 20] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_22, "K_22", false, ref wiersz);
                tableSprzedaz[iWiersz, 21] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_23, "K_23", false, ref wiersz);
                tableSprzedaz[iWiersz, 22] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_24, "K_24", false, ref wiersz);
                tableSprzedaz[iWiersz, 23] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_25, "K_25", false, ref wiersz);
                tableSprzedaz[iWiersz, 24] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_26, "K_26", false, ref wiersz);
                tableSprzedaz[iWiersz, 25] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_27, "K_27", false, ref wiersz);
                tableSprzedaz[iWiersz, 26] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_28, "K_28", false, ref wiersz);
                tableSprzedaz[iWiersz, 27] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_29, "K_29", false, ref wiersz);
                tableSprzedaz[iWiersz, 28] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_30, "K_30", false, ref wiersz);
                tableSprzedaz[iWiersz, 29] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_31, "K_31", false, ref wiersz);
                tableSprzedaz[iWiersz, 30] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_32, "K_32", false, ref wiersz);
                tableSprzedaz[iWiersz, 31] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_33, "K_33", false, ref wiersz);
                tableSprzedaz[iWiersz, 32] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_34, "K_34", false, ref wiersz);
                tableSprzedaz[iWiersz, 33] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_35, "K_35", false, ref wiersz);
                tableSprzedaz[iWiersz, 34] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_36, "K_36", false, ref wiersz);
                tableSprzedaz[iWiersz, 35] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_37, "K_37", false, ref wiersz);
                tableSprzedaz[iWiersz, 36] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[iWiersz].K_38, "K_38", false, ref wiersz);

                // Column 0 is set only when the converters or the row's Error produced text.
                // Otherwise it stays null and the message cell is left empty.
                if (!String.IsNullOrEmpty(wiersz) || !String.IsNullOrEmpty(model.Sprzedaz[iWiersz].Error))
                {
                    // For example, converter text "A" and Error "B" give "A\nB". With no converter
                    // text the cell holds just "B". With converter text but no Error it holds the
                    // converter text followed by a newline.
                    tableSprzedaz[iWiersz, 0] = wiersz + (wiersz == "" ? "" : "\n") + model.Sprzedaz[iWiersz].Error;
                }


            }
            return tableSprzedaz;
        }

        private object[,] getZakup()
        {
            // Index 0 is for messages, indexes 1 to 7 hold the text and date fields, and indexes 8
            // to 14 hold amounts K_42 to K_48. Each amount K_n goes to index n minus 34.
            object[,] tableZakup = new object[model.Zakup.Count, 15];


            for (int iWiersz = 0; iWiersz < model.Zakup.Count; iWiersz++)
            {
                string wiersz = "";

                // Text fields here pass true as the flag, while the invoice receipt date and every
                // amount pass false. The converters receive this flag together with the label.
                tableZakup[iWiersz, 1] = TypeConverter.JpkString.ToString(model.Zakup[iWiersz].LpZakupu, "Lp Zakupu", true, ref wiersz);
                tableZakup[iWiersz, 2] = TypeConverter.JpkString.ToString(model.Zakup[iWiersz].NazwaWystawcy, "Nazwa Wystawcy", true, ref wiersz);
                tableZakup[iWiersz, 3] = TypeConverter.JpkString.ToString(model.Zakup[iWiersz].AdresWystawcy, "Adres Wystawcy", true, ref wiersz);
                tableZakup[iWiersz, 4] = TypeConverter.JpkString.ToString(model.Zakup[iWiersz].NrIdWystawcy, "Nr Id Wystawcy", true, ref wiersz);
                tableZakup[iWiersz, 5] = TypeConverter.JpkString.ToString(model.Zakup[iWiersz].NrFaktury, "Nr Faktury", true, ref wiersz);
                tableZakup[iWiersz, 6] = TypeConverter.JpkString.ToString(model.Zakup[iWiersz].KodPodatku, "Kod Podatku", true, ref wiersz);
                tableZakup[iWiersz, 7] = TypeConverter.JpkDate.ToString(model.Zakup[iWiersz].DataWplywuFaktury, "Data Wplywu Faktury", false, ref wiersz);

                tableZakup[iWiersz, 8] = TypeConverter.JpkKwota.ToDouble(model.Zakup[iWiersz].K_42, "K_42", false, ref wiersz);
                tableZakup[iWiersz, 9] = TypeConverter.JpkKwota.ToDouble(model.Zakup[iWiersz].K_43, "K_43", false, ref wiersz);
                tableZakup[iWiersz, 10] = TypeConverter.JpkKwota.ToDouble(model.Zakup[iWiersz].K_44, "K_44", false, ref wiersz);
                tableZakup[iWiersz, 11] = TypeConverter.JpkKwota.ToDouble(model.Zakup[iWiersz].K_45, "K_45", false, ref wiersz);
                tableZakup[iWiersz, 12] = TypeConverter.JpkKwota.ToDouble(model.Zakup[iWiersz].K_46, "K_46", false, ref wiersz);
                tableZakup[iWiersz, 13] = TypeConverter.JpkKwota.ToDouble(model.Zakup[iWiersz].K_47, "K_47", false, ref wiersz);
                tableZakup[iWiersz, 14] = TypeConverter.JpkKwota.ToDouble(model.Zakup[iWiersz].K_48, "K_48", false, ref wiersz);

                // Messages are combined exactly as in getSprzedaz, so rows without any message
                // leave column 0 null.
                if (!String.IsNullOrEmpty(wiersz) || !String.IsNullOrEmpty(model.Zakup[iWiersz].Error))
                {
                    tableZakup[iWiersz, 0] = wiersz + (wiersz == "" ? "" : "\n") + model.Zakup[iWiersz].Error;
                }


            }
            return tableZakup;
        }
    }
}
