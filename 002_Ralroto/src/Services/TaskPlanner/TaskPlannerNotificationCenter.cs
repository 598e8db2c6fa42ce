/*
 * Relays live planner events to two places: unread totals go to TaskPlannerStatusService, and
 * readable new notifications go to subscribers of NotificationReceived.
 * TaskPlannerNotificationCenter joins the shared live event hub on Start and leaves it on Stop.
 * TaskPlannerIndicator keeps availability and an unread count capped for display, and raises
 * PropertyChanged only for values that actually change.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Chat;

namespace ralroto.Services.TaskPlanner
{
    internal sealed class TaskPlannerNotificationEventArgs : EventArgs
    {
        public TaskPlannerNotificationEventArgs(TaskPlannerNotification notification)
        {
            Notification = notification;
        }

        public TaskPlannerNotification Notification { get; }
    }

    /// <summary>
    /// Turns live notices into notifications for the tray and unread totals for the status.
    /// </summary>
    internal sealed class TaskPlannerNotificationCenter
    {
        /// <summary>
        /// Guards isStarted, so that Start and Stop called from several threads add or remove the
        /// hub handler at most once.
        /// </summary>
        private readonly object syncRoot = new object();
        private bool isStarted;

        public static TaskPlannerNotificationCenter Current { get; } = new TaskPlannerNotificationCenter();

        public event EventHandler<TaskPlannerNotificationEventArgs> NotificationReceived;

        public void Start()
        {
            lock (syncRoot)
            {
                // A second Start returns here; a second subscription would deliver every
                // notification twice.
                if (isStarted) { return; }
                isStarted = true;
            }
            TaskPlannerLiveEventHub.Current.EventReceived += LiveEventHub_EventReceived;
        }

        public void Stop()
        {
            lock (syncRoot)
            {
                if (!isStarted) { return; }
                isStarted = false;
            }
            TaskPlannerLiveEventHub.Current.EventReceived -= LiveEventHub_EventReceived;
        }

        /// <summary>
        /// Runs on whichever thread publishes to the hub. The hub drops null events before raising,
        /// so e.Event is never null here.
        /// </summary>
        private void LiveEventHub_EventReceived(object sender, TaskPlannerLiveEventArgs e)
        {
            TaskPlannerLiveEvent liveEvent = e.Event;
            // Unread-changed events carry the totals directly in Data. They update the status
            // service and raise no notification.
            if (liveEvent.Event == TaskPlannerCodes.LiveEventUnreadChanged)
            {
                TaskPlannerStatusService.Current.ApplyUnreadTotals(TaskPlannerUnreadCounts.FromDictionary(liveEvent.Data));
                return;
            }
            // Any event code other than these two is ignored.
            if (liveEvent.Event != TaskPlannerCodes.LiveEventNotificationCreated) { return; }

            TaskPlannerNotification notification = TaskPlannerNotification.FromDictionary(
                JsonObjectReader.GetObject(liveEvent.Data, "notification"));
            // If no notification can be read from the "notification" object, the whole event is
            // dropped, and its unread totals are not applied either.
            if (notification == null) { return; }
            // The totals sit in a nested "unread" object. ApplyUnreadTotals ignores null counts,
            // so an event without it leaves the total unchanged.
            TaskPlannerStatusService.Current.ApplyUnreadTotals(TaskPlannerUnreadCounts.FromDictionary(
                JsonObjectReader.GetObject(liveEvent.Data, "unread")));
            // Raised after the totals are applied, so listeners that read UnreadTotal already see
            // the new count.
            NotificationReceived?.Invoke(this, new TaskPlannerNotificationEventArgs(notification));
        }
    }

    /// <summary>
    /// Whether the planner is there for the user and how many notifications wait, for the main
    /// window's title and the tray icon.
    /// </summary>
    internal sealed class TaskPlannerIndicator : INotifyPropertyChanged
    {
        /// <summary>
        /// Counts above this show as "99+"; for example, 120 gives "99+" and 7 gives "7".
        /// </summary>
        private const int MaxBadgeCount = 99;
        private bool isAvailable;
        private int unreadCount;

        public static TaskPlannerIndicator Current { get; } = new TaskPlannerIndicator();

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsAvailable => isAvailable;
        public int UnreadCount => unreadCount;
        public bool HasUnread => unreadCount > 0;

        public string BadgeText => unreadCount > MaxBadgeCount
            ? MaxBadgeCount.ToString(CultureInfo.CurrentCulture) + "+"
            : unreadCount.ToString(CultureInfo.CurrentCulture);

        /// <summary>
        /// Without the planner no unread count is shown.
        /// </summary>
        public void Update(bool available, int unread)
        {
            // An unavailable planner forces the count to zero, and negative input is clamped. For
            // example, Update(false, 5) stores 0 and Update(true, -3) stores 0.
            int count = available ? Math.Max(0, unread) : 0;
            if (isAvailable != available)
            {
                isAvailable = available;
                OnPropertyChanged(nameof(IsAvailable));
            }
            // HasUnread and BadgeText are derived from unreadCount, so all three are announced
            // together.
            if (unreadCount != count)
            {
                unreadCount = count;
                OnPropertyChanged(nameof(UnreadCount));
                OnPropertyChanged(nameof(HasUnread));
                OnPropertyChanged(nameof(BadgeText));
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
