/*
 * Fills {name} and {name:format} placeholders in a string with values looked up by name in a
 * dictionary, ignoring case. The two-argument overloads return the text unchanged for a null
 * dictionary and otherwise pass the current culture on to the three-argument ones. The object
 * overload formats dates and numbers with the text after the first colon, while the string
 * overload drops any format and inserts values as they are.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;
using System.Linq;
using System.Text;
using System.Globalization;

namespace Pilot.Xps.Domain
{
    internal static class DictionaryStringFormatterEx
    {
        public static string Format(this string format, IDictionary<string, string> attributes)
        {
            return attributes != null ? format.Format(attributes, CultureInfo.CurrentCulture) : format;
        }

        public static string Format(this string format, IDictionary<string, object> attributes)
        {
            return attributes != null ? format.Format(attributes, CultureInfo.CurrentCulture) : format;
        }

        public static string Format(this string format, IDictionary<string, object> attributes, IFormatProvider defaultFormatProvider)
        {
            if (!Regex.IsMatch(format, @"\{(.+?)\}"))
                return format;
            var result = new StringBuilder(format);
            MatchCollection matches = Regex.Matches(format, @"\{(.+?)\}");

            var placeholders = matches.Cast<Match>().Select(match => match.Groups[1].Value).ToList();
            foreach (var placeholder in placeholders)
            {
                // Splitting into at most two parts keeps later colons in the format: "Date:HH:mm"
                // gives the key "Date" and the format "HH:mm".
                var parts = placeholder.Split(new[] { ':' }, 2);

                if (parts.Length == 0)
                {
                    continue;
                }

                // The copy makes lookups ignore case, so {NAME} finds the key "name"; a null
                // dictionary, or one holding keys that differ only in case, makes this constructor
                // throw.
                attributes = new Dictionary<string, object>(attributes, StringComparer.OrdinalIgnoreCase);

                // A missing key yields the placeholder text itself, so the replacement leaves
                // {unknown} in the output unchanged.
                var value = attributes.ContainsKey(parts[0])
                    ? attributes[parts[0]]
                    : String.Format("{{{0}}}", placeholder);

                // StringBuilder.Replace replaces every occurrence, so a placeholder that appears
                // twice is filled on its first pass.
                var pattern = String.Format("{{{0}}}", placeholder);

                // Only DateTime, long, double and decimal values are formatted; a string value is
                // inserted without its format, and any other type, such as an int 5 with
                // {Count:D3}, leaves the placeholder in place.
                if (parts.Length > 1)
                {
                    if (value is DateTime)
                    {
                        result.Replace(pattern, ((DateTime)value).ToString(parts[1]));
                    }
                    if (value is long)
                    {
                        result.Replace(pattern, ((long)value).ToString(parts[1]));
                    }
                    if (value is double)
                    {
                        result.Replace(pattern, ((double)value).ToString(parts[1]));
                    }

                    if (value is decimal)
                    {
                        result.Replace(pattern, ((decimal)value).ToString(parts[1]));
                    }
                    if (value is string)
                    {
                        result.Replace(pattern, value.ToString());
                    }
                }
                else
                {
                    // A null value removes the placeholder, since Replace treats a null
                    // replacement as empty.
                    result.Replace(pattern, value?.ToString());
                }
            }
            return result.ToString();
        }
        public static string Format(this string format, IDictionary<string, string> attributes, IFormatProvider defaultFormatProvider)
        {
            var result = new StringBuilder(format);
            MatchCollection matches = Regex.Matches(format, @"\{(.+?)\}");

            var placeholders = matches.Cast<Match>().Select(match => match.Groups[1].Value).ToList();
            foreach (var placeholder in placeholders)
            {
                // Every colon splits here and only the first part is used, so {Date:HH:mm} is
                // looked up as "Date" and its format is ignored.
                var parts = placeholder.Split(new[] { ':' });

                if (parts.Length == 0)
                {
                    continue;
                }

                attributes = new Dictionary<string, string>(attributes, StringComparer.OrdinalIgnoreCase);

                var value = attributes.ContainsKey(parts[0])
                    ? attributes[parts[0]]
                    : String.Format("{{{0}}}", placeholder);

                var pattern = String.Format("{{{0}}}", placeholder);

                result.Replace(pattern, value?.ToString());
            }
            return result.ToString();
        }
    }
}
