/*
 * Holds a fixed set of preference definitions in insertion order, with an ordinal index by key. It
 * answers key lookups, filtered and searched listings, and group summaries with per-group counts.
 * GetCatalog lazily builds one shared instance for system options and one for document properties,
 * taking their definitions from the two catalog classes. Every listing first applies the
 * SolidWorksPreferenceFilter, then narrows by group and search text.
 */
using System;
using System.Collections.Generic;
using ralroto.Models.SolidWorks.Preferences;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal sealed class SolidWorksPreferenceCatalog
    {
        /// <summary>
        /// Guards the lazy creation of both cached catalogs, so concurrent first calls build at
        /// most one instance per scope.
        /// </summary>
        private static readonly object CatalogLock = new object();
        private static SolidWorksPreferenceCatalog systemOptions;
        private static SolidWorksPreferenceCatalog documentProperties;

        /// <summary>
        /// The list keeps insertion order for GetDefinitions and GetGroups. The dictionary serves
        /// GetDefinition, and the two always hold the same entries.
        /// </summary>
        private readonly List<SolidWorksPreferenceDefinition> definitions;
        private readonly Dictionary<string, SolidWorksPreferenceDefinition> definitionsByKey;

        public SolidWorksPreferenceCatalog(IEnumerable<SolidWorksPreferenceDefinition> items)
        {
            definitions = new List<SolidWorksPreferenceDefinition>();
            // Key lookup is case-sensitive, while group and search filtering below ignore case.
            definitionsByKey = new Dictionary<string, SolidWorksPreferenceDefinition>(StringComparer.Ordinal);
            AddDefinitions(items);
        }

        private void AddDefinitions(IEnumerable<SolidWorksPreferenceDefinition> items)
        {
            // A null sequence produces an empty catalog with Count 0.
            if (items == null)
            {
                return;
            }

            foreach (SolidWorksPreferenceDefinition definition in items)
            {
                // Null definitions and definitions with empty keys are dropped silently and do not
                // count toward Count.
                if (definition == null || definition.Key.Length == 0)
                {
                    continue;
                }

                // A duplicate aborts the constructor. In GetCatalog the static field is assigned
                // only after construction succeeds, so it stays null and the next call tries
                // again.
                if (definitionsByKey.ContainsKey(definition.Key))
                {
                    throw new InvalidOperationException("Duplicate SolidWorks preference key: " + definition.Key);
                }

                // Both collections are updated together so the list and the dictionary never
                // disagree.
                definitionsByKey.Add(definition.Key, definition);
                definitions.Add(definition);
            }
        }

        public int Count
        {
            get { return definitions.Count; }
        }

        public SolidWorksPreferenceDefinition GetDefinition(string key)
        {
            SolidWorksPreferenceDefinition definition;
            // A null key returns null instead of reaching the dictionary, which would throw on a
            // null key.
            return key != null && definitionsByKey.TryGetValue(key, out definition) ? definition : null;
        }

        /// <summary>
        /// Returns a new list on each call, in insertion order, so callers may change it without
        /// affecting the catalog.
        /// </summary>
        public List<SolidWorksPreferenceDefinition> GetDefinitions(
            string group,
            string search,
            SolidWorksPreferenceFilter filter)
        {
            List<SolidWorksPreferenceDefinition> matches = new List<SolidWorksPreferenceDefinition>();

            foreach (SolidWorksPreferenceDefinition definition in definitions)
            {
                if (IsMatching(definition, group, search, filter))
                {
                    matches.Add(definition);
                }
            }

            return matches;
        }

        /// <summary>
        /// Counts only definitions that the filter accepts, so groups with no applicable
        /// definitions are left out. For example, applicable definitions in groups "B", "A", "B"
        /// yield A(1) and B(2).
        /// </summary>
        public List<SolidWorksPreferenceGroup> GetGroups(SolidWorksPreferenceFilter filter)
        {
            List<string> groupNames = new List<string>();
            Dictionary<string, int> groupCounts = new Dictionary<string, int>(StringComparer.Ordinal);

            foreach (SolidWorksPreferenceDefinition definition in definitions)
            {
                if (!filter.IsApplicable(definition))
                {
                    continue;
                }

                // Group names are compared case-sensitively here, so "Labels" and "labels" form
                // separate groups, even though the group filter in IsMatching ignores case.
                if (!groupCounts.ContainsKey(definition.Group))
                {
                    groupCounts.Add(definition.Group, 0);
                    groupNames.Add(definition.Group);
                }

                groupCounts[definition.Group]++;
            }

            return CreateGroups(groupNames, groupCounts);
        }

        private static List<SolidWorksPreferenceGroup> CreateGroups(
            List<string> names,
            Dictionary<string, int> counts)
        {
            // Ordinal sort orders by character code, so uppercase names come before lowercase
            // ones.
            names.Sort(StringComparer.Ordinal);
            List<SolidWorksPreferenceGroup> groups = new List<SolidWorksPreferenceGroup>();

            foreach (string name in names)
            {
                groups.Add(new SolidWorksPreferenceGroup(name, counts[name]));
            }

            return groups;
        }

        private static bool IsMatching(
            SolidWorksPreferenceDefinition definition,
            string group,
            string search,
            SolidWorksPreferenceFilter filter)
        {
            if (!filter.IsApplicable(definition))
            {
                return false;
            }

            // A null or blank group means no group restriction. Otherwise the trimmed group must
            // equal the definition's group, ignoring case.
            if (!string.IsNullOrWhiteSpace(group) &&
                !string.Equals(definition.Group, group.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            return IsMatchingSearch(definition, search);
        }

        private static bool IsMatchingSearch(SolidWorksPreferenceDefinition definition, string search)
        {
            // A blank search matches every definition that passed the earlier checks.
            if (string.IsNullOrWhiteSpace(search))
            {
                return true;
            }

            // Matches a case-insensitive substring in the key, title or group. For example, "
            // labels " trims to "labels" and matches the key
            // "section_view_labels_include_location_labels_for_new_views".
            string value = search.Trim();
            return Contains(definition.Key, value) ||
                   Contains(definition.Title, value) ||
                   Contains(definition.Group, value);
        }

        private static bool Contains(string value, string search)
        {
            return value.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static SolidWorksPreferenceCatalog GetCatalog(SolidWorksPreferenceScope scope)
        {
            lock (CatalogLock)
            {
                // Any scope other than SystemOptions falls through to the document-properties
                // catalog.
                if (scope == SolidWorksPreferenceScope.SystemOptions)
                {
                    return systemOptions ?? (systemOptions = new SolidWorksPreferenceCatalog(
                        SystemOptionsCatalog.GetDefinitions()));
                }

                return documentProperties ?? (documentProperties = new SolidWorksPreferenceCatalog(
                    DocumentPropertiesCatalog.GetDefinitions()));
            }
        }
    }
}
