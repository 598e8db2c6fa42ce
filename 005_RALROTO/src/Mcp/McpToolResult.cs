/*
 * Turns desktop response envelopes and local data into MCP tool-result objects. FromDesktop
 * branches on the envelope status: "pending" and "completed" become success results, and anything
 * else becomes an error with the desktop's message or a fixed fallback. Success walks the data
 * tree and moves each base64 attachment into its own content block, leaving a marker in the
 * structured copy. It then puts a JSON text rendering of the remaining structure first in the
 * content list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ralroto.Services.Automation;
using ralroto.Services.Chat;

namespace RALROTO.Mcp
{
    /// <summary>
    /// Converts automation results to MCP tool results.
    /// </summary>
    internal static class McpToolResult
    {
        /// <summary>
        /// Converts a desktop response envelope to an MCP result.
        /// </summary>
        /// <param name="response">The automation response.</param>
        /// <returns>The MCP tool result.</returns>
        public static object FromDesktop(Dictionary<string, object> response)
        {
            string status = JsonObjectReader.GetString(response, "status");
            if (status == "pending")
            {
                // The desktop sends the pending handle (operation_id, state, ...) as "operation".
                // The pending marker is written into it so the caller can tell it from a
                // completed result.
                Dictionary<string, object> result = JsonObjectReader.GetObject(response, "operation");
                // Overwrites any status key the handle already carries, so the result always reads
                // "pending".
                result["status"] = "pending";
                return Success(result);
            }
            // Any other status, including a missing one, is treated as a failure. A blank error
            // message falls back to "RALROTO command failed.".
            if (status != "completed")
            {
                Dictionary<string, object> error = JsonObjectReader.GetObject(response, "error");
                string message = JsonObjectReader.GetString(error, "message");
                return Error(string.IsNullOrWhiteSpace(message)
                    ? "RALROTO command failed."
                    : message);
            }
            return Success(JsonObjectReader.GetObject(response, "result"));
        }

        /// <summary>
        /// Creates a successful result with structured content and JSON text.
        /// </summary>
        /// <param name="data">The structured data.</param>
        /// <returns>The MCP tool result.</returns>
        public static object Success(Dictionary<string, object> data)
        {
            var content = new List<object>();
            // Extraction runs first, so attachment blocks are appended in traversal order before
            // the text block is inserted at index 0. Both the text and structuredContent are built
            // from the copy that lacks the base64 payloads.
            object structured = ExtractAttachments(data, content);
            content.Insert(0, new
            {
                type = "text",
                text = AutomationJson.Serialize(structured)
            });
            return new
            {
                content = content.ToArray(),
                structuredContent = structured,
                isError = false
            };
        }

        /// <summary>
        /// Creates an operational tool error.
        /// </summary>
        /// <param name="message">The user-actionable error message.</param>
        /// <returns>The MCP tool result.</returns>
        public static object Error(string message)
        {
            // Error results carry only text, with no structuredContent.
            return new
            {
                content = new[]
                {
                    new
                    {
                        type = "text",
                        text = message
                    }
                },
                isError = true
            };
        }

        /// <summary>
        /// Rebuilds the tree recursively. Dictionaries are copied key by key, non-string
        /// enumerables become arrays, and strings and other scalars are returned unchanged. A
        /// dictionary's own attachment is added before those of its children.
        /// </summary>
        private static object ExtractAttachments(object value, List<object> content)
        {
            var item = value as Dictionary<string, object>;
            if (item != null)
            {
                var converted = new Dictionary<string, object>();
                bool attachment = TryAddAttachment(item, content);
                foreach (KeyValuePair<string, object> pair in item)
                {
                    // Only the payload is dropped. mime_type, name and other keys stay in the
                    // structured copy.
                    if (attachment && pair.Key == "data_base64")
                    {
                        continue;
                    }
                    converted[pair.Key] = ExtractAttachments(pair.Value, content);
                }
                if (attachment)
                {
                    converted["attachment_in_content"] = true;
                }
                return converted;
            }
            var values = value as IEnumerable;
            // Strings are excluded because a string is itself an enumerable of characters and
            // would otherwise become a char array.
            if (values != null && !(value is string))
            {
                var converted = new List<object>();
                foreach (object child in values)
                {
                    converted.Add(ExtractAttachments(child, content));
                }
                return converted.ToArray();
            }
            return value;
        }

        private static bool TryAddAttachment(
            Dictionary<string, object> item, List<object> content)
        {
            string data = JsonObjectReader.GetString(item, "data_base64");
            string mimeType = JsonObjectReader.GetString(item, "mime_type");
            // Both fields must be non-empty. An item with data_base64 but no mime_type keeps its
            // payload in the structured output.
            if (data.Length == 0 || mimeType.Length == 0)
            {
                return false;
            }
            // The prefix test is ordinal and case-sensitive, so "Image/png" takes the resource
            // branch.
            if (mimeType.StartsWith("image/", StringComparison.Ordinal))
            {
                content.Add(new
                {
                    type = "image",
                    data = data,
                    mimeType = mimeType
                });
            }
            else
            {
                string name = JsonObjectReader.GetString(item, "name");
                content.Add(new
                {
                    type = "resource",
                    resource = new
                    {
                        uri = "ralroto://attachments/" + Guid.NewGuid().ToString("N")
                              + "/" + Uri.EscapeDataString(name),
                        mimeType = mimeType,
                        blob = data
                    }
                });
            }
            return true;
        }
    }
}
