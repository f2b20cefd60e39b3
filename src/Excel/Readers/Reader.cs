/*
 * Base for spreadsheet readers that turn a workbook into a model. Read is the entry point: it
 * stops on a file it cannot open exclusively, then runs the subclass's ReadExcel, treats a true
 * result as data errors, and calls Dispose on every exit path. Subclasses fill per-row error
 * arrays through the SetError helpers, which also raise the header model's HasError flag.
 */
using JPK.Helpers;
using JPK.Models;
using System;
using System.Windows;
using OfficeOpenXml;
using System.IO;

namespace JPK.Excel.Readers
{
    public abstract class Reader: ExcelHelper
    {
        protected string xlsxPath;
        protected string xmlTempPath;
        protected string decimalSeparator;

        /// <summary>
        /// Read treats a true result as "the file contains data errors", not as success.
        /// </summary>
        protected abstract Boolean ReadExcel();
        internal abstract JPK.Models.Model getModel();
        public abstract string TestData();

        public Reader()
        {
            // A new GUID per instance gives each reader its own temp file path.
            this.xmlTempPath = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString() + ".xml";
        }

        protected string GetDateValue(ExcelWorksheet excelWorkSheet, string cell)
        {
            try
            {
                // The cell text is parsed as an OLE Automation date serial using the current
                // culture, and any parse or range failure falls through to the empty string.
                DateTime dt = DateTime.FromOADate(double.Parse(excelWorkSheet.GetRange(cell).ToString()));
                return dt.ToString("yyyy-MM-dd");
            }
            catch
            {
            }

            return "";
        }

        public Boolean Read()
        {
            Boolean result = true;

            try
            {
                // A locked or missing file shows a message and stops before any parsing.
                if (IsFileLocked(new System.IO.FileInfo(xlsxPath)))
                {
                    if (MessageBox.Show(LanguageHelper.getName("main_window_msg_blad_odczytu_excel"), LanguageHelper.getName("msg_blad"), MessageBoxButton.OK) == MessageBoxResult.OK)
                    {
                        return false;
                    }
                }

                if (ReadExcel())
                {
                    if (MessageBox.Show(LanguageHelper.getName("msg_bledy_w_pliku"), LanguageHelper.getName("msg_blad_danych"), MessageBoxButton.OK) == MessageBoxResult.OK)
                    {
                        return false;
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                Dispose();
            }

            return result;
        }

        protected virtual bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // FileShare.None makes the open fail while another process holds the file, and
                // finally closes the stream right away.
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

        protected void SetErrorColumn(ExcelWorksheet excelWorkSheet, NaglowekModel model, object[,] columns, int i, string errorMessage)
        {
            // Column 0 is cleared first so a row that now passes loses its old message, while
            // HasError is only ever set here, never reset.
            columns[i, 0] = null;

            if (errorMessage != "")
            {
                model.HasError = true;
                columns[i, 0] = errorMessage;
            }
        }

        protected void SetErrorAndNoColumn(ExcelWorksheet excelWorkSheet, NaglowekModel model, object[,] columns, int i, string errorMessage)
        {
            // Column 1 gets the 1-based row number, so i = 0 writes 1.
            columns[i, 1] = i + 1;
            columns[i, 0] = null;

            if (errorMessage != "")
            {
                model.HasError = true;
                columns[i, 0] = errorMessage;
            }
        }
    }
}
