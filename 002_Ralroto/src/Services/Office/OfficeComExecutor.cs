/*
 * Runs all Office COM work on a single background STA thread with a WPF Dispatcher. The thread is
 * created lazily and shared by every executor, because the field is static. Each request is queued
 * there with a token linked to both the caller's token and the current conversation token.
 * ClearConversationState bumps a generation number, cancels the old conversation token and queues
 * a bridge reset. Queued work compares generations, so requests queued before a clear do not run
 * against the new conversation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using ralroto.Models.Office;

namespace ralroto.Services.Office;
internal sealed class OfficeComExecutor {
    private static readonly Lazy<Dispatcher> Worker = new(CreateDispatcher);
    private readonly OfficeComBridge bridge;
    private readonly object stateLock = new();
    private CancellationTokenSource conversationCancellation = new();
    /// <summary>
    /// Incremented on every conversation clear. Queued work captures it and compares it before
    /// touching the bridge.
    /// </summary>
    private int generation;
    /// <summary>
    /// Set once a request has been queued, so a clear before any use neither starts the worker
    /// thread nor resets an unused bridge.
    /// </summary>
    private int hasExecuted;
    public OfficeComExecutor() : this(new OfficeComBridge()) { }
    internal OfficeComExecutor(OfficeComBridge bridge) => this.bridge = bridge ?? throw new ArgumentNullException(nameof(bridge));
    public async Task<Dictionary<string, object?>> ExecuteAsync(OfficeComRequest request, CancellationToken cancellationToken) {
        CancellationTokenSource linked;
        int expectedGeneration;
        Task<Dictionary<string, object?>> task;
        // The lock keeps the captured generation and the linked token consistent with a concurrent
        // ClearConversationState.
        lock (stateLock) {
            expectedGeneration = generation;
            hasExecuted = 1;
            linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, conversationCancellation.Token);
            task = Worker.Value.InvokeAsync(() => {
                linked.Token.ThrowIfCancellationRequested();
                // A clear can happen after queuing but before the work runs. Cancellation alone
                // may not have taken effect yet, so the generation is checked as well.
                if (expectedGeneration != Volatile.Read(ref generation)) throw new OperationCanceledException("The Office conversation changed.");
                return bridge.Execute(request, linked.Token);
            }, DispatcherPriority.Normal, linked.Token).Task;
        }
        // The linked source is disposed only after the dispatched work completes.
        using (linked) return await task.ConfigureAwait(false);
    }
    public void ClearConversationState() {
        CancellationTokenSource old;
        lock (stateLock) {
            Interlocked.Increment(ref generation);
            old = conversationCancellation;
            conversationCancellation = new CancellationTokenSource();
            // The reset is queued on the same thread, so it runs after work already queued there.
            if (hasExecuted != 0) Worker.Value.BeginInvoke((Action)ResetBridge, DispatcherPriority.Normal);
        }
        // Cancelling outside the lock keeps cancellation callbacks from running while stateLock is
        // held.
        old.Cancel(); old.Dispose();
    }
    /// <summary>
    /// Exceptions are swallowed so a failed reset does not propagate on the dispatcher thread.
    /// </summary>
    private void ResetBridge() { try { bridge.Reset(); } catch (Exception) { } }
    private static Dispatcher CreateDispatcher() {
        var ready = new TaskCompletionSource<Dispatcher>();
        // The thread runs Dispatcher.Run until process exit. As a background thread, it does not
        // keep the process alive.
        var thread = new Thread(() => { ready.SetResult(Dispatcher.CurrentDispatcher); Dispatcher.Run(); }) { IsBackground = true, Name = "RALROTO Office COM" };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        // Blocks until the new thread has published its dispatcher.
        return ready.Task.GetAwaiter().GetResult();
    }
}
