/*
 * Dialog code that lets the user pick one of five assistant clients and then install, prepare,
 * check or copy setup instructions for it through one AiIntegrationSetupService. The client id is
 * simply the selector's SelectedIndex, so the constants below must match the order of the
 * selector's items. Changing the selection refreshes the overview, the button caption, the status
 * and which buttons are enabled. Each awaited action is wrapped in SetBusy, which locks the
 * controls and refuses closing until it finishes. Any exception ends up in the status line with a
 * fixed AISETUPUI code.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows;
using ralroto.Services.Automation.Setup;

namespace ralroto.Forms.Common
{
    internal partial class AiIntegrationsForm : DesktopWindow
    {
        /// <summary>
        /// Selector positions. An index matching none of these, including -1, falls through to the
        /// Codex branches in the overview, button-caption and install methods.
        /// </summary>
        private const int CodexClient = 0;
        private const int ChatGptDesktopClient = 1;
        private const int MicrosoftCopilotClient = 2;
        private const int GrokCliClient = 3;
        private const int ClaudeCodeClient = 4;

        private readonly AiIntegrationSetupService setup = new AiIntegrationSetupService();
        /// <summary>
        /// True while an install or connection check is awaited; UpdateButtonsAvailability and
        /// OnClosing read it.
        /// </summary>
        private bool busy;

        public AiIntegrationsForm()
        {
            InitializeComponent();
            this.ClientSelector.SelectedIndex = 0;
        }

        private int SelectedClient {
            get { return this.ClientSelector.SelectedIndex; }
        }

        /// <summary>
        /// Recomputes the client-dependent overview and button caption in the current language
        /// after the base pass; the status text keeps its last message.
        /// </summary>
        public override void ApplyLocalization()
        {
            base.ApplyLocalization();
            this.OverviewText.Text = this.GetOverviewText(this.SelectedClient);
            this.InstallButton.Content = this.GetInstallButtonText(this.SelectedClient);
        }

        /// <summary>
        /// Returns the localized overview for the client, passing English fallback text to GetText;
        /// the Codex text is the default for any unmatched index.
        /// </summary>
        private string GetOverviewText(int client)
        {
            if (client == ClaudeCodeClient) {
                return this.GetText("OverviewClaude",
                                    "Connect the official Claude Code CLI to the tools in this RALROTO version. Install Claude Code for Windows using the official setup guide and sign in with claude auth login, then select Install / Update.\r\n\r\n" +
                                    "Keep RALROTO open and start a new Claude session after setup. Check connection verifies the local bridge and Claude's MCP connection. Required action confirmations remain in RALROTO.");
            }
            if (client == GrokCliClient) {
                return this.GetText("OverviewGrok",
                                    "Connect the official Grok CLI to the tools in this RALROTO version. Install Grok for Windows using the official setup guide and sign in with grok login, then select Install / Update.\r\n\r\n" +
                                    "Keep RALROTO open and start a new Grok session after setup. Check connection verifies the local bridge and Grok's MCP connection. Required action confirmations remain in RALROTO.");
            }
            if (client == ChatGptDesktopClient) {
                return this.GetText("OverviewChatGpt",
                                    "Use a ChatGPT desktop version with Settings > MCP servers. Prepare the connection below, then copy the setup instructions into ChatGPT. Desktop clients sharing the same Codex host can use its installed integration.\r\n\r\n" +
                                    "ChatGPT in a web browser cannot read this computer's local integration settings.");
            }
            if (client == MicrosoftCopilotClient) {
                return this.GetText("OverviewCopilot",
                                    "Automatic setup for the consumer Microsoft Copilot app is not currently available in RALROTO.\r\n\r\n" +
                                    "Microsoft documents experimental Windows MCP connectors, but compatibility with this RALROTO bridge has not been verified. Registering a connector alone does not confirm Copilot can use it.\r\n\r\n" +
                                    "An instruction pasted into a chat cannot add local tool access to an unsupported client.");
            }
            return this.GetText("OverviewCodex",
                                "Install the RALROTO plugin for your Windows account, then keep RALROTO open and start a new conversation in Codex. The assistant can use the tools implemented by your RALROTO version.\r\n\r\n" +
                                "If automatic installation is unavailable, setup opens the plugin page in Codex so you can finish there. Required action confirmations remain in RALROTO.");
        }

        /// <summary>
        /// Copilot gets "Unavailable" (its buttons are also disabled in UpdateButtonsAvailability).
        /// ChatGPT gets "Prepare connection" because its install path only calls Package.Prepare.
        /// Every other index gets "Install / Update".
        /// </summary>
        private string GetInstallButtonText(int client)
        {
            if (client == MicrosoftCopilotClient) {
                return this.GetText("UnavailableButtonText", "Unavailable");
            }
            if (client == ChatGptDesktopClient) {
                return this.GetText("PrepareConnectionButtonText", "Prepare connection");
            }
            return this.GetText("InstallUpdateButtonText", "Install / Update");
        }

        /// <summary>
        /// Selection-change handler: it refreshes every text that depends on the client, replaces
        /// any earlier status message, and re-evaluates which buttons are enabled.
        /// </summary>
        private void SelectClient(object sender, System.Windows.Controls.SelectionChangedEventArgs args)
        {
            int client = this.SelectedClient;
            this.OverviewText.Text = this.GetOverviewText(client);
            this.InstallButton.Content = this.GetInstallButtonText(client);
            this.StatusText.Text = client == MicrosoftCopilotClient
                ? this.GetText("CopilotUnverifiedStatus", "Microsoft Copilot compatibility is not verified.")
                : this.GetText("ChooseSetupStatus", "Choose setup or copy the instructions for your assistant.");
            this.UpdateButtonsAvailability();
        }

        /// <summary>
        /// An async void handler. SetBusy(true) runs synchronously before the first await, so the
        /// controls stay locked for the whole install. The finally block unlocks them even when the
        /// install throws. Exceptions are caught here because one escaping an async void method
        /// would reach the dispatcher unhandled.
        /// </summary>
        private async void InstallIntegration(object sender, RoutedEventArgs args)
        {
            this.SetBusy(true);
            try {
                // ConfigureAwait(true) resumes on the UI thread, which the StatusText assignment
                // requires.
                this.StatusText.Text = await this.InstallSelectedClientAsync()
                    .ConfigureAwait(true);
            } catch (Exception exception) {
                this.ShowFailure("AISETUPUI-001", exception);
            } finally {
                this.SetBusy(false);
            }
        }

        /// <summary>
        /// Runs the install for the selected client and returns the status message to show. Grok
        /// and Claude await their service installs, ChatGPT only prepares the package
        /// synchronously, and any other index takes the Codex path. The selector is disabled while
        /// busy, so the client read here cannot change mid-install.
        /// </summary>
        private async System.Threading.Tasks.Task<string> InstallSelectedClientAsync()
        {
            int client = this.SelectedClient;
            if (client == GrokCliClient) {
                await this.setup.InstallGrokAsync().ConfigureAwait(true);
                return this.GetText("GrokConfiguredStatus",
                                    "Configured. Keep RALROTO open, start a new Grok session and check the connection.");
            }
            if (client == ClaudeCodeClient) {
                await this.setup.InstallClaudeAsync().ConfigureAwait(true);
                return this.GetText("ClaudeConfiguredStatus",
                                    "Configured. Keep RALROTO open, start a new Claude session and check the connection.");
            }
            if (client == ChatGptDesktopClient) {
                this.setup.Package.Prepare();
                return this.GetText("ChatGptPreparedStatus",
                                    "Connection prepared. Copy the instructions and add it in ChatGPT desktop settings.");
            }
            // When automatic Codex installation returns false, the plugin page is opened through
            // CodexLink so the user can finish there, and the "Ready" message replaces
            // "Installed".
            bool installed = await this.setup.InstallCodexAsync().ConfigureAwait(true);
            if (!installed) {
                OpenUrl(this.setup.Package.CodexLink);
            }
            return installed
                 ? this.GetText("CodexInstalledStatus",
                                "Installed. Keep RALROTO open and start a new conversation in Codex.")
                 : this.GetText("CodexReadyStatus",
                                "Ready. Complete installation on the plugin page in Codex.");
        }

        /// <summary>
        /// Same busy/try/finally pattern as InstallIntegration. The current process id is handed to
        /// the selected connection check.
        /// </summary>
        private async void CheckConnection(object sender, RoutedEventArgs args)
        {
            this.SetBusy(true);
            try {
                this.StatusText.Text = await this.CheckSelectedClientAsync(Process.GetCurrentProcess().Id)
                    .ConfigureAwait(true);
            } catch (Exception exception) {
                this.ShowFailure("AISETUPUI-002", exception);
            } finally {
                this.SetBusy(false);
            }
        }

        /// <summary>
        /// Grok and Claude have their own checks, and every other index, ChatGPT included, uses the
        /// generic CheckConnectionAsync. Copilot cannot start a check because
        /// UpdateButtonsAvailability disables its Check button.
        /// </summary>
        private System.Threading.Tasks.Task<string> CheckSelectedClientAsync(int processId)
        {
            int client = this.SelectedClient;
            if (client == GrokCliClient) {
                return this.setup.CheckGrokConnectionAsync(processId);
            }
            if (client == ClaudeCodeClient) {
                return this.setup.CheckClaudeConnectionAsync(processId);
            }
            return this.setup.CheckConnectionAsync(processId);
        }

        /// <summary>
        /// Not wrapped in SetBusy because copying is synchronous. Clipboard.SetText can throw, for
        /// example while another process holds the clipboard, so failures go to the status line as
        /// AISETUPUI-003.
        /// </summary>
        private void CopyInstructions(object sender, RoutedEventArgs args)
        {
            try {
                System.Windows.Clipboard.SetText(this.GetInstructions());
                this.StatusText.Text = this.GetText("InstructionsCopiedStatus",
                                                    "Instructions copied. Paste them into your assistant.");
            } catch (Exception exception) {
                this.ShowFailure("AISETUPUI-003", exception);
            }
        }

        /// <summary>
        /// CLI clients, as judged by IsCliClient, always get the bundled executable path. The
        /// others prefer the installed ExecutablePath and fall back to the bundled one when it is
        /// null. Codex with no installed ExecutablePath gets the bootstrap prompt instead of a
        /// path-specific one.
        /// </summary>
        private string GetInstructions()
        {
            int client = this.SelectedClient;
            var path = AiIntegrationInstructions.IsCliClient(client)
                ? this.setup.Package.BundledExecutablePath
                : (this.setup.Package.ExecutablePath ?? this.setup.Package.BundledExecutablePath);
            return client == CodexClient
                   && this.setup.Package.ExecutablePath == null
                ? AiIntegrationInstructions.GetBootstrapPrompt()
                : AiIntegrationInstructions.GetPrompt(client, path);
        }

        private void OpenCodex(object sender, RoutedEventArgs args)
        {
            try {
                OpenUrl(this.setup.Package.CodexLink);
            } catch (Exception exception) {
                this.ShowFailure("AISETUPUI-004", exception);
            }
        }

        private void OpenGuide(object sender, RoutedEventArgs args)
        {
            try {
                OpenUrl(AiIntegrationInstructions.GetGuide(this.SelectedClient));
            } catch (Exception exception) {
                this.ShowFailure("AISETUPUI-005", exception);
            }
        }

        /// <summary>
        /// UseShellExecute is set explicitly so the shell opens the URL with its registered
        /// handler; where the default is false, Process.Start would try to run the URL as a
        /// program.
        /// </summary>
        private static void OpenUrl(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }

        /// <summary>
        /// Assigns busy first, because UpdateButtonsAvailability reads it when recomputing Install,
        /// Check and Open; the selector, Copy and Close are toggled directly. "Working..." is
        /// written only on entry, since on exit the caller has already put the result or error into
        /// StatusText.
        /// </summary>
        private void SetBusy(bool value)
        {
            this.busy = value;
            this.ClientSelector.IsEnabled = !value;
            this.CopyButton.IsEnabled = !value;
            this.CloseButton.IsEnabled = !value;
            this.UpdateButtonsAvailability();
            if (value) {
                this.StatusText.Text = this.GetText("WorkingStatus", "Working...");
            }
        }

        /// <summary>
        /// When idle, Install and Check are enabled for every client except Copilot. Open needs the
        /// Codex entry and a non-null MarketplacePath.
        /// </summary>
        private void UpdateButtonsAvailability()
        {
            int client = this.SelectedClient;
            bool installable = !this.busy
                               && client != MicrosoftCopilotClient;
            this.InstallButton.IsEnabled = installable;
            this.CheckButton.IsEnabled = installable;
            this.OpenButton.IsEnabled = !this.busy
                                        && client == CodexClient
                                        && this.setup.Package.MarketplacePath != null;
        }

        /// <summary>
        /// The trace records only the code and the exception type name, while the user sees the
        /// code with the exception message.
        /// </summary>
        private void ShowFailure(string code, Exception exception)
        {
            Trace.TraceError("[" + code + "] " + exception.GetType().Name);
            this.StatusText.Text = "[" + code + "] " + exception.Message;
        }

        /// <summary>
        /// Closing is refused while busy; SetBusy(false) in the handlers' finally blocks makes the
        /// window closable again.
        /// </summary>
        protected override void OnClosing(CancelEventArgs args)
        {
            if (this.busy) {
                args.Cancel = true;
            }
            base.OnClosing(args);
        }
    }
}
