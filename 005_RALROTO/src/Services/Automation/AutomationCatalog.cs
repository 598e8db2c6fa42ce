/*
 * Builds the list of desktop tools and their categories from a JSON catalog, either the one
 * embedded in the assembly or supplied data narrowed to a set of names. Filter keeps only valid
 * desktop tools and sorts them by name. It then rebuilds the category list from the categories
 * those tools actually use, adding a tools_count to each. The constructor indexes the kept tools
 * by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ralroto.Services.Chat;

namespace ralroto.Services.Automation
{
    internal sealed class AutomationCatalog
    {
        public Dictionary<string, object> Data { get; private set; }
        public Dictionary<string, Dictionary<string, object>> Tools { get; private set; }

        private AutomationCatalog(Dictionary<string, object> data)
        {
            Data = data;
            // ToDictionary throws ArgumentException if two kept tools share a name.
            Tools = JsonObjectReader.GetObjectList(data, "tools")
                .ToDictionary(
                    tool => JsonObjectReader.GetString(tool, "name"),
                    StringComparer.Ordinal);
        }

        public static AutomationCatalog LoadBundled()
        {
            using (var stream = typeof(AutomationCatalog).Assembly
                .GetManifestResourceStream("ralroto.Automation.DesktopToolCatalog.json"))
            {
                if (stream == null)
                    throw new InvalidOperationException("Desktop tool catalog is missing.");
                using (var reader = new StreamReader(stream))
                    return Filter(AutomationJson.Parse(reader.ReadToEnd()), null);
            }
        }

        public static AutomationCatalog Filter(
            Dictionary<string, object> data,
            IEnumerable<string> supportedNames)
        {
            // A missing or non-numeric schema_version reads as 0 and is rejected like any value
            // other than 1.
            if (JsonObjectReader.GetInt(data, "schema_version") != 1)
                throw new ArgumentException("Unsupported desktop catalog version.");
            var names = supportedNames == null ? null :
                new HashSet<string>(supportedNames, StringComparer.Ordinal);
            var categories = GetDesktopCategories(data);
            var tools = JsonObjectReader.GetObjectList(data, "tools")
                .Where(tool => IsAllowed(tool, names, categories))
                .OrderBy(
                    tool => JsonObjectReader.GetString(tool, "name"),
                    StringComparer.Ordinal)
                .ToArray();
            var usedCategories = GetUsedCategories(categories, tools);
            return new AutomationCatalog(new Dictionary<string, object>
            {
                { "schema_version", 1 },
                { "categories", usedCategories },
                { "tools", tools }
            });
        }

        private static Dictionary<string, Dictionary<string, object>>
            GetDesktopCategories(Dictionary<string, object> data)
        {
            // Only categories whose execution_target is desktop are kept, keyed by code; a
            // repeated code makes ToDictionary throw.
            return JsonObjectReader.GetObjectList(data, "categories")
                .Where(category =>
                    JsonObjectReader.GetString(category, "execution_target") ==
                    "desktop")
                .ToDictionary(
                    category => JsonObjectReader.GetString(category, "code"),
                    StringComparer.Ordinal);
        }

        private static bool IsAllowed(
            Dictionary<string, object> tool,
            HashSet<string> names,
            Dictionary<string, Dictionary<string, object>> categories)
        {
            var name = JsonObjectReader.GetString(tool, "name");
            // A tool is dropped when its name is empty, absent from a given name set, not targeted
            // at the desktop, or in a category not kept above.
            if (name.Length == 0 ||
                (names != null && !names.Contains(name)) ||
                JsonObjectReader.GetString(tool, "execution_target") !=
                    "desktop" ||
                !categories.ContainsKey(
                    JsonObjectReader.GetString(tool, "category")))
                return false;
            // An input_schema that is missing or not an object reads as empty, which also drops
            // the tool.
            return JsonObjectReader.GetObject(tool, "input_schema").Count > 0;
        }

        private static Dictionary<string, object>[] GetUsedCategories(
            Dictionary<string, Dictionary<string, object>> categories,
            Dictionary<string, object>[] tools)
        {
            var result = new List<Dictionary<string, object>>();
            // Groups appear in order of their first tool in the name-sorted list. For tools a
            // (category X), b (Y) and c (X), the result is X with tools_count 2, then Y with 1;
            // categories without kept tools are left out.
            foreach (var group in tools.GroupBy(
                tool => JsonObjectReader.GetString(tool, "category")))
            {
                // The category is copied before tools_count is added, so the input data is not
                // changed; the lookup cannot miss because IsAllowed required the category.
                var value = new Dictionary<string, object>(
                    categories[group.Key]);
                value["tools_count"] = group.Count();
                result.Add(value);
            }
            return result.ToArray();
        }
    }
}
