/*
 * Builds the MCP tool list from the desktop's automation catalog plus five tools handled by the
 * connector, and routes each tool call either to local handling or to the desktop over the pipe
 * client. ListAsync refreshes the shared catalog field. CallAsync later reads that field to reject
 * unknown names, so the callable desktop tools are the ones the last successful refresh returned,
 * or the bundled set if no refresh has succeeded. Connection-level exceptions become stderr
 * warnings or MCP error results. Any other exception propagates to the caller, and desktop replies
 * are shaped by McpToolResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Services.Automation;
using ralroto.Services.Chat;


namespace RALROTO.Mcp
{
    /// <summary>
    /// Maps the shared automation catalog to Model Context Protocol tools.
    /// </summary>
    internal sealed class McpToolCatalog
    {
        /// <summary>
        /// The one pipe client is shared by every list and call. The status tool also reads its
        /// SelectedProcessId and IsConnected.
        /// </summary>
        private readonly AutomationPipeClient client;

        public McpToolCatalog(AutomationPipeClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// CallAsync tests these names before it looks in the catalog. A desktop tool with the same
        /// name would therefore never be reached.
        /// </summary>
        private const string StatusTool = "ralroto_get_connection_status";
        private const string CategoriesTool = "ralroto_list_tool_categories";
        private const string ResetTool = "ralroto_reset_session";
        private const string OperationStatusTool = "ralroto_get_operation_status";
        private const string CancelOperationTool = "ralroto_cancel_operation";

        /// <summary>
        /// Starts as the bundled catalog so calls can be checked before any list request. Each
        /// successful ListAsync refresh replaces it.
        /// </summary>
        private AutomationCatalog catalog = AutomationCatalog.LoadBundled();

        /// <summary>
        /// Lists only the tools enabled by the desktop. A failed refresh keeps
        /// the complete version-matched catalog bundled with the connector.
        /// </summary>
        /// <param name="token">The cancellation token.</param>
        /// <returns>MCP tool descriptors.</returns>
        public async Task<object> ListAsync(CancellationToken token)
        {
            try
            {
                // The field is replaced only when both the send and the filter succeed. On a
                // connection error the previous catalog stays, whether that is the bundled one or
                // an earlier refresh. Other exceptions, including any thrown by Filter, propagate.
                catalog = AutomationCatalog.Filter(
                    await client.SendAsync(
                        new { operation = "catalog" }, token).ConfigureAwait(false),
                    null);
            }
            catch (Exception exception) when (IsConnectionError(exception))
            {
                Console.Error.WriteLine(
                    "[TSFPMCP-001] Using the bundled desktop catalog. " + exception.Message);
            }
            // Desktop tools come first, followed by the five local tools in a fixed order.
            var tools = catalog.Tools.Values.Select(ToMcpTool).ToList();
            tools.Add(CreateLocalTool(
                StatusTool,
                "Get RALROTO connection status",
                "List running RALROTO instances for this Windows user and show the selected instance."));
            tools.Add(CreateLocalTool(
                CategoriesTool,
                "List RALROTO tool categories",
                "List only the desktop tool groups and their tool counts."));
            tools.Add(CreateLocalTool(
                ResetTool,
                "Reset RALROTO assistant session",
                "Forget this connection's temporary permissions and Office handles. Use at the start of a new conversation."));
            tools.Add(CreateOperationTool(
                OperationStatusTool,
                "Get RALROTO operation status",
                "Read a pending operation by its operation_id. Completed results are retained until the next operation in this session."));
            tools.Add(CreateOperationTool(
                CancelOperationTool,
                "Cancel RALROTO operation",
                "Cancel a queued operation or a pending confirmation. A started COM operation may finish; inspect its final result."));
            // The array is wrapped as { tools: [...] }, the shape of an MCP list result.
            return new { tools = tools.ToArray() };
        }

        /// <summary>
        /// Runs an enabled desktop tool through the local automation
        /// connection.
        /// </summary>
        /// <param name="parameters">The MCP call parameters.</param>
        /// <param name="token">The cancellation token.</param>
        /// <returns>The MCP tool result.</returns>
        public async Task<object> CallAsync(
            Dictionary<string, object> parameters,
            CancellationToken token)
        {
            string name = JsonObjectReader.GetString(parameters, "name");
            // A missing "arguments" entry yields an empty dictionary. A value that is not an
            // object throws ArgumentException.
            Dictionary<string, object> arguments = GetArguments(parameters);
            // The operation tools are dispatched first because they check their own single
            // required argument.
            if (name == OperationStatusTool || name == CancelOperationTool)
            {
                return await CallOperationAsync(name, arguments, token).ConfigureAwait(false);
            }

            if (name == StatusTool || name == CategoriesTool || name == ResetTool)
            {
                // The local tools reject any argument key, which matches their empty schema with
                // additionalProperties false.
                if (arguments.Count > 0)
                {
                    throw new ArgumentException("This tool takes no arguments.");
                }

                return await CallLocalAsync(name, token).ConfigureAwait(false);
            }

            // The name is checked against the current catalog field. A tool dropped by the last
            // refresh is rejected here even if the desktop would still run it.
            if (!catalog.Tools.ContainsKey(name))
            {
                throw new ArgumentException("Unknown RALROTO tool.");
            }

            // Only transport failures become an error result here. Failure statuses inside a
            // desktop reply are turned into errors by FromDesktop.
            try
            {
                return McpToolResult.FromDesktop(
                    await client.SendAsync(new
                    {
                        operation = "execute",
                        name = name,
                        arguments = arguments
                    }, token).ConfigureAwait(false));
            }
            catch (Exception exception) when (IsConnectionError(exception))
            {
                return McpToolResult.Error("[TSFPMCP-002] " + exception.Message);
            }
        }

        /// <summary>
        /// Handles the three argument-free tools. Any name other than categories or reset falls
        /// through to the status report, so only those three names may be routed here.
        /// </summary>
        private async Task<object> CallLocalAsync(string name, CancellationToken token)
        {
            if (name == CategoriesTool)
            {
                return McpToolResult.Success(new Dictionary<string, object>
                {
                    ["categories"] = catalog.Data["categories"]
                });
            }
            if (name == ResetTool)
            {
                // Exceptions from the reset are not caught here and propagate to the caller.
                await client.ResetAsync(token).ConfigureAwait(false);
                return McpToolResult.Success(new Dictionary<string, object>
                {
                    ["reset"] = true
                });
            }
            int[] instances = AutomationPipeIdentity.GetProcessIds();
            Dictionary<string, object> desktop = null;
            // The desktop is queried only when the target is unambiguous: exactly one running
            // instance, or a selected process ID. For example, instances [1200, 3400] with no
            // selection leave desktop null while the message still says RALROTO is available.
            if (instances.Length == 1 || client.SelectedProcessId != null)
            {
                try
                {
                    desktop = await client.SendAsync(
                        new { operation = "status" }, token).ConfigureAwait(false);
                }
                catch (Exception exception) when (IsConnectionError(exception))
                {
                    // A connection failure is reported inside a success result, so the instance
                    // list is still returned.
                    desktop = new Dictionary<string, object>
                    {
                        ["error"] = "[TSFPMCP-004] " + exception.Message
                    };
                }
            }
            return McpToolResult.Success(new Dictionary<string, object>
            {
                ["process_ids"] = instances,
                ["selected_process_id"] = client.SelectedProcessId,
                ["connected"] = client.IsConnected,
                ["desktop"] = desktop,
                ["message"] = instances.Length == 0
                    ? "Start the updated RALROTO desktop."
                    : "RALROTO is available."
            });
        }

        private async Task<object> CallOperationAsync(
            string name,
            Dictionary<string, object> arguments,
            CancellationToken token)
        {
            string operationId = JsonObjectReader.GetString(arguments, "operation_id");
            // Exactly one argument is allowed, and it must be a non-blank operation_id. For
            // example, { operation_id: "a", extra: 1 } is rejected by the count check.
            if (arguments.Count != 1 || string.IsNullOrWhiteSpace(operationId))
            {
                throw new ArgumentException("operation_id is required and is the only accepted argument.");
            }
            try
            {
                return McpToolResult.FromDesktop(await client.SendAsync(new
                {
                    operation = name == OperationStatusTool ? "operation_status" : "cancel_operation",
                    operation_id = operationId
                }, token).ConfigureAwait(false));
            }
            catch (Exception exception) when (IsConnectionError(exception))
            {
                return McpToolResult.Error("[TSFPMCP-003] " + exception.Message);
            }
        }

        /// <summary>
        /// The schema requires operation_id and forbids other keys. Only the status tool is marked
        /// read-only, so cancel is advertised as a state-changing tool.
        /// </summary>
        private static object CreateOperationTool(
            string name,
            string title,
            string description)
        {
            return new
            {
                name = name,
                title = title,
                description = description,
                inputSchema = new
                {
                    type = "object",
                    properties = new
                    {
                        operation_id = new { type = "string", minLength = 1 }
                    },
                    required = new[] { "operation_id" },
                    additionalProperties = false
                },
                annotations = new
                {
                    readOnlyHint = name == OperationStatusTool,
                    openWorldHint = false
                }
            };
        }

        /// <summary>
        /// A missing "arguments" entry is treated as no arguments, so a call may omit the field
        /// entirely.
        /// </summary>
        private static Dictionary<string, object> GetArguments(
            Dictionary<string, object> parameters)
        {
            object value;
            if (!parameters.TryGetValue("arguments", out value))
            {
                return new Dictionary<string, object>();
            }
            var arguments = value as Dictionary<string, object>;
            if (arguments == null)
            {
                throw new ArgumentException("Tool arguments must be an object.");
            }
            return arguments;
        }

        /// <summary>
        /// Each desktop catalog entry must hold name, title, category, description, input_schema,
        /// confirmation_policy and result_schema, or the dictionary indexer throws. The category is
        /// prefixed to the description; for example, category "Excel" and description "Reads
        /// cells." give "[Excel] Reads cells.".
        /// </summary>
        private static object ToMcpTool(Dictionary<string, object> tool)
        {
            return new Dictionary<string, object>
            {
                ["name"] = tool["name"],
                ["title"] = tool["title"],
                ["description"] =
                    "[" + tool["category"] + "] " + tool["description"],
                ["inputSchema"] = tool["input_schema"],
                ["_meta"] = new Dictionary<string, object>
                {
                    ["ralroto/category"] = tool["category"],
                    ["ralroto/confirmationPolicy"] = tool["confirmation_policy"],
                    ["ralroto/resultSchema"] = tool["result_schema"]
                }
            };
        }

        /// <summary>
        /// The schema has no properties and forbids extra keys. Only the reset tool is not
        /// read-only, and none of the three is marked destructive.
        /// </summary>
        private static object CreateLocalTool(
            string name,
            string title,
            string description)
        {
            return new
            {
                name = name,
                title = title,
                description = description,
                inputSchema = new
                {
                    type = "object",
                    properties = new { },
                    additionalProperties = false
                },
                annotations = new
                {
                    readOnlyHint = name != ResetTool,
                    openWorldHint = false,
                    destructiveHint = false
                }
            };
        }

        /// <summary>
        /// Determines whether an exception should be handled as a real RALROTO
        /// connection problem rather than a programming error.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns>True for transport and authentication errors.</returns>
        internal static bool IsConnectionError(Exception exception)
        {
            // Used as the catch filter throughout the class. Exceptions outside these four types,
            // such as ArgumentException, propagate instead of becoming warnings or error results.
            return exception is System.IO.IOException
                || exception is TimeoutException
                || exception is UnauthorizedAccessException
                || exception is ObjectDisposedException;
        }
    }
}
