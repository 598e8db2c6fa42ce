/*
 * Turns the sketch-solve notifications of one open document, whether part, assembly or drawing,
 * into calls to a single callback given at construction. Attach always detaches first, so at most
 * one document is watched. Detach unhooks whichever event interfaces were found and forgets them,
 * and it can safely be called repeatedly.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn
{
    internal sealed class SketchSolveSubscription
    {
        private readonly Action _onSketchSolved;
        private DPartDocEvents_Event _partEvents;
        private DAssemblyDocEvents_Event _assemblyEvents;
        private DDrawingDocEvents_Event _drawingEvents;

        public SketchSolveSubscription(Action onSketchSolved)
        {
            _onSketchSolved = onSketchSolved;
        }

        /// <summary>
        /// Listens to the sketch-solve event of the document's own kind; a document of another
        /// kind is not watched.
        /// </summary>
        public void Attach(ModelDoc2 document)
        {
            // Detaching first keeps a repeated Attach, even on the same document, from adding the
            // handler twice.
            Detach();
            // A null document leaves all three fields null, so the call only detaches.
            _partEvents = document as DPartDocEvents_Event;
            _assemblyEvents = document as DAssemblyDocEvents_Event;
            _drawingEvents = document as DDrawingDocEvents_Event;
            if (_partEvents != null) _partEvents.SketchSolveNotify += HandleSketchSolved;
            if (_assemblyEvents != null) _assemblyEvents.SketchSolveNotify += HandleSketchSolved;
            if (_drawingEvents != null) _drawingEvents.SketchSolveNotify += HandleSketchSolved;
        }

        public void Detach()
        {
            if (_partEvents != null) _partEvents.SketchSolveNotify -= HandleSketchSolved;
            if (_assemblyEvents != null) _assemblyEvents.SketchSolveNotify -= HandleSketchSolved;
            if (_drawingEvents != null) _drawingEvents.SketchSolveNotify -= HandleSketchSolved;
            _partEvents = null;
            _assemblyEvents = null;
            _drawingEvents = null;
        }

        /// <summary>
        /// featureName is ignored. Callback exceptions are logged instead of reaching the event
        /// source, and 0 is always returned.
        /// </summary>
        private int HandleSketchSolved(string featureName)
        {
            try
            {
                _onSketchSolved();
            }
            catch (Exception exception)
            {
                AddInDiagnosticsLog.WriteError("SKSOLVE-001", exception.ToString());
            }

            return 0;
        }
    }
}
