/*
 * Turns page range text such as "1-3,5" into an ordered page list within 1..maxPage, and checks
 * whether such text selects any page. Comma-separated parts are read left to right, out-of-range
 * pages are dropped, and duplicates and descending ranges are kept as written.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pilot.Xps.Domain.Print
{
    static class PagesPrintOrder
    {
        public static int[] Parse(string pageRange, int maxPage, int defaultPage)
        {
            // Empty text yields defaultPage without checking it against maxPage; "All", in any
            // letter case, becomes the open range from page 1; and any parse error gives an empty
            // array instead of an exception.
            if (string.IsNullOrEmpty(pageRange)) return new[] { defaultPage };
            if (string.Equals(pageRange, "All", StringComparison.OrdinalIgnoreCase)) return Parse("1-", maxPage);

            int[] result = null;
            try
            {
                result = Parse(pageRange, maxPage);
            }
            catch
            {
                return new int[0];
            }

            return result;
        }

        public static int[] Parse(string text, int maxPage)
        {
            if (text == null || string.IsNullOrEmpty(text.Trim()))
                return new int[0];

            var parts = text.Split(',');
            var pages = new List<int>();

            foreach (var part in parts)
            {
                // Only the first and last pieces count, so "2-4-6" behaves like "2-6"; a missing
                // start becomes 0, which IntArray raises to 1.
                var subParts = part.Split('-');
                if (subParts.Length == 1)
                {
                    var pageNumber = int.Parse(subParts.First());
                    if (pageNumber <= maxPage && pageNumber > 0)
                        pages.Add(pageNumber);
                }
                else
                {
                    var firstPageText = subParts.First();
                    var lastPageText = subParts.Last();

                    var first = string.IsNullOrEmpty(firstPageText) ? 0 : int.Parse(firstPageText);
                    // Example with maxPage 4: "3-1,5" gives 3,2,1 from the descending range and
                    // drops 5; "-2" gives 1,2; and "3-" gives 3,4.
                    var last = string.IsNullOrEmpty(lastPageText) ? maxPage : int.Parse(lastPageText);

                    var betweenPages = IntArray(first, last);
                    foreach (var page in betweenPages)
                    {
                        if (page > maxPage || page <= 0) continue;
                        pages.Add(page);
                    }
                }
            }

            return pages.ToArray();
        }

        /// <summary>
        /// With no max page, the largest number in the text stands in for it: pages past that number
        /// can't change the result, and an open range such as "5-" ends there.
        /// </summary>
        public static bool Validate(string text)
        {
            // Pieces that are not integers, including the empty ones that open ranges produce,
            // count as 1, and null text is treated as empty.
            var numbers = (text ?? "").Split(',', '-').Select(part => int.TryParse(part, out var number) ? number : 1);
            return Validate(text, Math.Max(1, numbers.Max()));
        }

        public static bool Validate(string text, int maxPage)
        {
            try
            {
                var parsed = Parse(text, maxPage);
                return parsed == null || !parsed.Any() ? false : true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static int[] IntArray(int from, int to)
        {
            // Non-positive bounds are raised to 1, and both ends are inclusive: IntArray(5, 2)
            // counts 4 values, builds 2..5 and reverses it to 5,4,3,2.
            from = from > 0 ? from : 1;
            to = to > 0 ? to : 1;

            var count = Math.Abs(from - to) + 1;
            if (from == to)
            {
                return new[] { from };
            }

            else if (from < to)
                return Enumerable.Range(from, count).ToArray();

            return Enumerable.Range(to, count).Reverse().ToArray();
        }
    }
}
