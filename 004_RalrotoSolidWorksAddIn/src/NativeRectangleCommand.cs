using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn
{
    /// <summary>
    /// Starts SOLIDWORKS' own rectangle command in the active sketch and, each time the sketch
    /// solves, turns a newly drawn rectangle into one with centerlines. It runs until Stop.
    /// </summary>
    internal sealed class NativeRectangleCommand : IDisposable
    {
        private readonly SldWorks _application;
        private readonly int _commandId;
        private readonly string _name;
        private readonly SketchRectangleWatcher _watcher = new SketchRectangleWatcher();
        private readonly RectangleCenterlineBuilder _builder = new RectangleCenterlineBuilder();
        private readonly SketchSolveSubscription _subscription;
        private ModelDoc2 _document;

        public NativeRectangleCommand(SldWorks application, int commandId, string name)
        {
            _application = application;
            _commandId = commandId;
            _name = name;
            _subscription = new SketchSolveSubscription(HandleSketchSolved);
        }

        /// <summary>
        /// A rectangle needs a sketch open for editing.
        /// </summary>
        public bool IsAvailable()
        {
            return GetActiveSketch(_application.IActiveDoc2) != null;
        }

        public void Start()
        {
            // Stop drops any earlier document and subscription first, so a second Start begins
            // clean.
            Stop();
            ModelDoc2 document = _application.IActiveDoc2;
            Sketch sketch = GetActiveSketch(document);
            if (sketch == null)
            {
                ShowMessage("[RECTCMD-001] Open a sketch for editing before drawing a " + _name.ToLowerInvariant() + ".");
                return;
            }

            // The baseline is taken before the native command runs, so rectangles already in the
            // sketch are never treated as new.
            _watcher.SetBaseline(sketch);
            // The document and subscription are set before RunCommand, so HandleSketchSolved has a
            // document for any solve the command brings.
            _document = document;
            _subscription.Attach(document);
            if (!_application.RunCommand(_commandId, string.Empty))
            {
                AddInDiagnosticsLog.WriteWarning("RECTCMD-002", "The native command " + _name + " did not start.");
                // Without a running command the subscription is dropped again, so no handler is
                // left attached.
                Stop();
            }
        }

        public void Stop()
        {
            _subscription.Detach();
            _document = null;
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// The baseline is taken again after each change, so one rectangle is handled once.
        /// </summary>
        private void HandleSketchSolved()
        {
            // Copied once, so the whole handler works on one document even if Stop clears the
            // field meanwhile.
            ModelDoc2 document = _document;
            Sketch sketch = GetActiveSketch(document);
            // After Stop, or once no sketch is being edited, there is nothing to compare.
            if (sketch == null)
            {
                return;
            }

            if (_watcher.TryGetNewRectangle(sketch, out SketchRectangle rectangle))
            {
                _builder.TryAddCenterlines(document, sketch, rectangle);
            }

            // Taken even when nothing was found, so the lines just added by the builder are part
            // of the next baseline and are not seen as new.
            _watcher.SetBaseline(sketch);
        }

        /// <summary>
        /// Null when there is no document or no sketch open for editing.
        /// </summary>
        private static Sketch GetActiveSketch(ModelDoc2 document)
        {
            SketchManager manager = document == null ? null : document.SketchManager;
            return manager == null ? null : manager.ActiveSketch;
        }

        private void ShowMessage(string message)
        {
            _application.SendMsgToUser2(message, (int)swMessageBoxIcon_e.swMbStop, (int)swMessageBoxBtn_e.swMbOk);
        }
    }
}
