/*
 * Decides which folders, files and link targets the file graph shows. Hidden paths and hidden
 * extensions build up case-insensitively until Clear is called. A hidden path hides that folder
 * and everything FileGraphLayout reports as inside it. Files must also pass the extension check
 * and, in SolidWorks-only mode, must have a recognized document type. CountHiddenItems totals only
 * the explicit hides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.FileExplorer;
using ralroto.Services.SolidWorks;

namespace ralroto.Forms.FileExplorer
{
    internal sealed class FileGraphVisibilityFilter
    {
        internal bool IsSolidWorksOnly { get; set; }
        private readonly HashSet<string> _paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// IsSolidWorksOnly is not counted here, so this is false while that mode is on if nothing
        /// is hidden explicitly.
        /// </summary>
        internal bool HasFilters => _paths.Count > 0 || _extensions.Count > 0;

        internal void HidePath(string path)
        {
            if (!string.IsNullOrEmpty(path)) _paths.Add(path);
        }

        internal void HideExtension(string extension)
        {
            // Path.GetExtension returns the extension with its leading dot, so ".sldprt" matches
            // but "sldprt" never does.
            if (!string.IsNullOrEmpty(extension)) _extensions.Add(extension);
        }

        internal void Clear()
        {
            _paths.Clear();
            _extensions.Clear();
        }

        internal bool IsFolderVisible(string path)
        {
            return !_paths.Any(hidden => FileGraphLayout.IsSamePath(path, hidden)
                || FileGraphLayout.IsInsideFolder(path, hidden));
        }

        internal bool IsFileVisible(string path)
        {
            // SolidWorks-only mode also hides any file whose document type comes back as the
            // default value.
            return IsExplicitlyVisible(path)
                && (!IsSolidWorksOnly
                    || SolidWorksHiddenDocumentOpener.GetDocumentType(path) != default);
        }

        private bool IsExplicitlyVisible(string path)
        {
            // Files that have no extension are checked against an empty string, which
            // HideExtension never adds.
            return IsFolderVisible(path)
                && !_extensions.Contains(System.IO.Path.GetExtension(path));
        }

        internal int CountHiddenItems(FileGraphSnapshot snapshot)
        {
            if (snapshot == null) return 0;
            // Set of the snapshot's own file paths, used to tell which link targets lie outside
            // the scan.
            var scanned = new HashSet<string>(snapshot.Files.Select(file => file.Path),
                StringComparer.OrdinalIgnoreCase);
            int folders = snapshot.Folders.Count(folder => !IsFolderVisible(folder.Path));
            int files = snapshot.Files.Count(file => !IsExplicitlyVisible(file.Path));
            // A link target counts once, compared case-insensitively, when its link is marked
            // external or its target was not scanned.
            int externals = snapshot.Links
                .Where(link => link.IsExternal || !scanned.Contains(link.TargetPath))
                .Select(link => link.TargetPath)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Count(path => !IsExplicitlyVisible(path));
            // The SolidWorks-only mode is left out, so this counts only items hidden by path or
            // extension.
            return folders + files + externals;
        }
    }
}
