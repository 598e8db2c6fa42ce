/*
 * Wraps HTTP GET calls to a JSON catalog API for standard product groups, standards, products,
 * material catalogs and images, and reports network, cancellation and HTTP failures as error
 * results with a status, code and message. Each public JSON method builds a relative path, often
 * with a query string from the builder, and passes it to GetJsonAsync together with a parser
 * delegate. GetJsonAsync builds an absolute URI with the current locale, adds the JSON accept
 * header and bearer authorization from the stored session, sends the request, and then either
 * parses the envelope's "data" object or maps its "error" object. The material catalog is fetched
 * page by page and merged into one catalog that is presented as a single page. One HttpClient
 * serves every request and is released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using ralroto.Models.Chat;
using ralroto.Models.Materials;
using ralroto.Models.StandardProducts;
using ralroto.Properties;
using ralroto.Services.Account;
using ralroto.Services.Chat;
using ralroto.Services.Localization;
using ralroto.Services.Materials;

namespace ralroto.Services.StandardProducts
{
    internal sealed class StandardProductApiClient : IDisposable
    {
        /// <summary>
        /// Shared by all requests and owned by this instance, which disposes it in Dispose.
        /// </summary>
        private readonly HttpClient httpClient;
        private readonly JavaScriptSerializer serializer = ChatJsonSerializer.Create();
        private readonly StandardProductApiParser parser = new StandardProductApiParser();
        private readonly SolidWorksMaterialApiParser materialParser = new SolidWorksMaterialApiParser();
        private readonly StandardProductQueryStringBuilder queryBuilder = new StandardProductQueryStringBuilder();
        private readonly ChatSessionStorage sessionStorage = new ChatSessionStorage();

        public StandardProductApiClient()
        {
            ChatTransportSecurity.SetTls12();
            httpClient = new HttpClient();
            // When this timeout expires, HttpClient throws a TaskCanceledException, which is an
            // OperationCanceledException, so GetJsonAsync reports it as REQUEST_CANCELLED rather
            // than NETWORK_ERROR.
            httpClient.Timeout = TimeSpan.FromSeconds(30);
        }

        public Task<StandardProductApiResult<List<StandardProductGroup>>> GetGroupsAsync(CancellationToken cancellationToken)
        {
            return GetJsonAsync(
                "standard-products/groups",
                parser.ParseGroups,
                cancellationToken);
        }

        public Task<StandardProductApiResult<StandardProductSearchResult>> GetRandomStandardsAsync(
            StandardProductQuery query,
            CancellationToken cancellationToken)
        {
            string path = "standard-products/standards/random" + queryBuilder.BuildStandardsQuery(query);
            return GetJsonAsync(path, parser.ParseSearchResult, cancellationToken);
        }

        public Task<StandardProductApiResult<StandardProductSearchResult>> SearchStandardsAsync(
            StandardProductQuery query,
            CancellationToken cancellationToken)
        {
            string path = "standard-products/standards" + queryBuilder.BuildStandardsQuery(query);
            return GetJsonAsync(path, parser.ParseSearchResult, cancellationToken);
        }

        public Task<StandardProductApiResult<StandardProductProductsResult>> GetProductsAsync(
            int standardId,
            StandardProductQuery query,
            CancellationToken cancellationToken)
        {
            // For example, standardId 42 gives "standard-products/standards/42/products" followed
            // by the query string built from the query object.
            string path = "standard-products/standards/" + standardId.ToString() +
                "/products" + queryBuilder.BuildProductsQuery(query);
            return GetJsonAsync(path, parser.ParseProductsResult, cancellationToken);
        }

        public Task<StandardProductApiResult<StandardProductItem>> GetProductAsync(int productId, CancellationToken cancellationToken)
        {
            return GetJsonAsync(
                "standard-products/" + productId.ToString(),
                parser.ParseProduct,
                cancellationToken);
        }

        /// <summary>
        /// Requests at most 100 pages of 200 materials each. Any failed page returns that page's
        /// error, and the pages already merged are discarded. The loop stops once the page number
        /// reaches the LastPage reported by the most recently merged page. For example, LastPage 3
        /// means pages 1, 2 and 3 are requested and all of their materials end up in one catalog.
        /// </summary>
        public async Task<StandardProductApiResult<SolidWorksMaterialCatalog>> GetSolidWorksMaterialsAsync(
            string purpose,
            CancellationToken cancellationToken)
        {
            SolidWorksMaterialCatalog catalog = new SolidWorksMaterialCatalog();
            int statusCode = 200;
            for (int page = 1; page <= 100; page++)
            {
                StandardProductApiResult<SolidWorksMaterialCatalog> response =
                    await GetSolidWorksMaterialPageAsync(purpose, page, cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessful)
                {
                    return response;
                }

                // The returned status is the one from the last successful page.
                statusCode = response.StatusCode;
                MergeMaterialPage(catalog, response.Value, page == 1);
                if (page >= catalog.Pagination.LastPage)
                {
                    return CreateCatalogResult(statusCode, catalog);
                }
            }

            // This is reached only when page 100 still reported a LastPage above 100.
            return StandardProductApiResult<SolidWorksMaterialCatalog>.Error(
                statusCode,
                "MATERIAL_PAGE_LIMIT",
                "The material catalog contains too many pages.");
        }

        /// <summary>
        /// A null or blank URL returns IMAGE_URL_EMPTY without sending a request. Any exception,
        /// including cancellation, becomes IMAGE_LOAD_FAILED with status 0 and the exception
        /// message.
        /// </summary>
        public async Task<StandardProductApiResult<byte[]>> GetImageBytesAsync(string imageUrl, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(imageUrl))
            {
                return StandardProductApiResult<byte[]>.Error(0, "IMAGE_URL_EMPTY", "Image URL is empty.");
            }

            try
            {
                return await DownloadImageAsync(imageUrl, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return StandardProductApiResult<byte[]>.Error(0, "IMAGE_LOAD_FAILED", ex.Message);
            }
        }

        public void Dispose()
        {
            httpClient.Dispose();
        }

        private Task<StandardProductApiResult<SolidWorksMaterialCatalog>> GetSolidWorksMaterialPageAsync(
            string purpose,
            int page,
            CancellationToken cancellationToken)
        {
            // For example, page 2 with purpose " steel " gives
            // "solidworks-materials?page=2&per_page=200&purpose=steel". Because a '?' is already
            // present, BuildUri later appends "&locale=..." to it.
            string path = "solidworks-materials?page=" + page.ToString() +
                "&per_page=200";
            if (!string.IsNullOrWhiteSpace(purpose))
            {
                path += "&purpose=" + Uri.EscapeDataString(purpose.Trim());
            }

            return GetJsonAsync(path, materialParser.ParseCatalog, cancellationToken);
        }

        /// <summary>
        /// Groups and Purposes are taken only from the first page, while materials from every page
        /// are appended. Pagination is replaced on each call, so the loop always reads the LastPage
        /// value of the latest page.
        /// </summary>
        private static void MergeMaterialPage(
            SolidWorksMaterialCatalog catalog,
            SolidWorksMaterialCatalog page,
            bool isFirstPage)
        {
            page = page ?? new SolidWorksMaterialCatalog();
            if (isFirstPage)
            {
                catalog.Groups = page.Groups ?? new List<SolidWorksMaterialGroup>();
                catalog.Purposes = page.Purposes ?? new List<SolidWorksMaterialPurpose>();
            }

            if (page.Materials != null)
            {
                catalog.Materials.AddRange(page.Materials);
            }

            catalog.Pagination = page.Pagination ?? new SolidWorksMaterialPagination();
        }

        /// <summary>
        /// Rewrites the pagination so the merged catalog looks like a single page holding every
        /// material. For example, 450 materials from three pages give CurrentPage 1, PerPage 450,
        /// Total 450 and LastPage 1.
        /// </summary>
        private static StandardProductApiResult<SolidWorksMaterialCatalog> CreateCatalogResult(
            int statusCode,
            SolidWorksMaterialCatalog catalog)
        {
            catalog.Pagination.CurrentPage = 1;
            catalog.Pagination.PerPage = catalog.Materials.Count;
            catalog.Pagination.Total = catalog.Materials.Count;
            catalog.Pagination.LastPage = 1;
            return StandardProductApiResult<SolidWorksMaterialCatalog>.Success(statusCode, catalog);
        }

        /// <summary>
        /// The request and response are disposed only after the body has been parsed. Cancellation
        /// through the token or through the client timeout gives REQUEST_CANCELLED. Any other
        /// exception, including one thrown by the parse delegate, gives NETWORK_ERROR with status
        /// 0.
        /// </summary>
        private async Task<StandardProductApiResult<T>> GetJsonAsync<T>(
            string path,
            Func<Dictionary<string, object>, T> parse,
            CancellationToken cancellationToken)
        {
            try
            {
                using (HttpRequestMessage request = CreateGetRequest(path))
                using (HttpResponseMessage response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    return await CreateResultAsync(response, parse).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                return StandardProductApiResult<T>.Error(0, "REQUEST_CANCELLED", "Request was cancelled.");
            }
            catch (Exception ex)
            {
                return StandardProductApiResult<T>.Error(0, "NETWORK_ERROR", ex.Message);
            }
        }

        /// <summary>
        /// On a non-success status the body is not read; only the status code and reason phrase are
        /// returned. Unlike JSON requests, image requests carry no Accept header and no locale.
        /// </summary>
        private async Task<StandardProductApiResult<byte[]>> DownloadImageAsync(string imageUrl, CancellationToken cancellationToken)
        {
            using (HttpRequestMessage request = CreateImageRequest(imageUrl))
            using (HttpResponseMessage response = await httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false))
            {
                if (!response.IsSuccessStatusCode)
                {
                    return StandardProductApiResult<byte[]>.Error((int)response.StatusCode, "IMAGE_HTTP_ERROR", response.ReasonPhrase);
                }

                byte[] bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                return StandardProductApiResult<byte[]>.Success((int)response.StatusCode, bytes);
            }
        }

        private HttpRequestMessage CreateGetRequest(string path)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, BuildUri(path));
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            SetAuthorization(request);
            return request;
        }

        private HttpRequestMessage CreateImageRequest(string imageUrl)
        {
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, BuildImageUri(imageUrl));
            SetAuthorization(request);
            return request;
        }

        private void SetAuthorization(HttpRequestMessage request)
        {
            // The session is loaded again for every request instead of being cached in this class,
            // and the API base URL is passed along with it.
            SessionBearerAuthorization.SetForApiHost(request, sessionStorage.Load(), GetBaseUrl());
        }

        /// <summary>
        /// Trimming the slashes on both sides means exactly one slash joins the base and the path.
        /// For example, ".../api/v1/" and "/standard-products/groups" give
        /// ".../api/v1/standard-products/groups", to which the locale is then added.
        /// </summary>
        private static Uri BuildUri(string path)
        {
            string baseUrl = GetBaseUrl().TrimEnd('/');
            string cleanPath = (path ?? "").TrimStart('/');
            string pathWithLocale = AddLocale(cleanPath);
            return new Uri(baseUrl + "/" + pathWithLocale);
        }

        /// <summary>
        /// If there is no current language or its culture name is blank, the path is returned
        /// unchanged. Otherwise "locale=" is appended with '?' or '&amp;', depending on whether a
        /// query is already present. For example, "standard-products/groups" with culture "de-DE"
        /// becomes "standard-products/groups?locale=de-DE".
        /// </summary>
        private static string AddLocale(string path)
        {
            string locale = LocalizationService.Current.CurrentLanguage == null
                ? ""
                : LocalizationService.Current.CurrentLanguage.CultureName;
            if (string.IsNullOrWhiteSpace(locale))
            {
                return path;
            }

            string separator = path.IndexOf('?') >= 0 ? "&" : "?";
            return path + separator + "locale=" + Uri.EscapeDataString(locale);
        }

        private static Uri BuildImageUri(string imageUrl)
        {
            Uri absoluteUri;
            if (Uri.TryCreate(imageUrl, UriKind.Absolute, out absoluteUri))
            {
                return absoluteUri;
            }

            // The trailing slash matters, because relative resolution replaces the last segment of
            // a base that lacks one. Without it, "v1" would be lost.
            Uri baseUri = new Uri(GetBaseUrl().TrimEnd('/') + "/");
            if ((imageUrl ?? "").StartsWith("/", StringComparison.Ordinal))
            {
                return new Uri(baseUri.GetLeftPart(UriPartial.Authority) + imageUrl);
            }

            return new Uri(baseUri, imageUrl ?? "");
        }

        private static string GetBaseUrl()
        {
            string configured = Settings.Default.chat_api_base_url;
            // Blank or missing settings fall back to the built-in default base URL.
            return string.IsNullOrWhiteSpace(configured) ? "https://catalog-service.example/api/v1" : configured;
        }

        private async Task<StandardProductApiResult<T>> CreateResultAsync<T>(
            HttpResponseMessage response,
            Func<Dictionary<string, object>, T> parse)
        {
            // The body is read and deserialized before the status check, so the success branch and
            // the error branch both use the same envelope.
            string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            Dictionary<string, object> envelope = DeserializeObject(body);
            if (response.IsSuccessStatusCode)
            {
                return StandardProductApiResult<T>.Success((int)response.StatusCode, parse(JsonObjectReader.GetObject(envelope, "data")));
            }

            return CreateErrorResult<T>(response, envelope);
        }

        private StandardProductApiResult<T> CreateErrorResult<T>(
            HttpResponseMessage response,
            Dictionary<string, object> envelope)
        {
            Dictionary<string, object> error = JsonObjectReader.GetObject(envelope, "error");
            string code = JsonObjectReader.GetString(error, "code");
            string message = JsonObjectReader.GetString(error, "message");
            // An empty error message falls back to the HTTP reason phrase, for example "Not Found"
            // for a 404.
            if (message.Length == 0)
            {
                message = response.ReasonPhrase;
            }

            return StandardProductApiResult<T>.Error((int)response.StatusCode, code, message);
        }

        /// <summary>
        /// A blank body, or malformed JSON (which makes JavaScriptSerializer throw
        /// ArgumentException), yields an empty dictionary. The HTTP status then still decides
        /// whether the result is a success or an error.
        /// </summary>
        private Dictionary<string, object> DeserializeObject(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                return new Dictionary<string, object>();
            }

            try
            {
                return JsonObjectReader.ToObject(serializer.DeserializeObject(body));
            }
            catch (ArgumentException)
            {
                return new Dictionary<string, object>();
            }
        }
    }
}
