/*
 * Reads a SolidWorks document's custom properties, at document level or per configuration, into
 * FilePropertyInfo and FileConfigurationProperties models. GetManager picks the
 * CustomPropertyManager for a configuration name, and GetPropertyNames turns whatever GetNames
 * returns into a list of names. GetProperty then reads each raw value, resolved value and type
 * name, using FilePropertyCatalog for the type. GetConfigurations repeats this for each
 * configuration and marks the active one. A null document or manager yields empty name lists
 * rather than an exception.
 */
using System.Collections;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using ralroto.Models.SolidWorks;

namespace ralroto.Services.SolidWorks.FileProperties
{
    internal sealed class FilePropertyReader
    {
        public static CustomPropertyManager GetManager(
            ModelDoc2 document,
            string configuration)
        {
            if (document == null)
            {
                return null;
            }

            // A null configuration becomes "", which selects the document-level properties rather
            // than a configuration's.
            return document.Extension.CustomPropertyManager[configuration ?? ""];
        }

        public static List<string> GetPropertyNames(CustomPropertyManager manager)
        {
            if (manager == null)
            {
                return new List<string>();
            }

            // Typed dynamic because the shape of GetNames's result varies; GetNameItems normalises
            // it.
            dynamic names = manager.GetNames();
            return GetNameItems(names);
        }

        /// <summary>
        /// Case-insensitive, unlike the catalog lookups, and it fetches the full name list on every
        /// call.
        /// </summary>
        public static bool HasProperty(CustomPropertyManager manager, string name)
        {
            foreach (string propName in GetPropertyNames(manager))
            {
                if (string.Equals(propName, name, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The string check must come first: a string is itself IEnumerable and would otherwise be
        /// split into characters. Any other shape, including null, gives an empty list, and empty
        /// names are dropped.
        /// </summary>
        private static List<string> GetNameItems(object source)
        {
            List<string> names = new List<string>();
            string singleName = source as string;

            if (singleName != null)
            {
                if (singleName.Length > 0)
                {
                    names.Add(singleName);
                }

                return names;
            }

            IEnumerable collection = source as IEnumerable;

            if (collection == null)
            {
                return names;
            }

            foreach (object item in collection)
            {
                string name = System.Convert.ToString(item) ?? "";

                if (name.Length > 0)
                {
                    names.Add(name);
                }
            }

            return names;
        }

        /// <summary>
        /// GetProperty is only reached with a non-null manager, because a null manager yields no
        /// names.
        /// </summary>
        public List<FilePropertyInfo> GetProperties(ModelDoc2 document, string configuration)
        {
            List<FilePropertyInfo> properties = new List<FilePropertyInfo>();
            CustomPropertyManager manager = GetManager(document, configuration);

            foreach (string name in GetPropertyNames(manager))
            {
                properties.Add(GetProperty(manager, name));
            }

            return properties;
        }

        /// <summary>
        /// manager must be non-null. Value is the text as stored, resolvedValue its evaluated form,
        /// and nulls become "".
        /// </summary>
        public FilePropertyInfo GetProperty(CustomPropertyManager manager, string name)
        {
            string value;
            string resolvedValue;
            manager.Get2(name, out value, out resolvedValue);

            return new FilePropertyInfo
            {
                Name = name,
                Type = FilePropertyCatalog.GetTypeName(manager.GetType2(name)),
                Value = value ?? "",
                ResolvedValue = resolvedValue ?? ""
            };
        }

        /// <summary>
        /// Returns only the stored text and ignores the resolved form.
        /// </summary>
        public static string GetRawValue(CustomPropertyManager manager, string name)
        {
            string value;
            string resolvedValue;
            manager.Get2(name, out value, out resolvedValue);
            return value ?? "";
        }

        /// <summary>
        /// Returns one entry per name, in input order, and at most the exact ordinal match of
        /// activeConfiguration is marked active.
        /// </summary>
        public List<FileConfigurationProperties> GetConfigurations(
            ModelDoc2 document,
            IEnumerable<string> names,
            string activeConfiguration)
        {
            List<FileConfigurationProperties> configurations = new List<FileConfigurationProperties>();

            foreach (string name in names)
            {
                configurations.Add(GetConfiguration(document, name, activeConfiguration));
            }

            return configurations;
        }

        private FileConfigurationProperties GetConfiguration(
            ModelDoc2 document,
            string name,
            string activeConfiguration)
        {
            FileConfigurationProperties configuration = new FileConfigurationProperties
            {
                Name = name,
                IsActive = string.Equals(name, activeConfiguration, System.StringComparison.Ordinal)
            };
            // Each configuration opens its own manager through GetProperties.
            configuration.Properties.AddRange(GetProperties(document, name));
            return configuration;
        }
    }
}
