/*
 * Fills the FA Excel template from an FaModel. The constructor opens the workbook from the
 * template path configured for the FA type. Write stores the model, then fills four worksheets in
 * a fixed order: header and subject on sheet 1, validation errors on sheet 4, invoices on sheet 2
 * and invoice lines on sheet 3. Invoice and line rows are first built as 2D object arrays through
 * converter helpers, which append per-field warnings to a string; that string and the row's own
 * Error go into column A. Each sheet is unprotected before writing and handed to CloseWorkSheet
 * afterwards.
 */
using JPK.Helpers;
using JPK.Models.FA;
using JPK.TypeConverter;
using OfficeOpenXml;
using System;
using System.Windows;

namespace JPK.Excel.Writers
{
  public class FaWriter : Writer
  {
    /// <summary>
    /// Set only by Write; every save and get method reads it, so they must run after Write has
    /// assigned it.
    /// </summary>
    FaModel model;
    public FaWriter(String xlsxPath)
    {
      this.xlsxPath = xlsxPath;
            // The template path is looked up by the FA type key, and the opened package and
            // workbook are kept in excelPackage and excelWorkBook, which the save methods write
            // into.
            excelPackage = Helper.OpenTemplate(Helpers.JpkProp.Values[Helpers.JpkType.FA].ExcelTempPath);
            excelWorkBook = excelPackage.Workbook;
    }
    public override String TestData()
    {
      // This writer produces no test data; callers always get null.
      return null;
    }
        public override bool Write(Models.Model model)
        {
            // The cast throws InvalidCastException when a model of another type is passed in.
            this.model = (FaModel)model;
            // Nothing below changes this flag, so a Write that completes returns true; the catch
            // only rethrows, so an exception from any save step reaches the caller unchanged.
            var hasUnknownWarnings = true;
            try
            {
                // Each step writes a different sheet index. A null validation sheet only shows a
                // message, so the invoice sheets are still written after it.
                saveNaglowek();
                saveWalidacja();
                    saveFaktura();
                saveFakturaWiersz();

            }
            catch
            {
                throw;
            }
            return hasUnknownWarnings;
        }

        private void saveNaglowek()
        {
            // When DataWytworzeniaJPK is null the whole sheet is skipped, so the subject data and
            // the five rates are not written either.
            if (model.Naglowek.DataWytworzeniaJPK != null)
            {
                ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                sheet.Protection.IsProtected = false;
                AddDemoMessage(sheet);
                // Column B (2) takes header fields and column E (5) takes subject fields at fixed
                // template rows. Moving a template row means changing the matching row number
                // here.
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

                // The five rates fill rows 20 to 24 of column E in order.
                sheet.Cells[20, 5].Value = model.Stawka1;
                sheet.Cells[21, 5].Value = model.Stawka2;
                sheet.Cells[22, 5].Value = model.Stawka3;
                sheet.Cells[23, 5].Value = model.Stawka4;
                sheet.Cells[24, 5].Value = model.Stawka5;
                CloseWorkSheet(sheet);
            }
        }
        private void saveWalidacja()
        {
            // The validation sheet is the only one checked for null. If it is missing, the user
            // sees a localized message and the method returns without writing any error text.
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            if (sheet == null)
            {
                MessageBox.Show(Helpers.LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            sheet.Protection.IsProtected = false;
            // Errors from the header, subject, invoice control and line control sections go into
            // B2, B3, B5 and B7; rows 4 and 6 are not touched here.
            SetCellIFNotNull(sheet, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(sheet, 3, 2, model.Podmiot.Error);
            SetCellIFNotNull(sheet, 5, 2, model.FakturaCtrl.Error);
            SetCellIFNotNull(sheet, 7, 2, model.FakturaWierszCtrl.Error);


            // Applied to the whole block B2:B7, so it covers all four error cells at once.
            sheet.RangeWrape("B2:B7",false);

            CloseWorkSheet(sheet);
        }
        private void saveFaktura()
        {
            // The row array is built before the sheet is fetched, so converter warnings are
            // already gathered into column 0 when the write happens.
            var datasLines = getFaktura();
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 2, "Faktura");
            sheet.Protection.IsProtected = false;
            if (model.Faktura.Count > 0)
            {
                // Rows are appended below the last used row. For example, if getLastRowId returns
                // 3, r is 4 and two invoices fill A4:AZ5. AZ is column 52, which matches the
                // 52-column array from getFaktura.
                var r = getLastRowId(sheet) + 1;
                sheet.SetRangeValue("A" + r + ":AZ" + (model.Faktura.Count + r - 1), datasLines);
                sheet.RangeWrape("A" + r + ":A" + (model.Faktura.Count + r - 1), false);

            }
            // The control count and total go to A2 and B2 even when there are no invoices.
            SetCellIFNotNull(sheet, 2, 1, model.FakturaCtrl.LiczbaFaktur);
            SetCellIFNotNull(sheet, 2, 2, model.FakturaCtrl.WartoscFaktur);
            CloseWorkSheet(sheet);
        }
        private void saveFakturaWiersz()
        {
            var datasLines = getFakturaWiersz();
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 3, "FakturaWiersz");
            sheet.Protection.IsProtected = false;
            if (model.FakturaWiersz.Count > 0)
            {
                var r = getLastRowId(sheet) + 1;
                // A to K spans 11 columns, matching the width of the array from getFakturaWiersz.
                // With r = 4 and three lines, the range is A4:K6.
                sheet.SetRangeValue("A" + r + ":K" + (model.FakturaWiersz.Count + r - 1), datasLines);
                sheet.RangeWrape("A" + r + ":A" + (model.FakturaWiersz.Count + r - 1), false);
            }
            // The control totals for lines sit in A2 and B2 of this sheet and are written whatever
            // the line count.
            SetCellIFNotNull(sheet, 2, 1, model.FakturaWierszCtrl.LiczbaWierszyFaktur);
            SetCellIFNotNull(sheet, 2, 2, model.FakturaWierszCtrl.WartoscWierszyFaktur);
            CloseWorkSheet(sheet);
        }
        private object[,] getFaktura()
        {
            // Column 0 is kept for the combined warning and error text; columns 1 to 51 hold the
            // fields in template column order.
            object[,] res = new object[model.Faktura.Count, 52];
            for (int i = 0; i < model.Faktura.Count; i++)
            {
                // w collects warnings from every converter call in the row through ref. It is
                // reset for each invoice, so messages never leak between rows.
                var w = "";
                res[i, 1] = JpkDate.ToString(model.Faktura[i].P_1, "P_1", true, ref w);
                res[i, 2] = JpkString.ToString(model.Faktura[i].P_2A, "P_2A", true, ref w);
                res[i, 3] = JpkString.ToString(model.Faktura[i].P_3A, "P_3A", false, ref w);
                res[i, 4] = JpkString.ToString(model.Faktura[i].P_3B, "P_3B", false, ref w);
                res[i, 5] = JpkString.ToString(model.Faktura[i].P_3C, "P_3C", true, ref w);
                res[i, 6] = JpkString.ToString(model.Faktura[i].P_3D, "P_3D", true, ref w);
                res[i, 7] = JpkString.ToString(model.Faktura[i].P_4A, "P_4A", false, ref w);
                res[i, 8] = JpkString.ToString(model.Faktura[i].P_4B, "P_4B", false, ref w);
                res[i, 9] = JpkString.ToString(model.Faktura[i].P_5A, "P_5A", false, ref w);
                res[i, 10] = JpkString.ToString(model.Faktura[i].P_5B, "P_5B", false, ref w);
                res[i, 11] = JpkDate.ToString(model.Faktura[i].P_6, "P_6", false, ref w);
                // Both amounts of each P_13_x/P_14_x pair get the same required flag, computed
                // from the pair. Either both are checked as required or neither is.
                res[i, 12] = JpkKwota.ToDouble(model.Faktura[i].P_13_1, "P_13_1", isRequired(model.Faktura[i].P_13_1, model.Faktura[i].P_14_1), ref w);
                res[i, 13] = JpkKwota.ToDouble(model.Faktura[i].P_14_1, "P_14_1", isRequired(model.Faktura[i].P_13_1, model.Faktura[i].P_14_1), ref w);
                res[i, 14] = JpkKwota.ToDouble(model.Faktura[i].P_13_2, "P_13_2", isRequired(model.Faktura[i].P_13_2, model.Faktura[i].P_14_2), ref w);
                res[i, 15] = JpkKwota.ToDouble(model.Faktura[i].P_14_2, "P_14_2", isRequired(model.Faktura[i].P_13_2, model.Faktura[i].P_14_2), ref w);
                res[i, 16] = JpkKwota.ToDouble(model.Faktura[i].P_13_3, "P_13_3", isRequired(model.Faktura[i].P_13_3, model.Faktura[i].P_14_3), ref w);
                res[i, 17] = JpkKwota.ToDouble(model.Faktura[i].P_14_3, "P_14_3", isRequired(model.Faktura[i].P_13_3, model.Faktura[i].P_14_3), ref w);
                res[i, 18] = JpkKwota.ToDouble(model.Faktura[i].P_13_4, "P_13_4", isRequired(model.Faktura[i].P_13_4, model.Faktura[i].P_14_4), ref w);
                res[i, 19] = JpkKwota.ToDouble(model.Faktura[i].P_14_4, "P_14_4", isRequired(model.Faktura[i].P_13_4, model.Faktura[i].P_14_4), ref w);
                res[i, 20] = JpkKwota.ToDouble(model.Faktura[i].P_13_5, "P_13_5", isRequired(model.Faktura[i].P_13_5, model.Faktura[i].P_14_5), ref w);
                res[i, 21] = JpkKwota.ToDouble(model.Faktura[i].P_14_5, "P_14_5", isRequired(model.Faktura[i].P_13_5, model.Faktura[i].P_14_5), ref w);
                res[i, 22] = JpkKwota.ToDouble(model.Faktura[i].P_13_6, "P_13_6", false, ref w);
                res[i, 23] = JpkKwota.ToDouble(model.Faktura[i].P_13_7, "P_13_7", false, ref w);
                res[i, 24] = JpkKwota.ToDouble(model.Faktura[i].P_15, "P_15", true, ref w);
                res[i, 25] = JpkBool.ToString(model.Faktura[i].P_16, "P_16", true, ref w);
                res[i, 26] = JpkBool.ToString(model.Faktura[i].P_17, "P_17", true, ref w);
                res[i, 27] = JpkBool.ToString(model.Faktura[i].P_18, "P_18", true, ref w);
                res[i, 28] = JpkBool.ToString(model.Faktura[i].P_19, "P_19", true, ref w);
                res[i, 29] = JpkString.ToString(model.Faktura[i].P_19A, "P_19A", false, ref w);
                res[i, 30] = JpkString.ToString(model.Faktura[i].P_19B, "P_19B", false, ref w);
                res[i, 31] = JpkString.ToString(model.Faktura[i].P_19C, "P_19C", false, ref w);
                res[i, 32] = JpkBool.ToString(model.Faktura[i].P_20, "P_20", true, ref w);
                // P_20A and P_20B share one flag from the pair, just as P_21A to P_21C below share
                // one flag computed from all three.
                res[i, 33] = JpkString.ToString(model.Faktura[i].P_20A, "P_20A", isRequired(model.Faktura[i].P_20A,model.Faktura[i].P_20B), ref w);
                res[i, 34] = JpkString.ToString(model.Faktura[i].P_20B, "P_20B", isRequired(model.Faktura[i].P_20A, model.Faktura[i].P_20B), ref w);
                res[i, 35] = JpkBool.ToString(model.Faktura[i].P_21, "P_21", true, ref w);
                res[i, 36] = JpkString.ToString(model.Faktura[i].P_21A, "P_21A", isRequired(model.Faktura[i].P_21A, model.Faktura[i].P_21B, model.Faktura[i].P_21C), ref w);
                res[i, 37] = JpkString.ToString(model.Faktura[i].P_21B, "P_21B", isRequired(model.Faktura[i].P_21A, model.Faktura[i].P_21B, model.Faktura[i].P_21C), ref w);
                res[i, 38] = JpkString.ToString(model.Faktura[i].P_21C, "P_21C", isRequired(model.Faktura[i].P_21A, model.Faktura[i].P_21B, model.Faktura[i].P_21C), ref w);
                res[i, 39] = JpkDate.ToString(model.Faktura[i].P_22A, "P_22A", false, ref w);
                res[i, 40] = JpkString.ToString(model.Faktura[i].P_22B, "P_22B", false, ref w);
                res[i, 41] = JpkString.ToString(model.Faktura[i].P_22C, "P_22C", false, ref w);
                res[i, 42] = JpkBool.ToString(model.Faktura[i].P_23, "P_23", true, ref w);
                res[i, 43] = JpkBool.ToString(model.Faktura[i].P_106E_2, "P_106E_2", true, ref w);
                // P_106E_3's flag depends on itself and P_106E_3A, while P_106E_3A itself is
                // always passed as optional.
                res[i, 44] = JpkBool.ToString(model.Faktura[i].P_106E_3, "P_106E_3", isRequired(model.Faktura[i].P_106E_3 , model.Faktura[i].P_106E_3A), ref w);
                res[i, 45] = JpkString.ToString(model.Faktura[i].P_106E_3A, "P_106E_3A", false, ref w);
                res[i, 46] = JpkString.ToString(model.Faktura[i].RodzajFaktury, "RodzajFaktury", true, ref w);
                // The three correction fields share one flag computed from all three values.
                res[i, 47] = JpkString.ToString(model.Faktura[i].PrzyczynaKorekty, "PrzyczynaKorekty", isRequired(model.Faktura[i].PrzyczynaKorekty, model.Faktura[i].NrFaKorygowanej, model.Faktura[i].OkresFaKorygowanej), ref w);
                res[i, 48] = JpkString.ToString(model.Faktura[i].NrFaKorygowanej, "NrFaKorygowanej", isRequired(model.Faktura[i].PrzyczynaKorekty, model.Faktura[i].NrFaKorygowanej, model.Faktura[i].OkresFaKorygowanej), ref w);
                res[i, 49] = JpkString.ToString(model.Faktura[i].OkresFaKorygowanej, "OkresFaKorygowanej", isRequired(model.Faktura[i].PrzyczynaKorekty, model.Faktura[i].NrFaKorygowanej, model.Faktura[i].OkresFaKorygowanej), ref w);
                // ZALZaplata and ZALPodatek share a flag computed from both. The argument order
                // differs from the column order, but the same two values are passed.
                res[i, 50] = JpkKwota.ToDouble(model.Faktura[i].ZALZaplata, "ZALZaplata", isRequired(model.Faktura[i].ZALPodatek, model.Faktura[i].ZALZaplata), ref w);
                res[i, 51] = JpkKwota.ToDouble(model.Faktura[i].ZALPodatek, "ZALPodatek", isRequired(model.Faktura[i].ZALPodatek, model.Faktura[i].ZALZaplata), ref w);

                // Column 0 is filled only when there is some text. For example, w = "a" and Error
                // = "b" give "a\nb"; an empty w gives just Error; w = "a" with a null Error gives
                // "a\n". With neither, the cell stays null.
                if (!String.IsNullOrEmpty(w) || !String.IsNullOrEmpty(model.Faktura[i].Error))
                {
                    res[i, 0] = w + (w == "" ? "" : "\n") + model.Faktura[i].Error;
                }
            }
            return res;
        }

        private object[,] getFakturaWiersz()
        {
            // 11 columns: column 0 for messages and columns 1 to 10 for the ten line fields.
            object[,] res = new object[model.FakturaWiersz.Count, 11];
            for (int i = 0; i < model.FakturaWiersz.Count; i++)
            {

                var w = "";
                // P_2B is the only field passed as required; every other line field is optional.
                res[i, 1] = JpkString.ToString(model.FakturaWiersz[i].P_2B, "P_2B", true, ref w);
                res[i, 2] = JpkString.ToString(model.FakturaWiersz[i].P_7, "P_7", false, ref w);
                res[i, 3] = JpkString.ToString(model.FakturaWiersz[i].P_8A, "P_8A", false, ref w);
                // The quantity P_8B goes through JpkIlosc instead of JpkKwota, unlike the amount
                // fields around it.
                res[i, 4] = JpkIlosc.ToDouble(model.FakturaWiersz[i].P_8B, "P_8B", false, ref w);
                res[i, 5] = JpkKwota.ToDouble(model.FakturaWiersz[i].P_9A, "P_9A", false, ref w);
                res[i, 6] = JpkKwota.ToDouble(model.FakturaWiersz[i].P_9B, "P_9B", false, ref w);
                res[i, 7] = JpkKwota.ToDouble(model.FakturaWiersz[i].P_10, "P_10", false, ref w);
                res[i, 8] = JpkKwota.ToDouble(model.FakturaWiersz[i].P_11, "P_11", false, ref w);
                res[i, 9] = JpkKwota.ToDouble(model.FakturaWiersz[i].P_11A, "P_11A", false, ref w);
                res[i, 10] = JpkString.ToString(model.FakturaWiersz[i].P_12, "P_12", false, ref w);
                
                // Builds the same combined text as in getFaktura: warnings first, a newline only
                // when warnings exist, then the line's own Error.
                if (!String.IsNullOrEmpty(w) || !String.IsNullOrEmpty(model.FakturaWiersz[i].Error))
                {
                    res[i, 0] = w + (w == "" ? "" : "\n") + model.FakturaWiersz[i].Error;
                }
            }
            return res;
        }


    }
}
