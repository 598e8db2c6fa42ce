/*
 * Plain settable properties for one store entry; every string starts empty, and SdkMajor and
 * SizeBytes start at zero.
 */
namespace ralroto.Models.AddIns
{
    /// <summary>
    /// One add-in of the store catalogue (data.add_ins[]); text fields are never null.
    /// </summary>
    internal sealed class AddInStoreItem
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        public string Author { get; set; } = "";
        public string Version { get; set; } = "";
        public int SdkMajor { get; set; }
        public string MinHostVersion { get; set; } = "";
        public string FileName { get; set; } = "";
        /// <summary>
        /// A long holds sizes beyond the int range.
        /// </summary>
        public long SizeBytes { get; set; }
        public string Sha256 { get; set; } = "";
        public string DownloadUrl { get; set; } = "";
        public string PublishedAt { get; set; } = "";
    }
}
