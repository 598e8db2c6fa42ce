/*
 * Queues a caught exception as a JSON file, then flushes the queue through a
 * DiagnosticEventApiClient whose HttpClient uses the in-process Server handler. The file stays
 * while the server answers 503 and is removed after a 200, so the event is posted twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Services.Diagnostics;
using Xunit;

namespace Ralroto.Tests.Desktop
{
    // A crash the start's handler catches is kept on disk and sent at a later start, until the server takes it.
    public sealed class CrashReportTests : IDisposable
    {
        private readonly string queue = Path.Combine(Path.GetTempPath(), "ralroto-diag-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> posts = new List<string>();
        /// <summary>
        /// Each reply uses the status held here. The test switches it to OK before the second
        /// flush.
        /// </summary>
        private HttpStatusCode answer = HttpStatusCode.ServiceUnavailable;

        public void Dispose()
        {
            if (Directory.Exists(queue)) Directory.Delete(queue, true);
        }

        /// <summary>
        /// The class is nested so that it can record into the test's private posts list and read
        /// answer.
        /// </summary>
        private sealed class Server : HttpMessageHandler
        {
            private readonly CrashReportTests test;
            public Server(CrashReportTests test) { this.test = test; }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                test.posts.Add(request.RequestUri + " " + await request.Content.ReadAsStringAsync());
                return new HttpResponseMessage(test.answer);
            }
        }

        [Fact]
        public async Task AQueuedCrashIsSentAtTheNextStartAndKeptWhileTheServerIsDown()
        {
            var serializer = new DiagnosticEventSerializer();
            var reporting = new DiagnosticReportingService(
                new DiagnosticEventApiClient(new HttpClient(new Server(this)), () => "https://127.0.0.1:8443/api/v1", serializer),
                new DiagnosticEventQueueService(queue), serializer, () => true);

            reporting.QueueExceptionForNextStart(new InvalidOperationException("boom"), "application.unhandled_exception", "app_domain");
            // Queuing only writes the file; nothing is sent until FlushPendingAsync runs.
            Assert.Single(Directory.GetFiles(queue, "*.json"));
            Assert.Empty(posts);

            await reporting.FlushPendingAsync();
            Assert.Single(Directory.GetFiles(queue, "*.json"));

            answer = HttpStatusCode.OK;
            await reporting.FlushPendingAsync();
            Assert.Empty(Directory.GetFiles(queue, "*.json"));
            Assert.Equal(2, posts.Count);
            // The event path is appended to the base URL that the client gets from its callback.
            Assert.StartsWith("https://127.0.0.1:8443/api/v1/diagnostic-events ", posts[1]);
            Assert.Contains("application.unhandled_exception", posts[1]);
        }
    }
}
