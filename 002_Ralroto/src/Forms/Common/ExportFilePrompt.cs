/*
 * Runs the two-question prompt shown before an export and writes the answers into the given
 * ExportOptions. The first answer sets UseFormatFolders, and ReplaceExistingFiles is set to true
 * before the conflict callback runs with the options chosen so far. Only when that callback
 * reports existing files is a second question asked, where No keeps those files. Cancel on either
 * box returns false; true means the export may go ahead with the options as set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using ralroto.Models.Export;
using ralroto.Services.Localization;

namespace ralroto.Forms.Common
{
    internal static class ExportFilePrompt
    {
        private const int ListedFileLimit = 10;

        public static bool Ask(Window owner,
                               string caption,
                               ExportOptions options,
                               Func<ExportOptions, IList<string>> getConflictingPaths)
        {
            if (options == null) {
                throw new ArgumentNullException("options");
            }
            if (getConflictingPaths == null) {
                throw new ArgumentNullException("getConflictingPaths");
            }

            MessageBoxResult folderAnswer = ShowQuestion(owner,
                                                         GetFolderQuestion(),
                                                         caption);
            if (IsCancelled(folderAnswer)) {
                return false;
            }
            // Yes puts files into per-format folders and No puts them next to the sources. This is
            // set before the conflict check because it decides which target paths can collide.
            options.UseFormatFolders = folderAnswer == MessageBoxResult.Yes;
            options.ReplaceExistingFiles = true;

            IList<string> existingPaths = getConflictingPaths(options);
            // No conflicts: the second question is skipped and ReplaceExistingFiles stays true.
            if (existingPaths.Count == 0) {
                return true;
            }

            MessageBoxResult replaceAnswer = ShowQuestion(owner,
                                                          GetReplaceQuestion(existingPaths),
                                                          caption);
            if (IsCancelled(replaceAnswer)) {
                return false;
            }
            options.ReplaceExistingFiles = replaceAnswer == MessageBoxResult.Yes;
            return true;
        }

        /// <summary>
        /// Cancel, or any result other than Yes or No, counts as cancellation.
        /// </summary>
        private static bool IsCancelled(MessageBoxResult answer)
        {
            return answer != MessageBoxResult.Yes &&
                   answer != MessageBoxResult.No;
        }

        private static MessageBoxResult ShowQuestion(Window owner,
                                                     string message,
                                                     string caption)
        {
            // Yes is the default button; a null owner gives an unowned box.
            return owner == null
                ? MessageBox.Show(message,
                                  caption,
                                  MessageBoxButton.YesNoCancel,
                                  MessageBoxImage.Question,
                                  MessageBoxResult.Yes)
                : MessageBox.Show(owner,
                                  message,
                                  caption,
                                  MessageBoxButton.YesNoCancel,
                                  MessageBoxImage.Question,
                                  MessageBoxResult.Yes);
        }

        private static string GetFolderQuestion()
        {
            return LocalizationText.Common("ExportFormatFoldersQuestion",
                                           "Put the exported files into folders named after the format (stl, pdf...)? Choose No to save them next to the source files.");
        }

        /// <summary>
        /// Builds a header with the total, at most ten short paths, an "...and N more" line when
        /// there are more than ten, a blank line and the question. For example, 13 conflicts list
        /// the first 10 and add "...and 3 more".
        /// </summary>
        private static string GetReplaceQuestion(IList<string> existingPaths)
        {
            var lines = new List<string> {
                FormatCount("ExportExistingFilesHeader",
                            "Export files that already exist: {0}",
                            existingPaths.Count)
            };
            lines.AddRange(existingPaths.Take(ListedFileLimit)
                                        .Select(GetShortPath));
            if (existingPaths.Count > ListedFileLimit) {
                lines.Add(FormatCount("ExportExistingFilesMore",
                                      "...and {0} more",
                                      existingPaths.Count - ListedFileLimit));
            }
            lines.Add("");
            lines.Add(LocalizationText.Common("ExportReplaceExistingFilesQuestion",
                                              "Replace them? Choose No to keep the existing files and export only the rest."));
            return string.Join(Environment.NewLine, lines);
        }

        private static string FormatCount(string key, string fallback, int count)
        {
            // Formatted with the current culture; the localized template is expected to hold a {0}
            // placeholder for the count.
            return string.Format(CultureInfo.CurrentCulture,
                                 LocalizationText.Common(key, fallback),
                                 count);
        }

        /// <summary>
        /// Keeps only the parent folder and the file name, so C:\out\stl\part.stl becomes
        /// stl\part.stl. A path with no directory, or one directly under a root, keeps just the
        /// file name, because GetFileName of "" or of a root returns "".
        /// </summary>
        private static string GetShortPath(string path)
        {
            return Path.Combine(Path.GetFileName(Path.GetDirectoryName(path) ?? ""),
                                Path.GetFileName(path));
        }
    }
}
