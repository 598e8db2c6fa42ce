/*
 * Runs the project organization command for the active assembly. It gets folder options from a
 * dialog and asks ProjectFileOrganizationService to prepare a plan. It stops on a failed
 * preparation or an empty plan; otherwise it applies the plan and shows move and reference counts.
 * Each outcome ends in one SolidWorks message box, except a cancelled dialog, which ends silently.
 * Any exception is logged in full and its message shown under [PROJORG-002].
 */
using System;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Ralroto.ProjectOrganization;

namespace Ralroto.SolidWorksAddIn.ProjectOrganizer
{
    /// Runs the command: asks for the folder options, builds the plan, moves the files and reports the result.
    internal sealed class ProjectOrganizeCommand
    {
        private static readonly string LineBreak = Environment.NewLine;

        private readonly SldWorks _application;

        public ProjectOrganizeCommand(SldWorks application)
        {
            _application = application;
        }

        /// The command only works with the open assembly as the starting point.
        public bool IsAvailable()
        {
            return _application.IActiveDoc2 is AssemblyDoc;
        }

        public void OrganizeProject()
        {
            try
            {
                // Re-checked at run time, and a missing document also fails the test and shows
                // [PROJORG-001].
                if (!(_application.IActiveDoc2 is AssemblyDoc))
                {
                    ShowMessage(
                        "[PROJORG-001] Open an assembly before organizing the project.",
                        swMessageBoxIcon_e.swMbStop);
                    return;
                }

                ProjectFileOrganizationOptions options = ProjectOrganizeForm.GetOptions();
                // Null means the dialog was cancelled, so nothing is prepared or moved.
                if (options == null)
                {
                    return;
                }

                OrganizeProject(options);
            }
            catch (Exception exception)
            {
                AddInDiagnosticsLog.WriteError("PROJORG-002", exception.ToString());
                ShowMessage(
                    "[PROJORG-002] The project was not organized. " + exception.Message,
                    swMessageBoxIcon_e.swMbStop);
            }
        }

        private void OrganizeProject(ProjectFileOrganizationOptions options)
        {
            var service = new ProjectFileOrganizationService(_application);
            ProjectFileOrganizationPreparation preparation = service.Prepare(options);

            // A failed preparation shows its ErrorMessage unchanged as a stop message.
            if (!preparation.IsSuccessful)
            {
                ShowMessage(preparation.ErrorMessage, swMessageBoxIcon_e.swMbStop);
                return;
            }

            // An empty move list returns here, so Organize is never called.
            if (preparation.Plan.Moves.Count == 0)
            {
                ShowMessage(
                    "Every document of the assembly already lies in its folder. Nothing was moved.",
                    swMessageBoxIcon_e.swMbInformation);
                return;
            }

            ApplyPlan(service, preparation.Plan);
        }

        private void ApplyPlan(
            ProjectFileOrganizationService service,
            ProjectFileOrganizationPlan plan)
        {
            ProjectFileOrganizationResult result = service.Organize(plan);

            if (!result.IsSuccessful)
            {
                ShowMessage(result.ErrorMessage, swMessageBoxIcon_e.swMbStop);
                return;
            }

            ShowReport(result);
        }

        private void ShowReport(ProjectFileOrganizationResult result)
        {
            ProjectFileOrganizationPlan plan = result.Plan;

            // Moves are split into drawings, companions and models, a model being a move that is
            // neither. For example, 3 part moves, 1 drawing and 2 companion files give "Models
            // moved: 3, drawings: 1, files moved with them: 2."
            string summary = "Models moved: " + GetModelCount(plan).ToString()
                + ", drawings: " + plan.Moves.Count(move => move.IsDrawing).ToString()
                + ", files moved with them: " + plan.Moves.Count(move => move.IsCompanion).ToString()
                + "." + LineBreak
                + "References updated: " + plan.ReferenceChanges.Count.ToString() + ".";

            string problems = GetProblems(result);
            // Any problem line switches the icon from information to warning.
            ShowMessage(
                problems.Length == 0 ? summary : summary + LineBreak + problems,
                problems.Length == 0 ? swMessageBoxIcon_e.swMbInformation : swMessageBoxIcon_e.swMbWarning);
        }

        private static int GetModelCount(ProjectFileOrganizationPlan plan)
        {
            // A move flagged both as drawing and as companion counts in both of those totals but
            // never here.
            return plan.Moves.Count(move => !move.IsDrawing && !move.IsCompanion);
        }

        private static string GetProblems(ProjectFileOrganizationResult result)
        {
            ProjectFileOrganizationPlan plan = result.Plan;
            string problems = string.Empty;

            // Each non-zero count adds a line that begins with a line break, so the report shows a
            // blank line between the summary and the problems. With no problems, the empty string
            // leaves the summary alone.
            if (plan.SkippedExternalCount > 0)
            {
                problems += LineBreak + "Left outside the project folder: "
                    + plan.SkippedExternalCount.ToString() + ".";
            }

            if (plan.SkippedVirtualCount > 0)
            {
                problems += LineBreak + "Virtual components without their own file: "
                    + plan.SkippedVirtualCount.ToString() + ".";
            }

            // Reopen errors are read from the result rather than the plan and carry their own
            // [PROJORG-003] code.
            if (result.ReopenErrors.Count > 0)
            {
                problems += LineBreak + "[PROJORG-003] Documents that did not reopen: "
                    + result.ReopenErrors.Count.ToString() + ".";
            }

            return problems;
        }

        private void ShowMessage(string message, swMessageBoxIcon_e icon)
        {
            _application.SendMsgToUser2(
                message,
                (int)icon,
                (int)swMessageBoxBtn_e.swMbOk);
        }
    }
}
