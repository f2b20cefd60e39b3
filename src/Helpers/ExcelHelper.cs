using System.Windows;
using JPK.Models;
using OfficeOpenXml;
using OfficeOpenXml.DataValidation.Contracts;

namespace JPK.Helpers
{
    /// <summary>
    /// Shared base for reading and writing template workbooks; a worksheet is accepted only if it
    /// carries the creator marker text in cell A3, C2 or C1.
    /// </summary>
    public class ExcelHelper
    {
        internal ExcelPackage excelPackage;
        internal ExcelWorkbook excelWorkBook;

        /// <summary>
        /// Get Excel worksheet
        /// </summary>
        /// <param name="excelWorkBook">Excel workbook holding the worksheet</param>
        /// <param name="name">Worksheet name</param>
        /// <returns>Excel worksheet</returns>
        internal ExcelWorksheet getWorkSheet(ExcelWorkbook excelWorkBook, int defaultPosition, string name)
        {
            var worksheets = excelWorkBook.Worksheets;
            ExcelWorksheet worksheet = null;

            // jezeli istnieje sheet o takiej pozycji to wez go + walidacja czy byl generowany przez program GaldeVo
            if (worksheets.Count >= defaultPosition)
            {
                // The sheet at the expected position is tried first and kept only if it carries
                // the marker; otherwise the lookup falls back to the sheet name.
                worksheet = worksheets[defaultPosition];
                if(worksheet.Cells["A3"].Value?.ToString() != "GaldeVo Creator" && worksheet.Cells["C2"].Value?.ToString() != "GaldeVo Creator" && worksheet.Cells["C1"].Value?.ToString() != "GaldeVo Creator")
                    worksheet = null;
            }

            // jezeli nie to wyszukaj sheet o takiej nazwie
            if (worksheet == null || worksheet.Name != name)
                foreach (ExcelWorksheet ws in worksheets)
                    if (ws.Name == name)
                        worksheet = ws;

            // jezeli mimo wszystko nie mamy dostepu do sheetu to wyrzuc wyjatek
            if (worksheet == null)
            {
                //jezeli nie ma arkusza walidacja to go nie wyrzucaj
                if (name == "Walidacja")
                    return null;

                // Only the optional "Walidacja" sheet may be absent and yields null; any other
                // missing name throws, so callers of required sheets never get null.
                throw new ExcelWorksheetException(LanguageHelper.getName("excel_helper", "brak_arkusza") + name);
            }
            //sprawdz jeszcze poprawnosc arkusza - czy nie jest zmodyfikowany i czy jest z programu GaldeVo
            else if (worksheet.Cells["A3"].Value?.ToString() != "GaldeVo Creator" && worksheet.Cells["C2"].Value?.ToString() != "GaldeVo Creator" && worksheet.Cells["C1"].Value?.ToString() != "GaldeVo Creator")
                throw new ExcelWorksheetException(LanguageHelper.getName("excel_helper", "arkusz_niezgodny") + name);

            return worksheet;
        }


        /// <summary>
        /// Close Worksheet
        /// </summary>
        /// <param name="excelWorkSheet">Worksheet to close</param>
        protected void CloseWorkSheet(ExcelWorksheet excelWorkSheet)
        {
            // Protection is switched on before the flags are set, with the password from
            // AppConfig. Users can still filter, sort, add or delete rows and format rows and
            // columns, but cannot select locked cells.
            excelWorkSheet.Protection.IsProtected = true;
            excelWorkSheet.Protection.SetPassword(AppConfig.Password);

            excelWorkSheet.Protection.AllowAutoFilter = true;
            excelWorkSheet.Protection.AllowSort = true;
            excelWorkSheet.Protection.AllowInsertRows = true;
            excelWorkSheet.Protection.AllowDeleteRows = true;
            excelWorkSheet.Protection.AllowFormatColumns = true;
            excelWorkSheet.Protection.AllowSelectLockedCells = false;
            excelWorkSheet.Protection.AllowFormatRows = true;

        }

        /// <summary>
        /// Pobiera ostatnie ID z excel worksheet
        /// </summary>
        /// <param name="excelWorkSheet">Excel Worksheet</param>
        /// <returns>Ostatni wiersz arkusza</returns>
        protected int getLastRowId(ExcelWorksheet excelWorkSheet)
        {
            // Row of the last used cell, which can be lower than the number of filled rows if
            // blank rows sit in between.
            return excelWorkSheet.Dimension.End.Row;
        }

        /// <summary>
        /// Sprawdza czy obiekt nie byl pusty przy zapisie
        /// </summary>
        /// <param name="value1">obiekt 1</param>
        /// <param name="value2">obiekt 2</param>
        /// <param name="value3">obiekt 3</param>
        /// <param name="value4">obiekt 4</param>
        internal bool isRequired(object value1, object value2, object value3 = null, object value4 = null)
        {
            // True when at least one value is non-null, so a record counts as filled if any one of
            // up to four fields was given; all nulls give false.
            if (value1 != null || value2 != null || value3 != null || value4 != null)
            {
                return true;
            }

            return false;
        }

        internal void Dispose()
        {

        }
    }
}
