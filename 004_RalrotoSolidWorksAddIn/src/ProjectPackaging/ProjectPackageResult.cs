using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.ProjectPackaging
{
    /// <summary>
    /// Either a success with archive path, files and notes, or a failure with only a message; built
    /// only through the two factories.
    /// </summary>
    internal sealed class ProjectPackageResult
    {
        private ProjectPackageResult(bool isSuccessful, string errorMessage, string archivePath,
            IList<string> files, IList<string> notes)
        {
            IsSuccessful = isSuccessful;
            ErrorMessage = errorMessage;
            ArchivePath = archivePath;
            Files = files;
            Notes = notes;
        }

        public bool IsSuccessful { get; }

        public string ErrorMessage { get; }

        public string ArchivePath { get; }

        public IList<string> Files { get; }

        public IList<string> Notes { get; }

        public static ProjectPackageResult CreateSuccess(string archivePath, IList<string> files, IList<string> notes)
        {
            return new ProjectPackageResult(true, string.Empty, archivePath, files, notes);
        }

        public static ProjectPackageResult CreateFailure(string errorMessage)
        {
            // A failure gets an empty path and empty lists rather than nulls, so callers can read
            // Count without checking.
            return new ProjectPackageResult(false, errorMessage, string.Empty, new string[0], new string[0]);
        }
    }
}
