/*
 * Reads a KR-type JPK workbook with EPPlus into a KrModel and writes the outcome back into the
 * same file. ReadExcel opens the package and fills the model in a fixed order: header and entity
 * first, then the Dziennik, ZOiS and KontoZapis sheets, then the error summary on the Walidacja
 * sheet, before saving. The row-based sheets share one pattern. Each unprotects the sheet, clears
 * the old status columns and finds the last row, with data starting at row 5. It then converts
 * every cell through the Jpk converters, which collect messages in a ref string, writes a per-row
 * report into column A (or A:B) and puts the control totals in row 2. All methods share the model
 * and excelWorkBook fields, and any failure ends up in model.Naglowek.HasError.
 */
using System;
using System.IO;
using OfficeOpenXml;
using System.Windows;
using JPK.Helpers;
using JPK.Models;
using JPK.Models.KR;
using JPK.TypeConverter;


namespace JPK.Excel.Readers
{
	public class KrReader : Reader
	{
		/// <summary>
		/// Built anew by each ReadExcel call and handed out by getModel; it stays null until
		/// ReadExcel has run.
		/// </summary>
		KrModel model;


		public KrReader(string xlsxPath)
		{
			this.xlsxPath = xlsxPath;
		}

		/// <summary>
		/// This reader supplies no test data and returns null.
		/// </summary>
		public override string TestData()
		{
			return null;
		}

		protected override bool ReadExcel()
		{
			model = new KrModel();

			// The package is opened on the source path and saved at the end, so the timestamp, row
			// reports and totals written during reading land in the user's workbook.
			excelPackage = new ExcelPackage(new FileInfo(xlsxPath));
			excelWorkBook = excelPackage.Workbook;
			// getNaglowek runs first because it assigns Naglowek.Error outright; the later sheet
			// readers only append to it or set their own Error fields.
			getNaglowek();
			getDziennik();
			getZois();
			getKontoZapis();
			saveWalidacja();
			excelPackage.Save();
			// Returns true when errors were flagged; the workbook is saved either way, so the user
			// can see the reports.
			return model.Naglowek.HasError;
		}

		private void saveWalidacja()
		{
			// If the Walidacja sheet is missing, the user is told and no summary is written, but
			// ReadExcel still saves the other changes.
			ExcelWorksheet sheetWalidacja = getWorkSheet(excelWorkBook, 5, "Walidacja");
			if (sheetWalidacja == null)
			{
				MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
				return;
			}
			sheetWalidacja.Protection.IsProtected = false;
			// Rows 2 to 5 of column B receive the four collected error texts. ZOiS errors are
			// appended to Naglowek.Error, so they appear in B2.
			sheetWalidacja.Cells[2, 2].Value = this.model.Naglowek.Error;
			sheetWalidacja.Cells[3, 2].Value = this.model.Podmiot.Error;
			sheetWalidacja.Cells[4, 2].Value = this.model.DziennikCtrl.Error;
			sheetWalidacja.Cells[5, 2].Value = this.model.KontoZapisCtrl.Error;
			sheetWalidacja.RangeWrape("B2:B5");
			CloseWorkSheet(sheetWalidacja);
		}

		private void getNaglowek()
		{
			ExcelWorksheet ws = getWorkSheet(excelWorkBook, 1, "Nagłówek");
			// Protection is lifted so that the generation date can be written into B4.
			ws.Protection.IsProtected = false;

			// Each converter call appends its message to error through the ref parameter, so one
			// string collects every problem in the header block.
			string error = "";
			model.Naglowek.KodFormularza.Value = JpkString.ToString(ws.GetRange("B5"), "Kod Formularza", true, ref error);
			model.Naglowek.KodFormularza.KodSystemowy = JpkString.ToString(ws.GetRange("B6"), "Kod Systemowy", true, ref error);
			model.Naglowek.KodFormularza.WersjaSchemy = JpkString.ToString(ws.GetRange("B7"), "Wersja Schemy", true, ref error);

			model.Naglowek.WariantFormularza = JpkString.ToString(ws.GetRange("B8"), "Wariant Formularza", true, ref error);
			model.Naglowek.CelZlozenia = JpkString.ToString(ws.GetRange("B10"), "Cel Zlozenia", true, ref error);

			// The generation date is taken from the clock at read time, not from the sheet, and is
			// echoed into B4.
			model.Naglowek.DataWytworzeniaJPK = JpkDate.ToString(DateTime.Now);
			ws.SetRangeValue("B4", model.Naglowek.DataWytworzeniaJPK);

			model.Naglowek.DataOd = JpkDate.ToString(ws.GetRange("B12"), "Data Od", true, ref error);
			model.Naglowek.DataDo = JpkDate.ToString(ws.GetRange("B13"), "Data Do", true, ref error);
			model.Naglowek.DomyslnyKodWaluty = JpkString.ToString(ws.GetRange("B15"), "DomyslnyKodWaluty", true, ref error);
			model.Naglowek.KodUrzedu = JpkString.ToString(ws.GetRange("B17"), "Kod Urzedu", true, ref error);

			// Header messages are stored, then error is reset so that the entity fields below
			// collect their messages separately into Podmiot.Error.
			if (error != "")
			{
				model.Naglowek.Error = error;
				model.Naglowek.HasError = true;
				error = "";
			}
			model.Podmiot.NIP = JpkString.ToString(ws.GetRange("E6"), "NIP", true, ref error);
			model.Podmiot.PelnaNazwa = JpkString.ToString(ws.GetRange("E5"), "Pelna Nazwa", true, ref error);
			model.Podmiot.REGON = JpkString.ToString(ws.GetRange("E7"), "REGON", false, ref error);

			model.Podmiot.KodKraju = JpkString.ToString(ws.GetRange("E18"), "Kod Kraju", true, ref error);
			model.Podmiot.Wojewodztwo = JpkString.ToString(ws.GetRange("E17"), "Wojewodztwo", true, ref error);
			model.Podmiot.Powiat = JpkString.ToString(ws.GetRange("E16"), "Powiat", true, ref error);
			model.Podmiot.Gmina = JpkString.ToString(ws.GetRange("E15"), "Gmina", true, ref error);
			model.Podmiot.Ulica = JpkString.ToString(ws.GetRange("E9"), "Ulica", false, ref error);

			model.Podmiot.NrDomu = JpkString.ToString(ws.GetRange("E10"), "Nr Domu", true, ref error);
			model.Podmiot.NrLokalu = JpkString.ToString(ws.GetRange("E11"), "Nr Lokalu", false, ref error);
			model.Podmiot.Miejscowosc = JpkString.ToString(ws.GetRange("E12"), "Miejscowosc", true, ref error);

			model.Podmiot.KodPocztowy = JpkString.ToString(ws.GetRange("E13"), "Kod Pocztowy", true, ref error);
			model.Podmiot.Poczta = JpkString.ToString(ws.GetRange("E14"), "Poczta", true, ref error);

			// Entity errors also set Naglowek.HasError, because that flag alone decides
			// ReadExcel's result.
			if (error != "")
			{
				model.Podmiot.Error = error;
				model.Naglowek.HasError = true;
			}
			CloseWorkSheet(ws);

			// Outside demo mode, a NIP missing from the licence list is an error. Its message is
			// appended after the header text already stored.
			if (!AppConfig.Client.NipList.Contains(model.Podmiot.NIP) && !AppConfig.Client.IsDemo)
			{
				model.Naglowek.HasError = true;
				model.Naglowek.Error += LanguageHelper.getName("msg", "brak_nip_w_licencji");
			}
		}

		private void getZois()
		{
			string error = "";
			ExcelWorksheet ws = getWorkSheet(excelWorkBook, 2, "ZOiS");
			ws.Protection.IsProtected = false;
			int lineNo = getLastRowId(ws);
			// When rows exist beyond the header, the report column is cleared and the last row is
			// measured again, so the range is taken after the old report cells are gone.
			if (lineNo > 4)
			{
				ws.RangeClear("A5:A" + lineNo);
				lineNo = getLastRowId(ws);
			}
			// A last row of 4 means no data rows below the header, and the sheet is reported as
			// requiring an entry.
			if (lineNo == 4)
			{
				model.Naglowek.HasError = true;
				error += LanguageHelper.getName("msg", "wymagany_wpis") + "ZOiS." + "\n";
			}
			else
			{
				// In demo mode, reading is capped. For example, with DemoCreatorLinesNo = 10 and
				// data up to row 50, lineNo becomes 14 and only rows 5 to 14 are read.
				if (AppConfig.Client.IsDemo && lineNo > 4 + AppConfig.DemoCreatorLinesNo)
				{
					lineNo = 4 + AppConfig.DemoCreatorLinesNo;
				}

				// Columns B to R give 17 cells per row, matching indices 0 to 16 below; report
				// holds one status cell per row.
				object[,] oRange = ws.GetRangeAsArray("B5:R" + lineNo);
				object[,] report = new object[oRange.GetLength(0), 1];
				for (int i = 0; i < oRange.GetLength(0); i++)
				{
					// localError is per row, so each row's report shows only its own problems.
					string localError = "";
					ZoisItem zoisItem = new ZoisItem();
					zoisItem.KodKonta = JpkString.ToString(oRange[i, 0], "Kod Konta", true, ref localError);
					zoisItem.OpisKonta = JpkString.ToString(oRange[i, 1], "Opis Konta", true, ref localError);
					zoisItem.TypKonta = JpkString.ToString(oRange[i, 2], "Typ Konta", true, ref localError);
					zoisItem.KodZespolu = JpkString.ToString(oRange[i, 3], "Kod Zespolu", true, ref localError);
					zoisItem.OpisZespolu = JpkString.ToString(oRange[i, 4], "Opis Zespolu", true, ref localError);
					zoisItem.KodKategorii = JpkString.ToString(oRange[i, 5], "Kod Kategorii", true, ref localError);
					zoisItem.OpisKategorii = JpkString.ToString(oRange[i, 6], "Opis Kategorii", true, ref localError);
					zoisItem.KodPodkategorii = JpkString.ToString(oRange[i, 7], "Kod Podkategorii", false, ref localError);
					zoisItem.OpisPodkategorii = JpkString.ToString(oRange[i, 8], "Opis Podkategorii", false, ref localError);

					zoisItem.BilansOtwarciaWinien = JpkKwota.ToString(oRange[i, 9], "Bilans Otwarcia Winien", true, ref localError);
					zoisItem.BilansOtwarciaMa = JpkKwota.ToString(oRange[i, 10], "Bilans Otwarcia Ma", true, ref localError);
					zoisItem.ObrotyWinien = JpkKwota.ToString(oRange[i, 11], "Obroty Winien", true, ref localError);
					zoisItem.ObrotyMa = JpkKwota.ToString(oRange[i, 12], "Obroty Ma", true, ref localError);
					zoisItem.ObrotyWinienNarast = JpkKwota.ToString(oRange[i, 13], "Obroty Winien Narast", true, ref localError);
					zoisItem.ObrotyMaNarast = JpkKwota.ToString(oRange[i, 14], "Obroty Ma Narast", true, ref localError);
					zoisItem.SaldoWinien = JpkKwota.ToString(oRange[i, 15], "Saldo Winien", true, ref localError);
					zoisItem.SaldoMa = JpkKwota.ToString(oRange[i, 16], "Saldo Ma", true, ref localError);

					// Passes the row's messages, the report array and the header model to
					// SetErrorColumn, which handles row i of the report.
					SetErrorColumn(ws, model.Naglowek, report, i, localError);
					model.Zois.Add(zoisItem);
				}
				// The target range ends at the last data row, matching the rows report holds.
				ws.SetRangeValue("A5:A" + lineNo, report);
				ws.RangeWrape("A5:A" + lineNo);
			}

			if (error != "")
			{
				model.Naglowek.Error += error;
				model.Naglowek.HasError = true;
			}
			CloseWorkSheet(ws);
		}

		private void getDziennik()
		{
			string error = "";
			ExcelWorksheet ws = getWorkSheet(this.excelWorkBook, 3, "Dziennik");
			ws.Protection.IsProtected = false;
			int lineNo = getLastRowId(ws);
			if (lineNo > 4)
			{
				// Here the report spans two columns, A and B, cleared before the row range is
				// measured again.
				ws.RangeClear("A5:B" + lineNo);
				lineNo = getLastRowId(ws);
			}
			if (lineNo == 4)
			{
				model.Naglowek.HasError = true;
				error += LanguageHelper.getName("msg", "wymagany_wpis") + "Dziennik." + "\n";
			}
			else
			{
				if (AppConfig.Client.IsDemo && lineNo > 4 + AppConfig.DemoCreatorLinesNo)
				{
					lineNo = 4 + AppConfig.DemoCreatorLinesNo;
				}

				double SumaKwotOperacji = 0;
				// Columns C to L give 10 cells per row, matching indices 0 to 9.
				var oRange = ws.GetRange("C5:L" + lineNo) as object[,];
				object[,] report = new object[oRange.GetLength(0), 2];

				for (int i = 0; i < oRange.GetLength(0); i++)
				{
					DziennikItem dziennikItem = new DziennikItem();
					string localError = "";
					// The ordinal is generated as a 1-based counter from the loop, not read from
					// the sheet.
					dziennikItem.LpZapisuDziennika = (1 + i).ToString();
					dziennikItem.NrZapisuDziennika = JpkString.ToString(oRange[i, 0], "Nr Zapisu Dziennika", true, ref localError);
					dziennikItem.OpisDziennika = JpkString.ToString(oRange[i, 1], "Opis Dziennika", true, ref localError);
					dziennikItem.NrDowoduKsiegowego = JpkString.ToString(oRange[i, 2], "Nr Dowodu Ksiegowego", true, ref localError);
					dziennikItem.RodzajDowodu = JpkString.ToString(oRange[i, 3], "Rodzaj Dowodu", true, ref localError);

					dziennikItem.DataOperacji = JpkDate.ToString(oRange[i, 4], "Data Operacji", true, ref localError);
					dziennikItem.DataDowodu = JpkDate.ToString(oRange[i, 5], "Data Dowodu", true, ref localError);

					dziennikItem.DataKsiegowania = JpkDate.ToString(oRange[i, 6], "Data Ksiegowania", true, ref localError);
					dziennikItem.KodOperatora = JpkString.ToString(oRange[i, 7], "Kod Operatora", true, ref localError);
					dziennikItem.OpisOperacji = JpkString.ToString(oRange[i, 8], "Opis Operacji", true, ref localError);
					dziennikItem.DziennikKwotaOperacji = JpkKwota.ToString(oRange[i, 9], "Dziennik Kwota Operacji", true, ref localError);

					SetErrorAndNoColumn(ws, model.Naglowek, report, i, localError);
					// The total is built from the already converted amount string. For example,
					// amounts 100.50 and 20 give SumaKwotOperacji 120.5.
					Double dbl = Converters.ToDouble(dziennikItem.DziennikKwotaOperacji);
					SumaKwotOperacji += dbl;

					model.Dziennik.Add(dziennikItem);
				}
				// The two-column report lands in A:B for the rows read; only column A is wrapped.
				ws.SetRangeValue("A5:B" + lineNo, report);
				ws.RangeWrape("A5:A" + lineNo);
				// The control count is the number of items added, so under the demo cap it counts
				// only the capped rows.
				model.DziennikCtrl.LiczbaWierszyDziennika = model.Dziennik.Count.ToString();
				model.DziennikCtrl.SumaKwotOperacji = JpkKwota.ToString(SumaKwotOperacji, "Suma Kwot Operacji", true, ref error);
				// The row count goes to A2 and the amount total to L2, above the amount column.
				ws.Cells[2, 1].Value = model.DziennikCtrl.LiczbaWierszyDziennika;
				ws.Cells[2, 12].Value = JpkKwota.ToDouble(model.DziennikCtrl.SumaKwotOperacji);
			}

			if (error != "")
			{
				// Dziennik-level messages are stored on DziennikCtrl and surface in cell B4 of
				// Walidacja.
				model.DziennikCtrl.Error = error;
				model.Naglowek.HasError = true;
			}
			CloseWorkSheet(ws);
		}

		private void getKontoZapis()
		{
			string error = "";
			ExcelWorksheet ws = getWorkSheet(excelWorkBook, 4, "KontoZapis");
			ws.Protection.IsProtected = false;
			int lineNo = getLastRowId(ws);
			if (lineNo > 4)
			{
				ws.RangeClear("A5:B" + lineNo);
				lineNo = getLastRowId(ws);
			}
			if (lineNo == 4)
			{
				model.Naglowek.HasError = true;
				error += LanguageHelper.getName("msg", "wymagany_wpis") + "Konto Zapis." + "\n";
			}
			else
			{
				if (AppConfig.Client.IsDemo && lineNo > 4 + AppConfig.DemoCreatorLinesNo)
				{
					lineNo = 4 + AppConfig.DemoCreatorLinesNo;
				}

				// The debit and credit totals are kept separately and written to E2 and J2, above
				// their amount columns; the count goes to A2. For example, rows with debit 100 and
				// 50 and credit 150 give E2 = 150 and J2 = 150.
				double SumaWinien = 0;
				double SumaMa = 0;
				// Columns C to M give 11 cells per row, matching indices 0 to 10: debit fields
				// first, then credit fields.
				var oRange = ws.GetRange("C5:M" + lineNo) as object[,];
				object[,] report = new object[oRange.GetLength(0), 2];

				for (int i = 0; i < oRange.GetLength(0); i++)
				{
					KontoZapisItem kontoZapisItem = new KontoZapisItem();
					string localError = "";
					// LpZapisu is a 1-based loop counter, like the Dziennik ordinal.
					kontoZapisItem.LpZapisu = (1 + i).ToString();
					kontoZapisItem.NrZapisu = JpkString.ToString(oRange[i, 0], "Nr Zapisu", true, ref localError);

					kontoZapisItem.KodKontaWinien = JpkString.ToString(oRange[i, 1], "Kod Konta Winien", false, ref localError);
					kontoZapisItem.KwotaWinien = JpkKwota.ToString(oRange[i, 2], "Kwota Winien", true, ref localError);
					kontoZapisItem.KwotaWinienWaluta = JpkKwota.ToString(oRange[i, 3], "Kwota Winien Waluta", false, ref localError);
					kontoZapisItem.KodWalutyWinien = JpkString.ToString(oRange[i, 4], "Kod Waluty Winien", false, ref localError);
					kontoZapisItem.OpisZapisuWinien = JpkString.ToString(oRange[i, 5], "Opis Zapisu Winien", false, ref localError);

					kontoZapisItem.KodKontaMa = JpkString.ToString(oRange[i, 6], "Kod Konta Ma", false, ref localError);
					kontoZapisItem.KwotaMa = JpkKwota.ToString(oRange[i, 7], "Kwota Ma", true, ref localError);
					kontoZapisItem.KwotaMaWaluta = JpkKwota.ToString(oRange[i, 8], "Kwota Ma Waluta", false, ref localError);
					kontoZapisItem.KodWalutyMa = JpkString.ToString(oRange[i, 9], "Kod Waluty Ma", false, ref localError);
					kontoZapisItem.OpisZapisuMa = JpkString.ToString(oRange[i, 10], "Opis Zapisu Ma", false, ref localError);
					SetErrorAndNoColumn(ws, model.Naglowek, report, i, localError);

					// Debit and credit amounts are converted back to numbers from their validated
					// strings before being added to the separate totals.
					Double winien = Converters.ToDouble(kontoZapisItem.KwotaWinien);
					Double ma = Converters.ToDouble(kontoZapisItem.KwotaMa);

					SumaWinien += winien;
					SumaMa += ma;

					this.model.KontoZapis.Add(kontoZapisItem);
				}
				ws.SetRangeValue("A5:B" + lineNo, report);
				ws.RangeWrape("A5:A" + lineNo);

				// The count and the two formatted totals go into KontoZapisCtrl; conversion
				// messages for the totals go to this sheet's error string.
				model.KontoZapisCtrl.LiczbaWierszyKontoZapis = model.KontoZapis.Count.ToString();
				model.KontoZapisCtrl.SumaWinien = JpkKwota.ToString(SumaWinien, "Suma Winien", true, ref error);
				model.KontoZapisCtrl.SumaMa = JpkKwota.ToString(SumaMa, "Suma Ma", true, ref error);

				ws.Cells[2, 1].Value = model.KontoZapisCtrl.LiczbaWierszyKontoZapis;
				ws.Cells[2, 5].Value = JpkKwota.ToDouble(model.KontoZapisCtrl.SumaWinien);
				ws.Cells[2, 10].Value = JpkKwota.ToDouble(model.KontoZapisCtrl.SumaMa);
			}
			if (error != "")
			{
				// KontoZapis-level messages surface in cell B5 of Walidacja.
				this.model.KontoZapisCtrl.Error = error;
				this.model.Naglowek.HasError = true;
			}
			CloseWorkSheet(ws);
		}

		/// <summary>
		/// Returns the model filled by the most recent ReadExcel call.
		/// </summary>
		internal override Model getModel() { return model; }
	}
}
