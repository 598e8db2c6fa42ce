/*
 * Loads the desktop tool catalog, embedded as a resource, and narrows it to tools that run on the
 * desktop. Filter requires schema_version 1. It keeps tools with a non-empty name, a desktop
 * execution target, a desktop category and a non-empty input schema, optionally restricted to the
 * given names. It sorts them by name and rebuilds the catalog with only the categories still in
 * use, each given a tools_count. The private constructor indexes the filtered tools by name into
 * Tools, while Data keeps the rebuilt object.
 */
using System;
using System.Collections;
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
            // ToDictionary throws ArgumentException on duplicate keys, so two kept tools with the
            // same name make construction fail. Empty names never reach this point because
            // IsAllowed drops them.
            Tools = JsonObjectReader.GetObjectList(data, "tools").ToDictionary(
                tool => JsonObjectReader.GetString(tool, "name"), StringComparer.Ordinal);
        }

        public static AutomationCatalog LoadBundled()
        {
            using (Stream stream = typeof(AutomationCatalog).Assembly.GetManifestResourceStream(
                "ralroto.Automation.DesktopToolCatalog.json"))
            {
                if (stream == null) throw new InvalidOperationException("Desktop tool catalog is missing.");
                using (var reader = new StreamReader(stream))
                    return Filter(AutomationJson.Parse(reader.ReadToEnd()), null);
            }
        }

        public static AutomationCatalog Filter(
            Dictionary<string, object> data, IEnumerable<string> supportedNames)
        {
            if (JsonObjectReader.GetInt(data, "schema_version") != 1)
                throw new ArgumentException("Unsupported desktop catalog version.");
            HashSet<string> names = supportedNames == null ? null : new HashSet<string>(supportedNames, StringComparer.Ordinal);
            var categories = GetDesktopCategories(data);
            Dictionary<string, object>[] tools = JsonObjectReader.GetObjectList(data, "tools")
                .Where(tool => IsAllowed(tool, names, categories)).OrderBy(tool => JsonObjectReader.GetString(tool, "name"), StringComparer.Ordinal).ToArray();
            Dictionary<string, object>[] usedCategories = GetUsedCategories(categories, tools);
            return new AutomationCatalog(new Dictionary<string, object>
            {
                { "schema_version", 1 }, { "categories", usedCategories }, { "tools", tools }
            });
        }

        private static Dictionary<string, Dictionary<string, object>> GetDesktopCategories(
            Dictionary<string, object> data)
        {
            // Only categories whose execution_target is "desktop" are indexed by code; duplicate
            // codes among them make ToDictionary throw.
            return JsonObjectReader.GetObjectList(data, "categories")
                .Where(category => JsonObjectReader.GetString(
                    category, "execution_target") == "desktop")
                .ToDictionary(category => JsonObjectReader.GetString(category, "code"), StringComparer.Ordinal);
        }

        private static bool IsAllowed(Dictionary<string, object> tool, HashSet<string> names,
            Dictionary<string, Dictionary<string, object>> categories)
        {
            string name = JsonObjectReader.GetString(tool, "name");
            return name.Length > 0 && (names == null || names.Contains(name))
                && JsonObjectReader.GetString(tool, "execution_target") == "desktop"
                && categories.ContainsKey(JsonObjectReader.GetString(tool, "category"))
                && JsonObjectReader.GetObject(tool, "input_schema").Count > 0;
        }

        private static Dictionary<string, object>[] GetUsedCategories(
            Dictionary<string, Dictionary<string, object>> categories,
            Dictionary<string, object>[] tools)
        {
            var result = new List<Dictionary<string, object>>();
            // Groups follow the name-sorted tool order, so categories appear in the order of their
            // first tool by name. For example, tools "a.open" (files), "b.list" (mail) and
            // "c.save" (files) give files with 2, then mail with 1. Every group key exists in
            // categories because IsAllowed already required it.
            foreach (var group in tools.GroupBy(tool => JsonObjectReader.GetString(tool, "category")))
            {
                // The category is copied so that adding tools_count leaves the source data
                // unchanged.
                var category = new Dictionary<string, object>(categories[group.Key]);
                category["tools_count"] = group.Count();
                result.Add(category);
            }
            return result.ToArray();
        }
    }
}
