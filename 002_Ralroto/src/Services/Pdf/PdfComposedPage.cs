/*
 * Snapshots one page's pending changes for composition. The page's own images and the shared
 * watermarks are merged into one list, and each image and element edit is copied through Clone.
 * TargetSize is carried over unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.Pdf;

namespace ralroto.Services.Pdf
{
    internal sealed class PdfComposedPage
    {
        public PdfComposedPage(
            PdfPageReference page,
            IEnumerable<PdfImagePlacement> watermarks)
        {
            Page = page ?? throw new ArgumentNullException(nameof(page));
            Watermarks = (watermarks ?? throw new ArgumentNullException(nameof(watermarks))).ToList();
            // Watermarks come after the page's own images in this list, which is the order in
            // which PdfPageComposer embeds them.
            Images = page.Images.Concat(Watermarks).Select(image => image.Clone()).ToList();
            ElementEdits = page.ElementEdits.Select(edit => edit.Clone()).ToList();
            TargetSize = page.TargetSize;
        }

        public PdfPageReference Page { get; }
        public IReadOnlyList<PdfImagePlacement> Watermarks { get; }
        public IReadOnlyList<PdfImagePlacement> Images { get; }
        public IReadOnlyList<PdfElementEdit> ElementEdits { get; }
        public PdfPageSize? TargetSize { get; }
        /// <summary>
        /// Watermarks count here too, because they are part of Images.
        /// </summary>
        public bool HasEdits
        {
            get { return TargetSize.HasValue || Images.Count > 0 || ElementEdits.Count > 0; }
        }
    }
}
