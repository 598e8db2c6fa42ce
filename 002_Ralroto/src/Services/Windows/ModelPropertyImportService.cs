using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.Windows;

namespace ralroto.Services.Windows
{
    /// <summary>
    /// Turns a property source into check boxes against the main table's additional properties,
    /// and applies the checks the user changed.
    /// </summary>
    internal static class ModelPropertyImportService
    {
        /// <summary>
        /// One candidate per name (blank names and repeats, ignoring case, are left out), checked
        /// when the table already holds the property.
        /// </summary>
        public static List<ModelPropertyCandidate> GetSourceCandidates(ModelPropertySource source,
            IEnumerable<AdditionalPropertyDefinition> properties)
        {
            List<AdditionalPropertyDefinition> existing = (properties ?? new AdditionalPropertyDefinition[0]).ToList();
            HashSet<string> drawingNames = new HashSet<string>(source == null ? new string[0] : source.DrawingPropertyNames,
                StringComparer.OrdinalIgnoreCase);
            // A title block also names the drawing's own properties; they are offered marked as such.
            return (source == null ? new string[0] : source.PropertyNames.Concat(source.DrawingPropertyNames))
                .Where(name => !string.IsNullOrWhiteSpace(name))
                .Select(name => name.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(name =>
                {
                    AdditionalPropertyDefinition property = Find(existing, name);
                    return new ModelPropertyCandidate(name, property != null, property == null || property.IsVisible,
                        drawingNames.Contains(name));
                })
                .ToList();
        }

        /// <summary>
        /// Adds the checked names that are new, removes the unchecked ones that were there, and
        /// returns the properties that were added.
        /// </summary>
        public static List<AdditionalPropertyDefinition> ApplyCandidates(IList<AdditionalPropertyDefinition> properties,
            IEnumerable<ModelPropertyCandidate> changes)
        {
            List<AdditionalPropertyDefinition> added = new List<AdditionalPropertyDefinition>();
            foreach (ModelPropertyCandidate change in changes ?? new ModelPropertyCandidate[0])
            {
                AdditionalPropertyDefinition property = Find(properties, change.Name);
                if (change.IsSelected && property == null)
                {
                    property = new AdditionalPropertyDefinition(change.Name, change.IsVisible);
                    properties.Add(property);
                    added.Add(property);
                }
                else if (!change.IsSelected && property != null)
                {
                    properties.Remove(property);
                }
            }

            return added;
        }

        private static AdditionalPropertyDefinition Find(IEnumerable<AdditionalPropertyDefinition> properties, string name)
        {
            return properties.FirstOrDefault(property => string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
