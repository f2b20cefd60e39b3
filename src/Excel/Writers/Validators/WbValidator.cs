/*
 * Walks the XML of a WB file section by section, keeps the validation error text gathered for each
 * section in a fresh WbModel, and then writes those texts into two worksheets of the workbook.
 * ValidateXml drives everything: for each recognised start element it clears the shared error and
 * warning messages, reads forward to the matching end tag, and stores the error text held at that
 * point. Header, NumerRachunku and Salda errors all end up in the header's Error, so they share
 * one cell. saveWalidacja and saveWyciag run only after the reader is exhausted, since both read
 * the finished model.
 */
using System;
using System.Xml;
using System.Windows;
using OfficeOpenXml;
using JPK.Models.WB;
using JPK.Helpers;

namespace JPK.Excel.Writers.Validators {
    public class WbValidator : Validator {
        /// <summary>
        /// Rebuilt at the start of every ValidateXml call; the save methods read it afterwards, so
        /// they only make sense once parsing has finished.
        /// </summary>
        WbModel model;

        /// <summary>
        /// Passes the WB entry of JpkProp.Values to the base validator along with the workbook
        /// path.
        /// </summary>
        public WbValidator(string xlsxPath)
            : base(JpkProp.Values[JpkType.WB], xlsxPath) {
        }

        /// <summary>
        /// Returns false if any section ended with a non-empty error message; error-free sections
        /// leave the result unchanged, so one failing section is enough.
        /// </summary>
        protected override bool ValidateXml() {
            model = new WbModel();
            bool valid = true;

            while (reader.Read()) {
                reader.MoveToContent();
                // The NodeType check stops a closing tag of the same name from restarting the
                // section; the inner loop stops on the matching end tag, which the outer checks
                // then pass over.
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read()) {
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType == XmlNodeType.EndElement) {
                            model.Naglowek.Error = validationErrorMessage;

                            if (string.IsNullOrEmpty(validationErrorMessage))
                                break;
                            else
                                valid = false;

                            break;
                        }
                    }
                }

                if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read()) {
                        if (reader.LocalName.Equals("Podmiot1") && reader.NodeType == XmlNodeType.EndElement) {
                            model.Podmiot.Error = validationErrorMessage;

                            if (string.IsNullOrEmpty(validationErrorMessage))
                                break;
                            else
                                valid = false;

                            break;
                        }
                    }
                }

                if (reader.LocalName.Equals("NumerRachunku") && reader.NodeType != XmlNodeType.EndElement) {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    // ReadString consumes the element's text; any error raised meanwhile is
                    // appended to the header's error rather than replacing it.
                    model.NumerRachunku = reader.ReadString();
                    model.Naglowek.Error += validationErrorMessage;

                    if (!string.IsNullOrEmpty(validationErrorMessage))
                        valid = false;
                }

                if (reader.LocalName.Equals("Salda") && reader.NodeType != XmlNodeType.EndElement) {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read()) {
                        if (reader.LocalName.Equals("Salda") && reader.NodeType == XmlNodeType.EndElement) {
                            // Appended, not assigned, so header and NumerRachunku errors gathered
                            // earlier are kept.
                            model.Naglowek.Error += validationErrorMessage;

                            if (string.IsNullOrEmpty(validationErrorMessage))
                                break;
                            else
                                valid = false;

                            break;
                        }
                    }
                }

                if (reader.LocalName.Equals("WyciagWiersz") && reader.NodeType != XmlNodeType.EndElement) {

                    // In demo mode rows past AppConfig.DemoLinesNo are not collected: with a limit
                    // of 10, the eleventh row is neither added nor consumed here, so the outer
                    // loop walks over its child nodes.
                    if (AppConfig.Client.IsDemo == false || (AppConfig.Client.IsDemo == true && model.Wyciag.Count < AppConfig.DemoLinesNo)) {
                        validationErrorMessage = "";
                        validationWarningMessage = "";

                        WyciagItem item = new WyciagItem();
                        while (reader.Read()) {
                            if (reader.LocalName.Equals("WyciagWiersz") && reader.NodeType == XmlNodeType.EndElement) {
                                item.Error = validationErrorMessage;

                                if (string.IsNullOrEmpty(validationErrorMessage))
                                    break;
                                else
                                    valid = false;

                                break;
                            }
                        }
                        // Rows are added even when their error is empty, so list position matches
                        // row order and therefore the sheet row later.
                        model.Wyciag.Add(item);
                    }
                }

                if (reader.LocalName.Equals("WyciagCtrl") && reader.NodeType != XmlNodeType.EndElement) {
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read()) {
                        if (reader.LocalName.Equals("WyciagCtrl") && reader.NodeType == XmlNodeType.EndElement) {
                            model.WyciagCtrl.Error = validationErrorMessage;

                            if (string.IsNullOrEmpty(validationErrorMessage))
                                break;
                            else
                                valid = false;

                            break;
                        }
                    }
                }
            }

            try {
                saveWalidacja();
                saveWyciag();
            }
            catch {
                throw;
            }

            return valid;
        }

        private void saveWalidacja() {
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 3, "Walidacja");

            if (worksheet != null) {
                worksheet.Protection.IsProtected = false;

                // Cells B2, B3 and B4 take the header, Podmiot and WyciagCtrl errors; B2 also
                // carries the NumerRachunku and Salda text.
                worksheet.Cells[2, 2].Value = model.Naglowek.Error;
                worksheet.Cells[3, 2].Value = model.Podmiot.Error;
                worksheet.Cells[4, 2].Value = model.WyciagCtrl.Error;

                ExcelWorksheetExtension.RangeWrape(worksheet, "B2:B5", false);

                CloseWorkSheet(worksheet);
            }
        }

        private void saveWyciag() {
            object[,] values = getWyciag();
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 2, "Wyciag");

            worksheet.Protection.IsProtected = false;

            // Rows start at sheet row 5, so the range holds one cell per statement row: three rows
            // give A5:A7, filled in order from getWyciag.
            int row = 5;

            ExcelWorksheetExtension.SetRangeValue(worksheet, "A" + row + ":A" + ((model.Wyciag.Count + row) - 1), values);
            ExcelWorksheetExtension.RangeWrape(worksheet, "A" + row + ":A" + ((model.Wyciag.Count + row) - 1), false);

            CloseWorkSheet(worksheet);
        }

        private object[,] getWyciag() {
            // One column and one row per item, matching the shape of the column-A range that
            // SetRangeValue receives.
            object[,] result = new object[model.Wyciag.Count, 1];

            for (int i = 0; i < model.Wyciag.Count; i++)
                result[i, 0] = model.Wyciag[i].Error;

            return result;
        }
    }
}
