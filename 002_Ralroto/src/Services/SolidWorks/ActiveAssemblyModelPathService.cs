/*
 * Takes a running SolidWorks application and checks that its active document is an assembly saved
 * to a file. It returns that assembly's path first, followed by the existing component file paths,
 * deduplicated and sorted by file name. It also builds a parent–child AssemblyStructure through
 * AssemblyStructureReader. Failures come back as coded messages in the out error, with an empty
 * list and a null structure. The reader walks top-level components and then recurses through
 * subassembly children, skipping suppressed components and expanding each subassembly path only
 * once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ralroto.Models;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks
{
    /// <summary>Resolves the active assembly and its referenced model paths.</summary>
    internal sealed class ActiveAssemblyModelPathService
    {
        /// <summary>Returns the active assembly path plus existing component model paths.</summary>
        public List<string> GetActiveAssemblyModelPaths(SldWorks application, out AssemblyStructure structure, out string error)
        {
            // Both outs are reset first, so every early return leaves a null structure and an
            // error that is empty only on success.
            structure = null;
            error = "";
            // A null application is handled the same way as having no active document.
            ModelDoc2 model = application == null ? null : application.ActiveDoc as ModelDoc2;
            if (model == null)
            {
                error = "[ASSYPATHS-001] SolidWorks has no active document.";
                return new List<string>();
            }

            if (model.GetType() != (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                error = "[ASSYPATHS-002] The active SolidWorks document is not an assembly.";
                return new List<string>();
            }

            return GetModelPaths(model, out structure, out error);
        }

        private static List<string> GetModelPaths(
            ModelDoc2 model,
            out AssemblyStructure structure,
            out string error)
        {
            structure = null;
            error = "";
            // The ?? guards against a null path. An empty path means the document has never been
            // saved, so there is no file to report.
            string assemblyPath = Convert.ToString(model.GetPathName()) ?? "";
            if (assemblyPath.Length == 0)
            {
                error = "[ASSYPATHS-003] The active assembly is not saved to a file.";
                return new List<string>();
            }

            try
            {
                AssemblyDoc assembly = model as AssemblyDoc;
                // The paths are collected before the structure. If either call throws a
                // COMException, the caller gets an empty list and structure stays null.
                List<string> result = GetAssemblyAndComponents(assembly, assemblyPath);
                // False makes the reader descend into all subassembly levels, not just the top
                // one.
                structure = assembly == null ? null : AssemblyStructureReader.Read(assembly, false);
                return result;
            }
            catch (COMException exception)
            {
                error = "[ASSYPATHS-004] Failed to read assembly components: " + exception.Message;
                return new List<string>();
            }
        }

        private static List<string> GetAssemblyAndComponents(AssemblyDoc assembly, string assemblyPath)
        {
            // The assembly path is always at index 0, even when the model cannot be cast to
            // AssemblyDoc.
            List<string> result = new List<string> { assemblyPath };
            if (assembly == null)
            {
                return result;
            }

            // Lightweight components are resolved before they are enumerated.
            assembly.ResolveAllLightweight();
            // The set is case-insensitive and seeded with the root path. For example, four
            // instances listed as C:\A\bolt.sldprt and c:\a\BOLT.SLDPRT produce one entry, using
            // the first spelling seen, and the root itself is never repeated.
            HashSet<string> added = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { assemblyPath };
            List<string> components = new List<string>();
            foreach (string path in GetComponentPaths(assembly))
            {
                if (added.Add(path))
                {
                    components.Add(path);
                }
            }

            // Only the components are sorted, so the root keeps its first position.
            result.AddRange(FilePathSortService.SortByFileName(components));
            return result;
        }

        private static IEnumerable<string> GetComponentPaths(AssemblyDoc assembly)
        {
            // False asks for components at every level, not only top-level ones.
            Array rawComponents = assembly.GetComponents(false) as Array;
            if (rawComponents == null)
            {
                yield break;
            }

            foreach (object value in rawComponents)
            {
                Component2 component = value as Component2;
                string path = Convert.ToString(component == null ? null : component.GetPathName()) ?? "";
                // Components without a path, or whose file is not on disk, are silently dropped.
                // The sequence is lazy, so these checks run while the caller iterates.
                if (path.Length > 0 && File.Exists(path))
                {
                    yield return path;
                }
            }
        }
    }

    /// <summary>Reads assembly component references without loading component documents.</summary>
    internal static class AssemblyStructureReader
    {
        /// <summary>
        /// Compared case-insensitively against the extension of each component path.
        /// </summary>
        private const string AssemblyExtension = ".SLDASM";

        public static AssemblyStructure Read(AssemblyDoc assembly, bool topLevelOnly)
        {
            ModelDoc2 model = assembly as ModelDoc2;
            if (model == null)
            {
                return null;
            }

            AssemblyStructure structure = new AssemblyStructure(model.GetPathName());
            // The root is seeded as visited, so a component that points back to the root assembly
            // is recorded as a child but never expanded again.
            HashSet<string> visitedAssemblies = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                structure.RootPath
            };
            // Only top-level components are read here. Deeper levels come from each component's
            // GetChildren, so every edge is recorded under its actual parent.
            AddChildren(structure, structure.RootPath, assembly.GetComponents(true), topLevelOnly, visitedAssemblies);
            return structure;
        }

        private static void AddChildren(
            AssemblyStructure structure,
            string parentPath,
            object components,
            bool topLevelOnly,
            HashSet<string> visitedAssemblies)
        {
            foreach (Component2 component in GetComponents(components))
            {
                // A suppressed component is skipped along with its whole subtree.
                if (component.IsSuppressed())
                {
                    continue;
                }

                string childPath = AssemblyStructure.NormalizePath(component.GetPathName());
                if (childPath.Length == 0)
                {
                    continue;
                }

                // The edge is added before the visited check. A subassembly used under two parents
                // therefore appears under both, but its children are read only at its first
                // occurrence.
                structure.AddChild(parentPath, childPath);
                if (topLevelOnly || !IsAssembly(childPath) || !visitedAssemblies.Add(childPath))
                {
                    continue;
                }

                AddChildren(structure, childPath, component.GetChildren(), false, visitedAssemblies);
            }
        }

        private static IEnumerable<Component2> GetComponents(object components)
        {
            List<Component2> result = new List<Component2>();
            // Input that is not an array, including null, yields an empty list. Entries that are
            // not Component2 are dropped.
            Array values = components as Array;
            if (values == null)
            {
                return result;
            }

            foreach (object value in values)
            {
                Component2 component = value as Component2;
                if (component != null)
                {
                    result.Add(component);
                }
            }

            return result;
        }

        private static bool IsAssembly(string path)
        {
            try
            {
                // If GetExtension rejects the path with an ArgumentException, the component is
                // treated as not being an assembly, so it is recorded but never recursed into.
                return string.Equals(Path.GetExtension(path), AssemblyExtension, StringComparison.OrdinalIgnoreCase);
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

    }
}
