/*
 * Defines the in-memory shape of the standard-product catalog. A group tree carries filter and
 * column definitions, standards sit in groups, and product items hold string-keyed parameters and
 * variants; paged search and product listings and history entries complete the set. Constructors
 * create empty collections, so new objects hold no null lists. Every collection property still has
 * a public setter, which is why the helper members check for null. StandardProductParameters keeps
 * every parameter as text in one ordinal dictionary, and its decimal properties read and write
 * that same dictionary through fixed keys.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ralroto.Models.StandardProducts
{
    /// <summary>
    /// One node of the group tree. Parent and Children are independent properties, so setting one
    /// does not update the other.
    /// </summary>
    internal sealed class StandardProductGroup
    {
        public StandardProductGroup()
        {
            Children = new List<StandardProductGroup>();
            Filters = new List<StandardProductFilter>();
            Columns = new List<StandardProductColumn>();
        }

        public int Id { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string ImageUrl { get; set; }

        public StandardProductGroup Parent { get; set; }

        public List<StandardProductGroup> Children { get; set; }

        public List<StandardProductFilter> Filters { get; set; }

        public List<StandardProductColumn> Columns { get; set; }

        /// <summary>
        /// False both for a null Children list and for an empty one.
        /// </summary>
        public bool HasChildren => Children != null && Children.Count > 0;
    }

    internal sealed class StandardProductFilter
    {
        public string Key { get; set; }

        public string Label { get; set; }

        public string Type { get; set; }

        public string Unit { get; set; }

        public bool SupportsRange { get; set; }

        public string Hint { get; set; }
    }

    internal sealed class StandardProductColumn
    {
        public string Key { get; set; }

        public string Label { get; set; }

        public string Symbol { get; set; }

        public string Type { get; set; }

        public string Unit { get; set; }

        public string Hint { get; set; }
    }

    /// <summary>
    /// ProductsCount and MatchingProductsCount are stored values, not computed from
    /// MatchingProducts, so they can differ from its Count.
    /// </summary>
    internal sealed class StandardProductStandard
    {
        public StandardProductStandard()
        {
            MatchingProducts = new List<StandardProductItem>();
        }

        public int Id { get; set; }

        public StandardProductGroup Group { get; set; }

        public string StandardNumber { get; set; }

        public string FullName { get; set; }

        public string Description { get; set; }

        public bool IsCurrent { get; set; }

        public bool PaidAccess { get; set; }

        public bool IsLocked { get; set; }

        public string ImageUrl { get; set; }

        public int ProductsCount { get; set; }

        public List<StandardProductItem> MatchingProducts { get; set; }

        public int MatchingProductsCount { get; set; }
    }

    internal sealed class StandardProductVariant
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public string ImageUrl { get; set; }
    }

    internal sealed class StandardProductItem
    {
        public StandardProductItem()
        {
            Variants = new List<StandardProductVariant>();
            DerivedParameterKeys = new List<string>();
            ParameterHints = new Dictionary<string, string>();
        }

        public int Id { get; set; }

        public StandardProductGroup Group { get; set; }

        public StandardProductStandard Standard { get; set; }

        public string Name { get; set; }

        public string ProductCode { get; set; }

        public string ImageUrl { get; set; }

        public bool IsLocked { get; set; }

        public StandardProductParameters Parameters { get; set; }

        public List<StandardProductVariant> Variants { get; set; }

        /// <summary>
        /// Parameter keys whose values are derived from sibling parameters
        /// rather than entered directly.
        /// </summary>
        public List<string> DerivedParameterKeys { get; set; }

        /// <summary>
        /// Optional hint text per parameter key.
        /// </summary>
        public Dictionary<string, string> ParameterHints { get; set; }

        /// <summary>
        /// A null key or a null key list gives false rather than an exception. List.Contains
        /// compares ordinally and case-sensitively, so "Thickness" does not match "thickness".
        /// </summary>
        public bool IsDerivedParameter(string key)
        {
            return key != null
                && DerivedParameterKeys != null
                && DerivedParameterKeys.Contains(key);
        }

        /// <summary>
        /// Returns null, not an empty string, when the key, the map or the entry is missing;
        /// GetValue in StandardProductParameters returns "" instead.
        /// </summary>
        public string GetParameterHint(string key)
        {
            string hint;
            return key != null && ParameterHints != null
                && ParameterHints.TryGetValue(key, out hint)
                ? hint
                : null;
        }
    }

    /// <summary>
    /// Every value lives in Values as text. InnerDiameter, OuterDiameter and Thickness are typed
    /// views over the keys inner_diameter, outer_diameter and thickness, so SetValue("thickness",
    /// "2.5") reads back as Thickness 2.5m.
    /// </summary>
    internal sealed class StandardProductParameters
    {
        public StandardProductParameters()
        {
            // The ordinal comparer makes keys case-sensitive: "Thickness" and "thickness" are
            // separate entries, and only the lowercase one feeds the Thickness property.
            Values = new Dictionary<string, string>(StringComparer.Ordinal);
        }

        public string Unit { get; set; }

        public decimal? InnerDiameter
        {
            get { return GetDecimal("inner_diameter"); }
            set { SetDecimal("inner_diameter", value); }
        }

        public decimal? OuterDiameter
        {
            get { return GetDecimal("outer_diameter"); }
            set { SetDecimal("outer_diameter", value); }
        }

        public decimal? Thickness
        {
            get { return GetDecimal("thickness"); }
            set { SetDecimal("thickness", value); }
        }

        public Dictionary<string, string> Values { get; private set; }

        /// <summary>
        /// A missing key and a null key both give an empty string, which GetDecimal then treats as
        /// no value.
        /// </summary>
        public string GetValue(string key)
        {
            string value;
            return key != null && Values.TryGetValue(key, out value)
                ? value
                : "";
        }

        /// <summary>
        /// Blank keys are ignored without error. A null value is stored as an empty string, so the
        /// key stays present but reads as null through the decimal properties.
        /// </summary>
        public void SetValue(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                return;
            }

            Values[key] = value ?? "";
        }

        /// <summary>
        /// Invariant culture without thousands separators, so "12.5" parses as 12.5 whatever the user
        /// locale; an empty or unparsable value, such as "12,5", gives null.
        /// </summary>
        private decimal? GetDecimal(string key)
        {
            // NumberStyles.Any still allows signs, surrounding whitespace and exponents, so "
            // 1.5E2 " gives 150. "1,000" gives null because thousands separators are taken out of
            // the allowed styles.
            decimal value;
            return decimal.TryParse(
                GetValue(key),
                NumberStyles.Any & ~NumberStyles.AllowThousands,
                CultureInfo.InvariantCulture,
                out value)
                ? value
                : (decimal?)null;
        }

        private void SetDecimal(string key, decimal? value)
        {
            // Setting null removes the key, whereas SetValue(key, null) keeps it as an empty
            // string; both read back as null.
            if (value == null)
            {
                Values.Remove(key);
            }
            else
            {
                // Invariant formatting keeps the decimal's scale, so 12.50m is stored as "12.50"
                // and parses back to 12.50 on any machine locale.
                Values[key] = value.Value.ToString(CultureInfo.InvariantCulture);
            }
        }
    }

    /// <summary>
    /// No relation between the four numbers is computed or enforced here.
    /// </summary>
    internal sealed class StandardProductPagination
    {
        public int CurrentPage { get; set; }

        public int PerPage { get; set; }

        public int Total { get; set; }

        public int LastPage { get; set; }
    }

    internal sealed class StandardProductSearchResult
    {
        public StandardProductSearchResult()
        {
            Standards = new List<StandardProductStandard>();
            Pagination = new StandardProductPagination();
        }

        public List<StandardProductStandard> Standards { get; set; }

        public StandardProductPagination Pagination { get; set; }
    }

    internal sealed class StandardProductProductsResult
    {
        public StandardProductProductsResult()
        {
            Filters = new List<StandardProductFilter>();
            Columns = new List<StandardProductColumn>();
            Products = new List<StandardProductItem>();
            Pagination = new StandardProductPagination();
        }

        public StandardProductStandard Standard { get; set; }

        public List<StandardProductFilter> Filters { get; set; }

        public List<StandardProductColumn> Columns { get; set; }

        public List<StandardProductItem> Products { get; set; }

        public StandardProductPagination Pagination { get; set; }
    }

    internal sealed class StandardProductHistoryEntry
    {
        public int StandardId { get; set; }

        public string StandardNumber { get; set; }

        public string FullName { get; set; }

        public string ImageUrl { get; set; }

        public DateTime LastOpenedUtc { get; set; }

        public int OpeningCount { get; set; }
    }
}
