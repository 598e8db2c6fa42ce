/*
 * Carries the resolved thread start: center, axis direction, radius, cylinder length and an
 * optional circular edge. Lengths stay in metres and are converted to millimetres only on request;
 * for example, radius 0.005 gives a diameter of 10. HasDiameter treats radii of 1e-9 or less as
 * missing, including the zero used when no selected item had a radius.
 */
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.Threads
{
    internal sealed class ThreadStartGeometry
    {
        private const double MillimetresPerMetre = 1000.0;
        private const double MinimumRadius = 1e-9;

        public ThreadStartGeometry(
            Edge edge,
            Vector3 center,
            Vector3 axis,
            double radius,
            double cylinderLength)
        {
            Edge = edge;
            Center = center;
            Axis = axis;
            Radius = radius;
            CylinderLength = cylinderLength;
        }

        public Edge Edge { get; }

        public Vector3 Center { get; }

        public Vector3 Axis { get; }

        public double Radius { get; }

        public double CylinderLength { get; }

        public bool HasEdge => Edge != null;

        public bool HasDiameter => Radius > MinimumRadius;

        public double GetDiameterInMillimetres()
        {
            return Radius * 2.0 * MillimetresPerMetre;
        }

        public double GetCylinderLengthInMillimetres()
        {
            return CylinderLength * MillimetresPerMetre;
        }
    }
}
