/*
 * Walks a window's logical tree and replaces the texts of named elements with strings from a
 * getText(key, fallback) callback, always passing the current text as the fallback. Keys are the
 * element name plus a suffix: ".Text", ".ToolTip" or ".AutomationName". DataGrid column headers
 * use the attached Key property instead. Nested ILocalizableWindow elements are skipped, so each
 * window localizes only its own content.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using ralroto.Services.Localization;

namespace ralroto.Forms.Common
{
    public static class WindowTextLocalizer
    {
        /// <summary>
        /// Attached property holding the full lookup key for a DataGridColumn header. A
        /// DataGridColumn is not a FrameworkElement and has no Name, so its key must be given
        /// explicitly.
        /// </summary>
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.RegisterAttached("Key", typeof(string), typeof(WindowTextLocalizer));

        public static string GetKey(DependencyObject element)
        {
            return (string)element.GetValue(KeyProperty);
        }

        public static void SetKey(DependencyObject element, string value)
        {
            element.SetValue(KeyProperty, value);
        }

        public static void Apply(DependencyObject root, Func<string, string, string> getText)
        {
            if (root == null || getText == null)
            {
                return;
            }

            ApplyElement(root, getText, true);
        }

        private static void ApplyElement(
            DependencyObject element,
            Func<string, string, string> getText,
            bool isRoot)
        {
            // The root may itself be a localizable window (DesktopWindow passes itself), so this
            // check applies only to descendants.
            if (!isRoot && element is global::ralroto.Services.Localization.ILocalizableWindow)
            {
                return;
            }

            // Elements without a Name are not localized, but their children are still visited.
            if (element is FrameworkElement localizableElement
                && !string.IsNullOrEmpty(localizableElement.Name))
            {
                SetElementText(localizableElement, getText);
                SetToolTip(localizableElement, getText);
                SetAutomationName(localizableElement, getText);
            }

            SetRunText(element as Run, getText);
            SetColumnHeaders(element as DataGrid, getText);

            // Children are copied with ToList before recursing, because replacing Content or
            // Header changes the logical tree while it is being enumerated.
            foreach (DependencyObject child in LogicalTreeHelper.GetChildren(element)
                .OfType<DependencyObject>()
                .ToList())
            {
                ApplyElement(child, getText, false);
            }
        }

        private static void SetElementText(FrameworkElement element, Func<string, string, string> getText)
        {
            string key = element.Name + ".Text";
            // Branch order matters. For example, a HeaderedContentControl is also a
            // ContentControl, so with a string Header it gets its Header localized here and never
            // reaches the Content branch.
            if (element is TextBlock textBlock)
            {
                // A TextBlock containing Bold, Hyperlink or other non-Run inlines is left alone,
                // because setting Text would wipe them. Named Runs inside it are still localized
                // by SetRunText.
                if (IsPlainText(textBlock))
                {
                    textBlock.Text = getText(key, textBlock.Text);
                }
            }
            else if (element is HeaderedContentControl headeredControl && headeredControl.Header is string)
            {
                headeredControl.Header = getText(key, (string)headeredControl.Header);
            }
            else if (element is MenuItem menuItem && menuItem.Header is string)
            {
                menuItem.Header = GetMnemonicText(getText, key, (string)menuItem.Header);
            }
            else if (element is ContentControl contentControl && contentControl.Content is string)
            {
                // Buttons and labels take access-key text; other content controls get the plain
                // string.
                contentControl.Content = contentControl is System.Windows.Controls.Primitives.ButtonBase || contentControl is Label
                    ? GetMnemonicText(getText, key, (string)contentControl.Content)
                    : getText(key, (string)contentControl.Content);
            }
        }

        private static bool IsPlainText(TextBlock text)
        {
            return text.Inlines.All(inline => inline is Run);
        }

        private static string GetMnemonicText(Func<string, string, string> getText, string key, string fallback)
        {
            // Resource strings mark access keys with "&", while WPF expects "_". For example,
            // "Sa&ve" becomes "Sa_ve". Every "&" is replaced.
            return getText(key, fallback).Replace("&", "_");
        }

        private static void SetToolTip(FrameworkElement element, Func<string, string, string> getText)
        {
            // Only string tooltips are localized; tooltips with richer content keep their content.
            if (!(element.ToolTip is string toolTip))
            {
                return;
            }

            element.ToolTip = getText(element.Name + ".ToolTip", toolTip);
        }

        private static void SetAutomationName(FrameworkElement element, Func<string, string, string> getText)
        {
            string name = System.Windows.Automation.AutomationProperties.GetName(element);
            // Only elements that already have an automation name are localized, so none is added
            // where the XAML set none.
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            System.Windows.Automation.AutomationProperties.SetName(
                element,
                getText(element.Name + ".AutomationName", name));
        }

        private static void SetRunText(Run run, Func<string, string, string> getText)
        {
            if (run == null || string.IsNullOrEmpty(run.Name))
            {
                return;
            }

            run.Text = getText(run.Name + ".Text", run.Text);
        }

        private static void SetColumnHeaders(DataGrid grid, Func<string, string, string> getText)
        {
            if (grid == null)
            {
                return;
            }

            foreach (DataGridColumn column in grid.Columns)
            {
                string key = GetKey(column);
                if (!string.IsNullOrEmpty(key))
                {
                    // Non-string headers fall back to their string form, and the header is
                    // replaced by a string.
                    column.Header = getText(key, Convert.ToString(column.Header));
                }
            }
        }
    }
}
