/*
 * Runs the Part views command on the active drawing. It reads the parts of the selected assembly
 * view through a model session, restores the drawing, snapshots the sheet and reads label sources.
 * It then passes parts and labels to a settings window, and if a request comes back it creates the
 * views and reports the counts. The session stays open for the whole run, and the using block
 * disposes it on every exit, including cancel and exceptions. Errors whose message starts with
 * "[PART" are shown verbatim, and all others get a generic message.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    internal sealed class PartViewCommand
    {
        private readonly SldWorks _application;

        public PartViewCommand(SldWorks application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
        }

        public bool IsAvailable()
        {
            try
            {
                // A COM failure while asking for the active document counts as not available
                // instead of propagating.
                return _application.IActiveDoc2 is DrawingDoc;
            }
            catch (COMException)
            {
                return false;
            }
        }

        public void CreateViews()
        {
            try
            {
                ModelDoc2 document = _application.IActiveDoc2;
                // A missing active document also fails this test, and the [PARTCMD-001] prefix
                // makes ShowError show the text as it is.
                if (!(document is DrawingDoc))
                {
                    throw new InvalidOperationException(
                        "[PARTCMD-001] Open a drawing before using Part views.");
                }

                View selectedAssemblyView = PartViewSourceReader.GetSelectedAssemblyView(document);
                using (var session = new PartViewModelSession(_application, document))
                {
                    List<PartViewSource> parts = PartViewSourceReader.Read(selectedAssemblyView, session);
                    // The drawing is restored after the parts are read and before the sheet is
                    // read. It is restored again before layout, once the settings window has
                    // closed.
                    session.RestoreDrawing();
                    PartViewSheetSnapshot sheet = PartViewSheetReader.Read((DrawingDoc)document);
                    PartViewSelectionService.UpdateStandardParts(
                        parts,
                        _application.RevisionNumber());
                    PartViewLabelSource[] labels = PartViewLabelCatalog.Read(document, parts);
                    PartViewRequest request = PartViewSettingsWindow.GetRequest(parts, labels);
                    // A null request means the user cancelled, and leaving the using block still
                    // disposes the session.
                    if (request == null)
                    {
                        return;
                    }

                    session.RestoreDrawing();
                    PartViewLayoutReport report = new PartViewLayoutService()
                        .CreateViews(document, request.Parts, request.Options, sheet);
                    ShowReport(report, sheet);
                }
            }
            catch (Exception exception)
            {
                ShowError(exception);
            }
        }

        private void ShowReport(PartViewLayoutReport report, PartViewSheetSnapshot snapshot)
        {
            // The factor 1,000,000 turns square metres into mm², so a FreeArea of 0.05 is shown as
            // 50,000 mm².
            string message = "Created part views: " + report.Created
                + Environment.NewLine + "Positioned on the sheet: " + report.Placed
                + Environment.NewLine + "Free sheet area before placement: "
                + (snapshot.FreeArea * 1000000.0).ToString("N0") + " mm².";

            // Views left at (0, 0) are reported through the add-in message form and the
            // diagnostics log instead of the SolidWorks message box.
            if (report.Remaining > 0)
            {
                string warning = "[PARTLAYOUT-004] " + report.Remaining.ToString()
                    + " created views remain at (0, 0). Automatic coordinate placement is incomplete."
                    + Environment.NewLine
                    + "All created views have been kept in the drawing.";
                AddInDiagnosticsLog.WriteWarning("PARTCMD-004", warning);
                AddInMessageForm.Show("RALROTO Part views", message + Environment.NewLine + warning);
                return;
            }

            ShowMessage(message, swMessageBoxIcon_e.swMbInformation);
        }

        private void ShowError(Exception exception)
        {
            // The prefix test is ordinal. "[PARTCMD-001] Open a drawing…" counts as a user
            // message, while a COMException gets the PARTCMD-002 text and only its type name is
            // logged.
            bool userMessage = exception.Message.StartsWith("[PART", StringComparison.Ordinal);
            string message = userMessage
                ? exception.Message
                : "[PARTCMD-002] Part views could not be completed. See the RALROTO Add-in diagnostics log.";

            AddInDiagnosticsLog.WriteError(
                "PARTCMD-003",
                "Part views failed. " + exception.GetType().Name
                    + (userMessage ? " " + exception.Message : string.Empty));
            AddInMessageForm.Show(
                "RALROTO Part views",
                message + Environment.NewLine + "Any created views have been kept in the drawing.");
        }

        private void ShowMessage(string message, swMessageBoxIcon_e icon)
        {
            _application.SendMsgToUser2(message, (int)icon, (int)swMessageBoxBtn_e.swMbOk);
        }
    }
}
