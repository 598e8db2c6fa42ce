/*
 * Parses and validates JSON-derived requests for Office automation into typed objects:
 * OfficeComRequest for status, connect, disconnect, release and batch operations, OfficeComAction
 * for member access on an object, and OfficeComObjectPath with its OfficeComPathStep list
 * describing how to reach that object. TryCreate bounds total size and nesting first, then each
 * Parse normalizes its dictionary with NormalizeOperation, checks the fields allowed for its
 * operation and builds the object. A single member-access operation is wrapped as a request
 * holding one action. Every failure is an OfficeComException that TryCreate turns into a message,
 * and IsConfirmationRequired on each level reports whether an operation leaves the read-only set
 * or involves method calls.
 */
namespace ralroto.Models.Office
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text.RegularExpressions;
    using ralroto.Services.Office;

    internal static class OfficeComJson
    {
        internal const int MaxItems = 100000;
        internal const int MaxCharacters = 2097152;
        internal const int MaxDepth = 24;
        /// <summary>
        /// The same member-name rule as in the spreadsheet models: a letter or underscore first,
        /// then up to 127 ASCII letters, digits or underscores.
        /// </summary>
        private static readonly Regex MemberPattern = new Regex(@"\A[A-Za-z_][A-Za-z0-9_]{0,127}\z", RegexOptions.CultureInvariant);

        /// <summary>
        /// Rejects keys outside the union of all known fields, then returns a copy without
        /// null-valued entries, keeping a null value only for set_property so an explicit null
        /// write survives.
        /// </summary>
        public static Dictionary<string, object> NormalizeOperation(Dictionary<string, object> data)
        {
            ValidateFields(data, "operation", "mode", "visible", "handle", "actions", "object_path", "member", "arguments", "value", "offset", "limit");
            // The operation name is required and checked here, before nulls are removed, so a
            // missing or null operation fails at once.
            bool setProperty = GetString(data, "operation", true) == "set_property";
            var normalized = new Dictionary<string, object>();
            foreach (var pair in data)
            {
                if (pair.Value != null || (pair.Key == "value" && setProperty)) normalized[pair.Key] = pair.Value;
            }
            return normalized;
        }

        public static Dictionary<string, object> GetObject(object value)
        {
            var data = value as Dictionary<string, object>;
            if (data == null) throw new OfficeComException("A JSON object is required.");
            return data;
        }

        public static void ValidateFields(Dictionary<string, object> data, params string[] fields)
        {
            // A null dictionary is rejected, and each key must appear in fields.
            if (data == null) throw new OfficeComException("Office COM arguments are required.");
            foreach (string key in data.Keys)
                if (System.Array.IndexOf(fields, key) < 0) throw new OfficeComException("The Office COM request contains an unsupported field.");
        }

        public static string GetString(Dictionary<string, object> data, string key, bool required)
        {
            object value;
            // A missing key and a null value mean the same here: an empty string when not
            // required, otherwise the exception; present values must be non-blank strings of at
            // most 256 characters.
            if (data == null || !data.TryGetValue(key, out value) || value == null)
            {
                if (!required) return "";
                throw new OfficeComException("Required string field is missing: " + key + ".");
            }
            var text = value as string;
            if (text == null || text.Length > 256 || string.IsNullOrWhiteSpace(text))
                throw new OfficeComException("Invalid string field: " + key + ".");
            return text;
        }

        public static string GetMember(Dictionary<string, object> data, string key)
        {
            string member = GetString(data, key, true);
            if (!MemberPattern.IsMatch(member)) throw new OfficeComException("Invalid COM member or argument name.");
            return member;
        }

        public static object[] GetArray(Dictionary<string, object> data, string key, bool required)
        {
            object value;
            // A missing or null array yields an empty array when optional, so later loops need no
            // null check.
            if (!data.TryGetValue(key, out value) || value == null)
            {
                if (!required) return new object[0];
                throw new OfficeComException("Required array field is missing: " + key + ".");
            }
            var array = value as object[];
            if (array == null) throw new OfficeComException("An array is required: " + key + ".");
            return array;
        }

        public static int GetInteger(Dictionary<string, object> data, string key, int min, int max)
        {
            object value;
            // A missing key or a non-numeric value fails before any conversion.
            if (!data.TryGetValue(key, out value) || !IsNumber(value)) throw new OfficeComException("An integer is required: " + key + ".");
            double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            // The double range check and finiteness check run before the decimal conversion, which
            // keeps NaN and values far outside the range from ever reaching Convert.ToDecimal.
            if (number < min || number > max || !IsFinite(value)) throw new OfficeComException("Integer field is outside the allowed range: " + key + ".");
            decimal decimalNumber = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            // The decimal comparison rejects fractional input, so 20.0 gives 20 while 20.5 throws.
            if (decimalNumber < min || decimalNumber > max || decimal.Truncate(decimalNumber) != decimalNumber) throw new OfficeComException("Integer field is outside the allowed range: " + key + ".");
            return (int)decimalNumber;
        }

        public static bool IsNumber(object value)
        {
            return value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong || value is float || value is double || value is decimal;
        }

        /// <summary>
        /// Recursively counts every value and dictionary key against MaxItems, limits nesting to
        /// MaxDepth, and sums string lengths, keys included, against MaxCharacters.
        /// </summary>
        public static void ValidateSize(object value)
        {
            int items = 0; int characters = 0;
            ValidateValue(value, 0, ref items, ref characters);
        }

        private static void ValidateValue(object value, int depth, ref int items, ref int characters)
        {
            if (++items > MaxItems || depth > MaxDepth) throw new OfficeComException("Office COM input is too large or too deeply nested.");
            var text = value as string;
            if (text != null)
            {
                // Comparing the length with the remaining budget keeps the running total from
                // overflowing.
                if (text.Length > MaxCharacters - characters) throw new OfficeComException("Office COM input text exceeds the size limit.");
                characters += text.Length;
                return;
            }
            var table = value as Dictionary<string, object>;
            if (table != null)
            {
                foreach (var pair in table) { ValidateValue(pair.Key, depth + 1, ref items, ref characters); ValidateValue(pair.Value, depth + 1, ref items, ref characters); }
                return;
            }
            var array = value as object[];
            if (array != null) { foreach (var item in array) ValidateValue(item, depth + 1, ref items, ref characters); return; }
            // Any other object type, or a NaN or infinite number, falls through to the exception.
            if (value == null || value is bool || (IsNumber(value) && IsFinite(value))) return;
            throw new OfficeComException("Office COM input must contain finite JSON values.");
        }

        private static bool IsFinite(object value)
        {
            double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            return !double.IsNaN(number) && !double.IsInfinity(number);
        }
    }

    /// <summary>
    /// Top-level request; Mode and Visible are set only for connect, Handle only for release, and
    /// Actions holds the batch entries or the single wrapped action.
    /// </summary>
    internal sealed class OfficeComRequest
    {
        public string Operation { get; private set; }
        public string Mode { get; private set; }
        public bool Visible { get; private set; }
        public string Handle { get; private set; }
        public IList<OfficeComAction> Actions { get; private set; }

        /// <summary>
        /// On success error is empty; on failure request stays null and error carries the exception
        /// message.
        /// </summary>
        public static bool TryCreate(Dictionary<string, object> data, out OfficeComRequest request, out string error)
        {
            request = null;
            try { OfficeComJson.ValidateSize(data); request = Parse(data); error = ""; return true; }
            catch (OfficeComException error_) { error = error_.Message; return false; }
        }

        private static OfficeComRequest Parse(Dictionary<string, object> data)
        {
            data = OfficeComJson.NormalizeOperation(data);
            string operation = OfficeComJson.GetString(data, "operation", true);
            // A member-access operation sent directly becomes a request whose Operation is that
            // action's name and whose Actions has exactly one entry; the action's own Parse
            // normalizes and validates the dictionary again.
            if (OfficeComAction.IsSupported(operation)) return new OfficeComRequest { Operation = operation, Actions = new[] { OfficeComAction.Parse(data) } };
            // GetFields throws for any remaining unknown name, so this line also rejects
            // unsupported operations.
            OfficeComJson.ValidateFields(data, GetFields(operation));
            var request = new OfficeComRequest { Operation = operation, Actions = new List<OfficeComAction>() };
            if (operation == "connect") request.ParseConnection(data);
            if (operation == "release") request.Handle = OfficeComJson.GetString(data, "handle", true);
            if (operation == "batch") request.ParseActions(data);
            return request;
        }
        private static string[] GetFields(string operation)
        {
            switch (operation)
            {
                case "status": case "disconnect": return new[] { "operation" };
                case "connect": return new[] { "operation", "mode", "visible" };
                case "release": return new[] { "operation", "handle" };
                case "batch": return new[] { "operation", "actions" };
                default: throw new OfficeComException("Unsupported Office COM operation.");
            }
        }
        private void ParseConnection(Dictionary<string, object> data)
        {
            Mode = OfficeComJson.GetString(data, "mode", true);
            if (Mode != "active" && Mode != "new") throw new OfficeComException("Office connection mode must be 'active' or 'new'.");
            // Visible defaults to true, and only mode "new" may override it; for example
            // {"mode":"active","visible":false} is rejected even though the value is a boolean.
            Visible = true;
            object value;
            if (!data.TryGetValue("visible", out value)) return;
            if (!(value is bool) || Mode != "new") throw new OfficeComException("visible must be a boolean and is only valid for mode 'new'.");
            Visible = (bool)value;
        }
        private void ParseActions(Dictionary<string, object> data)
        {
            var actions = OfficeComJson.GetArray(data, "actions", true);
            // Batch entries are parsed only as actions, so a batch cannot contain connect, release
            // or another batch.
            if (actions.Length == 0 || actions.Length > 100) throw new OfficeComException("A batch must contain between 1 and 100 actions.");
            foreach (var value in actions) Actions.Add(OfficeComAction.Parse(OfficeComJson.GetObject(value)));
        }
        /// <summary>
        /// connect always needs confirmation; status, disconnect and release have no actions and
        /// need none; otherwise it is enough that any action needs it.
        /// </summary>
        public bool IsConfirmationRequired()
        {
            if (Operation == "connect") return true;
            foreach (var action in Actions) if (action.IsConfirmationRequired()) return true;
            return false;
        }
    }

    internal sealed class OfficeComAction
    {
        public string Operation { get; private set; }
        public OfficeComObjectPath ObjectPath { get; private set; }
        public string Member { get; private set; }
        public object Arguments { get; private set; }
        public object Value { get; private set; }
        public int Offset { get; private set; }
        public int Limit { get; private set; }

        public static bool IsSupported(string operation) { return operation == "get_property" || operation == "set_property" || operation == "invoke" || operation == "inspect" || operation == "get_constant"; }

        /// <summary>
        /// Member is required for every action except inspect, where a missing member becomes an
        /// empty string; object_path is required for all of them because OfficeComObjectPath.Parse
        /// rejects a missing value.
        /// </summary>
        public static OfficeComAction Parse(Dictionary<string, object> data)
        {
            data = OfficeComJson.NormalizeOperation(data);
            string operation = OfficeComJson.GetString(data, "operation", true);
            if (!IsSupported(operation)) throw new OfficeComException("Unsupported Office COM action.");
            OfficeComJson.ValidateFields(data, GetFields(operation));
            // TryGetValue leaves the local null when the key is absent, so absent and
            // explicit-null entries reach the action in the same form, except that Validate checks
            // set_property's value key separately.
            object value; data.TryGetValue("object_path", out value);
            object arguments; data.TryGetValue("arguments", out arguments);
            object propertyValue; data.TryGetValue("value", out propertyValue);
            var action = new OfficeComAction { Operation = operation, ObjectPath = OfficeComObjectPath.Parse(value) };
            action.Member = operation == "inspect" && !data.ContainsKey("member") ? "" : OfficeComJson.GetMember(data, "member");
            action.Arguments = arguments;
            action.Value = propertyValue;
            action.Validate(data);
            return action;
        }
        private void Validate(Dictionary<string, object> data)
        {
            // Defaults for inspect are offset 0 and limit 20; limit may go up to 100.
            if (Operation == "inspect")
            {
                Offset = data.ContainsKey("offset") ? OfficeComJson.GetInteger(data, "offset", 0, 100000) : 0;
                Limit = data.ContainsKey("limit") ? OfficeComJson.GetInteger(data, "limit", 1, 100) : 20;
            }
            // The converter is run only to validate arguments and the value, and its results are
            // discarded; the flag passed tells it whether the operation is invoke.
            var converter = new OfficeComValueConverter(null);
            converter.ConvertArguments(Arguments, Operation == "invoke");
            if (Operation != "set_property") return;
            // NormalizeOperation keeps a null value for set_property, so this check separates an
            // explicit null from a missing key.
            if (!data.ContainsKey("value")) throw new OfficeComException("set_property requires value, including explicit null.");
            // Named arguments are refused for property writes; only a positional array or no
            // arguments may be used.
            if (Arguments is Dictionary<string, object>) throw new OfficeComException("Indexed property writes require positional arguments.");
            converter.ConvertValue(Value);
        }
        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, set_property and invoke always need
        /// confirmation, while get_property, inspect and get_constant need it only when the path or
        /// the arguments contain method calls.
        /// </summary>
        public bool IsConfirmationRequired() { return Operation != "get_property" && Operation != "inspect" && Operation != "get_constant" || ObjectPath.HasMethodSteps() || OfficeComValueConverter.HasMethodPaths(Arguments); }
        /// <summary>
        /// Field lists per action: inspect takes paging keys instead of arguments, get_constant
        /// takes no arguments, set_property adds value, and invoke and get_property share the last
        /// list.
        /// </summary>
        private static string[] GetFields(string operation)
        {
            if (operation == "inspect") return new[] { "operation", "object_path", "member", "offset", "limit" };
            if (operation == "get_constant") return new[] { "operation", "object_path", "member" };
            if (operation == "set_property") return new[] { "operation", "object_path", "member", "arguments", "value" };
            return new[] { "operation", "object_path", "member", "arguments" };
        }
    }

    internal sealed class OfficeComObjectPath
    {
        public string Root { get; private set; }
        public string Handle { get; private set; }
        public int ResultIndex { get; private set; }
        public IList<OfficeComPathStep> Steps { get; private set; }

        public static OfficeComObjectPath Parse(object value)
        {
            var data = OfficeComJson.GetObject(value);
            string root = OfficeComJson.GetString(data, "root", true);
            if (root != "application" && root != "handle" && root != "result") throw new OfficeComException("COM path root must be 'application', 'handle' or 'result'.");
            // The permitted keys follow the root: handle paths carry a handle, result paths an
            // index, and application paths only steps.
            OfficeComJson.ValidateFields(data, root == "handle" ? new[] { "root", "handle", "steps" } : root == "result" ? new[] { "root", "index", "steps" } : new[] { "root", "steps" });
            var path = new OfficeComObjectPath { Root = root, Steps = new List<OfficeComPathStep>() };
            if (root == "handle") path.Handle = OfficeComJson.GetString(data, "handle", true);
            // A result path picks an earlier result by its index, from 0 to 99.
            if (root == "result") path.ResultIndex = OfficeComJson.GetInteger(data, "index", 0, 99);
            // Steps are optional; a missing or null steps value gives an empty list.
            var steps = OfficeComJson.GetArray(data, "steps", false);
            if (steps.Length > 32) throw new OfficeComException("COM paths are limited to 32 steps.");
            foreach (var step in steps) path.Steps.Add(OfficeComPathStep.Parse(step));
            return path;
        }
        /// <summary>
        /// True when any step is a method call or when any step's arguments contain a method path
        /// as the converter reports it.
        /// </summary>
        public bool HasMethodSteps() { return Steps.Any(step => step.Type == "method" || OfficeComValueConverter.HasMethodPaths(step.Arguments)); }
    }

    internal sealed class OfficeComPathStep
    {
        public string Type { get; private set; }
        public string Name { get; private set; }
        public object Arguments { get; private set; }

        /// <summary>
        /// Parses one step and checks its arguments through the converter; index steps may not
        /// carry a name and are given the member name Item.
        /// </summary>
        public static OfficeComPathStep Parse(object value)
        {
            var data = OfficeComJson.GetObject(value);
            string type = OfficeComJson.GetString(data, "type", true);
            if (type != "property" && type != "method" && type != "index") throw new OfficeComException("COM path step type is not supported.");
            OfficeComJson.ValidateFields(data, type == "index" ? new[] { "type", "arguments" } : new[] { "type", "name", "arguments" });
            object arguments; data.TryGetValue("arguments", out arguments);
            var converter = new OfficeComValueConverter(null); var converted = converter.ConvertArguments(arguments, false);
            // An index step with no converted argument values is rejected, so every index step
            // names at least one item.
            if (type == "index" && converted.Values.Length == 0) throw new OfficeComException("An index step requires Office indices or item names.");
            return new OfficeComPathStep { Type = type, Name = type == "index" ? "Item" : OfficeComJson.GetMember(data, "name"), Arguments = arguments };
        }
    }
}
