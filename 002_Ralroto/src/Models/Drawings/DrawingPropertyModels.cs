/*
 * Small immutable holders for writing and locating drawing properties. Each constructor turns null
 * arguments into empty strings or empty collections, so readers of these properties need no null
 * checks.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Models.Drawings
{
    internal sealed class DrawingPropertyWriteRequest
    {
        public DrawingPropertyWriteRequest(
            string drawingPath,
            IDictionary<string, string> values)
        {
            DrawingPath = drawingPath ?? "";
            // Only the fallback map ignores key case; a map passed in keeps whatever comparer it
            // already has.
            Values = values ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        public string DrawingPath { get; private set; }
        public IDictionary<string, string> Values { get; private set; }
    }

    internal sealed class DrawingTitleBlockLink
    {
        public const string DrawingKeyword = "$PRP";

        public DrawingTitleBlockLink(string name, string keyword)
        {
            Name = name ?? "";
            Keyword = keyword ?? "";
        }

        public string Name { get; private set; }
        public string Keyword { get; private set; }

        /// <summary>
        /// True when Keyword equals DrawingKeyword ignoring case, so "$prp" also counts.
        /// </summary>
        public bool IsDrawingProperty
        {
            get
            {
                return string.Equals(Keyword, DrawingKeyword, StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    internal sealed class DrawingPropertySources
    {
        public DrawingPropertySources(
            string documentPath,
            IReadOnlyList<string> documentProperties,
            IReadOnlyList<DrawingTitleBlockLink> titleBlockLinks)
        {
            DocumentPath = documentPath ?? "";
            // Null lists become empty arrays, which satisfy IReadOnlyList.
            DocumentProperties = documentProperties ?? new string[0];
            TitleBlockLinks = titleBlockLinks ?? new DrawingTitleBlockLink[0];
        }

        public string DocumentPath { get; private set; }
        public IReadOnlyList<string> DocumentProperties { get; private set; }
        public IReadOnlyList<DrawingTitleBlockLink> TitleBlockLinks { get; private set; }
        /// <summary>
        /// Based on the path alone: any non-empty path counts as having a document.
        /// </summary>
        public bool HasDocument { get { return DocumentPath.Length > 0; } }
    }

    internal sealed class DrawingPropertyWriteResult
    {
        public DrawingPropertyWriteResult(
            string drawingPath,
            bool isSaved,
            string message)
        {
            DrawingPath = drawingPath ?? "";
            IsSaved = isSaved;
            Message = message ?? "";
        }

        public string DrawingPath { get; private set; }
        public bool IsSaved { get; private set; }
        public string Message { get; private set; }
    }
}
