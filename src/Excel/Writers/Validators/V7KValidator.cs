/*
 * Checks a V7K file in one pass of the shared reader and writes per-section error text back into
 * the workbook. Naglowek, Podmiot1 and Deklaracja each get one text. Ewidencja is read by a nested
 * loop that records each SprzedazWiersz and ZakupWiersz as its own item, stores the SprzedazCtrl
 * and ZakupCtrl text, and stops at the Ewidencja end tag. ValidateXml returns false if any stored
 * text is not empty. The Walidacja sheet is always written afterwards; the Sprzedaż and Zakup
 * sheets are written only when they have rows.
 */
using OfficeOpenXml;
using JPK.Helpers;
using JPK.Models.V7K;
using System;
using System.Linq;

namespace JPK.Excel.Writers.Validators
{
    public class V7KValidator : Validator
    {
        /// <summary>
        /// Replaced on every ValidateXml call; the save methods read the counts and texts it holds.
        /// </summary>
        V7KModel model;
        /// <summary>
        /// Passes the V7K entry of JpkProp.Values and the workbook path to the base constructor.
        /// </summary>
        public V7KValidator(String xlsxPath)
            : base(JpkProp.Values[JPK.Helpers.JpkType.V7K], xlsxPath)
        {

        }

        /// <summary>
        /// Returns true only when every recorded section and row ended with empty error text. There
        /// is no try block, so an exception from a save method reaches the caller and the sheets
        /// after it are not written.
        /// </summary>
        protected override bool ValidateXml()
        {
            model = new V7KModel();
            bool result = true;
            while (reader.Read())
            {
                reader.MoveToContent();
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // The reset here drops any text set before this start tag, so Naglowek.Error
                    // covers only its own content.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            model.Naglowek.Error = validationErrorMessage;
                            if (String.IsNullOrEmpty(validationErrorMessage)) break;
                            else
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                }


                if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Podmiot1") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            model.Podmiot.Error = validationErrorMessage;
                            if (String.IsNullOrEmpty(validationErrorMessage)) break;
                            else
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                }


                if (reader.LocalName.Equals("Deklaracja") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Deklaracja") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            model.Deklaracja.Error = validationErrorMessage;
                            if (String.IsNullOrEmpty(validationErrorMessage)) break;
                            else
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                }

                if (reader.LocalName.Equals("Ewidencja") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // Ewidencja has no text of its own. Its children are handled here, and nodes
                    // between them only move the reader on.
                    while (reader.Read())
                    {
                        // Checked first in each pass so the loop ends at the Ewidencja end tag and
                        // control returns to the outer loop.
                        if (reader.LocalName.Equals("Ewidencja") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                            break;
                        if (reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                        {
                            // Demo clients keep at most AppConfig.DemoLinesNo sales rows. With a
                            // limit of 10, rows 1 to 10 are recorded and the 11th onwards are read
                            // past without an item.
                            if (AppConfig.Client.IsDemo == false || model.Sprzedaz.Count < AppConfig.DemoLinesNo)
                            {
                                validationErrorMessage = "";
                                validationWarningMessage = "";
                                // A fresh item is made for each recorded SprzedazWiersz.
                                SprzedazItem item = new SprzedazItem();
                                while (reader.Read())
                                {
                                    if (reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                    {
                                        item.Error = validationErrorMessage;
                                        if (String.IsNullOrEmpty(validationErrorMessage)) break;
                                        else
                                        {
                                            result = false;
                                            break;
                                        }
                                    }
                                }
                                // The item is added whether or not its text is empty, so
                                // model.Sprzedaz has one entry per recorded row, in document
                                // order.
                                model.Sprzedaz.Add(item);
                            }
                        }

                        // Each of these tests is reached in the same pass after a row handler. The
                        // reader then sits on that row's end tag, so the start-tag test fails and
                        // no node is read twice.
                        if (reader.LocalName.Equals("SprzedazCtrl") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                        {
                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("SprzedazCtrl") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                {
                                    model.SprzedazCtrl.Error = validationErrorMessage;
                                    if (String.IsNullOrEmpty(validationErrorMessage)) break;
                                    else
                                    {
                                        result = false;
                                        break;
                                    }
                                }
                            }
                        }

                        if (reader.LocalName.Equals("ZakupWiersz") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                        {
                            if (AppConfig.Client.IsDemo == false || model.Zakup.Count < AppConfig.DemoLinesNo)
                            {
                                validationErrorMessage = "";
                                validationWarningMessage = "";
                                ZakupItem item = new ZakupItem();
                                while (reader.Read())
                                {
                                    if (reader.LocalName.Equals("ZakupWiersz") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                    {
                                        item.Error = validationErrorMessage;
                                        if (String.IsNullOrEmpty(validationErrorMessage)) break;
                                        else
                                        {
                                            result = false;
                                            break;
                                        }
                                    }
                                }
                                model.Zakup.Add(item);
                            }
                        }
                        // ZakupCtrl is handled like SprzedazCtrl; its text lands in row 8 of
                        // Walidacja.
                        if (reader.LocalName.Equals("ZakupCtrl") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                        {
                            validationErrorMessage = "";
                            validationWarningMessage = "";
                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("ZakupCtrl") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                {
                                    model.ZakupCtrl.Error = validationErrorMessage;
                                    if (String.IsNullOrEmpty(validationErrorMessage)) break;
                                    else
                                    {
                                        result = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                }
            }

            // The summary is written first and always; each row sheet is written only when it has
            // entries. This keeps an empty model from producing a range like A6:A5.
            saveWalidacja();
            if (model.Sprzedaz.Count > 0)
                saveSprzedaz();
            if (model.Zakup.Count > 0)
                saveZakup();

            return result;
        }

        private void saveWalidacja()
        {
            // Sheet index 5 and name Walidacja are passed together. When getWorkSheet returns
            // null, nothing is written.
            var sheet = getWorkSheet(excelWorkBook, 5, "Walidacja");

            if (sheet != null)
            {
                sheet.Protection.IsProtected = false;
                // Single-cell addresses, one per section: B2, B3, B4, B6 and B8. Rows 5 and 7 are
                // not written, but the wrap range B2:B8 spans them.
                sheet.SetRangeValue("B2", model.Naglowek.Error);
                sheet.SetRangeValue("B3", model.Podmiot.Error);
                sheet.SetRangeValue("B4", model.Deklaracja.Error);
                sheet.SetRangeValue("B6", model.SprzedazCtrl.Error);
                sheet.SetRangeValue("B8", model.ZakupCtrl.Error);
                sheet.RangeWrape("B2:B8");
                CloseWorkSheet(sheet);
            }
        }
        private void saveSprzedaz()
        {
            var data = getSprzedaz();
            var sheet = getWorkSheet(excelWorkBook, 3, "Sprzedaż");
            sheet.Protection.IsProtected = false;
            // Rows start at 6. With 4 sales rows the range is A6:A9 (4 + 6 - 1 = 9).
            int row = 6;
            // The range height equals model.Sprzedaz.Count, matching the row count of the array
            // from getSprzedaz.
            sheet.SetRangeValue("A" + row + ":A" + (model.Sprzedaz.Count + row - 1), data);
            sheet.RangeWrape("A" + row + ":A" + (model.Sprzedaz.Count + row - 1));
            CloseWorkSheet(sheet);
        }
        private void saveZakup()
        {
            var data = getZakup();
            var sheet = getWorkSheet(excelWorkBook, 4, "Zakup");
            sheet.Protection.IsProtected = false;
            int row = 6;
            sheet.SetRangeValue("A" + row + ":A" + (model.Zakup.Count + row - 1), data);
            sheet.RangeWrape("A" + row + ":A" + (model.Zakup.Count + row - 1));
            CloseWorkSheet(sheet);
        }
        private object[,] getSprzedaz()
        {
            object[,] obj = new Object[model.Sprzedaz.Count, 1];
            for (int i = 0; i < model.Sprzedaz.Count; i++)
            {
                // Rows with empty text leave their cell null, so the sheet shows nothing for rows
                // without errors.
                if (model.Sprzedaz[i].Error != "")
                    obj[i, 0] = model.Sprzedaz[i].Error;
            }
            return obj;
        }
        private object[,] getZakup()
        {
            object[,] obj = new Object[model.Zakup.Count, 1];
            for (int i = 0; i < model.Zakup.Count; i++)
            {
                if (model.Zakup[i].Error != "")
                    obj[i, 0] = model.Zakup[i].Error;
            }
            return obj;
        }
    }
}
