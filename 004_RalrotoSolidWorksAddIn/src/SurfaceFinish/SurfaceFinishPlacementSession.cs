using System;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.SurfaceFinish
{
    /// <summary>
    /// While a grade is being placed, every surface finish symbol the user adds to the drawing is
    /// filled in with that grade and its options. New symbols are found when SOLIDWORKS is idle;
    /// the session stops on Stop or when another document becomes active.
    /// </summary>
    internal sealed class SurfaceFinishPlacementSession : IDisposable
    {
        private readonly SldWorks _application;
        private readonly SurfaceFinishSymbolWriter _writer = new SurfaceFinishSymbolWriter();
        private ModelDoc2 _drawing;
        private SurfaceFinishSymbolOptions _options;

        public SurfaceFinishPlacementSession(SldWorks application)
        {
            _application = application;
        }

        public event Action Stopped;

        public SurfaceFinishSymbolKind SymbolKind { get; set; }

        public SurfaceFinishGrade CurrentGrade { get; private set; }

        /// <summary>
        /// Returns false when no drawing is active. Symbols already on the drawing are left as they
        /// are.
        /// </summary>
        public bool Start(SurfaceFinishGrade grade, SurfaceFinishSymbolOptions options)
        {
            ModelDoc2 drawing = _application.IActiveDoc2;
            if (!(drawing is DrawingDoc))
            {
                return false;
            }

            Stop();
            _writer.SetBaseline(drawing);
            _drawing = drawing;
            _options = options;
            CurrentGrade = grade;
            _application.OnIdleNotify += HandleIdle;
            return true;
        }

        public void Stop()
        {
            if (CurrentGrade == null)
            {
                return;
            }

            _application.OnIdleNotify -= HandleIdle;
            _drawing = null;
            CurrentGrade = null;
            Stopped?.Invoke();
        }

        public void Dispose()
        {
            Stop();
        }

        private int HandleIdle()
        {
            try
            {
                if (!ReferenceEquals(_application.IActiveDoc2, _drawing))
                {
                    Stop();
                    return 0;
                }

                _writer.UpdateNewSymbols(_drawing, CurrentGrade, SymbolKind, _options);
            }
            catch (Exception exception)
            {
                AddInDiagnosticsLog.WriteError("SFPLACE-001", exception.ToString());
                Stop();
            }

            return 0;
        }
    }
}
