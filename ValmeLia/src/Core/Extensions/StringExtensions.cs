/*
 * Replaces or removes whitespace in strings, using a shared static regex for runs and a
 * per-character filter for removal.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace ValmeLia.Core.Extensions
{
    public static class StringExtensions
    {
        private static readonly Regex _sWhitespace = new Regex(@"\s+");

        public static string ReplaceWhitespace(this string input, string replacement)
        {
            // Each whitespace run becomes one replacement: "a  b\tc" with "_" gives "a_b_c".
            return _sWhitespace.Replace(input, replacement);
        }

        public static string RemoveWhitespace(this string input)
        {
            return new string(input.ToCharArray().Where(c => !Char.IsWhiteSpace(c)).ToArray());
        }
    }
}
