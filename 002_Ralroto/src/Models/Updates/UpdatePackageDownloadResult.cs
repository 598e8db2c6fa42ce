namespace ralroto.Models.Updates
{
    /// <summary>
    /// Outcome of an update package download; FilePath points at a verified file on success.
    /// </summary>
    internal sealed class UpdatePackageDownloadResult
    {
        public bool IsSuccessful { get; private set; }
        public string FilePath { get; private set; } = "";
        public string ErrorMessage { get; private set; } = "";

        public static UpdatePackageDownloadResult Success(string filePath)
        {
            return new UpdatePackageDownloadResult { IsSuccessful = true, FilePath = filePath };
        }

        public static UpdatePackageDownloadResult Failed(string message)
        {
            return new UpdatePackageDownloadResult { ErrorMessage = message };
        }
    }
}
