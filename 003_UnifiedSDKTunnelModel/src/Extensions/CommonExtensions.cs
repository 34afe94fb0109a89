/*
 * String and time helpers: they strip file-name-illegal characters with a regex and convert dates
 * to milliseconds since 1970-01-01 UTC.
 */
using System;
using System.Text.RegularExpressions;

namespace UnifiedSDK.Tunnel.Model.Extensions
{
    internal static class CommonExtensions
    {
        private static readonly DateTime EpochTime = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// Matches backslash, slash, colon, asterisk, question mark, double quote, angle brackets
        /// and pipe, so "a:b?.log" becomes "ab.log".
        /// </summary>
        private static readonly Regex IllegalInFileName = new(@"[\\/:*?""<>|]");

        internal static string RemoveIllegalCharacters(this string fileName)
        {
            return IllegalInFileName.Replace(fileName, string.Empty);
        }

        internal static long GetTimestampFromDateTimeOffset(this DateTimeOffset dateTimeOffset) =>
            Convert.ToInt64((dateTimeOffset.ToUniversalTime() - EpochTime).TotalMilliseconds);

        /// <summary>
        /// DateTime subtraction ignores Kind, so a Local value is treated as if it were UTC.
        /// Convert.ToInt64 rounds fractional milliseconds to the nearest even value.
        /// </summary>
        internal static long GetTimestampFromDateTime(this DateTime dateTime) =>
            Convert.ToInt64((dateTime - EpochTime).TotalMilliseconds);
    }
}
