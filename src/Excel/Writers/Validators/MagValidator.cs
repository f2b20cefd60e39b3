/*
 * Reads a MAG XML file in one forward pass through the inherited reader and records the text of
 * validationErrorMessage at each tracked element's closing tag in a fresh MagModel, then writes
 * those messages into the workbook. Naglowek and Podmiot1 fill single Error fields. Each PZ, WZ,
 * RW and MM group holds Wartosc and Wiersz elements, each of which adds one item to its own list,
 * plus a Ctrl element that fills one control Error. The lists belong to the model rather than to a
 * group, so items from repeated groups of one kind accumulate together. After reading, a summary
 * sheet and one sheet per non-empty list receive the messages, and the result is false if any
 * recorded message was non-empty.
 */
using JPK.Excel;
using JPK.Helpers;
using JPK.Models.MAG;
using OfficeOpenXml;
using System;
using System.Xml;

namespace JPK.Excel.Writers.Validators
{

    /// <summary>
    /// Supplies the MAG-specific part of the base validation; the private save and get methods are
    /// reached only from ValidateXml, after its read loop.
    /// </summary>
    public class MagValidator : Validator
    {

        /// <summary>
        /// Replaced at the start of each ValidateXml call; the save and get methods read it and
        /// need the read loop to have run first.
        /// </summary>
        private MagModel model;

        public MagValidator(string xlsxPath)
            : base(JPK.Helpers.JpkProp.Values[JpkType.MAG], xlsxPath)
        {

        }

        /// <summary>
        /// Once the success flag is set to false it is never reset, so a single non-empty message
        /// in any section or row makes the returned value false.
        /// </summary>
        protected override bool ValidateXml()
        {
            model = new MagModel();
            bool successfull = true;

            while (reader.Read())
            {
                // Skips whitespace, comments and similar nodes, so the name checks test an element
                // or end tag.
                reader.MoveToContent();

                // Matches only the opening tag. The inner loop reads up to the first end tag named
                // Naglowek and leaves the reader there, so the start-tag checks that follow do not
                // match it.
                if (reader.LocalName.Equals("Naglowek") && reader.NodeType != XmlNodeType.EndElement)
                {

                    // Cleared at each section start so the stored Error covers only this section.
                    validationErrorMessage = "";
                    validationWarningMessage = "";

                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("Naglowek") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            // Stored even when empty, so a clean header records an empty string.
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
                            // Podmiot1 follows the same pattern, with its message going into
                            // model.Podmiot.
                            model.Podmiot.Error = validationErrorMessage;

                            if (String.IsNullOrEmpty(validationErrorMessage))
                                break;
                            successfull = false;
                            break;
                        }
                    }
                }

                // Only clears the messages. The reader is not advanced here, so the nodes inside
                // Magazyn reach the outer loop and the group checks below one by one.
                if (reader.LocalName.Equals("Magazyn") && reader.NodeType != XmlNodeType.EndElement)
                {
                    validationErrorMessage = "";
                    validationWarningMessage = "";
                }

                // The group loop reads until the PZ end tag, testing each node against the three
                // child names in turn. After a child's inner loop stops on that child's end tag,
                // the later tests see an end tag and do not match, so one node is handled at most
                // once.
                if (reader.LocalName.Equals("PZ") && reader.NodeType != XmlNodeType.EndElement)
                {
                    while (reader.Read())
                    {
                        // Checked before the child tests, so reaching the PZ end tag leaves the
                        // group loop and the outer loop goes on from there.
                        if (reader.LocalName.Equals("PZ") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            break;
                        }

                        if (reader.LocalName.Equals("PZWartosc") && reader.NodeType != XmlNodeType.EndElement)
                        {

                            // Equivalent to !IsDemo || Count < DemoLinesNo. Because PzWartosc is
                            // shared by every PZ group, in demo mode with DemoLinesNo = 10 and two
                            // PZ groups of 6 items each, only the first 4 items of the second
                            // group are recorded.
                            if (!AppConfig.Client.IsDemo || (AppConfig.Client.IsDemo && model.PzWartosc.Count < AppConfig.DemoLinesNo))
                            {

                                validationErrorMessage = "";
                                validationWarningMessage = "";

                                // Created before the inner loop and given the message at its end
                                // tag, so each PZWartosc element becomes exactly one list entry.
                                PzWartoscItem item = new PzWartoscItem();

                                while (reader.Read())
                                {
                                    if (reader.LocalName.Equals("PZWartosc") && reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        item.Error = validationErrorMessage;

                                        if (String.IsNullOrEmpty(validationErrorMessage))
                                            break;
                                        successfull = false;
                                        break;
                                    }
                                }

                                // Added whether or not it carries an error, keeping list index i
                                // aligned with sheet row 5 + i.
                                model.PzWartosc.Add(item);
                            }
                        }

                        if (reader.LocalName.Equals("PZWiersz") && reader.NodeType != XmlNodeType.EndElement)
                        {

                            // Same cap, counted separately on the PzWiersz list.
                            if (!AppConfig.Client.IsDemo || (AppConfig.Client.IsDemo && model.PzWiersz.Count < AppConfig.DemoLinesNo))
                            {

                                validationErrorMessage = "";
                                validationWarningMessage = "";

                                PzWierszItem item = new PzWierszItem();

                                while (reader.Read())
                                {
                                    if (reader.LocalName.Equals("PZWiersz") && reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        item.Error = validationErrorMessage;

                                        if (String.IsNullOrEmpty(validationErrorMessage))
                                            break;
                                        successfull = false;
                                        break;
                                    }
                                }

                                model.PzWiersz.Add(item);
                            }
                        }

                        // The message goes into PzWartoscCtrl. With several PZ groups, each PZCtrl
                        // overwrites the previous one, so only the last control message reaches
                        // the summary sheet.
                        if (reader.LocalName.Equals("PZCtrl") && reader.NodeType != XmlNodeType.EndElement)
                        {

                            validationErrorMessage = "";
                            validationWarningMessage = "";

                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("PZCtrl") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    model.PzWartoscCtrl.Error = validationErrorMessage;

                                    if (String.IsNullOrEmpty(validationErrorMessage))
                                        break;
                                    successfull = false;
                                    break;
                                }
                            }
                        }
                    }


                }

                // WZ groups follow the PZ pattern: the loop ends on the WZ end tag, Wartosc and
                // Wiersz elements add items to their own lists, and WZCtrl fills one control
                // field.
                if (reader.LocalName.Equals("WZ") && reader.NodeType != XmlNodeType.EndElement)
                {
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("WZ") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            break;
                        }

                        if (reader.LocalName.Equals("WZWartosc") && reader.NodeType != XmlNodeType.EndElement)
                        {

                            // The demo cap counts all WzWartosc items recorded so far, across
                            // every WZ group.
                            if (!AppConfig.Client.IsDemo || (AppConfig.Client.IsDemo && model.WzWartosc.Count < AppConfig.DemoLinesNo))
                            {

                                validationErrorMessage = "";
                                validationWarningMessage = "";

                                WzWartoscItem item = new WzWartoscItem();

                                while (reader.Read())
                                {
                                    if (reader.LocalName.Equals("WZWartosc") && reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        item.Error = validationErrorMessage;

                                        if (String.IsNullOrEmpty(validationErrorMessage))
                                            break;
                                        successfull = false;
                                        break;
                                    }
                                }

                                model.WzWartosc.Add(item);
                            }
                        }

                        if (reader.LocalName.Equals("WZWiersz") && reader.NodeType != XmlNodeType.EndElement)
                        {

                            // Same cap for WzWiersz.
                            if (!AppConfig.Client.IsDemo || (AppConfig.Client.IsDemo && model.WzWiersz.Count < AppConfig.DemoLinesNo))
                            {

                                validationErrorMessage = "";
                                validationWarningMessage = "";

                                WzWierszItem item = new WzWierszItem();

                                while (reader.Read())
                                {
                                    if (reader.LocalName.Equals("WZWiersz") && reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        item.Error = validationErrorMessage;

                                        if (String.IsNullOrEmpty(validationErrorMessage))
                                            break;
                                        successfull = false;
                                        break;
                                    }
                                }

                                model.WzWiersz.Add(item);
                            }
                        }

                        if (reader.LocalName.Equals("WZCtrl") && reader.NodeType != XmlNodeType.EndElement)
                        {

                            validationErrorMessage = "";
                            validationWarningMessage = "";

                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("WZCtrl") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    // Stored in WzWartoscCtrl; a later WZCtrl overwrites it.
                                    model.WzWartoscCtrl.Error = validationErrorMessage;

                                    if (String.IsNullOrEmpty(validationErrorMessage))
                                        break;
                                    successfull = false;
                                    break;
                                }
                            }
                        }
                    }
                }


                // RW groups use the same structure, with their own lists and control field.
                if (reader.LocalName.Equals("RW") && reader.NodeType != XmlNodeType.EndElement)
                {
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("RW") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            break;
                        }

                        if (reader.LocalName.Equals("RWWartosc") && reader.NodeType != XmlNodeType.EndElement)
                        {

                            // The demo cap applies to RwWartosc as a whole, across RW groups.
                            if (!AppConfig.Client.IsDemo || (AppConfig.Client.IsDemo && model.RwWartosc.Count < AppConfig.DemoLinesNo))
                            {

                                validationErrorMessage = "";
                                validationWarningMessage = "";

                                RwWartoscItem item = new RwWartoscItem();

                                while (reader.Read())
                                {
                                    if (reader.LocalName.Equals("RWWartosc") && reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        item.Error = validationErrorMessage;

                                        if (String.IsNullOrEmpty(validationErrorMessage))
                                            break;
                                        successfull = false;
                                        break;
                                    }
                                }

                                model.RwWartosc.Add(item);
                            }
                        }

                        if (reader.LocalName.Equals("RWWiersz") && reader.NodeType != XmlNodeType.EndElement)
                        {

                            // Same cap for RwWiersz.
                            if (!AppConfig.Client.IsDemo || (AppConfig.Client.IsDemo && model.RwWiersz.Count < AppConfig.DemoLinesNo))
                            {

                                validationErrorMessage = "";
                                validationWarningMessage = "";

                                RwWierszItem item = new RwWierszItem();

                                while (reader.Read())
                                {
                                    if (reader.LocalName.Equals("RWWiersz") && reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        item.Error = validationErrorMessage;

                                        if (String.IsNullOrEmpty(validationErrorMessage))
                                            break;
                                        successfull = false;
                                        break;
                                    }
                                }

                                model.RwWiersz.Add(item);
                            }
                        }

                        if (reader.LocalName.Equals("RWCtrl") && reader.NodeType != XmlNodeType.EndElement)
                        {

                            validationErrorMessage = "";
                            validationWarningMessage = "";

                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("RWCtrl") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    // Stored in RwWartoscCtrl; a later RWCtrl overwrites it.
                                    model.RwWartoscCtrl.Error = validationErrorMessage;

                                    if (String.IsNullOrEmpty(validationErrorMessage))
                                        break;
                                    successfull = false;
                                    break;
                                }
                            }
                        }
                    }
                }

                // MM groups use the same structure as PZ, WZ and RW.
                if (reader.LocalName.Equals("MM") && reader.NodeType != XmlNodeType.EndElement)
                {
                    while (reader.Read())
                    {
                        if (reader.LocalName.Equals("MM") && reader.NodeType == XmlNodeType.EndElement)
                        {
                            break;
                        }

                        if (reader.LocalName.Equals("MMWartosc") && reader.NodeType != XmlNodeType.EndElement)
                        {

                            // The demo cap applies to MmWartosc across all MM groups.
                            if (!AppConfig.Client.IsDemo || (AppConfig.Client.IsDemo && model.MmWartosc.Count < AppConfig.DemoLinesNo))
                            {

                                validationErrorMessage = "";
                                validationWarningMessage = "";


                                MmWartoscItem item = new MmWartoscItem();

                                while (reader.Read())
                                {
                                    if (reader.LocalName.Equals("MMWartosc") && reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        item.Error = validationErrorMessage;

                                        if (String.IsNullOrEmpty(validationErrorMessage))
                                            break;
                                        successfull = false;
                                        break;
                                    }
                                }

                                model.MmWartosc.Add(item);
                            }
                        }

                        if (reader.LocalName.Equals("MMWiersz") && reader.NodeType != XmlNodeType.EndElement)
                        {

                            // Same cap for MmWiersz.
                            if (!AppConfig.Client.IsDemo || (AppConfig.Client.IsDemo && model.MmWiersz.Count < AppConfig.DemoLinesNo))
                            {

                                validationErrorMessage = "";
                                validationWarningMessage = "";


                                MmWierszItem item = new MmWierszItem();

                                while (reader.Read())
                                {
                                    if (reader.LocalName.Equals("MMWiersz") && reader.NodeType == XmlNodeType.EndElement)
                                    {
                                        item.Error = validationErrorMessage;

                                        if (String.IsNullOrEmpty(validationErrorMessage))
                                            break;
                                        successfull = false;
                                        break;
                                    }
                                }

                                model.MmWiersz.Add(item);
                            }
                        }

                        if (reader.LocalName.Equals("MMCtrl") && reader.NodeType != XmlNodeType.EndElement)
                        {

                            validationErrorMessage = "";
                            validationWarningMessage = "";

                            while (reader.Read())
                            {
                                if (reader.LocalName.Equals("MMCtrl") && reader.NodeType == XmlNodeType.EndElement)
                                {
                                    // Stored in MmWartoscCtrl; a later MMCtrl overwrites it.
                                    model.MmWartoscCtrl.Error = validationErrorMessage;

                                    if (String.IsNullOrEmpty(validationErrorMessage))
                                        break;
                                    successfull = false;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // The summary sheet is always written. Each list sheet is written only when its list
            // has items, so no row range is built from a zero count, which would otherwise give
            // A5:A4. The catch only rethrows, so a failed save ends the call with an exception
            // instead of a result.
            try
            {
                saveWalidacja();
                if (model.PzWartosc.Count > 0)
                    savePzWartosc();

                if (model.PzWiersz.Count > 0)
                    savePzWiersz();

                if (model.WzWartosc.Count > 0)
                    saveWzWartosc();

                if (model.WzWiersz.Count > 0)
                    saveWzWiersz();

                if (model.RwWartosc.Count > 0)
                    saveRwWartosc();

                if (model.RwWiersz.Count > 0)
                    saveRwWiersz();

                if (model.MmWartosc.Count > 0)
                    saveMmWartosc();

                if (model.MmWiersz.Count > 0)
                    saveMmWiersz();
            }
            catch
            {
                throw;
            }

            return successfull;
        }

        private void saveWalidacja()
        {
            // When the sheet lookup returns null, no header or control message is written and the
            // list saves still run.
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 10, "Walidacja");

            if (ws != null)
            {
                ws.Protection.IsProtected = false;

                // Fixed cells in column B: row 2 Naglowek, row 3 Podmiot1, then the control
                // messages three rows apart, with PZ on row 6, WZ on 9, RW on 12 and MM on 15.
                ws.Cells[2, 2].Value = model.Naglowek.Error;
                ws.Cells[3, 2].Value = model.Podmiot.Error;
                ws.Cells[6, 2].Value = model.PzWartoscCtrl.Error;
                ws.Cells[9, 2].Value = model.WzWartoscCtrl.Error;
                ws.Cells[12, 2].Value = model.RwWartoscCtrl.Error;
                ws.Cells[15, 2].Value = model.MmWartoscCtrl.Error;

                // The range B2:B15 also includes the rows between the written cells.
                ws.RangeWrape("B2:B15", false);

                CloseWorkSheet(ws);
            }
        }

        private void savePzWartosc()
        {
            object[,] pzWartoscData = getPzWartosc();
            // The list sheets are requested in pairs, Wartosc then Wiersz, for PZ, WZ, RW and MM,
            // using the numbers 2 through 9.
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 2, "PZ Wartość");
            ws.Protection.IsProtected = false;
            // Rows start at 5, so the end row is (Count - 1) + 5. For example, 4 items give A5:A8.
            // The caller only runs this when Count is above zero.
            int dataStartRow = 5;

            ws.SetRangeValue("A" + dataStartRow +
                             ":A" + ((model.PzWartosc.Count - 1) + dataStartRow), pzWartoscData);

            ws.RangeWrape("A" + dataStartRow +
            ":A" + ((model.PzWartosc.Count - 1) + dataStartRow), false);

            CloseWorkSheet(ws);
        }

        private void savePzWiersz()
        {
            object[,] pzWierszData = getPzWiersz();
            // Same layout as PZ Wartość, with its own sheet and list.
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 3, "PZ Wiersz");
            ws.Protection.IsProtected = false;
            int dataStartRow = 5;

            ws.SetRangeValue("A" + dataStartRow +
                             ":A" + ((model.PzWiersz.Count - 1) + dataStartRow), pzWierszData);

            ws.RangeWrape("A" + dataStartRow +
            ":A" + ((model.PzWiersz.Count - 1) + dataStartRow), false);

            CloseWorkSheet(ws);
        }

        private void saveWzWartosc()
        {
            object[,] wzWartoscData = getWzWartosc();
            // Same layout, with the range ending at row WzWartosc.Count + 4.
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 4, "WZ Wartość");
            ws.Protection.IsProtected = false;
            int dataStartRow = 5;

            ws.SetRangeValue("A" + dataStartRow +
                             ":A" + ((model.WzWartosc.Count - 1) + dataStartRow), wzWartoscData);

            ws.RangeWrape("A" + dataStartRow +
            ":A" + ((model.WzWartosc.Count - 1) + dataStartRow), false);

            CloseWorkSheet(ws);
        }

        private void saveWzWiersz()
        {
            object[,] wzWierszData = getWzWiersz();
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 5, "WZ Wiersz");
            ws.Protection.IsProtected = false;
            int dataStartRow = 5;

            ws.SetRangeValue("A" + dataStartRow +
                             ":A" + ((model.WzWiersz.Count - 1) + dataStartRow), wzWierszData);

            ws.RangeWrape("A" + dataStartRow +
            ":A" + ((model.WzWiersz.Count - 1) + dataStartRow), false);

            CloseWorkSheet(ws);
        }

        private void saveRwWartosc()
        {
            object[,] rwWartoscData = getRwWartosc();
            // Same layout, with the range ending at row RwWartosc.Count + 4.
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 6, "RW Wartość");
            ws.Protection.IsProtected = false;
            int dataStartRow = 5;

            ws.SetRangeValue("A" + dataStartRow +
                             ":A" + ((model.RwWartosc.Count - 1) + dataStartRow), rwWartoscData);

            ws.RangeWrape("A" + dataStartRow +
            ":A" + ((model.RwWartosc.Count - 1) + dataStartRow), false);

            CloseWorkSheet(ws);
        }

        private void saveRwWiersz()
        {
            object[,] rwWierszData = getRwWiersz();
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 7, "RW Wiersz");
            ws.Protection.IsProtected = false;
            int dataStartRow = 5;

            ws.SetRangeValue("A" + dataStartRow +
                             ":A" + ((model.RwWiersz.Count - 1) + dataStartRow), rwWierszData);

            ws.RangeWrape("A" + dataStartRow +
            ":A" + ((model.RwWiersz.Count - 1) + dataStartRow), false);

            CloseWorkSheet(ws);
        }

        private void saveMmWartosc()
        {
            object[,] mmWartoscData = getMmWartosc();
            // Same layout, with the range ending at row MmWartosc.Count + 4.
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 8, "MM Wartość");
            ws.Protection.IsProtected = false;
            int dataStartRow = 5;

            ws.SetRangeValue("A" + dataStartRow +
                             ":A" + ((model.MmWartosc.Count - 1) + dataStartRow), mmWartoscData);

            ws.RangeWrape("A" + dataStartRow +
            ":A" + ((model.MmWartosc.Count - 1) + dataStartRow), false);

            CloseWorkSheet(ws);
        }

        private void saveMmWiersz()
        {
            object[,] mmWierszData = getMmWiersz();
            ExcelWorksheet ws = getWorkSheet(excelWorkBook, 9, "MM Wiersz");
            ws.Protection.IsProtected = false;
            int dataStartRow = 5;

            ws.SetRangeValue("A" + dataStartRow +
                             ":A" + ((model.MmWiersz.Count - 1) + dataStartRow), mmWierszData);

            ws.RangeWrape("A" + dataStartRow +
            ":A" + ((model.MmWiersz.Count - 1) + dataStartRow), false);

            CloseWorkSheet(ws);
        }

        private object[,] getPzWartosc()
        {
            // One row per item in list order. Eight columns are allocated, but only column 0 holds
            // the item's Error and the rest stay null.
            object[,] data = new object[model.PzWartosc.Count, 8];
            for (int i = 0; i < model.PzWartosc.Count; i++)
            {
                data[i, 0] = model.PzWartosc[i].Error;
            }
            return data;
        }

        private object[,] getPzWiersz()
        {
            // Eight columns, with only column 0 set to the PzWiersz Error.
            object[,] data = new object[model.PzWiersz.Count, 8];
            for (int i = 0; i < model.PzWiersz.Count; i++)
            {
                data[i, 0] = model.PzWiersz[i].Error;
            }
            return data;
        }

        private object[,] getWzWartosc()
        {
            object[,] data = new object[model.WzWartosc.Count, 8];
            for (int i = 0; i < model.WzWartosc.Count; i++)
            {
                data[i, 0] = model.WzWartosc[i].Error;
            }
            return data;
        }

        private object[,] getWzWiersz()
        {
            object[,] data = new object[model.WzWiersz.Count, 8];
            for (int i = 0; i < model.WzWiersz.Count; i++)
            {
                data[i, 0] = model.WzWiersz[i].Error;
            }
            return data;
        }

        private object[,] getRwWartosc()
        {
            // The RW and MM Wartosc arrays are seven columns wide, while the other lists use
            // eight; in every case only column 0 is filled.
            object[,] data = new object[model.RwWartosc.Count, 7];
            for (int i = 0; i < model.RwWartosc.Count; i++)
            {
                data[i, 0] = model.RwWartosc[i].Error;
            }
            return data;
        }

        private object[,] getRwWiersz()
        {
            object[,] data = new object[model.RwWiersz.Count, 8];
            for (int i = 0; i < model.RwWiersz.Count; i++)
            {
                data[i, 0] = model.RwWiersz[i].Error;
            }
            return data;
        }

        private object[,] getMmWartosc()
        {
            // Seven columns, with only column 0 set to the MmWartosc Error.
            object[,] data = new object[model.MmWartosc.Count, 7];
            for (int i = 0; i < model.MmWartosc.Count; i++)
            {
                data[i, 0] = model.MmWartosc[i].Error;
            }
            return data;
        }

        private object[,] getMmWiersz()
        {
            // Eight columns, with only column 0 set to the MmWiersz Error.
            object[,] data = new object[model.MmWiersz.Count, 8];
            for (int i = 0; i < model.MmWiersz.Count; i++)
            {
                data[i, 0] = model.MmWiersz[i].Error;
            }
            return data;
        }
    }
}
