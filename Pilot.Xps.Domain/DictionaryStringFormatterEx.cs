using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;
using System.Linq;
using System.Text;
using System.Globalization;

namespace Pilot.Xps.Domain
{
    /// <summary>
    /// Replaces {name} and {name:format} placeholders with values looked up by name, ignoring case.
    /// </summary>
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
            // With no placeholder the template is returned unchanged and no dictionary copy is
            // made.
            if (!Regex.IsMatch(format, @"\{(.+?)\}"))
                return format;
            var result = new StringBuilder(format);
            MatchCollection matches = Regex.Matches(format, @"\{(.+?)\}");

            var enumerable1 = matches.Cast<Match>().Select(matche => matche.Groups[1].Value).ToList();
            foreach (var replace in enumerable1)
            {
                // Splits only at the first colon, so a format like HH:mm stays whole: for
                // {Date:HH:mm} the name is Date and the format is HH:mm.
                var splittedReplace = replace.Split(new[] { ':' }, 2);

                if (splittedReplace.Length == 0)
                {
                    continue;
                }

                // Makes lookups ignore case; the copy is rebuilt on each placeholder, which costs
                // time but gives the same result.
                attributes = new Dictionary<string, object>(attributes, StringComparer.OrdinalIgnoreCase);

                // An unknown name maps back to its own placeholder text, so it is left in the
                // output as written.
                var key = attributes.ContainsKey(splittedReplace[0])
                    ? attributes[splittedReplace[0]]
                    : String.Format("{{{0}}}", replace);

                var pattern = String.Format("{{{0}}}", replace);

                // With a format part, only DateTime, long, double and decimal values take it, and
                // strings are inserted as they are; for values of other types the placeholder
                // stays in the text.
                if (splittedReplace.Length > 1)
                {
                    if (key is DateTime)
                    {
                        // The format is applied with the current culture, not with the provider
                        // passed in.
                        result.Replace(pattern, ((DateTime)key).ToString(splittedReplace[1]));
                    }
                    if (key is long)
                    {
                        result.Replace(pattern, ((long)key).ToString(splittedReplace[1]));
                    }
                    if (key is double)
                    {
                        result.Replace(pattern, ((double)key).ToString(splittedReplace[1]));
                    }

                    if (key is decimal)
                    {
                        result.Replace(pattern, ((decimal)key).ToString(splittedReplace[1]));
                    }
                    if (key is string)
                    {
                        result.Replace(pattern, key.ToString());
                    }
                }
                else
                {
                    result.Replace(pattern, key?.ToString());
                }
            }
            return result.ToString();
        }
        public static string Format(this string format, IDictionary<string, string> attributes, IFormatProvider defaultFormatProvider)
        {
            var result = new StringBuilder(format);
            MatchCollection matches = Regex.Matches(format, @"\{(.+?)\}");

            var enumerable1 = matches.Cast<Match>().Select(matche => matche.Groups[1].Value).ToList();
            foreach (var replace in enumerable1)
            {
                // Here every colon splits, but only the name part is used, and the whole
                // placeholder, format included, is replaced by the string value.
                var splittedReplace = replace.Split(new[] { ':' });

                if (splittedReplace.Length == 0)
                {
                    continue;
                }

                attributes = new Dictionary<string, string>(attributes, StringComparer.OrdinalIgnoreCase);

                var key = attributes.ContainsKey(splittedReplace[0])
                    ? attributes[splittedReplace[0]]
                    : String.Format("{{{0}}}", replace);

                var pattern = String.Format("{{{0}}}", replace);

                result.Replace(pattern, key?.ToString());
            }
            return result.ToString();
        }
    }
}
