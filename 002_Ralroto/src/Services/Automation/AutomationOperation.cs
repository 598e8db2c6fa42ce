namespace ralroto.Services.Automation
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Bounded in-memory handle for a desktop operation that may exceed the
    /// deliberately short loopback HTTP timeout.
    /// </summary>
    internal sealed class AutomationOperation : IDisposable
    {
        /// <summary>
        /// 750 ms is the initial wait; a slower operation is answered with a pending handle.
        /// </summary>
        internal static readonly TimeSpan InitialWait = TimeSpan.FromMilliseconds(750);
        private readonly object sync = new object();
        private readonly TaskCompletionSource<object> completion =
            new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly CancellationTokenSource cancellation;
        private bool started;
        private string state = "queued";
        private string message = "";
        private int queuePosition;

        /// <summary>Creates an operation whose cancellation follows an owner token.</summary>
        public AutomationOperation(CancellationToken token)
        {
            this.Id = Guid.NewGuid().ToString("N");
            // Linked to the caller's token, so either caller cancellation or Cancel stops the
            // action.
            this.cancellation = CancellationTokenSource.CreateLinkedTokenSource(token);
        }

        /// <summary>Gets the session-local identifier used for polling.</summary>
        public string Id { get; }

        /// <summary>Gets whether a terminal result is already available.</summary>
        public bool IsCompleted
        {
            get { return this.completion.Task.IsCompleted; }
        }

        /// <summary>Gets the terminal completion task.</summary>
        public Task Completion
        {
            get { return this.completion.Task; }
        }

        private bool IsStarted
        {
            get { lock (this.sync) { return this.started; } }
        }

        /// <summary>Starts application execution with this operation's cancellation.</summary>
        public void Start(Func<CancellationToken, Task<object>> action)
        {
            // MarkStarted throws on a second start, so each operation runs its action at most
            // once.
            this.MarkStarted();
            // Deliberately not awaited. The outcome, including exceptions, is delivered through
            // the completion source.
            this.RunAsync(action);
        }

        /// <summary>Completes an operation whose execution never started.</summary>
        public void CancelBeforeStart()
        {
            // Also marks the operation started, so a later Start throws instead of running a
            // cancelled operation.
            this.MarkStarted();
            this.completion.TrySetResult(CreateFailure(
                "cancelled",
                "[AUTOOP-004] Queued operation was cancelled before it started."));
        }

        private void MarkStarted()
        {
            lock (this.sync)
            {
                if (this.started)
                {
                    throw new InvalidOperationException("[AUTOOP-001] Operation already started.");
                }
                this.started = true;
                // Once started, the queue position and queue message no longer apply and are
                // cleared.
                this.queuePosition = 0;
                this.message = "";
            }
        }

        private async Task RunAsync(Func<CancellationToken, Task<object>> action)
        {
            object result;
            try
            {
                // Cancellation and any other exception both become a terminal payload, so a
                // failure never faults the completion task.
                result = await action(this.cancellation.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                result = CreateFailure(
                    "cancelled",
                    "[AUTOOP-002] Operation cancelled. Inspect state if execution had started.");
            }
            catch (Exception exception)
            {
                // Only the exception type name is exposed to callers, never its message.
                result = CreateFailure(
                    "failed",
                    "[AUTOOP-003] Desktop operation failed: " + exception.GetType().Name);
            }
            // TrySet, because CancelBeforeStart may already have completed the task.
            this.completion.TrySetResult(result);
        }

        /// <summary>Signals cancellation and releases the token after completion.</summary>
        public void Dispose()
        {
            // Cancels first so a running action sees the signal before the source is released.
            this.cancellation.Cancel();
            if (this.IsCompleted || !this.IsStarted)
            {
                // Neither state has an execution loop that can consume this
                // token, so releasing it cannot race a cancellation callback.
                this.cancellation.Dispose();
                return;
            }
            // Windows task cancellation is inherently best-effort and terminal
            // task state may lag. Keep the linked source alive until completion
            // so an in-flight operation still receives process shutdown.
            this.completion.Task.ContinueWith(
                completed => this.cancellation.Dispose(),
                TaskScheduler.Default);
        }

        /// <summary>Updates polling metadata without changing handle ownership.</summary>
        public void SetState(string value, string detail = "")
        {
            lock (this.sync)
            {
                this.state = value;
                this.message = detail;
            }
        }

        /// <summary>Shows a truthful queue position while preserving "pending".</summary>
        public void SetQueuePosition(int position)
        {
            lock (this.sync)
            {
                this.state = "queued";
                this.message = "Waiting for earlier operations of this session.";
                this.queuePosition = position;
            }
        }

        /// <summary>Waits briefly and returns a pending handle instead of stalling the HTTP server.</summary>
        public async Task<object> GetInitialResultAsync()
        {
            await Task.WhenAny(this.completion.Task, Task.Delay(InitialWait)).ConfigureAwait(false);
            return this.GetResult();
        }

        /// <summary>Returns pending status or the terminal tool result.</summary>
        public object GetResult()
        {
            // A completed task always holds a result, because RunAsync and CancelBeforeStart never
            // set a fault, so GetResult does not block or throw here.
            if (this.IsCompleted)
            {
                return this.completion.Task.GetAwaiter().GetResult();
            }
            lock (this.sync)
            {
                var handle = new Dictionary<string, object>
                {
                    { "operation_id", this.Id },
                    { "state", this.state },
                    { "message", this.message }
                };
                // Positions start at 1; 0 means not waiting, and the field is then omitted.
                if (this.queuePosition > 0)
                {
                    handle["queue_position"] = this.queuePosition;
                }
                // Pending handles have a null result and a null error, unlike terminal payloads.
                return new { status = "pending", operation = handle, error = (object)null };
            }
        }

        /// <summary>Requests cancellation without claiming COM side effects stopped.</summary>
        public object Cancel()
        {
            // A completed operation keeps its terminal result; cancel then only reports it.
            if (!this.IsCompleted)
            {
                this.SetState(
                    "cancellation_requested",
                    "A started COM operation may finish; inspect its final result.");
                this.cancellation.Cancel();
            }
            return this.GetResult();
        }

        private static object CreateFailure(string status, string message)
        {
            return new { status, result = (object)null, error = new { message } };
        }
    }
}
