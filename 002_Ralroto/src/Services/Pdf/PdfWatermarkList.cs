/*
 * Keeps the shared list of watermark images to stamp on pages. Each watermark gets a random seed
 * that drives random placement. Version increases on every change, so a caller can detect
 * modifications by comparing numbers. A watermark is pending for a page while it is absent from
 * that page's AppliedWatermarks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.Pdf;

namespace ralroto.Services.Pdf
{
    internal sealed class PdfWatermarkList
    {
        private const double DefaultWidthPercent = 50;
        private const double DefaultMaxHeightPercent = 80;
        private readonly List<PdfImagePlacement> _watermarks = new List<PdfImagePlacement>();
        /// <summary>
        /// A single Random instance supplies every seed, so successive Add and Shuffle calls draw
        /// different values.
        /// </summary>
        private readonly Random _seedSource = new Random();

        public IReadOnlyList<PdfImagePlacement> Items { get { return _watermarks; } }
        public int Version { get; private set; }

        public PdfImagePlacement Add(PdfImageSource image, PdfPageSize referencePage)
        {
            var placement = new PdfImagePlacement(image)
            {
                RandomSeed = _seedSource.Next()
            };
            // A new watermark starts centered, at 50% of the reference page width, shrunk if
            // needed to fit within 80% of its height.
            PdfImageLayout.PlaceCentered(
                placement,
                referencePage,
                DefaultWidthPercent,
                DefaultMaxHeightPercent);
            _watermarks.Add(placement);
            NotifyChanged();
            return placement;
        }

        public bool Remove(PdfImagePlacement watermark)
        {
            // Version stays the same when the watermark was not in the list.
            if (!_watermarks.Remove(watermark)) return false;
            NotifyChanged();
            return true;
        }

        public void Shuffle(PdfImagePlacement watermark)
        {
            if (watermark == null) throw new ArgumentNullException(nameof(watermark));
            // Only the seed changes. That moves a randomly placed watermark, because
            // PdfImageLayout seeds its random position from RandomSeed.
            watermark.RandomSeed = _seedSource.Next();
            NotifyChanged();
        }

        /// <summary>
        /// This is public so code that changes a placement's properties directly can still bump
        /// Version.
        /// </summary>
        public void NotifyChanged()
        {
            Version++;
        }

        public bool Contains(PdfImagePlacement image)
        {
            return image != null && _watermarks.Contains(image);
        }

        public IReadOnlyList<PdfImagePlacement> GetPending(PdfPageReference page)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            // Returns a new list, so the result does not change when the watermark list is edited
            // later.
            return _watermarks.Where(watermark => !page.AppliedWatermarks.Contains(watermark)).ToList();
        }

        public bool HasPending(PdfEditableDocument document)
        {
            if (document == null) throw new ArgumentNullException(nameof(document));
            // True as soon as any page lacks any watermark. False when there are no watermarks or
            // no pages.
            return document.Pages.Any(page => _watermarks.Any(watermark => !page.AppliedWatermarks.Contains(watermark)));
        }
    }
}
