/*
 * Reads the active SolidWorks part and builds a PartGeometryInspectionReport for one of several
 * actions: a summary with per-body details, a geometry check, or an edge or face listing. Execute
 * opens a ModelingPartSession and ExecuteRequest branches on the request action. Checks and
 * topology lists are handed to reader classes, while the summary's body details are read here. A
 * SolidWorks COMException or an InvalidCastException becomes a coded error string with a null
 * report.
 */
using System;
using System.Runtime.InteropServices;
using ralroto.Models.SolidWorks.Modeling;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks.Modeling
{
    internal sealed class PartGeometryInspectionService
    {
        /// <summary>
        /// Mass properties are treated as cubic and square meters, and these factors convert them
        /// to millimeter units. For example, 0.000002 m³ times 1000000000 gives 2000 mm³.
        /// </summary>
        private const double CubicMillimetersPerCubicMeter = 1000000000.0;
        private const double SquareMillimetersPerSquareMeter = 1000000.0;
        /// <summary>
        /// Positions of volume and surface area in the array returned by Body2.GetMassProperties.
        /// </summary>
        private const int MassPropertyVolumeIndex = 3;
        private const int MassPropertyAreaIndex = 4;

        /// <summary>
        /// Returns null with a coded error when the request is null, the session cannot open, a
        /// reader fails, or SolidWorks throws a COMException or InvalidCastException. Other
        /// exceptions reach the caller.
        /// </summary>
        public PartGeometryInspectionReport Execute(SldWorks application, PartGeometryInspectionRequest request, out string error)
        {
            if (request == null)
            {
                error = "[PARTINSPECT-001] Part geometry inspection request is required.";
                return null;
            }

            try
            {
                ModelingPartSession session = ModelingPartSession.TryOpen(application, out error);
                return session == null ? null : ExecuteRequest(session, request, out error);
            }
            catch (COMException exception)
            {
                error = "[PARTINSPECT-002] SolidWorks could not read the part geometry. " + exception.Message;
                return null;
            }
            catch (InvalidCastException)
            {
                error = "[PARTINSPECT-003] Unable to read the active SolidWorks part.";
                return null;
            }
        }

        private static PartGeometryInspectionReport ExecuteRequest(ModelingPartSession session, PartGeometryInspectionRequest request, out string error)
        {
            // The error stays empty on the Summary path and whenever a reader succeeds.
            error = "";
            PartGeometryInspectionReport report = new PartGeometryInspectionReport
            {
                Action = request.Action,
                ActionName = request.ActionName,
                DocumentName = session.DocumentName,
                DocumentPath = session.DocumentPath
            };

            if (request.Action == PartGeometryInspectionAction.Summary)
            {
                SetSummary(session.Part, report);
                return report;
            }

            if (request.Action == PartGeometryInspectionAction.Check)
            {
                if (!IsReadyForCheck(session, request, out error))
                {
                    return null;
                }

                PartGeometryCheckReader.Read(session, request.Rebuild, report);
                return report;
            }

            // Any action other than Summary, Check and Edges falls through to the face listing.
            bool isEdgeList = request.Action == PartGeometryInspectionAction.Edges;
            if (!(isEdgeList ? PartTopologyListReader.ReadEdges(session, request, report, out error) : PartTopologyListReader.ReadFaces(session, request, report, out error)))
            {
                return null;
            }

            return report;
        }

        private static bool IsReadyForCheck(ModelingPartSession session, PartGeometryInspectionRequest request, out string error)
        {
            error = "";
            // The readiness test only guards a requested rebuild. Without one, the check runs on
            // the part as it is.
            return !request.Rebuild || session.IsReadyForFeature(out error);
        }

        private static void SetSummary(PartDoc part, PartGeometryInspectionReport report)
        {
            report.Summary = PartGeometrySummaryReader.Read(part);
            foreach (Body2 body in ModelingTopologyLocator.GetBodies(part))
            {
                report.Bodies.Add(ReadBody(body));
            }
        }

        private static PartBodyInfo ReadBody(Body2 body)
        {
            // Any body that is not a solid body is reported as a sheet.
            bool isSolid = ((IBody2)body).GetType() == (int)swBodyType_e.swSolidBody;
            PartBodyInfo info = new PartBodyInfo
            {
                Name = body.Name ?? "",
                Type = isSolid ? "solid" : "sheet",
                BoundingBox = PartGeometrySummaryReader.GetBoundingBox(body),
                FaceCount = body.GetFaceCount(),
                EdgeCount = body.GetEdgeCount()
            };

            SetMassProperties(body, isSolid, info);
            return info;
        }

        private static void SetMassProperties(Body2 body, bool isSolid, PartBodyInfo info)
        {
            // A body whose mass-property array is missing or has fewer than five entries keeps its
            // default volume and area.
            double[] massProperties = body.GetMassProperties(1.0) as double[];
            if (massProperties == null || massProperties.Length <= MassPropertyAreaIndex)
            {
                return;
            }

            // Sheet bodies enclose no volume, so only solid bodies report one. Both values are
            // rounded to four decimals.
            info.VolumeMm3 = isSolid ? Math.Round(massProperties[MassPropertyVolumeIndex] * CubicMillimetersPerCubicMeter, 4) : 0;
            info.SurfaceAreaMm2 = Math.Round(massProperties[MassPropertyAreaIndex] * SquareMillimetersPerSquareMeter, 4);
        }
    }
}
