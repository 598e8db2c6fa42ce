using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;
using ralroto.Models.Updates;
using ralroto.Properties;
using ralroto.Services.Chat;

namespace ralroto.Services.Updates
{
    /// <summary>
    /// Retrieves update manifests from the configured update service.
    /// </summary>
    internal sealed class UpdateApiClient
    {
        private const string DefaultBaseUrl = "https://update-service.example/api/v1";
        private const string VersionPath = "version";
        private const string ApplicationVersionHeader = "X-RALROTO-Version";
        private readonly HttpClient httpClient;
        private readonly UpdateManifestParser parser = new UpdateManifestParser();
        private readonly ChatSessionStorage sessionStorage = new ChatSessionStorage();

        /// <summary>
        /// Initializes the update API client.
        /// </summary>
        public UpdateApiClient()
        {
            // The flag is OR-ed into the process-wide setting, so protocols already enabled stay
            // enabled for every connection in the process.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            httpClient = new HttpClient();
            // If the 20-second timeout is exceeded, HttpClient throws TaskCanceledException.
            // UpdateCheckService catches that as OperationCanceledException and reports it as a
            // cancelled check.
            httpClient.Timeout = TimeSpan.FromSeconds(20);
        }

        /// <summary>
        /// Gets the latest update manifest.
        /// </summary>
        /// <param name="currentVersion">Current installed RALROTO version.</param>
        /// <param name="languageCode">Selected RALROTO language code.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>Update manifest.</returns>
        public async Task<UpdateManifest> GetLatestManifestAsync(
            string currentVersion,
            string languageCode,
            CancellationToken cancellationToken)
        {
            // Both request and response are disposed only after the body has been read and parsed.
            using (var request = CreateAuthenticatedRequest(currentVersion, languageCode))
            using (var response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
            {
                return await CreateManifestAsync(response).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Creates the GET version request from the default update endpoint.
        /// </summary>
        /// <param name="currentVersion">Current installed RALROTO version.</param>
        /// <param name="languageCode">Selected RALROTO language code.</param>
        /// <returns>HTTP request.</returns>
        internal static HttpRequestMessage CreateRequest(string currentVersion, string languageCode)
        {
            return CreateRequest(BuildUri(), currentVersion, languageCode);
        }

        /// <summary>
        /// Creates a GET version request from an endpoint.
        /// </summary>
        /// <param name="uri">Version endpoint.</param>
        /// <param name="currentVersion">Current installed RALROTO version.</param>
        /// <param name="languageCode">Selected RALROTO language code.</param>
        /// <returns>HTTP request.</returns>
        internal static HttpRequestMessage CreateRequest(Uri uri, string currentVersion, string languageCode)
        {
            // Blank version or language values leave out their header instead of sending an empty
            // one.
            var request = new HttpRequestMessage(HttpMethod.Get, uri);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            AddApplicationVersionHeader(request, currentVersion);
            AddLanguageHeader(request, languageCode);
            return request;
        }

        /// <summary>
        /// Creates the GET version request with an optional user bearer token.
        /// </summary>
        /// <param name="currentVersion">Current installed RALROTO version.</param>
        /// <param name="languageCode">Selected RALROTO language code.</param>
        /// <param name="accessToken">Stored service session token.</param>
        /// <returns>HTTP request.</returns>
        internal static HttpRequestMessage CreateRequest(string currentVersion, string languageCode, string accessToken)
        {
            var request = CreateRequest(currentVersion, languageCode);
            AddAuthorizationHeader(request, accessToken);
            return request;
        }

        private HttpRequestMessage CreateAuthenticatedRequest(string currentVersion, string languageCode)
        {
            // The bearer token is sent only while the stored session reports itself valid;
            // otherwise the request goes out anonymous.
            var session = sessionStorage.Load();
            var token = session != null && session.IsValid() ? session.AccessToken : "";
            return CreateRequest(currentVersion, languageCode, token);
        }

        private static void AddAuthorizationHeader(HttpRequestMessage request, string accessToken)
        {
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                return;
            }

            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        }

        private static void AddApplicationVersionHeader(HttpRequestMessage request, string currentVersion)
        {
            if (string.IsNullOrWhiteSpace(currentVersion))
            {
                return;
            }

            // The version header carries the trimmed value. An untrimmed value would reach the
            // server with its surrounding spaces.
            request.Headers.Add(ApplicationVersionHeader, currentVersion.Trim());
        }

        private static void AddLanguageHeader(HttpRequestMessage request, string languageCode)
        {
            if (string.IsNullOrWhiteSpace(languageCode))
            {
                return;
            }

            request.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(languageCode.Trim()));
        }

        private static Uri BuildUri()
        {
            return new Uri(GetBaseUrl().TrimEnd('/') + "/" + VersionPath);
        }

        /// <summary>
        /// Gets the configured update API base URL.
        /// </summary>
        /// <returns>Base URL.</returns>
        internal static string GetBaseUrl()
        {
            var configuredValue = Settings.Default.update_api_base_url;
            // A blank setting falls back to the default. A non-blank value is used as written,
            // without trimming.
            return string.IsNullOrWhiteSpace(configuredValue) ? DefaultBaseUrl : configuredValue;
        }

        private async Task<UpdateManifest> CreateManifestAsync(HttpResponseMessage response)
        {
            // The body is always read. On a non-success status it is discarded, and the error
            // message holds only the status code and reason phrase.
            var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                return parser.Parse(content);
            }

            throw new InvalidOperationException(CreateHttpErrorMessage(response));
        }

        private static string CreateHttpErrorMessage(HttpResponseMessage response)
        {
            return "Update endpoint returned HTTP " + (int)response.StatusCode + " " + response.ReasonPhrase + ".";
        }
    }
}
