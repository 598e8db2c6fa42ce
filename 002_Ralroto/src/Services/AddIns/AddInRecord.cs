using System;

namespace ralroto.Services.AddIns
{
    /// <summary>
    /// One add-in the catalog knows: its folder and manifest from the scan, and its state from
    /// add-ins.json. The catalog reuses one object per id and updates it in place.
    /// </summary>
    internal sealed class AddInRecord
    {
        public string Id { get; set; } = "";

        public string Folder { get; set; } = "";

        // Null when the manifest could not be read; LastError then holds why.
        public AddInManifest Manifest { get; set; }

        public bool IsExternal { get; set; }

        public bool IsEnabled { get; set; }

        public string LastError { get; set; } = "";

        public DateTime? LastErrorAt { get; set; }

        public int FailureCount { get; set; }

        public bool IsPendingRemoval { get; set; }

        public bool IsPendingUpdate { get; set; }

        public DateTime? LastValidatedAt { get; set; }

        public bool? IsValid { get; set; }

        // The manifest name, or the id when there is none.
        public string DisplayName
        {
            get
            {
                return Manifest == null || string.IsNullOrWhiteSpace(Manifest.Name) ? Id : Manifest.Name;
            }
        }
    }
}
