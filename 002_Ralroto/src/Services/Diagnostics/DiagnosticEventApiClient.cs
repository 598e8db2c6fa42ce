/*
 * Serializes a diagnostic event to JSON and POSTs it to a diagnostic-events endpoint built from a
 * configurable HTTPS base URL. Every outcome becomes a DiagnosticSendResult rather than an
 * exception. SendAsync serializes, SendJsonAsync checks the payload size and resolves the
 * endpoint, and SendRequestAsync sends the request and maps the HTTP status or exception type to a
 * failure code with a retryable flag. The base URL is read again on every send, so a changed
 * setting applies without a new client.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Diagnostics;

namespace ralroto.Services.Diagnostics
{
    internal sealed class DiagnosticEventApiClient
    {
        private const string DefaultBaseUrl = "https://api.example/api/v1";
        private const string EventPath = "diagnostic-events";
        private readonly HttpClient httpClient;
        private readonly Func<string> getBaseUrl;
        private readonly DiagnosticEventSerializer serializer;

        public DiagnosticEventApiClient()
            : this(CreateHttpClient(), GetConfiguredBaseUrl, new DiagnosticEventSerializer())
        {
        }

        /// <summary>
        /// Takes all three collaborators directly; none of them may be null.
        /// </summary>
        internal DiagnosticEventApiClient(
            HttpClient httpClient,
            Func<string> getBaseUrl,
            DiagnosticEventSerializer serializer)
        {
            this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            this.getBaseUrl = getBaseUrl ?? throw new ArgumentNullException(nameof(getBaseUrl));
            this.serializer = serializer ?? throw new ArgumentNullException(nameof(serializer));
        }

        public Task<DiagnosticSendResult> SendAsync(
            DiagnosticEvent diagnosticEvent,
            CancellationToken cancellationToken)
        {
            // Only serialization can fail synchronously here. Such a failure is not retryable,
            // because the same event would fail the same way again.
            try
            {
                return SendJsonAsync(serializer.Serialize(diagnosticEvent), cancellationToken);
            }
            catch (Exception exception)
            {
                Trace.TraceWarning(
                    "[DIAGAPI-001] Could not serialize diagnostic event: " +
                    exception.GetType().Name + ".");
                return Task.FromResult(
                    DiagnosticSendResult.Failure("SERIALIZATION_ERROR", retryable: false));
            }
        }

        internal async Task<DiagnosticSendResult> SendJsonAsync(
            string json,
            CancellationToken cancellationToken)
        {
            // Size is checked before the endpoint, so an invalid or oversized payload is dropped
            // as non-retryable even when the URL setting is also broken.
            if (!DiagnosticEventSerializer.IsWithinSizeLimit(json))
            {
                Trace.TraceWarning("[DIAGAPI-002] Diagnostic event payload is invalid or too large.");
                return DiagnosticSendResult.Failure("PAYLOAD_INVALID", retryable: false);
            }

            Uri endpoint;
            if (!TryGetEndpoint(out endpoint))
            {
                // Retryable because the payload was acceptable; only the configured URL was
                // unusable.
                return DiagnosticSendResult.Failure("ENDPOINT_INVALID", retryable: true);
            }

            return await SendRequestAsync(endpoint, json, cancellationToken).ConfigureAwait(false);
        }

        private async Task<DiagnosticSendResult> SendRequestAsync(
            Uri endpoint,
            string json,
            CancellationToken cancellationToken)
        {
            try
            {
                using (HttpRequestMessage request = CreateRequest(endpoint, json))
                using (HttpResponseMessage response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    // Any 2xx status counts as success, and the response body is never read.
                    return response.IsSuccessStatusCode
                        ? DiagnosticSendResult.Success()
                        : CreateHttpFailure(response.StatusCode);
                }
            }
            catch (OperationCanceledException)
            {
                // Covers both the 15-second client timeout and cancellation through the caller's
                // token. Both are reported as REQUEST_TIMEOUT and are retryable.
                Trace.TraceWarning("[DIAGAPI-003] Diagnostic event request timed out.");
                return DiagnosticSendResult.Failure("REQUEST_TIMEOUT", retryable: true);
            }
            catch (HttpRequestException)
            {
                // Connection, name-resolution and TLS failures arrive as HttpRequestException and
                // are retryable.
                Trace.TraceWarning("[DIAGAPI-004] Diagnostic event network request failed.");
                return DiagnosticSendResult.Failure("NETWORK_ERROR", retryable: true);
            }
            catch (Exception exception)
            {
                // Any other exception is traced by type name only and marked non-retryable.
                return CreateUnexpectedFailure(exception);
            }
        }

        private static DiagnosticSendResult CreateHttpFailure(HttpStatusCode statusCode)
        {
            int code = (int)statusCode;
            // Only 400, 413 and 422 are final, since the same payload would be refused again.
            // Every other failing status is retryable: 503, 401 or 404 give true, while 413 gives
            // false.
            bool retryable = code != (int)HttpStatusCode.BadRequest &&
                code != (int)HttpStatusCode.RequestEntityTooLarge &&
                code != 422;
            Trace.TraceWarning("[DIAGAPI-005] Diagnostic endpoint returned HTTP " + code + ".");
            return DiagnosticSendResult.Failure("HTTP_ERROR", retryable);
        }

        private static DiagnosticSendResult CreateUnexpectedFailure(Exception exception)
        {
            Trace.TraceWarning(
                "[DIAGAPI-006] Unexpected diagnostic event failure: " +
                exception.GetType().Name + ".");
            return DiagnosticSendResult.Failure("UNEXPECTED_ERROR", retryable: false);
        }

        private static HttpRequestMessage CreateRequest(Uri endpoint, string json)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            return request;
        }

        private bool TryGetEndpoint(out Uri endpoint)
        {
            endpoint = null;
            try
            {
                string baseUrl = getBaseUrl();
                if (string.IsNullOrWhiteSpace(baseUrl))
                {
                    baseUrl = DefaultBaseUrl;
                }

                // Trailing slashes are trimmed so exactly one '/' joins base and path. A base
                // ending in 'v1/' or in 'v1' both yield '.../v1/diagnostic-events'.
                string apiUrl = baseUrl.TrimEnd('/') + "/" + EventPath;
                Uri candidate;
                // Relative URLs and any scheme other than https are rejected, so a plain-http
                // setting leaves the event unsent with ENDPOINT_INVALID.
                if (!Uri.TryCreate(apiUrl, UriKind.Absolute, out candidate) ||
                    candidate.Scheme != Uri.UriSchemeHttps)
                {
                    Trace.TraceWarning("[DIAGAPI-007] Diagnostic endpoint URL is invalid.");
                    return false;
                }

                endpoint = candidate;
                return true;
            }
            catch (Exception exception)
            {
                // A settings lookup that throws is treated like an invalid URL instead of reaching
                // the caller.
                Trace.TraceWarning(
                    "[DIAGAPI-008] Could not read diagnostic endpoint: " +
                    exception.GetType().Name + ".");
                return false;
            }
        }

        private static HttpClient CreateHttpClient()
        {
            // OR-ing adds TLS 1.2 to the process-wide protocol set and keeps every protocol
            // already enabled. The change affects all ServicePointManager connections in the
            // process.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            // The 15-second timeout bounds each send. When it fires, it shows up as the
            // OperationCanceledException handled in SendRequestAsync.
            return new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        }

        private static string GetConfiguredBaseUrl()
        {
            return Properties.Settings.Default.diagnostics_api_base_url;
        }
    }
}
