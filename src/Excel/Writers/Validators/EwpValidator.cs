/*
 * Checks an EWP JPK XML file section by section and writes the error text found for each part back
 * into the matching workbook. ValidateXml walks the document with the base class reader. For each
 * Naglowek, Podmiot1, EWPWiersz and EWPCtrl element it clears the shared error and warning strings
 * at the opening tag, reads to the closing tag, and stores the error text then present on a fresh
 * EwpModel. After the whole document is read, saveWalidacja and saveWiersz copy those texts to the
 * Walidacja and Wiersz sheets. The result is false if any stored error is non-empty.
 */
using JPK.Helpers;
using JPK.Models.EWP;
using OfficeOpenXml;
using OfficeOpenXml.ConditionalFormatting;
using System;
using System.Linq;
using System.Xml;

namespace JPK.Excel.Writers.Validators
{
    public class EwpValidator : Validator
    {
        /// <summary>
        /// Rebuilt at the start of every ValidateXml call; the save and get methods read it, so
        /// they are only meaningful after parsing has finished.
        /// </summary>
        private JPK.Models.EWP.EwpModel model;
        public EwpValidator(string xlsxPath) : base(JpkProp.Values[JpkType.EWP], xlsxPath)
        {

        }

        protected override bool ValidateXml()
        {
            model = new JPK.Models.EWP.EwpModel();
            bool valid = true;
          
            // Each branch below starts on an opening tag and leaves the reader on the matching
            // closing tag, which no later test in the same pass matches; the next Read then moves
            // on.
            while (reader.Read())
            {
                reader.MoveToContent();
                
                
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Clearing here makes the text read at the closing tag cover only the nodes
                    // inside this element; the warning text is cleared too but never stored by
                    // this class.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            model.Naglowek.Error = validationErrorMessage;
                            if (!string.IsNullOrEmpty(validationErrorMessage))
                                valid = false;
                            break;
                        }
                }

                if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                        if (reader.LocalName.Equals("Podmiot1") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            model.Podmiot.Error = validationErrorMessage;
                            if (!string.IsNullOrEmpty(validationErrorMessage))
                                valid = false;
                            break;
                        }
                }
                #region Ewidencja

                if (reader.LocalName.Equals("EWPWiersz") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // In demo mode only the first DemoLinesNo rows are collected; with a limit of
                    // 10, the eleventh EWPWiersz is not read to its end here, so the outer loop
                    // passes over its children and no model row is kept for it.
                    if (!AppConfig.Client.IsDemo || model.EwpWiersz.Count < AppConfig.DemoLinesNo)
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";
                        EwpWiersz wiersz = new EwpWiersz();
                        while (reader.Read())
                        {
                            
                            if (reader.LocalName.Equals("EWPWiersz") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                wiersz.Error = validationErrorMessage;
                                if (!string.IsNullOrEmpty(validationErrorMessage))
                                    valid = false;
                                break;
                            }
                        }

                        // The row is added even when its error text is empty, so list index i
                        // matches the i-th collected EWPWiersz and sheet row i + 5.
                        model.EwpWiersz.Add(wiersz);
                    }
                }

                if (reader.LocalName.Equals("EWPCtrl") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                       
                        if (reader.LocalName.Equals("EWPCtrl") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            model.EwpCtrl.Error = validationErrorMessage;
                            if (!string.IsNullOrEmpty(validationErrorMessage))
                                valid = false;
                            break;
                        }
                    }
                }
                #endregion
            }
            // Sheets are written only after the whole document is read, when every section and row
            // error is final; exceptions from either save reach the caller unchanged.
            try
            {
                saveWalidacja();
                saveWiersz();
            }
            catch {
                throw;
            
            }
            return valid;
        }

        #region Save

        private void saveWalidacja()
        {
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 3, "Walidacja");
            if (worksheet != null)
            {
                worksheet.Protection.IsProtected = false;
                // Column B holds one error text per section: row 2 for Naglowek, 3 for Podmiot1
                // and 5 for EWPCtrl, while row 4 is left untouched.
                worksheet.Cells[2, 2].Value = model.Naglowek.Error;
                worksheet.Cells[3, 2].Value = model.Podmiot.Error;
                worksheet.Cells[5, 2].Value = model.EwpCtrl.Error;
                worksheet.RangeWrape("B2:B5", false);

                CloseWorkSheet(worksheet);
            }
        }

        private void saveWiersz()
        {
            object[,] wiersz = getWiersz();
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 2, "Wiersz");
            worksheet.Protection.IsProtected = false;
            // Row errors fill column A downwards from row 5; with 3 rows the range is A5:A7, since
            // the last row is Count + firstRow - 1.
            int firstRow = 5;
            worksheet.SetRangeValue("A" + firstRow + ":A" + (model.EwpWiersz.Count + firstRow - 1), wiersz);
            worksheet.RangeWrape("A" + firstRow + ":A" + (model.EwpWiersz.Count + firstRow - 1), false);
            CloseWorkSheet(worksheet);

        }

        #endregion

        #region Get Values

        private object[,] getWiersz()
        {
            // Only column 0 is filled, with each row's error text; the other 12 cells of every row
            // stay null.
            object[,] wiersz = new object[model.EwpWiersz.Count, 13];

            for (int i = 0; i < model.EwpWiersz.Count; i++)
            {
                wiersz[i, 0] = model.EwpWiersz[i].Error;
            }
            return wiersz;
        }

        #endregion
    }
}
