/*
 * Keeps the ordered page references of one file and applies page-level edits to them: delete,
 * move, insert, resize, image changes and element changes. Each change that takes effect sets
 * IsModified and raises Changed. SetSaved swaps in the pages of a save, clears IsModified and also
 * raises Changed. DeletePages and SetPageSize silently drop out-of-range and duplicate indexes,
 * while MovePage, InsertPages and AddImages throw on a bad index. Images and element edits are
 * stored on the page reference objects, so a reference held by two documents carries the same
 * edits in both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.Pdf;

namespace ralroto.Services.Pdf
{
    // Page-level PDF edits.
    internal sealed class PdfEditableDocument
    {
        /// <summary>
        /// Copied from the constructor's sequence, so later changes to the caller's collection do
        /// not affect the document.
        /// </summary>
        private readonly List<PdfPageReference> _pages;

        public PdfEditableDocument(string filePath, IEnumerable<PdfPageReference> pages)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("File path is empty.", nameof(filePath));

            FilePath = filePath;
            _pages = new List<PdfPageReference>(pages ?? throw new ArgumentNullException(nameof(pages)));
        }

        public event EventHandler Changed;

        public string FilePath { get; private set; }

        public IReadOnlyList<PdfPageReference> Pages => _pages;

        public bool IsModified { get; private set; }

        // At least one page must remain in every document.
        public bool CanDeletePages(IEnumerable<int> pageIndexes)
        {
            var indexes = GetValidIndexes(pageIndexes);
            // Example with 3 pages: {0, 2, 7} keeps {0, 2}, and 2 < 3 is allowed. {0, 1, 2} would
            // remove every page and is refused, as is an empty or all-invalid set.
            return indexes.Count > 0 && indexes.Count < _pages.Count;
        }

        public void DeletePages(IEnumerable<int> pageIndexes)
        {
            if (!CanDeletePages(pageIndexes))
                throw new InvalidOperationException("At least one page must remain in the document.");

            // Removing from the highest index down keeps the lower indexes pointing at the same
            // pages; ascending order would shift them after each removal.
            foreach (var index in GetValidIndexes(pageIndexes).OrderByDescending(index => index))
                _pages.RemoveAt(index);

            SetModified();
        }

        public void MovePage(int fromIndex, int toIndex)
        {
            ValidateIndex(fromIndex, _pages.Count - 1, nameof(fromIndex));
            ValidateIndex(toIndex, _pages.Count - 1, nameof(toIndex));

            if (fromIndex == toIndex)
                return;

            var page = _pages[fromIndex];
            _pages.RemoveAt(fromIndex);
            // toIndex is the final position after the removal: with pages A B C, MovePage(0, 2)
            // gives B C A.
            _pages.Insert(toIndex, page);
            SetModified();
        }

        public void InsertPages(int index, IEnumerable<PdfPageReference> pages)
        {
            // The maximum here is Count rather than Count - 1, so index Count appends after the
            // last page.
            ValidateIndex(index, _pages.Count, nameof(index));
            var newPages = (pages ?? throw new ArgumentNullException(nameof(pages))).ToList();

            // Empty input changes nothing and raises no Changed event.
            if (newPages.Count == 0)
                return;

            _pages.InsertRange(index, newPages);
            SetModified();
        }

        // Images belong to the page.
        public void AddImages(int pageIndex, IEnumerable<PdfImagePlacement> images)
        {
            ValidateIndex(pageIndex, _pages.Count - 1, nameof(pageIndex));
            var addedImages = (images ?? throw new ArgumentNullException(nameof(images))).ToList();

            if (addedImages.Count == 0)
                return;

            // Each image is added to the page reference itself; the document only tracks which
            // pages it holds.
            addedImages.ForEach(image => _pages[pageIndex].AddImage(image));
            SetModified();
        }

        public bool RemoveImage(PdfImagePlacement image)
        {
            var page = FindImagePage(image);

            // Returns false when no page here holds the image or the page does not remove it, and
            // then nothing is marked as modified.
            if (page == null || !page.RemoveImage(image))
                return false;

            SetModified();
            return true;
        }

        public void NotifyImageChanged(PdfImagePlacement image)
        {
            var page = FindImagePage(image);

            if (page == null)
                return;

            page.MarkEdited();
            SetModified();
        }

        public PdfPageReference FindImagePage(PdfImagePlacement image) =>
            image == null ? null : _pages.FirstOrDefault(page => page.Images.Contains(image));

        // Element edits live on the page.
        public void UpdateElementEdit(PdfPageReference page, PdfElementEdit edit)
        {
            ValidatePage(page);
            // The document is marked as modified after every call, even if the edit matches what
            // the page already had.
            page.SetElementEdit(edit);
            SetModified();
        }

        public void RevertElementEdit(PdfPageReference page, PdfElementEdit edit)
        {
            ValidatePage(page);

            // Marks the document as modified only when the page actually held and removed the
            // edit.
            if (page.RemoveElementEdit(edit))
                SetModified();
        }

        private void ValidatePage(PdfPageReference page)
        {
            // Checks membership against this document's list, so a page from another document is
            // rejected.
            if (page == null || !_pages.Contains(page))
                throw new ArgumentException("The page is not in the document.", nameof(page));
        }

        public void SetPageSize(IEnumerable<int> pageIndexes, PdfPageSize? size)
        {
            var indexes = GetValidIndexes(pageIndexes);

            if (indexes.Count == 0)
                return;

            // A null size is passed through unchanged to each selected page.
            indexes.ForEach(index => _pages[index].SetTargetSize(size));
            SetModified();
        }

        public void SetSaved(string filePath, IEnumerable<PdfPageReference> pages)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                throw new ArgumentException("File path is empty.", nameof(filePath));

            var savedPages = (pages ?? throw new ArgumentNullException(nameof(pages))).ToList();

            FilePath = filePath;
            // Replaces the whole list with the reopened pages that SaveAs supplies, so old
            // references no longer belong to this document.
            _pages.Clear();
            _pages.AddRange(savedPages);
            IsModified = false;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private void SetModified()
        {
            IsModified = true;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        private List<int> GetValidIndexes(IEnumerable<int> pageIndexes) =>
            (pageIndexes ?? Enumerable.Empty<int>()).Where(index => index >= 0 && index < _pages.Count).Distinct().ToList();

        private static void ValidateIndex(int index, int maximum, string parameterName)
        {
            if (index < 0 || index > maximum)
                throw new ArgumentOutOfRangeException(parameterName);
        }
    }
}
