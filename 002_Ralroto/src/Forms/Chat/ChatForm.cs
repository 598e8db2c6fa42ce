/*
 * Hosts an AI chat client in a WPF window. The window switches between a sign-in panel and the
 * chat view as the account session changes, and on entry loads history, models and a tool catalog
 * and then opens a WebSocket for live events. Each send posts the message over HTTP under a fresh
 * request id and draws an unconfirmed user bubble plus a hidden assistant placeholder. Live events
 * carrying that id then accept, stream, complete or fail the pair, and a timed timeline poll
 * recovers the reply if they never arrive. Server tool requests run one at a time through a
 * chained task queue, with catalog validation, optional user confirmation and the result posted
 * back. Per-item UI state sits in each control's Tag, and handlers that may fire off the UI thread
 * go through BeginOnUiThread.
 */
using Microsoft.Win32;
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Windows.Threading;
using ralroto.Services;
using ralroto.Services.Localization;
using ralroto.Services.Access;
using ralroto.Services.Account;
using ralroto.Models.Chat;
using ralroto.Services.Chat;

namespace ralroto.Forms.Chat
{
    public partial class ChatForm : Window, ILocalizableWindow
    {
        /// <summary>
        /// Tracks one sent message from the HTTP send until a live event, a timeline recovery or a
        /// failure finishes it. It is keyed in pendingMessages by the request id, and
        /// ShowPendingMessage fills in its two bubbles lazily.
        /// </summary>
        private sealed class PendingMessageState
        {
            /// <summary>
            /// Starts as the locally built message; SetPendingUserMessage replaces it with the
            /// server's copy when an accepted event carries user content.
            /// </summary>
            public ChatMessage UserMessage;

            /// <summary>
            /// The user bubble; it stays gray (IsUnconfirmed) until AcceptPendingMessage confirms
            /// it.
            /// </summary>
            public MessageItemState UserItem;

            /// <summary>
            /// The assistant bubble that deltas append to; it is created collapsed and becomes
            /// visible on the first delta, completion or failure.
            /// </summary>
            public MessageItemState AssistantMessage;

            /// <summary>
            /// Guards ShowPendingMessage so the bubbles and thinking indicator are added once per
            /// request, whichever event reaches the form first.
            /// </summary>
            public bool IsRendered;

            /// <summary>
            /// Set by the first accepted event; CompleteMessageSubmitAsync then ignores a late HTTP
            /// failure because the live stream already owns the request.
            /// </summary>
            public bool IsAccepted;
        }

        /// <summary>
        /// Tag payload for a like or dislike button, pairing the message item with the feedback
        /// value that button sends ("liked" or "disliked").
        /// </summary>
        private sealed class MessageFeedbackButtonState
        {
            public readonly MessageItemState MessageItem;

            public readonly string Feedback;

            public MessageFeedbackButtonState(MessageItemState messageItem, string feedback)
            {
                MessageItem = messageItem;
                Feedback = feedback;
            }
        }

        /// <summary>
        /// Badge row above assistant messages showing model and reasoning; UpdateMessageMetadata
        /// collapses it for every other role.
        /// </summary>
        private sealed class MessageMetadataControls
        {
            public readonly WrapPanel Container;

            public readonly TextBlock ModelText;

            public readonly TextBlock ReasoningText;

            public MessageMetadataControls(WrapPanel container, TextBlock modelText, TextBlock reasoningText)
            {
                Container = container;
                ModelText = modelText;
                ReasoningText = reasoningText;
            }
        }

        /// <summary>
        /// Per-message UI state stored in the Grid's Tag and in the copy and toggle buttons' Tags,
        /// so click handlers and refresh loops can get back from a control to its message.
        /// </summary>
        private sealed class MessageItemState
        {
            public Grid Container;

            public ChatMessage Message;

            /// <summary>
            /// The text actually rendered; for failed items RefreshMessageItem prefixes a failure
            /// label, so it can differ from Message.Content.
            /// </summary>
            public string MessageText;

            /// <summary>
            /// Only matters for collapsible messages; MessageToggleButton_Click flips it and
            /// re-renders.
            /// </summary>
            public bool IsExpanded;

            public bool IsFailed;

            /// <summary>
            /// True while a feedback request is in flight; both feedback buttons are disabled
            /// meanwhile so updates cannot overlap.
            /// </summary>
            public bool IsFeedbackUpdating;

            /// <summary>
            /// Marks an assistant bubble that has no content yet; the first delta replaces the
            /// empty content instead of appending to it.
            /// </summary>
            public bool IsPlaceholder;

            /// <summary>
            /// Draws the user text in gray until the server accepts the message.
            /// </summary>
            public bool IsUnconfirmed;

            /// <summary>
            /// While set, assistant text renders as plain text rather than Markdown, so partial
            /// Markdown is not parsed on each delta.
            /// </summary>
            public bool IsStreaming;

            public MessageMetadataControls Metadata;

            public RichTextBox MessageTextBox;

            public Button CopyButton;

            public Button ToggleButton;

            public Button LikeButton;

            public Button DislikeButton;

            public WrapPanel AttachmentPanel;

            public StackPanel FeedbackPanel;
        }

        /// <summary>
        /// Tool-call card state kept in the card Grid's Tag; FindToolCallItem scans for it so a
        /// later update changes the existing card instead of adding another.
        /// </summary>
        private sealed class ToolCallItemState
        {
            public Grid Container;

            public ChatToolCall ToolCall;

            public TextBlock HeaderTextBlock;

            public Button ToggleButton;

            /// <summary>
            /// Holds only the formatted error text; ApplyToolCallExpansion shows it when the card
            /// is expanded and the text is not empty.
            /// </summary>
            public TextBox DetailsTextBox;

            public WrapPanel AttachmentPanel;

            public bool IsExpanded;
        }

        /// <summary>
        /// Composer height bounds, reapplied by UpdateMessageComposerHeight on every text or
        /// attachment change.
        /// </summary>
        private const int MessageTextBoxMinHeight = 44;

        private const int MessageTextBoxMaxHeight = 100;

        /// <summary>
        /// A non-assistant message collapses when it exceeds 240 characters or 3 lines; the
        /// collapsed view keeps at most the first 3 lines, cut to 240 characters.
        /// </summary>
        private const int CollapsedMessageMaxLength = 240;

        private const int CollapsedMessageMaxLineCount = 3;

        /// <summary>
        /// Floor for item width, used before the scroll viewer has a measured size.
        /// </summary>
        private const int MessageItemMinWidth = 120;

        /// <summary>
        /// Recovery polls the timeline every 5 seconds for up to 120 attempts, so about 10 minutes
        /// pass before a silent request is marked failed.
        /// </summary>
        private const int LiveResponseRecoveryDelaySeconds = 5;

        private const int LiveResponseRecoveryAttemptCount = 120;

        /// <summary>
        /// Pause after the user confirms a capture tool, while the status reads "Preparing
        /// screenshot...".
        /// </summary>
        private const int ScreenCaptureConfirmationDelaySeconds = 1;

        /// <summary>
        /// Tool name that IsScreenCaptureTool treats as a capture alongside the two window
        /// screenshot tools.
        /// </summary>
        private const string SolidWorksWorkAreaImageTool = "desktop_solidworks_get_work_area_image";

        /// <summary>
        /// Live error code that ends a response as partial and offers Continue instead of marking
        /// the message failed.
        /// </summary>
        private const string TruncatedOutputErrorCode = "AI_CHAT_OUTPUT_TRUNCATED";

        /// <summary>
        /// Error code that ShowOperationFailure and CompleteBatchDelete treat as a lost session,
        /// clearing state and returning to sign-in.
        /// </summary>
        private const string UnauthenticatedErrorCode = "UNAUTHENTICATED";

        /// <summary>
        /// Keyed by request id; entries leave on completion, failure or timeline recovery, and the
        /// whole map is cleared on a new chat or conversation load.
        /// </summary>
        private readonly Dictionary<string, PendingMessageState> pendingMessages;

        /// <summary>
        /// Id lookup that mirrors conversations; SetConversations, UpdateCurrentConversation and
        /// RemoveConversation keep both in step.
        /// </summary>
        private readonly Dictionary<int, ChatConversation> conversationsById;

        private readonly RalrotoChatService chatService;

        private readonly ChatConversationBatchDeleteService conversationBatchDeleteService;

        private readonly ChatWebSocketClient webSocketClient;

        private readonly ChatImageAttachmentService imageAttachmentService;

        private readonly ChatImageCache imageCache;

        private readonly ChatGeneratedFileService generatedFileService;

        private readonly ChatDesktopToolService toolService;

        private readonly JavaScriptSerializer serializer;

        /// <summary>
        /// One reusable MenuItem per conversation id, so a history refresh updates rows in place
        /// instead of recreating them.
        /// </summary>
        private readonly Dictionary<int, MenuItem> conversationHistoryItems = new Dictionary<int, MenuItem>();

        /// <summary>
        /// Display order of the history menu; AddOrUpdateConversation puts conversations it has not
        /// seen at the front.
        /// </summary>
        private readonly List<ChatConversation> conversations;

        /// <summary>
        /// Cancelled and disposed in DisposeChatRuntime; GetToken hands its token to every service
        /// call, so closing the window ends pending awaits.
        /// </summary>
        private readonly CancellationTokenSource formCancellation;

        /// <summary>
        /// Conversations marked for batch deletion; UpdateHistoryDropDown drops ids no longer
        /// loaded, and closing the history menu clears all marks.
        /// </summary>
        private readonly HashSet<int> markedConversationIds = new HashSet<int>();

        /// <summary>
        /// Images queued for the next message; CanAddAttachment caps the list at 4.
        /// </summary>
        private readonly List<ChatImageAttachment> pendingAttachments = new List<ChatImageAttachment>();

        private ChatLoginSession currentSession;

        private List<ChatModel> availableModels;

        private ChatToolCatalog toolCatalog;

        private ChatModel selectedModel;

        private string selectedReasoning;

        /// <summary>
        /// Null means a new chat with no server conversation yet; the send result or the accepted
        /// event fills it in.
        /// </summary>
        private int? currentConversationId;

        private bool isInitialized;

        /// <summary>
        /// True from BeginPendingMessage until FinishSending; it blocks new submissions and
        /// disables Send and Delete chat.
        /// </summary>
        private bool isSending;

        /// <summary>
        /// Set first thing in OnClosed so async continuations and BeginOnUiThread skip UI work
        /// after the window is gone.
        /// </summary>
        private bool isClosed;

        private bool isMainWindowVisible = true;

        /// <summary>
        /// Last status message, kept so UpdateStatusDisplay can recombine it with the WebSocket
        /// summary whenever either changes.
        /// </summary>
        private string currentStatusText;

        private ChatWebSocketStatus currentWebSocketStatus;

        /// <summary>
        /// Prevents overlapping history loads; a refresh requested while one is running is dropped,
        /// not queued.
        /// </summary>
        private bool isHistoryLoading;

        /// <summary>
        /// Tail of the serial tool-request chain; each new request awaits this task before it runs.
        /// </summary>
        private Task toolRequestQueue = Task.CompletedTask;

        /// <summary>
        /// ClearToolRequestQueue swaps in a fresh source and cancels the old one; requests queued
        /// under the old token send a cancelled result instead of running.
        /// </summary>
        private CancellationTokenSource toolQueueCancellation = new CancellationTokenSource();

        /// <summary>
        /// Caches tool results by tool call id, so a repeated request for the same call resends the
        /// earlier result without running the tool again.
        /// </summary>
        private readonly ChatToolResultStore executedToolResults = new ChatToolResultStore();

        /// <summary>
        /// Fixed width of every history row header, so titles wrap at the same point.
        /// </summary>
        private const double HistoryContentWidth = 320;

        private const double HistoryActionButtonSize = 24;

        /// <summary>
        /// Stroke geometry strings parsed by Geometry.Parse in CreateHistoryActionIcon.
        /// </summary>
        private const string CloseIconData = "M3,3 L13,13 M13,3 L3,13";

        private const string TrashIconData = "M3,4 H13 M6,4 V2 H10 V4 M4,5 L5,14 H11 L12,5 M7,7 V12 M9,7 V12";

        private MenuItem historyHeaderMenuItem;

        private Separator historyHeaderSeparator;

        private MenuItem newChatHistoryMenuItem;

        private Separator historyFooterSeparator;

        private MenuItem batchDeleteHistoryMenuItem;

        /// <summary>
        /// True while a batch delete runs; history rows and delete actions are disabled until it
        /// clears.
        /// </summary>
        private bool isBatchDeletionRunning;

        private const int AttachmentPreviewSize = 64;

        private const int AttachmentPreviewContainerSize = 72;

        private const int AttachmentRemoveButtonSize = 24;

        /// <summary>
        /// Message images are scaled down to fit within 320 wide (less the action column) and 240
        /// high, never up.
        /// </summary>
        private const int MessageAttachmentMaxWidth = 320;

        private const int MessageAttachmentMaxHeight = 240;

        /// <summary>
        /// Width reserved beside each image for its copy, save and id buttons.
        /// </summary>
        private const int MessageAttachmentActionsWidth = 40;

        private const int AttachmentPlaceholderWidth = 160;

        private const int AttachmentPlaceholderHeight = 120;

        /// <summary>
        /// Prefix written into the composer when the user copies an image id into the message.
        /// </summary>
        private const string ImageIdReferencePrefix = "image_id: ";

        private const string DefaultSavedImageName = "ralroto-ai-chat-image";

        /// <summary>
        /// Invariant-culture timestamp in the default save file name, so the name does not change
        /// with the user's culture settings.
        /// </summary>
        private const string SavedImageNameTimeFormat = "yyyy-MM-dd_HH-mm-ss";

        private const double GeneratedFileCardWidth = 340;

        private const int CopyMessageButtonSize = 26;

        private const int MessageToggleButtonSize = 26;

        private const int MessageFeedbackButtonSize = 26;

        /// <summary>
        /// The thinking indicator cycles from 1 to 5 dots, then back to 1.
        /// </summary>
        private const int ThinkingMaxDotCount = 5;

        /// <summary>
        /// Created on first use by ShowThinkingIndicator and set back to null when hidden.
        /// </summary>
        private TextBlock thinkingIndicator;

        private DispatcherTimer thinkingTimer;

        private int thinkingDotCount;

        private const int ToolCallToggleButtonSize = 26;

        private const int ToolCallDetailsHeight = 120;

        private const double ToolCallDetailsFontSize = 12;

        private static readonly ResourceTextProvider textProvider = new ResourceTextProvider("ralroto.Forms.Chat.ChatForm");

        /// <summary>
        /// Workspace and main-window events the form only raises; the host decides what they do.
        /// </summary>
        public event EventHandler WorkspaceLayoutRequested;

        public event EventHandler WorkspaceLayoutSaveRequested;

        public event EventHandler WorkspaceLayoutResetRequested;

        public event EventHandler MainWindowVisibilityToggleRequested;

        /// <summary>
        /// Builds the service graph, sharing one ChatApiClient between the chat service and the
        /// generated file service, and one image attachment service between attachment handling and
        /// the tool service. Session loading is left to OnContentRendered.
        /// </summary>
        public ChatForm()
        {
            ChatApiClient apiClient = new ChatApiClient();
            chatService = new RalrotoChatService(apiClient);
            conversationBatchDeleteService = new ChatConversationBatchDeleteService(chatService);
            webSocketClient = new ChatWebSocketClient();
            imageAttachmentService = new ChatImageAttachmentService();
            imageCache = new ChatImageCache(chatService);
            generatedFileService = new ChatGeneratedFileService(apiClient);
            toolService = new ChatDesktopToolService(imageAttachmentService);
            serializer = ChatJsonSerializer.Create();
            pendingMessages = new Dictionary<string, PendingMessageState>();
            conversationsById = new Dictionary<int, ChatConversation>();
            conversations = new List<ChatConversation>();
            availableModels = new List<ChatModel>();
            toolCatalog = ChatToolCatalog.Empty();
            formCancellation = new CancellationTokenSource();
            InitializeComponent();
            // App-wide subscriptions: LanguageChanged is removed in OnClosed and SessionChanged in
            // DisposeChatRuntime.
            LocalizationService.Current.LanguageChanged += LocalizationService_LanguageChanged;
            AccountSessionService.Current.SessionChanged += AccountSessionService_SessionChanged;
            InitializeChatShell();
        }

        /// <summary>
        /// Called by the host so the toggle button mirrors the main window's visibility.
        /// </summary>
        public void SetMainWindowVisible(bool isVisible)
        {
            isMainWindowVisible = isVisible;
            UpdateMainWindowButton();
        }

        /// <summary>
        /// Reapplies every localized string, rebuilding menus, history rows, message buttons and
        /// attachment previews; LanguageChanged also triggers it.
        /// </summary>
        public void ApplyLocalization()
        {
            Title = GetText("WindowTitle", "RALROTO - AI Chat");
            SetCompactToolbarText();
            SetNoticeButtonText();
            LoginView.ApplyLocalization();
            UpdateOptionLists();
            UpdateHistoryDropDown();
            UpdateMessageButtonTexts();
            UpdateAttachmentPreview();
        }

        private static string GetText(string key, string fallback)
        {
            return textProvider.GetString(key, fallback);
        }

        /// <summary>
        /// Formats the localized pattern and falls back to the built-in pattern when the
        /// translation has bad placeholders; e.g. a translated "{1}" with one argument throws
        /// FormatException, so "Model: {0}" is used instead.
        /// </summary>
        private static string FormatText(string key, string fallback, params object[] args)
        {
            string format = GetText(key, fallback);
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                return string.Format(fallback, args);
            }
        }

        /// <summary>
        /// Session start waits until the window has rendered once; isInitialized keeps later
        /// renders from starting it again.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            if (!isInitialized)
            {
                BeginInitializeSession();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Set before teardown so continuations resumed by the cancellation below see the
            // window as closed.
            isClosed = true;
            DisposeChatRuntime();
            LocalizationService.Current.LanguageChanged -= LocalizationService_LanguageChanged;
            base.OnClosed(e);
        }

        /// <summary>
        /// The event may be raised off the UI thread, so localization is marshalled through
        /// BeginOnUiThread.
        /// </summary>
        private void LocalizationService_LanguageChanged(object sender, EventArgs e)
        {
            BeginOnUiThread(ApplyLocalization);
        }

        /// <summary>
        /// Starts in the sign-in state with chat controls disabled until a session is entered.
        /// </summary>
        private void InitializeChatShell()
        {
            SetCompactToolbarText();
            UpdateSelectedOptionsDisplay();
            ShowLoginView(GetText("StatusSignInRequired", "Sign in required"));
            UpdateMessageComposerHeight();
            // WebSocket handlers are attached once here and detached in DisposeChatRuntime.
            webSocketClient.MessageReceived += WebSocketClient_MessageReceived;
            webSocketClient.StateChanged += WebSocketClient_StateChanged;
        }

        /// <summary>
        /// When nobody is signed in the login view from InitializeChatShell stays up; a later
        /// SessionChanged event enters the chat instead.
        /// </summary>
        private void BeginInitializeSession()
        {
            isInitialized = true;
            if (!AccountSessionService.Current.IsSignedIn())
            {
                return;
            }

            RunUiTask(EnterChatAsync(AccountSessionService.Current.GetCurrentSession()));
        }

        /// <summary>
        /// Handlers are detached before the socket stops so late messages are not marshalled; the
        /// tool queue and then the form token are cancelled, and pending awaits end in
        /// OperationCanceledException, which RunUiTask ignores.
        /// </summary>
        private void DisposeChatRuntime()
        {
            AccountSessionService.Current.SessionChanged -= AccountSessionService_SessionChanged;
            LoginView.CancelPendingOperations();
            webSocketClient.MessageReceived -= WebSocketClient_MessageReceived;
            webSocketClient.StateChanged -= WebSocketClient_StateChanged;
            webSocketClient.Stop();
            ClearToolRequestQueue();
            formCancellation.Cancel();
            formCancellation.Dispose();
        }

        /// <summary>
        /// Session changes can arrive off the UI thread, so syncing is marshalled.
        /// </summary>
        private void AccountSessionService_SessionChanged(object sender, EventArgs e)
        {
            BeginOnUiThread(SyncChatWithSession);
        }

        /// <summary>
        /// Signed in without a usable local session enters the chat; signed out with a local
        /// session tears it down; every other combination does nothing, so repeated events are
        /// harmless.
        /// </summary>
        private void SyncChatWithSession()
        {
            if (AccountSessionService.Current.IsSignedIn())
            {
                if (!HasValidSession())
                {
                    RunUiTask(EnterChatAsync(AccountSessionService.Current.GetCurrentSession()));
                }
                return;
            }

            if (currentSession == null)
            {
                return;
            }

            ClearChatRuntimeState();
            ShowLoginView(GetText("StatusSignedOut", "Signed out"));
        }

        /// <summary>
        /// Loads history, desktop access, models and the tool catalog in that order, each returning
        /// early without a valid session. Only then does it start the socket, so live tool requests
        /// find the catalog loaded, and it ends with a fresh chat.
        /// </summary>
        private async Task EnterChatAsync(ChatLoginSession session)
        {
            currentSession = session;
            ShowChatView();
            SetStatus(GetText("StatusLoading", "Loading..."));
            await RefreshHistoryAsync();
            await DesktopAccessService.Current.RefreshAsync(session, GetToken());
            await LoadModelsAsync();
            await LoadToolCatalogAsync();
            webSocketClient.Start(session.AccessToken);
            StartNewChat();
        }

        private Task SignOutAsync()
        {
            return AccountSessionService.Current.SignOutAsync(GetToken());
        }

        /// <summary>
        /// Drops the session and live state but leaves rendered messages in place; ShowLoginView
        /// hides them.
        /// </summary>
        private void ClearChatRuntimeState()
        {
            currentSession = null;
            webSocketClient.Stop();
            toolCatalog = ChatToolCatalog.Empty();
            ClearPendingMessages();
            ClearPendingAttachments();
            imageCache.Clear();
        }

        /// <summary>
        /// Hides the chat surface and the system menu and resets the login form before showing the
        /// status.
        /// </summary>
        private void ShowLoginView(string status)
        {
            LoginPanel.Visibility = Visibility.Visible;
            MessagesScrollViewer.Visibility = Visibility.Collapsed;
            ComposerPanel.Visibility = Visibility.Collapsed;
            SystemMenuItem.Visibility = Visibility.Collapsed;
            SetChatControlsEnabled(false);
            LoginView.PrepareForSignIn("");
            SetStatus(status);
        }

        /// <summary>
        /// Shows the chat surface and re-enables its controls.
        /// </summary>
        private void ShowChatView()
        {
            LoginPanel.Visibility = Visibility.Collapsed;
            MessagesScrollViewer.Visibility = Visibility.Visible;
            ComposerPanel.Visibility = Visibility.Visible;
            SystemMenuItem.Visibility = Visibility.Visible;
            SetChatControlsEnabled(true);
            // Send is forced off after UpdateSendButtonState; it comes back through FinishSending
            // (reached from StartNewChat) or a WebSocket state change.
            UpdateSendButtonState();
            SendButton.IsEnabled = false;
        }

        /// <summary>
        /// The menu item is disabled during the request; the finally block re-enables it only while
        /// the window is open and the session is still valid.
        /// </summary>
        private async Task ShowUsageAsync()
        {
            if (!HasValidSession())
            {
                ShowLoginView(GetText("StatusSignInRequired", "Sign in required"));
                return;
            }

            UsageMenuItem.IsEnabled = false;
            SetStatus(GetText("StatusLoadingUsage", "Loading usage..."));
            try
            {
                ChatOperationResult<ChatUsageInfo> result = await chatService.GetUsageAsync(currentSession, GetToken());
                if (!result.IsSuccessful)
                {
                    ShowOperationFailure(result);
                    return;
                }

                ShowUsageResult(result.Value);
            }
            finally
            {
                if (!isClosed)
                {
                    UsageMenuItem.IsEnabled = HasValidSession();
                }
            }
        }

        /// <summary>
        /// Cancelling the dialog leaves the limit untouched; otherwise the dialog's value, which
        /// may be null, is sent as is.
        /// </summary>
        private async Task ShowDailySpendingLimitAsync()
        {
            if (!HasValidSession())
            {
                ShowLoginView(GetText("StatusSignInRequired", "Sign in required"));
                return;
            }

            DailySpendingLimitDialog dialog = new DailySpendingLimitDialog();
            if (WpfWindowService.ShowDialog(dialog, this) != true)
            {
                return;
            }

            await UpdateDailySpendingLimitAsync(dialog.DailySpendingLimitUsd);
        }

        /// <summary>
        /// Disables the menu item while the update runs and restores it in finally, as
        /// ShowUsageAsync does.
        /// </summary>
        private async Task UpdateDailySpendingLimitAsync(int? dailySpendingLimitUsd)
        {
            DailySpendingLimitMenuItem.IsEnabled = false;
            SetStatus(GetText("StatusUpdatingDailySpendingLimit", "Updating personal daily spending limit..."));
            try
            {
                ChatOperationResult<ChatUsageInfo> result = await chatService.UpdateDailySpendingLimitAsync(currentSession, dailySpendingLimitUsd, GetToken());
                if (!result.IsSuccessful)
                {
                    ShowOperationFailure(result);
                    return;
                }

                // With a business credit source only usage is applied and success reported,
                // without opening the usage dialog.
                if (IsBusinessCreditSource(result.Value))
                {
                    DesktopAccessService.Current.ApplyUsage(result.Value);
                    SetStatus(GetText("StatusPersonalSpendingLimitUpdated", "Personal daily spending limit updated."));
                    return;
                }

                ShowUsageResult(result.Value);
            }
            finally
            {
                if (!isClosed)
                {
                    DailySpendingLimitMenuItem.IsEnabled = HasValidSession();
                }
            }
        }

        /// <summary>
        /// Applies usage to the access service before opening the modal dialog, and sets Ready once
        /// it closes.
        /// </summary>
        private void ShowUsageResult(ChatUsageInfo usage)
        {
            DesktopAccessService.Current.ApplyUsage(usage);
            UsageAndCreditsDialog dialog = new UsageAndCreditsDialog(usage);
            WpfWindowService.ShowDialog(dialog, this);
            SetStatus(GetText("StatusReady", "Ready"));
        }

        /// <summary>
        /// Restores the saved choice, lets UpdateOptionLists validate it against the new list, then
        /// saves the result. E.g. a saved id that is no longer offered gives null, UpdateModelItems
        /// picks the default model, and that model's id is stored.
        /// </summary>
        private async Task LoadModelsAsync()
        {
            if (!HasValidSession())
            {
                return;
            }

            ChatOperationResult<List<ChatModel>> result = await chatService.GetModelsAsync(currentSession, GetToken());
            if (!result.IsSuccessful)
            {
                ShowOperationFailure(result);
                return;
            }

            availableModels = result.Value ?? new List<ChatModel>();
            RestoreSelectedOptions();
            UpdateOptionLists();
            SaveSelectedOptions();
        }

        /// <summary>
        /// Replaces the conversation collections wholesale and rebuilds the history menu.
        /// </summary>
        private async Task LoadConversationsAsync()
        {
            if (!HasValidSession())
            {
                return;
            }

            ChatOperationResult<List<ChatConversation>> result = await chatService.GetConversationsAsync(currentSession, GetToken());
            if (!result.IsSuccessful)
            {
                ShowOperationFailure(result);
                return;
            }

            SetConversations(result.Value ?? new List<ChatConversation>());
            UpdateHistoryDropDown();
        }

        /// <summary>
        /// On failure the catalog resets to empty, so desktop tool requests fail validation until a
        /// reload succeeds.
        /// </summary>
        private async Task LoadToolCatalogAsync()
        {
            if (!HasValidSession())
            {
                toolCatalog = ChatToolCatalog.Empty();
                return;
            }

            ChatOperationResult<ChatToolCatalog> result = await chatService.GetToolCatalogAsync(currentSession, GetToken());
            if (!result.IsSuccessful)
            {
                toolCatalog = ChatToolCatalog.Empty();
                ShowOperationFailure(result);
                return;
            }

            toolCatalog = result.Value ?? ChatToolCatalog.Empty();
        }

        /// <summary>
        /// Unlike LoadToolCatalogAsync, this keeps the current catalog on failure, shows no status
        /// and reports only whether it replaced the catalog.
        /// </summary>
        private async Task<bool> TryReloadToolCatalogAsync()
        {
            if (!HasValidSession())
            {
                return false;
            }

            ChatOperationResult<ChatToolCatalog> result = await chatService.GetToolCatalogAsync(currentSession, GetToken());
            if (!result.IsSuccessful || result.Value == null)
            {
                return false;
            }

            toolCatalog = result.Value;
            return true;
        }

        /// <summary>
        /// Fetches the timeline first and changes nothing when that fails, so the current view
        /// survives a failed load.
        /// </summary>
        private async Task LoadConversationAsync(int conversationId)
        {
            if (!HasValidSession())
            {
                return;
            }

            SetStatus(GetText("StatusLoadingConversation", "Loading conversation..."));
            ChatOperationResult<List<ChatTimelineItem>> result = await chatService.GetTimelineAsync(currentSession, conversationId, GetToken());
            if (!result.IsSuccessful)
            {
                ShowOperationFailure(result);
                return;
            }

            // Tool state is cleared only when switching to another conversation; reloading the
            // current one keeps queued tool requests and cached results.
            if (!IsCurrentConversation(conversationId))
            {
                ClearConversationToolState();
            }

            currentConversationId = conversationId;
            UpdateHistoryDropDown();
            // Pending requests are dropped, so live events for an earlier send are ignored after
            // the switch.
            ClearPendingMessages();
            RenderConversation(result.Value ?? new List<ChatTimelineItem>());
            SetStatus(GetText("StatusReady", "Ready"));
        }

        /// <summary>
        /// The parameter shadows the field, hence the this. qualifier; with duplicate ids the
        /// dictionary keeps the last entry while the list keeps both.
        /// </summary>
        private void SetConversations(List<ChatConversation> conversations)
        {
            conversationsById.Clear();
            this.conversations.Clear();
            foreach (ChatConversation conversation in conversations)
            {
                conversationsById[conversation.Id] = conversation;
                this.conversations.Add(conversation);
            }
        }

        /// <summary>
        /// Each timeline item is drawn as a message or a tool call; the message wins if both are
        /// set, and items with neither are skipped.
        /// </summary>
        private void RenderConversation(List<ChatTimelineItem> timeline)
        {
            ClearRenderedMessages();
            foreach (ChatTimelineItem item in timeline)
            {
                if (item.Message != null)
                {
                    AddChatMessage(item.Message);
                }
                else if (item.ToolCall != null)
                {
                    AddToolCallItem(item.ToolCall);
                }
            }
        }

        /// <summary>
        /// Text is trimmed and attachments are snapshotted before BeginPendingMessage clears the
        /// composer.
        /// </summary>
        private Task SubmitCurrentMessageAsync()
        {
            return SubmitMessageAsync(MessageTextBox.Text.Trim(), GetPendingAttachmentSnapshot());
        }

        private async Task SubmitMessageAsync(string message, List<ChatImageAttachment> attachments)
        {
            if (!CanSubmitMessage(message, attachments))
            {
                return;
            }

            // A new "D"-format GUID links the HTTP send, the pending entry and every live event
            // for this message.
            string requestId = Guid.NewGuid().ToString("D");
            BeginPendingMessage(requestId, message, attachments);
            // Yields at background priority so the pending bubbles and the thinking indicator
            // render before the network call.
            await Dispatcher.Yield(DispatcherPriority.Background);
            ChatOperationResult<ChatConversation> result = await chatService.SendMessageAsync(currentSession, CreateSendData(requestId, message, attachments), GetToken());
            // Either marks failure or starts the recovery fallback, depending on the HTTP result.
            await CompleteMessageSubmitAsync(requestId, result);
        }

        /// <summary>
        /// Shows the login view when the session is gone, rejects a blank message with no
        /// attachments with a status hint, and silently refuses while a send is in flight.
        /// </summary>
        private bool CanSubmitMessage(string message, List<ChatImageAttachment> attachments)
        {
            if (!HasValidSession())
            {
                ShowLoginView(GetText("StatusSignInRequired", "Sign in required"));
            }

            if (!HasValidSession())
            {
                return false;
            }

            if (message.Length == 0 && (attachments == null || attachments.Count == 0))
            {
                SetStatus(GetText("EmptyMessageStatus", "Type a message before sending."));
                return false;
            }

            return !isSending;
        }

        /// <summary>
        /// Enters the sending state and registers the pending entry before the HTTP call, so a live
        /// event that beats the HTTP response still finds it.
        /// </summary>
        private void BeginPendingMessage(string requestId, string message, List<ChatImageAttachment> attachments)
        {
            HideNotice();
            isSending = true;
            // Tool-service per-request state is reset for this new message.
            toolService.ClearUserRequestState();
            UpdateSendButtonState();
            PendingMessageState pending = CreatePendingMessage(message, attachments);
            pendingMessages[requestId] = pending;
            ShowPendingMessage(pending);
            MessageTextBox.Clear();
            ClearPendingAttachments();
            SetStatus(GetText("StatusSending", "Sending..."));
        }

        /// <summary>
        /// A null model omits the model id, blank reasoning becomes null, and MaxTokens is always
        /// left null here.
        /// </summary>
        private ChatSendMessageData CreateSendData(string requestId, string message, List<ChatImageAttachment> attachments)
        {
            return new ChatSendMessageData
            {
                RequestId = requestId,
                ConversationId = currentConversationId,
                ModelId = selectedModel == null ? (int?)null : selectedModel.Id,
                Reasoning = string.IsNullOrWhiteSpace(selectedReasoning) ? null : selectedReasoning,
                Message = message,
                MaxTokens = null,
                Attachments = attachments
            };
        }

        /// <summary>
        /// Handles only the HTTP outcome; live events or recovery finish the message itself.
        /// </summary>
        private async Task CompleteMessageSubmitAsync(string requestId, ChatOperationResult<ChatConversation> result)
        {
            if (!result.IsSuccessful)
            {
                // Once the live stream has accepted the request, an HTTP failure is ignored and
                // the live events decide the outcome.
                if (IsPendingMessageAccepted(requestId))
                {
                    return;
                }

                CompletePendingMessageAsFailed(requestId, result.ErrorMessage);
                FinishSending();
                return;
            }

            // On success the returned conversation becomes current, history refreshes, and
            // timeline polling starts as a fallback in case no completion event arrives.
            UpdateCurrentConversation(result.Value);
            await RefreshHistoryAsync();
            BeginPendingMessageRecovery(requestId);
        }

        /// <summary>
        /// Ignores null or non-positive ids, so an accepted event without conversation data leaves
        /// the current id alone.
        /// </summary>
        private void UpdateCurrentConversation(ChatConversation conversation)
        {
            if (conversation == null || conversation.Id <= 0)
            {
                return;
            }

            currentConversationId = conversation.Id;
            conversationsById[conversation.Id] = conversation;
            AddOrUpdateConversation(conversation);
            UpdateHistoryDropDown();
        }

        /// <summary>
        /// Linear scan by id; an existing entry keeps its position.
        /// </summary>
        private void AddOrUpdateConversation(ChatConversation conversation)
        {
            for (int index = 0; index < conversations.Count; index++)
            {
                if (conversations[index].Id == conversation.Id)
                {
                    conversations[index] = conversation;
                    return;
                }
            }

            conversations.Insert(0, conversation);
        }

        /// <summary>
        /// Ends the sending state: clears the flag, stops the thinking indicator and re-evaluates
        /// Send and Delete.
        /// </summary>
        private void FinishSending()
        {
            isSending = false;
            HideThinkingIndicator();
            UpdateSendButtonState();
        }

        /// <summary>
        /// Shows or updates the tool card, yields so it renders, obtains the result and shows it,
        /// then posts it to the server. Without a valid session the result stays on the card but is
        /// not sent; a failed send marks the card failed.
        /// </summary>
        private async Task ProcessToolRequestAsync(ChatToolRequest request)
        {
            ToolCallItemState item = ShowRequestedToolCall(request);
            await Task.Yield();
            ChatToolResultData result = await GetToolRequestResultAsync(request);
            SetToolCallResult(item, result);
            if (!HasValidSession())
            {
                return;
            }

            SetStatus(GetText("StatusSendingToolResult", "Sending tool result..."));
            ChatOperationResult<object> sendResult = await chatService.SendToolResultAsync(currentSession, result, GetToken());
            if (sendResult.IsSuccessful)
            {
                return;
            }

            SetToolCallSendFailure(item, sendResult.ErrorMessage);
            ShowOperationFailure(sendResult);
        }

        /// <summary>
        /// A cached result for the same tool call id is reused with the new request id; otherwise
        /// the request is validated and run, or failed, and the outcome is cached, so a rejected or
        /// failed call is also replayed rather than retried.
        /// </summary>
        private async Task<ChatToolResultData> GetToolRequestResultAsync(ChatToolRequest request)
        {
            if (executedToolResults.TryGetResult(request.ToolCallId, out ChatToolResultData executedResult))
            {
                SetResultRequestId(executedResult, request.RequestId);
                return executedResult;
            }

            ChatToolValidationResult validation = await GetToolValidationAsync(request);
            ChatToolResultData result = validation.IsValid
                ? await GetToolResultAsync(request, validation.Tool)
                : toolService.CreateFailedResult(request, validation.ErrorMessage);
            executedToolResults.SetResult(result);
            return result;
        }

        /// <summary>
        /// Reloads the catalog only when validation fails and the catalog does not know the tool at
        /// all; other failures return as is, and after a successful reload the request is validated
        /// again.
        /// </summary>
        private async Task<ChatToolValidationResult> GetToolValidationAsync(ChatToolRequest request)
        {
            ChatToolValidationResult validation = toolCatalog.ValidateDesktopRequest(request);
            if (validation.IsValid || toolCatalog.HasTool(request.Tool))
            {
                return validation;
            }

            if (!await TryReloadToolCatalogAsync())
            {
                return validation;
            }

            return toolCatalog.ValidateDesktopRequest(request);
        }

        /// <summary>
        /// Keeps the cached request id when the new one is blank.
        /// </summary>
        private static void SetResultRequestId(ChatToolResultData result, string requestId)
        {
            if (!string.IsNullOrWhiteSpace(requestId))
            {
                result.RequestId = requestId;
            }
        }

        /// <summary>
        /// Used for requests dequeued after the queue was cancelled; the tool is never run, only a
        /// cancellation result is posted.
        /// </summary>
        private async Task SendCancelledToolResultAsync(ChatToolRequest request)
        {
            if (!HasValidSession())
            {
                return;
            }

            await chatService.SendToolResultAsync(currentSession, toolService.Cancel(request), GetToken());
        }

        /// <summary>
        /// The static ExecutionGate on ChatDesktopToolService is shared by every caller, so tool
        /// runs take turns; the finally block releases it even when execution throws or is
        /// cancelled.
        /// </summary>
        private async Task<ChatToolResultData> GetToolResultAsync(ChatToolRequest request, ChatToolDefinition tool)
        {
            CancellationToken token = GetToken();
            await ChatDesktopToolService.ExecutionGate.WaitAsync(token);
            try
            {
                return await ExecuteConfirmedToolAsync(request, tool, token);
            }
            finally
            {
                ChatDesktopToolService.ExecutionGate.Release();
            }
        }

        /// <summary>
        /// Asks the user only when the tool service requires confirmation; a "No" produces a
        /// rejected result without running the tool, and a "Yes" is recorded on the context.
        /// </summary>
        private async Task<ChatToolResultData> ExecuteConfirmedToolAsync(ChatToolRequest request, ChatToolDefinition tool, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();
            ChatToolExecutionContext context = toolService.CreateExecutionContext(request);
            bool isConfirmationRequired = IsToolConfirmationRequired(tool, context);
            if (isConfirmationRequired && !ConfirmToolExecution(tool, context))
            {
                return toolService.Reject(request);
            }

            if (isConfirmationRequired)
            {
                context.WasConfirmedByUser = true;
            }

            // Confirmed capture tools wait briefly, giving the screen a moment to repaint after
            // the confirmation box closes.
            if (isConfirmationRequired && IsScreenCaptureTool(tool.Name))
            {
                await WaitBeforeScreenCaptureAsync(token);
            }

            // Cancellation is checked again after the confirmation and the delay, just before the
            // tool runs.
            token.ThrowIfCancellationRequested();
            return await toolService.ExecuteAsync(request, context, toolCatalog, token);
        }

        /// <summary>
        /// The delay observes the token, so closing the window during the pause throws
        /// OperationCanceledException.
        /// </summary>
        private async Task WaitBeforeScreenCaptureAsync(CancellationToken token)
        {
            SetStatus(GetText("StatusPreparingScreenshot", "Preparing screenshot..."));
            await Task.Delay(TimeSpan.FromSeconds(ScreenCaptureConfirmationDelaySeconds), token);
        }

        private static bool IsScreenCaptureTool(string toolName)
        {
            return toolName == "desktop_windows_get_active_window_screenshot" || toolName == "desktop_windows_get_full_screen_screenshot" || toolName == SolidWorksWorkAreaImageTool;
        }

        private static bool IsToolConfirmationRequired(ChatToolDefinition tool, ChatToolExecutionContext context)
        {
            return ChatDesktopToolService.IsConfirmationRequired(tool, context);
        }

        /// <summary>
        /// The box uses the tool title, falling back to its name, with the window title as caption;
        /// only Yes counts as consent.
        /// </summary>
        private bool ConfirmToolExecution(ChatToolDefinition tool, ChatToolExecutionContext context)
        {
            string title = string.IsNullOrWhiteSpace(tool.Title) ? tool.Name : tool.Title;
            string message = GetToolConfirmationMessage(tool, context, title);
            return MessageBox.Show(this, message, Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// A message supplied by the execution context wins; the screenshot tools get specific
        /// texts, e.g. a target window titled Notes gives: Allow assistant to capture the active
        /// window "Notes"?
        /// </summary>
        private static string GetToolConfirmationMessage(ChatToolDefinition tool, ChatToolExecutionContext context, string title)
        {
            if (context != null && !string.IsNullOrWhiteSpace(context.ConfirmationMessage))
            {
                return context.ConfirmationMessage;
            }

            if (tool.Name == "desktop_windows_get_active_window_screenshot")
            {
                string targetWindowTitle = context == null ? "" : context.TargetWindowTitle;
                string titleText = targetWindowTitle.Length == 0 ? "" : " \"" + targetWindowTitle + "\"";
                return FormatText("ActiveWindowScreenshotConfirmationFormat", "Allow assistant to capture the active window{0}?", titleText);
            }

            if (tool.Name == "desktop_windows_get_full_screen_screenshot")
            {
                return GetText("FullScreenScreenshotConfirmationText", "Allow assistant to capture the full screen? It may include private information.");
            }

            return FormatText("ToolConfirmationFormat", "Allow assistant to use \"{0}\"?", title);
        }

        /// <summary>
        /// Order matters: the model list normalizes selectedModel before the reasoning list reads
        /// it.
        /// </summary>
        private void UpdateOptionLists()
        {
            UpdateModelItems();
            UpdateReasoningItems();
            UpdateOptionToolTips();
            UpdateSelectedOptionsDisplay();
        }

        /// <summary>
        /// The restored reasoning may not suit the model; UpdateReasoningItems validates it
        /// afterwards.
        /// </summary>
        private void RestoreSelectedOptions()
        {
            selectedModel = GetSavedModel();
            selectedReasoning = Properties.Settings.Default.chat_selected_reasoning ?? "";
        }

        /// <summary>
        /// Returns null when the saved id matches none of availableModels.
        /// </summary>
        private ChatModel GetSavedModel()
        {
            int savedModelId = Properties.Settings.Default.chat_selected_model_id;
            foreach (ChatModel model in availableModels)
            {
                if (model.Id == savedModelId)
                {
                    return model;
                }
            }

            return null;
        }

        /// <summary>
        /// Nothing is saved while no model is selected, so an empty model list leaves the stored
        /// choice intact.
        /// </summary>
        private void SaveSelectedOptions()
        {
            if (selectedModel == null)
            {
                return;
            }

            Properties.Settings.Default.chat_selected_model_id = selectedModel.Id;
            Properties.Settings.Default.chat_selected_reasoning = selectedReasoning ?? "";
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// With no models a disabled placeholder is shown and selectedModel is left unchanged;
        /// otherwise the selection is normalized before the checkable items are built.
        /// </summary>
        private void UpdateModelItems()
        {
            ModelMenuItem.Items.Clear();
            if (availableModels.Count == 0)
            {
                AddNoModelsItem();
                return;
            }

            selectedModel = GetValidSelectedModel();
            foreach (ChatModel model in availableModels)
            {
                AddModelMenuItem(model);
            }
        }

        /// <summary>
        /// Reads selectedModel, so it must run after UpdateModelItems; the menu is disabled when
        /// the model offers no reasoning modes.
        /// </summary>
        private void UpdateReasoningItems()
        {
            ReasoningMenuItem.Items.Clear();
            List<string> reasoningItems = GetReasoningItems();
            ReasoningMenuItem.IsEnabled = reasoningItems.Count > 0;
            selectedReasoning = GetValidReasoningSelection(reasoningItems);
            foreach (string item in reasoningItems)
            {
                AddReasoningMenuItem(item);
            }
        }

        private List<string> GetReasoningItems()
        {
            if (selectedModel == null || selectedModel.ReasoningModes == null)
            {
                return new List<string>();
            }

            return selectedModel.ReasoningModes;
        }

        /// <summary>
        /// Keeps the current mode if offered, else the model default, else the first mode; e.g.
        /// modes ["low","high"], current "medium", default "high" gives "high". An empty list gives
        /// null.
        /// </summary>
        private string GetValidReasoningSelection(List<string> items)
        {
            if (items.Count == 0)
            {
                return null;
            }

            if (items.Contains(selectedReasoning))
            {
                return selectedReasoning;
            }

            if (items.Contains(selectedModel.DefaultReasoning))
            {
                return selectedModel.DefaultReasoning;
            }

            return items[0];
        }

        /// <summary>
        /// The header is the mode string itself; ReasoningMenuItem_Click reads it back from Header.
        /// </summary>
        private void AddReasoningMenuItem(string itemText)
        {
            MenuItem item = new MenuItem
            {
                Header = itemText,
                IsCheckable = true,
                IsChecked = string.Equals(itemText, selectedReasoning, StringComparison.Ordinal)
            };
            item.Click += ReasoningMenuItem_Click;
            ReasoningMenuItem.Items.Add(item);
        }

        /// <summary>
        /// First model flagged IsDefault, else the first model, or null for an empty list.
        /// </summary>
        private ChatModel GetDefaultModel()
        {
            foreach (ChatModel model in availableModels)
            {
                if (model.IsDefault)
                {
                    return model;
                }
            }

            return availableModels.Count == 0 ? null : availableModels[0];
        }

        /// <summary>
        /// Matches by id and returns the instance from the current list, so a refreshed model
        /// object replaces the old one; an unknown id falls back to the default.
        /// </summary>
        private ChatModel GetValidSelectedModel()
        {
            if (selectedModel == null)
            {
                return GetDefaultModel();
            }

            foreach (ChatModel model in availableModels)
            {
                if (model.Id == selectedModel.Id)
                {
                    return model;
                }
            }

            return GetDefaultModel();
        }

        private void AddNoModelsItem()
        {
            MenuItem item = new MenuItem
            {
                Header = GetText("ModelProviderPending", "No models available"),
                IsEnabled = false
            };
            ModelMenuItem.Items.Add(item);
        }

        /// <summary>
        /// The Tag carries the model for ModelMenuItem_Click.
        /// </summary>
        private void AddModelMenuItem(ChatModel model)
        {
            MenuItem item = new MenuItem
            {
                Header = CreateModelMenuHeader(model),
                Tag = model,
                IsCheckable = true,
                IsChecked = selectedModel != null && selectedModel.Id == model.Id
            };
            item.Click += ModelMenuItem_Click;
            ModelMenuItem.Items.Add(item);
        }

        /// <summary>
        /// The name column joins the "ModelNameColumn" shared size group so names line up across
        /// items where an ancestor enables shared size scope; the cost columns are added only when
        /// CostLevel has a value.
        /// </summary>
        private static UIElement CreateModelMenuHeader(ChatModel model)
        {
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "ModelNameColumn" });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            TextBlock name = new TextBlock { Text = model.GetDisplayName(), VerticalAlignment = VerticalAlignment.Center };
            grid.Children.Add(name);

            if (!model.CostLevel.HasValue)
            {
                return grid;
            }

            TextBlock symbol = CreateModelCostSymbol();
            ProgressBar bar = CreateModelCostBar(model.CostLevel.Value);
            Grid.SetColumn(symbol, 1);
            Grid.SetColumn(bar, 2);
            grid.Children.Add(symbol);
            grid.Children.Add(bar);
            return grid;
        }

        private static TextBlock CreateModelCostSymbol()
        {
            return new TextBlock
            {
                Text = "$",
                Margin = new Thickness(12, 0, 4, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = new SolidColorBrush(Color.FromRgb(100, 116, 139))
            };
        }

        /// <summary>
        /// The bar maps the cost level onto a 0 to 100 scale and ignores mouse input.
        /// </summary>
        private static ProgressBar CreateModelCostBar(int costLevel)
        {
            return new ProgressBar
            {
                Minimum = 0,
                Maximum = 100,
                Value = costLevel,
                Width = 44,
                Height = 6,
                VerticalAlignment = VerticalAlignment.Center,
                Background = new SolidColorBrush(Color.FromRgb(226, 232, 240)),
                Foreground = GetModelCostBrush(costLevel),
                IsHitTestVisible = false
            };
        }

        /// <summary>
        /// Blends linearly from green at 0 to amber at 100; e.g. cost 50 gives ratio 0.5 and RGB
        /// (140, 178, 52).
        /// </summary>
        private static SolidColorBrush GetModelCostBrush(int costLevel)
        {
            Color low = Color.FromRgb(34, 197, 94);
            Color high = Color.FromRgb(245, 158, 11);
            double ratio = costLevel / 100.0;
            return new SolidColorBrush(Color.FromRgb(
                GetColorChannel(low.R, high.R, ratio),
                GetColorChannel(low.G, high.G, ratio),
                GetColorChannel(low.B, high.B, ratio)));
        }

        /// <summary>
        /// Math.Round uses banker's rounding, so 139.5 becomes 140 and 52.5 becomes 52 before the
        /// byte cast.
        /// </summary>
        private static byte GetColorChannel(byte start, byte end, double ratio)
        {
            return (byte)Math.Round(start + ((end - start) * ratio));
        }

        /// <summary>
        /// Bounds are constant; the invalidate makes the composer re-measure after text or
        /// attachment changes.
        /// </summary>
        private void UpdateMessageComposerHeight()
        {
            MessageTextBox.MinHeight = MessageTextBoxMinHeight;
            MessageTextBox.MaxHeight = MessageTextBoxMaxHeight;
            ComposerPanel.InvalidateMeasure();
        }

        /// <summary>
        /// Shared switch for the chat controls; the delete button keeps its own rule via
        /// UpdateDeleteChatButtonState.
        /// </summary>
        private void SetChatControlsEnabled(bool isEnabled)
        {
            NewChatButton.IsEnabled = isEnabled;
            HistoryMenuItem.IsEnabled = isEnabled;
            ModelMenuItem.IsEnabled = isEnabled;
            ReasoningMenuItem.IsEnabled = isEnabled;
            SystemMenuItem.IsEnabled = isEnabled;
            MessageTextBox.IsEnabled = isEnabled;
            SendButton.IsEnabled = isEnabled;
            UpdateDeleteChatButtonState();
        }

        /// <summary>
        /// Send needs a valid session and no send in flight.
        /// </summary>
        private void UpdateSendButtonState()
        {
            SendButton.IsEnabled = HasValidSession() && !isSending;
            UpdateDeleteChatButtonState();
        }

        /// <summary>
        /// Delete also needs a saved conversation, so a new unsaved chat cannot be deleted.
        /// </summary>
        private void UpdateDeleteChatButtonState()
        {
            bool isEnabled = HasValidSession() && currentConversationId.HasValue && !isSending;
            SetDeleteChatButtonEnabled(isEnabled);
        }

        /// <summary>
        /// The foreground follows the enabled state: red when usable, system gray otherwise.
        /// </summary>
        private void SetDeleteChatButtonEnabled(bool isEnabled)
        {
            DeleteChatButton.IsEnabled = isEnabled;
            DeleteChatButton.Foreground = isEnabled ? Brushes.Firebrick : SystemColors.GrayTextBrush;
        }

        private bool HasValidSession()
        {
            return currentSession != null && currentSession.IsValid();
        }

        /// <summary>
        /// An unauthenticated error clears local chat state and the account session, then shows
        /// sign-in; any other failure shows its message as status, with empty text for a null
        /// result.
        /// </summary>
        private void ShowOperationFailure<T>(ChatOperationResult<T> result)
        {
            if (result != null && result.ErrorCode == UnauthenticatedErrorCode)
            {
                ClearChatRuntimeState();
                AccountSessionService.Current.ClearSession();
                ShowLoginView(GetText("StatusSignInRequired", "Sign in required"));
                return;
            }

            ShowOperationFailure(result == null ? "" : result.ErrorMessage);
        }

        private void ShowOperationFailure(string message)
        {
            SetStatus(message);
        }

        /// <summary>
        /// Null becomes empty text.
        /// </summary>
        private void SetStatus(string status)
        {
            currentStatusText = status ?? "";
            UpdateStatusDisplay();
        }

        /// <summary>
        /// Without a session the status appears alone with no tooltip; with one it is combined with
        /// the WebSocket summary and the tooltip carries the full socket description.
        /// </summary>
        private void UpdateStatusDisplay()
        {
            if (!HasValidSession())
            {
                SetStatusDisplay(currentStatusText, "");
                return;
            }

            string webSocketTooltip = GetWebSocketStatusText(currentWebSocketStatus);
            SetStatusDisplay(GetCombinedStatusText(currentStatusText, currentWebSocketStatus), webSocketTooltip);
        }

        private void SetStatusDisplay(string status, string tooltip)
        {
            StatusTextBlock.Text = status ?? "";
            StatusTextBlock.ToolTip = tooltip ?? "";
        }

        private static void SetButtonToolTip(FrameworkElement button, string text)
        {
            if (button != null)
            {
                button.ToolTip = text ?? "";
            }
        }

        /// <summary>
        /// Sets tooltip and UI Automation name to the same text so screen readers announce
        /// icon-only controls.
        /// </summary>
        private static void SetAccessibleToolTip(FrameworkElement element, string text)
        {
            if (element == null)
            {
                return;
            }

            SetButtonToolTip(element, text);
            AutomationProperties.SetName(element, text ?? "");
        }

        /// <summary>
        /// E.g. "Ready" while connected gives "Ready | WS: connected"; while not connected the
        /// status is dropped and only the socket summary shows, such as "WS: reconnecting".
        /// </summary>
        private static string GetCombinedStatusText(string status, ChatWebSocketStatus webSocketStatus)
        {
            string statusText = status ?? "";
            if (webSocketStatus == null)
            {
                return statusText;
            }

            string webSocketText = GetWebSocketStatusSummary(webSocketStatus);
            if (!webSocketStatus.IsConnected)
            {
                return webSocketText;
            }

            return string.IsNullOrWhiteSpace(statusText) ? webSocketText : statusText + " | " + webSocketText;
        }

        /// <summary>
        /// Connection failures get a shortened reason; every other state maps to a fixed label.
        /// </summary>
        private static string GetWebSocketStatusSummary(ChatWebSocketStatus status)
        {
            if (status == null)
            {
                return "WS: disconnected";
            }

            if (IsConnectionFailure(status))
            {
                return GetConnectionFailureSummary(status.Detail);
            }

            switch (status.State)
            {
                case ChatWebSocketConnectionState.Connecting:
                    return "WS: connecting";
                case ChatWebSocketConnectionState.Connected:
                    return "WS: connected";
                case ChatWebSocketConnectionState.Reconnecting:
                    return "WS: reconnecting";
                case ChatWebSocketConnectionState.Unauthorized:
                    return "WS: unauthorized";
                default:
                    return "WS: disconnected";
            }
        }

        /// <summary>
        /// Only a Reconnecting status whose detail starts with "Connection failed: " (any case)
        /// counts.
        /// </summary>
        private static bool IsConnectionFailure(ChatWebSocketStatus status)
        {
            return status.State == ChatWebSocketConnectionState.Reconnecting && status.Detail.StartsWith("Connection failed: ", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Strips the prefix, keeps text before the first ';' and after the last '/'; e.g.
        /// "Connection failed: timeout; retrying" gives "WS: timeout", and "a/b/c" would give "WS:
        /// c".
        /// </summary>
        private static string GetConnectionFailureSummary(string statusDetail)
        {
            string failure = statusDetail.Substring("Connection failed: ".Length);
            int separatorIndex = failure.IndexOf(';');
            if (separatorIndex >= 0)
            {
                failure = failure.Substring(0, separatorIndex);
            }

            int urlSeparatorIndex = failure.LastIndexOf('/');
            return "WS: " + (urlSeparatorIndex < 0 ? failure : failure.Substring(urlSeparatorIndex + 1));
        }

        /// <summary>
        /// Tooltips reuse the same format keys as the toolbar labels.
        /// </summary>
        private void UpdateOptionToolTips()
        {
            UpdateHistoryToolTip();
            ModelMenuItem.ToolTip = FormatText("ModelToolTipFormat", "Model: {0}", GetSelectedModelText());
            ReasoningMenuItem.ToolTip = FormatText("ReasoningToolTipFormat", "Reasoning: {0}", GetSelectedReasoningText());
        }

        /// <summary>
        /// Falls back to the no-models text while nothing is selected.
        /// </summary>
        private string GetSelectedModelText()
        {
            if (selectedModel != null)
            {
                return selectedModel.GetDisplayName();
            }

            return GetText("ModelProviderPending", "No models available");
        }

        /// <summary>
        /// Blank reasoning shows as the localized "Default".
        /// </summary>
        private string GetSelectedReasoningText()
        {
            if (!string.IsNullOrWhiteSpace(selectedReasoning))
            {
                return selectedReasoning;
            }

            return GetText("ReasoningDefault", "Default");
        }

        private void UpdateSelectedOptionsDisplay()
        {
            CurrentModelTextBlock.Text = FormatText("ModelToolTipFormat", "Model: {0}", GetSelectedModelText());
            CurrentReasoningTextBlock.Text = FormatText("ReasoningToolTipFormat", "Reasoning: {0}", GetSelectedReasoningText());
        }

        /// <summary>
        /// Sets toolbar tooltips, menu headers and the compact Send label, whose accessible name
        /// carries the full action text.
        /// </summary>
        private void SetCompactToolbarText()
        {
            NewChatButton.ToolTip = GetDefaultConversationTitle();
            DeleteChatButton.ToolTip = GetText("DeleteChatToolTipText", "Delete chat");
            ArrangeMenuItem.ToolTip = GetText("ArrangeWorkspaceMenuText", "Arrange workspace");
            SetSystemMenuText();
            SetWorkspaceMenuText();
            SendButton.Content = GetText("SendCompactText", ">");
            SetAccessibleToolTip(SendButton, GetText("SendToolTipText", "Send message"));
            UpdateMainWindowButton();
        }

        /// <summary>
        /// The gear header is compact, so the tooltip also becomes the accessible name.
        /// </summary>
        private void SetSystemMenuText()
        {
            SystemMenuItem.Header = GetText("SystemCompactText", "⚙");
            SetAccessibleToolTip(SystemMenuItem, GetText("SystemToolTipText", "Account and system"));
            ReconnectMenuItem.Header = GetText("ReconnectMenuText", "Reconnect");
            UsageMenuItem.Header = GetText("UsageMenuText", "Usage and credits...");
            CreditSourceMenuItem.Header = GetText("CreditSourceMenuText", "Credit source...");
            DailySpendingLimitMenuItem.Header = GetText("DailySpendingLimitMenuText", "Personal daily spending limit...");
            SignOutMenuItem.Header = GetText("SignOutCompactText", "Sign out");
        }

        private void SetWorkspaceMenuText()
        {
            ArrangeWorkspaceMenuItem.Header = GetText("ArrangeWorkspaceMenuText", "Arrange workspace");
            SaveWorkspaceLayoutMenuItem.Header = GetText("SaveWorkspaceLayoutMenuText", "Save layout");
            ResetWorkspaceLayoutMenuItem.Header = GetText("ResetWorkspaceLayoutMenuText", "Reset layout");
        }

        /// <summary>
        /// The toggle is checked while the main window is hidden.
        /// </summary>
        private void UpdateMainWindowButton()
        {
            MainWindowToggleButton.IsChecked = !isMainWindowVisible;
            MainWindowToggleButton.ToolTip = isMainWindowVisible
                ? GetText("HideMainWindowToolTipText", "Hide main window")
                : GetText("ShowMainWindowToolTipText", "Show main window");
        }

        /// <summary>
        /// The host reports the save outcome here so it appears in the status bar.
        /// </summary>
        public void ShowWorkspaceLayoutSaved(bool isSaved)
        {
            SetStatus(isSaved
                ? GetText("WorkspaceLayoutSavedStatus", "Layout saved")
                : GetText("WorkspaceLayoutSaveFailedStatus", "Layout save failed"));
        }

        public void ShowWorkspaceLayoutReset(bool isReset)
        {
            SetStatus(isReset
                ? GetText("WorkspaceLayoutResetStatus", "Layout reset")
                : GetText("WorkspaceLayoutResetFailedStatus", "Layout reset failed"));
        }

        /// <summary>
        /// Captures the model and reasoning in effect at send time, so the bubbles keep them even
        /// if the user changes the selection mid-response.
        /// </summary>
        private PendingMessageState CreatePendingMessage(string content, List<ChatImageAttachment> attachments)
        {
            return new PendingMessageState
            {
                UserMessage = new ChatMessage
                {
                    Role = "user",
                    Content = content ?? "",
                    Model = selectedModel,
                    ReasoningMode = selectedReasoning,
                    Attachments = ChatImageAttachment.CopyAll(attachments)
                }
            };
        }

        /// <summary>
        /// Unknown request ids are ignored. Bubbles are ensured first; a repeated accept returns
        /// after that, and the first one swaps in the server's user message when it has content,
        /// then confirms and re-renders the bubble.
        /// </summary>
        private void AcceptPendingMessage(ChatLiveEvent liveEvent)
        {
            if (!TryGetPendingMessage(liveEvent.RequestId, out PendingMessageState pending))
            {
                return;
            }

            ShowPendingMessage(pending);
            if (pending.IsAccepted)
            {
                return;
            }

            ChatMessage userMessage = ChatMessage.FromDictionary(JsonObjectReader.GetObject(liveEvent.Data, "user_message"));
            if (HasMessageContent(userMessage))
            {
                SetPendingUserMessage(pending, userMessage);
            }

            pending.IsAccepted = true;
            pending.UserItem.IsUnconfirmed = false;
            UpdateMessageItemState(pending.UserItem);
        }

        /// <summary>
        /// A message counts as having content if it has non-blank text, any image attachment or any
        /// file.
        /// </summary>
        private static bool HasMessageContent(ChatMessage message)
        {
            if (message == null)
            {
                return false;
            }

            return !string.IsNullOrWhiteSpace(message.Content) || (message.Attachments != null && message.Attachments.Count > 0) || (message.Files != null && message.Files.Count > 0);
        }

        /// <summary>
        /// Local image bytes go into the cache before the swap, so the accepted message can show
        /// its images without downloading them.
        /// </summary>
        private void SetPendingUserMessage(PendingMessageState pending, ChatMessage message)
        {
            SetSentImageContent(pending.UserMessage, message);
            pending.UserMessage = message;
            pending.UserItem.Message = message;
            pending.UserItem.MessageText = FormatChatMessage(message);
        }

        /// <summary>
        /// Pairs sent and accepted attachments by position and does nothing unless both lists exist
        /// with equal counts; e.g. with two on each side, accepted[0] gets sent[0]'s data.
        /// </summary>
        private void SetSentImageContent(ChatMessage sentMessage, ChatMessage acceptedMessage)
        {
            List<ChatImageAttachment> sentAttachments = sentMessage == null ? null : sentMessage.Attachments;
            List<ChatImageAttachment> acceptedAttachments = acceptedMessage == null ? null : acceptedMessage.Attachments;
            if (sentAttachments == null || acceptedAttachments == null || sentAttachments.Count != acceptedAttachments.Count)
            {
                return;
            }

            for (int index = 0; index < acceptedAttachments.Count; index++)
            {
                imageCache.SetContent(acceptedAttachments[index], sentAttachments[index].DataBase64);
            }
        }

        /// <summary>
        /// Every live handler calls this first, so events arriving out of order still find both
        /// bubbles and the indicator in place.
        /// </summary>
        private void ShowPendingMessage(PendingMessageState pending)
        {
            if (pending.IsRendered)
            {
                return;
            }

            pending.IsRendered = true;
            pending.UserItem = AddUnconfirmedUserMessage(pending.UserMessage);
            pending.AssistantMessage = AddAssistantStreamItem(pending.UserMessage.Model, pending.UserMessage.ReasoningMode);
            ShowThinkingIndicator();
        }

        /// <summary>
        /// The first delta replaces the placeholder's empty content and later ones append; e.g.
        /// "Hel" then "lo" yields "Hello". The bubble is shown and switched to plain-text
        /// streaming.
        /// </summary>
        private void AppendPendingAssistantDelta(string requestId, string content)
        {
            if (!TryGetPendingMessage(requestId, out PendingMessageState pending))
            {
                return;
            }

            ShowPendingMessage(pending);
            MessageItemState assistant = GetPendingAssistantMessage(pending);
            assistant.Message.Content = assistant.IsPlaceholder ? content : assistant.Message.Content + content;
            assistant.IsPlaceholder = false;
            assistant.IsStreaming = true;
            ShowAssistantItem(assistant);
            RefreshMessageItem(assistant);
        }

        /// <summary>
        /// Replaces the streamed message with the event's final message, which re-renders as
        /// Markdown now that streaming is off, and removes the pending entry.
        /// </summary>
        private void CompletePendingAssistantMessage(string requestId, ChatMessage message)
        {
            if (!TryGetPendingMessage(requestId, out PendingMessageState pending))
            {
                return;
            }

            ShowPendingMessage(pending);
            MessageItemState assistant = GetPendingAssistantMessage(pending);
            assistant.Message = message;
            assistant.IsPlaceholder = false;
            assistant.IsFailed = false;
            assistant.IsStreaming = false;
            ShowAssistantItem(assistant);
            RefreshMessageItem(assistant);
            pendingMessages.Remove(requestId ?? "");
        }

        /// <summary>
        /// Keeps the streamed text as the final content and ends streaming without marking failure.
        /// </summary>
        private void CompletePendingAssistantMessageAsPartial(string requestId)
        {
            if (!TryGetPendingMessage(requestId, out PendingMessageState pending))
            {
                return;
            }

            ShowPendingMessage(pending);
            MessageItemState assistant = GetPendingAssistantMessage(pending);
            assistant.IsPlaceholder = false;
            assistant.IsFailed = false;
            assistant.IsStreaming = false;
            ShowAssistantItem(assistant);
            RefreshMessageItem(assistant);
            pendingMessages.Remove(requestId ?? "");
        }

        /// <summary>
        /// An unknown request only sets the status; otherwise the assistant bubble shows the error,
        /// and RefreshMessageItem prefixes the failure label because IsFailed is set.
        /// </summary>
        private void CompletePendingMessageAsFailed(string requestId, string errorMessage)
        {
            if (!TryGetPendingMessage(requestId, out PendingMessageState pending))
            {
                SetStatus(errorMessage);
                return;
            }

            ShowPendingMessage(pending);
            MessageItemState assistant = GetPendingAssistantMessage(pending);
            assistant.Message.Content = errorMessage ?? "";
            assistant.IsPlaceholder = false;
            assistant.IsFailed = true;
            assistant.IsStreaming = false;
            ShowAssistantItem(assistant);
            RefreshMessageItem(assistant);
            pendingMessages.Remove(requestId ?? "");
            SetStatus(errorMessage);
        }

        /// <summary>
        /// True only for a known request that the live stream has accepted.
        /// </summary>
        private bool IsPendingMessageAccepted(string requestId)
        {
            return TryGetPendingMessage(requestId, out PendingMessageState pending) && pending.IsAccepted;
        }

        /// <summary>
        /// A null id is looked up as "" because Dictionary.TryGetValue throws on a null key.
        /// </summary>
        private bool TryGetPendingMessage(string requestId, out PendingMessageState pending)
        {
            return pendingMessages.TryGetValue(requestId ?? "", out pending);
        }

        /// <summary>
        /// Recreates the assistant bubble if it is missing.
        /// </summary>
        private MessageItemState GetPendingAssistantMessage(PendingMessageState pending)
        {
            if (pending.AssistantMessage != null)
            {
                return pending.AssistantMessage;
            }

            pending.AssistantMessage = AddAssistantStreamItem(pending.UserMessage.Model, pending.UserMessage.ReasoningMode);
            return pending.AssistantMessage;
        }

        /// <summary>
        /// Besides dropping entries, ends the sending state and hides the notice, so no request is
        /// left half-open.
        /// </summary>
        private void ClearPendingMessages()
        {
            pendingMessages.Clear();
            HideNotice();
            FinishSending();
        }

        /// <summary>
        /// Continue and Dismiss texts are refreshed each time so they follow the current language.
        /// </summary>
        private void ShowTruncatedOutputNotice(string message)
        {
            NoticeTextBlock.Text = message ?? "";
            SetNoticeButtonText();
            NoticePanel.Visibility = Visibility.Visible;
        }

        private void SetNoticeButtonText()
        {
            NoticeContinueButton.Content = GetText("ContinueNoticeButtonText", "Continue");
            NoticeDismissButton.Content = GetText("DismissNoticeButtonText", "Dismiss");
        }

        /// <summary>
        /// Returns early when the notice is already hidden.
        /// </summary>
        private void HideNotice()
        {
            if (NoticePanel.Visibility != Visibility.Visible)
            {
                return;
            }

            NoticePanel.Visibility = Visibility.Collapsed;
            NoticeTextBlock.Text = "";
        }

        /// <summary>
        /// Sends the localized "Continue" text as an ordinary user message in the current
        /// conversation, without attachments.
        /// </summary>
        private async Task ContinueTruncatedResponseAsync()
        {
            HideNotice();
            await SubmitMessageAsync(GetText("ContinueRequestMessage", "Continue"), new List<ChatImageAttachment>());
        }

        private CancellationToken GetToken()
        {
            return formCancellation.Token;
        }

        /// <summary>
        /// Fire-and-forget wrapper for UI tasks: cancellation is ignored and any other exception
        /// becomes a status message, so nothing escapes to the dispatcher.
        /// </summary>
        private async void RunUiTask(Task task)
        {
            try
            {
                await task;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
                SetStatus(GetText("StatusUnexpectedError", "Unexpected chat error."));
            }
        }

        /// <summary>
        /// Drops the action after close or dispatcher shutdown; off the UI thread it is posted
        /// asynchronously, on it the action runs inline.
        /// </summary>
        private void BeginOnUiThread(Action action)
        {
            if (isClosed || action == null || Dispatcher.HasShutdownStarted)
            {
                return;
            }

            if (!Dispatcher.CheckAccess())
            {
                try
                {
                    // A dispatcher that has already shut down can throw here; the action is then
                    // dropped.
                    Dispatcher.BeginInvoke(action);
                }
                catch (InvalidOperationException)
                {
                }
                return;
            }

            action();
        }

        /// <summary>
        /// The flag is reset in finally so one failed load cannot block later refreshes.
        /// </summary>
        private async Task RefreshHistoryAsync()
        {
            if (isHistoryLoading || !HasValidSession())
            {
                return;
            }

            isHistoryLoading = true;
            try
            {
                await LoadConversationsAsync();
            }
            finally
            {
                isHistoryLoading = false;
            }
        }

        /// <summary>
        /// Tool state is cleared first, cancelling queued requests for the old conversation, before
        /// pending messages, attachments and rendered items go.
        /// </summary>
        private void StartNewChat()
        {
            currentConversationId = null;
            ClearConversationToolState();
            ClearPendingMessages();
            ClearPendingAttachments();
            ClearRenderedMessages();
            UpdateHistoryDropDown();
            SetStatus(GetText("StatusReady", "Ready"));
        }

        private void NewChatButton_Click(object sender, RoutedEventArgs e)
        {
            StartNewChat();
        }

        private void UsageMenuItem_Click(object sender, RoutedEventArgs e)
        {
            RunUiTask(ShowUsageAsync());
        }

        private void CreditSourceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            RunUiTask(ShowCreditSourceAsync());
        }

        private void DailySpendingLimitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            RunUiTask(ShowDailySpendingLimitAsync());
        }

        private void SignOutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            RunUiTask(SignOutAsync());
        }

        private void ReconnectMenuItem_Click(object sender, RoutedEventArgs e)
        {
            RunUiTask(ReconnectChatAsync());
        }

        /// <summary>
        /// Advances the dot count and wraps after the maximum; e.g. 5 becomes 1 and 2 becomes 3.
        /// </summary>
        private void ThinkingTimer_Tick(object sender, EventArgs e)
        {
            thinkingDotCount = thinkingDotCount >= ThinkingMaxDotCount ? 1 : thinkingDotCount + 1;
            UpdateThinkingIndicatorText();
        }

        /// <summary>
        /// Choosing a model clears reasoning so UpdateReasoningItems picks that model's default
        /// mode.
        /// </summary>
        private void ModelMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            ChatModel model = menuItem == null ? null : menuItem.Tag as ChatModel;
            if (model == null)
            {
                return;
            }

            selectedModel = model;
            selectedReasoning = null;
            UpdateOptionLists();
            SaveSelectedOptions();
        }

        /// <summary>
        /// The header text is the reasoning mode, as set in AddReasoningMenuItem.
        /// </summary>
        private void ReasoningMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }

            selectedReasoning = menuItem.Header as string;
            UpdateOptionLists();
            SaveSelectedOptions();
        }

        private void MainWindowToggleButton_Click(object sender, RoutedEventArgs e)
        {
            if (MainWindowVisibilityToggleRequested != null)
            {
                MainWindowVisibilityToggleRequested(this, EventArgs.Empty);
            }
        }

        private void ArrangeWorkspaceMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (WorkspaceLayoutRequested != null)
            {
                WorkspaceLayoutRequested(this, EventArgs.Empty);
            }
        }

        private void SaveWorkspaceLayoutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (WorkspaceLayoutSaveRequested != null)
            {
                WorkspaceLayoutSaveRequested(this, EventArgs.Empty);
            }
        }

        private void ResetWorkspaceLayoutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (WorkspaceLayoutResetRequested != null)
            {
                WorkspaceLayoutResetRequested(this, EventArgs.Empty);
            }
        }

        private void SendButton_Click(object sender, RoutedEventArgs e)
        {
            RunUiTask(SubmitCurrentMessageAsync());
        }

        private void NoticeContinueButton_Click(object sender, RoutedEventArgs e)
        {
            RunUiTask(ContinueTruncatedResponseAsync());
        }

        private void NoticeDismissButton_Click(object sender, RoutedEventArgs e)
        {
            HideNotice();
        }

        /// <summary>
        /// Ctrl+V with a clipboard image attaches it instead of pasting text; Enter sends, while
        /// Shift+Enter falls through to insert a newline.
        /// </summary>
        private void MessageTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0 && e.Key == Key.V && TryPasteClipboardImage())
            {
                e.Handled = true;
                return;
            }

            bool isShiftPressed = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
            bool isEnterKey = e.Key == Key.Return;
            if (!isEnterKey || isShiftPressed)
            {
                return;
            }

            e.Handled = true;
            RunUiTask(SubmitCurrentMessageAsync());
        }

        /// <summary>
        /// Marks paste executable only when an image is on the clipboard; otherwise the arguments
        /// are left unchanged.
        /// </summary>
        private void MessageTextBoxPaste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (IsClipboardImageAvailable())
            {
                e.CanExecute = true;
            }
        }

        /// <summary>
        /// Falls back to ordinary text paste when no image was taken from the clipboard.
        /// </summary>
        private void MessageTextBoxPaste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (!TryPasteClipboardImage())
            {
                MessageTextBox.Paste();
            }
        }

        private void MessageTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateMessageComposerHeight();
        }

        private void MessagesScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateMessageItemWidths();
        }

        /// <summary>
        /// Only viewport width changes need a re-layout; plain scrolling does not.
        /// </summary>
        private void MessagesScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.ViewportWidthChange != 0)
            {
                UpdateMessageItemWidths();
            }
        }

        /// <summary>
        /// The Tag holds the item state assigned in CreateMessageState.
        /// </summary>
        private void MessageToggleButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            MessageItemState state = button == null ? null : button.Tag as MessageItemState;
            if (state == null)
            {
                return;
            }

            state.IsExpanded = !state.IsExpanded;
            UpdateMessageItemState(state);
        }

        /// <summary>
        /// Copies Message.Content rather than the rendered text, so the failure label and collapsed
        /// truncation are left out; a locked clipboard throws ExternalException and is reported.
        /// </summary>
        private void MessageCopyButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            MessageItemState state = button == null ? null : button.Tag as MessageItemState;
            string text = state != null && state.Message != null ? state.Message.Content ?? "" : "";
            if (text.Length == 0)
            {
                return;
            }

            try
            {
                Clipboard.SetText(text);
                SetStatus(GetText("StatusMessageCopied", "Message copied."));
            }
            catch (ExternalException)
            {
                SetStatus(GetText("StatusMessageCopyFailed", "Unable to copy message."));
            }
        }

        /// <summary>
        /// Asks for confirmation, deletes on the server, and on success removes the chat locally
        /// and starts a new one.
        /// </summary>
        private async Task DeleteCurrentConversationAsync()
        {
            if (!currentConversationId.HasValue)
            {
                return;
            }

            if (!HasValidSession())
            {
                ShowLoginView(GetText("StatusSignInRequired", "Sign in required"));
                return;
            }

            if (!ConfirmDeleteCurrentChat())
            {
                return;
            }

            // The id is captured before the await so the confirmed chat is the one deleted even if
            // the user switches chats meanwhile.
            int conversationId = currentConversationId.Value;
            // Disabled for the request; on failure CompleteCurrentChatDelete restores it through
            // UpdateDeleteChatButtonState.
            SetDeleteChatButtonEnabled(false);
            SetStatus(GetText("StatusDeletingConversation", "Deleting chat..."));
            ChatOperationResult<object> result = await chatService.DeleteConversationAsync(currentSession, conversationId, GetToken());
            CompleteCurrentChatDelete(conversationId, result);
        }

        private void CompleteCurrentChatDelete(int conversationId, ChatOperationResult<object> result)
        {
            if (!result.IsSuccessful)
            {
                ShowOperationFailure(result);
                UpdateDeleteChatButtonState();
                return;
            }

            RemoveConversation(conversationId);
            StartNewChat();
            SetStatus(GetText("StatusConversationDeleted", "Chat deleted."));
        }

        private bool ConfirmDeleteCurrentChat()
        {
            return MessageBox.Show(
                this,
                GetText("DeleteChatConfirmationText", "Delete this chat? This action cannot be undone."),
                GetText("DeleteChatConfirmationTitle", "Delete chat"),
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Lays out the menu as header, separator, new chat, conversations, separator and batch
        /// delete, moving an item only when its index differs; marks for conversations no longer
        /// loaded are dropped first.
        /// </summary>
        private void UpdateHistoryDropDown()
        {
            markedConversationIds.RemoveWhere(id => !conversationsById.ContainsKey(id));
            EnsureStaticHistoryItems();
            RemoveStaleConversationHistoryItems();

            int itemIndex = 0;
            UpdateHistoryHeaderItem();
            SetHistoryItemPosition(historyHeaderMenuItem, itemIndex++);
            SetHistoryItemPosition(historyHeaderSeparator, itemIndex++);

            UpdateNewChatHistoryItem();
            SetHistoryItemPosition(newChatHistoryMenuItem, itemIndex++);

            itemIndex = UpdateConversationHistoryItems(itemIndex);

            SetHistoryItemPosition(historyFooterSeparator, itemIndex++);
            UpdateBatchDeleteHistoryItem();
            SetHistoryItemPosition(batchDeleteHistoryMenuItem, itemIndex);
            UpdateHistoryToolTip();
            UpdateDeleteChatButtonState();
        }

        private void UpdateHistoryToolTip()
        {
            HistoryMenuItem.ToolTip = FormatText("HistoryToolTipFormat", "History: {0}", GetCurrentConversationTitle());
        }

        /// <summary>
        /// An id missing from the loaded list shows as "Untitled chat".
        /// </summary>
        private string GetCurrentConversationTitle()
        {
            if (!currentConversationId.HasValue)
            {
                return GetDefaultConversationTitle();
            }

            ChatConversation conversation;
            conversationsById.TryGetValue(currentConversationId.Value, out conversation);
            return GetConversationTitle(conversation);
        }

        /// <summary>
        /// Static rows are created once, on first use; the new-chat row starts a fresh chat when
        /// clicked.
        /// </summary>
        private void EnsureStaticHistoryItems()
        {
            if (historyHeaderMenuItem != null)
            {
                return;
            }

            historyHeaderMenuItem = CreateHistoryMenuItem(false);
            historyHeaderSeparator = new Separator();
            newChatHistoryMenuItem = CreateHistoryMenuItem(true);
            newChatHistoryMenuItem.Click += CurrentChatMenuItem_Click;
            historyFooterSeparator = new Separator();
            batchDeleteHistoryMenuItem = CreateHistoryMenuItem(false);
        }

        /// <summary>
        /// StaysOpenOnClick keeps the submenu open on row clicks, so handlers close it explicitly;
        /// TryFindResource returns null if the style is missing, leaving the default look.
        /// </summary>
        private MenuItem CreateHistoryMenuItem(bool isCheckable)
        {
            MenuItem item = new MenuItem
            {
                IsCheckable = isCheckable,
                Style = TryFindResource("HistoryMenuItemStyle") as Style,
                HorizontalContentAlignment = HorizontalAlignment.Stretch,
                StaysOpenOnClick = true
            };
            return item;
        }

        /// <summary>
        /// Rebuilt on every refresh so its texts follow the current language.
        /// </summary>
        private void UpdateHistoryHeaderItem()
        {
            Border closeButton = CreateHistoryAction(CloseIconData, Brushes.SlateGray, GetText("CloseHistoryToolTip", "Close history"), CloseHistoryButton_Click);
            historyHeaderMenuItem.Header = CreateHistoryRowHeader(GetText("HistoryMenuTitle", "Chat history"), closeButton, false);
        }

        private void UpdateNewChatHistoryItem()
        {
            // An empty placeholder fills the action column so this title lines up with rows that
            // have a delete button; the row is checked while no conversation is current.
            newChatHistoryMenuItem.Header = CreateHistoryRowHeader(GetDefaultConversationTitle(), CreateHistoryActionPlaceholder(), false);
            newChatHistoryMenuItem.IsChecked = !currentConversationId.HasValue;
            newChatHistoryMenuItem.IsEnabled = !isBatchDeletionRunning;
        }

        /// <summary>
        /// Returns the next free index for the footer rows.
        /// </summary>
        private int UpdateConversationHistoryItems(int itemIndex)
        {
            foreach (ChatConversation conversation in conversations)
            {
                MenuItem item = GetOrCreateConversationHistoryItem(conversation.Id);
                UpdateConversationHistoryItem(item, conversation);
                SetHistoryItemPosition(item, itemIndex++);
            }
            return itemIndex;
        }

        /// <summary>
        /// Click handlers are attached once, when the row is first created.
        /// </summary>
        private MenuItem GetOrCreateConversationHistoryItem(int conversationId)
        {
            MenuItem item;
            if (conversationHistoryItems.TryGetValue(conversationId, out item))
            {
                return item;
            }

            item = CreateHistoryMenuItem(true);
            item.Click += ConversationMenuItem_Click;
            conversationHistoryItems.Add(conversationId, item);
            return item;
        }

        /// <summary>
        /// Rows are disabled during a batch delete, and the current conversation's row is checked.
        /// </summary>
        private void UpdateConversationHistoryItem(MenuItem item, ChatConversation conversation)
        {
            bool isMarked = markedConversationIds.Contains(conversation.Id);
            Border deleteButton = CreateConversationDeleteAction(conversation.Id, isMarked);
            item.Header = CreateHistoryRowHeader(GetConversationTitle(conversation), deleteButton, isMarked);
            item.Tag = conversation;
            item.IsChecked = currentConversationId == conversation.Id;
            item.IsEnabled = !isBatchDeletionRunning;
        }

        /// <summary>
        /// The Tag carries the id for ConversationDeleteButton_Click; a marked row dims its icon to
        /// 0.55 opacity and its title is struck through.
        /// </summary>
        private Border CreateConversationDeleteAction(int conversationId, bool isMarked)
        {
            string text = isMarked ? GetText("UndoChatDeletionMarkToolTip", "Remove deletion mark") : GetText("MarkChatForDeletionToolTip", "Mark chat for deletion");
            Border deleteButton = CreateHistoryAction(TrashIconData, Brushes.Firebrick, text, ConversationDeleteButton_Click);
            deleteButton.Tag = conversationId;
            deleteButton.IsEnabled = !isBatchDeletionRunning;
            deleteButton.Opacity = isMarked ? 0.55 : 1;
            return deleteButton;
        }

        /// <summary>
        /// The button works only when something is marked and no batch delete is running.
        /// </summary>
        private void UpdateBatchDeleteHistoryItem()
        {
            int markedConversationCount = markedConversationIds.Count;
            Border deleteButton = CreateHistoryAction(TrashIconData, Brushes.Firebrick, GetText("DeleteSelectedChatsToolTip", "Delete selected chats"), DeleteSelectedChatsButton_Click);
            deleteButton.IsEnabled = markedConversationCount > 0 && !isBatchDeletionRunning;
            batchDeleteHistoryMenuItem.Header = CreateHistoryRowHeader(FormatText("DeleteSelectedChatsFormat", "Delete selected ({0})", markedConversationCount), deleteButton, false);
        }

        /// <summary>
        /// The keys are copied first because entries are removed during the loop.
        /// </summary>
        private void RemoveStaleConversationHistoryItems()
        {
            foreach (int historyConversationId in new List<int>(conversationHistoryItems.Keys))
            {
                if (!conversationsById.ContainsKey(historyConversationId))
                {
                    HistoryMenuItem.Items.Remove(conversationHistoryItems[historyConversationId]);
                    conversationHistoryItems.Remove(historyConversationId);
                }
            }
        }

        /// <summary>
        /// Moves an item only when it is out of place; e.g. found at 5 with target 3, it is removed
        /// at 5 and inserted at 3. Items are placed in ascending order from 0, so the insert index
        /// never exceeds the item count.
        /// </summary>
        private void SetHistoryItemPosition(object item, int itemIndex)
        {
            int currentIndex = HistoryMenuItem.Items.IndexOf(item);
            if (currentIndex == itemIndex)
            {
                return;
            }

            if (currentIndex >= 0)
            {
                HistoryMenuItem.Items.RemoveAt(currentIndex);
            }

            HistoryMenuItem.Items.Insert(itemIndex, item);
        }

        /// <summary>
        /// The title takes the star column and wraps; the action sits right-aligned in an auto
        /// column.
        /// </summary>
        private Grid CreateHistoryRowHeader(string title, FrameworkElement action, bool isMarked)
        {
            Grid header = new Grid
            {
                Width = HistoryContentWidth,
                ColumnDefinitions =
                {
                    new ColumnDefinition()
                }
            };
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            TextBlock titleTextBlock = new TextBlock
            {
                Text = title,
                Margin = new Thickness(0, 2, 10, 2),
                VerticalAlignment = VerticalAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                TextDecorations = isMarked ? TextDecorations.Strikethrough : null
            };
            header.Children.Add(titleTextBlock);

            action.HorizontalAlignment = HorizontalAlignment.Right;
            Grid.SetColumn(action, 1);
            header.Children.Add(action);
            return header;
        }

        /// <summary>
        /// The press is marked handled so it does not bubble to the enclosing MenuItem; the action
        /// itself runs on release through clickHandler, whose handlers also set Handled.
        /// </summary>
        private Border CreateHistoryAction(string iconData, Brush color, string toolTip, MouseButtonEventHandler clickHandler)
        {
            Border action = new Border
            {
                Width = HistoryActionButtonSize,
                Height = HistoryActionButtonSize,
                Background = Brushes.Transparent,
                Cursor = Cursors.Hand,
                ToolTip = toolTip,
                Child = CreateHistoryActionIcon(iconData, color)
            };
            AutomationProperties.SetName(action, toolTip);
            action.MouseLeftButtonDown += HistoryAction_MouseLeftButtonDown;
            action.MouseLeftButtonUp += clickHandler;
            return action;
        }

        private static void HistoryAction_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Parses the stroke geometry and scales it uniformly into a 16 by 16 box.
        /// </summary>
        private static Viewbox CreateHistoryActionIcon(string iconData, Brush color)
        {
            return new Viewbox
            {
                Width = 16,
                Height = 16,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Child = new System.Windows.Shapes.Path
                {
                    Data = Geometry.Parse(iconData),
                    Stroke = color,
                    StrokeThickness = 1.4,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round,
                    StrokeLineJoin = PenLineJoin.Round,
                    Stretch = Stretch.Uniform
                }
            };
        }

        private static FrameworkElement CreateHistoryActionPlaceholder()
        {
            return new Border { Width = HistoryActionButtonSize };
        }

        private static string GetDefaultConversationTitle()
        {
            return GetText("DefaultConversationTitle", "New chat");
        }

        /// <summary>
        /// A blank title falls back to "Untitled chat".
        /// </summary>
        private static string GetConversationTitle(ChatConversation conversation)
        {
            if (conversation != null && !string.IsNullOrWhiteSpace(conversation.Title))
            {
                return conversation.Title;
            }

            return GetText("UntitledChatText", "Untitled chat");
        }

        /// <summary>
        /// Flags the run and refreshes the menu so rows are disabled, then deletes through the
        /// batch service, which reports each deleted id to the progress callback. The finally block
        /// clears the flag even if the service throws, and the final result is applied only on
        /// normal completion.
        /// </summary>
        private async Task DeleteMarkedConversationsAsync(List<int> conversationIds)
        {
            if (!HasValidSession())
            {
                ShowLoginView(GetText("StatusSignInRequired", "Sign in required"));
                return;
            }

            if (!ConfirmDeleteSelectedChats(conversationIds.Count))
            {
                return;
            }

            isBatchDeletionRunning = true;
            UpdateHistoryDropDown();
            SetStatus(FormatText("StatusDeletingConversationsFormat", "Deleting {0} chats...", conversationIds.Count));
            // Progress<T> created on the UI thread posts each callback back to it, so
            // CompleteConversationListDelete may touch the menu.
            Progress<int> progress = new Progress<int>(CompleteConversationListDelete);
            ChatConversationBatchDeleteResult result;
            try
            {
                result = await conversationBatchDeleteService.DeleteConversationsAsync(currentSession, conversationIds, progress, GetToken());
            }
            finally
            {
                isBatchDeletionRunning = false;
                UpdateHistoryDropDown();
            }
            CompleteBatchDelete(result);
        }

        private bool ConfirmDeleteSelectedChats(int chatCount)
        {
            return MessageBox.Show(
                this,
                FormatText("DeleteSelectedChatsConfirmationFormat", "Delete the selected chats ({0})? This cannot be undone.", chatCount),
                GetText("DeleteSelectedChatsToolTip", "Delete selected chats"),
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Removes one conversation as soon as the batch service reports it deleted, so the menu
        /// shrinks while the run continues.
        /// </summary>
        private void CompleteConversationListDelete(int conversationId)
        {
            RemoveConversation(conversationId);
            markedConversationIds.Remove(conversationId);
            UpdateHistoryDropDown();
        }

        /// <summary>
        /// Reapplies the final deleted ids, which is harmless for ones already removed; a deleted
        /// current chat is replaced by a new one, and an unauthenticated first failure switches to
        /// sign-in instead of showing counts.
        /// </summary>
        private void CompleteBatchDelete(ChatConversationBatchDeleteResult result)
        {
            ApplyDeletedConversations(result.DeletedConversationIds);
            if (currentConversationId.HasValue && result.DeletedConversationIds.Contains(currentConversationId.Value))
            {
                StartNewChat();
            }

            if (result.FirstFailure != null && result.FirstFailure.ErrorCode == UnauthenticatedErrorCode)
            {
                ShowOperationFailure(result.FirstFailure);
                return;
            }

            SetBatchDeletionStatus(result);
        }

        /// <summary>
        /// E.g. 3 deleted and 1 failed gives "Deleted chats: 3. Failed: 1." followed by the first
        /// failure's message.
        /// </summary>
        private void SetBatchDeletionStatus(ChatConversationBatchDeleteResult result)
        {
            if (result.FailedConversationIds.Count == 0)
            {
                SetStatus(FormatText("StatusConversationsDeletedFormat", "Deleted chats: {0}.", result.DeletedConversationIds.Count));
                return;
            }

            SetStatus(FormatText("StatusConversationsPartiallyDeletedFormat", "Deleted chats: {0}. Failed: {1}. {2}", result.DeletedConversationIds.Count, result.FailedConversationIds.Count, result.FirstFailure.ErrorMessage));
        }

        private void ApplyDeletedConversations(IEnumerable<int> conversationIds)
        {
            foreach (int conversationId in conversationIds)
            {
                RemoveConversation(conversationId);
                markedConversationIds.Remove(conversationId);
            }

            UpdateHistoryDropDown();
        }

        /// <summary>
        /// Removes the conversation from both collections; callers refresh the menu themselves.
        /// </summary>
        private void RemoveConversation(int conversationId)
        {
            conversationsById.Remove(conversationId);
            conversations.RemoveAll(conversation => conversation.Id == conversationId);
        }

        /// <summary>
        /// History is refreshed every time the submenu opens.
        /// </summary>
        private void HistoryMenuItem_SubmenuOpened(object sender, RoutedEventArgs e)
        {
            RunUiTask(RefreshHistoryAsync());
        }

        /// <summary>
        /// Marks are discarded whenever the menu closes, so they never outlive one visit.
        /// </summary>
        private void HistoryMenuItem_SubmenuClosed(object sender, RoutedEventArgs e)
        {
            if (markedConversationIds.Count == 0)
            {
                return;
            }

            markedConversationIds.Clear();
            UpdateHistoryDropDown();
        }

        private void CloseHistoryButton_Click(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            HistoryMenuItem.IsSubmenuOpen = false;
        }

        /// <summary>
        /// Toggles the mark; the refresh is posted rather than run inline, so this row's header is
        /// not replaced while its own mouse event is still being handled.
        /// </summary>
        private void ConversationDeleteButton_Click(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            FrameworkElement element = sender as FrameworkElement;
            if (element == null || !(element.Tag is int))
            {
                return;
            }

            int conversationId = (int)element.Tag;
            if (!markedConversationIds.Add(conversationId))
            {
                markedConversationIds.Remove(conversationId);
            }

            Dispatcher.BeginInvoke(new Action(UpdateHistoryDropDown));
        }

        /// <summary>
        /// Marks are copied before the menu closes because SubmenuClosed clears them; the deletion
        /// is posted to run after the menu has gone.
        /// </summary>
        private void DeleteSelectedChatsButton_Click(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (markedConversationIds.Count == 0 || isBatchDeletionRunning)
            {
                return;
            }

            List<int> conversationIds = new List<int>(markedConversationIds);
            HistoryMenuItem.IsSubmenuOpen = false;
            Dispatcher.BeginInvoke(new Action(() => RunUiTask(DeleteMarkedConversationsAsync(conversationIds))));
        }

        private void CurrentChatMenuItem_Click(object sender, RoutedEventArgs e)
        {
            HistoryMenuItem.IsSubmenuOpen = false;
            StartNewChat();
        }

        /// <summary>
        /// The Tag holds the conversation set in UpdateConversationHistoryItem.
        /// </summary>
        private void ConversationMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            ChatConversation conversation = menuItem == null ? null : menuItem.Tag as ChatConversation;
            if (conversation == null)
            {
                return;
            }

            HistoryMenuItem.IsSubmenuOpen = false;
            RunUiTask(LoadConversationAsync(conversation.Id));
        }

        private void DeleteChatButton_Click(object sender, RoutedEventArgs e)
        {
            RunUiTask(DeleteCurrentConversationAsync());
        }

        /// <summary>
        /// Loads the business account overview, hands it to the dialog, and restores the menu item
        /// in finally like the usage flow.
        /// </summary>
        private async Task ShowCreditSourceAsync()
        {
            if (!HasValidSession())
            {
                ShowLoginView(GetText("StatusSignInRequired", "Sign in required"));
                return;
            }

            CreditSourceMenuItem.IsEnabled = false;
            SetStatus(GetText("StatusLoadingCreditSources", "Loading credit sources..."));
            try
            {
                ChatOperationResult<ChatBusinessAccountOverview> result = await chatService.GetBusinessAccountsAsync(currentSession, GetToken());
                if (!result.IsSuccessful)
                {
                    ShowOperationFailure(result);
                    return;
                }

                await HandleCreditSourceDialogAsync(result.Value);
            }
            finally
            {
                if (!isClosed)
                {
                    CreditSourceMenuItem.IsEnabled = HasValidSession();
                }
            }
        }

        /// <summary>
        /// Cancelling only resets the status; otherwise the dialog either opens the web account
        /// page or switches the credit source.
        /// </summary>
        private async Task HandleCreditSourceDialogAsync(ChatBusinessAccountOverview overview)
        {
            CreditSourceDialog dialog = new CreditSourceDialog(overview);
            if (WpfWindowService.ShowDialog(dialog, this) != true)
            {
                SetStatus(GetText("StatusReady", "Ready"));
                return;
            }

            if (dialog.ShouldOpenWebAccount)
            {
                OpenWebAccountPage();
                return;
            }

            if (dialog.ShouldSwitchCreditSource)
            {
                await SwitchCreditSourceAsync(dialog);
            }
        }

        /// <summary>
        /// Sends the dialog's chosen source type and business account, then applies the returned
        /// usage.
        /// </summary>
        private async Task SwitchCreditSourceAsync(CreditSourceDialog dialog)
        {
            SetStatus(GetText("StatusUpdatingCreditSource", "Updating credit source..."));
            ChatOperationResult<ChatUsageInfo> result = await chatService.SwitchCreditSourceAsync(currentSession, dialog.SelectedCreditSourceType, dialog.SelectedBusinessAccountId, GetToken());
            if (!result.IsSuccessful)
            {
                ShowOperationFailure(result);
                return;
            }

            DesktopAccessService.Current.ApplyUsage(result.Value);
            SetStatus(FormatText("StatusCreditSourceUpdated", "Credit source: {0}", GetCreditSourceText(result.Value)));
        }

        private void OpenWebAccountPage()
        {
            ChatOperationResult<string> result = AccountWebService.OpenAccountPage();
            if (!result.IsSuccessful)
            {
                ShowOperationFailure(result);
                return;
            }

            SetStatus(GetText("StatusAccountPageOpened", "Account page opened in your browser."));
        }

        /// <summary>
        /// Business sources show their name, or a fallback, with a business suffix; everything else
        /// counts as personal credits.
        /// </summary>
        private static string GetCreditSourceText(ChatUsageInfo usage)
        {
            ChatCreditSourceInfo source = usage == null ? null : usage.CreditSource;
            if (source != null && source.IsBusinessAccount)
            {
                string businessAccountName = string.IsNullOrWhiteSpace(source.BusinessAccountName)
                    ? GetText("BusinessCreditSourceFallback", "Business account")
                    : source.BusinessAccountName;
                return FormatText("BusinessCreditSourceFormat", "{0} (business account)", businessAccountName);
            }

            return GetText("PersonalCreditSourceText", "Personal credits");
        }

        private static bool IsBusinessCreditSource(ChatUsageInfo usage)
        {
            return usage != null && usage.CreditSource != null && usage.CreditSource.IsBusinessAccount;
        }

        /// <summary>
        /// Returns true whenever the clipboard held an image, even an unreadable one, so the paste
        /// is consumed rather than falling back to text; a readable image is disposed after it is
        /// attached.
        /// </summary>
        private bool TryPasteClipboardImage()
        {
            System.Drawing.Image image;
            if (!TryGetClipboardImage(out image))
            {
                return false;
            }

            if (image == null)
            {
                return true;
            }

            using (image)
            {
                AddClipboardImageAttachment(image);
            }

            return true;
        }

        /// <summary>
        /// Clipboard access errors count as no image.
        /// </summary>
        private static bool IsClipboardImageAvailable()
        {
            try
            {
                return System.Windows.Forms.Clipboard.ContainsImage();
            }
            catch (ExternalException)
            {
                return false;
            }
        }

        /// <summary>
        /// Three outcomes: no image gives false; an image gives true with it; an image that cannot
        /// be read gives true with null and a status, and a clipboard error gives false with the
        /// same status.
        /// </summary>
        private bool TryGetClipboardImage(out System.Drawing.Image image)
        {
            image = null;
            try
            {
                if (!System.Windows.Forms.Clipboard.ContainsImage())
                {
                    return false;
                }

                image = System.Windows.Forms.Clipboard.GetImage();
                if (image != null)
                {
                    return true;
                }

                SetStatus(GetText("ClipboardImageUnavailableStatus", "The clipboard image is unavailable."));
                return true;
            }
            catch (ExternalException)
            {
                SetStatus(GetText("ClipboardImageUnavailableStatus", "The clipboard image is unavailable."));
                return false;
            }
        }

        /// <summary>
        /// The 4-image limit is checked before any conversion work.
        /// </summary>
        private void AddClipboardImageAttachment(System.Drawing.Image image)
        {
            if (!CanAddAttachment())
            {
                return;
            }

            ChatOperationResult<ChatImageAttachment> result = imageAttachmentService.CreateClipboardAttachment(image);
            if (!result.IsSuccessful)
            {
                SetStatus(result.ErrorMessage);
                return;
            }

            pendingAttachments.Add(result.Value);
            UpdateAttachmentPreview();
            SetStatus(GetText("ClipboardImageAttachedStatus", "Image attachment added."));
        }

        /// <summary>
        /// Also handed to the image viewer as the callback for attaching edited images.
        /// </summary>
        private bool TryAddEditedImageAttachment(System.Drawing.Image image)
        {
            if (!CanAddAttachment())
            {
                return false;
            }

            ChatOperationResult<ChatImageAttachment> result = imageAttachmentService.CreateEditedAttachment(image);
            if (!result.IsSuccessful)
            {
                SetStatus(result.ErrorMessage);
                return false;
            }

            pendingAttachments.Add(result.Value);
            UpdateAttachmentPreview();
            SetStatus(GetText("ClipboardImageAttachedStatus", "Image attachment added."));
            return true;
        }

        /// <summary>
        /// Entry point for other windows to add an edited image plus optional draft text; the text
        /// is inserted only when the image was attached.
        /// </summary>
        internal bool AddDraftAttachment(System.Drawing.Image image, string draftText)
        {
            if (image == null)
            {
                return false;
            }

            if (!TryAddEditedImageAttachment(image))
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(draftText))
            {
                InsertMessageText(draftText);
            }

            return true;
        }

        /// <summary>
        /// E.g. with 4 images queued the fifth is refused with a status message.
        /// </summary>
        private bool CanAddAttachment()
        {
            if (pendingAttachments.Count < 4)
            {
                return true;
            }

            SetStatus(GetText("AttachmentLimitStatus", "A message can include up to 4 images."));
            return false;
        }

        private List<ChatImageAttachment> GetPendingAttachmentSnapshot()
        {
            return ChatImageAttachment.CopyAll(pendingAttachments);
        }

        private void ClearPendingAttachments()
        {
            pendingAttachments.Clear();
            UpdateAttachmentPreview();
        }

        /// <summary>
        /// The preview is rebuilt from scratch on every change and hidden when empty.
        /// </summary>
        private void UpdateAttachmentPreview()
        {
            PendingAttachmentsPanel.Children.Clear();
            foreach (ChatImageAttachment attachment in pendingAttachments)
            {
                PendingAttachmentsPanel.Children.Add(CreateAttachmentPreview(attachment));
            }

            PendingAttachmentsPanel.Visibility = pendingAttachments.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            UpdateMessageComposerHeight();
        }

        /// <summary>
        /// Image and remove button share one grid cell; the button's top-right alignment overlays
        /// it on the corner.
        /// </summary>
        private Grid CreateAttachmentPreview(ChatImageAttachment attachment)
        {
            return new Grid
            {
                Width = AttachmentPreviewContainerSize,
                Height = AttachmentPreviewContainerSize,
                Margin = new Thickness(0, 0, 4, 4),
                Children =
                {
                    CreateAttachmentPreviewImage(attachment),
                    CreateAttachmentRemoveButton(attachment)
                }
            };
        }

        /// <summary>
        /// When decoding fails, a text placeholder of the same size takes the image's place.
        /// </summary>
        private FrameworkElement CreateAttachmentPreviewImage(ChatImageAttachment attachment)
        {
            BitmapSource bitmapSource;
            if (!TryCreateAttachmentBitmap(attachment, out bitmapSource))
            {
                return new TextBlock
                {
                    Text = GetText("ImagePreviewUnavailableText", "Image unavailable"),
                    Width = AttachmentPreviewSize,
                    Height = AttachmentPreviewSize,
                    TextAlignment = TextAlignment.Center,
                    TextWrapping = TextWrapping.Wrap
                };
            }

            return new Border
            {
                Width = AttachmentPreviewSize,
                Height = AttachmentPreviewSize,
                BorderBrush = SystemColors.ControlDarkBrush,
                BorderThickness = new Thickness(1),
                Child = new Image { Source = bitmapSource, Stretch = Stretch.Uniform }
            };
        }

        /// <summary>
        /// The Tag holds the attachment, which AttachmentRemoveButton_Click removes from
        /// pendingAttachments via List.Remove.
        /// </summary>
        private Button CreateAttachmentRemoveButton(ChatImageAttachment attachment)
        {
            Button button = new Button
            {
                Content = "×",
                Tag = attachment,
                Width = AttachmentRemoveButtonSize,
                Height = AttachmentRemoveButtonSize,
                MinWidth = AttachmentRemoveButtonSize,
                MinHeight = AttachmentRemoveButtonSize,
                Padding = new Thickness(0),
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top
            };
            string accessibleName = GetText("RemoveAttachmentAccessibleName", "Remove image");
            AutomationProperties.SetName(button, accessibleName);
            SetButtonToolTip(button, accessibleName);
            button.Click += AttachmentRemoveButton_Click;
            return button;
        }

        private static WrapPanel CreateMessageAttachmentPanel()
        {
            return new WrapPanel
            {
                Margin = new Thickness(0, 2, 0, 2),
                Visibility = Visibility.Collapsed
            };
        }

        /// <summary>
        /// Images are laid out first, then generated files are appended to the same panel.
        /// </summary>
        private void UpdateMessageAttachments(MessageItemState state)
        {
            if (state == null)
            {
                return;
            }

            List<ChatImageAttachment> attachments = state.Message == null ? new List<ChatImageAttachment>() : state.Message.Attachments ?? new List<ChatImageAttachment>();
            SetAttachmentPanelContent(state.AttachmentPanel, attachments);
            AppendMessageFiles(state.AttachmentPanel, state.Message);
        }

        /// <summary>
        /// Visibility here reflects images only; AppendMessageFiles recomputes it from all
        /// children.
        /// </summary>
        private void SetAttachmentPanelContent(WrapPanel panel, List<ChatImageAttachment> attachments)
        {
            if (panel == null)
            {
                return;
            }

            panel.Children.Clear();
            foreach (ChatImageAttachment attachment in attachments)
            {
                panel.Children.Add(CreateMessageAttachmentControl(attachment));
            }

            panel.Visibility = attachments.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
            UpdateAttachmentPanelSizes(panel);
        }

        /// <summary>
        /// The StackPanel's Tag points to its Image so UpdateAttachmentPanelSizes can resize it;
        /// missing content is loaded asynchronously by image id.
        /// </summary>
        private FrameworkElement CreateMessageAttachmentControl(ChatImageAttachment attachment)
        {
            if (attachment == null || !attachment.IsImage())
            {
                return CreateAttachmentUnavailableLabel();
            }

            Image picture = CreateMessageAttachmentPicture(attachment);
            StackPanel itemPanel = new StackPanel
            {
                Margin = new Thickness(0, 2, 4, 2),
                Tag = picture
            };
            itemPanel.Children.Add(CreateMessageAttachmentRow(picture, attachment));
            if (attachment.HasImageId())
            {
                itemPanel.Children.Add(CreateImageIdLabel(attachment));
            }

            BeginLoadAttachmentImage(picture, attachment);
            return itemPanel;
        }

        private static TextBlock CreateAttachmentUnavailableLabel()
        {
            return new TextBlock
            {
                Text = GetText("ImagePreviewUnavailableText", "Image unavailable"),
                Margin = new Thickness(0, 2, 4, 2)
            };
        }

        private StackPanel CreateMessageAttachmentRow(Image picture, ChatImageAttachment attachment)
        {
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(CreateAttachmentPictureBorder(picture));
            row.Children.Add(CreateMessageAttachmentActions(attachment));
            return row;
        }

        private static Border CreateAttachmentPictureBorder(Image picture)
        {
            return new Border
            {
                BorderBrush = SystemColors.ControlDarkBrush,
                BorderThickness = new Thickness(1),
                Child = picture
            };
        }

        private TextBlock CreateImageIdLabel(ChatImageAttachment attachment)
        {
            TextBlock label = new TextBlock();
            label.Text = FormatText("ImageIdFormat", "ID: {0}", attachment.ImageId);
            label.Foreground = SystemColors.GrayTextBrush;
            label.Margin = new Thickness(0, 2, 0, 2);
            return label;
        }

        /// <summary>
        /// The Image's Tag holds the attachment for click handling and placeholder sizing.
        /// </summary>
        private Image CreateMessageAttachmentPicture(ChatImageAttachment attachment)
        {
            Image picture = new Image
            {
                Stretch = Stretch.Uniform,
                Cursor = Cursors.Hand,
                Tag = attachment
            };
            string accessibleName = GetText("OpenImageText", "Open image");
            AutomationProperties.SetName(picture, accessibleName);
            picture.MouseLeftButtonUp += MessageAttachmentPicture_Click;
            SetAttachmentPictureImage(picture, attachment);
            return picture;
        }

        /// <summary>
        /// The id button appears only for attachments that carry an image id.
        /// </summary>
        private StackPanel CreateMessageAttachmentActions(ChatImageAttachment attachment)
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(4, 0, 0, 0) };
            panel.Children.Add(CreateMessageAttachmentCopyButton(attachment));
            panel.Children.Add(CreateMessageAttachmentSaveButton(attachment));
            if (attachment.HasImageId())
            {
                panel.Children.Add(CreateMessageAttachmentImageIdButton(attachment));
            }

            return panel;
        }

        private Button CreateMessageAttachmentImageIdButton(ChatImageAttachment attachment)
        {
            return CreateAttachmentActionButton(attachment, "↓", GetText("CopyImageIdText", "Copy image ID to the message"), MessageAttachmentImageIdButton_Click);
        }

        private Button CreateMessageAttachmentCopyButton(ChatImageAttachment attachment)
        {
            return CreateAttachmentActionButton(attachment, "⧉", GetText("CopyImageText", "Copy image"), MessageAttachmentCopyButton_Click);
        }

        private Button CreateMessageAttachmentSaveButton(ChatImageAttachment attachment)
        {
            return CreateAttachmentActionButton(attachment, "⇩", GetText("SaveImageText", "Save image"), MessageAttachmentSaveButton_Click);
        }

        /// <summary>
        /// Attachment action buttons reuse the message copy-button size and take the attachment as
        /// Tag.
        /// </summary>
        private Button CreateAttachmentActionButton(ChatImageAttachment attachment, string content, string accessibleName, RoutedEventHandler clickHandler)
        {
            Button button = new Button
            {
                Content = content,
                Tag = attachment,
                Width = CopyMessageButtonSize,
                Height = CopyMessageButtonSize,
                MinWidth = CopyMessageButtonSize,
                MinHeight = CopyMessageButtonSize,
                Margin = new Thickness(0, 0, 0, 2),
                Padding = new Thickness(0)
            };
            AutomationProperties.SetName(button, accessibleName);
            SetButtonToolTip(button, accessibleName);
            button.Click += clickHandler;
            return button;
        }

        private void UpdateMessageAttachmentSizes(MessageItemState state)
        {
            if (state != null)
            {
                UpdateAttachmentPanelSizes(state.AttachmentPanel);
            }
        }

        /// <summary>
        /// File cards (Tag is a file) get a new width, and image items (Tag is an Image) are
        /// resized.
        /// </summary>
        private void UpdateAttachmentPanelSizes(WrapPanel panel)
        {
            if (panel == null)
            {
                return;
            }

            foreach (object child in panel.Children)
            {
                FrameworkElement element = child as FrameworkElement;
                UpdateGeneratedFileControlSize(element);
                Image picture = element == null ? null : element.Tag as Image;
                if (picture != null)
                {
                    SetPictureSize(picture);
                }
            }
        }

        private void SetPictureSize(Image picture)
        {
            System.Drawing.Size pictureSize = GetPictureSize(picture);
            picture.Width = pictureSize.Width;
            picture.Height = pictureSize.Height;
        }

        private System.Drawing.Size GetPictureSize(Image picture)
        {
            BitmapSource bitmapSource = picture.Source as BitmapSource;
            if (bitmapSource != null)
            {
                return GetMessageAttachmentSize(new System.Drawing.Size(bitmapSource.PixelWidth, bitmapSource.PixelHeight));
            }

            ChatImageAttachment attachment = picture.Tag as ChatImageAttachment;
            return GetMessageAttachmentSize(GetAttachmentPlaceholderSize(attachment));
        }

        /// <summary>
        /// Fits the image within the allowed width and 240 high without enlarging it; e.g. item
        /// width 500 allows min(320, 460) = 320, so 1280x720 scales by 0.25 to 320x180, while
        /// 100x50 stays 100x50. The Max(1, ...) guards avoid dividing by or returning zero.
        /// </summary>
        private System.Drawing.Size GetMessageAttachmentSize(System.Drawing.Size imageSize)
        {
            float widthRatio = (float)Math.Min(MessageAttachmentMaxWidth, Math.Max(96, (int)GetMessageItemWidth() - MessageAttachmentActionsWidth)) / Math.Max(1, imageSize.Width);
            float heightRatio = (float)MessageAttachmentMaxHeight / Math.Max(1, imageSize.Height);
            float ratio = Math.Min(widthRatio, heightRatio);
            ratio = Math.Min(ratio, 1);
            return new System.Drawing.Size(Math.Max(1, (int)(imageSize.Width * ratio)), Math.Max(1, (int)(imageSize.Height * ratio)));
        }

        /// <summary>
        /// The intermediate image is disposed once converted; only the frozen bitmap is kept.
        /// </summary>
        private bool TryCreateAttachmentBitmap(ChatImageAttachment attachment, out BitmapSource source)
        {
            source = null;
            System.Drawing.Image image;
            if (!TryCreateAttachmentImage(attachment, out image))
            {
                return false;
            }

            using (image)
            {
                source = CreateBitmapSource(image);
            }

            return source != null;
        }

        private bool TryCreateAttachmentImage(ChatImageAttachment attachment, out System.Drawing.Image image)
        {
            ChatOperationResult<System.Drawing.Image> result = imageAttachmentService.CreateImage(attachment);
            image = result.IsSuccessful ? result.Value : null;
            return result.IsSuccessful;
        }

        /// <summary>
        /// Round-trips through PNG; OnLoad reads the stream fully during EndInit so the stream can
        /// be disposed, and Freeze makes the bitmap usable across threads.
        /// </summary>
        private static BitmapSource CreateBitmapSource(System.Drawing.Image image)
        {
            if (image == null)
            {
                return null;
            }

            using (MemoryStream stream = new MemoryStream())
            {
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;
                BitmapImage source = new BitmapImage();
                source.BeginInit();
                source.CacheOption = BitmapCacheOption.OnLoad;
                source.StreamSource = stream;
                source.EndInit();
                source.Freeze();
                return source;
            }
        }

        /// <summary>
        /// Without content, or when decoding fails, only placeholder dimensions are set so layout
        /// reserves space.
        /// </summary>
        private void SetAttachmentPictureImage(Image picture, ChatImageAttachment attachment)
        {
            BitmapSource source;
            if (attachment.HasContent() && TryCreateAttachmentBitmap(attachment, out source))
            {
                picture.Source = source;
                SetPictureSize(picture);
                return;
            }

            System.Drawing.Size size = GetMessageAttachmentSize(GetAttachmentPlaceholderSize(attachment));
            picture.Width = size.Width;
            picture.Height = size.Height;
        }

        /// <summary>
        /// Uses the declared dimensions only when both are present.
        /// </summary>
        private static System.Drawing.Size GetAttachmentPlaceholderSize(ChatImageAttachment attachment)
        {
            if (attachment != null && attachment.Width.HasValue && attachment.Height.HasValue)
            {
                return new System.Drawing.Size(attachment.Width.Value, attachment.Height.Value);
            }

            return new System.Drawing.Size(AttachmentPlaceholderWidth, AttachmentPlaceholderHeight);
        }

        /// <summary>
        /// Loads only when content is missing and an image id exists to fetch it by.
        /// </summary>
        private void BeginLoadAttachmentImage(Image picture, ChatImageAttachment attachment)
        {
            if (attachment.HasContent() || !attachment.HasImageId())
            {
                return;
            }

            RunUiTask(LoadAttachmentImageAsync(picture, attachment));
        }

        /// <summary>
        /// The window may have closed during the load, so isClosed is checked before touching the
        /// Image.
        /// </summary>
        private async Task LoadAttachmentImageAsync(Image picture, ChatImageAttachment attachment)
        {
            bool hasContent = await LoadAttachmentContentAsync(attachment);
            if (!hasContent || isClosed)
            {
                return;
            }

            SetAttachmentPictureImage(picture, attachment);
        }

        /// <summary>
        /// Existing content short-circuits; without an id or a session, or when the cache load
        /// fails, a status explains why and false is returned.
        /// </summary>
        private async Task<bool> LoadAttachmentContentAsync(ChatImageAttachment attachment)
        {
            if (attachment == null)
            {
                return false;
            }

            if (attachment.HasContent())
            {
                return true;
            }

            if (!attachment.HasImageId() || !HasValidSession())
            {
                SetStatus(GetText("ImagePreviewUnavailableText", "Image unavailable"));
                return false;
            }

            ChatOperationResult<ChatImageAttachment> result = await imageCache.LoadContentAsync(currentSession, attachment, GetToken());
            if (!result.IsSuccessful)
            {
                SetStatus(result.ErrorMessage);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Hides the indicator before clearing so its field does not keep pointing at a removed
        /// control.
        /// </summary>
        private void ClearRenderedMessages()
        {
            HideThinkingIndicator();
            ChatMessagesPanel.Children.Clear();
        }

        /// <summary>
        /// Ensures content, decodes it, and opens the viewer non-modally, with edited images routed
        /// back into the composer.
        /// </summary>
        private async Task ShowImageViewerAsync(ChatImageAttachment attachment)
        {
            if (!await LoadAttachmentContentAsync(attachment))
            {
                return;
            }

            System.Drawing.Image image;
            if (!TryCreateAttachmentImage(attachment, out image))
            {
                SetStatus(GetText("ImagePreviewUnavailableText", "Image unavailable"));
                return;
            }

            WpfWindowService.Show(new ImageViewerForm(image, GetImageViewerTitle(attachment))
            {
                AttachEditedImageRequested = TryAddEditedImageAttachment
            }, this);
        }

        /// <summary>
        /// The decoded image is disposed once it has been placed on the clipboard.
        /// </summary>
        private async Task CopyImageToClipboardAsync(ChatImageAttachment attachment)
        {
            if (!await LoadAttachmentContentAsync(attachment))
            {
                return;
            }

            System.Drawing.Image image;
            if (!TryCreateAttachmentImage(attachment, out image))
            {
                SetStatus(GetText("ImagePreviewUnavailableText", "Image unavailable"));
                return;
            }

            using (image)
            {
                SetClipboardImage(image);
            }
        }

        private void SetClipboardImage(System.Drawing.Image image)
        {
            try
            {
                System.Windows.Forms.Clipboard.SetImage(image);
                SetStatus(GetText("StatusImageCopied", "Image copied."));
            }
            catch (ExternalException)
            {
                SetStatus(GetText("StatusImageCopyFailed", "Unable to copy image."));
            }
        }

        /// <summary>
        /// Cancelling the save dialog returns an empty path, which ends the flow quietly.
        /// </summary>
        private async Task SaveImageToFileAsync(ChatImageAttachment attachment)
        {
            if (!await LoadAttachmentContentAsync(attachment))
            {
                return;
            }

            string filename = GetImageSavePath();
            if (filename.Length == 0)
            {
                return;
            }

            ChatOperationResult<string> result = imageAttachmentService.SaveAsPng(attachment, filename);
            SetStatus(result.IsSuccessful ? GetText("StatusImageSaved", "Image saved.") : result.ErrorMessage);
        }

        /// <summary>
        /// Inserts the reference at the caret with a trailing space and also copies it, without the
        /// space, to the clipboard.
        /// </summary>
        private void SetImageIdInMessage(string imageId)
        {
            string text = ImageIdReferencePrefix + imageId;
            InsertMessageText(text + " ");
            SetClipboardText(text);
            SetStatus(GetText("StatusImageIdCopied", "Image ID added to the message."));
        }

        /// <summary>
        /// Replaces the current selection with the text and leaves the caret just after it.
        /// </summary>
        private void InsertMessageText(string text)
        {
            int start = MessageTextBox.SelectionStart;
            MessageTextBox.Text = MessageTextBox.Text.Remove(start, MessageTextBox.SelectionLength).Insert(start, text);
            MessageTextBox.SelectionStart = start + text.Length;
            MessageTextBox.SelectionLength = 0;
            MessageTextBox.Focus();
        }

        /// <summary>
        /// Clipboard failures are ignored here; the caller's status message stands.
        /// </summary>
        private static void SetClipboardText(string text)
        {
            try
            {
                Clipboard.SetText(text);
            }
            catch (ExternalException)
            {
            }
        }

        /// <summary>
        /// Returns an empty string when the user cancels.
        /// </summary>
        private string GetImageSavePath()
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                Filter = GetText("PngImageFilter", "PNG image (*.png)|*.png"),
                DefaultExt = ".png",
                AddExtension = true,
                FileName = GetDefaultImageFileName()
            };

            return dialog.ShowDialog(this) == true ? dialog.FileName : "";
        }

        /// <summary>
        /// Builds the default name from the fixed prefix, a timestamp and a ".png" extension.
        /// </summary>
        private static string GetDefaultImageFileName()
        {
            return DefaultSavedImageName + "_" + DateTime.Now.ToString(SavedImageNameTimeFormat, CultureInfo.InvariantCulture) + ".png";
        }

        /// <summary>
        /// Uses the trimmed attachment name, or the localized "Image" when it is blank.
        /// </summary>
        private static string GetImageViewerTitle(ChatImageAttachment attachment)
        {
            string title = attachment == null ? "" : attachment.Name ?? "";
            if (title.Trim().Length > 0)
            {
                return title.Trim();
            }

            return GetText("ImageViewerTitle", "Image");
        }

        private void MessageAttachmentPicture_Click(object sender, MouseButtonEventArgs e)
        {
            ChatImageAttachment attachment = GetControlAttachment(sender);
            if (attachment != null)
            {
                RunUiTask(ShowImageViewerAsync(attachment));
            }
        }

        private void MessageAttachmentCopyButton_Click(object sender, RoutedEventArgs e)
        {
            ChatImageAttachment attachment = GetControlAttachment(sender);
            if (attachment != null)
            {
                RunUiTask(CopyImageToClipboardAsync(attachment));
            }
        }

        private void MessageAttachmentSaveButton_Click(object sender, RoutedEventArgs e)
        {
            ChatImageAttachment attachment = GetControlAttachment(sender);
            if (attachment != null)
            {
                RunUiTask(SaveImageToFileAsync(attachment));
            }
        }

        private void MessageAttachmentImageIdButton_Click(object sender, RoutedEventArgs e)
        {
            ChatImageAttachment attachment = GetControlAttachment(sender);
            if (attachment != null && attachment.HasImageId())
            {
                SetImageIdInMessage(attachment.ImageId);
            }
        }

        /// <summary>
        /// Reads the attachment from the Tag of whichever control raised the event.
        /// </summary>
        private static ChatImageAttachment GetControlAttachment(object sender)
        {
            FrameworkElement element = sender as FrameworkElement;
            return element == null ? null : element.Tag as ChatImageAttachment;
        }

        private void AttachmentRemoveButton_Click(object sender, RoutedEventArgs e)
        {
            ChatImageAttachment attachment = GetControlAttachment(sender);
            if (attachment == null)
            {
                return;
            }

            pendingAttachments.Remove(attachment);
            UpdateAttachmentPreview();
            SetStatus(GetText("AttachmentRemovedStatus", "Image attachment removed."));
        }

        /// <summary>
        /// Visibility is set from the panel's total children, covering images added before the
        /// files.
        /// </summary>
        private void AppendMessageFiles(WrapPanel panel, ChatMessage message)
        {
            if (panel == null)
            {
                return;
            }

            if (message != null && message.Files != null)
            {
                foreach (ChatFileAttachment file in message.Files)
                {
                    panel.Children.Add(CreateGeneratedFileControl(file));
                }
            }

            panel.Visibility = panel.Children.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Files that cannot be downloaded get a plain label instead of a card; the card's Tag is
        /// the file so width updates can find it.
        /// </summary>
        private FrameworkElement CreateGeneratedFileControl(ChatFileAttachment file)
        {
            if (file == null || !file.IsDownloadable())
            {
                return CreateGeneratedFileUnavailableLabel();
            }

            Grid content = CreateGeneratedFileGrid();
            content.Children.Add(CreateGeneratedFileIcon());
            content.Children.Add(CreateGeneratedFileDetails(file));
            content.Children.Add(CreateGeneratedFileActions(file));

            return new Border
            {
                Width = GetGeneratedFileCardWidth(),
                Tag = file,
                Margin = new Thickness(0, 2, 4, 2),
                Padding = new Thickness(8),
                BorderBrush = SystemColors.ControlDarkBrush,
                BorderThickness = new Thickness(1),
                Background = SystemColors.ControlLightLightBrush,
                Child = content
            };
        }

        /// <summary>
        /// Three columns: a 48-pixel icon, stretchable details and auto-sized buttons.
        /// </summary>
        private static Grid CreateGeneratedFileGrid()
        {
            return new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(48) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
        }

        /// <summary>
        /// Clamps the card between 260 and 340; e.g. item width 500 gives 340 and 200 gives 260.
        /// </summary>
        private double GetGeneratedFileCardWidth()
        {
            return Math.Min(GeneratedFileCardWidth, Math.Max(260, GetMessageItemWidth() - 4));
        }

        private void UpdateGeneratedFileControlSize(FrameworkElement item)
        {
            if (item != null && item.Tag is ChatFileAttachment)
            {
                item.Width = GetGeneratedFileCardWidth();
            }
        }

        private static Border CreateGeneratedFileIcon()
        {
            return new Border
            {
                Width = 40,
                Height = 40,
                Background = new SolidColorBrush(Color.FromRgb(226, 232, 240)),
                CornerRadius = new CornerRadius(3),
                Child = new TextBlock
                {
                    Text = "FILE",
                    FontSize = 9,
                    FontWeight = FontWeights.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
        }

        private static StackPanel CreateGeneratedFileDetails(ChatFileAttachment file)
        {
            StackPanel details = new StackPanel
            {
                Margin = new Thickness(4, 0, 8, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(details, 1);
            details.Children.Add(new TextBlock
            {
                Text = ChatGeneratedFileService.GetSafeFileName(file),
                FontWeight = FontWeights.SemiBold,
                TextTrimming = TextTrimming.CharacterEllipsis
            });
            details.Children.Add(new TextBlock
            {
                Text = GetGeneratedFileDetails(file),
                Foreground = SystemColors.GrayTextBrush,
                FontSize = 11,
                TextTrimming = TextTrimming.CharacterEllipsis
            });
            return details;
        }

        /// <summary>
        /// An Open button is added only when the file service allows opening; Save as is always
        /// present.
        /// </summary>
        private StackPanel CreateGeneratedFileActions(ChatFileAttachment file)
        {
            StackPanel actions = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center
            };
            Grid.SetColumn(actions, 2);
            if (ChatGeneratedFileService.CanOpen(file))
            {
                actions.Children.Add(CreateGeneratedFileButton(file, GetText("OpenGeneratedFileText", "Open"), GeneratedFileOpenButton_Click));
            }

            actions.Children.Add(CreateGeneratedFileButton(file, GetText("SaveGeneratedFileText", "Save as..."), GeneratedFileSaveButton_Click));
            return actions;
        }

        private static Button CreateGeneratedFileButton(ChatFileAttachment file, string text, RoutedEventHandler clickHandler)
        {
            Button button = new Button
            {
                Content = text,
                Tag = file,
                MinWidth = 58,
                Margin = new Thickness(3, 0, 0, 0),
                Padding = new Thickness(6, 2, 6, 2)
            };
            AutomationProperties.SetName(button, text);
            SetButtonToolTip(button, text);
            button.Click += clickHandler;
            return button;
        }

        private static TextBlock CreateGeneratedFileUnavailableLabel()
        {
            return new TextBlock
            {
                Text = GetText("GeneratedFileUnavailableText", "File unavailable"),
                Margin = new Thickness(0, 2, 4, 2)
            };
        }

        /// <summary>
        /// Shows the MIME type, or the extension label when none is set, followed by the readable
        /// size.
        /// </summary>
        private static string GetGeneratedFileDetails(ChatFileAttachment file)
        {
            string type = string.IsNullOrWhiteSpace(file.MimeType) ? GetFileExtensionLabel(file) : file.MimeType;
            return FormatText("GeneratedFileDetailsFormat", "{0} | {1}", type, GetGeneratedFileSize(file.SizeBytes));
        }

        /// <summary>
        /// E.g. "data.csv" gives "CSV"; a name without an extension gives the localized "File".
        /// </summary>
        private static string GetFileExtensionLabel(ChatFileAttachment file)
        {
            string extension = Path.GetExtension(ChatGeneratedFileService.GetSafeFileName(file));
            return extension.Length == 0 ? GetText("GeneratedFileTypeText", "File") : extension.TrimStart('.').ToUpperInvariant();
        }

        /// <summary>
        /// E.g. 512 gives "512 B", 1536 gives "1.5 KB" and 3145728 gives "3 MB"; larger sizes stay
        /// in MB.
        /// </summary>
        private static string GetGeneratedFileSize(long? sizeBytes)
        {
            if (!sizeBytes.HasValue)
            {
                return GetText("UnknownFileSizeText", "Unknown size");
            }

            double bytes = sizeBytes.Value;
            if (bytes < 1024)
            {
                return bytes.ToString("0", CultureInfo.CurrentCulture) + " B";
            }

            bytes /= 1024d;
            if (bytes < 1024)
            {
                return bytes.ToString("0.#", CultureInfo.CurrentCulture) + " KB";
            }

            bytes /= 1024d;
            return bytes.ToString("0.#", CultureInfo.CurrentCulture) + " MB";
        }

        /// <summary>
        /// Asks for a path first; cancelling does nothing, otherwise the file is downloaded there.
        /// </summary>
        private async Task SaveGeneratedFileAsync(ChatFileAttachment file)
        {
            string filename = GetGeneratedFileSavePath(file);
            if (filename.Length == 0)
            {
                return;
            }

            SetStatus(GetText("StatusDownloadingGeneratedFile", "Downloading file..."));
            ChatOperationResult<string> result = await generatedFileService.SaveAsync(currentSession, file, filename, GetToken());
            SetStatus(result.IsSuccessful ? GetText("StatusGeneratedFileSaved", "File saved.") : result.ErrorMessage);
        }

        private async Task OpenGeneratedFileAsync(ChatFileAttachment file)
        {
            SetStatus(GetText("StatusOpeningGeneratedFile", "Opening file..."));
            ChatOperationResult<string> result = await generatedFileService.OpenAsync(currentSession, file, GetToken());
            SetStatus(result.IsSuccessful ? GetText("StatusReady", "Ready") : result.ErrorMessage);
        }

        private string GetGeneratedFileSavePath(ChatFileAttachment file)
        {
            string fileName = ChatGeneratedFileService.GetSafeFileName(file);
            SaveFileDialog dialog = new SaveFileDialog
            {
                Title = GetText("SaveGeneratedFileDialogTitle", "Save generated file"),
                FileName = fileName,
                Filter = GetGeneratedFileFilter(fileName),
                AddExtension = true,
                OverwritePrompt = true
            };
            return dialog.ShowDialog(this) == true ? dialog.FileName : "";
        }

        /// <summary>
        /// E.g. "report.pdf" gives "PDF files (*.pdf)|*.pdf|All files (*.*)|*.*"; no extension
        /// gives only the all-files filter.
        /// </summary>
        private static string GetGeneratedFileFilter(string fileName)
        {
            string extension = Path.GetExtension(fileName);
            if (extension.Length == 0)
            {
                return GetText("AllFilesFilter", "All files (*.*)|*.*");
            }

            return FormatText("GeneratedFileFilterFormat", "{0} files (*{1})|*{1}|All files (*.*)|*.*", extension.TrimStart('.').ToUpperInvariant(), extension);
        }

        private void GeneratedFileOpenButton_Click(object sender, RoutedEventArgs e)
        {
            ChatFileAttachment file = GetGeneratedFile(sender);
            if (file != null)
            {
                RunUiTask(OpenGeneratedFileAsync(file));
            }
        }

        private void GeneratedFileSaveButton_Click(object sender, RoutedEventArgs e)
        {
            ChatFileAttachment file = GetGeneratedFile(sender);
            if (file != null)
            {
                RunUiTask(SaveGeneratedFileAsync(file));
            }
        }

        private static ChatFileAttachment GetGeneratedFile(object sender)
        {
            FrameworkElement element = sender as FrameworkElement;
            return element == null ? null : element.Tag as ChatFileAttachment;
        }

        private MessageItemState AddChatMessage(ChatMessage message)
        {
            return AddMessageItem(message, false, false);
        }

        private MessageItemState AddUnconfirmedUserMessage(ChatMessage message)
        {
            return AddMessageItem(message, false, true);
        }

        /// <summary>
        /// The placeholder stays collapsed until a delta, completion or failure shows it.
        /// </summary>
        private MessageItemState AddAssistantStreamItem(ChatModel model, string reasoningMode)
        {
            ChatMessage message = new ChatMessage
            {
                Role = "assistant",
                Content = "",
                Model = model,
                ReasoningMode = reasoningMode
            };
            MessageItemState state = AddMessageItem(message, true, false);
            state.Container.Visibility = Visibility.Collapsed;
            return state;
        }

        private static void ShowAssistantItem(MessageItemState state)
        {
            if (state != null && state.Container != null)
            {
                state.Container.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Adds the item, keeps the thinking indicator last, sizes it and scrolls down, then
        /// returns the state from the item's Tag.
        /// </summary>
        private MessageItemState AddMessageItem(ChatMessage message, bool isPlaceholder, bool isUnconfirmed)
        {
            Grid item = CreateMessageItem(message, isPlaceholder, isUnconfirmed);
            ChatMessagesPanel.Children.Add(item);
            KeepThinkingIndicatorLast();
            UpdateMessageItemWidth(item);
            ScrollToLatestMessage(item);
            return GetMessageItemState(item);
        }

        /// <summary>
        /// Creates the controls, binds them to a new state, lays them out, then renders the content
        /// once.
        /// </summary>
        private Grid CreateMessageItem(ChatMessage message, bool isPlaceholder, bool isUnconfirmed)
        {
            MessageMetadataControls metadata = CreateMessageMetadataControls();
            RichTextBox textBox = CreateMessageTextBox();
            Button copyButton = CreateMessageCopyButton();
            Button toggleButton = CreateMessageToggleButton();
            Button likeButton = CreateMessageFeedbackButton("liked");
            Button dislikeButton = CreateMessageFeedbackButton("disliked");
            WrapPanel attachmentPanel = CreateMessageAttachmentPanel();
            StackPanel feedbackPanel = CreateMessageFeedbackPanel(likeButton, dislikeButton);
            Grid item = CreateMessageContainer();
            MessageItemState state = CreateMessageState(item, textBox, copyButton, toggleButton, likeButton, dislikeButton, attachmentPanel, feedbackPanel, message, isPlaceholder);
            state.Metadata = metadata;
            state.IsUnconfirmed = isUnconfirmed;
            AddMessageControls(state);
            UpdateMessageItemState(state);
            return item;
        }

        /// <summary>
        /// Columns are content, copy and toggle; rows are content, attachments and feedback.
        /// </summary>
        private static Grid CreateMessageContainer()
        {
            return new Grid
            {
                Margin = new Thickness(0, 4, 0, 4),
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
        }

        /// <summary>
        /// Tags link the grid and buttons back to the state; each feedback button gets its own
        /// payload with its value.
        /// </summary>
        private static MessageItemState CreateMessageState(Grid item, RichTextBox textBox, Button copyButton, Button toggleButton, Button likeButton, Button dislikeButton, WrapPanel attachmentPanel, StackPanel feedbackPanel, ChatMessage message, bool isPlaceholder)
        {
            MessageItemState state = new MessageItemState
            {
                Container = item,
                Message = message,
                MessageText = FormatChatMessage(message),
                MessageTextBox = textBox,
                CopyButton = copyButton,
                ToggleButton = toggleButton,
                LikeButton = likeButton,
                DislikeButton = dislikeButton,
                AttachmentPanel = attachmentPanel,
                FeedbackPanel = feedbackPanel,
                IsPlaceholder = isPlaceholder
            };
            item.Tag = state;
            copyButton.Tag = state;
            toggleButton.Tag = state;
            likeButton.Tag = new MessageFeedbackButtonState(state, "liked");
            dislikeButton.Tag = new MessageFeedbackButtonState(state, "disliked");
            return state;
        }

        /// <summary>
        /// Attachments and feedback span all three columns below the content.
        /// </summary>
        private static void AddMessageControls(MessageItemState state)
        {
            StackPanel contentPanel = CreateMessageContentPanel(state);
            Grid.SetColumn(state.CopyButton, 1);
            Grid.SetColumn(state.ToggleButton, 2);
            Grid.SetRow(state.AttachmentPanel, 1);
            Grid.SetColumnSpan(state.AttachmentPanel, 3);
            Grid.SetRow(state.FeedbackPanel, 2);
            Grid.SetColumnSpan(state.FeedbackPanel, 3);
            state.Container.Children.Add(contentPanel);
            state.Container.Children.Add(state.CopyButton);
            state.Container.Children.Add(state.ToggleButton);
            state.Container.Children.Add(state.AttachmentPanel);
            state.Container.Children.Add(state.FeedbackPanel);
        }

        private static StackPanel CreateMessageContentPanel(MessageItemState state)
        {
            return new StackPanel
            {
                Children =
                {
                    state.Metadata.Container,
                    state.MessageTextBox
                }
            };
        }

        /// <summary>
        /// A read-only RichTextBox with its own scrolling disabled; wheel input is forwarded to the
        /// outer scroll viewer.
        /// </summary>
        private RichTextBox CreateMessageTextBox()
        {
            RichTextBox textBox = new RichTextBox
            {
                IsReadOnly = true,
                IsDocumentEnabled = true,
                IsUndoEnabled = false,
                BorderThickness = new Thickness(0),
                Background = Brushes.Transparent,
                Padding = new Thickness(0),
                Margin = new Thickness(0, 3, 4, 3),
                IsTabStop = false,
                VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled
            };
            textBox.PreviewMouseWheel += MessageTextBox_PreviewMouseWheel;
            return textBox;
        }

        /// <summary>
        /// Both badges start hidden with their container; UpdateMessageMetadata fills and shows
        /// them for assistant messages.
        /// </summary>
        private MessageMetadataControls CreateMessageMetadataControls()
        {
            TextBlock modelText = CreateMessageMetadataText();
            TextBlock reasoningText = CreateMessageMetadataText();
            WrapPanel container = new WrapPanel
            {
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 3, 4, 1),
                Visibility = Visibility.Collapsed,
                Children =
                {
                    CreateMessageMetadataBadge(modelText),
                    CreateMessageMetadataBadge(reasoningText)
                }
            };
            return new MessageMetadataControls(container, modelText, reasoningText);
        }

        private TextBlock CreateMessageMetadataText()
        {
            return new TextBlock
            {
                Style = (Style)FindResource("MessageMetadataTextStyle")
            };
        }

        private Border CreateMessageMetadataBadge(TextBlock text)
        {
            return new Border
            {
                Child = text,
                Style = (Style)FindResource("MessageMetadataBadgeStyle")
            };
        }

        private Button CreateMessageCopyButton()
        {
            Button button = CreateMessageActionButton();
            button.Content = "⧉";
            button.Click += MessageCopyButton_Click;
            SetMessageButtonSize(button, CopyMessageButtonSize);
            return button;
        }

        private Button CreateMessageToggleButton()
        {
            Button button = CreateMessageActionButton();
            button.Click += MessageToggleButton_Click;
            SetMessageButtonSize(button, MessageToggleButtonSize);
            return button;
        }

        private static StackPanel CreateMessageFeedbackPanel(Button likeButton, Button dislikeButton)
        {
            return new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Visibility = Visibility.Collapsed,
                Children =
                {
                    likeButton,
                    dislikeButton
                }
            };
        }

        /// <summary>
        /// Shows a thumbs-up for "liked" and a thumbs-down for any other value.
        /// </summary>
        private Button CreateMessageFeedbackButton(string feedback)
        {
            Button button = CreateMessageActionButton();
            button.Content = feedback == "liked" ? "👍" : "👎";
            button.Click += MessageFeedbackButton_Click;
            SetMessageButtonSize(button, MessageFeedbackButtonSize);
            button.Margin = new Thickness(0, 0, 3, 0);
            return button;
        }

        private static Button CreateMessageActionButton()
        {
            return new Button
            {
                Padding = new Thickness(0),
                Margin = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Top
            };
        }

        /// <summary>
        /// Assistant messages never collapse; the rest collapse when long. Metadata, document,
        /// style, buttons, feedback, attachments and width are then refreshed in that order.
        /// </summary>
        private void UpdateMessageItemState(MessageItemState state)
        {
            bool isCollapsible = !IsAssistantMessage(state.Message) && IsCollapsibleMessage(state.MessageText);
            UpdateMessageMetadata(state);
            SetMessageDocument(state, isCollapsible);
            UpdateMessageTextStyle(state);
            UpdateMessageCopyButton(state.CopyButton);
            UpdateMessageToggleButton(state.ToggleButton, isCollapsible, state.IsExpanded);
            UpdateMessageFeedbackPanel(state);
            UpdateMessageAttachments(state);
            UpdateMessageItemWidth(state.Container);
        }

        /// <summary>
        /// Missing reasoning shows as "-", and the model name follows GetChatModelName's fallbacks.
        /// </summary>
        private static void UpdateMessageMetadata(MessageItemState state)
        {
            bool isAssistant = IsAssistantMessage(state.Message);
            state.Metadata.Container.Visibility = isAssistant ? Visibility.Visible : Visibility.Collapsed;
            if (!isAssistant)
            {
                return;
            }

            string reasoningText = string.IsNullOrWhiteSpace(state.Message.ReasoningMode) ? "-" : state.Message.ReasoningMode;
            state.Metadata.ModelText.Text = FormatText("ModelToolTipFormat", "Model: {0}", GetChatModelName(state.Message.Model));
            state.Metadata.ReasoningText.Text = FormatText("ReasoningToolTipFormat", "Reasoning: {0}", reasoningText);
        }

        private void UpdateMessageCopyButton(Button button)
        {
            string text = GetText("CopyMessageText", "Copy");
            AutomationProperties.SetName(button, text);
            SetButtonToolTip(button, text);
        }

        private void UpdateMessageToggleButton(Button button, bool isCollapsible, bool isExpanded)
        {
            button.Visibility = isCollapsible ? Visibility.Visible : Visibility.Collapsed;
            SetMessageToggleButtonAppearance(button, isExpanded);
        }

        /// <summary>
        /// Hides the panel whenever feedback is not allowed and only restyles the buttons when it
        /// is shown.
        /// </summary>
        private void UpdateMessageFeedbackPanel(MessageItemState state)
        {
            if (state == null || state.FeedbackPanel == null)
            {
                return;
            }

            bool showFeedback = CanShowMessageFeedback(state);
            state.FeedbackPanel.Visibility = showFeedback ? Visibility.Visible : Visibility.Collapsed;
            if (!showFeedback)
            {
                return;
            }

            UpdateMessageFeedbackButton(state.LikeButton, state, "liked");
            UpdateMessageFeedbackButton(state.DislikeButton, state, "disliked");
        }

        /// <summary>
        /// Enabled only with a valid session and no update in flight; the selected choice uses
        /// highlight colors and a thicker border.
        /// </summary>
        private void UpdateMessageFeedbackButton(Button button, MessageItemState state, string feedback)
        {
            bool isSelected = IsMessageFeedbackSelected(state.Message, feedback);
            string text = GetMessageFeedbackText(feedback, isSelected);
            AutomationProperties.SetName(button, text);
            button.IsEnabled = HasValidSession() && !state.IsFeedbackUpdating;
            button.Background = isSelected ? SystemColors.HighlightBrush : SystemColors.ControlBrush;
            button.Foreground = isSelected ? SystemColors.HighlightTextBrush : SystemColors.ControlTextBrush;
            button.BorderBrush = isSelected ? SystemColors.HighlightBrush : SystemColors.ControlDarkBrush;
            button.BorderThickness = new Thickness(isSelected ? 2 : 1);
            SetButtonToolTip(button, text);
        }

        /// <summary>
        /// Feedback applies only to saved assistant messages (Id above 0), never to placeholders or
        /// failures.
        /// </summary>
        private static bool CanShowMessageFeedback(MessageItemState state)
        {
            return state != null && IsAssistantMessage(state.Message) && !state.IsPlaceholder && !state.IsFailed && state.Message.Id > 0;
        }

        private void SetMessageToggleButtonAppearance(Button button, bool isExpanded)
        {
            string text = isExpanded ? GetText("ShowLessMessageText", "Show less") : GetText("ShowAllMessageText", "Show all");
            button.Content = isExpanded ? "⌃" : "⌄";
            AutomationProperties.SetName(button, text);
            SetButtonToolTip(button, text);
        }

        /// <summary>
        /// Collapsed text is shown unless the item is expanded or not collapsible; Markdown is used
        /// only for finished assistant messages.
        /// </summary>
        private static void SetMessageDocument(MessageItemState state, bool isCollapsible)
        {
            string text = state.IsExpanded || !isCollapsible ? state.MessageText : GetCollapsedMessageText(state.MessageText);
            state.MessageTextBox.Document = IsMarkdownMessage(state) ? MarkdownFlowDocumentWriter.GetDocument(text) : MarkdownFlowDocumentWriter.GetPlainDocument(text);
        }

        private static bool IsMarkdownMessage(MessageItemState state)
        {
            return IsAssistantMessage(state.Message) && !state.IsStreaming;
        }

        /// <summary>
        /// User messages are right-aligned on a gray background; unconfirmed ones use gray text.
        /// </summary>
        private static void UpdateMessageTextStyle(MessageItemState state)
        {
            bool isUserMessage = IsUserMessage(state.Message);
            state.MessageTextBox.Document.TextAlignment = isUserMessage ? TextAlignment.Right : TextAlignment.Left;
            state.MessageTextBox.Background = isUserMessage ? Brushes.LightGray : Brushes.Transparent;
            state.MessageTextBox.Foreground = state.IsUnconfirmed ? SystemColors.GrayTextBrush : SystemColors.ControlTextBrush;
        }

        /// <summary>
        /// Re-renders every message and tool card, so localized button texts and tooltips follow a
        /// language change.
        /// </summary>
        private void UpdateMessageButtonTexts()
        {
            foreach (object child in ChatMessagesPanel.Children)
            {
                MessageItemState state = GetMessageItemState(child);
                if (state != null)
                {
                    UpdateMessageItemState(state);
                }
            }

            UpdateToolCallItemTexts();
        }

        private void UpdateMessageItemWidths()
        {
            foreach (UIElement child in ChatMessagesPanel.Children)
            {
                UpdateMessageItemWidth(child);
            }
        }

        /// <summary>
        /// Message items also resize their attachments; any other item is handled as a possible
        /// tool card.
        /// </summary>
        private void UpdateMessageItemWidth(UIElement element)
        {
            FrameworkElement item = element as FrameworkElement;
            if (item == null)
            {
                return;
            }

            item.Width = GetMessageItemWidth();
            MessageItemState state = GetMessageItemState(item);
            if (state == null)
            {
                UpdateToolCallItemWidth(item);
                return;
            }

            UpdateMessageAttachmentSizes(state);
        }

        /// <summary>
        /// Uses the viewport width minus the panel margins, falling back to ActualWidth before
        /// layout; e.g. a viewport of 0 falls back, and the result never drops below 120.
        /// </summary>
        private double GetMessageItemWidth()
        {
            Thickness margin = ChatMessagesPanel.Margin;
            double margins = margin.Left + margin.Right;
            double availableWidth = MessagesScrollViewer.ViewportWidth - margins;

            if (double.IsNaN(availableWidth) || availableWidth <= 0)
            {
                availableWidth = MessagesScrollViewer.ActualWidth - margins;
            }

            return Math.Max(availableWidth, MessageItemMinWidth);
        }

        /// <summary>
        /// A failed item gets the failure label on its own line above the message text.
        /// </summary>
        private void RefreshMessageItem(MessageItemState state)
        {
            string message = FormatChatMessage(state.Message);
            state.MessageText = state.IsFailed ? GetText("StatusRequestFailed", "Request failed.") + Environment.NewLine + message : message;
            UpdateMessageItemState(state);
            ScrollToLatestMessage(state.Container);
        }

        private static string FormatChatMessage(ChatMessage message)
        {
            return message == null ? "" : message.Content ?? "";
        }

        /// <summary>
        /// Falls back from the display name to the API model id, then the provider code, then "-".
        /// </summary>
        private static string GetChatModelName(ChatModel model)
        {
            if (model == null)
            {
                return "-";
            }

            string displayName = model.GetDisplayName();
            if (!string.IsNullOrWhiteSpace(displayName))
            {
                return displayName;
            }

            if (!string.IsNullOrWhiteSpace(model.ApiModelId))
            {
                return model.ApiModelId;
            }

            return string.IsNullOrWhiteSpace(model.ProviderCode) ? "-" : model.ProviderCode;
        }

        private static bool IsAssistantMessage(ChatMessage message)
        {
            return message != null && string.Equals(message.Role, "assistant", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsUserMessage(ChatMessage message)
        {
            return message != null && string.Equals(message.Role, "user", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Null feedback compares as "", so an unset value matches neither "liked" nor "disliked".
        /// </summary>
        private static bool IsMessageFeedbackSelected(ChatMessage message, string feedback)
        {
            return message != null && string.Equals(message.Feedback ?? "", feedback ?? "", StringComparison.Ordinal);
        }

        private static string GetMessageFeedbackText(string feedback, bool isSelected)
        {
            return feedback == "liked"
                ? GetLikeMessageText(isSelected)
                : GetDislikeMessageText(isSelected);
        }

        private static string GetLikeMessageText(bool isSelected)
        {
            return isSelected ? GetText("LikedMessageText", "Liked") : GetText("LikeMessageText", "Like");
        }

        private static string GetDislikeMessageText(bool isSelected)
        {
            return isSelected ? GetText("DislikedMessageText", "Disliked") : GetText("DislikeMessageText", "Dislike");
        }

        private static MessageItemState GetMessageItemState(object control)
        {
            FrameworkElement element = control as FrameworkElement;
            return element == null ? null : element.Tag as MessageItemState;
        }

        /// <summary>
        /// The indicator is created once and reused; the count resets to 1 and the timer restarts.
        /// </summary>
        private void ShowThinkingIndicator()
        {
            if (thinkingIndicator == null)
            {
                thinkingIndicator = CreateThinkingIndicator();
                ChatMessagesPanel.Children.Add(thinkingIndicator);
            }

            thinkingDotCount = 1;
            UpdateThinkingIndicatorText();
            GetThinkingTimer().Start();
            ScrollToLatestMessage(thinkingIndicator);
        }

        /// <summary>
        /// Stops the timer even when no indicator exists.
        /// </summary>
        private void HideThinkingIndicator()
        {
            if (thinkingTimer != null)
            {
                thinkingTimer.Stop();
            }

            if (thinkingIndicator == null)
            {
                return;
            }

            ChatMessagesPanel.Children.Remove(thinkingIndicator);
            thinkingIndicator = null;
        }

        /// <summary>
        /// Created lazily with a 400 ms tick.
        /// </summary>
        private DispatcherTimer GetThinkingTimer()
        {
            if (thinkingTimer != null)
            {
                return thinkingTimer;
            }

            thinkingTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
            thinkingTimer.Tick += ThinkingTimer_Tick;
            return thinkingTimer;
        }

        private static TextBlock CreateThinkingIndicator()
        {
            return new TextBlock
            {
                Foreground = SystemColors.GrayTextBrush,
                Margin = new Thickness(0, 4, 0, 4)
            };
        }

        private void UpdateThinkingIndicatorText()
        {
            if (thinkingIndicator == null)
            {
                return;
            }

            thinkingIndicator.Text = GetText("AssistantThinkingText", "Thinking") + new string('.', thinkingDotCount);
        }

        /// <summary>
        /// Removes and re-adds the indicator so it follows newly added items.
        /// </summary>
        private void KeepThinkingIndicatorLast()
        {
            if (thinkingIndicator == null)
            {
                return;
            }

            ChatMessagesPanel.Children.Remove(thinkingIndicator);
            ChatMessagesPanel.Children.Add(thinkingIndicator);
        }

        /// <summary>
        /// The scroll is posted so it runs after the new item has been laid out.
        /// </summary>
        private void ScrollToLatestMessage(FrameworkElement item)
        {
            if (item == null)
            {
                return;
            }

            Dispatcher.BeginInvoke(new Action(MessagesScrollViewer.ScrollToEnd));
        }

        /// <summary>
        /// E.g. 4 short lines are collapsible, while one line of 200 characters is not.
        /// </summary>
        private static bool IsCollapsibleMessage(string message)
        {
            string text = message ?? "";
            return text.Length > CollapsedMessageMaxLength || GetMessageLineCount(text) > CollapsedMessageMaxLineCount;
        }

        /// <summary>
        /// Counts after normalizing endings; e.g. "a\r\nb\rc" has 3 lines, and a trailing newline
        /// adds an empty one.
        /// </summary>
        private static int GetMessageLineCount(string message)
        {
            return NormalizeLineEndings(message ?? "").Split('\n').Length;
        }

        /// <summary>
        /// Keeps the first 3 lines, cuts them to 240 characters, trims trailing whitespace and
        /// appends "...".
        /// </summary>
        private static string GetCollapsedMessageText(string message)
        {
            string text = GetCollapsedMessageLines(message ?? "");
            if (text.Length > CollapsedMessageMaxLength)
            {
                text = text.Substring(0, CollapsedMessageMaxLength);
            }

            return text.TrimEnd() + "...";
        }

        private static string GetCollapsedMessageLines(string message)
        {
            string[] lines = NormalizeLineEndings(message).Split('\n');
            int lineCount = Math.Min(lines.Length, CollapsedMessageMaxLineCount);
            return string.Join(Environment.NewLine, lines, 0, lineCount);
        }

        /// <summary>
        /// "\r\n" is replaced first so it does not turn into two line breaks.
        /// </summary>
        private static string NormalizeLineEndings(string text)
        {
            return text.Replace("\r\n", "\n").Replace('\r', '\n');
        }

        private static void SetMessageButtonSize(Button button, double size)
        {
            button.Width = size;
            button.Height = size;
            button.MinWidth = size;
            button.MinHeight = size;
        }

        /// <summary>
        /// A positive Delta (wheel away from the user) lowers the offset and scrolls up; marking it
        /// handled stops the RichTextBox from swallowing the wheel.
        /// </summary>
        private void MessageTextBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            MessagesScrollViewer.ScrollToVerticalOffset(MessagesScrollViewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        /// <summary>
        /// Clicking the already selected choice sends null to clear it; after the await, nothing is
        /// applied if the window has closed.
        /// </summary>
        private async Task UpdateMessageFeedbackAsync(MessageItemState state, string feedback)
        {
            if (!CanUpdateMessageFeedback(state))
            {
                return;
            }

            string selectedFeedback = GetSelectedFeedback(state.Message, feedback);
            state.IsFeedbackUpdating = true;
            UpdateMessageFeedbackPanel(state);
            SetStatus(GetText("StatusUpdatingMessageFeedback", "Updating feedback..."));
            ChatOperationResult<ChatMessage> result = await chatService.UpdateMessageFeedbackAsync(currentSession, state.Message.Id, selectedFeedback, GetToken());
            if (!IsMessageItemAlive(state))
            {
                return;
            }

            CompleteMessageFeedbackUpdate(state, result);
        }

        private bool CanUpdateMessageFeedback(MessageItemState state)
        {
            if (!HasValidSession())
            {
                ShowLoginView(GetText("StatusSignInRequired", "Sign in required"));
                return false;
            }

            return CanShowMessageFeedback(state) && !state.IsFeedbackUpdating;
        }

        /// <summary>
        /// E.g. with "liked" set, clicking like sends null and clicking dislike sends "disliked".
        /// </summary>
        private static string GetSelectedFeedback(ChatMessage message, string feedback)
        {
            return IsMessageFeedbackSelected(message, feedback) ? null : feedback;
        }

        /// <summary>
        /// The busy flag clears in both outcomes; on success the server's value is stored, or empty
        /// when none came back.
        /// </summary>
        private void CompleteMessageFeedbackUpdate(MessageItemState state, ChatOperationResult<ChatMessage> result)
        {
            state.IsFeedbackUpdating = false;
            if (!result.IsSuccessful)
            {
                ShowOperationFailure(result);
                UpdateMessageFeedbackPanel(state);
                return;
            }

            state.Message.Feedback = result.Value == null ? "" : result.Value.Feedback;
            UpdateMessageFeedbackPanel(state);
            SetStatus(GetMessageFeedbackStatus(state.Message.Feedback));
        }

        private static string GetMessageFeedbackStatus(string feedback)
        {
            return string.IsNullOrWhiteSpace(feedback)
                ? GetText("StatusMessageFeedbackCleared", "Feedback cleared.")
                : GetText("StatusMessageFeedbackSaved", "Feedback saved.");
        }

        private void MessageFeedbackButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            MessageFeedbackButtonState state = button == null ? null : button.Tag as MessageFeedbackButtonState;
            if (state == null)
            {
                return;
            }

            RunUiTask(UpdateMessageFeedbackAsync(state.MessageItem, state.Feedback));
        }

        private bool IsMessageItemAlive(MessageItemState state)
        {
            return !isClosed && state != null && state.Container != null;
        }

        /// <summary>
        /// Socket events may be raised off the UI thread, so handling is marshalled.
        /// </summary>
        private void WebSocketClient_MessageReceived(object sender, string message)
        {
            BeginOnUiThread(() => HandleLiveMessage(message));
        }

        private void WebSocketClient_StateChanged(object sender, ChatWebSocketStatus status)
        {
            BeginOnUiThread(() => UpdateWebSocketStatus(status));
        }

        private void UpdateWebSocketStatus(ChatWebSocketStatus status)
        {
            // Recovery is judged against the previous status before it is overwritten.
            bool isRecoveredConnection = IsRecoveredConnection(currentWebSocketStatus, status);
            currentWebSocketStatus = status;
            UpdateStatusDisplay();
            // While a send is in flight Send stays disabled regardless of socket state.
            if (!isSending)
            {
                UpdateSendButtonState();
            }

            if (isRecoveredConnection)
            {
                RunUiTask(SynchronizeCurrentConversationAsync());
            }
        }

        /// <summary>
        /// Only Connected after Reconnecting or Unauthorized counts; the first Connecting to
        /// Connected transition does not trigger a resync.
        /// </summary>
        private static bool IsRecoveredConnection(ChatWebSocketStatus previousStatus, ChatWebSocketStatus currentStatus)
        {
            if (currentStatus == null || currentStatus.State != ChatWebSocketConnectionState.Connected)
            {
                return false;
            }

            return previousStatus != null &&
                (previousStatus.State == ChatWebSocketConnectionState.Reconnecting || previousStatus.State == ChatWebSocketConnectionState.Unauthorized);
        }

        /// <summary>
        /// Full description for the tooltip, appending the detail in parentheses when present.
        /// </summary>
        private static string GetWebSocketStatusText(ChatWebSocketStatus status)
        {
            if (status == null)
            {
                return "WebSocket: Disconnected";
            }

            string state = GetWebSocketStateText(status.State);
            return string.IsNullOrWhiteSpace(status.Detail) ? "WebSocket: " + state : "WebSocket: " + state + " (" + status.Detail + ")";
        }

        private static string GetWebSocketStateText(ChatWebSocketConnectionState state)
        {
            switch (state)
            {
                case ChatWebSocketConnectionState.Connecting:
                    return "Connecting";
                case ChatWebSocketConnectionState.Connected:
                    return "Connected";
                case ChatWebSocketConnectionState.Reconnecting:
                    return "Reconnecting";
                case ChatWebSocketConnectionState.Unauthorized:
                    return "Unauthorized";
                default:
                    return "Disconnected";
            }
        }

        /// <summary>
        /// Restarts the socket with the current token and, when a conversation is open,
        /// resynchronizes it from the timeline.
        /// </summary>
        private async Task ReconnectChatAsync()
        {
            if (!HasValidSession())
            {
                ShowLoginView(GetText("StatusSignInRequired", "Sign in required"));
                return;
            }

            SetStatus(GetText("StatusReconnecting", "Reconnecting..."));
            webSocketClient.Start(currentSession.AccessToken);
            if (!currentConversationId.HasValue)
            {
                SetStatus(GetText("StatusReady", "Ready"));
                return;
            }

            await SynchronizeCurrentConversationAsync();
        }

        /// <summary>
        /// Discards the timeline if the conversation changed during the fetch. With nothing pending
        /// the whole conversation is re-rendered; otherwise tool cards are updated, pending
        /// requests are tried in turn, and the first success stops the loop since it re-renders
        /// everything.
        /// </summary>
        private async Task SynchronizeCurrentConversationAsync()
        {
            if (!HasValidSession() || !currentConversationId.HasValue)
            {
                return;
            }

            int conversationId = currentConversationId.Value;
            List<ChatTimelineItem> timeline = await GetConversationTimelineAsync(conversationId);
            if (timeline == null || !IsCurrentConversation(conversationId))
            {
                return;
            }

            if (pendingMessages.Count == 0)
            {
                RenderConversation(timeline);
                SetStatus(GetText("StatusResponseSynchronized", "Response synchronized from history."));
                return;
            }

            ShowSynchronizedToolCalls(timeline);
            foreach (string requestId in new List<string>(pendingMessages.Keys))
            {
                if (TryCompletePendingFromTimeline(requestId, timeline))
                {
                    return;
                }
            }
        }

        private void ShowSynchronizedToolCalls(List<ChatTimelineItem> timeline)
        {
            foreach (ChatTimelineItem item in timeline)
            {
                if (item.ToolCall != null)
                {
                    ShowToolCallUpdate(item.ToolCall);
                }
            }
        }

        private bool IsCurrentConversation(int conversationId)
        {
            return currentConversationId.HasValue && currentConversationId.Value == conversationId;
        }

        /// <summary>
        /// Names are matched exactly and each check is independent; unknown events are ignored.
        /// </summary>
        private void HandleLiveMessage(string message)
        {
            ChatLiveEvent liveEvent;
            if (!TryParseLiveEvent(message, out liveEvent))
            {
                return;
            }

            if (liveEvent.EventName == "chat.message.accepted")
            {
                HandleAccepted(liveEvent);
            }

            if (liveEvent.EventName == "chat.message.delta")
            {
                AppendAssistantDelta(liveEvent);
            }

            if (liveEvent.EventName == "chat.message.completed")
            {
                HandleCompleted(liveEvent);
            }

            if (liveEvent.EventName == "chat.message.error")
            {
                HandleLiveError(liveEvent);
            }

            if (liveEvent.EventName == "chat.tool.requested")
            {
                BeginProcessToolRequest(liveEvent);
            }

            if (liveEvent.EventName == "chat.tool.updated")
            {
                HandleToolUpdated(liveEvent);
            }
        }

        /// <summary>
        /// JavaScriptSerializer throws ArgumentException on malformed JSON, which becomes a status
        /// message; an event without a name is rejected.
        /// </summary>
        private bool TryParseLiveEvent(string message, out ChatLiveEvent liveEvent)
        {
            liveEvent = null;
            try
            {
                object value = serializer.DeserializeObject(message);
                liveEvent = ChatLiveEvent.FromDictionary(JsonObjectReader.ToObject(value));
                return liveEvent.EventName.Length > 0;
            }
            catch (ArgumentException)
            {
                SetStatus(GetText("StatusInvalidLiveEvent", "Invalid chat event"));
                return false;
            }
        }

        /// <summary>
        /// Accepts first, then applies the conversation data, which gives a new chat its server id.
        /// </summary>
        private void HandleAccepted(ChatLiveEvent liveEvent)
        {
            AcceptPendingMessage(liveEvent);
            ChatConversation conversation = ChatConversation.FromDictionary(JsonObjectReader.GetObject(liveEvent.Data, "conversation"));
            UpdateCurrentConversation(conversation);
            SetStatus(GetText("StatusAssistantThinking", "Assistant is thinking..."));
        }

        /// <summary>
        /// Empty deltas are dropped.
        /// </summary>
        private void AppendAssistantDelta(ChatLiveEvent liveEvent)
        {
            string content = JsonObjectReader.GetString(liveEvent.Data, "content");
            if (content.Length == 0)
            {
                return;
            }

            AppendPendingAssistantDelta(liveEvent.RequestId, content);
        }

        /// <summary>
        /// Accepting first means a completion that arrives without an earlier accepted event still
        /// confirms the user bubble.
        /// </summary>
        private void HandleCompleted(ChatLiveEvent liveEvent)
        {
            AcceptPendingMessage(liveEvent);
            Dictionary<string, object> assistantMessageData = JsonObjectReader.GetObject(liveEvent.Data, "assistant_message");
            CompletePendingAssistantMessage(liveEvent.RequestId, ChatMessage.FromDictionary(assistantMessageData));
            FinishSending();
            SetStatus(GetText("StatusReady", "Ready"));
        }

        /// <summary>
        /// Truncation is not a failure; other errors fail the message with its text, or a generic
        /// one when blank.
        /// </summary>
        private void HandleLiveError(ChatLiveEvent liveEvent)
        {
            if (liveEvent.ErrorCode == TruncatedOutputErrorCode)
            {
                HandleTruncatedOutput(liveEvent);
                return;
            }

            string message = liveEvent.ErrorMessage.Length == 0 ? GetText("StatusRequestFailed", "Request failed.") : liveEvent.ErrorMessage;
            CompletePendingMessageAsFailed(liveEvent.RequestId, message);
            FinishSending();
        }

        /// <summary>
        /// Keeps the partial answer and offers Continue through the notice.
        /// </summary>
        private void HandleTruncatedOutput(ChatLiveEvent liveEvent)
        {
            CompletePendingAssistantMessageAsPartial(liveEvent.RequestId);
            FinishSending();
            ShowTruncatedOutputNotice(GetTruncatedOutputText(liveEvent));
        }

        /// <summary>
        /// Prefers the user-facing error text, then the technical message, then a built-in notice.
        /// </summary>
        private static string GetTruncatedOutputText(ChatLiveEvent liveEvent)
        {
            if (liveEvent.ErrorUserMessage.Length > 0)
            {
                return liveEvent.ErrorUserMessage;
            }

            if (liveEvent.ErrorMessage.Length > 0)
            {
                return liveEvent.ErrorMessage;
            }

            return GetText("TruncatedOutputNoticeText", "The response was cut off by the output limit.");
        }

        /// <summary>
        /// Appends the request to the chain so tool requests run strictly one after another;
        /// RunUiTask observes the new tail.
        /// </summary>
        private void BeginProcessToolRequest(ChatLiveEvent liveEvent)
        {
            ChatToolRequest request = ChatToolRequest.FromEvent(liveEvent);
            toolRequestQueue = GetQueuedToolRequestTask(toolRequestQueue, request, toolQueueCancellation.Token);
            RunUiTask(toolRequestQueue);
        }

        /// <summary>
        /// Earlier failures are swallowed so one bad request does not stop the chain; the token is
        /// checked only after the previous request finishes.
        /// </summary>
        private async Task GetQueuedToolRequestTask(Task previousRequest, ChatToolRequest request, CancellationToken cancellationToken)
        {
            try
            {
                await previousRequest;
            }
            catch (Exception)
            {
            }

            if (cancellationToken.IsCancellationRequested)
            {
                await SendCancelledToolResultAsync(request);
                return;
            }

            await ProcessToolRequestAsync(request);
        }

        /// <summary>
        /// The fresh source is installed before the old one is cancelled, so requests queued later
        /// are unaffected; cached results are cleared too.
        /// </summary>
        private void ClearToolRequestQueue()
        {
            CancellationTokenSource queueCancellation = toolQueueCancellation;
            toolQueueCancellation = new CancellationTokenSource();
            executedToolResults.Clear();
            queueCancellation.Cancel();
        }

        /// <summary>
        /// Also clears the tool service's conversation state.
        /// </summary>
        private void ClearConversationToolState()
        {
            ClearToolRequestQueue();
            toolService.ClearConversationState();
        }

        /// <summary>
        /// Updates without a tool call id are ignored; the request id comes from the event
        /// envelope.
        /// </summary>
        private void HandleToolUpdated(ChatLiveEvent liveEvent)
        {
            ChatToolCall toolCall = ChatToolCall.FromDictionary(liveEvent.Data);
            if (toolCall.ToolCallId.Length == 0)
            {
                return;
            }

            toolCall.RequestId = liveEvent.RequestId;
            ShowToolCallUpdate(toolCall);
        }

        /// <summary>
        /// Recovery needs a conversation id to poll; without one the request waits for live events
        /// only.
        /// </summary>
        private void BeginPendingMessageRecovery(string requestId)
        {
            if (!currentConversationId.HasValue)
            {
                return;
            }

            RunUiTask(RecoverPendingMessageAsync(requestId, currentConversationId.Value));
        }

        /// <summary>
        /// The first wait comes before the first poll; polling stops once the request leaves
        /// pendingMessages, the conversation changes or the session is lost, and after 120 attempts
        /// the request is failed.
        /// </summary>
        private async Task RecoverPendingMessageAsync(string requestId, int conversationId)
        {
            for (int attempt = 0; attempt < LiveResponseRecoveryAttemptCount; attempt++)
            {
                await Task.Delay(TimeSpan.FromSeconds(LiveResponseRecoveryDelaySeconds), GetToken());
                if (!ShouldRecoverPendingMessage(requestId, conversationId))
                {
                    return;
                }

                List<ChatTimelineItem> timeline = await GetConversationTimelineAsync(conversationId);
                if (timeline != null && TryCompletePendingFromTimeline(requestId, timeline))
                {
                    return;
                }
            }

            CompleteRecoveryAsFailed(requestId, conversationId);
        }

        /// <summary>
        /// Returns null on failure and an empty list for an empty timeline, so callers can tell
        /// them apart.
        /// </summary>
        private async Task<List<ChatTimelineItem>> GetConversationTimelineAsync(int conversationId)
        {
            ChatOperationResult<List<ChatTimelineItem>> result = await chatService.GetTimelineAsync(currentSession, conversationId, GetToken());
            return result.IsSuccessful ? result.Value ?? new List<ChatTimelineItem>() : null;
        }

        /// <summary>
        /// On a match the pending entry is removed and the whole conversation is re-rendered from
        /// the server.
        /// </summary>
        private bool TryCompletePendingFromTimeline(string requestId, List<ChatTimelineItem> timeline)
        {
            if (!HasAssistantResponseForPendingMessage(ChatTimelineItem.GetMessages(timeline), requestId))
            {
                return false;
            }

            pendingMessages.Remove(requestId);
            RenderConversation(timeline);
            FinishSending();
            SetStatus(GetText("StatusResponseSynchronized", "Response synchronized from history."));
            return true;
        }

        /// <summary>
        /// Rechecks the recovery conditions so a request already finished by live events is not
        /// failed.
        /// </summary>
        private void CompleteRecoveryAsFailed(string requestId, int conversationId)
        {
            if (!ShouldRecoverPendingMessage(requestId, conversationId))
            {
                return;
            }

            CompletePendingMessageAsFailed(requestId, GetText("StatusLiveResponseMissing", "No response received. Use Reconnect to synchronize the chat."));
            FinishSending();
        }

        private bool ShouldRecoverPendingMessage(string requestId, int conversationId)
        {
            return HasValidSession() && currentConversationId.HasValue && currentConversationId.Value == conversationId && pendingMessages.ContainsKey(requestId);
        }

        /// <summary>
        /// Finds the latest user message with the same text and reports whether an assistant
        /// message follows it; e.g. after sending "hi" twice, only replies after the second "hi"
        /// count.
        /// </summary>
        private bool HasAssistantResponseForPendingMessage(List<ChatMessage> messages, string requestId)
        {
            PendingMessageState pending;
            if (!TryGetPendingMessage(requestId, out pending))
            {
                return false;
            }

            for (int index = messages.Count - 1; index >= 0; index--)
            {
                if (IsMatchingPendingUserMessage(messages[index], pending.UserMessage))
                {
                    return HasAssistantMessageAfter(messages, index);
                }
            }

            return false;
        }

        /// <summary>
        /// Matches by role and exact text only.
        /// </summary>
        private static bool IsMatchingPendingUserMessage(ChatMessage message, ChatMessage pendingMessage)
        {
            return IsUserMessage(message) && pendingMessage != null && string.Equals(message.Content ?? "", pendingMessage.Content ?? "", StringComparison.Ordinal);
        }

        private static bool HasAssistantMessageAfter(List<ChatMessage> messages, int userMessageIndex)
        {
            for (int index = userMessageIndex + 1; index < messages.Count; index++)
            {
                if (IsAssistantMessage(messages[index]))
                {
                    return true;
                }
            }

            return false;
        }

        private ToolCallItemState AddToolCallItem(ChatToolCall toolCall)
        {
            Grid item = CreateToolCallItem(toolCall);
            ChatMessagesPanel.Children.Add(item);
            KeepThinkingIndicatorLast();
            UpdateMessageItemWidth(item);
            ScrollToLatestMessage(item);
            return GetToolCallItemState(item);
        }

        private ToolCallItemState ShowRequestedToolCall(ChatToolRequest request)
        {
            return ShowToolCallUpdate(ChatToolCall.FromRequest(request));
        }

        /// <summary>
        /// An existing card is updated in place; a new one is added and moved above its request's
        /// assistant bubble.
        /// </summary>
        private ToolCallItemState ShowToolCallUpdate(ChatToolCall toolCall)
        {
            ToolCallItemState state = FindToolCallItem(toolCall);
            if (state == null)
            {
                state = AddToolCallItem(toolCall);
                MoveToolCallBeforeAssistantItem(toolCall.RequestId, state);
                return state;
            }

            state.ToolCall = toolCall;
            UpdateToolCallItemState(state);
            ScrollToLatestMessage(state.Container);
            return state;
        }

        private ToolCallItemState FindToolCallItem(ChatToolCall toolCall)
        {
            foreach (object child in ChatMessagesPanel.Children)
            {
                ToolCallItemState state = GetToolCallItemState(child);
                if (state != null && IsSameToolCall(state.ToolCall, toolCall))
                {
                    return state;
                }
            }

            return null;
        }

        /// <summary>
        /// Same tool call id with either request id blank counts as the same call; e.g. ids "t1"/""
        /// match, but "t1" with request ids "a" and "b" does not.
        /// </summary>
        private static bool IsSameToolCall(ChatToolCall existing, ChatToolCall updated)
        {
            if (existing == null || updated == null)
            {
                return false;
            }

            if (!string.Equals(existing.ToolCallId, updated.ToolCallId, StringComparison.Ordinal))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(existing.RequestId) || string.IsNullOrWhiteSpace(updated.RequestId))
            {
                return true;
            }

            return string.Equals(existing.RequestId, updated.RequestId, StringComparison.Ordinal);
        }

        /// <summary>
        /// The card was just appended after the assistant bubble, so removing it does not shift
        /// assistantIndex, and inserting there puts the card directly above the bubble.
        /// </summary>
        private void MoveToolCallBeforeAssistantItem(string requestId, ToolCallItemState state)
        {
            PendingMessageState pending;
            if (!TryGetPendingMessage(requestId, out pending))
            {
                return;
            }

            if (pending.AssistantMessage == null || pending.AssistantMessage.Container == null)
            {
                return;
            }

            int assistantIndex = ChatMessagesPanel.Children.IndexOf(pending.AssistantMessage.Container);
            if (assistantIndex < 0)
            {
                return;
            }

            ChatMessagesPanel.Children.Remove(state.Container);
            ChatMessagesPanel.Children.Insert(assistantIndex, state.Container);
            KeepThinkingIndicatorLast();
        }

        /// <summary>
        /// Binds the card's controls to a new state, lays them out and renders the tool call once.
        /// </summary>
        private Grid CreateToolCallItem(ChatToolCall toolCall)
        {
            TextBlock header = CreateToolCallHeader();
            Button toggleButton = CreateToolCallToggleButton();
            TextBox detailsTextBox = CreateToolCallDetailsTextBox();
            WrapPanel attachmentPanel = CreateMessageAttachmentPanel();
            Grid item = CreateToolCallContainer();
            ToolCallItemState state = new ToolCallItemState
            {
                Container = item,
                ToolCall = toolCall,
                HeaderTextBlock = header,
                ToggleButton = toggleButton,
                DetailsTextBox = detailsTextBox,
                AttachmentPanel = attachmentPanel
            };
            item.Tag = state;
            toggleButton.Tag = state;
            AddToolCallControls(state);
            UpdateToolCallItemState(state);
            return item;
        }

        private static Grid CreateToolCallContainer()
        {
            return new Grid
            {
                Margin = new Thickness(0, 4, 0, 4),
                Background = new SolidColorBrush(Color.FromRgb(241, 245, 249)),
                ColumnDefinitions =
                {
                    new ColumnDefinition(),
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
        }

        private static TextBlock CreateToolCallHeader()
        {
            return new TextBlock
            {
                Foreground = SystemColors.GrayTextBrush,
                Margin = new Thickness(0, 5, 4, 3),
                TextWrapping = TextWrapping.Wrap
            };
        }

        private Button CreateToolCallToggleButton()
        {
            Button button = new Button
            {
                Width = ToolCallToggleButtonSize,
                Height = ToolCallToggleButtonSize,
                MinWidth = ToolCallToggleButtonSize,
                MinHeight = ToolCallToggleButtonSize,
                Padding = new Thickness(0),
                VerticalAlignment = VerticalAlignment.Top
            };
            button.Click += ToolCallToggleButton_Click;
            return button;
        }

        private static TextBox CreateToolCallDetailsTextBox()
        {
            return new TextBox
            {
                Height = ToolCallDetailsHeight,
                IsReadOnly = true,
                TextWrapping = TextWrapping.Wrap,
                AcceptsReturn = true,
                FontFamily = new FontFamily("Consolas, Courier New"),
                FontSize = ToolCallDetailsFontSize,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Foreground = SystemColors.GrayTextBrush,
                Background = Brushes.White,
                Margin = new Thickness(0, 2, 0, 2),
                Visibility = Visibility.Collapsed
            };
        }

        /// <summary>
        /// Header and toggle share the top row; images and error details span both columns below.
        /// </summary>
        private static void AddToolCallControls(ToolCallItemState state)
        {
            Grid.SetColumn(state.ToggleButton, 1);
            Grid.SetRow(state.AttachmentPanel, 1);
            Grid.SetColumnSpan(state.AttachmentPanel, 2);
            Grid.SetRow(state.DetailsTextBox, 2);
            Grid.SetColumnSpan(state.DetailsTextBox, 2);
            state.Container.Children.Add(state.HeaderTextBlock);
            state.Container.Children.Add(state.ToggleButton);
            state.Container.Children.Add(state.AttachmentPanel);
            state.Container.Children.Add(state.DetailsTextBox);
        }

        /// <summary>
        /// Refreshes header, error text and result images, then reapplies expansion and width.
        /// </summary>
        private void UpdateToolCallItemState(ToolCallItemState state)
        {
            if (state == null)
            {
                return;
            }

            state.HeaderTextBlock.Text = GetToolCallHeaderText(state.ToolCall);
            state.DetailsTextBox.Text = GetToolCallErrorText(state.ToolCall);
            UpdateToolCallImages(state);
            ApplyToolCallExpansion(state);
            UpdateToolCallItemWidth(state.Container);
        }

        private void UpdateToolCallImages(ToolCallItemState state)
        {
            List<ChatImageAttachment> images = state.ToolCall == null ? new List<ChatImageAttachment>() : state.ToolCall.GetResultImages();
            SetAttachmentPanelContent(state.AttachmentPanel, images);
        }

        /// <summary>
        /// The toggle appears only when there is error text or images, and both stay hidden until
        /// expanded.
        /// </summary>
        private void ApplyToolCallExpansion(ToolCallItemState state)
        {
            bool hasErrorMessage = state.DetailsTextBox.Text.Length > 0;
            bool hasImages = state.AttachmentPanel.Children.Count > 0;
            bool showDetails = state.IsExpanded && hasErrorMessage;
            state.DetailsTextBox.Visibility = showDetails ? Visibility.Visible : Visibility.Collapsed;
            state.AttachmentPanel.Visibility = state.IsExpanded && hasImages ? Visibility.Visible : Visibility.Collapsed;
            state.ToggleButton.Visibility = hasErrorMessage || hasImages ? Visibility.Visible : Visibility.Collapsed;
            SetToolCallToggleButtonAppearance(state.ToggleButton, state.IsExpanded);
        }

        private void SetToolCallToggleButtonAppearance(Button button, bool isExpanded)
        {
            string text = isExpanded ? GetText("ShowLessMessageText", "Show less") : GetText("ShowAllMessageText", "Show all");
            button.Content = isExpanded ? "⌃" : "⌄";
            AutomationProperties.SetName(button, text);
            SetButtonToolTip(button, text);
        }

        /// <summary>
        /// Stores the result on the card's tool call and redraws it.
        /// </summary>
        private void SetToolCallResult(ToolCallItemState state, ChatToolResultData result)
        {
            if (state == null)
            {
                return;
            }

            state.ToolCall.SetResult(result);
            UpdateToolCallItemState(state);
            ScrollToLatestMessage(state.Container);
        }

        /// <summary>
        /// Marks the card failed locally with a delivery-error message, without waiting for a
        /// server update.
        /// </summary>
        private void SetToolCallSendFailure(ToolCallItemState state, string errorMessage)
        {
            if (state == null)
            {
                return;
            }

            state.ToolCall.Status = "failed";
            state.ToolCall.Error = new Dictionary<string, object>
            {
                { "message", FormatText("ToolCallSendFailedFormat", "The tool result was not delivered: {0}", errorMessage ?? "") }
            };
            UpdateToolCallItemState(state);
        }

        /// <summary>
        /// Details are 10 pixels narrower than the item, with a floor of 120.
        /// </summary>
        private void UpdateToolCallItemWidth(FrameworkElement control)
        {
            ToolCallItemState state = GetToolCallItemState(control);
            if (state == null)
            {
                return;
            }

            state.DetailsTextBox.Width = Math.Max(120, GetMessageItemWidth() - 10);
            UpdateAttachmentPanelSizes(state.AttachmentPanel);
        }

        private void UpdateToolCallItemTexts()
        {
            foreach (object child in ChatMessagesPanel.Children)
            {
                ToolCallItemState state = GetToolCallItemState(child);
                if (state != null)
                {
                    UpdateToolCallItemState(state);
                }
            }
        }

        private static ToolCallItemState GetToolCallItemState(object control)
        {
            FrameworkElement element = control as FrameworkElement;
            return element == null ? null : element.Tag as ToolCallItemState;
        }

        private static string GetToolCallHeaderText(ChatToolCall toolCall)
        {
            if (toolCall == null)
            {
                return "";
            }

            return FormatText("ToolCallHeaderFormat", "Tool: {0} — {1}", toolCall.GetDisplayTitle(), GetToolCallStatusText(toolCall.Status));
        }

        /// <summary>
        /// Any status other than completed, failed or rejected shows as running.
        /// </summary>
        private static string GetToolCallStatusText(string status)
        {
            if (status == "completed")
            {
                return GetText("ToolCallStatusCompletedText", "completed");
            }

            if (status == "failed")
            {
                return GetText("ToolCallStatusFailedText", "failed");
            }

            if (status == "rejected")
            {
                return GetText("ToolCallStatusRejectedText", "rejected");
            }

            return GetText("ToolCallStatusRequestedText", "running...");
        }

        /// <summary>
        /// Empty when there is no error message, so ApplyToolCallExpansion treats the card as
        /// having no details.
        /// </summary>
        private static string GetToolCallErrorText(ChatToolCall toolCall)
        {
            if (toolCall == null)
            {
                return "";
            }

            string errorMessage = toolCall.GetErrorMessage();
            if (string.IsNullOrWhiteSpace(errorMessage))
            {
                return "";
            }

            return GetText("ToolCallErrorLabel", "Error:") + Environment.NewLine + errorMessage;
        }

        private void ToolCallToggleButton_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            ToolCallItemState state = button == null ? null : button.Tag as ToolCallItemState;
            if (state == null)
            {
                return;
            }

            state.IsExpanded = !state.IsExpanded;
            ApplyToolCallExpansion(state);
        }
    }
}
