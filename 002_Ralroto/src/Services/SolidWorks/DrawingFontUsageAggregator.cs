/*
 * Folds a flat list of font usage entries into one record per font name, with names matched
 * case-insensitively. Each record counts total uses and uses flagged as document font, split by
 * source type. A dictionary finds the existing record, and a parallel list holds the same objects
 * so they can be sorted and returned. TakeItems separately copies out the first items of the
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks
{
    internal static class DrawingFontUsageAggregator
    {
        /// <summary>
        /// Example: ("Arial", note, true), ("ARIAL", note, false), ("Tahoma", dimension, false)
        /// gives Arial with UsageCount 2 and UseDocumentFontCount 1 and a single source "note" with
        /// Count 2, followed by Tahoma with UsageCount 1.
        /// </summary>
        public static List<DrawingFontUsage> Aggregate(IEnumerable<DrawingFontUsageEntry> entries, Func<string, bool> isInstalled)
        {
            // OrdinalIgnoreCase makes "Arial" and "ARIAL" one record. The spelling from the first
            // entry seen is the one kept.
            var fonts = new Dictionary<string, DrawingFontUsage>(StringComparer.OrdinalIgnoreCase);
            var result = new List<DrawingFontUsage>();

            foreach (DrawingFontUsageEntry entry in entries)
            {
                DrawingFontUsage font = GetOrAddFont(fonts, result, entry.FontName, isInstalled);
                font.UsageCount++;
                if (entry.UseDocumentFont)
                {
                    font.UseDocumentFontCount++;
                }

                AddSource(font, entry);
            }

            // Each font's sources are ordered on their own before the fonts themselves are
            // ordered.
            foreach (DrawingFontUsage font in result)
            {
                font.Sources.Sort(CompareSources);
            }

            // Final order is by usage count, descending, then by font name, ignoring case.
            result.Sort(CompareFonts);
            return result;
        }

        /// <summary>
        /// Creates the record on first sight of a name. isInstalled is therefore called once per
        /// distinct name, not once per entry.
        /// </summary>
        private static DrawingFontUsage GetOrAddFont(
            Dictionary<string, DrawingFontUsage> fonts,
            List<DrawingFontUsage> result,
            string fontName,
            Func<string, bool> isInstalled)
        {
            DrawingFontUsage existing;
            if (fonts.TryGetValue(fontName, out existing))
            {
                return existing;
            }

            var font = new DrawingFontUsage
            {
                FontName = fontName,
                Installed = isInstalled(fontName)
            };

            fonts.Add(fontName, font);
            result.Add(font);
            return font;
        }

        private static void AddSource(DrawingFontUsage font, DrawingFontUsageEntry entry)
        {
            // Unlike font names, source types are compared case-sensitively, so "Note" and "note"
            // would stay separate sources.
            DrawingFontSource source = font.Sources.Find(item => string.Equals(item.Type, entry.Type, StringComparison.Ordinal));
            if (source == null)
            {
                source = new DrawingFontSource { Type = entry.Type };
                font.Sources.Add(source);
            }

            source.Count++;
            if (entry.UseDocumentFont)
            {
                source.UseDocumentFontCount++;
            }
        }

        /// <summary>
        /// Example: Arial 5, Tahoma 5, Calibri 7 sorts to Calibri, Arial, Tahoma. The count tie is
        /// broken alphabetically.
        /// </summary>
        private static int CompareFonts(DrawingFontUsage first, DrawingFontUsage second)
        {
            int countCompare = second.UsageCount.CompareTo(first.UsageCount);
            if (countCompare != 0)
            {
                return countCompare;
            }

            return string.Compare(first.FontName, second.FontName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Same scheme as CompareFonts: higher Count first, then type name by ordinal comparison.
        /// </summary>
        private static int CompareSources(DrawingFontSource first, DrawingFontSource second)
        {
            int countCompare = second.Count.CompareTo(first.Count);
            if (countCompare != 0)
            {
                return countCompare;
            }

            return string.Compare(first.Type, second.Type, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns the first items in input order. A limit of zero or less returns an empty list
        /// because the check runs before any add. The same item can appear more than once, since
        /// the reader shares one item across all font entries of one annotation.
        /// </summary>
        public static List<DrawingFontItem> TakeItems(IEnumerable<DrawingFontUsageEntry> entries, int limit)
        {
            var result = new List<DrawingFontItem>();
            foreach (DrawingFontUsageEntry entry in entries)
            {
                if (result.Count >= limit)
                {
                    break;
                }

                result.Add(entry.Item);
            }

            return result;
        }
    }
}
