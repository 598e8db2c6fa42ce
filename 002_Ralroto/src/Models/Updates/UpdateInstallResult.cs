namespace ralroto.Models.Updates
{
    /// <summary>
    /// Outcome of starting the updater; success means only that its process started.
    /// </summary>
    internal sealed class UpdateInstallResult
    {
        public bool IsSuccessful { get; private set; }
        public string ErrorMessage { get; private set; } = "";

        public static UpdateInstallResult Success()
        {
            return new UpdateInstallResult { IsSuccessful = true };
        }

        public static UpdateInstallResult Failed(string message)
        {
            return new UpdateInstallResult { ErrorMessage = message };
        }
    }
}
