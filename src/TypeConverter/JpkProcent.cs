/*
 * Formats a percentage as text with two decimals and a dot, accepting comma or dot input, so "7,5"
 * becomes "7.50". A null value adds a message only when required, while unparsable text adds the
 * bledna_liczba message and is returned unchanged.
 */
using JPK.Helpers;
using System;
using System.Globalization;

namespace JPK.TypeConverter
{
    public static class JpkProcent
    {
        public static String ToString(Object value, string filedName, bool required, ref string errorMessage)
        {
            if (value == null)
            {
                if (required)
                {
                    errorMessage += LanguageHelper.getName("walidacja", "pole") + filedName + LanguageHelper.getName("walidacja", "wymagane");
                }
                return null;
            }

            try
            {
                return Double.Parse(value.ToString().Replace(",", ".").Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)).ToString("0.00").Replace(",", ".");
            }
            catch
            {
                errorMessage += LanguageHelper.getName("walidacja", "pole") + filedName + LanguageHelper.getName("walidacja", "bledna_liczba");
            }

            try
            {
                return value.ToString();
            }
            catch { }
            return "";
        }
    }
}
