using JPK.Helpers;
using System;
using System.Globalization;

namespace JPK.TypeConverter
{
    public static class TKwotaCNieujemna
    {
        public static System.Nullable<double> ToDouble(String value, string filedName, bool required, ref string errorMessage)
        {
            // Null and empty text are both treated as a missing value.
            if (value == null || value == "")
            {
                if (required)
                {
                    errorMessage += LanguageHelper.getName("walidacja", "pole") + filedName + LanguageHelper.getName("walidacja", "wymagane");
                }
                return null;
            }
            try
            {
                // A fractional value such as "5.5" fails Int32.Parse, so the error is appended and
                // null returned; "5" gives 5.0.
                return Int32.Parse(value.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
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
                return Int32.Parse(value.ToString().Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)).ToString("0");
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

        internal static object ToDouble(string value)
        {
            try
            {
                return Double.Parse(value.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
            }
            catch { }
            return null;
        }
    }
}
