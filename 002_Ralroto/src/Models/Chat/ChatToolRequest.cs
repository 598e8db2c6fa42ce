/*
 * Turns a live chat event into a tool request and checks it against a catalog of categories and
 * tools loaded from backend data before desktop execution. The catalog indexes categories by code
 * and tools by name with ordinal, case-sensitive keys. ValidateDesktopRequest runs three stages in
 * order: it resolves the tool and its category, matches the request's metadata to the catalog, and
 * checks the arguments against the tool's input schema. The first stage to fail supplies the
 * rejection message. Only a request that passes all three is allowed, and the result carries the
 * matched ChatToolDefinition.
 */
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.Chat
{
    internal sealed class ChatToolRequest
    {
        public string RequestId { get; set; }
        public string ToolCallId { get; set; }
        public string Tool { get; set; }
        public string Category { get; set; }
        public string ExecutionTarget { get; set; }
        public string Title { get; set; }
        public bool RequiresConfirmation { get; set; }
        public string ConfirmationPolicy { get; set; }
        public Dictionary<string, object> Arguments { get; set; }

        /// <summary>
        /// RequestId comes from the event itself, while every other field is read from its Data
        /// dictionary.
        /// </summary>
        public static ChatToolRequest FromEvent(ChatLiveEvent liveEvent)
        {
            var data = liveEvent.Data;
            return new ChatToolRequest
            {
                RequestId = liveEvent.RequestId,
                ToolCallId = JsonObjectReader.GetString(data, "tool_call_id"),
                Tool = JsonObjectReader.GetString(data, "tool"),
                Category = JsonObjectReader.GetString(data, "category"),
                ExecutionTarget = JsonObjectReader.GetString(data, "execution_target"),
                Title = JsonObjectReader.GetString(data, "title"),
                RequiresConfirmation = JsonObjectReader.GetBool(data, "requires_confirmation"),
                ConfirmationPolicy = JsonObjectReader.GetString(data, "confirmation_policy"),
                Arguments = JsonObjectReader.GetObject(data, "arguments")
            };
        }
    }

    /// <summary>
    /// Built only through Empty or FromApiData; both dictionaries are set at construction and only
    /// read afterwards, so one catalog can serve any number of validations.
    /// </summary>
    internal sealed class ChatToolCatalog
    {
        private readonly Dictionary<string, ChatToolCategory> categories;
        private readonly Dictionary<string, ChatToolDefinition> tools;

        private ChatToolCatalog(Dictionary<string, ChatToolCategory> categories, Dictionary<string, ChatToolDefinition> tools)
        {
            this.categories = categories;
            this.tools = tools;
        }

        /// <summary>
        /// An empty catalog rejects every request; lookups that miss report that the catalog is not
        /// loaded, because the tool count is zero.
        /// </summary>
        public static ChatToolCatalog Empty()
        {
            return new ChatToolCatalog(new Dictionary<string, ChatToolCategory>(System.StringComparer.Ordinal), new Dictionary<string, ChatToolDefinition>(System.StringComparer.Ordinal));
        }

        public static ChatToolCatalog FromApiData(Dictionary<string, object> categoryData, Dictionary<string, object> toolData)
        {
            return new ChatToolCatalog(GetCategories(categoryData), GetTools(toolData));
        }

        private static Dictionary<string, ChatToolCategory> GetCategories(Dictionary<string, object> data)
        {
            var result = new Dictionary<string, ChatToolCategory>(System.StringComparer.Ordinal);
            foreach (var item in JsonObjectReader.GetObjectList(data, "categories"))
            {
                var category = ChatToolCategory.FromDictionary(item);
                // Entries without a code are dropped, and a repeated code overwrites the earlier
                // entry, so the last category with a given code wins.
                if (category.Code.Length > 0)
                {
                    result[category.Code] = category;
                }
            }

            return result;
        }

        private static Dictionary<string, ChatToolDefinition> GetTools(Dictionary<string, object> data)
        {
            var result = new Dictionary<string, ChatToolDefinition>(System.StringComparer.Ordinal);
            foreach (var item in JsonObjectReader.GetObjectList(data, "tools"))
            {
                var tool = ChatToolDefinition.FromDictionary(item);
                // Same rule for tools: nameless entries are skipped, and the last definition for a
                // repeated name replaces the earlier ones.
                if (tool.Name.Length > 0)
                {
                    result[tool.Name] = tool;
                }
            }

            return result;
        }

        public bool HasTool(string toolName)
        {
            // The lookup is exact, so "Tool_A" does not find "tool_a". A null or blank name
            // returns false before the dictionary is consulted.
            return !string.IsNullOrWhiteSpace(toolName) && tools.ContainsKey(toolName);
        }

        /// <summary>
        /// The stages short-circuit. A request with both a wrong category and bad arguments reports
        /// only the metadata error, because the argument check never runs.
        /// </summary>
        public ChatToolValidationResult ValidateDesktopRequest(ChatToolRequest request)
        {
            ChatToolDefinition tool;
            ChatToolCategory category;
            string error;
            if (!TryGetRequestDefinitions(request, out tool, out category, out error))
            {
                return ChatToolValidationResult.Reject(error);
            }

            if (!IsRequestMetadataValid(request, tool, category, out error))
            {
                return ChatToolValidationResult.Reject(error);
            }

            if (!AreArgumentsValid(request.Arguments, tool.InputSchema, out error))
            {
                return ChatToolValidationResult.Reject(error);
            }

            return ChatToolValidationResult.Allow(tool);
        }

        private bool TryGetRequestDefinitions(ChatToolRequest request, out ChatToolDefinition tool, out ChatToolCategory category, out string error)
        {
            tool = null;
            category = null;
            // The missing-tool message is set first so that the null-request, blank-name and
            // unknown-tool exits all report it. It says the catalog is not loaded when no tools
            // are held, and otherwise that the tool is not in the catalog.
            error = GetMissingToolError();
            if (request == null || string.IsNullOrWhiteSpace(request.Tool))
            {
                return false;
            }

            // Identifiers are checked before the tool lookup, so a request naming a known tool but
            // with a blank RequestId or ToolCallId fails here.
            if (string.IsNullOrWhiteSpace(request.RequestId) || string.IsNullOrWhiteSpace(request.ToolCallId))
            {
                error = "Tool request identifiers are invalid.";
                return false;
            }

            if (!tools.TryGetValue(request.Tool, out tool))
            {
                return false;
            }

            // The category is looked up through the catalog tool's own Category, not the
            // request's; the category the request claims is compared later, in
            // IsRequestMetadataValid.
            if (!categories.TryGetValue(tool.Category, out category))
            {
                error = "Tool category is not in the backend catalog.";
                return false;
            }

            return true;
        }

        private string GetMissingToolError()
        {
            if (tools.Count == 0)
            {
                return "Tool catalog is not loaded.";
            }

            return "Tool is not in the backend catalog.";
        }

        private static bool IsRequestMetadataValid(ChatToolRequest request, ChatToolDefinition tool, ChatToolCategory category, out string error)
        {
            error = "";
            // Both the category and the tool definition must target "desktop", so a desktop tool
            // inside a category marked for another target is still refused.
            if (!IsDesktopTarget(category.ExecutionTarget) || !IsDesktopTarget(tool.ExecutionTarget))
            {
                error = "Tool is not allowed for desktop execution.";
                return false;
            }

            // The request must repeat the catalog category exactly and must itself target
            // "desktop".
            if (!string.Equals(request.Category, tool.Category, System.StringComparison.Ordinal) || !IsDesktopTarget(request.ExecutionTarget))
            {
                error = "Tool request metadata does not match the backend catalog.";
                return false;
            }

            if (!IsConfirmationPolicyValid(request, tool))
            {
                error = "Tool confirmation policy does not match the backend catalog.";
                return false;
            }

            // The two named screenshot tools are refused unless the catalog marks them as
            // requiring confirmation, even when their policy fields are otherwise consistent.
            if (IsWindowsScreenshot(tool.Name) && !tool.RequiresConfirmation)
            {
                error = "Windows screenshot tools require confirmation.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Four rules apply in turn. The catalog policy must be "never" or "required". The catalog
        /// flag must agree with it: "required" pairs with true and "never" with false. The request
        /// must then echo both the policy and the flag. For example, catalog "never"/false with a
        /// request of "never"/true fails at the final flag comparison.
        /// </summary>
        private static bool IsConfirmationPolicyValid(ChatToolRequest request, ChatToolDefinition tool)
        {
            if (!IsKnownConfirmationPolicy(tool.ConfirmationPolicy))
            {
                return false;
            }

            if (tool.RequiresConfirmation != (tool.ConfirmationPolicy == "required"))
            {
                return false;
            }

            if (!string.Equals(request.ConfirmationPolicy, tool.ConfirmationPolicy, System.StringComparison.Ordinal))
            {
                return false;
            }

            return request.RequiresConfirmation == tool.RequiresConfirmation;
        }

        private static bool IsKnownConfirmationPolicy(string confirmationPolicy)
        {
            return string.Equals(confirmationPolicy, "never", System.StringComparison.Ordinal) ||
                   string.Equals(confirmationPolicy, "required", System.StringComparison.Ordinal);
        }

        /// <summary>
        /// Exact ordinal match, so "Desktop" or null is not a desktop target.
        /// </summary>
        private static bool IsDesktopTarget(string executionTarget)
        {
            return string.Equals(executionTarget, "desktop", System.StringComparison.Ordinal);
        }

        private static bool IsWindowsScreenshot(string toolName)
        {
            return string.Equals(toolName, "desktop_windows_get_active_window_screenshot", System.StringComparison.Ordinal) ||
                   string.Equals(toolName, "desktop_windows_get_full_screen_screenshot", System.StringComparison.Ordinal);
        }

        private static bool AreArgumentsValid(Dictionary<string, object> arguments, Dictionary<string, object> schema, out string error)
        {
            error = "";
            // Null arguments are treated as an empty set, so a schema with required properties
            // still rejects the request.
            var values = arguments ?? new Dictionary<string, object>();
            // Only a root schema of type "object" is accepted; a null schema or any other root
            // type rejects the request.
            if (!IsObjectSchema(schema))
            {
                error = "Tool input schema is not supported.";
                return false;
            }

            var properties = JsonObjectReader.GetObject(schema, "properties");
            // The checks run in order: required names, then allowed names, then the type of each
            // value. The first failure's message is returned.
            if (!HasRequiredProperties(values, schema, out error))
            {
                return false;
            }

            if (!HasOnlyAllowedProperties(values, properties, schema, out error))
            {
                return false;
            }

            return HaveMatchingPropertyTypes(values, properties, schema, out error);
        }

        private static bool IsObjectSchema(Dictionary<string, object> schema)
        {
            return schema != null && string.Equals(JsonObjectReader.GetString(schema, "type"), "object", System.StringComparison.Ordinal);
        }

        private static bool HasRequiredProperties(Dictionary<string, object> values, Dictionary<string, object> schema, out string error)
        {
            foreach (var name in JsonObjectReader.GetStringList(schema, "required"))
            {
                if (!values.ContainsKey(name))
                {
                    error = "Tool argument '" + name + "' is required.";
                    return false;
                }
            }

            error = "";
            return true;
        }

        private static bool HasOnlyAllowedProperties(Dictionary<string, object> values, Dictionary<string, object> properties, Dictionary<string, object> schema, out string error)
        {
            // When extra properties are allowed, unknown argument names pass here and are later
            // skipped by the type check, since they have no property schema.
            if (AllowsAdditionalProperties(schema))
            {
                error = "";
                return true;
            }

            foreach (var name in values.Keys)
            {
                if (!properties.ContainsKey(name))
                {
                    error = "Tool argument '" + name + "' is not allowed.";
                    return false;
                }
            }

            error = "";
            return true;
        }

        private static bool AllowsAdditionalProperties(Dictionary<string, object> schema)
        {
            object value;
            // An absent additionalProperties key leaves the schema open. When the key is present,
            // only boolean true keeps it open, so false or a nested schema object limits arguments
            // to the listed properties.
            if (!schema.TryGetValue("additionalProperties", out value))
            {
                return true;
            }

            return value is bool && (bool)value;
        }

        private static bool HaveMatchingPropertyTypes(Dictionary<string, object> values, Dictionary<string, object> properties, Dictionary<string, object> rootSchema, out string error)
        {
            var required = JsonObjectReader.GetStringList(rootSchema, "required");
            foreach (var item in values)
            {
                object propertyValue;
                if (!properties.TryGetValue(item.Key, out propertyValue))
                {
                    continue;
                }

                // A null value for an optional property is accepted without a type check. A null
                // for a required property must still match its schema, for example through a
                // "null" type.
                if (item.Value == null && !required.Contains(item.Key))
                {
                    continue;
                }

                var schema = JsonObjectReader.ToObject(propertyValue);
                if (!IsValueMatchingSchema(item.Value, schema))
                {
                    error = "Tool argument '" + item.Key + "' does not match the input schema.";
                    return false;
                }
            }

            error = "";
            return true;
        }

        private static bool IsValueMatchingSchema(object value, Dictionary<string, object> schema)
        {
            if (!IsMatchingAnyType(value, schema))
            {
                return false;
            }

            return IsMatchingEnum(value, schema);
        }

        private static bool IsMatchingAnyType(object value, Dictionary<string, object> schema)
        {
            // "type" may be a list such as ["string","null"] or a single string; when no list is
            // found, the single value is used instead. A value that matches any listed type
            // passes.
            var types = JsonObjectReader.GetStringList(schema, "type");
            if (types.Count == 0)
            {
                types.Add(JsonObjectReader.GetString(schema, "type"));
            }

            foreach (var type in types)
            {
                if (IsMatchingType(value, type))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks use the runtime type of the value. "integer" accepts only integral types, so
        /// double 3.0 fails while long 3 passes. "number" accepts integral and floating types.
        /// "array" needs object[] and "object" needs Dictionary&lt;string, object&gt;. A type name
        /// not handled here matches nothing.
        /// </summary>
        private static bool IsMatchingType(object value, string type)
        {
            if (type == "string")
            {
                return value is string;
            }

            if (type == "integer")
            {
                return IsInteger(value);
            }

            if (type == "number")
            {
                return IsNumber(value);
            }

            if (type == "boolean")
            {
                return value is bool;
            }

            if (type == "object")
            {
                return value is Dictionary<string, object>;
            }

            if (type == "array")
            {
                return value is object[];
            }

            return type == "null" && value == null;
        }

        private static bool IsMatchingEnum(object value, Dictionary<string, object> schema)
        {
            object enumValue;
            // A missing enum, or an enum that is not an object array, places no restriction on the
            // value.
            if (!schema.TryGetValue("enum", out enumValue))
            {
                return true;
            }

            var values = enumValue as object[];
            if (values == null)
            {
                return true;
            }

            foreach (var candidate in values)
            {
                if (Equals(candidate, value))
                {
                    return true;
                }

                // When plain equality fails, the string forms are compared, so an int 5 in the
                // enum matches a long 5 argument, and "5" matches 5.
                if (candidate != null && value != null && string.Equals(System.Convert.ToString(candidate), System.Convert.ToString(value), System.StringComparison.Ordinal))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsInteger(object value)
        {
            return value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint || value is long || value is ulong;
        }

        private static bool IsNumber(object value)
        {
            return IsInteger(value) || value is float || value is double || value is decimal;
        }
    }

    internal sealed class ChatToolCategory
    {
        public string Code { get; set; }
        public string ExecutionTarget { get; set; }

        public static ChatToolCategory FromDictionary(Dictionary<string, object> data)
        {
            return new ChatToolCategory
            {
                Code = JsonObjectReader.GetString(data, "code"),
                ExecutionTarget = JsonObjectReader.GetString(data, "execution_target")
            };
        }
    }

    internal sealed class ChatToolDefinition
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string ExecutionTarget { get; set; }
        public string Title { get; set; }
        public bool RequiresConfirmation { get; set; }
        public string ConfirmationPolicy { get; set; }
        public Dictionary<string, object> InputSchema { get; set; }

        public static ChatToolDefinition FromDictionary(Dictionary<string, object> data)
        {
            return new ChatToolDefinition
            {
                Name = JsonObjectReader.GetString(data, "name"),
                Category = JsonObjectReader.GetString(data, "category"),
                ExecutionTarget = JsonObjectReader.GetString(data, "execution_target"),
                Title = JsonObjectReader.GetString(data, "title"),
                RequiresConfirmation = JsonObjectReader.GetBool(data, "requires_confirmation"),
                ConfirmationPolicy = JsonObjectReader.GetString(data, "confirmation_policy"),
                InputSchema = JsonObjectReader.GetObject(data, "input_schema")
            };
        }
    }

    /// <summary>
    /// Allow carries the matched definition and an empty message; Reject carries a null Tool.
    /// </summary>
    internal sealed class ChatToolValidationResult
    {
        public bool IsValid { get; private set; }
        public string ErrorMessage { get; private set; }
        public ChatToolDefinition Tool { get; private set; }

        public static ChatToolValidationResult Allow(ChatToolDefinition tool)
        {
            return new ChatToolValidationResult { IsValid = true, Tool = tool, ErrorMessage = "" };
        }

        /// <summary>
        /// A blank message is replaced by a generic one, so a rejected result always has a
        /// non-empty ErrorMessage.
        /// </summary>
        public static ChatToolValidationResult Reject(string errorMessage)
        {
            return new ChatToolValidationResult { IsValid = false, Tool = null, ErrorMessage = string.IsNullOrWhiteSpace(errorMessage) ? "Tool request is invalid." : errorMessage };
        }
    }
}
