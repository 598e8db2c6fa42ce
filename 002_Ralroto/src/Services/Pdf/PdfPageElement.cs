/*
 * Immutable record of one drawable object on a page. The object is identified by the index path
 * through nested forms, which the editor later walks again.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace ralroto.Services.Pdf
{
    internal sealed class PdfPageElement
    {
        public PdfPageElement(
            IReadOnlyList<int> path,
            PdfPageElementType type,
            IReadOnlyList<Point> corners,
            IReadOnlyList<IReadOnlyList<Point>> lines,
            bool isFilled,
            string text)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
            Type = type;
            Corners = corners ?? throw new ArgumentNullException(nameof(corners));
            // Missing lines and text become empty values so callers never see null.
            Lines = lines ?? Array.Empty<IReadOnlyList<Point>>();
            IsFilled = isFilled;
            Text = text ?? "";
            // The key joins the path, so [2, 0, 5] becomes "2/0/5"; it matches edits to elements
            // and appears in warnings.
            Key = string.Join("/", path);
        }

        public IReadOnlyList<int> Path { get; }

        public string Key { get; }

        public PdfPageElementType Type { get; }

        public IReadOnlyList<Point> Corners { get; }

        public IReadOnlyList<IReadOnlyList<Point>> Lines { get; }

        public bool IsFilled { get; }

        public string Text { get; }
    }
}
