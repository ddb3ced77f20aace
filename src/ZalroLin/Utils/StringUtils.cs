/*
 * Provides null-tolerant string checks. Empty means null or "", blank also counts whitespace-only
 * text, and equality uses ordinal comparison that ignores case.
 */
using System;

namespace ZalroLin.Utils
{
    class StringUtils
    {

        public static Boolean isBlank(String aString)
        {
            // Trim strips leading and trailing white space, so "  \t" is blank but not empty.
            return (aString == null) || (aString.Trim() == String.Empty);
        }

        public static Boolean isEmpty(String aString)
        {
            return (aString == null) || (aString == String.Empty);
        }

        public static Boolean isNotEmpty(String aString)
        {
            return !isEmpty(aString);
        }

        internal static Boolean isNotBlank(string aString)
        {
            return !isBlank(aString);
        }

        internal static bool equals(String string1, String string2)
        {
            // Two nulls compare as equal, and null never equals a non-null string.
            return string.Equals(string1, string2, StringComparison.OrdinalIgnoreCase);
        }

        internal static bool notEquals(String string1, String string2)
        {
            return !equals(string1, string2);
        }
    }
}
