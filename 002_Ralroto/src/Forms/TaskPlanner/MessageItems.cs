/*
 * View-model and view types for a task planner message thread. MessagePart runs fill a
 * MessageBodyBlock, which rebuilds its inlines whenever Parts is assigned. Clicking an available
 * task link raises a bubbling TaskLinkClicked event with the task id. MessageAttachmentItem and
 * PendingAttachmentItem report preview, download and upload state through INotifyPropertyChanged;
 * the pending item forwards its draft's Changed event to the UI thread. MessageSuggestion builds
 * picker entries for members and tasks, and the two event-argument classes carry ids to handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// One run of a message body: text, a mention, or a link to a task.
    /// </summary>
    internal sealed class MessagePart
    {
        public MessagePart(MessagePartKind kind, string text, int taskId, Brush brush, bool isAvailable)
        {
            Kind = kind;
            // Text is never null, so renderers can concatenate it. Brush may be null, and TaskId
            // is read only when the part becomes a task link.
            Text = text ?? "";
            TaskId = taskId;
            Brush = brush;
            IsAvailable = isAvailable;
        }

        public MessagePartKind Kind { get; }
        public string Text { get; }
        public int TaskId { get; }
        public Brush Brush { get; }
        public bool IsAvailable { get; }
    }

    /// <summary>
    /// A day separator between the messages of a thread.
    /// </summary>
    internal sealed class MessageDayItem
    {
        public MessageDayItem(DateTime day, string text)
        {
            Day = day;
            Text = text;
        }

        public DateTime Day { get; }
        public string Text { get; }
    }

    /// <summary>
    /// One message as the thread shows it.
    /// </summary>
    internal sealed class MessageItem
    {
        public MessageItem(TaskPlannerMessage message, bool isOwn, bool showHeader)
        {
            Message = message;
            IsOwn = isOwn;
            ShowHeader = showHeader;
        }

        public TaskPlannerMessage Message { get; }
        /// <summary>
        /// Reads through Message, so a MessageItem built with a null message throws here.
        /// </summary>
        public int Id => Message.Id;
        public bool IsOwn { get; }
        public bool ShowHeader { get; }
        public string AuthorName { get; set; }
        public string AuthorInitials { get; set; }
        public Brush AuthorBrush { get; set; }
        public string TimeText { get; set; }
        public string TimeToolTip { get; set; }
        /// <summary>
        /// Both lists start empty, so bindings get a collection even when a message has no parts or
        /// files.
        /// </summary>
        public List<MessagePart> Parts { get; set; } = new List<MessagePart>();
        public List<MessageAttachmentItem> Attachments { get; set; } = new List<MessageAttachmentItem>();
        public bool CanDelete { get; set; }
        public string DeleteToolTip { get; set; }
        public string AutomationName { get; set; }
    }

    /// <summary>
    /// A sent file under a message, with its preview and download state.
    /// </summary>
    internal sealed class MessageAttachmentItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Bytes received so far; ToolTipText reads it only while IsDownloading is true.
        /// </summary>
        private long downloadedBytes;

        public MessageAttachmentItem(TaskPlannerAttachment attachment, bool canDelete)
        {
            Attachment = attachment;
            // A deleted attachment is never deletable, whatever the caller passes; the attachment
            // must not be null.
            CanDelete = canDelete && !attachment.IsDeleted;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public TaskPlannerAttachment Attachment { get; }
        public string Id => Attachment.Id;
        public bool CanDelete { get; }
        /// <summary>
        /// HasPreview only says a thumbnail exists; the image itself arrives later through
        /// SetPreview.
        /// </summary>
        public bool HasPreview => !Attachment.IsDeleted && Attachment.HasThumbnail;
        public ImageSource Preview { get; private set; }
        public bool IsDownloading { get; private set; }

        public string Name => Attachment.IsDeleted
            ? TaskPlannerText.Get("Attachments.DeletedFile", "File deleted")
            : Attachment.Name ?? "";

        /// <summary>
        /// Three cases: a deleted file shows only its replacement name, an idle one shows its name
        /// and size in parentheses, and a downloading one fills the format with name, bytes so far
        /// and total size.
        /// </summary>
        public string ToolTipText
        {
            get
            {
                if (Attachment.IsDeleted) return Name;
                string size = MessageAttachmentRules.FormatSize(Attachment.SizeBytes);
                if (!IsDownloading) return Name + " (" + size + ")";
                return TaskPlannerText.Format("Attachments.DownloadingToolTip", "{0}: downloading {1} of {2}",
                    Name, MessageAttachmentRules.FormatSize(downloadedBytes), size);
            }
        }

        public void SetPreview(ImageSource preview)
        {
            Preview = preview;
            OnPropertyChanged(nameof(Preview));
        }

        public void SetDownloading(bool isDownloading)
        {
            IsDownloading = isDownloading;
            // The counter is reset on both start and stop, so a new download begins from zero.
            // ToolTipText has no backing field, so its change is raised by hand.
            downloadedBytes = 0;
            OnPropertyChanged(nameof(IsDownloading));
            OnPropertyChanged(nameof(ToolTipText));
        }

        public void SetDownloadProgress(long bytes)
        {
            downloadedBytes = bytes;
            // Only the tooltip changes. bytes is stored as given, and PropertyChanged is raised on
            // the calling thread.
            OnPropertyChanged(nameof(ToolTipText));
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A file in the composer that waits for, or goes through, its upload.
    /// </summary>
    internal sealed class PendingAttachmentItem : INotifyPropertyChanged
    {
        public PendingAttachmentItem(MessageAttachmentDraft draft)
        {
            Draft = draft;
            // The subscription keeps this item reachable from the draft until Detach removes it.
            Draft.Changed += Draft_Changed;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MessageAttachmentDraft Draft { get; }
        /// <summary>
        /// Stored here for callers; nothing in this class awaits it.
        /// </summary>
        public Task UploadTask { get; set; }
        public string FileName => Draft.FileName;

        public string StatusText
        {
            get
            {
                // Uploading shows progress and Uploaded shows the total size. Failed shows
                // ErrorText, or a default when that is null, and any other status shows Waiting.
                switch (Draft.Status)
                {
                    case MessageAttachmentDraftStatus.Uploading:
                        return TaskPlannerText.Format("Attachments.UploadingStatus", "Uploading {0} of {1}",
                            MessageAttachmentRules.FormatSize(Draft.UploadedBytes), MessageAttachmentRules.FormatSize(Draft.SizeBytes));
                    case MessageAttachmentDraftStatus.Uploaded:
                        return MessageAttachmentRules.FormatSize(Draft.SizeBytes);
                    case MessageAttachmentDraftStatus.Failed:
                        return Draft.ErrorText ?? TaskPlannerText.Get("Attachments.UploadFailedStatus", "Upload failed");
                    default:
                        return TaskPlannerText.Get("Attachments.WaitingStatus", "Waiting");
                }
            }
        }

        /// <summary>
        /// Stops following the draft, so a removed item no longer reacts to its upload.
        /// </summary>
        public void Detach()
        {
            Draft.Changed -= Draft_Changed;
        }

        public void RaiseChanged()
        {
            // A draft change may alter either the name or the status, so both are raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileName)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(StatusText)));
        }

        private void Draft_Changed(object sender, EventArgs e)
        {
            // Upload progress is reported from worker threads.
            Application application = Application.Current;
            // With no Application, as outside a WPF app, or when already on its UI thread, the
            // change is raised at once. Otherwise BeginInvoke queues it, and the bindings read the
            // draft's state at that later time.
            if (application != null && !application.Dispatcher.CheckAccess())
            {
                application.Dispatcher.BeginInvoke(new Action(RaiseChanged));
                return;
            }
            RaiseChanged();
        }
    }

    /// <summary>
    /// A member to mention or a task to link, offered while typing "@" or "#".
    /// </summary>
    internal sealed class MessageSuggestion
    {
        private MessageSuggestion(int id, bool isMember, string title, string subtitle, Brush iconBrush)
        {
            Id = id;
            IsMember = isMember;
            Title = title ?? "";
            Subtitle = subtitle ?? "";
            IconBrush = iconBrush;
        }

        public int Id { get; }
        public bool IsMember { get; }
        public string Title { get; }
        public string Subtitle { get; }
        public Brush IconBrush { get; }

        public static MessageSuggestion ForMember(TaskPlannerMember member)
        {
            // Id is the member's UserId here and the task's Id in ForTask, and IsMember tells
            // which one it is. A member without a colour gets no icon brush.
            return new MessageSuggestion(member.UserId, true, member.DisplayName, member.Email,
                string.IsNullOrEmpty(member.Color) ? null : TaskPlannerBrushes.CreateFrozenBrush(member.Color));
        }

        public static MessageSuggestion ForTask(TaskPlannerTask task, string subtitle, Brush brush)
        {
            return new MessageSuggestion(task.Id, false, task.Title, subtitle, brush);
        }
    }

    internal sealed class MessageTaskLinkEventArgs : RoutedEventArgs
    {
        public MessageTaskLinkEventArgs(RoutedEvent routedEvent, int taskId)
            : base(routedEvent)
        {
            // Carries the task id of a clicked link along with the TaskLinkClicked routed event.
            TaskId = taskId;
        }

        public int TaskId { get; }
    }

    internal sealed class MessageThreadReadEventArgs : EventArgs
    {
        public MessageThreadReadEventArgs(int conversationId, int messageId)
        {
            ConversationId = conversationId;
            MessageId = messageId;
        }

        public int ConversationId { get; }
        public int MessageId { get; }
    }

    /// <summary>
    /// A message body: plain text, bold mentions, task links that raise TaskLinkClicked, and
    /// greyed parts whose item is gone.
    /// </summary>
    internal sealed class MessageBodyBlock : TextBlock
    {
        /// <summary>
        /// Bubbles from the body block up the element tree, so an ancestor can handle clicks from
        /// every message. Handlers cast the arguments to MessageTaskLinkEventArgs to read TaskId.
        /// </summary>
        public static readonly RoutedEvent TaskLinkClickedEvent = EventManager.RegisterRoutedEvent(
            "TaskLinkClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MessageBodyBlock));

        public static readonly DependencyProperty PartsProperty = DependencyProperty.Register(
            nameof(Parts), typeof(IEnumerable<MessagePart>), typeof(MessageBodyBlock),
            new PropertyMetadata(null, (element, e) => ((MessageBodyBlock)element).Render()));

        /// <summary>
        /// One brush shared by every instance, used for deleted parts and unavailable task links.
        /// </summary>
        private static readonly Brush UnavailableBrush = TaskPlannerBrushes.CreateFrozenBrush("#94A3B8");

        public MessageBodyBlock()
        {
            // Set as a local value, which takes precedence over a style setter.
            TextWrapping = TextWrapping.Wrap;
        }

        public IEnumerable<MessagePart> Parts
        {
            get { return (IEnumerable<MessagePart>)GetValue(PartsProperty); }
            set { SetValue(PartsProperty, value); }
        }

        private void Render()
        {
            // Each render replaces all inlines; a null Parts leaves the block empty.
            Inlines.Clear();
            foreach (MessagePart part in Parts ?? new MessagePart[0])
            {
                Inlines.Add(CreateInline(part));
            }
        }

        private Inline CreateInline(MessagePart part)
        {
            // Any kind other than the three named here, plain text included, becomes an unstyled
            // run.
            switch (part.Kind)
            {
                case MessagePartKind.Mention:
                    return new Run(part.Text) { FontWeight = FontWeights.SemiBold };
                case MessagePartKind.Deleted:
                    return new Run(part.Text) { FontStyle = FontStyles.Italic, Foreground = UnavailableBrush };
                case MessagePartKind.TaskChip:
                    return CreateTaskLink(part);
                default:
                    return new Run(part.Text);
            }
        }

        private Inline CreateTaskLink(MessagePart part)
        {
            string text = "#" + part.Text;
            if (!part.IsAvailable)
            {
                // An unavailable task is greyed and struck through and, being a Run, cannot be
                // clicked.
                return new Run(text) { Foreground = UnavailableBrush, TextDecorations = System.Windows.TextDecorations.Strikethrough };
            }
            // The part's brush wins; otherwise the block's Foreground at render time is used.
            // Clearing TextDecorations removes the Hyperlink's default underline.
            var link = new Hyperlink(new Run(text)) { Foreground = part.Brush ?? Foreground, TextDecorations = null };
            // The event is raised from the block, not the hyperlink, with the TaskId captured for
            // this part.
            link.Click += (sender, e) => RaiseEvent(new MessageTaskLinkEventArgs(TaskLinkClickedEvent, part.TaskId));
            return link;
        }
    }
}
