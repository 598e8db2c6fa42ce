namespace Ralroto.SolidWorksAddIn.ProjectPackaging
{
    /// <summary>
    /// What goes into the archive; the ZIP is written beside the document, under its name.
    /// </summary>
    internal sealed class ProjectPackageOptions
    {
        public ProjectPackageMode Mode { get; set; }
    }
}
