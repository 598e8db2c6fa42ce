/*
 * Keeps each grade's symbol options in the current user's registry, one subkey per grade key, with
 * an all-around flag, lay code, production method and machining allowance. Load fills a fresh
 * options object and returns defaults when the subkey is missing or a value is absent or has
 * another type. Save creates the subkey when needed. Denied access in either direction is logged
 * as a warning and not thrown, while other registry errors still propagate.
 */
using System;
using System.Security;
using Microsoft.Win32;

namespace Ralroto.SolidWorksAddIn.SurfaceFinish
{
    /// <summary>
    /// Per-user options of each grade, kept under HKEY_CURRENT_USER.
    /// </summary>
    internal static class SurfaceFinishOptionsStore
    {
        /// <summary>
        /// The trailing backslash lets the grade key be appended directly, so key "Ra16" gives
        /// Software\RALROTO\SurfaceFinish\Ra16.
        /// </summary>
        private const string KeyPath = @"Software\RALROTO\SurfaceFinish\";
        private const string AllAroundValueName = "AllAround";
        private const string LayValueName = "Lay";
        private const string ProductionMethodValueName = "ProductionMethod";
        private const string MachiningAllowanceValueName = "MachiningAllowance";

        public static SurfaceFinishSymbolOptions Load(SurfaceFinishGrade grade)
        {
            var options = new SurfaceFinishSymbolOptions();
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyPath + grade.Key))
                {
                    if (key == null)
                    {
                        return options;
                    }

                    // Only a DWORD of exactly 1 counts as all-around; a missing value, 0, another
                    // number or a string value all give false.
                    options.IsAllAround = key.GetValue(AllAroundValueName) as int? == 1;
                    // A missing value, or one stored as a string instead of a DWORD, gives 0, the
                    // lay code that keeps the symbol's own lay.
                    options.LayCode = key.GetValue(LayValueName) as int? ?? 0;
                    options.ProductionMethod = key.GetValue(ProductionMethodValueName) as string ?? string.Empty;
                    options.MachiningAllowance = key.GetValue(MachiningAllowanceValueName) as string ?? string.Empty;
                    return options;
                }
            }
            catch (Exception exception)
                when (exception is SecurityException || exception is UnauthorizedAccessException)
            {
                AddInDiagnosticsLog.WriteWarning("SFOPT-001", exception.Message);
                return options;
            }
        }

        public static void Save(SurfaceFinishGrade grade, SurfaceFinishSymbolOptions options)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath + grade.Key))
                {
                    // The flag is stored as 1 or 0 so that the exact test for 1 in Load reads it
                    // back.
                    key.SetValue(AllAroundValueName, options.IsAllAround ? 1 : 0, RegistryValueKind.DWord);
                    key.SetValue(LayValueName, options.LayCode, RegistryValueKind.DWord);
                    // Null text is written as empty because RegistryKey.SetValue does not accept a
                    // null value.
                    key.SetValue(ProductionMethodValueName, options.ProductionMethod ?? string.Empty, RegistryValueKind.String);
                    key.SetValue(MachiningAllowanceValueName, options.MachiningAllowance ?? string.Empty, RegistryValueKind.String);
                }
            }
            catch (Exception exception)
                when (exception is SecurityException || exception is UnauthorizedAccessException)
            {
                AddInDiagnosticsLog.WriteWarning("SFOPT-002", exception.Message);
            }
        }
    }
}
