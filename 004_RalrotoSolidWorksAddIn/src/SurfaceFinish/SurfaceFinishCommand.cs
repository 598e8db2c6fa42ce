using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn.SurfaceFinish
{
    /// <summary>
    /// Opens the surface finish reference window; its placement session lives as long as the
    /// command, so placing goes on after the window closes.
    /// </summary>
    internal sealed class SurfaceFinishCommand : IDisposable
    {
        private readonly SldWorks _application;
        /// <summary>
        /// Created once with the command and disposed only with it, so placing can go on after the
        /// window closes.
        /// </summary>
        private readonly SurfaceFinishPlacementSession _placement;
        private SurfaceFinishReferenceWindow _window;

        public SurfaceFinishCommand(SldWorks application)
        {
            _application = application;
            _placement = new SurfaceFinishPlacementSession(application);
        }

        public bool IsAvailable()
        {
            return _application.IActiveDoc2 is DrawingDoc;
        }

        public void ShowReference()
        {
            try
            {
                if (!(_application.IActiveDoc2 is DrawingDoc))
                {
                    ShowMessage("[SFCMD-001] Open a drawing before placing surface finish symbols.");
                    return;
                }

                ShowWindow();
            }
            catch (Exception exception)
            {
                AddInDiagnosticsLog.WriteError("SFCMD-002", exception.ToString());
                ShowMessage("[SFCMD-002] The surface finish reference was not opened. " + exception.Message);
            }
        }

        private void ShowWindow()
        {
            // Only one window exists at a time; a second request brings the open one forward.
            if (_window != null)
            {
                _window.Activate();
                return;
            }

            _window = new SurfaceFinishReferenceWindow(_placement);
            // The handler clears the field, so the next request builds a new window.
            _window.Closed += HandleWindowClosed;
            // The owner is set before Show, so the window opens already owned by SOLIDWORKS.
            SolidWorksOwnerWindow.SetOwner(_window);
            _window.Show();
        }

        private void HandleWindowClosed(object sender, EventArgs e)
        {
            // Unsubscribing leaves the closed window with no reference to this command.
            _window.Closed -= HandleWindowClosed;
            _window = null;
        }

        public void Dispose()
        {
            if (_window != null)
            {
                // Closing raises Closed, which clears _window through the handler.
                _window.Close();
            }

            // The placement session is disposed after the window is closed.
            _placement.Dispose();
        }

        private void ShowMessage(string message)
        {
            _application.SendMsgToUser2(message, (int)swMessageBoxIcon_e.swMbStop, (int)swMessageBoxBtn_e.swMbOk);
        }
    }
}
