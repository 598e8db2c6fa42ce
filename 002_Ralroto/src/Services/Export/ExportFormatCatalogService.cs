/*
 * Narrows the format catalog to formats that fit the selected document types and the running
 * SOLIDWORKS. A format is kept only if it can export every selected type, is available in the
 * release year, has its translator file in the install folder, and has its required add-in loaded.
 * Expected COM, cast and path errors are returned as a result or text carrying a coded message.
 * The internal GetFormats overloads run the same filter with a year and an install check supplied
 * by the caller, so no live application is needed. GetUnavailableReason explains why one format
 * cannot be offered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Export;
using ralroto.Services.SolidWorks;

namespace ralroto.Services.Export
{
    internal sealed class ExportFormatCatalogService
    {
        public ExportFormatCatalogResult GetFormatsForApplication(ExportSelectionOptions options, SldWorks application)
        {
            // A null application fails at once, before any COM call.
            if (application == null) return CreateFailure("[SWEXPFMT-001] SOLIDWORKS is unavailable.");

            try
            {
                int releaseYear = GetReleaseYear(application);
                // A year of 0 means the revision string could not be parsed. That is reported as a
                // failure rather than filtering with year 0.
                if (releaseYear == 0)
                {
                    return CreateFailure("[SWEXPFMT-002] Unable to determine the SOLIDWORKS version.");
                }

                // GetExecutablePath may give either the executable or its folder, and
                // GetInstallFolder accepts both.
                string installFolder = GetInstallFolder(application.GetExecutablePath());
                if (installFolder.Length == 0)
                {
                    return CreateFailure("[SWEXPFMT-003] Unable to locate the SOLIDWORKS installation.");
                }
                // The lambda captures the application and install folder. It is called only for
                // formats that already passed the year and type checks, so the file and add-in
                // checks run only for those.
                return GetFormats(
                    options,
                    releaseYear,
                    definition => IsInstalled(application, installFolder, definition));
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                // The COM message is appended so the cause reaches the user after the coded
                // prefix.
                return CreateFailure("[SWEXPFMT-004] Unable to read export formats: " + ex.Message);
            }
            catch (InvalidCastException ex)
            {
                return CreateFailure("[SWEXPFMT-005] Invalid SOLIDWORKS connection: " + ex.Message);
            }
            catch (ArgumentException ex)
            {
                return CreateFailure("[SWEXPFMT-006] Invalid SOLIDWORKS installation path: " + ex.Message);
            }
            catch (PathTooLongException ex)
            {
                return CreateFailure("[SWEXPFMT-007] SOLIDWORKS installation path is too long: " + ex.Message);
            }
        }

        /// <summary>
        /// An empty string means the format is usable. Any other string is the reason shown to the
        /// user.
        /// </summary>
        public string GetUnavailableReason(SldWorks application, ExportFormatDefinition definition)
        {
            if (application == null || definition == null) return "[SWEXPFMT-008] SOLIDWORKS is unavailable.";
            try
            {
                return GetUnavailableReason(
                    application,
                    definition,
                    GetReleaseYear(application));
            }
            catch (Exception ex) when (
                ex is System.Runtime.InteropServices.COMException
                || ex is InvalidCastException
                || ex is ArgumentException
                || ex is PathTooLongException)
            {
                return "[SWEXPFMT-009] Unable to check the export format: " + ex.Message;
            }
        }

        private static string GetUnavailableReason(
            SldWorks application,
            ExportFormatDefinition definition,
            int releaseYear)
        {
            // A year of 0 skips the release check here, unlike GetFormatsForApplication, which
            // fails on it.
            if (releaseYear > 0 && !definition.IsAvailableIn(releaseYear))
            {
                return "Format '" + definition.Name
                    + "' is not available in SOLIDWORKS " + releaseYear + ".";
            }
            string installFolder = GetInstallFolder(application.GetExecutablePath());
            // When no install folder is known, the format is treated as available because nothing
            // can be checked.
            if (installFolder.Length == 0 || IsInstalled(application, installFolder, definition))
            {
                return "";
            }
            return "Format '" + definition.Name + "' is not installed in this SOLIDWORKS: its translator or add-in is missing.";
        }

        internal ExportFormatCatalogResult GetFormats(ExportSelectionOptions options, int releaseYear)
        {
            // For example, a releaseYear of 0 filters as 2012 but still reports 0 in the result.
            // Every format is treated as installed.
            int filterYear = releaseYear > 0 ? releaseYear : 2012;
            return ExportFormatCatalogService.GetFormats(options, filterYear, definition => true, releaseYear);
        }

        internal ExportFormatCatalogResult GetFormats(
            ExportSelectionOptions options,
            int releaseYear,
            Func<ExportFormatDefinition, bool> isInstalled)
        {
            return GetFormats(options, releaseYear, isInstalled, releaseYear);
        }

        private static ExportFormatCatalogResult GetFormats(
            ExportSelectionOptions options,
            int filterYear,
            Func<ExportFormatDefinition, bool> isInstalled,
            int reportedYear)
        {
            var fileTypes = GetFileTypes(options);
            var result = new ExportFormatCatalogResult { ReleaseYear = reportedYear };
            // If no document type is selected, the result is an empty format list with no error
            // message.
            if (fileTypes.Count == 0) return result;

            foreach (ExportFormatDefinition definition in ExportFormatCatalog.GetFormats())
            {
                // Year and type checks run first, so the install callback, which may touch the
                // disk or COM, sees fewer formats.
                if (!definition.IsAvailableIn(filterYear) || !SupportsAllFileTypes(definition, fileTypes)) continue;
                // A null callback skips the installation check entirely.
                if (isInstalled != null && !isInstalled(definition)) continue;
                result.Formats.Add(definition);
            }
            return result;
        }

        private static bool SupportsAllFileTypes(
            ExportFormatDefinition definition,
            IEnumerable<ExportFileType> fileTypes)
        {
            foreach (ExportFileType fileType in fileTypes)
            {
                // If any one selected type is unsupported, the format is dropped.
                if (!definition.IsSupported(fileType)) return false;
            }
            return true;
        }

        private static List<ExportFileType> GetFileTypes(ExportSelectionOptions options)
        {
            var fileTypes = new List<ExportFileType>();
            if (options == null) return fileTypes;

            if (options.IncludeAssemblies) fileTypes.Add(ExportFileType.Assembly);
            if (options.IncludeParts) fileTypes.Add(ExportFileType.Part);
            if (options.IncludeDrawings) fileTypes.Add(ExportFileType.Drawing);
            return fileTypes;
        }

        private static int GetReleaseYear(SldWorks application)
        {
            // The COM revision value is turned into a string, and null becomes "" before parsing.
            return SolidWorksVersionNumber.GetReleaseYear(
                Convert.ToString(application.RevisionNumber()) ?? "");
        }

        private static string GetInstallFolder(string executablePath)
        {
            if (string.IsNullOrWhiteSpace(executablePath)) return "";

            // For example, "C:\Apps\app.exe" yields "C:\Apps", while an existing folder path is
            // returned unchanged.
            if (Directory.Exists(executablePath)) return executablePath;
            return Path.GetDirectoryName(executablePath) ?? "";
        }

        private static bool IsInstalled(
            SldWorks application,
            string installFolder,
            ExportFormatDefinition definition)
        {
            if (!IsTranslatorInstalled(installFolder, definition)) return false;
            if (string.IsNullOrEmpty(definition.RequiredAddInId)) return true;

            try
            {
                // A null result, or a COMException, means the add-in is not loaded, so the format
                // counts as not installed.
                dynamic addInObject = application.GetAddInObject(definition.RequiredAddInId);
                return addInObject != null;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return false;
            }
        }

        private static bool IsTranslatorInstalled(string installFolder, ExportFormatDefinition definition)
        {
            // Formats without a translator file pass this check.
            if (string.IsNullOrEmpty(definition.TranslatorFileName)) return true;
            return File.Exists(Path.Combine(installFolder, definition.TranslatorFileName));
        }

        private static ExportFormatCatalogResult CreateFailure(string message)
        {
            // A null message becomes "" so ErrorMessage is never null.
            return new ExportFormatCatalogResult { ErrorMessage = message ?? "" };
        }
    }
}
