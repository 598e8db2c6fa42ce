/*
 * Keeps the BOM preview options between sessions in the current user's registry, as enum names
 * under one key. Load falls back to the defaults when the key is missing, and per value when a
 * value is missing or unreadable; Save writes both names back. Access and security errors are
 * logged and swallowed, so neither call throws for them.
 */
using System;
using System.Security;
using Microsoft.Win32;

namespace Ralroto.SolidWorksAddIn.BomPreview
{
    internal static class BomPreviewOptionsStore
    {
        private const string KeyPath = @"Software\RALROTO\BomPreview";
        private const string StyleValueName = "Style";
        private const string ViewValueName = "View";

        public static BomPreviewOptions Load()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath))
                {
                    if (key == null)
                    {
                        return BomPreviewOptions.Default;
                    }
                    // Each value falls back on its own, so one bad value keeps the other.
                    return new BomPreviewOptions(
                        ReadEnum(key, StyleValueName, BomPreviewStyle.Thumbnail),
                        ReadEnum(key, ViewValueName, BomPreviewView.Isometric));
                }
            }
            catch (Exception exception)
                when (exception is SecurityException || exception is UnauthorizedAccessException)
            {
                AddInDiagnosticsLog.WriteWarning("BOMOPT-001", exception.Message);
                // 読めないレジストリで add-in 全体の起動を止めない。
                return BomPreviewOptions.Default;
            }
        }

        public static void Save(BomPreviewOptions options)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
                {
                    // enum の名前をそのまま残し、後で値の意味を読める形にする。
                    key.SetValue(StyleValueName, options.Style.ToString(), RegistryValueKind.String);
                    key.SetValue(ViewValueName, options.View.ToString(), RegistryValueKind.String);
                }
            }
            catch (Exception exception)
                when (exception is SecurityException || exception is UnauthorizedAccessException)
            {
                // A failed save only logs, so the next Load returns the earlier or default values.
                AddInDiagnosticsLog.WriteWarning("BOMOPT-002", exception.Message);
            }
        }

        // レジストリ値は壊れていたり古かったりする可能性があるため、ここで正規化する。
        private static T ReadEnum<T>(RegistryKey key, string valueName, T fallback)
            where T : struct
        {
            // Non-string values such as DWORDs become null here, and TryParse of null fails.
            string value = key.GetValue(valueName) as string;
            T parsed;
            // IsDefined is needed because TryParse also accepts numeric strings, e.g. "99", which
            // parse to undefined values.
            return Enum.TryParse(value, out parsed) && Enum.IsDefined(typeof(T), parsed)
                ? parsed
                : fallback;
        }
    }
}
