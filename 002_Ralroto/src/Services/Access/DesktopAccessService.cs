/*
 * Tracks how many model files the desktop app may load and keeps that limit in step with the
 * signed-in account's usage data, falling back to the free limit of 20. One shared instance holds
 * the limit and a revision counter under a lock, and every write to the limit bumps the revision.
 * Refreshes come from a one-minute timer or direct calls and run one at a time behind a semaphore.
 * Each refresh records the revision before its network call and applies the outcome only if no
 * other write happened meanwhile, so an ApplyUsage or SetFreeAccess made during the call wins. The
 * usage's credit source is also handed to WorkingAccountService.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;
using ralroto.Services.Account;
using ralroto.Services.Chat;

namespace ralroto.Services.Access
{
    internal sealed class DesktopAccessService
    {
        /// <summary>
        /// Used when there is no valid session, no usage data, a failed usage lookup, or a
        /// ModelLimit that is missing or not positive.
        /// </summary>
        public const int FreeModelLimit = 20;
        private static readonly TimeSpan RefreshInterval = TimeSpan.FromMinutes(1);
        private static readonly DesktopAccessService Instance = new DesktopAccessService();

        private readonly object syncRoot = new object();
        private readonly SemaphoreSlim refreshLock = new SemaphoreSlim(1, 1);
        private readonly ChatSessionStorage sessionStorage = new ChatSessionStorage();
        private readonly RalrotoChatService chatService = new RalrotoChatService(new ChatApiClient());

        /// <summary>
        /// Null means unlimited; it is read and written only while holding syncRoot.
        /// </summary>
        private int? modelLimit = FreeModelLimit;
        private System.Threading.Timer refreshTimer;
        /// <summary>
        /// Incremented on each write to modelLimit, so a refresh can tell whether another write
        /// landed while it awaited the usage request.
        /// </summary>
        private long accessRevision;

        private DesktopAccessService()
        {
        }

        public static DesktopAccessService Current { get { return Instance; } }

        public int? GetCurrentModelLimit()
        {
            lock (syncRoot)
            {
                return modelLimit;
            }
        }

        /// <summary>
        /// With a limit of 20 and 25 distinct paths, the first 20 in input order are kept; a null
        /// limit keeps all of them.
        /// </summary>
        public ralroto.Models.ModelLoadLimitResult ApplyModelLimit(string[] files)
        {
            return ModelLoadLimitService.Apply(files, GetCurrentModelLimit());
        }

        public void StartAutomaticRefresh()
        {
            lock (syncRoot)
            {
                // Later calls leave the one existing timer running.
                if (refreshTimer != null) return;
                // A zero due time fires the first refresh at once on a thread-pool thread, then
                // again every minute.
                refreshTimer = new System.Threading.Timer(RefreshTimerElapsed, null, TimeSpan.Zero, RefreshInterval);
            }
        }

        public async Task RefreshAsync(ChatLoginSession session, CancellationToken cancellationToken)
        {
            // If cancellation happens while waiting, this throws before the try, so the finally
            // never releases a slot it did not take.
            await refreshLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await RefreshLockedAsync(session, cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                refreshLock.Release();
            }
        }

        public void ApplyUsage(ChatUsageInfo usage)
        {
            int? limit = GetModelLimit(usage);
            lock (syncRoot)
            {
                modelLimit = limit;
                accessRevision++;
            }

            // Runs outside the lock, after the limit and revision are updated.
            SetWorkingAccount(usage);
        }

        public void SetFreeAccess()
        {
            lock (syncRoot)
            {
                modelLimit = FreeModelLimit;
                accessRevision++;
            }

            SetWorkingAccount(null);
        }

        private static void SetWorkingAccount(ChatUsageInfo usage)
        {
            WorkingAccountService.Current.SetCreditSource(usage == null ? null : usage.CreditSource);
        }

        private async Task RefreshLockedAsync(ChatLoginSession session, CancellationToken cancellationToken)
        {
            if (session == null || !session.IsValid())
            {
                SetFreeAccess();
                return;
            }

            // Taken before the await so a write made during the request makes the revisions differ
            // and this result is discarded.
            long revision = GetAccessRevision();
            ChatOperationResult<ChatUsageInfo> result = await chatService.GetUsageAsync(session, cancellationToken).ConfigureAwait(false);
            if (result.IsSuccessful)
            {
                ApplyUsageIfCurrent(result.Value, revision);
                return;
            }

            // On failure the limit drops to free, but the working account's credit source is left
            // as it was.
            SetFreeAccessIfCurrent(revision);
        }

        internal static int? GetModelLimit(ChatUsageInfo usage)
        {
            if (usage == null) return FreeModelLimit;
            // Only an explicit true means unlimited; false or null falls through to the numeric
            // limit.
            if (usage.IsDesktopModelUploadsUnlimited == true) return null;
            // ModelLimit 5 gives 5, while 0, -3 or null give 20.
            return usage.ModelLimit.HasValue && usage.ModelLimit.Value > 0 ? usage.ModelLimit.Value : FreeModelLimit;
        }

        private long GetAccessRevision()
        {
            lock (syncRoot)
            {
                return accessRevision;
            }
        }

        private void ApplyUsageIfCurrent(ChatUsageInfo usage, long revision)
        {
            lock (syncRoot)
            {
                // A newer write has already replaced the value this refresh was based on.
                if (accessRevision != revision) return;
                modelLimit = GetModelLimit(usage);
                accessRevision++;
            }

            SetWorkingAccount(usage);
        }

        private void SetFreeAccessIfCurrent(long revision)
        {
            lock (syncRoot)
            {
                if (accessRevision != revision) return;
                modelLimit = FreeModelLimit;
                accessRevision++;
            }
        }

        private void RefreshTimerElapsed(object state)
        {
            // The returned task is not awaited; failures are caught inside the called method.
            RefreshCurrentSessionSafelyAsync();
        }

        private async Task RefreshCurrentSessionSafelyAsync()
        {
            try
            {
                var session = sessionStorage.Load();
                await RefreshAsync(session, CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Any failure while loading the session or refreshing resets the app to free
                // access and clears the credit source.
                SetFreeAccess();
            }
        }
    }
}
