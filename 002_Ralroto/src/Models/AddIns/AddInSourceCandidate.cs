using System;

namespace ralroto.Models.AddIns
{
    /// <summary>
    /// An add-in folder found below a chosen source folder: its manifest id, name and version,
    /// when its entry assembly was built, and where it stands.
    /// </summary>
    internal sealed class AddInSourceCandidate
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Version { get; set; } = "";
        public DateTime BuiltAt { get; set; }
        public string Folder { get; set; } = "";
        public string RelativeFolder { get; set; } = "";
    }
}
