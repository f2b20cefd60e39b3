/*
 * Checks a V7M JPK XML file and writes the error text of each part back into the workbook.
 * ValidateXml reads the document once. Naglowek, Podmiot1 and Deklaracja are handled at top level,
 * while sale and purchase rows and their control sums are looked for only inside Ewidencja, by a
 * nested loop on the same reader. At each part's opening tag the shared error and warning strings
 * are cleared, and at its closing tag the error text is stored on a new V7MModel. The Walidacja
 * sheet is always written afterwards; the Sprzedaż and Zakup sheets are written only when rows of
 * that kind were collected. The result is false if any stored error is non-empty.
 */
using JPK.Helpers;
using JPK.Models.V7M;
using OfficeOpenXml;
using OfficeOpenXml.ConditionalFormatting;
using System;
using System.Linq;
using System.Xml;

namespace JPK.Excel.Writers.Validators
{
    public class V7MValidator : Validator
    {
        /// <summary>
        /// Recreated on every ValidateXml call; the save and get methods read it, so they depend on
        /// the parse that has just finished.
        /// </summary>
        private V7MModel model;

        public V7MValidator(string xlsxPath) : base(JpkProp.Values[JpkType.V7M], xlsxPath)
        {

        }

        protected override bool ValidateXml()
        {

            model = new V7MModel();
            bool valid = true;

            // MoveToContent skips whitespace, comments and similar nodes before the name tests.
            // Each handled element is read up to its own closing tag, which later tests in the
            // same pass do not match.
            while (reader.Read())
            {
                reader.MoveToContent();
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Clearing at the opening tag makes the error text found at the closing tag
                    // describe only this element; the warning text is reset but not stored.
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

                if (reader.LocalName.Equals("Deklaracja") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                        if (reader.LocalName.Equals("Deklaracja") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            model.Deklaracja.Error = validationErrorMessage;
                            if (!string.IsNullOrEmpty(validationErrorMessage))
                                valid = false;
                            break;
                        }
                }

                // Rows and control sums are matched only while inside Ewidencja. This loop
                // advances the same reader and hands back to the outer loop at the Ewidencja
                // closing tag, so SprzedazWiersz or ZakupWiersz elements outside it are never
                // collected.
                if (reader.LocalName.Equals("Ewidencja") && reader.NodeType != XmlNodeType.EndElement)
                {
                    while (reader.Read())
                    {
                        #region Ewidencja

                        // Leaving on the closing tag puts the reader on a node that none of the
                        // outer tests match, so the outer loop just reads on.
                        if (reader.LocalName.Equals("Ewidencja") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            break;
                        }

                        if (reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            // In demo mode each list is capped at DemoLinesNo on its own. With a
                            // limit of 10, up to 10 sales and 10 purchases are kept; later rows
                            // are read through by the Ewidencja loop without being recorded.
                            if (!AppConfig.Client.IsDemo || model.Sprzedaz.Count < AppConfig.DemoLinesNo)
                            {
                                validationErrorMessage = "";
                                validationWarningMessage = "";
                                SprzedazItem sprzedaz = new SprzedazItem();
                                while (reader.Read())
                                    if (reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        sprzedaz.Error = validationErrorMessage;
                                        if (!string.IsNullOrEmpty(validationErrorMessage))
                                            valid = false;
                                        break;
                                    }

                                // Added even when its error is empty, so list index i matches
                                // sheet row i + 6.
                                model.Sprzedaz.Add(sprzedaz);
                            }
                        }

                        if (reader.LocalName.Equals("SprzedazCtrl") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            while (reader.Read())
                                if (reader.LocalName.Equals("SprzedazCtrl") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    model.SprzedazCtrl.Error = validationErrorMessage;
                                    if (!string.IsNullOrEmpty(validationErrorMessage))
                                        valid = false;
                                    break;
                                }
                        }

                        if (reader.LocalName.Equals("ZakupWiersz") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            if (!AppConfig.Client.IsDemo || model.Zakup.Count < AppConfig.DemoLinesNo)
                            {
                                validationErrorMessage = "";
                                validationWarningMessage = "";
                                // Purchase rows follow the same pattern as sales rows, but go into
                                // their own list and onto their own sheet.
                                ZakupItem zakup = new ZakupItem();
                                while (reader.Read())
                                    if (reader.LocalName.Equals("ZakupWiersz") && reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        zakup.Error = validationErrorMessage;
                                        if (!string.IsNullOrEmpty(validationErrorMessage))
                                            valid = false;
                                        break;
                                    }

                                model.Zakup.Add(zakup);
                            }
                        }

                        if (reader.LocalName.Equals("ZakupCtrl") && reader.NodeType != XmlNodeType.EndElement)
                        {
                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            while (reader.Read())
                                if (reader.LocalName.Equals("ZakupCtrl") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    model.ZakupCtrl.Error = validationErrorMessage;
                                    if (!string.IsNullOrEmpty(validationErrorMessage))
                                        valid = false;
                                    break;
                                }
                        }
                        #endregion
                    }
                }
            }

            saveWalidacja();
            // The row sheets are skipped when their list is empty, so a reversed range such as
            // A6:A5 is never built and the sheet is left as it was.
            if (model.Sprzedaz.Count > 0)
                saveSprzedaz();
            if (model.Zakup.Count > 0)
                saveZakup();
            return valid;
        }

        #region Save

        private void saveWalidacja()
        {
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 5, "Walidacja");
            if (worksheet != null)
            {
                worksheet.Protection.IsProtected = false;
                // One error text per section in column B: B2 Naglowek, B3 Podmiot1, B4 Deklaracja,
                // B6 SprzedazCtrl and B8 ZakupCtrl; B5 and B7 are not written.
                worksheet.SetRangeValue("B2", model.Naglowek.Error);
                worksheet.SetRangeValue("B3", model.Podmiot.Error);
                worksheet.SetRangeValue("B4", model.Deklaracja.Error);
                worksheet.SetRangeValue("B6", model.SprzedazCtrl.Error);
                worksheet.SetRangeValue("B8", model.ZakupCtrl.Error);
                worksheet.RangeWrape("B2:B8", false);

                CloseWorkSheet(worksheet);
            }
        }

        private void saveSprzedaz()
        {
            object[,] sprzedaz = getSprzedaz();
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 3, "Sprzedaż");
            worksheet.Protection.IsProtected = false;
            // Sales errors start on row 6; with 2 rows the range is A6:A7, the last row being
            // Count + firstRow - 1.
            int firstRow = 6;
            worksheet.SetRangeValue("A" + firstRow + ":A" + (model.Sprzedaz.Count + firstRow - 1), sprzedaz);
            worksheet.RangeWrape("A" + firstRow + ":A" + (model.Sprzedaz.Count + firstRow - 1), false);
            CloseWorkSheet(worksheet);

        }

        private void saveZakup()
        {
            object[,] zakup = getZakup();
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 4, "Zakup");
            worksheet.Protection.IsProtected = false;
            // Purchase errors use the same layout, starting on row 6 of the Zakup sheet.
            int firstRow = 6;
            worksheet.SetRangeValue("A" + firstRow + ":A" + (model.Zakup.Count + firstRow - 1), zakup);
            worksheet.RangeWrape("A" + firstRow + ":A" + (model.Zakup.Count + firstRow - 1), false);
            CloseWorkSheet(worksheet);

        }

        #endregion

        #region Get Values

        private object[,] getSprzedaz()
        {
            // A single column holds one error text per collected row.
            object[,] sprzedaz = new object[model.Sprzedaz.Count, 1];

            for (int i = 0; i < model.Sprzedaz.Count; i++)
            {
                // Rows whose error is the empty string leave their cell null rather than writing
                // an empty string.
                if (model.Sprzedaz[i].Error != "")
                    sprzedaz[i, 0] = model.Sprzedaz[i].Error;
            }
            return sprzedaz;
        }

        private object[,] getZakup()
        {
            object[,] zakup = new object[model.Zakup.Count, 1];

            for (int i = 0; i < model.Zakup.Count; i++)
            {
                // As for sales, an empty error leaves the cell null.
                if (model.Zakup[i].Error != "")
                    zakup[i, 0] = model.Zakup[i].Error;
            }
            return zakup;
        }

        #endregion
    }
}
