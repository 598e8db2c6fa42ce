/*
 * Collects drafting standard (*.sldstd) and sheet format (*.slddrt) files under a set of root
 * folders by walking the tree depth first with an explicit stack. A folder that raises an access
 * or IO error is counted in SkippedFolders and the walk goes on. Cancellation is checked before
 * each folder and throws OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ralroto.Models.Windows;

namespace ralroto.Services.Windows
{
    /// <summary>
    /// Scan for *.sldstd and *.slddrt under the given root folders.
    /// Uses an explicit stack (no event-driven recursion, no lambdas).
    /// </summary>
    internal static class SettingsTemplateSearchService
    {
        public static SettingsTemplateSearchResult Search(IEnumerable<string> roots, System.Threading.CancellationToken cancellation)
        {
            SettingsTemplateSearchResult result = new SettingsTemplateSearchResult();
            // Roots are popped in the reverse of their given order.
            Stack<string> pending = new Stack<string>(roots);
            while (pending.Count > 0)
            {
                cancellation.ThrowIfCancellationRequested();
                string folder = pending.Pop();
                try
                {
                    SearchFolder(folder, pending, result);
                }
                catch (UnauthorizedAccessException)
                {
                    result.SkippedFolders++;
                }
                catch (IOException)
                {
                    result.SkippedFolders++;
                }
            }

            return result;
        }

        static void SearchFolder(string folder, Stack<string> pending, SettingsTemplateSearchResult result)
        {
            // Files found before an error in this folder stay in the result.
            result.Standards.AddRange(Directory.GetFiles(folder, "*.sldstd"));
            result.SheetFormats.AddRange(Directory.GetFiles(folder, "*.slddrt"));
            foreach (string subFolder in Directory.GetDirectories(folder))
            {
                // Reparse points such as junctions and symbolic links are not followed, so the
                // walk cannot loop back into a folder it has already visited.
                if ((File.GetAttributes(subFolder) & FileAttributes.ReparsePoint) == 0)
                    pending.Push(subFolder);
            }
        }
    }
}
