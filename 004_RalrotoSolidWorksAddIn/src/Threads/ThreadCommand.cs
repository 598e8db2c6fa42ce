/*
 * Runs the thread command on the active part. It checks that the active document is a part, reads
 * the start geometry, and gets parameters from ThreadParametersForm, seeded with the diameter and
 * cylinder length in millimetres. It then hands both to ThreadFeatureBuilder, and each early stop
 * except a null parameter result shows a coded message.
 */
using System;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Creates a thread on the active part document.
    /// </summary>
    internal sealed class ThreadCommand
    {
        private const string MessageTitle = "RALROTO Thread";
        private static readonly string LineBreak = Environment.NewLine;
        private readonly SolidWorks.Interop.sldworks.SldWorks _application;

        public ThreadCommand(SolidWorks.Interop.sldworks.SldWorks application)
        {
            _application = application;
        }

        public bool IsAvailable()
        {
            return _application.IActiveDoc2 is SolidWorks.Interop.sldworks.PartDoc;
        }

        /// <summary>
        /// Any exception from the steps below is caught here, written to the diagnostics log in
        /// full, and shown with its message and stack trace, so it never reaches the caller.
        /// </summary>
        public void CreateThread()
        {
            try
            {
                SolidWorks.Interop.sldworks.ModelDoc2 model = _application.IActiveDoc2 as SolidWorks.Interop.sldworks.ModelDoc2;
                // A missing active document also fails this test, since the cast then yields null.
                if (!(model is SolidWorks.Interop.sldworks.PartDoc))
                {
                    ShowMessage("[THREADCMD-001] Open a part before creating a thread.");
                    return;
                }

                CreateThread(model);
            }
            catch (Exception exception)
            {
                AddInDiagnosticsLog.WriteError("THREADCMD-002", exception.ToString());
                ShowMessage("[THREADCMD-002] The thread was not created." + LineBreak + exception.Message + LineBreak + LineBreak + exception.StackTrace);
            }
        }

        private void CreateThread(SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            ThreadStartReader startReader = new ThreadStartReader(new ThreadPointTransformer(_application));
            string message;
            ThreadStartGeometry start = startReader.GetStart(model, out message);
            if (start == null)
            {
                ShowMessage("[THREADCMD-003] " + message);
                return;
            }

            ThreadParameters parameters = ThreadParametersForm.GetParameters(start.GetDiameterInMillimetres(), start.GetCylinderLengthInMillimetres());
            // A null result ends the command without any message.
            if (parameters == null)
            {
                return;
            }

            ThreadFeatureBuilder featureBuilder = new ThreadFeatureBuilder(_application, model);
            // Only a failed build shows the builder's message; success is silent.
            if (!featureBuilder.Build(start, parameters, out message))
            {
                ShowMessage(message);
            }
        }

        private static void ShowMessage(string message)
        {
            AddInMessageForm.Show(MessageTitle, message);
        }
    }
}
