using System;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>Head forms of the hexagon socket screws.</summary>
    internal enum SocketScrewHead
    {
        Cylindrical,
        Countersunk,
        Button,
        Shoulder
    }

    /// <summary>
    /// Dimensions of a hexagon socket screw, in metres. The head top lies at the origin and the
    /// screw runs along +X, so the socket is cut from the Right plane into the head.
    /// </summary>
    internal sealed class SocketScrewGeometry
    {
        public SocketScrewHead Head { get; private set; }
        public double ThreadDiameter { get; private set; }
        public double ThreadPitch { get; private set; }
        public double ScrewLength { get; private set; }
        public double ThreadLength { get; private set; }
        public double HeadDiameter { get; private set; }
        public double HeadHeight { get; private set; }
        public double SocketSize { get; private set; }
        public double SocketDepth { get; private set; }
        public double ShoulderDiameter { get; private set; }
        public string ThreadCallout { get; private set; }

        public double ShankRadius
        {
            get { return ThreadDiameter / 2; }
        }

        public double HeadRadius
        {
            get { return HeadDiameter / 2; }
        }

        public double MinorDiameter
        {
            get { return MetricThread.GetRootDiameter(ThreadDiameter, ThreadPitch); }
        }

        public double PointChamfer
        {
            get { return (ThreadDiameter - MinorDiameter) / 2; }
        }

        /// <summary>
        /// A countersunk screw is measured overall, the others under the head; a shoulder screw's
        /// length is its shoulder, and its thread follows it.
        /// </summary>
        public double TotalLength
        {
            get
            {
                switch (Head)
                {
                    case SocketScrewHead.Countersunk:
                        return ScrewLength;
                    case SocketScrewHead.Shoulder:
                        return HeadHeight + ScrewLength + ThreadLength;
                    default:
                        return HeadHeight + ScrewLength;
                }
            }
        }

        /// <summary>The cosmetic thread never runs past the part of the shank below the head.</summary>
        public double CosmeticThreadLength
        {
            get { return Math.Min(ThreadLength, TotalLength - HeadHeight); }
        }

        public static SocketScrewGeometry Create(StandardProductParameters parameters, SocketScrewHead head)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters", "[SOCKETGEOM-001] Socket screw parameters are not provided.");
            string unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
            var geometry = new SocketScrewGeometry
            {
                Head = head,
                ThreadDiameter = GetRequiredLength(parameters, "thread_diameter", unit, 2),
                ThreadPitch = GetRequiredLength(parameters, "thread_pitch", unit, 3),
                ScrewLength = GetRequiredLength(parameters, "screw_length", unit, 4),
                ThreadLength = GetRequiredLength(parameters, "thread_length", unit, 5),
                HeadDiameter = GetRequiredLength(parameters, "head_diameter", unit, 6),
                HeadHeight = GetRequiredLength(parameters, "head_height", unit, 7),
                SocketSize = GetRequiredLength(parameters, "socket_size", unit, 8),
                SocketDepth = GetRequiredLength(parameters, "socket_depth", unit, 9),
                ThreadCallout = MetricThread.GetCalloutText(parameters, unit)
            };
            geometry.ShoulderDiameter = head == SocketScrewHead.Shoulder
                ? GetRequiredLength(parameters, "shoulder_diameter", unit, 10)
                : geometry.ThreadDiameter;
            geometry.Validate();
            return geometry;
        }

        private static double GetRequiredLength(StandardProductParameters parameters, string key, string unit, int errorNumber)
        {
            return ProductLengthUnits.GetRequiredLength(parameters, key, unit,
                "[SOCKETGEOM-" + errorNumber.ToString("000", CultureInfo.InvariantCulture) + "] " + key + " is required.");
        }

        private void Validate()
        {
            if (ThreadDiameter <= 0 || ThreadPitch <= 0 || ScrewLength <= 0 || ThreadLength <= 0 ||
                HeadDiameter <= 0 || HeadHeight <= 0 || SocketSize <= 0 || SocketDepth <= 0 || ShoulderDiameter <= 0)
                throw new ArgumentException("[SOCKETGEOM-011] Socket screw dimensions must be greater than zero.");
            if (MinorDiameter <= 0)
                throw new ArgumentException("[SOCKETGEOM-012] Thread diameter and pitch produce an invalid root diameter.");
            if (ShoulderDiameter < ThreadDiameter)
                throw new ArgumentException("[SOCKETGEOM-013] Shoulder diameter is smaller than the thread diameter.");
            if (HeadDiameter <= ShoulderDiameter)
                throw new ArgumentException("[SOCKETGEOM-014] Head diameter must be greater than the shank diameter.");
            // The hexagon's corners must stay inside the head, and the socket must leave it a floor.
            if (SocketSize / Math.Cos(Math.PI / 6) >= HeadDiameter)
                throw new ArgumentException("[SOCKETGEOM-015] Hexagon socket is wider than the screw head.");
            if (SocketDepth >= TotalLength)
                throw new ArgumentException("[SOCKETGEOM-016] Hexagon socket is deeper than the screw.");
            if (Head != SocketScrewHead.Shoulder && ThreadLength > ScrewLength)
                throw new ArgumentException("[SOCKETGEOM-017] Thread length is greater than the screw length.");
            if (CosmeticThreadLength <= PointChamfer)
                throw new ArgumentException("[SOCKETGEOM-018] Screw length does not leave a threaded cylinder.");
        }

        /// <summary>
        /// The closed half section revolved into the body: from the head top at the origin along
        /// the axis to the end face, then back along the shank and round the head to the origin.
        /// </summary>
        public IList<ScrewOutlineSegment> GetOutline()
        {
            double length = TotalLength;
            double shoulderRadius = ShoulderDiameter / 2;
            var outline = new List<ScrewOutlineSegment>
            {
                Line(0, 0, length, 0, ScrewOutlineRole.Axis),
                Line(length, 0, length, ShankRadius, ScrewOutlineRole.TipFace)
            };
            if (Head == SocketScrewHead.Shoulder)
            {
                double shoulderEnd = HeadHeight + ScrewLength;
                outline.Add(Line(length, ShankRadius, shoulderEnd, ShankRadius, ScrewOutlineRole.Shank));
                outline.Add(Line(shoulderEnd, ShankRadius, shoulderEnd, shoulderRadius, ScrewOutlineRole.Underside));
                outline.Add(Line(shoulderEnd, shoulderRadius, HeadHeight, shoulderRadius, ScrewOutlineRole.Neck));
            }
            else
            {
                outline.Add(Line(length, ShankRadius, HeadHeight, ShankRadius, ScrewOutlineRole.Shank));
            }

            switch (Head)
            {
                case SocketScrewHead.Countersunk:
                    outline.Add(Line(HeadHeight, ShankRadius, 0, HeadRadius, ScrewOutlineRole.HeadCone));
                    outline.Add(Line(0, HeadRadius, 0, 0, ScrewOutlineRole.TopFace));
                    break;
                case SocketScrewHead.Button:
                    // The dome is a sphere cap from the head rim to the axis at the origin, so its
                    // centre lies on the axis at (k² + r²) / 2k and it turns counterclockwise.
                    double center = (HeadHeight * HeadHeight + HeadRadius * HeadRadius) / (2 * HeadHeight);
                    outline.Add(Line(HeadHeight, ShankRadius, HeadHeight, HeadRadius, ScrewOutlineRole.Underside));
                    outline.Add(ScrewOutlineSegment.CreateArc(HeadHeight, HeadRadius, 0, 0, center, 0, 1, ScrewOutlineRole.HeadDome));
                    break;
                default:
                    outline.Add(Line(HeadHeight, shoulderRadius, HeadHeight, HeadRadius, ScrewOutlineRole.Underside));
                    outline.Add(Line(HeadHeight, HeadRadius, 0, HeadRadius, ScrewOutlineRole.HeadRim));
                    outline.Add(Line(0, HeadRadius, 0, 0, ScrewOutlineRole.TopFace));
                    break;
            }

            return outline;
        }

        private static ScrewOutlineSegment Line(double startX, double startY, double endX, double endY, ScrewOutlineRole role)
        {
            return ScrewOutlineSegment.CreateLine(startX, startY, endX, endY, role);
        }
    }
}
