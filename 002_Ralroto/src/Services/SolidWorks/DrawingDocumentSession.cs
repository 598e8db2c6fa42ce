/*
 * Opens or finds a SolidWorks drawing and wraps it in a disposable session. When disposed, the
 * session closes the document only if this class opened it hidden. Open uses the active drawing
 * for an empty path. Otherwise it reuses a document SolidWorks already has open, and only then
 * opens the file hidden through SolidWorksHiddenDocumentOpener. The stored title is the single
 * marker of ownership: it is non-empty only for a hidden open that was not reported as already
 * open, and Dispose passes it to CloseDoc. Failures return null with a coded message in error.
 */
#nullable enable

using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace ralroto.Services.SolidWorks
{
    internal sealed class DrawingDocumentSession : IDisposable
    {
        private readonly SldWorks application;
        /// <summary>
        /// Empty for borrowed documents, meaning the active one or one already open. When this
        /// session opened the drawing, it holds the title that CloseDoc needs.
        /// </summary>
        private readonly string openedDocumentTitle;

        private DrawingDocumentSession(
            SldWorks sldWorksApplication,
            ModelDoc2 driver,
            string path,
            string title)
        {
            application = sldWorksApplication;
            openedDocumentTitle = title;
            Document = driver;
            // Null when the document cannot be cast to DrawingDoc.
            Drawing = driver as DrawingDoc;
            FilePath = path;
            // Defaults to closing. Callers can set CloseOnDispose to false to keep a hidden
            // drawing open after the session ends. It has no effect on borrowed documents.
            CloseOnDispose = true;
        }

        public ModelDoc2? Document { get; private set; }

        public DrawingDoc? Drawing { get; private set; }

        public string FilePath { get; private set; }

        /// <summary>
        /// Derived from the title rather than a separate flag, so sessions built with an empty
        /// title always report false.
        /// </summary>
        public bool WasOpenedByTool => openedDocumentTitle.Length > 0;

        public bool CloseOnDispose { get; set; }

        public bool IsClosedOnDispose => WasOpenedByTool && CloseOnDispose;

        public static DrawingDocumentSession? Open(
            SldWorks? application,
            string drawingPath,
            out string error)
        {
            // Read-only overload: passes writable as false.
            return Open(application, drawingPath, false, out error);
        }

        public static DrawingDocumentSession? Open(
            SldWorks? application,
            string drawingPath,
            bool writable,
            out string error)
        {
            error = "";
            if (application == null)
            {
                error = "[DRAWREAD-001] SolidWorks is not running.";
                return null;
            }

            try
            {
                // An empty path means "use the active document", and any other path goes to the
                // path lookup. A COMException from either branch becomes DRAWREAD-002 instead of
                // escaping.
                return drawingPath.Length == 0
                    ? GetActiveDrawing(application, out error)
                    : GetDrawingByPath(application, drawingPath, writable, out error);
            }
            catch (COMException exception)
            {
                error = "[DRAWREAD-002] SolidWorks error: " + exception.Message;
                return null;
            }
        }

        private static DrawingDocumentSession? GetActiveDrawing(
            SldWorks application,
            out string error)
        {
            error = "";
            var document = application.ActiveDoc as ModelDoc2;
            if (document == null)
            {
                error = "[DRAWREAD-003] SolidWorks has no active document.";
                return null;
            }

            // Parts and assemblies are rejected here, so Drawing is never null for sessions from
            // this branch.
            if (document.GetType() != (int)swDocumentTypes_e.swDocDRAWING)
            {
                error = "[DRAWREAD-004] The active SolidWorks document is not a drawing.";
                return null;
            }

            // The active document is borrowed, so the title is empty and Dispose leaves it open.
            // FilePath comes from SolidWorks and is empty for a drawing that has never been saved.
            return new DrawingDocumentSession(
                application,
                document,
                GetDocumentPath(document),
                "");
        }

        private static DrawingDocumentSession? GetDrawingByPath(
            SldWorks application,
            string drawingPath,
            bool writable,
            out string error)
        {
            error = "";
            // Checking open documents first avoids opening a second copy of a file the user is
            // working on. Such a document is borrowed and keeps the caller's path as FilePath.
            ModelDoc2? openDocument = SolidWorksHiddenDocumentOpener.FindOpenDocument(application, drawingPath);
            if (openDocument != null)
                return new DrawingDocumentSession(application, openDocument, drawingPath, "");

            // Only reached when the file is not already open, so a missing file is reported before
            // SolidWorks is asked to load it.
            if (!File.Exists(drawingPath))
            {
                error = "[DRAWREAD-005] The drawing file does not exist.";
                return null;
            }

            return OpenHiddenDrawing(application, drawingPath, writable, out error);
        }

        private static DrawingDocumentSession? OpenHiddenDrawing(
            SldWorks application,
            string drawingPath,
            bool writable,
            out string error)
        {
            error = "";
            int errorCode;
            int warningCode;
            ModelDoc2? document = SolidWorksHiddenDocumentOpener.OpenHidden(
                application,
                drawingPath,
                (int)swDocumentTypes_e.swDocDRAWING,
                writable,
                out errorCode,
                out warningCode);
            // errorCode is the opener's output and is appended to the message as a raw number.
            if (document == null)
            {
                error = "[DRAWREAD-006] SolidWorks could not open the drawing. Error "
                        + errorCode + ".";
                return null;
            }

            // If the opener's warning code says the document was already open, the session borrows
            // it with an empty title. Disposing then does not close a document that was loaded
            // elsewhere.
            bool alreadyOpen = SolidWorksHiddenDocumentOpener.IsAlreadyOpen(warningCode);
            return new DrawingDocumentSession(
                application,
                document,
                drawingPath,
                alreadyOpen ? "" : Convert.ToString(document.GetTitle()) ?? "");
        }

        private static string GetDocumentPath(ModelDoc2 document)
        {
            return Convert.ToString(document.GetPathName()) ?? "";
        }

        public void Dispose()
        {
            // Borrowed documents, and sessions with CloseOnDispose set to false, return here
            // without clearing Document or Drawing.
            if (!IsClosedOnDispose)
                return;

            try
            {
                application.CloseDoc(openedDocumentTitle);
            }
            catch (COMException)
            {
                // Closing is cleanup only. The caller already has the result.
            }

            // References are cleared after any close attempt, even when CloseDoc threw, so the
            // session stops handing out a document that may be gone.
            Document = null;
            Drawing = null;
        }
    }
}
