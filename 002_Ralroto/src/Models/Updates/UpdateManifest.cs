namespace ralroto.Models.Updates
{
    /// <summary>
    /// The update service's answer to GET version: the latest release and its installer package.
    /// </summary>
    internal sealed class UpdateManifest
    {
        public string LatestVersion { get; set; } = "";
        public string MinimumSupportedVersion { get; set; } = "";
        public bool UpdateRequired { get; set; }
        public bool Mandatory { get; set; }
        public string PackageType { get; set; } = "";
        public string DownloadUrl { get; set; } = "";
        public string Sha256 { get; set; } = "";
        public long SizeBytes { get; set; }
        public string ReleaseNotes { get; set; } = "";
        public string PublishedAt { get; set; } = "";
    }
}
