/*
 * Finds the first part document referenced by a view on the drawing's current sheet. Views of
 * other document types, such as assemblies, are passed over, and null is returned when no view
 * references a part.
 */
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn {
    internal static class DrawingReferenceReader {
        public static ModelDoc2 GetReferencedPart(DrawingDoc drawing) {
            View view = drawing.GetFirstView() as View;

            // The first entry from GetFirstView is the sheet itself, so the walk starts at the
            // view after it.
            if (view != null) {
                view = view.GetNextView() as View;
            }

            while (view != null) {
                ModelDoc2 referencedModel = view.ReferencedDocument;

                if (referencedModel is PartDoc) {
                    return referencedModel;
                }

                view = view.GetNextView() as View;
            }

            return null;
        }
    }
}
