/*
 * Checks and builds one path step of type "property", "method" or "index". The member name comes
 * from "name", or from a field named after the type ("property" or "method"). Arguments must be
 * absent or an array, and an index step must contain an "index" key.
 */
using System;
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.LibreOffice
{
    internal sealed class LibreOfficeUnoPathStep
    {
        public string Type { get; private set; }

        public string Name { get; private set; }

        public object[] Arguments { get; private set; }

        public int Index { get; private set; }

        public static bool TryCreate(Dictionary<string, object> data, out LibreOfficeUnoPathStep step, out string error)
        {
            string type = JsonObjectReader.GetString(data, "type").Trim();
            // The name check runs before IsValid, so a name conflict is reported ahead of the
            // general invalid-step error.
            if (!TryGetName(data, type, out string name, out error)) { step = null; return false; }
            object rawArguments = null;
            if (data != null) data.TryGetValue("arguments", out rawArguments);
            if (!IsValid(data, type, name, rawArguments, out error)) { step = null; return false; }
            step = new LibreOfficeUnoPathStep
            {
                Type = type,
                Name = name,
                Arguments = rawArguments as object[] ?? new object[0],
                Index = JsonObjectReader.GetInt(data, "index")
            };
            return true;
        }

        /// <summary>
        /// Both spellings are accepted. For example, {type:"method", method:"getText"} gives the
        /// name "getText". If both are present they must match exactly, so name "a" with property
        /// "b" is a conflict.
        /// </summary>
        private static bool TryGetName(Dictionary<string, object> data, string type, out string name, out string error)
        {
            name = JsonObjectReader.GetString(data, "name").Trim();
            string namedField = type == "property" ? "property" : type == "method" ? "method" : "";
            string namedValue = JsonObjectReader.GetString(data, namedField).Trim();
            if (name.Length > 0 && namedValue.Length > 0 && !string.Equals(name, namedValue, StringComparison.Ordinal))
            {
                error = "LibreOffice UNO object_path step has conflicting member names.";
                return false;
            }
            if (name.Length == 0) name = namedValue;
            error = "";
            return true;
        }

        private static bool IsValid(Dictionary<string, object> data, string type, string name, object arguments, out string error)
        {
            bool supportedType = type == "property" || type == "method" || type == "index";
            // Only index steps may have no name.
            bool validName = type == "index" || name.Length > 0;
            bool validArguments = arguments == null || arguments is object[];
            // The key must be present, but its value is not checked here.
            bool validIndex = type != "index" || (data != null && data.ContainsKey("index"));
            if (supportedType && validName && validArguments && validIndex) { error = ""; return true; }
            error = "LibreOffice UNO object_path contains an invalid step.";
            return false;
        }
    }
}
