/*
 * Runs requests one at a time. Each ExecuteAsync call chains onto a shared tail task and then
 * takes a static semaphore before calling the execute delegate. ClearConversationState increments
 * a generation counter and cancels the token of every queued or running request. It then appends
 * the reset delegate to the same chain, so the reset runs after the work queued before it. A
 * request queued before a clear fails with OperationCanceledException when its turn comes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace ralroto.Services.Office {
    internal sealed class OfficeFileExecutor<TRequest> {
        /// <summary>
        /// A static field in a generic class, so there is one semaphore for each closed TRequest
        /// type, shared by all of its executors.
        /// </summary>
        private static readonly SemaphoreSlim Worker = new SemaphoreSlim(1, 1);
        private readonly Func<TRequest, CancellationToken, Dictionary<string, object>> execute;
        private readonly Action reset;
        /// <summary>
        /// Captured by each request when it is queued; a request runs only if the value is
        /// unchanged when its turn comes.
        /// </summary>
        private int generation;
        private readonly object stateLock = new object();
        private CancellationTokenSource conversationCancellation = new CancellationTokenSource();
        private Task tail = Task.CompletedTask;

        public OfficeFileExecutor(
            Func<TRequest, CancellationToken, Dictionary<string, object>> execute,
            Action reset
        ) {
            if (execute == null)
                throw new ArgumentNullException("execute");
            if (reset == null)
                throw new ArgumentNullException("reset");
            this.execute = execute;
            this.reset = reset;
        }

        public async Task<Dictionary<string, object>> ExecuteAsync(
            TRequest request,
            CancellationToken cancellationToken
        ) {
            CancellationTokenSource linked;
            int expected;
            Task<Dictionary<string, object>> work;
            lock (stateLock) {
                expected = generation;
                linked = CancellationTokenSource.CreateLinkedTokenSource(
                    cancellationToken,
                    conversationCancellation.Token
                );
                // The continuation runs whatever the outcome of the previous task, so one failed
                // request does not stop the later ones.
                work = tail.ContinueWith(
                    previous => ExecuteSerialized(request, linked.Token, expected),
                    CancellationToken.None,
                    TaskContinuationOptions.None,
                    TaskScheduler.Default
                );
                tail = work;
            }
            // The linked source is disposed only after the work has finished with its token.
            using (linked) {
                return await work.ConfigureAwait(false);
            }
        }

        private Dictionary<string, object> ExecuteSerialized(
            TRequest request,
            CancellationToken cancellationToken,
            int expectedGeneration
        ) {
            // If cancellation interrupts the wait, the semaphore was never taken, so the Release
            // in finally is correctly skipped.
            Worker.Wait(cancellationToken);
            try {
                cancellationToken.ThrowIfCancellationRequested();
                // For example, a request queued at generation 2 is rejected once a clear has
                // raised the value to 3, even if it never saw the cancelled token.
                if (expectedGeneration != Volatile.Read(ref generation))
                    throw new OperationCanceledException("The Office conversation changed.");
                return execute(request, cancellationToken);
            } finally {
                Worker.Release();
            }
        }

        public void ClearConversationState() {
            CancellationTokenSource previous;
            lock (stateLock) {
                Interlocked.Increment(ref generation);
                previous = conversationCancellation;
                conversationCancellation = new CancellationTokenSource();
                tail = tail.ContinueWith(
                    completed => ResetBridge(),
                    CancellationToken.None,
                    TaskContinuationOptions.None,
                    TaskScheduler.Default
                );
            }
            // Cancellation runs outside the lock, so callbacks registered on the token cannot run
            // while the lock is held.
            previous.Cancel();
            previous.Dispose();
        }

        private void ResetBridge() {
            // Waits without a token, so the reset is never skipped by cancellation.
            Worker.Wait();
            try {
                reset();
            } finally {
                Worker.Release();
            }
        }
    }
}
