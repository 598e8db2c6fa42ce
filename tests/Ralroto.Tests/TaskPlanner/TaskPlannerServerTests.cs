/*
 * Runs the planner's network code against servers on the loopback address. LocalAccountServer
 * answers HTTP requests with preset JSON and records each request. LocalLiveServer completes one
 * WebSocket handshake and pushes text frames. Both point Settings.Default.chat_api_base_url at
 * themselves when constructed and restore it in Dispose. The tests also share the process-wide
 * session, live client, event hub, notification center and status service, so the class runs in
 * the "Account server" collection, which xUnit runs one test at a time. Each test signs in through
 * InitializeAsync and signs out in DisposeAsync.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.TaskPlanner;
using ralroto.Properties;
using ralroto.Services.Account;
using ralroto.Services.TaskPlanner;
using Xunit;

namespace Ralroto.Tests.TaskPlanner
{
    /// <summary>
    /// The planner's requests and replies against an account server on this machine.
    /// </summary>
    [Collection("Account server")]
    public sealed class TaskPlannerServerTests : IAsyncLifetime
    {
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets its own server on a fresh
        /// port with an empty reply table.
        /// </summary>
        private readonly LocalAccountServer server = new LocalAccountServer();
        private readonly TaskPlannerApiClient api = new TaskPlannerApiClient();

        public async Task InitializeAsync()
        {
            // The login reply must be registered before LoginAsync runs. Its token "tok-1" is what
            // later requests carry in their Authorization header.
            server.Reply("POST", "/api/auth/login", 200, "{\"data\":{\"token\":\"tok-1\",\"token_type\":\"Bearer\",\"expires_at\":\"2099-01-01T00:00:00Z\",\"user\":{\"email\":\"a@example.test\"}}}");
            var login = await AccountSessionService.Current.LoginAsync("a@example.test", "secret", false, CancellationToken.None);
            Assert.True(login.IsSuccessful, login.ErrorMessage);
        }

        public Task DisposeAsync()
        {
            // The session is cleared before the base URL is restored, so the next test starts
            // signed out.
            AccountSessionService.Current.ClearSession();
            server.Dispose();
            return Task.CompletedTask;
        }

        [Fact]
        public async Task TaskListIsAskedWithTheSessionTokenAndRead()
        {
            // Replies are looked up by method and path only, so this one answers whatever query
            // the client adds.
            server.Reply("GET", "/api/business-accounts/7/task-planner/tasks", 200,
                "{\"data\":{\"tasks\":[{\"id\":12,\"title\":\"Drawing\",\"assignee_user_id\":3}],\"count\":1,\"total\":1}}");

            var result = await api.GetTasksAsync(7, new TaskPlannerTaskQuery { From = new DateTime(2026, 3, 10), To = new DateTime(2026, 3, 16), IncludeDone = true }, CancellationToken.None);

            Assert.True(result.IsSuccessful, result.ErrorMessage);
            Assert.Equal("Drawing", Assert.Single(result.Value.Tasks).Title);
            LocalAccountServer.Request request = server.Requests.Last();
            // The recorded request keeps its query: dates are formatted yyyy-MM-dd and IncludeDone
            // is sent as 1.
            Assert.Equal("/api/business-accounts/7/task-planner/tasks?from=2026-03-10&to=2026-03-16&include_done=1", request.PathAndQuery);
            Assert.Equal("Bearer tok-1", request.Authorization);
        }

        [Fact]
        public async Task ServerErrorsKeepTheirCodeAndRejectedTokensSignOut()
        {
            server.Reply("DELETE", "/api/business-accounts/7/task-planner/columns/4", 422,
                "{\"error\":{\"code\":\"PLANNER_COLUMN_NOT_EMPTY\",\"message\":\"The column still has tasks.\"}}");
            server.Reply("GET", "/api/business-accounts/7/task-planner/columns", 401,
                "{\"error\":{\"code\":\"UNAUTHENTICATED\",\"message\":\"Token expired.\"}}");

            var refused = await api.DeleteColumnAsync(7, 4, null, CancellationToken.None);
            var rejected = await api.GetColumnsAsync(7, CancellationToken.None);
            // The count is taken after the first 401, so the final assertion shows the next call
            // sent nothing.
            int requestsBefore = server.Requests.Count;
            var signedOut = await api.GetColumnsAsync(7, CancellationToken.None);

            Assert.Equal("PLANNER_COLUMN_NOT_EMPTY", refused.ErrorCode);
            Assert.Equal("The column still has tasks.", refused.ErrorMessage);
            // The server's "UNAUTHENTICATED" code is expected to arrive as the client's own
            // UnauthenticatedErrorCode constant, and the 401 signs the session out.
            Assert.Equal(TaskPlannerApiClient.UnauthenticatedErrorCode, rejected.ErrorCode);
            Assert.False(AccountSessionService.Current.IsSignedIn());
            // Once signed out, the client fails with the same code without contacting the server.
            Assert.Equal(TaskPlannerApiClient.UnauthenticatedErrorCode, signedOut.ErrorCode);
            Assert.Equal(requestsBefore, server.Requests.Count);
        }

        [Fact]
        public async Task UploadSendsTheFileAndThumbnailAsOneFormAndReadsTheStoredAttachment()
        {
            // A unique temp file name keeps runs apart. The finally block deletes the file.
            string file = Path.Combine(Path.GetTempPath(), "planner-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "flange drawing notes");
            server.Reply("POST", "/api/business-accounts/7/task-planner/conversations/5/attachments", 201,
                "{\"data\":{\"attachment\":{\"id\":\"att-1\",\"name\":\"notes.txt\",\"size_bytes\":20},\"storage\":{\"quota_bytes\":1000,\"used_bytes\":20,\"available_bytes\":980}}}");
            var progress = new List<long>();

            try
            {
                // Passes thumbnail bytes with an image content type. SynchronousProgress reports
                // on the calling thread, unlike Progress<T>, which posts to a synchronization
                // context or the thread pool. This makes the last recorded value reliable by the
                // time the call returns.
                var result = await api.UploadAttachmentAsync(7, 5, file, "notes.txt", new byte[] { 1, 2, 3 }, "image/png",
                    new SynchronousProgress(progress.Add), CancellationToken.None);

                Assert.True(result.IsSuccessful, result.ErrorMessage);
                Assert.Equal("att-1", result.Value.Attachment.Id);
                Assert.Equal(980, result.Value.Storage.AvailableBytes);
                string body = Encoding.UTF8.GetString(server.Requests.Last().Body);
                // Quotes are stripped, so the check holds whether or not the form writer quotes
                // the name and filename values.
                Assert.Contains("name=file; filename=notes.txt", body.Replace("\"", ""));
                // The thumbnail part is named thumbnail.png, not after the file.
                Assert.Contains("name=thumbnail; filename=thumbnail.png", body.Replace("\"", ""));
                Assert.Contains("flange drawing notes", body);
                // The file text "flange drawing notes" is 20 bytes, so the last progress report
                // equals the whole file.
                Assert.Equal(20, progress.Last());
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public async Task RefusedUploadNamesTheLimitTheServerSent()
        {
            string file = Path.Combine(Path.GetTempPath(), "planner-" + Guid.NewGuid().ToString("N") + ".bin");
            // 64 zero bytes. The reply below refuses the upload with a 413 and gives the limit in
            // details.
            File.WriteAllBytes(file, new byte[64]);
            server.Reply("POST", "/api/business-accounts/7/task-planner/conversations/5/attachments", 413,
                "{\"error\":{\"code\":\"PLANNER_ATTACHMENT_TOO_LARGE\",\"message\":\"Too large.\",\"details\":{\"max_attachment_bytes\":1048576}}}");

            try
            {
                // Display name, thumbnail, content type and progress are all left null.
                var result = await api.UploadAttachmentAsync(7, 5, file, null, null, null, null, CancellationToken.None);

                Assert.Equal(TaskPlannerCodes.ErrorAttachmentTooLarge, result.ErrorCode);
                // The message contains the limit from details formatted by FormatSize, which the
                // server's own "Too large." text lacks.
                Assert.Contains(MessageAttachmentRules.FormatSize(1048576), result.ErrorMessage);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public async Task DownloadCopiesTheFileIntoTheStream()
        {
            // The id "att 1" has to appear escaped as %20 in the path. Matching uses
            // Uri.AbsolutePath, which keeps escapes, so this key is what the request must hit.
            server.Reply("GET", "/api/business-accounts/7/task-planner/attachments/att%201/download", 200, "file bytes");
            server.Reply("GET", "/api/business-accounts/7/task-planner/attachments/gone/download", 404,
                "{\"error\":{\"code\":\"PLANNER_NOT_FOUND\",\"message\":\"Not found.\"}}");
            var destination = new MemoryStream();

            var result = await api.DownloadAttachmentAsync(7, "att 1", destination, null, CancellationToken.None);
            var missing = await api.DownloadAttachmentAsync(7, "gone", new MemoryStream(), null, CancellationToken.None);

            Assert.True(result.IsSuccessful, result.ErrorMessage);
            Assert.Equal("file bytes", Encoding.UTF8.GetString(destination.ToArray()));
            // The error code is read from the JSON body even on a download request.
            Assert.Equal("PLANNER_NOT_FOUND", missing.ErrorCode);
        }

        [Fact]
        public async Task FreeStartSkipsTheMembersTimedTasksFromTheWorkingDaysStart()
        {
            DateTime day = DateTime.Today.AddDays(3);
            string At(int hour, int minute) => TaskPlannerSchedule.ToUtc(day, new TimeSpan(hour, minute, 0)).ToString("yyyy-MM-ddTHH:mm:ssZ");
            // Member 3 is busy 08:00–09:00 and 09:30–10:30. Task 3 belongs to member 4 at 11:00
            // and must not block member 3.
            server.Reply("GET", "/api/business-accounts/7/task-planner/tasks", 200,
                "{\"data\":{\"tasks\":[" +
                "{\"id\":1,\"title\":\"A\",\"assignee_user_id\":3,\"starts_at\":\"" + At(8, 0) + "\",\"duration_minutes\":60}," +
                "{\"id\":2,\"title\":\"B\",\"assignee_user_id\":3,\"starts_at\":\"" + At(9, 30) + "\",\"duration_minutes\":60}," +
                "{\"id\":3,\"title\":\"C\",\"assignee_user_id\":4,\"starts_at\":\"" + At(11, 0) + "\",\"duration_minutes\":60}]}}");
            // One working interval, 08:00–17:00.
            server.Reply("GET", "/api/business-accounts/7/task-planner/work-calendar", 200,
                "{\"data\":{\"days\":[{\"date\":\"" + day.ToString("yyyy-MM-dd") + "\",\"kind\":\"working\",\"is_working_day\":true," +
                "\"intervals\":[{\"starts_at\":\"" + At(8, 0) + "\",\"ends_at\":\"" + At(17, 0) + "\"}]}]}}");
            var workspace = new TaskPlannerWorkspace(api, 7, 3);
            var slots = new TaskTimeSlotService(workspace);

            // For 60 minutes: 08:00–09:00 is taken and the 09:00–09:30 gap is too short, so the
            // first fit is 10:30. For 30 minutes that gap fits at 09:00. When task 2 is the one
            // being moved, its own slot is ignored, so 09:00 is free.
            var hour = await slots.FindFreeStartAsync(day, 3, 60, null);
            var halfHour = await slots.FindFreeStartAsync(day, 3, 30, null);
            var movedTask = await slots.FindFreeStartAsync(day, 3, 60, 2);
            // 14 hours exceeds the 9-hour working day. The search succeeds but finds no start,
            // which differs from a failed request.
            var tooLong = await slots.FindFreeStartAsync(day, 3, 14 * 60, null);

            Assert.Equal(new TimeSpan(10, 30, 0), hour.Value);
            Assert.Equal(new TimeSpan(9, 0, 0), halfHour.Value);
            Assert.Equal(new TimeSpan(9, 0, 0), movedTask.Value);
            Assert.True(tooLong.IsSuccessful);
            Assert.Null(tooLong.Value);
        }

        [Fact]
        public void LiveConnectionHandsPlannerEventsToTheHub()
        {
            // A BlockingCollection lets the test wait, with a timeout, for events raised on the
            // live client's thread.
            var received = new BlockingCollection<TaskPlannerLiveEvent>();
            EventHandler<TaskPlannerLiveEventArgs> handler = (sender, e) => received.Add(e.Event);
            TaskPlannerLiveEventHub.Current.EventReceived += handler;
            // The first message is a chat event and the second a planner change. Only the planner
            // event may reach the hub.
            using (var live = new LocalLiveServer(
                "{\"event\":\"chat.message.created\",\"data\":{}}",
                "{\"event\":\"planner.changed\",\"message_id\":\"m-1\",\"data\":{\"business_account_id\":7,\"entity\":\"task\",\"ids\":[12],\"action\":\"updated\"}}"))
            {
                TaskPlannerLiveClient.Current.Start();
                try
                {
                    Assert.True(received.TryTake(out TaskPlannerLiveEvent liveEvent, TimeSpan.FromSeconds(10)));
                    Assert.Equal("planner.changed", liveEvent.Event);
                    Assert.Equal(new[] { 12 }, liveEvent.Ids);
                    Assert.True(TaskPlannerLiveClient.Current.IsConnected);
                    // The handshake carries the session token and targets the chat socket path
                    // under the base URL.
                    Assert.Contains("Authorization: Bearer tok-1", live.Handshake);
                    Assert.Contains("GET /api/chat/ws ", live.Handshake);
                    // Nothing else arrives within 200 ms, so the chat event was not passed on.
                    Assert.False(received.TryTake(out liveEvent, TimeSpan.FromMilliseconds(200)));
                }
                finally
                {
                    // The client is stopped and the handler detached in finally, because both hub
                    // and client are process-wide and would otherwise outlive this test.
                    TaskPlannerLiveClient.Current.Stop();
                    TaskPlannerLiveEventHub.Current.EventReceived -= handler;
                }
            }
        }

        [Fact]
        public void LiveNotificationReachesTheTrayAndTheUnreadCount()
        {
            var received = new List<TaskPlannerNotification>();
            EventHandler<TaskPlannerNotificationEventArgs> handler = (sender, e) => received.Add(e.Notification);
            TaskPlannerNotificationCenter.Current.NotificationReceived += handler;
            // Start has to come before Publish: the center only sees events published while it is
            // running.
            TaskPlannerNotificationCenter.Current.Start();
            try
            {
                // A notification event that also carries an unread total of 3.
                TaskPlannerLiveEventHub.Current.Publish(TaskPlannerLiveEvent.FromJson(
                    "{\"event\":\"planner.notification.created\",\"data\":{\"business_account_id\":4," +
                    "\"notification\":{\"id\":81,\"type\":\"task_assigned\",\"business_account_id\":4,\"actor_name\":\"Olga\",\"data\":{\"task_title\":\"Press\"}}," +
                    "\"unread\":{\"unread_total\":3}}}"));
                // A plain planner change, which must not become a notification.
                TaskPlannerLiveEventHub.Current.Publish(TaskPlannerLiveEvent.FromJson(
                    "{\"event\":\"planner.changed\",\"data\":{\"business_account_id\":4,\"entity\":\"task\",\"ids\":[1]}}"));
            }
            finally
            {
                TaskPlannerNotificationCenter.Current.Stop();
                TaskPlannerNotificationCenter.Current.NotificationReceived -= handler;
            }

            TaskPlannerNotification notification = Assert.Single(received);
            Assert.Equal(81, notification.Id);
            // The unread total is taken from the event's unread object and kept on the shared
            // status service.
            Assert.Equal(3, TaskPlannerStatusService.Current.UnreadTotal);
        }

        /// <summary>
        /// Calls the callback at once on the reporting thread, so the test sees every value as soon
        /// as Report returns.
        /// </summary>
        private sealed class SynchronousProgress : IProgress<long>
        {
            private readonly Action<long> report;

            public SynchronousProgress(Action<long> report)
            {
                this.report = report;
            }

            public void Report(long value)
            {
                report(value);
            }
        }
    }

    /// <summary>
    /// An account server on 127.0.0.1 that answers each method and path with a set reply and
    /// records what it was sent. The planner's base URL setting points at it while it runs.
    /// </summary>
    internal sealed class LocalAccountServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Tuple<int, string>> replies = new Dictionary<string, Tuple<int, string>>();
        /// <summary>
        /// Captured at construction, so Dispose can put back whatever URL was set before.
        /// </summary>
        private readonly string previousBaseUrl = Settings.Default.chat_api_base_url;

        public LocalAccountServer()
        {
            // Binding to port 0 makes the OS pick a free port. The probe is then stopped so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string prefix = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(prefix);
            listener.Start();
            // The client's paths are expected under /api/, so the base URL ends with "api/".
            Settings.Default.chat_api_base_url = prefix + "api/";
            // The serve loop runs in the background for as long as the listener listens.
            Task.Run(ServeAsync);
        }

        public List<Request> Requests { get; } = new List<Request>();

        public void Reply(string method, string path, int status, string body)
        {
            // Registering the same method and path again replaces the earlier reply.
            lock (replies) { replies[method + " " + path] = Tuple.Create(status, body); }
        }

        public void Dispose()
        {
            // The URL is restored before the listener closes, so no later client reaches a closed
            // port.
            Settings.Default.chat_api_base_url = previousBaseUrl;
            listener.Close();
        }

        private async Task ServeAsync()
        {
            // The loop ends when GetContextAsync throws because the listener was closed.
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException) { return; }
                var body = new MemoryStream();
                // The whole body is read before replying, so uploads can be inspected afterwards.
                context.Request.InputStream.CopyTo(body);
                lock (Requests)
                {
                    Requests.Add(new Request(context.Request.HttpMethod, context.Request.Url.PathAndQuery, context.Request.Headers["Authorization"], body.ToArray()));
                }
                Tuple<int, string> reply;
                lock (replies)
                {
                    // The key uses AbsolutePath, so the query does not affect which reply is
                    // chosen. An unregistered path gets a 404 in the same error shape the client
                    // parses.
                    if (!replies.TryGetValue(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath, out reply))
                        reply = Tuple.Create(404, "{\"error\":{\"code\":\"NOT_FOUND\",\"message\":\"No such path.\"}}");
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply.Item2);
                context.Response.StatusCode = reply.Item1;
                context.Response.ContentType = "application/json";
                // The length is set before writing, so the response is sent with a fixed length
                // rather than in chunks.
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        internal sealed class Request
        {
            public Request(string method, string pathAndQuery, string authorization, byte[] body)
            {
                Method = method;
                PathAndQuery = pathAndQuery;
                Authorization = authorization;
                Body = body;
            }

            public string Method { get; }
            public string PathAndQuery { get; }
            public string Authorization { get; }
            public byte[] Body { get; }
        }
    }

    /// <summary>
    /// A live (web socket) endpoint on 127.0.0.1 for one connection: it answers the handshake and
    /// sends the given text messages. The base URL setting points at it while it runs.
    /// </summary>
    internal sealed class LocalLiveServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port, which the constructor then reads back.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly string previousBaseUrl = Settings.Default.chat_api_base_url;
        /// <summary>
        /// Kept so Dispose can close the accepted connection. It stays null if no client ever
        /// connected.
        /// </summary>
        private TcpClient client;

        public LocalLiveServer(params string[] messages)
        {
            listener.Start();
            // The client is given the http URL of this port. The socket handshake arrives on the
            // same port.
            Settings.Default.chat_api_base_url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/api/";
            Task.Run(() => ServeAsync(messages));
        }

        public string Handshake { get; private set; } = "";

        public void Dispose()
        {
            Settings.Default.chat_api_base_url = previousBaseUrl;
            listener.Stop();
            // The connection stays open after the messages are sent and is closed only here.
            client?.Close();
        }

        private async Task ServeAsync(string[] messages)
        {
            // Serves exactly one connection.
            client = await listener.AcceptTcpClientAsync();
            NetworkStream stream = client.GetStream();
            var request = new StringBuilder();
            var buffer = new byte[1];
            // Reads one byte at a time up to the blank line that ends the headers, so no bytes
            // past the headers are consumed.
            while (!request.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal) && await stream.ReadAsync(buffer, 0, 1) == 1)
                request.Append((char)buffer[0]);
            Handshake = request.ToString();
            // 18 is the length of "Sec-WebSocket-Key:", so the rest of that line is the client's
            // key.
            string key = Handshake.Split(new[] { "\r\n" }, StringSplitOptions.None)
                .First(line => line.StartsWith("Sec-WebSocket-Key:", StringComparison.OrdinalIgnoreCase)).Substring(18).Trim();
            string accept;
            using (var sha1 = System.Security.Cryptography.SHA1.Create())
                accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
            byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
            await stream.WriteAsync(reply, 0, reply.Length);
            foreach (string message in messages)
            {
                // One unmasked text frame each; the messages here are shorter than 64 KiB.
                byte[] payload = Encoding.UTF8.GetBytes(message);
                // 0x81 marks a final text frame. Lengths under 126 fit in the second byte.
                // Otherwise 126 is followed by a 16-bit big-endian length.
                byte[] header = payload.Length < 126
                    ? new byte[] { 0x81, (byte)payload.Length }
                    : new byte[] { 0x81, 126, (byte)(payload.Length >> 8), (byte)payload.Length };
                await stream.WriteAsync(header, 0, header.Length);
                await stream.WriteAsync(payload, 0, payload.Length);
            }
        }
    }
}
