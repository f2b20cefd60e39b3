/*
 * Checks an FA JPK XML file and writes the error text found for each part back into the workbook.
 * ValidateXml reads the document once. For Naglowek, Podmiot1, Faktura, FakturaCtrl,
 * StawkiPodatku, FakturaWiersz and FakturaWierszCtrl it clears the shared error and warning
 * strings at the opening tag. At the matching closing tag it stores the error text on a new
 * FaModel. Afterwards saveWalidacja, saveFaktura and saveFakturaWiersz copy those texts to the
 * Walidacja, Faktura and FakturaWiersz sheets in that order. The result is false if any stored
 * error text is non-empty.
 */
using JPK.Helpers;
using JPK.Models.FA;
using OfficeOpenXml;
using OfficeOpenXml.ConditionalFormatting;
using System;
using System.Linq;
using System.Xml;

namespace JPK.Excel.Writers.Validators
{
    public class FaValidator : Validator
    {
        /// <summary>
        /// Replaced with a new FaModel on every ValidateXml call; the save and get methods read
        /// this instance, so they must run after the parsing loop.
        /// </summary>
        private JPK.Models.FA.FaModel model;
        public FaValidator(string xlsxPath) : base(JpkProp.Values[JpkType.FA], xlsxPath)
        {

        }

        protected override bool ValidateXml()
        {
            model = new Models.FA.FaModel();
            bool valid = true;
           
            // MoveToContent skips whitespace, comments and similar nodes so the name tests see
            // elements. Each branch leaves the reader on its own closing tag, which none of the
            // following tests matches, so at most one section is consumed per pass.
            while (reader.Read())
            {
                reader.MoveToContent();
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // The error text is cleared at the opening tag so that what is left in it at
                    // the closing tag belongs only to this element; warnings are cleared but not
                    // kept.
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
                #region Faktura

                if (reader.LocalName.Equals("Faktura") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // In demo mode at most DemoLinesNo invoices are collected. Beyond that the
                    // element is not consumed here, and the outer loop simply reads through its
                    // children without recording anything.
                    if (!AppConfig.Client.IsDemo || model.Faktura.Count < AppConfig.DemoLinesNo)
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";
                        FakturaItem faktura = new FakturaItem();
                        while (reader.Read())
                            if (reader.LocalName.Equals("Faktura") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                faktura.Error = validationErrorMessage;
                                if (!string.IsNullOrEmpty(validationErrorMessage))
                                    valid = false;
                                break;
                            }

                        // Every collected invoice is added, even with an empty error, so model
                        // index i lines up with sheet row i + 5.
                        model.Faktura.Add(faktura);
                    }
                }

                if (reader.LocalName.Equals("FakturaCtrl") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                        if (reader.LocalName.Equals("FakturaCtrl") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            model.FakturaCtrl.Error = validationErrorMessage;
                            if (!string.IsNullOrEmpty(validationErrorMessage))
                                valid = false;
                            break;
                        }
                }

                if (reader.LocalName.Equals("StawkiPodatku") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                        if (reader.LocalName.Equals("StawkiPodatku") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            // Tax-rate errors have no cell of their own and are appended to the
                            // header error, so B2 on the Walidacja sheet shows Naglowek errors
                            // followed by StawkiPodatku errors. Because reaching Naglowek
                            // overwrites the header error, the text is only kept when
                            // StawkiPodatku comes after Naglowek.
                            model.Naglowek.Error += validationErrorMessage;
                            if (!string.IsNullOrEmpty(validationErrorMessage))
                                valid = false;
                            break;
                        }
                }
                if (reader.LocalName.Equals("FakturaWiersz") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // The demo limit is counted separately for invoice lines. With a limit of 10,
                    // up to 10 Faktura and 10 FakturaWiersz entries are kept.
                    if (!AppConfig.Client.IsDemo || model.FakturaWiersz.Count < AppConfig.DemoLinesNo)
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";
                        FakturaWierszItem wiersz = new FakturaWierszItem();
                        while (reader.Read())
                            if (reader.LocalName.Equals("FakturaWiersz") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                wiersz.Error = validationErrorMessage;
                                if (!string.IsNullOrEmpty(validationErrorMessage))
                                    valid = false;
                                break;
                            }

                        // Added whatever its error, keeping the list aligned with the rows of the
                        // FakturaWiersz sheet.
                        model.FakturaWiersz.Add(wiersz);
                    }
                }

                if (reader.LocalName.Equals("FakturaWierszCtrl") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                        if (reader.LocalName.Equals("FakturaWierszCtrl") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            model.FakturaWierszCtrl.Error = validationErrorMessage;
                            if (!string.IsNullOrEmpty(validationErrorMessage))
                                valid = false;
                            break;
                        }
                }
                #endregion
            }
            // Written only once the document is fully read, when all section and row errors are
            // final; any exception from a save reaches the caller unchanged.
            try
            {
                saveWalidacja();
                saveFaktura();
                saveFakturaWiersz();
            }
            catch
            {
                throw;
            }
            return valid;
        }

        #region Save

        private void saveWalidacja()
        {
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            if (worksheet != null)
            {
                worksheet.Protection.IsProtected = false;
                // Column B gets one error text per section: row 2 for Naglowek (plus
                // StawkiPodatku), 3 for Podmiot1, 5 for FakturaCtrl and 7 for FakturaWierszCtrl;
                // rows 4 and 6 are left as they are.
                worksheet.Cells[2, 2].Value = model.Naglowek.Error;
                worksheet.Cells[3, 2].Value = model.Podmiot.Error;
                worksheet.Cells[5, 2].Value = model.FakturaCtrl.Error;
                worksheet.Cells[7, 2].Value = model.FakturaWierszCtrl.Error;
                worksheet.RangeWrape("B2:B7", false);

                CloseWorkSheet(worksheet);
            }
        }

        private void saveFaktura()
        {
            object[,] faktura = getFaktura();
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 2, "Faktura");
            worksheet.Protection.IsProtected = false;
            // Invoice errors start on row 5; with 4 invoices the range is A5:A8, as the last row
            // is Count + firstRow - 1.
            int firstRow = 5;
            worksheet.SetRangeValue("A" + firstRow + ":A" + (model.Faktura.Count + firstRow - 1), faktura);
            worksheet.RangeWrape("A" + firstRow + ":A" + (model.Faktura.Count + firstRow - 1), false);
            CloseWorkSheet(worksheet);

        }

        private void saveFakturaWiersz()
        {
            object[,] wiersz = getFakturaWiersz();
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 3, "FakturaWiersz");
            worksheet.Protection.IsProtected = false;
            // Same layout as the Faktura sheet: errors start on row 5, one row per collected
            // invoice line.
            int firstRow = 5;
            worksheet.SetRangeValue("A" + firstRow + ":A" + (model.FakturaWiersz.Count + firstRow - 1), wiersz);
            worksheet.RangeWrape("A" + firstRow + ":A" + (model.FakturaWiersz.Count + firstRow - 1), false);
            CloseWorkSheet(worksheet);

        }

#endregion

        #region Get Values

        private object[,] getFaktura()
        {
            // The array is 52 columns wide but only column 0 is filled, with each invoice's error
            // text; every other cell stays null.
            object[,] faktura = new object[model.Faktura.Count, 52];

            for (int i = 0; i < model.Faktura.Count; i++)
            {
                faktura[i, 0] = model.Faktura[i].Error;
            }
            return faktura;
        }
        private object[,] getFakturaWiersz()
        {
            // Eleven columns per line, of which only column 0 is set to the line's error text.
            object[,] wiersz = new object[model.FakturaWiersz.Count, 11];

            for (int i = 0; i < model.FakturaWiersz.Count; i++)
            {
                wiersz[i, 0] = model.FakturaWiersz[i].Error;
            }
            return wiersz;
        }
        #endregion

    }
}
