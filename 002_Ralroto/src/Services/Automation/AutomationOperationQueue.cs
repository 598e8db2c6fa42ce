/*
 * Runs the desktop operations of one session strictly one after another, first in, first out.
 * TryEnqueue wraps each action in an AutomationOperation and either claims the single running slot
 * or appends it to the waiting list. When a running action ends, the finally block in RunAsync
 * calls StartNext, which records the finished entry and starts the head of the waiting list. Every
 * known operation sits in entries so callers can poll or cancel it by id, and finished entries are
 * pruned by age and count. All list, dictionary and running-slot changes happen under sync, while
 * operations are started outside it.
 */
namespace ralroto.Services.Automation
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs desktop operations for one session one at a time, so later calls can
    /// rely on every earlier operation's effects and no caller can starve others.
    /// </summary>
    internal sealed class AutomationOperationQueue
    {
        /// <summary>
        /// Only waiting entries count toward this limit, so a session can hold six live operations:
        /// one running and five queued.
        /// </summary>
        internal const int MaxWaitingOperations = 5;
        /// <summary>
        /// Finished results are pruned only when both limits are passed. With 23 finished entries
        /// whose oldest three are past ResultRetention, three are removed and the newest 20 stay
        /// whatever their age.
        /// </summary>
        internal const int MinRetainedResults = 20;
        internal static readonly TimeSpan ResultRetention = TimeSpan.FromMinutes(10);
        private readonly object sync = new object();
        /// <summary>
        /// Holds every operation this queue knows about, whether running, waiting or finished,
        /// until Forget, pruning or CloseAsync removes it.
        /// </summary>
        private readonly Dictionary<string, QueueEntry> entries =
            new Dictionary<string, QueueEntry>(StringComparer.Ordinal);
        /// <summary>
        /// First in, first out: the first node is queue position 1 and is the next to start.
        /// </summary>
        private readonly LinkedList<QueueEntry> waiting = new LinkedList<QueueEntry>();
        /// <summary>
        /// Kept in the order AddCompleted is called, so the oldest finished entry is always first,
        /// which is what RemoveExpiredResults relies on.
        /// </summary>
        private readonly LinkedList<QueueEntry> completed = new LinkedList<QueueEntry>();
        private readonly Func<DateTime> getUtcNow;
        private readonly TimeSpan initialWait;
        /// <summary>
        /// Null when nothing runs. It is read and written only under sync.
        /// </summary>
        private QueueEntry running;

        /// <summary>Creates a production queue using the shared handle wait.</summary>
        public AutomationOperationQueue()
            : this(() => DateTime.UtcNow, AutomationOperation.InitialWait)
        {
        }

        /// <summary>Creates a queue with injected time and wait for deterministic tests.</summary>
        public AutomationOperationQueue(Func<DateTime> getUtcNow, TimeSpan initialWait)
        {
            this.getUtcNow = getUtcNow ?? throw new ArgumentNullException("getUtcNow");
            this.initialWait = initialWait;
        }

        /// <summary>Queues or immediately starts one operation.</summary>
        public bool TryEnqueue(Func<AutomationOperation, CancellationToken, Task<object>> action,
            CancellationToken token, out AutomationOperation operation)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            QueueEntry next;
            lock (this.sync)
            {
                operation = null;
                // Pruning here lets expired results leave even when nobody polls.
                this.RemoveExpiredResults();
                // Rejects only when the running slot is taken and five entries already wait. An
                // idle queue always accepts.
                if (this.running != null && this.waiting.Count >= MaxWaitingOperations)
                {
                    return false;
                }

                // The operation's cancellation is linked to the caller's token, so cancelling that
                // token also cancels this operation.
                next = new QueueEntry(new AutomationOperation(token), action);
                this.entries.Add(next.Operation.Id, next);
                operation = next.Operation;
                if (this.running != null)
                {
                    this.waiting.AddLast(next);
                    // A newly queued entry gets its 1-based position, for example 3 when two
                    // entries already wait.
                    this.UpdateQueuePositions();
                    return true;
                }
                // The running slot is claimed under the lock, so a concurrent enqueue sees it and
                // queues behind this entry.
                this.running = next;
            }

            // Starting after the lock is released keeps the caller's action from running while the
            // queue lock is held.
            this.Start(next);
            return true;
        }

        /// <summary>Waits for a short response, falling back to a polling handle.</summary>
        public async Task<object> GetInitialResultAsync(AutomationOperation operation)
        {
            await Task.WhenAny(operation.Completion, Task.Delay(this.initialWait)).ConfigureAwait(false);
            // IsCompleted is read before GetResult, so the entry is forgotten only when the
            // returned value is surely terminal. If it completes in between, the entry stays
            // pollable.
            bool terminal = operation.IsCompleted;
            object result = operation.GetResult();
            if (terminal)
            {
                // The caller already holds the terminal result, so the entry is removed and its
                // operation disposed.
                this.Forget(operation.Id);
            }
            return result;
        }

        private void Start(QueueEntry entry)
        {
            // AutomationOperation.Start throws if the operation was already started or cancelled,
            // which is why entries leave waiting before they are started.
            entry.Operation.Start(token => this.RunAsync(entry, token));
        }

        private async Task<object> RunAsync(QueueEntry entry, CancellationToken token)
        {
            try
            {
                return await entry.Action(entry.Operation, token).ConfigureAwait(false);
            }
            finally
            {
                // Runs on success, failure and cancellation alike. The successor is started here,
                // before the finished operation's own completion result is set.
                this.StartNext(entry);
            }
        }

        private void StartNext(QueueEntry finished)
        {
            QueueEntry next = null;
            lock (this.sync)
            {
                // Clears the slot only if it still belongs to this entry, so a newer running entry
                // is not dropped.
                if (ReferenceEquals(this.running, finished))
                {
                    this.running = null;
                }
                this.AddCompleted(finished);
                if (this.waiting.Count > 0)
                {
                    next = this.waiting.First.Value;
                    this.waiting.RemoveFirst();
                    this.running = next;
                    // Renumbers the rest after promotion: positions 1, 2, 3 become 1, 2.
                    this.UpdateQueuePositions();
                }
                this.RemoveExpiredResults();
            }
            if (next != null)
            {
                this.Start(next);
            }
        }

        private void UpdateQueuePositions()
        {
            int position = 0;
            foreach (QueueEntry entry in this.waiting)
            {
                // SetQueuePosition also resets each entry's state to queued and its waiting
                // message.
                entry.Operation.SetQueuePosition(++position);
            }
        }

        /// <summary>Returns a session-owned status or terminal result.</summary>
        public bool TryGetResult(string id, out object result)
        {
            lock (this.sync)
            {
                this.RemoveExpiredResults();
                QueueEntry entry;
                // A null id is looked up as the empty string, which never matches the 32-character
                // Guid ids. Unlike GetInitialResultAsync, a terminal result read here is not
                // forgotten.
                result = this.entries.TryGetValue(id ?? "", out entry) ? entry.Operation.GetResult() : null;
                return result != null;
            }
        }

        /// <summary>Cancels one waiting or running operation in this session only.</summary>
        public bool TryCancel(string id, out object result)
        {
            QueueEntry entry;
            lock (this.sync)
            {
                result = null;
                if (!this.entries.TryGetValue(id ?? "", out entry))
                {
                    return false;
                }
                // Succeeds only for an entry that is still queued. Running and finished entries
                // fall through to Cancel below.
                if (this.waiting.Remove(entry))
                {
                    // A queued entry is completed as cancelled and moved to the finished list
                    // without ever running its action.
                    entry.Operation.CancelBeforeStart();
                    this.AddCompleted(entry);
                    this.UpdateQueuePositions();
                }
            }
            // Called outside the lock. For a finished entry it only returns the stored result. For
            // a running one it signals the token and returns a pending handle.
            result = entry.Operation.Cancel();
            return true;
        }

        /// <summary>Cancels active and queued work during session teardown.</summary>
        public async Task CloseAsync()
        {
            AutomationOperation active;
            lock (this.sync)
            {
                foreach (QueueEntry entry in this.waiting)
                {
                    // These entries are completed as cancelled but not added to completed. They
                    // stay in entries until the disposal loop below.
                    entry.Operation.CancelBeforeStart();
                }
                this.waiting.Clear();
                active = this.running == null ? null : this.running.Operation;
            }
            if (active != null)
            {
                active.Cancel();
                // AutomationOperation only ever sets a result on its completion, so this await
                // waits for the action to end without throwing.
                await active.Completion.ConfigureAwait(false);
            }
            lock (this.sync)
            {
                foreach (QueueEntry entry in this.entries.Values)
                {
                    // Disposing also cancels each operation's linked token.
                    entry.Operation.Dispose();
                }
                this.entries.Clear();
                this.completed.Clear();
            }
        }

        private void AddCompleted(QueueEntry entry)
        {
            // Uses the injected clock, so tests can control retention.
            entry.CompletedAt = this.getUtcNow();
            this.completed.AddLast(entry);
        }

        private void RemoveExpiredResults()
        {
            DateTime now = this.getUtcNow();
            while (this.completed.Count > MinRetainedResults &&
                   now - this.completed.First.Value.CompletedAt > ResultRetention)
            {
                this.Remove(this.completed.First.Value);
            }
        }

        /// <summary>
        /// Takes the lock itself because GetInitialResultAsync calls it outside any lock.
        /// </summary>
        private void Forget(string id)
        {
            lock (this.sync)
            {
                QueueEntry entry;
                if (this.entries.TryGetValue(id, out entry))
                {
                    this.Remove(entry);
                }
            }
        }

        private void Remove(QueueEntry entry)
        {
            this.entries.Remove(entry.Operation.Id);
            this.completed.Remove(entry);
            entry.Operation.Dispose();
        }

        /// <summary>
        /// Pairs an operation with the action it will run. CompletedAt keeps its default value
        /// until AddCompleted stamps it.
        /// </summary>
        private sealed class QueueEntry
        {
            public QueueEntry(AutomationOperation operation,
                              Func<AutomationOperation, CancellationToken, Task<object>> action)
            {
                this.Operation = operation;
                this.Action = action;
            }

            public AutomationOperation Operation { get; }
            public Func<AutomationOperation, CancellationToken, Task<object>> Action { get; }
            public DateTime CompletedAt { get; set; }
        }
    }
}
