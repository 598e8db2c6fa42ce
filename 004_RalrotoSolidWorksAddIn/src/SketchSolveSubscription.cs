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
        /// Runs the callback for a sketch-solve event. Any exception is logged, not thrown back to
        /// the event source, and the handler always returns 0.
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
