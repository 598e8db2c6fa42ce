/*
 * Runs a JSON-RPC 2.0 server over a pair of streams, one JSON object per line, and exposes the
 * tool catalog under the MCP method names. RunAsync reads lines in order and hands each to
 * AcceptAsync. AcceptAsync validates the line, answers errors and initialize itself, and starts
 * CompleteAsync without awaiting it, so tool calls keep running while further lines, including
 * cancellations, are read. Requests other than initialize and ping are refused until initialize
 * has succeeded and notifications/initialized has arrived. At end of input every pending request
 * is cancelled and awaited before RunAsync returns.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Services.Chat;
using ralroto.Services.Automation;

namespace RALROTO.Mcp
{
    internal sealed class McpStdioServer
    {
        private readonly JsonLineConnection connection;
        private readonly McpToolCatalog tools;
        private readonly ConcurrentDictionary<string, PendingRequest> pending =
            new ConcurrentDictionary<string, PendingRequest>();
        /// <summary>
        /// Every request ID accepted so far, serialized, so a repeated ID is refused for the
        /// connection's whole life.
        /// </summary>
        private readonly HashSet<string> usedIds =
            new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// initialized is set by a successful initialize request; ready is set only when the client
        /// then sends notifications/initialized.
        /// </summary>
        private bool initialized;
        private bool ready;

        public McpStdioServer(Stream input, Stream output, McpToolCatalog tools)
        {
            connection = new JsonLineConnection(input, output);
            this.tools = tools;
        }

        public async Task RunAsync()
        {
            try
            {
                string line;
                while ((line = await connection.ReadAsync(CancellationToken.None)
                    .ConfigureAwait(false)) != null)
                    await AcceptAsync(line).ConfigureAwait(false);
            }
            finally
            {
                // Takes a snapshot first, because CompleteAsync removes entries concurrently while
                // this loop cancels them.
                var requests = pending.Values.ToArray();
                foreach (var request in requests) request.Cancel();
                // Completion is set in every CompleteAsync finally block, so this waits until each
                // started request has sent its reply or given up.
                await Task.WhenAll(requests.Select(request =>
                    request.Completion.Task)).ConfigureAwait(false);
            }
        }

        private async Task AcceptAsync(string line)
        {
            Dictionary<string, object> message;
            try { message = AutomationJson.CreateSerializer().DeserializeObject(line)
                as Dictionary<string, object>; }
            // Mono's serializer throws InvalidOperationException from its JSON parser for some
            // malformed JSON.
            catch (Exception error) when (error is ArgumentException ||
                error is InvalidOperationException && error.TargetSite?.DeclaringType?.FullName ==
                "System.Web.Script.Serialization.JsonDeserializer") { await SendErrorAsync(null, -32700,
                "Invalid JSON.").ConfigureAwait(false); return; }
            // Checks run in a fixed order, and each replies and stops at the first failure: shape,
            // notification, ID type, duplicate ID, pending limit, initialize, readiness.
            if (message == null ||
                JsonObjectReader.GetString(message, "jsonrpc") != "2.0" ||
                string.IsNullOrEmpty(JsonObjectReader.GetString(
                    message, "method")))
            { await SendErrorAsync(null, -32600, "Invalid JSON-RPC request.")
                .ConfigureAwait(false); return; }
            object id;
            // A message without an id member is a notification and never gets a reply, even when
            // it is not understood.
            if (!message.TryGetValue("id", out id))
            { HandleNotification(message); return; }
            // Only strings and integers are accepted as IDs; null, fractional numbers, arrays and
            // objects are refused.
            if (!(id is string) && !(id is int) && !(id is long))
            { await SendErrorAsync(null, -32600, "Invalid request ID.")
                .ConfigureAwait(false); return; }
            // Serializing keeps the string "7" and the number 7 apart, since only the first gets
            // quotes, while int 7 and long 7 share the key 7.
            var key = AutomationJson.Serialize(id);
            // The ID is recorded before the following checks, so an ID refused below for the
            // pending limit or readiness still counts as used.
            if (!usedIds.Add(key)) { await SendErrorAsync(
                id, -32600, "Request ID was already used.")
                .ConfigureAwait(false); return; }
            // At most 16 requests run at once; while 16 are pending, the next one gets -32000
            // until one finishes.
            if (pending.Count >= 16) { await SendErrorAsync(
                id, -32000, "Too many pending requests.")
                .ConfigureAwait(false); return; }
            var method = JsonObjectReader.GetString(message, "method");
            if (method == "initialize")
            { await InitializeAsync(id, message).ConfigureAwait(false); return; }
            if (method != "ping" && !ready) { await SendErrorAsync(
                id, -32002, "Complete MCP initialization first.")
                .ConfigureAwait(false); return; }
            var request = new PendingRequest(id, key);
            pending[key] = request;
            // Not awaited, so the read loop can accept the next line, such as a cancellation for
            // this request; errors are reported inside CompleteAsync.
            CompleteAsync(request, message);
        }

        private async Task InitializeAsync(
            object id, Dictionary<string, object> message)
        {
            if (initialized)
            { await SendErrorAsync(id, -32600,
                "Already initialized.").ConfigureAwait(false); return; }
            var requested = JsonObjectReader.GetString(
                JsonObjectReader.GetObject(message, "params"), "protocolVersion");
            // Echoes a supported requested version; a missing or unknown one is answered with
            // 2025-11-25.
            var version = new[] { "2024-11-05", "2025-03-26", "2025-06-18", "2025-11-25" }
                .Contains(requested) ? requested : "2025-11-25";
            initialized = true;
            await SendResultAsync(id, new
            {
                protocolVersion = version,
                capabilities = new { tools = new { listChanged = false } },
                serverInfo = new { name = "ralroto", version = "1.0.0" },
                instructions = "Operate only the selected running RALROTO desktop. Use ralroto_reset_session at the start of a new conversation. RALROTO applies the user-selected assistant access mode; never change or bypass its permission policy through tool arguments. A pending result includes operation_id: use ralroto_get_operation_status, do not repeat the original action. Use ralroto_cancel_operation to cancel a pending confirmation. A disconnected or cancelled write may have completed: inspect state before retrying. All exposed application tools execute on this computer. Local commands need no RALROTO Web connection; internet downloads still require internet. Use ralroto_list_tool_categories for groups and ralroto_get_connection_status to diagnose connection problems."
            }).ConfigureAwait(false);
        }

        private void HandleNotification(Dictionary<string, object> message)
        {
            var method = JsonObjectReader.GetString(message, "method");
            // An initialized notification that arrives before initialize is ignored, so the client
            // has to send it again.
            if (method == "notifications/initialized" && initialized) ready = true;
            if (method != "notifications/cancelled") return;
            var parameters = JsonObjectReader.GetObject(message, "params");
            object id;
            // GetObject yields an empty dictionary for missing params, so this lookup needs no
            // null check.
            if (!parameters.TryGetValue("requestId", out id)) return;
            PendingRequest request;
            // Uses the same serialization as AcceptAsync, so requestId must match the original
            // ID's JSON type; an unknown or finished ID is ignored.
            if (pending.TryGetValue(AutomationJson.Serialize(id), out request))
                request.Cancel();
        }

        private async Task CompleteAsync(
            PendingRequest request, Dictionary<string, object> message)
        {
            // Outcomes map to codes: unknown method -32601, cancellation -32800, ArgumentException
            // -32602 with its message, and any other exception -32603 naming only the exception
            // type. The finally block frees the pending slot and signals Completion on every path.
            try
            {
                object result;
                var method = JsonObjectReader.GetString(message, "method");
                if (method == "ping") result = new { };
                else if (method == "tools/list") result = await tools.ListAsync(
                    request.Token).ConfigureAwait(false);
                else if (method == "tools/call") result = await tools.CallAsync(
                    GetParameters(message), request.Token).ConfigureAwait(false);
                else
                { await SendErrorAsync(request.Id, -32601,
                    "Method not found.").ConfigureAwait(false); return; }
                // A cancellation that arrives while the tool is finishing still wins, so the
                // client gets -32800 rather than the result.
                request.Token.ThrowIfCancellationRequested();
                await SendResultAsync(request.Id, result).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            { await TrySendErrorAsync(request.Id, -32800,
                "Request cancelled. Inspect state before retrying a write.")
                .ConfigureAwait(false); }
            catch (ArgumentException error)
            { await TrySendErrorAsync(request.Id, -32602, error.Message)
                .ConfigureAwait(false); }
            catch (Exception error)
            { await TrySendErrorAsync(request.Id, -32603,
                "MCP request failed (" + error.GetType().Name + ").")
                .ConfigureAwait(false); }
            finally { PendingRequest removed; pending.TryRemove(request.Key,
                out removed); request.Completion.TrySetResult(true); }
        }

        private static Dictionary<string, object> GetParameters(
            Dictionary<string, object> message)
        {
            object value;
            // Missing params, or params that are not an object, raise ArgumentException, which
            // CompleteAsync turns into -32602.
            var result = message.TryGetValue("params", out value) ?
                value as Dictionary<string, object> : null;
            if (result == null)
                throw new ArgumentException("Expected request parameters.");
            return result;
        }

        private Task SendResultAsync(object id, object result)
        {
            // A null id serializes as JSON null, as used for parse and shape errors.
            return connection.WriteAsync(new
                { jsonrpc = "2.0", id = id, result = result },
                CancellationToken.None);
        }

        private Task SendErrorAsync(object id, int code, string message)
        {
            return connection.WriteAsync(new
            {
                jsonrpc = "2.0", id = id,
                error = new { code = code, message = message }
            }, CancellationToken.None);
        }

        private async Task TrySendErrorAsync(
            object id, int code, string message)
        {
            // Only a closed output is swallowed, and it is reported on the standard error stream
            // because the protocol output is gone; other exceptions still propagate.
            try { await SendErrorAsync(id, code, message).ConfigureAwait(false); }
            catch (IOException)
            {
                Console.Error.WriteLine("[TSFPMCP-003] MCP output was closed.");
            }
        }

        /// <summary>
        /// State for one in-flight request: the original ID to echo, its serialized key, a token
        /// for cancellation, and a completion signal for RunAsync.
        /// </summary>
        private sealed class PendingRequest
        {
            private readonly CancellationTokenSource cancellation =
                new CancellationTokenSource();
            public object Id { get; private set; }
            public string Key { get; private set; }
            public CancellationToken Token { get { return cancellation.Token; } }
            public TaskCompletionSource<bool> Completion { get; private set; }
            public PendingRequest(object id, string key)
            {
                Id = id; Key = key;
                // Continuations run asynchronously, so setting the result in CompleteAsync's
                // finally block does not run RunAsync's shutdown code inline.
                Completion = new TaskCompletionSource<bool>(
                    TaskCreationOptions.RunContinuationsAsynchronously);
            }
            public void Cancel() { cancellation.Cancel(); }
        }
    }
}
