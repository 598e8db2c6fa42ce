/*
 * Inserts a label as a note on the active drawing and places it inside its cell. The note's text
 * height is set through its first text format, and the note is then positioned at a fixed offset
 * from the cell's left edge and bottom edge. A missing note, annotation or text format only logs a
 * warning, and the note stays as it was inserted.
 */
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn {
    internal static class CutMapLabelWriter {
        private const int MainTextFormat = 0;
        private const double LabelLeftRatio = 0.45;

        public static void SetLabel(ModelDoc2 drawingModel, CutMapLabel label, CutMapCell cell) {
            // The selection is cleared so that the note is inserted with nothing selected.
            drawingModel.ClearSelection2(true);

            Note note = drawingModel.InsertNote(label.Text) as Note;

            if (note == null) {
                AddInDiagnosticsLog.WriteWarning("CUTLABEL-001", "Note for a cut list item was not inserted.");
                return;
            }

            Annotation annotation = note.GetAnnotation() as Annotation;

            if (annotation == null) {
                AddInDiagnosticsLog.WriteWarning("CUTLABEL-002", "Inserted note has no annotation, so it stays unplaced.");
                return;
            }

            SetCharHeight(annotation, label.CharHeight);
            // Example: a cell centered at (0.065, 0.2) that is 0.1 wide and 0.055 high, with a
            // block height of 0.0105, puts the note at x = 0.065 − 0.045 = 0.02 and y = 0.2 −
            // 0.0275 + 0.0105 = 0.183.
            annotation.SetPosition2(GetLeft(cell), GetBottom(cell, label), 0);
        }

        private static void SetCharHeight(Annotation annotation, double charHeight) {
            if (annotation.GetTextFormatCount() <= 0) {
                AddInDiagnosticsLog.WriteWarning(
                    "CUTLABEL-005",
                    "Note has no own text format, so the document font height stays.");
                return;
            }

            TextFormat textFormat = annotation.GetTextFormat(MainTextFormat) as TextFormat;

            if (textFormat == null) {
                AddInDiagnosticsLog.WriteWarning("CUTLABEL-003", "Note text format is not available, so the default height stays.");
                return;
            }

            // Changing the format object has no effect until it is written back below.
            textFormat.CharHeight = charHeight;

            // Passing false for the document-default flag applies the supplied format to this note
            // instead of the document's default format.
            if (!annotation.SetTextFormat(MainTextFormat, false, textFormat)) {
                AddInDiagnosticsLog.WriteWarning("CUTLABEL-004", "Note text height was not applied.");
            }
        }

        private static double GetLeft(CutMapCell cell) {
            return cell.CenterX - cell.Width * LabelLeftRatio;
        }

        private static double GetBottom(CutMapCell cell, CutMapLabel label) {
            return cell.CenterY - cell.Height * 0.5 + label.BlockHeight;
        }
    }
}
