using System;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace ralroto.Services.Chat
{
    /// <summary>
    /// Keeps the signed-in user's live connection to the chat server at chat/ws under
    /// chat_api_base_url, and hands on every text message it receives. A lost connection is
    /// tried again until Stop; a refused token stops the retries.
    /// </summary>
    internal sealed class ChatWebSocketClient
    {
        internal const string LivePath = "chat/ws";
        private static readonly TimeSpan ReconnectDelay = TimeSpan.FromSeconds(5);
        private readonly object syncRoot = new object();
        private CancellationTokenSource running;

        public event EventHandler<string> MessageReceived;
        public event EventHandler<ChatWebSocketStatus> StateChanged;

        public void Start(string accessToken)
        {
            CancellationTokenSource cancellation = new CancellationTokenSource();
            lock (syncRoot)
            {
                running?.Cancel();
                running = cancellation;
            }
            Task.Run(() => RunAsync(accessToken, cancellation.Token));
        }

        public void Stop()
        {
            CancellationTokenSource cancellation;
            lock (syncRoot)
            {
                cancellation = running;
                running = null;
            }
            if (cancellation == null) return;
            cancellation.Cancel();
            SetState(ChatWebSocketConnectionState.Disconnected, "");
        }

        /// <summary>The API address with its scheme turned into ws or wss.</summary>
        internal static Uri BuildUri()
        {
            UriBuilder builder = new UriBuilder(ChatApiClient.BuildUri(LivePath));
            builder.Scheme = builder.Scheme == Uri.UriSchemeHttps ? "wss" : "ws";
            return builder.Uri;
        }

        private async Task RunAsync(string accessToken, CancellationToken token)
        {
            ChatWebSocketConnectionState retryState = ChatWebSocketConnectionState.Connecting;
            while (!token.IsCancellationRequested)
            {
                SetState(retryState, "", token);
                try
                {
                    using (ClientWebSocket socket = new ClientWebSocket())
                    {
                        socket.Options.SetRequestHeader("Authorization", "Bearer " + accessToken);
                        await socket.ConnectAsync(BuildUri(), token).ConfigureAwait(false);
                        SetState(ChatWebSocketConnectionState.Connected, "", token);
                        await ReceiveAsync(socket, token).ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (Exception exception) when (exception is WebSocketException || exception is WebException ||
                    exception is IOException || exception is UriFormatException)
                {
                    if (IsUnauthorized(exception))
                    {
                        SetState(ChatWebSocketConnectionState.Unauthorized, "The session was refused.", token);
                        return;
                    }
                    SetState(ChatWebSocketConnectionState.Reconnecting, "Connection failed: " + exception.Message, token);
                }

                retryState = ChatWebSocketConnectionState.Reconnecting;
                try
                {
                    await Task.Delay(ReconnectDelay, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }

        private async Task ReceiveAsync(ClientWebSocket socket, CancellationToken token)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream message = new MemoryStream())
            {
                while (socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), token).ConfigureAwait(false);
                    if (result.MessageType == WebSocketMessageType.Close)
                    {
                        throw new WebSocketException("The server closed the connection.");
                    }
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;
                    if (result.MessageType == WebSocketMessageType.Text && !token.IsCancellationRequested)
                    {
                        MessageReceived?.Invoke(this, Encoding.UTF8.GetString(message.ToArray()));
                    }
                    message.SetLength(0);
                }
            }
        }

        private static bool IsUnauthorized(Exception exception)
        {
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                HttpWebResponse response = (current as WebException)?.Response as HttpWebResponse;
                if (response != null && response.StatusCode == HttpStatusCode.Unauthorized) return true;
            }
            return false;
        }

        private void SetState(ChatWebSocketConnectionState state, string detail, CancellationToken token)
        {
            // A stopped connection reports nothing more; Stop has already said Disconnected.
            if (!token.IsCancellationRequested) SetState(state, detail);
        }

        private void SetState(ChatWebSocketConnectionState state, string detail)
        {
            StateChanged?.Invoke(this, new ChatWebSocketStatus(state, detail));
        }
    }
}
