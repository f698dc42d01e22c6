/*
 * Compares two strings ignoring case by lowercasing both with the current culture; a null second
 * string gives false.
 */
using System;

namespace Talratix
{
    static class StringExt
    {
        public static bool EqualsIgnoreCase(this string first, string second)
        {
            return first.ToLower().Equals(second?.ToLower());
        }
    }
}
