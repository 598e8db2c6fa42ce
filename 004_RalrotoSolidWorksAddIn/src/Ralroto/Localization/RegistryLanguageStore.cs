/*
 * Keeps the selected culture name as a string value under a per-user registry key and reads it
 * back. The three caught exception kinds come back to callers as null on load and false on save
 * instead of being thrown.
 */
using System;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace Ralroto.Localization
{
    /// <summary>
    /// Stores the selected culture name in the current user's registry.
    /// </summary>
    public sealed class RegistryLanguageStore : ISharedLanguageStore
    {
        private const string KeyPath = @"Software\RALROTO";
        private const string ValueName = "Language";

        public string LoadCultureName()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
                {
                    // A missing key gives null, and so does a value stored as a non-string type,
                    // because the `as` cast yields null.
                    return key == null ? null : key.GetValue(ValueName) as string;
                }
            }
            catch (SecurityException) { return null; }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
        }

        public bool TrySaveCultureName(string cultureName)
        {
            // Null, empty or whitespace-only names are refused before the registry is touched.
            if (string.IsNullOrWhiteSpace(cultureName)) return false;
            try
            {
                // CreateSubKey opens the key if it exists or creates it otherwise, so the first
                // save works on a fresh profile.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
                {
                    if (key == null) return false;
                    key.SetValue(ValueName, cultureName, RegistryValueKind.String);
                    return true;
                }
            }
            catch (SecurityException) { return false; }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }
    }
}
