/*
 * Shows a folder picker and returns the chosen path, or an empty string when the dialog is not
 * confirmed with OK. SelectFolder adds a "Recommended:" line with the suggested path under the
 * trimmed prompt, while SelectFolderFrom shows the trimmed prompt alone. Both open the dialog at
 * the nearest existing ancestor of the given path, or at the local application data folder when no
 * ancestor exists.
 */
using System;
using System.Windows.Forms;

namespace ralroto.Services
{
    internal sealed class FolderSelectionService
    {
        public string SelectFolder(string description, string recommendedPath, IWin32Window owner)
        {
            return ShowDialog(GetDescription(description, recommendedPath), recommendedPath, owner);
        }

        public string SelectFolderFrom(string description, string initialPath, IWin32Window owner)
        {
            return ShowDialog((description ?? "").Trim(), initialPath, owner);
        }

        private static string ShowDialog(string description, string initialPath, IWin32Window owner)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.Description = description;
                dialog.ShowNewFolderButton = true;
                dialog.SelectedPath = GetInitialPath(initialPath);

                return dialog.ShowDialog(owner) == DialogResult.OK
                    ? dialog.SelectedPath
                    : "";
            }
        }

        private static string GetDescription(string description, string recommendedPath)
        {
            string trimmed = (description ?? "").Trim();
            if (string.IsNullOrWhiteSpace(recommendedPath)) return trimmed;
            // For example, "Pick output" with "C:\data\out" becomes "Pick output", a line break,
            // then "Recommended: C:\data\out".
            return trimmed + Environment.NewLine + "Recommended: " + recommendedPath;
        }

        private static string GetInitialPath(string recommendedPath)
        {
            string candidate = recommendedPath;
            // Walks up one level at a time until a folder exists: "C:\a\b\missing" becomes
            // "C:\a\b" if that folder is present. GetDirectoryName returns null past the root,
            // which ends the loop and selects the fallback.
            while (!string.IsNullOrWhiteSpace(candidate) && !System.IO.Directory.Exists(candidate))
                candidate = System.IO.Path.GetDirectoryName(candidate);
            return string.IsNullOrWhiteSpace(candidate)
                ? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                : candidate;
        }
    }
}
