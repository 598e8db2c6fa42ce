/*
 * Keeps the account command caption in step with the session and working-account services, and
 * manages the chat window together with the main window's hidden state. The account handlers are
 * attached in InitializeAccountCommand and removed when the form closes. The chat form is created
 * on first use, wired to layout and visibility-toggle events, and unwired when it closes; if it
 * closes while the main window is hidden, the main form is closed too. Arrange, save and reset
 * pick either the main-only layout or the chat-plus-main layout, depending on whether the chat
 * window is visible. The result is reported in the chat window when it is open, otherwise in a
 * message box.
 */
using System;
using System.Windows;
using ralroto.Forms.Account;
using ralroto.Forms.Chat;
using ralroto.Forms.Common;
using ralroto.Services;
using ralroto.Services.Account;
using WinFormsMessageBox = System.Windows.Forms.MessageBox;
using WinFormsMessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using WinFormsMessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

namespace ralroto.Forms.Main
{
    public partial class MainForm
    {
        private void InitializeAccountCommand()
        {
            AccountSessionService.Current.SessionChanged += AccountState_Changed;
            WorkingAccountService.Current.Changed += AccountState_Changed;
            // Detaching on Closed stops the long-lived service events from holding this form and
            // calling into it after it is closed.
            Closed += MainForm_AccountCommandClosed;
            UpdateAccountCommandText();
        }

        private void ShowAccount()
        {
            AccountWindowPresenter.Show(this);
        }

        private void UpdateAccountCommandText()
        {
            string text = GetAccountCommandText();
            SetAccountCommandText(text);
        }

        private static string GetAccountCommandText()
        {
            string caption = WorkingAccountService.Current.GetAccountCaption();
            // An empty caption falls back to the localized sign-in text.
            return caption.Length > 0 ? caption : GetCommonText("MenuSignIn", "Sign in");
        }

        private void AccountState_Changed(object sender, EventArgs e)
        {
            // Events can still arrive after disposal, and updating then would touch a disposed
            // form.
            if (IsDisposed) return;
            if (!InvokeRequired)
            {
                UpdateAccountCommandText();
                return;
            }

            // Off the form's thread, the update is queued with BeginInvoke. An
            // InvalidOperationException from that call is swallowed, which drops this one update.
            try
            {
                BeginInvoke(new Action(UpdateAccountCommandText));
            }
            catch (InvalidOperationException) { }
        }

        private void MainForm_AccountCommandClosed(object sender, EventArgs e)
        {
            AccountSessionService.Current.SessionChanged -= AccountState_Changed;
            WorkingAccountService.Current.Changed -= AccountState_Changed;
            Closed -= MainForm_AccountCommandClosed;
        }

        /// <summary>
        /// At most one chat form is kept. ChatForm_Closed clears the field, so the next call builds
        /// a new one.
        /// </summary>
        private ChatForm GetOrCreateChatForm()
        {
            if (chatForm != null) return chatForm;

            chatForm = new ChatForm();
            chatForm.WorkspaceLayoutRequested += ChatForm_WorkspaceLayoutRequested;
            chatForm.WorkspaceLayoutSaveRequested += ChatForm_WorkspaceLayoutSaveRequested;
            chatForm.WorkspaceLayoutResetRequested += ChatForm_WorkspaceLayoutResetRequested;
            chatForm.MainWindowVisibilityToggleRequested += ChatForm_MainWindowVisibilityToggleRequested;
            chatForm.Closed += ChatForm_Closed;
            // A new chat window starts with the current main-window visibility, so its toggle
            // state matches.
            chatForm.SetMainWindowVisible(!isMainWindowHidden);
            return chatForm;
        }

        private ChatForm GetOpenChatForm()
        {
            // A chat form that exists but is not visible counts as absent, so layout actions fall
            // back to the main-only variants.
            return chatForm != null && chatForm.IsVisible ? chatForm : null;
        }

        private void ChatForm_MainWindowVisibilityToggleRequested(object sender, EventArgs e)
        {
            if (isMainWindowHidden) ShowMainWindow();
            else HideMainWindow();
        }

        private void HideMainWindow()
        {
            // The flag is set first so that SetChatMainWindowState and a later ChatForm_Closed see
            // the hidden state. The state is also stored through DesktopWindowLayoutService.
            isMainWindowHidden = true;
            Hide();
            DesktopWindowLayoutService.SetMainWindowHidden(true);
            SetChatMainWindowState();
        }

        private void ShowMainWindow()
        {
            isMainWindowHidden = false;
            Show();
            // Showing does not restore a minimized window, so the state is set back to Normal
            // before activation.
            if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
            Activate();
            DesktopWindowLayoutService.SetMainWindowHidden(false);
            SetChatMainWindowState();
        }

        private void SetChatMainWindowState()
        {
            if (chatForm != null) chatForm.SetMainWindowVisible(!isMainWindowHidden);
        }

        /// <summary>
        /// Runs when the chat closes while the main window is hidden. The chat is recorded as open
        /// so RestoreAiChatIfPreviouslyOpen reopens it next time, and Close is queued rather than
        /// called inside the chat's Closed handler.
        /// </summary>
        private void ExitWithHiddenMainWindow()
        {
            DesktopWindowLayoutService.SetFormOpenState(typeof(ChatForm), isOpen: true);
            BeginInvoke(new System.Windows.Forms.MethodInvoker(Close));
        }

        private void ArrangeWorkspace()
        {
            ChatForm form = GetOpenChatForm();
            if (form == null)
                DesktopWindowLayoutService.ApplyMainWorkspaceLayout(this);
            else
                DesktopWindowLayoutService.ApplyChatWorkspaceLayout(this, form);
        }

        private void SaveWorkspaceLayout()
        {
            ChatForm form = GetOpenChatForm();
            // Saving uses the chat-plus-main layout only when the chat window is visible.
            bool saved = form == null
                ? DesktopWindowLayoutService.SaveCurrentMainWorkspaceLayout(this)
                : DesktopWindowLayoutService.SaveCurrentChatWorkspaceLayout(this, form);

            RenderWorkspaceLayoutSaveResult(form, saved);
        }

        private void ResetWorkspaceLayout()
        {
            ChatForm form = GetOpenChatForm();
            bool reset = form == null
                ? DesktopWindowLayoutService.ResetSavedMainWorkspaceLayout(this)
                : DesktopWindowLayoutService.ResetSavedChatWorkspaceLayout(this, form);

            RenderWorkspaceLayoutResetResult(form, reset);
        }

        private void RenderWorkspaceLayoutSaveResult(ChatForm form, bool isSaved)
        {
            // When the chat window is open it shows the result itself, and no message box appears.
            if (form != null)
            {
                form.ShowWorkspaceLayoutSaved(isSaved);
                return;
            }

            string message = isSaved
                ? GetCommonText("WorkspaceLayoutSavedMessage", "Layout saved.")
                : GetCommonText("WorkspaceLayoutSaveFailedMessage", "Unable to save layout.");
            ShowWorkspaceLayoutMessage(message, isSaved);
        }

        private void RenderWorkspaceLayoutResetResult(ChatForm form, bool isReset)
        {
            if (form != null)
            {
                form.ShowWorkspaceLayoutReset(isReset);
                return;
            }

            string message = isReset
                ? GetCommonText("WorkspaceLayoutResetMessage", "Layout reset.")
                : GetCommonText("WorkspaceLayoutResetFailedMessage", "Unable to reset layout.");
            ShowWorkspaceLayoutMessage(message, isReset);
        }

        private void ShowWorkspaceLayoutMessage(string message, bool isSuccessful)
        {
            // Success shows an information icon and failure an error icon, with the same dialog
            // title.
            WinFormsMessageBoxIcon icon = isSuccessful
                ? WinFormsMessageBoxIcon.Information
                : WinFormsMessageBoxIcon.Error;
            WinFormsMessageBox.Show(this, message,
                GetCommonText("WorkspaceLayoutDialogTitle", "Workspace layout"),
                WinFormsMessageBoxButtons.OK, icon);
        }

        private void ChatForm_WorkspaceLayoutRequested(object sender, EventArgs e)
        {
            ArrangeWorkspace();
        }

        private void ChatForm_WorkspaceLayoutSaveRequested(object sender, EventArgs e)
        {
            SaveWorkspaceLayout();
        }

        private void ChatForm_WorkspaceLayoutResetRequested(object sender, EventArgs e)
        {
            ResetWorkspaceLayout();
        }

        private void ChatForm_Closed(object sender, EventArgs e)
        {
            // The sender is unwired even if it is no longer the tracked form. The field is cleared
            // only when it matches.
            var form = sender as ChatForm;
            if (form != null)
            {
                form.WorkspaceLayoutRequested -= ChatForm_WorkspaceLayoutRequested;
                form.WorkspaceLayoutSaveRequested -= ChatForm_WorkspaceLayoutSaveRequested;
                form.WorkspaceLayoutResetRequested -= ChatForm_WorkspaceLayoutResetRequested;
                form.MainWindowVisibilityToggleRequested -= ChatForm_MainWindowVisibilityToggleRequested;
                form.Closed -= ChatForm_Closed;
            }
            if (chatForm == form) chatForm = null;
            // With the main window hidden, the chat was the only visible window, so closing it
            // also closes the main form.
            if (isMainWindowHidden) ExitWithHiddenMainWindow();
        }
    }
}
