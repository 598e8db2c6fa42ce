/*
 * Records the pending changes to one page element: deletion, a move offset, replacement text and a
 * switch to a system font. Derived flags tell whether anything needs applying.
 */
using System;
using System.Windows;

namespace ralroto.Services.Pdf
{
    internal sealed class PdfElementEdit
    {
        public PdfElementEdit(PdfPageElement element)
        {
            Element = element ?? throw new ArgumentNullException(nameof(element));
        }

        public PdfPageElement Element { get; }
        public bool IsDeleted { get; set; }
        public Vector Offset { get; set; }
        public string NewText { get; set; }
        public bool UsesSystemFont { get; set; }
        /// <summary>
        /// Offsets smaller than 0.000001 on both axes count as no move, so floating-point residue
        /// alone never marks the element as moved.
        /// </summary>
        public bool IsMoved
        {
            get { return Math.Abs(Offset.X) > 0.000001 || Math.Abs(Offset.Y) > 0.000001; }
        }
        public bool IsTextChanged
        {
            // Setting UsesSystemFont counts as a text change even when NewText is null. An empty
            // NewText also counts, because only null means "unchanged".
            get { return NewText != null || UsesSystemFont; }
        }
        public bool HasChanges
        {
            get { return IsDeleted || IsMoved || IsTextChanged; }
        }
        public string CurrentText
        {
            get { return NewText ?? Element.Text; }
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the same Element object with the
        /// original.
        /// </summary>
        public PdfElementEdit Clone()
        {
            return (PdfElementEdit)MemberwiseClone();
        }
    }
}
