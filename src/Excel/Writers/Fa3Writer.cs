/*
 * Fills the FA3 Excel template with the data of one FaModel. The constructor opens the template
 * workbook. Write then runs five sheet writers in a fixed order: header and subject, validation
 * messages, invoices, invoice lines and orders. Each table writer first turns the model's rows
 * into an object matrix through its matching get method. It then unlocks its sheet, pastes the
 * matrix below the last used row, writes the control count and total, and closes the sheet. Column
 * 0 of every matrix holds the messages gathered from the type converters plus the row's own Error
 * text, so problems show next to the data. The model field is set by Write and read by every other
 * method.
 */
using JPK.Helpers;
using JPK.Models.FA3;
using JPK.TypeConverter;
using OfficeOpenXml;
using System;
using System.Linq;
using System.Windows;

namespace JPK.Excel.Writers
{
    /// <summary>
    /// Fields xlsxPath, excelPackage and excelWorkBook and the sheet helpers used below come from
    /// the Writer base class.
    /// </summary>
    public class Fa3Writer : Writer
    {
        /// <summary>
        /// Assigned on each call to Write; the save and get methods all read it, so none of them
        /// can do useful work before Write has run.
        /// </summary>
        private FaModel model;

        public Fa3Writer(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
            // The template path is looked up for the FA3 type in JpkProp; the output path given to
            // the constructor is only stored here.
            excelPackage = Helper.OpenTemplate(JpkProp.Values[JpkType.FA3].ExcelTempPath);
            excelWorkBook = excelPackage.Workbook;
        }

        public override string TestData()
        {
            return null;
        }

        /// <summary>
        /// Throws InvalidCastException when given a model that is not an FaModel. The sheets are
        /// filled in the order below; any exception from one of them is rethrown and stops the
        /// remaining ones, so true is the only value this method returns.
        /// </summary>
        public override bool Write(Models.Model model)
        {
            this.model = (FaModel)model;
            bool value = true;
            try
            {
                saveNaglowek();
                saveWalidacja();
                saveFaktura();
                saveFakturaWiersz();
                saveZamowienia();
            }
            catch { throw; }
            return value;
        }

        private void saveNaglowek()
        {
            // When the generation date is null the whole sheet, including the subject block, is
            // left untouched.
            if (model.Naglowek.DataWytworzeniaJPK != null)
            {
                // Same pattern as the other save methods: fetch the sheet, unlock it, write, then
                // hand it to CloseWorkSheet.
                var sheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                sheet.Protection.IsProtected = false;
                AddDemoMessage(sheet);

                // Header values go to column 2, rows 4 to 15, with rows 9, 11 and 14 skipped; the
                // generation date sits in row 4, above the form code.
                sheet.Cells[5, 2].Value = model.Naglowek.KodFormularza.Value;
                sheet.Cells[6, 2].Value = model.Naglowek.KodFormularza.KodSystemowy;
                sheet.Cells[7, 2].Value = model.Naglowek.KodFormularza.WersjaSchemy;
                sheet.Cells[8, 2].Value = model.Naglowek.WariantFormularza;
                sheet.Cells[10, 2].Value = model.Naglowek.CelZlozenia;
                sheet.Cells[4, 2].Value = model.Naglowek.DataWytworzeniaJPK;
                sheet.Cells[12, 2].Value = model.Naglowek.DataOd;
                sheet.Cells[13, 2].Value = model.Naglowek.DataDo;
                sheet.Cells[15, 2].Value = model.Naglowek.KodUrzedu;

                // Subject data goes to column 5: the domestic address in rows 4 to 14 with row 6
                // skipped, and the foreign address in rows 16 to 21.
                sheet.Cells[4, 5].Value = model.Podmiot.PelnaNazwa;
                sheet.Cells[5, 5].Value = model.Podmiot.NIP;
                sheet.Cells[7, 5].Value = model.Podmiot.Ulica;
                sheet.Cells[8, 5].Value = model.Podmiot.NrDomu;
                sheet.Cells[9, 5].Value = model.Podmiot.NrLokalu;
                sheet.Cells[10, 5].Value = model.Podmiot.Miejscowosc;
                sheet.Cells[11, 5].Value = model.Podmiot.KodPocztowy;
                sheet.Cells[12, 5].Value = model.Podmiot.Gmina;
                sheet.Cells[13, 5].Value = model.Podmiot.Powiat;
                sheet.Cells[14, 5].Value = model.Podmiot.Wojewodztwo;
                sheet.Cells[16, 5].Value = model.Podmiot.ZagranicznyKodKraju;
                sheet.Cells[17, 5].Value = model.Podmiot.ZagranicznyKodPocztowy;
                sheet.Cells[18, 5].Value = model.Podmiot.ZagranicznyMiejscowosc;
                sheet.Cells[19, 5].Value = model.Podmiot.ZagranicznyUlica;
                sheet.Cells[20, 5].Value = model.Podmiot.ZagranicznyNrDomu;
                sheet.Cells[21, 5].Value = model.Podmiot.ZagranicznyNrLokalu;
           
                CloseWorkSheet(sheet);
            }
        }

        private void saveWalidacja()
        {
            var sheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            // If the workbook yields no validation sheet, the user sees a localized message and
            // the method returns without writing or closing anything.
            if (sheet == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            sheet.Protection.IsProtected = false;
            // The Error text of each model part lands in its own cell of column 2: rows 2, 3, 5, 7
            // and 8.
            SetCellIFNotNull(sheet, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(sheet, 3, 2, model.Podmiot.Error);
            SetCellIFNotNull(sheet, 5, 2, model.FakturaCtrl.Error);
            SetCellIFNotNull(sheet, 7, 2, model.FakturaWierszCtrl.Error);
            SetCellIFNotNull(sheet, 8, 2, model.ZamowienieCtrl.Error);
            sheet.RangeWrape("B2:B7", false);
            CloseWorkSheet(sheet);
        }

        private void saveFaktura()
        {
            var array = getFaktura();
            var sheet = getWorkSheet(excelWorkBook, 2, "Faktura");
            sheet.Protection.IsProtected = false;
            // Rows are appended after the last used row, so the template content above stays.
            // Example: 3 invoices and a last used row of 4 give lastRow 5 and the range A5:BE7. A
            // to BE is 57 columns, matching the matrix width from getFaktura.
            if (model.Faktura.Count > 0)
            {
                var lastRow = getLastRowId(sheet) + 1;
                sheet.SetRangeValue("A" + lastRow + ":BE" + ((model.Faktura.Count - 1) + lastRow), array);
                // Only column A, the message column, has wrapping turned off for the new rows.
                sheet.RangeWrape("A" + lastRow + ":A" + ((model.Faktura.Count - 1) + lastRow), false);
            }
            // The control count and total are written whether or not any invoices exist.
            SetCellIFNotNull(sheet, 2, 1, model.FakturaCtrl.LiczbaFaktur);
            SetCellIFNotNull(sheet, 2, 2, model.FakturaCtrl.WartoscFaktur);
            CloseWorkSheet(sheet);
        }

        private void saveFakturaWiersz()
        {
            var array = getFakturaWiersz();
            var sheet = getWorkSheet(excelWorkBook, 3, "FakturaWiersz");
            sheet.Protection.IsProtected = false;
            if (model.FakturaWiersz.Count > 0)
            {
                // Same append as for invoices; A to K spans the 11 columns built by
                // getFakturaWiersz.
                var lastRow = getLastRowId(sheet) + 1;
                sheet.SetRangeValue("A" + lastRow + ":K" + ((model.FakturaWiersz.Count - 1) + lastRow), array);
                sheet.RangeWrape("A" + lastRow + ":A" + ((model.FakturaWiersz.Count - 1) + lastRow), false);

            }
            SetCellIFNotNull(sheet, 2, 1, model.FakturaWierszCtrl.LiczbaWierszyFaktur);
            SetCellIFNotNull(sheet, 2, 2, model.FakturaWierszCtrl.WartoscWierszyFaktur);
            CloseWorkSheet(sheet);
        }

        private void saveZamowienia()
        {
            var array = getZamowienie();
            var sheet = getWorkSheet(excelWorkBook, 4, "Zamowienia");
            sheet.Protection.IsProtected = false;
            // This count must equal the row count of the matrix from getZamowienie: one row per
            // order line, plus one row for each order with no lines. Example: orders with 2, 0 and
            // 3 lines give 2 + 1 + 3 = 6 rows, pasted across A to J, which is 10 columns.
            int counter = 0;
            for (var s = 0; s < model.Zamowienie.Count; s++)
            {
                counter += Math.Max(model.Zamowienie[s].ZamowienieWiersz.Count, 1);
            }
            if (counter > 0)
            {
                var lastRow = getLastRowId(sheet) + 1;
                sheet.SetRangeValue("A" + lastRow + ":J" + ((counter - 1) + lastRow), array);
                sheet.RangeWrape("A" + lastRow + ":A" + ((counter - 1) + lastRow), false);

            }
            SetCellIFNotNull(sheet, 2, 1, model.ZamowienieCtrl.LiczbaZamowien);
            SetCellIFNotNull(sheet, 2, 2, model.ZamowienieCtrl.WartoscZamowien);
            CloseWorkSheet(sheet);
        }

        private Object[,] getFaktura()
        {
            // Column 0 is kept for messages and columns 1 to 56 take the converted fields in the
            // order below. Inserting a field means shifting every later index and widening the BE
            // bound in saveFaktura.
            var array = new Object[model.Faktura.Count, 57];
            for (var f = 0; f < model.Faktura.Count; f++)
            {
                // Passed by reference to every converter call for this invoice; whatever they
                // leave in it ends up in column 0. It is reset for each invoice, so text never
                // carries over between rows.
                var logstr = "";
                // The third argument tells the converter whether the field is required.
                array[f, 1] = JpkString.ToString(model.Faktura[f].KodWaluty, "KodWaluty", true, ref logstr);
                array[f, 2] = JpkDate.ToString(model.Faktura[f].P_1, "P_1", true, ref logstr);
                array[f, 3] = JpkString.ToString(model.Faktura[f].P_2A, "P_2A", true, ref logstr);
                array[f, 4] = JpkString.ToString(model.Faktura[f].P_3A, "P_3A", false, ref logstr);
                array[f, 5] = JpkString.ToString(model.Faktura[f].P_3B, "P_3B", false, ref logstr);
                array[f, 6] = JpkString.ToString(model.Faktura[f].P_3C, "P_3C", true, ref logstr);
                array[f, 7] = JpkString.ToString(model.Faktura[f].P_3D, "P_3D", true, ref logstr);
                array[f, 8] = JpkString.ToString(model.Faktura[f].P_4A, "P_4A", false, ref logstr);
                array[f, 9] = JpkString.ToString(model.Faktura[f].P_4B, "P_4B", false, ref logstr);
                array[f, 10] = JpkString.ToString(model.Faktura[f].P_5A, "P_5A", false, ref logstr);
                array[f, 11] = JpkString.ToString(model.Faktura[f].P_5B, "P_5B", false, ref logstr);
                array[f, 12] = JpkDate.ToString(model.Faktura[f].P_6, "P_6", false, ref logstr);
                // The fields of a group share one flag, because isRequired gets the same arguments
                // for each of them. So P_13_1 and P_14_1 are either both required or both
                // optional; the same holds for the P_20 and P_21 groups and the correction fields
                // below.
                array[f, 13] = JpkKwota.ToDouble(model.Faktura[f].P_13_1, "P_13_1", isRequired(model.Faktura[f].P_13_1, model.Faktura[f].P_14_1), ref logstr);
                array[f, 14] = JpkKwota.ToDouble(model.Faktura[f].P_14_1, "P_14_1", isRequired(model.Faktura[f].P_13_1, model.Faktura[f].P_14_1), ref logstr);
                array[f, 15] = JpkKwota.ToDouble(model.Faktura[f].P_14_1W, "P_14_1W", false, ref logstr);
                array[f, 16] = JpkKwota.ToDouble(model.Faktura[f].P_13_2, "P_13_2", isRequired(model.Faktura[f].P_13_2, model.Faktura[f].P_14_2), ref logstr);
                array[f, 17] = JpkKwota.ToDouble(model.Faktura[f].P_14_2, "P_14_2", isRequired(model.Faktura[f].P_13_2, model.Faktura[f].P_14_2), ref logstr);
                array[f, 18] = JpkKwota.ToDouble(model.Faktura[f].P_14_2W, "P_14_2W", false, ref logstr);
                array[f, 19] = JpkKwota.ToDouble(model.Faktura[f].P_13_3, "P_13_3", isRequired(model.Faktura[f].P_13_3, model.Faktura[f].P_14_3), ref logstr);
                array[f, 20] = JpkKwota.ToDouble(model.Faktura[f].P_14_3, "P_14_3", isRequired(model.Faktura[f].P_13_3, model.Faktura[f].P_14_3), ref logstr);
                array[f, 21] = JpkKwota.ToDouble(model.Faktura[f].P_14_3W, "P_14_3W", false, ref logstr);
                array[f, 22] = JpkKwota.ToDouble(model.Faktura[f].P_13_4, "P_13_4", isRequired(model.Faktura[f].P_13_4, model.Faktura[f].P_14_4), ref logstr);
                array[f, 23] = JpkKwota.ToDouble(model.Faktura[f].P_14_4, "P_14_4", isRequired(model.Faktura[f].P_13_4, model.Faktura[f].P_14_4), ref logstr);
                array[f, 24] = JpkKwota.ToDouble(model.Faktura[f].P_14_4W, "P_14_4W", false, ref logstr);
                array[f, 25] = JpkKwota.ToDouble(model.Faktura[f].P_13_5, "P_13_5", false, ref logstr);
                array[f, 26] = JpkKwota.ToDouble(model.Faktura[f].P_13_6, "P_13_6", false, ref logstr);
                array[f, 27] = JpkKwota.ToDouble(model.Faktura[f].P_13_7, "P_13_7", false, ref logstr);
                array[f, 28] = JpkKwota.ToDouble(model.Faktura[f].P_15, "P_15", true, ref logstr);
                array[f, 29] = JpkBool.ToString(model.Faktura[f].P_16, "P_16", true, ref logstr);
                array[f, 30] = JpkBool.ToString(model.Faktura[f].P_17, "P_17", true, ref logstr);
                array[f, 31] = JpkBool.ToString(model.Faktura[f].P_18, "P_18", true, ref logstr);
                array[f, 32] = JpkBool.ToString(model.Faktura[f].P_18A, "P_18A", true, ref logstr);
                array[f, 33] = JpkBool.ToString(model.Faktura[f].P_19, "P_19", true, ref logstr);
                array[f, 34] = JpkString.ToString(model.Faktura[f].P_19A, "P_19A", false, ref logstr);
                array[f, 35] = JpkString.ToString(model.Faktura[f].P_19B, "P_19B", false, ref logstr);
                array[f, 36] = JpkString.ToString(model.Faktura[f].P_19C, "P_19C", false, ref logstr);
                array[f, 37] = JpkBool.ToString(model.Faktura[f].P_20, "P_20", true, ref logstr);
                array[f, 38] = JpkString.ToString(model.Faktura[f].P_20A, "P_20A", isRequired(model.Faktura[f].P_20A, model.Faktura[f].P_20B), ref logstr);
                array[f, 39] = JpkString.ToString(model.Faktura[f].P_20B, "P_20B", isRequired(model.Faktura[f].P_20A, model.Faktura[f].P_20B), ref logstr);
                array[f, 40] = JpkBool.ToString(model.Faktura[f].P_21, "P_21", true, ref logstr);
                array[f, 41] = JpkString.ToString(model.Faktura[f].P_21A, "P_21A", isRequired(model.Faktura[f].P_21A, model.Faktura[f].P_21B, model.Faktura[f].P_21C), ref logstr);
                array[f, 42] = JpkString.ToString(model.Faktura[f].P_21B, "P_21B", isRequired(model.Faktura[f].P_21A, model.Faktura[f].P_21B, model.Faktura[f].P_21C), ref logstr);
                array[f, 43] = JpkString.ToString(model.Faktura[f].P_21C, "P_21C", isRequired(model.Faktura[f].P_21A, model.Faktura[f].P_21B, model.Faktura[f].P_21C), ref logstr);
                array[f, 44] = JpkBool.ToString(model.Faktura[f].P_22, "P_22", false, ref logstr);
                array[f, 45] = JpkDate.ToString(model.Faktura[f].P_22A, "P_22A", isRequired(model.Faktura[f].P_22A, model.Faktura[f].P_22B, model.Faktura[f].P_22C), ref logstr);
                array[f, 46] = JpkString.ToString(model.Faktura[f].P_22B, "P_22B", false, ref logstr);
                array[f, 47] = JpkString.ToString(model.Faktura[f].P_22C, "P_22C", false, ref logstr);
                array[f, 48] = JpkBool.ToString(model.Faktura[f].P_23, "P_23", true, ref logstr);
                array[f, 49] = JpkBool.ToString(model.Faktura[f].P_106E_2, "P_106E_2", true, ref logstr);
                array[f, 50] = JpkBool.ToString(model.Faktura[f].P_106E_3, "P_106E_3", isRequired(model.Faktura[f].P_106E_3, model.Faktura[f].P_106E_3A), ref logstr);
                array[f, 51] = JpkString.ToString(model.Faktura[f].P_106E_3A, "P_106E_3A", false, ref logstr);
                array[f, 52] = JpkString.ToString(model.Faktura[f].RodzajFaktury, "RodzajFaktury", true, ref logstr);
                array[f, 53] = JpkString.ToString(model.Faktura[f].PrzyczynaKorekty, "PrzyczynaKorekty", isRequired(model.Faktura[f].PrzyczynaKorekty, model.Faktura[f].NrFaKorygowanej, model.Faktura[f].OkresFaKorygowanej), ref logstr);
                array[f, 54] = JpkString.ToString(model.Faktura[f].NrFaKorygowanej, "NrFaKorygowanej", isRequired(model.Faktura[f].PrzyczynaKorekty, model.Faktura[f].NrFaKorygowanej, model.Faktura[f].OkresFaKorygowanej), ref logstr);
                array[f, 55] = JpkString.ToString(model.Faktura[f].OkresFaKorygowanej, "OkresFaKorygowanej", false, ref logstr);
                array[f, 56] = JpkString.ToString(model.Faktura[f].NrFaZaliczkowej, "NrFaZaliczkowej", false, ref logstr);
                if (!string.IsNullOrEmpty(logstr) || !string.IsNullOrEmpty(model.Faktura[f].Error))
                {
                    // Converter text comes first, then a newline only when there was any, then the
                    // model's Error. Logstr "a" with Error "b" gives "a\nb"; an empty logstr with
                    // Error "b" gives just "b". Column 0 stays null when both are empty.
                    array[f, 0] = logstr + (logstr == "" ? "" : "\n") + model.Faktura[f].Error;
                }
            }
            return array;
        }

        private Object[,] getFakturaWiersz()
        {
            // Same layout on a smaller scale: column 0 for messages, columns 1 to 10 for the line
            // fields.
            var array = new Object[model.FakturaWiersz.Count, 11];
            for (var f = 0; f < model.FakturaWiersz.Count; f++)
            {
                var logstr = "";
                array[f, 1] = JpkString.ToString(model.FakturaWiersz[f].P_2B, "P_2B", true, ref logstr);
                array[f, 2] = JpkString.ToString(model.FakturaWiersz[f].P_7, "P_7", false, ref logstr);
                array[f, 3] = JpkString.ToString(model.FakturaWiersz[f].P_8A, "P_8A", false, ref logstr);
                array[f, 4] = JpkIlosc.ToDouble(model.FakturaWiersz[f].P_8B, "P_8B", false, ref logstr);
                array[f, 5] = JpkKwota.ToDouble(model.FakturaWiersz[f].P_9A, "P_9A", false, ref logstr);
                array[f, 6] = JpkKwota.ToDouble(model.FakturaWiersz[f].P_9B, "P_9B", false, ref logstr);
                array[f, 7] = JpkKwota.ToDouble(model.FakturaWiersz[f].P_10, "P_10", false, ref logstr);
                array[f, 8] = JpkKwota.ToDouble(model.FakturaWiersz[f].P_11, "P_11", false, ref logstr);
                array[f, 9] = JpkKwota.ToDouble(model.FakturaWiersz[f].P_11A, "P_11A", false, ref logstr);
                array[f, 10] = JpkString.ToString(model.FakturaWiersz[f].P_12, "P_12", false, ref logstr);
                if (!string.IsNullOrEmpty(logstr) || !string.IsNullOrEmpty(model.FakturaWiersz[f].Error))
                {
                    array[f, 0] = logstr + (logstr == "" ? "" : "\n") + model.FakturaWiersz[f].Error;
                }
            }
            return array;
        }

        private Object[,] getZamowienie()
        {
            // Row total is all order lines plus one row for each order without lines, the same
            // figure saveZamowienia uses for the target range.
            int count = model.Zamowienie.Sum(s => s.ZamowienieWiersz.Count()) + model.Zamowienie.Where(s => s.ZamowienieWiersz.Count < 1).Count();
            var array = new Object[count, 10];
            // Index of the next free matrix row, shared across all orders.
            int counter = 0;
            for (var f = 0; f < model.Zamowienie.Count; f++)
            {
                // An order without lines still gets one row carrying its number and value. Its
                // message cell receives only converter text, with no Error text added.
                if (model.Zamowienie[f].ZamowienieWiersz.Count == 0)
                {
                    var logstr = "";
                    array[counter, 1] = JpkString.ToString(model.Zamowienie[f].P_2AZ, "P_2AZ", true, ref logstr);
                    array[counter, 2] = JpkKwota.ToDouble(model.Zamowienie[f].WartoscZamowienia, "WartoscZamowienia", true, ref logstr);
                    if (!string.IsNullOrEmpty(logstr)) array[counter, 0] = logstr;
                    counter++;
                }
                for (var w = 0; w < model.Zamowienie[f].ZamowienieWiersz.Count; w++)
                {
                    var logstr = "";
                    // The order number repeats on every line of the order, but the order value
                    // goes only on the first line, so it appears once per order.
                    array[counter, 1] = JpkString.ToString(model.Zamowienie[f].P_2AZ, "P_2AZ", true, ref logstr);
                    if (w == 0) { array[counter, 2] = JpkKwota.ToDouble(model.Zamowienie[f].WartoscZamowienia, "WartoscZamowienia", true, ref logstr); }
                    array[counter, 3] = JpkString.ToString(model.Zamowienie[f].ZamowienieWiersz[w].P_7Z, "P_7Z", false, ref logstr);
                    array[counter, 4] = JpkString.ToString(model.Zamowienie[f].ZamowienieWiersz[w].P_8AZ, "P_8AZ", false, ref logstr);
                    array[counter, 5] = JpkIlosc.ToDouble(model.Zamowienie[f].ZamowienieWiersz[w].P_8BZ, "P_8BZ", false, ref logstr);
                    array[counter, 6] = JpkKwota.ToDouble(model.Zamowienie[f].ZamowienieWiersz[w].P_9AZ, "P_9AZ", false, ref logstr);
                    array[counter, 7] = JpkKwota.ToDouble(model.Zamowienie[f].ZamowienieWiersz[w].P_11NettoZ, "P_11NettoZ", false, ref logstr);
                    array[counter, 8] = JpkKwota.ToDouble(model.Zamowienie[f].ZamowienieWiersz[w].P_11VatZ, "P_11VatZ", false, ref logstr);
                    array[counter, 9] = JpkString.ToString(model.Zamowienie[f].ZamowienieWiersz[w].P_12Z, "P_12Z", false, ref logstr);
                    // Message cell combines converter text with the line's own Error, as for
                    // invoices.
                    if (!string.IsNullOrEmpty(logstr) || !string.IsNullOrEmpty(model.Zamowienie[f].ZamowienieWiersz[w].Error))
                    {
                        array[counter, 0] = logstr + (logstr == "" ? "" : "\n") + model.Zamowienie[f].ZamowienieWiersz[w].Error;
                    }
                    counter++;
                }
            }
            return array;
        }
    }
}
