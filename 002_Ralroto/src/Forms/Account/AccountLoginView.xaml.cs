/*
 * A WPF user control for three kinds of sign-in: email and password, new account creation, and
 * Google. It reports success only through the SignedIn event. Button clicks and the Enter key
 * start either the email/password path (SubmitAuthentication) or the Google path
 * (LoginWithGoogleAsync), and RunViewTask wraps both. Each path disables the inputs while a call
 * to AccountSessionService.Current is pending and re-enables them when it ends. isRegistrationMode
 * picks the visible fields and button texts, viewCancellation supplies every token until
 * CancelPendingOperations cancels it, and a non-null googleAuthCancellation marks a running Google
 * attempt and turns the Google button into a cancel button.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using ralroto.Models.Chat;
using ralroto.Services.Account;
using ralroto.Services.Chat;
using ralroto.Services.Localization;

namespace ralroto.Forms.Account
{
    /// <summary>
    /// 제품 내부 계정 로그인/회원가입 화면입니다.
    /// </summary>
    public partial class AccountLoginView : UserControl
    {
        /// <summary>
        /// Static, so all instances share one provider; every lookup goes through GetText with an
        /// English fallback.
        /// </summary>
        private static readonly ResourceTextProvider TextProvider = new ResourceTextProvider("ralroto.Forms.Account.AccountLoginView");
        /// <summary>
        /// Cancelled and disposed once by CancelPendingOperations; after that only GetToken's
        /// isDisposed check keeps code from reading its Token.
        /// </summary>
        private readonly CancellationTokenSource viewCancellation = new CancellationTokenSource();

        /// <summary>
        /// False means sign-in mode; it decides which async path SubmitAuthentication starts and
        /// which text each action button gets.
        /// </summary>
        private bool isRegistrationMode;
        /// <summary>
        /// Set once when the view closes; it guards token access and stops UI updates from
        /// finishing tasks.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// Non-null exactly while a Google attempt runs: LoginWithGoogleAsync sets it and
        /// FinishGoogleAuthAttempt clears it. It also decides the Google button's text and what its
        /// click does.
        /// </summary>
        private CancellationTokenSource googleAuthCancellation;

        public AccountLoginView()
        {
            InitializeComponent();
            // Must follow InitializeComponent because the named elements exist only afterwards; it
            // also gives both action buttons their sign-in mode text and templates.
            ApplyLocalization();
        }

        public event EventHandler SignedIn;

        /// <summary>
        /// 계정 화면에 표시되는 문자열을 active localization에서 다시 읽습니다.
        /// </summary>
        public void ApplyLocalization()
        {
            LoginTitleTextBlock.Text = GetText("LoginTitle", "RALROTO Account");
            NameLabel.Text = GetText("NameLabel", "Name");
            EmailLabel.Text = GetText("EmailLabel", "Email");
            PasswordLabel.Text = GetText("PasswordLabel", "Password");
            PasswordConfirmationLabel.Text = GetText("PasswordConfirmationLabel", "Confirm");
            KeepSignedInCheckBox.Content = GetText("KeepSignedInText", "Keep me signed in");
            // The primary button shows the current mode's action and the switch button shows the
            // other mode; in sign-in mode, primary reads "Sign in" and switch reads "Create
            // account".
            SetActionButton(PrimaryActionButton, isRegistrationMode);
            SetActionButton(ModeSwitchButton, !isRegistrationMode);
            // Text depends on googleAuthCancellation, so re-localizing during an attempt keeps
            // "Cancel sign-in".
            SetGoogleAuthButtonText();
        }

        /// <summary>
        /// 로그인 화면의 상태 메시지를 변경합니다.
        /// </summary>
        public void SetStatus(string status)
        {
            LoginStatusTextBlock.Text = status ?? "";
        }

        /// <summary>
        /// 이전 로그인 입력값과 상태를 지우고 로그인 모드로 준비합니다.
        /// </summary>
        public void PrepareForSignIn(string status)
        {
            SetAuthenticationMode(false);
            // Prefills the email saved in application settings; a null setting becomes an empty
            // box.
            EmailTextBox.Text = Properties.Settings.Default.chat_user_email ?? "";
            PasswordInput.Clear();
            PasswordConfirmationInput.Clear();
            SetStatus(status);
            EmailTextBox.Focus();
        }

        /// <summary>
        /// 화면이 닫힐 때 진행 중인 계정 작업에 취소 신호를 보냅니다.
        /// </summary>
        public void CancelPendingOperations()
        {
            // Makes repeated calls harmless; a second Cancel on the disposed source would throw
            // ObjectDisposedException.
            if (isDisposed)
            {
                return;
            }

            isDisposed = true;
            // Cancel comes before Dispose so pending awaits observe cancellation; a running Google
            // source is linked to this token and is cancelled with it.
            viewCancellation.Cancel();
            viewCancellation.Dispose();
        }

        /// <summary>
        /// 현재 모드에 맞는 인증 처리를 실행합니다.
        /// </summary>
        private void SubmitAuthentication()
        {
            // The mode is read at call time, and the chosen task runs synchronously up to its
            // first await, so validation and input disabling happen before this returns.
            RunViewTask(isRegistrationMode ? RegisterAsync() : LoginAsync());
        }

        /// <summary>
        /// 입력한 계정으로 로그인합니다.
        /// </summary>
        private async Task LoginAsync()
        {
            // Email is trimmed but the password is not, so spaces in a password count as
            // characters.
            string email = EmailTextBox.Text.Trim();
            string password = PasswordInput.Password;

            // On invalid input the validator has already set the status, and the inputs were never
            // disabled.
            if (!IsLoginInputValid(email, password))
            {
                return;
            }

            SetInputEnabled(false);
            SetStatus(GetText("StatusSigningIn", "Signing in..."));

            // The await resumes on the WPF dispatcher's context, so CompleteAuthentication can
            // touch controls directly.
            ChatOperationResult<ChatLoginSession> result = await AccountSessionService.Current.LoginAsync(
                email,
                password,
                KeepSignedInCheckBox.IsChecked == true,
                GetToken());

            CompleteAuthentication(result);
        }

        /// <summary>
        /// 새 계정을 만들고 로그인합니다.
        /// </summary>
        private async Task RegisterAsync()
        {
            string name = NameTextBox.Text.Trim();
            string email = EmailTextBox.Text.Trim();
            string password = PasswordInput.Password;
            string passwordConfirmation = PasswordConfirmationInput.Password;

            if (!IsRegistrationInputValid(name, email, password, passwordConfirmation))
            {
                return;
            }

            SetInputEnabled(false);
            SetStatus(GetText("StatusCreatingAccount", "Creating account..."));

            ChatOperationResult<ChatLoginSession> result = await AccountSessionService.Current.RegisterAsync(
                name,
                email,
                password,
                passwordConfirmation,
                KeepSignedInCheckBox.IsChecked == true,
                GetToken());

            CompleteAuthentication(result);
        }

        /// <summary>
        /// 로그인 화면의 모든 필수 값이 채워졌는지 확인합니다.
        /// </summary>
        private bool IsLoginInputValid(string email, string password)
        {
            // Email is already trimmed, so "   " counts as missing; a password of only spaces
            // counts as present.
            if (email.Length > 0 && password.Length > 0)
            {
                return true;
            }

            SetStatus(GetText("LoginMissingFieldsStatus", "Enter email and password."));
            return false;
        }

        /// <summary>
        /// 회원가입 화면의 모든 필수 값과 비밀번호 확인 값이 일치하는지 확인합니다.
        /// </summary>
        private bool IsRegistrationInputValid(
            string name,
            string email,
            string password,
            string passwordConfirmation)
        {
            // Name and email were trimmed by the caller; the passwords were not.
            if (name.Length == 0 || email.Length == 0 || password.Length == 0 || passwordConfirmation.Length == 0)
            {
                SetStatus(
                    GetText(
                        "RegistrationMissingFieldsStatus",
                        "Enter name, email, password, and confirmation."));
                return false;
            }

            // Exact ordinal comparison: "abc" and "abc " do not match.
            if (password != passwordConfirmation)
            {
                SetStatus(
                    GetText(
                        "PasswordConfirmationMismatchStatus",
                        "Password confirmation does not match."));
                return false;
            }

            return true;
        }

        /// <summary>
        /// 인증 호출이 끝나면 UI를 복원하고 성공 시 다음 화면으로 진행합니다.
        /// </summary>
        private void CompleteAuthentication(ChatOperationResult<ChatLoginSession> result)
        {
            // Inputs are re-enabled before the result is checked, so a failed attempt can be
            // retried at once.
            SetInputEnabled(true);

            if (!result.IsSuccessful)
            {
                // The service's ErrorMessage is shown unchanged.
                SetStatus(result.ErrorMessage);
                return;
            }

            // Password boxes are cleared only on success; after a failure they keep their values
            // for another try.
            PasswordInput.Clear();
            PasswordConfirmationInput.Clear();
            RaiseSignedIn();
        }

        /// <summary>
        /// 인증이 끝난 뒤 상위 화면에 알립니다.
        /// </summary>
        private void RaiseSignedIn()
        {
            // The local copy makes sure an unsubscribe between the null check and the call cannot
            // cause a null invocation.
            EventHandler handler = SignedIn;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 로그인 모드로 전환하고 로그인 입력칸으로 포커스를 이동합니다.
        /// </summary>
        private void ShowSignInMode()
        {
            SetAuthenticationMode(false);
            EmailTextBox.Focus();
        }

        /// <summary>
        /// 회원가입 모드로 전환하고 이름 입력칸으로 포커스를 이동합니다.
        /// </summary>
        private void ShowRegistrationMode()
        {
            SetAuthenticationMode(true);
            NameTextBox.Focus();
        }

        /// <summary>
        /// 로그인과 회원가입 모드에 필요한 입력칸만 표시합니다.
        /// </summary>
        private void SetAuthenticationMode(bool isRegistration)
        {
            // The mode is stored before ApplyLocalization so the button texts reflect the new
            // mode; every switch also clears the status.
            isRegistrationMode = isRegistration;
            SetStatus("");
            SetRegistrationFieldsVisible(isRegistration);
            ApplyLocalization();
        }

        /// <summary>
        /// 회원가입 전용 입력칸의 표시 상태를 한 번에 변경합니다.
        /// </summary>
        private void SetRegistrationFieldsVisible(bool isVisible)
        {
            // Collapsed removes the fields from layout rather than leaving empty space.
            Visibility visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;

            NameLabel.Visibility = visibility;
            NameTextBox.Visibility = visibility;
            PasswordConfirmationLabel.Visibility = visibility;
            PasswordConfirmationInput.Visibility = visibility;
        }

        /// <summary>
        /// 버튼을 지정한 인증 동작에 맞는 문구와 콘텐츠 템플릿으로 설정합니다.
        /// </summary>
        private void SetActionButton(Button button, bool isCreateAccountAction)
        {
            button.Content = isCreateAccountAction
                ? GetText("CreateAccountButtonText", "Create account")
                : GetText("SignInButtonText", "Sign in");

            object contentTemplateKey = isCreateAccountAction
                ? "CreateAccountButtonContent"
                : "SignInButtonContent";
            button.ContentTemplate = (DataTemplate)Resources[contentTemplateKey];
        }

        /// <summary>
        /// 인증 요청 중에는 입력칸과 조작 버튼을 비활성화합니다.
        /// </summary>
        private void SetInputEnabled(bool isEnabled)
        {
            // All eight controls get the same value, including registration fields that may be
            // collapsed.
            NameTextBox.IsEnabled = isEnabled;
            EmailTextBox.IsEnabled = isEnabled;
            PasswordInput.IsEnabled = isEnabled;
            PasswordConfirmationInput.IsEnabled = isEnabled;
            KeepSignedInCheckBox.IsEnabled = isEnabled;
            PrimaryActionButton.IsEnabled = isEnabled;
            ModeSwitchButton.IsEnabled = isEnabled;
            GoogleSignInButton.IsEnabled = isEnabled;
        }

        /// <summary>
        /// 계정 화면에서 표시하는 문자열을 active localization 기준으로 읽습니다.
        /// </summary>
        private static string GetText(string key, string fallback)
        {
            return TextProvider.GetString(key, fallback);
        }

        /// <summary>
        /// 화면이 유효한 동안만 작업 취소 신호를 전달하고 닫힌 뒤에는 즉시 중단합니다.
        /// </summary>
        private CancellationToken GetToken()
        {
            // After close this returns an already-cancelled token, so a call started late stops at
            // once instead of touching the disposed source.
            return isDisposed ? new CancellationToken(true) : viewCancellation.Token;
        }

        /// <summary>
        /// 사용자 입력 이벤트에서 시작한 비동기 작업의 예외를 UI까지 전파하지 않습니다.
        /// </summary>
        private async void RunViewTask(Task task)
        {
            // Being async void, nothing above can observe exceptions, so these catch blocks are
            // the only handling for both sign-in paths.
            try
            {
                await task;
            }
            catch (OperationCanceledException)
            {
                // 화면이 닫혀 작업이 취소된 경우입니다.
            }
            catch (Exception)
            {
                // CompleteAuthentication never ran when an exception escapes, so the inputs are
                // re-enabled here or the form would stay locked.
                SetInputEnabled(true);
                SetStatus(GetText("StatusUnexpectedError", "Unexpected sign-in error."));
            }
        }

        /// <summary>
        /// 현재 모드의 인증 처리를 실행합니다.
        /// </summary>
        private void PrimaryActionButton_Click(object sender, RoutedEventArgs e)
        {
            SubmitAuthentication();
        }

        /// <summary>
        /// 로그인과 회원가입 화면 사이를 전환합니다.
        /// </summary>
        private void ModeSwitchButton_Click(object sender, RoutedEventArgs e)
        {
            if (isRegistrationMode)
            {
                ShowSignInMode();
                return;
            }

            ShowRegistrationMode();
        }

        /// <summary>
        /// 인증 입력칸에서 Enter 키를 누르면 로그인 또는 회원가입을 실행합니다.
        /// </summary>
        private void AuthenticationInput_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Return triggers submission; other keys pass through untouched.
            if (e.Key != Key.Return)
            {
                return;
            }

            // Marks the key handled so other handlers do not process the same Enter again.
            e.Handled = true;
            SubmitAuthentication();
        }

        private async Task LoginWithGoogleAsync()
        {
            // Ignores a second start while an attempt is active; the click handler cancels instead
            // of reaching this.
            if (googleAuthCancellation != null)
            {
                return;
            }

            // Linked to the view token so closing the view also cancels the Google attempt; after
            // close GetToken is already cancelled, so the linked source starts cancelled.
            var cancellation = CancellationTokenSource.CreateLinkedTokenSource(GetToken());
            // Assigned before BeginGoogleAuthAttempt so the button text switches to "Cancel
            // sign-in".
            googleAuthCancellation = cancellation;
            BeginGoogleAuthAttempt();

            try
            {
                await RunGoogleAuthAttemptAsync(cancellation.Token);
            }
            catch (OperationCanceledException)
            {
                // Covers both the cancel button and view closing; other exceptions run the finally
                // block and then reach RunViewTask.
                ShowGoogleAuthCanceled();
            }
            finally
            {
                // Runs after success, failure, cancellation or any other exception, so the field
                // is always cleared and the source disposed.
                FinishGoogleAuthAttempt(cancellation);
            }
        }

        private async Task RunGoogleAuthAttemptAsync(CancellationToken cancellationToken)
        {
            // Created on the UI thread, so stage reports are posted to the UI context before
            // UpdateGoogleAuthStatus runs.
            var progress = new Progress<DesktopGoogleAuthStage>(UpdateGoogleAuthStatus);

            ChatOperationResult<ChatLoginSession> result = await AccountSessionService.Current
                .LoginWithGoogleAsync(
                    KeepSignedInCheckBox.IsChecked == true,
                    progress,
                    cancellationToken);

            if (!result.IsSuccessful)
            {
                // On failure the inputs stay disabled until the finally block in
                // LoginWithGoogleAsync re-enables them.
                SetStatus(GetGoogleAuthErrorText(result));
                return;
            }

            RaiseSignedIn();
        }

        private void BeginGoogleAuthAttempt()
        {
            // Disables everything, then re-enables only the Google button so it can serve as the
            // cancel control.
            SetInputEnabled(false);
            SetGoogleAuthButtonText();
            GoogleSignInButton.IsEnabled = true;
            SetStatus(GetText("StatusStartingGoogleSignIn", "Starting Google sign-in..."));
        }

        private void CancelGoogleAuthAttempt()
        {
            CancellationTokenSource cancellation = googleAuthCancellation;
            // Does nothing with no attempt or when cancel is already requested, so repeated clicks
            // are harmless.
            if (cancellation == null || cancellation.IsCancellationRequested)
            {
                return;
            }

            // Stays disabled until FinishGoogleAuthAttempt re-enables all inputs.
            GoogleSignInButton.IsEnabled = false;
            SetStatus(GetText("StatusCancelingGoogleSignIn", "Canceling Google sign-in..."));
            cancellation.Cancel();
        }

        private void FinishGoogleAuthAttempt(CancellationTokenSource cancellation)
        {
            // The field is cleared only if it still holds this attempt's source.
            if (ReferenceEquals(googleAuthCancellation, cancellation))
            {
                googleAuthCancellation = null;
            }
            cancellation.Dispose();

            // Once the view is closed, controls are left untouched.
            if (isDisposed)
            {
                return;
            }

            SetInputEnabled(true);
            SetGoogleAuthButtonText();
        }

        private void ShowGoogleAuthCanceled()
        {
            if (isDisposed)
            {
                return;
            }
            SetStatus(GetText("StatusGoogleSignInCanceled", "Google sign-in canceled."));
        }

        private void SetGoogleAuthButtonText()
        {
            GoogleSignInButton.Content = googleAuthCancellation == null
                ? GetText("ContinueWithGoogleButtonText", "Continue with Google")
                : GetText("CancelGoogleSignInButtonText", "Cancel sign-in");
        }

        private void UpdateGoogleAuthStatus(DesktopGoogleAuthStage stage)
        {
            // Posted progress can arrive after a cancel or finish; ignoring it keeps it from
            // overwriting the cancel status.
            if (googleAuthCancellation == null || googleAuthCancellation.IsCancellationRequested)
            {
                return;
            }

            // Exchanging shows the completing message; every other stage shows the browser waiting
            // message.
            SetStatus(stage == DesktopGoogleAuthStage.Exchanging
                ? GetText("StatusCompletingGoogleSignIn", "Completing Google sign-in...")
                : GetText("StatusWaitingForGoogleSignIn", "Complete sign-in in your browser..."));
        }

        private static string GetGoogleAuthErrorText(ChatOperationResult<ChatLoginSession> result)
        {
            // Known codes map to localized text, and expired and invalid desktop sessions share
            // one message; any other code falls back to the service's ErrorMessage.
            switch (result.ErrorCode)
            {
                case "GOOGLE_AUTH_URL_INVALID":
                    return GetText("GoogleAuthUrlInvalidError", "Google sign-in URL is invalid.");
                case "GOOGLE_AUTH_BROWSER_OPEN_FAILED":
                    return GetText("GoogleAuthBrowserOpenError", "Could not open the Google sign-in page.");
                case "GOOGLE_AUTH_EXPIRED":
                case "GOOGLE_DESKTOP_AUTH_INVALID":
                    return GetText("GoogleAuthExpiredError", "Google sign-in session expired. Please try again.");
                case "GOOGLE_AUTH_ALREADY_USED":
                    return GetText("GoogleAuthAlreadyUsedError", "Google sign-in session was already used. Please try again.");
                case "GOOGLE_AUTH_RESPONSE_INVALID":
                    return GetText("GoogleAuthInvalidResponseError", "Google sign-in returned an invalid response.");
                default:
                    return result.ErrorMessage;
            }
        }

        private void GoogleSignInButton_Click(object sender, RoutedEventArgs e)
        {
            // The same button either starts an attempt or cancels the running one, depending on
            // googleAuthCancellation.
            if (googleAuthCancellation != null)
            {
                CancelGoogleAuthAttempt();
                return;
            }

            RunViewTask(LoginWithGoogleAsync());
        }
    }
}
