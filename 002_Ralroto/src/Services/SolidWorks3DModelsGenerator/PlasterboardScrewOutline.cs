/*
 * Produces 2D geometry for the screw in the (axial x, radius) plane used by
 * PlasterboardScrewGeometry. GetBodyOutline traces one closed half-profile: from the origin on the
 * axis it runs across the head, along the shank, down the point, and back along the axis. The path
 * is nominal at the major radius or a core at the root radius, depending on the body kind. The
 * other methods return corner points of closed polygons for the sharp-point cut, the recess wing
 * and the drill flutes. OutlinePath chains the segments so that each one starts where the previous
 * one ended.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class PlasterboardScrewOutline
    {
        /// <summary>
        /// Arc direction flags passed through to ScrewOutlineSegment.CreateArc.
        /// </summary>
        private const short CounterClockwise = 1, Clockwise = -1;
        private const double RecessStartRatio = 0.1, FluteTopRatio = 2.0;
        private const double PointCutBackRatio = 0.1, PointCutTopRatio = 1.25;
        private const double FluteStartRatio = 0.2, FluteWebRatio = 0.15;

        /// <summary>
        /// The outline always starts and ends at (0, 0), so the final Axis segment closes it along
        /// the axis. Segment roles identify each edge by purpose.
        /// </summary>
        public static List<ScrewOutlineSegment> GetBodyOutline(
            PlasterboardScrewGeometry geometry, PlasterboardScrewBodyKind kind)
        {
            var path = new OutlinePath(0.0, 0.0);
            AddHead(path, geometry);
            AddShank(path, geometry, kind);
            AddPoint(path, geometry, kind);
            path.LineTo(0.0, 0.0, ScrewOutlineRole.Axis);
            return path.Segments;
        }

        /// <summary>
        /// Trumpet and countersunk heads end already at the major radius and return early. Wafer
        /// and pan heads end at the head radius and need an underside segment down to the shank.
        /// </summary>
        private static void AddHead(OutlinePath path, PlasterboardScrewGeometry geometry)
        {
            double head = geometry.HeadRadius, height = geometry.HeadHeight;
            switch (geometry.Head)
            {
                case PlasterboardScrewHead.Trumpet:
                    AddTrumpetHead(path, geometry, head, height);
                    return;
                case PlasterboardScrewHead.Countersunk:
                    path.LineTo(0.0, head, ScrewOutlineRole.TopFace);
                    path.LineTo(geometry.RimHeight, head, ScrewOutlineRole.HeadRim);
                    path.LineTo(height, geometry.MajorRadius, ScrewOutlineRole.HeadCone);
                    return;
                case PlasterboardScrewHead.Wafer:
                    // The wafer outline begins with a flat top disc, then a cone out to the full
                    // radius, then the rim.
                    path.LineTo(0.0, geometry.WaferTopRadius, ScrewOutlineRole.TopFace);
                    path.LineTo(height - geometry.RimHeight, head, ScrewOutlineRole.WaferCone);
                    path.LineTo(height, head, ScrewOutlineRole.HeadRim);
                    break;
                default:
                    // Dome arc from the origin, centred on the axis at PanDomeRadius, reaching
                    // full head radius at PanDomeHeight.
                    path.ArcTo(geometry.PanDomeHeight, head, geometry.PanDomeRadius, 0.0, Clockwise, ScrewOutlineRole.HeadDome);
                    path.LineTo(height, head, ScrewOutlineRole.HeadRim);
                    break;
            }
            path.LineTo(height, geometry.MajorRadius, ScrewOutlineRole.Underside);
        }

        private static void AddTrumpetHead(OutlinePath path, PlasterboardScrewGeometry geometry, double head, double height)
        {
            path.LineTo(0.0, head, ScrewOutlineRole.TopFace);
            path.LineTo(geometry.RimHeight, head, ScrewOutlineRole.HeadRim);
            // Arc centre lies directly above the underside point, matching GetTrumpetRadiusAt, so
            // the curve ends tangent to the shank.
            path.ArcTo(height, geometry.MajorRadius, height, geometry.MajorRadius + geometry.TrumpetArcRadius, CounterClockwise, ScrewOutlineRole.HeadCurve);
        }

        private static void AddShank(OutlinePath path, PlasterboardScrewGeometry geometry,
            PlasterboardScrewBodyKind kind)
        {
            // The nominal body keeps the full major radius down to where the point begins.
            if (kind == PlasterboardScrewBodyKind.Nominal)
            {
                path.LineTo(geometry.CylinderEndX, geometry.MajorRadius, ScrewOutlineRole.Shank);
                return;
            }
            // The core body steps down to the root radius where the thread
            // starts; without a catalogue thread length there is no neck.
            double threadStart = geometry.ThreadStartX;
            if (threadStart > geometry.ShankStartX)
            {
                path.LineTo(threadStart, geometry.MajorRadius, ScrewOutlineRole.Neck);
            }
            // The step down to the root is a 45-degree cone, one thread depth long and one thread
            // depth in drop.
            path.LineTo(threadStart + geometry.ThreadDepth, geometry.RootRadius, ScrewOutlineRole.NeckCone);
            path.LineTo(GetCoreEndX(geometry), geometry.RootRadius, ScrewOutlineRole.Core);
        }

        /// <summary>
        /// For a sharp point the core runs at root radius all the way to the tip, and AddPoint then
        /// closes it with a flat end.
        /// </summary>
        private static double GetCoreEndX(PlasterboardScrewGeometry geometry)
        {
            if (geometry.Point == PlasterboardScrewPoint.Sharp)
            {
                return geometry.TipX;
            }
            // The core ends where a 45-degree cone up to the pilot radius starts.
            return geometry.PilotStartX - (geometry.PilotRadius - geometry.RootRadius);
        }

        private static void AddPoint(OutlinePath path, PlasterboardScrewGeometry geometry,
            PlasterboardScrewBodyKind kind)
        {
            if (geometry.Point == PlasterboardScrewPoint.Drill)
            {
                path.LineTo(geometry.PilotStartX, geometry.PilotRadius, ScrewOutlineRole.PilotCone);
                path.LineTo(geometry.TipX - geometry.DrillTipLength, geometry.PilotRadius, ScrewOutlineRole.Pilot);
                path.LineTo(geometry.TipX, 0.0, ScrewOutlineRole.DrillTip);
            }
            else
            {
                // On a nominal body this edge is the full cone of the point. On a core it is the
                // flat end face at TipX, which is later shaped by the point cut.
                path.LineTo(geometry.TipX, 0.0, kind == PlasterboardScrewBodyKind.Nominal
                    ? ScrewOutlineRole.SharpTip : ScrewOutlineRole.SharpPoint);
            }
        }
        /// <summary>
        /// Polygon of the material outside the sharp point's cone. It starts slightly behind the
        /// cylinder end on the cone's extension and extends one thread base width past the tip, so
        /// the cut also clears thread turns that run to the tip. Example with PointLength 10 and a
        /// long shank: the back cone is 1, the body radius is 1.1 × major radius, and the top is
        /// 1.375 × major radius.
        /// </summary>
        public static double[][] GetPointCutProfile(PlasterboardScrewGeometry geometry)
        {
            double length = geometry.PointLength;
            // Limited to half the shank length so that the cut cannot reach back to the head on
            // short screws.
            double backConeLength = Math.Min(length * PointCutBackRatio, (geometry.CylinderEndX - geometry.ShankStartX) / 2.0);
            double bodyX = geometry.CylinderEndX - backConeLength;
            double bodyRadius = geometry.MajorRadius * (geometry.TipX - bodyX) / length;
            double topRadius = bodyRadius * PointCutTopRatio;
            double coneTopX = geometry.TipX + geometry.ThreadBaseWidth;
            return new[]
            {
                new double[] { bodyX, bodyRadius },
                new double[] { geometry.TipX, 0.0 },
                new double[] { coneTopX, 0.0 },
                new double[] { coneTopX, topRadius },
                new double[] { bodyX, topRadius }
            };
        }

        /// <summary>
        /// Polygon of one recess wing in (depth, half-span) coordinates, symmetric about the centre
        /// line. It starts a tenth of the depth above the top face so the cut opens through it.
        /// Example with depth 1.92 and span 4: the start is at -0.192 with a half-span of 2.16, and
        /// the bottom half-span is 0.4.
        /// </summary>
        public static double[][] GetRecessWingProfile(PlasterboardScrewGeometry geometry)
        {
            double depth = geometry.RecessDepth;
            double clearance = depth * 0.1;
            double bottomHalfSpan = geometry.RecessBottomHalfSpan;
            double startHalfSpan = geometry.GetRecessHalfSpanAt(-clearance);
            return new[]
            {
                new double[] { -clearance, startHalfSpan },
                new double[] { depth, bottomHalfSpan },
                new double[] { depth, -bottomHalfSpan },
                new double[] { -clearance, -startHalfSpan }
            };
        }

        /// <summary>
        /// Rectangle swept outside the drill point. It starts 20% into the pilot and ends one pilot
        /// radius past the tip, and spans from a thin web (15% of the pilot radius) to twice the
        /// major radius, so the whole drill-tip radius is cleared.
        /// </summary>
        public static double[][] GetFluteProfile(PlasterboardScrewGeometry geometry)
        {
            double startX = geometry.PilotStartX + geometry.PilotLength * FluteStartRatio;
            double endX = geometry.TipX + geometry.PilotRadius;
            double webRadius = geometry.PilotRadius * FluteWebRatio;
            double topRadius = geometry.MajorRadius * FluteTopRatio;
            return new[]
            {
                new double[] { startX, webRadius },
                new double[] { endX, webRadius },
                new double[] { endX, topRadius },
                new double[] { startX, topRadius }
            };
        }

        /// <summary>
        /// Mutable cursor that records the last end point, so callers give only the next point and
        /// consecutive segments always join.
        /// </summary>
        private sealed class OutlinePath
        {
            private double currentX;
            private double currentY;

            public OutlinePath(double startX, double startY)
            {
                currentX = startX;
                currentY = startY;
                Segments = new List<ScrewOutlineSegment>();
            }

            public List<ScrewOutlineSegment> Segments { get; private set; }

            public void LineTo(double x, double y, ScrewOutlineRole role)
            {
                Segments.Add(ScrewOutlineSegment.CreateLine(currentX, currentY, x, y, role));
                currentX = x;
                currentY = y;
            }

            /// <summary>
            /// Direction is passed unchanged, as CounterClockwise (1) or Clockwise (-1), together
            /// with the arc's centre.
            /// </summary>
            public void ArcTo(double x, double y, double centerX, double centerY, short direction, ScrewOutlineRole role)
            {
                Segments.Add(ScrewOutlineSegment.CreateArc(currentX, currentY, x, y, centerX, centerY, direction, role));
                currentX = x;
                currentY = y;
            }
        }
    }
}
