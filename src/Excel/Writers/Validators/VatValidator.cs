/*
 * Validates a VAT XML document in one forward pass and records on a new VatModel the error text of
 * the header, subject, every sales and purchase row, and both control sections. It then copies
 * that text into the Walidacja, Sprzedaż and Zakup sheets. For each recognised start element the
 * message fields are cleared, the reader is advanced to the matching end tag, and the text
 * collected in between is stored. ValidateXml returns false if any stored text is non-empty, and
 * it writes all three sheets regardless of the outcome. The model field links the read loop to the
 * save and get helpers, which depend on it being filled first.
 */
using JPK.Helpers;
using JPK.Models.VAT;
using OfficeOpenXml;
using System;
using System.Linq;
using System.Xml;

namespace JPK.Excel.Writers.Validators
{
    public class VatValidator : Validator
    {
        /// <summary>
        /// Rebuilt on each ValidateXml call; the writers read it after the read loop.
        /// </summary>
        VatModel model;

        /// <summary>
        /// Binds this validator to the VAT entry of JpkProp.Values and to the workbook at xlsxPath
        /// through the base constructor.
        /// </summary>
        public VatValidator(string xlsxPath) : base(JpkProp.Values[JpkType.VAT], xlsxPath) { }


        protected override bool ValidateXml()
        {
            // A new model per call keeps rows from a previous run out of the sheets.
            model = new VatModel();
            bool valCheck = true;
            //zapisubiera się komunikat walidacji dla wszystkich nodów modelu meta-danych.
            while (reader.Read())
            {
                // MoveToContent skips whitespace and comments before the name tests.
                reader.MoveToContent();
                // Separate ifs: after a block has consumed its element, the reader rests on that
                // end tag, and the EndElement test stops the later blocks from matching it.
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    this.validationErrorMessage = "";
                    this.validationWarningMessage = "";
                    // Advances without looking at children until this element's end tag, or until
                    // Read returns false at the end of the document.
                    while (reader.Read())
                    {
                        if (this.reader.LocalName.Equals("Naglowek") && this.reader.NodeType == XmlNodeType.EndElement)
                        {                            
                            model.Naglowek.Error = validationErrorMessage;

                            if (!string.IsNullOrEmpty(validationErrorMessage))
                            {
                                // One failing section is enough for a false result, but the pass
                                // continues.
                                valCheck = false;
                            }
                            break;
                        }
                    }
                }

                if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // Podmiot1 is reset and scanned like the header.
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
                    // In demo mode only the first AppConfig.DemoLinesNo sales rows are kept. Later
                    // rows are not consumed here, so their errors never reach the model or
                    // valCheck.
                    if (!AppConfig.Client.IsDemo || model.Sprzedaz.Count < AppConfig.DemoLinesNo)
                    {
                        this.validationErrorMessage = "";
                        this.validationWarningMessage = "";
                        // One item per row; its list index gives its sheet row.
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
                        // Added after the inner loop whether the end tag or the end of the
                        // document stopped it.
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
                    // Purchase rows are capped by their own count, separate from the sales rows.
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
                        // Document order is kept, so sheet row i matches the i-th collected
                        // ZakupWiersz.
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

            try
            {
                // All three writers run after the read loop because they read model. An exception
                // from one of them reaches the caller and stops the writers after it.
                saveWalidacja();
                // Sprzedaż and Zakup are written even when their lists are empty.
                saveSprzedaz();
                saveZakup();
            }
            catch
            {
                throw;
            }
            //ZWRACA PRAWDĘ LUB FAŁSZ W ZALEŻNOŚCI OD RESULTATÓW WALIDACJI
            return valCheck;
        }

        private void saveWalidacja()
        {
            // Writing is skipped when getWorkSheet returns null for Walidacja at index 4.
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            if (sheet != null)
            {
                // Protection is lifted so the cells can be set.
                sheet.Protection.IsProtected = false;
                // Column B layout: B2 header, B3 subject, B5 sales control, B7 purchase control;
                // rows 4 and 6 are not touched.
                sheet.Cells["B2"].Value = model.Naglowek.Error;
                sheet.Cells["B3"].Value = model.Podmiot.Error;
                sheet.Cells["B5"].Value = model.SprzedazCtrl.Error;
                sheet.Cells["B7"].Value = model.ZakupCtrl.Error;
                sheet.RangeWrape("B2:B7");

                // Only a found sheet is closed.
                CloseWorkSheet(sheet);
            }
        }

        private void saveSprzedaz()
        {
            // Built first, with one row per collected sales entry.
            object[,] data = getSprzedaz();
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 2, "Sprzedaż");
            sheet.Protection.IsProtected = false;

            // Rows above 5 are header, so entry i goes to row 5 + i.
            int rangeHeader = 5; //in excel file because A5:K5 is a header
            // The range end is Count + 4, so 3 sales rows give A5:A7.
            sheet.SetRangeValue("A" + rangeHeader + ":A" + (model.Sprzedaz.Count + (rangeHeader - 1)), data);
            sheet.RangeWrape("A" + rangeHeader + ":A" + (model.Sprzedaz.Count + (rangeHeader - 1)));
            CloseWorkSheet(sheet);
        }

        private void saveZakup()
        {
            // One row per collected purchase entry, in document order.
            object[,] data = getZakup();
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 3, "Zakup");
            sheet.Protection.IsProtected = false;

            int rangeHeader = 5; //in excel file because A5:K5 is a header
            // With 5 purchase rows the range is A5:A9.
            sheet.SetRangeValue("A" + rangeHeader + ":A" + (model.Zakup.Count + (rangeHeader - 1)), data);
            sheet.RangeWrape("A" + rangeHeader + ":A" + (model.Zakup.Count + (rangeHeader - 1)));
            CloseWorkSheet(sheet);
        }

        private object[,] getSprzedaz()
        {
            object[,] data;

            // Thirty-six columns are allocated, but only column 0 is filled, with each row's error
            // text.
            data = new object[model.Sprzedaz.Count, 36];

            for (int i = 0; i < model.Sprzedaz.Count; i++)
            {
                data[i, 0] = model.Sprzedaz[i].Error;
            }
            return data;
        }

        private object[,] getZakup()
        {
            object[,] data;

            // Fourteen columns are allocated, and again only column 0 gets the row's error text.
            data = new object[model.Zakup.Count, 14];

            for (int i = 0; i < model.Zakup.Count; i++)
            {
                data[i, 0] = model.Zakup[i].Error;
            }
            return data;
        }
    }
}
