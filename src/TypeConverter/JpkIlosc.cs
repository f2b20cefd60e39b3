using JPK.Helpers;
using System;
using System.Globalization;

namespace JPK.TypeConverter
{
    public static class JpkIlosc
    {
        public static System.Nullable<double> ToDouble(Object value, string filedName, bool required, ref string errorMessage)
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
                // Dots are swapped for the current culture's decimal separator first, so "1.5"
                // parses as 1.5 whether the culture uses a comma or a dot.
                return Double.Parse(value.ToString().Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
            }
            catch
            {
                errorMessage += LanguageHelper.getName("walidacja", "pole") + filedName + LanguageHelper.getName("walidacja", "bledna_liczba");
            }
            return null;
        }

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
                // Commas become dots and then the culture separator, so "2,5" and "2.5" both
                // parse; the formatted result is turned back to dots, giving "2.500000".
                return Double.Parse(value.ToString().Replace(",", ".").Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)).ToString("0.000000").Replace(",", ".");
            }
            catch
            {
                errorMessage += LanguageHelper.getName("walidacja", "pole") + filedName + LanguageHelper.getName("walidacja", "bledna_liczba");
            }

            try
            {
                // On a parse failure the original text is returned unchanged, alongside the error.
                return value.ToString();
            }
            catch { }
            return "";
        }
    }
}
