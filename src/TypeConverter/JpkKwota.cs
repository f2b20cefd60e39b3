using JPK.Helpers;
using System;
using System.Globalization;

namespace JPK.TypeConverter
{
    public static class JpkKwota
    {
        public static System.Nullable<double> ToDouble(String value, string filedName, bool required, ref string errorMessage)
        {
            // An empty string counts as missing here, the same as null.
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
                return Double.Parse(value.Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator));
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
                // Both comma and dot are accepted as the input separator; for example, "12,3"
                // becomes "12.30".
                return Double.Parse(value.ToString().Replace(",", ".").Replace(".", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)).ToString("0.00").Replace(",", ".");
            }
            catch
            {
                errorMessage += LanguageHelper.getName("walidacja", "pole") + filedName + LanguageHelper.getName("walidacja", "bledna_liczba");
            }

            try
            {
                // Unparsable input comes back as typed, next to the error text.
                return value.ToString();
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Returns a boxed double, or null when parsing fails; a null argument throws inside the
        /// try and so also ends in null.
        /// </summary>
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
