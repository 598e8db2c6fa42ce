/*
 * Turns a StandardProductQuery into a URL query string that starts with "?", or into an empty
 * string when there is nothing to send. Both builds share text, filter mode, paging and filter
 * values, and the standards build adds group, sort and a free-only flag. Blank values and
 * non-positive numbers are omitted. A later key overwrites an earlier one of the same name, so a
 * filter keyed "page" replaces the page number, while group and sort replace filters with those
 * names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.StandardProducts
{
    internal sealed class StandardProductQueryStringBuilder
    {
        public string BuildStandardsQuery(StandardProductQuery query)
        {
            var values = CreateCommonValues(query);
            if (query != null)
            {
                AddValue(values, "group", query.GroupCode);
                AddValue(values, "sort", query.Sort);
                if (query.FreeOnly)
                {
                    // The flag is sent only when true; false is expressed by leaving the key out.
                    values["free_only"] = "1";
                }
            }

            return Build(values);
        }

        public string BuildProductsQuery(StandardProductQuery query)
        {
            return Build(CreateCommonValues(query));
        }

        private Dictionary<string, string> CreateCommonValues(StandardProductQuery query)
        {
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            if (query == null)
            {
                return values;
            }

            AddValue(values, "query", query.QueryText);
            AddValue(values, "filter_mode", query.FilterMode);
            AddNumber(values, "page", query.Page);
            AddNumber(values, "per_page", query.PerPage);
            AddFilterValues(values, query.FilterValues);
            return values;
        }

        private static void AddFilterValues(
            Dictionary<string, string> values,
            Dictionary<string, string> filterValues)
        {
            if (filterValues == null)
            {
                return;
            }

            foreach (var item in filterValues)
            {
                AddValue(values, item.Key, item.Value);
            }
        }

        private static void AddNumber(Dictionary<string, string> values, string key, int value)
        {
            if (value <= 0)
            {
                return;
            }

            // The value is written with invariant digits; zero or negative paging values are left
            // out, so the server uses its defaults.
            values[key] = value.ToString(CultureInfo.InvariantCulture);
        }

        private static void AddValue(Dictionary<string, string> values, string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(value))
            {
                return;
            }

            // Only the value is trimmed; the key is used as given after the blank check.
            values[key] = value.Trim();
        }

        private static string Build(Dictionary<string, string> values)
        {
            if (values.Count == 0)
            {
                return "";
            }

            // Keys and values are both escaped with EscapeDataString, so QueryText " M 8 " with
            // Page 2 gives the pairs query=M%208 and page=2.
            return "?" + string.Join(
                "&",
                values.Select(delegate(KeyValuePair<string, string> pair)
                {
                    return Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value);
                }));
        }
    }
}
