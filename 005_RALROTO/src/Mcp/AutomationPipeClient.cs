/*
 * Sends one JSON request at a time to a running RALROTO desktop over a local named pipe and
 * returns the parsed JSON reply. SendAsync holds a single-entry semaphore, connects on demand
 * through ConnectAsync, writes one line and reads one line back. Any failure drops the pipe, so
 * the next call reconnects. The process chosen on the first connect stays selected across
 * reconnects until ResetAsync restores the ID given to the constructor.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Services.Automation;

namespace RALROTO.Mcp
{
    internal sealed class AutomationPipeClient : IDisposable
    {
        /// <summary>
        /// Process ID from the constructor; null lets AutomationPipeIdentity pick the only running
        /// instance.
        /// </summary>
        private readonly int? requestedProcessId;
        private int? selectedProcessId;
        private NamedPipeClientStream pipe;
        private JsonLineConnection connection;
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

        public AutomationPipeClient(int? processId)
        {
            requestedProcessId = processId;
            selectedProcessId = processId;
        }

        public int? SelectedProcessId { get { return selectedProcessId; } }
        public bool IsConnected { get { return pipe != null && pipe.IsConnected; } }

        public async Task<System.Collections.Generic.Dictionary<string, object>> SendAsync(
            object request, CancellationToken token)
        {
            await gate.WaitAsync(token).ConfigureAwait(false);
            try
            {
                await ConnectAsync(token).ConfigureAwait(false);
                // Cancelling the token disposes the pipe, which makes a blocked read or write fail
                // instead of waiting; the catch below then clears the connection.
                using (token.Register(() => { if (pipe != null) pipe.Dispose(); }))
                {
                    await connection.WriteAsync(request, token).ConfigureAwait(false);
                    var response = await connection.ReadAsync(token)
                        .ConfigureAwait(false);
                    // A null line means the desktop closed the pipe after the request may already
                    // have been written, so the request's outcome is unknown.
                    if (response == null)
                        throw new IOException(
                            "RALROTO disconnected. The outcome may be unknown; inspect state before retrying.");
                    return AutomationJson.Parse(response);
                }
            }
            catch
            {
                CloseConnection();
                throw;
            }
            finally
            {
                gate.Release();
            }
        }

        private async Task ConnectAsync(CancellationToken token)
        {
            if (IsConnected) return;
            CloseConnection();
            // With a remembered ID, that same instance must still be listed or this throws; with
            // none, one instance is picked and then kept for later reconnects.
            selectedProcessId = AutomationPipeIdentity.SelectProcessId(
                selectedProcessId);
            pipe = new NamedPipeClientStream(
                ".", AutomationPipeIdentity.GetName(selectedProcessId.Value),
                PipeDirection.InOut,
                PipeOptions.Asynchronous,
                TokenImpersonationLevel.Identification);
            // Waits at most 1500 ms for the desktop to accept; Identification lets the server
            // learn the client's identity without impersonating it.
            await pipe.ConnectAsync(1500, token).ConfigureAwait(false);
            connection = new JsonLineConnection(pipe, pipe);
        }

        public async Task ResetAsync(CancellationToken token)
        {
            await gate.WaitAsync(token).ConfigureAwait(false);
            try { CloseConnection(); selectedProcessId = requestedProcessId; }
            finally { gate.Release(); }
        }

        private void CloseConnection()
        {
            if (pipe != null) pipe.Dispose();
            pipe = null;
            connection = null;
        }

        public void Dispose() { CloseConnection(); }
    }
}
