/*
 * Fills the VAT2 Excel template from a VAT model and checks the filled sheets for duplicate
 * entries. The constructor opens the template and keeps its workbook, which every sheet method
 * reuses. Write stores the model and then fills the header, validation, sales and purchase sheets
 * in that order. Sales and purchase rows are first built as 2D arrays whose column 0 holds per-row
 * error text and whose other columns come from TypeConverter helpers. TestData joins the results
 * of the two duplicate checks, which read data rows from row 5 down.
 */
using JPK.Excel;
using JPK.Helpers;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Linq;
namespace JPK.Excel.Writers
{
	public class Vat2Writer : Writer
	{
		/// <summary>
		/// Set by Write and read by every save and get method, so those must not run before Write
		/// has assigned it.
		/// </summary>
		private Models.VAT2.VatModel model;
		/// <summary>
		/// The template comes from the VAT2 entry of JpkProp, and its workbook is kept so all sheet
		/// methods work on the same package.
		/// </summary>
		public Vat2Writer(string xlsxPath)
		{
			this.xlsxPath = xlsxPath;
			this.excelPackage = Helper.OpenTemplate(Helpers.JpkProp.Values[Helpers.JpkType.VAT2].ExcelTempPath);
			this.excelWorkBook = this.excelPackage.Workbook;
		}
		/// <summary>
		/// Looks for values in column F of the sales sheet (sheet index 2) that occur more than
		/// once; returns null when there are none, otherwise a localized heading followed by the
		/// duplicates joined with commas.
		/// </summary>
		public string TestSprzedaz()
		{
			ExcelWorksheet workSheet = base.getWorkSheet(this.excelWorkBook, 2, "Sprzedaż");
			workSheet.Protection.IsProtected = false;
			int lastRowId = this.getLastRowId(workSheet);
			List<string> list = new List<string>();
			// Rows 1 to 4 are treated as the sheet header, so a last row of 4 or less means there
			// is no data; with a last row of 7 the range is C5:AL7, giving 3 rows.
			if (lastRowId > 4)
			{
				// The range starts at column C, so array index 3 is column F.
				object[,] array = workSheet.GetRange("C5:AL" + lastRowId) as object[,];
				for (int i = 0; i < array.GetLength(0); i++)
				{
					list.Add(array[i, 3]?.ToString());
				}
			}
			// Groups equal values and keeps the keys that occur more than once; for F values "A",
			// "B", "A" this yields ["A"].
			List<string> list2 = (from x in list
			group x by x into g
			where g.Count<string>() > 1
			select g.Key).ToList<string>();
			// The sheet is closed before either return, so both outcomes leave it closed.
			this.CloseWorkSheet(workSheet);
			if (list2.Count == 0)
			{
				return null;
			}
			// Aggregate without a seed throws on an empty sequence, which the count check above
			// rules out.
			return LanguageHelper.getName("walidacja_vat_duplikat_sprzedaz") + "\n" + list2.Aggregate((string i, string j) => i + ", " + j) + "\n";
		}
		/// <summary>
		/// Checks the purchase sheet (sheet index 3) the same way, but the key combines column F
		/// and column C, so a row counts as a duplicate only when both values match another row.
		/// </summary>
		public string TestZakup()
		{
			ExcelWorksheet workSheet = base.getWorkSheet(this.excelWorkBook, 3, "Zakup");
			workSheet.Protection.IsProtected = false;
			int lastRowId = this.getLastRowId(workSheet);
			List<string> list = new List<string>();
			if (lastRowId > 4)
			{
				object[,] array = workSheet.GetRangeAsArray("C5:N" + lastRowId);
				for (int i = 0; i < array.GetLength(0); i++)
				{
					// The key is column F, then a localized separator text, then column C; for F
					// "X" and C "Y" it is "X", the separator, then "Y".
					list.Add(array[i, 3]?.ToString() + LanguageHelper.getName("walidacja_vat_duplikat_zakup_2") + array[i, 0]?.ToString());
				}
			}
			List<string> list2 = (from x in list
			group x by x into g
			where g.Count<string>() > 1
			select g.Key).ToList<string>();
			this.CloseWorkSheet(workSheet);
			if (list2.Count == 0)
			{
				return null;
			}
			return LanguageHelper.getName("walidacja_vat_duplikat_zakup") + " \n" + list2.Aggregate((string i, string j) => i + ", " + j) + "\n";
		}
		/// <summary>
		/// C# string concatenation treats null as empty, so when neither check finds duplicates
		/// this returns an empty string, not null.
		/// </summary>
		public override string TestData()
		{
			return this.TestSprzedaz() + this.TestZakup();
		}
		/// <summary>
		/// The catch only rethrows, so any exception from a save step reaches the caller. When the
		/// method returns, the result is always true. A failure partway leaves the earlier sheets
		/// already filled.
		/// </summary>
		public override bool Write(Models.Model model)
		{
			this.model = (Models.VAT2.VatModel)model;
			bool result = true;
			try
			{
				this.saveNaglowek();
				this.saveWalidacja();
				this.saveSprzedaz();
				this.saveZakup();
			}
			catch
			{
				throw;
			}
			return result;
		}
		/// <summary>
		/// Writes header fields to column B and company fields to column E of the header sheet
		/// (index 1). The whole sheet is skipped when the creation date is null.
		/// </summary>
		private void saveNaglowek()
		{
			if (this.model.Naglowek.DataWytworzeniaJPK == null)
			{
				return;
			}
			ExcelWorksheet workSheet = base.getWorkSheet(this.excelWorkBook, 1, "Nagłówek");
			workSheet.Protection.IsProtected = false;
			// The demo message is added before any values are written.
			this.AddDemoMessage(workSheet);
			workSheet.Cells[5, 2].Value = this.model.Naglowek.KodFormularza.Value;
			workSheet.Cells[6, 2].Value = this.model.Naglowek.KodFormularza.KodSystemowy;
			workSheet.Cells[7, 2].Value = this.model.Naglowek.KodFormularza.WersjaSchemy;
			workSheet.Cells[8, 2].Value = this.model.Naglowek.WariantFormularza;
			workSheet.Cells[10, 2].Value = this.model.Naglowek.CelZlozenia;
			workSheet.Cells[4, 2].Value = this.model.Naglowek.DataWytworzeniaJPK;
			workSheet.Cells[12, 2].Value = this.model.Naglowek.DataOd;
			workSheet.Cells[13, 2].Value = this.model.Naglowek.DataDo;
			workSheet.Cells[15, 2].Value = this.model.Naglowek.DomyslnyKodWaluty;
			workSheet.Cells[17, 2].Value = this.model.Naglowek.KodUrzedu;
			workSheet.Cells[6, 5].Value = this.model.Podmiot.NIP;
			workSheet.Cells[5, 5].Value = this.model.Podmiot.PelnaNazwa;
			workSheet.Cells[7, 5].Value = this.model.Podmiot.REGON;
			workSheet.Cells[18, 5].Value = this.model.Podmiot.KodKraju;
			workSheet.Cells[17, 5].Value = this.model.Podmiot.Wojewodztwo;
			workSheet.Cells[16, 5].Value = this.model.Podmiot.Powiat;
			workSheet.Cells[15, 5].Value = this.model.Podmiot.Gmina;
			workSheet.Cells[9, 5].Value = this.model.Podmiot.Ulica;
			workSheet.Cells[10, 5].Value = this.model.Podmiot.NrDomu;
			workSheet.Cells[11, 5].Value = this.model.Podmiot.NrLokalu;
			workSheet.Cells[12, 5].Value = this.model.Podmiot.Miejscowosc;
			workSheet.Cells[13, 5].Value = this.model.Podmiot.KodPocztowy;
			workSheet.Cells[14, 5].Value = this.model.Podmiot.Poczta;
			this.CloseWorkSheet(workSheet);
		}
		/// <summary>
		/// Writes the model's error texts into column B of the validation sheet (index 4). Unlike
		/// the other save methods, it handles a missing sheet by showing a localized message box
		/// and returning without writing.
		/// </summary>
		private void saveWalidacja()
		{
			ExcelWorksheet workSheet = base.getWorkSheet(this.excelWorkBook, 4, "Walidacja");
			if (workSheet == null)
			{
				System.Windows.MessageBox.Show(LanguageHelper.getName("msg_brak_walidacja"));
				return;
			}
			workSheet.Protection.IsProtected = false;
			// Rows 2, 3, 5 and 7 hold the header, company, sales control and purchase control
			// errors; SetCellIFNotNull is given each value whether or not it is null.
			this.SetCellIFNotNull(workSheet, 2, 2, this.model.Naglowek.Error);
			this.SetCellIFNotNull(workSheet, 3, 2, this.model.Podmiot.Error);
			this.SetCellIFNotNull(workSheet, 5, 2, this.model.SprzedazCtrl.Error);
			this.SetCellIFNotNull(workSheet, 7, 2, this.model.ZakupCtrl.Error);
			// Covers B2:B7, which spans every row written above.
			workSheet.RangeWrape("B2:B7", false);
			this.CloseWorkSheet(workSheet);
		}
		/// <summary>
		/// Appends the sales rows below the last used row and then writes the control values into
		/// row 2.
		/// </summary>
		private void saveSprzedaz()
		{
			// The whole array is built before the sheet is opened, so conversion runs even when
			// there are no rows to write.
			object[,] sprzedaz = this.getSprzedaz();
			ExcelWorksheet workSheet = base.getWorkSheet(this.excelWorkBook, 2, "Sprzedaż");
			workSheet.Protection.IsProtected = false;
			if (this.model.Sprzedaz.Count > 0)
			{
				// With a last used row of 10 and 3 sales rows, the range is A11:AL13.
				int startInsertRow = this.getLastRowId(workSheet) + 1;
				// A to AL is 38 columns, matching the width of the array from getSprzedaz.
				workSheet.SetRangeValue("A" + startInsertRow + ":AL" + (this.model.Sprzedaz.Count + startInsertRow - 1), sprzedaz);
				workSheet.RangeWrape("A" + startInsertRow + ":A" + (this.model.Sprzedaz.Count + startInsertRow - 1), false);
			}
			// The control values in A2 and B2 are written even when there are no sales rows.
			this.SetCellIFNotNull(workSheet, 2, 1, this.model.SprzedazCtrl.LiczbaWierszySprzedazy);
			this.SetCellIFNotNull(workSheet, 2, 2, this.model.SprzedazCtrl.PodatekNalezny);
			this.CloseWorkSheet(workSheet);
		}
		/// <summary>
		/// Works like saveSprzedaz for purchases, with the control values going into A2 and B2 of
		/// the purchase sheet.
		/// </summary>
		private void saveZakup()
		{
			object[,] zakup = this.getZakup();
			ExcelWorksheet workSheet = base.getWorkSheet(this.excelWorkBook, 3, "Zakup");
			workSheet.Protection.IsProtected = false;
			if (this.model.Zakup.Count > 0)
			{
				int startInsertRow = this.getLastRowId(workSheet) + 1;
				// A to P is 16 columns, matching the width of the array from getZakup.
				workSheet.SetRangeValue("A" + startInsertRow + ":P" + (this.model.Zakup.Count + startInsertRow - 1), zakup);
				workSheet.RangeWrape("A" + startInsertRow + ":A" + (this.model.Zakup.Count + startInsertRow - 1), false);
			}
			this.SetCellIFNotNull(workSheet, 2, 1, this.model.ZakupCtrl.LiczbaWierszyZakupow);
			this.SetCellIFNotNull(workSheet, 2, 2, this.model.ZakupCtrl.PodatekNaliczony);
			this.CloseWorkSheet(workSheet);
		}
		/// <summary>
		/// Builds a row-per-sale array of 38 columns. Column 0 is left for error text; columns 1 to
		/// 37 hold the converted fields in sheet order. Each converter gets the value, a label for
		/// messages, a required flag and the shared error string by reference, to which it adds its
		/// messages.
		/// </summary>
		private object[,] getSprzedaz()
		{
			object[,] array = new object[this.model.Sprzedaz.Count, 38];
			for (int i = 0; i < this.model.Sprzedaz.Count; i++)
			{
				// Reset for each row so one row's messages are never written into another row.
				string joinEror = "";
				array[i, 1] = TypeConverter.JpkString.ToString(this.model.Sprzedaz[i].LpSprzedazy, "Lp Sprzedazy", true, ref joinEror);
				array[i, 2] = TypeConverter.JpkString.ToString(this.model.Sprzedaz[i].NrKontrahenta, "Nr Kontrahenta", true, ref joinEror);
				array[i, 3] = TypeConverter.JpkString.ToString(this.model.Sprzedaz[i].NazwaKontrahenta, "Nazwa Kontrahenta", true, ref joinEror);
				array[i, 4] = TypeConverter.JpkString.ToString(this.model.Sprzedaz[i].AdresKontrahenta, "Adres Kontrahenta", true, ref joinEror);
				array[i, 5] = TypeConverter.JpkString.ToString(this.model.Sprzedaz[i].DowodSprzedazy, "Dowod Sprzedazy", true, ref joinEror);
				array[i, 6] = TypeConverter.JpkDate.ToString(this.model.Sprzedaz[i].DataWystawienia, "Data Wystawienia", true, ref joinEror);
				array[i, 7] = TypeConverter.JpkDate.ToString(this.model.Sprzedaz[i].DataSprzedazy, "Data Sprzedazy", false, ref joinEror);
				array[i, 8] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_10, "K_10", false, ref joinEror);
				array[i, 9] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_11, "K_11", false, ref joinEror);
				array[i, 10] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_12, "K_12", false, ref joinEror);
				array[i, 11] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_13, "K_13", false, ref joinEror);
				array[i, 12] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_14, "K_14", false, ref joinEror);
				// For paired amount columns, the required flag comes from isRequired called with
				// both members of the pair, so a field's requirement depends on its partner too.
				array[i, 13] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_15, "K_15", this.isRequired(this.model.Sprzedaz[i].K_15, this.model.Sprzedaz[i].K_16, null, null), ref joinEror);
				array[i, 14] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_16, "K_16", this.isRequired(this.model.Sprzedaz[i].K_15, this.model.Sprzedaz[i].K_16, null, null), ref joinEror);
				array[i, 15] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_17, "K_17", this.isRequired(this.model.Sprzedaz[i].K_17, this.model.Sprzedaz[i].K_18, null, null), ref joinEror);
				array[i, 16] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_18, "K_18", this.isRequired(this.model.Sprzedaz[i].K_17, this.model.Sprzedaz[i].K_18, null, null), ref joinEror);
				array[i, 17] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_19, "K_19", this.isRequired(this.model.Sprzedaz[i].K_19, this.model.Sprzedaz[i].K_19, null, null), ref joinEror);
				array[i, 18] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_20, "K_20", this.isRequired(this.model.Sprzedaz[i].K_19, this.model.Sprzedaz[i].K_19, null, null), ref joinEror);
				array[i, 19] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_21, "K_21", false, ref joinEror);
				array[i, 20] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_22, "K_22", false, ref joinEror);
				array[i, 21] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_23, "K_23", this.isRequired(this.model.Sprzedaz[i].K_23, this.model.Sprzedaz[i].K_24, null, null), ref joinEror);
				array[i, 22] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_24, "K_24", this.isRequired(this.model.Sprzedaz[i].K_23, this.model.Sprzedaz[i].K_24, null, null), ref joinEror);
				array[i, 23] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_25, "K_25", this.isRequired(this.model.Sprzedaz[i].K_25, this.model.Sprzedaz[i].K_26, null, null), ref joinEror);
				array[i, 24] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_26, "K_26", this.isRequired(this.model.Sprzedaz[i].K_25, this.model.Sprzedaz[i].K_26, null, null), ref joinEror);
				array[i, 25] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_27, "K_27", this.isRequired(this.model.Sprzedaz[i].K_27, this.model.Sprzedaz[i].K_28, null, null), ref joinEror);
				array[i, 26] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_28, "K_28", this.isRequired(this.model.Sprzedaz[i].K_27, this.model.Sprzedaz[i].K_28, null, null), ref joinEror);
				array[i, 27] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_29, "K_29", this.isRequired(this.model.Sprzedaz[i].K_29, this.model.Sprzedaz[i].K_30, null, null), ref joinEror);
				array[i, 28] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_30, "K_30", this.isRequired(this.model.Sprzedaz[i].K_29, this.model.Sprzedaz[i].K_30, null, null), ref joinEror);
				array[i, 29] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_31, "K_31", false, ref joinEror);
				array[i, 30] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_32, "K_32", this.isRequired(this.model.Sprzedaz[i].K_32, this.model.Sprzedaz[i].K_33, null, null), ref joinEror);
				array[i, 31] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_33, "K_33", this.isRequired(this.model.Sprzedaz[i].K_32, this.model.Sprzedaz[i].K_33, null, null), ref joinEror);
				array[i, 32] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_34, "K_34", this.isRequired(this.model.Sprzedaz[i].K_34, this.model.Sprzedaz[i].K_35, null, null), ref joinEror);
				array[i, 33] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_35, "K_35", this.isRequired(this.model.Sprzedaz[i].K_34, this.model.Sprzedaz[i].K_35, null, null), ref joinEror);
				array[i, 34] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_36, "K_36", false, ref joinEror);
				array[i, 35] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_37, "K_37", false, ref joinEror);
				array[i, 36] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_38, "K_38", false, ref joinEror);
				array[i, 37] = TypeConverter.JpkKwota.ToDouble(this.model.Sprzedaz[i].K_39, "K_39", false, ref joinEror);
				// Column 0 is filled only when the converters or the model row reported an error.
				// A newline is added only when converter messages exist: "" plus "E" gives "E",
				// and "a" plus "E" gives "a", a newline, then "E". With no errors the cell stays
				// null.
				if (!string.IsNullOrEmpty(joinEror) || !string.IsNullOrEmpty(this.model.Sprzedaz[i].Error))
				{
					array[i, 0] = joinEror + ((joinEror == "") ? "" : "\n") + this.model.Sprzedaz[i].Error;
				}
			}
			return array;
		}
		/// <summary>
		/// Builds the purchase array in the same way: 16 columns, with column 0 for error text and
		/// columns 1 to 15 for converted fields.
		/// </summary>
		private object[,] getZakup()
		{
			object[,] array = new object[this.model.Zakup.Count, 16];
			for (int i = 0; i < this.model.Zakup.Count; i++)
			{
				string joinEror = "";
				array[i, 1] = TypeConverter.JpkString.ToString(this.model.Zakup[i].LpZakupu, "Lp Zakupu", true, ref joinEror);
				array[i, 2] = TypeConverter.JpkString.ToString(this.model.Zakup[i].NrDostawcy, "Nr Dostawcy", true, ref joinEror);
				array[i, 3] = TypeConverter.JpkString.ToString(this.model.Zakup[i].NazwaDostawcy, "Nazwa Dostawcy", true, ref joinEror);
				array[i, 4] = TypeConverter.JpkString.ToString(this.model.Zakup[i].AdresDostawcy, "Adres Dostawcy", true, ref joinEror);
				array[i, 5] = TypeConverter.JpkString.ToString(this.model.Zakup[i].DowodZakupu, "Dowod Zakupu", true, ref joinEror);
				array[i, 6] = TypeConverter.JpkDate.ToString(this.model.Zakup[i].DataZakupu, "Data Zakupu", true, ref joinEror);
				array[i, 7] = TypeConverter.JpkDate.ToString(this.model.Zakup[i].DataWplywu, "Data Wplywu", false, ref joinEror);
				array[i, 8] = TypeConverter.JpkKwota.ToDouble(this.model.Zakup[i].K_43, "K_43", this.isRequired(this.model.Zakup[i].K_43, this.model.Zakup[i].K_44, null, null), ref joinEror);
				array[i, 9] = TypeConverter.JpkKwota.ToDouble(this.model.Zakup[i].K_44, "K_44", this.isRequired(this.model.Zakup[i].K_43, this.model.Zakup[i].K_44, null, null), ref joinEror);
				array[i, 10] = TypeConverter.JpkKwota.ToDouble(this.model.Zakup[i].K_45, "K_45", this.isRequired(this.model.Zakup[i].K_45, this.model.Zakup[i].K_46, null, null), ref joinEror);
				array[i, 11] = TypeConverter.JpkKwota.ToDouble(this.model.Zakup[i].K_46, "K_46", this.isRequired(this.model.Zakup[i].K_45, this.model.Zakup[i].K_46, null, null), ref joinEror);
				array[i, 12] = TypeConverter.JpkKwota.ToDouble(this.model.Zakup[i].K_47, "K_47", false, ref joinEror);
				array[i, 13] = TypeConverter.JpkKwota.ToDouble(this.model.Zakup[i].K_48, "K_48", false, ref joinEror);
				array[i, 14] = TypeConverter.JpkKwota.ToDouble(this.model.Zakup[i].K_49, "K_49", false, ref joinEror);
				array[i, 15] = TypeConverter.JpkKwota.ToDouble(this.model.Zakup[i].K_50, "K_50", false, ref joinEror);
				// Same error merge as in getSprzedaz: converter messages, then a newline only if
				// there were any, then the model row's error text.
				if (!string.IsNullOrEmpty(joinEror) || !string.IsNullOrEmpty(this.model.Zakup[i].Error))
				{
					array[i, 0] = joinEror + ((joinEror == "") ? "" : "\n") + this.model.Zakup[i].Error;
				}
			}
			return array;
		}
	}
}
