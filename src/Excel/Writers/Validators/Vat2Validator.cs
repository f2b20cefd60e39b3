/*
 * Validates a VAT2 XML document in one forward pass and records the error text of the header,
 * subject, each sales and purchase row, and both control sections on a new VatModel. It then
 * writes those messages into the workbook. For each recognised start element the message fields
 * are cleared, the reader runs to the matching end tag, and the text gathered in between is
 * stored. Any non-empty text makes ValidateXml return false. The Walidacja sheet is always
 * written, while the Sprzedaż and Zakup sheets are written only when rows were collected.
 */
using JPK.Helpers;
using JPK.Models.VAT2;
using OfficeOpenXml;
using System;
using System.Linq;
using System.Xml;

namespace JPK.Excel.Writers.Validators
{
    public class Vat2Validator : Validator
    {
        /// <summary>
        /// Results of the latest run, replaced on each ValidateXml call and read by the save and
        /// get helpers afterwards.
        /// </summary>
        VatModel model;

        /// <summary>
        /// Binds this validator to the VAT2 entry of JpkProp.Values and to the workbook at xlsxPath
        /// through the base constructor.
        /// </summary>
        public Vat2Validator(string xlsxPath) : base(JpkProp.Values[JpkType.VAT2], xlsxPath) { }


        protected override bool ValidateXml()
        {
            // Fresh model per call, so lists and messages start empty.
            model = new VatModel();
            bool valCheck = true;
            //zapisubiera się komunikat walidacji dla wszystkich nodów modelu meta-danych.
            while (reader.Read())
            {
                // MoveToContent skips whitespace and comments so the tests below see an element or
                // text node.
                reader.MoveToContent();
                // These are independent ifs. Once a block has consumed an element, the reader is
                // on that end tag, which the EndElement test keeps the following checks from
                // matching.
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    this.validationErrorMessage = "";
                    this.validationWarningMessage = "";
                    // Scans forward without inspecting children until this element's end tag or
                    // the end of the document.
                    while (reader.Read())
                    {
                        if (this.reader.LocalName.Equals("Naglowek") && this.reader.NodeType == XmlNodeType.EndElement)
                        {                            
                            model.Naglowek.Error = validationErrorMessage;

                            if (!string.IsNullOrEmpty(validationErrorMessage))
                            {
                                // Any failing section makes the overall result false, while
                                // reading continues.
                                valCheck = false;
                            }
                            break;
                        }
                    }
                }

                if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // Podmiot1 is reset and scanned the same way as the header.
                    this.validationErrorMessage = "";
                    this.validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (this.reader.LocalName.Equals("Podmiot1") && this.reader.NodeType == XmlNodeType.EndElement)
                        {                            
                            model.Podmiot.Error = validationErrorMessage;

                            if (!string.IsNullOrEmpty(validationErrorMessage))
                            {
                                valCheck = false;
                            }
                            break;
                        }
                    }
                }
                if (reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // In demo mode only the first AppConfig.DemoLinesNo sales rows are recorded. A
                    // row past the limit is not consumed here, so the outer loop walks its
                    // children and its errors are neither stored nor counted in valCheck.
                    if (!AppConfig.Client.IsDemo || model.Sprzedaz.Count < AppConfig.DemoLinesNo)
                    {
                        this.validationErrorMessage = "";
                        this.validationWarningMessage = "";
                        // One item per row; its index in Sprzedaz becomes its sheet row offset.
                        SprzedazItem item = new SprzedazItem();
                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("SprzedazWiersz") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                item.Error = validationErrorMessage;

                                if (!string.IsNullOrEmpty(validationErrorMessage))
                                {
                                    valCheck = false;
                                }
                                break;
                            }
                        }
                        // Added after the inner loop whether or not the end tag was reached.
                        model.Sprzedaz.Add(item);
                    }
                }
                if (reader.LocalName.Equals("SprzedazCtrl") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // The sales control section is stored on model.SprzedazCtrl.
                    this.validationErrorMessage = "";
                    this.validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (this.reader.LocalName.Equals("SprzedazCtrl") && this.reader.NodeType == XmlNodeType.EndElement)
                        {
                            model.SprzedazCtrl.Error = validationErrorMessage;

                            if (!string.IsNullOrEmpty(validationErrorMessage))
                            {
                                valCheck = false;
                            }
                            break;
                        }
                    }
                }
                if (reader.LocalName.Equals("ZakupWiersz") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // Purchase rows have their own demo counter, independent of the sales rows.
                    if (!AppConfig.Client.IsDemo || model.Zakup.Count < AppConfig.DemoLinesNo)
                    {
                        this.validationErrorMessage = "";
                        this.validationWarningMessage = "";
                        ZakupItem item = new ZakupItem();
                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("ZakupWiersz") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                item.Error = validationErrorMessage;

                                if (!string.IsNullOrEmpty(validationErrorMessage))
                                {
                                    valCheck = false;
                                }

                                break;
                            }
                        }
                        // List order follows document order, which keeps sheet rows aligned with
                        // the XML rows.
                        model.Zakup.Add(item);
                    }
                }
                if (reader.LocalName.Equals("ZakupCtrl") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // The purchase control section follows the same reset-and-scan pattern.
                    this.validationErrorMessage = "";
                    this.validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (this.reader.LocalName.Equals("ZakupCtrl") && this.reader.NodeType == XmlNodeType.EndElement)
                        {
                            model.ZakupCtrl.Error = validationErrorMessage;

                            if (!string.IsNullOrEmpty(validationErrorMessage))
                            {
                                valCheck = false;
                            }
                            break;
                        }
                    }
                }
            }
            saveWalidacja();
            // Row sheets are written only when rows exist, so an empty list never produces a range
            // like A5:A4.
            if (model.Sprzedaz.Count > 0)
            {
                saveSprzedaz();
            }
            if (model.Zakup.Count > 0)
            {
                saveZakup();
            }

            //ZWRACA PRAWDĘ LUB FAŁSZ W ZALEŻNOŚCI OD RESULTATÓW WALIDACJI
            return valCheck;
        }

        private void saveWalidacja()
        {
            // Writing is skipped when getWorkSheet returns null for the Walidacja sheet at index
            // 4.
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            if (sheet != null)
            {
                // Protection is lifted before any cell is set.
                sheet.Protection.IsProtected = false;
                // Layout: B2 header, B3 subject, B5 sales control, B7 purchase control; rows 4 and
                // 6 are left untouched.
                sheet.SetRangeValue("B2", model.Naglowek.Error);
                sheet.SetRangeValue("B3", model.Podmiot.Error);
                sheet.SetRangeValue("B5", model.SprzedazCtrl.Error);
                sheet.SetRangeValue("B7", model.ZakupCtrl.Error);
                sheet.RangeWrape("B2:B7");

                // Only a found sheet is closed.
                CloseWorkSheet(sheet);
            }
        }

        private void saveSprzedaz()
        {
            // One row per collected sales entry, in document order.
            object[,] data = getSprzedaz();
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 2, "Sprzedaż");
            sheet.Protection.IsProtected = false;

            // Rows above 5 are header, so entry i goes to row 5 + i.
            int rangeHeader = 5; //in excel file because A5:K5 is a header
            // The range end is Count + 4, so 4 sales rows give A5:A8.
            sheet.SetRangeValue("A" + rangeHeader + ":A" + (model.Sprzedaz.Count + (rangeHeader - 1)), data);
            sheet.RangeWrape("A" + rangeHeader + ":A" + (model.Sprzedaz.Count + (rangeHeader - 1)));
            CloseWorkSheet(sheet);
        }

        private void saveZakup()
        {
            // Only called when Zakup has at least one row, so the range below is never empty.
            object[,] data = getZakup();
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 3, "Zakup");
            sheet.Protection.IsProtected = false;

            int rangeHeader = 5; //in excel file because A5:K5 is a header
            // With 2 purchase rows the range is A5:A6.
            sheet.SetRangeValue("A" + rangeHeader + ":A" + (model.Zakup.Count + (rangeHeader - 1)), data);
            sheet.RangeWrape("A" + rangeHeader + ":A" + (model.Zakup.Count + (rangeHeader - 1)));
            CloseWorkSheet(sheet);
        }

        private object[,] getSprzedaz()
        {
            object[,] data;

            // A single column, matching the one-column A range it is written into.
            data = new object[model.Sprzedaz.Count, 1];

            for (int i = 0; i < model.Sprzedaz.Count; i++)
            {
                // Column 0 carries the row's error text; an empty string marks a row without
                // errors.
                data[i, 0] = model.Sprzedaz[i].Error;
            }
            return data;
        }

        private object[,] getZakup()
        {
            object[,] data;

            // Same one-column shape as the sales data, one row per purchase entry.
            data = new object[model.Zakup.Count, 1];

            for (int i = 0; i < model.Zakup.Count; i++)
            {
                data[i, 0] = model.Zakup[i].Error;
            }
            return data;
        }
    }
}
