/*
 * Validates JSON-derived dictionaries describing spreadsheet operations and turns them into
 * ExcelClosedXmlRequest objects, reporting a problem as an error message instead of an exception.
 * TryCreate first bounds the size and nesting of the whole input with
 * ExcelClosedXmlJson.ValidateSize. Parse then checks the operation name against its permitted
 * fields, drops JSON nulls and runs type, range and required-field checks. Batch requests parse
 * each action the same way but may not contain another batch. Every check throws
 * ExcelClosedXmlException, and only TryCreate turns it into a message; IsConfirmationRequired then
 * sorts a parsed request into read-only or not by its operation and by any method step found in
 * its data.
 */
namespace ralroto.Models.Excel
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;

    internal sealed class ExcelClosedXmlRequest
    {
        /// <summary>
        /// Maps each supported operation name to the keys it may carry, so the dictionary's keys
        /// are also the list of supported operations; Parse uses the union of all values as the
        /// global set of known keys.
        /// </summary>
        private static readonly Dictionary<string, string[]> Fields = CreateFields();

        public Dictionary<string, object> Data { get; private set; }
        /// <summary>
        /// The cast relies on Parse having already confirmed that operation is a nonempty string.
        /// </summary>
        public string Operation { get { return (string)Data["operation"]; } }
        public IList<ExcelClosedXmlRequest> Actions { get; private set; }

        /// <summary>
        /// Converts every validation failure into a false return with the exception message in
        /// error; on success error is empty and request holds the parsed tree, including any batch
        /// actions.
        /// </summary>
        public static bool TryCreate(Dictionary<string, object> data, out ExcelClosedXmlRequest request, out string error)
        {
            request = null;
            // The size check runs once over the raw input before parsing, so nested batch actions
            // are covered by the same item and character budget and are not measured again when
            // parsed.
            try { ExcelClosedXmlJson.ValidateSize(data); request = Parse(data, true); error = ""; return true; }
            catch (ExcelClosedXmlException error_) { error = error_.Message; return false; }
        }

        private static ExcelClosedXmlRequest Parse(Dictionary<string, object> data, bool allowBatch)
        {
            string operation = ExcelClosedXmlJson.GetString(data, "operation");
            string[] allowed;
            // Because && binds tighter than ||, the request is rejected when the operation is
            // unknown, or when it is "batch" in a context where nesting is not allowed.
            if (!Fields.TryGetValue(operation, out allowed) || !allowBatch && operation == "batch")
                throw new ExcelClosedXmlException("Unsupported ClosedXML operation.");
            // This first pass rejects keys that no operation knows, even when their value is null,
            // while still tolerating a null in a key meant for another operation; for example
            // {"operation":"open","path":"a.xlsx","handle":null} gets past both checks because the
            // null is dropped before the second one.
            ExcelClosedXmlJson.ValidateFields(data, Fields.Values.SelectMany(value => value).Distinct().ToArray());
            // A supplied JSON null has the same presence and abstence meaning. The value field is
            // the only exception because set_property may explicitly write an Excel Empty value.
            data = data.Where(pair => pair.Value != null || (operation == "set_property" && pair.Key == "value")).ToDictionary(pair => pair.Key, pair => pair.Value);
            // After nulls are removed, the remaining keys must all belong to this operation's own
            // field list.
            ExcelClosedXmlJson.ValidateFields(data, allowed);
            var request = new ExcelClosedXmlRequest { Data = data, Actions = new List<ExcelClosedXmlRequest>() };
            request.Validate();
            return request;
        }

        private void Validate()
        {
            if (Operation == "batch")
            {
                var actions = ExcelClosedXmlJson.GetArray(Data, "actions");
                if (actions.Length == 0 || actions.Length > 100) throw new ExcelClosedXmlException("A batch must contain between 1 and 100 actions.");
                // Each action is parsed with allowBatch false, so a batch inside a batch fails
                // with the unsupported-operation error, and every action is fully validated before
                // the outer request is returned.
                foreach (object item in actions) Actions.Add(Parse(ExcelClosedXmlJson.GetObject(item), false));
            }
            // These calls are made only for their exceptions; the converted values are discarded
            // and are read again later by whoever consumes Data.
            if (Data.ContainsKey("object_path")) ValidatePath(Data["object_path"]);
            if (Data.ContainsKey("arguments")) ValidateArguments(Data["arguments"]);
            if (Data.ContainsKey("member")) ExcelClosedXmlJson.GetMember(Data, "member");
            // offset may be 0 to 100000 and limit 1 to 1000; whole-number doubles such as 20.0 are
            // accepted by GetInteger.
            if (Data.ContainsKey("offset")) ExcelClosedXmlJson.GetInteger(Data, "offset", 0, 100000);
            if (Data.ContainsKey("limit")) ExcelClosedXmlJson.GetInteger(Data, "limit", 1, 1000);
            foreach (string key in new[] { "overwrite", "discard_changes", "evaluate_formulas", "cached" })
                if (Data.ContainsKey(key)) ExcelClosedXmlJson.GetBoolean(Data, key);
            ValidateRequiredFields();
        }

        private void ValidateRequiredFields()
        {
            // Required keys are checked after null removal, so a key sent as JSON null counts as
            // missing, except value for set_property, which Parse keeps even when null.
            foreach (string key in GetRequiredFields()) if (!Data.ContainsKey(key)) throw new ExcelClosedXmlException("Required field is missing: " + key + ".");
            foreach (string key in new[] { "handle", "path", "worksheet", "range", "type" })
                if (Data.ContainsKey(key)) ExcelClosedXmlJson.GetString(Data, key);
            if (Data.ContainsKey("generic_types"))
            {
                var types = ExcelClosedXmlJson.GetArray(Data, "generic_types");
                // generic_types is checked only at the top level for its count and element type;
                // up to four string entries pass.
                if (types.Length > 4 || types.Any(value => !(value is string))) throw new ExcelClosedXmlException("generic_types must contain up to four type names.");
            }
            if (Operation == "write_range") ExcelClosedXmlJson.GetArray(Data, "values");
        }

        /// <summary>
        /// Returns the keys that must be present for the current operation; operations such as
        /// status, create and batch have none beyond operation, and batch enforces its actions
        /// through GetArray in Validate.
        /// </summary>
        private string[] GetRequiredFields()
        {
            switch (Operation)
            {
                case "open": return new[] { "path" };
                case "save": case "close": case "release": return new[] { "handle" };
                case "get_property": case "invoke": return new[] { "object_path", "member" };
                case "set_property": return new[] { "object_path", "member", "value" };
                case "inspect": case "list_items": return new[] { "object_path" };
                case "get_constant": return new[] { "type", "member" };
                case "read_range": return new[] { "handle", "worksheet", "range" };
                case "write_range": return new[] { "handle", "worksheet", "range", "values" };
                default: return new string[0];
            }
        }

        private static Dictionary<string, string[]> CreateFields()
        {
            var result = new Dictionary<string, string[]>();
            result.Add("status", new[] { "operation" });
            result.Add("create", new[] { "operation", "worksheet" });
            result.Add("open", new[] { "operation", "path" });
            result.Add("save", new[] { "operation", "handle", "path", "overwrite", "evaluate_formulas" });
            result.Add("close", new[] { "operation", "handle", "discard_changes" });
            result.Add("release", new[] { "operation", "handle" });
            result.Add("batch", new[] { "operation", "actions" });
            result.Add("get_property", new[] { "operation", "object_path", "member", "arguments" });
            result.Add("set_property", new[] { "operation", "object_path", "member", "arguments", "value" });
            result.Add("invoke", new[] { "operation", "object_path", "member", "arguments", "generic_types" });
            result.Add("inspect", new[] { "operation", "object_path", "member", "offset", "limit" });
            result.Add("list_items", new[] { "operation", "object_path", "offset", "limit" });
            result.Add("get_constant", new[] { "operation", "type", "member" });
            result.Add("read_range", new[] { "operation", "handle", "worksheet", "range", "cached" });
            result.Add("write_range", new[] { "operation", "handle", "worksheet", "range", "values" });
            return result;
        }

        /// <summary>
        /// Checks an object path: root "handle" must carry a nonempty handle string, root "result"
        /// an index from 0 to 99, and either form may carry up to 32 steps; the field list allowed
        /// depends on the root, so a handle path that also has an index is rejected.
        /// </summary>
        public static void ValidatePath(object value)
        {
            var path = ExcelClosedXmlJson.GetObject(value);
            string root = ExcelClosedXmlJson.GetString(path, "root");
            if (root != "handle" && root != "result") throw new ExcelClosedXmlException("ClosedXML path root must be 'handle' or 'result'.");
            ExcelClosedXmlJson.ValidateFields(path, new[] { "root", root == "handle" ? "handle" : "index", "steps" });
            if (root == "handle") ExcelClosedXmlJson.GetString(path, "handle");
            else ExcelClosedXmlJson.GetInteger(path, "index", 0, 99);
            // Passing false makes a missing or null steps entry behave as an empty array, so a
            // path with only a root is valid.
            var steps = ExcelClosedXmlJson.GetArray(path, "steps", false);
            if (steps.Length > 32) throw new ExcelClosedXmlException("Paths are limited to 32 steps.");
            foreach (object stepValue in steps)
            {
                var step = ExcelClosedXmlJson.GetObject(stepValue);
                // Each step may only use these four keys; index steps skip the name check, so
                // their name, if present, is not validated.
                ExcelClosedXmlJson.ValidateFields(step, "type", "name", "arguments", "generic_types");
                string type = ExcelClosedXmlJson.GetString(step, "type");
                if (type != "property" && type != "method" && type != "index") throw new ExcelClosedXmlException("Unsupported ClosedXML path step.");
                if (type != "index") ExcelClosedXmlJson.GetMember(step, "name");
                if (step.ContainsKey("arguments")) ValidateArguments(step["arguments"]);
                // Inside a step, generic_types is only required to be an array; its count and
                // entries are not checked here.
                if (step.ContainsKey("generic_types")) ExcelClosedXmlJson.GetArray(step, "generic_types");
            }
        }

        /// <summary>
        /// Accepts null, a positional array of up to 256 entries, or a named object of up to 256
        /// entries whose keys follow the member-name pattern; anything else, including a larger
        /// array, ends in the exception.
        /// </summary>
        private static void ValidateArguments(object arguments)
        {
            if (arguments == null) return;
            var positional = arguments as object[];
            if (positional != null && positional.Length <= 256) return;
            var named = arguments as Dictionary<string, object>;
            if (named != null && named.Count <= 256)
            {
                foreach (string key in named.Keys) ExcelClosedXmlJson.ValidateMember(key);
                return;
            }
            throw new ExcelClosedXmlException("Arguments must be an array or a named object, up to 256 entries.");
        }

        /// <summary>
        /// A batch needs confirmation if any of its actions does; the listed read-style operations
        /// need it only when a method step appears anywhere in their data, and every other
        /// operation always needs it.
        /// </summary>
        public bool IsConfirmationRequired()
        {
            if (Operation == "batch") return Actions.Any(action => action.IsConfirmationRequired());
            if (Operation == "status" || Operation == "inspect" || Operation == "get_constant" || Operation == "get_property" || Operation == "list_items" || Operation == "read_range" || Operation == "release") return HasMethodPath(Data);
            return true;
        }
        private static bool HasMethodPath(object value)
        {
            var table = value as Dictionary<string, object>;
            // Walks nested dictionaries and arrays recursively and reports true as soon as any
            // dictionary has a "type" entry equal to the string "method", whether in a path step
            // or elsewhere in the data.
            if (table != null) { object type; return table.TryGetValue("type", out type) && object.Equals(type, "method") || table.Values.Any(HasMethodPath); }
            var array = value as object[];
            return array != null && array.Any(HasMethodPath);
        }
    }

    internal sealed class ExcelClosedXmlException : Exception
    {
        public ExcelClosedXmlException(string message) : base(message) { }
    }

    /// <summary>
    /// Helpers for reading typed values from JSON-derived dictionaries and arrays; each failure
    /// throws ExcelClosedXmlException with a message naming the key.
    /// </summary>
    internal static class ExcelClosedXmlJson
    {
        public const int MaxItems = 100000;
        public const int MaxCharacters = 2097152;
        public static Dictionary<string, object> GetObject(object value) { return (value as Dictionary<string, object>) ?? throw new ExcelClosedXmlException("A JSON object is required."); }
        public static void ValidateFields(Dictionary<string, object> data, params string[] fields)
        {
            // A null dictionary counts as invalid, and a key passes only if it appears in fields.
            if (data == null || data.Keys.Any(key => !fields.Contains(key))) throw new ExcelClosedXmlException("The ClosedXML request contains an unsupported field.");
        }
        public static string GetString(Dictionary<string, object> data, string key, string defaultValue = null)
        {
            object value;
            // Accepts only strings of at most 4096 characters that are not empty or whitespace.
            if (data != null && data.TryGetValue(key, out value) && value is string && ((string)value).Length <= 4096 && !string.IsNullOrWhiteSpace((string)value)) return (string)value;
            // The default is returned only when the key is absent; a present but invalid value
            // still throws, and without a default an absent key throws too.
            if (defaultValue != null && (data == null || !data.ContainsKey(key))) return defaultValue;
            throw new ExcelClosedXmlException("A nonempty string is required: " + key + ".");
        }
        public static string GetMember(Dictionary<string, object> data, string key)
        {
            string value = GetString(data, key); ValidateMember(value); return value;
        }
        public static void ValidateMember(string member)
        {
            // Member and argument names must start with a letter or underscore and have at most
            // 128 characters in total, all ASCII letters, digits or underscores.
            if (!Regex.IsMatch(member, @"\A[A-Za-z_][A-Za-z0-9_]{0,127}\z")) throw new ExcelClosedXmlException("Invalid ClosedXML member or argument name.");
        }
        public static object[] GetArray(Dictionary<string, object> data, string key, bool required = true)
        {
            object value;
            // An absent key and a null value are handled the same way: an empty array when not
            // required, otherwise the exception.
            if (!data.TryGetValue(key, out value) || value == null) { if (!required) return new object[0]; throw new ExcelClosedXmlException("An array is required: " + key + "."); }
            return (value as object[]) ?? throw new ExcelClosedXmlException("An array is required: " + key + ".");
        }
        public static bool GetBoolean(Dictionary<string, object> data, string key, bool defaultValue = false)
        {
            // Only an absent key yields the default; a present non-boolean value, including null,
            // throws.
            object value; if (!data.TryGetValue(key, out value)) return defaultValue;
            if (value is bool) return (bool)value;
            throw new ExcelClosedXmlException("A boolean is required: " + key + ".");
        }
        public static int GetInteger(Dictionary<string, object> data, string key, int min, int max, int? fallback = null)
        {
            // With no fallback an absent key leaves value null, which fails IsNumber and reaches
            // the exception.
            object value; if (!data.TryGetValue(key, out value) && fallback != null) return (int)fallback;
            if (IsNumber(value))
            {
                double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                // Rejects fractions and out-of-range values; for example 12.0 returns 12, while
                // 12.5 or 100001 for offset throws.
                if (number >= min && number <= max && Math.Truncate(number) == number) return (int)number;
            }
            throw new ExcelClosedXmlException("An integer within the allowed range is required: " + key + ".");
        }
        public static bool IsNumber(object value)
        {
            return value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong || value is double || value is float || value is decimal;
        }
        /// <summary>
        /// Starts a recursive walk that counts every value and dictionary key against MaxItems,
        /// limits nesting to depth 24, and sums string lengths against MaxCharacters.
        /// </summary>
        public static void ValidateSize(object value)
        {
            int items = 0, characters = 0; ValidateValue(value, 0, ref items, ref characters);
        }
        private static void ValidateValue(object value, int depth, ref int items, ref int characters)
        {
            // Every dictionary key and value counts as its own item, so a dictionary with one pair
            // uses three items: the dictionary, the key and the value.
            if (++items > MaxItems || depth > 24) throw new ExcelClosedXmlException("ClosedXML data is too large or too deeply nested.");
            var text = value as string;
            // Comparing against the remaining budget instead of adding first keeps the running
            // total from overflowing; keys count toward the character total as well.
            if (text != null) { if (text.Length > MaxCharacters - characters) throw new ExcelClosedXmlException("ClosedXML text exceeds the size limit."); characters += text.Length; return; }
            var table = value as Dictionary<string, object>;
            if (table != null) { foreach (var pair in table) { ValidateValue(pair.Key, depth + 1, ref items, ref characters); ValidateValue(pair.Value, depth + 1, ref items, ref characters); } return; }
            var array = value as object[];
            if (array != null) { foreach (var item in array) ValidateValue(item, depth + 1, ref items, ref characters); return; }
            // Anything left must be null, a boolean or a finite number; a NaN or infinite double,
            // or any other object type, is rejected.
            if (value != null && !(value is bool) && (!IsNumber(value) || double.IsNaN(Convert.ToDouble(value)) || double.IsInfinity(Convert.ToDouble(value)))) throw new ExcelClosedXmlException("ClosedXML input must contain finite JSON values.");
        }
    }
}
