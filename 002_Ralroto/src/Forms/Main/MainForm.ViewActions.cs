/*
 * Carries out view commands of the main form: always-on-top, cursor preview, the documentation
 * page, the About dialog and automatic-fill settings. The toggles flip the current state and pass
 * it to public setters. Those setters update the form together with its ribbon button or menu and
 * the services that depend on the setting.
 */
using System.Net.Http;
using System.Windows;
using System.Windows.Forms;
using ralroto.Forms.Dialogs;
using ralroto.Forms.Settings;
using ralroto.Resources;
using ralroto.Services;
using WinFormsMessageBox = System.Windows.Forms.MessageBox;
using WinFormsMessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using WinFormsMessageBoxIcon = System.Windows.Forms.MessageBoxIcon;

namespace ralroto.Forms.Main
{
    public partial class MainForm
    {
        private void ToggleTopMost()
        {
            SetAlwaysOnTop(!TopMost);
        }

        public void SetAlwaysOnTop(bool isTopMostEnabled)
        {
            TopMost = isTopMostEnabled;
            // The ribbon button's check is updated only when the button exists.
            if (topMostRibbonButton != null) topMostRibbonButton.Checked = isTopMostEnabled;
            SetOwnedFormsTopMost(this, isTopMostEnabled);
        }

        private static void SetOwnedFormsTopMost(System.Windows.Window parent, bool isTopMostEnabled)
        {
            // Only enabling is passed on to owned windows; disabling makes no call.
            if (isTopMostEnabled) WpfWindowService.SetOwnedWindowsTopMost(parent);
        }

        private void TogglePreview()
        {
            SetPreviewWindow(!IsCursorPreviewEnabled);
        }

        public void SetPreviewWindow(bool isPreviewEnabled)
        {
            // The setting is stored through the layout service and applied to the grid, then the
            // menu check is refreshed.
            Services.Tables.MainTableLayoutService.SetCursorPreviewEnabled(isPreviewEnabled);
            MainGrid.SetCursorPreviewEnabled(isPreviewEnabled);
            UpdateCursorPreviewMenu();
        }

        private void OpenDocumentation()
        {
            // If the page cannot be opened, a warning shows the URL so it can be opened by hand.
            if (WebsiteLinkService.OpenDocumentationPage()) return;
            ShowDocumentationOpenFailedMessage();
        }

        private void ShowDocumentationOpenFailedMessage()
        {
            string openFailedMessage = GetCommonText(
                "DocumentationOpenFailedMessage", "Could not open the documentation page. Open it manually:");
            string message = openFailedMessage + "\r\n" + WebsiteLinkService.DocumentationUrl;
            WinFormsMessageBox.Show(
                this,
                message,
                GetCommonText("DocumentationDialogTitle", "Documentation"),
                WinFormsMessageBoxButtons.OK,
                WinFormsMessageBoxIcon.Warning);
        }

        private void ShowAbout()
        {
            aboutPresenter.Show(() => new ralroto.Forms.Dialogs.About(), this);
        }

        private void ShowAutomaticFillSettings()
        {
            // The dialog is shown modally and disposed once it closes.
            using (var settingsForm = new AutoFillSettings())
                WpfWindowService.ShowDialog(settingsForm, this);
        }
    }
}
