/*
 * Static helpers that persist user choices in the application settings and support the dialogs.
 * They resolve the SolidWorks start program, including plain .lnk shortcuts read through Windows
 * Script Host. They encode the auto-fill column list, build file previews through a chain of
 * fallbacks, and stamp default responsible persons onto selected table rows. Each setter saves
 * Properties.Settings.Default right away. The preview methods share the cache list and folder held
 * on Forms.Main.AppServices.preview_class, so the key added by SetCachedModelPreview must match
 * the one GetCachedModelPreviewPath looks up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ralroto.Models.Files;
using ralroto.Models.Windows;
using WinForms = System.Windows.Forms;

namespace ralroto.Services.Windows
{
    internal static class DialogSettingsService
    {
        /// <summary>
        /// The name must match a defined setting, and the change is written to disk at once rather
        /// than batched.
        /// </summary>
        public static void SetValue(string name, object value)
        {
            Properties.Settings.Default[name] = value;
            Properties.Settings.Default.Save();
        }

        public static int GetAssemblyLoadType(bool parts, bool assemblies, bool topLevel)
        {
            // The flags are packed as a sum: parts adds 1 and assemblies adds 2, so both together
            // give 3.
            var loadType = (parts ? 1 : 0) + (assemblies ? 2 : 0);
            // Ten is added only when at least one kind is chosen. Parts and assemblies with
            // topLevel give 13, while topLevel alone stays 0.
            return loadType > 0 && topLevel ? loadType + 10 : loadType;
        }

        public static void SetFileNameChoices(FileNameChangeOptions options)
        {
            var settings = Properties.Settings.Default;
            settings.file_name_change_keep_copy = options.KeepOriginalCopy;
            settings.file_name_change_rename_same_name_files = options.RenameSameNameFiles;
            // An empty folder leaves the previously saved folder in place instead of clearing it.
            if (!string.IsNullOrEmpty(options.ReferenceSearchFolder)) settings.selected_folder = options.ReferenceSearchFolder;
            settings.Save();
        }

        public static List<InstalledVersion> GetInstalledVersions()
        {
            var versions = new List<InstalledVersion>();
            // Candidate paths are derived from the currently saved start program, and paths
            // missing on disk are skipped, so the list can be empty.
            foreach (var path in SolidWorks.SolidWorksInstallationService.GetInstalledExecutablePaths(Properties.Settings.Default.solidworks_version))
            {
                if (!System.IO.File.Exists(path)) continue;
                versions.Add(new InstalledVersion { FilePath = path, Description = GetVersionDescription(path) });
            }
            return versions;
        }

        private static string GetVersionDescription(string path)
        {
            var description = System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileDescription;
            // A blank description falls back to the bare file name, so SLDWORKS.exe would be shown
            // as SLDWORKS.
            return string.IsNullOrWhiteSpace(description) ? System.IO.Path.GetFileNameWithoutExtension(path) : description;
        }

        public static string SetSolidWorksStartProgram(string selectedPath)
        {
            // The resolved path is both saved and returned, so the caller shows exactly what was
            // stored.
            var startPath = GetSolidWorksStartPath(selectedPath);
            SetValue("solidworks_version", startPath);
            return startPath;
        }

        internal static string GetSolidWorksStartPath(string selectedPath)
        {
            var targetPath = WindowsShortcutService.GetPlainTargetPath(selectedPath);
            // The target is used only if it is named SLDWORKS.exe, in any case, and exists.
            // Otherwise the selection is kept as given. A non-shortcut yields an empty target,
            // whose file name is empty, so it also falls through.
            return string.Equals(System.IO.Path.GetFileName(targetPath), "SLDWORKS.exe",
                    StringComparison.OrdinalIgnoreCase) && System.IO.File.Exists(targetPath)
                ? targetPath
                : selectedPath;
        }
    }

    internal static class WindowsShortcutService
    {
        private const string ShortcutExtension = ".lnk", ShellProgId = "WScript.Shell";
        /// <summary>
        /// Only the extension is checked, not the file contents.
        /// </summary>
        public static bool IsShortcut(string path) => !string.IsNullOrEmpty(path) && string.Equals(System.IO.Path.GetExtension(path),
        ShortcutExtension, StringComparison.OrdinalIgnoreCase);

        public static string GetPlainTargetPath(string shortcutPath)
        {
            // Anything that is not an existing .lnk file yields an empty string, which callers
            // treat as no usable target.
            if (!IsShortcut(shortcutPath) || !System.IO.File.Exists(shortcutPath)) return "";
            var shellType = Type.GetTypeFromProgID(ShellProgId);
            if (shellType == null)
            {
                System.Diagnostics.Trace.TraceWarning("[SHORTCUT-001] Windows Script Host shell is not registered.");
                return "";
            }

            try
            {
                // The shell object is late-bound, so a missing member surfaces as a
                // RuntimeBinderException and is caught below like a COM failure.
                dynamic shell = Activator.CreateInstance(shellType);
                dynamic shortcut = shell.CreateShortcut(shortcutPath);
                string arguments = Convert.ToString(shortcut.Arguments);
                string target = Convert.ToString(shortcut.TargetPath);
                // A shortcut that carries arguments is not plain, so it yields an empty string
                // instead of a target that would lose them.
                return string.IsNullOrWhiteSpace(arguments) ? target : "";
            }
            catch (System.Runtime.InteropServices.COMException exception)
            {
                return LogUnreadableShortcut(exception);
            }
            catch (Microsoft.CSharp.RuntimeBinder.RuntimeBinderException exception)
            {
                return LogUnreadableShortcut(exception);
            }
        }

        private static string LogUnreadableShortcut(Exception exception)
        {
            // The exception type and message are logged and an empty string is returned, so both
            // catch blocks can return the call directly.
            System.Diagnostics.Trace.TraceWarning("[SHORTCUT-002] Could not read the shortcut target. " +
                exception.GetType().Name + ": " + exception.Message);
            return "";
        }
    }

    internal static class AutomaticFillSettingsService
    {
        /// <summary>
        /// Names are trimmed and de-duplicated ignoring case, and the first spelling in row order
        /// wins.
        /// </summary>
        public static string[] GetColumnNames() => AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows()
            .Where(property => !string.IsNullOrWhiteSpace(property.Name))
            .Select(property => property.Name.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        public static void SetColumns(IEnumerable<string> columns)
        {
            // Each name is stored as Base64 of its UTF-8 bytes, so a colon inside a name cannot
            // break the separator. For example, A and B become v2|QQ==:Qg==, and null input stores
            // v2| alone.
            var encodedColumns = (columns ?? Enumerable.Empty<string>()).Where(column => !string.IsNullOrWhiteSpace(column))
                .Select(column => Convert.ToBase64String(Encoding.UTF8.GetBytes(column)));
            DialogSettingsService.SetValue("columns_to_auto_fill_in", "v2|" + string.Join(":", encodedColumns));
        }

        private static IEnumerable<string> GetSavedNames()
        {
            string value = Properties.Settings.Default.columns_to_auto_fill_in ?? "";
            // A value without the v2| prefix is read as the older plain colon-separated list. An
            // empty value splits into one empty name, which later filtering drops.
            if (!value.StartsWith("v2|", StringComparison.Ordinal)) return value.Split(':');
            var names = new List<string>();
            foreach (string encoded in value.Substring(3).Split(':'))
            {
                // An empty segment, such as the one left by a bare v2|, is skipped, and a segment
                // that is not valid Base64 is silently dropped.
                if (encoded.Length == 0) continue;
                try { names.Add(Encoding.UTF8.GetString(Convert.FromBase64String(encoded))); }
                catch (FormatException) { }
            }
            return names;
        }

        internal static string[] GetSelectedColumnNames()
        {
            var selected = new HashSet<string>(GetSavedNames().Where(name => !string.IsNullOrWhiteSpace(name)),
                StringComparer.OrdinalIgnoreCase);
            // Selecting the clearance column label acts as shorthand that also selects the height,
            // width and length rows by their legacy keys.
            bool hasDimensions = selected.Contains(MainTableColumnsService.GetClearanceColumnLabel());
            string[] dimensionKeys = { "height", "width", "length" };
            // A row is matched by its trimmed name or by the original name of its legacy key. The
            // result follows the order of the saved property rows, not the saved selection.
            return AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows()
                .Where(property => !string.IsNullOrWhiteSpace(property.Name))
                .Where(property => selected.Contains(property.Name.Trim())
                    || selected.Contains(AdditionalPropertySettingsService.GetOriginalPropertyName(property.LegacyKey))
                    || (hasDimensions && dimensionKeys.Contains(property.LegacyKey)))
                .Select(property => property.Name.Trim())
                .ToArray();
        }
    }

    internal static class PreviewImageService
    {
        internal const int ViewerPreviewSize = 1600;

        internal static string GetCachedModelPreviewPath(Models.SWModelsData model)
        {
            // Only membership of the key in the cache list is checked, not whether the image file
            // still exists.
            if (model == null || Forms.Main.AppServices.preview_class.images_preview == null) return "";
            string previewKey = GetModelPreviewKey(model);
            return Forms.Main.AppServices.preview_class.images_preview.Contains(previewKey)
                ? GetModelPreviewFilePath(model)
                : "";
        }

        internal static string GetModelPreviewFilePath(Models.SWModelsData model)
        {
            if (model == null || string.IsNullOrWhiteSpace(Forms.Main.AppServices.preview_class.images_preview_path)) return "";
            // The file name joins the number and the configuration. File number 12 with
            // configuration Default gives 12Default.jpg, and any invalid file name character gives
            // an empty path.
            string fileName = model.file_number.ToString() + model.name_config + ".jpg";
            return fileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0
                ? System.IO.Path.Combine(Forms.Main.AppServices.preview_class.images_preview_path, fileName)
                : "";
        }

        internal static void SetCachedModelPreview(Models.SWModelsData model)
        {
            if (model == null || Forms.Main.AppServices.preview_class.images_preview == null) return;
            string previewKey = GetModelPreviewKey(model);
            if (!Forms.Main.AppServices.preview_class.images_preview.Contains(previewKey))
                Forms.Main.AppServices.preview_class.images_preview.Add(previewKey);
        }

        /// <summary>
        /// The cache key is the model path plus configuration, which differs from the image file
        /// name, so both must be derived from the same model.
        /// </summary>
        private static string GetModelPreviewKey(Models.SWModelsData model) =>
            MainTablePreviewService.GetModelPath(model) + model.name_config;

        internal static System.Windows.Media.Imaging.BitmapSource CreatePreview(string path, string cachedModelPath, string sheetName, int size)
        {
            try
            {
                // The GDI image is disposed as soon as it has been converted to a WPF source.
                using (var image = CreateFilePreview(path, cachedModelPath, sheetName, size))
                    return WpfImageSourceService.Create(image);
            }
            catch (Exception exception) when (IsPreviewException(exception)) { return null; }
        }

        private static System.Drawing.Image CreateFilePreview(string path, string cachedModelPath, string sheetName, int size)
        {
            // Sources are tried in order: cached model image, rendered drawing sheet, Windows
            // shell thumbnail, then embedded drawing preview. The first non-null result wins, and
            // the result may still be null.
            var cachedPreview = GetCachedModelPreview(cachedModelPath, size);
            if (cachedPreview != null) return cachedPreview;
            var previewService = new SolidWorks.SolidWorksFilePreviewService();
            var renderedPreview = previewService.GetRenderedDrawingPreview(path, sheetName, size);
            if (renderedPreview != null) return renderedPreview;
            var windowsThumbnail = GetWindowsThumbnail(path, size);
            return windowsThumbnail ?? previewService.GetEmbeddedDrawingPreview(path, size);
        }

        private static System.Drawing.Image GetCachedModelPreview(string path, int size)
        {
            if (!System.IO.File.Exists(path)) return null;
            try
            {
                // Image.FromFile keeps the file locked until the image is disposed, so a fitted
                // copy is returned and the source is released.
                using (var source = System.Drawing.Image.FromFile(path))
                    return SolidWorks.SolidWorksFilePreviewService.CreateFittedCopy(source, size);
            }
            catch (Exception exception) when (IsPreviewException(exception)) { return null; }
        }

        private static System.Drawing.Image GetWindowsThumbnail(string path, int size)
        {
            if (!System.IO.File.Exists(path)) return null;
            try
            {
                // BiggerSizeOk lets the shell return a larger image, which CreateFittedCopy then
                // scales down to the requested size.
                using (var thumbnail = Forms.Main.AppServices.WindowsThumbnailProvider.GetThumbnail(
                    path, size, size, Forms.Main.AppServices.ThumbnailOptions.BiggerSizeOk))
                    return SolidWorks.SolidWorksFilePreviewService.CreateFittedCopy(thumbnail, size);
            }
            catch (Exception exception) when (IsPreviewException(exception)) { return null; }
        }

        /// <summary>
        /// OutOfMemoryException is included because GDI+ raises it for unreadable image formats.
        /// ExternalException also covers COMException from the shell.
        /// </summary>
        private static bool IsPreviewException(Exception exception) => exception is System.IO.IOException
            || exception is UnauthorizedAccessException || exception is System.Security.SecurityException
            || exception is ArgumentException
            || exception is NotSupportedException || exception is System.Runtime.InteropServices.ExternalException
            || exception is OutOfMemoryException;
    }

    internal static class ResponsiblePersonsService
    {
        public static void SetDefaults(string author, string checker, string approver)
        {
            var settings = Properties.Settings.Default;
            // Nulls are stored as empty strings, so the settings never hold null.
            settings.default_autor = author ?? "";
            settings.default_checker = checker ?? "";
            settings.default_approver = approver ?? "";
            settings.Save();
        }

        /// <summary>
        /// The saved defaults are written through the callback into the three given columns of
        /// every selected row, addressed by row.Index. Values are read from settings, so
        /// SetDefaults must run first for new names to apply. Unselected rows and an empty list
        /// cause no writes.
        /// </summary>
        public static void Apply(IList<WindowTableRow> rows, int authorColumn, int checkerColumn,
            int approverColumn, Action<int, int, string> writeValue)
        {
            if (rows == null) throw new ArgumentNullException("rows");
            if (writeValue == null) throw new ArgumentNullException("writeValue");
            var settings = Properties.Settings.Default;
            foreach (var row in rows.Where(row => row.IsSelected))
            {
                writeValue(row.Index, authorColumn, settings.default_autor);
                writeValue(row.Index, checkerColumn, settings.default_checker);
                writeValue(row.Index, approverColumn, settings.default_approver);
            }
        }
    }
}
