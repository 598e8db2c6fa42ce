/*
 * Represents one page of a PdfSourceDocument together with the edits pending for it: placed
 * images, per-element edits, an optional target page size, and the watermark placements already
 * applied. Adding images, setting the size and setting element edits increment EditVersion.
 * Removals increment it only when something was actually removed, and SetWatermarksApplied leaves
 * it unchanged. A version increase therefore signals that the page's edits changed. LayoutKey
 * gives each instance a distinct number from a shared counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ralroto.Models.Pdf;

namespace ralroto.Services.Pdf
{
    internal sealed class PdfPageReference
    {
        /// <summary>
        /// Shared by all instances. Interlocked keeps keys distinct across threads, and the first
        /// key issued is 1.
        /// </summary>
        private static int _lastLayoutKey;
        private readonly List<PdfImagePlacement> _images = new List<PdfImagePlacement>();
        private readonly List<PdfElementEdit> _elementEdits = new List<PdfElementEdit>();
        private readonly HashSet<PdfImagePlacement> _appliedWatermarks = new HashSet<PdfImagePlacement>();

        public PdfPageReference(PdfSourceDocument source, int pageIndex)
        {
            Source = source ?? throw new ArgumentNullException("source");
            // The index must fall between 0 and PageCount - 1 of the source.
            if (pageIndex < 0 || pageIndex >= source.PageCount)
            {
                throw new ArgumentOutOfRangeException("pageIndex");
            }

            PageIndex = pageIndex;
            LayoutKey = Interlocked.Increment(ref _lastLayoutKey);
        }

        public PdfSourceDocument Source { get; }
        public int PageIndex { get; }
        public int LayoutKey { get; }
        public IReadOnlyList<PdfImagePlacement> Images => _images;
        public IReadOnlyList<PdfElementEdit> ElementEdits => _elementEdits;
        public PdfPageSize? TargetSize { get; private set; }
        public IReadOnlyCollection<PdfImagePlacement> AppliedWatermarks => _appliedWatermarks;
        public int EditVersion { get; private set; }
        /// <summary>
        /// Applied watermarks do not count; only size, image or element edits make a page edited.
        /// </summary>
        public bool HasEdits => TargetSize.HasValue || _images.Count > 0 || _elementEdits.Count > 0;

        public void AddImage(PdfImagePlacement image)
        {
            _images.Add(image ?? throw new ArgumentNullException("image"));
            MarkEdited();
        }

        public bool RemoveImage(PdfImagePlacement image)
        {
            if (!_images.Remove(image))
            {
                return false;
            }

            MarkEdited();
            return true;
        }

        public void SetTargetSize(PdfPageSize? size)
        {
            TargetSize = size;
            MarkEdited();
        }

        public PdfElementEdit FindElementEdit(PdfPageElement element)
        {
            // Matches by element Key rather than by reference; a null element gives null.
            return element == null ? null : _elementEdits.FirstOrDefault(edit => edit.Element.Key == element.Key);
        }

        public void SetElementEdit(PdfElementEdit edit)
        {
            if (edit == null)
            {
                throw new ArgumentNullException("edit");
            }

            // Other edits for the same element key are removed first, so at most one edit per key
            // remains. An edit without changes is then dropped, and one with changes is added if
            // absent. EditVersion increases even when nothing changed.
            _elementEdits.RemoveAll(existing => existing.Element.Key == edit.Element.Key && !ReferenceEquals(existing, edit));
            if (!edit.HasChanges)
            {
                _elementEdits.Remove(edit);
            }
            else if (!_elementEdits.Contains(edit))
            {
                _elementEdits.Add(edit);
            }

            MarkEdited();
        }

        public bool RemoveElementEdit(PdfElementEdit edit)
        {
            if (!_elementEdits.Remove(edit))
            {
                return false;
            }

            MarkEdited();
            return true;
        }

        public void MarkEdited()
        {
            EditVersion++;
        }

        public void SetWatermarksApplied(IEnumerable<PdfImagePlacement> watermarks)
        {
            // Accumulates without resetting. A placement already in the set is kept once.
            _appliedWatermarks.UnionWith(watermarks ?? throw new ArgumentNullException("watermarks"));
        }
    }
}
