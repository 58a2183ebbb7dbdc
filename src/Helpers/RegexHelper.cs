/*
 * Exposes two lazily created source-generated regexes: one finds no-break spaces and tabs anywhere
 * in a string, and one matches strings made only of ASCII digits.
 */
using System;
using System.Text.RegularExpressions;

namespace valdaRia.Core.Generator.Helpers
{
    public static partial class RegexHelper
    {
        /// <summary>
        /// Source-Generated: กรอง ช่องว่างพิเศษ (NBSP) และ Tab
        /// </summary>
        [GeneratedRegex(@"[\u00A0\t]", RegexOptions.IgnoreCase)]
        private static partial Regex NonRegularSpace();
        public static readonly Lazy<Regex> NonRegularSpaceRegex = new(NonRegularSpace);
        public static readonly Lazy<Regex> NumberRegex = new(Number);

        [GeneratedRegex(@"^[0-9]+$", RegexOptions.IgnoreCase)]
        private static partial Regex Number();
    }
}
