/*
 * Reads paragraph text from a WordprocessingML part and runs plain find-and-replace on the part's
 * XDocument. Paragraphs are p elements outside deleted or moved-from content. Inside each one, t
 * elements form stretches broken by barrier elements such as tabs, breaks and fields, and a match
 * must lie inside one stretch. Replace counts the matches first, requires the caller's expected
 * count, edits them in reverse order using prefix offsets kept in TextMatch, and then writes the
 * whole part back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using ralroto.Models.Word;
using ralroto.Services.Office;
using static System.Math;

namespace ralroto.Services.Word
{
    internal static class WordOpenXmlText
    {
        /// <summary>
        /// Elements that end a stretch of text; "p" is included so a nested paragraph splits its
        /// outer paragraph's text.
        /// </summary>
        private static readonly HashSet<string> Barriers = new HashSet<string>
        {
            "p", "tab", "br", "cr", "drawing", "pict", "object", "fldChar", "instrText",
            "delText", "footnoteReference", "endnoteReference", "sym", "del", "moveFrom"
        };

        public static Dictionary<string, object> Read(OpenXmlPart part, Dictionary<string, object> data, CancellationToken cancellationToken)
        {
            XDocument document = WordOpenXmlPackage.ReadXml(part);
            int offset = WordOpenXmlJson.GetInteger(data, "offset", 0, 100000);
            int limit = WordOpenXmlJson.GetInteger(data, "limit", 50, 1000);
            List<object> paragraphs = new List<object>();
            bool hasMore = false;
            // Takes one paragraph past the limit only to learn whether more exist; that extra
            // paragraph is never returned.
            foreach (var paragraph in GetParagraphs(document).Skip(offset).Take(limit + 1))
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (paragraphs.Count == limit)
                {
                    hasMore = true;
                    break;
                }
                // t gives its text, tab gives "\t", br and cr give "\n", and the other barriers
                // give nothing.
                string text = string.Concat(GetContentElements(paragraph)
                    .Select(element => element.Name.LocalName == "t" ? element.Value
                        : element.Name.LocalName == "tab" ? "\t"
                        : element.Name.LocalName == "br" || element.Name.LocalName == "cr" ? "\n" : ""));
                paragraphs.Add(new Dictionary<string, object>
                {
                    { "xpath", WordOpenXmlEditor.GetPath(paragraph) },
                    { "text", text }
                });
            }
            return new Dictionary<string, object>
            {
                { "paragraphs", paragraphs.ToArray() },
                { "offset", offset },
                { "has_more", hasMore }
            };
        }

        private static IEnumerable<XElement> GetParagraphs(XDocument document)
        {
            // Every matching descendant is listed, nested ones too, so a paragraph inside another
            // paragraph appears as its own entry.
            return document.Descendants().Where(element => element.Name.LocalName == "p"
                && element.Name.NamespaceName.Contains("wordprocessingml") && !IsDeleted(element));
        }

        private static IEnumerable<XElement> GetContentElements(XElement paragraph)
        {
            XName paragraphName = paragraph.Name;
            foreach (XElement element in paragraph.Descendants())
            {
                // Skips elements from other namespaces, deleted ones, and ones whose nearest
                // enclosing paragraph is a nested one, so nested text is not counted twice.
                if (element.Name.Namespace != paragraphName.Namespace || IsDeleted(element)
                    || element.Ancestors(paragraphName).FirstOrDefault() != paragraph)
                    continue;
                if (element.Name.LocalName == "t" || Barriers.Contains(element.Name.LocalName))
                    yield return element;
            }
        }

        private static bool IsDeleted(XElement element)
        {
            // An element counts as deleted when it or any ancestor is a WordprocessingML del or
            // moveFrom.
            return element.AncestorsAndSelf().Any(parent => parent.Name.NamespaceName.Contains("wordprocessingml")
                && (parent.Name.LocalName == "del" || parent.Name.LocalName == "moveFrom"));
        }

        public static Dictionary<string, object> Replace(OpenXmlPart part,
            Dictionary<string, object> data, CancellationToken cancellationToken)
        {
            string find = WordOpenXmlJson.GetText(data, "find", true);
            string replace = WordOpenXmlJson.GetText(data, "replace", true);
            // Tabs and line breaks are barriers, so a find or replacement holding them could never
            // match or be written back as intended.
            if (find.Length == 0 || find.IndexOfAny(new[] { '\r', '\n', '\t' }) >= 0
                || replace.IndexOfAny(new[] { '\r', '\n', '\t' }) >= 0)
                throw new OfficeComException("Text replacement requires a nonempty search without paragraph breaks or tabs. Use XML editing for structural changes.");
            XDocument document = WordOpenXmlPackage.ReadXml(part);
            StringComparison comparison = WordOpenXmlJson.GetBoolean(data, "match_case", true) ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            List<TextMatch> matches = FindMatches(document, find, comparison, cancellationToken);
            // Guards against editing a count the caller did not expect; zero expected with zero
            // found succeeds and writes the part unchanged.
            int expected = WordOpenXmlJson.GetInteger(data, "expected_count", 0, 100000);
            if (matches.Count != expected)
                throw new OfficeComException("Text match count differs from expected_count. Read or query the document before retrying.");
            // Working from the last match back keeps each earlier match's offsets valid, because
            // edits only change text at or after the spot being replaced.
            foreach (TextMatch match in matches.AsEnumerable().Reverse())
            {
                cancellationToken.ThrowIfCancellationRequested();
                ReplaceMatch(match, find.Length, replace);
            }
            WordOpenXmlPackage.WriteXml(part, document);
            return new Dictionary<string, object> { { "replaced_count", matches.Count } };
        }

        private static List<TextMatch> FindMatches(XDocument document, string find, StringComparison comparison, CancellationToken cancellationToken)
        {
            List<TextMatch> result = new List<TextMatch>();
            foreach (XElement paragraph in GetParagraphs(document))
            {
                cancellationToken.ThrowIfCancellationRequested();
                foreach (XElement[] nodes in GetTextGroups(paragraph))
                {
                    string text = string.Concat(nodes.Select(node => node.Value));
                    int[] offsets = GetOffsets(nodes);
                    for (int start = 0; start <= text.Length - find.Length;)
                    {
                        int index = text.IndexOf(find, start, comparison);
                        if (index < 0)
                            break;
                        result.Add(new TextMatch { Nodes = nodes, Offsets = offsets, Start = index });
                        if (result.Count > 100000)
                            throw new OfficeComException("Too many text matches. Narrow the operation to a smaller document part.");
                        // Resumes after the match, so matches never overlap: "aaaa" searched for
                        // "aa" matches at 0 and 2 only.
                        start = index + find.Length;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Splits a paragraph's content into runs of consecutive t elements, broken at every
        /// barrier element.
        /// </summary>
        private static IEnumerable<XElement[]> GetTextGroups(XElement paragraph)
        {
            List<XElement> group = new List<XElement>();
            foreach (XElement element in GetContentElements(paragraph))
            {
                if (element.Name.LocalName == "t") group.Add(element);
                else if (group.Count > 0) { yield return group.ToArray(); group.Clear(); }
            }
            if (group.Count > 0) yield return group.ToArray();
        }

        /// <summary>
        /// The replacement goes into the first node the match touches, and the matched text is cut
        /// from the rest. For example, nodes "Hel", "lo W", "orld" with offsets [0,3,7,12] and a
        /// match at 2 of length 3 become "He"+replacement, " W", "orld".
        /// </summary>
        private static void ReplaceMatch(TextMatch match, int length, string replacement)
        {
            int end = match.Start + length;
            bool inserted = false;
            for (int index = GetNodeIndex(match.Offsets, match.Start); index < match.Nodes.Length; index++)
            {
                int nodeStart = match.Offsets[index];
                int nodeEnd = match.Offsets[index + 1];
                // A node is edited only if it overlaps the half-open range [Start, end).
                if (nodeEnd > match.Start && nodeStart < end)
                {
                    XElement node = match.Nodes[index];
                    // Clamps the cut to this node; for the node "lo W" in the example above,
                    // nodeStart 3 gives localStart 0 and localEnd 2.
                    int localStart = Max(match.Start - nodeStart, 0);
                    int localEnd = Min(end - nodeStart, nodeEnd - nodeStart);
                    string value = node.Value.Substring(0, localStart) + (inserted ? "" : replacement)
                        + node.Value.Substring(localEnd);
                    WordOpenXmlEditor.SetLeafText(node, value);
                    inserted = true;
                }
                // Stops at the node holding the match's end, so the nodes after it stay as they
                // were.
                if (nodeEnd >= end)
                    break;
            }
        }

        /// <summary>
        /// Prefix sums of node lengths, one entry longer than the node array, so node i covers
        /// [result[i], result[i+1]).
        /// </summary>
        private static int[] GetOffsets(XElement[] nodes)
        {
            int[] result = new int[nodes.Length + 1];
            for (int index = 0; index < nodes.Length; index++)
                result[index + 1] = result[index] + nodes[index].Value.Length;
            return result;
        }

        /// <summary>
        /// Binary search for the last node whose start offset is at most the position; with offsets
        /// [0,3,7,12] and position 2 it returns 0.
        /// </summary>
        private static int GetNodeIndex(int[] offsets, int position)
        {
            int low = 0, high = offsets.Length - 2;
            while (low <= high)
            {
                int middle = low + (high - low) / 2;
                if (offsets[middle] <= position) low = middle + 1; else high = middle - 1;
            }
            return high;
        }

        /// <summary>
        /// Matches from the same stretch share one Nodes and one Offsets array, both built before
        /// any edit.
        /// </summary>
        private sealed class TextMatch
        {
            public XElement[] Nodes { get; set; }
            public int[] Offsets { get; set; }
            public int Start { get; set; }
        }
    }
}
