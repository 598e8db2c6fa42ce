/*
 * Runs the chain-selection command. It is offered only while the active document is a drawing,
 * passes that drawing to a LineChainService created once in the constructor, and turns the
 * returned status into a message box. Exceptions from the service are caught, written to the
 * diagnostics log under LINECHAIN-002 and reported to the user, so none leaves SelectChain.
 */
using System;

using SolidWorks.Interop.swconst;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.LineChain
{
    internal sealed class LineChainCommand
    {
        private readonly SldWorks _application;
        private readonly LineChainService _service;

        public LineChainCommand(SldWorks application)
        {
            _application = application;
            _service = new LineChainService(application);
        }

        public bool IsAvailable()
        {
            return _application.IActiveDoc2 is DrawingDoc;
        }

        /// <summary>
        /// IsAvailable is not consulted here, so the drawing check is repeated before the service
        /// runs, and a non-drawing document returns without a message.
        /// </summary>
        public void SelectChain()
        {
            var drawing = _application.IActiveDoc2;
            if (!(drawing is DrawingDoc))
            {
                return;
            }

            try
            {
                ShowResult(_service.SelectChain(drawing));
            }
            catch (Exception ex)
            {
                // The log receives the full exception text, including the stack trace, while the
                // user sees only the exception message.
                AddInDiagnosticsLog.WriteError("LINECHAIN-002", ex.ToString());
                ShowMessage("[LINECHAIN-002] " + LineChainTexts.SelectFailed + " " + ex.Message, swMessageBoxIcon_e.swMbStop);
            }
        }

        /// <summary>
        /// Selected falls through both checks, so a successful selection shows no message.
        /// </summary>
        private void ShowResult(LineChainResult result)
        {
            if (result.Status == LineChainStatus.NoLineSelected)
            {
                ShowMessage(LineChainTexts.SelectLine, swMessageBoxIcon_e.swMbInformation);
                return;
            }

            if (result.Status == LineChainStatus.LineNotFound)
            {
                AddInDiagnosticsLog.WriteWarning("LINECHAIN-001", "The selected line was not found among the lines of its drawing view.");
                ShowMessage("[LINECHAIN-001] " + LineChainTexts.LineNotFound, swMessageBoxIcon_e.swMbWarning);
            }
        }

        private void ShowMessage(string message, swMessageBoxIcon_e icon)
        {
            _application.SendMsgToUser2(message, (int)icon, (int)swMessageBoxBtn_e.swMbOk);
        }
    }
}
