/*
 * Keeps the signed-in user's planner status, unread total and an offset to the server clock, all
 * behind one lock. Start loads at once, again every minute, and on each session change. Each
 * refresh calls the API and passes the result to SetStatus, which also resets the unread total
 * through SetUnread. Live notices change the unread total between refreshes through
 * ApplyUnreadTotals. StatusChanged and UnreadChanged are raised outside the lock, on the thread
 * that made the change.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Account;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>
    /// The signed-in user's planner status (companies, running timer, unread count) and the
    /// server's clock, kept fresh for the whole program.
    /// </summary>
    internal sealed class TaskPlannerStatusService
    {
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromMinutes(1);

        private readonly TaskPlannerApiClient api;
        private readonly object syncRoot = new object();
        /// <summary>
        /// A non-null timer marks the service as started. The field also keeps the timer referenced
        /// so it keeps firing.
        /// </summary>
        private Timer refreshTimer;
        /// <summary>
        /// Server time minus local UTC, taken from the last status that had ServerTime; it stays
        /// zero until such a status arrives.
        /// </summary>
        private TimeSpan serverOffset;
        private TaskPlannerStatus status;
        private int unreadTotal;

        internal TaskPlannerStatusService(TaskPlannerApiClient api)
        {
            this.api = api ?? throw new ArgumentNullException(nameof(api));
        }

        public static TaskPlannerStatusService Current { get; } = new TaskPlannerStatusService(new TaskPlannerApiClient());

        public event EventHandler StatusChanged;
        public event EventHandler UnreadChanged;

        public TaskPlannerStatus Status
        {
            get { lock (syncRoot) { return status; } }
        }

        public int UnreadTotal
        {
            get { lock (syncRoot) { return unreadTotal; } }
        }

        /// <summary>
        /// Loads the status now, again every minute, and on every sign-in change.
        /// </summary>
        public void Start()
        {
            lock (syncRoot)
            {
                if (refreshTimer != null) { return; }
                // A due time of zero starts the first load at once on a thread-pool thread, then
                // once per RefreshInterval.
                refreshTimer = new Timer(state => RefreshInBackground(), null, TimeSpan.Zero, RefreshInterval);
            }
            // The return above makes sure this handler is added only once.
            AccountSessionService.Current.SessionChanged += (sender, e) => RefreshInBackground();
        }

        /// <summary>
        /// Signed out, the status is cleared without a request; a failed request keeps the last
        /// status.
        /// </summary>
        public async Task RefreshNowAsync(CancellationToken cancellationToken = default)
        {
            if (!AccountSessionService.Current.IsSignedIn())
            {
                SetStatus(null);
                return;
            }

            var result = await api.GetStatusAsync(cancellationToken).ConfigureAwait(false);
            if (result.IsSuccessful)
            {
                SetStatus(result.Value);
                return;
            }
            // An unauthenticated reply clears the status, just as a sign-out does.
            if (result.ErrorCode == TaskPlannerApiClient.UnauthenticatedErrorCode)
            {
                SetStatus(null);
                return;
            }
            // Any other failure keeps the last status and is only traced.
            Trace.TraceWarning("[PLANSTATUS-001] Task planner status could not be loaded. " + result.ErrorCode);
        }

        /// <summary>
        /// Now on the server's clock, as far as the last status told it.
        /// </summary>
        public DateTimeOffset GetServerNow()
        {
            // For example, if the server was 30 seconds ahead at the last status, the offset is
            // +30 s and this returns local UTC plus 30 s.
            lock (syncRoot) { return DateTimeOffset.UtcNow + serverOffset; }
        }

        public void ApplyUnreadTotals(TaskPlannerUnreadCounts counts)
        {
            if (counts == null) { return; }
            SetUnread(counts.UnreadTotal);
        }

        private void RefreshInBackground()
        {
            // Not awaited. The continuation runs only on a fault, so the exception is observed and
            // traced instead of lost.
            RefreshNowAsync().ContinueWith(
                task => Trace.TraceWarning("[PLANSTATUS-002] Task planner status refresh failed. " + task.Exception.GetBaseException().Message),
                TaskContinuationOptions.OnlyOnFaulted);
        }

        private void SetStatus(TaskPlannerStatus value)
        {
            lock (syncRoot)
            {
                // Staying signed out is no change.
                if (value == null && status == null) { return; }
                status = value;
                if (value != null && value.ServerTime.HasValue)
                {
                    // Measured when the reply is applied, so the offset also includes the delay
                    // since the server stamped its time.
                    serverOffset = value.ServerTime.Value - DateTimeOffset.UtcNow;
                }
            }
            StatusChanged?.Invoke(this, EventArgs.Empty);
            // Clearing the status also drops the unread total to 0.
            SetUnread(value == null ? 0 : value.UnreadNotificationsTotal);
        }

        private void SetUnread(int value)
        {
            lock (syncRoot)
            {
                // An equal value raises no UnreadChanged.
                if (unreadTotal == value) { return; }
                unreadTotal = value;
            }
            UnreadChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
