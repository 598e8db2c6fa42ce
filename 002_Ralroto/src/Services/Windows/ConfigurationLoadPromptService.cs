using System;
using System.Diagnostics;
using System.Security;
using Microsoft.Win32;

namespace ralroto.Services.Windows
{
    /// <summary>
    /// Whether loading asks which configurations to load (the "Don't show again" choice of that
    /// question). Kept beside the shared language under HKCU\Software\RALROTO, not in
    /// Properties.Settings; on by default.
    /// </summary>
    internal static class ConfigurationLoadPromptService
    {
        private const string KeyPath = @"Software\RALROTO";
        private const string ValueName = "ConfigurationLoadPrompt";

        public static bool IsPromptEnabled()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
                {
                    object value = key == null ? null : key.GetValue(ValueName);
                    return !(value is int) || (int)value != 0;
                }
            }
            catch (Exception exception) when (exception is SecurityException || exception is UnauthorizedAccessException
                || exception is System.IO.IOException)
            {
                Trace.TraceWarning("[CONFIGPROMPT-001] The configuration prompt choice could not be read. " + exception.Message);
                return true;
            }
        }

        public static void SetPromptEnabled(bool isEnabled)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(ValueName, isEnabled ? 1 : 0, RegistryValueKind.DWord);
            }
        }
    }
}
