/*
 * Keeps the list of drawing code definitions as a JSON string in the application settings, and
 * validates the list both when it is read and when it is written. Load parses the saved string.
 * Save serializes the list, stores it in the setting and persists it. If persisting throws, Save
 * puts the previous string back into the in-memory setting. Both directions use
 * GetValidationError, which stops at the first definition that fails layout validation, repeats an
 * identifier, or repeats a name once trimmed and compared ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using ralroto.Models.Drawings;
using ralroto.Properties;

namespace ralroto.Services.Drawings
{
    internal static class DrawingCodeSettingsService
    {
        public static IReadOnlyList<DrawingCodeDefinition> Load()
        {
            return Parse(Settings.Default.DrawingCodes);
        }

        public static DrawingCodeDefinition CreateDefinition()
        {
            return new DrawingCodeDefinition { Id = Guid.NewGuid() };
        }

        public static void Save(IEnumerable<DrawingCodeDefinition> definitions)
        {
            string serialized = Serialize(definitions);
            // The previous string is kept so that a failed Settings.Save does not leave the
            // rejected string in the in-memory setting.
            string original = Settings.Default.DrawingCodes;
            try
            {
                Settings.Default.DrawingCodes = serialized;
                Settings.Default.Save();
            }
            catch
            {
                Settings.Default.DrawingCodes = original;
                throw;
            }
        }

        internal static string Serialize(IEnumerable<DrawingCodeDefinition> definitions)
        {
            // A null list is handled as an empty one and serializes as "[]". Validate throws
            // ArgumentException before anything is written.
            List<DrawingCodeDefinition> items = definitions == null ? new List<DrawingCodeDefinition>() : definitions.ToList();
            Validate(items);
            return new JavaScriptSerializer().Serialize(items);
        }

        internal static IReadOnlyList<DrawingCodeDefinition> Parse(string serialized)
        {
            try
            {
                // A null, empty or whitespace string is read as "[]" and gives an empty list. JSON
                // that deserializes to null is turned into a FormatException below.
                List<DrawingCodeDefinition> items = new JavaScriptSerializer().Deserialize<List<DrawingCodeDefinition>>(
                    string.IsNullOrWhiteSpace(serialized) ? "[]" : serialized);
                if (items == null)
                {
                    throw new FormatException("The saved list is empty or invalid.");
                }

                Validate(items);
                return items;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidOperationException || ex is FormatException)
            {
                // ArgumentException, InvalidOperationException and FormatException from the
                // serializer or from Validate are all wrapped in one coded FormatException. Any
                // other exception type passes through unwrapped.
                throw new FormatException("[CODESET-001] Cannot read QR/barcode settings. The saved settings have been kept. " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Returns the first error message, or null when every definition passes. invalidDefinition
        /// then holds the definition that failed, or null. For each item, layout validation runs
        /// first, then the identifier check, then the name check. For example, "Door" followed by "
        /// door " fails as a duplicate name.
        /// </summary>
        public static string GetValidationError(IEnumerable<DrawingCodeDefinition> definitions, out DrawingCodeDefinition invalidDefinition)
        {
            if (definitions == null)
            {
                throw new ArgumentNullException("definitions");
            }

            HashSet<Guid> identifiers = new HashSet<Guid>();
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DrawingCodeDefinition definition in definitions)
            {
                // This is assigned before any check, so every early return reports the item that
                // is currently being examined.
                invalidDefinition = definition;
                try
                {
                    DrawingCodeLayoutService.Validate(definition);
                }
                catch (ArgumentException ex)
                {
                    return ex.Message;
                }

                if (!identifiers.Add(definition.Id))
                {
                    return "[CODESET-002] Each code must have a unique identifier.";
                }

                if (!names.Add(definition.Name.Trim()))
                {
                    return "[CODESET-003] Code names must be unique: " + definition.Name;
                }
            }

            invalidDefinition = null;
            return null;
        }

        private static void Validate(IReadOnlyList<DrawingCodeDefinition> items)
        {
            DrawingCodeDefinition invalidDefinition;
            string error = GetValidationError(items, out invalidDefinition);
            if (error != null)
            {
                throw new ArgumentException(error);
            }
        }
    }
}
