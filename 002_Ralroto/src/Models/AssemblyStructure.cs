/*
 * Stores an assembly tree as a map from each parent path to its ordered, duplicate-free child
 * paths, plus a separate root path. Every incoming path passes through NormalizePath, and keys and
 * child comparisons ignore case, so padded or differently cased spellings of one file meet in one
 * entry. RenameFile rewrites a path wherever it appears: as the root, as a parent key and inside
 * child lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ralroto.Models
{
    /// <summary>
    /// Reusable assembly tree storage. It keeps the component-to-parent relations
    /// independently from the currently selected level limit in RALROTO.
    /// </summary>
    internal sealed class AssemblyStructure
    {
        /// <summary>
        /// Shared empty result for unknown parents, so GetChildren never returns null.
        /// </summary>
        private static readonly IReadOnlyList<string> NoChildren = new string[0];
        /// <summary>
        /// A parent appears here only after its first valid AddChild, so a root with no recorded
        /// children leaves the structure empty.
        /// </summary>
        private readonly Dictionary<string, List<string>> childrenByParent = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        public AssemblyStructure(string rootPath)
        {
            RootPath = NormalizePath(rootPath);
        }

        public string RootPath { get; private set; }

        public bool IsEmpty
        {
            get { return childrenByParent.Count == 0; }
        }

        public void AddChild(string parentPath, string childPath)
        {
            string normalizedParentPath = NormalizePath(parentPath);
            string normalizedChildPath = NormalizePath(childPath);
            // Pairs with a blank side, such as null or whitespace paths, are dropped silently.
            if (normalizedParentPath.Length == 0 || normalizedChildPath.Length == 0) return;

            List<string> children;
            if (!childrenByParent.TryGetValue(normalizedParentPath, out children))
            {
                children = new List<string>();
                childrenByParent[normalizedParentPath] = children;
            }

            // Adding the same child again, in any casing, keeps the first spelling and position.
            if (!children.Contains(normalizedChildPath, StringComparer.OrdinalIgnoreCase))
                children.Add(normalizedChildPath);
        }

        public IReadOnlyList<string> GetChildren(string parentPath)
        {
            List<string> children;
            // Returns the stored list itself, so children added later show up in a list obtained
            // earlier.
            return childrenByParent.TryGetValue(NormalizePath(parentPath), out children)
                ? (IReadOnlyList<string>)children
                : NoChildren;
        }

        /// <summary>
        /// Null becomes empty. Each doubled backslash collapses to one, except that a leading
        /// network-path prefix stays doubled, and surrounding whitespace
        /// is trimmed, e.g. "C:\\\\a\\\\b.sldprt " becomes "C:\\a\\b.sldprt".
        /// </summary>
        public static string NormalizePath(string path)
        {
            string trimmed = (path ?? "").Trim();
            string result = trimmed.Replace("\\\\", "\\");
            // Replace also halves a leading network prefix, leaving a single backslash at the
            // start; this puts the second one back.
            if (trimmed.StartsWith("\\\\", StringComparison.Ordinal) && !result.StartsWith("\\\\", StringComparison.Ordinal))
                result = "\\" + result;
            return result;
        }

        public void RenameFile(string oldPath, string newPath)
        {
            string oldFile = NormalizePath(oldPath);
            string normalizedNewPath = NormalizePath(newPath);
            if (oldFile.Length == 0 || normalizedNewPath.Length == 0) return;

            if (IsSamePath(RootPath, oldFile))
                RootPath = normalizedNewPath;

            RenameParent(oldFile, normalizedNewPath);
            foreach (List<string> children in childrenByParent.Values)
            {
                // Only the first match in each list is replaced.
                int index = children.FindIndex(child => IsSamePath(child, oldFile));
                if (index >= 0)
                    children[index] = normalizedNewPath;
            }
        }

        private void RenameParent(string oldFile, string newFile)
        {
            List<string> children;
            if (!childrenByParent.TryGetValue(oldFile, out children)) return;

            // A dictionary key cannot be changed in place, so the same child list is re-stored
            // under the new key.
            childrenByParent.Remove(oldFile);
            childrenByParent[newFile] = children;
        }

        private static bool IsSamePath(string path, string other)
        {
            return string.Equals(path, other, StringComparison.OrdinalIgnoreCase);
        }
    }
}
