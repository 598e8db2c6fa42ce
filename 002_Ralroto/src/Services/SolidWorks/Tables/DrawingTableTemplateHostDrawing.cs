/*
 * Provides a hidden temporary drawing, built from the user's default drawing template, into which
 * a table template can be inserted as a TableAnnotation. Create reads the default template
 * preference and remembers the title of the active document. It then creates the drawing with
 * drawing visibility and two preference toggles switched off, restoring both afterwards.
 * InsertTemplate places the template on the sheet, and Dispose closes the drawing by its title and
 * reactivates the remembered document, so callers wrap the host in a using block.
 */
using System;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks.Tables
{
    /// <summary>
    /// A temporary hidden drawing used only while SolidWorks can edit a table template.
    /// </summary>
    internal sealed class DrawingTableTemplateHostDrawing : IDisposable
    {
        /// <summary>
        /// Position of the inserted table on the temporary sheet.
        /// </summary>
        private const double InsertOffsetMeters = 0.05;

        /// <summary>
        /// Preference toggle identifiers passed to Get/SetUserPreferenceToggle; their previous
        /// values are saved before the drawing is created and put back afterwards.
        /// </summary>
        private const int InsertViewToggle = 225;
        private const int FormatDialogToggle = 353;

        /// <summary>
        /// title is the temporary drawing's title; Dispose closes by it and then empties it, so a
        /// second Dispose closes nothing.
        /// </summary>
        private readonly SldWorks application;
        /// <summary>
        /// Empty when no document was active, in which case Dispose reactivates nothing.
        /// </summary>
        private readonly string previousActiveTitle;
        private string title;

        /// <summary>
        /// Create checks that the document is a DrawingDoc before calling, so the cast succeeds.
        /// </summary>
        private DrawingTableTemplateHostDrawing(SldWorks application, ModelDoc2 document, string previousActiveTitle)
        {
            this.application = application;
            this.previousActiveTitle = previousActiveTitle;
            Drawing = (DrawingDoc)document;
            title = DrawingTableComAccess.ReadText(document.GetTitle);
        }

        public DrawingDoc Drawing { get; private set; }

        public static DrawingTableTemplateHostDrawing Create(SldWorks application, out string error)
        {
            error = "";
            var template = DrawingTableComAccess.ReadText(() => application.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swDefaultTemplateDrawing));
            if (template.Length == 0)
            {
                error = "[DRAWTABHOST-001] The default SolidWorks drawing template is not configured (Tools > Options > Default Templates), so there is no temporary drawing to host the table template.";
                return null;
            }

            // Read before the new drawing exists, so Dispose can return to the document the user
            // had.
            var activeTitle = GetActiveTitle(application);
            var document = CreateHiddenDrawing(application, template, out error);
            if (document == null)
            {
                return null;
            }

            if (document is DrawingDoc)
            {
                return new DrawingTableTemplateHostDrawing(application, document, activeTitle);
            }

            // A template that yields a non-drawing document is closed at once so it does not stay
            // open hidden.
            CloseDocument(application, DrawingTableComAccess.ReadText(document.GetTitle));
            error = "[DRAWTABHOST-002] The default SolidWorks drawing template did not produce a drawing document.";
            return null;
        }

        /// <summary>
        /// The finally block restores drawing visibility and both toggles whether NewDocument
        /// succeeds, returns null or throws a COMException.
        /// </summary>
        private static ModelDoc2 CreateHiddenDrawing(SldWorks application, string template, out string error)
        {
            error = "";
            var insertView = application.GetUserPreferenceToggle(InsertViewToggle);
            var formatDialog = application.GetUserPreferenceToggle(FormatDialogToggle);
            try
            {
                SetNewDrawingDialogs(application, false, false);
                // Drawings created next are invisible until visibility is switched back on in
                // finally.
                application.DocumentVisible(false, (int)swDocumentTypes_e.swDocDRAWING);
                var document = application.NewDocument(template, 0, 0, 0) as ModelDoc2;
                if (document == null)
                {
                    error = "[DRAWTABHOST-003] SolidWorks did not create a temporary drawing from the default drawing template.";
                }

                return document;
            }
            catch (COMException exception)
            {
                error = "[DRAWTABHOST-004] SolidWorks could not create a temporary drawing: " + exception.Message;
                return null;
            }
            finally
            {
                application.DocumentVisible(true, (int)swDocumentTypes_e.swDocDRAWING);
                SetNewDrawingDialogs(application, insertView, formatDialog);
            }
        }

        /// <summary>
        /// Switches the dialogs SolidWorks shows when a new drawing is created.
        /// </summary>
        private static void SetNewDrawingDialogs(SldWorks application, bool insertView, bool formatDialog)
        {
            application.SetUserPreferenceToggle(InsertViewToggle, insertView);
            application.SetUserPreferenceToggle(FormatDialogToggle, formatDialog);
        }

        public TableAnnotation InsertTemplate(string templatePath, out string error)
        {
            TableAnnotation table = null;
            var insertError = DrawingTableComAccess.Change(() =>
            {
                // The table is placed InsertOffsetMeters from the sheet origin in both x and y.
                table = Drawing.InsertTableAnnotation2(false, InsertOffsetMeters, InsertOffsetMeters, 1, templatePath, 0, 0);
            });
            if (table != null)
            {
                error = "";
                return table;
            }

            // The SolidWorks message is appended only when Change returned non-empty text.
            error = "[DRAWTABHOST-005] SolidWorks could not insert the table template into the temporary drawing: " + templatePath + (insertError.Length > 0 ? " SolidWorks error: " + insertError : "");
            return null;
        }

        /// <summary>
        /// Closes the drawing before reactivating the previous document.
        /// </summary>
        public void Dispose()
        {
            CloseDocument(application, title);
            title = "";
            Drawing = null;
            RestoreActiveDocument();
        }

        private static void CloseDocument(SldWorks application, string documentTitle)
        {
            if (documentTitle.Length == 0)
            {
                return;
            }

            DrawingTableComAccess.Change(() =>
            {
                application.CloseDoc(documentTitle);
            });
        }

        private void RestoreActiveDocument()
        {
            // Nothing to do when no document was active or it is active already.
            if (previousActiveTitle.Length == 0 || GetActiveTitle(application) == previousActiveTitle)
            {
                return;
            }

            DrawingTableComAccess.Change(() =>
            {
                int warning = 0;
                // Reactivation skips the rebuild, and the warning code is not checked.
                application.ActivateDoc3(previousActiveTitle, true, (int)swRebuildOnActivation_e.swDontRebuildActiveDoc, ref warning);
            });
        }

        private static string GetActiveTitle(SldWorks application)
        {
            return DrawingTableComAccess.ReadText(() =>
            {
                var document = application.ActiveDoc as ModelDoc2;
                return document == null ? "" : document.GetTitle();
            });
        }
    }
}
