/*
 * Works out which catalog standard a replacement target belongs to, and which page of that
 * standard's group listing contains it, by calling the API client. A target with a positive
 * StandardId is resolved by fetching one product of that standard and reading the standard from
 * the response. Otherwise, search text is derived from the part's file name, search results are
 * paged through sorted by name, and StandardNumberMatcher picks the match. FindGroupPageAsync is
 * separate and pages through a standard's group until the standard appears. Client errors are
 * passed on through ToError rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.StandardProducts
{
    internal sealed class StandardProductReplacementCatalogService
    {
        /// <summary>
        /// These limits bound the number of requests: a name search scans at most 10 × 100 = 1000
        /// standards, and a group lookup reads at most 20 pages.
        /// </summary>
        private const int SearchPerPage = 100;
        private const int MaximumSearchPages = 10;
        private const int MaximumGroupPages = 20;
        /// <summary>
        /// Search text shorter than this returns success with status 0 and a null standard, without
        /// sending any request.
        /// </summary>
        private const int MinimumSearchTextLength = 3;
        private const string NameSort = "name_asc";

        private readonly StandardProductApiClient apiClient;

        public StandardProductReplacementCatalogService(StandardProductApiClient apiClient)
        {
            this.apiClient = apiClient ?? throw new ArgumentNullException(nameof(apiClient));
        }

        /// <summary>
        /// A null target throws. A StandardId of zero or less is treated as unknown, so the
        /// standard is searched for by the part's file name without its extension; for example,
        /// "DIN 912 M8x20.sldprt" gives "DIN 912 M8x20".
        /// </summary>
        public Task<StandardProductApiResult<StandardProductStandard>> FindStandardAsync(
            StandardProductReplacementTarget target,
            CancellationToken cancellationToken)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            if (target.StandardId <= 0)
            {
                return FindStandardByPartNameAsync(Path.GetFileNameWithoutExtension(target.PartPath), cancellationToken);
            }

            return GetStandardAsync(target.StandardId, cancellationToken);
        }

        /// <summary>
        /// Returns false for a null product, a null standard or an id that is not positive, so an
        /// unknown id never counts as a match.
        /// </summary>
        public static bool IsSameStandard(StandardProductItem product, int standardId)
        {
            return product != null && product.Standard != null && standardId > 0 && product.Standard.Id == standardId;
        }

        /// <summary>
        /// Only one product (page 1, one per page) is requested, just to read the standard details
        /// carried in the products response. A null Value still gives success, with a null
        /// standard.
        /// </summary>
        private async Task<StandardProductApiResult<StandardProductStandard>> GetStandardAsync(
            int standardId,
            CancellationToken cancellationToken)
        {
            StandardProductApiResult<StandardProductProductsResult> result =
                await apiClient.GetProductsAsync(
                    standardId,
                    new StandardProductQuery { Page = 1, PerPage = 1 },
                    cancellationToken).ConfigureAwait(false);
            if (!result.IsSuccessful)
            {
                return result.ToError<StandardProductStandard>();
            }

            StandardProductStandard standard = result.Value == null ? null : result.Value.Standard;
            return StandardProductApiResult<StandardProductStandard>.Success(result.StatusCode, standard);
        }

        private async Task<StandardProductApiResult<StandardProductStandard>> FindStandardByPartNameAsync(
            string partName,
            CancellationToken cancellationToken)
        {
            string searchText = StandardNumberMatcher.GetSearchText(partName);
            if (searchText.Length < MinimumSearchTextLength)
            {
                return StandardProductApiResult<StandardProductStandard>.Success(0, null);
            }

            StandardProductApiResult<List<StandardProductStandard>> searchResult =
                await SearchAllStandardsAsync(searchText, cancellationToken).ConfigureAwait(false);
            if (!searchResult.IsSuccessful)
            {
                return searchResult.ToError<StandardProductStandard>();
            }

            // The matcher receives the full part name, not the shortened search text.
            StandardProductStandard selected = StandardNumberMatcher.FindStandard(partName, searchResult.Value);
            return StandardProductApiResult<StandardProductStandard>.Success(searchResult.StatusCode, selected);
        }

        /// <summary>
        /// Stops at the reported LastPage or after 10 pages. A failed page discards everything
        /// gathered so far. The returned status comes from the last page read.
        /// </summary>
        private async Task<StandardProductApiResult<List<StandardProductStandard>>> SearchAllStandardsAsync(
            string searchText,
            CancellationToken cancellationToken)
        {
            List<StandardProductStandard> standards = new List<StandardProductStandard>();
            int statusCode = 0;
            for (int page = 1; page <= MaximumSearchPages; page++)
            {
                StandardProductQuery query = new StandardProductQuery
                {
                    QueryText = searchText,
                    Sort = NameSort,
                    Page = page,
                    PerPage = SearchPerPage
                };
                StandardProductApiResult<StandardProductSearchResult> response =
                    await apiClient.SearchStandardsAsync(query, cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessful)
                {
                    return response.ToError<List<StandardProductStandard>>();
                }

                statusCode = response.StatusCode;
                standards.AddRange(GetStandards(response.Value));
                if (page >= GetLastPage(response.Value))
                {
                    break;
                }
            }

            return StandardProductApiResult<List<StandardProductStandard>>.Success(statusCode, standards);
        }

        /// <summary>
        /// Returns the first response whose standards include standard.Id, or the first failed
        /// response. If neither occurs within the reported LastPage or 20 pages, it falls back to
        /// the page 1 result. For example, a standard on page 3 of 5 leads to pages 1 to 3 being
        /// requested and page 3 being returned.
        /// </summary>
        public async Task<StandardProductApiResult<StandardProductSearchResult>> FindGroupPageAsync(
            StandardProductStandard standard,
            int perPage,
            CancellationToken cancellationToken)
        {
            StandardProductApiResult<StandardProductSearchResult> firstPage = null;
            for (int page = 1; page <= MaximumGroupPages; page++)
            {
                StandardProductApiResult<StandardProductSearchResult> response =
                    await apiClient.SearchStandardsAsync(
                        CreateGroupQuery(standard, page, perPage),
                        cancellationToken).ConfigureAwait(false);
                if (!response.IsSuccessful || ContainsStandard(response.Value, standard.Id))
                {
                    return response;
                }

                firstPage = firstPage ?? response;
                if (page >= GetLastPage(response.Value))
                {
                    break;
                }
            }

            return firstPage;
        }

        private static StandardProductQuery CreateGroupQuery(
            StandardProductStandard standard,
            int page,
            int perPage)
        {
            return new StandardProductQuery
            {
                GroupCode = standard.Group == null ? "" : standard.Group.Code,
                Sort = NameSort,
                Page = page,
                PerPage = perPage
            };
        }

        private static bool ContainsStandard(StandardProductSearchResult result, int standardId)
        {
            return GetStandards(result).Any(delegate(StandardProductStandard standard)
            {
                return standard != null && standard.Id == standardId;
            });
        }

        private static List<StandardProductStandard> GetStandards(StandardProductSearchResult result)
        {
            return result == null || result.Standards == null
                ? new List<StandardProductStandard>()
                : result.Standards;
        }

        /// <summary>
        /// A missing result or pagination counts as last page 1, so the calling loops stop after
        /// the current page.
        /// </summary>
        private static int GetLastPage(StandardProductSearchResult result)
        {
            return result == null || result.Pagination == null ? 1 : result.Pagination.LastPage;
        }
    }
}
