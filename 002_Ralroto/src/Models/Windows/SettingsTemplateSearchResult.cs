using System.Collections.Generic;

namespace ralroto.Models.Windows
{
    /// <summary>
    /// Drafting standards (*.sldstd) and sheet formats (*.slddrt) found under the searched folders,
    /// and how many folders could not be read.
    /// </summary>
    internal sealed class SettingsTemplateSearchResult
    {
        public List<string> Standards { get; } = new List<string>();
        public List<string> SheetFormats { get; } = new List<string>();
        public int SkippedFolders { get; set; }
    }
}
