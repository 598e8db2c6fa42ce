/*
 * Two static classes work on a SolidWorks drawing. The note editor creates, finds, updates and
 * reads text notes on a sheet, and the save service writes the session's drawing as a template.
 * Note requests carry millimetres and degrees, which go through DrawingTableUnits and
 * DegreesToRadians before each COM call. Failures in the note editor are added as coded messages
 * to the caller's shared warnings list instead of being thrown, so one bad request does not stop
 * the others. The save service checks the destination first, then writes either a sheet format or
 * a document template, and finally confirms that the file exists on disk.
 */
using System;
using System.Collections.Generic;
using ralroto.Models.Drawings;

namespace ralroto.Services.SolidWorks.Templates
{
    internal static class DrawingTemplateNoteEditor
    {
        /// <summary>
        /// Multiplying by this turns degrees into radians, and Read divides by it to turn them
        /// back; for example, 90 * π/180 ≈ 1.5708.
        /// </summary>
        private const double DegreesToRadians = Math.PI / 180;

        /// <summary>
        /// Creates one note per request and then applies the rest of that request's settings to it.
        /// A note counts as added once CreateNote returns it, whatever ApplyNote returns. ApplyNote
        /// gets no document here, so SetSaveFlag is not called. Requests whose creation fails add
        /// warning 001 and are skipped, so the result can be lower than the number of requests.
        /// </summary>
        public static int AddNotes(global::SolidWorks.Interop.sldworks.DrawingDoc drawing,
            IEnumerable<DrawingTemplateNoteRequest> notes, List<string> warnings)
        {
            int added = 0;
            foreach (DrawingTemplateNoteRequest noteRequest in notes)
            {
                global::SolidWorks.Interop.sldworks.Note note = CreateNote(drawing, noteRequest, warnings);
                if (note != null)
                {
                    ApplyNote(note, noteRequest, warnings);
                    added++;
                }
            }
            return added;
        }

        private static global::SolidWorks.Interop.sldworks.Note CreateNote(global::SolidWorks.Interop.sldworks.DrawingDoc drawing,
            DrawingTemplateNoteRequest request, List<string> warnings)
        {
            global::SolidWorks.Interop.sldworks.Note note = null;
            // Missing X, Y, height and angle become 0 through GetValueOrDefault, and Z is always
            // 0. The text from Change supplies the detail for warning 001 below.
            string error = Services.SolidWorks.Tables.DrawingTableComAccess.Change(delegate
            {
                note = drawing.CreateText2(request.Text,
                    Services.SolidWorks.Tables.DrawingTableUnits.GetMeters(request.XMm.GetValueOrDefault()),
                    Services.SolidWorks.Tables.DrawingTableUnits.GetMeters(request.YMm.GetValueOrDefault()), 0,
                    Services.SolidWorks.Tables.DrawingTableUnits.GetMeters(request.HeightMm.GetValueOrDefault()),
                    request.AngleDegrees.GetValueOrDefault() * DegreesToRadians) as global::SolidWorks.Interop.sldworks.Note;
            });
            if (note != null)
            {
                return note;
            }
            // When Change gave no error text, a generic sentence is added so the warning is never
            // left without a reason.
            warnings.Add("[DRAWTPLNOTE-001] SolidWorks could not create a text block. " +
                         (error.Length > 0 ? error : "The note was not created."));
            return null;
        }

        /// <summary>
        /// The sheet's notes are collected once and then searched for every request. A request
        /// counts as updated only when its note is found and ApplyNote returns true. Passing the
        /// document lets ApplyNote call SetSaveFlag on it.
        /// </summary>
        public static int SetNotes(global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            global::SolidWorks.Interop.sldworks.View sheetView, IEnumerable<DrawingTemplateNoteRequest> requests,
            List<string> warnings)
        {
            List<global::SolidWorks.Interop.sldworks.Note> notes = GetNotes(sheetView);
            int updated = 0;
            foreach (DrawingTemplateNoteRequest request in requests)
            {
                global::SolidWorks.Interop.sldworks.Note note = GetNote(document, notes, request, warnings);
                if (note != null && ApplyNote(note, request, warnings, document))
                {
                    updated++;
                }
            }
            return updated;
        }

        /// <summary>
        /// A non-empty NoteId takes priority, and Name is used only without it. Names match
        /// case-insensitively and must be unique: notes named "Title" and "TITLE" both match
        /// "title", which gives warning 005 and null instead of picking one.
        /// </summary>
        private static global::SolidWorks.Interop.sldworks.Note GetNote(global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            List<global::SolidWorks.Interop.sldworks.Note> notes, DrawingTemplateNoteRequest request, List<string> warnings)
        {
            if (!string.IsNullOrEmpty(request.NoteId))
            {
                return GetNoteById(document, notes, request.NoteId, warnings);
            }
            global::SolidWorks.Interop.sldworks.Note match = null;
            foreach (global::SolidWorks.Interop.sldworks.Note note in notes)
            {
                string name = Services.SolidWorks.Tables.DrawingTableComAccess.ReadText(note.GetName);
                if (!string.Equals(name, request.Name, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (match != null)
                {
                    warnings.Add("[DRAWTPLNOTE-005] More than one text block has this name. Use 'note_id' from 'list'.");
                    return null;
                }
                match = note;
            }
            // Warning 002 is added only when no note matched; an ambiguous name has already
            // returned with warning 005.
            if (match == null)
            {
                warnings.Add("[DRAWTPLNOTE-002] No text block named '" + request.Name + "' was found.");
            }
            return match;
        }

        /// <summary>
        /// The note_id is the Base64 form of the persistent reference bytes that GetNoteId
        /// produces. Resolving it through the document only proves that the object still exists.
        /// The note itself must then be found in the given list by comparing persistent references,
        /// so an id that resolves but belongs to a note outside this list ends in warning 006.
        /// Malformed Base64 throws FormatException and gives warning 007.
        /// </summary>
        private static global::SolidWorks.Interop.sldworks.Note GetNoteById(global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            List<global::SolidWorks.Interop.sldworks.Note> notes, string noteId, List<string> warnings)
        {
            try
            {
                byte[] persistentId = Convert.FromBase64String(noteId);
                object resolved = document.Extension.GetObjectByPersistReference3(persistentId, out int status);
                if (status == 0 && resolved != null)
                {
                    foreach (global::SolidWorks.Interop.sldworks.Note note in notes)
                    {
                        global::SolidWorks.Interop.sldworks.Annotation annotation =
                            note.GetAnnotation() as global::SolidWorks.Interop.sldworks.Annotation;
                        object candidate = document.Extension.GetPersistReference3(annotation);
                        // Only a result of exactly 1 from IsSamePersistentID is taken as a match.
                        if (candidate != null && document.Extension.IsSamePersistentID(persistentId, candidate) == 1)
                        {
                            return note;
                        }
                    }
                }
                warnings.Add("[DRAWTPLNOTE-006] The note_id is missing or outside the requested sheet and target. Read 'list' again.");
            }
            catch (Exception error) when (error is System.Runtime.InteropServices.COMException || error is FormatException)
            {
                warnings.Add("[DRAWTPLNOTE-007] Could not resolve note_id: " + error.Message);
            }
            return null;
        }

        /// <summary>
        /// The line length is worked out before SetText, so when no width is given it comes from
        /// the note's current first text format. The steps then run in order: text, placement,
        /// appearance. SetSaveFlag runs before any change, so the document is marked modified even
        /// if SetText then fails. COM and InvalidOperationException errors raised at any step
        /// become warning 004 and false. Changes made before the failure stay in place.
        /// </summary>
        private static bool ApplyNote(global::SolidWorks.Interop.sldworks.Note note,
            DrawingTemplateNoteRequest request, List<string> warnings,
            global::SolidWorks.Interop.sldworks.ModelDoc2 document = null)
        {
            try
            {
                var annotation = note.GetAnnotation() as global::SolidWorks.Interop.sldworks.Annotation;
                double? lineLength = GetRequestedLineLength(annotation, request);
                document?.SetSaveFlag();
                if (request.HasText && !note.SetText(request.Text))
                {
                    warnings.Add("[DRAWTPLNOTE-003] SolidWorks did not change the text block.");
                    return false;
                }
                SetPlacement(note, annotation, request);
                SetAppearance(note, annotation, request, lineLength);
                return true;
            }
            catch (Exception error) when (error is System.Runtime.InteropServices.COMException ||
                                          error is InvalidOperationException)
            {
                warnings.Add("[DRAWTPLNOTE-004] SolidWorks could not apply the text block settings: " + error.Message);
                return false;
            }
        }

        /// <summary>
        /// Null means the line length is left alone. That happens only when the request has no
        /// width, no word_wrap and no new text. word_wrap false forces 0. Otherwise the length
        /// comes from WidthMm or from the current format. For example, word_wrap true with no width
        /// and a current LineLength of 0 throws, and ApplyNote reports it as warning 004. With only
        /// new text, the current length is returned so that it is written back after the text
        /// changes.
        /// </summary>
        private static double? GetRequestedLineLength(global::SolidWorks.Interop.sldworks.Annotation annotation,
            DrawingTemplateNoteRequest request)
        {
            if (!request.WidthMm.HasValue && request.WordWrap == null && !request.HasText)
            {
                return null;
            }
            if (request.WordWrap == false)
            {
                return 0;
            }
            var format = annotation?.GetTextFormat(0) as global::SolidWorks.Interop.sldworks.TextFormat;
            if (format == null)
            {
                throw new InvalidOperationException("The text format is unavailable.");
            }
            double lineLength = request.WidthMm == null
                ? format.LineLength
                : Services.SolidWorks.Tables.DrawingTableUnits.GetMeters(request.WidthMm.Value);
            if (request.WordWrap == true && lineLength <= 0)
            {
                throw new InvalidOperationException("Set a positive 'width_mm' to enable 'word_wrap'.");
            }
            return lineLength;
        }

        private static void SetPlacement(global::SolidWorks.Interop.sldworks.Note note,
            global::SolidWorks.Interop.sldworks.Annotation annotation, DrawingTemplateNoteRequest request)
        {
            // The position changes only when X or Y is given, and a missing axis keeps its current
            // value. For example, a request with XMm = 50 and no YMm moves the note sideways and
            // keeps the current Y.
            if (annotation != null && (request.XMm.HasValue || request.YMm.HasValue))
            {
                double[] position = annotation.GetPosition() as double[];
                double x = request.XMm == null
                    ? GetPositionPart(position, 0)
                    : Services.SolidWorks.Tables.DrawingTableUnits.GetMeters(request.XMm.Value);
                double y = request.YMm == null
                    ? GetPositionPart(position, 1)
                    : Services.SolidWorks.Tables.DrawingTableUnits.GetMeters(request.YMm.Value);
                annotation.SetPosition(x, y, 0);
            }
            if (request.AngleDegrees.HasValue)
            {
                note.Angle = request.AngleDegrees.Value * DegreesToRadians;
            }
            if (request.LockPosition.HasValue)
            {
                note.LockPosition = request.LockPosition.Value;
            }
        }

        /// <summary>
        /// A missing or too-short position array yields 0 for that axis instead of throwing.
        /// </summary>
        private static double GetPositionPart(double[] position, int index)
        {
            return position == null || position.Length <= index ? 0 : position[index];
        }

        private static void SetAppearance(global::SolidWorks.Interop.sldworks.Note note,
            global::SolidWorks.Interop.sldworks.Annotation annotation, DrawingTemplateNoteRequest request,
            double? lineLength)
        {
            // Name and Layer are read with Length, so they must not be null. An empty value keeps
            // the annotation's current name or layer.
            if (request.Name.Length > 0 && annotation != null)
            {
                annotation.SetName(request.Name);
            }
            if (request.Layer.Length > 0 && annotation != null)
            {
                annotation.Layer = request.Layer;
            }
            // Unknown or missing justification names map to 0 (vertical: -1), which skips the call
            // and keeps the note's current justification.
            int horizontal = GetJustification(request.HorizontalJustification);
            if (horizontal > 0)
            {
                note.SetTextJustification(horizontal);
            }
            int vertical = GetVerticalJustification(request.VerticalJustification);
            if (vertical >= 0)
            {
                note.SetTextVerticalJustification(vertical);
            }
            SetTextFormat(annotation, request, lineLength);
        }

        /// <summary>
        /// Returns early when there is neither a format change nor a line length to write.
        /// Otherwise the same settings go to every text format index. At least index 0 is written,
        /// even when GetTextFormatCount reports 0.
        /// </summary>
        private static void SetTextFormat(global::SolidWorks.Interop.sldworks.Annotation annotation,
            DrawingTemplateNoteRequest request, double? lineLength)
        {
            if (!HasTextFormat(request) && lineLength == null)
            {
                return;
            }
            if (annotation == null)
            {
                throw new InvalidOperationException("The note annotation is unavailable.");
            }
            int formatCount = Math.Max(1, annotation.GetTextFormatCount());
            for (int index = 0; index < formatCount; index++)
            {
                SetTextRunFormat(annotation, request, index, lineLength);
            }
        }

        private static void SetTextRunFormat(global::SolidWorks.Interop.sldworks.Annotation annotation,
            DrawingTemplateNoteRequest request, int index, double? lineLength)
        {
            // A null format or a rejected SetTextFormat throws InvalidOperationException, which
            // ApplyNote turns into warning 004. Indexes written before the failure keep their
            // changes.
            var format = annotation.GetTextFormat(index) as global::SolidWorks.Interop.sldworks.TextFormat;
            if (format == null)
            {
                throw new InvalidOperationException("The text format is unavailable.");
            }
            // A height of zero or below is ignored, matching the test in HasTextFormat.
            if (request.HeightMm.HasValue && request.HeightMm.Value > 0)
            {
                format.CharHeight = Services.SolidWorks.Tables.DrawingTableUnits.GetMeters(request.HeightMm.Value);
            }
            if (request.FontName.Length > 0)
            {
                format.TypeFaceName = request.FontName;
            }
            if (request.Bold.HasValue)
            {
                format.Bold = request.Bold.Value;
            }
            if (request.Italic.HasValue)
            {
                format.Italic = request.Italic.Value;
            }
            if (request.Underline.HasValue)
            {
                format.Underline = request.Underline.Value;
            }
            if (lineLength.HasValue)
            {
                format.LineLength = lineLength.Value;
            }
            if (!annotation.SetTextFormat(index, false, format))
            {
                throw new InvalidOperationException("SolidWorks rejected the text format.");
            }
        }

        /// <summary>
        /// Mirrors the conditions in SetTextRunFormat without the line length, which SetTextFormat
        /// checks on its own.
        /// </summary>
        private static bool HasTextFormat(DrawingTemplateNoteRequest request)
        {
            return (request.HeightMm.HasValue && request.HeightMm.Value > 0) ||
                   request.FontName.Length > 0 || request.Bold.HasValue || request.Italic.HasValue ||
                   request.Underline.HasValue;
        }

        /// <summary>
        /// The match is ordinal and case-sensitive, so "Left" returns 0 and leaves the
        /// justification unchanged. The names must stay in step with GetJustificationNames.
        /// </summary>
        private static int GetJustification(string name)
        {
            if (string.Equals(name, "left", StringComparison.Ordinal)) return 1;
            if (string.Equals(name, "center", StringComparison.Ordinal)) return 2;
            if (string.Equals(name, "right", StringComparison.Ordinal)) return 3;
            return 0;
        }

        /// <summary>
        /// Returns -1 for unknown names because 0 is a valid code here ("top").
        /// </summary>
        private static int GetVerticalJustification(string name)
        {
            if (string.Equals(name, "top", StringComparison.Ordinal)) return 0;
            if (string.Equals(name, "middle", StringComparison.Ordinal)) return 1;
            if (string.Equals(name, "bottom", StringComparison.Ordinal)) return 2;
            return -1;
        }

        /// <summary>
        /// Lists the names GetJustification accepts, in the order of their codes 1 to 3.
        /// </summary>
        public static List<string> GetJustificationNames()
        {
            return new List<string> { "left", "center", "right" };
        }

        public static List<string> GetVerticalJustificationNames()
        {
            return new List<string> { "top", "middle", "bottom" };
        }

        /// <summary>
        /// A null view or a null annotation array yields an empty list. Only annotations whose type
        /// reads as swNote are kept. The fallback of -1 used when the type cannot be read never
        /// equals swNote, so such annotations are skipped.
        /// </summary>
        public static List<global::SolidWorks.Interop.sldworks.Note> GetNotes(global::SolidWorks.Interop.sldworks.View sheetView)
        {
            var notes = new List<global::SolidWorks.Interop.sldworks.Note>();
            if (sheetView == null) return notes;
            var annotations = Services.SolidWorks.Tables.DrawingTableComAccess.Read(delegate
            {
                return sheetView.GetAnnotations() as object[];
            }, null);
            if (annotations == null) return notes;
            foreach (object candidate in annotations)
            {
                var annotation = candidate as global::SolidWorks.Interop.sldworks.Annotation;
                if (annotation == null || Services.SolidWorks.Tables.DrawingTableComAccess.Read(delegate
                {
                    return ((global::SolidWorks.Interop.sldworks.IAnnotation)annotation).GetType();
                }, -1) != (int)global::SolidWorks.Interop.swconst.swAnnotationType_e.swNote)
                {
                    continue;
                }
                var note = Services.SolidWorks.Tables.DrawingTableComAccess.Read(delegate
                {
                    return annotation.GetSpecificAnnotation() as global::SolidWorks.Interop.sldworks.Note;
                }, null);
                if (note != null) notes.Add(note);
            }
            return notes;
        }

        /// <summary>
        /// Builds a snapshot of one note. Layer and FontName are preset to "" so that they stay
        /// empty when the annotation or its first format cannot be read. The angle is turned from
        /// radians back into degrees and rounded to two places, so 1.5708 becomes 90.0. Placement
        /// comes before layout; both return at once when the annotation is null.
        /// </summary>
        public static DrawingTemplateNoteInfo Read(global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            global::SolidWorks.Interop.sldworks.Note note, List<string> warnings)
        {
            global::SolidWorks.Interop.sldworks.Annotation annotation =
                Services.SolidWorks.Tables.DrawingTableComAccess.Read(delegate
                {
                    return note.GetAnnotation() as global::SolidWorks.Interop.sldworks.Annotation;
                }, null);
            var info = new DrawingTemplateNoteInfo
            {
                NoteId = GetNoteId(document, annotation, warnings)
            };
            info.Name = Services.SolidWorks.Tables.DrawingTableComAccess.ReadText(note.GetName);
            info.Text = Services.SolidWorks.Tables.DrawingTableComAccess.ReadText(note.GetText);
            info.LinkedText = Services.SolidWorks.Tables.DrawingTableComAccess.ReadText(delegate
            {
                return note.PropertyLinkedText;
            });
            info.Layer = "";
            info.FontName = "";
            info.AngleDegrees = Math.Round(Services.SolidWorks.Tables.DrawingTableComAccess.Read(delegate
            {
                return note.Angle;
            }, 0.0) / DegreesToRadians, 2);
            info.LockPosition = Services.SolidWorks.Tables.DrawingTableComAccess.Read(delegate
            {
                return note.LockPosition;
            }, false);
            SetReadPlacement(info, annotation);
            SetReadLayout(info, annotation, warnings);
            return info;
        }

        /// <summary>
        /// The bytes are Base64-encoded into the note_id that GetNoteById later decodes. A null or
        /// empty reference gives "" and warning 008, with Change's error text appended.
        /// </summary>
        private static string GetNoteId(global::SolidWorks.Interop.sldworks.ModelDoc2 document,
            global::SolidWorks.Interop.sldworks.Annotation annotation, List<string> warnings)
        {
            byte[] reference = null;
            string error = Services.SolidWorks.Tables.DrawingTableComAccess.Change(delegate
            {
                reference = document.Extension.GetPersistReference3(annotation) as byte[];
            });
            if (reference != null && reference.Length > 0)
            {
                return Convert.ToBase64String(reference);
            }
            warnings.Add("[DRAWTPLNOTE-008] SolidWorks did not provide a note_id. " + error);
            return "";
        }

        /// <summary>
        /// The width comes from the first text format's line length, and word_wrap is true only
        /// when that length is positive. This matches GetRequestedLineLength, which writes 0 for
        /// word_wrap false. If WidthMm stays unset because the format is missing or the read
        /// failed, warning 009 is added.
        /// </summary>
        private static void SetReadLayout(DrawingTemplateNoteInfo info,
            global::SolidWorks.Interop.sldworks.Annotation annotation, List<string> warnings)
        {
            if (annotation == null) return;
            var layoutError = Services.SolidWorks.Tables.DrawingTableComAccess.Change(delegate
            {
                var format = annotation.GetTextFormat(0) as global::SolidWorks.Interop.sldworks.TextFormat;
                if (format == null) return;
                double lineLength = format.LineLength;
                info.WidthMm = Services.SolidWorks.Tables.DrawingTableUnits.GetMillimeters(lineLength);
                info.WordWrap = lineLength > 0;
            });
            if (!info.WidthMm.HasValue)
            {
                warnings.Add("[DRAWTPLNOTE-009] SolidWorks did not provide the text block width. " + layoutError);
            }
        }

        /// <summary>
        /// A missing position reads as 0, 0. Height, font, bold and italic come only from the first
        /// text format, and none of them is set when that format is null. Underline is not read.
        /// </summary>
        private static void SetReadPlacement(DrawingTemplateNoteInfo info,
            global::SolidWorks.Interop.sldworks.Annotation annotation)
        {
            if (annotation == null) return;
            var position = Services.SolidWorks.Tables.DrawingTableComAccess.Read(delegate
            {
                return annotation.GetPosition() as double[];
            }, null);
            info.XMm = Services.SolidWorks.Tables.DrawingTableUnits.GetMillimeters(GetPositionPart(position, 0));
            info.YMm = Services.SolidWorks.Tables.DrawingTableUnits.GetMillimeters(GetPositionPart(position, 1));
            info.Layer = Services.SolidWorks.Tables.DrawingTableComAccess.ReadText(delegate { return annotation.Layer; });
            var format = Services.SolidWorks.Tables.DrawingTableComAccess.Read(delegate
            {
                return annotation.GetTextFormat(0) as global::SolidWorks.Interop.sldworks.TextFormat;
            }, null);
            if (format == null) return;
            info.HeightMm = Services.SolidWorks.Tables.DrawingTableUnits.GetMillimeters(
                Services.SolidWorks.Tables.DrawingTableComAccess.Read(delegate { return format.CharHeight; }, 0.0));
            info.FontName = Services.SolidWorks.Tables.DrawingTableComAccess.ReadText(delegate
            {
                return format.TypeFaceName;
            });
            info.Bold = Services.SolidWorks.Tables.DrawingTableComAccess.Read(delegate { return format.Bold; }, false);
            info.Italic = Services.SolidWorks.Tables.DrawingTableComAccess.Read(delegate { return format.Italic; }, false);
        }
    }

    internal static class DrawingTemplateSaveService
    {
        /// <summary>
        /// A successful Write is not trusted alone: the destination must also exist on disk, or
        /// error 001 is returned. HasPendingChanges is cleared only after a document template save;
        /// a sheet-format save leaves it unchanged.
        /// </summary>
        public static bool Save(DrawingTemplateSession session,
            DrawingTemplateRequest request, out string error)
        {
            string destination = request.SaveDestinationPath;
            if (!IsDestinationAvailable(destination, request.Overwrite, out error))
            {
                return false;
            }
            if (!Write(session, destination, out error))
            {
                return false;
            }
            if (System.IO.File.Exists(destination))
            {
                if (!DrawingTemplateRequest.IsSheetFormatFile(destination))
                {
                    session.HasPendingChanges = false;
                }
                return true;
            }
            error = "[DRAWTPLSAVE-001] SolidWorks reported success, but the template file was not created.";
            return false;
        }

        /// <summary>
        /// The checks run in order. A path that names a folder fails with 002 before the parent
        /// check. A path whose parent cannot be taken, such as a drive root, gives null, which
        /// becomes "" and fails with 003. An existing file fails with 004 only when overwrite is
        /// not allowed.
        /// </summary>
        internal static bool IsDestinationAvailable(string destination, bool isOverwriteAllowed, out string error)
        {
            error = "";
            if (System.IO.Directory.Exists(destination))
            {
                error = "[DRAWTPLSAVE-002] The template path points to a directory.";
                return false;
            }
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(destination) ?? ""))
            {
                error = "[DRAWTPLSAVE-003] The template destination directory does not exist.";
                return false;
            }
            if (!isOverwriteAllowed && System.IO.File.Exists(destination))
            {
                error = "[DRAWTPLSAVE-004] The template file already exists. Pass 'overwrite': true to replace it.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// The destination's file type alone decides whether only the sheet format or the whole
        /// document is written.
        /// </summary>
        private static bool Write(DrawingTemplateSession session, string destination, out string error)
        {
            if (DrawingTemplateRequest.IsSheetFormatFile(destination))
            {
                return SaveSheetFormat(session.Sheet, destination, out error);
            }
            return SaveDocumentTemplate(session, destination, out error);
        }

        /// <summary>
        /// An empty text from ChangeChecked means success, and "SolidWorks returned false." is used
        /// as the failure text when SaveFormat returns false. After a successful save, the sheet's
        /// template name is pointed at the new file.
        /// </summary>
        private static bool SaveSheetFormat(global::SolidWorks.Interop.sldworks.Sheet sheet, string destination, out string error)
        {
            string failure = Services.SolidWorks.Tables.DrawingTableComAccess.ChangeChecked(delegate
            {
                return sheet.SaveFormat(destination);
            }, "SolidWorks returned false.");
            if (failure.Length == 0)
            {
                sheet.SetTemplateName(destination);
                error = "";
                return true;
            }
            error = "[DRAWTPLSAVE-005] SolidWorks could not save the sheet format. " + failure;
            return false;
        }

        /// <summary>
        /// Silent is always set. SaveReferenced is added unless the tool is saving over the same
        /// file it opened. The errors value filled in by SaveAs is put into message 006. A
        /// COMException gives message 007 instead of being thrown.
        /// </summary>
        private static bool SaveDocumentTemplate(DrawingTemplateSession session, string destination, out string error)
        {
            int errors = 0;
            int warnings = 0;
            int options = (int)global::SolidWorks.Interop.swconst.swSaveAsOptions_e.swSaveAsOptions_Silent;
            if (!IsOwnFile(session, destination))
            {
                options |= (int)global::SolidWorks.Interop.swconst.swSaveAsOptions_e.swSaveAsOptions_SaveReferenced;
            }
            try
            {
                bool saved = session.Document.Extension.SaveAs(destination,
                    (int)global::SolidWorks.Interop.swconst.swSaveAsVersion_e.swSaveAsCurrentVersion,
                    options, null, ref errors, ref warnings);
                error = saved ? "" :
                    "[DRAWTPLSAVE-006] SolidWorks did not save the drawing template. Error " + errors + ".";
                return saved;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                error = "[DRAWTPLSAVE-007] SolidWorks error: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// True only when the session opened the file itself and the paths match case-insensitively
        /// as text. Two different spellings of the same location, such as relative and absolute, do
        /// not match.
        /// </summary>
        private static bool IsOwnFile(DrawingTemplateSession session, string destination)
        {
            return session.WasOpenedByTool && string.Equals(session.SourcePath, destination, StringComparison.OrdinalIgnoreCase);
        }
    }
}
