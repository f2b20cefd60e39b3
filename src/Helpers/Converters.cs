/*
 * Both overloads turn a value into a double under the current culture and return 0, never an
 * exception, on null or unparsable input.
 */
using System;
using System.Globalization;

namespace JPK.Helpers
{
    public static class Converters
    {
        public static double ToDouble(this string value)
        {
            if (value == null)
                return 0;

            try
            {
                // Dots are swapped for the current culture's decimal separator before parsing, so
                // "12.5" reads as 12.5 in every culture.
                return double.Parse(value.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
            }
            catch { }

            // A caller cannot tell a failed parse from a real zero.
            return 0;
        }

        /// <summary>
        /// Works on value.ToString(), so a boxed number or any object goes through the same dot
        /// swap, and a failure also yields 0.
        /// </summary>
        public static double ToDouble(object value)
        {
            if (value == null)
                return 0;

            try
            {
                return double.Parse(value.ToString().Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
            }
            catch { }

            return 0;
        }
    }
}
