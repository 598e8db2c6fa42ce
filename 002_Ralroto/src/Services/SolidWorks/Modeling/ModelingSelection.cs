/*
 * Resolves references in the active part to SolidWorks objects and selects them with a given
 * append flag and selection mark. A PlanarReference is either a face point, passed to
 * ModelingTopologyLocator to find a planar face, or a plane. A plane is fetched by standard index
 * or by tree name and accepted only if its type is a reference plane. Name lookup tries
 * FeatureByName first, then walks the top-level features and their direct sub-features, ignoring
 * case. Each select helper returns false rather than calling SolidWorks when its target is null.
 * Bodies and entities are selected through a SelectData that carries the mark.
 */
using SolidWorks.Interop.sldworks;
using System;
using ralroto.Models.SolidWorks.Modeling;
using ralroto.Services.SolidWorks3DModelsGenerator;

namespace ralroto.Services.SolidWorks.Modeling
{
    /// <summary>
    /// Selection and lookup of SolidWorks model entities by their names.
    /// </summary>
    internal static class ModelingSelection
    {
        /// <summary>
        /// The type name GetTypeName2 reports for reference planes; FindPlane rejects any other
        /// feature, such as a sketch that happens to be named "Top".
        /// </summary>
        private const string ReferencePlaneTypeName = "RefPlane";

        /// <summary>
        /// Selects a plane by name (front/top/right or the name from the FeatureManager tree) or a planar face by its point.
        /// </summary>
        public static bool SelectPlanarReference(ModelingPartSession session, PlanarReference reference, bool append, int mark, out string description, out string error)
        {
            description = "";
            if (reference == null)
            {
                error = "[MODELSELECT-001] A plane or a planar face is required.";
                return false;
            }
            // Face references skip the plane lookup entirely and are located by their point in
            // millimetres.
            if (reference.IsFace)
            {
                return SelectPlanarFace(session, reference.FacePointMm, append, mark, out description, out error);
            }
            Feature plane = FindPlane(session.Document, reference, out error);
            if (plane == null)
            {
                return false;
            }
            // With append false the plane replaces the current selection; with true it is added to
            // it.
            if (!plane.Select2(append, mark))
            {
                error = "[MODELSELECT-002] SolidWorks could not select the plane '" + plane.Name + "'.";
                return false;
            }
            description = plane.Name;
            return true;
        }

        private static bool SelectPlanarFace(ModelingPartSession session, double[] pointMm, bool append, int mark, out string description, out string error)
        {
            description = "";
            // FindFace sets its own error text on failure, so this method just passes false
            // through.
            Face2 face = ModelingTopologyLocator.FindFace(session.Part, pointMm, true, out error);
            if (face == null)
            {
                return false;
            }
            if (!SelectEntity(session.Document, (Entity)face, append, mark))
            {
                error = "[MODELSELECT-003] SolidWorks could not select the planar face at " + ModelingTopologyLocator.FormatPoint(pointMm) + " mm.";
                return false;
            }
            description = "face at " + ModelingTopologyLocator.FormatPoint(pointMm) + " mm";
            return true;
        }

        public static Feature FindPlane(ModelDoc2 document, PlanarReference reference, out string error)
        {
            error = "";
            int index = reference.StandardPlaneIndex;
            // A non-negative StandardPlaneIndex takes a plane from ReferencePlaneSelector; a
            // negative one falls back to a search by the FeatureManager tree name.
            Feature plane = index >= 0 ? ReferencePlaneSelector.GetReferencePlane(document, index) : FindFeature(document, reference.PlaneName);
            // The type check also covers a name that matches a feature that is not a plane, which
            // then gets the same error as a missing plane.
            if (plane != null && string.Equals(plane.GetTypeName2(), ReferencePlaneTypeName, StringComparison.Ordinal))
            {
                return plane;
            }
            error = "[MODELSELECT-004] The part has no plane '" + reference.PlaneName + "'. Use front, top, right or the name of a reference plane from the FeatureManager tree.";
            return null;
        }

        /// <summary>
        /// Finds a feature by its FeatureManager tree name. For example: 'Extrude1', 'Sketch4', 'Base', 'Top', 'Origin'.
        /// </summary>
        public static Feature FindFeature(ModelDoc2 document, string name)
        {
            // Blank names return null without searching the tree.
            if (string.IsNullOrWhiteSpace(name))
            {
                return null;
            }
            // FeatureByName exists only on the part interface; for other documents, or when it
            // finds nothing, the case-insensitive walk below runs.
            PartDoc part = document as PartDoc;
            Feature feature = part == null ? null : part.FeatureByName(name) as Feature;
            if (feature != null)
            {
                return feature;
            }
            // Top-level features are visited in tree order and the first case-insensitive match
            // wins, so "extrude1" can still find "Extrude1".
            for (Feature current = document.FirstFeature() as Feature; current != null; current = current.GetNextFeature() as Feature)
            {
                Feature match = FindFeatureIgnoringCase(current, name);
                if (match != null)
                {
                    return match;
                }
            }
            return null;
        }

        private static Feature FindFeatureIgnoringCase(Feature feature, string name)
        {
            if (string.Equals(feature.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                return feature;
            }
            // Only direct sub-features are checked, not sub-features of sub-features.
            for (Feature subFeature = feature.GetFirstSubFeature() as Feature; subFeature != null; subFeature = subFeature.GetNextSubFeature() as Feature)
            {
                if (string.Equals(subFeature.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return subFeature;
                }
            }
            return null;
        }

        public static bool SelectFeature(Feature feature, bool append, int mark)
        {
            return feature != null && feature.Select2(append, mark);
        }

        public static bool SelectBody(ModelDoc2 document, Body2 body, bool append, int mark)
        {
            if (body == null)
            {
                return false;
            }
            // Body2.Select2 takes a SelectData instead of a plain mark, so the mark travels
            // through CreateSelectData.
            return body.Select2(append, CreateSelectData(document, mark));
        }

        public static bool SelectEntity(ModelDoc2 document, Entity entity, bool append, int mark)
        {
            if (entity == null)
            {
                return false;
            }
            return entity.Select4(append, CreateSelectData(document, mark));
        }

        public static SelectData CreateSelectData(ModelDoc2 document, int mark)
        {
            // The SelectData comes from this document's selection manager, and its Mark tags the
            // selection for features that tell selected items apart by mark.
            SelectionMgr selectionManager = (SelectionMgr)document.SelectionManager;
            SelectData selectData = selectionManager.CreateSelectData();
            selectData.Mark = mark;
            return selectData;
        }
    }
}
