/*
 * Keeps the single desktop sign-in session in memory and on disk, and is where login,
 * registration, Google sign-in and sign-out change it. Each successful sign-in result goes through
 * SetSignedInSessionAsync, which stores the session and then refreshes desktop access. Clearing
 * goes through SetSession(null), which also drops access to free access. Every change raises
 * SessionChanged after the field and storage are updated. Other services read the session through
 * GetCurrentSession and call ClearSession when the server rejects the token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;
using ralroto.Services.Chat;

namespace ralroto.Services.Account
{
    /// <summary>
    /// Desktop sign-in authority shared by chat and account.
    /// </summary>
    internal sealed class AccountSessionService
    {
        /// <summary>
        /// The one shared instance behind Current; its constructor reads the saved session from
        /// storage.
        /// </summary>
        private static readonly AccountSessionService InstanceValue = new AccountSessionService();

        private readonly object syncRoot = new object();
        private readonly ChatSessionStorage sessionStorage = new ChatSessionStorage();
        private readonly RalrotoChatService chatService = new RalrotoChatService(new ChatApiClient());
        /// <summary>
        /// Guarded by syncRoot; null means signed out.
        /// </summary>
        private ChatLoginSession currentSession;

        private AccountSessionService()
        {
            currentSession = sessionStorage.Load();
        }

        public static AccountSessionService Current
        {
            get { return InstanceValue; }
        }

        public event EventHandler SessionChanged;

        public ChatLoginSession GetCurrentSession()
        {
            lock (syncRoot)
            {
                return currentSession;
            }
        }

        public bool IsSignedIn()
        {
            ChatLoginSession session = GetCurrentSession();
            return session != null && session.IsValid();
        }

        public string GetEmail()
        {
            ChatLoginSession session = GetCurrentSession();
            // Returns an empty string rather than null when there is no session or no email, so
            // callers can test Length directly.
            return (session == null ? null : session.Email) ?? string.Empty;
        }

        public void ClearSession()
        {
            SetSession(null);
        }

        public async System.Threading.Tasks.Task<ralroto.Services.Chat.ChatOperationResult<ralroto.Models.Chat.ChatLoginSession>> LoginAsync(
            string email,
            string password,
            bool keepSignedIn,
            CancellationToken cancellationToken)
        {
            // ConfigureAwait(true) resumes on the caller's context, so SetSession and the
            // SessionChanged handlers run there, which is the UI thread when called from one.
            ChatOperationResult<ChatLoginSession> result = await chatService.LoginAsync(
                    email,
                    password,
                    keepSignedIn,
                    cancellationToken)
                .ConfigureAwait(true);
            await SetSignedInSessionAsync(result, cancellationToken).ConfigureAwait(true);
            return result;
        }

        public async System.Threading.Tasks.Task<ralroto.Services.Chat.ChatOperationResult<ralroto.Models.Chat.ChatLoginSession>> RegisterAsync(
            string name,
            string email,
            string password,
            string passwordConfirmation,
            bool keepSignedIn,
            CancellationToken cancellationToken)
        {
            ChatOperationResult<ChatLoginSession> result = await chatService.RegisterAsync(
                    name,
                    email,
                    password,
                    passwordConfirmation,
                    keepSignedIn,
                    cancellationToken)
                .ConfigureAwait(true);
            await SetSignedInSessionAsync(result, cancellationToken).ConfigureAwait(true);
            return result;
        }

        public async System.Threading.Tasks.Task<ralroto.Services.Chat.ChatOperationResult<ralroto.Models.Chat.ChatLoginSession>> LoginWithGoogleAsync(
            bool keepSignedIn,
            IProgress<DesktopGoogleAuthStage> progress,
            CancellationToken cancellationToken)
        {
            ChatOperationResult<ChatLoginSession> result = await chatService.LoginWithGoogleAsync(
                    keepSignedIn,
                    progress,
                    cancellationToken)
                .ConfigureAwait(true);
            await SetSignedInSessionAsync(result, cancellationToken).ConfigureAwait(true);
            return result;
        }

        public async Task SignOutAsync(CancellationToken cancellationToken)
        {
            // The session is captured and cleared locally before the server logout, so the app is
            // signed out even if LogoutAsync fails or is cancelled; the captured session is still
            // used to tell the server.
            ChatLoginSession session = GetCurrentSession();
            SetSession(null);

            if (session == null)
            {
                return;
            }

            await chatService.LogoutAsync(session, cancellationToken).ConfigureAwait(true);
        }

        private async System.Threading.Tasks.Task SetSignedInSessionAsync(
            ralroto.Services.Chat.ChatOperationResult<ralroto.Models.Chat.ChatLoginSession> result,
            CancellationToken cancellationToken)
        {
            // A failed or null result leaves the current session untouched.
            if (result == null || !result.IsSuccessful)
            {
                return;
            }

            // The session is stored and SessionChanged raised before access is refreshed, so
            // handlers briefly see the new session with the previous access state.
            SetSession(result.Value);
            await ralroto.Services.Access.DesktopAccessService.Current.RefreshAsync(
                    result.Value, cancellationToken)
                .ConfigureAwait(true);
        }

        private void SetSession(ChatLoginSession session)
        {
            // Only the field assignment is locked; storage work and SessionChanged handlers run
            // outside the lock.
            lock (syncRoot)
            {
                currentSession = session;
            }

            if (session == null)
            {
                sessionStorage.Clear();
                ralroto.Services.Access.DesktopAccessService.Current.SetFreeAccess();
            }
            else
            {
                sessionStorage.Save(session);
            }

            RaiseSessionChanged();
        }

        private void RaiseSessionChanged()
        {
            // Copies the delegate first, so a handler removed on another thread between the check
            // and the call cannot cause a null invocation.
            EventHandler handler = SessionChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
