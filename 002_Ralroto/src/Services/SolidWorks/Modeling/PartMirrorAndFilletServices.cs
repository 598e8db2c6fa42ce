/*
 * Two services that add or remove mirror and fillet features in the active SolidWorks part. Each
 * public Execute opens a ModelingPartSession and checks that the part can take a feature edit. It
 * then creates or deletes a feature according to the request action, filling a
 * ModelingFeatureReport with feature info, a geometry summary and warnings. Creation clears the
 * selection, selects the inputs with selection marks, calls the FeatureManager, and clears the
 * selection again in a finally block. Failures at any step return null with a coded error string,
 * and COMException and InvalidCastException are converted the same way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using ralroto.Models.SolidWorks.Modeling;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks.Modeling
{
    internal static class PartMirrorService
    {
        /// <summary>
        /// Selection marks attached to the plane, the bodies and the features, so the mirror call
        /// can tell the selected items apart.
        /// </summary>
        private const int MirrorPlaneMark = 2;
        private const int BodyMark = 256;
        private const int FeatureMark = 1;
        /// <summary>
        /// Feature type names starting with this text count as mirror features when deleting.
        /// </summary>
        private const string MirrorTypePrefix = "Mirror";

        /// <summary>
        /// A null request is rejected before any SolidWorks call. Exceptions other than
        /// COMException and InvalidCastException are not caught here.
        /// </summary>
        public static ModelingFeatureReport Execute(SldWorks application, PartMirrorRequest request, out string error)
        {
            if (request == null)
            {
                error = "[PARTMIRROR-001] Mirror request is required.";
                return null;
            }

            try
            {
                ModelingPartSession session = ModelingPartSession.TryOpen(application, out error);
                return session == null ? null : ExecuteAction(session, request, out error);
            }
            catch (COMException exception)
            {
                error = "[PARTMIRROR-002] SolidWorks could not complete the mirror request. " + exception.Message;
                return null;
            }
            catch (InvalidCastException)
            {
                error = "[PARTMIRROR-003] Unable to read the active SolidWorks part.";
                return null;
            }
        }

        private static ModelingFeatureReport ExecuteAction(ModelingPartSession session, PartMirrorRequest request, out string error)
        {
            // Both create and delete require the part to accept feature edits. Otherwise the
            // session supplies the reason as the error.
            if (!session.IsReadyForFeature(out error))
            {
                return null;
            }

            ModelingFeatureReport report = new ModelingFeatureReport
            {
                Action = PartMirrorRequest.GetActionName(request.Action),
                DocumentName = session.DocumentName,
                DocumentPath = session.DocumentPath
            };

            // Any action other than Create is handled as a delete of the feature named in the
            // request.
            if (!(request.Action == PartMirrorAction.Create
                ? SetCreateResult(session, request, report, out error)
                : SetDeleteResult(session, request.Name, report, out error)))
            {
                return null;
            }

            return report;
        }

        private static bool SetCreateResult(ModelingPartSession session, PartMirrorRequest request, ModelingFeatureReport report, out string error)
        {
            // Counted before the mirror is inserted, so AddMergeWarning can compare it with the
            // solid body count afterwards.
            int solidCountBefore = ModelingTopologyLocator.GetBodies(session.Part, swBodyType_e.swSolidBody).Count;
            Feature feature = CreateMirror(session, request, out error);
            if (feature == null)
            {
                return false;
            }

            // SetName may return a different name than the one requested. A mismatch only adds a
            // warning because the feature already exists, and an empty requested name never warns.
            string actualName = ModelingFeatureTools.SetName(session.Document, feature, request.Name);
            if (request.Name.Length > 0 && !string.Equals(actualName, request.Name, StringComparison.Ordinal))
            {
                report.Warnings.Add("[PARTMIRROR-004] SolidWorks named the mirror '" + actualName + "' because the name '" + request.Name + "' is already used or not allowed.");
            }

            report.Feature = ModelingFeatureTools.GetInfo(feature);
            report.Geometry = PartGeometrySummaryReader.Read(session.Part);
            // Both warning helpers read report.Feature or report.Geometry, so they must run after
            // those assignments.
            AddRebuildWarning(report);
            AddMergeWarning(request, solidCountBefore, report);
            return true;
        }

        private static void AddRebuildWarning(ModelingFeatureReport report)
        {
            ModelingFeatureInfo feature = report.Feature;
            // An error code of zero means SolidWorks reported nothing for the feature, so no
            // warning is added.
            if (feature == null || feature.ErrorCode == 0)
            {
                return;
            }

            report.Warnings.Add("[PARTMIRROR-013] SolidWorks reports " + feature.ErrorName
                + (feature.IsWarning ? " (warning)" : " (error)")
                + " on the mirror feature, so the mirrored geometry may be missing, for example when a mirrored feature does not touch the body. Compare the geometry in this result with the previous step.");
        }

        private static Feature CreateMirror(ModelingPartSession session, PartMirrorRequest request, out string error)
        {
            ModelDoc2 document = session.Document;
            // Clearing first keeps earlier selections out of the mirror input. The finally block
            // clears again even when selection or insertion fails.
            document.ClearSelection2(true);
            try
            {
                string planeDescription;
                if (!SelectMirrorItems(session, request, out planeDescription, out error))
                {
                    return null;
                }

                // The third argument is true only for a bodies mirror with IsMergeResult set. A
                // features mirror never asks for a merge, whatever IsMergeResult holds.
                bool isBodiesMirror = request.Scope == PartMirrorScope.Bodies;
                Feature feature = document.FeatureManager.InsertMirrorFeature2(
                    isBodiesMirror,
                    false,
                    isBodiesMirror && request.IsMergeResult,
                    false,
                    0);
                // A null feature means SolidWorks rejected the mirror. The error names the scope
                // and the plane description filled in during plane selection.
                if (feature != null)
                {
                    return feature;
                }

                error = "[PARTMIRROR-005] SolidWorks did not mirror the " + GetScopeName(request) + " about " + planeDescription + ". Check that the mirrored geometry is valid and does not intersect itself.";
                return null;
            }
            finally
            {
                document.ClearSelection2(true);
            }
        }

        private static bool SelectMirrorItems(ModelingPartSession session, PartMirrorRequest request, out string planeDescription, out string error)
        {
            planeDescription = "";
            // Named items are looked up before the plane is selected, so a missing name fails
            // before anything is selected. The plane is always selected before the features or
            // bodies.
            if (request.Scope == PartMirrorScope.Features)
            {
                List<Feature> features = FindFeatures(session.Document, request.FeatureNames, out error);
                if (features == null)
                {
                    return false;
                }

                if (!SelectMirrorPlane(session, request, out planeDescription, out error))
                {
                    return false;
                }

                return SelectFeatures(features, out error);
            }

            // Any scope other than Features is treated as a body mirror.
            List<Body2> bodies = FindBodies(session.Part, request.BodyNames, out error);
            if (bodies == null)
            {
                return false;
            }

            if (!SelectMirrorPlane(session, request, out planeDescription, out error))
            {
                return false;
            }

            return SelectBodies(session.Document, bodies, out error);
        }

        private static bool SelectMirrorPlane(ModelingPartSession session, PartMirrorRequest request, out string planeDescription, out string error)
        {
            // Selects the plane under MirrorPlaneMark, which keeps it apart from the bodies or
            // features selected after it.
            return ModelingSelection.SelectPlanarReference(session, request.MirrorPlane, false, MirrorPlaneMark, out planeDescription, out error);
        }

        private static string GetScopeName(PartMirrorRequest request)
        {
            return request.Scope == PartMirrorScope.Bodies ? "bodies" : "features";
        }

        private static void AddMergeWarning(PartMirrorRequest request, int solidCountBefore, ModelingFeatureReport report)
        {
            // Only a merged body mirror is expected to keep a single body, so other requests never
            // get this warning.
            if (request.Scope != PartMirrorScope.Bodies || !request.IsMergeResult)
            {
                return;
            }

            // For example, one solid before and two after means the copy did not fuse, so the
            // warning reports two bodies. An unchanged or lower count, or a missing geometry
            // summary, adds nothing.
            if (report.Geometry == null || report.Geometry.SolidBodyCount <= solidCountBefore)
            {
                return;
            }

            report.Warnings.Add("[PARTMIRROR-006] The mirrored copy does not touch the original body, so the part now has "
                + report.Geometry.SolidBodyCount.ToString(CultureInfo.InvariantCulture)
                + " separate solid bodies instead of one merged body.");
        }

        private static List<Body2> FindBodies(PartDoc part, List<string> names, out string error)
        {
            error = "";
            // An empty name list mirrors every visible solid body instead of a chosen set.
            if (names.Count == 0)
            {
                return GetAllSolidBodies(part, out error);
            }

            List<Body2> bodies = new List<Body2>();
            foreach (string name in names)
            {
                // The first unknown name stops the search, and the error lists the body names the
                // part does have.
                Body2 body = ModelingTopologyLocator.FindBody(part, name);
                if (body == null)
                {
                    error = "[PARTMIRROR-007] The part has no visible body '" + name + "'. Bodies: "
                        + string.Join(", ", ModelingTopologyLocator.GetBodyNames(part)) + ".";
                    return null;
                }

                bodies.Add(body);
            }

            return bodies;
        }

        private static List<Body2> GetAllSolidBodies(PartDoc part, out string error)
        {
            error = "";
            // Fails when the part has no visible solid bodies, even if it has sheet bodies, since
            // there is nothing solid to mirror.
            List<Body2> bodies = ModelingTopologyLocator.GetBodies(part, swBodyType_e.swSolidBody);
            if (bodies.Count > 0)
            {
                return bodies;
            }

            error = "[PARTMIRROR-008] The part has no visible solid bodies to mirror.";
            return null;
        }

        private static List<Feature> FindFeatures(ModelDoc2 document, List<string> names, out string error)
        {
            error = "";
            List<Feature> features = new List<Feature>();
            // Names are resolved in order, and the first missing one aborts with an error that
            // points to the feature tree reader.
            foreach (string name in names)
            {
                Feature feature = ModelingSelection.FindFeature(document, name);
                if (feature == null)
                {
                    error = "[PARTMIRROR-009] The part has no feature '" + name + "'. Read the feature names with desktop_solidworks_read_feature_tree.";
                    return null;
                }

                features.Add(feature);
            }

            return features;
        }

        private static bool SelectBodies(ModelDoc2 document, List<Body2> bodies, out string error)
        {
            error = "";
            foreach (Body2 body in bodies)
            {
                // Each body is selected with BodyMark. The first body that cannot be selected
                // aborts the loop, and any bodies selected before it stay selected until
                // CreateMirror clears them.
                if (!ModelingSelection.SelectBody(document, body, true, BodyMark))
                {
                    error = "[PARTMIRROR-010] SolidWorks could not select the body '" + body.Name + "' to mirror.";
                    return false;
                }
            }

            return true;
        }

        private static bool SelectFeatures(List<Feature> features, out string error)
        {
            error = "";
            foreach (Feature feature in features)
            {
                // Works like SelectBodies but uses FeatureMark.
                if (!ModelingSelection.SelectFeature(feature, true, FeatureMark))
                {
                    error = "[PARTMIRROR-011] SolidWorks could not select the feature '" + feature.Name + "' to mirror.";
                    return false;
                }
            }

            return true;
        }

        private static bool SetDeleteResult(ModelingPartSession session, string name, ModelingFeatureReport report, out string error)
        {
            Feature feature = ModelingSelection.FindFeature(session.Document, name);
            // Only mirror features are deleted. If the name belongs to a feature of another type,
            // the error reports that feature's actual type.
            if (feature == null || !IsMirror(feature))
            {
                error = "[PARTMIRROR-012] The part has no mirror feature '" + name + "'" + (feature == null ? "." : " ('" + feature.Name + "' is " + feature.GetTypeName2() + ").");
                return false;
            }

            // Info is captured before deletion because the feature no longer exists in the part
            // afterwards.
            report.Feature = ModelingFeatureTools.GetInfo(feature);
            if (!ModelingFeatureTools.Delete(session.Document, feature, false, out error))
            {
                return false;
            }

            // Read only after a successful delete, so the summary shows the part without the
            // mirror.
            report.Geometry = PartGeometrySummaryReader.Read(session.Part);
            return true;
        }

        private static bool IsMirror(Feature feature)
        {
            string typeName = feature.GetTypeName2() ?? "";
            // This is an ordinal, case-sensitive prefix test on the SolidWorks type name, and a
            // null type name never matches.
            return typeName.StartsWith(MirrorTypePrefix, StringComparison.Ordinal);
        }
    }

    internal static class PartFilletService
    {
        /// <summary>
        /// Mark used both when selecting edges and when counting them back from the selection
        /// manager.
        /// </summary>
        private const int EdgeSelectionMark = 1;
        /// <summary>
        /// Any feature whose type name contains this text, matched case-sensitively, is treated as
        /// a fillet when deleting.
        /// </summary>
        private const string FilletTypeMarker = "Fillet";

        /// <summary>
        /// selectedEdgeCount stays zero when the request fails before any edges are selected. It
        /// keeps the counted value when the fillet call itself fails after selection.
        /// </summary>
        public static ModelingFeatureReport Execute(SldWorks application, PartFilletRequest request, out int selectedEdgeCount, out string error)
        {
            selectedEdgeCount = 0;
            if (request == null)
            {
                error = "[PARTFILLET-001] Fillet request is required.";
                return null;
            }

            try
            {
                ModelingPartSession session = ModelingPartSession.TryOpen(application, out error);
                return session == null ? null : ExecuteAction(session, request, out selectedEdgeCount, out error);
            }
            catch (COMException exception)
            {
                error = "[PARTFILLET-002] SolidWorks could not complete the fillet request. " + exception.Message;
                return null;
            }
            catch (InvalidCastException)
            {
                error = "[PARTFILLET-003] Unable to read the active SolidWorks part.";
                return null;
            }
        }

        private static ModelingFeatureReport ExecuteAction(ModelingPartSession session, PartFilletRequest request, out int selectedEdgeCount, out string error)
        {
            selectedEdgeCount = 0;
            if (!session.IsReadyForFeature(out error))
            {
                return null;
            }

            ModelingFeatureReport report = new ModelingFeatureReport
            {
                Action = PartFilletRequest.GetActionName(request.Action),
                DocumentName = session.DocumentName,
                DocumentPath = session.DocumentPath
            };

            // As with mirrors, every action other than Create deletes the named feature.
            if (!(request.Action == PartFilletAction.Create
                ? SetCreateResult(session, request, report, out selectedEdgeCount, out error)
                : SetDeleteResult(session, request.Name, report, out error)))
            {
                return null;
            }

            return report;
        }

        private static bool SetCreateResult(ModelingPartSession session, PartFilletRequest request, ModelingFeatureReport report, out int selectedEdgeCount, out string error)
        {
            Feature feature = CreateFillet(session, request, out selectedEdgeCount, out error);
            if (feature == null)
            {
                return false;
            }

            // A name chosen by SolidWorks that differs from a non-empty requested name becomes a
            // warning, not a failure.
            string actualName = ModelingFeatureTools.SetName(session.Document, feature, request.Name);
            if (request.Name.Length > 0 && !string.Equals(actualName, request.Name, StringComparison.Ordinal))
            {
                report.Warnings.Add("[PARTFILLET-004] SolidWorks named the fillet '" + actualName + "' because the name '" + request.Name + "' is already used or not allowed.");
            }

            report.Feature = ModelingFeatureTools.GetInfo(feature);
            // Unlike mirrors, no rebuild or merge warnings are added, so the report holds only the
            // feature info, any rename warning and the geometry after creation.
            report.Geometry = PartGeometrySummaryReader.Read(session.Part);
            return true;
        }

        private static Feature CreateFillet(ModelingPartSession session, PartFilletRequest request, out int selectedEdgeCount, out string error)
        {
            ModelDoc2 document = session.Document;
            // Clearing before and in the finally block keeps edge selections from leaking into or
            // out of the fillet call.
            document.ClearSelection2(true);
            try
            {
                selectedEdgeCount = 0;
                if (!SelectEdges(session, request, out error))
                {
                    return null;
                }

                // Counted from the selection manager after all selections, so edges gathered from
                // face points are included.
                selectedEdgeCount = GetSelectedEdgeCount(document);
                // The radius is converted from millimeters with ModelingArgumentReader.ToMeters.
                // The remaining numeric arguments are zero and the array arguments are null.
                object featureObject = document.FeatureManager.FeatureFillet3(
                    GetFilletOptions(request),
                    ModelingArgumentReader.ToMeters(request.RadiusMm),
                    0,
                    0,
                    0,
                    0,
                    0,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null);

                // A result that is not a Feature is treated as a failed fillet, and the error
                // reports the selected edge count and the radius.
                Feature feature = featureObject as Feature;
                if (feature != null)
                {
                    return feature;
                }

                error = "[PARTFILLET-005] SolidWorks could not fillet " + selectedEdgeCount.ToString(CultureInfo.InvariantCulture)
                    + " edge(s) with radius " + ModelingArgumentReader.FormatNumber(request.RadiusMm)
                    + " mm. The radius is probably too large for the adjacent faces; try a smaller radius or fewer edges.";
                return null;
            }
            finally
            {
                document.ClearSelection2(true);
            }
        }

        private static int GetFilletOptions(PartFilletRequest request)
        {
            // Starts from a fixed option value and ORs in one extra bit when tangent propagation
            // is requested.
            int options = 194;
            if (request.IsTangentPropagated)
            {
                options |= 1;
            }

            return options;
        }

        private static bool SelectEdges(ModelingPartSession session, PartFilletRequest request, out string error)
        {
            error = "";
            // Edge points are resolved first, then face points, and every edge of each face found
            // is selected. The first point that matches no edge or face, or cannot be selected,
            // stops the whole selection with that step's error.
            foreach (double[] point in request.EdgePointsMm)
            {
                Edge edge = ModelingTopologyLocator.FindEdge(session.Part, point, out error);
                if (edge == null)
                {
                    return false;
                }

                if (!SelectEdge(session.Document, edge, point, out error))
                {
                    return false;
                }
            }

            foreach (double[] point in request.FacePointsMm)
            {
                Face2 face = ModelingTopologyLocator.FindFace(session.Part, point, false, out error);
                if (face == null)
                {
                    return false;
                }

                if (!SelectFaceEdges(session.Document, face, point, out error))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool SelectFaceEdges(ModelDoc2 document, Face2 face, double[] pointMm, out string error)
        {
            error = "";
            object[] edges = face.GetEdges() as object[];
            // A face without edges gives nothing to fillet and fails the request, with the face
            // point in the error.
            if (edges == null || edges.Length == 0)
            {
                error = "[PARTFILLET-006] The face at " + ModelingTopologyLocator.FormatPoint(pointMm) + " mm has no edges to fillet.";
                return false;
            }

            foreach (object edgeObject in edges)
            {
                // The face's point is reused in the error for each of its edges, because edges
                // taken from a face have no point of their own.
                if (!SelectEdge(document, edgeObject as Edge, pointMm, out error))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool SelectEdge(ModelDoc2 document, Edge edge, double[] pointMm, out string error)
        {
            error = "";
            // Each edge is added under EdgeSelectionMark so GetSelectedEdgeCount can count it
            // later.
            if (ModelingSelection.SelectEntity(document, edge as Entity, true, EdgeSelectionMark))
            {
                return true;
            }

            error = "[PARTFILLET-007] SolidWorks could not select the edge at " + ModelingTopologyLocator.FormatPoint(pointMm) + " mm.";
            return false;
        }

        private static int GetSelectedEdgeCount(ModelDoc2 document)
        {
            // Counts only the objects selected under EdgeSelectionMark.
            return ((SelectionMgr)document.SelectionManager).GetSelectedObjectCount2(EdgeSelectionMark);
        }

        private static bool SetDeleteResult(ModelingPartSession session, string name, ModelingFeatureReport report, out string error)
        {
            Feature feature = ModelingSelection.FindFeature(session.Document, name);
            // Only fillet-type features are deleted. The error reports the actual type when the
            // name belongs to another feature.
            if (feature == null || !IsFillet(feature))
            {
                error = "[PARTFILLET-008] The part has no fillet feature '" + name + "'" + (feature == null ? "." : " ('" + feature.Name + "' is " + feature.GetTypeName2() + ").");
                return false;
            }

            // Captured before deleting because the feature is gone afterwards. The geometry is
            // read only after a successful delete.
            report.Feature = ModelingFeatureTools.GetInfo(feature);
            if (!ModelingFeatureTools.Delete(session.Document, feature, false, out error))
            {
                return false;
            }

            report.Geometry = PartGeometrySummaryReader.Read(session.Part);
            return true;
        }

        private static bool IsFillet(Feature feature)
        {
            string typeName = feature.GetTypeName2() ?? "";
            return typeName.IndexOf(FilletTypeMarker, StringComparison.Ordinal) >= 0;
        }
    }
}
