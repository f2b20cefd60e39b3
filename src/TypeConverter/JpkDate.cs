/*
 * Formats dates as text: one overload writes a DateTime with date and time, and the other takes a
 * loosely typed cell value and yields yyyy-MM-dd. Problems are reported by appending localised
 * messages to the caller's errorMessage, and the raw value is still returned, so the caller gets
 * text back.
 */
using JPK.Helpers;
using System;

namespace JPK.TypeConverter
{
    public static class JpkDate
    {
        public static String ToString(DateTime val)
        {
            return val.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        public static String ToString(Object value, string filedName, bool required, ref string errorMessage)
        {
            if (value == null)
            {
                if (required)
                {
                    errorMessage += LanguageHelper.getName("walidacja", "pole") + filedName + LanguageHelper.getName("walidacja", "wymagane");
                }
                // Unlike the sibling converters, a null value yields an empty string rather than
                // null.
                return "";
            }

            try
            {
                //2014-08-01
                if (value is DateTime?)
                {
                    System.Nullable<DateTime> d = value as DateTime?;
                    return d.Value.ToString("yyyy-MM-dd");
                }
                else if (value is String)
                {
                    if (value.ToString() == "")
                    {
                        if (required)
                        {
                            errorMessage += LanguageHelper.getName("walidacja", "pole") + filedName + LanguageHelper.getName("walidacja", "wymagane");
                        }
                        return "";
                    }

                    DateTime d = DateTime.Parse(value.ToString());
                    return d.ToString("yyyy-MM-dd");
                }

                else
                {
                    // Anything else is read as an OLE Automation date number; for example, 2.5
                    // gives 1900-01-01, because the format drops the time part.
                    return DateTime.FromOADate(Double.Parse(value.ToString())).ToString("yyyy-MM-dd");
                }
            }
            catch
            {
                errorMessage += LanguageHelper.getName("walidacja", "pole") + filedName + LanguageHelper.getName("walidacja", "bledna_data");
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
