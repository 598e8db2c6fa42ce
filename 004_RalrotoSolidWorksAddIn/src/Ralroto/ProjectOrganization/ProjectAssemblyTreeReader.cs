/*
 * Builds a ProjectAssemblyNode tree from an open SOLIDWORKS assembly by walking its components
 * depth first. Each component path is made absolute, with relative paths resolved against the
 * containing document's folder. Paths ending in .SLDASM become subassembly nodes whose children
 * are read recursively; all other paths are listed as parts. A case-insensitive set of visited
 * assembly paths, seeded with the root, is shared through the recursion, so each assembly appears
 * once and reference cycles stop.
 */
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ralroto.ProjectOrganization
{
    internal static class ProjectAssemblyTreeReader
    {
        public static ProjectAssemblyNode GetTree(ModelDoc2 assembly)
        {
            string rootPath = assembly.GetPathName();
            ProjectAssemblyNode rootNode = new ProjectAssemblyNode(NormalizePath(rootPath, rootPath));
            HashSet<string> visitedAssemblies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            visitedAssemblies.Add(rootNode.DocumentPath);
            // GetComponents(true) asks only for top-level components, and deeper levels come from
            // the recursion. If the document is not an AssemblyDoc, the cast gives null and the
            // root stays empty.
            SetChildren(rootNode, GetTopLevelComponents(assembly as AssemblyDoc), rootPath, visitedAssemblies);

            return rootNode;
        }

        private static void SetChildren(
            ProjectAssemblyNode node,
            IEnumerable<Component2> components,
            string documentPath,
            HashSet<string> visitedAssemblies)
        {
            foreach (Component2 component in components)
            {
                string componentPath = GetComponentPath(component, documentPath);

                if (componentPath.Length == 0)
                    continue;

                if (!IsAssembly(componentPath))
                {
                    // Parts are not deduplicated, so a part used twice under one assembly is
                    // listed twice.
                    node.PartPaths.Add(componentPath);
                    continue;
                }

                SetSubassembly(node, component, componentPath, visitedAssemblies);
            }
        }

        private static void SetSubassembly(
            ProjectAssemblyNode node,
            Component2 component,
            string path,
            HashSet<string> visitedAssemblies)
        {
            // HashSet.Add returns false for an assembly seen before, so a repeated subassembly is
            // dropped entirely, even when it sits under a different parent.
            if (!visitedAssemblies.Add(path))
                return;

            ProjectAssemblyNode subassemblyNode = new ProjectAssemblyNode(path);
            node.Subassemblies.Add(subassemblyNode);
            SetChildren(subassemblyNode, GetChildComponents(component), path, visitedAssemblies);
        }

        private static string GetComponentPath(Component2 component, string documentPath)
        {
            // Null and virtual components yield an empty path, which SetChildren skips.
            return component == null || component.IsVirtual
                ? ""
                : NormalizePath(component.GetPathName(), documentPath);
        }

        private static IEnumerable<Component2> GetTopLevelComponents(AssemblyDoc assembly)
        {
            return GetComponents(assembly == null ? null : assembly.GetComponents(true));
        }

        private static IEnumerable<Component2> GetChildComponents(Component2 component)
        {
            return GetComponents(component.GetChildren());
        }

        private static IEnumerable<Component2> GetComponents(object components)
        {
            // The API hands back an untyped object; anything that is not an array, including null,
            // gives an empty list, and elements that are not Component2 are dropped.
            Array values = components as Array;
            List<Component2> result = new List<Component2>();

            if (values == null)
                return result;

            foreach (object value in values)
            {
                Component2 component = value as Component2;

                if (component != null)
                    result.Add(component);
            }

            return result;
        }

        private static string NormalizePath(string path, string documentPath)
        {
            if (string.IsNullOrWhiteSpace(path))
                return "";

            try
            {
                // Example: "sub\a.SLDPRT" inside "C:\p\top.SLDASM" becomes "C:\p\sub\a.SLDPRT";
                // GetFullPath also collapses ".." segments. Malformed or overlong paths become
                // empty and are skipped by the caller.
                string fullPath = Path.IsPathRooted(path)
                    ? path
                    : Path.Combine(Path.GetDirectoryName(documentPath), path);

                return Path.GetFullPath(fullPath.Trim());
            }
            catch (Exception exception)
                when (exception is ArgumentException
                    || exception is NotSupportedException
                    || exception is PathTooLongException)
            {
                return "";
            }
        }

        private static bool IsAssembly(string path)
        {
            // Only the extension decides, case-insensitively; every other file is treated as a
            // part.
            return string.Equals(
                Path.GetExtension(path),
                ".SLDASM",
                StringComparison.OrdinalIgnoreCase);
        }
    }
}
