/*
 * Returns a value's text and treats null and an empty ToString result alike: both yield null and,
 * for a required field, add the pole + name + wymagane message to errorMessage.
 */
using JPK.Helpers;
using System;

namespace JPK.TypeConverter
{
    public static class JpkString
    {
        public static String ToString(Object value, string filedName, bool required, ref string errorMessage)
        {
            if (value == null || value.ToString() == "")
            {
                if (required)
                {
                    errorMessage += LanguageHelper.getName("walidacja", "pole") + filedName + LanguageHelper.getName("walidacja", "wymagane");
                }
                return null;
            }

            return value.ToString();
        }
    }
}
