/*
 * Checks and builds a command that an assistant asks to run against LibreOffice Writer or Calc.
 * TryCreate runs these checks in order: application, operation, object path, then building the
 * request and checking the fields the chosen operation needs. The first failure stops the checks
 * and returns its message. Dispatch needs a ".uno:" command and may leave out the object path.
 * Invoke, get_property and set_property need an object path, and each has its own field rules.
 */
using System;
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.LibreOffice
{
    internal sealed class LibreOfficeUnoRequest
    {
        public LibreOfficeApplicationKind Application { get; private set; }

        public LibreOfficeUnoOperation Operation { get; private set; }

        public LibreOfficeUnoObjectPath ObjectPath { get; private set; }

        public string Command { get; private set; }

        public string Method { get; private set; }

        public string Property { get; private set; }

        public object Arguments { get; private set; }

        public object Value { get; private set; }

        /// <summary>
        /// The out request is assigned before Validate runs. On a validation failure it still holds
        /// the built object, so the return value, not a null request, is what signals failure.
        /// </summary>
        public static bool TryCreate(Dictionary<string, object> data, out LibreOfficeUnoRequest request, out string error)
        {
            request = null;
            if (!TryGetApplication(data, out LibreOfficeApplicationKind application, out error)) return false;
            if (!TryGetOperation(data, out LibreOfficeUnoOperation operation, out error)) return false;
            if (!TryGetPath(data, operation, out LibreOfficeUnoObjectPath path, out error)) return false;
            request = Create(data, application, operation, path);
            return request.Validate(data, out error);
        }

        /// <summary>
        /// It calls TryGetValue on data directly, so data must be non-null here. Arguments and
        /// value are kept as raw objects, and an absent key leaves them null.
        /// </summary>
        private static LibreOfficeUnoRequest Create(Dictionary<string, object> data, LibreOfficeApplicationKind application, LibreOfficeUnoOperation operation, LibreOfficeUnoObjectPath path)
        {
            data.TryGetValue("arguments", out object arguments);
            data.TryGetValue("value", out object value);
            return new LibreOfficeUnoRequest
            {
                Application = application,
                Operation = operation,
                ObjectPath = path,
                Command = JsonObjectReader.GetString(data, "command").Trim(),
                Method = JsonObjectReader.GetString(data, "method").Trim(),
                Property = JsonObjectReader.GetString(data, "property").Trim(),
                Arguments = arguments,
                Value = value
            };
        }

        /// <summary>
        /// The match is exact and case-sensitive after trimming, so "Writer" fails. On failure,
        /// Writer is only a placeholder value for the out parameter.
        /// </summary>
        private static bool TryGetApplication(Dictionary<string, object> data, out LibreOfficeApplicationKind application, out string error)
        {
            string text = JsonObjectReader.GetString(data, "application").Trim();
            if (text == "writer") { application = LibreOfficeApplicationKind.Writer; error = ""; return true; }
            if (text == "calc") { application = LibreOfficeApplicationKind.Calc; error = ""; return true; }
            application = LibreOfficeApplicationKind.Writer;
            error = "LibreOffice application must be 'writer' or 'calc'.";
            return false;
        }

        private static bool TryGetOperation(Dictionary<string, object> data, out LibreOfficeUnoOperation operation, out string error)
        {
            string value = JsonObjectReader.GetString(data, "operation").Trim();
            if (OperationMap().TryGetValue(value, out operation)) { error = ""; return true; }
            error = "LibreOffice UNO operation is not supported.";
            return false;
        }

        /// <summary>
        /// The lookup is ordinal, so "Invoke" or "GET_PROPERTY" are not recognised. A new map is
        /// built on every call.
        /// </summary>
        private static Dictionary<string, LibreOfficeUnoOperation> OperationMap()
        {
            return new Dictionary<string, LibreOfficeUnoOperation>(StringComparer.Ordinal)
            {
                { "dispatch", LibreOfficeUnoOperation.Dispatch },
                { "invoke", LibreOfficeUnoOperation.Invoke },
                { "get_property", LibreOfficeUnoOperation.GetProperty },
                { "set_property", LibreOfficeUnoOperation.SetProperty }
            };
        }

        /// <summary>
        /// Only dispatch may have no path. If a dispatch does include an object_path, it is still
        /// parsed and must be valid.
        /// </summary>
        private static bool TryGetPath(Dictionary<string, object> data, LibreOfficeUnoOperation operation, out LibreOfficeUnoObjectPath path, out string error)
        {
            if (!data.TryGetValue("object_path", out object rawPath) || rawPath == null)
            {
                path = null;
                error = operation == LibreOfficeUnoOperation.Dispatch ? "" : "LibreOffice UNO object_path is required.";
                return operation == LibreOfficeUnoOperation.Dispatch;
            }
            return LibreOfficeUnoObjectPath.TryCreate(rawPath, out path, out error);
        }

        private bool Validate(Dictionary<string, object> data, out string error)
        {
            if (Operation == LibreOfficeUnoOperation.Dispatch)
            {
                return ValidateDispatch(out error);
            }
            if (Operation == LibreOfficeUnoOperation.Invoke)
            {
                return ValidateInvocation(out error);
            }
            // Only get_property and set_property reach this point. Both need a property name.
            if (Property.Length == 0) { error = "LibreOffice UNO property is required."; return false; }
            // It checks that the key is present, not that it has a value. For example, {"value":
            // null} passes, while leaving out the key fails.
            if (Operation == LibreOfficeUnoOperation.SetProperty && !data.ContainsKey("value")) { error = "LibreOffice UNO value is required for set_property."; return false; }
            error = "";
            return true;
        }

        /// <summary>
        /// The check is case-sensitive and allows at most 256 characters. For example, ".uno:Bold"
        /// passes, while "uno:Bold" and ".UNO:Bold" fail.
        /// </summary>
        private bool ValidateDispatch(out string error)
        {
            if (!Command.StartsWith(".uno:", StringComparison.Ordinal) || Command.Length > 256)
            {
                error = "LibreOffice dispatch command must be a valid '.uno:' command.";
                return false;
            }
            error = "";
            return true;
        }

        /// <summary>
        /// The method name is required. Arguments may be absent, but if they are given they must be
        /// a JSON array.
        /// </summary>
        private bool ValidateInvocation(out string error)
        {
            if (Method.Length == 0) { error = "LibreOffice UNO method is required for invoke."; return false; }
            if (Arguments != null && !(Arguments is object[])) { error = "LibreOffice UNO method arguments must be an array."; return false; }
            error = "";
            return true;
        }
    }
}
