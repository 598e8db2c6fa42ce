namespace Ralroto.SolidWorksAddIn.ProjectPackaging
{
    /// <summary>
    /// What goes into the archive and where it is written. An empty archive path puts the ZIP
    /// beside the document, under the document's name.
    /// </summary>
    internal sealed class ProjectPackageOptions
    {
        public ProjectPackageMode Mode { get; set; }

        public string ArchivePath { get; set; } = string.Empty;
    }
}
