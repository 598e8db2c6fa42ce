/*
 * Connection states of the chat WebSocket, including an unauthorized state.
 */
namespace ralroto.Services.Chat
{
    internal enum ChatWebSocketConnectionState
    {
        Disconnected,
        Connecting,
        Connected,
        Reconnecting,
        Unauthorized
    }
}
