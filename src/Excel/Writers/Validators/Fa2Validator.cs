/*
 * Checks an FA2 file in one pass of the shared reader and writes per-section error text back into
 * the workbook. ValidateXml handles the Naglowek, Podmiot1, Faktura, FakturaCtrl, StawkiPodatku,
 * FakturaWiersz and FakturaWierszCtrl elements the same way. At each start tag it clears the
 * shared error and warning messages, reads on to the matching end tag, and stores the error text
 * collected there in a new FaModel. Any stored text that is not empty makes the method return
 * false. Only after the whole document is read are the Walidacja, Faktura and FakturaWiersz sheets
 * filled from the model, so the model must be complete before any sheet is touched.
 */
using OfficeOpenXml;
using JPK.Helpers;
using JPK.Models.FA;
using System;
using System.Linq;

namespace JPK.Excel.Writers.Validators
{
    /// <summary>
    /// Holds per-section error text in model between ValidateXml and the save methods. The reader,
    /// the message fields and the workbook it uses are not declared here, so they come from the
    /// Validator base.
    /// </summary>
    public class Fa2Validator : Validator
    {
        /// <summary>
        /// Replaced at the start of every ValidateXml call, so each call starts from an empty
        /// model. The save methods read it, so they only work after ValidateXml has set it.
        /// </summary>
        FaModel model;
        /// <summary>
        /// Passes the FA2 entry of JpkProp.Values and the workbook path to the base constructor;
        /// nothing else is set up here.
        /// </summary>
        public Fa2Validator(String xlsxPath)
            : base(JpkProp.Values[JPK.Helpers.JpkType.FA2], xlsxPath)
        {

        }

        /// <summary>
        /// Returns true only when every recorded section ended with empty error text. Each section
        /// handler consumes nodes up to its own end tag. The tests after it in the same pass then
        /// see that end tag, which fails every start-tag test, and the next outer Read moves past
        /// it.
        /// </summary>
        protected override bool ValidateXml()
        {
            model = new FaModel();
            bool result = true;
            while (reader.Read())
            {
                // MoveToContent skips whitespace, comments and processing instructions, so the
                // name tests below look at an element or text node.
                reader.MoveToContent();
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // Clearing both messages here means Naglowek.Error holds only what is set
                    // after this start tag was reached; anything set earlier is dropped.
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            // The text is stored even when empty, and both branches stop at this
                            // end tag; only non-empty text turns result false.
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

                if (reader.LocalName.Equals("Faktura") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // Demo clients keep at most AppConfig.DemoLinesNo invoices. With a limit of 5,
                    // the sixth Faktura start tag fails this test, so no item is added and the
                    // outer loop simply reads on through that element's children.
                    if (AppConfig.Client.IsDemo == false || model.Faktura.Count < AppConfig.DemoLinesNo)
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";
                        // A fresh item is made for each recorded Faktura.
                        FakturaItem item = new FakturaItem();
                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("Faktura") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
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
                        // The item is added whether or not its text is empty, so model.Faktura
                        // keeps one entry per recorded invoice, in document order; that order is
                        // the row order on the sheet.
                        model.Faktura.Add(item);
                    }
                }

                if (reader.LocalName.Equals("FakturaCtrl") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("FakturaCtrl") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            model.FakturaCtrl.Error = validationErrorMessage;
                            if (String.IsNullOrEmpty(validationErrorMessage)) break;
                            else
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                }

                // StawkiPodatku has no field of its own. Its text is appended to Naglowek.Error
                // with +=, so it ends up in the same Walidacja cell as the Naglowek text.
                if (reader.LocalName.Equals("StawkiPodatku") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("StawkiPodatku") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            model.Naglowek.Error += validationErrorMessage;
                            if (String.IsNullOrEmpty(validationErrorMessage)) break;
                            else
                            {
                                result = false;
                                break;
                            }
                        }
                    }
                }

                if (reader.LocalName.Equals("FakturaWiersz") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // The same demo cap applies to rows, counted on model.FakturaWiersz separately
                    // from the invoices.
                    if (AppConfig.Client.IsDemo == false || model.FakturaWiersz.Count < AppConfig.DemoLinesNo)
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";
                        FakturaWierszItem item = new FakturaWierszItem();
                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("FakturaWiersz") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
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
                        model.FakturaWiersz.Add(item);
                    }
                }

                if (reader.LocalName.Equals("FakturaWierszCtrl") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("FakturaWierszCtrl") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            model.FakturaWierszCtrl.Error = validationErrorMessage;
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

            // The sheets are written in this order. If one throws, the catch rethrows the
            // exception unchanged and the later sheets are not written.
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

            return result;
        }

        private void saveWalidacja()
        {
            // When getWorkSheet returns null, the summary is skipped; the other save methods use
            // their sheet without this check.
            var sheet = getWorkSheet(excelWorkBook, 4, "Walidacja");

            if (sheet != null)
            {
                sheet.Protection.IsProtected = false;

                // Column B has one cell per section, in rows 2, 3, 5 and 7; the StawkiPodatku text
                // is already folded into the row 2 value.
                sheet.Cells[2, 2].Value = model.Naglowek.Error;
                sheet.Cells[3, 2].Value = model.Podmiot.Error;
                sheet.Cells[5, 2].Value = model.FakturaCtrl.Error;
                sheet.Cells[7, 2].Value = model.FakturaWierszCtrl.Error;

                // Row 4 and row 6 are not written, but the wrap range still spans them.
                sheet.RangeWrape("B2:B7");

                CloseWorkSheet(sheet);
            }
        }
        private void saveFaktura()
        {
            var data = getFaktura();
            var sheet = getWorkSheet(excelWorkBook, 2, "Faktura");
            sheet.Protection.IsProtected = false;
            int row = 5;
            // Rows start at 5. With 3 invoices the range is A5:A7 (3 + 5 - 1 = 7), one row per
            // model.Faktura entry.
            sheet.SetRangeValue("A" + row + ":A" + (model.Faktura.Count + row - 1), data);
            sheet.RangeWrape("A" + row + ":A" + (model.Faktura.Count + row - 1));
            CloseWorkSheet(sheet);
        }
        private void saveFakturaWiersz()
        {
            var data = getFakturaWiersz();
            var sheet = getWorkSheet(excelWorkBook, 3, "FakturaWiersz");
            sheet.Protection.IsProtected = false;
            int row = 5;
            sheet.SetRangeValue("A" + row + ":A" + (model.FakturaWiersz.Count + row - 1), data);
            sheet.RangeWrape("A" + row + ":A" + (model.FakturaWiersz.Count + row - 1));
            CloseWorkSheet(sheet);
        }
        /// <summary>
        /// Builds an array of Faktura count by 52 whose first column holds each invoice's error
        /// text; the other columns stay null.
        /// </summary>
        private object[,] getFaktura()
        {
            object[,] obj = new Object[model.Faktura.Count, 52];
            for (int i = 0; i < model.Faktura.Count; i++)
            {
                obj[i, 0] = model.Faktura[i].Error;
            }
            return obj;
        }
        /// <summary>
        /// Same shape as getFaktura, but 11 columns wide; only column 0 is filled.
        /// </summary>
        private object[,] getFakturaWiersz()
        {
            object[,] obj = new Object[model.FakturaWiersz.Count, 11];
            for (int i = 0; i < model.FakturaWiersz.Count; i++)
            {
                obj[i, 0] = model.FakturaWiersz[i].Error;
            }
            return obj;
        }

    }
}
