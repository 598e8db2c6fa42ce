/*
 * Downloads and parses the add-in catalog. GetCatalogAsync builds the catalog address from the
 * update service base URL. GetCatalogTextAsync then checks that the address uses HTTPS and sends a
 * request built by CreateRequest, with the host version and language, through one shared
 * HttpClient. ReadSuccessTextAsync checks the final address and the status before it returns the
 * body to AddInStoreCatalogParser. Timeouts and HTTP failures are wrapped as AddInStoreException
 * with their own codes, and any AddInStoreException is traced before it is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.AddIns;
using ralroto.Services.Updates;

namespace ralroto.Services.AddIns
{
    internal sealed class AddInStoreClient
    {
        /// <summary>
        /// One lazily created client serves every instance and call, so connections are reused;
        /// CreateHttpClient runs only on first use.
        /// </summary>
        private static readonly Lazy<HttpClient> httpClient = new Lazy<HttpClient>(CreateHttpClient);

        public async Task<IReadOnlyList<AddInStoreItem>> GetCatalogAsync(
            string languageCode, CancellationToken cancellationToken)
        {
            try
            {
                Uri uri = AddInStoreAddress.GetCatalogUri(
                    UpdateApiClient.GetBaseUrl(), 1);
                string json = await GetCatalogTextAsync(uri, languageCode, cancellationToken)
                    .ConfigureAwait(false);
                return AddInStoreCatalogParser.Parse(json);
            }
            catch (AddInStoreException exception)
            {
                // Only AddInStoreException gets a trace line here; a cancellation requested by the
                // caller, and any other exception, propagates without one.
                Trace.TraceWarning("[" + exception.Code + "] " + exception.Message);
                throw;
            }
        }

        internal static HttpRequestMessage CreateRequest(Uri catalogUri, Version hostVersion,
            string languageCode)
        {
            // A null host version is sent as an empty string.
            string value = hostVersion == null ? "" : hostVersion.ToString();
            return UpdateApiClient.CreateRequest(catalogUri, value, languageCode);
        }

        private static async Task<string> GetCatalogTextAsync(Uri uri, string languageCode,
            CancellationToken cancellationToken)
        {
            // The address is checked before any request is built, so a non-HTTPS catalog address
            // never reaches the network.
            if (!AddInStoreAddress.IsAllowed(uri))
                throw new AddInStoreException(
                    "ADDINSTORE-005", "Add-in catalog address must use HTTPS.");
            try
            {
                using (HttpRequestMessage request = CreateRequest(
                    uri, AddInValidationService.GetHostVersion(), languageCode))
                using (HttpResponseMessage response = await httpClient.Value
                    .SendAsync(request, cancellationToken)
                    .ConfigureAwait(false))
                    return await ReadSuccessTextAsync(response).ConfigureAwait(false);
            }
            catch (OperationCanceledException exception)
                when (!cancellationToken.IsCancellationRequested)
            {
                // The filter separates a timeout from cancellation. HttpClient reports its own
                // 20-second timeout as OperationCanceledException while the caller's token is not
                // cancelled, and that case becomes ADDINSTORE-006. If the caller cancelled, the
                // filter is false and the exception propagates as it is.
                throw CreateNetworkException(
                    "ADDINSTORE-006", "Add-in catalog request timed out.", exception);
            }
            catch (HttpRequestException exception)
            {
                throw CreateNetworkException(
                    "ADDINSTORE-007", "Add-in catalog could not be loaded.", exception);
            }
        }

        private static async Task<string> ReadSuccessTextAsync(HttpResponseMessage response)
        {
            // After followed redirects, the request message holds the final address, so a hop from
            // HTTPS to plain HTTP is refused here. A missing request message passes null to
            // IsAllowed.
            if (!AddInStoreAddress.IsAllowed(response.RequestMessage?.RequestUri))
                throw new AddInStoreException(
                    "ADDINSTORE-009",
                    "Add-in catalog was redirected to an address without HTTPS.");
            // For example, a 404 produces "Add-in catalog returned HTTP 404 Not Found.".
            if (!response.IsSuccessStatusCode)
                throw new AddInStoreException("ADDINSTORE-008",
                    "Add-in catalog returned HTTP " + ((int)response.StatusCode)
                    .ToString() + " " + response.ReasonPhrase + ".");
            return await response.Content.ReadAsStringAsync()
                .ConfigureAwait(false);
        }

        private static AddInStoreException CreateNetworkException(
            string code, string message, Exception exception)
        {
            // Uses the inner exception's message when there is one, otherwise the outer one, and
            // appends it after the fixed text.
            string detail = exception.InnerException != null
                ? exception.InnerException.Message : exception.Message;
            return new AddInStoreException(code, message + " " + detail, exception);
        }

        private static HttpClient CreateHttpClient()
        {
            // ORs TLS 1.2 into the process-wide setting rather than replacing it, so protocols
            // that are already enabled stay enabled for every ServicePointManager-based
            // connection.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            return new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        }
    }
}
