/*
 * Runs one drawing-template request against an open session and returns a report that describes
 * the document, its sheet and the outcome. Execute chooses a branch by action. Batch runs child
 * requests in order, List and Edit read segments and notes into the report, and Save writes the
 * document to a destination. Any other action adds, sets or deletes elements, then redraws and
 * sets the save flag. Every report starts from CreateReport, so document, sheet and size fields
 * are filled before the action runs. COM calls go through DrawingTableComAccess, which returns
 * empty text on success; otherwise that text becomes a warning.
 */
using SolidWorks.Interop.sldworks;
using System.Collections.Generic;
using ralroto.Models.Drawings;
using ralroto.Services.SolidWorks.Tables;

namespace ralroto.Services.SolidWorks.Templates
{
    /// <summary>
    /// Performs drawing-sheet-format edits through the SolidWorks COM API.
    /// </summary>
    internal sealed partial class DrawingTemplateEditService
    {
        /// <summary>
        /// Public entry point; the session layer finds or opens the document first and then calls
        /// the static Execute below.
        /// </summary>
        public DrawingTemplateEditReport Execute(SldWorks application, DrawingTemplateRequest request, out string error)
        {
            return ExecuteWithSession(application, request, out error);
        }

        /// <summary>
        /// Returns null when a save fails or a batch finds an unavailable save destination, with
        /// the reason in error; other failures become warnings in a non-null report.
        /// </summary>
        private static DrawingTemplateEditReport Execute(DrawingTemplateSession session, DrawingTemplateRequest request, out string error)
        {
            error = "";
            DrawingTemplateEditReport report = CreateReport(session, request);
            if (request.Action == DrawingTemplateAction.Batch) {
                return ExecuteBatch(session, request, report, out error);
            }
            else if (request.Action == DrawingTemplateAction.Edit) {
                // Edit does not touch the document: it only marks the session as having pending
                // changes and then reports the same listing as List.
                session.HasPendingChanges = true;
                SetListResult(session, request, report);
            }
            else if (request.Action == DrawingTemplateAction.List) {
                SetListResult(session, request, report);
            }
            else if (request.Action == DrawingTemplateAction.Save) {
                if (!SetSaveResult(session, request, report, out error)) {
                    return null;
                }
            }
            else {
                session.HasPendingChanges = true;
                // The redraw runs even when nothing changed, but the save flag is set only when at
                // least one element was added, set or deleted.
                report.ChangedCount = GetChangeCount(session, request, report.Warnings);
                DrawingTableComAccess.Change(() => session.Document.GraphicsRedraw2());
                if (report.ChangedCount > 0) {
                    SetDocumentModified(session.Document, report.Warnings);
                }
            }
            return report;
        }

        private static void SetDocumentModified(ModelDoc2 document, List<string> warnings)
        {
            // A failure here does not stop the request; it is reported as warning DRAWTPLEDIT-003.
            string error = DrawingTableComAccess.Change(document.SetSaveFlag);
            if (error.Length == 0) {
                return;
            }
            warnings.Add("[DRAWTPLEDIT-003] SolidWorks did not mark the drawing as modified: " + error);
        }

        /// <summary>
        /// Runs child requests in sequence on the same session, adding their change counts together
        /// and collecting their reports as Steps.
        /// </summary>
        private static DrawingTemplateEditReport ExecuteBatch(
            DrawingTemplateSession session, DrawingTemplateRequest request, DrawingTemplateEditReport report, out string error)
        {
            error = "";
            // Ends the batch's own request on the session so that each child can begin and
            // complete its own request in turn.
            session.CompleteRequest();
            // Every save destination is checked before any child runs, so one unavailable path
            // aborts the whole batch with null and no edits.
            foreach (DrawingTemplateRequest child in request.Actions) {
                if (child.Action == DrawingTemplateAction.Save &&
                    !DrawingTemplateSaveService.IsDestinationAvailable(
                        child.SaveDestinationPath, child.Overwrite, out error)) {
                    return null;
                }
            }
            // Stops at the first child that cannot begin, fails or produces a warning. For
            // example, if the second of three children warns, Steps holds two entries and the
            // third child never runs.
            foreach (DrawingTemplateRequest child in request.Actions) {
                if (!session.BeginRequest(child, out error)) {
                    report.Warnings.Add(error);
                    return report;
                }
                DrawingTemplateEditReport childReport = Execute(session, child, out error);
                if (childReport == null) {
                    report.Warnings.Add(error);
                    return report;
                }
                report.Steps.Add(childReport);
                report.ChangedCount += childReport.ChangedCount;
                if (childReport.Warnings.Count > 0) {
                    report.Warnings.AddRange(childReport.Warnings);
                    return report;
                }
                // A child that stops the batch early is not completed here; the caller's finally
                // block completes it.
                session.CompleteRequest();
            }
            return report;
        }

        /// <summary>
        /// Maps the action to its editor; any action not matched here falls through to deleting
        /// elements by name.
        /// </summary>
        private static int GetChangeCount(DrawingTemplateSession session, DrawingTemplateRequest request, List<string> warnings)
        {
            if (request.Action == DrawingTemplateAction.AddLines) {
                return DrawingTemplateSketchEditor.AddLines(session.Document, request.Lines, warnings);
            }
            if (request.Action == DrawingTemplateAction.AddNotes) {
                return DrawingTemplateNoteEditor.AddNotes(session.Drawing, request.Notes, warnings);
            }
            if (request.Action == DrawingTemplateAction.SetNotes) {
                return DrawingTemplateNoteEditor.SetNotes(session.Document, session.SheetView, request.Notes, warnings);
            }
            return DeleteElements(session, request, warnings);
        }

        private static DrawingTemplateEditReport CreateReport(DrawingTemplateSession session, DrawingTemplateRequest request)
        {
            DrawingTemplateEditReport report = new DrawingTemplateEditReport {
                Action = DrawingTemplateRequest.GetActionName(request.Action),
                Target = request.Target
            };
            // These fields describe the document and sheet as they are before the action runs.
            report.DocumentName = DrawingTableComAccess.ReadText(session.Document.GetTitle);
            report.DocumentPath = DrawingTableComAccess.ReadText(session.Document.GetPathName);
            report.SourcePath = session.SourcePath;
            report.WasOpenedByTool = session.WasOpenedByTool;
            report.SheetName = DrawingTableComAccess.ReadText(session.Sheet.GetName);
            report.SheetFormatName = DrawingTableComAccess.ReadText(session.Sheet.GetSheetFormatName);
            report.TemplateName = DrawingTableComAccess.ReadText(session.Sheet.GetTemplateName);
            SetSheetSize(report, session.Sheet);
            return report;
        }

        private static void SetSheetSize(DrawingTemplateEditReport report, Sheet sheet)
        {
            double width = 0.0;
            double height = 0.0;
            // Both values start at 0.0, so a failed GetSize reports a zero size. SolidWorks gives
            // sheet sizes in metres, and GetMillimeters converts them for the report.
            DrawingTableComAccess.Change(() => sheet.GetSize(ref width, ref height));
            report.SheetWidthMm = DrawingTableUnits.GetMillimeters(width);
            report.SheetHeightMm = DrawingTableUnits.GetMillimeters(height);
        }

        private static void SetListResult(DrawingTemplateSession session, DrawingTemplateRequest request, DrawingTemplateEditReport report)
        {
            int matchedCount = 0;
            // The segment and note filters are tested independently, so a request that matches
            // both lists both kinds.
            if (request.IsTypeMatched("segment")) {
                matchedCount += AddSegments(session, request, report);
            }
            if (request.IsTypeMatched("note")) {
                matchedCount += AddNotes(session, request, report);
            }
            report.MatchedCount = matchedCount;
            // Limit applies to each kind separately. With 30 segments, 5 notes and Limit 10, the
            // report holds 10 + 5 = 15 items against 35 matched, so IsTruncated is true.
            report.IsTruncated = report.Segments.Count + report.Notes.Count < matchedCount;
        }

        private static int AddSegments(
            DrawingTemplateSession session, DrawingTemplateRequest request, DrawingTemplateEditReport report)
        {
            List<SketchSegment> segments = DrawingTemplateSketchEditor.GetSegments(session.Sheet, session.SheetView, request.IsSheetFormatTarget);
            for (int index = 0; index < segments.Count && index < request.Limit; index += 1) {
                report.Segments.Add(DrawingTemplateSketchEditor.Read(segments[index]));
            }
            // Returns the full count rather than the number added, so MatchedCount reflects
            // everything present.
            return segments.Count;
        }

        private static int AddNotes(
            DrawingTemplateSession session, DrawingTemplateRequest request, DrawingTemplateEditReport report)
        {
            // Notes come from the sheet view whatever IsSheetFormatTarget is set to.
            List<Note> notes = DrawingTemplateNoteEditor.GetNotes(session.SheetView);
            for (int index = 0; index < notes.Count && index < request.Limit; index += 1) {
                report.Notes.Add(DrawingTemplateNoteEditor.Read(session.Document, notes[index], report.Warnings));
            }
            return notes.Count;
        }

        private static int DeleteElements(DrawingTemplateSession session, DrawingTemplateRequest request, List<string> warnings)
        {
            // Segments and notes are looked up once for all names. The result counts names
            // deleted; a missing or failed name adds a warning instead.
            List<SketchSegment> segments = DrawingTemplateSketchEditor.GetSegments(session.Sheet, session.SheetView, request.IsSheetFormatTarget);
            List<Note> notes = DrawingTemplateNoteEditor.GetNotes(session.SheetView);
            int deletedCount = 0;
            foreach (string name in request.Names) {
                if (IsDeleted(session, segments, notes, name, warnings)) {
                    deletedCount += 1;
                }
            }
            return deletedCount;
        }

        private static bool IsDeleted(
            DrawingTemplateSession session, IEnumerable<SketchSegment> segments, IEnumerable<Note> notes,
            string name, List<string> warnings)
        {
            System.Func<bool> select = GetSelector(segments, notes, name);
            // A null selector means no segment or note carries the name.
            if (select == null) {
                warnings.Add("[DRAWTPLEDIT-001] No element named '" + name + "' was found.");
                return false;
            }
            string error = DrawingTableComAccess.Change(() => {
                // Clearing the selection first means EditDelete acts only on the element that
                // select() picks.
                session.Document.ClearSelection2(true);
                if (select()) {
                    session.Document.EditDelete();
                }
            });
            if (error.Length == 0) {
                return true;
            }
            warnings.Add("[DRAWTPLEDIT-002] SolidWorks could not delete '" + name + "': " + error);
            return false;
        }

        /// <summary>
        /// Segments are searched before notes, so if a segment and a note share a name, the segment
        /// is chosen. A note whose annotation cannot be read is skipped and the search goes on.
        /// </summary>
        private static System.Func<bool> GetSelector(
            IEnumerable<SketchSegment> segments, IEnumerable<Note> notes, string name)
        {
            foreach (SketchSegment segment in segments) {
                if (IsNamed(DrawingTableComAccess.ReadText(segment.GetName), name)) {
                    return () => segment.Select4(false, null);
                }
            }
            foreach (Note note in notes) {
                if (IsNamed(DrawingTableComAccess.ReadText(note.GetName), name)) {
                    Annotation annotation = DrawingTableComAccess.Read<Annotation>(() => note.GetAnnotation() as Annotation, null);
                    if (annotation != null) {
                        return () => annotation.Select3(false, null);
                    }
                }
            }
            return null;
        }

        private static bool IsNamed(string actual, string expected)
        {
            // Names are compared ordinally without regard to case, so "Line1" matches "LINE1".
            return string.Equals(actual, expected, System.StringComparison.OrdinalIgnoreCase);
        }

        private static bool SetSaveResult(
            DrawingTemplateSession session, DrawingTemplateRequest request,
            DrawingTemplateEditReport report, out string error)
        {
            // On failure, error carries the save service's message and Execute returns null.
            if (!DrawingTemplateSaveService.Save(session, request, out error)) {
                return false;
            }
            report.IsSaved = true;
            report.SavedPath = request.SaveDestinationPath;
            // A successful save counts as one change in the report.
            report.ChangedCount = 1;
            return true;
        }
    }
}
