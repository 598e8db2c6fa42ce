using System;
using System.Diagnostics;
using ralroto.Models.TaskPlanner;
using ralroto.Services.Account;
using ralroto.Services.Chat;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>
    /// The signed-in user's live connection to the account server; its planner events go to
    /// TaskPlannerLiveEventHub. It follows sign-in and sign-out while it runs.
    /// </summary>
    internal sealed class TaskPlannerLiveClient
    {
        private readonly ChatWebSocketClient webSocketClient = new ChatWebSocketClient();
        private readonly object syncRoot = new object();
        private bool isStarted;
        private bool isConnected;
        private bool wasConnected;

        /// <summary>
        /// A single shared instance for the whole program.
        /// </summary>
        public static TaskPlannerLiveClient Current { get; } = new TaskPlannerLiveClient();

        public event EventHandler ConnectionChanged;

        public bool IsConnected
        {
            get { lock (syncRoot) { return isConnected; } }
        }

        public void Start()
        {
            lock (syncRoot)
            {
                // A repeated Start does nothing. The handlers are subscribed outside the lock.
                if (isStarted) { return; }
                isStarted = true;
            }
            webSocketClient.MessageReceived += WebSocketClient_MessageReceived;
            webSocketClient.StateChanged += WebSocketClient_StateChanged;
            AccountSessionService.Current.SessionChanged += AccountSessionService_SessionChanged;
            Connect();
        }

        public void Stop()
        {
            lock (syncRoot)
            {
                if (!isStarted) { return; }
                isStarted = false;
            }
            AccountSessionService.Current.SessionChanged -= AccountSessionService_SessionChanged;
            webSocketClient.MessageReceived -= WebSocketClient_MessageReceived;
            webSocketClient.StateChanged -= WebSocketClient_StateChanged;
            webSocketClient.Stop();
            SetConnected(false);
        }

        private void Connect()
        {
            // Any existing socket is stopped first so that only one connection, using the current
            // token, stays open.
            webSocketClient.Stop();
            if (AccountSessionService.Current.IsSignedIn())
            {
                webSocketClient.Start(AccountSessionService.Current.GetCurrentSession().AccessToken);
            }
            else
            {
                // When signed out, no socket is started and the state is reported as disconnected.
                SetConnected(false);
            }
        }

        private void AccountSessionService_SessionChanged(object sender, EventArgs e)
        {
            // A new session starts a fresh connection, so no earlier connection counts as lost.
            lock (syncRoot) { wasConnected = false; }
            Connect();
        }

        private void WebSocketClient_MessageReceived(object sender, string message)
        {
            TaskPlannerLiveEvent liveEvent = TaskPlannerLiveEvent.FromJson(message);
            // Messages that do not parse as a planner event are dropped.
            if (liveEvent == null) { return; }
            try
            {
                TaskPlannerLiveEventHub.Current.Publish(liveEvent);
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                Trace.TraceWarning("[PLANLIVE-001] A live planner event could not be handled. " + ex.Message);
            }
        }

        private void WebSocketClient_StateChanged(object sender, ChatWebSocketStatus status)
        {
            bool connected = status != null && status.IsConnected;
            bool isReconnect;
            lock (syncRoot)
            {
                // A reconnect is raised only when a connection follows an earlier one in the same
                // session. Connected, dropped, then connected raises once, and the first
                // connection after sign-in raises nothing.
                isReconnect = connected && wasConnected && !isConnected;
                if (connected) { wasConnected = true; }
            }
            SetConnected(connected);
            if (isReconnect)
            {
                TaskPlannerLiveEventHub.Current.RaiseReconnected();
            }
        }

        private void SetConnected(bool value)
        {
            lock (syncRoot)
            {
                if (isConnected == value) { return; }
                isConnected = value;
            }
            // Raised outside the lock, and only when the value actually changes.
            ConnectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
