using System;
using System.IO;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn.ProjectPackaging
{
    /// <summary>
    /// Packs the active part or assembly into a ZIP beside it: the user chooses what goes in, the
    /// plan is prepared, the user confirms it (and an overwrite), then the prepared plan is written.
    /// </summary>
    internal sealed class ProjectPackageCommand
    {
        /// <summary>
        /// Environment.NewLine gives the platform line break used in every message box text.
        /// </summary>
        private static readonly string LineBreak = Environment.NewLine;

        private readonly SldWorks _application;
        private readonly ProjectPackageService _service;

        public ProjectPackageCommand(SldWorks application)
        {
            _application = application;
            _service = new ProjectPackageService(application);
        }

        public bool IsAvailable()
        {
            ModelDoc2 document = _application.IActiveDoc2;
            return document is PartDoc || document is AssemblyDoc;
        }

        public void CreatePackage()
        {
            try
            {
                ModelDoc2 document = _application.IActiveDoc2;
                // The document type is checked again here rather than trusting that IsAvailable
                // was asked first.
                if (!(document is PartDoc || document is AssemblyDoc))
                {
                    ShowMessage("[PACKCMD-001] Open a part or assembly before packaging it.", swMessageBoxIcon_e.swMbStop);
                    return;
                }

                ProjectPackageOptions options = ProjectPackageForm.GetOptions();
                // null means the dialog was cancelled, so nothing is packed.
                if (options == null)
                {
                    return;
                }

                string documentPath = document.GetPathName();
                // The plan is prepared before the question, so the user sees the real file count
                // and archive path; the same plan is written afterwards, not prepared again.
                ProjectPackagePlan plan = _service.PreparePackage(documentPath, options);
                // Checked once and handed on, so the overwrite warning and the write agree on
                // whether an archive exists.
                bool exists = File.Exists(plan.ArchivePath);
                string question = "Pack " + plan.Files.Count + " files into " + plan.ArchivePath + "?"
                    + (exists ? LineBreak + "The existing archive will be replaced." : "");
                // Any answer but Yes writes nothing.
                if (!Ask(question))
                {
                    return;
                }

                ShowResult(_service.CreatePreparedPackage(documentPath, plan, exists));
            }
            catch (ProjectPackageException exception)
            {
                // These messages are shown as they are, with no log entry and no added prefix.
                ShowMessage(exception.Message, swMessageBoxIcon_e.swMbStop);
            }
            catch (Exception exception)
            {
                // Any other exception is logged in full before the user sees its message.
                AddInDiagnosticsLog.WriteError("PACKCMD-002", exception.ToString());
                ShowMessage("[PACKCMD-002] The ZIP archive was not created. " + exception.Message, swMessageBoxIcon_e.swMbStop);
            }
        }

        private void ShowResult(ProjectPackageResult result)
        {
            // A failure carries only its message; its file and note lists are empty.
            if (!result.IsSuccessful)
            {
                ShowMessage(result.ErrorMessage, swMessageBoxIcon_e.swMbStop);
                return;
            }

            string message = "Files packed: " + result.Files.Count + "." + LineBreak + result.ArchivePath;
            foreach (string note in result.Notes)
            {
                message += LineBreak + note;
            }

            // Any note turns the box into a warning, although the archive was created.
            ShowMessage(message, result.Notes.Count == 0 ? swMessageBoxIcon_e.swMbInformation : swMessageBoxIcon_e.swMbWarning);
        }

        private bool Ask(string message)
        {
            int answer = _application.SendMsgToUser2(
                message, (int)swMessageBoxIcon_e.swMbQuestion, (int)swMessageBoxBtn_e.swMbYesNo);
            // Only Yes counts; closing the box counts as No.
            return answer == (int)swMessageBoxResult_e.swMbHitYes;
        }

        private void ShowMessage(string message, swMessageBoxIcon_e icon)
        {
            _application.SendMsgToUser2(message, (int)icon, (int)swMessageBoxBtn_e.swMbOk);
        }
    }
}
