/*
 * Walks the PKPIR XML document once through the inherited reader and records, on a fresh
 * PkpirModel, the validation error text gathered inside each top-level section and each list or
 * row entry. It then copies that text into the workbook's Walidacja, Spis and Wiersz sheets. For
 * each recognised start element the message fields are cleared, the reader is moved to the
 * matching end tag, and the text collected in between is stored on the model. ValidateXml returns
 * false when any stored text is non-empty, but it still finishes the pass and writes every sheet.
 * The save and get helpers read the model field, so they only make sense after the read loop has
 * run.
 */
using JPK.Helpers;
using JPK.Models.PKPIR;
using OfficeOpenXml;
using System;
using System.Linq;
using System.Xml;

namespace JPK.Excel.Writers.Validators
{
    public class PkpirValidator : Validator
    {
        /// <summary>
        /// Holds the results of the latest ValidateXml run and is rebuilt on each call; the save
        /// and get helpers read it, so it is null until ValidateXml has started.
        /// </summary>
        PkpirModel model;

        /// <summary>
        /// Binds this validator to the PKPIR2 settings in JpkProp.Values and to the workbook at
        /// xlsxPath; both are handed to the base Validator.
        /// </summary>
        public PkpirValidator(string xlsxPath) : base(JpkProp.Values[JpkType.PKPIR2], xlsxPath) { }

        protected override bool ValidateXml()
        {
            // A new model on each call keeps errors from an earlier run out of this one.
            model = new PkpirModel();
            bool valCheck = true;
            //zapisubiera się komunikat walidacji dla wszystkich nodów modelu meta-danych.             
            while (reader.Read())
            {
                // MoveToContent skips whitespace, comments and processing instructions, so the
                // name and node-type tests below see a content node.
                reader.MoveToContent();
                // These are separate ifs, not else-ifs. After a block has consumed its element,
                // the reader sits on that end tag, and the EndElement test makes the later checks
                // reject it.
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Clearing both messages means the header keeps only errors raised inside its
                    // own element.
                    this.validationErrorMessage = "";
                    this.validationWarningMessage = "";
                    // Children are passed over without inspection and only the matching end tag
                    // stops the loop. If the document ends first, Read returns false and no error
                    // is stored for the header.
                    while (reader.Read())
                    {
                        if (this.reader.LocalName.Equals("Naglowek") && this.reader.NodeType == XmlNodeType.EndElement)
                        {
                            // An empty string here means the header raised no errors between its
                            // start and end tags.
                            model.Naglowek.Error = validationErrorMessage;

                            if (!string.IsNullOrEmpty(validationErrorMessage))
                            {
                                // One failing section makes the whole result false, but later
                                // sections are still read and recorded.
                                valCheck = false;
                            }
                            break;
                        }
                    }
                }

                if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // Same reset-and-scan pattern as the header, applied to the Podmiot1 element.
                    this.validationErrorMessage = "";
                    this.validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Podmiot1") && reader.NodeType == XmlNodeType.EndElement)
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

                if (reader.LocalName.Equals("PKPIRInfo") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // PKPIRInfo follows the same pattern; its text is stored on model.PkpirInfo.
                    this.validationErrorMessage = "";
                    this.validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("PKPIRInfo") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            model.PkpirInfo.Error = validationErrorMessage;

                            if (!string.IsNullOrEmpty(validationErrorMessage))
                            {
                                valCheck = false;
                            }
                            break;
                        }
                    }
                }

                if (reader.LocalName.Equals("PKPIRSpis") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // In demo mode only the first AppConfig.DemoLinesNo entries are collected.
                    // With a limit of 10, the 11th PKPIRSpis start tag fails this test, so this
                    // block does not consume it. The outer loop then walks through its children,
                    // and its errors neither reach the sheet nor set valCheck to false.
                    if (!AppConfig.Client.IsDemo || model.PkpirSpis.Count < AppConfig.DemoLinesNo)
                    {
                        this.validationErrorMessage = "";
                        this.validationWarningMessage = "";
                        // Each entry gets its own item, and its position in PkpirSpis later
                        // decides its sheet row.
                        PkpirSpis item = new PkpirSpis();
                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("PKPIRSpis") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                item.Error = validationErrorMessage;

                                if (!string.IsNullOrEmpty(validationErrorMessage))
                                {
                                    valCheck = false;
                                }

                                break;
                            }
                        }
                        // The item is added after the inner loop, whether the loop stopped at the
                        // end tag or at the end of the document.
                        model.PkpirSpis.Add(item);
                    }

                }

                if (reader.LocalName.Equals("PKPIRWiersz") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Same demo cap as the list entries, counted separately against PkpirWiersz.
                    if (!AppConfig.Client.IsDemo || model.PkpirWiersz.Count < AppConfig.DemoLinesNo)
                    {
                        this.validationErrorMessage = "";
                        this.validationWarningMessage = "";
                        PkpirWiersz item = new PkpirWiersz();
                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("PKPIRWiersz") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                item.Error = validationErrorMessage;

                                if (!string.IsNullOrEmpty(validationErrorMessage))
                                {
                                    valCheck = false;
                                }

                                break;
                            }
                        }
                        // List order matches document order, so row i of the Wiersz sheet belongs
                        // to the i-th collected PKPIRWiersz.
                        model.PkpirWiersz.Add(item);
                    }
                }

                if (reader.LocalName.Equals("PKPIRCtrl") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // The control section is reset and scanned like the other single sections.
                    this.validationErrorMessage = "";
                    this.validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("PKPIRCtrl") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            model.PkpirCtrl.Error = validationErrorMessage;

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
                // All three writers run only after the read loop because they read model. An
                // exception from any of them reaches the caller, and the writers after it do not
                // run.
                saveWalidacja();
                saveSpis();
                saveWiersz();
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
            // Asks getWorkSheet for the Walidacja sheet at index 4, and writing is skipped when it
            // returns null.
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 4, "Walidacja");
            if (sheet != null)
            {
                // Protection is lifted so the result cells can be written.
                sheet.Protection.IsProtected = false;
                // Column B holds one message per section: row 2 header, row 3 subject, row 6
                // control.
                sheet.Cells[2, 2].Value = model.Naglowek.Error;
                sheet.Cells[3, 2].Value = model.Podmiot.Error;
                sheet.Cells[6, 2].Value = model.PkpirCtrl.Error;
                sheet.RangeWrape("B2:B6");

                // CloseWorkSheet is reached only when the sheet was found.
                CloseWorkSheet(sheet);
            }
        }

        private void saveSpis()
        {
            // Built before the sheet is fetched; it has one row per collected entry.
            object[,] data = getSpis();
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 2, "Spis");
            sheet.Protection.IsProtected = false;
            // With no entries nothing is written, but the sheet is still unprotected and closed.
            if (model.PkpirSpis.Count > 0)
            {
                // Rows above 5 are header, so entry i lands in row 5 + i.
                int rangeHeader = 5; //in excel file because A5:K5 is a header
                // The range end is Count + 4, so 3 entries give A5:A7, one row per entry.
                sheet.SetRangeValue("A" + rangeHeader + ":A" + (model.PkpirSpis.Count + (rangeHeader - 1)), data);
                sheet.RangeWrape("A" + rangeHeader + ":A" + (model.PkpirSpis.Count + (rangeHeader - 1)));
            }
            CloseWorkSheet(sheet);
        }

        private void saveWiersz()
        {

            object[,] data = getWiersz();
            ExcelWorksheet sheet = getWorkSheet(excelWorkBook, 3, "Wiersz");
            sheet.Protection.IsProtected = false;

            // Same layout as Spis: entry i goes to row 5 + i.
            int rangeHeader = 5; //in excel file because A5:K5 is a header
            // With 2 rows the range string is A5:A6; there is no zero-count check in this method.
            sheet.SetRangeValue("A" + rangeHeader + ":A" + (model.PkpirWiersz.Count + (rangeHeader - 1)), data);
            sheet.RangeWrape("A" + rangeHeader + ":A" + (model.PkpirWiersz.Count + (rangeHeader - 1)));
            CloseWorkSheet(sheet);
        }

        private object[,] getSpis()
        {
            object[,] data;

            // Three columns are allocated, but only column 0 gets the entry's error text; the
            // others stay null.
            data = new object[model.PkpirSpis.Count, 3];

            for (int i = 0; i < model.PkpirSpis.Count; i++)
            {
                data[i, 0] = model.PkpirSpis[i].Error;
            }
            return data;
        }

        private object[,] getWiersz()
        {
            object[,] data;

            // Nineteen columns are allocated and only column 0 is filled, with each row's error
            // text.
            data = new object[model.PkpirWiersz.Count, 19];

            for (int i = 0; i < model.PkpirWiersz.Count; i++)
            {
                data[i, 0] = model.PkpirWiersz[i].Error;
            }
            return data;
        }
    }
}
