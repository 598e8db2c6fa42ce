/*
 * Checks the request that ChatApiClient sends and how it reads the reply, using Exchange, which
 * points the chat base URL at a one-shot HttpListener on the loopback address. The client is
 * created after the setting changes, the listener answers a single request, and the setting is
 * restored afterwards. AccountAccessTests reuses Exchange for its usage refresh. The last test
 * checks ChatLoginSession.IsValid without a server.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;
using ralroto.Properties;
using ralroto.Services.Chat;
using Xunit;

namespace Ralroto.Tests.Chat
{
    public sealed class ChatApiRequestTests
    {
        // Stands in for the account server on this machine for one request: it checks what
        // arrives and answers with the given status and body.
        internal static async Task<Tuple<ChatApiResult, HttpListenerRequest>> Exchange(int status, string body, Func<ChatApiClient, Task<ChatApiResult>> send)
        {
            // Binding to port 0 lets the system pick a free port. The probe is stopped at once so
            // that HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The base URL setting is process-wide, so it is saved here and put back in finally,
            // even when sending or the listener throws.
            string saved = Settings.Default.chat_api_base_url;
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/api/v1/");
                listener.Start();
                Settings.Default.chat_api_base_url = "http://127.0.0.1:" + port + "/api/v1/";
                try
                {
                    // The send is started but not awaited, so the request is in flight while
                    // GetContextAsync waits for it. Awaiting it first would hang, since no reply
                    // would ever come.
                    Task<ChatApiResult> sending = send(new ChatApiClient());
                    HttpListenerContext context = await listener.GetContextAsync();
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    context.Response.StatusCode = status;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    // Closing the response ends the body, which lets the pending send finish
                    // before it is awaited below.
                    context.Response.Close();
                    return Tuple.Create(await sending, context.Request);
                }
                finally
                {
                    Settings.Default.chat_api_base_url = saved;
                }
            }
        }

        [Fact]
        public async Task UsageRequestCarriesTheTokenAndItsReplyGivesTheLimits()
        {
            var exchange = await Exchange(200,
                "{\"data\":{\"plan\":{\"code\":\"pro\"},\"credits\":{\"balance\":1200},\"desktop_model_uploads\":{\"model_limit\":50,\"is_unlimited\":false},\"spending_limit\":{\"daily_spending_limit_usd\":7}}}",
                client => client.GetAsync("/usage", "token-1", CancellationToken.None));

            // The relative "/usage" is resolved under /api/v1/ rather than replacing that path,
            // and the token goes out as a Bearer header.
            Assert.Equal("/api/v1/usage", exchange.Item2.Url.AbsolutePath);
            Assert.Equal("Bearer token-1", exchange.Item2.Headers["Authorization"]);
            ChatUsageInfo usage = ChatUsageInfo.FromDictionary(exchange.Item1.Data);
            Assert.Equal(50, usage.ModelLimit);
            Assert.False(usage.IsDesktopModelUploadsUnlimited);
            Assert.Equal(7, usage.DailySpendingLimitUsd);
            // The balance under credits is read into the credit source as personal credits.
            Assert.Equal(1200, usage.CreditSource.PersonalCreditsBalance);
        }

        [Fact]
        public async Task RefusedRequestGivesTheServerErrorAndPayloadGoesAsJson()
        {
            var exchange = await Exchange(401, "{\"error\":{\"code\":\"UNAUTHENTICATED\",\"message\":\"Sign in again.\"}}",
                client => client.PatchAsync("spending-limit", "token-2", new { daily_spending_limit_usd = 5 }, CancellationToken.None));

            Assert.Equal("PATCH", exchange.Item2.HttpMethod);
            Assert.StartsWith("application/json", exchange.Item2.ContentType);
            Assert.False(exchange.Item1.IsSuccessful);
            Assert.Equal(401, exchange.Item1.StatusCode);
            Assert.Equal("UNAUTHENTICATED", exchange.Item1.ErrorCode);
            Assert.Equal("Sign in again.", exchange.Item1.Message);
        }

        [Fact]
        public void SessionCountsAsSignedInOnlyWhileMoreThanTwoMinutesRemain()
        {
            // With three minutes left the session counts as signed in and with one minute it does
            // not. A whitespace token fails even with an hour left.
            Assert.True(new ChatLoginSession { AccessToken = "t", ExpiresAt = DateTimeOffset.UtcNow.AddMinutes(3) }.IsValid());
            Assert.False(new ChatLoginSession { AccessToken = "t", ExpiresAt = DateTimeOffset.UtcNow.AddMinutes(1) }.IsValid());
            Assert.False(new ChatLoginSession { AccessToken = " ", ExpiresAt = DateTimeOffset.UtcNow.AddHours(1) }.IsValid());
        }
    }
}
