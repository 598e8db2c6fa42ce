/*
 * Provides lenient accessors for dictionaries produced by the JSON deserializer. Each accepts a
 * null dictionary and a missing key and returns a default instead of throwing: an empty string, 0,
 * false, null, or a new empty list or dictionary. Callers can therefore chain lookups, such as
 * GetObject then GetString, without checks. Values of the wrong kind are converted from their text
 * where possible and otherwise treated as missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ralroto.Services.Chat
{
    internal static class JsonObjectReader
    {
        /// <summary>
        /// Non-string values are converted with the current culture, so a number or boolean is
        /// returned as its text.
        /// </summary>
        public static string GetString(this Dictionary<string, object> data, string key)
        {
            object value;
            if (data == null ||
                !data.TryGetValue(key, out value) ||
                value == null) return "";
            return Convert.ToString(value) ?? "";
        }

        /// <summary>
        /// Parses the value's text, so 5 and "5" both give 5, while 5.5, "abc" or a value beyond
        /// int range give 0, the same as a missing key.
        /// </summary>
        public static int GetInt(this Dictionary<string, object> data, string key)
        {
            object value;
            int result;
            if (data == null ||
                !data.TryGetValue(key, out value) ||
                value == null ||
                !int.TryParse(Convert.ToString(value), out result))
                return 0;
            return result;
        }

        /// <summary>
        /// Uses the same parsing as GetInt, but failure gives null, so a real 0 can be told apart
        /// from no value.
        /// </summary>
        public static int? GetNullableInt(this Dictionary<string, object> data, string key)
        {
            object value;
            int result;
            if (data == null ||
                !data.TryGetValue(key, out value) ||
                value == null ||
                !int.TryParse(Convert.ToString(value), out result))
                return null;
            return result;
        }

        /// <summary>
        /// Unlike the integer readers, uses the invariant culture and NumberStyles.Any, so "1.5"
        /// reads as 1.5 whatever the machine's locale.
        /// </summary>
        public static double? GetNullableDouble(Dictionary<string, object> data, string key)
        {
            object value;
            double result;
            if (data == null ||
                !data.TryGetValue(key, out value) ||
                value == null ||
                !double.TryParse(
                    Convert.ToString(value, CultureInfo.InvariantCulture),
                    NumberStyles.Any,
                    CultureInfo.InvariantCulture,
                    out result))
                return null;
            return result;
        }

        public static bool GetBool(
            this Dictionary<string, object> data,
            string key)
        {
            object value;
            if (data == null ||
                !data.TryGetValue(key, out value) ||
                value == null) return false;
            // Strings are accepted as well: "true" in any letter case gives true, while "1", "yes"
            // or other text gives false.
            if (value is bool) return (bool)value;
            bool result;
            return bool.TryParse(Convert.ToString(value), out result) &&
                result;
        }

        public static bool? GetNullableBool(
            Dictionary<string, object> data,
            string key)
        {
            object value;
            if (data == null ||
                !data.TryGetValue(key, out value) ||
                value == null) return null;
            // Like GetBool, but text that is not a boolean yields null instead of false.
            if (value is bool) return (bool)value;
            bool result;
            return bool.TryParse(Convert.ToString(value), out result) ?
                result : (bool?)null;
        }

        public static bool HasValue(
            this Dictionary<string, object> data,
            string key)
        {
            object value;
            // True for present non-null values of any type, including an empty string or 0.
            return data != null &&
                data.TryGetValue(key, out value) &&
                value != null;
        }

        public static List<int> GetIntList(
            Dictionary<string, object> data,
            string key)
        {
            var result = new List<int>();
            object value;
            if (data == null || !data.TryGetValue(key, out value))
                return result;
            // Only object[] counts as an array, and items that do not parse as int are skipped, so
            // [1, "2", "x"] gives 1 and 2.
            var values = value as object[];
            if (values == null) return result;
            foreach (var item in values)
            {
                int number;
                if (int.TryParse(Convert.ToString(item), out number))
                    result.Add(number);
            }
            return result;
        }

        public static Dictionary<string, object> GetObject(
            this Dictionary<string, object> data,
            string key)
        {
            object value;
            if (data == null || !data.TryGetValue(key, out value))
                return EmptyObject();
            // A present value that is not an object also yields an empty dictionary.
            return ToObject(value);
        }

        public static Dictionary<string, object> ToObject(object value)
        {
            var result = value as Dictionary<string, object>;
            return result ?? EmptyObject();
        }

        public static List<Dictionary<string, object>> GetObjectList(
            this Dictionary<string, object> data,
            string key)
        {
            object value;
            if (data == null || !data.TryGetValue(key, out value))
                return EmptyObjectList();
            return ToObjectList(value);
        }

        public static List<Dictionary<string, object>> ToObjectList(object value)
        {
            // Non-object items are skipped rather than failing the whole list.
            var values = value as object[];
            if (values == null) return EmptyObjectList();
            var result = new List<Dictionary<string, object>>();
            foreach (var item in values)
            {
                var itemObject =
                    item as Dictionary<string, object>;
                if (itemObject != null) result.Add(itemObject);
            }
            return result;
        }

        public static List<string> GetStringList(
            Dictionary<string, object> data,
            string key)
        {
            object value;
            if (data == null || !data.TryGetValue(key, out value))
                return new List<string>();
            var values = value as object[];
            var result = new List<string>();
            if (values == null) return result;
            foreach (var item in values)
            {
                // Null items are dropped, and other items become their text.
                if (item != null)
                    result.Add(Convert.ToString(item));
            }
            return result;
        }

        private static Dictionary<string, object> EmptyObject()
        {
            // Returns a new ordinal dictionary on each call, so callers may add to the result
            // without affecting others.
            return new Dictionary<string, object>(
                StringComparer.Ordinal);
        }

        private static List<Dictionary<string, object>> EmptyObjectList()
        {
            return new List<Dictionary<string, object>>();
        }
    }
}
