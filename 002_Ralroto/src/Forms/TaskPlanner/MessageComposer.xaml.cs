/*
 * Turns a WPF rich text box into a chat message composer with member mentions, task links and file
 * attachments. Typing updates a trigger read from the text before the caret, which filters a
 * suggestion popup; choosing a suggestion swaps the typed query for a chip whose Tag holds a
 * token, and ReadBody later writes those tokens into the plain body. Enter runs length and token
 * checks, then raises SendRequested. Files from the dialog, drag and drop or the clipboard become
 * drafts in pendingAttachments that upload only once SetConversation supplies an id;
 * WaitForAttachmentsAsync then gathers their ids. Most actions need a context from Attach and
 * return early while none is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// The message composer: a rich text editor where @ mentions and # task links become chips.
    /// Each chip carries its token in its Tag, so the body read back holds the tokens.
    /// File previews sit above the editor and travel with the message as attachment ids.
    /// </summary>
    public partial class MessageComposer : UserControl
    {
        /// <summary>
        /// Static frozen brushes are shared by every composer instance; the suggestion and chip
        /// code below picks among them by role.
        /// </summary>
        private static readonly Brush HintBrush = TaskPlannerBrushes.CreateFrozenBrush("#667085");
        private static readonly Brush ErrorBrush = TaskPlannerBrushes.CreateFrozenBrush("#B91C1C");
        private static readonly Brush MentionChipBrush = TaskPlannerBrushes.CreateFrozenBrush("#DBEAFE");
        private static readonly Brush MentionTextBrush = TaskPlannerBrushes.CreateFrozenBrush("#1D4ED8");
        private static readonly Brush TaskChipBorderBrush = TaskPlannerBrushes.CreateFrozenBrush("#CBD5E1");
        private static readonly Brush ChipTextBrush = TaskPlannerBrushes.CreateFrozenBrush("#172033");
        private static readonly Brush NoProjectBrush = TaskPlannerBrushes.CreateFrozenBrush("#64748B");

        /// <summary>
        /// Bound as the ItemsSource of the preview list in the constructor, so adding or removing
        /// items here is what shows or hides a preview.
        /// </summary>
        private readonly ObservableCollection<PendingAttachmentItem> pendingAttachments = new ObservableCollection<PendingAttachmentItem>();

        /// <summary>
        /// Null while detached; most methods test it and do nothing without it, and the storage
        /// event handler is subscribed through it.
        /// </summary>
        private TaskPlannerContext context;
        /// <summary>
        /// Null means no restriction: GetMemberSuggestions then offers every active member other
        /// than the current user.
        /// </summary>
        private HashSet<int> mentionableUserIds;
        private bool isBusy;

        private const int MaxSuggestions = 8;
        /// <summary>
        /// Set by RefreshTrigger from the text before the caret and consumed by
        /// RemoveActiveTrigger, so it must be fresh when a suggestion is inserted.
        /// </summary>
        private MessageTrigger activeTrigger;

        /// <summary>
        /// Clipboard format name checked before the generic bitmap format in GetClipboardPng.
        /// </summary>
        private const string ClipboardPngFormat = "PNG";

        /// <summary>
        /// Stays null until the conversation is known; StartUpload does nothing while it is null,
        /// and SetConversation starts any uploads held back meanwhile.
        /// </summary>
        private int? conversationId;

        public MessageComposer()
        {
            this.InitializeComponent();
            // Binding the collection here lets AddDraft and RemoveAttachment update the previews
            // just by changing the collection.
            this.PendingAttachmentsList.ItemsSource = this.pendingAttachments;

            // a path pasted as text is not an attachment; only real file lists or clipboard bitmaps are.
            DataObject.AddPastingHandler(this.Editor, this.Editor_Pasting);
            // Localization runs before UpdatePlaceholder so the placeholder text exists when its
            // visibility is first set from the empty body.
            this.ApplyLocalization();
            this.UpdatePlaceholder();
        }

        internal event EventHandler SendRequested;

        /// <summary>
        /// Detach runs first while the old context is still set, because it needs that context to
        /// unsubscribe from storage changes and discard the old drafts; otherwise calling Attach
        /// twice would leave a second handler and orphaned drafts.
        /// </summary>
        internal void Attach(TaskPlannerContext newContext)
        {
            this.Detach();
            this.context = newContext;
            this.AttachStorage();
        }

        internal void Detach()
        {
            // Unsubscribing and discarding both go through the context, so these steps have to
            // come before it is cleared.
            this.DetachStorage();
            this.ClearAttachments();
            this.context = null;
            this.CloseSuggestions();
        }

        internal void SetMentionableUsers(IEnumerable<int> userIds)
        {
            // The ids are copied into a set, so later changes to the caller's sequence do not
            // affect filtering, and Contains lookups stay cheap.
            this.mentionableUserIds = userIds == null ? null : new HashSet<int>(userIds);
        }

        internal string GetBody()
        {
            return ReadBody(this.Editor.Document);
        }

        internal void Clear()
        {
            // The editor is left with one empty paragraph with no margin rather than no blocks, so
            // there is a paragraph for the next typed text and AppendText finds a last paragraph.
            this.Editor.Document.Blocks.Clear();
            this.Editor.Document.Blocks.Add(new Paragraph { Margin = new Thickness(0) });
            this.ClearAttachments();
            this.CloseSuggestions();
            // Passing null restores the default keyboard hint, wiping any earlier length or upload
            // error.
            this.ShowHint(null);
            this.UpdatePlaceholder();
        }

        internal void FocusEditor()
        {
            this.Editor.Focus();
        }

        internal bool IsBusy
        {
            get => this.isBusy;
            // The send, attach and link buttons follow the flag; RequestSend, TryPasteAttachments
            // and the drop handlers also check it, so typing stays possible while sending is
            // blocked.
            set
            {
                this.isBusy = value;
                this.SendButton.IsEnabled = !value;
                this.AttachButton.IsEnabled = !value;
                this.LinkTaskButton.IsEnabled = !value;
            }
        }

        /// <summary>
        /// Reads the document as plain text; chips are written as the token held in their Tag.
        /// </summary>
        internal static string ReadBody(FlowDocument document)
        {
            // Blocks are joined with one newline each, and only paragraphs add text; any other
            // block still adds a separator. Example: paragraphs "Hi " and "there" give "Hi
            // \nthere"; the final Trim strips only the outer whitespace, so a body of blank lines
            // reads as empty.
            var body = new StringBuilder();
            if (document == null)
            {
                return "";
            }

            var first = true;
            foreach (var block in document.Blocks)
            {
                if (!first)
                {
                    body.Append('\n');
                }

                first = false;
                if (block is Paragraph paragraph)
                {
                    AppendInlines(body, paragraph.Inlines);
                }
            }

            return body.ToString().Trim();
        }

        /// <summary>
        /// Recurses into spans so text inside formatted spans is kept; an embedded element
        /// contributes its Tag when that is a string, else nothing, which is how a chip becomes its
        /// token.
        /// </summary>
        private static void AppendInlines(StringBuilder body, InlineCollection inlines)
        {
            foreach (var inline in inlines)
            {
                if (inline is Run run)
                {
                    body.Append(run.Text);
                }
                else if (inline is LineBreak)
                {
                    body.Append('\n');
                }
                else if (inline is InlineUIContainer container)
                {
                    body.Append((container.Child as FrameworkElement)?.Tag as string ?? "");
                }
                else if (inline is Span span)
                {
                    AppendInlines(body, span.Inlines);
                }
            }
        }

        private void UpdatePlaceholder()
        {
            // Uses the trimmed body, so whitespace alone still shows the placeholder while a lone
            // chip hides it, since its token is not blank.
            this.PlaceholderText.Visibility = this.GetBody().Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Attachments win first; otherwise the paste is narrowed to plain Unicode text so rich
        /// formatting and embedded objects from the source never enter the editor. When no text is
        /// present either, the paste is cancelled outright.
        /// </summary>
        private void Editor_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (this.TryPasteAttachments(e.DataObject))
            {
                e.CancelCommand();
                return;
            }

            var text = e.DataObject.GetData(DataFormats.UnicodeText) as string;
            if (text == null)
            {
                e.CancelCommand();
                return;
            }

            e.DataObject = new DataObject(DataFormats.UnicodeText, text);
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            this.RequestSend();
        }

        private void Editor_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Popup keys are checked first so Enter picks a highlighted suggestion instead of
            // sending the message.
            if (this.HandleSuggestionKey(e))
            {
                return;
            }

            // Paste shortcuts are caught here, before the editor handles them, so file lists and
            // images go to attachments.
            if (this.HandlePasteShortcut(e))
            {
                return;
            }

            if (e.Key != Key.Enter && e.Key != Key.Return)
            {
                return;
            }

            // Only plain Enter sends and only Shift+Enter inserts a line break; other combinations
            // such as Ctrl+Enter are left unhandled for the editor's own behaviour.
            if (Keyboard.Modifiers == ModifierKeys.None)
            {
                e.Handled = true;
                this.RequestSend();
            }
            else if (Keyboard.Modifiers == ModifierKeys.Shift)
            {
                e.Handled = true;
                EditingCommands.EnterLineBreak.Execute(null, this.Editor);
            }
        }

        private void RequestSend()
        {
            // Ignored while busy so a second Enter cannot send twice during a pending send.
            if (this.isBusy)
            {
                return;
            }

            var body = this.GetBody();
            // An empty body with no attachments is not an error: the editor only regains focus,
            // and no hint is shown.
            if (body.Length == 0 && !this.HasAttachments)
            {
                this.Editor.Focus();
                return;
            }

            var problem = GetBodyProblem(body);
            // Called even when the body is fine, so a previous error hint is replaced by the
            // default hint.
            this.ShowHint(problem);
            if (problem != null)
            {
                return;
            }

            this.SendRequested?.Invoke(this, EventArgs.Empty);
        }

        private static string GetBodyProblem(string body)
        {
            // Example: a 4001 character body returns the too-long hint filled with 4000 and 4001;
            // exactly 4000 passes this check.
            if (body.Length > 4000)
            {
                return TaskPlannerText.Format("Messages.TooLongHint", "A message can be up to {0} characters long (now {1}).", 4000, body.Length);
            }

            if (!MessageTokens.IsWithinTokenLimit(body))
            {
                // The same limit of 20 fills {0} for both mentions and task links in this text.
                return TaskPlannerText.Format(
                    "Messages.TooManyTokensHint",
                    "A message can mention up to {0} members and link up to {0} tasks.",
                    20);
            }

            return null;
        }

        private void ShowHint(string problem)
        {
            // Null selects the default hint in the hint brush, any other text is shown in the
            // error brush.
            this.ComposerHintText.Text = problem ?? TaskPlannerText.Get("Messages.ComposerHint", "Enter to send, Shift+Enter for a new line");
            this.ComposerHintText.Foreground = problem == null ? HintBrush : ErrorBrush;
        }

        internal void ApplyLocalization()
        {
            this.PlaceholderText.Text = TaskPlannerText.Get("Messages.ComposerPlaceholder", "Write a message. Type @ to mention someone, # to link a task");
            this.SendButton.Content = TaskPlannerText.Get("Messages.SendButton", "Send");
            this.AttachButton.ToolTip = TaskPlannerText.Get("Messages.AttachFileToolTip", "Attach file");
            // The accessible names are copied from the tooltips so screen readers announce the
            // same localized text the tooltip shows.
            AutomationProperties.SetName(this.AttachButton, (string)this.AttachButton.ToolTip);
            this.LinkTaskButton.ToolTip = TaskPlannerText.Get("Messages.LinkTaskToolTip", "Link a task or project");
            AutomationProperties.SetName(this.LinkTaskButton, (string)this.LinkTaskButton.ToolTip);
            AutomationProperties.SetName(this.Editor, TaskPlannerText.Get("Messages.EditorAutomationName", "Message text"));
            this.ShowHint(null);
            this.ApplyAttachmentLocalization();
        }

        // The token under the caret becomes the suggestion filter.
        private void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextChanged can arrive before the named elements are assigned, for example while
            // InitializeComponent is loading the editor, so the handler waits until they exist.
            if (this.PlaceholderText == null || this.SuggestionPopup == null)
            {
                return;
            }

            this.UpdatePlaceholder();
            this.UpdateSuggestions();
        }

        private void Editor_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Caret moves only refresh a popup that is already open; they can close it when the
            // caret leaves the token, but only typing opens it.
            if (this.SuggestionPopup.IsOpen)
            {
                this.UpdateSuggestions();
            }
        }

        private void Editor_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Clicking the suggestion list moves focus into the popup; closing it then would lose
            // the click, so the popup stays open in that case.
            if (!this.SuggestionPopup.IsKeyboardFocusWithin)
            {
                this.CloseSuggestions();
            }
        }

        internal void RefreshTrigger()
        {
            // A non-empty selection means no trigger. Only the current run before the caret is
            // read, so a chip, which ends a run, also ends any token that could cross it.
            this.activeTrigger = this.Editor.Selection.IsEmpty
                ? MessageTokens.FindTrigger(this.Editor.CaretPosition.GetTextInRun(LogicalDirection.Backward))
                : null;
        }

        private void UpdateSuggestions()
        {
            this.RefreshTrigger();
            // With no context there are no workspace members or tasks to offer, so the popup
            // closes instead of showing an empty list.
            if (this.activeTrigger == null || this.context == null)
            {
                this.CloseSuggestions();
                return;
            }

            var isMention = this.activeTrigger.Symbol == '@';
            var suggestions = isMention ? this.GetMemberSuggestions(this.activeTrigger.Query) : this.GetTaskSuggestions(this.activeTrigger.Query);
            this.ShowSuggestions(isMention, suggestions);
        }

        private List<MessageSuggestion> GetMemberSuggestions(string query)
        {
            // Excludes inactive members and the current user; matches a name containing the query
            // or an email starting with it. Example, query "an": "Anna" starts with it and sorts
            // first, "Joanna" only contains it and sorts after, each group alphabetical, at most
            // eight.
            return this.context.Workspace.Members
                .Where(member => member.IsActive && member.UserId != this.context.CurrentUserId)
                .Where(member => this.mentionableUserIds == null || this.mentionableUserIds.Contains(member.UserId))
                .Where(member => IsMatch(member.DisplayName, query) || StartsWith(member.Email, query))
                .OrderBy(member => StartsWith(member.DisplayName, query) ? 0 : 1)
                .ThenBy(member => member.DisplayName, StringComparer.CurrentCultureIgnoreCase)
                .Take(MaxSuggestions)
                .Select(MessageSuggestion.ForMember)
                .ToList();
        }

        private List<MessageSuggestion> GetTaskSuggestions(string query)
        {
            // Deleted tasks never appear. Titles starting with the query come first, then tasks
            // whose IsDone is false before all others, then by title; eight at most.
            return this.context.Workspace.Tasks
                .Where(task => !task.IsDeleted && IsMatch(task.Title, query))
                .OrderBy(task => StartsWith(task.Title, query) ? 0 : 1)
                .ThenBy(task => task.IsDone != false ? 1 : 0)
                .ThenBy(task => task.Title, StringComparer.CurrentCultureIgnoreCase)
                .Take(MaxSuggestions)
                .Select(task => MessageSuggestion.ForTask(task, GetTaskSubtitle(task), GetTaskBrush(task)))
                .ToList();
        }

        private static string GetTaskSubtitle(TaskPlannerTask task)
        {
            // Projects show the localized project type name; other tasks show their parent title,
            // or nothing when they have none.
            return task.IsProject ? TaskPlannerText.GetEnumText("TaskType", "project") : (task.ParentTitle ?? "");
        }

        internal static Brush GetTaskBrush(TaskPlannerTask task)
        {
            var color = TaskBranchRules.GetProjectColor(task);
            // A fresh frozen brush is built from the project colour on each call; a task with no
            // colour gets the shared no-project brush.
            return string.IsNullOrEmpty(color) ? NoProjectBrush : TaskPlannerBrushes.CreateFrozenBrush(color);
        }

        private static bool IsMatch(string text, string query)
        {
            // An empty query matches everything, so a lone "@" or "#" lists the first eight
            // candidates in sort order.
            if (string.IsNullOrEmpty(query))
            {
                return true;
            }

            return (text ?? "").IndexOf(query, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private static bool StartsWith(string text, string query)
        {
            // Returns false for an empty query, so with nothing typed the prefix sort key is equal
            // for all and ordering falls back to the later keys.
            return !string.IsNullOrEmpty(query) && (text ?? "").StartsWith(query, true, System.Globalization.CultureInfo.CurrentCulture);
        }

        private void ShowSuggestions(bool isMention, List<MessageSuggestion> suggestions)
        {
            this.SuggestionTitleText.Text = isMention
                ? TaskPlannerText.Get("Messages.MentionPopupTitle", "Mention a member")
                : TaskPlannerText.Get("Messages.TaskPopupTitle", "Link a task or project");
            this.NoSuggestionsText.Text = isMention
                ? TaskPlannerText.Get("Messages.NoMembersFound", "No matching members")
                : TaskPlannerText.Get("Messages.NoTasksFound", "No matching tasks or projects");
            this.SuggestionList.ItemsSource = suggestions;
            // The first suggestion is preselected so Enter or Tab can pick it straight away; with
            // no matches the popup stays open and shows the no-results text, which
            // HandleSuggestionKey relies on for Enter.
            this.SuggestionList.SelectedIndex = suggestions.Count > 0 ? 0 : -1;
            this.SuggestionList.Visibility = suggestions.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            this.NoSuggestionsText.Visibility = suggestions.Count > 0 ? Visibility.Collapsed : Visibility.Visible;

            // The popup is anchored to a one pixel wide rectangle at the caret; when the caret
            // rectangle is unknown, an empty rectangle is passed instead.
            var caretRect = this.Editor.CaretPosition.GetCharacterRect(LogicalDirection.Backward);
            this.SuggestionPopup.PlacementRectangle = caretRect.IsEmpty
                ? Rect.Empty
                : new Rect(caretRect.X, caretRect.Top, 1, Math.Max(1, caretRect.Height));
            this.SuggestionPopup.IsOpen = true;
        }

        private void CloseSuggestions()
        {
            this.SuggestionPopup.IsOpen = false;
            // Dropping the items source releases the old suggestion list, and the next
            // ShowSuggestions assigns a new one.
            this.SuggestionList.ItemsSource = null;
        }

        /// <summary>
        /// Intervenes only while the popup is open: arrows move, Tab chooses,
        /// Enter chooses but still sends when nothing matches, Escape closes.
        /// </summary>
        private bool HandleSuggestionKey(KeyEventArgs e)
        {
            if (!this.SuggestionPopup.IsOpen)
            {
                return false;
            }

            // The count decides everything below: with no items the arrows do nothing and Enter
            // falls through to send.
            var count = this.SuggestionList.Items.Count;
            switch (e.Key)
            {
                case Key.Down:
                    if (count > 0)
                    {
                        // Selection wraps around. With eight items, Down from index 7 gives (7 +
                        // 1) % 8 = 0, and Up from 0 gives (0 - 1 + 8) % 8 = 7.
                        this.SuggestionList.SelectedIndex = (this.SuggestionList.SelectedIndex + 1) % count;
                    }
                    break;
                case Key.Up:
                    if (count > 0)
                    {
                        this.SuggestionList.SelectedIndex = (this.SuggestionList.SelectedIndex - 1 + count) % count;
                    }
                    break;
                case Key.Tab:
                case Key.Return:
                    if (count > 0)
                    {
                        // Inserting a suggestion also closes the popup through InsertChip.
                        this.InsertSuggestion(this.SuggestionList.SelectedItem as MessageSuggestion);
                    }
                    else
                    {
                        this.CloseSuggestions();
                        if (e.Key == Key.Return)
                        {
                            // Returning false lets Editor_PreviewKeyDown go on to send the
                            // message; Tab in the same case is still swallowed.
                            return false;
                        }
                    }
                    break;
                case Key.Escape:
                    this.CloseSuggestions();
                    break;
                default:
                    return false;
            }

            // Keeps the highlighted item visible after arrow moves in a list taller than the
            // popup.
            this.SuggestionList.ScrollIntoView(this.SuggestionList.SelectedItem);
            e.Handled = true;
            return true;
        }

        private void SuggestionList_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The element that was clicked inherits its item's DataContext, so any part of a row
            // yields that row's suggestion; clicks elsewhere are ignored.
            if (!((e.OriginalSource as FrameworkElement)?.DataContext is MessageSuggestion suggestion))
            {
                return;
            }

            e.Handled = true; // do not hand the click on to the list after the popup has closed
            this.InsertSuggestion(suggestion);
        }

        /// <summary>
        /// Types # at the caret, with a space before it when needed, so the task popup opens as if # were typed.
        /// </summary>
        private void LinkTaskButton_Click(object sender, RoutedEventArgs e)
        {
            this.Editor.Focus();
            var caretText = this.Editor.CaretPosition.GetTextInRun(LogicalDirection.Backward);
            // Example: with "Hello" before the caret the inserted text is " #", giving "Hello #";
            // at the start of a line or after a space only "#" is inserted.
            var needsSpace = caretText.Length > 0 && !char.IsWhiteSpace(caretText[caretText.Length - 1]);

            // Assigning to the selection also replaces any selected text with the inserted text.
            this.Editor.Selection.Text = (needsSpace ? " " : "") + "#";
            // Moving the caret past the inserted "#" puts it where RefreshTrigger reads the
            // trigger, so the task popup opens at once.
            this.Editor.CaretPosition = this.Editor.Selection.End;
            this.UpdateSuggestions();
        }

        private void InsertSuggestion(MessageSuggestion suggestion)
        {
            if (suggestion == null)
            {
                return;
            }

            if (suggestion.IsMember)
            {
                // Members go to mention chips and everything else to task link chips, each using
                // the suggestion's id and title.
                this.InsertMention(suggestion.Id, suggestion.Title);
            }
            else
            {
                this.InsertTaskLink(suggestion.Id, suggestion.Title, suggestion.IconBrush);
            }
        }

        internal void InsertMention(int userId, string name)
        {
            // The chip shows "@" plus the name; only the token from MessageTokens reaches the body
            // text.
            var chip = new Border
            {
                Background = MentionChipBrush,
                CornerRadius = new CornerRadius(4),
                Padding = new Thickness(4, 0, 4, 1),
                Child = new TextBlock
                {
                    Text = "@" + name,
                    Foreground = MentionTextBrush,
                    FontWeight = FontWeights.SemiBold
                }
            };
            this.InsertChip(MessageTokens.CreateMentionToken(userId), chip);
        }

        internal void InsertTaskLink(int taskId, string title, Brush stripBrush)
        {
            var panel = new DockPanel();
            // The strip is docked left and the title, added last, fills the remaining width of the
            // DockPanel.
            var strip = new Border
            {
                Width = 4,
                Background = stripBrush ?? NoProjectBrush,
                CornerRadius = new CornerRadius(3, 0, 0, 3)
            };
            DockPanel.SetDock(strip, Dock.Left);
            panel.Children.Add(strip);
            panel.Children.Add(new TextBlock
            {
                Text = title ?? "",
                Foreground = ChipTextBrush,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(5, 0, 6, 1)
            });

            var chip = new Border
            {
                BorderBrush = TaskChipBorderBrush,
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(4),
                Child = panel
            };
            this.InsertChip(MessageTokens.CreateTaskToken(taskId), chip);
        }

        private void InsertChip(string token, FrameworkElement chip)
        {
            // The typed query is removed first, while the caret still sits at its end, so the chip
            // replaces it instead of following it.
            this.RemoveActiveTrigger();
            if (!this.Editor.Selection.IsEmpty)
            {
                this.Editor.Selection.Text = "";
            }

            // The token rides on the chip's Tag, which ReadBody writes into the body.
            chip.Tag = token;
            // Constructing the container at the caret inserts it there; the run holding a single
            // space after it gives the caret a place outside the chip so typing continues as new
            // text.
            var inlineUiContainer = new InlineUIContainer(chip, this.Editor.CaretPosition) { BaselineAlignment = BaselineAlignment.Center };
            var space = new Run(" ", inlineUiContainer.ElementEnd);
            // With the caret after the space, the next RefreshTrigger reads only text typed after
            // the chip.
            this.Editor.CaretPosition = space.ContentEnd;
            this.CloseSuggestions();
            this.UpdatePlaceholder();
            this.Editor.Focus();
        }

        /// <summary>
        /// Erases the half-typed token the suggestion filter was reading (@Ann) right before insertion,
        /// while the TextPointer still sits at the end of it. No active token means no deletion.
        /// </summary>
        private void RemoveActiveTrigger()
        {
            var trigger = this.activeTrigger;
            // Cleared before any deletion so a second call cannot remove text a second time.
            this.activeTrigger = null;
            if (trigger == null)
            {
                return;
            }

            var caret = this.Editor.CaretPosition;
            // The deleted length runs from trigger.Start to the caret within the current run.
            // Example: a run of six characters before the caret with Start at 3 deletes the last
            // three characters.
            var length = caret.GetTextInRun(LogicalDirection.Backward).Length - trigger.Start;
            if (length <= 0)
            {
                return;
            }

            // A null position means the offset left the document, and then nothing is deleted.
            var start = caret.GetPositionAtOffset(-length, LogicalDirection.Backward);
            if (start == null)
            {
                return;
            }

            new TextRange(start, caret).Text = "";
            // The caret is placed where the query began, which is where InsertChip puts the chip.
            this.Editor.CaretPosition = start;
        }

        internal bool HasAttachments => this.pendingAttachments.Count > 0;

        internal void SetConversation(int? id)
        {
            this.conversationId = id;
            if (id.HasValue)
            {
                // Only items that never started uploading are started here; the list is copied
                // first, and passing null leaves running uploads as they are.
                foreach (var item in this.pendingAttachments.Where(item => item.UploadTask == null).ToList())
                {
                    this.StartUpload(item);
                }
            }
        }

        private void AttachStorage()
        {
            if (this.context == null)
            {
                return;
            }

            // The handler is subscribed before the refresh so a change reported by that refresh
            // updates the hint; UpdateStorageHint shows the last known state meanwhile.
            this.context.Attachments.StorageChanged += this.Attachments_StorageChanged;
            this.UpdateStorageHint();
            // The returned task is not awaited; its outcome reaches the hint only through
            // StorageChanged.
            this.context.Attachments.RefreshStorageAsync(false);
        }

        private void DetachStorage()
        {
            if (this.context != null)
            {
                this.context.Attachments.StorageChanged -= this.Attachments_StorageChanged;
            }

            this.StorageHintText.Visibility = Visibility.Collapsed;
        }

        private void Attachments_StorageChanged(object sender, EventArgs e)
        {
            this.UpdateStorageHint();
        }

        private void UpdateStorageHint()
        {
            // Storage is null when there is no context, and the rules below receive that null as
            // is.
            var storage = this.context?.Attachments.Storage;
            var usage = MessageAttachmentRules.FormatUsage(storage);
            string hint = null;
            // Full storage takes precedence over almost full; managers are told where to delete
            // files, other users to ask for space.
            if (MessageAttachmentRules.IsStorageFull(storage))
            {
                hint = this.context.IsManager
                    ? TaskPlannerText.Format("Attachments.StorageFullManagerHint", "Storage is full ({0}). Delete old files in Planner settings → Storage.", usage)
                    : TaskPlannerText.Format("Attachments.StorageFullHint", "Storage is full ({0}). Ask the owner or a manager to free up space.", usage);
            }
            else if (MessageAttachmentRules.IsStorageAlmostFull(storage))
            {
                hint = TaskPlannerText.Format("Attachments.StorageAlmostFullHint", "Storage is almost full: {0} used.", usage);
            }

            this.StorageHintText.Text = hint ?? "";
            this.StorageHintText.Visibility = hint == null ? Visibility.Collapsed : Visibility.Visible;
        }

        internal void AddFiles(IEnumerable<string> filePaths)
        {
            if (this.context == null)
            {
                return;
            }

            // Blank paths are dropped before counting, so they neither take a slot nor trigger the
            // hint.
            var candidates = (filePaths ?? Enumerable.Empty<string>()).Where(path => !string.IsNullOrWhiteSpace(path)).ToList();
            var maximum = MessageAttachmentRules.GetMaxAttachmentsPerMessage(this.context.Attachments.Storage);
            // Slots never go below zero. Example: a maximum of 10 with 8 pending and 4 new files
            // adds the first 2 and shows the too-many-files hint; the other 2 are dropped.
            var remainingSlots = Math.Max(0, maximum - this.pendingAttachments.Count);
            if (candidates.Count > remainingSlots)
            {
                this.ShowHint(MessageAttachmentRules.GetTooManyFilesText(maximum));
            }

            foreach (var path in candidates.Take(remainingSlots))
            {
                this.AddDraft(this.context.Attachments.CreateDraft(path, false));
            }
        }

        /// <summary>
        /// Adds a PNG image, such as a pasted screenshot, as an attachment draft.
        /// </summary>
        internal void AddPngImage(byte[] png)
        {
            if (this.context == null || png == null || png.Length == 0)
            {
                return;
            }

            var maximum = MessageAttachmentRules.GetMaxAttachmentsPerMessage(this.context.Attachments.Storage);
            // A full message takes no image at all; the hint explains the limit.
            if (this.pendingAttachments.Count >= maximum)
            {
                this.ShowHint(MessageAttachmentRules.GetTooManyFilesText(maximum));
                return;
            }

            this.AddDraft(this.context.Attachments.CreateDraftFromPng(png));
        }

        internal void AppendText(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            // A last block that is not a paragraph gets a new paragraph after it, so the text
            // never goes inside another block type.
            if (!(this.Editor.Document.Blocks.LastBlock is Paragraph lastParagraph))
            {
                lastParagraph = new Paragraph { Margin = new Thickness(0) };
                this.Editor.Document.Blocks.Add(lastParagraph);
            }

            // The trimmed text is added directly to the end, without a separator before it.
            lastParagraph.Inlines.Add(new Run(text.Trim()));
            // The caret moves to the end so typing continues after the appended text.
            this.Editor.CaretPosition = this.Editor.Document.ContentEnd;
            this.UpdatePlaceholder();
        }

        private void AddDraft(MessageAttachmentDraft draft)
        {
            // The preview is added and shown before the upload starts; the upload is only started
            // when a conversation is known.
            var item = new PendingAttachmentItem(draft);
            this.pendingAttachments.Add(item);
            this.UpdateAttachmentsVisibility();
            this.StartUpload(item);
        }

        private void StartUpload(PendingAttachmentItem item)
        {
            // uploads start only once a conversation is known
            if (this.context == null || !this.conversationId.HasValue)
            {
                return;
            }

            // Assigning a new task replaces any earlier one, which is how a retry restarts a
            // failed upload; WaitForAttachmentsAsync then waits on the new task.
            item.UploadTask = this.context.Attachments.UploadAsync(item.Draft, this.conversationId.Value);
        }

        /// <summary>
        /// The dialog belongs to whichever window the composer sits in, falling back to the context's owner,
        /// so it does not open behind it.
        /// </summary>
        private void AttachButton_Click(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow finds the hosting window; when the composer is not in one, the
            // context's owner is used instead.
            var owner = Window.GetWindow(this) ?? this.context?.Owner;
            if (owner == null || this.context == null)
            {
                return;
            }

            var dialog = new OpenFileDialog
            {
                Title = TaskPlannerText.Get("Attachments.ChooseFilesTitle", "Attach files"),
                Filter = TaskPlannerText.Get("Attachments.AllFilesFilter", "All files") + " (*.*)|*.*",
                Multiselect = true,
                CheckFileExists = true
            };

            // ShowDialog returns a nullable bool, so only an explicit true counts as confirmation.
            if (dialog.ShowDialog(owner) == true)
            {
                this.AddFiles(dialog.FileNames);
            }

            // Focus returns to the editor whether or not files were chosen.
            this.Editor.Focus();
        }

        private void RemoveAttachmentButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's DataContext is its row's item; anything else becomes null, which
            // RemoveAttachment ignores.
            this.RemoveAttachment((sender as FrameworkElement)?.DataContext as PendingAttachmentItem);
        }

        private void RetryAttachmentButton_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as FrameworkElement)?.DataContext is PendingAttachmentItem item)
            {
                this.StartUpload(item);
            }
        }

        private void RemoveAttachment(PendingAttachmentItem item)
        {
            // An unknown item, such as one already removed by an earlier click, is ignored so its
            // draft is not discarded twice.
            if (item == null || !this.pendingAttachments.Contains(item))
            {
                return;
            }

            item.Detach();
            this.pendingAttachments.Remove(item);
            this.context?.Attachments.Discard(item.Draft);
            this.UpdateAttachmentsVisibility();
            // The default hint returns only once every attachment is gone, so a limit or upload
            // hint can remain while other files are still pending.
            if (this.pendingAttachments.Count == 0)
            {
                this.ShowHint(null);
            }
        }

        private void ClearAttachments()
        {
            // Each draft is discarded through the context before the list is emptied; without a
            // context only the items are detached.
            foreach (var item in this.pendingAttachments.ToList())
            {
                item.Detach();
                this.context?.Attachments.Discard(item.Draft);
            }

            this.pendingAttachments.Clear();
            this.UpdateAttachmentsVisibility();
        }

        /// <summary>
        /// After a successful send the drafts are completed instead of discarded.
        /// </summary>
        internal void CompleteSentAttachments()
        {
            // Same steps as ClearAttachments, but each draft is marked as sent through
            // CompleteSent instead of being discarded.
            foreach (var item in this.pendingAttachments.ToList())
            {
                item.Detach();
                this.context?.Attachments.CompleteSent(item.Draft);
            }

            this.pendingAttachments.Clear();
            this.UpdateAttachmentsVisibility();
        }

        private void UpdateAttachmentsVisibility()
        {
            this.PendingAttachmentsList.Visibility = this.pendingAttachments.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // Placeholder visibility is recomputed alongside the preview list so both reflect the
            // new state together.
            this.UpdatePlaceholder();
        }

        private void ApplyAttachmentLocalization()
        {
            foreach (var item in this.pendingAttachments)
            {
                // Each pending item raises its change notification so its displayed text is read
                // again after the language changes.
                item.RaiseChanged();
            }

            this.UpdateStorageHint();
        }

        /// <summary>
        /// Send is legal before the last upload lands; the message then waits for every id.
        /// A failed upload blocks the send instead of announcing a file no receiver can open.
        /// </summary>
        internal async Task<IReadOnlyList<string>> WaitForAttachmentsAsync()
        {
            // The pending list is read again after each wait, because uploads started meanwhile by
            // a retry or newly added files must also be waited for.
            while (true)
            {
                var uploads = this.pendingAttachments.Select(item => item.UploadTask).Where(task => task != null && !task.IsCompleted).ToArray();
                if (uploads.Length == 0)
                {
                    break;
                }

                this.ShowHint(TaskPlannerText.Get("Attachments.WaitingForUploadsHint", "The message will be sent when the files finish uploading…"));
                await Task.WhenAll(uploads);
            }

            // Any draft not in the Uploaded state, failed or never started, makes this return null
            // with a hint; with no attachments the result is an empty list, not null.
            if (this.pendingAttachments.Any(item => item.Draft.Status != MessageAttachmentDraftStatus.Uploaded))
            {
                this.ShowHint(TaskPlannerText.Get("Attachments.FailedBeforeSendHint", "Some files didn't upload. Retry or remove them, then send again."));
                return null;
            }

            this.ShowHint(null);
            // Ids come back in the order the attachments were added.
            return this.pendingAttachments.Select(item => item.Draft.AttachmentId).ToList();
        }

        /// <summary>
        /// A file dropped onto the composer joins the pending attachments, not the message text.
        /// </summary>
        private void Composer_PreviewDragOver(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            // Only file drops are handled; Copy is offered while the composer can take
            // attachments, otherwise the drop is refused.
            e.Effects = this.IsEnabled && !this.isBusy && this.context != null ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        private void Composer_PreviewDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                return;
            }

            // Marked handled even when busy, so the editor never inserts the dropped files into
            // the message text.
            e.Handled = true;
            if (!this.IsEnabled || this.isBusy)
            {
                return;
            }

            this.AddFiles(e.Data.GetData(DataFormats.FileDrop) as string[]);
        }

        private bool HandlePasteShortcut(KeyEventArgs e)
        {
            // Both Ctrl+V and Shift+Insert are checked; a paste that is not an attachment returns
            // false and runs the normal paste through Editor_Pasting.
            var isPaste = (e.Key == Key.V && Keyboard.Modifiers == ModifierKeys.Control)
                || (e.Key == Key.Insert && Keyboard.Modifiers == ModifierKeys.Shift);
            if (!isPaste || !this.TryPasteAttachments(GetClipboardData()))
            {
                return false;
            }

            e.Handled = true;
            return true;
        }

        private bool TryPasteAttachments(IDataObject data)
        {
            if (data == null || this.context == null || this.isBusy)
            {
                return false;
            }

            // File lists are checked first, so copied files become attachments even when the data
            // object also carries other formats.
            if (data.GetDataPresent(DataFormats.FileDrop))
            {
                this.AddFiles(data.GetData(DataFormats.FileDrop) as string[]);
                return true;
            }

            // Any Unicode text makes the paste a text paste, even when a bitmap is present too.
            if (data.GetDataPresent(DataFormats.UnicodeText))
            {
                return false;
            }

            var png = GetClipboardPng(data);
            if (png == null)
            {
                return false;
            }

            this.AddPngImage(png);
            return true;
        }

        private static IDataObject GetClipboardData()
        {
            try
            {
                // Clipboard access can fail with an ExternalException while another process holds
                // the clipboard; null then makes TryPasteAttachments report no attachment.
                return Clipboard.GetDataObject();
            }
            catch (ExternalException ex)
            {
                Trace.TraceWarning("[PLANCOMPOSER-001] Clipboard could not be read. " + ex.Message);
                return null;
            }
        }

        // Prefers the raw PNG clipboard format, else converts the clipboard bitmap.
        private static byte[] GetClipboardPng(IDataObject data)
        {
            try
            {
                if (data.GetDataPresent(ClipboardPngFormat) && data.GetData(ClipboardPngFormat) is MemoryStream source)
                {
                    // ToArray copies the whole stream regardless of its current position.
                    return source.ToArray();
                }

                if (!(data.GetDataPresent(DataFormats.Bitmap) && data.GetData(DataFormats.Bitmap) is BitmapSource bitmap))
                {
                    return null;
                }

                // Converting to Bgr32 before encoding drops any alpha channel, so transparent
                // areas do not stay transparent in the PNG.
                return MessageAttachmentThumbnail.EncodePng(new FormatConvertedBitmap(bitmap, PixelFormats.Bgr32, null, 0));
            }
            catch (Exception ex) when (ex is ExternalException || ex is InvalidOperationException || ex is NotSupportedException || ex is ArgumentException)
            {
                // Only the exception type name is logged, and a null return makes the caller treat
                // the clipboard as having no image.
                Trace.TraceWarning("[PLANCOMPOSER-002] Clipboard image could not be read. " + ex.GetType().Name);
                return null;
            }
        }
    }
}
