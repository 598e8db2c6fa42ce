/*
 * Turns a neutral CAD exchange file (STEP, IGES, Parasolid or SAT, judged by extension) into a
 * native SolidWorks document saved next to the source. ImportAsModelFile checks its inputs and has
 * SolidWorks load the file with its import settings. It then picks a free .SLDPRT or .SLDASM name
 * in the source folder from the imported document's type, saves there and returns that path. The
 * static extension and path helpers need no running SolidWorks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks
{
    internal sealed class NeutralFormatImportService
    {
        /// <summary>
        /// Matched case-insensitively, so "PART.STEP" and "part.step" both count. The same set
        /// feeds the list built by GetSupportedFormatList.
        /// </summary>
        private static readonly HashSet<string> NeutralExtensions =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                ".step", ".stp", ".igs", ".iges", ".x_t", ".x_b", ".sat"
            };

        public static bool IsNeutralFormat(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
                return false;

            // Path.GetExtension keeps the leading dot and gives an empty string for a name without
            // an extension, which is never in the set.
            return NeutralExtensions.Contains(Path.GetExtension(filePath) ?? "");
        }

        public static string GetSupportedFormatList()
        {
            var formats = new List<string>(NeutralExtensions);
            // Sorted ordinally so the text is stable: ".iges, .igs, .sat, .step, .stp, .x_b,
            // .x_t".
            formats.Sort(StringComparer.Ordinal);
            return string.Join(", ", formats);
        }

        public string ImportAsModelFile(SldWorks application, string filePath)
        {
            // Runs before any SolidWorks call, so a missing application or file fails with a coded
            // message rather than an import error.
            ValidateInput(application, filePath);

            var imported = LoadNeutralFile(application, filePath);
            // GetType here is the SolidWorks document-type call returning an int, so it reaches
            // the int overload and decides between .SLDASM and .SLDPRT.
            string modelFilePath = GetModelFilePath(filePath, imported.GetType());
            SaveImportedModel(imported, modelFilePath);
            return modelFilePath;
        }

        private static ModelDoc2 LoadNeutralFile(SldWorks application, string filePath)
        {
            int importError = 0;
            // The import options SolidWorks holds for this file are fetched first and handed to
            // LoadFile4.
            object importData = application.GetImportFileData(filePath);
            ModelDoc2 imported = application.LoadFile4(filePath, "r", importData, ref importError);

            // A null document is the only failure signal, and importError carries the SolidWorks
            // code into the message.
            if (imported == null)
            {
                throw new InvalidOperationException(
                    "[NEUTRALIMP-001] SolidWorks could not import the file. " +
                    $"Import error: {importError}.");
            }

            return imported;
        }

        private static void SaveImportedModel(ModelDoc2 imported, string modelFilePath)
        {
            const int SilentSaveMode = 1;
            int saveError = 0, saveWarning = 0;

            // A false return becomes NEUTRALIMP-002 with the save error code; the warning value is
            // not reported.
            bool saved = imported.Extension.SaveAs(
                modelFilePath, 0, SilentSaveMode, null, ref saveError, ref saveWarning);

            if (!saved)
            {
                throw new InvalidOperationException(
                    "[NEUTRALIMP-002] Failed to save the imported model. " +
                    $"SolidWorks save error: {saveError}.");
            }
        }

        internal static string GetModelFilePath(string filePath, int documentType)
        {
            return GetModelFilePath(filePath, documentType == (int)swDocumentTypes_e.swDocASSEMBLY);
        }

        internal static string GetModelFilePath(string filePath, bool isAssembly)
        {
            // The folder comes from the full path, so a relative input resolves against the
            // current directory. The base name is the source name without its extension.
            string folder = Path.GetDirectoryName(Path.GetFullPath(filePath));
            string baseName = Path.GetFileNameWithoutExtension(filePath);
            return GetUniquePath(folder, baseName, isAssembly ? ".SLDASM" : ".SLDPRT");
        }

        private const int MaxUniqueAttempts = 999;

        /// <summary>
        /// Example: importing C:\cad\bracket.step when bracket.SLDPRT exists tries bracket
        /// (1).SLDPRT, then (2), up to (999). If all of those exist, a 32-hex-digit GUID suffix is
        /// used instead.
        /// </summary>
        private static string GetUniquePath(string folder, string baseName, string extension)
        {
            string candidate = Path.Combine(folder, baseName + extension);
            if (!File.Exists(candidate))
                return candidate;

            for (int suffix = 1; suffix <= MaxUniqueAttempts; suffix++)
            {
                candidate = Path.Combine(folder, $"{baseName} ({suffix}){extension}");
                if (!File.Exists(candidate))
                    return candidate;
            }

            return Path.Combine(folder, $"{baseName} ({Guid.NewGuid():N}){extension}");
        }

        private static void ValidateInput(SldWorks application, string filePath)
        {
            // A null application gives ArgumentNullException, while a blank or nonexistent path
            // gives InvalidOperationException.
            if (application == null)
                throw new ArgumentNullException(
                    nameof(application),
                    "[NEUTRALIMP-003] SolidWorks application is not connected.");

            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
                throw new InvalidOperationException("[NEUTRALIMP-004] The file to import does not exist.");
        }
    }
}
