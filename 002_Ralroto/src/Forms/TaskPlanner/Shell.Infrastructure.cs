/*
 * Provides shared WPF infrastructure for the task planner shell. It builds frozen solid and
 * hatched brushes from color strings. An attached behavior keeps a DatePicker's watermark in step
 * with the current UI language, and another attached property stores an icon geometry for view
 * tabs. A context object that planner views share holds the API client, workspace, owner window
 * and the caller's role and policies for one business account. The context raises AccessChanged
 * only when the role, assignment policy or past-edit rules differ, forwards live events, and wraps
 * timer and notification calls, logging failures through Trace and showing errors in a dialog.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;
using ralroto.Forms.Dialogs;
using ralroto.Models.TaskPlanner;
using ralroto.Services;
using ralroto.Services.Chat;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// Every brush returned here is frozen, which makes it read-only so one instance can be shared
    /// across elements and threads.
    /// </summary>
    internal static class TaskPlannerBrushes
    {
        /// <summary>
        /// Tile size in device-independent pixels. The pattern rectangle and the brush viewport and
        /// viewbox all use it, so one drawn tile maps exactly onto one repeated cell.
        /// </summary>
        private const double HatchStep = 6;

        public static SolidColorBrush CreateFrozenBrush(string hexColor)
        {
            // A blank or unparsable color string gives a transparent brush instead of an
            // exception.
            SolidColorBrush brush = new SolidColorBrush(ParseColor(hexColor, Colors.Transparent));
            brush.Freeze();
            return brush;
        }

        public static SolidColorBrush CreateFrozenBrush(string hexColor, double opacity)
        {
            Color color = ParseColor(hexColor, Colors.Transparent);
            // Opacity is clamped to 0..1 and scaled to an alpha byte, replacing any alpha in the
            // color string. For example, 0.4 gives round(102.0) = 102, 1.5 gives 255, and -0.2
            // gives 0.
            color.A = (byte)Math.Round(Math.Max(0, Math.Min(1, opacity)) * 255);
            SolidColorBrush brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        public static Brush CreateHatchBrush(string fillHex, string strokeHex)
        {
            GeometryGroup hatch = new GeometryGroup();
            // The main stripe runs diagonally across the tile. The two short segments cross the
            // top-left and bottom-right corners, where the neighbouring stripes only touch the
            // tile, so the 1-pixel pen is also drawn there and tiled stripes show no gaps at tile
            // corners.
            hatch.Children.Add(new LineGeometry(new Point(0, HatchStep), new Point(HatchStep, 0)));
            hatch.Children.Add(new LineGeometry(new Point(-1, 1), new Point(1, -1)));
            hatch.Children.Add(new LineGeometry(new Point(HatchStep - 1, HatchStep + 1), new Point(HatchStep + 1, HatchStep - 1)));

            DrawingGroup pattern = new DrawingGroup();
            pattern.Children.Add(new GeometryDrawing(
                CreateFrozenBrush(fillHex),
                null,
                new RectangleGeometry(new Rect(0, 0, HatchStep, HatchStep))));
            pattern.Children.Add(new GeometryDrawing(
                null,
                new Pen(CreateFrozenBrush(strokeHex), 1),
                hatch));

            // Absolute viewport and viewbox of one tile make the pattern repeat every HatchStep
            // pixels whatever the painted element's size, and they clip the corner segments that
            // reach outside the tile.
            DrawingBrush brush = new DrawingBrush(pattern)
            {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, HatchStep, HatchStep),
                ViewportUnits = BrushMappingMode.Absolute,
                Viewbox = new Rect(0, 0, HatchStep, HatchStep),
                ViewboxUnits = BrushMappingMode.Absolute
            };
            brush.Freeze();
            return brush;
        }

        /// <summary>
        /// Accepts any form ColorConverter understands after trimming. Blank input, or input that
        /// raises FormatException, returns the given fallback.
        /// </summary>
        private static Color ParseColor(string hexColor, Color fallback)
        {
            if (String.IsNullOrWhiteSpace(hexColor))
            {
                return fallback;
            }

            try
            {
                return (Color)ColorConverter.ConvertFromString(hexColor.Trim());
            }
            catch (FormatException)
            {
                return fallback;
            }
        }
    }

    /// <summary>
    /// Attached behavior for DatePicker. Setting IsEnabled hooks Loaded and Unloaded, and while the
    /// picker is loaded it listens to LocalizationService.LanguageChanged and rewrites the
    /// watermark. A non-empty Text value overrides the localized default.
    /// </summary>
    public static class PlannerDatePickerWatermark
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsEnabled",
                typeof(bool),
                typeof(PlannerDatePickerWatermark),
                new PropertyMetadata(false, OnIsEnabledChanged));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.RegisterAttached(
                "Text",
                typeof(string),
                typeof(PlannerDatePickerWatermark),
                new PropertyMetadata(null, OnTextChanged));

        /// <summary>
        /// Stores each picker's own handler delegate so that exact instance can later be removed
        /// from LanguageChanged. Without it, the subscription could not be detached.
        /// </summary>
        private static readonly DependencyProperty LanguageHandlerProperty =
            DependencyProperty.RegisterAttached(
                "LanguageHandler",
                typeof(EventHandler),
                typeof(PlannerDatePickerWatermark));

        public static bool GetIsEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject element, bool value)
        {
            element.SetValue(IsEnabledProperty, value);
        }

        public static string GetText(DependencyObject element)
        {
            return (string)element.GetValue(TextProperty);
        }

        public static void SetText(DependencyObject element, string value)
        {
            element.SetValue(TextProperty, value);
        }

        private static void OnIsEnabledChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            DatePicker picker = element as DatePicker;
            if (picker == null)
            {
                return;
            }

            // Handlers are removed before any are added so that toggling IsEnabled repeatedly
            // never attaches Loaded or Unloaded twice; removing a handler that is not attached
            // does nothing.
            picker.Loaded -= Picker_Loaded;
            picker.Unloaded -= Picker_Unloaded;
            if (!(bool)e.NewValue)
            {
                UnsubscribeFromLanguage(picker);
                return;
            }

            picker.Loaded += Picker_Loaded;
            picker.Unloaded += Picker_Unloaded;
            // A picker that is already loaded will not raise Loaded again for this load, so it
            // subscribes now.
            if (picker.IsLoaded)
            {
                SubscribeToLanguage(picker);
            }
        }

        private static void OnTextChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            DatePicker picker = element as DatePicker;
            // Before load, the template parts may not exist; the Loaded path applies the text
            // anyway. Pickers without the behavior ignore Text changes.
            if (picker != null && picker.IsLoaded && GetIsEnabled(picker))
            {
                Apply(picker);
            }
        }

        private static void Picker_Loaded(object sender, RoutedEventArgs e)
        {
            SubscribeToLanguage((DatePicker)sender);
        }

        private static void Picker_Unloaded(object sender, RoutedEventArgs e)
        {
            UnsubscribeFromLanguage((DatePicker)sender);
        }

        private static void SubscribeToLanguage(DatePicker picker)
        {
            // Unsubscribing first keeps at most one language handler per picker when Loaded fires
            // again, for example after the picker is re-parented.
            UnsubscribeFromLanguage(picker);
            EventHandler handler = delegate
            {
                // The language event may be raised off the UI thread. The picker is then updated
                // asynchronously on its own dispatcher, and the update is skipped once that
                // dispatcher is shutting down.
                if (picker.Dispatcher.CheckAccess())
                {
                    Apply(picker);
                }
                else if (!picker.Dispatcher.HasShutdownStarted)
                {
                    picker.Dispatcher.BeginInvoke(new Action(delegate { Apply(picker); }));
                }
            };
            picker.SetValue(LanguageHandlerProperty, handler);
            Services.Localization.LocalizationService.Current.LanguageChanged += handler;
            // Applies the text right away so the watermark is correct from load, not only after
            // the next language switch.
            Apply(picker);
        }

        private static void UnsubscribeFromLanguage(DatePicker picker)
        {
            // A null handler means the picker was never subscribed or was already removed, so
            // calling this twice is harmless.
            EventHandler handler = picker.GetValue(LanguageHandlerProperty) as EventHandler;
            if (handler == null)
            {
                return;
            }

            Services.Localization.LocalizationService.Current.LanguageChanged -= handler;
            picker.ClearValue(LanguageHandlerProperty);
        }

        private static void Apply(DatePicker picker)
        {
            // Forces the template to be built so FindName can find PART_TextBox even before the
            // first render. If the template lacks that part, nothing is changed.
            picker.ApplyTemplate();
            DatePickerTextBox textBox = picker.Template != null
                ? picker.Template.FindName("PART_TextBox", picker) as DatePickerTextBox
                : null;
            if (textBox == null)
            {
                return;
            }

            // The nested text box's template is built the same way, since PART_Watermark lives
            // inside it.
            textBox.ApplyTemplate();
            ContentControl watermark = textBox.Template != null
                ? textBox.Template.FindName("PART_Watermark", textBox) as ContentControl
                : null;
            if (watermark != null)
            {
                watermark.Content = GetWatermarkText(picker);
            }
        }

        private static string GetWatermarkText(DatePicker picker)
        {
            // An explicit non-empty Text wins; otherwise the localized shell string is used, with
            // an English fallback.
            string configuredText = GetText(picker);
            if (!String.IsNullOrEmpty(configuredText))
            {
                return configuredText;
            }

            return Services.TaskPlanner.TaskPlannerText.Get(
                "Shell.DatePickerWatermark",
                "Select a date");
        }
    }

    public static class ViewTabIcon
    {
        /// <summary>
        /// Has no change callback; it only stores a geometry for styles or bindings to read.
        /// </summary>
        public static readonly DependencyProperty GeometryProperty =
            DependencyProperty.RegisterAttached(
                "Geometry",
                typeof(Geometry),
                typeof(ViewTabIcon),
                new PropertyMetadata(null));

        public static Geometry GetGeometry(DependencyObject element)
        {
            return (Geometry)element.GetValue(GeometryProperty);
        }

        public static void SetGeometry(DependencyObject element, Geometry value)
        {
            element.SetValue(GeometryProperty, value);
        }
    }

    /// <summary>
    /// BusinessAccountId is fixed at construction, and every later status update or API call in
    /// this class is tied to that account.
    /// </summary>
    internal sealed class TaskPlannerContext
    {
        private readonly Action<TaskPlannerTarget> navigate;
        private int unreadMessages;
        /// <summary>
        /// Set while a timer start or stop is awaiting; a second request made during that time
        /// returns at once and does nothing.
        /// </summary>
        private bool isTimerChanging;

        public TaskPlannerContext(
            TaskPlannerApiClient api,
            TaskPlannerWorkspace workspace,
            Window owner,
            TaskPlannerBusinessStatus business,
            int currentUserId,
            Action<TaskPlannerTarget> navigate)
        {
            // api, workspace and business are required. owner and navigate may be null: ShowError
            // falls back to the main window, and Navigate skips a missing delegate.
            Api = api ?? throw new ArgumentNullException("api");
            Workspace = workspace ?? throw new ArgumentNullException("workspace");
            if (business == null)
            {
                throw new ArgumentNullException("business");
            }

            Owner = owner;
            BusinessAccountId = business.BusinessAccountId;
            CurrentUserId = currentUserId;
            this.navigate = navigate;
            Filter = new TaskPlannerFilter();
            Attachments = new MessageAttachmentService(api, BusinessAccountId);
            // No AccessChanged handler can be attached yet, so this call only fills in the name,
            // role, policy and past-edit settings.
            ApplyBusiness(business);
        }

        public event EventHandler AccessChanged;
        public event EventHandler<TaskPlannerLiveEventArgs> LiveEventReceived;

        public TaskPlannerApiClient Api { get; private set; }
        public TaskPlannerWorkspace Workspace { get; private set; }
        public MessageAttachmentService Attachments { get; private set; }
        public Window Owner { get; private set; }
        public int BusinessAccountId { get; private set; }
        public int CurrentUserId { get; private set; }
        public string BusinessName { get; private set; }
        public string Role { get; private set; }
        /// <summary>
        /// Owner status is an exact, case-sensitive match on "owner".
        /// </summary>
        public bool IsOwner { get { return Role == "owner"; } }
        public bool IsManager { get { return TaskPlannerCodes.IsManagerRole(Role); } }
        public string AssignmentPolicy { get; private set; }
        public TaskPlannerPastEdit PastEdit { get; private set; }
        public TaskPlannerFilter Filter { get; private set; }

        public int UnreadMessages
        {
            get { return unreadMessages; }
            set
            {
                // Negative counts are clamped to 0, and the event is raised only when the stored
                // value changes. For example, setting -3 while the count is already 0 raises
                // nothing.
                int normalized = Math.Max(0, value);
                if (normalized == unreadMessages)
                {
                    return;
                }

                unreadMessages = normalized;
                if (UnreadMessagesChanged != null)
                {
                    UnreadMessagesChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler UnreadMessagesChanged;

        internal void ApplyBusiness(TaskPlannerBusinessStatus business)
        {
            // A status for a different account is ignored, so an update meant for another business
            // cannot overwrite this context.
            if (business == null || business.BusinessAccountId != BusinessAccountId)
            {
                return;
            }

            // Computed before the fields are overwritten because it compares the old values with
            // the new ones. A change of business name alone does not raise AccessChanged.
            bool accessChanged = Role != business.Role ||
                AssignmentPolicy != business.AssignmentPolicy ||
                !IsSamePastEdit(PastEdit, business.PastEdit);
            BusinessName = business.Name;
            Role = business.Role;
            // A missing assignment policy is stored as "everyone".
            AssignmentPolicy = business.AssignmentPolicy ?? "everyone";
            PastEdit = business.PastEdit;
            if (accessChanged)
            {
                if (AccessChanged != null)
                {
                    AccessChanged(this, EventArgs.Empty);
                }
            }
        }

        internal void RaiseLiveEvent(TaskPlannerLiveEvent liveEvent)
        {
            if (liveEvent == null)
            {
                return;
            }

            if (LiveEventReceived != null)
            {
                LiveEventReceived(this, new TaskPlannerLiveEventArgs(liveEvent));
            }
        }

        private static bool IsSamePastEdit(TaskPlannerPastEdit first, TaskPlannerPastEdit second)
        {
            // Two nulls count as equal; one null and one value count as different.
            if (first == null || second == null)
            {
                return first == second;
            }

            // Compares field by field, so a new but identical object does not count as a change.
            // Because BusinessToday is included, a change of business day does count as one.
            return first.Policy == second.Policy &&
                first.AllowedFrom == second.AllowedFrom &&
                first.ManualLogAllowedFrom == second.ManualLogAllowedFrom &&
                first.BusinessToday == second.BusinessToday &&
                first.AppliesToMe == second.AppliesToMe;
        }

        public void Navigate(TaskPlannerTarget target)
        {
            if (target != null && navigate != null)
            {
                navigate(target);
            }
        }

        public void OpenTask(int taskId)
        {
            TaskEditorDialog.ShowEdit(Owner, this, taskId);
        }

        /// <summary>
        /// On success, the server's new unread totals are pushed into the shared status service. A
        /// failure is only traced and is not shown to the user.
        /// </summary>
        public async System.Threading.Tasks.Task MarkTaskNotificationsReadAsync(int taskId)
        {
            ChatOperationResult<TaskPlannerUnreadCounts> result =
                await Api.MarkNotificationsReadAsync(
                    TaskPlannerReadRequest.ForTask(BusinessAccountId, taskId),
                    CancellationToken.None);
            if (result.IsSuccessful)
            {
                TaskPlannerStatusService.Current.ApplyUnreadTotals(result.Value);
            }
            else
            {
                Trace.TraceWarning("[" + "PLANSHELL-001" + "] Task notifications could not be marked as read. "
                    + result.ErrorCode);
            }
        }

        /// <summary>
        /// The shown text comes from mapping the error code together with the server message. The
        /// dialog's owner falls back to the application's main window when this context has none.
        /// </summary>
        public void ShowError(string errorCode, string serverMessage)
        {
            ErrorDetailsDialog dialog = new ErrorDetailsDialog(
                errorCode,
                TaskPlannerText.GetErrorMessage(errorCode, serverMessage));
            WpfWindowService.ShowDialog(dialog, Owner ?? Application.Current?.MainWindow);
        }

        public bool IsMyTimerRunning(int taskId)
        {
            TaskPlannerActivity activity = CalendarTaskTime.FindActivity(
                Workspace.Activities,
                taskId,
                CurrentUserId);
            // The UserId check means this returns true only for an activity that belongs to the
            // current user.
            return activity != null && activity.UserId == CurrentUserId;
        }

        /// <summary>
        /// A rejected start or stop is shown through ShowTimerError. A thrown exception, other than
        /// OutOfMemoryException, is traced and shown as NETWORK_ERROR. The guard flag is reset in
        /// finally so that a failure does not block later timer changes.
        /// </summary>
        public async System.Threading.Tasks.Task SetTimerRunningAsync(int taskId, bool isRunning)
        {
            if (isTimerChanging)
            {
                return;
            }

            isTimerChanging = true;
            try
            {
                if (isRunning)
                {
                    ShowTimerError(await Workspace.StartTimerAsync(taskId), "PLANSHELL-007");
                }
                else
                {
                    await StopMyTimerAsync();
                }
            }
            catch (Exception exception) when (!(exception is OutOfMemoryException))
            {
                Trace.TraceWarning("[" + "PLANSHELL-009" + "] Timer could not be changed. " + exception.Message);
                ShowError("NETWORK_ERROR", exception.Message);
            }
            finally
            {
                isTimerChanging = false;
            }
        }

        private async System.Threading.Tasks.Task StopMyTimerAsync()
        {
            ChatOperationResult<TaskPlannerWorkLog> result = await Workspace.StopTimerAsync();
            // This error code means no timer is running, so the local activity list is refreshed
            // instead of showing an error.
            if (result.ErrorCode == "PLANNER_WORK_LOG_NOT_RUNNING")
            {
                await Workspace.RefreshActivitiesAsync();
                return;
            }

            ShowTimerError(result, "PLANSHELL-008");
        }

        /// <summary>
        /// Does nothing on success. On failure, it traces with the caller's log code and shows the
        /// error dialog; the codes PLANSHELL-007 and PLANSHELL-008 tell starting and stopping
        /// apart.
        /// </summary>
        private void ShowTimerError<T>(ChatOperationResult<T> result, string logCode)
        {
            if (result.IsSuccessful)
            {
                return;
            }

            Trace.TraceWarning("[" + logCode + "] Timer change was rejected. " + result.ErrorCode);
            ShowError(result.ErrorCode, result.ErrorMessage);
        }
    }
}
