/*
 * Looks up localized strings from embedded .resources files, one per culture, reading each file at
 * most once and caching its strings by culture name. A lookup walks from the requested culture
 * through its parents, then tries the neutral file. It returns the caller's fallback only when no
 * level has a non-empty value. The cache is guarded by a lock, so several threads may share one
 * instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Resources;

namespace Ralroto.SolidWorksAddIn.Localization
{
    internal sealed class AddInTextProvider
    {
        private readonly string baseName;
        private readonly Dictionary<string, Dictionary<string, string>> setsByCulture =
            new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private readonly object syncRoot = new object();

        public AddInTextProvider(string baseName)
        {
            this.baseName = baseName;
        }

        public string GetString(string key, string fallback, CultureInfo culture)
        {
            // For de-AT the loop tries de-AT, then de. The invariant culture has an empty name, so
            // it ends the loop before the neutral lookup below.
            for (CultureInfo candidate = culture;
                 candidate != null && candidate.Name.Length > 0;
                 candidate = candidate.Parent)
            {
                string value = Find(GetSet(candidate.Name), key);
                if (value != null) return value;
                // Stops if a culture is its own parent, so the walk cannot repeat.
                if (candidate.Parent.Name == candidate.Name) break;
            }
            return Find(GetSet(string.Empty), key) ?? fallback;
        }

        private static string Find(Dictionary<string, string> set, string key)
        {
            string value;
            // Empty strings count as missing, so the lookup falls through to the parent culture.
            return set.TryGetValue(key, out value) && value.Length > 0 ? value : null;
        }

        private Dictionary<string, string> GetSet(string cultureName)
        {
            lock (syncRoot)
            {
                Dictionary<string, string> set;
                if (!setsByCulture.TryGetValue(cultureName, out set))
                {
                    // A culture with no resource yields an empty set that is cached too, so the
                    // assembly is not searched again.
                    set = ReadSet(cultureName);
                    setsByCulture[cultureName] = set;
                }
                return set;
            }
        }

        private Dictionary<string, string> ReadSet(string cultureName)
        {
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            // Neutral text is read from baseName.resources, and a culture's text from names such
            // as baseName.de.resources.
            string fileSuffix = cultureName.Length == 0 ? string.Empty : "." + cultureName;
            using (Stream stream = typeof(AddInTextProvider).Assembly.GetManifestResourceStream(
                baseName + fileSuffix + ".resources"))
            {
                if (stream == null) return values;
                using (var reader = new ResourceReader(stream))
                {
                    foreach (DictionaryEntry entry in reader)
                    {
                        var text = entry.Value as string;
                        if (text != null) values[(string)entry.Key] = text;
                    }
                }
            }
            return values;
        }
    }
}
