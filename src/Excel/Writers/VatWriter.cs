/*
 * Fills the VAT Excel template from a VatModel and checks the written sheets for repeated entries.
 * Write runs four steps in order: the header and entity on sheet 1, error texts on the validation
 * sheet, then the sales and purchase rows. getSprzedaz and getZakup build each row as an object
 * array, with column A reserved for that row's conversion and model errors. TestSprzedaz and
 * TestZakup read those sheets back from row 5 and report repeated keys, so their results reflect
 * the workbook only after Write has filled it. All steps share the model field and the workbook
 * opened in the constructor.
 */
using JPK;
using JPK.Helpers;
using JPK.Models.VAT;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace JPK.Excel.Writers
{
    /// <summary>
    /// VAT writer; the base class supplies the template helper, the cell helpers and SaveFileAs.
    /// </summary>
    public class VatWriter : Writer
    {
        /// <summary>
        /// Set by Write and read by every save and get method; stays null until Write is called.
        /// </summary>
        private VatModel model;

        /// <summary>
        /// The base constructor runs first and creates Helper, so the VAT template can be opened
        /// here; the given path is only stored in xlsxPath.
        /// </summary>
        public VatWriter(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
            excelPackage = Helper.OpenTemplate(JpkProp.Values[JpkType.VAT].ExcelTempPath);
            excelWorkBook = excelPackage.Workbook;
        }

        /// <summary>
        /// Reports sales rows whose document number appears more than once, or null if there are
        /// none. A sheet whose last row is 4 or less yields an empty list, and so null.
        /// </summary>
        public string TestSprzedaz()
        {
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 2, "Sprzedaż");
            sheet.Protection.IsProtected = false;
            int lastRow = getLastRowId(sheet);
            var data = new List<string>();
            if (lastRow > 4)
            {
                // The range starts at column C, so index 2 in each row is column E. In rows
                // written by saveSprzedaz, column E holds NrDokumentu, which is array index 4
                // counted from column A.
                object[,] t = sheet.GetRange("C5:AL" + lastRow) as object[,];
                for (int i = 0; i < t.GetLength(0); i++)
                {
                    data.Add(t[i, 2]?.ToString());
                }
            }
            // Groups identical values and keeps the keys that occur at least twice; for FV1, FV2,
            // FV1 the result is [FV1].
            var result = data.GroupBy(x => x).Where(g => g.Count() > 1).Select(y => y.Key).ToList();
            CloseWorkSheet(sheet);
            // Aggregate throws on an empty sequence, so the empty case returns before it is
            // reached.
            if (result.Count == 0)
                return null;
            // Joins the duplicates with commas, so [FV1, FV3] becomes "FV1, FV3", placed between a
            // localized heading and a trailing newline.
            return LanguageHelper.getName("walidacja_vat_duplikat_sprzedaz") + "\n" + (result.Aggregate((i, j) => i + ", " + j)) + "\n";
        }

        /// <summary>
        /// Reports purchases whose invoice number and issuer ID repeat together; the same number
        /// from two different issuers does not count as a duplicate.
        /// </summary>
        public string TestZakup()
        {
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 3, "Zakup");
            sheet.Protection.IsProtected = false;
            int lastRow = getLastRowId(sheet);
            var data = new List<string>();
            if (lastRow > 4)
            {
                // Counting from column C, index 2 is column E (NrIdWystawcy) and index 3 is column
                // F (NrFaktury), matching the layout built by getZakup.
                object[,] t = sheet.GetRangeAsArray("C5:N" + lastRow);
                for (int i = 0; i < t.GetLength(0); i++)
                {
                    // The key is the invoice number, then a localized separator, then the issuer
                    // ID. The same text also serves as the readable entry in the report.
                    data.Add(t[i, 3]?.ToString() + LanguageHelper.getName("walidacja_vat_duplikat_zakup_2") + t[i, 2]?.ToString());
                }
            }
            var result = data.GroupBy(x => x).Where(g => g.Count() > 1).Select(y => y.Key).ToList();
            CloseWorkSheet(sheet);
            if (result.Count == 0)
                return null;
            return LanguageHelper.getName("walidacja_vat_duplikat_zakup") + " \n" + (result.Aggregate((i, j) => i + ", " + j)) + "\n";
        }

        /// <summary>
        /// String concatenation treats null as empty, so this returns an empty string, not null,
        /// when neither sheet has duplicates.
        /// </summary>
        public override string TestData()
        {
            return TestSprzedaz() + TestZakup();
        }

        /// <summary>
        /// The cast throws InvalidCastException for any model other than VatModel. An exception
        /// from any step propagates to the caller; otherwise true is returned.
        /// </summary>
        public override bool Write(Models.Model model)
        {
            this.model = (VatModel)model;
            bool result = true;
            try
            {
                saveNaglowek();
                saveWalidacja();
                saveSprzedaz();
                saveZakup();
            }
            catch { throw; }

            return result;
        }

        /// <summary>
        /// Writes header fields to column B and entity fields to column E of the first sheet. When
        /// DataWytworzeniaJPK is null, nothing is written, including the entity block.
        /// </summary>
        private void saveNaglowek()
        {
            if (model.Naglowek.DataWytworzeniaJPK != null)
            {
                ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                sheet.Protection.IsProtected = false;

                AddDemoMessage(sheet);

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


                //Podmiot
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

                CloseWorkSheet(sheet);
            }
        }

        /// <summary>
        /// Copies each section's error text to column B of the validation sheet, and empty errors
        /// leave their cell untouched. If the sheet is missing, the method only shows a message and
        /// returns, so Write goes on with the data sheets.
        /// </summary>
        private void saveWalidacja()
        {
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            if (sheet == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            sheet.Protection.IsProtected = false;

            SetCellIFNotNull(sheet, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(sheet, 3, 2, model.Podmiot.Error);
            SetCellIFNotNull(sheet, 5, 2, model.SprzedazCtrl.Error);
            SetCellIFNotNull(sheet, 7, 2, model.ZakupCtrl.Error);
            // Covers rows 2 to 7, including rows 4 and 6, which nothing here writes.
            sheet.RangeWrape("B2:B7", false);

            CloseWorkSheet(sheet);
        }


        private void saveSprzedaz()
        {
            // The row array is built before the sheet is opened and is appended below the sheet's
            // last used row.
            object[,] data = getSprzedaz();
            ExcelWorksheet workSheet = getWorkSheet(excelWorkBook, 2, "Sprzedaż");
            workSheet.Protection.IsProtected = false;
            if (model.Sprzedaz.Count > 0)
            {
                // Rows go directly under the last used row: with a last row of 4 and 3 sales, rows
                // 5 to 7 are filled, giving the range A5:AJ7.
                int headerRow = getLastRowId(workSheet) + 1;
                // AJ is the 36th column, matching the 36 columns of the array from getSprzedaz, so
                // each array column maps to one sheet column starting at A.
                workSheet.SetRangeValue("A" + headerRow + ":AJ" + (model.Sprzedaz.Count + headerRow - 1), data);
                workSheet.RangeWrape("A" + headerRow + ":A" + (model.Sprzedaz.Count + headerRow - 1), false);
            }
            // Control values go into row 2, columns A and B, even when no rows were written.
            // SetCellIFNotNull stores a number when the text converts as an amount and the text
            // otherwise.
            SetCellIFNotNull(workSheet, 2, 1, model.SprzedazCtrl.LiczbaWierszySprzedazy);
            SetCellIFNotNull(workSheet, 2, 2, model.SprzedazCtrl.PodatekNalezny);

            CloseWorkSheet(workSheet);
        }

        /// <summary>
        /// Follows the same steps as saveSprzedaz for purchases; N is the 14th column, matching the
        /// 14 columns from getZakup.
        /// </summary>
        private void saveZakup()
        {
            object[,] data = getZakup();

            ExcelWorksheet workSheet = getWorkSheet(excelWorkBook, 3, "Zakup");
            workSheet.Protection.IsProtected = false;
            if (model.Zakup.Count > 0)
            {
                int headerRow = getLastRowId(workSheet) + 1;
                workSheet.SetRangeValue("A" + headerRow + ":N" + (model.Zakup.Count + headerRow - 1), data);
                workSheet.RangeWrape("A" + headerRow + ":A" + (model.Zakup.Count + headerRow - 1), false);
            }
            SetCellIFNotNull(workSheet, 2, 1, model.ZakupCtrl.LiczbaWierszyZakupow);
            SetCellIFNotNull(workSheet, 2, 2, model.ZakupCtrl.PodatekNaliczony);

            CloseWorkSheet(workSheet);

        }

        /// <summary>
        /// Builds one array row per sale, 36 columns wide, and leaves index 0 empty unless the row
        /// has errors. A conversion message X with model error Y gives X, a newline, then Y in
        /// column A; with no conversion message, column A gets Y alone.
        /// </summary>
        private object[,] getSprzedaz()
        {
            object[,] data = new object[model.Sprzedaz.Count, 36];
            for (int i = 0; i < model.Sprzedaz.Count; i++)
            {
                string error = "";
                // Each converter call can append to error through ref, and error is reset for
                // every row, so messages never carry over to the next row.
                data[i, 1] = TypeConverter.JpkString.ToString(model.Sprzedaz[i].LpSprzedazy, "Lp Sprzedazy", true, ref error);
                data[i, 2] = TypeConverter.JpkDate.ToString(model.Sprzedaz[i].DataSprzedazy, "Data Sprzedazy", false, ref error);
                data[i, 3] = TypeConverter.JpkDate.ToString(model.Sprzedaz[i].DataWystawienia, "Data Wystawienia", true, ref error);
                data[i, 4] = TypeConverter.JpkString.ToString(model.Sprzedaz[i].NrDokumentu, "Nr Dokumentu", true, ref error);
                data[i, 5] = TypeConverter.JpkString.ToString(model.Sprzedaz[i].NazwaNabywcy, "Nazwa Nabywcy", false, ref error);
                data[i, 6] = TypeConverter.JpkString.ToString(model.Sprzedaz[i].AdresNabywcy, "Adres Nabywcy", false, ref error);
                data[i, 7] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_10, "K_10", false, ref error);
                data[i, 8] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_11, "K_11", false, ref error);
                data[i, 9] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_12, "K_12", false, ref error);
                data[i, 10] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_13, "K_13", false, ref error);
                data[i, 11] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_14, "K_14", false, ref error);
                // Both members of a pair such as K_15 and K_16 get the isRequired result for the
                // same pair, so the two share one required flag.
                data[i, 12] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_15, "K_15", isRequired(model.Sprzedaz[i].K_15, model.Sprzedaz[i].K_16), ref error);
                data[i, 13] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_16, "K_16", isRequired(model.Sprzedaz[i].K_15, model.Sprzedaz[i].K_16), ref error);
                data[i, 14] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_17, "K_17", isRequired(model.Sprzedaz[i].K_17, model.Sprzedaz[i].K_18), ref error);
                data[i, 15] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_18, "K_18", isRequired(model.Sprzedaz[i].K_17, model.Sprzedaz[i].K_18), ref error);
                data[i, 16] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_19, "K_19", isRequired(model.Sprzedaz[i].K_19, model.Sprzedaz[i].K_20), ref error);
                data[i, 17] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_20, "K_20", isRequired(model.Sprzedaz[i].K_19, model.Sprzedaz[i].K_20), ref error);
                data[i, 18] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_21, "K_21", false, ref error);
                data[i, 19] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_22, "K_22", false, ref error);
                data[i, 20] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_23, "K_23", isRequired(model.Sprzedaz[i].K_23, model.Sprzedaz[i].K_24), ref error);
                data[i, 21] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_24, "K_24", isRequired(model.Sprzedaz[i].K_23, model.Sprzedaz[i].K_24), ref error);
                data[i, 22] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_25, "K_25", isRequired(model.Sprzedaz[i].K_25, model.Sprzedaz[i].K_26), ref error);
                data[i, 23] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_26, "K_26", isRequired(model.Sprzedaz[i].K_25, model.Sprzedaz[i].K_26), ref error);
                data[i, 24] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_27, "K_27", isRequired(model.Sprzedaz[i].K_27, model.Sprzedaz[i].K_28), ref error);
                data[i, 25] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_28, "K_28", isRequired(model.Sprzedaz[i].K_27, model.Sprzedaz[i].K_28), ref error);
                data[i, 26] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_29, "K_29", isRequired(model.Sprzedaz[i].K_29, model.Sprzedaz[i].K_30), ref error);
                data[i, 27] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_30, "K_30", isRequired(model.Sprzedaz[i].K_29, model.Sprzedaz[i].K_30), ref error);
                data[i, 28] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_31, "K_31", false, ref error);
                data[i, 29] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_32, "K_32", isRequired(model.Sprzedaz[i].K_32, model.Sprzedaz[i].K_33), ref error);
                data[i, 30] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_33, "K_33", isRequired(model.Sprzedaz[i].K_32, model.Sprzedaz[i].K_33), ref error);
                data[i, 31] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_34, "K_34", isRequired(model.Sprzedaz[i].K_34, model.Sprzedaz[i].K_35), ref error);
                data[i, 32] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_35, "K_35", isRequired(model.Sprzedaz[i].K_34, model.Sprzedaz[i].K_35), ref error);
                data[i, 33] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_36, "K_36", false, ref error);
                data[i, 34] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_37, "K_37", false, ref error);
                data[i, 35] = TypeConverter.JpkKwota.ToDouble(model.Sprzedaz[i].K_38, "K_38", false, ref error);

                // Testy
                if (!string.IsNullOrEmpty(error) || !string.IsNullOrEmpty(model.Sprzedaz[i].Error))
                    data[i, 0] = error + (error == "" ? "" : "\n") + model.Sprzedaz[i].Error;
            }

            return data;
        }


        /// <summary>
        /// Uses the same scheme for purchases with 14 columns. The text fields in columns B to F
        /// are passed as required and the receipt date is not. The pairs K_42/K_43 and K_44/K_45
        /// each share one required flag.
        /// </summary>
        private object[,] getZakup()
        {
            object[,] data = new object[model.Zakup.Count, 14];
            for (int i = 0; i < model.Zakup.Count; i++)
            {
                string error = "";
                data[i, 1] = TypeConverter.JpkString.ToString(model.Zakup[i].LpZakupu, "Lp Zakupu", true, ref error);
                data[i, 2] = TypeConverter.JpkString.ToString(model.Zakup[i].NazwaWystawcy, "Nazwa Wystawcy", true, ref error);
                data[i, 3] = TypeConverter.JpkString.ToString(model.Zakup[i].AdresWystawcy, "Adres Wystawcy", true, ref error);
                data[i, 4] = TypeConverter.JpkString.ToString(model.Zakup[i].NrIdWystawcy, "Nr Id Wystawcy", true, ref error);
                data[i, 5] = TypeConverter.JpkString.ToString(model.Zakup[i].NrFaktury, "Nr Faktury", true, ref error);
                data[i, 6] = TypeConverter.JpkDate.ToString(model.Zakup[i].DataWplywuFaktury, "Data Wplywu Faktury", false, ref error);
                data[i, 7] = TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_42, "K_42", isRequired(model.Zakup[i].K_42, model.Zakup[i].K_43), ref error);
                data[i, 8] = TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_43, "K_43", isRequired(model.Zakup[i].K_42, model.Zakup[i].K_43), ref error);
                data[i, 9] = TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_44, "K_44", isRequired(model.Zakup[i].K_44, model.Zakup[i].K_45), ref error);
                data[i, 10] = TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_45, "K_45", isRequired(model.Zakup[i].K_44, model.Zakup[i].K_45), ref error);
                data[i, 11] = TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_46, "K_46", false, ref error);
                data[i, 12] = TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_47, "K_47", false, ref error);
                data[i, 13] = TypeConverter.JpkKwota.ToDouble(model.Zakup[i].K_48, "K_48", false, ref error);

                // Testy
                if (!string.IsNullOrEmpty(error) || !string.IsNullOrEmpty(model.Zakup[i].Error))
                    data[i, 0] = error + (error == "" ? "" : "\n") + model.Zakup[i].Error;
            }

            return data;
        }
    }
}
