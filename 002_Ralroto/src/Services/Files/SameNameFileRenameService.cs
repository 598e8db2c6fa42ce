/*
 * Turns a list of document renames into follow-up renames for their companion files, and performs
 * single renames with an optional backup copy. GetRenames keeps only two-element old/new pairs and
 * asks ProjectCompanionFileReader for the companions of each old path. Every companion without a
 * SolidWorks extension then gets the new document's base name, keeping its own extension and
 * folder. RenameFile renames one file at a time and records tagged messages in the caller's errors
 * list for caught I/O failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralroto.ProjectOrganization;

namespace ralroto.Services.Files
{
    internal sealed class SameNameFileRenameService
    {
        private static readonly string[] SolidWorksExtensions = { ".SLDPRT", ".SLDASM", ".SLDDRW" };

        public List<string[]> GetRenames(IEnumerable<string[]> documentRenames)
        {
            // Null input gives an empty list, and pairs that are null or not exactly two elements
            // long are dropped silently.
            List<string[]> renames = (documentRenames ?? Enumerable.Empty<string[]>())
                .Where(rename => rename != null && rename.Length == 2)
                .ToList();
            Dictionary<string, List<string>> companions = ProjectCompanionFileReader.GetCompanionFiles(renames.Select(rename => rename[0]));
            List<string[]> fileRenames = new List<string[]>();
            foreach (string[] rename in renames)
            {
                List<string> files;
                // The lookup uses the exact old-path string, so a document with no entry in the
                // companion map adds nothing.
                if (companions.TryGetValue(rename[0], out files))
                {
                    // Only the base name of the new path is used. Renaming C:\p\a.SLDPRT to
                    // C:\q\plate.SLDPRT turns companion C:\p\a.pdf into C:\p\plate.pdf, in the
                    // companion's own folder.
                    AddRenames(files, Path.GetFileNameWithoutExtension(rename[1]), fileRenames);
                }
            }

            return fileRenames;
        }

        private static void AddRenames(List<string> companions, string newBaseName, List<string[]> renames)
        {
            foreach (string companion in companions)
            {
                // Companions with a SolidWorks extension get no rename entry here.
                if (!IsSolidWorksDocument(companion))
                {
                    string newName = Path.Combine(Path.GetDirectoryName(companion), newBaseName + Path.GetExtension(companion));
                    // A new name that differs only in case counts as unchanged, and a companion
                    // already queued by an earlier document keeps its first new name.
                    if (!PathsEqual(companion, newName) && !renames.Any(rename => PathsEqual(rename[0], companion)))
                    {
                        renames.Add(new[] { companion, newName });
                    }
                }
            }
        }

        private static bool IsSolidWorksDocument(string path)
        {
            string extension = Path.GetExtension(path);
            return SolidWorksExtensions.Any(known => string.Equals(known, extension, StringComparison.OrdinalIgnoreCase));
        }

        private static bool PathsEqual(string left, string right)
        {
            return string.Equals(left, right, StringComparison.OrdinalIgnoreCase);
        }

        public bool RenameFile(string oldPath, string newPath, string backupPrefix, List<string> errors)
        {
            // A missing source returns false without adding an error.
            if (!File.Exists(oldPath))
            {
                return false;
            }

            // An existing target is never overwritten; it is reported with tag SAMENAME-001.
            if (File.Exists(newPath))
            {
                errors.Add("[SAMENAME-001] A file with the new name already exists: " + newPath);
                return false;
            }

            return TrySetNewFileName(oldPath, newPath, backupPrefix, errors);
        }

        private static bool TrySetNewFileName(string oldPath, string newPath, string backupPrefix, List<string> errors)
        {
            try
            {
                // An empty prefix turns the backup off.
                if (backupPrefix.Length > 0)
                {
                    // Copies without overwrite: if a backup with that name already exists, the
                    // copy throws, the catch records SAMENAME-002, and the file is not renamed.
                    File.Copy(oldPath, GetBackupPath(oldPath, backupPrefix));
                }

                File.Move(oldPath, newPath);
                return true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is NotSupportedException)
            {
                errors.Add("[SAMENAME-002] Failed to rename " + oldPath + ": " + exception.Message);
                return false;
            }
        }

        /// <summary>
        /// Puts the prefix and a hyphen in front of the file name, in the same folder:
        /// C:\p\plate.pdf with prefix bak gives C:\p\bak-plate.pdf.
        /// </summary>
        public static string GetBackupPath(string originalPath, string prefix)
        {
            return Path.Combine(Path.GetDirectoryName(originalPath), prefix + "-" + Path.GetFileName(originalPath));
        }
    }
}
