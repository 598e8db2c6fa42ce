namespace ralroto.Services.Windows
{
    /// <summary>Values that CachedFileThumbnailService.GetImage takes as its minimum image dimension.</summary>
    internal static class CachedFileThumbnailOptions
    {
        /// <summary>Any image the shell gives is taken, in its own aspect ratio.</summary>
        public const int KeepAspectRatio = 1;
    }
}
