/*
 * Collects weldment cut-list folders from a part and reads their custom properties. GetItems walks
 * the top-level features and, recursively, every sub-feature. It keeps each cut-list folder that
 * holds a body as an item paired with its first body. Names already seen are skipped, so the first
 * folder with a given name wins. GetPropertyValue reads one property from a folder feature,
 * preferring the resolved value over the raw one.
 */
using Microsoft.Win32;

using SolidWorks.Interop.sldworks;

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Ralroto.SolidWorksAddIn
{
    internal sealed class WeldmentCutListItem
    {
        public WeldmentCutListItem(
            Feature feature,
            Body2 body)
        {
            Feature = feature;
            Body = body;
        }

        public Feature Feature { get; }

        public Body2 Body { get; }

        public string Name
        {
            // Name reads through to Feature on every call, so a null Feature makes this throw.
            get { return Feature.Name; }
        }
    }

    internal static class WeldmentCutListReader
    {
        private const string CutListFolderTypeName = "CutListFolder";

        public static List<WeldmentCutListItem> GetItems(ModelDoc2 part)
        {
            List<WeldmentCutListItem> items = new List<WeldmentCutListItem>();
            // Ordinal comparison makes the duplicate check case-sensitive.
            HashSet<string> visitedNames = new HashSet<string>(StringComparer.Ordinal);
            Feature feature = part.FirstFeature() as Feature;

            while (feature != null)
            {
                SetItemsFromFeature(feature, items, visitedNames);
                feature = feature.GetNextFeature() as Feature;
            }

            return items;
        }

        private static void SetItemsFromFeature(
            Feature feature,
            List<WeldmentCutListItem> items,
            HashSet<string> visitedNames)
        {
            WeldmentCutListItem item;
            // The name is claimed only after TryCreateItem succeeds, so an empty folder does not
            // block a later folder with the same name.
            if (TryCreateItem(feature, out item) && visitedNames.Add(item.Name))
            {
                items.Add(item);
            }

            Feature subFeature = feature.GetFirstSubFeature() as Feature;
            while (subFeature != null)
            {
                SetItemsFromFeature(subFeature, items, visitedNames);
                subFeature = subFeature.GetNextSubFeature() as Feature;
            }
        }

        private static bool TryCreateItem(
            Feature feature,
            out WeldmentCutListItem item)
        {
            item = null;

            // The type name must match exactly, using ordinal string equality.
            if (feature.GetTypeName2() != CutListFolderTypeName)
            {
                return false;
            }

            BodyFolder folder = feature.GetSpecificFeature2() as BodyFolder;
            if (folder == null || folder.GetBodyCount() <= 0)
            {
                return false;
            }

            Array bodies = folder.GetBodies() as Array;
            if (bodies == null || bodies.Length == 0)
            {
                return false;
            }

            // Only the first body is kept; a folder holding three bodies still yields one item.
            Body2 body = bodies.GetValue(0) as Body2;
            if (body == null)
            {
                return false;
            }

            item = new WeldmentCutListItem(feature, body);
            return true;
        }

        public static string GetPropertyValue(
            Feature feature,
            string name)
        {
            // Only COMException is turned into an empty result with a logged warning; a feature
            // without a property manager also gives an empty string.
            try
            {
                CustomPropertyManager propertyManager = feature.CustomPropertyManager;
                if (propertyManager == null)
                {
                    return string.Empty;
                }

                return GetResolvedValue(propertyManager, name);
            }
            catch (COMException exception)
            {
                AddInDiagnosticsLog.WriteWarning(
                    "CUTLIST-001",
                    "Cut list property " + name + " was not read. " + exception.Message);
                return string.Empty;
            }
        }

        private static string GetResolvedValue(CustomPropertyManager propertyManager, string name)
        {
            string valueOut;
            string resolvedValue;
            // Get2 returns both the stored text and its resolved form. A blank or whitespace-only
            // resolved value falls back to the stored text, and a null stored text becomes an
            // empty string.
            propertyManager.Get2(name, out valueOut, out resolvedValue);

            if (!string.IsNullOrWhiteSpace(resolvedValue))
            {
                return resolvedValue;
            }

            return valueOut ?? string.Empty;
        }
    }
}
