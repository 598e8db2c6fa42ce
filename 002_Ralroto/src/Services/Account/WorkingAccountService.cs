/*
 * Holds the working account's credit source in memory and talks to the server to list accounts and
 * switch between them. SetCreditSource stores the latest source and raises Changed only when the
 * account identity differs. GetAccountCaption combines that source with the signed-in email from
 * AccountSessionService. Server calls read the shared session, fail locally when it is missing or
 * invalid, and clear it when the server replies UNAUTHENTICATED. A successful switch applies the
 * returned usage to DesktopAccessService.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;
using ralroto.Services.Chat;
using ralroto.Services.Localization;

namespace ralroto.Services.Account
{
    /// <summary>
    /// Owns the desktop working Account selection, change events, and server operations.
    /// </summary>
    internal sealed class WorkingAccountService
    {
        public const string UnauthenticatedErrorCode = "UNAUTHENTICATED";

        private static readonly WorkingAccountService InstanceValue = new WorkingAccountService();

        private readonly object syncRoot = new object();
        private readonly RalrotoChatService chatService = new RalrotoChatService(new ChatApiClient());
        /// <summary>
        /// Guarded by syncRoot; it starts null and is not persisted here, so it stays empty after
        /// each start until SetCreditSource is called.
        /// </summary>
        private ChatCreditSourceInfo creditSource;

        private WorkingAccountService()
        {
        }

        public static WorkingAccountService Current
        {
            get { return InstanceValue; }
        }

        public event EventHandler Changed;

        public ChatCreditSourceInfo GetCreditSource()
        {
            lock (syncRoot)
            {
                return creditSource;
            }
        }

        public string GetAccountCaption()
        {
            AccountSessionService accountSession = AccountSessionService.Current;
            string email = accountSession.GetEmail();
            if (!accountSession.IsSignedIn() || email.Length == 0)
            {
                return string.Empty;
            }

            string businessName = GetBusinessAccountName();
            return businessName.Length == 0 ? email : email + " (" + businessName + ")";
        }

        private string GetBusinessAccountName()
        {
            ChatCreditSourceInfo source = GetCreditSource();
            return source == null || !source.IsBusinessAccount
                ? string.Empty
                : (source.BusinessAccountName ?? string.Empty).Trim();
        }

        public void SetCreditSource(ChatCreditSourceInfo source)
        {
            bool changed;
            lock (syncRoot)
            {
                // Compared and replaced under one lock, so two concurrent setters cannot both miss
                // a change. The new instance is stored even when it counts as the same account,
                // but Changed is raised outside the lock and only on a difference.
                changed = !IsSameAccount(creditSource, source);
                creditSource = source;
            }
            if (changed) RaiseChanged();
        }

        internal static bool IsSameAccount(
            ChatCreditSourceInfo first,
            ChatCreditSourceInfo second)
        {
            // Both null counts as the same account, and exactly one null as different.
            if (first == null || second == null)
            {
                return ReferenceEquals(first, second);
            }

            // Identity is type, business id and exact-case name, so a renamed business also counts
            // as a change.
            return first.Type == second.Type
                && first.BusinessAccountId == second.BusinessAccountId
                && string.Equals(first.BusinessAccountName, second.BusinessAccountName, StringComparison.Ordinal);
        }

        private void RaiseChanged()
        {
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public async Task<ChatOperationResult<ChatBusinessAccountOverview>> GetAccountsAsync(
            CancellationToken cancellationToken)
        {
            ChatLoginSession session = AccountSessionService.Current.GetCurrentSession();
            if (!IsValid(session))
            {
                return CreateSignedOutFailure<ChatBusinessAccountOverview>();
            }

            ChatOperationResult<ChatBusinessAccountOverview> result = await chatService.GetBusinessAccountsAsync(
                    session, cancellationToken)
                .ConfigureAwait(false);
            ClearSessionIfUnauthenticated(result.ErrorCode);
            return result;
        }

        public async Task<ChatOperationResult<ChatUsageInfo>> SwitchAsync(
            string creditSourceType,
            int? businessAccountId,
            CancellationToken cancellationToken)
        {
            ChatLoginSession session = AccountSessionService.Current.GetCurrentSession();
            if (!IsValid(session))
            {
                return CreateSignedOutFailure<ChatUsageInfo>();
            }

            ChatOperationResult<ChatUsageInfo> result = await chatService.SwitchCreditSourceAsync(
                    session,
                    creditSourceType,
                    businessAccountId,
                    cancellationToken)
                .ConfigureAwait(false);
            // Only usage is applied here; this method does not update the stored credit source.
            if (result.IsSuccessful)
            {
                ralroto.Services.Access.DesktopAccessService.Current.ApplyUsage(result.Value);
            }
            ClearSessionIfUnauthenticated(result.ErrorCode);
            return result;
        }

        private static bool IsValid(ChatLoginSession session)
        {
            return session != null && session.IsValid();
        }

        private static ChatOperationResult<T> CreateSignedOutFailure<T>()
        {
            return ChatOperationResult<T>.Failure(
                LocalizationText.Common("MenuSignIn", "Sign in"), UnauthenticatedErrorCode);
        }

        private static void ClearSessionIfUnauthenticated(string errorCode)
        {
            if (errorCode == UnauthenticatedErrorCode)
            {
                AccountSessionService.Current.ClearSession();
            }
        }
    }
}
