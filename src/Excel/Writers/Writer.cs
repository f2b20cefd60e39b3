using JPK.Helpers;
using JPK.Models;
using JPK.Templates;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;

namespace JPK.Excel.Writers
{
    /// <summary>
    /// Model Helper. 
    /// Dostarcza narzędzi do szybkiej hbsługi plików excel z modelem JPK 
    /// </summary>
    public abstract class Writer : ExcelHelper
    {
        /// <summary>
        /// Narzędzia wspomagające obsługę template.
        /// </summary>
        protected TemplateHelper Helper;
        /// <summary>
        /// Ścieżka tymczasowa do pliku template.
        /// </summary>
        protected string xlsxPath;

        /// <summary>
        /// Inicjuje obiekt typu Writer
        /// </summary>
        internal Writer()
        {
            Helper = new TemplateHelper();
        }

        /// <summary>
        /// Zapisuje template w wybranej lokalizacji 
        /// </summary>
        /// <param name="xlsxPath">Ścieżka zapisu template</param>
        public bool SaveFileAs(string xlsxPath)
        {
            bool result = true;
            try
            {
                // The workbook is serialized in memory first, so a failed write leaves no
                // half-built package.
                Byte[] arr = excelPackage.GetAsByteArray();
                File.WriteAllBytes(xlsxPath, arr);
            }
            catch (COMException ex)
            {
                // This check depends on the text of a localized exception message, so the match
                // breaks under another UI language.
                if (ex.Message.StartsWith("Brak dostępu do"))
                {
                    MessageBox.Show(ex.Message, "Błąd zapisu pliku excel.", MessageBoxButton.OK);
                    result = false;
                }
                else if (ex.Message == "Wyjątek od HRESULT: 0x800A03EC")
                    result = false;
                else
                    throw new Exception("Błąd zapisu pliku excel.", ex);
            }
            catch (Exception ex)
            {
                throw new Exception("Błąd zapisu pliku excel.", ex);
            }

            // The package is disposed and the temp template deleted only when no exception
            // escaped. After a successful call this writer cannot be used again.
            Dispose();
            Helper.DeleteTempFile();

            return result;
        }


        /// <summary>
        /// Pozwala zapisć nowy plik template JPK
        /// </summary>
        /// <param name="model">JedlmentJPK</param>
        public abstract bool Write(Model model);

        /// <summary>
        /// Sprawdza, czy aplikacja działa w wersji demo
        /// </summary>
        protected void AddDemoMessage(ExcelWorksheet worksheet)
        {
            // The demo flag is read but not used.
            bool isDemo = AppConfig.Client.IsDemo;
        }


        /// <summary>
        /// Sprawdza dane zapisane w template
        /// </summary>
        public abstract string TestData();

        /// <summary>
        /// Empty and null values leave the cell unchanged. Text that parses as an amount is stored
        /// as a number, so "12.50" can be summed in Excel, and anything else is stored as text.
        /// </summary>
        protected void SetCellIFNotNull(ExcelWorksheet excelWorkSheet, int row, int column, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                object tmp = TypeConverter.JpkKwota.ToDouble(value);
                if (tmp != null)
                    excelWorkSheet.Cells[row, column].Value = tmp;
                else
                    excelWorkSheet.Cells[row, column].Value = value;
            }
        }
    }
}
