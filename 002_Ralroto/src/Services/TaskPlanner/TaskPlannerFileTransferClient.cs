using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using ralroto.Services.Chat;

namespace ralroto.Services.TaskPlanner
{
    /// <summary>
    /// Outcome of one upload or download: the reply's "data" on success, else the error envelope's
    /// code, message and details.
    /// </summary>
    internal sealed class TaskPlannerTransferResult
    {
        public bool IsSuccessful { get; set; }
        public int StatusCode { get; set; }
        public Dictionary<string, object> Data { get; set; } = new Dictionary<string, object>();
        public string ErrorCode { get; set; } = "";
        public string Message { get; set; } = "";
        public Dictionary<string, object> Details { get; set; } = new Dictionary<string, object>();

        public static TaskPlannerTransferResult Error(int statusCode, string code, string message)
        {
            return new TaskPlannerTransferResult { StatusCode = statusCode, ErrorCode = code ?? "", Message = message ?? "" };
        }
    }

    /// <summary>
    /// One file field of a multipart form, read from disk or from memory.
    /// </summary>
    internal sealed class MultipartFilePart
    {
        private readonly string filePath;
        private readonly byte[] bytes;

        private MultipartFilePart(string name, string fileName, string contentType, string filePath, byte[] bytes)
        {
            Name = name;
            FileName = fileName;
            // A blank content type is sent as application/octet-stream.
            ContentType = string.IsNullOrWhiteSpace(contentType) ? "application/octet-stream" : contentType;
            this.filePath = filePath;
            this.bytes = bytes;
        }

        public string Name { get; }
        public string FileName { get; }
        public string ContentType { get; }

        /// <summary>
        /// The name sent is the given one, else the file's own; the type follows its extension.
        /// </summary>
        public static MultipartFilePart FromFile(string name, string filePath, string fileName)
        {
            // The MIME type comes from the sent name, not from the path on disk. An unknown
            // extension maps to application/octet-stream.
            string sentName = string.IsNullOrWhiteSpace(fileName) ? Path.GetFileName(filePath) : fileName;
            return new MultipartFilePart(name, sentName, System.Web.MimeMapping.GetMimeMapping(sentName), filePath, null);
        }

        public static MultipartFilePart FromBytes(string name, string fileName, string contentType, byte[] bytes)
        {
            // Null bytes are sent as an empty file.
            return new MultipartFilePart(name, fileName, contentType, null, bytes ?? new byte[0]);
        }

        public Stream OpenRead()
        {
            // Each call opens a new stream at position 0, and the caller disposes it.
            return bytes != null ? (Stream)new MemoryStream(bytes, false) : File.OpenRead(filePath);
        }
    }

    /// <summary>
    /// Sends planner files to the account server as multipart forms and reads them back, reporting
    /// the bytes moved so far.
    /// </summary>
    internal sealed class TaskPlannerFileTransferClient
    {
        private const int BufferSize = 81920;
        /// <summary>
        /// One client is shared by all transfers. Its timeout surfaces as an
        /// OperationCanceledException while the caller's token is not cancelled.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(30) };
        /// <summary>
        /// Raised from the default limit so that large replies still deserialize.
        /// </summary>
        private readonly JavaScriptSerializer serializer = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

        public async Task<TaskPlannerTransferResult> UploadAsync(
            string path,
            string token,
            IReadOnlyList<MultipartFilePart> parts,
            IProgress<long> progress,
            CancellationToken ct)
        {
            // The part streams are tracked outside the form because ProgressStreamContent does not
            // dispose its source. The finally closes them even when building or sending throws.
            var streams = new List<Stream>();
            try
            {
                using (var form = new MultipartFormDataContent())
                {
                    foreach (MultipartFilePart part in parts ?? new MultipartFilePart[0])
                    {
                        Stream stream = part.OpenRead();
                        streams.Add(stream);
                        var content = new ProgressStreamContent(stream, streams.Count == 1 ? progress : null);
                        content.Headers.ContentType = new MediaTypeHeaderValue(part.ContentType);
                        form.Add(content, part.Name, part.FileName);
                    }
                    using (HttpRequestMessage request = CreateRequest(HttpMethod.Post, path, token, "application/json"))
                    {
                        request.Content = form;
                        using (HttpResponseMessage response = await HttpClient.SendAsync(request, ct).ConfigureAwait(false))
                        {
                            // The reply is read inside the using, before the response is disposed.
                            return await ReadReplyAsync(response).ConfigureAwait(false);
                        }
                    }
                }
            }
            catch (Exception exception) when (IsExpected(exception))
            {
                return GetExceptionResult(exception, ct);
            }
            finally
            {
                foreach (Stream stream in streams)
                    stream.Dispose();
            }
        }

        /// <summary>
        /// Copies the reply's bytes into the destination; an error reply is read as JSON instead.
        /// </summary>
        public async Task<TaskPlannerTransferResult> DownloadAsync(
            string path,
            string token,
            Stream destination,
            IProgress<long> progress,
            CancellationToken ct)
        {
            try
            {
                using (HttpRequestMessage request = CreateRequest(HttpMethod.Get, path, token, "application/octet-stream"))
                using (HttpResponseMessage response = await HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false))
                {
                    // An error reply is parsed as JSON, and nothing is written to the destination.
                    if (!response.IsSuccessStatusCode)
                        return await ReadReplyAsync(response).ConfigureAwait(false);

                    using (Stream source = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                    {
                        byte[] buffer = new byte[BufferSize];
                        long total = 0;
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length, ct).ConfigureAwait(false)) > 0)
                        {
                            await destination.WriteAsync(buffer, 0, read, ct).ConfigureAwait(false);
                            total += read;
                            // Progress is cumulative: two full reads report 81920, then 163840.
                            progress?.Report(total);
                        }
                    }
                    // The destination is neither flushed nor rewound; the caller owns it.
                    return new TaskPlannerTransferResult { IsSuccessful = true, StatusCode = (int)response.StatusCode };
                }
            }
            catch (Exception exception) when (IsExpected(exception))
            {
                return GetExceptionResult(exception, ct);
            }
        }

        private static HttpRequestMessage CreateRequest(HttpMethod method, string path, string token, string accept)
        {
            var request = new HttpRequestMessage(method, ChatApiClient.BuildUri(path));
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(accept));
            // A blank token sends no Authorization header.
            if (!string.IsNullOrWhiteSpace(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return request;
        }

        private async Task<TaskPlannerTransferResult> ReadReplyAsync(HttpResponseMessage response)
        {
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            // An empty or unparseable body gives an empty envelope, so the data, code and message
            // come back empty.
            Dictionary<string, object> envelope = Deserialize(body);
            if (response.IsSuccessStatusCode)
            {
                return new TaskPlannerTransferResult
                {
                    IsSuccessful = true,
                    StatusCode = (int)response.StatusCode,
                    Data = JsonObjectReader.GetObject(envelope, "data")
                };
            }

            Dictionary<string, object> error = JsonObjectReader.GetObject(envelope, "error");
            string message = JsonObjectReader.GetString(error, "message");
            TaskPlannerTransferResult result = TaskPlannerTransferResult.Error(
                (int)response.StatusCode,
                JsonObjectReader.GetString(error, "code"),
                message.Length == 0 ? response.ReasonPhrase : message);
            result.Details = JsonObjectReader.GetObject(error, "details");
            return result;
        }

        private Dictionary<string, object> Deserialize(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
                return new Dictionary<string, object>();
            try
            {
                return JsonObjectReader.ToObject(serializer.DeserializeObject(body));
            }
            catch (ArgumentException)
            {
                return new Dictionary<string, object>();
            }
        }

        /// <summary>
        /// Only these types become results. Any other exception reaches the caller.
        /// </summary>
        private static bool IsExpected(Exception exception)
        {
            return exception is OperationCanceledException
                || exception is HttpRequestException
                || exception is IOException
                || exception is UnauthorizedAccessException
                || exception is UriFormatException
                || exception is InvalidOperationException;
        }

        private static TaskPlannerTransferResult GetExceptionResult(Exception exception, CancellationToken ct)
        {
            if (exception is OperationCanceledException)
            {
                // No requested cancellation means the client's timeout fired.
                return ct.IsCancellationRequested
                    ? TaskPlannerTransferResult.Error(0, "REQUEST_CANCELLED", "Request was cancelled.")
                    : TaskPlannerTransferResult.Error(0, "REQUEST_TIMEOUT", "Request timed out.");
            }
            if (exception is HttpRequestException)
                return TaskPlannerTransferResult.Error(0, "NETWORK_ERROR", exception.Message);
            // This also covers a failed write to the destination during a download.
            if (exception is IOException || exception is UnauthorizedAccessException)
                return TaskPlannerTransferResult.Error(0, "PLANFILE_READ_FAILED", "The file could not be read.");
            return TaskPlannerTransferResult.Error(0, "REQUEST_INVALID", "File request is invalid.");
        }

        /// <summary>
        /// Sends a stream in chunks and reports the bytes sent; only the first part reports, so
        /// the progress follows the file and not its thumbnail.
        /// </summary>
        private sealed class ProgressStreamContent : HttpContent
        {
            private readonly Stream source;
            private readonly IProgress<long> progress;

            public ProgressStreamContent(Stream source, IProgress<long> progress)
            {
                this.source = source;
                this.progress = progress;
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                byte[] buffer = new byte[BufferSize];
                long total = 0;
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                {
                    await stream.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                    total += read;
                    progress?.Report(total);
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                // The full source length becomes Content-Length, which is correct only because
                // OpenRead returns seekable streams at position 0.
                length = source.Length;
                return true;
            }
        }
    }
}
