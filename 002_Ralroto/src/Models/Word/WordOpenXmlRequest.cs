/*
 * Parses and checks a dictionary request for Word Open XML document operations before anything
 * acts on it. TryCreate is the entry point: it runs a size check, then Parse looks up the
 * operation in the static Fields table, drops null-valued entries and hands over to Validate.
 * Validate enforces required fields, value types and length or range limits. A batch recurses
 * through Parse for each nested action, with batching disabled one level down. Checks throw
 * OfficeComException, which TryCreate turns into an error string, and WordOpenXmlJson supplies the
 * text, boolean and integer readers the checks use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.Office;
using ralroto.Services.Office;

namespace ralroto.Models.Word
{
    internal sealed class WordOpenXmlRequest
    {
        /// <summary>
        /// Maps each operation name to every key it may carry. It is built once, when the class is
        /// first used, and shared by all requests.
        /// </summary>
        private static readonly Dictionary<string, string[]> Fields = CreateFields();

        public Dictionary<string, object> Data { get; private set; }

        /// <summary>
        /// The cast relies on Parse having read operation with GetString, as required, before the
        /// request is built.
        /// </summary>
        public string Operation { get { return (string)Data["operation"]; } }

        public IList<WordOpenXmlRequest> Actions { get; private set; }

        /// <summary>
        /// Returns false with a message only for OfficeComException; any other exception still
        /// escapes. Messages that mention Office COM are reworded to mention Word Open XML.
        /// </summary>
        public static bool TryCreate(Dictionary<string, object> data,
            out WordOpenXmlRequest request,
            out string error)
        {
            // Set first so the out value is null whenever false is returned.
            request = null;
            try
            {
                OfficeComJson.ValidateSize(data);
                request = Parse(data, true);
                error = "";
                return true;
            }
            catch (OfficeComException ex)
            {
                error = ex.Message.Replace("Office COM", "Word Open XML");
                return false;
            }
        }

        private static WordOpenXmlRequest Parse(Dictionary<string, object> data, bool allowBatch)
        {
            string operation = OfficeComJson.GetString(data, "operation", true);
            string[] requiredFields;
            // An unknown operation and a batch inside a batch (allowBatch false) both give the
            // same unsupported-operation error.
            if (!Fields.TryGetValue(operation, out requiredFields)
                || (!allowBatch && operation == "batch"))
            {
                throw new OfficeComException("Unsupported Word Open XML operation.");
            }
            // The first check sees every key, null-valued or not, against the union of all
            // operations' keys. Nulls are then dropped, so the second check, against this
            // operation's own list, sees only non-null entries.
            OfficeComJson.ValidateFields(
                data, Fields.Values.SelectMany(value => value).Distinct().ToArray());
            data = data.Where(pair => pair.Value != null)
                .ToDictionary(pair => pair.Key, pair => pair.Value);
            OfficeComJson.ValidateFields(data, requiredFields);
            // Data now refers to the filtered copy, not the caller's dictionary.
            WordOpenXmlRequest request = new WordOpenXmlRequest
            {
                Data = data,
                Actions = new List<WordOpenXmlRequest>()
            };
            // Runs after Data and Actions are assigned, because Operation and every check read
            // Data and a batch fills Actions.
            request.Validate();
            return request;
        }

        private void Validate()
        {
            if (Operation == "batch")
            {
                object[] actions = OfficeComJson.GetArray(Data, "actions", true);
                // A batch holds 1 to 100 actions. Each is parsed in order, and the first invalid
                // one throws, so the whole batch is rejected.
                if (actions.Length == 0 || actions.Length > 100)
                {
                    throw new OfficeComException("A batch requires between 1 and 100 actions.");
                }
                foreach (object value in actions)
                {
                    Actions.Add(Parse(OfficeComJson.GetObject(value), false));
                }
            }
            // Presence check for the keys GetRequiredFields names; for query that is handle, part
            // and xpath.
            foreach (string key in GetRequiredFields())
            {
                if (!Data.ContainsKey(key)) throw new OfficeComException(
                    "Required field is missing: " + key + ".");
            }
            // Values are read only to force the type check: GetBoolean throws when a present value
            // is not a bool, and its result is discarded.
            foreach (string key in new[] { "overwrite", "discard_changes", "validate",
                                           "match_case", "external", "all" })
            {
                if (Data.ContainsKey(key)) WordOpenXmlJson.GetBoolean(Data, key);
            }
            // Identifiers and paths are capped at 16 * 1024 = 16,384 characters, counted as string
            // Length, not bytes.
            foreach (string key in new[] { "path", "source_path", "handle", "part",
                                           "parent_part", "part_type", "relationship_id",
                                           "relationship_type", "target_part", "target_uri",
                                           "content_type", "xpath", "attribute", "position",
                                           "format", "version" })
            {
                if (Data.ContainsKey(key)) WordOpenXmlJson.GetText(Data, key, true, 16 * 1024);
            }
            // Content fields may reach 2 * 1024 * 1024 = 2,097,152 characters. An empty string
            // passes, since only non-strings and over-long text fail.
            foreach (string key in new[] { "xml", "text", "find", "replace", "base64" })
            {
                if (Data.ContainsKey(key)) WordOpenXmlJson.GetText(Data, key,
                    true, 2 * 1024 * 1024);
            }
            // These reads only validate. namespaces must be an object, and the integer reads pass
            // bounds of 0 and 100000 for offset and expected_count, 1 and 1000 for limit, and 0
            // and int.MaxValue for expected_revision.
            if (Data.ContainsKey("namespaces")) OfficeComJson.GetObject(Data["namespaces"]);
            if (Data.ContainsKey("offset")) OfficeComJson.GetInteger(Data, "offset", 0, 100000);
            if (Data.ContainsKey("limit")) OfficeComJson.GetInteger(Data, "limit", 1, 1000);
            if (Data.ContainsKey("expected_count")) OfficeComJson.GetInteger(
                Data, "expected_count", 0, 100000);
            if (Data.ContainsKey("expected_revision")) OfficeComJson.GetInteger(
                Data, "expected_revision", 0, int.MaxValue);
        }

        /// <summary>
        /// status, create and batch need nothing beyond operation, and open needs only path. Every
        /// other operation needs handle plus its own fields, so save, close, list_parts and the
        /// other default-branch operations need handle alone. replace_text, for example, gives
        /// handle, part, find, replace and expected_count.
        /// </summary>
        private string[] GetRequiredFields()
        {
            if (Operation == "status" || Operation == "create"
                || Operation == "batch") return new string[0];
            if (Operation == "open") return new[] { "path" };
            string[] operationFields;
            switch (Operation)
            {
                case "query":
                case "delete_element":
                    operationFields = new[] { "part", "xpath" }; break;
                case "insert_xml":
                case "replace_xml":
                    operationFields = new[] { "part", "xpath", "xml" }; break;
                case "set_text":
                    operationFields = new[] { "part", "xpath", "text" }; break;
                case "set_attribute":
                    operationFields = new[] { "part", "xpath", "attribute", "text" }; break;
                case "remove_attribute":
                    operationFields = new[] { "part", "xpath", "attribute" }; break;
                case "write_part":
                case "read_part":
                    operationFields = new[] { "part" }; break;
                case "add_part":
                    operationFields = new[] { "parent_part", "part_type" }; break;
                case "delete_part":
                case "delete_relationship":
                    operationFields = new[] { "parent_part", "relationship_id" }; break;
                case "add_relationship":
                    operationFields = new[] { "parent_part" }; break;
                case "replace_text":
                    operationFields = new[] { "part", "find", "replace", "expected_count" };
                    break;
                default:
                    operationFields = new string[0]; break;
            }
            return new[] { "handle" }.Concat(operationFields).ToArray();
        }

        private static Dictionary<string, string[]> CreateFields()
        {
            Dictionary<string, string[]> fields = new Dictionary<string, string[]>
            {
                { "status", new[] { "operation" } },
                { "create", new[] { "operation", "format" } },
                { "open", new[] { "operation", "path" } },
                { "save", new[] { "operation", "handle", "path", "overwrite", "validate", "version" } },
                { "close", new[] { "operation", "handle", "discard_changes" } },
                { "batch", new[] { "operation", "actions" } },
                { "list_parts", new[] { "operation", "handle", "offset", "limit" } },
                { "read_part", new[] { "operation", "handle", "part", "format" } },
                { "write_part", new[] { "operation", "handle", "part", "xml", "base64", "source_path" } },
                { "add_part", new[] { "operation", "handle", "parent_part", "part_type",
                                      "content_type", "relationship_id", "xml", "base64", "source_path" } },
                { "delete_part", new[] { "operation", "handle", "parent_part", "relationship_id" } },
                { "list_relationships", new[] { "operation", "handle", "parent_part", "offset", "limit" } },
                { "add_relationship", new[] { "operation", "handle", "parent_part",
                                              "target_part", "target_uri", "relationship_type",
                                              "relationship_id", "external" } },
                { "delete_relationship", new[] { "operation", "handle", "parent_part", "relationship_id" } },
                { "query", new[] { "operation", "handle", "part", "xpath", "namespaces", "offset", "limit" } },
                { "insert_xml", new[] { "operation", "handle", "part", "xpath", "namespaces",
                                        "xml", "position", "expected_count", "all" } },
                { "replace_xml", new[] { "operation", "handle", "part", "xpath", "namespaces",
                                         "xml", "expected_count", "all" } },
                { "delete_element", new[] { "operation", "handle", "part", "xpath", "namespaces",
                                            "expected_count", "all" } },
                { "set_text", new[] { "operation", "handle", "part", "xpath", "namespaces",
                                      "text", "expected_count", "all" } },
                { "set_attribute", new[] { "operation", "handle", "part", "xpath", "namespaces",
                                           "attribute", "text", "expected_count", "all" } },
                { "remove_attribute", new[] { "operation", "handle", "part", "xpath",
                                              "namespaces", "attribute", "expected_count", "all" } },
                { "read_text", new[] { "operation", "handle", "part", "offset", "limit" } },
                { "replace_text", new[] { "operation", "handle", "part", "find", "replace",
                                          "match_case", "expected_count" } },
                { "validate", new[] { "operation", "handle", "version", "limit" } }
            };
            // Adds expected_revision to every operation whose list has handle, which leaves
            // status, create, open and batch without it. ToArray copies the keys first, so the
            // loop does not write into fields while the query over it is still enumerating.
            foreach (string key in fields.Where(pair => pair.Value.Contains("handle")).Select(pair => pair.Key).ToArray())
            {
                fields[key] = fields[key].Concat(new[] { "expected_revision" }).ToArray();
            }
            return fields;
        }

        /// <summary>
        /// A batch needs confirmation when any of its actions does, so query plus set_text gives
        /// true. Otherwise only the seven read-style operations listed return false; everything
        /// else, including create, open, save and close, returns true.
        /// </summary>
        public bool IsConfirmationRequired()
        {
            if (Operation == "batch")
            {
                return Actions.Any(action => action.IsConfirmationRequired());
            }
            return Operation != "status" && Operation != "list_parts"
                && Operation != "read_part" && Operation != "list_relationships"
                && Operation != "query" && Operation != "read_text" && Operation != "validate";
        }
    }

    internal static class WordOpenXmlJson
    {
        /// <summary>
        /// A missing key gives "" unless required. A present value must be a string no longer than
        /// maximum, so null, numbers and over-long text all throw while "" passes.
        /// </summary>
        public static string GetText(Dictionary<string, object> data, string key,
            bool required = false, int maximum = 2 * 1024 * 1024)
        {
            object value;
            if (!data.TryGetValue(key, out value))
            {
                if (required) throw new OfficeComException("Required text field is missing: " + key + ".");
                return "";
            }
            string text = value as string;
            if (text == null || text.Length > maximum)
            {
                throw new OfficeComException("Invalid text field: " + key + ".");
            }
            return text;
        }

        /// <summary>
        /// A missing key returns defaultValue. Only a boxed bool is accepted, so the string "true"
        /// or the number 1 throws.
        /// </summary>
        public static bool GetBoolean(Dictionary<string, object> data, string key,
            bool defaultValue = false)
        {
            object value;
            if (!data.TryGetValue(key, out value)) return defaultValue;
            if (!(value is bool)) throw new OfficeComException("A boolean is required: " + key + ".");
            return (bool)value;
        }

        /// <summary>
        /// When the key is present, it delegates with a minimum of 0 and the given maximum. When it
        /// is absent, it returns fallback as is, without range checking.
        /// </summary>
        public static int GetInteger(Dictionary<string, object> data, string key,
            int fallback, int maximum = 100000)
        {
            return data.ContainsKey(key) ? OfficeComJson.GetInteger(data, key, 0, maximum) : fallback;
        }
    }
}
