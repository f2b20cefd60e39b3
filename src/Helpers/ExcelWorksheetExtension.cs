namespace JPK.Helpers
{
    using OfficeOpenXml;
    using OfficeOpenXml.Style;

    /// <summary>
    /// Thin EPPlus wrappers that take A1-style addresses; an address EPPlus rejects throws from the
    /// Cells indexer.
    /// </summary>
    public static class ExcelWorksheetExtension
    {
        /// <summary>
        /// Gets the range.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <param name="cell">The cell.</param>
        public static object GetRange(this ExcelWorksheet worksheet, string cell)
        {
            return worksheet.Cells[cell].Value;
        }

        /// <summary>
        /// Gets the range as array.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <param name="cell">The cell.</param>
        public static object[,] GetRangeAsArray(this ExcelWorksheet worksheet, string cell)
        {
            // Only a multi-cell range returns an object[,]; a single-cell address gives a scalar
            // and the cast throws InvalidCastException.
            return (object[,])worksheet.Cells[cell].Value;
        }

        /// <summary>
        /// Sets the range value.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <param name="cells">The cells.</param>
        /// <param name="values">The values.</param>
        public static void SetRangeValue(this ExcelWorksheet worksheet, string cells, object[,] values)
        {
            worksheet.Cells[cells].Value = values;
        }

        /// <summary>
        /// Sets the range value.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <param name="cells">The cells.</param>
        /// <param name="values">The values.</param>
        public static void SetRangeValue(this ExcelWorksheet worksheet, string cells, object[] values)
        {
            // EPPlus handles a one-dimensional array differently from a 2D array, so the overload
            // chosen determines how the cells are filled.
            worksheet.Cells[cells].Value = values;
        }

        /// <summary>
        /// Sets the range value.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <param name="cells">The cells.</param>
        /// <param name="values">The values.</param>
        public static void SetRangeValue(this ExcelWorksheet worksheet, string cells, string values)
        {
            worksheet.Cells[cells].Value = values;
        }

        /// <summary>
        /// Ranges the wrape.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <param name="cells">The cells.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public static void RangeWrape(this ExcelWorksheet worksheet, string cells, bool value = false)
        {
            ExcelRange rng = worksheet.Cells[cells];

            rng.Style.WrapText = value;
            rng.Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
            rng.Style.VerticalAlignment = ExcelVerticalAlignment.Top;
        }

        /// <summary>
        /// Clears the specified worksheet.
        /// </summary>
        /// <param name="worksheet">The worksheet.</param>
        /// <param name="cells">The cells.</param>
        public static void RangeClear(this ExcelWorksheet worksheet, string cells)
        {
            // Clear removes both the values and the formatting of the range, not just its
            // contents.
            worksheet.Cells[cells].Clear();
        }
    }
}
