/*
 * Reads a KR XML file in one forward pass through the inherited reader and records, for each
 * element it tracks, the text held in validationErrorMessage when that element's closing tag is
 * reached, collecting the results in a fresh KrModel. Header and control elements (Naglowek,
 * Podmiot1, DziennikCtrl, KontoZapisCtrl) each fill one Error field. Repeated elements (ZOiS,
 * Dziennik, KontoZapis) each add one item to their list in document order. Once reading ends, the
 * save methods copy those messages into fixed cells and row ranges of the workbook, and
 * ValidateXml returns false if any recorded message was non-empty.
 */
using JPK.Excel;
using JPK.Helpers;
using JPK.Models.KR;
using OfficeOpenXml;
using System;
using System.Xml;

namespace JPK.Excel.Writers.Validators
{

    /// <summary>
    /// Supplies the KR-specific part of the base validation: ValidateXml overrides the base hook,
    /// and every private save and get method below is reached only from it, after the read loop.
    /// </summary>
    public class KrValidator : Validator
    {

        /// <summary>
        /// Replaced at the start of every ValidateXml call, so messages from an earlier run never
        /// carry over; the save and get methods read it and depend on the read loop having filled
        /// it first.
        /// </summary>
        private KrModel model;

        public KrValidator(string xlsxPath)
            : base(JPK.Helpers.JpkProp.Values[JpkType.KR], xlsxPath)
        {

        }

        /// <summary>
        /// The success flag starts true and is only ever set to false, so one non-empty message
        /// anywhere makes the whole result false even if every later section is clean.
        /// </summary>
        protected override bool ValidateXml()
        {
            model = new KrModel();
            bool successfull = true;

            while (reader.Read())
            {
                // Skips non-content nodes such as whitespace and comments, so the name checks
                // below test an element or end tag.
                reader.MoveToContent();

                // Matches only the opening tag. The inner loop then consumes nodes up to the first
                // end tag with this local name and leaves the reader on it, so none of the
                // following start-tag checks can match that node.
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                {

                    // Both messages are cleared at each section start, so the Error stored at the
                    // closing tag reflects only what was gathered inside this section.
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            // Stored even when empty, so a clean section leaves an empty string
                            // rather than an earlier value.
                            model.Naglowek.Error = validationErrorMessage;

                            if (String.IsNullOrEmpty(validationErrorMessage))
                                break;
                            successfull = false;
                            break;
                        }
                    }
                }

                if (reader.LocalName.Equals("Podmiot1") && reader.NodeType != XmlNodeType.EndElement)
                {

                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Podmiot1") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            model.Podmiot.Error = validationErrorMessage;

                            if (String.IsNullOrEmpty(validationErrorMessage))
                                break;
                            successfull = false;
                            break;
                        }
                    }
                }

                if (reader.LocalName.Equals("ZOiS") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Equivalent to !IsDemo || Count < DemoLinesNo. In demo mode with DemoLinesNo
                    // = 10, the eleventh ZOiS start tag adds no item, and the outer loop simply
                    // keeps reading through its child nodes.
                    if (!AppConfig.Client.IsDemo || (AppConfig.Client.IsDemo && model.Zois.Count < AppConfig.DemoLinesNo))
                    {
                        validationErrorMessage = "";
                        validationWarningMessage = "";

                        ZoisItem item = new ZoisItem();

                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("ZOiS") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                item.Error = validationErrorMessage;

                                if (String.IsNullOrEmpty(validationErrorMessage))
                                    break;
                                successfull = false;
                                break;
                            }
                        }

                        // Added whether or not it carries an error, so list index i is the i-th
                        // recorded ZOiS element and lands on sheet row 5 + i.
                        model.Zois.Add(item);
                    }
                }

                if (reader.LocalName.Equals("Dziennik") && reader.NodeType != XmlNodeType.EndElement)
                {

                    // Same cap as for ZOiS, counted separately on the Dziennik list.
                    if (!AppConfig.Client.IsDemo || (AppConfig.Client.IsDemo && model.Dziennik.Count < AppConfig.DemoLinesNo))
                    {

                        validationErrorMessage = "";
                        validationWarningMessage = "";

                        DziennikItem item = new DziennikItem();

                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("Dziennik") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                item.Error = validationErrorMessage;

                                if (String.IsNullOrEmpty(validationErrorMessage))
                                    break;
                                successfull = false;
                                break;
                            }
                        }

                        model.Dziennik.Add(item);
                    }
                }

                if (reader.LocalName.Equals("DziennikCtrl") && reader.NodeType != XmlNodeType.EndElement)
                {

                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("DziennikCtrl") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            model.DziennikCtrl.Error = validationErrorMessage;

                            if (String.IsNullOrEmpty(validationErrorMessage))
                                break;
                            successfull = false;
                            break;
                        }
                    }
                }

                if (reader.LocalName.Equals("KontoZapis") && reader.NodeType != XmlNodeType.EndElement)
                {
                    // Same cap, counted on the KontoZapis list.
                    if (!AppConfig.Client.IsDemo || (AppConfig.Client.IsDemo && model.KontoZapis.Count < AppConfig.DemoLinesNo))
                    {

                        validationErrorMessage = "";
                        validationWarningMessage = "";

                        KontoZapisItem item = new KontoZapisItem();

                        while (reader.Read())
                        {
                            if (reader.LocalName.Equals("KontoZapis") && reader.NodeType == XmlNodeType.EndElement)
                            {
                                item.Error = validationErrorMessage;

                                if (String.IsNullOrEmpty(validationErrorMessage))
                                    break;
                                successfull = false;
                                break;
                            }
                        }

                        model.KontoZapis.Add(item);
                    }
                }

                if (reader.LocalName.Equals("KontoZapisCtrl") && reader.NodeType != XmlNodeType.EndElement)
                {

                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("KontoZapisCtrl") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            model.KontoZapisCtrl.Error = validationErrorMessage;

                            if (String.IsNullOrEmpty(validationErrorMessage))
                                break;
                            successfull = false;
                            break;
                        }
                    }
                }
            }

            // Runs only after the whole XML has been read, so every sheet gets final messages. The
            // catch just rethrows, so a failing save propagates to the caller and the success flag
            // is not returned.
            try
            {
                saveWalidacja();
                saveDziennik();
                saveZois();
                saveKontoZapis();
            }
            catch
            {
                throw;
            }

            return successfull;
        }

        private void saveWalidacja()
        {
            // This is the only save that checks for a null sheet; when the lookup returns null, no
            // header or control messages are written.
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 5, "Walidacja");

            if (ws != null)
            {

                // Protection is lifted before any cell is written.
                ws.Protection.IsProtected = false;

                // Fixed cells in column B: row 2 Naglowek, row 3 Podmiot1, row 4 DziennikCtrl and
                // row 5 KontoZapisCtrl, which together make up the range B2:B5 used next.
                ws.Cells[2, 2].Value = model.Naglowek.Error;
                ws.Cells[3, 2].Value = model.Podmiot.Error;
                ws.Cells[4, 2].Value = model.DziennikCtrl.Error;
                ws.Cells[5, 2].Value = model.KontoZapisCtrl.Error;

                ws.RangeWrape("B2:B5", false);

                CloseWorkSheet(ws);
            }
        }

        private void saveZois()
        {
            object[,] zoisData = getZois();
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 2, "ZOiS");
            ws.Protection.IsProtected = false;
            // Data rows start at 5, so the end row is Count + 4. For example, 3 items give A5:A7,
            // and no items give A5:A4.
            int dataStartRow = 5;

            ws.SetRangeValue("A" + dataStartRow +
                             ":A" + (model.Zois.Count + dataStartRow - 1), zoisData);

            ws.RangeWrape("A" + dataStartRow +
            ":A" + (model.Zois.Count + dataStartRow - 1), false);

            CloseWorkSheet(ws);
        }

        private void saveDziennik()
        {
            object[,] dziennikData = getDziennik();
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 3, "Dziennik");

            ws.Protection.IsProtected = false;
            int dataStartRow = 5;

            ws.SetRangeValue("A" + dataStartRow +
                             ":A" + (model.Dziennik.Count + dataStartRow - 1), dziennikData);

            ws.RangeWrape("A" + dataStartRow +
            ":A" + (model.Dziennik.Count + dataStartRow - 1), false);

            CloseWorkSheet(ws);
        }

        private void saveKontoZapis()
        {
            object[,] kontoZapisData = getKontoZapisData();
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 4, "KontoZapis");
            ws.Protection.IsProtected = false;
            int dataStartRow = 5;

            ws.SetRangeValue("A" + dataStartRow +
                             ":A" + (model.KontoZapis.Count + dataStartRow - 1), kontoZapisData);

            ws.RangeWrape("A" + dataStartRow +
            ":A" + (model.KontoZapis.Count + dataStartRow - 1), false);

            CloseWorkSheet(ws);
        }

        private object[,] getZois()
        {
            // Rows follow list order. Eighteen columns are allocated, but only column 0 receives
            // each item's Error and the rest stay null.
            object[,] data = new object[model.Zois.Count, 18];
            for (int i = 0; i < model.Zois.Count; i++)
            {
                data[i, 0] = model.Zois[i].Error;
            }
            return data;
        }

        private object[,] getDziennik()
        {
            // Twelve columns, with only column 0 set to the Dziennik item's Error.
            object[,] data = new object[model.Dziennik.Count, 12];
            for (int i = 0; i < model.Dziennik.Count; i++)
            {
                data[i, 0] = model.Dziennik[i].Error;
            }
            return data;
        }

        private object[,] getKontoZapisData()
        {
            // Thirteen columns, with only column 0 set to the KontoZapis item's Error.
            object[,] data = new object[model.KontoZapis.Count, 13];
            for (int i = 0; i < model.KontoZapis.Count; i++)
            {
                data[i, 0] = model.KontoZapis[i].Error;
            }
            return data;
        }
    }
}
