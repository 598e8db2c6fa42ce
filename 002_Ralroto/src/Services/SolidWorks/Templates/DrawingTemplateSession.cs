/*
 * Wraps one SolidWorks drawing for template work and undoes what it changed. Open picks a host
 * document: the active drawing, an open or newly created drawing from a template path, or a
 * temporary drawing with a sheet format applied. It then runs BeginRequest, which activates the
 * requested sheet, may load a drafting standard, and switches between sheet and template editing.
 * CompleteRequest undoes the sheet and edit-mode changes, so another BeginRequest can follow on
 * the same document. Dispose does the same and also closes a drawing the session created, unless
 * KeepDocumentOpen was called first.
 */
using System;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.Drawings;
using ralroto.Services.SolidWorks.Tables;

namespace ralroto.Services.SolidWorks.Templates
{
    /// <summary>
    /// The private constructor means sessions come only from Open, which returns null with an error
    /// text instead of a half-prepared session.
    /// </summary>
    sealed class DrawingTemplateSession : IDisposable
    {
        /// <summary>
        /// Preference toggle ids passed to Get/SetUserPreferenceToggle. CreateHostDrawing turns
        /// both off while it creates a drawing, then puts back the values it read.
        /// </summary>
        const int InsertViewOnActivateSheetToggle = 225;
        const int ShowSheetFormatDialogToggle = 353;

        readonly SldWorks application;
        /// <summary>
        /// Title of a drawing this session created; a non-empty value makes Dispose close it. It
        /// stays empty for the active drawing or an already-open template, and those are left open.
        /// </summary>
        string openedDocumentTitle;
        /// <summary>
        /// Sheet that was active before ActivateSheet switched away. An empty value means
        /// RestoreSheet has nothing to do.
        /// </summary>
        string previousSheetName;
        /// <summary>
        /// Edit mode found by SetEditMode, plus a flag for whether it was switched, so
        /// RestoreEditMode puts back only a change this session made.
        /// </summary>
        bool wasEditingSheet;
        bool isEditModeChanged;

        DrawingTemplateSession(SldWorks application)
        {
            this.application = application;
            openedDocumentTitle = "";
            previousSheetName = "";
        }

        /// <summary>
        /// Set to true after a drafting standard is loaded; callers may also set it.
        /// </summary>
        public bool HasPendingChanges { get; set; }
        public ModelDoc2 Document { get; private set; }
        public DrawingDoc Drawing { get; private set; }
        public Sheet Sheet { get; private set; }
        public View SheetView { get; private set; }
        public string SourcePath { get; private set; }
        public bool WasOpenedByTool => openedDocumentTitle.Length > 0;

        /// <summary>
        /// Returns a ready session, or null with error filled in. If preparation fails or a
        /// COMException occurs, the session is disposed first, so a drawing it created is closed
        /// and sheet or edit-mode changes are undone.
        /// </summary>
        public static DrawingTemplateSession Open(SldWorks application, DrawingTemplateRequest request, out string error)
        {
            error = "";
            if (application == null)
            {
                error = "[DRAWTPLSESS-001] SolidWorks is not running.";
                return null;
            }

            DrawingTemplateSession session = new DrawingTemplateSession(application);
            try
            {
                if (session.IsPrepared(request, out error))
                    return session;
                session.Dispose();
                return null;
            }
            catch (COMException ex)
            {
                session.Dispose();
                error = "[DRAWTPLSESS-002] SolidWorks error: " + ex.Message;
                return null;
            }
        }

        bool IsPrepared(DrawingTemplateRequest request, out string error)
        {
            // The host must be chosen first, because BeginRequest works on Document and Drawing,
            // which SetHostDocument sets.
            if (!SetHostDocument(request, out error)) return false;
            return BeginRequest(request, out error);
        }

        /// <summary>
        /// Stops at the first failing step. Changes made by earlier steps stay in place until
        /// CompleteRequest or Dispose undoes them.
        /// </summary>
        public bool BeginRequest(DrawingTemplateRequest request, out string error)
        {
            error = "";
            if (!SetSheet(request, out error)) return false;
            // An empty path skips loading and leaves HasPendingChanges unchanged.
            if (request.DraftingStandardPath.Length > 0)
            {
                if (!Document.Extension.LoadDraftingStandard(request.DraftingStandardPath))
                {
                    error = "[DRAWTPLSESS-011] Could not load the requested drafting standard.";
                    return false;
                }
                HasPendingChanges = true;
            }

            return SetEditMode(request, out error);
        }

        /// <summary>
        /// Undoes the edit mode before the sheet, the reverse of the order in which BeginRequest
        /// applied them.
        /// </summary>
        public void CompleteRequest()
        {
            RestoreEditMode();
            RestoreSheet();
        }

        /// <summary>
        /// Clearing the title makes WasOpenedByTool false, so Dispose no longer closes this
        /// drawing; the drawing is also made visible.
        /// </summary>
        public void KeepDocumentOpen()
        {
            if (Document != null) Document.Visible = true;
            openedDocumentTitle = "";
        }

        /// <summary>
        /// An empty path uses the active drawing and replaces SourcePath with that drawing's own
        /// path. A sheet format file gets a new temporary drawing with the format applied. Any
        /// other path is treated as a drawing template.
        /// </summary>
        bool SetHostDocument(DrawingTemplateRequest request, out string error)
        {
            SourcePath = request.FilePath;
            if (request.FilePath.Length == 0)
                return SetActiveDrawing(out error);
            if (DrawingTemplateRequest.IsSheetFormatFile(request.FilePath))
                return SetSheetFormatHost(request, out error);
            return SetTemplateDocument(request.FilePath, out error);
        }

        bool SetActiveDrawing(out string error)
        {
            error = "";
            ModelDoc2 doc = application.ActiveDoc as ModelDoc2;
            if (doc == null)
            {
                error = "[DRAWTPLSESS-003] SolidWorks has no active document.";
                return false;
            }

            if (doc.GetType() != (int)swDocumentTypes_e.swDocDRAWING)
            {
                error = "[DRAWTPLSESS-004] The active SolidWorks document is not a drawing.";
                return false;
            }

            SetDocument(doc);
            SourcePath = DrawingTableComAccess.ReadText(doc.GetPathName);
            return true;
        }

        /// <summary>
        /// A document already open under this name is reused without recording its title, so
        /// Dispose leaves it open.
        /// </summary>
        bool SetTemplateDocument(string filePath, out string error)
        {
            ModelDoc2 openDoc = application.GetOpenDocumentByName(filePath) as ModelDoc2;
            if (openDoc != null)
            {
                SetDocument(openDoc);
                error = "";
                return true;
            }

            return OpenTemplateDocument(filePath, out error);
        }

        bool OpenTemplateDocument(string filePath, out string error)
        {
            ModelDoc2 doc = CreateHostDrawing(out error, filePath);
            if (doc == null)
            {
                // CreateHostDrawing sets an error only when no template is available. When
                // NewDocument itself returns null, the error arrives here empty and this message
                // fills it.
                if (error.Length == 0)
                    error = "[DRAWTPLSESS-012] SolidWorks could not create a drawing from this template.";
                return false;
            }
            SetDocument(doc);
            openedDocumentTitle = DrawingTableComAccess.ReadText(doc.GetTitle);
            return true;
        }

        bool SetSheetFormatHost(DrawingTemplateRequest request, out string error)
        {
            ModelDoc2 doc = CreateHostDrawing(out error);
            if (doc == null) return false;
            SetDocument(doc);
            // The title is recorded before the sheet checks, so if they fail, the Dispose in Open
            // closes this temporary drawing.
            openedDocumentTitle = DrawingTableComAccess.ReadText(doc.GetTitle);

            Sheet sheet = Drawing.GetCurrentSheet() as Sheet;
            if (sheet == null)
            {
                error = "[DRAWTPLSESS-006] The temporary drawing has no sheet.";
                return false;
            }

            return DrawingTemplateSheetLoader.Apply(Drawing, sheet, request, out error);
        }

        /// <summary>
        /// Uses sourceTemplate when one is given, otherwise the user's default drawing template.
        /// Both toggles are restored in finally, including when NewDocument throws.
        /// </summary>
        ModelDoc2 CreateHostDrawing(out string error, string sourceTemplate = "")
        {
            error = "";
            string template = sourceTemplate.Length > 0
                ? sourceTemplate
                : application.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplateDrawing);
            if (string.IsNullOrEmpty(template))
            {
                error = "[DRAWTPLSESS-007] Default SolidWorks drawing template is not configured, so the sheet format cannot be opened.";
                return null;
            }

            bool insertView = application.GetUserPreferenceToggle(
                InsertViewOnActivateSheetToggle);
            bool formatDialog = application.GetUserPreferenceToggle(
                ShowSheetFormatDialogToggle);
            try
            {
                SetNewDrawingDialogs(false, false);
                return application.NewDocument(template, (int)swDwgPaperSizes_e.swDwgPaperAsize, 0, 0) as ModelDoc2;
            }
            finally
            {
                SetNewDrawingDialogs(insertView, formatDialog);
            }
        }

        void SetNewDrawingDialogs(bool insertView, bool formatDialog)
        {
            application.SetUserPreferenceToggle(InsertViewOnActivateSheetToggle, insertView);
            application.SetUserPreferenceToggle(
                ShowSheetFormatDialogToggle,
                formatDialog);
        }

        void SetDocument(ModelDoc2 document)
        {
            Document = document;
            Drawing = document as DrawingDoc;
        }

        bool SetSheet(DrawingTemplateRequest request, out string error)
        {
            error = "";
            if (Drawing == null)
            {
                error = "[DRAWTPLSESS-008] The document is not a SolidWorks drawing.";
                return false;
            }

            if (!ActivateSheet(request.SheetName, out error))
                return false;

            Sheet = Drawing.GetCurrentSheet() as Sheet;
            if (Sheet == null)
            {
                error = "[DRAWTPLSESS-009] The drawing has no active sheet.";
                return false;
            }
            SheetView = GetSheetView();
            return true;
        }

        /// <summary>
        /// An empty name keeps the current sheet. A name matching the current sheet, ignoring case,
        /// also returns without storing previousSheetName, so nothing is restored later. Example:
        /// with "Sheet1" current and "Sheet2" requested, Sheet2 is activated and "Sheet1" is stored
        /// for RestoreSheet.
        /// </summary>
        bool ActivateSheet(string sheetName, out string error)
        {
            error = "";
            if (sheetName.Length == 0) return true;

            string currentName = DrawingTableComAccess.ReadText(() =>
            {
                Sheet sheet = Drawing.GetCurrentSheet() as Sheet;
                return sheet == null ? "" : sheet.GetName();
            });
            if (string.Equals(currentName, sheetName, StringComparison.OrdinalIgnoreCase))
                return true;

            if (!Drawing.ActivateSheet(sheetName))
            {
                error = "[DRAWTPLSESS-010] The drawing has no sheet named '" + sheetName + "'.";
                return false;
            }
            previousSheetName = currentName;
            return true;
        }

        /// <summary>
        /// Returns the first view of the reader entry whose name matches the current sheet,
        /// ignoring case. Returns null if no entry matches or the entry has no views.
        /// </summary>
        View GetSheetView()
        {
            string sheetName = DrawingTableComAccess.ReadText(Sheet.GetName);
            foreach (DrawingSheetViews item in DrawingSheetViewReader.GetSheets(Drawing))
            {
                if (string.Equals(item.Name, sheetName, StringComparison.OrdinalIgnoreCase))
                    return item.Views.Count == 0 ? null : item.Views[0];
            }
            return null;
        }

        /// <summary>
        /// Sheet editing is wanted for Save and View actions and for any target that is not the
        /// sheet format. So only other actions on a sheet format switch to template editing, and
        /// the flag is set only when a switch actually happens.
        /// </summary>
        bool SetEditMode(DrawingTemplateRequest request, out string error)
        {
            error = "";
            wasEditingSheet = Drawing.GetEditSheet();
            bool shouldEditSheet = request.Action == DrawingTemplateAction.Save ||
                request.Action == DrawingTemplateAction.View ||
                !request.IsSheetFormatTarget;
            if (wasEditingSheet == shouldEditSheet) return true;
            if (shouldEditSheet) Drawing.EditSheet();
            else Drawing.EditTemplate();
            isEditModeChanged = true;
            return true;
        }

        /// <summary>
        /// Restores edit mode and sheet before closing, because both steps need Drawing. Their
        /// flags are reset as they run, so a later second call repeats none of the undo steps.
        /// </summary>
        public void Dispose()
        {
            RestoreEditMode();
            RestoreSheet();
            CloseOpenedDocument();
            Document = null;
            Drawing = null;
            Sheet = null;
            SheetView = null;
        }

        void RestoreEditMode()
        {
            if (!isEditModeChanged || Drawing == null) return;
            DrawingTableComAccess.Change(() =>
            {
                if (wasEditingSheet)
                    Drawing.EditSheet();
                else
                    Drawing.EditTemplate();
            });
            isEditModeChanged = false;
        }

        void RestoreSheet()
        {
            if (previousSheetName.Length == 0 || Drawing == null) return;
            DrawingTableComAccess.Change(() => Drawing.ActivateSheet(previousSheetName));
            previousSheetName = "";
        }

        /// <summary>
        /// Closes the document by the title read now, not the one stored at creation. An empty
        /// current title skips CloseDoc but still clears the stored title.
        /// </summary>
        void CloseOpenedDocument()
        {
            if (!WasOpenedByTool) return;
            string currentTitle = DrawingTableComAccess.ReadText(Document.GetTitle);
            if (currentTitle.Length > 0)
                DrawingTableComAccess.Change(() => application.CloseDoc(currentTitle));
            openedDocumentTitle = "";
        }
    }
}
