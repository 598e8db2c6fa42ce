/*
 * Opens the models behind drawing views on demand and remembers only the ones it opened itself.
 * GetModel reuses a document SOLIDWORKS already has open; otherwise it opens the file silently and
 * read-only, as an assembly or a part depending on its extension, and records the new title.
 * RestoreDrawing reactivates the source drawing and throws if that fails. Dispose closes each
 * recorded title and reactivates the drawing, so models opened here stay open until the session is
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    /// <summary>
    /// Opens referenced models silently and read-only and restores the drawing afterwards.
    /// </summary>
    internal sealed class PartViewModelSession : IDisposable
    {
        private readonly SldWorks _application;
        private readonly ModelDoc2 _drawing;
        /// <summary>
        /// Holds titles rather than paths because CloseDoc takes a title; documents that were
        /// already open are never added, so Dispose leaves them open.
        /// </summary>
        private readonly List<string> _openedTitles = new List<string>();

        public PartViewModelSession(SldWorks application, ModelDoc2 drawing)
        {
            _application = application;
            _drawing = drawing;
        }

        public ModelDoc2 GetModel(string path, string configuration)
        {
            // Fails before calling SOLIDWORKS when the path is blank or no file exists at it.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                throw new InvalidOperationException(
                    "[PARTMODEL-001] Save every assembly component as an external model before creating its view.");
            }

            // A document that is already loaded is returned without being recorded, so this
            // session never closes it.
            if (_application.GetOpenDocumentByName(path) is ModelDoc2 loaded)
            {
                return loaded;
            }

            int errors = 0;
            int warnings = 0;
            // The extension check ignores case, so "A.SLDASM" opens as an assembly; every other
            // extension is opened as a part.
            int type = string.Equals(Path.GetExtension(path), ".sldasm", StringComparison.OrdinalIgnoreCase)
                ? (int)swDocumentTypes_e.swDocASSEMBLY
                : (int)swDocumentTypes_e.swDocPART;
            // OpenDoc6 opens the requested configuration and reports problems through the errors
            // and warnings values passed by reference.
            ModelDoc2 opened = _application.OpenDoc6(
                path,
                type,
                (int)(swOpenDocOptions_e.swOpenDocOptions_Silent | swOpenDocOptions_e.swOpenDocOptions_ReadOnly),
                configuration,
                ref errors,
                ref warnings);
            // On failure the numeric errors value from OpenDoc6 goes into the message.
            if (opened == null)
            {
                throw new InvalidOperationException("[PARTMODEL-002] A referenced model could not be loaded. SOLIDWORKS error: " + errors);
            }

            _openedTitles.Add(opened.GetTitle());
            return opened;
        }

        public void RestoreDrawing()
        {
            // Opening a model can change the active document, so this returns to the drawing;
            // unlike Dispose, it throws when activation fails.
            if (!DocumentActivator.ActivateDocument(_application, _drawing))
            {
                throw new InvalidOperationException("[PARTMODEL-003] The source drawing could not be activated.");
            }
        }

        public void Dispose()
        {
            foreach (string title in _openedTitles)
            {
                // Each close has its own try block, so one failure does not stop the remaining
                // titles from closing; only the exception type name is logged.
                try
                {
                    _application.CloseDoc(title);
                }
                catch (Exception exception)
                {
                    AddInDiagnosticsLog.WriteWarning("PARTMODEL-004",
                        "A model opened by Part views could not be closed. " + exception.GetType().Name);
                }
            }

            // Clearing the list means a second Dispose closes nothing, though it still reactivates
            // the drawing.
            _openedTitles.Clear();
            // The activation result is ignored here, so Dispose does not throw.
            DocumentActivator.ActivateDocument(_application, _drawing);
        }
    }
}
