namespace Ralroto.SolidWorksAddIn.BomPreview
{
    using SolidWorks.Interop.sldworks;

    /// <summary>
    /// The subscriptions of the watcher: application idle and document change, and the changes of
    /// the active drawing that can move a BOM table.
    /// </summary>
    internal sealed partial class BomPreviewWatcher
    {
        private bool _isStarted;

        public void Start()
        {
            if (this._isStarted)
            {
                return;
            }

            // Both handlers are added before the flag is set. The drawing already open is attached
            // at once rather than waiting for a document change.
            this._application.ActiveDocChangeNotify += this.HandleActiveDocumentChanged;
            this._application.OnIdleNotify += this.HandleIdle;
            this._isStarted = true;
            this.Attach(this._application.IActiveDoc2);
        }

        /// <summary>
        /// Only a drawing is watched; any other document just ends the watch of the previous one.
        /// The first idle check after attaching always runs.
        /// </summary>
        private void Attach(ModelDoc2 document)
        {
            // Detaching first means that switching documents never leaves handlers on the previous
            // drawing.
            this.Detach();
            if (!(document is DrawingDoc))
            {
                return;
            }

            this._document = document;
            // Without the event interface the drawing is still kept, but no drawing events arrive.
            this._drawingEvents = document as DDrawingDocEvents_Event;
            if (this._drawingEvents != null)
            {
                this._drawingEvents.RegenPostNotify += this.HandleChange;
                this._drawingEvents.ModifyTableNotify += this.HandleTableModified;
                this._drawingEvents.ActivateSheetPostNotify += this.HandleSheetActivated;
                this._drawingEvents.DestroyNotify2 += this.HandleDocumentDestroyed;
            }

            // Only the view active at attach time reports repaints.
            this._viewEvents = document.ActiveView as DModelViewEvents_Event;
            if (this._viewEvents != null)
            {
                this._viewEvents.RepaintPostNotify += this.HandleChange;
            }

            this._isDirty = true;
        }

        private void Detach()
        {
            if (this._drawingEvents != null)
            {
                this._drawingEvents.RegenPostNotify -= this.HandleChange;
                this._drawingEvents.ModifyTableNotify -= this.HandleTableModified;
                this._drawingEvents.ActivateSheetPostNotify -= this.HandleSheetActivated;
                this._drawingEvents.DestroyNotify2 -= this.HandleDocumentDestroyed;
                this._drawingEvents = null;
            }

            if (this._viewEvents != null)
            {
                this._viewEvents.RepaintPostNotify -= this.HandleChange;
                this._viewEvents = null;
            }

            this._document = null;
            // Cleared so the next drawing is not compared with the previous one's state.
            this._fingerprint = null;
            this._isDirty = false;
        }

        public void Dispose()
        {
            // Dispose works even if Start never ran. Detach is safe to repeat because it nulls
            // what it removed.
            if (this._isStarted)
            {
                this._application.ActiveDocChangeNotify -= this.HandleActiveDocumentChanged;
                this._application.OnIdleNotify -= this.HandleIdle;
                this._isStarted = false;
            }

            this.Detach();
        }
    }
}
