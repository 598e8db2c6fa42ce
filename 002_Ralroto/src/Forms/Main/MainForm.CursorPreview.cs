/*
 * Keeps the grid's cursor preview in step with the on/off setting and pixel size held by
 * MainTableLayoutService, and updates the context-menu controls to match. InitializeCursorPreview
 * copies both settings into MainGrid once. The size buttons change the stored size in steps of 32.
 * UpdateCursorPreviewMenu then re-reads the service, pushes the values back into the grid and
 * refreshes the labels, checkbox, size text and button states.
 */
using System.Globalization;
using System.Windows.Controls;
using ralroto.Forms.Common;
using ralroto.Services.Tables;

namespace ralroto.Forms.Main
{
    public partial class MainForm
    {
        /// <summary>
        /// Reads the grid's current flag, which can differ from the service's flag until
        /// UpdateCursorPreviewMenu brings them back in step.
        /// </summary>
        internal bool IsCursorPreviewEnabled => MainGrid.IsCursorPreviewEnabled;

        private void InitializeCursorPreview()
        {
            MainGrid.SetCursorPreviewEnabled(
                MainTableLayoutService.IsCursorPreviewEnabled);
            MainGrid.SetCursorPreviewSize(
                MainTableLayoutService.GetCursorPreviewSize());
        }

        private void OnCursorPreviewClick(object sender, System.Windows.RoutedEventArgs e)
        {
            SetPreviewWindow(CursorPreviewContextMenuItem.IsChecked);
        }

        private void OnDecreaseCursorPreviewClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ChangeCursorPreviewSize(-32);
        }

        private void OnIncreaseCursorPreviewClick(object sender, System.Windows.RoutedEventArgs e)
        {
            ChangeCursorPreviewSize(32);
        }

        private void ChangeCursorPreviewSize(int difference)
        {
            // The grid and the menu use the value the service returns, not the requested sum. For
            // example, a stored 256 with the decrease button requests 224.
            int size = MainTableLayoutService.SetCursorPreviewSize(
                MainTableLayoutService.GetCursorPreviewSize() + difference);
            MainGrid.SetCursorPreviewSize(size);
            UpdateCursorPreviewMenu();
        }

        private void UpdateCursorPreviewMenu()
        {
            // Brings the grid's flag back to the service's flag whenever the two differ, so the
            // checkbox below shows the stored setting.
            if (IsCursorPreviewEnabled != MainTableLayoutService.IsCursorPreviewEnabled)
                MainGrid.SetCursorPreviewEnabled(
                    MainTableLayoutService.IsCursorPreviewEnabled);

            CursorPreviewContextMenuItem.Header = GetCursorPreviewText(
                "CursorPreviewContextMenuItem.Text",
                "Preview beside cursor");
            CursorPreviewContextMenuItem.IsChecked = IsCursorPreviewEnabled;

            CursorPreviewSizeLabel.Text = GetCursorPreviewText(
                "CursorPreviewSizeLabel.Text",
                "Preview size");
            // Must run after the label text is assigned, because the accessible names are built
            // from CursorPreviewSizeLabel.Text.
            SetCursorPreviewSizeButtonNames();
            int size = MainTableLayoutService.GetCursorPreviewSize();
            MainGrid.SetCursorPreviewSize(size);
            CursorPreviewSizeText.Text = size.ToString(CultureInfo.CurrentCulture);

            // Decrease stays enabled only above 96 and increase only below 768. At exactly 96,
            // decrease is disabled and its tooltip shows the minimum hint formatted with 96.
            int minimumSize = 96;
            int maximumSize = 768;
            SetCursorPreviewSizeButtonState(DecreaseCursorPreviewButton, size > minimumSize,
                "cursorPreviewMinimumSizeHint", minimumSize);
            SetCursorPreviewSizeButtonState(IncreaseCursorPreviewButton, size < maximumSize,
                "cursorPreviewMaximumSizeHint", maximumSize);

            // The ribbon button may not exist, so it is updated only when present.
            if (previewRibbonButton != null)
                previewRibbonButton.Checked = IsCursorPreviewEnabled;
        }

        private void SetCursorPreviewSizeButtonNames()
        {
            System.Windows.Automation.AutomationProperties.SetName(DecreaseCursorPreviewButton,
                CursorPreviewSizeLabel.Text + " " + DecreaseCursorPreviewButton.Content);
            System.Windows.Automation.AutomationProperties.SetName(IncreaseCursorPreviewButton,
                CursorPreviewSizeLabel.Text + " " + IncreaseCursorPreviewButton.Content);
        }

        private static void SetCursorPreviewSizeButtonState(Button button, bool enabled,
            string reasonKey, int limit)
        {
            button.IsEnabled = enabled;
            // Lets the limit hint appear while the button is disabled, which is the only time this
            // method gives it a tooltip.
            ToolTipService.SetShowOnDisabled(button, true);
            string reason = string.Format(CultureInfo.CurrentCulture, GetMenuText(reasonKey),
                limit);
            // The tooltip is cleared when the button is enabled or when the formatted hint is
            // empty, so an enabled button never keeps a stale limit message.
            button.ToolTip = enabled || reason.Length == 0 ? null
                : new MenuItemToolTipContent(null, reason);
        }

        private static string GetCursorPreviewText(string name, string fallback)
        {
            // Uses the UI culture for the resource lookup and the built-in English text when the
            // lookup returns null.
            return PreviewResources.GetString(name, CultureInfo.CurrentUICulture) ?? fallback;
        }
    }
}
