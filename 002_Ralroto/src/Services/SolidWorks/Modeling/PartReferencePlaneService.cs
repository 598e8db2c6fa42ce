/*
 * Lists, creates and deletes reference planes of the open part. Execute opens a session, and
 * ExecuteAction builds a report with the action and document before it branches. List reads every
 * RefPlane feature in tree order without the readiness check, and marks the first three as
 * standard. Create selects a planar reference and inserts an offset plane with a distance
 * constraint, adding a warning when SolidWorks changes the requested name. Delete refuses planes
 * in the first three positions and captures the plane's data before removing it. Create and delete
 * both refresh the part geometry summary afterwards.
 */
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ralroto.Models.SolidWorks.Modeling;

namespace ralroto.Services.SolidWorks.Modeling
{
    /// <summary>Lists, adds and deletes reference planes of the active part document.</summary>
    internal static class PartReferencePlaneService
    {
        private const string ReferencePlaneTypeName = "RefPlane";
        /// <summary>
        /// The first three RefPlane features in tree order count as standard, both for listing and
        /// for the delete guard.
        /// </summary>
        private const int StandardPlaneCount = 3;

        // Selection mark for the plane or face the offset plane is based on.
        private const int ReferenceSelectionMark = 0;

        /// <summary>
        /// The flags are combined with bitwise OR, so a reversed offset sends 8 | 256 = 264.
        /// </summary>
        private const int DistanceConstraint = 8;
        private const int FlipConstraint = 256;

        /// <summary>Executes a reference plane action. Feature failures come back as readable messages.</summary>
        public static PartReferencePlaneReport Execute(SldWorks application, PartReferencePlaneRequest request, out string error)
        {
            // The null check comes before the try, and every path assigns error, either here or in
            // the called methods.
            if (request == null)
            {
                error = "[PARTPLANE-001] Reference plane request is required.";
                return null;
            }

            try
            {
                ModelingPartSession session = ModelingPartSession.TryOpen(application, out error);
                // A null session returns with the error that TryOpen produced.
                return session == null ? null : ExecuteAction(session, request, out error);
            }
            catch (COMException comException)
            {
                error = "[PARTPLANE-002] SolidWorks could not complete the reference plane request. " + comException.Message;
                return null;
            }
            catch (InvalidCastException)
            {
                error = "[PARTPLANE-003] Unable to read the active SolidWorks part.";
                return null;
            }
        }

        private static PartReferencePlaneReport ExecuteAction(
            ModelingPartSession session, PartReferencePlaneRequest request, out string error)
        {
            // The report is built before the branch, so even a list result carries the action name
            // and the document.
            PartReferencePlaneReport report = new PartReferencePlaneReport(CreateFeatureReport(session, request));
            // List runs before the IsReadyForFeature check, which applies only to create and
            // delete.
            if (request.Action == PartReferencePlaneAction.List)
            {
                report.Planes.AddRange(ReadPlanes(session.Document));
                error = "";
                return report;
            }

            if (!session.IsReadyForFeature(out error))
            {
                return null;
            }

            // Any action other than Create goes to deletion.
            bool succeeded = request.Action == PartReferencePlaneAction.Create
                ? SetCreateResult(session, request, report, out error)
                : SetDeleteResult(session, request, report, out error);
            return succeeded ? report : null;
        }

        private static ModelingFeatureReport CreateFeatureReport(ModelingPartSession session, PartReferencePlaneRequest request)
        {
            return new ModelingFeatureReport
            {
                Action = PartReferencePlaneRequest.GetActionName(request.Action),
                DocumentName = session.DocumentName,
                DocumentPath = session.DocumentPath
            };
        }

        private static bool SetCreateResult(
            ModelingPartSession session, PartReferencePlaneRequest request, PartReferencePlaneReport report, out string error)
        {
            Feature plane = CreateOffsetPlane(session, request, out error);
            if (plane == null)
            {
                return false;
            }

            // SetName returns the name that was actually applied. A warning is added only when a
            // non-empty requested name differs from it, so an empty name never warns.
            string actualName = ModelingFeatureTools.SetName(session.Document, plane, request.Name);
            if (request.Name.Length > 0 && !string.Equals(actualName, request.Name, StringComparison.Ordinal))
            {
                report.FeatureReport.Warnings.Add("[PARTPLANE-004] SolidWorks named the plane '" + actualName
                                                  + "' because the name '" + request.Name + "' is already used or not allowed.");
            }

            // A newly created plane is never reported as standard.
            report.Plane = ReadPlane(plane, false);
            SetFeatureResult(session, report.FeatureReport, plane);
            return true;
        }

        private static Feature CreateOffsetPlane(ModelingPartSession session, PartReferencePlaneRequest request, out string error)
        {
            ModelDoc2 document = session.Document;
            // The selection is cleared before the reference is selected. The finally block clears
            // it again on success, on failure and on exceptions.
            document.ClearSelection2(true);
            try
            {
                string referenceName;
                if (!ModelingSelection.SelectPlanarReference(session, request.Reference, false,
                        ReferenceSelectionMark, out referenceName, out error))
                {
                    return null;
                }

                // The offset is converted from millimeters to meters before it reaches
                // InsertRefPlane.
                object created = document.FeatureManager.InsertRefPlane(
                    GetOffsetConstraint(request.IsReversed), ModelingArgumentReader.ToMeters(request.OffsetMm),
                    0, 0, 0, 0);
                // The object returned by InsertRefPlane is resolved to a Feature by the shared
                // helper; null means nothing was created.
                Feature plane = ModelingFeatureTools.GetCreatedFeature(document, created);
                if (plane != null)
                {
                    return plane;
                }

                error = "[PARTPLANE-005] SolidWorks did not create a plane at "
                        + ModelingArgumentReader.FormatNumber(request.OffsetMm) + " mm from " + referenceName + ".";
                return null;
            }
            finally
            {
                document.ClearSelection2(true);
            }
        }

        private static int GetOffsetConstraint(bool isReversed)
        {
            int constraint = DistanceConstraint;
            if (isReversed)
            {
                constraint |= FlipConstraint;
            }

            return constraint;
        }

        private static bool SetDeleteResult(
            ModelingPartSession session, PartReferencePlaneRequest request, PartReferencePlaneReport report, out string error)
        {
            // The plane's data and feature info are captured before deletion, while the feature
            // still exists.
            Feature plane = FindDeletablePlane(session.Document, request.Name, out error);
            if (plane == null)
            {
                return false;
            }

            report.Plane = ReadPlane(plane, false);
            report.FeatureReport.Feature = ModelingFeatureTools.GetInfo(plane);
            if (!ModelingFeatureTools.Delete(session.Document, plane, false, out error))
            {
                return false;
            }

            // The geometry summary is read after the delete, so it reflects the part without the
            // plane.
            report.FeatureReport.Geometry = PartGeometrySummaryReader.Read(session.Part);
            return true;
        }

        private static Feature FindDeletablePlane(ModelDoc2 document, string name, out string error)
        {
            error = "";
            // A feature that has the name but is not a RefPlane gets the same not-found error as a
            // missing name.
            Feature plane = ModelingSelection.FindFeature(document, name);
            if (plane == null || !IsReferencePlane(plane))
            {
                error = "[PARTPLANE-006] The part has no reference plane '" + name + "'. Read the plane names with action 'list'.";
                return null;
            }

            // The position decides whether a plane is standard. For example, the fourth plane has
            // index 3, which is not below 3, so it can be deleted. A plane not found by name gets
            // int.MaxValue and is not blocked.
            if (GetPlaneIndex(document, plane) < StandardPlaneCount)
            {
                error = "[PARTPLANE-007] '" + plane.Name + "' is a standard plane of the part and cannot be deleted.";
                return null;
            }

            return plane;
        }

        private static List<PartReferencePlaneInfo> ReadPlanes(ModelDoc2 document)
        {
            List<PartReferencePlaneInfo> planes = new List<PartReferencePlaneInfo>();
            foreach (Feature plane in GetPlanes(document))
            {
                // planes.Count before the Add is the plane's index, so only indices 0 to 2 are
                // flagged as standard.
                planes.Add(ReadPlane(plane, planes.Count < StandardPlaneCount));
            }

            return planes;
        }

        private static List<Feature> GetPlanes(ModelDoc2 document)
        {
            List<Feature> planes = new List<Feature>();
            // Walks the feature tree from FirstFeature through GetNextFeature until null, keeping
            // tree order.
            for (Feature feature = document.FirstFeature() as Feature; feature != null; feature = feature.GetNextFeature() as Feature)
            {
                if (IsReferencePlane(feature))
                {
                    planes.Add(feature);
                }
            }

            return planes;
        }

        private static int GetPlaneIndex(ModelDoc2 document, Feature plane)
        {
            List<Feature> planes = GetPlanes(document);
            for (int index = 0; index < planes.Count; index++)
            {
                // Planes are matched by name with an ordinal comparison, not by object identity.
                if (string.Equals(planes[index].Name, plane.Name, StringComparison.Ordinal))
                {
                    return index;
                }
            }

            return int.MaxValue;
        }

        private static bool IsReferencePlane(Feature feature)
        {
            return string.Equals(feature.GetTypeName2(), ReferencePlaneTypeName, StringComparison.Ordinal);
        }

        private static PartReferencePlaneInfo ReadPlane(Feature feature, bool isStandard)
        {
            PartReferencePlaneInfo info = new PartReferencePlaneInfo { Name = feature.Name ?? "", IsStandard = isStandard };
            RefPlane refPlane = feature.GetSpecificFeature2() as RefPlane;
            MathTransform transform = refPlane == null ? null : refPlane.Transform;
            double[] data = transform == null ? null : transform.ArrayData as double[];
            // Without a readable 12-entry transform, the info keeps only the name and the standard
            // flag.
            if (data == null || data.Length < 12)
            {
                return info;
            }

            // The transform holds the rotation in entries 0-8 and the origin in meters in entries 9-11.
            info.OriginMm = ModelingArgumentReader.ToMillimeters(new[] { data[9], data[10], data[11] });
            // The normal is taken from rotation entries 6 to 8, each rounded.
            info.Normal = new[] { RoundDirection(data[6]), RoundDirection(data[7]), RoundDirection(data[8]) };
            return info;
        }

        private static double RoundDirection(double value)
        {
            // Rounds to 6 places and turns negative zero into 0. For example, -0.0000001 rounds to
            // -0, which equals 0, so 0 is returned.
            double rounded = Math.Round(value, 6);
            return rounded == 0 ? 0 : rounded;
        }

        /// <summary>
        /// Used by create; delete fills the same two fields separately, around the deletion.
        /// </summary>
        private static void SetFeatureResult(ModelingPartSession session, ModelingFeatureReport report, Feature feature)
        {
            report.Feature = ModelingFeatureTools.GetInfo(feature);
            report.Geometry = PartGeometrySummaryReader.Read(session.Part);
        }
    }
}
