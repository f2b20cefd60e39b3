/*
 * Passes a value through as its ToString text, returning empty text as is. Null yields null and,
 * for a required field, appends the pole + name + wymagane message.
 */
using JPK.Helpers;
using System;

namespace JPK.TypeConverter
{
    public static class TWybor1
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
