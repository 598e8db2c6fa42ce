namespace ralroto.Models
{
    /// <summary>
    /// Result of applying or auditing a <c>sfp.xml</c> window setting.
    /// <para><c>IsSuccessful</c> is <c>false</c> only when the entry is missing or has an invalid value;
    /// on failure the owning window falls back to its default. On success <c>IsEnabled</c> holds the effective setting,
    /// which may be <c>false</c> when the entry explicitly disables the window.</para>
    /// </summary>
    public sealed class WindowSettingResult
    {
        public bool IsSuccessful { get; private set; }
        public bool IsEnabled { get; private set; }
        public string ErrorMessage { get; private set; }

        public static WindowSettingResult Success(bool isEnabled)
        {
            return new WindowSettingResult { IsSuccessful = true, IsEnabled = isEnabled, ErrorMessage = "" };
        }

        public static WindowSettingResult Failed(string message)
        {
            // IsEnabled stays false on failure. ErrorMessage is kept exactly as passed and may be
            // null.
            return new WindowSettingResult { IsSuccessful = false, ErrorMessage = message };
        }
    }
}
