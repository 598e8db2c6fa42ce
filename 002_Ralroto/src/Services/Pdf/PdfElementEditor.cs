/*
 * Applies a batch of element edits (delete, text change, move) to one loaded PDFium page. Apply
 * first resolves every edit's index path to a live object handle. It then ungroups each form
 * object that any path passes through, so that the targets become direct page children, and only
 * after that applies the edits. Resolving must come first because ungrouping shifts page indices,
 * which would make later paths point at the wrong objects. An edit whose target cannot be found is
 * logged and skipped, while engine failures during the write raise PdfDocumentException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace ralroto.Services.Pdf
{
    internal static class PdfElementEditor
    {
        /// <summary>
        /// Pairs an edit with the handle found by walking its path and with the form objects passed
        /// on the way, outermost first.
        /// </summary>
        private sealed class ResolvedEdit
        {
            public ResolvedEdit(
                PdfElementEdit edit,
                IntPtr pageObject,
                IReadOnlyList<IntPtr> forms)
            {
                Edit = edit;
                PageObject = pageObject;
                Forms = forms;
            }

            public PdfElementEdit Edit { get; }

            public IntPtr PageObject { get; }

            public IReadOnlyList<IntPtr> Forms { get; }
        }

        public static void Apply(
            IntPtr page,
            IReadOnlyList<PdfElementEdit> edits,
            PdfSystemFont systemFont)
        {
            // Resolve returns null for a missing element, and those nulls are dropped here, so a
            // missing element skips only its own edit.
            List<ResolvedEdit> resolved = edits
                .Select(edit => Resolve(page, edit))
                .Where(edit => edit != null)
                .ToList();

            // Distinct means a form shared by several paths is ungrouped once. Each path lists an
            // outer form before any form inside it, so an enclosing form is always ungrouped
            // first. Its nested form then sits on the page, where FindIndex can locate it, and it
            // already carries the outer form's matrix.
            foreach (IntPtr form in resolved.SelectMany(edit => edit.Forms).Distinct().ToList())
            {
                Ungroup(page, form);
            }

            // The handles in resolved are still usable after ungrouping because children are moved
            // to the page as the same handles.
            resolved.ForEach(edit => ApplyEdit(page, edit, systemFont));
        }

        /// <summary>
        /// The first index selects a top-level page object, and each later index selects a child
        /// inside the previous form. For path [3, 1], the form at page index 3 is recorded and its
        /// child 1 becomes the target. A zero handle at any step ends the walk and yields null.
        /// </summary>
        private static ResolvedEdit Resolve(IntPtr page, PdfElementEdit edit)
        {
            IReadOnlyList<int> path = edit.Element.Path;
            IntPtr pageObject = PdfiumNative.FPDFPage_GetObject(page, path[0]);
            List<IntPtr> forms = new List<IntPtr>();

            for (int index = 1; index < path.Count && pageObject != IntPtr.Zero; index++)
            {
                forms.Add(pageObject);
                pageObject = PdfiumNative.FPDFFormObj_GetObject(pageObject, (uint)path[index]);
            }

            if (pageObject == IntPtr.Zero)
            {
                Trace.TraceWarning("[PDFELEMENT-002] A changed page element was not found: " + edit.Element.Key + ".");
                return null;
            }

            return new ResolvedEdit(edit, pageObject, forms);
        }

        /// <summary>
        /// Searches the page's top-level objects for the handle and throws when it is absent, for
        /// example when a form is still nested inside another form.
        /// </summary>
        private static int FindIndex(IntPtr page, IntPtr pageObject)
        {
            int count = PdfiumNative.FPDFPage_CountObjects(page);
            for (int index = 0; index < count; index++)
            {
                if (PdfiumNative.FPDFPage_GetObject(page, index) == pageObject)
                {
                    return index;
                }
            }

            throw new PdfDocumentException(
                Models.Pdf.PdfFailureReason.WriteFailed,
                "PDFELEMENT-003",
                "A page element is not on the page it was read from.");
        }

        /// <summary>
        /// Children are collected first because removing one from the form renumbers the rest. Each
        /// child is baked with the form's matrix so it keeps its place on the page, then inserted
        /// just after the form in its original order. For a form at index 3 with two children, they
        /// land at 4 and 5 and move down to 3 and 4 once the form is removed, so stacking order is
        /// preserved.
        /// </summary>
        private static void Ungroup(IntPtr page, IntPtr form)
        {
            int formIndex = FindIndex(page, form);
            PdfAffineMatrix matrix = PdfPageElementReader.GetMatrix(form);
            int count = PdfiumNative.FPDFFormObj_CountObjects(form);
            List<IntPtr> children = Enumerable.Range(0, count)
                .Select(childIndex => PdfiumNative.FPDFFormObj_GetObject(form, (uint)childIndex))
                .ToList();

            for (int index = 0; index < children.Count; index++)
            {
                IntPtr child = children[index];
                PdfiumNative.FPDFFormObj_RemoveObject(form, child);
                Transform(child, matrix);
                PdfiumNative.FPDFPage_InsertObjectAtIndex(
                    page,
                    child,
                    new UIntPtr((uint)(formIndex + 1 + index)));
            }

            PdfiumNative.FPDFPage_RemoveObject(page, form);
            PdfiumNative.FPDFPageObj_Destroy(form);
        }

        /// <summary>
        /// Deletion returns at once because the destroyed handle must not be touched again. Text is
        /// changed before the move because SetText may swap in a new object, and the translation
        /// has to act on the object left on the page.
        /// </summary>
        private static void ApplyEdit(IntPtr page, ResolvedEdit resolved, PdfSystemFont systemFont)
        {
            PdfElementEdit edit = resolved.Edit;
            IntPtr pageObject = resolved.PageObject;

            if (edit.IsDeleted)
            {
                PdfiumNative.FPDFPage_RemoveObject(page, pageObject);
                PdfiumNative.FPDFPageObj_Destroy(pageObject);
                return;
            }

            if (edit.IsTextChanged)
            {
                pageObject = SetText(page, pageObject, edit, systemFont);
            }

            if (edit.IsMoved)
            {
                // The offset is a pure translation in page units, matching how the view adds it to
                // page-space points.
                Transform(pageObject, new PdfAffineMatrix(1, 0, 0, 1, edit.Offset.X, edit.Offset.Y));
            }
        }

        /// <summary>
        /// The clip path gets the same matrix so clipping stays aligned with the moved content.
        /// </summary>
        private static void Transform(IntPtr pageObject, PdfAffineMatrix matrix)
        {
            PdfiumNative.FPDFPageObj_Transform(
                pageObject,
                matrix.A,
                matrix.B,
                matrix.C,
                matrix.D,
                matrix.E,
                matrix.F);
            PdfiumNative.FPDFPageObj_TransformClipPath(
                pageObject,
                matrix.A,
                matrix.B,
                matrix.C,
                matrix.D,
                matrix.E,
                matrix.F);
        }

        private static IntPtr SetText(
            IntPtr page,
            IntPtr textObject,
            PdfElementEdit edit,
            PdfSystemFont systemFont)
        {
            // A system-font edit gets a new object, while any other edit sets the string in place
            // and returns the same handle.
            if (edit.UsesSystemFont)
            {
                return ReplaceWithSystemFont(page, textObject, edit.CurrentText, systemFont);
            }

            if (PdfiumNative.FPDFText_SetText(textObject, edit.CurrentText) == 0)
            {
                throw new PdfDocumentException(
                    Models.Pdf.PdfFailureReason.WriteFailed,
                    "PDFELEMENT-004",
                    "The PDF engine could not change the text of a page element.");
            }

            return textObject;
        }

        private static IntPtr ReplaceWithSystemFont(
            IntPtr page,
            IntPtr textObject,
            string text,
            PdfSystemFont systemFont)
        {
            // A non-positive font size is replaced by 1 so the new object still gets a usable
            // size.
            PdfiumNative.FPDFTextObj_GetFontSize(textObject, out float fontSize);
            IntPtr replacement = PdfiumNative.FPDFPageObj_CreateTextObj(
                systemFont.Document,
                systemFont.GetFont(),
                fontSize > 0 ? fontSize : 1f);
            // The replacement is not yet on the page, so it is destroyed here on failure.
            if (replacement == IntPtr.Zero || PdfiumNative.FPDFText_SetText(replacement, text) == 0)
            {
                if (replacement != IntPtr.Zero)
                {
                    PdfiumNative.FPDFPageObj_Destroy(replacement);
                }
                throw new PdfDocumentException(
                    Models.Pdf.PdfFailureReason.WriteFailed,
                    "PDFELEMENT-005",
                    "The PDF engine could not create the replacement text.");
            }

            CopyAppearance(textObject, replacement);
            // Inserting at the old object's index pushes the old object back by one, so once the
            // old object is removed the replacement holds its stacking position.
            PdfiumNative.FPDFPage_InsertObjectAtIndex(page, replacement, new UIntPtr((uint)FindIndex(page, textObject)));
            PdfiumNative.FPDFPage_RemoveObject(page, textObject);
            PdfiumNative.FPDFPageObj_Destroy(textObject);
            return replacement;
        }

        /// <summary>
        /// Copies only the matrix and the fill colour, each only when it can be read from the
        /// source. Other properties keep the new object's defaults.
        /// </summary>
        private static void CopyAppearance(IntPtr source, IntPtr target)
        {
            if (PdfiumNative.FPDFPageObj_GetMatrix(source, out PdfiumNative.MatrixF matrix) != 0)
            {
                PdfiumNative.FPDFPageObj_SetMatrix(target, ref matrix);
            }

            if (PdfiumNative.FPDFPageObj_GetFillColor(source, out uint red, out uint green, out uint blue, out uint alpha) != 0)
            {
                PdfiumNative.FPDFPageObj_SetFillColor(target, red, green, blue, alpha);
            }
        }
    }
}
