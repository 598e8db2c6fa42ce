/*
 * Reads the FeatureManager tree of the active SolidWorks document into a FeatureTreeReport of
 * nested nodes. Read checks its inputs and turns COM and cast failures into coded errors.
 * ReadDocument resolves the document type and root item. ReadNode then walks the tree depth-first
 * with one TraversalState, which counts nodes and records when the node or depth limit cut the
 * walk short. Each node gets a kind, and features and components also get details read from the
 * underlying object, with numeric SolidWorks states mapped to lowercase names.
 */
#nullable enable
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;
using System.Runtime.InteropServices;
using ralroto.Models.SolidWorks;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// Reads the active SolidWorks FeatureManager tree without mutating the model.
    /// Keep the tree strictly read-only so parts, assemblies and drawings behave consistently.
    /// </summary>
    internal sealed class FeatureTreeReadService
    {
        public FeatureTreeReport? Read(SldWorks? application, FeatureTreeReadOptions? options, out string error)
        {
            error = "";

            if (application == null)
            {
                error = "[FEATTREE-001] Unable to connect to SolidWorks.";
                return null;
            }

            if (options == null)
            {
                error = "[FEATTREE-007] FeatureManager tree read options are required.";
                return null;
            }

            // Every COM call in the walk runs inside this try, so a failure partway through
            // discards the partial report and returns only an error.
            try
            {
                var document = application.ActiveDoc as ModelDoc2;
                if (document == null)
                {
                    error = "[FEATTREE-002] SolidWorks has no active document.";
                    return null;
                }

                return ReadDocument(document, options, out error);
            }
            catch (COMException)
            {
                error = "[FEATTREE-005] Unable to read the active FeatureManager tree. The tree may have been rebuilt during reading; retry the tool.";
                return null;
            }
            catch (InvalidCastException)
            {
                error = "[FEATTREE-006] Unable to read the active SolidWorks document.";
                return null;
            }
        }

        private static FeatureTreeReport? ReadDocument(
            ModelDoc2 document,
            FeatureTreeReadOptions options,
            out string error)
        {
            // Any type other than part, assembly or drawing maps to an empty name and is refused
            // before the tree is touched.
            string documentType = GetDocumentTypeName(document.GetType());
            if (documentType.Length == 0)
            {
                error = "[FEATTREE-003] The active document type is not supported.";
                return null;
            }

            TreeControlItem? rootItem = GetRootItem(document);
            if (rootItem == null)
            {
                error = "[FEATTREE-004] The active document has no readable FeatureManager tree.";
                return null;
            }

            // One state object per call, shared by every ReadNode level, so the limits apply to
            // the whole tree rather than per branch.
            var state = new TraversalState(options);
            FeatureTreeReport report = CreateReport(document, documentType);
            // Root is null when MaxNodes is zero or less, because the first ReadNode call already
            // hits the limit.
            report.Root = ReadNode(rootItem, 0, state);
            report.NodeCount = state.NodeCount;
            report.IsNodeLimitReached = state.IsNodeLimitReached;
            report.IsDepthLimitReached = state.IsDepthLimitReached;
            error = "";
            return report;
        }

        private static TreeControlItem? GetRootItem(ModelDoc2 document)
        {
            FeatureManager? featureManager = document.FeatureManager;
            // Null when the document has no FeatureManager or it returns no root.
            return featureManager?.GetFeatureTreeRootItem();
        }

        private static FeatureTreeNode? ReadNode(TreeControlItem item, int depth, TraversalState state)
        {
            // The limit is tested before counting, so NodeCount never exceeds MaxNodes. Example:
            // with MaxNodes 3, the report holds the root and the next two nodes in walk order; the
            // following call returns null and sets the flag.
            if (state.NodeCount >= state.Options.MaxNodes)
            {
                state.IsNodeLimitReached = true;
                return null;
            }

            state.NodeCount++;
            FeatureTreeNode node = CreateNode(item);
            TreeControlItem? child = item.GetFirstChild();

            // Children are visited in order, each subtree fully before its next sibling, so nodes
            // cut by the limit are the last ones in that order.
            while (child != null)
            {
                // The root is depth 0, and children are read only while depth is below MaxDepth.
                // With MaxDepth 1, the report holds the root and its direct children. The flag is
                // set only when a node at the limit actually has a child.
                if (depth >= state.Options.MaxDepth)
                {
                    state.IsDepthLimitReached = true;
                    break;
                }

                FeatureTreeNode? childNode = ReadNode(child, depth + 1, state);
                if (childNode != null)
                    node.Children.Add(childNode);

                // The node flag is shared, so once a deep call sets it, every ancestor loop also
                // stops instead of reading further siblings.
                if (state.IsNodeLimitReached)
                    break;

                child = child.GetNext();
            }

            return node;
        }

        private static FeatureTreeNode CreateNode(TreeControlItem item)
        {
            // Text fields start empty rather than null, so every node has the same shape whatever
            // its item type.
            var node = new FeatureTreeNode
            {
                Name = item.Text ?? "",
                Kind = item.IsRoot ? "root" : "item",
                FeatureType = "",
                Visibility = "",
                ComponentName = "",
                FilePath = "",
                ReferencedConfiguration = "",
                SuppressionState = ""
            };

            // The root item carries no feature or component, so it keeps only its name and the
            // kind "root".
            if (item.IsRoot)
                return node;

            int objectType = item.ObjectType;
            object? rawObject = item.Object;

            // Kind becomes feature or component from the item type even when the cast fails and
            // the details stay empty. Other item types keep the kind "item".
            if (objectType == (int)swTreeControlItemType_e.swFeatureManagerItem_Feature)
                SetFeatureDetails(node, rawObject as Feature);

            if (objectType == (int)swTreeControlItemType_e.swFeatureManagerItem_Component)
                SetComponentDetails(node, rawObject as Component2);

            return node;
        }

        private static void SetFeatureDetails(FeatureTreeNode node, Feature? feature)
        {
            node.Kind = "feature";
            if (feature == null)
                return;

            node.FeatureType = feature.GetTypeName2() ?? "";
            node.IsSuppressed = feature.IsSuppressed();
            node.Visibility = GetFeatureVisibilityName(feature.Visible);
        }

        private static void SetComponentDetails(FeatureTreeNode node, Component2? component)
        {
            node.Kind = "component";
            if (component == null)
                return;

            node.ComponentName = component.Name2 ?? "";
            node.FilePath = component.GetPathName() ?? "";
            node.ReferencedConfiguration = component.ReferencedConfiguration ?? "";
            node.SuppressionState = GetComponentSuppressionName(component.GetSuppression());
            node.Visibility = GetComponentVisibilityName(component.Visible);
            node.IsVirtual = component.IsVirtual;
        }

        private static FeatureTreeReport CreateReport(ModelDoc2 document, string documentType)
        {
            return new FeatureTreeReport
            {
                DocumentName = Convert.ToString(document.GetTitle()) ?? "",
                DocumentPath = Convert.ToString(document.GetPathName()) ?? "",
                DocumentType = documentType,
                ActiveConfiguration = GetActiveConfiguration(document, documentType)
            };
        }

        private static string GetActiveConfiguration(ModelDoc2 document, string documentType)
        {
            // Drawings are not asked for a configuration; they report an empty string.
            if (documentType == "drawing")
                return "";

            return document.ConfigurationManager.ActiveConfiguration?.Name ?? "";
        }

        /// <summary>
        /// These names are also compared within this class, such as "drawing" in
        /// GetActiveConfiguration, so renaming one changes that check.
        /// </summary>
        internal static string GetDocumentTypeName(int documentType)
        {
            if (documentType == (int)swDocumentTypes_e.swDocPART)
                return "part";

            if (documentType == (int)swDocumentTypes_e.swDocASSEMBLY)
                return "assembly";

            if (documentType == (int)swDocumentTypes_e.swDocDRAWING)
                return "drawing";

            return "";
        }

        /// <summary>
        /// Several SolidWorks states collapse to one name: both lightweight states give
        /// "lightweight", and both resolved states give "resolved". Any unlisted code gives
        /// "unknown".
        /// </summary>
        internal static string GetComponentSuppressionName(int state)
        {
            if (state == (int)swComponentSuppressionState_e.swComponentSuppressed)
                return "suppressed";

            if (state == (int)swComponentSuppressionState_e.swComponentLightweight
                || state == (int)swComponentSuppressionState_e.swComponentFullyLightweight)
            {
                return "lightweight";
            }

            if (state == (int)swComponentSuppressionState_e.swComponentFullyResolved
                || state == (int)swComponentSuppressionState_e.swComponentResolved)
            {
                return "resolved";
            }

            if (state == (int)swComponentSuppressionState_e.swComponentInternalIdMismatch)
                return "internal_id_mismatch";

            return "unknown";
        }

        internal static string GetComponentVisibilityName(int state)
        {
            if (state == (int)swComponentVisibilityState_e.swComponentHidden)
                return "hidden";

            if (state == (int)swComponentVisibilityState_e.swComponentVisible)
                return "visible";

            return "unknown";
        }

        /// <summary>
        /// Feature visibility uses a different SolidWorks enum from component visibility, so this
        /// helper and GetComponentVisibilityName are not interchangeable.
        /// </summary>
        internal static string GetFeatureVisibilityName(int state)
        {
            if (state == (int)swVisibilityState_e.swVisibilityStateHide)
                return "hidden";

            if (state == (int)swVisibilityState_e.swVisibilityStateShown)
                return "visible";

            return "unknown";
        }

        /// <summary>
        /// Mutable counters for one traversal. A new instance is created for each ReadDocument
        /// call.
        /// </summary>
        private sealed class TraversalState
        {
            public TraversalState(FeatureTreeReadOptions options)
            {
                Options = options;
            }

            public FeatureTreeReadOptions Options { get; private set; }
            public int NodeCount { get; set; }
            public bool IsNodeLimitReached { get; set; }
            public bool IsDepthLimitReached { get; set; }
        }
    }
}
