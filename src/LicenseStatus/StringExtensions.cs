/*
 * Adds a lazy string splitter that yields consecutive chunks of a fixed length, and the last chunk
 * may be shorter.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WindowsUI.LicenseStatus
{
    static class StringExtensions
    {
        public static IEnumerable<string> SplitInParts(this string s, Int32 partLength)
        {
            // Because this is an iterator, these argument checks run only when enumeration begins,
            // not at the call.
            if (s == null)
                throw new ArgumentNullException("s");
            if (partLength <= 0)
                throw new ArgumentException("Part length has to be positive.", "partLength");

            // For example, "ABCDEFG" with length 3 yields "ABC", "DEF", "G", and an empty string
            // yields nothing.
            for (var i = 0; i < s.Length; i += partLength)
                yield return s.Substring(i, Math.Min(partLength, s.Length - i));
        }
    }
}
