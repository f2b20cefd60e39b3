/*
 * Formats a whole-number amount as text through int.Parse in the current culture, reporting
 * problems through errorMessage.
 */
using JPK.Helpers;
using System;
using System.Globalization;

namespace JPK.TypeConverter
{
    public static class TKwotaC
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
                // Only integer text parses, so "120" gives "120". A value like "12.50", or one
                // beyond the int range, fails, adds the bledna_liczba message and is returned as
                // typed by the code below.
                return int.Parse(value.ToString().Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)).ToString("0");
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
