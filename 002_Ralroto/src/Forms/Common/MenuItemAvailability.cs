/*
 * Attached properties that give menu items a tooltip combining a normal description with a reason
 * that shows while the item is disabled. Setting a DisabledReason subscribes the item to
 * IsEnabledChanged, so the tooltip is rebuilt whenever enablement flips, while Set and
 * SetDescription rebuild it directly. Tooltips are allowed on disabled items so the reason can be
 * seen.
 */
using System.Windows;
using System.Windows.Controls;

namespace ralroto.Forms.Common
{
    public static class MenuItemAvailability {
        public static readonly DependencyProperty DisabledReasonProperty =
            DependencyProperty.RegisterAttached("DisabledReason", typeof(string),
                                                typeof(MenuItemAvailability),
                                                new PropertyMetadata(null, OnDisabledReasonChanged));
        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.RegisterAttached("Description", typeof(string),
                                                typeof(MenuItemAvailability),
                                                new PropertyMetadata(null));
        public static void Set(MenuItem item, bool enabled, string disabledReason) {
            if (item == null)
                return;
            // The reason is stored before IsEnabled changes. The explicit UpdateToolTip covers the
            // case where neither value changed and so no callback fired.
            SetDisabledReason(item, disabledReason);
            item.IsEnabled = enabled;
            UpdateToolTip(item);
        }
        public static string GetDisabledReason(DependencyObject item) {
            return (string)item.GetValue(DisabledReasonProperty);
        }
        public static void SetDisabledReason(DependencyObject item, string value) {
            item.SetValue(DisabledReasonProperty, value);
        }
        public static string GetDescription(DependencyObject item) {
            // A locally set Description wins. Otherwise a plain string ToolTip is taken as the
            // description, and a non-string tooltip, such as combined content, yields null.
            if (item.ReadLocalValue(DescriptionProperty) != DependencyProperty.UnsetValue)
                return (string)item.GetValue(DescriptionProperty);
            var element = item as FrameworkElement;
            return element == null ? null : element.ToolTip as string;
        }
        public static void SetDescription(MenuItem item, string description) {
            if (item == null)
                return;
            item.SetValue(DescriptionProperty, description);
            UpdateToolTip(item);
        }
        private static void OnDisabledReasonChanged(DependencyObject sender,
                                                    DependencyPropertyChangedEventArgs e) {
            var item = sender as MenuItem;
            if (item == null)
                return;
            // Removing before adding keeps the handler attached only once, however often the
            // reason changes.
            item.IsEnabledChanged -= OnItemEnabledChanged;
            item.IsEnabledChanged += OnItemEnabledChanged;
            UpdateToolTip(item);
        }
        private static void OnItemEnabledChanged(object sender,
                                                 DependencyPropertyChangedEventArgs e) {
            UpdateToolTip(sender as MenuItem);
        }
        /// <summary>
        /// Disabled with a non-blank reason gives combined content. Otherwise the tooltip is the
        /// description alone, or no tooltip when the description is blank.
        /// </summary>
        private static void UpdateToolTip(MenuItem item) {
            if (item == null)
                return;
            string description = GetOrKeepDescription(item);
            string disabledReason = GetDisabledReason(item);
            ToolTipService.SetShowOnDisabled(item, true);
            item.ToolTip = !item.IsEnabled && !string.IsNullOrWhiteSpace(disabledReason)
                ? new MenuItemToolTipContent(description, disabledReason)
                : (string.IsNullOrWhiteSpace(description) ? null : (object)description);
        }
        /// <summary>
        /// Copies a description read from an existing string ToolTip into the Description property
        /// before the ToolTip is replaced, so it survives once the tooltip becomes combined
        /// content.
        /// </summary>
        private static string GetOrKeepDescription(MenuItem item) {
            string description = GetDescription(item);
            if (description != null &&
                item.ReadLocalValue(DescriptionProperty) == DependencyProperty.UnsetValue)
                item.SetValue(DescriptionProperty, description);
            return description;
        }
    }
}
