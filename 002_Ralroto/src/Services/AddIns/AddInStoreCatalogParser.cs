/*
 * Turns a catalog JSON response into a list of store items. Parse reads the root object, requires
 * a "data" object that holds an "add_ins" list, and passes each list element to ReadItem. A
 * malformed root, a missing data object or a missing list raises AddInStoreException with codes
 * 001 to 003, while bad entries are skipped with a trace warning. Field reads go through GetValue,
 * which returns null for absent keys or a null dictionary, so GetText falls back to "" and
 * GetNumber to 0 instead of throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using ralroto.Models.AddIns;
using ralroto.Services.Automation;

namespace ralroto.Services.AddIns
{
    internal static class AddInStoreCatalogParser
    {
        private const string DataField = "data";
        private const string AddInsField = "add_ins";

        /// <summary>
        /// A "data" value that is missing and one that is not an object both end in ADDINSTORE-002,
        /// and an "add_ins" value that is not a list is treated like a missing one.
        /// </summary>
        public static IReadOnlyList<AddInStoreItem> Parse(string json)
        {
            Dictionary<string, object> data = GetObject(ReadRoot(json), DataField);
            if (data == null)
                throw new AddInStoreException("ADDINSTORE-002", "Add-in catalog response has no data object.");
            if (!(GetValue(data, AddInsField) is IList list))
                throw new AddInStoreException("ADDINSTORE-003", "Add-in catalog response has no add_ins list.");
            return ReadItems(list);
        }

        private static Dictionary<string, object> ReadRoot(string json)
        {
            // Only the two exception types that AutomationJson.Parse and its serializer raise for
            // bad input become ADDINSTORE-001; any other exception propagates unchanged.
            try
            {
                // A null response is parsed as an empty string, which cannot produce a dictionary,
                // so it ends in ADDINSTORE-001 like any other non-object input.
                return AutomationJson.Parse(json ?? "");
            }
            catch (Exception exception) when (exception is ArgumentException || exception is InvalidOperationException)
            {
                throw new AddInStoreException("ADDINSTORE-001", "Add-in catalog response is not a valid JSON object.", exception);
            }
        }

        private static List<AddInStoreItem> ReadItems(IList list)
        {
            var result = new List<AddInStoreItem>();
            foreach (object raw in list)
            {
                // Elements that are not objects, such as strings, numbers or nested lists, become
                // null through the cast and are skipped with the same warning as entries without
                // an id or name.
                AddInStoreItem item = ReadItem(raw as Dictionary<string, object>);
                if (item != null)
                    result.Add(item);
                else
                    Trace.TraceWarning("[ADDINSTORE-004] Add-in catalog entry without id or name was skipped.");
            }
            return result;
        }

        private static AddInStoreItem ReadItem(Dictionary<string, object> data)
        {
            if (data == null)
                return null;
            var item = new AddInStoreItem
            {
                Id = GetText(data, "id"),
                Name = GetText(data, "name"),
                Description = GetText(data, "description"),
                Author = GetText(data, "author"),
                Version = GetText(data, "version"),
                SdkMajor = (int)GetNumber(data, "sdk"),
                MinHostVersion = GetText(data, "min_host"),
                FileName = GetText(data, "file_name"),
                SizeBytes = GetNumber(data, "size_bytes"),
                Sha256 = GetText(data, "sha256"),
                DownloadUrl = GetText(data, "download_url"),
                PublishedAt = GetText(data, "published_at")
            };
            // An entry is kept only when both the trimmed id and the trimmed name are non-empty;
            // for example {"id":"  ","name":"X"} trims the id to "" and is dropped. All other
            // fields may be empty.
            return item.Id.Length > 0 && item.Name.Length > 0 ? item : null;
        }

        private static string GetText(Dictionary<string, object> data, string field)
        {
            object value = GetValue(data, field);
            // Numbers and booleans are converted with the invariant culture, so 1.5 always becomes
            // "1.5" whatever the machine locale; the result is trimmed.
            return value != null
                ? Convert.ToString(value, CultureInfo.InvariantCulture).Trim()
                : "";
        }

        private static long GetNumber(Dictionary<string, object> data, string field)
        {
            object value = GetValue(data, field);
            if (value is int integer)
                return integer;
            if (value is long longInteger)
                return longInteger;
            // A JSON number arrives as int, long or decimal. A decimal counts only when it has no
            // fractional part and fits in a long, so 1024.0 gives 1024, while 1024.5, strings and
            // missing fields give 0. The range check keeps the cast from overflowing.
            return value is decimal decimalValue && decimal.Truncate(decimalValue) == decimalValue
                && decimalValue >= long.MinValue && decimalValue <= long.MaxValue
                ? (long)decimalValue
                : 0;
        }

        private static Dictionary<string, object> GetObject(Dictionary<string, object> data, string field)
        {
            return GetValue(data, field) as Dictionary<string, object>;
        }

        private static object GetValue(Dictionary<string, object> data, string field)
        {
            return data != null && data.TryGetValue(field, out object value) ? value : null;
        }
    }
}
