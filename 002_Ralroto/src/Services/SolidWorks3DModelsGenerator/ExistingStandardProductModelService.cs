/*
 * Finds an existing part file with a given base name in the folder of the active SolidWorks
 * assembly and prepares it for insertion into that assembly. Find gets the running application,
 * asks the insertion service to capture the active assembly, and takes the assembly's saved folder
 * as the project folder. It then searches that whole folder tree for matching .SLDPRT files and
 * packs the assembly, the matches, the first match's relative path and an unused numbered name
 * into an ExistingStandardProductModel. OpenForInsertion takes such a result, brings SolidWorks to
 * the front and starts interactive insertion through the same service. Find returns null instead
 * of throwing when the name is blank, there is no usable folder or nothing matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    internal sealed class ExistingStandardProductModelService
    {
        private const string PartExtension = ".SLDPRT";
        /// <summary>
        /// Highest numeric suffix that GetFreeBaseName tries before it falls back to a GUID suffix.
        /// </summary>
        private const int MaxNameNumber = 9999;
        /// <summary>
        /// One instance serves both Find, which captures the assembly, and OpenForInsertion, which
        /// starts the insertion.
        /// </summary>
        private readonly GeneratedModelAssemblyInsertionService insertionService =
            new GeneratedModelAssemblyInsertionService();

        public ExistingStandardProductModel Find(string baseName)
        {
            if (string.IsNullOrWhiteSpace(baseName))
            {
                return null;
            }
            var application = SolidWorksConnectionService.GetRunningApplication();
            var assembly = insertionService.CaptureActiveAssembly(application);
            string projectFolder = GetProjectFolder(assembly);
            // An empty folder means the assembly is null, has never been saved, or its directory
            // no longer exists, so there is nothing to search.
            if (projectFolder.Length == 0)
            {
                return null;
            }
            // Exact name search: for example, "Nut M8" looks for "Nut M8.SLDPRT" in any subfolder.
            var modelPaths = FindModelFiles(projectFolder, baseName + PartExtension);
            if (modelPaths.Count == 0)
            {
                return null;
            }
            // The first match, which is the one nearest the project root, supplies the relative
            // path. The free name is worked out from the same folder tree.
            return new ExistingStandardProductModel(
                assembly,
                modelPaths,
                GetRelativePath(projectFolder, modelPaths[0]),
                GetFreeBaseName(projectFolder, baseName));
        }

        /// <summary>
        /// Keeps only paths whose file name equals fileName, ignoring case. It orders them by how
        /// many separators they contain, so files nearer the root come first, and breaks ties
        /// alphabetically.
        /// </summary>
        internal static List<string> FindModelFiles(string projectFolder, string fileName)
        {
            return FileSearchService.GetFiles(projectFolder, fileName, SearchOption.AllDirectories)
                .Where(path => string.Equals(
                    Path.GetFileName(path),
                    fileName,
                    StringComparison.OrdinalIgnoreCase))
                .OrderBy(GetFolderDepth)
                .ThenBy(path => path, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        internal static string GetFreeBaseName(string projectFolder, string baseName)
        {
            // Gathers every "baseName (x)" part name in the tree, then returns the lowest free
            // number from 1. With "Nut (1)" and "Nut (2)" present it returns "Nut (3)". With only
            // "Nut (2)" present it reuses the gap and returns "Nut (1)".
            string pattern = baseName + " (*).SLDPRT";
            var usedNames = new HashSet<string>(
                FileSearchService.GetFiles(projectFolder, pattern, SearchOption.AllDirectories)
                    .Select(Path.GetFileNameWithoutExtension),
                StringComparer.OrdinalIgnoreCase);
            for (int number = 1; number <= MaxNameNumber; number++)
            {
                var candidate = baseName + " (" + number + ")";
                if (!usedNames.Contains(candidate))
                {
                    return candidate;
                }
            }
            // Reached only when all 9999 numbers are taken; a 32-hex-digit GUID then replaces the
            // number.
            return baseName + " (" + Guid.NewGuid().ToString("N") + ")";
        }

        internal static string GetRelativePath(string projectFolder, string path)
        {
            // The root always ends in exactly one separator, so "C:\Proj" and "C:\Proj\" both give
            // "C:\Proj\". "C:\Proj\Parts\Nut.SLDPRT" then becomes "Parts\Nut.SLDPRT", and a path
            // outside the root comes back unchanged.
            string root = projectFolder.TrimEnd(Path.DirectorySeparatorChar)
                + Path.DirectorySeparatorChar;
            if (!path.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                return path;
            }
            return path.Substring(root.Length);
        }

        private static string GetProjectFolder(SolidWorks.Interop.sldworks.ModelDoc2 assembly)
        {
            // A null assembly is handled like an unsaved document: empty path, empty folder.
            var path = assembly == null ? "" : assembly.GetPathName();
            if (string.IsNullOrWhiteSpace(path))
            {
                return "";
            }
            var folder = Path.GetDirectoryName(path);
            return Directory.Exists(folder) ? folder : "";
        }

        private static int GetFolderDepth(string path)
        {
            // Used only for ordering search results; more separators means deeper.
            return path.Count(character => character == Path.DirectorySeparatorChar);
        }

        public void OpenForInsertion(ExistingStandardProductModel existing)
        {
            // The argument is checked before SolidWorks is contacted, so a null model never
            // reaches the running application.
            if (existing == null)
            {
                throw new ArgumentNullException(
                    nameof(existing),
                    "[STDEXIST-001] The existing model is not specified.");
            }
            var application = SolidWorksConnectionService.GetRunningApplication();
            if (application == null)
            {
                throw new InvalidOperationException("[STDEXIST-002] SolidWorks is not running.");
            }
            // The window is shown and activated first, then insertion begins with the stored
            // assembly and model path.
            SolidWorksConnectionService.ShowAndActivate(application);
            insertionService.StartInteractiveInsertion(application, existing.Assembly, existing.ModelPath);
        }
    }
}
