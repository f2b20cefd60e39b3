/*
 * Checks a VAT3 JPK XML file and writes the error text of each part back into the workbook.
 * ValidateXml reads the document once. For Naglowek, Podmiot1, SprzedazWiersz, SprzedazCtrl,
 * ZakupWiersz and ZakupCtrl it clears the shared error and warning strings at the opening tag and
 * stores the error text found at the closing tag on a new VatModel. Rows are recognised at any
 * depth, with no surrounding Ewidencja element required. Afterwards the Walidacja sheet is always
 * written, and the Sprzedaż and Zakup sheets only when rows of that kind were collected. The
 * result is false if any stored error is non-empty.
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
    public class Vat3Validator : Validator
    {
        /// <summary>
        /// The model and its row types are named in full from JPK.Models.VAT3, not from the
        /// imported V7M namespace, so the V7M types of the same names are not used here.
        /// </summary>
        private JPK.Models.VAT3.VatModel model;
        public Vat3Validator(string xlsxPath) : base(JpkProp.Values[JpkType.VAT3], xlsxPath)
        {

        }

        protected override bool ValidateXml()
        {
            model = new JPK.Models.VAT3.VatModel();
            bool valid = true;

            // MoveToContent skips whitespace, comments and similar nodes before the name tests.
            // Each branch stops on its element's closing tag, which no following test matches, so
            // the next Read moves past it.
            while (reader.Read())
            {
                reader.MoveToContent();
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // The error text is cleared at the opening tag so that the value read at the
                    // closing tag covers only this element; warnings are cleared but never stored.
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

                if (reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // In demo mode each row list is capped at DemoLinesNo on its own. Rows past
                    // the cap are not read to their end here; the outer loop reads through their
                    // children without recording them.
                    if (!AppConfig.Client.IsDemo || model.Sprzedaz.Count < AppConfig.DemoLinesNo)
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";
                        JPK.Models.VAT3.SprzedazItem sprzedaz = new JPK.Models.VAT3.SprzedazItem();
                        while (reader.Read())
                            if (reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                sprzedaz.Error = validationErrorMessage;
                                if (!string.IsNullOrEmpty(validationErrorMessage))
                                    valid = false;
                                break;
                            }

                        // Added even with an empty error, so list index i matches sheet row i + 5.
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
                        JPK.Models.VAT3.ZakupItem zakup = new JPK.Models.VAT3.ZakupItem();
                        while (reader.Read())
                            if (reader.LocalName.Equals("ZakupWiersz") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                zakup.Error = validationErrorMessage;
                                if (!string.IsNullOrEmpty(validationErrorMessage))
                                    valid = false;
                                break;
                            }
                        // Purchase rows are kept aligned with the Zakup sheet in the same way.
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

            // Sheets are written after the full read; a row sheet is skipped when its list is
            // empty, so no reversed range such as A5:A4 is built.
            saveWalidacja();
            if (model.Sprzedaz.Count > 0)
                saveSprzedaz();
            if (model.Zakup.Count > 0)
                saveZakup();
            return valid;
        }

    #region Save

        private void saveWalidacja()
        {
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            if (worksheet != null)
            {
                worksheet.Protection.IsProtected = false;
                // One error text per section in column B: B2 Naglowek, B3 Podmiot1, B5
                // SprzedazCtrl and B7 ZakupCtrl; B4 and B6 are not written.
                worksheet.SetRangeValue("B2", model.Naglowek.Error);
                worksheet.SetRangeValue("B3", model.Podmiot.Error);
                worksheet.SetRangeValue("B5", model.SprzedazCtrl.Error);
                worksheet.SetRangeValue("B7", model.ZakupCtrl.Error);
                worksheet.RangeWrape("B2:B7", false);

                CloseWorkSheet(worksheet);
            }
        }

        private void saveSprzedaz()
        {
            object[,] sprzedaz = getSprzedaz();
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 2, "Sprzedaż");
            worksheet.Protection.IsProtected = false;
            // Sales errors start on row 5; with 3 rows the range is A5:A7, as the last row is
            // Count + firstRow - 1.
            int firstRow = 5;
            worksheet.SetRangeValue("A" + firstRow + ":A" + (model.Sprzedaz.Count + firstRow - 1), sprzedaz);
            worksheet.RangeWrape("A" + firstRow + ":A" + (model.Sprzedaz.Count + firstRow - 1), false);
            CloseWorkSheet(worksheet);

        }

        private void saveZakup()
        {
            object[,] zakup = getZakup();
            ExcelWorksheet worksheet = getWorkSheet(excelWorkBook, 3, "Zakup");
            worksheet.Protection.IsProtected = false;
            // Purchase errors use the same layout, starting on row 5 of the Zakup sheet.
            int firstRow = 5;
            worksheet.SetRangeValue("A" + firstRow + ":A" + (model.Zakup.Count + firstRow - 1), zakup);
            worksheet.RangeWrape("A" + firstRow + ":A" + (model.Zakup.Count + firstRow - 1), false);
            CloseWorkSheet(worksheet);

        }

    #endregion

    #region Get Values

        private object[,] getSprzedaz()
        {
            // A single column, filled with each row's error text as it is, empty strings included.
            object[,] sprzedaz = new object[model.Sprzedaz.Count, 1];

            for (int i = 0; i < model.Sprzedaz.Count; i++)
            {
                sprzedaz[i, 0] = model.Sprzedaz[i].Error;
            }
            return sprzedaz;
        }

        private object[,] getZakup()
        {
            // Same shape as the sales array: one row per collected purchase and one column holding
            // its error text.
            object[,] zakup = new object[model.Zakup.Count, 1];

            for (int i = 0; i < model.Zakup.Count; i++)
            {
                zakup[i, 0] = model.Zakup[i].Error;
            }
            return zakup;
        }
    #endregion
    }
}
