/*
 * Fills a V7M Excel template with the data of a VatModel and checks the filled workbook for
 * repeated sales and purchase document numbers. The constructor loads the template into
 * excelPackage and excelWorkBook. Write casts its argument into the model field, then fills the
 * header, declaration, validation, sales and purchase sheets in that order. The private save
 * methods all read that field, so they depend on Write having set it first. TestData reads data
 * rows from row 6 down on the sales and purchase sheets and joins the localized duplicate messages
 * of both checks.
 */
using JPK.Excel;
using JPK.Helpers;
using JPK.Models;
using JPK.Models.VAT3;
using JPK.TypeConverter;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace JPK.Excel.Writers
{
    /// <summary>
    /// Writer danych VAT3m do VAT7m
    /// </summary>
    public class V7MFromVat3Writer : Writer
    {

        /// <summary>
        /// Only Write assigns this field; every save and get method below dereferences it.
        /// </summary>
        VatModel model;
        #region Constructors

        /// <summary>
        /// Konstruktor writera do jpk vat 7m
        /// </summary>
        /// <param name="xlsxPath">sciezka pliku</param>
        public V7MFromVat3Writer(String xlsxPath)
        {
            // Only stored here; nothing in this class reads it back.
            this.xlsxPath = xlsxPath;
            // The workbook comes from the template path registered for JpkType.V7M, and every
            // sheet method works on excelWorkBook taken from this package.
            this.excelPackage = Helper.OpenTemplate(JpkProp.Values[JpkType.V7M].ExcelTempPath);
            this.excelWorkBook = excelPackage.Workbook;
        }


        #endregion

        #region Functions


        #region Private Validation
        /// <summary>
        /// Walidacja arkusza sprzedaż
        /// </summary>
        /// <returns></returns>
        public string TestSprzedaz()
        {
            // The sheet is unprotected before it is read, as every other sheet method also does.
            ExcelWorksheet wsSprzedaz = getWorkSheet(excelWorkBook, 3, "Sprzedaż");
            wsSprzedaz.Protection.IsProtected = false;

            int ls = getLastRowId(wsSprzedaz);

            List<String> il = new List<string>();
            // Data rows start at row 6, so the sheet is read only when its last used row is past
            // the fixed header rows.
            if (ls > 4)
            {
                //Wartrość maksymalna zmiennych
                object[,] valueArray = wsSprzedaz.GetRange($"F6:F{ls}") as object[,];

                for (int i = 0; i <= valueArray.GetLength(0) - 1; i++)
                {
                    // An empty cell adds a null entry to the list.
                    il.Add(valueArray[i, 0]?.ToString());
                }
            }
            // Keeps one copy of each value that occurs more than once. For example, F6..F9 =
            // "F/1", "F/2", "F/1", "F/1" yields only "F/1".
            var query = from item in il
                        group item by item into g
                        where g.Count() > 1
                        select g.Key
                        ;

            // The duplicates are materialized before the sheet is closed.
            List<string> duplikat = query.ToList();
            CloseWorkSheet(wsSprzedaz);

            if (duplikat.Count == 0)
            {
                // Returning null lets TestData concatenate the two results directly, because C#
                // string concatenation treats null as empty.
                return null;
            }

            // Lists every repeated column F value once, joined with ", ", under a localized
            // heading. Aggregate is safe here because this line runs only when at least one
            // duplicate exists.
            return LanguageHelper.getName("walidacja_vat_duplikat_sprzedaz") + " \n" + duplikat.Aggregate((i, j) => i + ", " + j) + "\n";

        }


        /// <summary>
        /// Walidacja arkusza zakup
        /// </summary>
        /// <returns></returns>
        public string TestZakup()
        {
            ExcelWorksheet wsZakup = getWorkSheet(excelWorkBook, 4, "Zakup");
            wsZakup.Protection.IsProtected = false;

            int lz = getLastRowId(wsZakup);

            List<String> il = new List<string>();
            if (lz > 4)
            {
                //Wartrość maksymalna zmiennych
                object[,] valueArray = wsZakup.GetRangeAsArray($"D6:F{lz}");

                for (int i = 0; i <= valueArray.GetLength(0) - 1; i++)
                {
                    // Each entry joins column F (index 2) and column D (index 0) around a
                    // localized separator, so a purchase counts as a duplicate only when both
                    // values repeat in another row.
                    il.Add(valueArray[i, 2]?.ToString() + LanguageHelper.getName("walidacja_vat_duplikat_zakup_2") + valueArray[i, 0]?.ToString());
                }
            }
            // This is the same grouping as in TestSprzedaz, applied to the combined F and D keys.
            var query = from item in il
                        group item by item into g
                        where g.Count() > 1
                        select g.Key
                        ;

            List<string> duplikat = query.ToList();
            CloseWorkSheet(wsZakup);

            if (duplikat.Count == 0)
            {
                return null;
            }

            // The message has the same shape as the sales message, with a purchase heading and
            // keys that contain the separator text.
            return LanguageHelper.getName("walidacja_vat_duplikat_zakup") + " \n" + duplikat.Aggregate((i, j) => i + ", " + j) + "\n";
        }
        /// <summary>
        /// Walidacja danych
        /// </summary>
        /// <returns>komunikaty o duplikatach lub pusty tekst, jeżeli dane są poprawne</returns>
        public override String TestData()
        {
            // Both checks passing gives null + null, which is "" here; one failing check gives
            // just its own message, and both failing give sales text followed by purchase text.
            return TestSprzedaz() + TestZakup();
        }


        #endregion

        #region Public
        /// <summary>
        /// Zapis danych do Excel
        /// </summary>
        public override bool Write(Model model)
        {
            // A model that is not a VatModel throws InvalidCastException here, before any sheet is
            // touched.
            this.model = ((VatModel)model);
            // b is never changed, so Write either returns true or throws.
            bool b = true;
            // The catch only rethrows, so a failure in one step skips the later steps and leaves
            // the earlier sheets already filled.
            try
            {
                // Header, declaration, validation, sales and purchases are filled in this order,
                // each one opening and closing its own sheet.
                saveNaglowek();
                saveDeklaracja();
                saveWalidacja();
                saveSprzedaz();
                saveZakup();
            }
            catch
            {
                throw;
            }
            return b;
        }
        #endregion

        #region Private
        private void saveNaglowek()
        {
            // When DataWytworzeniaJPK is null, the whole header sheet is left as in the template,
            // including the subject fields.
            if (model.Naglowek.DataWytworzeniaJPK != null)
            {
                var ws = getWorkSheet(excelWorkBook, 1, "Nagłówek");
                ws.Protection.IsProtected = false;
                AddDemoMessage(ws);
                // EPPlus Cells take 1-based row and column, so these values go to B4, B10, B12,
                // B13, B15 and B16.
                ws.Cells[4, 2].Value = model.Naglowek.DataWytworzeniaJPK;
                ws.Cells[10, 2].Value = model.Naglowek.CelZlozenia;
                ws.Cells[12, 2].Value = model.Naglowek.Rok;
                ws.Cells[13, 2].Value = model.Naglowek.Miesiac;
                ws.Cells[15, 2].Value = model.Naglowek.NazwaSystemu;
                ws.Cells[16, 2].Value = model.Naglowek.KodUrzedu;
                //Podmiot
                ws.Cells[13, 5].Value = model.Podmiot.PelnaNazwa;
                // Subject data goes to column E, rows 13 to 21, with the full name above the
                // personal fields.
                ws.Cells[15, 5].Value = model.Podmiot.ImiePierwsze;
                ws.Cells[16, 5].Value = model.Podmiot.Nazwisko;
                ws.Cells[17, 5].Value = model.Podmiot.DataUrodzenia;
                ws.Cells[19, 5].Value = model.Podmiot.NIP;
                ws.Cells[20, 5].Value = model.Podmiot.Email;
                ws.Cells[21, 5].Value = model.Podmiot.Telefon;

                CloseWorkSheet(ws);
            }
        }
        private void saveWalidacja()
        {
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 5, "Walidacja");
            // A missing validation sheet is reported to the user and skipped, and Write still goes
            // on to sales and purchases.
            if (ws == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }

            ws.Protection.IsProtected = false;

            // The error texts go to B2, B3, B6 and B8, matching the range B2:B8 that is formatted
            // below.
            SetCellIFNotNull(ws, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(ws, 3, 2, model.Podmiot.Error);
            SetCellIFNotNull(ws, 6, 2, model.SprzedazCtrl.Error);
            SetCellIFNotNull(ws, 8, 2, model.ZakupCtrl.Error);

            ws.RangeWrape("B2:B8", false);
            CloseWorkSheet(ws);
        }
        private void saveDeklaracja()
        {
            // The array is built before the sheet is opened, and its 55 by 2 shape matches C3:D57.
            Object[,] d = getDeklaracja();
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 2, "Deklaracja");

            // The password is assigned to the sheet's protection settings, but the sheet stays
            // unprotected while it is written.
            ws.Protection.SetPassword(AppConfig.Password);
            ws.Protection.IsProtected = false;

            ws.SetRangeValue("C3:D57", d);

            CloseWorkSheet(ws);
        }
        private void saveSprzedaz()
        {
            Object[,] d = getSprzedaz();
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 3, "Sprzedaż");

            ws.Protection.SetPassword(AppConfig.Password);
            ws.Protection.IsProtected = false;

            // When there are no sales rows, the empty array is not written and only the control
            // totals are set.
            if (model.Sprzedaz.Count > 0)
            {
                // New rows are appended after the last used row; for example, last row 5 and 3
                // sales give lr 6 and the range A6:BM8.
                int lr = getLastRowId(ws) + 1;
                ws.SetRangeValue($"A{lr}:BM{model.Sprzedaz.Count + lr - 1}", d);
                ws.RangeWrape($"A{lr}:A{model.Sprzedaz.Count + lr - 1}", false);
            }
            // The control row count goes to A2 and the tax total goes to B2.
            SetCellIFNotNull(ws, 2, 1, model.SprzedazCtrl.LiczbaWierszySprzedazy);
            SetCellIFNotNull(ws, 2, 2, model.SprzedazCtrl.PodatekNalezny);
            CloseWorkSheet(ws);
        }
        private void saveZakup()
        {
            Object[,] d = getZakup();
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 4, "Zakup");

            ws.Protection.IsProtected = false;

            if (model.Zakup.Count > 0)
            {
                // A through T is 20 columns, which matches the width of the array from getZakup;
                // the row range is computed the same way as for sales.
                int lr = getLastRowId(ws) + 1;
                ws.SetRangeValue($"A{lr}:T{model.Zakup.Count + lr - 1}", d);
                ws.RangeWrape($"A{lr}:A{model.Zakup.Count + lr - 1}", false);
            }
            // The purchase control values go to the same cells, A2 and B2, as the sales ones do on
            // their sheet.
            SetCellIFNotNull(ws, 2, 1, model.ZakupCtrl.LiczbaWierszyZakupow);
            SetCellIFNotNull(ws, 2, 2, model.ZakupCtrl.PodatekNaliczony);
            CloseWorkSheet(ws);
        }

        private Object[,] getDeklaracja()
        {

            // The array is returned as created, so C3:D57 is written with null values.
            Object[,] r = new Object[55, 2];
            return r;
        }
        private Object[,] getSprzedaz()
        {
            // Index 0 (column A) holds the row's messages; index 2 and the indexes from 8 to 35
            // are never assigned and stay null.
            Object[,] d = new Object[model.Sprzedaz.Count, 64];

            for (int i = 0; i < model.Sprzedaz.Count; i++)
            {
                // Each converter call gets the field label and a required flag, and adds any
                // message about that field to w through the ref parameter.
                string w = "";
                d[i, 1] = JpkString.ToString(model.Sprzedaz[i].LpSprzedazy, "Lp Sprzedazy", true, ref w);
                d[i, 3] = JpkString.ToString(model.Sprzedaz[i].NrKontrahenta, "Nr Kontrahenta", true, ref w);
                d[i, 4] = JpkString.ToString(model.Sprzedaz[i].NazwaKontrahenta, "Nazwa Kontrahenta", true, ref w);
                d[i, 5] = JpkString.ToString(model.Sprzedaz[i].DowodSprzedazy, "Dowod Sprzedazy", true, ref w);
                d[i, 6] = JpkDate.ToString(model.Sprzedaz[i].DataWystawienia, "Data Wystawienia", true, ref w);
                d[i, 7] = JpkDate.ToString(model.Sprzedaz[i].DataSprzedazy, "Data Sprzedazy", false, ref w);
                d[i, 36] = JpkKwota.ToDouble(model.Sprzedaz[i].K_10, "K_10", false, ref w);
                d[i, 37] = JpkKwota.ToDouble(model.Sprzedaz[i].K_11, "K_11", false, ref w);
                d[i, 38] = JpkKwota.ToDouble(model.Sprzedaz[i].K_12, "K_12", false, ref w);
                d[i, 39] = JpkKwota.ToDouble(model.Sprzedaz[i].K_13, "K_13", false, ref w);
                d[i, 40] = JpkKwota.ToDouble(model.Sprzedaz[i].K_14, "K_14", false, ref w);
                // Fields come in pairs (K_15/K_16, K_17/K_18 and so on), and both members of a
                // pair get the same required flag computed from the pair's two values.
                d[i, 41] = JpkKwota.ToDouble(model.Sprzedaz[i].K_15, "K_15", isRequired(model.Sprzedaz[i].K_15, model.Sprzedaz[i].K_16), ref w);
                d[i, 42] = JpkKwota.ToDouble(model.Sprzedaz[i].K_16, "K_16", isRequired(model.Sprzedaz[i].K_15, model.Sprzedaz[i].K_16), ref w);
                d[i, 43] = JpkKwota.ToDouble(model.Sprzedaz[i].K_17, "K_17", isRequired(model.Sprzedaz[i].K_17, model.Sprzedaz[i].K_18), ref w);
                d[i, 44] = JpkKwota.ToDouble(model.Sprzedaz[i].K_18, "K_18", isRequired(model.Sprzedaz[i].K_17, model.Sprzedaz[i].K_18), ref w);
                d[i, 45] = JpkKwota.ToDouble(model.Sprzedaz[i].K_19, "K_19", isRequired(model.Sprzedaz[i].K_19, model.Sprzedaz[i].K_20), ref w);
                d[i, 46] = JpkKwota.ToDouble(model.Sprzedaz[i].K_20, "K_20", isRequired(model.Sprzedaz[i].K_19, model.Sprzedaz[i].K_20), ref w);
                d[i, 47] = JpkKwota.ToDouble(model.Sprzedaz[i].K_21, "K_21", false, ref w);
                d[i, 48] = JpkKwota.ToDouble(model.Sprzedaz[i].K_22, "K_22", false, ref w);
                d[i, 49] = JpkKwota.ToDouble(model.Sprzedaz[i].K_23, "K_23", isRequired(model.Sprzedaz[i].K_23, model.Sprzedaz[i].K_24), ref w);
                d[i, 50] = JpkKwota.ToDouble(model.Sprzedaz[i].K_24, "K_24", isRequired(model.Sprzedaz[i].K_23, model.Sprzedaz[i].K_24), ref w);
                d[i, 51] = JpkKwota.ToDouble(model.Sprzedaz[i].K_25, "K_25", isRequired(model.Sprzedaz[i].K_25, model.Sprzedaz[i].K_26), ref w);
                d[i, 52] = JpkKwota.ToDouble(model.Sprzedaz[i].K_26, "K_26", isRequired(model.Sprzedaz[i].K_25, model.Sprzedaz[i].K_26), ref w);
                d[i, 53] = JpkKwota.ToDouble(model.Sprzedaz[i].K_27, "K_27", isRequired(model.Sprzedaz[i].K_27, model.Sprzedaz[i].K_28), ref w);
                d[i, 54] = JpkKwota.ToDouble(model.Sprzedaz[i].K_28, "K_28", isRequired(model.Sprzedaz[i].K_27, model.Sprzedaz[i].K_28), ref w);
                d[i, 55] = JpkKwota.ToDouble(model.Sprzedaz[i].K_29, "K_29", isRequired(model.Sprzedaz[i].K_29, model.Sprzedaz[i].K_30), ref w);
                d[i, 56] = JpkKwota.ToDouble(model.Sprzedaz[i].K_30, "K_30", isRequired(model.Sprzedaz[i].K_29, model.Sprzedaz[i].K_30), ref w);
                d[i, 57] = JpkKwota.ToDouble(model.Sprzedaz[i].K_32, "K_32", isRequired(model.Sprzedaz[i].K_32, model.Sprzedaz[i].K_33), ref w);
                d[i, 58] = JpkKwota.ToDouble(model.Sprzedaz[i].K_33, "K_33", isRequired(model.Sprzedaz[i].K_32, model.Sprzedaz[i].K_33), ref w);
                d[i, 59] = JpkKwota.ToDouble(model.Sprzedaz[i].K_36, "K_36", false, ref w);
                d[i, 60] = JpkKwota.ToDouble(model.Sprzedaz[i].K_37, "K_37", false, ref w);
                d[i, 61] = JpkKwota.ToDouble(model.Sprzedaz[i].K_38, "K_38", false, ref w);
                d[i, 62] = JpkKwota.ToDouble(model.Sprzedaz[i].K_39, "K_39", false, ref w);

                // Messages are written only when the conversion or the model row reported
                // something, so clean rows leave column A null.
                if (!string.IsNullOrEmpty(w) || !string.IsNullOrEmpty(model.Sprzedaz[i].Error))
                {
                    // For example, w = "a" and Error = "b" give "a\nb", while w = "" and Error =
                    // "b" give just "b" with no leading newline.
                    d[i, 0] = w + (w == "" ? "" : "\n") + model.Sprzedaz[i].Error;
                }
            }

            return d;
        }
        private Object[,] getZakup()
        {

            // It has 20 columns, A to T, with index 0 again reserved for the row's messages.
            Object[,] d = new Object[model.Zakup.Count, 20];

            for (int i = 0; i < model.Zakup.Count; i++)
            {
                string w = "";
                // The identifying fields mirror the sales layout at indexes 1 and 3 to 7; the
                // amounts start at index 11.
                d[i, 1] = JpkString.ToString(model.Zakup[i].LpZakupu, "Lp Zakupu", true, ref w);
                d[i, 3] = JpkString.ToString(model.Zakup[i].NrDostawcy, "Nr Dostawcy", true, ref w);
                d[i, 4] = JpkString.ToString(model.Zakup[i].NazwaDostawcy, "Nazwa Dostawcy", true, ref w);
                d[i, 5] = JpkString.ToString(model.Zakup[i].DowodZakupu, "Dowod Zakupu", true, ref w);
                d[i, 6] = JpkDate.ToString(model.Zakup[i].DataZakupu, "Data Zakupu", true, ref w);
                d[i, 7] = JpkDate.ToString(model.Zakup[i].DataWplywu, "Data Wplywu", false, ref w);
                // K_43/K_44 and K_45/K_46 are paired like the sales amounts, while K_47 to K_50
                // are never required.
                d[i, 11] = JpkKwota.ToDouble(model.Zakup[i].K_43, "K_43", isRequired(model.Zakup[i].K_43, model.Zakup[i].K_44), ref w);
                d[i, 12] = JpkKwota.ToDouble(model.Zakup[i].K_44, "K_44", isRequired(model.Zakup[i].K_43, model.Zakup[i].K_44), ref w);
                d[i, 13] = JpkKwota.ToDouble(model.Zakup[i].K_45, "K_45", isRequired(model.Zakup[i].K_45, model.Zakup[i].K_46), ref w);
                d[i, 14] = JpkKwota.ToDouble(model.Zakup[i].K_46, "K_46", isRequired(model.Zakup[i].K_45, model.Zakup[i].K_46), ref w);
                d[i, 15] = JpkKwota.ToDouble(model.Zakup[i].K_47, "K_47", false, ref w);
                d[i, 16] = JpkKwota.ToDouble(model.Zakup[i].K_48, "K_48", false, ref w);
                d[i, 17] = JpkKwota.ToDouble(model.Zakup[i].K_49, "K_49", false, ref w);
                d[i, 18] = JpkKwota.ToDouble(model.Zakup[i].K_50, "K_50", false, ref w);

                if (!string.IsNullOrEmpty(w) || !string.IsNullOrEmpty(model.Zakup[i].Error))
                {
                    // The messages are combined the same way as in getSprzedaz, with a newline
                    // only when w is not empty.
                    d[i, 0] = w + (w == "" ? "" : "\n") + model.Zakup[i].Error;
                }
            }

            return d;
        }

        #endregion

        #endregion

    }
}
