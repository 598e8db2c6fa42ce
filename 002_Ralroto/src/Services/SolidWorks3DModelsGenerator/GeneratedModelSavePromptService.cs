/*
 * Builds a file name for a generated SolidWorks document, opens the SolidWorks save command on it,
 * and remembers the folder the document ends up in. OpenSaveAsDialog checks its inputs first. It
 * then derives the suggested name from the requested name or the fallback, adds an extension
 * chosen from the document type, and points the SolidWorks working directory at the last used
 * folder. Next it sets the name as the document title and runs the command. Afterwards the
 * document's path, if any, is written back to the selected_folder user setting, which the next
 * call reads as its starting folder.
 */
using System;
using System.IO;
using System.Linq;
using ralroto.Properties;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    internal sealed class GeneratedModelSavePromptService
    {
        /// <summary>
        /// Used when the requested and fallback names both reduce to an empty or whitespace-only
        /// name after cleaning.
        /// </summary>
        private const string DefaultFileName = "Generated model";

        /// <summary>
        /// The platform's invalid file-name characters plus '@' and '=';
        /// ReplaceInvalidFileNameCharacters turns each one into '_'.
        /// </summary>
        private static readonly char[] InvalidNameCharacters = Path.GetInvalidFileNameChars()
            .Concat(new[] { '@', '=' })
            .ToArray();

        public void OpenSaveAsDialog(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            string requestedFileName,
            string fallbackFileName)
        {
            // Command identifier given to RunCommand; a false return from it is reported as the
            // Save As dialog not opening.
            const int saveAsCommand = 620;

            // Checked before anything in SolidWorks is changed, so an argument error leaves the
            // document and working directory untouched.
            ValidateInput(application, model);

            // The cast makes GetType resolve to the SolidWorks document-type method, which returns
            // an int, instead of Object.GetType.
            string suggestedFileName = GetSuggestedFileName(
                requestedFileName,
                fallbackFileName,
                ((SolidWorks.Interop.sldworks.IModelDoc2)model).GetType());
            // Working directory and title are both set before RunCommand, so the command runs with
            // the prepared folder and name.
            SetInitialDirectory(application);

            if (!model.SetTitle2(suggestedFileName))
            {
                throw new InvalidOperationException("[MODELSAVE-003] Failed to set the suggested model file name.");
            }

            if (!application.RunCommand(saveAsCommand, ""))
            {
                throw new InvalidOperationException("[MODELSAVE-004] Failed to open the SolidWorks Save As dialog.");
            }

            // Reads the path after the command returns; an empty path leaves the stored folder
            // unchanged.
            UpdateLastDirectory(model.GetPathName());
        }

        private static void SetInitialDirectory(SolidWorks.Interop.sldworks.SldWorks application)
        {
            // An empty result means no existing folder was found, so the SolidWorks working
            // directory is left as it is.
            string initialDirectory = GetInitialDirectory(application);
            if (string.IsNullOrEmpty(initialDirectory))
            {
                return;
            }

            if (!application.SetCurrentWorkingDirectory(initialDirectory))
            {
                throw new InvalidOperationException("[MODELSAVE-005] Failed to set the SolidWorks working directory.");
            }
        }

        private static string GetInitialDirectory(SolidWorks.Interop.sldworks.SldWorks application)
        {
            // The stored folder wins while it still exists; otherwise the current SolidWorks
            // working directory is reused if it exists, else "" is returned.
            string modelPath = Settings.Default.selected_folder;
            if (Directory.Exists(modelPath))
            {
                return modelPath;
            }

            string workingDirectory = application.GetCurrentWorkingDirectory();
            return Directory.Exists(workingDirectory) ? workingDirectory : "";
        }

        internal static string GetSuggestedFileName(string requestedFileName, string fallbackFileName, int documentType)
        {
            string baseName = GetSuggestedBaseName(requestedFileName, fallbackFileName);
            string extension = GetDocumentExtension(documentType);

            return baseName + extension;
        }

        internal static string GetSuggestedBaseName(string requestedFileName, string fallbackFileName)
        {
            // A whitespace-only requested name falls back. Example with ':' among the invalid
            // characters: "C:\out\Pin: 8.SLDPRT" becomes "Pin: 8.SLDPRT", then "Pin: 8", then
            // "Pin_ 8".
            string baseName = GetFileNameOnly(string.IsNullOrWhiteSpace(requestedFileName) ? fallbackFileName : requestedFileName);
            baseName = RemoveSolidWorksExtension(baseName);
            baseName = ReplaceInvalidFileNameCharacters(baseName);

            // For example a requested "..." loses its dots in ReplaceInvalidFileNameCharacters and
            // ends up as DefaultFileName.
            return string.IsNullOrWhiteSpace(baseName) ? DefaultFileName : baseName;
        }

        private static string GetFileNameOnly(string value)
        {
            // Null becomes empty, and both slash kinds count as separators whatever the platform.
            string trimmed = (value ?? "").Trim();
            int separatorIndex = trimmed.LastIndexOfAny(new[] { '\\', '/' });
            
            return separatorIndex >= 0 ? trimmed.Substring(separatorIndex + 1) : trimmed;
        }

        private static string RemoveSolidWorksExtension(string fileName)
        {
            string[] knownExtensions = { ".SLDPRT", ".SLDASM", ".SLDDRW" };
            // Case-insensitive, and at most one extension is removed: the first match in this list
            // wins, so "a.SLDPRT.SLDPRT" keeps "a.SLDPRT".
            foreach (string extension in knownExtensions)
            {
                if (fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
                {
                    return fileName.Substring(0, fileName.Length - extension.Length);
                }
            }

            return fileName;
        }

        private static string ReplaceInvalidFileNameCharacters(string fileName)
        {
            char[] characters = fileName.ToCharArray();
            for (int index = 0; index < characters.Length; index++)
            {
                if (Array.IndexOf(InvalidNameCharacters, characters[index]) >= 0)
                {
                    characters[index] = '_';
                }
            }

            // Surrounding spaces are trimmed first, then trailing dots, so "Pin. " becomes "Pin".
            return new string(characters).Trim().TrimEnd('.');
        }

        private static string GetDocumentExtension(int documentType)
        {
            // Assemblies and drawings get their own extensions; every other value, parts included,
            // gets .SLDPRT.
            switch ((SolidWorks.Interop.swconst.swDocumentTypes_e)documentType)
            {
                case SolidWorks.Interop.swconst.swDocumentTypes_e.swDocASSEMBLY:
                    return ".SLDASM";
                case SolidWorks.Interop.swconst.swDocumentTypes_e.swDocDRAWING:
                    return ".SLDDRW";
                default:
                    return ".SLDPRT";
            }
        }

        private static void UpdateLastDirectory(string savedFilePath)
        {
            if (string.IsNullOrWhiteSpace(savedFilePath))
            {
                return;
            }

            // GetDirectoryName can return null for a root path, and Directory.Exists(null) is
            // false, so the setting then stays as it was.
            string directory = Path.GetDirectoryName(savedFilePath);

            if (!Directory.Exists(directory))
            {
                return;
            }

            // Saved at once so GetInitialDirectory finds this folder on the next call, also in a
            // later session.
            Properties.Settings.Default.selected_folder = directory;
            Properties.Settings.Default.Save();
        }

        private static void ValidateInput(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application", "[MODELSAVE-001] SolidWorks application is not connected.");
            }

            if (model == null)
            {
                throw new ArgumentNullException("model", "[MODELSAVE-002] Generated model is not available.");
            }
        }
    }
}
