namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Maps section coordinates, given in millimetres, onto model coordinates. The
    /// local x axis is the thread axis; the local y axis is radial. Depth is
    /// reversed when the material does not lie outward.
    /// </summary>
    internal sealed class ThreadProfileFrame
    {
        private const double MillimetresPerMetre = 1000;
        private readonly Vector3 _origin;
        private readonly Vector3 _axisDirection;
        private readonly Vector3 _radialDirection;
        private readonly bool _isMaterialOutward;

        /// <summary>
        /// Both directions are expected to be unit vectors; they are used as given, so a scaled
        /// vector scales the result.
        /// </summary>
        public ThreadProfileFrame(
            Vector3 origin,
            Vector3 axisDirection,
            Vector3 radialDirection,
            bool isMaterialOutward)
        {
            _origin = origin;
            _axisDirection = axisDirection;
            _radialDirection = radialDirection;
            _isMaterialOutward = isMaterialOutward;
        }

        public Vector3 GetModelPoint(ThreadProfilePoint point)
        {
            var alongAxis = point.AlongAxis / MillimetresPerMetre;
            var depth = point.Depth / MillimetresPerMetre;
            // For an internal-material case the tooth grows toward the axis, so depth is mirrored
            // along the radial direction.
            if (!_isMaterialOutward)
            {
                depth = -depth;
            }

            return Vector3.GetSum(
                _origin,
                Vector3.GetSum(
                    Vector3.GetScaled(_axisDirection, alongAxis),
                    Vector3.GetScaled(_radialDirection, depth)));
        }
    }
}
