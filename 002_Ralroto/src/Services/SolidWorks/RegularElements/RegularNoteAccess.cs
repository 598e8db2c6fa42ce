/*
 * Reads drawing notes into note data and recreates them in another drawing. Read skips BOM
 * balloons and blank notes and builds the candidate through RegularElementReader.CreateCandidate.
 * Insert applies the stored text, format, justification, balloon, angle and position to a new
 * note.
 */
using System;
using ralroto.Models.Drawings;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks.RegularElements
{
    /// <summary>
    /// Reads and writes drawing notes, excluding BOM balloons.
    /// </summary>
    internal static class RegularNoteAccess
    {
        private const int NoBalloonStyle = 0;

        public static RegularElementCandidate Read(Annotation annotation, RegularElementReadContext context) {
            var note = annotation.GetSpecificAnnotation() as Note;
            // Non-note annotations and BOM balloons return null and are left out.
            if (note == null || note.IsBomBalloon()) return null;

            var data = CreateData(note, annotation);
            // Notes whose text is empty or only whitespace are not read.
            if (data.Text.Trim().Length == 0) return null;
            RegularElementCandidate candidate = RegularElementReader.CreateCandidate(
                RegularElementKind.Note, annotation, context);
            candidate.Element.Note = data;
            // A note counts as attached if it reports being attached or has any attached entities.
            candidate.IsAttached = note.IsAttached() || annotation.GetAttachedEntityCount3() > 0;
            return candidate;
        }

        private static RegularNoteData CreateData(Note note, Annotation annotation) {
            string displayedText = Convert.ToString(note.GetText()) ?? "";
            string linkedText = Convert.ToString(note.PropertyLinkedText) ?? "";
            // Property-linked text is preferred when present, so Text holds the linked text while
            // DisplayText holds what was shown. TextFormat stays null when the note uses the
            // document's text format.
            return new RegularNoteData {
                Text = linkedText.Length > 0 ? linkedText : displayedText,
                DisplayText = displayedText,
                AngleRadians = note.Angle,
                Justification = note.GetTextJustification(),
                BalloonStyle = note.GetBalloonStyle(),
                BalloonSize = note.GetBalloonSize(),
                TextFormat = annotation.GetUseDocTextFormat(0) ? null
                    : RegularTextFormatAccess.Read(annotation.GetTextFormat(0) as TextFormat)
            };
        }

        public static Annotation Insert(ModelDoc2 document, RegularNoteData data, double x, double y) {
            // The note is created from the stored text. SetLinkedText then writes that same text
            // as linked text if the note's linked text differs.
            var note = document.InsertNote(data.Text) as Note;
            var annotation = note == null ? null : note.GetAnnotation() as Annotation;
            if (annotation == null) return null;

            SetLinkedText(note, data.Text);
            if (data.TextFormat != null) RegularTextFormatAccess.Apply(annotation, data.TextFormat);
            note.SetTextJustification(data.Justification);
            // A balloon is applied only when the stored style differs from NoBalloonStyle.
            if (data.BalloonStyle != NoBalloonStyle)
                note.SetBalloon(data.BalloonStyle, data.BalloonSize);
            note.Angle = data.AngleRadians;
            // Position is set last, after the format, justification, balloon and angle.
            annotation.SetPosition2(x, y, 0);
            return annotation;
        }

        private static void SetLinkedText(Note note, string text) {
            if (!string.Equals(Convert.ToString(note.PropertyLinkedText) ?? "", text, StringComparison.Ordinal))
                note.PropertyLinkedText = text;
        }
    }
}
