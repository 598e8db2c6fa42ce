/*
 * Extracts property links from title block note texts, keeping them in order of first appearance
 * with one link per property name regardless of case. A link is a $PRP keyword, optionally
 * followed by more letters, then a colon and a name in double quotes or braces.
 */
namespace ralroto.Services.SolidWorks
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using ralroto.Models.Drawings;

    internal static class DrawingTitleBlockPropertyParser
    {
        /// <summary>
        /// Because of IgnoreCase, $prpsheet:{Title} also matches, and the keyword is upper-cased
        /// later. $PRPSHEET:"Title" gives the name Title; both alternatives fill the same name
        /// group.
        /// </summary>
        private static readonly Regex PropertyLinkPattern = new Regex(
            @"(?<keyword>\$PRP[A-Z]*)\s*:\s*(?:""(?<name>[^""]+)""|\{(?<name>[^}]+)\})",
            RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

        public static List<DrawingTitleBlockLink> GetPropertyLinks(IEnumerable<string> texts)
        {
            var links = new List<DrawingTitleBlockLink>();
            var positions = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            if (texts == null)
            {
                return links;
            }
            foreach (var text in texts)
            {
                AddPropertyLinks(text, links, positions);
            }
            return links;
        }

        private static void AddPropertyLinks(string text, IList<DrawingTitleBlockLink> links, IDictionary<string, int> positions)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            foreach (Match match in PropertyLinkPattern.Matches(text))
            {
                var name = match.Groups["name"].Value.Trim();
                if (name.Length > 0)
                {
                    AddPropertyLink(new DrawingTitleBlockLink(name, match.Groups["keyword"].Value.ToUpperInvariant()), links, positions);
                }
            }
        }

        private static void AddPropertyLink(DrawingTitleBlockLink link, IList<DrawingTitleBlockLink> links, IDictionary<string, int> positions)
        {
            // A repeated name keeps its first position. It replaces the stored link only when the
            // new link is a drawing property and the stored one is not.
            if (!positions.TryGetValue(link.Name, out var position))
            {
                positions[link.Name] = links.Count;
                links.Add(link);
            }
            else if (link.IsDrawingProperty && !links[position].IsDrawingProperty)
            {
                links[position] = link;
            }
        }
    }
}
