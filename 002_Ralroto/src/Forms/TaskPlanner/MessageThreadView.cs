/*
 * Shows one planner conversation (or a task's comments) as a scrolling WPF list and handles
 * paging, live updates, read tracking, sending, deleting and attachments. Attach subscribes to a
 * context's live events and workspace changes. OpenAsync then loads the newest page into
 * `messages`, and RebuildItems projects that list into `items` (day separators plus message items)
 * bound to MessageList. Each async operation captures `openVersion` and the current context and
 * drops its result if CloseConversation or Attach changed them during the await. Read receipts are
 * debounced through a one-second timer gated by CanMarkRead, and sends reuse a client message id
 * so the server response and the live event collapse into one entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.
Globalization;
using System.IO;
using System.Linq;
using System.Runtime.
InteropServices;
using System.Threading.Tasks;
using System.
Windows;
using System.Windows.Controls;
using System.Windows.
Data;
using System.Windows.
Input;
using System.Windows.
Media;
using System.Windows.Media.Imaging;
using System.
Windows.Threading;
using Microsoft.Win32;
using ralroto.
Forms.Chat;
using ralroto.
Models.TaskPlanner;
using ralroto.Services;
using ralroto.
Services.Chat;
using ralroto.Services.
Localization;
using ralroto.Services.TaskPlanner;
using Brush = System.Windows.Media.Brush;
using Image = System.Drawing.Image;

namespace ralroto.Forms.TaskPlanner {
    public partial class MessageThreadView : System.Windows.Controls.UserControl {
        /// <summary>
        /// Number of messages requested by each GetMessagesAsync call, for the first page and for
        /// every older page.
        /// </summary>
        private const int PageSize = 50;
        /// <summary>
        /// An upward scroll that ends within this many pixels of the top starts loading the next
        /// older page.
        /// </summary>
        private const double LoadOlderThreshold = 48;
        /// <summary>
        /// IsAtBottom accepts an offset this close to the end; with ScrollableHeight 1000, an
        /// offset of 976 or more counts as the bottom.
        /// </summary>
        private const double BottomTolerance = 24;
        /// <summary>
        /// Consecutive messages from the same author within this span share one header; see
        /// IsGroupedWithPrevious.
        /// </summary>
        private static readonly TimeSpan GroupingWindow = TimeSpan.FromMinutes(5);
        private static readonly Brush UnknownAuthorBrush = TaskPlannerBrushes.CreateFrozenBrush("#94A3B8");
        /// <summary>
        /// Display list bound to MessageList, holding MessageDayItem and MessageItem objects; it is
        /// derived from `messages` and regenerated or patched from it.
        /// </summary>
        private readonly ObservableCollection<object> items = new ObservableCollection<object>();
        /// <summary>
        /// Loaded messages in ascending Id order; messages[0] is the paging cursor for older
        /// history and the last entry is the mark-read target.
        /// </summary>
        private readonly List<TaskPlannerMessage> messages = new List<TaskPlannerMessage>();
        private readonly DispatcherTimer markReadTimer;
        /// <summary>
        /// Decoded thumbnails keyed by attachment id, so rebuilding items does not fetch them
        /// again; cleared on Detach because the cache belongs to the old context.
        /// </summary>
        private readonly Dictionary<string, ImageSource> previewCache = new Dictionary<string, ImageSource>(StringComparer.Ordinal);
        private TaskPlannerContext context;
        private TaskPlannerConversation conversation;
        private Window hostWindow;
        private bool hasMore;
        private bool isLoaded;
        private bool isLoadingOlder;
        private bool isCommentsMode;
        /// <summary>
        /// Highest message id known to be read; CanMarkRead only proceeds while the newest loaded
        /// message is above it.
        /// </summary>
        private int lastReadMessageId;
        /// <summary>
        /// Incremented by every CloseConversation; async loads compare their captured copy against
        /// it to discard results for a conversation no longer shown.
        /// </summary>
        private int openVersion;
        /// <summary>
        /// Content key and client id of the last send attempt; see GetClientMessageId.
        /// </summary>
        private string pendingSendKey;
        private string pendingClientMessageId;

        /// <summary>
        /// The context menu starts empty and is filled on each opening. TaskLinkClickedEvent is
        /// handled here as it bubbles up from any MessageBodyBlock inside the list.
        /// </summary>
        public MessageThreadView() {
            InitializeComponent();
            MessageList.ItemsSource = items;
            MessageList.ContextMenu = new ContextMenu();
            MessageList.ContextMenuOpening += MessageList_ContextMenuOpening;
            markReadTimer = new DispatcherTimer {
                Interval = TimeSpan.FromSeconds(1)
            };
            markReadTimer.Tick += MarkReadTimer_Tick;
            Composer.SendRequested += Composer_SendRequested;
            AddHandler(MessageBodyBlock.TaskLinkClickedEvent, new RoutedEventHandler(OnTaskLinkClicked));
            ApplyLocalization();            
        }

        internal event EventHandler<MessageThreadReadEventArgs> ConversationRead;
        internal event EventHandler<TaskPlannerMessageEventArgs> MessageAdded;
        internal event EventHandler RetryRequested;

        /// <summary>
        /// The setter reapplies localization right away, so labels switch between comment and chat
        /// wording without waiting for a language change.
        /// </summary>
        internal bool IsCommentsMode {
            get => isCommentsMode;
            set {
                isCommentsMode = value;
                ApplyLocalization();
            }
        }

        internal int? ConversationId => conversation?.Id;

        /// <summary>
        /// Detach runs first so the previous context's handlers are removed and its conversation
        /// closed; passing null leaves the view detached.
        /// </summary>
        internal void Attach(TaskPlannerContext newContext) {
            Detach();
            context = newContext;
            if (context == null) { return; }
            context.LiveEventReceived += Context_LiveEventReceived;
            context.Workspace.Changed += Workspace_Changed;
            Composer.Attach(context);
        }

        /// <summary>
        /// Closing the conversation bumps openVersion, so loads still in flight for the old context
        /// are discarded when they return.
        /// </summary>
        internal void Detach() {
            if (context == null) { return; }
            context.LiveEventReceived -= Context_LiveEventReceived;
            context.Workspace.Changed -= Workspace_Changed;
            Composer.Detach();
            CloseConversation();
            previewCache.Clear();
            context = null;
        }

        /// <summary>
        /// The host window is captured here because CanMarkRead requires that window to be active,
        /// and its Activated event re-queues mark-read when the user comes back.
        /// </summary>
        private void OnThreadLoaded(object sender, RoutedEventArgs e) {
            isLoaded = true;
            hostWindow = Window.GetWindow(this);
            if (hostWindow != null) {
                hostWindow.Activated += HostWindow_Activated;
            }
            LocalizationService.Current.LanguageChanged += Localization_LanguageChanged;
            ApplyLocalization();
            QueueMarkRead();
        }

        /// <summary>
        /// Reverses the Loaded subscriptions; clearing isLoaded and hostWindow also makes
        /// CanMarkRead fail until the view is loaded again.
        /// </summary>
        private void OnThreadUnloaded(object sender, RoutedEventArgs e) {
            isLoaded = false;
            if (hostWindow != null) {
                hostWindow.Activated -= HostWindow_Activated;
            }
            hostWindow = null;
            LocalizationService.Current.LanguageChanged -= Localization_LanguageChanged;
            markReadTimer.Stop();
        }

        /// <summary>
        /// Closes any current thread, prepares the composer, then fetches the newest page with no
        /// cursor. The version and context are captured after CloseConversation has incremented the
        /// counter; if another open, a close or a re-attach happens during the await, the page is
        /// dropped.
        /// </summary>
        internal async Task OpenAsync(TaskPlannerConversation target) {
            CloseConversation();
            if (target == null || context == null) { return; }
            conversation = target;
            lastReadMessageId = target.LastReadMessageId;
            Composer.SetMentionableUsers(GetMentionableUsers(target));
            Composer.SetConversation(target.Id);
            int version = openVersion;
            TaskPlannerContext current = context;
            var result = await current.Api.GetMessagesAsync(current.BusinessAccountId, target.Id, null, null, PageSize);
            if (version != openVersion || !ReferenceEquals(current, context)) { return; }
            if (!result.IsSuccessful) {
                Trace.TraceWarning("[PLANMSG-001] Conversation messages could not be loaded. " + result.ErrorCode);
                // Ends with the error banner and an empty list; RetryButton_Click reopens the same
                // conversation.
                ShowError(TaskPlannerText.GetErrorMessage(result.ErrorCode, result.ErrorMessage));
                return;
            }
            ShowFirstPage(result.Value);
        }

        /// <summary>
        /// The counter is incremented first so any pending first-page or older-page result is
        /// ignored. Paging flags, the loading indicator, the timer and the composer are reset, and
        /// UpdateThreadState hides the empty panel because conversation is now null.
        /// </summary>
        internal void CloseConversation() {
            openVersion++;
            conversation = null;
            messages.Clear();
            items.Clear();
            hasMore = false;
            isLoadingOlder = false;
            LoadingOlderText.Visibility = Visibility.Collapsed;
            markReadTimer.Stop();
            HideError();
            Composer.Clear();
            Composer.SetConversation(null);
            UpdateThreadState();
        }

        internal void FocusComposer() {
            Composer.FocusEditor();
        }

        /// <summary>
        /// The page is sorted by Id so the list reads oldest to newest. Scrolling is posted at
        /// Loaded priority so the new items are laid out before ScrollToEnd measures them.
        /// </summary>
        private void ShowFirstPage(TaskPlannerMessagePage page) {
            messages.AddRange(page.Messages.OrderBy(message => message.Id));
            hasMore = page.HasMore;
            HideError();
            RebuildItems();
            UpdateThreadState();
            Dispatcher.BeginInvoke(new Action(ScrollToEndAfterOpen), DispatcherPriority.Loaded);
        }

        /// <summary>
        /// When the first page does not fill the viewport (ScrollableHeight below 1), no upward
        /// scroll can happen, so the next older page is requested right away.
        /// </summary>
        private void ScrollToEndAfterOpen() {
            MessagesScroller.ScrollToEnd();
            if (MessagesScroller.ScrollableHeight < 1 && hasMore) {
                LoadOlderAsync();
            }
            QueueMarkRead();
        }

        /// <summary>
        /// Only direct conversations with a known other user limit mentions to the two
        /// participants; every other conversation passes null to the composer.
        /// </summary>
        private IEnumerable<int> GetMentionableUsers(TaskPlannerConversation target) {
            if (target.Kind != "direct" || !target.OtherUserId.HasValue) { return null; }
            return new[] { context.CurrentUserId, target.OtherUserId.Value };
        }

        /// <summary>
        /// With no open conversation there is nothing to reopen, so the host is asked to retry
        /// through RetryRequested.
        /// </summary>
        private void RetryButton_Click(object sender, RoutedEventArgs e) {
            TaskPlannerConversation target = conversation;
            if (target == null) {
                RetryRequested?.Invoke(this, EventArgs.Empty);
                return;
            }
            OpenAsync(target);
        }

        /// <summary>
        /// Older history loads only on an upward move into the top band. After PrependPage moves
        /// the offset down the change is positive, so it does not trigger again; isLoadingOlder
        /// blocks overlapping requests.
        /// </summary>
        private void MessagesScroller_ScrollChanged(object sender, ScrollChangedEventArgs e) {
            bool nearTop = MessagesScroller.VerticalOffset <= LoadOlderThreshold;
            if (e.VerticalChange < 0 && nearTop && hasMore && !isLoadingOlder && messages.Count > 0) {
                LoadOlderAsync();
            }
            if (IsAtBottom()) { QueueMarkRead(); }
        }

        /// <summary>
        /// The oldest loaded id is passed as the paging cursor. If the conversation changed during
        /// the await the result is discarded; CloseConversation has already reset isLoadingOlder
        /// and the indicator in that case.
        /// </summary>
        private async Task LoadOlderAsync() {
            if (context == null || conversation == null || messages.Count == 0) { return; }
            isLoadingOlder = true;
            LoadingOlderText.Visibility = Visibility.Visible;
            int version = openVersion;
            TaskPlannerContext current = context;
            var result = await current.Api.GetMessagesAsync(current.BusinessAccountId, conversation.Id, messages[0].Id, null, PageSize);
            if (version != openVersion) { return; }
            isLoadingOlder = false;
            LoadingOlderText.Visibility = Visibility.Collapsed;
            if (!result.IsSuccessful) {
                Trace.TraceWarning("[PLANMSG-003] Older messages could not be loaded. " + result.ErrorCode);
                ShowError(TaskPlannerText.GetErrorMessage(result.ErrorCode, result.ErrorMessage));
                return;
            }
            PrependPage(result.Value);
        }

        /// <summary>
        /// Keeps the same messages on screen while content is added above them. With extent 2000
        /// and offset 100 the distance from the bottom is 1900; after the prepend the extent is
        /// 3000 and the offset is set to 1100. Ids already loaded are filtered out before the
        /// sorted page is inserted at index 0.
        /// </summary>
        private void PrependPage(TaskPlannerMessagePage page) {
            double distanceFromBottom = MessagesScroller.ExtentHeight - MessagesScroller.VerticalOffset;
            var knownIds = new HashSet<int>(messages.Select(message => message.Id));
            messages.InsertRange(0, page.Messages.Where(message => !knownIds.Contains(message.Id)).OrderBy(message => message.Id));
            hasMore = page.HasMore;
            RebuildItems();
            UpdateThreadState();
            // Forces a layout pass so ExtentHeight includes the prepended items before the offset
            // is restored.
            MessagesScroller.UpdateLayout();
            MessagesScroller.ScrollToVerticalOffset(MessagesScroller.ExtentHeight - distanceFromBottom);
        }

        private bool IsAtBottom() {
            return MessagesScroller.VerticalOffset >= MessagesScroller.ScrollableHeight - BottomTolerance;
        }

        private void HostWindow_Activated(object sender, EventArgs e) {
            QueueMarkRead();
        }

        private void OnThreadVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            QueueMarkRead();
        }

        /// <summary>
        /// Stop followed by Start restarts the one-second interval, so bursts of scroll, activation
        /// and visibility triggers produce a single tick.
        /// </summary>
        private void QueueMarkRead() {
            if (!CanMarkRead()) { return; }
            markReadTimer.Stop();
            markReadTimer.Start();
        }

        /// <summary>
        /// Requires that the newest message is actually in front of the user: loaded, visible, in
        /// the active window and scrolled to the bottom. It also requires that the newest message
        /// is unread, so no call goes out when nothing changed.
        /// </summary>
        private bool CanMarkRead() {
            return context != null && conversation != null && isLoaded && IsVisible &&
                   messages.Count > 0 && hostWindow != null && hostWindow.IsActive &&
                   IsAtBottom() && messages[messages.Count - 1].Id > lastReadMessageId;
        }

        /// <summary>
        /// The timer is one-shot and conditions are checked again because they may have changed
        /// during the interval. lastReadMessageId is raised before the await so later triggers do
        /// not repeat the call. On failure it is restored only if the same conversation is still
        /// open, since opening another one replaced it.
        /// </summary>
        private async void MarkReadTimer_Tick(object sender, EventArgs e) {
            markReadTimer.Stop();
            if (!CanMarkRead()) { return; }
            TaskPlannerContext current = context;
            int conversationId = conversation.Id;
            int messageId = messages[messages.Count - 1].Id;
            int previousReadId = lastReadMessageId;
            lastReadMessageId = messageId;
            var result = await current.Api.MarkConversationReadAsync(current.BusinessAccountId, conversationId, messageId);
            if (!result.IsSuccessful) {
                Trace.TraceWarning("[PLANMSG-002] Conversation could not be marked as read. " + result.ErrorCode);
                if (conversation?.Id == conversationId) {
                    lastReadMessageId = previousReadId;
                }
                return;
            }
            // Global unread counts come from the server response; ConversationRead lets the host
            // update its own list.
            TaskPlannerStatusService.Current.ApplyUnreadTotals(result.Value);
            ConversationRead?.Invoke(this, new MessageThreadReadEventArgs(conversationId, messageId));
        }

        /// <summary>
        /// The empty panel appears only for an open conversation with no messages and no error
        /// banner. The thread-start label appears once the full history is loaded (hasMore false).
        /// The composer is enabled only while a conversation is open.
        /// </summary>
        private void UpdateThreadState() {
            bool showEmpty = conversation != null && messages.Count == 0 && ErrorBanner.Visibility != Visibility.Visible;
            EmptyPanel.Visibility = showEmpty ? Visibility.Visible : Visibility.Collapsed;
            ThreadStartText.Visibility = messages.Count > 0 && !hasMore ? Visibility.Visible : Visibility.Collapsed;
            Composer.IsEnabled = conversation != null;
        }

        /// <summary>
        /// Calls UpdateThreadState so the empty panel gives way to the banner; HideError does not,
        /// and its callers update state themselves.
        /// </summary>
        internal void ShowError(string text) {
            ErrorText.Text = text;
            ErrorBanner.Visibility = Visibility.Visible;
            UpdateThreadState();
        }

        private void HideError() {
            ErrorBanner.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// LanguageChanged may arrive off the UI thread and is then marshalled. On the UI thread,
        /// items are also rebuilt because day labels and fallback names are localized strings baked
        /// into each item.
        /// </summary>
        private void Localization_LanguageChanged(object sender, EventArgs e) {
            if (!Dispatcher.CheckAccess()) {
                Dispatcher.BeginInvoke(new Action(ApplyLocalization));
                return;
            }
            ApplyLocalization();
            RebuildItems();
        }

        /// <summary>
        /// Sets fixed labels, choosing comment or chat wording from isCommentsMode, and forwards
        /// the call to the composer.
        /// </summary>
        internal void ApplyLocalization() {
            RetryButton.Content = TaskPlannerText.Get("Shell.RetryButton", "Retry");
            LoadingOlderText.Text = TaskPlannerText.Get("Messages.LoadingOlder", "Loading earlier messages…");
            RetentionNoticeText.Text = isCommentsMode
                ? TaskPlannerText.Get("Comments.RetentionNotice", "Comments and files are kept for one year.")
                : TaskPlannerText.Get("Messages.RetentionNotice", "Messages and files in this chat are kept for one year.");
            ThreadStartText.Text = isCommentsMode
                ? TaskPlannerText.Get("Comments.ThreadStart", "This is where the comments start.")
                : TaskPlannerText.Get("Messages.ThreadStart", "This is where the conversation starts.");
            EmptyTitleText.Text = isCommentsMode
                ? TaskPlannerText.Get("Comments.EmptyTitle", "No comments yet")
                : TaskPlannerText.Get("Messages.EmptyTitle", "No messages yet");
            EmptyText.Text = isCommentsMode
                ? TaskPlannerText.Get("Comments.EmptyText", "Ask a question or leave a note for the team. Type @ to notify someone.")
                : TaskPlannerText.Get("Messages.EmptyText", "Write the first message below. Type @ to mention someone or # to link a task.");
            Composer.ApplyLocalization();
        }

        /// <summary>
        /// Regenerates every display item, passing each message its predecessor so day separators
        /// and header grouping are recomputed from the current order.
        /// </summary>
        private void RebuildItems() {
            items.Clear();
            TaskPlannerMessage previous = null;
            foreach (TaskPlannerMessage message in messages) {
                AddItems(message, previous);
                previous = message;
            }
        }

        /// <summary>
        /// A separator is added for the first message or on a change of local date. Grouping
        /// applies only when no separator was added, so a reply at 00:01 to the same author's 23:58
        /// message still shows its header under the new day.
        /// </summary>
        private void AddItems(TaskPlannerMessage message, TaskPlannerMessage previous) {
            DateTime day = GetLocalTime(message).Date;
            bool showDay = previous == null || GetLocalTime(previous).Date != day;
            if (showDay) {
                items.Add(new MessageDayItem(day, FormatDay(day)));
            }
            items.Add(CreateItem(message, !showDay && IsGroupedWithPrevious(previous, message)));
        }

        /// <summary>
        /// Needs the same non-null author and both timestamps. The gap must be between zero and
        /// five minutes inclusive: 10:00 then 10:05 groups, 10:05:01 does not, and a negative gap
        /// from out-of-order timestamps never groups.
        /// </summary>
        internal static bool IsGroupedWithPrevious(TaskPlannerMessage previous, TaskPlannerMessage message) {
            if (previous == null || message == null || !previous.UserId.HasValue || previous.UserId != message.UserId ||
                !previous.CreatedAt.HasValue || !message.CreatedAt.HasValue) {
                return false;
            }
            TimeSpan interval = message.CreatedAt.Value - previous.CreatedAt.Value;
            return interval >= TimeSpan.Zero && interval <= GroupingWindow;
        }

        /// <summary>
        /// A message without CreatedAt is treated as happening now, so it lands under today's
        /// separator and shows the current time.
        /// </summary>
        private static DateTime GetLocalTime(TaskPlannerMessage message) {
            if (!message.CreatedAt.HasValue) { return DateTime.Now; }
            return TaskPlannerSchedule.ToLocal(message.CreatedAt.Value);
        }

        /// <summary>
        /// Today and yesterday get localized words; other dates use the current culture's long date
        /// pattern ("D").
        /// </summary>
        private static string FormatDay(DateTime day) {
            if (day == DateTime.Today) { return TaskPlannerText.Get("Messages.Today", "Today"); }
            if (day == DateTime.Today.AddDays(-1)) { return TaskPlannerText.Get("Messages.Yesterday", "Yesterday"); }
            return day.ToString("D", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Author details come from the workspace at build time; an unresolved author gets the
        /// fallback name, "?" initials and the shared fallback brush. isGrouped is inverted into
        /// the header flag. AutomationName joins the author, each part's text and each attachment
        /// tooltip into one string for accessibility.
        /// </summary>
        private MessageItem CreateItem(TaskPlannerMessage message, bool isGrouped) {
            TaskPlannerMember member = message.UserId.HasValue ? context?.Workspace.FindMember(message.UserId.Value) : null;
            // A message with null UserId never compares equal to CurrentUserId, so it is never
            // shown as the user's own.
            bool isOwn = context != null && message.UserId == context.CurrentUserId;
            DateTime time = GetLocalTime(message);
            string name = member?.DisplayName ?? TaskPlannerText.Get("Messages.UnknownAuthor", "Former member");
            var parts = CreateParts(message);
            var attachments = CreateAttachmentItems(message);
            return new MessageItem(message, isOwn, !isGrouped) {
                AuthorName = name,
                AuthorInitials = member?.Initials ?? "?",
                AuthorBrush = member == null ? UnknownAuthorBrush : TaskPlannerBrushes.CreateFrozenBrush(member.Color),
                TimeText = time.ToString("t", CultureInfo.CurrentCulture),
                TimeToolTip = time.ToString("f", CultureInfo.CurrentCulture),
                Parts = parts,
                Attachments = attachments,
                CanDelete = context != null && TaskPlannerPermissions.CanDeleteMessage(message, context.CurrentUserId),
                DeleteToolTip = TaskPlannerText.Get("Messages.DeleteToolTip", "Delete message"),
                AutomationName = name + ": " + string.Concat(parts.Select(part => part.Text)) +
                                 string.Concat(attachments.Select(attachment => " " + attachment.ToolTipText))
            };
        }

        /// <summary>
        /// Deleted messages and messages with a null body become a single Deleted part with
        /// localized text; otherwise the body is tokenized and each segment mapped by CreatePart.
        /// </summary>
        private List<MessagePart> CreateParts(TaskPlannerMessage message) {
            if (message.IsDeleted || message.Body == null) {
                return new List<MessagePart> {
                    new MessagePart(MessagePartKind.Deleted, TaskPlannerText.Get("Messages.Deleted", "Message deleted"), 0, null, true)
                };
            }
            return MessageTokens.Parse(message.Body).Select(segment => CreatePart(message, segment)).ToList();
        }

        /// <summary>
        /// Mentions show the member's current display name looked up by id rather than stored text,
        /// so renamed members appear correctly after a rebuild.
        /// </summary>
        private MessagePart CreatePart(TaskPlannerMessage message, MessageSegment segment) {
            switch (segment.Kind) {
                case MessageSegmentKind.Mention:
                    return new MessagePart(MessagePartKind.Mention, "@" + GetMemberName(segment.Id), 0, null, true);
                case MessageSegmentKind.TaskLink:
                    return CreateTaskPart(message, segment.Id);
                default:
                    return new MessagePart(MessagePartKind.Text, segment.Text, 0, null, true);
            }
        }

        private string GetMemberName(int userId) {
            TaskPlannerMember member = context?.Workspace.FindMember(userId);
            return member?.DisplayName ?? TaskPlannerText.Get("Messages.UnknownUser", "unknown user");
        }

        /// <summary>
        /// Prefers the snapshot stored on the message (title, optional color, final flag false when
        /// that task is deleted). It falls back to the live workspace task and then to an
        /// "unavailable task" placeholder with the flag false.
        /// </summary>
        private MessagePart CreateTaskPart(TaskPlannerMessage message, int taskId) {
            TaskPlannerLinkedTask title = message.LinkedTasks.FirstOrDefault(linkedTask => linkedTask.Id == taskId);
            if (title != null) {
                Brush brush = string.IsNullOrEmpty(title.Color) ? null : TaskPlannerBrushes.CreateFrozenBrush(title.Color);
                return new MessagePart(MessagePartKind.TaskChip, title.Title, taskId, brush, !title.IsDeleted);
            }
            TaskPlannerTask current = context?.Workspace.FindTask(taskId);
            if (current != null) {
                return new MessagePart(MessagePartKind.TaskChip, current.Title, taskId, MessageComposer.GetTaskBrush(current), true);
            }
            return new MessagePart(MessagePartKind.TaskChip, TaskPlannerText.Get("Messages.UnknownTask", "unavailable task"), taskId, null, false);
        }

        /// <summary>
        /// Member names, colors and task titles are resolved from the workspace when items are
        /// built, so a workspace change rebuilds the list to pick them up.
        /// </summary>
        private void Workspace_Changed(object sender, TaskPlannerChangedEventArgs e) {
            if (e.Entity == "workspace" && messages.Count > 0) {
                RebuildItems();
            }
        }

        /// <summary>
        /// Created and attachment-deleted events are filtered to the open conversation.
        /// Message-deletion events carry only ids and are applied by id, and MarkMessageDeleted
        /// ignores ids that are not loaded.
        /// </summary>
        private void Context_LiveEventReceived(object sender, TaskPlannerLiveEventArgs e) {
            TaskPlannerLiveEvent liveEvent = e.Event;
            if (conversation == null || liveEvent == null) { return; }
            if (liveEvent.Event == "planner.message.created" && liveEvent.ConversationId == conversation.Id) {
                AppendMessage(TaskPlannerMessage.FromDictionary(JsonObjectReader.GetObject(liveEvent.Data, "message")));
                return;
            }
            if (liveEvent.Event == "planner.attachment.deleted" && liveEvent.ConversationId == conversation.Id) {
                MarkAttachmentDeleted(liveEvent.AttachmentId);
                return;
            }
            if (liveEvent.Event == "planner.changed" && liveEvent.Entity == "message" && liveEvent.Action == "deleted") {
                liveEvent.Ids.ForEach(MarkMessageDeleted);
            }
        }

        /// <summary>
        /// Both live events and the send response arrive here, so a message matching a loaded Id or
        /// client message id is dropped, and whichever copy comes second is ignored. shouldFollow
        /// is computed before the add grows the content. An id lower than the last loaded one (40,
        /// 42, then 41) forces a sort and full rebuild; otherwise only the new items are appended.
        /// </summary>
        private void AppendMessage(TaskPlannerMessage message) {
            if (message == null || conversation == null || message.ConversationId != conversation.Id) { return; }
            if (messages.Any(known => known.Id == message.Id || IsSameClientMessage(known, message))) {
                return;
            }
            bool shouldFollow = IsAtBottom() || (context != null && message.UserId == context.CurrentUserId);
            TaskPlannerMessage previousLoaded = messages.Count > 0 ? messages[messages.Count - 1] : null;
            messages.Add(message);
            if (previousLoaded != null && previousLoaded.Id > message.Id) {
                messages.Sort((first, second) => first.Id.CompareTo(second.Id));
                RebuildItems();
            } else {
                AddItems(message, previousLoaded);
            }
            UpdateThreadState();
            if (shouldFollow) {
                Dispatcher.BeginInvoke(new Action(ScrollToEndAndMarkRead), DispatcherPriority.Loaded);
            }
            // Raised for every message accepted here, including the user's own sends.
            MessageAdded?.Invoke(this, new TaskPlannerMessageEventArgs(message));
        }

        /// <summary>
        /// A null or empty client id never matches, so such messages are deduplicated by Id alone.
        /// </summary>
        private static bool IsSameClientMessage(TaskPlannerMessage first, TaskPlannerMessage second) {
            return !string.IsNullOrEmpty(first.ClientMessageId) && first.ClientMessageId == second.ClientMessageId;
        }

        private void ScrollToEndAndMarkRead() {
            MessagesScroller.ScrollToEnd();
            QueueMarkRead();
        }

        /// <summary>
        /// The loaded message is changed in place: its body, mentions and links are cleared and its
        /// attachments flagged deleted. Only its display item is then replaced, not the whole list.
        /// </summary>
        private void MarkMessageDeleted(int messageId) {
            int index = messages.FindIndex(known => known.Id == messageId);
            if (index < 0) { return; }
            TaskPlannerMessage message = messages[index];
            message.IsDeleted = true;
            message.Body = null;
            message.MentionedUserIds.Clear();
            message.LinkedTaskIds.Clear();
            message.LinkedTasks.Clear();
            message.Attachments.ForEach(attachment => attachment.IsDeleted = true);
            ReplaceItem(message);
        }

        /// <summary>
        /// Day items yield a null Id and are skipped. The new item keeps the old header state, so
        /// grouping is unchanged, and index assignment raises a single replace on the
        /// ObservableCollection.
        /// </summary>
        private void ReplaceItem(TaskPlannerMessage message) {
            int itemIndex = items.ToList().FindIndex(item => (item as MessageItem)?.Id == message.Id);
            if (itemIndex < 0) { return; }
            MessageItem current = (MessageItem)items[itemIndex];
            items[itemIndex] = CreateItem(message, !current.ShowHeader);
        }

        /// <summary>
        /// The composer stays busy while uploads finish; a null id list, a different context or a
        /// switched conversation ends the send quietly. On failure the draft and pending id are
        /// kept, so resending identical content reuses the client id. lastReadMessageId is raised
        /// to the sent id so the user's own message does not cause a mark-read call.
        /// </summary>
        private async void Composer_SendRequested(object sender, EventArgs e) {
            if (context == null || conversation == null) { return; }
            TaskPlannerContext current = context;
            int conversationId = conversation.Id;
            Composer.IsBusy = true;
            IReadOnlyList<string> attachmentIds = await Composer.WaitForAttachmentsAsync();
            if (attachmentIds == null || !ReferenceEquals(current, context) || conversation?.Id != conversationId) {
                Composer.IsBusy = false;
                return;
            }
            string body = Composer.GetBody();
            if (body.Length == 0 && attachmentIds.Count == 0) {
                Composer.IsBusy = false;
                return;
            }
            var result = await current.Api.PostMessageAsync(current.BusinessAccountId, conversationId, body, attachmentIds, GetClientMessageId(body, attachmentIds));
            Composer.IsBusy = false;
            if (!result.IsSuccessful) {
                Trace.TraceWarning("[PLANMSG-004] Message could not be sent. " + result.ErrorCode);
                current.ShowError(result.ErrorCode, result.ErrorMessage);
                return;
            }
            // Cleared before the conversation check so the next send, wherever it goes, gets a
            // fresh client id.
            pendingSendKey = null;
            pendingClientMessageId = null;
            if (conversation?.Id != conversationId) { return; }
            Composer.CompleteSentAttachments();
            Composer.Clear();
            if (result.Value != null) {
                lastReadMessageId = Math.Max(lastReadMessageId, result.Value.Id);
            }
            AppendMessage(result.Value);
        }

        /// <summary>
        /// The key joins the body and the attachment ids, for example "hi|a,b". A retry with the
        /// same key returns the stored id; editing the text to "hi!" produces a new key and a new
        /// Guid.
        /// </summary>
        private string GetClientMessageId(string body, IReadOnlyList<string> attachmentIds) {
            string key = body + "|" + string.Join(",", attachmentIds ?? new string[0]);
            if (pendingClientMessageId == null || pendingSendKey != key) {
                pendingSendKey = key;
                pendingClientMessageId = Guid.NewGuid().ToString();
            }
            return pendingClientMessageId;
        }

        /// <summary>
        /// Attachment targets take precedence. Otherwise a deletable message gets a single delete
        /// entry; setting Handled suppresses the menu when nothing applies. The menu is rebuilt on
        /// every opening, and the click handler captures the item.
        /// </summary>
        private void MessageList_ContextMenuOpening(object sender, ContextMenuEventArgs e) {
            if (ShowAttachmentMenu(e)) { return; }
            MessageItem item = (e.OriginalSource as FrameworkElement)?.DataContext as MessageItem;
            if (item == null || !item.CanDelete) {
                e.Handled = true;
                return;
            }
            var deleteItem = new MenuItem { Header = TaskPlannerText.Get("Messages.DeleteMenuItem", "Delete message…") };
            deleteItem.Click += (menuSender, args) => DeleteMessageAsync(item);
            MessageList.ContextMenu.Items.Clear();
            MessageList.ContextMenu.Items.Add(deleteItem);
        }

        private void DeleteMessageButton_Click(object sender, RoutedEventArgs e) {
            DeleteMessageAsync((sender as FrameworkElement)?.DataContext as MessageItem);
        }

        /// <summary>
        /// Asks for confirmation, deletes on the server, then marks the message locally. Failures
        /// go to the context's error display rather than the thread banner.
        /// </summary>
        private async Task DeleteMessageAsync(MessageItem item) {
            if (item == null || !item.CanDelete || context == null || conversation == null) { return; }
            if (!ConfirmDelete()) { return; }
            TaskPlannerContext current = context;
            var result = await current.Api.DeleteMessageAsync(current.BusinessAccountId, conversation.Id, item.Id);
            if (!result.IsSuccessful) {
                Trace.TraceWarning("[PLANMSG-005] Message could not be deleted. " + result.ErrorCode);
                current.ShowError(result.ErrorCode, result.ErrorMessage);
                return;
            }
            MarkMessageDeleted(item.Id);
        }

        /// <summary>
        /// The default button is No. When the control is not hosted in a window, the owner-less
        /// MessageBox overload is used.
        /// </summary>
        private bool ConfirmDelete() {
            string message = TaskPlannerText.Get("Messages.DeleteConfirmText", "Delete this message? Everyone in the conversation will see \"Message deleted\" instead.");
            string title = TaskPlannerText.Get("Messages.DeleteConfirmTitle", "Delete message");
            Window owner = Window.GetWindow(this);
            var result = owner == null
                ? MessageBox.Show(message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No)
                : MessageBox.Show(owner, message, title, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No);
            return result == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Only MessageTaskLinkEventArgs are handled; marking the event handled stops it bubbling
        /// further, and the editor is owned by the host window or the context owner.
        /// </summary>
        private void OnTaskLinkClicked(object sender, RoutedEventArgs e) {
            var link = e as MessageTaskLinkEventArgs;
            if (link == null || context == null) { return; }
            e.Handled = true;
            TaskEditorDialog.ShowEdit(Window.GetWindow(this) ?? context.Owner, context, link.TaskId);
        }

        /// <summary>
        /// Returns an empty list rather than null, so CreateItem can concatenate attachment
        /// tooltips without checks.
        /// </summary>
        private List<MessageAttachmentItem> CreateAttachmentItems(TaskPlannerMessage message) {
            if (message.IsDeleted || message.Attachments.Count == 0) {
                return new List<MessageAttachmentItem>();
            }
            return message.Attachments.Select(CreateAttachmentItem).ToList();
        }

        /// <summary>
        /// Delete permission depends on the current user and role. The preview load is started
        /// without awaiting, so the item is returned at once and its thumbnail appears later.
        /// </summary>
        private MessageAttachmentItem CreateAttachmentItem(TaskPlannerAttachment attachment) {
            bool canDelete = context != null && TaskPlannerPermissions.CanDeleteAttachment(attachment, context.CurrentUserId, context.Role);
            var item = new MessageAttachmentItem(attachment, canDelete);
            if (item.HasPreview) { LoadPreviewAsync(item); }
            return item;
        }

        /// <summary>
        /// A cache hit sets the preview synchronously. Otherwise thumbnail bytes are fetched and
        /// decoded, and the result is dropped if decoding failed or the context changed meanwhile.
        /// Only successful decodes are cached, so a failed preview is attempted again on the next
        /// rebuild.
        /// </summary>
        private async Task LoadPreviewAsync(MessageAttachmentItem item) {
            ImageSource cached;
            if (previewCache.TryGetValue(item.Id, out cached)) {
                item.SetPreview(cached);
                return;
            }
            TaskPlannerContext current = context;
            if (current == null) { return; }
            byte[] bytes = await current.Attachments.Cache.GetThumbnailAsync(item.Attachment);
            ImageSource source = MessageAttachmentThumbnail.CreateImageSource(bytes);
            if (source == null || !ReferenceEquals(current, context)) { return; }
            previewCache[item.Id] = source;
            item.SetPreview(source);
        }

        /// <summary>
        /// Flags the attachment inside the first loaded message that holds it, then rebuilds only
        /// that message's item; null or empty ids and unknown attachments are ignored.
        /// </summary>
        private void MarkAttachmentDeleted(string attachmentId) {
            if (string.IsNullOrEmpty(attachmentId)) { return; }
            TaskPlannerMessage message = messages.FirstOrDefault(known => known.Attachments.Any(attachment => attachment.Id == attachmentId));
            if (message == null) { return; }
            message.Attachments.First(attachment => attachment.Id == attachmentId).IsDeleted = true;
            ReplaceItem(message);
        }

        private void AttachmentPreviewButton_Click(object sender, RoutedEventArgs e) {
            ShowImageAsync(GetAttachmentItem(sender));
        }

        private void AttachmentOpenButton_Click(object sender, RoutedEventArgs e) {
            OpenAttachmentAsync(GetAttachmentItem(sender));
        }

        private void AttachmentSaveButton_Click(object sender, RoutedEventArgs e) {
            SaveAttachmentAsync(GetAttachmentItem(sender));
        }

        /// <summary>
        /// The clicked button's DataContext is the attachment item from the template; any other
        /// sender yields null, which the callers reject.
        /// </summary>
        private static MessageAttachmentItem GetAttachmentItem(object sender) {
            return (sender as FrameworkElement)?.DataContext as MessageAttachmentItem;
        }

        /// <summary>
        /// Returns true for any right-click on an attachment so the message menu is skipped; a
        /// deleted attachment suppresses the menu entirely. Copy is offered only for images and
        /// delete only when permitted.
        /// </summary>
        private bool ShowAttachmentMenu(ContextMenuEventArgs e) {
            MessageAttachmentItem item = (e.OriginalSource as FrameworkElement)?.DataContext as MessageAttachmentItem;
            if (item == null) { return false; }
            if (item.Attachment.IsDeleted) {
                e.Handled = true;
                return true;
            }
            MessageList.ContextMenu.Items.Clear();
            AddMenuItem(TaskPlannerText.Get("Attachments.OpenMenuItem", "Open"), () => OpenAttachmentAsync(item));
            AddMenuItem(TaskPlannerText.Get("Attachments.SaveAsMenuItem", "Save as…"), () => SaveAttachmentAsync(item));
            if (item.Attachment.IsImage) {
                AddMenuItem(TaskPlannerText.Get("Attachments.CopyImageMenuItem", "Copy image"), () => CopyImageAsync(item));
            }
            if (item.CanDelete) {
                AddMenuItem(TaskPlannerText.Get("Attachments.DeleteMenuItem", "Delete file…"), () => DeleteAttachmentAsync(item));
            }
            return true;
        }

        private void AddMenuItem(string header, Action action) {
            var menuItem = new MenuItem { Header = header };
            menuItem.Click += (sender, args) => action();
            MessageList.ContextMenu.Items.Add(menuItem);
        }

        /// <summary>
        /// Shared download step for open, save, view and copy, returning a local path or null.
        /// IsDownloading blocks a second concurrent download of the same item, and progress is
        /// reported to it. A PLANNER_NOT_FOUND result also marks the attachment deleted locally
        /// before the error is shown.
        /// </summary>
        private async Task<string> GetLocalFileAsync(MessageAttachmentItem item) {
            if (item == null || context == null || item.Attachment.IsDeleted || item.IsDownloading) { return null; }
            TaskPlannerContext current = context;
            item.SetDownloading(true);
            var result = await current.Attachments.Cache.GetLocalFileAsync(
                item.Attachment, new Progress<long>(item.SetDownloadProgress));
            item.SetDownloading(false);
            if (result.IsSuccessful) { return result.Value; }
            Trace.TraceWarning("[PLANMSG-008] Attachment could not be downloaded. " + result.ErrorCode);
            if (result.ErrorCode == "PLANNER_NOT_FOUND") { MarkAttachmentDeleted(item.Id); }
            current.ShowError(result.ErrorCode, result.ErrorMessage);
            return null;
        }

        private async Task OpenAttachmentAsync(MessageAttachmentItem item) {
            string path = await GetLocalFileAsync(item);
            if (path == null) { return; }
            var result = MessageAttachmentCache.OpenFile(path);
            if (!result.IsSuccessful) { context?.ShowError(result.ErrorCode, result.ErrorMessage); }
        }

        /// <summary>
        /// The save dialog comes first, so the download only starts once a target path is chosen;
        /// the suggested name is passed through MessageAttachmentRules.GetSafeFileName.
        /// </summary>
        private async Task SaveAttachmentAsync(MessageAttachmentItem item) {
            Window owner = Window.GetWindow(this) ?? context?.Owner;
            if (item == null || owner == null) { return; }
            var dialog = new SaveFileDialog {
                Title = TaskPlannerText.Get("Attachments.SaveAsTitle", "Save file as"),
                FileName = MessageAttachmentRules.GetSafeFileName(item.Name),
                Filter = TaskPlannerText.Get("Attachments.AllFilesFilter", "All files") + " (*.*)|*.*",
                OverwritePrompt = true
            };
            if (dialog.ShowDialog(owner) != true) { return; }
            string path = await GetLocalFileAsync(item);
            if (path == null) { return; }
            var result = MessageAttachmentCache.SaveCopy(path, dialog.FileName);
            if (!result.IsSuccessful) { context?.ShowError(result.ErrorCode, result.ErrorMessage); }
        }

        /// <summary>
        /// The file is decoded with System.Drawing for the viewer; if it cannot be decoded, it is
        /// opened with the system handler instead. The viewer can hand an edited image back through
        /// AttachEditedImage.
        /// </summary>
        private async Task ShowImageAsync(MessageAttachmentItem item) {
            string path = await GetLocalFileAsync(item);
            Window owner = Window.GetWindow(this) ?? context?.Owner;
            if (path == null || owner == null) { return; }
            Image image = LoadDrawingImage(path);
            if (image == null) {
                await OpenAttachmentAsync(item);
                return;
            }
            WpfWindowService.Show(new ImageViewerForm(image, item.Name) {
                AttachEditedImageRequested = AttachEditedImage
            }, owner);
        }

        /// <summary>
        /// Encodes the edited image as PNG bytes for the composer; with no open conversation it
        /// returns false and nothing is added.
        /// </summary>
        private bool AttachEditedImage(Image image) {
            if (image == null || context == null || conversation == null) { return false; }
            using (var stream = new MemoryStream()) {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                Composer.AddPngImage(stream.ToArray());
            }
            Composer.FocusEditor();
            return true;
        }

        /// <summary>
        /// Decodes the full downloaded file, not the thumbnail, into a BitmapSource. A clipboard
        /// failure surfaces as ExternalException and is only logged.
        /// </summary>
        private async Task CopyImageAsync(MessageAttachmentItem item) {
            string path = await GetLocalFileAsync(item);
            if (path == null) { return; }
            BitmapSource image = MessageAttachmentThumbnail.CreateImageSource(ReadFileBytes(path));
            if (image == null) { return; }
            try {
                Clipboard.SetImage(image);
            } catch (ExternalException exception) {
                Trace.TraceWarning("[PLANMSG-010] Image could not be copied to the clipboard. " + exception.Message);
            }
        }

        /// <summary>
        /// Deletion goes through the context's attachment service, not the message API; on success
        /// only the local flag and that message's item change.
        /// </summary>
        private async Task DeleteAttachmentAsync(MessageAttachmentItem item) {
            if (item == null || !item.CanDelete || context == null) { return; }
            if (!ConfirmDeleteAttachment(item.Name)) { return; }
            TaskPlannerContext current = context;
            var result = await current.Attachments.DeleteAsync(item.Id);
            if (!result.IsSuccessful) {
                Trace.TraceWarning("[PLANMSG-009] Attachment could not be deleted. " + result.ErrorCode);
                current.ShowError(result.ErrorCode, result.ErrorMessage);
                return;
            }
            MarkAttachmentDeleted(item.Id);
        }

        /// <summary>
        /// Without an owner window the confirmation is not shown and the method returns false, so
        /// DeleteAttachmentAsync stops.
        /// </summary>
        private bool ConfirmDeleteAttachment(string name) {
            string message = TaskPlannerText.Format(
                "Attachments.DeleteConfirmText",
                "Delete \"{0}\"? Everyone in the conversation will see \"File deleted\" instead, and the space is freed.",
                name);
            string title = TaskPlannerText.Get("Attachments.DeleteConfirmTitle", "Delete file");
            Window owner = Window.GetWindow(this) ?? context?.Owner;
            if (owner == null) { return false; }
            return MessageBox.Show(owner, message, title, MessageBoxButton.YesNo,
                MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Adds shared files and draft text to the composer of the open conversation; the request
        /// is ignored when no conversation is open.
        /// </summary>
        internal void ApplyShareDraft(TaskPlannerShareRequest request) {
            if (request == null || conversation == null) { return; }
            Composer.AddFiles(request.GetFilePaths());
            Composer.AppendText(request.DraftText);
            Composer.FocusEditor();
        }

        /// <summary>
        /// The MemoryStream is not disposed because System.Drawing images need their source stream
        /// for their whole lifetime. Invalid image data raises ArgumentException, which becomes
        /// null so callers can fall back.
        /// </summary>
        private static Image LoadDrawingImage(string path) {
            byte[] bytes = ReadFileBytes(path);
            if (bytes == null) { return null; }
            try {
                return Image.FromStream(new MemoryStream(bytes, writable: false));
            } catch (ArgumentException exception) {
                Trace.TraceWarning("[PLANMSG-011] Image could not be decoded for the viewer. " + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Only I/O and access errors become null; any other exception propagates to the caller.
        /// </summary>
        private static byte[] ReadFileBytes(string path) {
            try {
                return File.ReadAllBytes(path);
            } catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException) {
                Trace.TraceWarning("[PLANMSG-012] Cached attachment could not be read. " + exception.GetType().Name);
                return null;
            }
        }
    }
}
