/*
 * Fills a workbook loaded from the KR Excel template with the contents of a KrModel. It writes a
 * Nagłówek sheet, a Walidacja sheet, and three tabular sheets: ZOiS, Dziennik and KontoZapis. The
 * constructor loads the template into inherited package and workbook fields. Write casts the model
 * into the model field, which every save and get method then reads, and calls the sheet writers in
 * a fixed order. Each tabular writer builds a two-dimensional array whose column 0 holds per-row
 * error text and pastes it below the sheet's last used row.
 */
using System;
using System.Windows;
using OfficeOpenXml;
using JPK.Helpers;
using JPK.Models.KR;
using JPK.TypeConverter;
using JPK.Models;

namespace JPK.Excel.Writers
{
    public class KrWriter : Writer
    {
        /// <summary>
        /// Null until Write assigns it, so the private save and get methods can only run after
        /// Write has cast the incoming model.
        /// </summary>
        private KrModel model;

        /// <summary>
        /// Stores the target path in the inherited field but loads the template named by JpkProp
        /// for JpkType.KR, not the target file, so every sheet below is written into that template
        /// package.
        /// </summary>
        public KrWriter(string xlsxPath)
        {
            this.xlsxPath = xlsxPath;
            this.excelPackage = Helper.OpenTemplate(JpkProp.Values[JpkType.KR].ExcelTempPath);
            this.excelWorkBook = this.excelPackage.Workbook;
        }

        /// <summary>
        /// Supplies no test data for KR; callers receive null.
        /// </summary>
        public override string TestData()
        {
            return null;
        }

        /// <summary>
        /// Returns true whenever it returns at all. An exception from any save method propagates
        /// unchanged, and sheets written before the failure stay modified in the package.
        /// </summary>
        public override bool Write(Model model)
        {
            bool retVal = true;


            // The cast sits outside the try block, so a model that is not a KrModel throws
            // InvalidCastException before any sheet is touched.
            this.model = (KrModel)model;

            try
            {
                this.saveNaglowek();
                this.saveWalidacja();
                //zapisz dziennik
                this.saveDziennik();
                this.saveZois();
                this.saveKontoZapis();

            }
            catch { throw; }
            return retVal;
        }

        /// <summary>
        /// Writes nothing, including the Podmiot fields, when DataWytworzeniaJPK is null.
        /// </summary>
        private void saveNaglowek()
        {
            if (model.Naglowek.DataWytworzeniaJPK == null)
            {
                return;
            }

            // Protection is switched off so the fixed cells below can be set; this method does not
            // turn it back on.
            ExcelWorksheet wsNaglowek = getWorkSheet(this.excelWorkBook, 1, "Nagłówek");
            wsNaglowek.Protection.IsProtected = false;

            AddDemoMessage(wsNaglowek);

            // Cells are addressed by fixed row and column. Header fields go to column B (rows 4 to
            // 17) and Podmiot fields to column E (rows 5 to 18), so the template layout must match
            // these positions exactly.
            wsNaglowek.Cells[5, 2].Value = model.Naglowek.KodFormularza.Value;
            wsNaglowek.Cells[6, 2].Value = model.Naglowek.KodFormularza.KodSystemowy;
            wsNaglowek.Cells[7, 2].Value = model.Naglowek.KodFormularza.WersjaSchemy;
            wsNaglowek.Cells[8, 2].Value = model.Naglowek.WariantFormularza;

            wsNaglowek.Cells[10, 2].Value = model.Naglowek.CelZlozenia;

            wsNaglowek.Cells[4, 2].Value = model.Naglowek.DataWytworzeniaJPK;
            wsNaglowek.Cells[12, 2].Value = model.Naglowek.DataOd;
            wsNaglowek.Cells[13, 2].Value = model.Naglowek.DataDo;

            wsNaglowek.Cells[15, 2].Value = model.Naglowek.DomyslnyKodWaluty;

            wsNaglowek.Cells[17, 2].Value = model.Naglowek.KodUrzedu;

            // Podmiot
            wsNaglowek.Cells[6, 5].Value = model.Podmiot.NIP;
            wsNaglowek.Cells[5, 5].Value = model.Podmiot.PelnaNazwa;
            wsNaglowek.Cells[7, 5].Value = model.Podmiot.REGON;

            wsNaglowek.Cells[18, 5].Value = model.Podmiot.KodKraju;

            wsNaglowek.Cells[17, 5].Value = model.Podmiot.Wojewodztwo;
            wsNaglowek.Cells[16, 5].Value = model.Podmiot.Powiat;
            wsNaglowek.Cells[15, 5].Value = model.Podmiot.Gmina;
            wsNaglowek.Cells[9, 5].Value = model.Podmiot.Ulica;
            wsNaglowek.Cells[10, 5].Value = model.Podmiot.NrDomu;
            wsNaglowek.Cells[11, 5].Value = model.Podmiot.NrLokalu;
            wsNaglowek.Cells[12, 5].Value = model.Podmiot.Miejscowosc;
            wsNaglowek.Cells[13, 5].Value = model.Podmiot.KodPocztowy;
            wsNaglowek.Cells[14, 5].Value = model.Podmiot.Poczta;

            CloseWorkSheet(wsNaglowek);
        }

        private void saveWalidacja()
        {
            // Unlike the other save methods, this one checks for a missing sheet. It shows a
            // localized message and returns without throwing, so Write still completes and returns
            // true.
            ExcelWorksheet wsWalidacja = getWorkSheet(this.excelWorkBook, 5, "Walidacja");
            if (wsWalidacja == null)
            {
                MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
                return;
            }
            wsWalidacja.Protection.IsProtected = false;

            // Rows 2 to 5 of column B each receive the Error text of one section: header, Podmiot,
            // Dziennik control and KontoZapis control.
            SetCellIFNotNull(wsWalidacja, 2, 2, model.Naglowek.Error);
            SetCellIFNotNull(wsWalidacja, 3, 2, model.Podmiot.Error);
            SetCellIFNotNull(wsWalidacja, 4, 2, model.DziennikCtrl.Error);
            SetCellIFNotNull(wsWalidacja, 5, 2, model.KontoZapisCtrl.Error);
            wsWalidacja.RangeWrape("B2:B5", false);

            CloseWorkSheet(wsWalidacja);
        }

        /// <summary>
        /// The 18-column array (A to R) is built before the sheet is fetched. No control totals are
        /// written for ZOiS, unlike Dziennik and KontoZapis.
        /// </summary>
        private void saveZois()
        {
            object[,] data = getZois();
            ExcelWorksheet ws = getWorkSheet(this.excelWorkBook, 2, "ZOiS");
            ws.Protection.IsProtected = false;
            if (model.Zois.Count > 0)
            {
                // The last row is computed as Count - 1 + begin so that the range has exactly as
                // many rows as the array. For example, if the last used row is 3 and there are 5
                // items, begin is 4 and the range is A4:R8.
                int begin = getLastRowId(ws) + 1;
                ws.SetRangeValue("A" + begin + ":" + "R" + (model.Zois.Count - 1 + begin), data);
                ws.RangeWrape("A" + begin + ":" + "A" + (model.Zois.Count - 1 + begin), false);
            }
            CloseWorkSheet(ws);
        }

        private void saveDziennik()
        {
            object[,] data = getDziennik();
            ExcelWorksheet wsDziennik = getWorkSheet(this.excelWorkBook, 3, "Dziennik");
            wsDziennik.Protection.IsProtected = false;
            if (model.Dziennik.Count > 0)
            {
                // Rows are appended after whatever the template already holds, so the template's
                // existing rows are kept. The range A to L matches the 12 columns built by
                // getDziennik.
                int begin = getLastRowId(wsDziennik) + 1;
                wsDziennik.SetRangeValue("A" + begin + ":" + "L" + (model.Dziennik.Count - 1 + begin), data);
                wsDziennik.RangeWrape("A" + begin + ":" + "A" + (model.Dziennik.Count - 1 + begin), false);
            }
            // The control values go to row 2, columns A and L. They are written even when the
            // Dziennik list is empty.
            SetCellIFNotNull(wsDziennik, 2, 1, model.DziennikCtrl.LiczbaWierszyDziennika);
            SetCellIFNotNull(wsDziennik, 2, 12, model.DziennikCtrl.SumaKwotOperacji);
            CloseWorkSheet(wsDziennik);
        }

        private void saveKontoZapis()
        {
            object[,] data = getKontoZapisData();

            ExcelWorksheet wsKontoZapis = getWorkSheet(this.excelWorkBook, 4, "KontoZapis");
            wsKontoZapis.Protection.IsProtected = false;
            if (model.KontoZapis.Count > 0)
            {
                // Same append rule as the other tables; columns A to M match the 13 columns built
                // by getKontoZapisData.
                int begin = getLastRowId(wsKontoZapis) + 1;
                wsKontoZapis.SetRangeValue("A" + begin + ":" + "M" + (model.KontoZapis.Count - 1 + begin), data);
                wsKontoZapis.RangeWrape("A" + begin + ":" + "A" + (model.KontoZapis.Count - 1 + begin), false);
            }
            // The control values go to row 2: the row count in column A, SumaWinien in column E
            // and SumaMa in column J. They are written whether or not any rows exist.
            SetCellIFNotNull(wsKontoZapis, 2, 1, model.KontoZapisCtrl.LiczbaWierszyKontoZapis);
            SetCellIFNotNull(wsKontoZapis, 2, 5, model.KontoZapisCtrl.SumaWinien);
            SetCellIFNotNull(wsKontoZapis, 2, 10, model.KontoZapisCtrl.SumaMa);
            CloseWorkSheet(wsKontoZapis);
        }

        /// <summary>
        /// Column 0 is left free for error text, and fields 1 to 17 follow in sheet column order.
        /// Each converter receives a label and a flag (false only for the two Podkategorii fields)
        /// and can append to the shared error string through ref.
        /// </summary>
        private object[,] getZois()
        {
            object[,] zoisData = new object[model.Zois.Count, 18];
            string error;
            for (int i = 0; i < model.Zois.Count; i++)
            {
                // Reset on every row so that messages from one row never appear on the next.
                error = "";
                zoisData[i, 1] = JpkString.ToString(model.Zois[i].KodKonta, "Kod Konta", true, ref error);
                zoisData[i, 2] = JpkString.ToString(model.Zois[i].OpisKonta, "Opis Konta", true, ref error);
                zoisData[i, 3] = JpkString.ToString(model.Zois[i].TypKonta, "Typ Konta", true, ref error);
                zoisData[i, 4] = JpkString.ToString(model.Zois[i].KodZespolu, "Kod Zespolu", true, ref error);
                zoisData[i, 5] = JpkString.ToString(model.Zois[i].OpisZespolu, "Opis Zespolu", true, ref error);
                zoisData[i, 6] = JpkString.ToString(model.Zois[i].KodKategorii, "Kod Kategorii", true, ref error);
                zoisData[i, 7] = JpkString.ToString(model.Zois[i].OpisKategorii, "Opis Kategorii", true, ref error);
                zoisData[i, 8] = JpkString.ToString(model.Zois[i].KodPodkategorii, "Kod Podkategorii", false, ref error);
                zoisData[i, 9] = JpkString.ToString(model.Zois[i].OpisPodkategorii, "Opis Podkategorii", false, ref error);
                zoisData[i, 10] = JpkKwota.ToDouble(model.Zois[i].BilansOtwarciaWinien, "Bilans Otwarcia Winien", true, ref error);
                zoisData[i, 11] = JpkKwota.ToDouble(model.Zois[i].BilansOtwarciaMa, "Bilans Otwarcia Ma", true, ref error);
                zoisData[i, 12] = JpkKwota.ToDouble(model.Zois[i].ObrotyWinien, "Obroty Winien", true, ref error);
                zoisData[i, 13] = JpkKwota.ToDouble(model.Zois[i].ObrotyMa, "Obroty Ma", true, ref error);
                zoisData[i, 14] = JpkKwota.ToDouble(model.Zois[i].ObrotyWinienNarast, "Obroty Winien Narast", true, ref error);
                zoisData[i, 15] = JpkKwota.ToDouble(model.Zois[i].ObrotyMaNarast, "Obroty Ma Narast", true, ref error);
                zoisData[i, 16] = JpkKwota.ToDouble(model.Zois[i].SaldoWinien, "Saldo Winien", true, ref error);
                zoisData[i, 17] = JpkKwota.ToDouble(model.Zois[i].SaldoMa, "Saldo Ma", true, ref error);
                // Converter messages come first, then the row's own Error. For example, "X" and
                // "Y" become "X\nY", an empty converter error with Error "Y" gives just "Y", and
                // when both are empty the cell stays null.
                if ((!string.IsNullOrEmpty(error)) || (!string.IsNullOrEmpty(model.Zois[i].Error)))
                {
                    zoisData[i, 0] = error + (error == "" ? "" : "\n") + model.Zois[i].Error;
                }
            }
            return zoisData;
        }

        private object[,] getDziennik()
        {
            // Twelve columns: index 0 for errors, indexes 1 to 5 text, 6 to 8 dates converted
            // through JpkDate, 9 and 10 text, and the amount at index 11.
            object[,] dziennikData = new object[model.Dziennik.Count, 12];
            // Initialised here and again for each row; only the per-row reset matters for the
            // error column.
            string error = "";

            for (int i = 0; i < model.Dziennik.Count; i++)
            {
                error = "";
                dziennikData[i, 1] = JpkString.ToString(model.Dziennik[i].LpZapisuDziennika, "Lp Zapisu Dziennika", true, ref error);
                dziennikData[i, 2] = JpkString.ToString(model.Dziennik[i].NrZapisuDziennika, "Nr Zapisu Dziennika", true, ref error);
                dziennikData[i, 3] = JpkString.ToString(model.Dziennik[i].OpisDziennika, "Opis Dziennika", true, ref error);
                dziennikData[i, 4] = JpkString.ToString(model.Dziennik[i].NrDowoduKsiegowego, "Nr Dowodu Ksiegowego", true, ref error);
                dziennikData[i, 5] = JpkString.ToString(model.Dziennik[i].RodzajDowodu, "Rodzaj Dowodu", true, ref error);
                dziennikData[i, 6] = JpkDate.ToString(model.Dziennik[i].DataOperacji, "Data Operacji", true, ref error);
                dziennikData[i, 7] = JpkDate.ToString(model.Dziennik[i].DataDowodu, "Data Dowodu", true, ref error);
                dziennikData[i, 8] = JpkDate.ToString(model.Dziennik[i].DataKsiegowania, "Data Ksiegowania", true, ref error);
                dziennikData[i, 9] = JpkString.ToString(model.Dziennik[i].KodOperatora, "Kod Operatora", true, ref error);
                dziennikData[i, 10] = JpkString.ToString(model.Dziennik[i].OpisOperacji, "Opis Operacji", true, ref error);
                dziennikData[i, 11] = JpkKwota.ToDouble(model.Dziennik[i].DziennikKwotaOperacji, "Dziennik Kwota Operacji", true, ref error);
                if ((!string.IsNullOrEmpty(error)) || (!string.IsNullOrEmpty(model.Dziennik[i].Error)))
                {
                    dziennikData[i, 0] = error + (error == "" ? "" : "\n") + model.Dziennik[i].Error;
                }
            }
            return dziennikData;
        }

        private object[,] getKontoZapisData()
        {
            // Thirteen columns. The flag is true only for LpZapisu, NrZapisu, KwotaWinien and
            // KwotaMa; account codes, currency amounts, currency codes and descriptions pass
            // false.
            object[,] kontoZapisData = new object[model.KontoZapis.Count, 13];
            string error = "";

            for (int i = 0; i < model.KontoZapis.Count; i++)
            {
                error = "";
                kontoZapisData[i, 1] = JpkString.ToString(model.KontoZapis[i].LpZapisu, "Lp Zapisu", true, ref error);
                kontoZapisData[i, 2] = JpkString.ToString(model.KontoZapis[i].NrZapisu, "Nr Zapisu", true, ref error);
                kontoZapisData[i, 3] = JpkString.ToString(model.KontoZapis[i].KodKontaWinien, "Kod Konta Winien", false, ref error);
                kontoZapisData[i, 4] = JpkKwota.ToDouble(model.KontoZapis[i].KwotaWinien, "Kwota Winien", true, ref error);
                kontoZapisData[i, 5] = JpkKwota.ToDouble(model.KontoZapis[i].KwotaWinienWaluta, "Kwota Winien Waluta", false, ref error);
                kontoZapisData[i, 6] = JpkString.ToString(model.KontoZapis[i].KodWalutyWinien, "Kod Waluty Winien", false, ref error);
                kontoZapisData[i, 7] = JpkString.ToString(model.KontoZapis[i].OpisZapisuWinien, "Opis Zapisu Winien", false, ref error);
                kontoZapisData[i, 8] = JpkString.ToString(model.KontoZapis[i].KodKontaMa, "Kod Konta Ma", false, ref error);
                kontoZapisData[i, 9] = JpkKwota.ToDouble(model.KontoZapis[i].KwotaMa, "Kwota Ma", true, ref error);
                kontoZapisData[i, 10] = JpkKwota.ToDouble(model.KontoZapis[i].KwotaMaWaluta, "Kwota Ma Waluta", false, ref error);
                kontoZapisData[i, 11] = JpkString.ToString(model.KontoZapis[i].KodWalutyMa, "Kod Waluty Ma", false, ref error);
                kontoZapisData[i, 12] = JpkString.ToString(model.KontoZapis[i].OpisZapisuMa, "Opis Zapisu Ma", false, ref error);

                // Merged into column 0 by the same rule as in getZois: a newline only when both
                // parts exist, and nothing written when neither does.
                if ((!string.IsNullOrEmpty(error)) || (!string.IsNullOrEmpty(model.KontoZapis[i].Error)))
                {
                    kontoZapisData[i, 0] = error + (error == "" ? "" : "\n") + model.KontoZapis[i].Error;
                }
            }
            return kontoZapisData;
        }
    }
}
