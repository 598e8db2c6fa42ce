/*
 * Converts dictionaries from a decoded standard-products API response into model objects. Each
 * public Parse method picks its top-level keys and hands the nested dictionaries to the private
 * Read helpers. Those helpers call one another recursively: a standard reads its group and its
 * matching products, and a product reads its group, its own standard, its parameters, variants and
 * hints. A group reads its child groups and passes itself to them as their parent. Every field
 * lookup goes through JsonObjectReader, and the class has no fields, so calls share no state and
 * their order does not matter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Models.StandardProducts;
using ralroto.Services.Chat;

namespace ralroto.Services.StandardProducts
{
    internal sealed class StandardProductApiParser
    {
        public List<StandardProductGroup> ParseGroups(Dictionary<string, object> data)
        {
            // Root groups get a null parent, so the top of each tree has Parent null while every
            // nested group points at the instance that contained it.
            return ReadGroups(JsonObjectReader.GetObjectList(data, "groups"), null);
        }

        public StandardProductSearchResult ParseSearchResult(Dictionary<string, object> data)
        {
            var result = new StandardProductSearchResult();
            foreach (var itemData in JsonObjectReader.GetObjectList(data, "standards"))
            {
                result.Standards.Add(ReadStandard(itemData));
            }

            // Pagination is read from its own object after the list, and ReadPagination raises
            // LastPage to at least 1 even for an empty result.
            result.Pagination = ReadPagination(JsonObjectReader.GetObject(data, "pagination"));
            return result;
        }

        public StandardProductProductsResult ParseProductsResult(Dictionary<string, object> data)
        {
            var result = new StandardProductProductsResult();
            result.Standard = ReadStandard(JsonObjectReader.GetObject(data, "standard"));
            // These filters and columns come from the top level of the response and are kept apart
            // from the ones that each group inside the standard carries.
            result.Filters = ReadFilters(JsonObjectReader.GetObjectList(data, "filters"));
            result.Columns = ReadColumns(JsonObjectReader.GetObjectList(data, "columns"));

            foreach (var itemData in JsonObjectReader.GetObjectList(data, "products"))
            {
                result.Products.Add(ReadProduct(itemData));
            }

            result.Pagination = ReadPagination(JsonObjectReader.GetObject(data, "pagination"));
            return result;
        }

        public StandardProductItem ParseProduct(Dictionary<string, object> data)
        {
            return ReadProduct(JsonObjectReader.GetObject(data, "product"));
        }

        /// <summary>
        /// Groups embedded in a standard or a product have no known parent, so they are read as
        /// roots; their own children still point back to them.
        /// </summary>
        private StandardProductGroup ReadGroup(Dictionary<string, object> data)
        {
            return ReadGroup(data, null);
        }

        private StandardProductGroup ReadGroup(
            Dictionary<string, object> data,
            StandardProductGroup parent)
        {
            var group = new StandardProductGroup
            {
                Id = JsonObjectReader.GetInt(data, "id"),
                Code = JsonObjectReader.GetString(data, "code"),
                Name = JsonObjectReader.GetString(data, "name"),
                ImageUrl = JsonObjectReader.GetString(data, "image_url"),
                Parent = parent,
                Filters = ReadFilters(JsonObjectReader.GetObjectList(data, "filters")),
                Columns = ReadColumns(JsonObjectReader.GetObjectList(data, "columns"))
            };

            // Children are read only after the initializer has built the group, because the
            // finished instance must be passed as their parent; the JSON nesting depth sets the
            // recursion depth here.
            group.Children = ReadGroups(JsonObjectReader.GetObjectList(data, "children"), group);
            return group;
        }

        private List<StandardProductGroup> ReadGroups(
            List<Dictionary<string, object>> items,
            StandardProductGroup parent)
        {
            var result = new List<StandardProductGroup>();
            foreach (var itemData in items)
            {
                result.Add(ReadGroup(itemData, parent));
            }

            return result;
        }

        private List<StandardProductFilter> ReadFilters(List<Dictionary<string, object>> items)
        {
            var result = new List<StandardProductFilter>();
            foreach (var itemData in items)
            {
                result.Add(ReadFilter(itemData));
            }

            return result;
        }

        private StandardProductFilter ReadFilter(Dictionary<string, object> data)
        {
            return new StandardProductFilter
            {
                Key = JsonObjectReader.GetString(data, "key"),
                Label = JsonObjectReader.GetString(data, "label"),
                Type = JsonObjectReader.GetString(data, "type"),
                Unit = JsonObjectReader.GetString(data, "unit"),
                SupportsRange = JsonObjectReader.GetBool(data, "supports_range"),
                Hint = JsonObjectReader.GetString(data, "hint")
            };
        }

        private List<StandardProductColumn> ReadColumns(List<Dictionary<string, object>> items)
        {
            var result = new List<StandardProductColumn>();
            foreach (var itemData in items)
            {
                result.Add(ReadColumn(itemData));
            }

            return result;
        }

        private StandardProductColumn ReadColumn(Dictionary<string, object> data)
        {
            return new StandardProductColumn
            {
                Key = JsonObjectReader.GetString(data, "key"),
                Label = JsonObjectReader.GetString(data, "label"),
                Symbol = JsonObjectReader.GetString(data, "symbol"),
                Type = JsonObjectReader.GetString(data, "type"),
                Unit = JsonObjectReader.GetString(data, "unit"),
                Hint = JsonObjectReader.GetString(data, "hint")
            };
        }

        private StandardProductStandard ReadStandard(Dictionary<string, object> data)
        {
            var standard = CreateStandard(data);
            foreach (var itemData in JsonObjectReader.GetObjectList(data, "matching_products"))
            {
                // ReadProduct reads the product's own nested standard in turn, so recursion
                // continues for as long as the JSON keeps nesting standards and products.
                standard.MatchingProducts.Add(ReadProduct(itemData));
            }

            // The count comes from the server's field rather than from MatchingProducts.Count, so
            // the two are independent values.
            standard.MatchingProductsCount = JsonObjectReader.GetInt(data, "matching_products_count");
            return standard;
        }

        /// <summary>
        /// Builds the scalar fields and the group of a standard; ReadStandard then adds the
        /// matching products to the object returned here.
        /// </summary>
        private StandardProductStandard CreateStandard(Dictionary<string, object> data)
        {
            return new StandardProductStandard
            {
                Id = JsonObjectReader.GetInt(data, "id"),
                Group = ReadGroup(JsonObjectReader.GetObject(data, "group")),
                StandardNumber = JsonObjectReader.GetString(data, "standard_number"),
                FullName = JsonObjectReader.GetString(data, "full_name"),
                Description = JsonObjectReader.GetString(data, "description"),
                IsCurrent = JsonObjectReader.GetBool(data, "is_current"),
                PaidAccess = JsonObjectReader.GetBool(data, "paid_access"),
                IsLocked = JsonObjectReader.GetBool(data, "is_locked"),
                ImageUrl = JsonObjectReader.GetString(data, "image_url"),
                ProductsCount = JsonObjectReader.GetInt(data, "products_count")
            };
        }

        private StandardProductItem ReadProduct(Dictionary<string, object> data)
        {
            return new StandardProductItem
            {
                Id = JsonObjectReader.GetInt(data, "id"),
                Group = ReadGroup(JsonObjectReader.GetObject(data, "group")),
                Standard = ReadStandard(JsonObjectReader.GetObject(data, "standard")),
                Name = JsonObjectReader.GetString(data, "name"),
                ProductCode = JsonObjectReader.GetString(data, "product_code"),
                ImageUrl = JsonObjectReader.GetString(data, "image_url"),
                IsLocked = JsonObjectReader.GetBool(data, "is_locked"),
                Parameters = ReadProductParameters(data),
                Variants = ReadVariants(JsonObjectReader.GetObjectList(data, "variants")),
                DerivedParameterKeys = JsonObjectReader.GetStringList(data, "derived_parameters"),
                ParameterHints = ReadParameterHints(JsonObjectReader.GetObjectList(data, "parameter_hints"))
            };
        }

        /// <summary>
        /// Hints use ordinal, case-sensitive keys. Entries with a blank key or blank hint are
        /// dropped, and a repeated key keeps the last hint: [{key:"d",hint:"a"},{key:"d",hint:"b"}]
        /// gives {"d":"b"}.
        /// </summary>
        private static Dictionary<string, string> ReadParameterHints(List<Dictionary<string, object>> items)
        {
            var result = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var itemData in items)
            {
                var key = JsonObjectReader.GetString(itemData, "key");
                var hint = JsonObjectReader.GetString(itemData, "hint");
                if (!string.IsNullOrWhiteSpace(key) && !string.IsNullOrWhiteSpace(hint))
                {
                    result[key] = hint;
                }
            }

            return result;
        }

        private List<StandardProductVariant> ReadVariants(List<Dictionary<string, object>> items)
        {
            var result = new List<StandardProductVariant>();
            foreach (var itemData in items)
            {
                result.Add(new StandardProductVariant
                {
                    Key = JsonObjectReader.GetString(itemData, "key"),
                    Value = JsonObjectReader.GetString(itemData, "value"),
                    ImageUrl = JsonObjectReader.GetString(itemData, "image_url")
                });
            }

            return result;
        }

        /// <summary>
        /// Takes the whole product dictionary and looks up "parameters" itself, so it can tell the
        /// failure cases apart. A null product, a missing or null entry, or a value that is not an
        /// object (such as a list or a plain string) all give null rather than an empty parameter
        /// set.
        /// </summary>
        private StandardProductParameters ReadProductParameters(Dictionary<string, object> product)
        {
            object parameters;
            if (product == null || !product.TryGetValue("parameters", out parameters) || parameters == null)
            {
                return null;
            }

            var values = parameters as Dictionary<string, object>;
            if (values != null)
            {
                return ReadParameters(values);
            }

            return null;
        }

        private StandardProductParameters ReadParameters(Dictionary<string, object> data)
        {
            var result = new StandardProductParameters
            {
                Unit = JsonObjectReader.GetString(data, "unit")
            };
            // Every entry except "unit" becomes a parameter value, turned into text by
            // GetParameterText; the key test is ordinal, so a key spelled "Unit" is stored as a
            // parameter.
            foreach (var item in data)
            {
                if (item.Key == "unit")
                {
                    continue;
                }

                result.SetValue(item.Key, GetParameterText(item.Value));
            }

            return result;
        }

        private StandardProductPagination ReadPagination(Dictionary<string, object> data)
        {
            var result = new StandardProductPagination
            {
                CurrentPage = JsonObjectReader.GetInt(data, "current_page"),
                PerPage = JsonObjectReader.GetInt(data, "per_page"),
                Total = JsonObjectReader.GetInt(data, "total"),
                LastPage = Math.Max(1, JsonObjectReader.GetInt(data, "last_page"))
            };
            return result;
        }

        /// <summary>
        /// Numbers are formatted with the invariant culture, so a double 2.5 stays "2.5" rather
        /// than "2,5" under a comma-decimal locale. Null becomes an empty string, and values that
        /// are not IFormattable use ToString, so a bool true becomes "True".
        /// </summary>
        private static string GetParameterText(object value)
        {
            if (value == null)
            {
                return "";
            }

            var formattable = value as IFormattable;
            if (formattable != null)
            {
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            }

            return value.ToString();
        }
    }
}
