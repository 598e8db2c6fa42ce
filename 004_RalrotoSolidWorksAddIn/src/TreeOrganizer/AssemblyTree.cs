/*
 * Holds what AssemblyTreeReader found in an assembly's feature tree. The entries stay in read
 * order for the planner, and a name-to-component map lets AssemblyTreeWriter turn planned names
 * back into components. StandardFolder, FirstRootComponent and FolderPosition are set by the
 * reader and used by the writer as anchors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.TreeOrganizer
{
    internal sealed class AssemblyTree
    {
        private readonly List<AssemblyTreeEntry> _entries = new List<AssemblyTreeEntry>();
        private readonly Dictionary<string, Component2> _components =
            new Dictionary<string, Component2>(StringComparer.Ordinal);

        public IReadOnlyList<AssemblyTreeEntry> Entries { get { return _entries; } }
        public Feature StandardFolder { get; set; }
        public Component2 FirstRootComponent { get; set; }
        public Feature FolderPosition { get; set; }

        public bool HasComponent(string name)
        {
            return _components.ContainsKey(name);
        }

        public void AddComponent(Component2 component, string folderName)
        {
            // The indexer overwrites an existing name, but the reader checks HasComponent first,
            // so each name adds only one entry.
            _components[component.Name2] = component;
            _entries.Add(new AssemblyTreeEntry(component.Name2, component.GetPathName(), folderName));
        }

        public Component2 GetComponent(string name)
        {
            // An unknown name throws KeyNotFoundException.
            return _components[name];
        }

        public DispatchWrapper[] GetComponents(IEnumerable<string> names)
        {
            // Each component is wrapped in a DispatchWrapper so that the array passes over COM as
            // dispatch objects to ReorderComponents.
            return names.Select(name => new DispatchWrapper(_components[name])).ToArray();
        }
    }
}
