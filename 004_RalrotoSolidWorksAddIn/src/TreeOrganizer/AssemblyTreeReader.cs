/*
 * Walks the assembly's features from FirstFeature through GetNextFeature and records each
 * component once. Top-level component features become entries with no folder, and components
 * listed inside a folder get that folder's name. The reader also records the first folder named
 * standard and the first top-level component. FolderPosition is set to whichever comes first: the
 * first top-level component's feature or the first folder holding a component. The writer uses it
 * as the place to create a new standard folder.
 */
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.TreeOrganizer
{
    internal static class AssemblyTreeReader
    {
        private const string ComponentTypeName = "Reference";
        private const string FolderTypeName = "FtrFolder";
        private const string FolderEndMarker = "EndTag";

        public static AssemblyTree Read(ModelDoc2 model)
        {
            var tree = new AssemblyTree();
            for (var feature = model.FirstFeature() as Feature;
                feature != null;
                feature = feature.GetNextFeature() as Feature)
            {
                AddFeature(tree, feature);
            }
            return tree;
        }

        private static void AddFeature(AssemblyTree tree, Feature feature)
        {
            var typeName = feature.GetTypeName2();
            // Features of any other type are ignored.
            if (typeName == FolderTypeName)
            {
                AddFolder(tree, feature);
            }
            else if (typeName == ComponentTypeName)
            {
                AddRootComponent(tree, feature);
            }
        }

        private static void AddRootComponent(AssemblyTree tree, Feature feature)
        {
            var component = feature.GetSpecificFeature2() as Component2;
            // The HasComponent check keeps a component already recorded, for example through its
            // folder, from being added again.
            if (component == null || tree.HasComponent(component.Name2))
            {
                return;
            }
            tree.AddComponent(component, string.Empty);
            // Only the first top-level component sets the anchors. Later ones are just recorded.
            if (tree.FirstRootComponent != null)
            {
                return;
            }
            tree.FirstRootComponent = component;
            // FolderPosition stays as it is when a folder holding a component was met earlier.
            if (tree.FolderPosition == null)
            {
                tree.FolderPosition = feature;
            }
        }

        private static void AddFolder(AssemblyTree tree, Feature folder)
        {
            // Folder features whose name contains the end marker are skipped, so they are not read
            // as folders.
            if (folder.Name.Contains(FolderEndMarker))
            {
                return;
            }
            // Only the first folder with the standard name is kept as the target, but its
            // components are still read below like any other folder's.
            if (tree.StandardFolder == null && AssemblyTreeOrderPlanner.IsStandardFolder(folder.Name))
            {
                tree.StandardFolder = folder;
            }
            var folderFeature = folder.GetSpecificFeature2() as FeatureFolder;
            // A failed cast or an empty result leaves features null, and the folder adds nothing.
            var features = folderFeature == null ? null : folderFeature.GetFeatures() as object[];
            if (features == null)
            {
                return;
            }
            foreach (var item in features)
            {
                // Items that are not Feature objects arrive as null and are skipped.
                AddFolderComponent(tree, item as Feature, folder);
            }
        }

        private static void AddFolderComponent(AssemblyTree tree, Feature feature, Feature folder)
        {
            if (feature == null || feature.GetTypeName2() != ComponentTypeName)
            {
                return;
            }
            var component = feature.GetSpecificFeature2() as Component2;
            if (component == null || tree.HasComponent(component.Name2))
            {
                return;
            }
            // The folder's name is stored so that the planner can tell standard-folder members
            // from components kept in other folders.
            tree.AddComponent(component, folder.Name);
            if (tree.FolderPosition == null)
            {
                tree.FolderPosition = folder;
            }
        }
    }
}
