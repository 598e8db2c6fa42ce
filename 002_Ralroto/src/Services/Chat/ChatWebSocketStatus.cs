using System;

namespace ralroto.Services.Chat
{
    /// <summary>
    /// Describes the current state of the WebSocket connection together with
    /// an optional detail text.
    /// </summary>
    internal sealed class ChatWebSocketStatus : EventArgs
    {
        public ChatWebSocketConnectionState State { get; private set; }
        public string Detail { get; private set; }

        /// <summary>
        /// Only Connected counts as connected. Every other state reports false.
        /// </summary>
        public bool IsConnected
        {
            get { return State == ChatWebSocketConnectionState.Connected; }
        }

        public ChatWebSocketStatus(ChatWebSocketConnectionState state, string detail)
        {
            State = state;
            // A null detail becomes an empty string so handlers can show it without checks.
            Detail = detail ?? "";
        }
    }
}
