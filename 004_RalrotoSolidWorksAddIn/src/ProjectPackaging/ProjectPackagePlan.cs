using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.ProjectPackaging
{
    /// <summary>
    /// The files to pack, in order, with the folder their entry names are taken relative to.
    /// Notes tell the user what was left out and why.
    /// </summary>
    internal sealed class ProjectPackagePlan
    {
        public ProjectPackagePlan(string rootFolder, string archivePath, IList<string> files, IList<string> notes)
        {
            RootFolder = rootFolder;
            ArchivePath = archivePath;
            Files = files;
            Notes = notes;
        }

        public string RootFolder { get; }

        public string ArchivePath { get; }

        public IList<string> Files { get; }

        public IList<string> Notes { get; }
    }
}
