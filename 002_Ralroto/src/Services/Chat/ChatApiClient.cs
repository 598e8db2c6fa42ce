/*
 * Sends JSON requests and file downloads to the chat API through one HttpClient and turns each
 * response or expected failure into a ChatApiResult instead of an exception. GetAsync, PostAsync,
 * PatchAsync and DeleteAsync all funnel into SendAsync, which builds the request from BuildUri, an
 * optional bearer header and an optional JSON body. CreateResultAsync then parses the body and
 * takes the "data" object on success, or the "error" object's code and message on failure.
 * DownloadAsync instead streams the body into a caller-owned stream under a byte cap. The
 * HttpClient and serializer are shared by all calls on one instance.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace ralroto.Services.Chat
{
    // Sends typed messages to the configured stateless chat API.
    internal sealed class ChatApiClient
    {
        private readonly HttpClient httpClient;
        /// <summary>
        /// One serializer instance both writes request payloads and parses response bodies.
        /// </summary>
        private readonly JavaScriptSerializer serializer = ChatJsonSerializer.Create();

        // Initializes one reusable HTTP client for the desktop process.
        public ChatApiClient()
        {
            // Runs the transport security setup before the HttpClient exists, so it comes before
            // any request sent by this instance.
            ChatTransportSecurity.SetTls12();
            httpClient = new HttpClient();
            // When this timeout elapses, HttpClient raises an OperationCanceledException without
            // the caller's token being signalled, which GetRequestCanceledResult reports as
            // REQUEST_TIMEOUT.
            httpClient.Timeout = TimeSpan.FromSeconds(60);
        }

        // Sends an authenticated GET request.
        public Task<ChatApiResult> GetAsync(string path, string token, CancellationToken cancellationToken)
        {
            return SendAsync(HttpMethod.Get, path, token, null, cancellationToken);
        }

        // Sends an authenticated POST request with a JSON object payload.
        public Task<ChatApiResult> PostAsync(string path, string token, object payload, CancellationToken cancellationToken)
        {
            return SendAsync(HttpMethod.Post, path, token, payload, cancellationToken);
        }

        // Sends an authenticated PATCH request with a JSON object payload.
        public Task<ChatApiResult> PatchAsync(string path, string token, object payload, CancellationToken cancellationToken)
        {
            // The PATCH verb is built from its name rather than taken from a static HttpMethod
            // member.
            return SendAsync(new HttpMethod("PATCH"), path, token, payload, cancellationToken);
        }

        // Sends an authenticated DELETE request.
        public Task<ChatApiResult> DeleteAsync(string path, string token, CancellationToken cancellationToken)
        {
            return SendAsync(HttpMethod.Delete, path, token, null, cancellationToken);
        }

        // Copies a download response into a destination stream and enforces the completed byte limit.
        public async Task<ChatApiResult> DownloadAsync(
            string path,
            string token,
            System.IO.Stream destination,
            long maximumBytes,
            CancellationToken cancellationToken)
        {
            try
            {
                // ResponseHeadersRead returns as soon as the headers arrive, so CopyDownloadAsync
                // streams the body instead of having it buffered whole in memory.
                using (HttpRequestMessage request = CreateDownloadRequest(path, token))
                using (HttpResponseMessage response = await httpClient.SendAsync(
                    request,
                    HttpCompletionOption.ResponseHeadersRead,
                    cancellationToken).ConfigureAwait(false))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        // Error statuses are parsed like JSON calls, so an error envelope, if the
                        // server sends one, supplies the code and message.
                        return await CreateResultAsync(response).ConfigureAwait(false);
                    }

                    return await CopyDownloadAsync(response, destination, maximumBytes, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (Exception exception) when (IsExpectedDownloadException(exception))
            {
                return GetDownloadExceptionResult(exception, cancellationToken);
            }
        }

        // Sends one API request and normalizes the stable error envelope.
        private async Task<ChatApiResult> SendAsync(
            HttpMethod method,
            string path,
            string token,
            object payload,
            CancellationToken cancellationToken)
        {
            try
            {
                // Both request and response are disposed once the body has been read into the
                // result.
                using (HttpRequestMessage request = CreateRequest(method, path, token, payload))
                using (HttpResponseMessage response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    return await CreateResultAsync(response).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                // Covers both caller cancellation and the HttpClient timeout;
                // GetRequestCanceledResult tells the two apart.
                return GetRequestCanceledResult(cancellationToken);
            }
            catch (HttpRequestException exception)
            {
                // A status of 0 in these results means no HTTP status was obtained.
                return ChatApiResult.Error(0, "NETWORK_ERROR", exception.Message);
            }
            catch (UriFormatException)
            {
                // Raised by BuildUri when the base URL setting joined with the path is not a valid
                // absolute URI.
                return ChatApiResult.Error(0, "API_URL_INVALID", "Chat API URL is invalid.");
            }
            catch (InvalidOperationException)
            {
                return ChatApiResult.Error(0, "REQUEST_INVALID", "Chat request is invalid.");
            }
        }

        // Creates an authenticated API request.
        private HttpRequestMessage CreateRequest(HttpMethod method, string path, string token, object payload)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, BuildUri(path));
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            SetAuthorization(request, token);
            if (payload != null)
            {
                // Calls without a payload, such as GET and DELETE, send no content at all.
                request.Content = CreateJsonContent(payload);
            }
            return request;
        }

        // Creates an authenticated binary download request.
        private static HttpRequestMessage CreateDownloadRequest(string path, string token)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, BuildUri(path));
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/octet-stream"));
            SetAuthorization(request, token);
            return request;
        }

        // Copies content while counting the bytes actually received.
        private static async Task<ChatApiResult> CopyDownloadAsync(
            HttpResponseMessage response,
            System.IO.Stream destination,
            long maximumBytes,
            CancellationToken cancellationToken)
        {
            // A declared Content-Length above the cap is rejected before any byte is read. When
            // the header is absent, the loop below enforces the cap instead; for example, a limit
            // of 100 with Content-Length 150 fails at once.
            if (response.Content.Headers.ContentLength.HasValue && response.Content.Headers.ContentLength.Value > maximumBytes)
            {
                return GetFileTooLargeResult();
            }

            using (System.IO.Stream source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
            {
                // Bytes are copied in chunks of at most 81920.
                byte[] buffer = new byte[81920];
                long totalBytes = 0;
                int bytesRead;
                while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
                {
                    totalBytes += bytesRead;
                    // The total is checked before the chunk is written, so no bytes past the limit
                    // reach the destination, although earlier chunks stay there. For example, with
                    // a limit of 100000 and two 81920-byte reads, the total reaches 163840 on the
                    // second read, which is discarded, leaving 81920 bytes written.
                    if (totalBytes > maximumBytes)
                    {
                        return GetFileTooLargeResult();
                    }
                    await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
                }
            }

            // The success result carries an empty data dictionary; the downloaded bytes exist only
            // in destination.
            return ChatApiResult.Success((int)response.StatusCode, new Dictionary<string, object>());
        }

        // Creates the caller-facing result for an exceeded generated-file limit.
        private static ChatApiResult GetFileTooLargeResult()
        {
            // A 413 status is reported even though the limit is checked locally rather than by the
            // server.
            return ChatApiResult.Error(
                (int)HttpStatusCode.RequestEntityTooLarge,
                "CHATFILE_TOO_LARGE",
                "The generated file exceeds the 100 MB desktop limit.");
        }

        // Converts an expected platform exception into a caller-facing result.
        private static ChatApiResult GetDownloadExceptionResult(Exception exception, CancellationToken cancellationToken)
        {
            // TaskCanceledException derives from OperationCanceledException, so HttpClient
            // timeouts land here as well.
            if (exception is OperationCanceledException)
            {
                return GetRequestCanceledResult(cancellationToken);
            }

            if (exception is HttpRequestException)
            {
                return ChatApiResult.Error(0, "NETWORK_ERROR", exception.Message);
            }

            // Covers failures while reading the response stream or writing the destination stream.
            if (exception is System.IO.IOException)
            {
                return ChatApiResult.Error(0, "CHATFILE_WRITE_FAILED", "Unable to save the generated file.");
            }

            // URI, invalid-operation and argument errors all land here, so a bad URI during a
            // download is reported as REQUEST_INVALID rather than API_URL_INVALID as in SendAsync.
            return ChatApiResult.Error(0, "REQUEST_INVALID", "Chat file request is invalid.");
        }

        // Creates a stable cancellation response for a local request.
        private static ChatApiResult GetRequestCanceledResult(CancellationToken cancellationToken)
        {
            // An unsignalled token means the cancellation came from HttpClient's own Timeout, so
            // it is reported as a timeout.
            if (!cancellationToken.IsCancellationRequested)
            {
                return ChatApiResult.Error(0, "REQUEST_TIMEOUT", "Request timed out.");
            }
            return ChatApiResult.Error(0, "REQUEST_CANCELLED", "Request was cancelled.");
        }

        // Identifies network, cancellation, local I/O, and URI failures handled as API results.
        private static bool IsExpectedDownloadException(Exception exception)
        {
            // ArgumentException and IOException are handled for downloads only; SendAsync does not
            // catch them.
            return exception is OperationCanceledException ||
                exception is HttpRequestException ||
                exception is System.IO.IOException ||
                exception is UriFormatException ||
                exception is InvalidOperationException ||
                exception is ArgumentException;
        }

        // Applies a desktop token to a request.
        private static void SetAuthorization(HttpRequestMessage request, string token)
        {
            // A null or blank token sends the request with no Authorization header.
            if (string.IsNullOrWhiteSpace(token))
            {
                return;
            }
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }

        // Serializes an object as JSON.
        private StringContent CreateJsonContent(object payload)
        {
            string json = serializer.Serialize(payload);
            return new StringContent(json, Encoding.UTF8, "application/json");
        }

        // Creates the absolute URI for a request path.
        internal static Uri BuildUri(string path)
        {
            string baseUrl = Properties.Settings.Default.chat_api_base_url.TrimEnd('/');
            string relativePath = (path ?? "").TrimStart('/');
            return new Uri(baseUrl + "/" + relativePath);
        }

        // Normalizes a raw JSON response.
        private async Task<ChatApiResult> CreateResultAsync(HttpResponseMessage response)
        {
            // The body is read for every status, so both the "data" and the "error" object can be
            // taken from it.
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            Dictionary<string, object> envelope = DeserializeObject(body);
            if (response.IsSuccessStatusCode)
            {
                return GetSuccessResult(response, envelope);
            }
            return GetErrorResult(response, envelope);
        }

        // Builds a successful API result.
        private ChatApiResult GetSuccessResult(HttpResponseMessage response, Dictionary<string, object> envelope)
        {
            // Only the "data" member reaches callers; any other envelope members are dropped.
            return ChatApiResult.Success((int)response.StatusCode, JsonObjectReader.GetObject(envelope, "data"));
        }

        // Builds a failed API result.
        private ChatApiResult GetErrorResult(HttpResponseMessage response, Dictionary<string, object> envelope)
        {
            Dictionary<string, object> error = JsonObjectReader.GetObject(envelope, "error");
            string code = JsonObjectReader.GetString(error, "code");
            string message = JsonObjectReader.GetString(error, "message");
            // When the envelope gives no message, the HTTP reason phrase is used instead, such as
            // "Not Found" for 404.
            if (message.Length == 0)
            {
                message = response.ReasonPhrase;
            }
            return ChatApiResult.Error((int)response.StatusCode, code, message);
        }

        // Deserializes JSON using the client limit.
        private Dictionary<string, object> DeserializeObject(string body)
        {
            // An empty body yields an empty envelope, so a 204 response still succeeds, with empty
            // Data.
            if (string.IsNullOrWhiteSpace(body))
            {
                return new Dictionary<string, object>();
            }
            try
            {
                // Malformed JSON raises ArgumentException and becomes an empty envelope, leaving
                // the status code alone to decide success.
                return JsonObjectReader.ToObject(serializer.DeserializeObject(body));
            }
            catch (ArgumentException)
            {
                return new Dictionary<string, object>();
            }
        }
    }
}
