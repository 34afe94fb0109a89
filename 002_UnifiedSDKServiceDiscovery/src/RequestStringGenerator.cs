/*
 * Turns a dictionary into a JSON object string by hand: strings are quoted and escaped, nested
 * string-to-object dictionaries become nested objects, and every other value becomes the quoted
 * text of its ToString.
 */
namespace UnifiedSDK.ServiceDiscovery
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    internal static class RequestStringGenerator
    {
        /// <summary>
        /// Builds a JSON object by hand, e.g. {a: "x", b: 5} becomes {"a": "x", "b": "5"}. Keys and
        /// strings are escaped for quotes, backslashes and control characters.
        /// </summary>
        public static string GetRequestString(IDictionary<string, object> values)
        {
            var builder = new StringBuilder();
            builder.Append("{");
            // Pairs are joined with a comma and space in the dictionary's enumeration order; an
            // empty dictionary yields {}.
            builder.Append(string.Join(", ", values.Select(x => "\"" + EscapeJson(x.Key) + "\": " + GetStringValue(x.Value)).ToArray()));
            builder.Append("}");
            return builder.ToString();
        }

        private static string GetStringValue(object value)
        {
            if (value is string stringValue)
            {
                return "\"" + EscapeJson(stringValue) + "\"";
            }
            else if (value is IDictionary<string, object> objectValue)
            {
                return GetRequestString(objectValue);
            }
            else
            {
                // Numbers, booleans and other types pass through ToString and are then quoted, so
                // 5 becomes "5"; a null value throws here.
                return GetStringValue(value.ToString());
            }
        }

        private static string EscapeJson(string text)
        {
            var sb = new StringBuilder();
            foreach (var c in text)
            {
                if (c == '"') sb.Append("\\\"");
                else if (c == '\\') sb.Append("\\\\");
                else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
