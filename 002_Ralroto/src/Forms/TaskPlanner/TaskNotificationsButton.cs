/*
 * A header button whose label and tooltip track TaskPlannerStatusService's unread total; each
 * click fetches up to 20 notifications into its context menu through its own API client. The
 * button listens to the status service only while it is loaded. Picking an item marks it read if
 * it is unread, then calls the navigate callback given through Attach; "mark all" marks everything
 * read. Each successful fetch or mark-read passes the server's unread totals to the status
 * service.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// The bell in the planner's header: it shows the unread count and lists the latest
    /// notifications; picking one marks it read and opens what it is about.
    /// </summary>
    internal sealed class TaskNotificationsButton : Button
    {
        /// <summary>
        /// Each click fetches this many notifications, and the menu shows only that one page.
        /// </summary>
        private const int PageSize = 20;
        private readonly TaskPlannerApiClient api = new TaskPlannerApiClient();
        private Action<TaskPlannerTarget> navigate;

        public TaskNotificationsButton()
        {
            // PlacementTarget makes the menu open at the button.
            ContextMenu = new ContextMenu { PlacementTarget = this };
            // Subscribing on Loaded and unsubscribing on Unloaded means the static service holds
            // no reference to an unloaded button. The badge is refreshed on load to catch changes
            // made while it was unloaded.
            Loaded += (sender, e) => { TaskPlannerStatusService.Current.UnreadChanged += StatusService_UnreadChanged; UpdateBadge(); };
            Unloaded += (sender, e) => TaskPlannerStatusService.Current.UnreadChanged -= StatusService_UnreadChanged;
            Click += async (sender, e) => await ShowNotificationsAsync();
            UpdateBadge();
        }

        /// <summary>
        /// Without Attach, picking a notification still marks it read but navigates nowhere.
        /// </summary>
        internal void Attach(Action<TaskPlannerTarget> navigateTo)
        {
            navigate = navigateTo;
        }

        private void StatusService_UnreadChanged(object sender, EventArgs e)
        {
            // Content and ToolTip are UI properties, so the update is queued on the dispatcher.
            Dispatcher.BeginInvoke(new Action(UpdateBadge));
        }

        private void UpdateBadge()
        {
            int unread = TaskPlannerStatusService.Current.UnreadTotal;
            // Example: 3 unread shows the bell followed by "3"; 0 shows the bell alone.
            Content = unread > 0 ? "\U0001F514 " + unread.ToString(CultureInfo.CurrentCulture) : "\U0001F514";
            ToolTip = unread > 0
                ? TaskPlannerText.Format("Notifications.UnreadToolTip", "Notifications, {0} unread", unread)
                : TaskPlannerText.Get("Notifications.ToolTip", "Notifications");
            // The accessible name follows the tooltip, count included.
            System.Windows.Automation.AutomationProperties.SetName(this, (string)ToolTip);
        }

        private async Task ShowNotificationsAsync()
        {
            var result = await api.GetNotificationsAsync(null, false, null, PageSize);
            // The items are rebuilt on every click, and the menu opens in all three outcomes.
            ContextMenu.Items.Clear();
            if (!result.IsSuccessful)
            {
                Trace.TraceWarning("[PLANNOTIFY-001] Notifications could not be loaded. " + result.ErrorCode);
                // The error is added as a disabled item, so it cannot be clicked.
                ContextMenu.Items.Add(new MenuItem { Header = TaskPlannerText.GetErrorMessage(result.ErrorCode, result.ErrorMessage), IsEnabled = false });
            }
            else if (result.Value.Notifications.Count == 0)
            {
                ContextMenu.Items.Add(new MenuItem { Header = TaskPlannerText.Get("Notifications.Empty", "No notifications"), IsEnabled = false });
            }
            else
            {
                foreach (TaskPlannerNotification notification in result.Value.Notifications)
                {
                    ContextMenu.Items.Add(CreateItem(notification));
                }
                ContextMenu.Items.Add(new Separator());
                var markAll = new MenuItem { Header = TaskPlannerText.Get("Notifications.MarkAllRead", "Mark all as read") };
                markAll.Click += async (sender, e) => await MarkReadAsync(TaskPlannerReadRequest.ForAll(null));
                ContextMenu.Items.Add(markAll);
                // Totals are applied only when the list is non-empty; an empty or failed fetch
                // leaves the status service unchanged.
                TaskPlannerStatusService.Current.ApplyUnreadTotals(result.Value.Unread);
            }
            ContextMenu.IsOpen = true;
        }

        private MenuItem CreateItem(TaskPlannerNotification notification)
        {
            var item = new MenuItem
            {
                Header = TaskPlannerNotificationText.GetSentence(notification),
                FontWeight = notification.IsUnread ? FontWeights.SemiBold : FontWeights.Normal
            };
            item.Click += async (sender, e) =>
            {
                if (notification.IsUnread)
                {
                    // Items that are already read skip this request. Navigation also happens after
                    // a failed mark-read, which is only traced.
                    await MarkReadAsync(TaskPlannerReadRequest.ForIds(new[] { notification.Id }));
                }
                navigate?.Invoke(TaskPlannerTarget.FromNotification(notification));
            };
            return item;
        }

        private async Task MarkReadAsync(TaskPlannerReadRequest request)
        {
            var result = await api.MarkNotificationsReadAsync(request);
            if (result.IsSuccessful)
            {
                // The totals in the server's reply are passed to the status service.
                TaskPlannerStatusService.Current.ApplyUnreadTotals(result.Value);
            }
            else
            {
                Trace.TraceWarning("[PLANNOTIFY-002] Notifications could not be marked as read. " + result.ErrorCode);
            }
        }
    }
}
