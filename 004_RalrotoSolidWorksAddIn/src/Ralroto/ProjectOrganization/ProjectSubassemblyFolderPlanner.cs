/*
 * Maps document paths in an assembly tree to target folders under the project folder, comparing
 * paths without regard to case. Each part goes to a "parts" or "standard" subfolder of its
 * assembly's folder. Each non-standard subassembly gets a folder named after its file, and that
 * folder holds the subassembly's own parts and children. The first folder assigned to a path is
 * kept, so a model used in several places stays where the walk meets it first.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ralroto.ProjectOrganization
{
    internal static class ProjectSubassemblyFolderPlanner
    {
        public static Dictionary<string, string> GetFolders(ProjectAssemblyNode root, string projectFolder)
        {
            var folders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (root == null)
                return folders;

            // The root assembly gets no entry of its own; only its parts and subassemblies are
            // mapped.
            SetFolders(root, projectFolder, folders);
            return folders;
        }

        private static void SetFolders(
            ProjectAssemblyNode node,
            string folder,
            Dictionary<string, string> folders)
        {
            // Parts are placed before subassemblies, so a part used at this level and also deeper
            // keeps this level's folder.
            foreach (string partPath in node.PartPaths)
                SetFolder(folders, partPath, GetPartFolder(folder, partPath));

            foreach (ProjectAssemblyNode subassembly in node.Subassemblies)
                SetSubassemblyFolder(subassembly, folder, folders);
        }

        private static void SetSubassemblyFolder(
            ProjectAssemblyNode subassembly,
            string parentFolder,
            Dictionary<string, string> folders)
        {
            // A standard subassembly is skipped entirely: neither it nor anything under it gets a
            // folder from this branch.
            if (StandardModelNameClassifier.IsStandardModelName(subassembly.DocumentPath))
                return;

            // Example: project folder P and subassembly Frame.SLDASM give P\Frame, and Frame's
            // non-standard parts go to P\Frame\parts.
            string subassemblyFolder = Path.Combine(
                parentFolder,
                Path.GetFileNameWithoutExtension(subassembly.DocumentPath));
            SetFolder(folders, subassembly.DocumentPath, subassemblyFolder);
            SetFolders(subassembly, subassemblyFolder, folders);
        }

        private static string GetPartFolder(string parentFolder, string partPath)
        {
            string folderName = StandardModelNameClassifier.IsStandardModelName(partPath)
                ? "standard"
                : "parts";

            return Path.Combine(parentFolder, folderName);
        }

        private static void SetFolder(
            Dictionary<string, string> folders,
            string documentPath,
            string folder)
        {
            if (folders.ContainsKey(documentPath))
                return;

            folders.Add(documentPath, folder);
        }
    }
}
