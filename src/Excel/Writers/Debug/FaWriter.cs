/*
 * Fills an Excel workbook, opened from the FA debug template, with the contents of an FaModel. It
 * writes a header sheet with form and entity data, a validation sheet with per-section error
 * texts, and two table sheets for invoices and invoice rows. Write casts the model into the model
 * field, which every save method then reads, and calls the four savers in a fixed order. The two
 * table builders convert each field through the Jpk converters and collect conversion messages in
 * a per-row string that ends up in the first column. Invoices with an exchange rate also get
 * converted amounts computed by CalcAB.
 */
using JPK.Excel.Writers;
using JPK.Helpers;
using JPK.Models;
using JPK.Models.Debug.FA;
using JPK.TypeConverter;
using OfficeOpenXml;
using System;
using System.Windows;

namespace JPK.Excel.Writers.Debug
{
    public class FaWriter : Writer
    {
        /// <summary>
        /// Set only by Write; every save and get method dereferences it, so none of them may run
        /// before Write.
        /// </summary>
        private FaModel model;

        /// <summary>
        /// Keeps the target path in the inherited xlsxPath field and opens the template registered
        /// for JpkType.FADebug, so the workbook starts from template content rather than an empty
        /// file; nothing is saved here.
        /// </summary>
        public FaWriter(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;

            excelPackage = Helper.OpenTemplate(JpkProp.ValuesDebug[JpkType.FADebug].ExcelTempPath);
            excelWorkBook = excelPackage.Workbook;
        }

        /// <summary>
        /// Returns null, so this writer offers no test data.
        /// </summary>
        public override string TestData()
        {
            return null;
        }
        /// <summary>
        /// Accepts the base Model type but casts it to FaModel, so any other model type throws
        /// InvalidCastException before anything is written. Exceptions from the savers reach the
        /// caller; when none occurs the result is true.
        /// </summary>
        public override bool Write(Model model)
        {
            this.model = (FaModel)model;

            bool saved = true;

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

            return saved;
        }

        private void saveNaglowek()
        {
            // The whole header sheet, including entity data and the five rates, is written only
            // when a creation date exists; with a null date the sheet keeps its template contents.
            if (model.Naglowek.DataWytworzeniaJPK != null)
            {
                ExcelWorksheet workSheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                workSheet.Protection.IsProtected = false;

                AddDemoMessage(workSheet);

                // Column B holds header fields and column E (index 5) the entity fields, each at a
                // fixed template row. The order in code does not follow the sheet order: the
                // creation date goes to row 4, above the form code in row 5.
                workSheet.Cells[5, 2].Value = model.Naglowek.KodFormularza.Value;
                workSheet.Cells[6, 2].Value = model.Naglowek.KodFormularza.KodSystemowy;
                workSheet.Cells[7, 2].Value = model.Naglowek.KodFormularza.WersjaSchemy;
                workSheet.Cells[8, 2].Value = model.Naglowek.WariantFormularza;
                workSheet.Cells[10, 2].Value = model.Naglowek.CelZlozenia;
                workSheet.Cells[4, 2].Value = model.Naglowek.DataWytworzeniaJPK;
                workSheet.Cells[12, 2].Value = model.Naglowek.DataOd;
                workSheet.Cells[13, 2].Value = model.Naglowek.DataDo;
                workSheet.Cells[15, 2].Value = model.Naglowek.DomyslnyKodWaluty;
                workSheet.Cells[17, 2].Value = model.Naglowek.KodUrzedu;


                workSheet.Cells[6, 5].Value = model.Podmiot.NIP;
                workSheet.Cells[5, 5].Value = model.Podmiot.PelnaNazwa;
                workSheet.Cells[7, 5].Value = model.Podmiot.REGON;
                workSheet.Cells[18, 5].Value = model.Podmiot.KodKraju;
                workSheet.Cells[17, 5].Value = model.Podmiot.Wojewodztwo;
                workSheet.Cells[16, 5].Value = model.Podmiot.Powiat;
                workSheet.Cells[15, 5].Value = model.Podmiot.Gmina;
                workSheet.Cells[9,  5].Value = model.Podmiot.Ulica;
                workSheet.Cells[10, 5].Value = model.Podmiot.NrDomu;
                workSheet.Cells[11, 5].Value = model.Podmiot.NrLokalu;
                workSheet.Cells[12, 5].Value = model.Podmiot.Miejscowosc;
                workSheet.Cells[13, 5].Value = model.Podmiot.KodPocztowy;
                workSheet.Cells[14, 5].Value = model.Podmiot.Poczta;

                // The five rate values go to E20 through E24.
                workSheet.Cells[20, 5].Value = model.Stawka1;
                workSheet.Cells[21, 5].Value = model.Stawka2;
                workSheet.Cells[22, 5].Value = model.Stawka3;
                workSheet.Cells[23, 5].Value = model.Stawka4;
                workSheet.Cells[24, 5].Value = model.Stawka5;

                CloseWorkSheet(workSheet);
            }
        }

        private void saveWalidacja()
        {
            ExcelWorksheet workSheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            // A missing validation sheet is reported to the user with a localized message and
            // skipped, and Write then continues with the invoice sheets.
            if (workSheet == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }

            workSheet.Protection.IsProtected = false;
            // Error texts land in B2, B3, B5 and B7, one each for header, entity, invoice control
            // and row control; the range B2:B7 given to RangeWrape also covers rows 4 and 6
            // between them.
            SetCellIFNotNull(workSheet, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(workSheet, 3, 2, model.Podmiot.Error);
            SetCellIFNotNull(workSheet, 5, 2, model.FakturaCtrl.Error);
            SetCellIFNotNull(workSheet, 7, 2, model.FakturaWierszCtrl.Error);
            workSheet.RangeWrape("B2:B7", false);

            CloseWorkSheet(workSheet);
        }

        private void saveFaktura()
        {
            // The array is built before the sheet is fetched, even when the list is empty; it then
            // has zero rows and is not used.
            var cells = getFaktura();
            ExcelWorksheet workSheet = getWorkSheet(excelWorkBook, 2, "Faktura");
            workSheet.Protection.IsProtected = false;

            if (model.Faktura.Count > 0)
            {
                // Rows are appended below the last used row. Example: if getLastRowId returns 3
                // and there are 2 invoices, start is 4 and the target range is A4:BN5. A through
                // BN spans 66 columns, which matches the array width.
                int start = this.getLastRowId(workSheet) + 1;

                workSheet.SetRangeValue("A" + start + ":BN" + (model.Faktura.Count + start - 1),cells);
                // Only column A, which holds the error texts, is passed to RangeWrape.
                workSheet.RangeWrape("A" + start + ":A" + (model.Faktura.Count + start - 1), false);
            }

            // Control totals go to A2 and B2 whether or not any invoices were written.
            SetCellIFNotNull(workSheet, 2, 1, model.FakturaCtrl.LiczbaFaktur);
            SetCellIFNotNull(workSheet, 2, 2, model.FakturaCtrl.WartoscFaktur);
            CloseWorkSheet(workSheet);
        }

        private void saveFakturaWiersz()
        {
            var cells = getFakturaWiersz();
            ExcelWorksheet workSheet = getWorkSheet(excelWorkBook, 3, "FakturaWiersz");
            workSheet.Protection.IsProtected = false;

            if (model.FakturaWiersz.Count > 0)
            {
                // Same append logic as for invoices; A through K is 11 columns, which matches the
                // width allocated by getFakturaWiersz.
                int start = this.getLastRowId(workSheet) + 1;
                workSheet.SetRangeValue("A" + start + ":K" + (model.FakturaWiersz.Count + start - 1), cells);
                workSheet.RangeWrape("A" + start + ":A" + (model.FakturaWiersz.Count + start - 1), false);
            }

            // Row control totals go to A2 and B2 of this sheet whether or not any rows were
            // written.
            SetCellIFNotNull(workSheet, 2, 1, model.FakturaWierszCtrl.LiczbaWierszyFaktur);
            SetCellIFNotNull(workSheet, 2, 2, model.FakturaWierszCtrl.WartoscWierszyFaktur);
            CloseWorkSheet(workSheet);
        }

        private object[,] getFaktura()
        {
            // Index 0 is kept for the row's error text, 1 to 51 for converted fields, 52 for the
            // exchange rate and 53 to 65 for amounts multiplied by that rate. Cells that are never
            // assigned stay null.
            object[,] cells = new object[model.Faktura.Count, 66];
            for (int i = 0; i < model.Faktura.Count; i++)
            {
                // Passed by ref to every converter below, so each call can change it; it starts
                // empty again for each invoice.
                string error = "";

                cells[i, 1] =   JpkDate.ToString(       model.Faktura[i].P_1, "P_1", true, ref error);
                cells[i, 2] =   JpkString.ToString(     model.Faktura[i].P_2A, "P_2A", true, ref error);
                cells[i, 3] =   JpkString.ToString(     model.Faktura[i].P_3A, "P_3A", false, ref error);
                cells[i, 4] =   JpkString.ToString(     model.Faktura[i].P_3B, "P_3B", false, ref error);
                cells[i, 5] =   JpkString.ToString(     model.Faktura[i].P_3C, "P_3C", true, ref error);
                cells[i, 6] =   JpkString.ToString(     model.Faktura[i].P_3D, "P_3D", true, ref error);
                cells[i, 7] =   JpkString.ToString(     model.Faktura[i].P_4A, "P_4A", false, ref error);
                cells[i, 8] =   JpkString.ToString(     model.Faktura[i].P_4B, "P_4B", false, ref error);
                cells[i, 9] =   JpkString.ToString(     model.Faktura[i].P_5A, "P_5A", false, ref error);
                cells[i, 10] =  JpkString.ToString(     model.Faktura[i].P_5B, "P_5B", false, ref error);
                cells[i, 11] =  JpkDate.ToString(       model.Faktura[i].P_6, "P_6", false, ref error);

                // Columns 12 to 24 hold the amounts as doubles; CalcAB reuses the same thirteen
                // fields, in the same order, for columns 53 to 65.
                cells[i, 12] =  JpkKwota.ToDouble(      model.Faktura[i].P_13_1, "P_13_1", true, ref error);
                cells[i, 13] =  JpkKwota.ToDouble(      model.Faktura[i].P_14_1, "P_14_1", true, ref error);
                cells[i, 14] =  JpkKwota.ToDouble(      model.Faktura[i].P_13_2, "P_13_2", true, ref error);
                cells[i, 15] =  JpkKwota.ToDouble(      model.Faktura[i].P_14_2, "P_14_2", true, ref error);
                cells[i, 16] =  JpkKwota.ToDouble(      model.Faktura[i].P_13_3, "P_13_3", true, ref error);
                cells[i, 17] =  JpkKwota.ToDouble(      model.Faktura[i].P_14_3, "P_14_3", true, ref error);
                cells[i, 18] = JpkKwota.ToDouble(       model.Faktura[i].P_13_4, "P_13_4", false, ref error);
                cells[i, 19] = JpkKwota.ToDouble(       model.Faktura[i].P_14_4, "P_14_4", false, ref error);
                cells[i, 20] = JpkKwota.ToDouble(       model.Faktura[i].P_13_5, "P_13_5", false, ref error);
                cells[i, 21] = JpkKwota.ToDouble(       model.Faktura[i].P_14_5, "P_14_5", false, ref error);
                cells[i, 22] = JpkKwota.ToDouble(       model.Faktura[i].P_13_6, "P_13_6", false, ref error);
                cells[i, 23] = JpkKwota.ToDouble(       model.Faktura[i].P_13_7, "P_13_7", false, ref error);
                cells[i, 24] = JpkKwota.ToDouble(       model.Faktura[i].P_15, "P_15", true, ref error);
                
                cells[i, 25] =  JpkBool.ToString(       model.Faktura[i].P_16, "P_16", true, ref error);
                cells[i, 26] =  JpkBool.ToString(       model.Faktura[i].P_17, "P_17", true, ref error);
                cells[i, 27] =  JpkBool.ToString(       model.Faktura[i].P_18, "P_18", true, ref error);
                cells[i, 28] =  JpkBool.ToString(       model.Faktura[i].P_19, "P_19", true, ref error);
                cells[i, 29] =  JpkString.ToString(     model.Faktura[i].P_19A, "P_19A", false, ref error);
                cells[i, 30] =  JpkString.ToString(     model.Faktura[i].P_19B, "P_19B", false, ref error);
                cells[i, 31] =  JpkString.ToString(     model.Faktura[i].P_19C, "P_19C", false, ref error);
                cells[i, 32] =  JpkBool.ToString(       model.Faktura[i].P_20, "P_20", true, ref error);
                cells[i, 33] =  JpkString.ToString(     model.Faktura[i].P_20A, "P_20A", false, ref error);
                cells[i, 34] =  JpkString.ToString(     model.Faktura[i].P_20B, "P_20B", false, ref error);
                cells[i, 35] =  JpkBool.ToString(       model.Faktura[i].P_21, "P_21", true, ref error);
                cells[i, 36] =  JpkString.ToString(     model.Faktura[i].P_21A, "P_21A", false, ref error);
                cells[i, 37] =  JpkString.ToString(     model.Faktura[i].P_21B, "P_21B", false, ref error);
                cells[i, 38] =  JpkString.ToString(     model.Faktura[i].P_21C, "P_21C", false, ref error);
                cells[i, 39] =  JpkDate.ToString(       model.Faktura[i].P_22A, "P_22A", false, ref error);
                cells[i, 40] =  JpkString.ToString(     model.Faktura[i].P_22B, "P_22B", false, ref error);
                cells[i, 41] =  JpkString.ToString(     model.Faktura[i].P_22C, "P_22C", false, ref error);
                cells[i, 42] =  JpkBool.ToString(       model.Faktura[i].P_23, "P_23", true, ref error);
                cells[i, 43] =  JpkBool.ToString(       model.Faktura[i].P_106E_2, "P_106E_2", true, ref error);
                cells[i, 44] =  JpkBool.ToString(       model.Faktura[i].P_106E_3, "P_106E_3", false, ref error);
                cells[i, 45] =  JpkString.ToString(     model.Faktura[i].P_106E_3A, "P_106E_3A", false, ref error);
                cells[i, 46] =  JpkString.ToString(     model.Faktura[i].RodzajFaktury, "RodzajFaktury", true, ref error);
                cells[i, 47] =  JpkString.ToString(     model.Faktura[i].PrzyczynaKorekty, "PrzyczynaKorekty", false, ref error);
                cells[i, 48] =  JpkString.ToString(     model.Faktura[i].NrFaKorygowanej, "NrFaKorygowanej", false, ref error);
                cells[i, 49] =  JpkString.ToString(     model.Faktura[i].OkresFaKorygowanej, "OkresFaKorygowanej", false, ref error);
                cells[i, 50] =  JpkKwota.ToDouble(      model.Faktura[i].ZALZaplata, "ZALZaplata", false, ref error);
                cells[i, 51] =  JpkKwota.ToDouble(      model.Faktura[i].ZALPodatek, "ZALPodatek", false, ref error);

                // Currency columns are filled only when a rate string is present; otherwise
                // indexes 52 to 65 stay null.
                if (!string.IsNullOrEmpty(model.Faktura[i].KursWaluty))
                {
                    // The rate is stored as its raw string, not converted.
                    cells[i, 52] = model.Faktura[i].KursWaluty;
                    cells[i, 53] = CalcAB(model.Faktura[i].P_13_1, model.Faktura[i].KursWaluty);
                    cells[i, 54] = CalcAB(model.Faktura[i].P_14_1, model.Faktura[i].KursWaluty);
                    cells[i, 55] = CalcAB(model.Faktura[i].P_13_2, model.Faktura[i].KursWaluty);
                    cells[i, 56] = CalcAB(model.Faktura[i].P_14_2, model.Faktura[i].KursWaluty);
                    cells[i, 57] = CalcAB(model.Faktura[i].P_13_3, model.Faktura[i].KursWaluty);
                    cells[i, 58] = CalcAB(model.Faktura[i].P_14_3, model.Faktura[i].KursWaluty);
                    cells[i, 59] = CalcAB(model.Faktura[i].P_13_4, model.Faktura[i].KursWaluty);
                    cells[i, 60] = CalcAB(model.Faktura[i].P_14_4, model.Faktura[i].KursWaluty);
                    cells[i, 61] = CalcAB(model.Faktura[i].P_13_5, model.Faktura[i].KursWaluty);
                    cells[i, 62] = CalcAB(model.Faktura[i].P_14_5, model.Faktura[i].KursWaluty);
                    cells[i, 63] = CalcAB(model.Faktura[i].P_13_6, model.Faktura[i].KursWaluty);
                    cells[i, 64] = CalcAB(model.Faktura[i].P_13_7, model.Faktura[i].KursWaluty);
                    cells[i, 65] = CalcAB(model.Faktura[i].P_15, model.Faktura[i].KursWaluty);
                }

                // Column 0 is set only when there is something to report. A newline is inserted
                // only when conversion messages exist: error "X" and Error "Y" give "X\nY", while
                // an empty error gives just "Y".
                if (!string.IsNullOrEmpty(error) || !string.IsNullOrEmpty(model.Faktura[i].Error))
                {
                    cells[i, 0] = error + (error == "" ? "" : "\n") + model.Faktura[i].Error;
                }
            }

            return cells;
        }

        /// <summary>
        /// Multiplies amount A by rate B and returns an object, so the cell can receive a number,
        /// the original string or an empty string. Example: A "100" and B "4.25" give 425.0. An
        /// empty A, a zero product or any exception during conversion gives the empty string blad.
        /// </summary>
        private object CalcAB(string A, string B)
        {
            string blad = "";

            if (!string.IsNullOrEmpty(A))
            {
                try
                {
                    // Read as Converters.ToDouble reads numbers, so "4.25" is 4.25 in every
                    // culture; an unparseable value reads as 0, which leaves the cell empty.
                    double b = B.ToDouble();
                    // A rate of exactly 1 skips the multiplication and keeps A in its original
                    // text form.
                    if (b == 1)
                    {
                        return A;
                    }
                    else
                    {
                        b = A.ToDouble() * b;
                        // A zero product falls through to the empty string, so the cell stays
                        // blank instead of showing 0.
                        if (b != 0)
                            return b;
                    }
                }
                catch
                {
                }
            }
            return blad;
        }

        private object[,] getFakturaWiersz()
        {
            // Index 0 is kept for the error text and 1 to 10 for the row fields.
            object[,] cells = new object[model.FakturaWiersz.Count, 11];
            for (int i = 0; i < model.FakturaWiersz.Count; i++)
            {
                string error = "";

                cells[i, 1] = JpkString.ToString(model.FakturaWiersz[i].P_2B, "P_2B", true, ref error);
                cells[i, 2] = JpkString.ToString(model.FakturaWiersz[i].P_7, "P_7", false, ref error);
                cells[i, 3] = JpkString.ToString(model.FakturaWiersz[i].P_8A, "P_8A", false, ref error);
                // P_8B goes through JpkIlosc rather than JpkKwota, unlike the monetary fields
                // around it.
                cells[i, 4] = JpkIlosc.ToDouble(model.FakturaWiersz[i].P_8B, "P_8B", false, ref error);
                cells[i, 5] = JpkKwota.ToDouble(model.FakturaWiersz[i].P_9A, "P_9A", false, ref error);
                cells[i, 6] = JpkKwota.ToDouble(model.FakturaWiersz[i].P_9B, "P_9B", false, ref error);
                cells[i, 7] = JpkKwota.ToDouble(model.FakturaWiersz[i].P_10, "P_10", false, ref error);
                cells[i, 8] = JpkKwota.ToDouble(model.FakturaWiersz[i].P_11, "P_11", false, ref error);
                cells[i, 9] = JpkKwota.ToDouble(this.model.FakturaWiersz[i].P_11A, "P_11A", false, ref error);
                cells[i, 10] = JpkString.ToString(this.model.FakturaWiersz[i].P_12, "P_12", false, ref error);

                // Same join rule as for invoices: the newline appears only when conversion
                // messages exist.
                if (!string.IsNullOrEmpty(error) || !string.IsNullOrEmpty(model.FakturaWiersz[i].Error))
                {
                    cells[i, 0] = error + (error == "" ? "" : "\n") + model.FakturaWiersz[i].Error;
                }
            }

            return cells;
        }
    }
}
