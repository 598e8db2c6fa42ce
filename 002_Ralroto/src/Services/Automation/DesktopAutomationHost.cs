/*
 * Serves desktop automation requests over a named pipe whose name comes from the current process
 * id, so each running instance listens on its own pipe. Start subscribes to account session
 * changes and starts two background tasks: a listener loop that accepts clients, and a tool
 * catalog refresh that runs again on every session change. Each client gets its own
 * DesktopAutomationSession. Its requests arrive as text lines, are answered one after another, and
 * the session is closed when the client leaves. Dispose cancels the shared stopping token, which
 * ends the listener and disposes any open pipes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ralroto.Services.Account;
using ralroto.Services.Chat;

namespace ralroto.Services.Automation {
  internal sealed class DesktopAutomationHost : IDisposable {
    private readonly IWin32Window owner;
    /// <summary>
    /// Gate for status and execute; passing null makes the host always report itself ready.
    /// </summary>
    private readonly Func<Boolean> isReady;
    private readonly String pipeName;
    private readonly CancellationTokenSource stopping =
        new CancellationTokenSource();
    private readonly List<Task> connections = new List<Task>();
    /// <summary>
    /// Zero until Start runs; Interlocked.Exchange sets it to 1, so a second Start call does
    /// nothing.
    /// </summary>
    private Int32 started;

    public DesktopAutomationHost(IWin32Window owner, Func<Boolean> isReady = null) {
      this.owner = owner;
      this.isReady = isReady ?? (() => true);
      pipeName = AutomationPipeIdentity.GetName(
          Process.GetCurrentProcess().Id);
    }

    public void Start() {
      if (Interlocked.Exchange(ref started, 1) != 0) return;
      AccountSessionService.Current.SessionChanged += OnSessionChanged;
      Task.Run(() => ListenAsync());
      Task.Run(() => RefreshCatalogAsync());
    }

    private async Task ListenAsync() {
      try {
        while (!stopping.IsCancellationRequested) {
          NamedPipeServerStream pipe = CreatePipe();
          try {
            // A new server instance is created for each client; if waiting fails or is cancelled,
            // the unused instance is disposed here because no connection task owns it.
            await pipe.WaitForConnectionAsync(stopping.Token).
                ConfigureAwait(false);
          } catch {
            pipe.Dispose();
            throw;
          }
          // The connection task is not awaited, so the loop creates the next instance at once and
          // several clients can be served together.
          var connection = HandleConnectionAsync(pipe);
          connections.RemoveAll(task => task.IsCompleted);
          connections.Add(connection);
        }
      } catch (OperationCanceledException) {
      } catch (Exception ex) {
        Trace.TraceError("[AUTOHOST-001] Desktop automation listener stopped: " +
            ex.GetType().Name);
      }
    }

    private NamedPipeServerStream CreatePipe() {
      PipeSecurity security = new PipeSecurity();
      // Inherited rules are dropped so only the two rules below apply: full control for the
      // current user and an explicit deny for network logons.
      security.SetAccessRuleProtection(isProtected: true,
          preserveInheritance: false);
      using (WindowsIdentity current = WindowsIdentity.GetCurrent()) {
        security.AddAccessRule(new PipeAccessRule(current.User,
            PipeAccessRights.FullControl, AccessControlType.Allow));
      }
      security.AddAccessRule(new PipeAccessRule(
          new SecurityIdentifier(WellKnownSidType.NetworkSid, null),
          PipeAccessRights.FullControl, AccessControlType.Deny));
      // MaxAllowedServerInstances lets a new instance with the same name open while earlier
      // clients are still connected.
      return new NamedPipeServerStream(pipeName, PipeDirection.InOut,
          NamedPipeServerStream.MaxAllowedServerInstances,
          PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 8192, 8192,
          security);
    }

    private async Task HandleConnectionAsync(NamedPipeServerStream pipe) {
      var session = new DesktopAutomationSession(owner);
      using (pipe)
      using (var disconnected = CancellationTokenSource.
          CreateLinkedTokenSource(stopping.Token))
      using (stopping.Token.Register(() => pipe.Dispose())) {
        var connection = new JsonLineConnection(pipe, pipe);
        Task pending = Task.CompletedTask;
        try {
          // The loop ends once a read yields no string. The previous response is awaited before
          // the next one starts, so replies keep request order while the next line is read in
          // parallel.
          while (await connection.ReadAsync(disconnected.Token).
              ConfigureAwait(false) is String line) {
            await pending.ConfigureAwait(false);
            pending = RespondAsync(session, connection, line, disconnected.Token);
          }
        } catch (Exception ex) when (IsConnectionException(ex)) {
          if (ex is not OperationCanceledException && !stopping.IsCancellationRequested)
            Trace.TraceWarning("[AUTOHOST-002] Desktop automation connection " +
                "closed: " + ex.GetType().Name);
        } finally {
          // Cancelling first tells a running response to stop before FinishSessionAsync waits for
          // it and closes the session.
          disconnected.Cancel();
          await FinishSessionAsync(session, pending).ConfigureAwait(false);
        }
      }
    }

    private async Task RespondAsync(DesktopAutomationSession session,
        JsonLineConnection connection, String line, CancellationToken token) {
      Object response;
      try {
        // The operation field selects the handler; an unknown name produces a failed reply rather
        // than an exception.
        var request = AutomationJson.Parse(line);
        String operation = JsonObjectReader.GetString(request, "operation");
        Object data;
        if (operation == "catalog") data =
          DesktopToolCatalogService.Current.GetCatalog().Data;
        else if (operation == "status") data = new {
          ready = isReady(),
          access = AssistantAccessPolicy.HasFullAccess ? "full_access" : "confirm"
        };
        else if (operation == "execute") data = isReady()
          ? await session.StartAsync(request, token).ConfigureAwait(false)
          : CreateError("[AUTOHOST-007] RALROTO is starting. Complete its startup " +
              "dialog before executing tools.");
        else if (operation == "operation_status" ||
            operation == "cancel_operation")
          data = session.GetOperationResult(
              JsonObjectReader.GetString(request, "operation_id"),
              operation == "cancel_operation");
        else data = CreateError("Unknown desktop automation operation.");
        response = data;
      } catch (OperationCanceledException) {
        // A cancelled request writes nothing back to the client.
        return;
      } catch (Exception ex) {
        Trace.TraceWarning("[AUTOHOST-003] Desktop automation command failed: " +
            ex.GetType().Name);
        // The client sees only the exception type name, not its message.
        response = CreateError("Desktop command failed (" + ex.GetType().Name +
            ").");
      }
      await connection.WriteAsync(response, token).ConfigureAwait(false);
    }

    private static async Task FinishSessionAsync(
        DesktopAutomationSession session, Task pending) {
      // A failure in the last response is logged and does not prevent the session from being
      // closed.
      try { await pending.ConfigureAwait(false); } catch (Exception ex) {
        Trace.TraceWarning("[AUTOHOST-004] Desktop automation session ended: " +
            ex.GetType().Name);
      }
      try { await session.CloseAsync().ConfigureAwait(false); } catch (Exception ex) {
        Trace.TraceWarning("[AUTOHOST-006] Could not release desktop session " +
            "state: " + ex.GetType().Name);
      }
    }

    private async Task RefreshCatalogAsync() {
      try {
        await DesktopToolCatalogService.Current.RefreshAsync(
            AccountSessionService.Current.GetCurrentSession(),
            stopping.Token).ConfigureAwait(false);
      } catch (OperationCanceledException) {
      } catch (Exception ex) {
        Trace.TraceWarning("[AUTOHOST-005] Could not refresh desktop automation " +
            "metadata: " + ex.GetType().Name);
      }
    }

    private void OnSessionChanged(Object sender, EventArgs args) {
      Task.Run(() => RefreshCatalogAsync());
    }

    private static Boolean IsConnectionException(Exception exception) {
      return exception is System.IO.IOException or OperationCanceledException or
          ObjectDisposedException or ArgumentException;
    }

    private static Object CreateError(String message) {
      // Every error reply has this shape: status "failed", null data, and an error object holding
      // the message.
      return new { status = "failed", data = (Object)null, error = new { message } };
    }

    public void Dispose() {
      // Only unsubscribes and cancels; it does not wait for the listener or connection tasks to
      // finish.
      AccountSessionService.Current.SessionChanged -= OnSessionChanged;
      stopping.Cancel();
    }
  }
}
