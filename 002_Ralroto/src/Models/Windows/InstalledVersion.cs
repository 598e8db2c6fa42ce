namespace ralroto.Models.Windows
{
    /// <summary>
    /// An installed SolidWorks executable offered in the version choice.
    /// </summary>
    internal sealed class InstalledVersion
    {
        public string FilePath { get; set; } = "";
        public string Description { get; set; } = "";

        public override string ToString()
        {
            return Description;
        }
    }
}
