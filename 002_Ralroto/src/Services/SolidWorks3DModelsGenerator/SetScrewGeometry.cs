using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Half-profile dimensions shared by every set screw point: the screw runs along +X from the
    /// socket end at X = 0, whose chamfer runs from the thread root to the crest.
    /// </summary>
    internal abstract class SetScrewGeometry
    {
        public double ThreadDiameter { get; private set; }
        public double ThreadPitch { get; private set; }
        public double ScrewLength { get; private set; }
        public double SocketSize { get; private set; }
        public double SocketDepth { get; private set; }
        public double SocketChamferAngleDegrees { get; private set; }
        public string ThreadCallout { get; private set; }

        public double Radius
        {
            get { return ThreadDiameter / 2d; }
        }

        public double MinorDiameter
        {
            get { return MetricThread.GetRootDiameter(ThreadDiameter, ThreadPitch); }
        }

        public double MinorRadius
        {
            get { return MinorDiameter / 2d; }
        }

        /// <summary>Axial length of the socket-end chamfer from the root radius out to the crest.</summary>
        public double SocketChamferLength
        {
            get { return (Radius - MinorRadius) / GetHalfAngleTangent(SocketChamferAngleDegrees); }
        }

        /// <summary>Where the point begins on the crest line.</summary>
        public abstract double PointStartX { get; }

        /// <summary>Where the point begins on the thread root.</summary>
        public abstract double RootPointStartX { get; }

        protected abstract void ValidatePointDimensions();

        internal static string GetUnit(StandardProductParameters parameters)
        {
            return string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
        }

        internal static double GetRequiredLength(StandardProductParameters parameters, string key, string unit, string errorMessage)
        {
            return ProductLengthUnits.GetRequiredLength(parameters, key, unit, errorMessage);
        }

        /// <summary>Null for a blank value; a given angle must lie between 0 and 180 degrees.</summary>
        internal static double? GetOptionalAngle(StandardProductParameters parameters, string key)
        {
            string raw = parameters.GetValue(key).Trim();
            if (raw.Length == 0)
                return null;
            double value;
            if (!double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw new ArgumentException("[SSGEOM-001] " + key + " must be a number.");
            if (value <= 0d || value >= 180d)
                throw new ArgumentException("[SSGEOM-002] " + key + " must be between 0 and 180 degrees.");
            return value;
        }

        /// <summary>The included angle of the socket-end chamfer; 90 degrees when none is given.</summary>
        internal static double GetSocketChamferAngle(StandardProductParameters parameters)
        {
            return GetOptionalAngle(parameters, "socket_chamfer_angle") ?? 90d;
        }

        /// <summary>Tangent of half an included angle, e.g. 1 for 90 degrees.</summary>
        internal static double GetHalfAngleTangent(double includedAngleDegrees)
        {
            return Math.Tan(includedAngleDegrees * Math.PI / 360d);
        }

        protected void SetCommonDimensions(StandardProductParameters parameters, string unit, double socketChamferAngleDegrees)
        {
            ThreadDiameter = GetRequiredLength(parameters, "thread_diameter", unit, "[SSGEOM-003] thread_diameter is required.");
            ThreadPitch = GetRequiredLength(parameters, "thread_pitch", unit, "[SSGEOM-004] thread_pitch is required.");
            ScrewLength = GetRequiredLength(parameters, "screw_length", unit, "[SSGEOM-005] screw_length is required.");
            SocketSize = GetRequiredLength(parameters, "socket_size", unit, "[SSGEOM-006] socket_size is required.");
            SocketDepth = GetRequiredLength(parameters, "socket_depth", unit, "[SSGEOM-007] socket_depth is required.");
            SocketChamferAngleDegrees = socketChamferAngleDegrees;
            ThreadCallout = MetricThread.GetCalloutText(parameters, unit);
        }

        /// <summary>
        /// Common checks first, since the point checks compare against the root diameter; the
        /// outline checks last, once every value is known to be positive.
        /// </summary>
        protected void Validate()
        {
            if (ThreadDiameter <= 0d || ThreadPitch <= 0d || ScrewLength <= 0d || SocketSize <= 0d || SocketDepth <= 0d)
                throw new ArgumentException("[SSGEOM-008] Set screw dimensions must be greater than zero.");
            if (MinorRadius <= 0d)
                throw new ArgumentException("[SSGEOM-009] Thread diameter and pitch produce an invalid root diameter.");
            // The socket corners (s / cos 30°) must stay inside the thread root.
            if (SocketSize / Math.Cos(Math.PI / 6d) >= MinorDiameter)
                throw new ArgumentException("[SSGEOM-010] The socket does not fit inside the thread root diameter.");
            ValidatePointDimensions();
            if (SocketDepth >= RootPointStartX)
                throw new ArgumentException("[SSGEOM-011] The socket reaches into the point.");
            if (PointStartX <= SocketChamferLength)
                throw new ArgumentException("[SSGEOM-012] The screw is too short for its socket chamfer and point.");
        }

        /// <summary>A point diameter must be positive and smaller than the thread root diameter.</summary>
        protected void ValidatePointDiameter(double pointDiameter)
        {
            if (pointDiameter < 0d || pointDiameter >= MinorDiameter)
                throw new ArgumentException("[SSGEOM-013] point_diameter must be smaller than the thread root diameter.");
        }
    }
}
