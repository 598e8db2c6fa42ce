/*
 * Watches the active drawing and keeps its preview pictures aligned. Change, table-modified and
 * sheet-activated events only mark the watcher dirty, and the work is done on idle. On idle it
 * stops early unless enough time has passed, the service is idle, the sheet is being edited and no
 * command runs. It then compares the preview-table fingerprint with the last one and, on a change,
 * moves pictures on the current sheet.
 */
namespace Ralroto.SolidWorksAddIn.BomPreview
{
    using System;
    using SolidWorks.Interop.sldworks;

    internal sealed partial class BomPreviewWatcher : IDisposable
    {
        /// <summary>
        /// Idle events closer together than this are ignored, but the dirty flag stays set, so the
        /// check runs on a later idle.
        /// </summary>
        private const int MinimumCheckIntervalMilliseconds = 400;

        private readonly SldWorks _application;
        private readonly BomPreviewService _service;
        private DDrawingDocEvents_Event _drawingEvents;
        private DModelViewEvents_Event _viewEvents;
        private ModelDoc2 _document;
        /// <summary>
        /// Starts as null, so the first check always differs and is stored, even when it is empty.
        /// </summary>
        private string _fingerprint;
        private bool _isDirty;
        private DateTime _lastCheck = DateTime.MinValue;

        public BomPreviewWatcher(SldWorks application, BomPreviewService service)
        {
            this._application = application;
            this._service = service;
        }

        /// <summary>
        /// Like the other change handlers, it only marks the watcher dirty and returns 0, leaving
        /// the work to HandleIdle.
        /// </summary>
        private int HandleChange()
        {
            this._isDirty = true;
            return 0;
        }

        private int HandleTableModified(
            TableAnnotation table,
            int tableType,
            int reason,
            int rowInfo,
            int columnInfo,
            string dataInfo)
        {
            this._isDirty = true;
            return 0;
        }

        private int HandleSheetActivated(string sheetName)
        {
            this._isDirty = true;
            return 0;
        }

        private int HandleDocumentDestroyed(int destroyType)
        {
            this.Detach();
            return 0;
        }

        private int HandleActiveDocumentChanged()
        {
            this.Attach(this._application.IActiveDoc2);
            return 0;
        }

        /// <summary>
        /// A failed check is logged and the dirty flag is cleared, so it is not retried on every
        /// idle until another change arrives.
        /// </summary>
        private int HandleIdle()
        {
            try
            {
                this.CheckDocument();
            }
            catch (Exception exception)
            {
                this._isDirty = false;
                AddInDiagnosticsLog.WriteError("BOMWATCH-001", exception.ToString());
            }

            return 0;
        }

        private void CheckDocument()
        {
            ModelDoc2 document = this._document;
            if (!this._isDirty || document == null || this._service.IsBusy)
            {
                return;
            }

            if ((DateTime.UtcNow - this._lastCheck).TotalMilliseconds < MinimumCheckIntervalMilliseconds)
            {
                return;
            }

            if (!this.CanChangeDrawing(document))
            {
                return;
            }

            // Dirty is cleared and the time stored before refreshing, so a change event raised
            // while pictures move marks the watcher dirty again.
            this._isDirty = false;
            this._lastCheck = DateTime.UtcNow;
            string fingerprint = this._service.GetFingerprint(document);
            if (fingerprint == this._fingerprint)
            {
                return;
            }

            // An empty fingerprint means no table has a preview column, so there is nothing to
            // move.
            if (fingerprint.Length > 0)
            {
                this._service.RefreshPositions(document);
            }

            // The fingerprint is stored only if the watched document did not change during the
            // refresh, so it is never recorded against another document.
            if (ReferenceEquals(document, this._document))
            {
                this._fingerprint = fingerprint;
            }
        }

        /// <summary>
        /// Returns false for a non-drawing, when the sheet is not in edit mode, or when a command
        /// is running, as shown by a non-empty command name.
        /// </summary>
        private bool CanChangeDrawing(ModelDoc2 document)
        {
            DrawingDoc drawing = document as DrawingDoc;
            if (drawing == null || !drawing.GetEditSheet())
            {
                return false;
            }

            int commandType = 0;
            string commandName = null;
            bool insideCommand = false;
            this._application.GetRunningCommandInfo(out commandType, out commandName, out insideCommand);
            return string.IsNullOrEmpty(commandName);
        }
    }
}
