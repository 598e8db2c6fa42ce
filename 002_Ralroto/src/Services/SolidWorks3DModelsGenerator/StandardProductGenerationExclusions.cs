/*
 * Decides whether a standard product is skipped during model generation by matching its standard
 * number against a fixed set, which currently holds only ISO 10243.
 */
using System;
using System.Collections.Generic;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class StandardProductGenerationExclusions
    {
        private static readonly HashSet<string> ExcludedStandardNumbers =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ISO 10243"
        };

        /// <summary>
        /// A null product, standard or standard number is treated as not excluded.
        /// </summary>
        public static bool IsExcludedProduct(StandardProductItem product)
        {
            StandardProductStandard standard = product == null ? null : product.Standard;
            return IsExcludedStandard(standard == null ? "" : standard.StandardNumber);
        }

        /// <summary>
        /// Surrounding spaces are trimmed and case is ignored, so " iso 10243 " matches; blank
        /// input never matches.
        /// </summary>
        public static bool IsExcludedStandard(string standardNumber)
        {
            string normalized = (standardNumber ?? "").Trim();
            return normalized.Length > 0 && ExcludedStandardNumbers.Contains(normalized);
        }
    }
}
