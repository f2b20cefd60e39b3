/*
 * Checks an FA3 file in one pass of the shared reader and records error text per section in an FA3
 * FaModel, returning false if any recorded text is not empty. Flat sections (Naglowek, Podmiot1,
 * FakturaCtrl, FakturaWierszCtrl, ZamowienieCtrl) get one text each. Faktura, FakturaWiersz and
 * each ZamowienieWiersz inside a Zamowienie get one item apiece, with a demo cap on how many are
 * kept. Text raised inside a Zamowienie but outside its rows is attached to that order's last row.
 * After the whole document is read, the Walidacja, Faktura, Zamowienia and FakturaWiersz sheets
 * are written from the model in that order.
 */
using OfficeOpenXml;
using JPK.Helpers;
using JPK.Models.FA3;
using System;
using System.Linq;

namespace JPK.Excel.Writers.Validators
{
    public class Fa3Validator : Validator
    {
        /// <summary>
        /// Replaced at the start of every ValidateXml call; the save methods read it afterwards.
        /// </summary>
        FaModel model;
        public Fa3Validator(String xlsxPath)
            : base(JpkProp.Values[JPK.Helpers.JpkType.FA3], xlsxPath)
        {

        }

        /// <summary>
        /// Each handler reads to its own end tag. Later tests in the same pass then see that end
        /// tag and fail their start-tag checks, so at most one handler consumes input per pass.
        /// </summary>
        protected override bool ValidateXml()
        {
            model = new FaModel();
            bool result = true;
            while (reader.Read())
            {
                reader.MoveToContent();
                // The reset just below means Naglowek.Error reflects only text set after this
                // start tag; earlier text is dropped.
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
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

                if (reader.LocalName.Equals("Faktura") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // Demo clients keep at most AppConfig.DemoLinesNo invoices. A later Faktura is
                    // not recorded, and the outer loop reads on through its children.
                    if (AppConfig.Client.IsDemo == false || model.Faktura.Count < AppConfig.DemoLinesNo)
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";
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

                if (reader.LocalName.Equals("FakturaWiersz") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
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

                if (reader.LocalName.Equals("Zamowienie") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // The demo test here uses the count of recorded FakturaWiersz rows. Once that
                    // count reaches AppConfig.DemoLinesNo, the whole Zamowienie element is left to
                    // the outer loop and no order entries are made.
                    if (AppConfig.Client.IsDemo == false || model.FakturaWiersz.Count < AppConfig.DemoLinesNo)
                    {
                        // isNotEmpty records whether at least one ZamowienieWiersz was added.
                        // orderError gathers text raised inside this Zamowienie but outside its
                        // rows.
                        bool isNotEmpty = false;
                        string orderError = "";
                        validationErrorMessage = "";
                        validationWarningMessage = "";
                        while (reader.Read())
                        {
                            // A new item is made on every node read, not only on rows. One is kept
                            // only when a row is recorded, or when the order closes with no rows.
                            ZamowienieItem item = new ZamowienieItem();
                            if (reader.LocalName.Equals("ZamowienieWiersz") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                            {
                                if (!(AppConfig.Client.IsDemo == true && model.FakturaWiersz.Count >= AppConfig.DemoLinesNo))
                                {
                                    while (reader.Read())
                                    {
                                        if (reader.LocalName.Equals("ZamowienieWiersz") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                                        {
                                            // Row text goes to item.Error. Setting the message to
                                            // null matters because the reader now sits on the
                                            // row's end tag, so the else branch below runs in this
                                            // same pass. Appending null there leaves orderError
                                            // unchanged instead of adding the row's text a second
                                            // time.
                                            if (!String.IsNullOrEmpty(validationErrorMessage))
                                            {
                                                item.Error = validationErrorMessage;
                                                result = false;
                                                validationErrorMessage = null;
                                            }
                                            break;
                                        }
                                    }
                                    // The row is added even when it had no error, so
                                    // model.Zamowienie has one entry per recorded row, in document
                                    // order.
                                    isNotEmpty = true;
                                    model.Zamowienie.Add(item);
                                }
                            }
                            if (reader.LocalName.Equals("Zamowienie") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                            {
                                if (!String.IsNullOrEmpty(validationErrorMessage) || !String.IsNullOrEmpty(orderError))
                                {
                                    // The order-level text is appended to the last recorded row.
                                    // If there are no rows, it goes to the fresh item made in this
                                    // pass. Example: an order with two rows and one message
                                    // between them gives two entries, the second carrying its own
                                    // text followed by that message.
                                    ZamowienieItem target = isNotEmpty ? model.Zamowienie.Last() : item;
                                    target.Error += orderError + validationErrorMessage;
                                    result = false;
                                    validationErrorMessage = "";
                                }
                                // An order with no rows still adds one entry (the fresh item), so
                                // every recorded Zamowienie yields at least one row on the
                                // Zamowienia sheet.
                                if (isNotEmpty) break;
                                else
                                {
                                    model.Zamowienie.Add(item);
                                    break;
                                }
                            }
                            else
                            {
                                // Each node that is not the order end tag clears the messages.
                                // Errors raised outside an order row are kept for the order
                                // first; its end tag stores them and fails the result.
                                orderError += validationErrorMessage;
                                validationErrorMessage = "";
                                validationWarningMessage = "";
                            }
                        }
                    }
                }

                if (reader.LocalName.Equals("ZamowienieCtrl") && reader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    // Text pending when this start tag is reached is stored and fails result here.
                    // The assignment at the end tag then replaces the stored text with what was
                    // raised inside the element, but result stays false.
                    model.ZamowienieCtrl.Error = validationErrorMessage;
                    if (!string.IsNullOrEmpty(validationErrorMessage))
                    {
                        result = false;
                    }
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("ZamowienieCtrl") && reader.NodeType == System.Xml.XmlNodeType.EndElement)
                        {
                            model.ZamowienieCtrl.Error = validationErrorMessage;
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

            // The sheets are written in this order; an exception is rethrown unchanged and stops
            // the remaining writes.
            try
            {
                saveWalidacja();
                saveFaktura();
                saveZamowienia();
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
            var sheet = getWorkSheet(excelWorkBook, 4, "Walidacja");

            // When getWorkSheet returns null, the summary is skipped. The other save methods use
            // their sheet without this check.
            if (sheet != null)
            {
                sheet.Protection.IsProtected = false;

                // Column B holds one message per section, the orders' control in row 8 as the Excel
                // writer keeps it. Rows 4 and 6 are left unwritten here, but the wrap range B2:B7
                // still covers them.
                sheet.Cells[2, 2].Value = model.Naglowek.Error;
                sheet.Cells[3, 2].Value = model.Podmiot.Error;
                sheet.Cells[5, 2].Value = model.FakturaCtrl.Error;
                sheet.Cells[7, 2].Value = model.FakturaWierszCtrl.Error;
                sheet.Cells[8, 2].Value = model.ZamowienieCtrl.Error;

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
        private void saveZamowienia()
        {
            var data = getZamowenia();
            var sheet = getWorkSheet(excelWorkBook, 4, "Zamowienia");
            sheet.Protection.IsProtected = false;
            int row = 5;
            // This guard is not in saveFaktura or saveFakturaWiersz. With no entries the range
            // would be A5:A4, so nothing is written then, but the sheet is still closed.
            if (model.Zamowienie.Count > 0)
            {
                sheet.SetRangeValue("A" + row + ":A" + (model.Zamowienie.Count + row - 1), data);
                sheet.RangeWrape("A" + row + ":A" + (model.Zamowienie.Count + row - 1));
            }
            CloseWorkSheet(sheet);
        }
        private object[,] getFaktura()
        {
            // One column per invoice row, holding its error text. With 3 invoices it becomes a
            // 3-by-1 array that fills A5:A7 in saveFaktura.
            object[,] obj = new Object[model.Faktura.Count, 1];
            for (int i = 0; i < model.Faktura.Count; i++)
            {
                obj[i, 0] = model.Faktura[i].Error;
            }
            return obj;
        }
        private object[,] getFakturaWiersz()
        {
            object[,] obj = new Object[model.FakturaWiersz.Count, 1];
            for (int i = 0; i < model.FakturaWiersz.Count; i++)
            {
                obj[i, 0] = model.FakturaWiersz[i].Error;
            }
            return obj;
        }
        private object[,] getZamowenia()
        {
            // Entries stay in model.Zamowienie order: rows of each order together, orders in
            // document order.
            object[,] obj = new Object[model.Zamowienie.Count, 1];
            for (int i = 0; i < model.Zamowienie.Count; i++)
            {
                obj[i, 0] = model.Zamowienie[i].Error;
            }
            return obj;
        }

    }
}
