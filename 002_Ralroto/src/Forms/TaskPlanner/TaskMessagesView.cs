/*
 * Lists the business's conversations in a ListBox and opens the selected one in a
 * MessageThreadView beside it. Each reload refetches the whole list, recomputes the context's
 * UnreadMessages and reselects the open conversation. A reload can come from Attach, OnShown, a
 * live message or unread event, or the thread reporting a read or a new message. A load counter
 * and the captured context drop stale replies. Navigation by id reloads first when the id is
 * unknown. A share request waits in pendingShare until a conversation opens.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// The Messages view: the business's conversations on the left, the open thread on the right.
    /// It keeps the context's unread message count while the planner is open.
    /// </summary>
    internal sealed class TaskMessagesView : UserControl, ITaskPlannerSubview
    {
        private readonly ListBox conversationList = new ListBox { MinWidth = 220 };
        private readonly MessageThreadView thread = new MessageThreadView();
        /// <summary>
        /// Sorted result of the last accepted load; each list item's Tag refers to one of these
        /// objects, and navigation matches items to them by reference.
        /// </summary>
        private List<TaskPlannerConversation> conversations = new List<TaskPlannerConversation>();
        private TaskPlannerContext context;
        /// <summary>
        /// Only the latest share request is kept while no conversation is open.
        /// </summary>
        private TaskPlannerShareRequest pendingShare;
        /// <summary>
        /// Raised at the start of every reload; a reply is applied only if no later reload started
        /// meanwhile.
        /// </summary>
        private int loadVersion;

        public TaskMessagesView()
        {
            var layout = new Grid();
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(260) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(thread, 1);
            layout.Children.Add(conversationList);
            layout.Children.Add(thread);
            Content = layout;
            conversationList.SelectionChanged += ConversationList_SelectionChanged;
            // Reading or posting changes unread counts and the last-message order, so the list is
            // fetched again.
            thread.ConversationRead += (sender, e) => ReloadInBackground();
            thread.MessageAdded += (sender, e) => ReloadInBackground();
        }

        public void Attach(TaskPlannerContext newContext)
        {
            // Detaching first removes the old context's live event handler, so handlers never pile
            // up across repeated Attach calls.
            Detach();
            context = newContext;
            if (context == null) { return; }
            context.LiveEventReceived += Context_LiveEventReceived;
            thread.Attach(context);
            ReloadInBackground();
        }

        public void Detach()
        {
            if (context == null) { return; }
            context.LiveEventReceived -= Context_LiveEventReceived;
            thread.Detach();
            // After clearing, a later Navigate cannot find a stale conversation and has to reload.
            conversations = new List<TaskPlannerConversation>();
            conversationList.ItemsSource = null;
            context = null;
        }

        public void OnShown()
        {
            ReloadInBackground();
        }

        public TaskEditorDefaults GetNewTaskDefaults()
        {
            return new TaskEditorDefaults();
        }

        public void Navigate(TaskPlannerTarget target)
        {
            if (target?.ConversationId != null)
            {
                OpenInBackground(target.ConversationId.Value);
            }
        }

        /// <summary>
        /// Puts the shared files and text into the open conversation's composer; with none open,
        /// into the first one that opens.
        /// </summary>
        internal void StartShare(TaskPlannerShareRequest request)
        {
            // Null or empty requests are ignored and leave any earlier pending share in place.
            if (request == null || request.IsEmpty) { return; }
            if (thread.ConversationId.HasValue)
            {
                thread.ApplyShareDraft(request);
                return;
            }
            // Replaces any earlier pending share.
            pendingShare = request;
        }

        private void Context_LiveEventReceived(object sender, TaskPlannerLiveEventArgs e)
        {
            // Other live event kinds do not trigger a reload.
            if (e.Event.Event == TaskPlannerCodes.LiveEventMessageCreated || e.Event.Event == TaskPlannerCodes.LiveEventUnreadChanged)
            {
                // The reload touches WPF controls, so it is queued on the control's dispatcher
                // rather than run inside the event handler.
                Dispatcher.BeginInvoke(new Action(ReloadInBackground));
            }
        }

        private async void ConversationList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selected = (conversationList.SelectedItem as ListBoxItem)?.Tag as TaskPlannerConversation;
            // Rebuilding ItemsSource in a reload and reselecting the open conversation also fire
            // this handler; the id check stops that from reopening the same conversation.
            if (selected == null || selected.Id == thread.ConversationId) { return; }
            await OpenAsync(selected);
        }

        /// <summary>
        /// Example: navigating to conversation 42 when it is not listed triggers a reload and then
        /// selects its item, and the selection handler opens it. If 42 is still absent, or that
        /// reload was superseded, nothing happens.
        /// </summary>
        private async void OpenInBackground(int conversationId)
        {
            TaskPlannerConversation known = conversations.FirstOrDefault(item => item.Id == conversationId);
            if (known == null)
            {
                await ReloadAsync();
                known = conversations.FirstOrDefault(item => item.Id == conversationId);
            }
            if (known != null)
            {
                // Tags are compared by reference, so this lookup must run against the items built
                // from the current conversations list.
                conversationList.SelectedItem = conversationList.Items.Cast<ListBoxItem>().FirstOrDefault(item => item.Tag == known);
            }
        }

        private async Task OpenAsync(TaskPlannerConversation conversation)
        {
            await thread.OpenAsync(conversation);
            // pendingShare is cleared before the draft is applied, so a second open cannot apply
            // the same draft again.
            TaskPlannerShareRequest share = pendingShare;
            pendingShare = null;
            if (share != null)
            {
                thread.ApplyShareDraft(share);
            }
        }

        private async void ReloadInBackground()
        {
            try
            {
                await ReloadAsync();
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Trace.TraceWarning("[PLANMSG-101] Conversations could not be loaded. " + ex.Message);
            }
        }

        /// <summary>
        /// Loads the conversations, newest first, and sums their unread messages for the context.
        /// A result that arrives after a newer load or a context change is dropped.
        /// </summary>
        private async Task ReloadAsync()
        {
            TaskPlannerContext current = context;
            if (current == null) { return; }
            // The version is taken before the await; a newer reload that starts meanwhile will
            // have raised loadVersion.
            int version = ++loadVersion;
            var result = await current.Api.GetConversationsAsync(current.BusinessAccountId);
            // Example: reloads A (version 1) and B (version 2) overlap; if A answers last, 1 does
            // not equal 2 and its list is discarded.
            if (version != loadVersion || !ReferenceEquals(current, context)) { return; }
            if (!result.IsSuccessful)
            {
                Trace.TraceWarning("[PLANMSG-102] Conversations could not be loaded. " + result.ErrorCode);
                return;
            }

            // Conversations with no LastMessageAt sort last because of MinValue. Equal times fall
            // back to ascending id, so the order stays stable between reloads.
            conversations = (result.Value ?? new List<TaskPlannerConversation>())
                .OrderByDescending(item => item.LastMessageAt ?? DateTimeOffset.MinValue)
                .ThenBy(item => item.Id)
                .ToList();
            // Example: unread counts 2, 0 and 5 set the context's total to 7.
            current.UnreadMessages = conversations.Sum(item => item.UnreadCount);
            // The open id is read before ItemsSource is replaced, because replacing it clears the
            // selection; nothing is reselected if that conversation is gone.
            int? openId = thread.ConversationId;
            conversationList.ItemsSource = conversations.Select(CreateItem).ToList();
            conversationList.SelectedItem = conversationList.Items.Cast<ListBoxItem>()
                .FirstOrDefault(item => ((TaskPlannerConversation)item.Tag).Id == openId);
        }

        private ListBoxItem CreateItem(TaskPlannerConversation conversation)
        {
            string title = GetTitle(conversation);
            // Example: a conversation titled "Design review" with 3 unread shows as "Design review
            // (3)" in semibold.
            string text = conversation.UnreadCount > 0
                ? title + " (" + conversation.UnreadCount.ToString(CultureInfo.CurrentCulture) + ")"
                : title;
            return new ListBoxItem
            {
                Content = new TextBlock
                {
                    Text = text,
                    FontWeight = conversation.UnreadCount > 0 ? FontWeights.SemiBold : FontWeights.Normal,
                    TextTrimming = TextTrimming.CharacterEllipsis
                },
                Tag = conversation,
                Padding = new Thickness(8, 6, 8, 6)
            };
        }

        /// <summary>
        /// The title falls back to the other member's display name from the workspace, and then to
        /// a localized default text.
        /// </summary>
        private string GetTitle(TaskPlannerConversation conversation)
        {
            if (!string.IsNullOrWhiteSpace(conversation.Title)) { return conversation.Title; }
            TaskPlannerMember member = conversation.OtherUserId.HasValue
                ? context?.Workspace.Members.FirstOrDefault(item => item.UserId == conversation.OtherUserId.Value)
                : null;
            return member?.DisplayName ?? TaskPlannerText.Get("Messages.UntitledConversation", "Conversation");
        }
    }
}
