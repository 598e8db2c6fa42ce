/*
 * Splits the tree entries into groups. Standard products are picked by the path classifier,
 * whatever folder they are in. Other components are roots when they sit at the top level or in the
 * standard folder, and roots split into subassemblies and parts. Non-standard components in any
 * other folder are only counted and left in place. Each group is sorted with NaturalNameComparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralroto.ProjectOrganization;

namespace Ralroto.SolidWorksAddIn.TreeOrganizer
{
    internal static class AssemblyTreeOrderPlanner
    {
        public const string StandardFolderName = "standard";

        public static AssemblyTreeOrder GetOrder(IEnumerable<AssemblyTreeEntry> entries)
        {
            var allEntries = entries.ToList();
            var rootEntries = allEntries
                .Where(entry => !IsStandard(entry) && IsRootEntry(entry))
                .ToList();
            return new AssemblyTreeOrder(
                GetSortedNames(rootEntries.Where(entry => entry.IsAssembly)),
                GetSortedNames(rootEntries.Where(entry => !entry.IsAssembly)),
                GetSortedNames(allEntries.Where(IsStandard)),
                allEntries.Count(entry => !IsStandard(entry) && !IsRootEntry(entry)));
        }

        public static bool IsStandardFolder(string folderName)
        {
            // Matching ignores case, so a folder named "Standard" counts.
            return String.Equals(folderName, StandardFolderName, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsStandard(AssemblyTreeEntry entry)
        {
            return StandardModelNameClassifier.IsStandardModelName(entry.Path);
        }

        private static bool IsRootEntry(AssemblyTreeEntry entry)
        {
            return !entry.IsInFolder || IsStandardFolder(entry.FolderName);
        }

        private static List<string> GetSortedNames(IEnumerable<AssemblyTreeEntry> entries)
        {
            return entries
                .Select(entry => entry.Name)
                .OrderBy(name => name, NaturalNameComparer.Instance)
                .ToList();
        }
    }
}
