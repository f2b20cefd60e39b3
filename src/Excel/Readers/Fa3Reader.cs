/*
 * Reads an invoice workbook with EPPlus into an FaModel, checking each value as it is converted,
 * and writes the results back into the same workbook. ReadExcel runs a fixed sequence: the header
 * sheet, the invoice sheet, the invoice-line sheet, the orders sheet, and then the validation
 * sheet. The validation sheet comes last because it copies error texts gathered by the earlier
 * steps. The reading steps share the model field, unprotect their sheet, and set
 * model.Naglowek.HasError on any problem. When the three row-based sheets have data, they also
 * write per-row messages into column A and control totals into A2 and B2. The package is then
 * saved to the source file and the HasError flag is returned, while getModel hands the filled
 * model to the caller.
 */
using JPK.Helpers;
using JPK.Models.FA3;
using OfficeOpenXml;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace JPK.Excel.Readers
{
    /// <summary>
    /// Reads the invoice workbook through the inherited xlsxPath, excelPackage and excelWorkBook
    /// members, filling one FaModel for each ReadExcel call.
    /// </summary>
    public class Fa3Reader : Reader
    {
        /// <summary>
        /// Filled by ReadExcel and returned by getModel; it stays null until ReadExcel has run, and
        /// a later call replaces it with a new model.
        /// </summary>
        private FaModel model;

        /// <summary>
        /// Only stores the path; the file is not opened until ReadExcel runs.
        /// </summary>
        public Fa3Reader(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
        }

        public override string TestData()
        {
            return null;
        }

        /// <summary>
        /// Each getter reads one sheet into the model. saveWalidacja must follow them because it
        /// reads their Error strings. The result is true when any step flagged an error, not when
        /// reading succeeded.
        /// </summary>
        protected override bool ReadExcel()
        {
            model = new FaModel();
            // The package is opened on the path given to the constructor, so the Save below writes
            // the timestamp, row messages, control totals and validation texts back into that same
            // file.
            excelPackage = new ExcelPackage(new FileInfo(xlsxPath));
            excelWorkBook = excelPackage.Workbook;
            getNaglowek();
            getFaktura();
            getFakturaWiersz();
            getZamowienia();
            saveWalidacja();

            // Saving happens even when errors were found, so the user sees the messages written
            // into the workbook.
            excelPackage.Save();
            return model.Naglowek.HasError;
        }

        /// <summary>
        /// Copies the error texts of the header, entity, invoice and invoice-line sections into
        /// column B of the validation sheet. It reads the model only and sets no flags.
        /// </summary>
        private void saveWalidacja()
        {
            ExcelWorksheet validWS = getWorkSheet(excelWorkBook, 5, "Walidacja");

            // Without the validation sheet the user gets a message box and nothing is written
            // here. ReadExcel still saves the other sheets and returns the flag.
            if (validWS == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }

            // Protection is lifted so the cell writes below can be made on a protected template.
            validWS.Protection.IsProtected = false;

            // The fixed targets are B2 for the header, B3 for the entity, B5 for the invoice
            // totals and B7 for the invoice-line totals. A section without errors writes its Error
            // value as it stands.
            validWS.Cells[2, 2].Value = model.Naglowek.Error;
            validWS.Cells[3, 2].Value = model.Podmiot.Error;
            validWS.Cells[5, 2].Value = model.FakturaCtrl.Error;
            validWS.Cells[7, 2].Value = model.FakturaWierszCtrl.Error;

            validWS.RangeWrape("B2:B7", false);

            CloseWorkSheet(validWS);
        }

        /// <summary>
        /// Reads the header block in column B and the entity block in column E of sheet 1. Messages
        /// are collected in a shared err string that each converter call can append to. That string
        /// is moved into the matching Error property once a block is done.
        /// </summary>
        private void getNaglowek()
        {
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
            // Unprotected because B4 is written below.
            worksheet.Protection.IsProtected = false;

            string err = "";

            model.Naglowek.KodFormularza.Value = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("B5"), "Kod Formularza", true, ref err);
            model.Naglowek.KodFormularza.KodSystemowy = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("B6"), "Kod Systemowy", true, ref err);
            model.Naglowek.KodFormularza.WersjaSchemy = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("B7"), "Wersja Schemy", true, ref err);
            model.Naglowek.WariantFormularza = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("B8"), "Wariant Formularza", true, ref err);
            model.Naglowek.CelZlozenia = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("B10"), "Cel Zlozenia", true, ref err);

            // The generation time is always the current moment, never a cell value. It is written
            // back to B4 so the workbook shows when the data was produced.
            model.Naglowek.DataWytworzeniaJPK = JPK.TypeConverter.JpkDate.ToString(DateTime.Now);
            worksheet.SetRangeValue("B4", model.Naglowek.DataWytworzeniaJPK);

            model.Naglowek.DataOd = JPK.TypeConverter.JpkDate.ToString(worksheet.GetRange("B12"), "Data Od", true, ref err);
            model.Naglowek.DataDo = JPK.TypeConverter.JpkDate.ToString(worksheet.GetRange("B13"), "Data Do", true, ref err);

            model.Naglowek.KodUrzedu = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("B15"), "Kod Urzedu", true, ref err);

            // err is emptied after being stored, so header messages do not reappear in
            // Podmiot.Error below.
            if (err != "")
            {
                model.Naglowek.Error = err;
                model.Naglowek.HasError = true;
                err = "";
            }

            model.Podmiot.PelnaNazwa = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("E4"), "Pelna Nazwa", true, ref err);
            model.Podmiot.NIP = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("E5"), "NIP", true, ref err);

            // Any non-empty cell among E16 to E21 switches the entity to the foreign address. In
            // that case the domestic cells E7 to E14 are ignored, even if filled. The ?. guards
            // turn empty cells (null) into null strings, which count as empty. For example, only
            // E18 filled still selects the foreign branch, and E16 is then reported as a missing
            // required country code.
            if (!string.IsNullOrEmpty(worksheet.GetRange("E16")?.ToString()) || !string.IsNullOrEmpty(worksheet.GetRange("E17")?.ToString()) || !string.IsNullOrEmpty(worksheet.GetRange("E18")?.ToString()) || !string.IsNullOrEmpty(worksheet.GetRange("E19")?.ToString()) || !string.IsNullOrEmpty(worksheet.GetRange("E20")?.ToString()) || !string.IsNullOrEmpty(worksheet.GetRange("E21")?.ToString()))
            {
                // In the foreign address only the country code and town are required; postal code,
                // street, house and flat numbers may be empty.
                model.Podmiot.ZagranicznyKodKraju = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("E16"), "Adres zagraniczny - Kod Kraju", true, ref err);
                model.Podmiot.ZagranicznyKodPocztowy = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("E17"), "Adres zagraniczny - Kod Pocztowy", false, ref err);
                model.Podmiot.ZagranicznyMiejscowosc = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("E18"), "Adres zagraniczny - Miejscowosc", true, ref err);
                model.Podmiot.ZagranicznyUlica = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("E19"), "Adres zagraniczny - Ulica", false, ref err);
                model.Podmiot.ZagranicznyNrDomu = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("E20"), "Adres zagraniczny - Nr Domu", false, ref err);
                model.Podmiot.ZagranicznyNrLokalu = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("E21"), "Adres zagraniczny - Nr Lokalu", false, ref err);
            }
            else
            {
                // In the domestic address the street and flat number are optional; the rest is
                // required and the country code is fixed to PL.
                model.Podmiot.Ulica = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("E7"), "Ulica", false, ref err);
                model.Podmiot.NrDomu = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("E8"), "Nr Domu", true, ref err);
                model.Podmiot.NrLokalu = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("E9"), "Nr Lokalu", false, ref err);
                model.Podmiot.Miejscowosc = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("E10"), "Miejscowosc", true, ref err);
                model.Podmiot.KodPocztowy = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("E11"), "Kod Pocztowy", true, ref err);
                model.Podmiot.Gmina = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("E12"), "Gmina", true, ref err);
                model.Podmiot.Powiat = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("E13"), "Powiat", true, ref err);
                model.Podmiot.Wojewodztwo = JPK.TypeConverter.JpkString.ToString(worksheet.GetRange("E14"), "Wojewodztwo", true, ref err);
                model.Podmiot.KodKraju = "PL";
            }

            // Unlike the header block, this does not clear err, but err is not read again in this
            // method.
            if (err != "")
            {
                model.Podmiot.Error = err;
                model.Naglowek.HasError = true;
            }

            CloseWorkSheet(worksheet);

            // Runs after the sheet is closed and after the header error was stored, so the licence
            // message is appended to Naglowek.Error with +=. That way it does not overwrite an
            // earlier header message. Demo clients skip the NIP check.
            if (!AppConfig.Client.NipList.Contains(model.Podmiot.NIP) && !AppConfig.Client.IsDemo)
            {
                model.Naglowek.HasError = true;
                model.Naglowek.Error += LanguageHelper.getName("msg", "brak_nip_w_licencji");
            }
        }

        /// <summary>
        /// Reads one invoice per row of sheet 2, starting below header row 4. Row messages go into
        /// column A, and the invoice count and total of P_15 go into A2 and B2. An empty sheet is
        /// an error, because at least one invoice is required.
        /// </summary>
        private void getFaktura()
        {
            string err = "";

            ExcelWorksheet Fa = getWorkSheet(excelWorkBook, 2, "Faktura");
            Fa.Protection.IsProtected = false;

            // Row 4 is the last header row, so data starts at row 5, and row i of the array below
            // is sheet row 5 + i.
            int firstRowId = 4;
            int lastRowId = getLastRowId(Fa);

            // Column A is cleared first so messages from an earlier run are removed. The last row
            // is then measured again, so the range reflects the sheet without that earlier column
            // A content.
            if (lastRowId > firstRowId)
            {
                Fa.RangeClear($"A{firstRowId + 1}:A{lastRowId}");
                lastRowId = getLastRowId(Fa);
            }

            // Equality means no data row exists below the header, so the required-entry message
            // names this sheet.
            if (lastRowId == firstRowId)
            {
                model.Naglowek.HasError = true;
                err += $"{LanguageHelper.getName("msg", "wymagany_wpis")}Faktura.\n";
            }
            else
            {
                // Demo clients read only a limited number of rows. With a limit of 10 and data
                // down to row 30, lastRowId becomes 14, so only rows 5 to 14 are read and later
                // rows are ignored.
                if (AppConfig.Client.IsDemo && lastRowId > firstRowId + AppConfig.DemoCreatorLinesNo)
                    lastRowId = firstRowId + AppConfig.DemoCreatorLinesNo;

                double sumaFaktur = 0.0;

                // The range starts at column B, so array index 0 is column B and index 55 is
                // column BE.
                object[,] rows = Fa.GetRange($"B{firstRowId + 1}:BF{lastRowId}") as object[,];
                // One slot per data row, filled by SetErrorColumn at index i, so messages line up
                // with their rows when written back.
                object[,] error = new object[rows.GetLength(0), 2];

                for (int i = 0; i < rows.GetLength(0); i++)
                {
                    // err2 collects messages for this row only. Row problems are reported through
                    // SetErrorColumn, not through FakturaCtrl.Error.
                    string err2 = "";

                    FakturaItem faktura = new FakturaItem();

                    faktura.KodWaluty = JPK.TypeConverter.JpkString.ToString(rows[i, 0], "KodWaluty", true, ref err2);
                    faktura.P_1 = JPK.TypeConverter.JpkDate.ToString(rows[i, 1], "P_1", true, ref err2);
                    faktura.P_2A = JPK.TypeConverter.JpkString.ToString(rows[i, 2], "P_2A", true, ref err2);
                    faktura.P_3A = JPK.TypeConverter.JpkString.ToString(rows[i, 3], "P_3A", false, ref err2);
                    faktura.P_3B = JPK.TypeConverter.JpkString.ToString(rows[i, 4], "P_3B", false, ref err2);
                    faktura.P_3C = JPK.TypeConverter.JpkString.ToString(rows[i, 5], "P_3C", true, ref err2);
                    faktura.P_3D = JPK.TypeConverter.JpkString.ToString(rows[i, 6], "P_3D", true, ref err2);
                    faktura.P_4A = JPK.TypeConverter.JpkString.ToString(rows[i, 7], "P_4A", false, ref err2);
                    faktura.P_4B = JPK.TypeConverter.JpkString.ToString(rows[i, 8], "P_4B", false, ref err2);
                    faktura.P_5A = JPK.TypeConverter.JpkString.ToString(rows[i, 9], "P_5A", false, ref err2);
                    faktura.P_5B = JPK.TypeConverter.JpkString.ToString(rows[i, 10], "P_5B", false, ref err2);
                    faktura.P_6 = JPK.TypeConverter.JpkDate.ToString(rows[i, 11], "P_6", false, ref err2);
                    // The tax-rate columns come in triples (net, tax, tax in another currency).
                    // The required flag for each member is computed by isRequired over the whole
                    // triple, so the same three cells decide it for every member.
                    faktura.P_13_1 = JPK.TypeConverter.JpkKwota.ToString(rows[i, 12], "P_13_1", isRequired(rows[i, 12], rows[i, 13], rows[i, 14]), ref err2);
                    faktura.P_14_1 = JPK.TypeConverter.JpkKwota.ToString(rows[i, 13], "P_14_1", isRequired(rows[i, 12], rows[i, 13], rows[i, 14]), ref err2);
                    faktura.P_14_1W = JPK.TypeConverter.JpkKwota.ToString(rows[i, 14], "P_14_1W", false, ref err2);
                    faktura.P_13_2 = JPK.TypeConverter.JpkKwota.ToString(rows[i, 15], "P_13_2", isRequired(rows[i, 15], rows[i, 16], rows[i, 17]), ref err2);
                    faktura.P_14_2 = JPK.TypeConverter.JpkKwota.ToString(rows[i, 16], "P_14_2", isRequired(rows[i, 15], rows[i, 16], rows[i, 17]), ref err2);
                    faktura.P_14_2W = JPK.TypeConverter.JpkKwota.ToString(rows[i, 17], "P_14_2W", false, ref err2);
                    faktura.P_13_3 = JPK.TypeConverter.JpkKwota.ToString(rows[i, 18], "P_13_3", isRequired(rows[i, 18], rows[i, 19], rows[i, 20]), ref err2);
                    faktura.P_14_3 = JPK.TypeConverter.JpkKwota.ToString(rows[i, 19], "P_14_3", isRequired(rows[i, 18], rows[i, 19], rows[i, 20]), ref err2);
                    faktura.P_14_3W = JPK.TypeConverter.JpkKwota.ToString(rows[i, 20], "P_14_3W", false, ref err2);
                    faktura.P_13_4 = JPK.TypeConverter.JpkKwota.ToString(rows[i, 21], "P_13_4", isRequired(rows[i, 21], rows[i, 22], rows[i, 23]), ref err2);
                    faktura.P_14_4 = JPK.TypeConverter.JpkKwota.ToString(rows[i, 22], "P_14_4", isRequired(rows[i, 21], rows[i, 22], rows[i, 23]), ref err2);
                    faktura.P_14_4W = JPK.TypeConverter.JpkKwota.ToString(rows[i, 23], "P_14_4W", false, ref err2);
                    faktura.P_13_5 = JPK.TypeConverter.JpkKwota.ToString(rows[i, 24], "P_13_5", false, ref err2);
                    faktura.P_13_6 = JPK.TypeConverter.JpkKwota.ToString(rows[i, 25], "P_13_6", false, ref err2);
                    faktura.P_13_7 = JPK.TypeConverter.JpkKwota.ToString(rows[i, 26], "P_13_7", false, ref err2);
                    faktura.P_15 = JPK.TypeConverter.JpkKwota.ToString(rows[i, 27], "P_15", true, ref err2);
                    faktura.P_16 = JPK.TypeConverter.JpkBool.ToString(rows[i, 28], "P_16", true, ref err2);
                    faktura.P_17 = JPK.TypeConverter.JpkBool.ToString(rows[i, 29], "P_17", true, ref err2);
                    faktura.P_18 = JPK.TypeConverter.JpkBool.ToString(rows[i, 30], "P_18", true, ref err2);
                    faktura.P_18A = JPK.TypeConverter.JpkBool.ToString(rows[i, 31], "P_18A", true, ref err2);
                    faktura.P_19 = JPK.TypeConverter.JpkBool.ToString(rows[i, 32], "P_19", true, ref err2);
                    faktura.P_19A = JPK.TypeConverter.JpkString.ToString(rows[i, 33], "P_19A", false, ref err2);
                    faktura.P_19B = JPK.TypeConverter.JpkString.ToString(rows[i, 34], "P_19B", false, ref err2);
                    faktura.P_19C = JPK.TypeConverter.JpkString.ToString(rows[i, 35], "P_19C", false, ref err2);
                    faktura.P_20 = JPK.TypeConverter.JpkBool.ToString(rows[i, 36], "P_20", true, ref err2);
                    // P_20A and P_20B share one required flag computed from both cells, in the
                    // same way as the triples above.
                    faktura.P_20A = JPK.TypeConverter.JpkString.ToString(rows[i, 37], "P_20A", isRequired(rows[i, 37], rows[i, 38]), ref err2);
                    faktura.P_20B = JPK.TypeConverter.JpkString.ToString(rows[i, 38], "P_20B", isRequired(rows[i, 37], rows[i, 38]), ref err2);
                    faktura.P_21 = JPK.TypeConverter.JpkBool.ToString(rows[i, 39], "P_21", true, ref err2);
                    faktura.P_21A = JPK.TypeConverter.JpkString.ToString(rows[i, 40], "P_21A", isRequired(rows[i, 40], rows[i, 41], rows[i, 42]), ref err2);
                    faktura.P_21B = JPK.TypeConverter.JpkString.ToString(rows[i, 41], "P_21B", isRequired(rows[i, 40], rows[i, 41], rows[i, 42]), ref err2);
                    faktura.P_21C = JPK.TypeConverter.JpkString.ToString(rows[i, 42], "P_21C", isRequired(rows[i, 40], rows[i, 41], rows[i, 42]), ref err2);
                    faktura.P_22 = JPK.TypeConverter.JpkBool.ToString(rows[i, 43], "P_22", true, ref err2);
                    faktura.P_22A = JPK.TypeConverter.JpkDate.ToString(rows[i, 44], "P_22A", isRequired(rows[i, 44], rows[i, 45], rows[i, 46]), ref err2);
                    faktura.P_22B = JPK.TypeConverter.JpkString.ToString(rows[i, 45], "P_22B", false, ref err2);
                    faktura.P_22C = JPK.TypeConverter.JpkString.ToString(rows[i, 46], "P_22C", false, ref err2);
                    faktura.P_23 = JPK.TypeConverter.JpkBool.ToString(rows[i, 47], "P_23", true, ref err2);
                    faktura.P_106E_2 = JPK.TypeConverter.JpkBool.ToString(rows[i, 48], "P_106E_2", true, ref err2);
                    faktura.P_106E_3 = JPK.TypeConverter.JpkBool.ToString(rows[i, 49], "P_106E_3", true, ref err2);
                    faktura.P_106E_3A = JPK.TypeConverter.JpkString.ToString(rows[i, 50], "P_106E_3A", false, ref err2);
                    faktura.RodzajFaktury = JPK.TypeConverter.JpkString.ToString(rows[i, 51], "Rodzaj Faktury", true, ref err2);
                    // The correction reason and the corrected invoice number share a flag computed
                    // over the three correction columns. The corrected period itself is always
                    // optional.
                    faktura.PrzyczynaKorekty = JPK.TypeConverter.JpkString.ToString(rows[i, 52], "Przyczyna Korekty", isRequired(rows[i, 52], rows[i, 53], rows[i, 54]), ref err2);
                    faktura.NrFaKorygowanej = JPK.TypeConverter.JpkString.ToString(rows[i, 53], "Nr Faktury Korygowanej", isRequired(rows[i, 52], rows[i, 53], rows[i, 54]), ref err2);
                    faktura.OkresFaKorygowanej = JPK.TypeConverter.JpkString.ToString(rows[i, 54], "Okres Faktury Korygowanej", false, ref err2);
                    faktura.NrFaZaliczkowej = JPK.TypeConverter.JpkString.ToString(rows[i, 55], "NrFaZaliczkowej", false, ref err2);

                    SetErrorColumn(Fa, model.Naglowek, error, i, err2);
                    // The total is built from the converted P_15 string, so it matches what is
                    // stored in the model rather than the raw cell.
                    sumaFaktur += faktura.P_15.ToDouble();
                    model.Faktura.Add(faktura);
                }

                // All row messages are written back in one call, starting at A5 beside their rows.
                Fa.SetRangeValue($"A{firstRowId + 1}:A{lastRowId + 1}", error);
                Fa.RangeWrape($"A{firstRowId + 1}:A{lastRowId}", false);

                // The count is taken from the model list, so with the demo cap it counts only the
                // rows actually read.
                model.FakturaCtrl.LiczbaFaktur = model.Faktura.Count.ToString();
                // A conversion problem with the total goes into err, which ends up in
                // FakturaCtrl.Error and from there in B5 of the validation sheet.
                model.FakturaCtrl.WartoscFaktur = JPK.TypeConverter.JpkKwota.ToString(sumaFaktur, "Wartosc Faktur", true, ref err);

                Fa.Cells[2, 1].Value = model.FakturaCtrl.LiczbaFaktur;
                // The formatted total is converted back to a number so B2 holds a numeric cell
                // rather than text.
                Fa.Cells[2, 2].Value = JPK.TypeConverter.JpkKwota.ToDouble(model.FakturaCtrl.WartoscFaktur);
            }

            if (err != "")
            {
                model.FakturaCtrl.Error = err;
                model.Naglowek.HasError = true;
            }

            CloseWorkSheet(Fa);
        }

        /// <summary>
        /// Reads invoice lines from sheet 3 with the same layout as the invoice sheet: header
        /// through row 4, messages in column A, and count and total in A2 and B2. Here the total is
        /// the sum of P_11. An empty sheet is an error.
        /// </summary>
        private void getFakturaWiersz()
        {
            string err = "";

            ExcelWorksheet FaWiersz = getWorkSheet(excelWorkBook, 3, "FakturaWiersz");
            FaWiersz.Protection.IsProtected = false;

            int firstRowId = 4;
            int lastRowId = getLastRowId(FaWiersz);

            if (lastRowId > firstRowId)
            {
                FaWiersz.RangeClear($"A{firstRowId + 1}:A{lastRowId}");
                lastRowId = getLastRowId(FaWiersz);
            }

            if (lastRowId == firstRowId)
            {
                model.Naglowek.HasError = true;
                err += $"{LanguageHelper.getName("msg", "wymagany_wpis")}Faktura Wiersz.\n";
            }
            else
            {
                if (AppConfig.Client.IsDemo && lastRowId > firstRowId + AppConfig.DemoCreatorLinesNo)
                    lastRowId = firstRowId + AppConfig.DemoCreatorLinesNo;

                double sumaFaktur = 0.0;
                // Columns B to K give ten array columns, index 0 for P_2B up to index 9 for P_12.
                object[,] rows = FaWiersz.GetRangeAsArray($"B{firstRowId + 1}:K{lastRowId}");
                object[,] error = new object[rows.GetLength(0), 2];

                for (int i = 0; i < rows.GetLength(0); i++)
                {
                    string err2 = "";
                    FakturaWierszItem fakturaWiersz = new FakturaWierszItem();

                    // P_2B is the only required field of a line; all the amounts may be empty.
                    fakturaWiersz.P_2B = JPK.TypeConverter.JpkString.ToString(rows[i, 0], "P_2B", true, ref err2);
                    fakturaWiersz.P_7 = JPK.TypeConverter.JpkString.ToString(rows[i, 1], "P_7", false, ref err2);
                    fakturaWiersz.P_8A = JPK.TypeConverter.JpkString.ToString(rows[i, 2], "P_8A", false, ref err2);
                    fakturaWiersz.P_8B = JPK.TypeConverter.JpkIlosc.ToString(rows[i, 3], "P_8B", false, ref err2);
                    fakturaWiersz.P_9A = JPK.TypeConverter.JpkKwota.ToString(rows[i, 4], "P_9A", false, ref err2);
                    fakturaWiersz.P_9B = JPK.TypeConverter.JpkKwota.ToString(rows[i, 5], "P_9B", false, ref err2);
                    fakturaWiersz.P_10 = JPK.TypeConverter.JpkKwota.ToString(rows[i, 6], "P_10", false, ref err2);
                    fakturaWiersz.P_11 = JPK.TypeConverter.JpkKwota.ToString(rows[i, 7], "P_11", false, ref err2);
                    fakturaWiersz.P_11A = JPK.TypeConverter.JpkKwota.ToString(rows[i, 8], "P_11A", false, ref err2);
                    fakturaWiersz.P_12 = JPK.TypeConverter.JpkString.ToString(rows[i, 9], "P_12", false, ref err2);

                    SetErrorColumn(FaWiersz, model.Naglowek, error, i, err2);
                    // Only P_11 contributes to the line total. For example, lines with P_11 of 100
                    // and 23.5 give a total of 123.5, written to B2 as a number.
                    double sumP_11 = fakturaWiersz.P_11.ToDouble();
                    sumaFaktur += sumP_11;
                    model.FakturaWiersz.Add(fakturaWiersz);
                }

                FaWiersz.SetRangeValue($"A{firstRowId + 1}:A{lastRowId + 1}", error);
                FaWiersz.RangeWrape($"A{firstRowId + 1}:A{lastRowId}", false);

                model.FakturaWierszCtrl.LiczbaWierszyFaktur = model.FakturaWiersz.Count.ToString();
                // The line total is reported through FakturaWierszCtrl.Error and reaches B7 of the
                // validation sheet.
                model.FakturaWierszCtrl.WartoscWierszyFaktur = JPK.TypeConverter.JpkKwota.ToString(sumaFaktur, "Wartosc Wierszy Faktur", true, ref err);

                FaWiersz.Cells[2, 1].Value = model.FakturaWierszCtrl.LiczbaWierszyFaktur;
                FaWiersz.Cells[2, 2].Value = JPK.TypeConverter.JpkKwota.ToDouble(model.FakturaWierszCtrl.WartoscWierszyFaktur);
            }

            if (err != "")
            {
                model.FakturaWierszCtrl.Error = err;
                model.Naglowek.HasError = true;
            }

            CloseWorkSheet(FaWiersz);
        }

        /// <summary>
        /// Reads sheet 4 into orders, each holding one or more order lines. Unlike the two invoice
        /// sheets, an empty orders sheet is not an error; it simply leaves the orders and their
        /// control totals unset.
        /// </summary>
        private void getZamowienia()
        {
            //Zamowienia
            string err = "";
            ExcelWorksheet Zamowienie = getWorkSheet(excelWorkBook, 4, "Zamowienia");
            Zamowienie.Protection.IsProtected = false;

            int firstRowId = 4;
            int lastRowId = getLastRowId(Zamowienie);

            if (lastRowId > firstRowId)
            {
                Zamowienie.RangeClear($"A{firstRowId + 1}:A{lastRowId}");
                lastRowId = getLastRowId(Zamowienie);
            }

            if (lastRowId > firstRowId)
            {
                if (AppConfig.Client.IsDemo && lastRowId > firstRowId + AppConfig.DemoCreatorLinesNo)
                    lastRowId = firstRowId + AppConfig.DemoCreatorLinesNo;

                // Columns B to J give nine array columns: index 0 is P_2AZ, index 1 the order
                // value, and indexes 2 to 8 the line fields.
                object[,] rows = Zamowienie.GetRangeAsArray($"B{firstRowId + 1}:J{lastRowId}");
                object[,] error = new object[rows.GetLength(0), 2];

                double sumaZamowienia = 0.0;

                for (int i = 0; i < rows.GetLength(0); i++)
                {
                    // A row continues the previous order only when its P_2AZ matches the last
                    // order's and its order-value cell is empty; the row is then added as another
                    // line of that order and its value is not summed. A repeated number with a
                    // value starts a new order, so duplicates are kept as separate orders. A row
                    // with an empty rows[i, 0] always starts a new order, where the missing
                    // P_2AZ is reported.
                    if (model.Zamowienie.Count() > 0 && rows[i, 0] != null && model.Zamowienie[model.Zamowienie.Count() - 1].P_2AZ == rows[i, 0].ToString() && rows[i, 1] == null)
                    {
                        // The continuation row adds a line to the most recent order. Its P_2AZ is
                        // not read again, and its empty value cell is not converted or summed.
                        ZamowienieItem lastModel = model.Zamowienie[model.Zamowienie.Count() - 1];
                        string err2 = "";
                        ZamowienieWierszItem zamowienieWiersz = new ZamowienieWierszItem();
                        zamowienieWiersz.P_7Z = JPK.TypeConverter.JpkString.ToString(rows[i, 2], "P_7Z", false, ref err2);
                        zamowienieWiersz.P_8AZ = JPK.TypeConverter.JpkString.ToString(rows[i, 3], "P_8AZ", false, ref err2);
                        zamowienieWiersz.P_8BZ = JPK.TypeConverter.JpkIlosc.ToString(rows[i, 4], "P_8BZ", false, ref err2);
                        zamowienieWiersz.P_9AZ = JPK.TypeConverter.JpkKwota.ToString(rows[i, 5], "P_9AZ", false, ref err2);
                        zamowienieWiersz.P_11NettoZ = JPK.TypeConverter.JpkKwota.ToString(rows[i, 6], "P_11NettoZ", false, ref err2);
                        zamowienieWiersz.P_11VatZ = JPK.TypeConverter.JpkKwota.ToString(rows[i, 7], "P_11VatZ", false, ref err2);
                        zamowienieWiersz.P_12Z = JPK.TypeConverter.JpkString.ToString(rows[i, 8], "P_12Z", false, ref err2);

                        // Continuation rows still get their own message slot, so column A stays
                        // aligned with every sheet row.
                        SetErrorColumn(Zamowienie, model.Naglowek, error, i, err2);

                        lastModel.ZamowienieWiersz.Add(zamowienieWiersz);
                    }
                    else
                    {
                        string err2 = "";
                        ZamowienieItem zamowienie = new ZamowienieItem();
                        zamowienie.P_2AZ = JPK.TypeConverter.JpkString.ToString(rows[i, 0], "P_2AZ", true, ref err2);
                        zamowienie.WartoscZamowienia = JPK.TypeConverter.JpkKwota.ToString(rows[i, 1], "Wartość zamówienia", false, ref err2);

                        ZamowienieWierszItem zamowienieWiersz = new ZamowienieWierszItem();
                        zamowienieWiersz.P_7Z = JPK.TypeConverter.JpkString.ToString(rows[i, 2], "P_7Z", false, ref err2);
                        zamowienieWiersz.P_8AZ = JPK.TypeConverter.JpkString.ToString(rows[i, 3], "P_8AZ", false, ref err2);
                        zamowienieWiersz.P_8BZ = JPK.TypeConverter.JpkIlosc.ToString(rows[i, 4], "P_8BZ", false, ref err2);
                        zamowienieWiersz.P_9AZ = JPK.TypeConverter.JpkKwota.ToString(rows[i, 5], "P_9AZ", false, ref err2);
                        zamowienieWiersz.P_11NettoZ = JPK.TypeConverter.JpkKwota.ToString(rows[i, 6], "P_11NettoZ", false, ref err2);
                        zamowienieWiersz.P_11VatZ = JPK.TypeConverter.JpkKwota.ToString(rows[i, 7], "P_11VatZ", false, ref err2);
                        zamowienieWiersz.P_12Z = JPK.TypeConverter.JpkString.ToString(rows[i, 8], "P_12Z", false, ref err2);

                        SetErrorColumn(Zamowienie, model.Naglowek, error, i, err2);

                        // Only order-starting rows add to the total. For example, rows "Z1, 100",
                        // "Z1, empty" and "Z2, 50" give two orders, Z1 with two lines, and a total
                        // of 150.
                        sumaZamowienia += zamowienie.WartoscZamowienia.ToDouble();

                        zamowienie.ZamowienieWiersz.Add(zamowienieWiersz);

                        model.Zamowienie.Add(zamowienie);
                    }
                }
                Zamowienie.SetRangeValue($"A{firstRowId + 1}:A{lastRowId + 1}", error);
                Zamowienie.RangeWrape($"A{firstRowId + 1}:A{lastRowId}", false);

                // The count is the number of orders, not sheet rows, so continuation rows do not
                // raise it.
                model.ZamowienieCtrl.LiczbaZamowien = model.Zamowienie.Count.ToString();
                model.ZamowienieCtrl.WartoscZamowien = JPK.TypeConverter.JpkKwota.ToString(sumaZamowienia, "Wartosc Zamówień", true, ref err);

                Zamowienie.Cells[2, 1].Value = model.ZamowienieCtrl.LiczbaZamowien;
                Zamowienie.Cells[2, 2].Value = JPK.TypeConverter.JpkKwota.ToDouble(model.ZamowienieCtrl.WartoscZamowien);
            }

            // The orders error is stored in ZamowienieCtrl.Error and raises the shared flag, but
            // saveWalidacja does not copy this property.
            if (err != "")
            {
                model.ZamowienieCtrl.Error = err;
                model.Naglowek.HasError = true;
            }

            CloseWorkSheet(Zamowienie);
        }

        /// <summary>
        /// Returns the model built by the last ReadExcel call, or null if ReadExcel has not run.
        /// </summary>
        internal override JPK.Models.Model getModel()
        {
            return model;
        }
    }
}
