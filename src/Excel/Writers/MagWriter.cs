/*
 * Fills a MAG Excel template with data from a MagModel. The constructor opens the template and
 * keeps its workbook. Write stores the model in a field and then fills the sheets in a fixed
 * order: first the header, then validation, then a summary sheet and a line sheet for each of PZ,
 * WZ, RW and MM. Each table sheet gets a two-dimensional object array from a matching get method.
 * Column 0 of that array holds any error text, and the array is written below the sheet's existing
 * rows. All save and get methods read the shared model field, so they depend on Write having set
 * it first.
 */
using JPK.Helpers;
using JPK.Models;
using JPK.Models.MAG;
using System;
using System.Windows;

namespace JPK.Excel.Writers
{
    /// <summary>
    /// Writer for the MAG model. The fields xlsxPath, excelPackage and excelWorkBook are assigned
    /// here but come from the base Writer class.
    /// </summary>
    public class MagWriter : Writer
    {

        /// <summary>
        /// Set only by Write. Every save and get method reads it, so calling any of them before
        /// Write would dereference null.
        /// </summary>
        MagModel model;


        /// <summary>
        /// The output path is only stored here; nothing in this class uses it.
        /// </summary>
        public MagWriter(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
            // The template path is looked up in JpkProp.Values under JpkType.MAG. The workbook is
            // taken from the opened package so the save methods can reach sheets through
            // excelWorkBook.
            excelPackage = Helper.OpenTemplate(JpkProp.Values[JpkType.MAG].ExcelTempPath);

            excelWorkBook = excelPackage.Workbook;
        }

	    /// <summary>
	    /// MAG has no test data here, so this always returns null.
	    /// </summary>
	    public override string TestData()
	    {
		    return null;
	    }

	    /// <summary>
	    /// The cast throws InvalidCastException for any Model that is not a MagModel, before any
	    /// sheet is touched. result is never set to false, so the method either returns true or
	    /// lets the exception through.
	    /// </summary>
	    public override bool Write(Model model)
        {
            this.model = (MagModel)model;

            bool result = true;

            try
            {


                // Steps run in a fixed order. If one step throws, the bare rethrow passes the
                // exception to the caller with its original stack. Sheets filled by earlier steps
                // keep their values in the in-memory workbook.
                saveNaglowek();
                saveWalidacja();

                savePzWartosc();
                savePzWiersz();

                saveWzWartosc();
                saveWzWiersz();

                saveRwWartosc();
                saveRwWiersz();

                saveMmWartosc();
                saveMmWiersz();

            }
            catch
            {
                throw;
            }
            return result;

        }

        #region SaveData

        /// <summary>
        /// The whole header sheet is skipped when DataWytworzeniaJPK is null, including the demo
        /// message. Header fields go to column B (2) and subject fields go to column E (5).
        /// </summary>
        void saveNaglowek()
        {
            if (model.Naglowek.DataWytworzeniaJPK != null)
            {

                // Sheet index 1 and the sheet name are passed together to getWorkSheet. The result
                // is used without a null check, unlike in saveWalidacja.
                var WorkSheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                WorkSheet.Protection.IsProtected = false;

                // Called on the sheet before any header values are written.
                AddDemoMessage(WorkSheet);
                //Nagłowek
                WorkSheet.Cells[5, 2].Value = model.Naglowek.KodFormularza.Value;
                WorkSheet.Cells[6, 2].Value = model.Naglowek.KodFormularza.KodSystemowy;
                WorkSheet.Cells[7, 2].Value = model.Naglowek.KodFormularza.WersjaSchemy;
                WorkSheet.Cells[8, 2].Value = model.Naglowek.WariantFormularza;
                WorkSheet.Cells[10, 2].Value = model.Naglowek.CelZlozenia;
                // The creation date goes to B4, above the form code in B5, so cells are not filled
                // in row order. Each target row is fixed by the template.
                WorkSheet.Cells[4, 2].Value = model.Naglowek.DataWytworzeniaJPK;
                WorkSheet.Cells[12, 2].Value = model.Naglowek.DataOd;
                WorkSheet.Cells[13, 2].Value = model.Naglowek.DataDo;
                WorkSheet.Cells[15, 2].Value = model.Naglowek.DomyslnyKodWaluty;
                WorkSheet.Cells[17, 2].Value = model.Naglowek.KodUrzedu;

                //Podmiot1
                WorkSheet.Cells[6, 5].Value = model.Podmiot.NIP;
                WorkSheet.Cells[5, 5].Value = model.Podmiot.PelnaNazwa;
                WorkSheet.Cells[7, 5].Value = model.Podmiot.REGON;
                WorkSheet.Cells[18, 5].Value = model.Podmiot.KodKraju;
                WorkSheet.Cells[17, 5].Value = model.Podmiot.Wojewodztwo;
                WorkSheet.Cells[16, 5].Value = model.Podmiot.Powiat;
                WorkSheet.Cells[15, 5].Value = model.Podmiot.Gmina;
                WorkSheet.Cells[9, 5].Value = model.Podmiot.Ulica;
                WorkSheet.Cells[10, 5].Value = model.Podmiot.NrDomu;
                WorkSheet.Cells[11, 5].Value = model.Podmiot.NrLokalu;
                WorkSheet.Cells[12, 5].Value = model.Podmiot.Miejscowosc;
                WorkSheet.Cells[13, 5].Value = model.Podmiot.KodPocztowy;
                WorkSheet.Cells[14, 5].Value = model.Podmiot.Poczta;

                // The warehouse value goes to E21, below the subject block.
                WorkSheet.Cells[21, 5].Value = model.Magazyn;

                CloseWorkSheet(WorkSheet);
            }

        }

        /// <summary>
        /// This is the only save method that checks for a missing sheet. It shows the localized
        /// msg_brak_walidacja message and returns without writing any errors. Write then carries on
        /// with the PZ steps.
        /// </summary>
        void saveWalidacja()
        {
            var WorkSheet = getWorkSheet(excelWorkBook, 10, "Walidacja");

            if (WorkSheet == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }

            WorkSheet.Protection.IsProtected = false;
            //Nagłowek
            SetCellIFNotNull(WorkSheet, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(WorkSheet, 3, 2, model.Podmiot.Error);

            SetCellIFNotNull(WorkSheet, 6, 2, model.PzWartoscCtrl.Error);

            SetCellIFNotNull(WorkSheet, 9, 2, model.WzWartoscCtrl.Error);

            SetCellIFNotNull(WorkSheet, 15, 2, model.MmWartoscCtrl.Error);

            SetCellIFNotNull(WorkSheet, 12, 2, model.RwWartoscCtrl.Error);

            // B2:B15 spans all six error rows written above.
            WorkSheet.RangeWrape("B2:B15", false);

            CloseWorkSheet(WorkSheet);

        }

        /// <summary>
        /// The value array is built before the sheet is fetched. For an empty list it is a 0-by-8
        /// array and is never written.
        /// </summary>
        void savePzWartosc()
        {
            object[,] valuesArray = getPzWartosc();
            int lastRow;

            var WorkSheet = getWorkSheet(excelWorkBook, 2, "PZ Wartość");
            WorkSheet.Protection.IsProtected = false;
            if (model.PzWartosc.Count > 0)
            {
                // New rows start one below the row number that getLastRowId returns. The range
                // ends at lastRow + Count - 1. For example, if getLastRowId gives 4 and there are
                // 3 documents, lastRow is 5 and the range is A5:H7: three rows, matching the three
                // array rows.
                lastRow = getLastRowId(WorkSheet) + 1;
                // A to H is 8 columns, which matches the 8 columns from getPzWartosc. The range
                // size has to agree with the array shape.
                WorkSheet.SetRangeValue("A" + lastRow + ":H" + ((model.PzWartosc.Count + lastRow) - 1), valuesArray);
                // Only column A, which holds the per-row error text, is passed to RangeWrape.
                WorkSheet.RangeWrape("A" + lastRow + ":A" + ((model.PzWartosc.Count + lastRow) - 1), false);
            }

            // The control count goes to A2 and the control sum goes to D2. These are written even
            // when there are no PZ rows.
            SetCellIFNotNull(WorkSheet, 2, 1, model.PzWartoscCtrl.LiczbaPZ);
            SetCellIFNotNull(WorkSheet, 2, 4, model.PzWartoscCtrl.SumaPZ);
            CloseWorkSheet(WorkSheet);
        }

        /// <summary>
        /// Follows the same append pattern as savePzWartosc but writes no control cells. This sheet
        /// has no LiczbaPZ or SumaPZ equivalent.
        /// </summary>
        void savePzWiersz()
        {
            object[,] valuesArray = getPzWiersz();

            var WorkSheet = getWorkSheet(excelWorkBook, 3, "PZ Wiersz");
            WorkSheet.Protection.IsProtected = false;
            if (model.PzWiersz.Count > 0)
            {
                // With an empty list lastRow is never computed, so getLastRowId is only called
                // when there are rows to add.
                int lastRow = getLastRowId(WorkSheet) + 1;
                WorkSheet.SetRangeValue("A" + lastRow + ":H" + ((model.PzWiersz.Count + lastRow) - 1), valuesArray);
                WorkSheet.RangeWrape("A" + lastRow + ":A" + ((model.PzWiersz.Count + lastRow) - 1), false);
            }

            CloseWorkSheet(WorkSheet);
        }

        /// <summary>
        /// Same pattern as the PZ summary sheet, at sheet index 4, with the WZ control count and
        /// sum in A2 and D2.
        /// </summary>
        void saveWzWartosc()
        {
            object[,] valuesArray = getWzWartosc();
            var WorkSheet = getWorkSheet(excelWorkBook, 4, "WZ Wartość");
            WorkSheet.Protection.IsProtected = false;

            if (model.WzWartosc.Count > 0)
            {
                int lastRow = getLastRowId(WorkSheet) + 1;
                WorkSheet.SetRangeValue("A" + lastRow + ":H" + ((model.WzWartosc.Count + lastRow) - 1), valuesArray);
                WorkSheet.RangeWrape("A" + lastRow + ":A" + ((model.WzWartosc.Count + lastRow) - 1), false);
            }

            SetCellIFNotNull(WorkSheet, 2, 1, model.WzWartoscCtrl.LiczbaWZ);
            SetCellIFNotNull(WorkSheet, 2, 4, model.WzWartoscCtrl.SumaWZ);
            CloseWorkSheet(WorkSheet);
        }

        /// <summary>
        /// WZ line sheet at index 5, 8 columns A to H, with no control cells.
        /// </summary>
        void saveWzWiersz()
        {
            object[,] valuesArray = getWzWiersz();

            var WorkSheet = getWorkSheet(excelWorkBook, 5, "WZ Wiersz");
            WorkSheet.Protection.IsProtected = false;

            if (model.WzWiersz.Count > 0)
            {
                int lastRow = getLastRowId(WorkSheet) + 1;
                WorkSheet.SetRangeValue("A" + lastRow + ":H" + ((model.WzWiersz.Count + lastRow) - 1), valuesArray);
                WorkSheet.RangeWrape("A" + lastRow + ":A" + ((model.WzWiersz.Count + lastRow) - 1), false);
            }

            CloseWorkSheet(WorkSheet);
        }

        /// <summary>
        /// RW summary at index 6. The range here is A to G because getRwWartosc builds only 7
        /// columns.
        /// </summary>
        void saveRwWartosc()
        {
            object[,] valuesArray = getRwWartosc();
            var WorkSheet = getWorkSheet(excelWorkBook, 6, "RW Wartość");
            WorkSheet.Protection.IsProtected = false;

            if (model.RwWartosc.Count > 0)
            {
                int lastRow = getLastRowId(WorkSheet) + 1;
                // For example, lastRow 3 and 2 rows give A3:G4, which matches a 2-by-7 array.
                WorkSheet.SetRangeValue("A" + lastRow + ":G" + ((model.RwWartosc.Count + lastRow) - 1), valuesArray);
                WorkSheet.RangeWrape("A" + lastRow + ":A" + ((model.RwWartosc.Count + lastRow) - 1), false);
            }

            SetCellIFNotNull(WorkSheet, 2, 1, model.RwWartoscCtrl.LiczbaRW);
            SetCellIFNotNull(WorkSheet, 2, 4, model.RwWartoscCtrl.SumaRW);
            CloseWorkSheet(WorkSheet);
        }

        /// <summary>
        /// RW line sheet at index 7. It uses 8 columns like the other line sheets.
        /// </summary>
        void saveRwWiersz()
        {
            object[,] valuesArray = getRwWiersz();

            var WorkSheet = getWorkSheet(excelWorkBook, 7, "RW Wiersz");
            WorkSheet.Protection.IsProtected = false;

            if (model.RwWiersz.Count > 0)
            {
                int lastRow = getLastRowId(WorkSheet) + 1;
                WorkSheet.SetRangeValue("A" + lastRow + ":H" + ((model.RwWiersz.Count + lastRow) - 1), valuesArray);
                WorkSheet.RangeWrape("A" + lastRow + ":A" + ((model.RwWiersz.Count + lastRow) - 1), false);
            }

            CloseWorkSheet(WorkSheet);
        }

        /// <summary>
        /// MM summary at index 8. Like RW, it writes 7 columns, A to G.
        /// </summary>
        void saveMmWartosc()
        {
            object[,] valuesArray = getMmWartosc();
            var WorkSheet = getWorkSheet(excelWorkBook, 8, "MM Wartość");
            WorkSheet.Protection.IsProtected = false;

            if (model.MmWartosc.Count > 0)
            {
                int lastRow = getLastRowId(WorkSheet) + 1;
                WorkSheet.SetRangeValue("A" + lastRow + ":G" + ((model.MmWartosc.Count + lastRow) - 1), valuesArray);
                WorkSheet.RangeWrape("A" + lastRow + ":A" + ((model.MmWartosc.Count + lastRow) - 1), false);
            }

            // The MM control count and sum go to the same A2 and D2 cells used on the other
            // summary sheets.
            SetCellIFNotNull(WorkSheet, 2, 1, model.MmWartoscCtrl.LiczbaMM);
            SetCellIFNotNull(WorkSheet, 2, 4, model.MmWartoscCtrl.SumaMM);
            CloseWorkSheet(WorkSheet);
        }

        /// <summary>
        /// MM line sheet at index 9, the last table step run by Write.
        /// </summary>
        void saveMmWiersz()
        {
            object[,] valuesArray = getMmWiersz();

            var WorkSheet = getWorkSheet(excelWorkBook, 9, "MM Wiersz");
            WorkSheet.Protection.IsProtected = false;

            if (model.MmWiersz.Count > 0)
            {
                int lastRow = getLastRowId(WorkSheet) + 1;
                WorkSheet.SetRangeValue("A" + lastRow + ":H" + ((model.MmWiersz.Count + lastRow) - 1), valuesArray);
                WorkSheet.RangeWrape("A" + lastRow + ":A" + ((model.MmWiersz.Count + lastRow) - 1), false);
            }

            CloseWorkSheet(WorkSheet);
        }

        #endregion

        #region getData
        /// <summary>
        /// Builds one array row per PZ document. Column 0 is kept for error text, and columns 1 to
        /// 7 hold the converted fields in sheet column order B to H.
        /// </summary>
        object[,] getPzWartosc()
        {

            // Row count equals the list count, so an empty list gives an empty array with no
            // iterations.
            object[,] retVal = new Object[model.PzWartosc.Count, 8];

            for (int i = 0; i < model.PzWartosc.Count; i++)
            {
                // Reset for each row so one document's conversion messages never carry into the
                // next row.
                string Errors = "";

                retVal[i, 1] = JPK.TypeConverter.JpkString.ToString(model.PzWartosc[i].NumerPZ, "Numer", true, ref Errors);
                retVal[i, 2] = JPK.TypeConverter.JpkDate.ToString(model.PzWartosc[i].DataPZ, "Data", true, ref Errors);
                retVal[i, 3] = JPK.TypeConverter.JpkKwota.ToDouble(model.PzWartosc[i].WartoscPZ, "Wartosc", true, ref Errors);
                retVal[i, 4] = JPK.TypeConverter.JpkDate.ToString(model.PzWartosc[i].DataOtrzymaniaPZ, "Data Otrzymania", true, ref Errors);
                retVal[i, 5] = JPK.TypeConverter.JpkString.ToString(model.PzWartosc[i].Dostawca, "Dostawca", true, ref Errors);
                retVal[i, 6] = JPK.TypeConverter.JpkString.ToString(model.PzWartosc[i].NumerFaPZ, "Numer Faktury", false, ref Errors);
                retVal[i, 7] = JPK.TypeConverter.JpkDate.ToString(model.PzWartosc[i].DataFaPZ, "Data Faktury", false, ref Errors);

                // Column 0 stays null when both texts are empty. Converter text "X" with model
                // error "Y" gives "X\nY". Model error "Y" alone gives "Y" with no leading newline.
                // Converter text "X" alone gives "X" followed by a newline.
                if (!string.IsNullOrEmpty(Errors) || !string.IsNullOrEmpty(model.PzWartosc[i].Error))
                {
                    retVal[i, 0] = Errors + (Errors == "" ? "" : "\n") + model.PzWartosc[i].Error;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Builds one row per PZ line item with the same column-0 error convention.
        /// </summary>
        object[,] getPzWiersz()
        {

            object[,] retVal = new Object[model.PzWiersz.Count, 8];

            for (int i = 0; i < model.PzWiersz.Count; i++)
            {
                string Errors = "";

                retVal[i, 1] = JPK.TypeConverter.JpkString.ToString(model.PzWiersz[i].Numer2PZ, "Numer", true, ref Errors);
                retVal[i, 2] = JPK.TypeConverter.JpkString.ToString(model.PzWiersz[i].KodTowaruPZ, "Kod Towaru", false, ref Errors);
                retVal[i, 3] = JPK.TypeConverter.JpkString.ToString(model.PzWiersz[i].NazwaTowaruPZ, "Nazwa Towaru", true, ref Errors);
                retVal[i, 4] = JPK.TypeConverter.JpkIlosc.ToDouble(model.PzWiersz[i].IloscPrzyjetaPZ, "Ilosc Przyjeta", true, ref Errors);
                retVal[i, 5] = JPK.TypeConverter.JpkString.ToString(model.PzWiersz[i].JednostkaMiaryPZ, "Jednostka Miary", true, ref Errors);
                retVal[i, 6] = JPK.TypeConverter.JpkKwota.ToDouble(model.PzWiersz[i].CenaJednPZ, "Cena Jednostkowa", true, ref Errors);
                retVal[i, 7] = JPK.TypeConverter.JpkKwota.ToDouble(model.PzWiersz[i].WartoscPozycjiPZ, "Wartosc Pozycji", true, ref Errors);

                // The same merge of converter messages and the item's own Error as in
                // getPzWartosc.
                if (!string.IsNullOrEmpty(Errors) || !string.IsNullOrEmpty(model.PzWiersz[i].Error))
                {
                    retVal[i, 0] = Errors + (Errors == "" ? "" : "\n") + model.PzWiersz[i].Error;
                }
            }

            return retVal;
        }

        /// <summary>
        /// WZ summary rows: the same 8-column layout as PZ. The recipient is in column 5, and the
        /// invoice number and date are flagged false.
        /// </summary>
        object[,] getWzWartosc()
        {

            object[,] retVal = new Object[model.WzWartosc.Count, 8];

            for (int i = 0; i < model.WzWartosc.Count; i++)
            {
                // Reset for each row, as in the PZ methods.
                string Errors = "";

                retVal[i, 1] = JPK.TypeConverter.JpkString.ToString(model.WzWartosc[i].NumerWZ, "Numer", true, ref Errors);
                retVal[i, 2] = JPK.TypeConverter.JpkDate.ToString(model.WzWartosc[i].DataWZ, "Data", true, ref Errors);
                retVal[i, 3] = JPK.TypeConverter.JpkKwota.ToDouble(model.WzWartosc[i].WartoscWZ, "Wartosc", true, ref Errors);
                retVal[i, 4] = JPK.TypeConverter.JpkDate.ToString(model.WzWartosc[i].DataWydaniaWZ, "Data Wydania", true, ref Errors);
                retVal[i, 5] = JPK.TypeConverter.JpkString.ToString(model.WzWartosc[i].OdbiorcaWZ, "Odbiorca", true, ref Errors);
                retVal[i, 6] = JPK.TypeConverter.JpkString.ToString(model.WzWartosc[i].NumerFaWZ, "Numer Faktury", false, ref Errors);
                retVal[i, 7] = JPK.TypeConverter.JpkDate.ToString(model.WzWartosc[i].DataFaWZ, "Data Faktury", false, ref Errors);

                // Error text is merged into column 0 in the same way as for PZ.
                if (!string.IsNullOrEmpty(Errors) || !string.IsNullOrEmpty(model.WzWartosc[i].Error))
                {
                    retVal[i, 0] = Errors + (Errors == "" ? "" : "\n") + model.WzWartosc[i].Error;
                }
            }

            return retVal;
        }

        /// <summary>
        /// WZ line items: the same layout and flags as PZ lines, with issued quantity instead of
        /// received quantity.
        /// </summary>
        object[,] getWzWiersz()
        {

            object[,] retVal = new Object[model.WzWiersz.Count, 8];

            for (int i = 0; i < model.WzWiersz.Count; i++)
            {
                string Errors = "";

                retVal[i, 1] = JPK.TypeConverter.JpkString.ToString(model.WzWiersz[i].Numer2WZ, "Numer", true, ref Errors);
                retVal[i, 2] = JPK.TypeConverter.JpkString.ToString(model.WzWiersz[i].KodTowaruWZ, "Kod Towaru", false, ref Errors);
                retVal[i, 3] = JPK.TypeConverter.JpkString.ToString(model.WzWiersz[i].NazwaTowaruWZ, "Nazwa Towaru", true, ref Errors);
                retVal[i, 4] = JPK.TypeConverter.JpkIlosc.ToDouble(model.WzWiersz[i].IloscWydanaWZ, "Ilosc Wydana", true, ref Errors);
                retVal[i, 5] = JPK.TypeConverter.JpkString.ToString(model.WzWiersz[i].JednostkaMiaryWZ, "Jednostka Miary", true, ref Errors);
                retVal[i, 6] = JPK.TypeConverter.JpkKwota.ToDouble(model.WzWiersz[i].CenaJednWZ, "Cena Jednostkowa", true, ref Errors);
                retVal[i, 7] = JPK.TypeConverter.JpkKwota.ToDouble(model.WzWiersz[i].WartoscPozycjiWZ, "Wartosc Pozycji", true, ref Errors);

                // Column 0 stays null unless there is converter text or a model error.
                if (!string.IsNullOrEmpty(Errors) || !string.IsNullOrEmpty(model.WzWiersz[i].Error))
                {
                    retVal[i, 0] = Errors + (Errors == "" ? "" : "\n") + model.WzWiersz[i].Error;
                }
            }

            return retVal;
        }

        /// <summary>
        /// RW summary rows have 7 columns. There are no invoice fields, and source and destination
        /// take columns 5 and 6. The width must match the A to G range in saveRwWartosc.
        /// </summary>
        object[,] getRwWartosc()
        {

            object[,] retVal = new Object[model.RwWartosc.Count, 7];

            for (int i = 0; i < model.RwWartosc.Count; i++)
            {
                string Errors = "";

                // Number, date, value and issue date are flagged true.
                retVal[i, 1] = JPK.TypeConverter.JpkString.ToString(model.RwWartosc[i].NumerRW, "Numer", true, ref Errors);
                retVal[i, 2] = JPK.TypeConverter.JpkDate.ToString(model.RwWartosc[i].DataRW, "Data", true, ref Errors);
                retVal[i, 3] = JPK.TypeConverter.JpkKwota.ToDouble(model.RwWartosc[i].WartoscRW, "Wartosc", true, ref Errors);
                retVal[i, 4] = JPK.TypeConverter.JpkDate.ToString(model.RwWartosc[i].DataWydaniaRW, "Data Wydania", true, ref Errors);
                // Source and destination are both flagged false.
                retVal[i, 5] = JPK.TypeConverter.JpkString.ToString(model.RwWartosc[i].SkadRW, "Skad", false, ref Errors);
                retVal[i, 6] = JPK.TypeConverter.JpkString.ToString(model.RwWartosc[i].DokadRW, "Dokad", false, ref Errors);

                // The error merge rule is the same as in the other get methods.
                if (!string.IsNullOrEmpty(Errors) || !string.IsNullOrEmpty(model.RwWartosc[i].Error))
                {
                    retVal[i, 0] = Errors + (Errors == "" ? "" : "\n") + model.RwWartosc[i].Error;
                }
            }

            return retVal;
        }

        /// <summary>
        /// RW line items use the 8-column line layout, with the product code flagged false.
        /// </summary>
        object[,] getRwWiersz()
        {

            object[,] retVal = new Object[model.RwWiersz.Count, 8];

            for (int i = 0; i < model.RwWiersz.Count; i++)
            {
                string Errors = "";

                // Numbers and names go through JpkString, quantity through JpkIlosc, and prices
                // through JpkKwota.
                retVal[i, 1] = JPK.TypeConverter.JpkString.ToString(model.RwWiersz[i].Numer2RW, "Numer", true, ref Errors);
                retVal[i, 2] = JPK.TypeConverter.JpkString.ToString(model.RwWiersz[i].KodTowaruRW, "Kod Towaru", false, ref Errors);
                retVal[i, 3] = JPK.TypeConverter.JpkString.ToString(model.RwWiersz[i].NazwaTowaruRW, "Nazwa Towaru", true, ref Errors);
                retVal[i, 4] = JPK.TypeConverter.JpkIlosc.ToDouble(model.RwWiersz[i].IloscWydanaRW, "Ilosc Wydana", true, ref Errors);
                retVal[i, 5] = JPK.TypeConverter.JpkString.ToString(model.RwWiersz[i].JednostkaMiaryRW, "Jednostka Miary", true, ref Errors);
                retVal[i, 6] = JPK.TypeConverter.JpkKwota.ToDouble(model.RwWiersz[i].CenaJednRW, "Cena Jednostkowa", true, ref Errors);
                retVal[i, 7] = JPK.TypeConverter.JpkKwota.ToDouble(model.RwWiersz[i].WartoscPozycjiRW, "Wartosc Pozycji", true, ref Errors);

                // Column 0 gets the joined converter and item errors when either one is present.
                if (!string.IsNullOrEmpty(Errors) || !string.IsNullOrEmpty(model.RwWiersz[i].Error))
                {
                    retVal[i, 0] = Errors + (Errors == "" ? "" : "\n") + model.RwWiersz[i].Error;
                }
            }
            return retVal;
        }

        /// <summary>
        /// MM summary rows mirror the RW layout: 7 columns, matching the A to G range in
        /// saveMmWartosc.
        /// </summary>
        object[,] getMmWartosc()
        {

            object[,] retVal = new Object[model.MmWartosc.Count, 7];

            for (int i = 0; i < model.MmWartosc.Count; i++)
            {
                string Errors = "";

                // Number, date, value and issue date are flagged true, as for RW.
                retVal[i, 1] = JPK.TypeConverter.JpkString.ToString(model.MmWartosc[i].NumerMM, "Numer", true, ref Errors);
                retVal[i, 2] = JPK.TypeConverter.JpkDate.ToString(model.MmWartosc[i].DataMM, "Data", true, ref Errors);
                retVal[i, 3] = JPK.TypeConverter.JpkKwota.ToDouble(model.MmWartosc[i].WartoscMM, "Wartosc", true, ref Errors);
                retVal[i, 4] = JPK.TypeConverter.JpkDate.ToString(model.MmWartosc[i].DataWydaniaMM, "Data Wydania", true, ref Errors);
                // Source and destination are flagged false, as in getRwWartosc.
                retVal[i, 5] = JPK.TypeConverter.JpkString.ToString(model.MmWartosc[i].SkadMM, "Skad", false, ref Errors);
                retVal[i, 6] = JPK.TypeConverter.JpkString.ToString(model.MmWartosc[i].DokadMM, "Dokad", false, ref Errors);

                // The same column-0 error merge.
                if (!string.IsNullOrEmpty(Errors) || !string.IsNullOrEmpty(model.MmWartosc[i].Error))
                {
                    retVal[i, 0] = Errors + (Errors == "" ? "" : "\n") + model.MmWartosc[i].Error;
                }
            }

            return retVal;
        }

        /// <summary>
        /// MM line items use the 8-column line layout shared by all four document kinds.
        /// </summary>
        object[,] getMmWiersz()
        {

            object[,] retVal = new Object[model.MmWiersz.Count, 8];

            for (int i = 0; i < model.MmWiersz.Count; i++)
            {
                string Errors = "";

                // Only the product code is flagged false. Quantity goes through JpkIlosc and money
                // values through JpkKwota.
                retVal[i, 1] = JPK.TypeConverter.JpkString.ToString(model.MmWiersz[i].Numer2MM, "Numer", true, ref Errors);
                retVal[i, 2] = JPK.TypeConverter.JpkString.ToString(model.MmWiersz[i].KodTowaruMM, "Kod Towaru", false, ref Errors);
                retVal[i, 3] = JPK.TypeConverter.JpkString.ToString(model.MmWiersz[i].NazwaTowaruMM, "Nazwa Towaru", true, ref Errors);
                retVal[i, 4] = JPK.TypeConverter.JpkIlosc.ToDouble(model.MmWiersz[i].IloscWydanaMM, "Ilosc Wydana", true, ref Errors);
                retVal[i, 5] = JPK.TypeConverter.JpkString.ToString(model.MmWiersz[i].JednostkaMiaryMM, "Jednostka Miary", true, ref Errors);
                retVal[i, 6] = JPK.TypeConverter.JpkKwota.ToDouble(model.MmWiersz[i].CenaJednMM, "Cena Jednostkowa", true, ref Errors);
                retVal[i, 7] = JPK.TypeConverter.JpkKwota.ToDouble(model.MmWiersz[i].WartoscPozycjiMM, "Wartosc Pozycji", true, ref Errors);

                // Converter messages come first, then the item's own Error, joined by a newline
                // when both exist.
                if (!string.IsNullOrEmpty(Errors) || !string.IsNullOrEmpty(model.MmWiersz[i].Error))
                {
                    retVal[i, 0] = Errors + (Errors == "" ? "" : "\n") + model.MmWiersz[i].Error;
                }
            }
            return retVal;
        }

        #endregion

    }
}
