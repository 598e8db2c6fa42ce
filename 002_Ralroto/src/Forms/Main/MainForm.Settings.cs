/*
 * Opens the settings dialog and the AI chat window from the main form. ShowSettings can prepare
 * the dialog before showing it modally. It re-reads additional property values from SolidWorks
 * files only when the dialog reports that they changed. ShowAiChat reuses the single chat form and
 * arranges the workspace only when no saved layout exists.
 */
using System;
using System.Windows;
using ralroto.Forms.Chat;
using ralroto.Forms.Common;
using ralroto.Forms.Settings;
using ralroto.Services;

namespace ralroto.Forms.Main
{
    public partial class MainForm
    {
        private void ShowGeneralSettings(bool showProperties = false)
        {
            ShowSettings(showProperties
                ? new Action<MainSettings>(form => form.ShowPropertySettingsOnOpen())
                : null);
        }

        internal void ShowSolidWorksVersionSettings()
        {
            ShowSettings(form => form.ShowSolidWorksVersionSettingsOnOpen());
        }

        private void ShowSettings(Action<MainSettings> prepareForm)
        {
            bool additionalPropertiesChanged;
            using (var settingsForm = new MainSettings())
            {
                if (prepareForm != null)
                    prepareForm.Invoke(settingsForm);
                WpfWindowService.ShowDialog(settingsForm, this);
                // The flag is read before disposal, and the reload runs only after the dialog is
                // gone.
                additionalPropertiesChanged = settingsForm.AdditionalPropertiesChanged;
            }
            if (additionalPropertiesChanged)
                PopulateAdditionalPropertiesFromFiles();
        }

        private void ShowPropertySettings(object sender, RoutedEventArgs e)
        {
            ShowGeneralSettings(true);
        }

        private void ShowAiChat()
        {
            ChatForm form = GetOrCreateChatForm();
            DesktopWindowLayoutService.TrackWindowLayout(form);
            // Checked before showing, so a window without a saved layout gets the default
            // arrangement.
            bool hasSavedLayout = DesktopWindowLayoutService.HasSavedWindowLayout(form);
            if (!form.IsVisible) WpfWindowService.Show(form, this);
            form.Activate();
            if (!hasSavedLayout) ArrangeWorkspace();
        }

        private void RestoreAiChatIfPreviouslyOpen()
        {
            if (!DesktopWindowLayoutService.WasFormOpen(typeof(ChatForm))) return;
            ShowAiChat();
            // The chat opens first, and only then is the main window hidden again if it was hidden
            // before.
            if (DesktopWindowLayoutService.WasMainWindowHidden()) HideMainWindow();
        }
    }
}
