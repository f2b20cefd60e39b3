/*
 * Turns a value into its ToString text. For null it returns null and, if required is set, appends
 * the pole + field name + wymagane message to errorMessage.
 */
using JPK.Helpers;
using System;

namespace JPK.TypeConverter
{
    public static class JpkBool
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

            return value.ToString();
        }
    }
}
