/*
 * Converts millimetre thread parameters into metre-based positions along the thread axis. The
 * constructor fixes the direction, flipped when reversed, along with the helix radius, the pitch
 * and a start centre set half a pitch behind start.Center. The Get methods derive thread centres
 * and cut origins from that centre, the direction and a helix start point that the caller
 * supplies.
 */
namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Keeps the helix and its prepared-diameter cutting geometry on an aligned
    /// start plane. The helix stays on the nominal thread diameter.
    /// </summary>
    internal sealed class ThreadBuildPlan
    {
        private const double MillimetresPerMetre = 1000.0;

        public ThreadBuildPlan(ThreadStartGeometry start, ThreadParameters parameters)
        {
            Parameters = parameters;
            Radius = parameters.ReferenceDiameter / 2.0 / MillimetresPerMetre;
            Direction = parameters.IsReversed
                ? Vector3.GetScaled(start.Axis, -1.0)
                : start.Axis;
            Pitch = parameters.Profile.Pitch / MillimetresPerMetre;
            // With the start pulled back half a pitch, the helix starts half a pitch before
            // start.Center and reaches half a pitch past the swept length. Example: a 1.5 mm pitch
            // gives 0.0015 m, and the start centre moves back 0.00075 m.
            Height = parameters.GetSweptLength() / MillimetresPerMetre + Pitch;
            StartCenter = Vector3.GetSum(
                start.Center,
                Vector3.GetScaled(Direction, -Pitch / 2.0));
        }

        public ThreadParameters Parameters { get; }
        public Vector3 Direction { get; }
        public Vector3 StartCenter { get; }
        public double Radius { get; }
        public double Pitch { get; }
        public double Height { get; }

        public Vector3 GetThreadStartCenter()
        {
            // Adding back the half pitch returns start.Center, apart from floating-point rounding.
            return Vector3.GetSum(StartCenter, Vector3.GetScaled(Direction, Pitch / 2.0));
        }

        public Vector3 GetThreadEndCenter()
        {
            // The thread end is the start centre moved along the direction by the full length in
            // metres, for example 0.02 for 20 mm.
            return Vector3.GetSum(
                GetThreadStartCenter(),
                Vector3.GetScaled(Direction, Parameters.Length / MillimetresPerMetre));
        }

        public Vector3 GetSurfaceStart(Vector3 helixStart)
        {
            // This point lies on the surface diameter, at the same axial station and the same
            // angle as the helix start.
            var radius = Parameters.GetSurfaceDiameter() / 2.0 / MillimetresPerMetre;
            return Vector3.GetSum(
                GetThreadStartCenter(),
                Vector3.GetScaled(GetRadialDirection(helixStart), radius));
        }

        public Vector3 GetStartCutOrigin(Vector3 helixStart)
        {
            // The radial offset is half the difference between the prepared blank and reference
            // diameters. It is measured from the helix point, not the axis, and is also shifted
            // half a pitch along the axis. Example: 10.2 and 10 give an offset of 0.0001 m.
            var radius = (Parameters.GetPreparedBlankDiameter() -
                Parameters.ReferenceDiameter) / 2.0 / MillimetresPerMetre;
            return Vector3.GetSum(
                Vector3.GetSum(helixStart, Vector3.GetScaled(Direction, Pitch / 2.0)),
                Vector3.GetScaled(GetRadialDirection(helixStart), radius));
        }

        public Vector3 GetEndCutOrigin(Vector3 helixStart)
        {
            return Vector3.GetSum(
                GetStartCutOrigin(helixStart),
                Vector3.GetScaled(Direction, Parameters.Length / MillimetresPerMetre));
        }

        public Vector3 GetRadialDirection(Vector3 helixStart)
        {
            // Unit vector from StartCenter toward the helix start, which the other methods use to
            // push points outward at the helix's angle.
            Vector3.GetDifference(helixStart, StartCenter).TryGetNormalized(out var direction);
            return direction;
        }
    }
}
