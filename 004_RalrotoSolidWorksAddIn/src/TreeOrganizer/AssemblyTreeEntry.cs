/*
 * Describes one component for planning and cannot be changed after construction. Null inputs are
 * stored as empty strings, so the properties never return null.
 */
using System;

namespace Ralroto.SolidWorksAddIn.TreeOrganizer
{
    internal sealed class AssemblyTreeEntry
    {
        private const string AssemblyExtension = ".sldasm";

        public AssemblyTreeEntry(string name, string path, string folderName)
        {
            Name = name ?? string.Empty;
            Path = path ?? string.Empty;
            FolderName = folderName ?? string.Empty;
        }

        public string Name { get; }
        public string Path { get; }
        public string FolderName { get; }

        public bool IsAssembly
        {
            // The type is decided only by file extension, ignoring case. For example,
            // "Frame.SLDASM" counts as an assembly.
            get { return Path.EndsWith(AssemblyExtension, StringComparison.OrdinalIgnoreCase); }
        }

        public bool IsInFolder
        {
            // An empty folder name means the component sits at the top level of the tree.
            get { return FolderName.Length > 0; }
        }
    }
}
