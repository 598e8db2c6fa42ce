/*
 * Equation settings of a spline, held as fields so they receive out arguments directly.
 */
namespace ralroto.Services.SolidWorks.Curves
{
    internal sealed class ParametricCurveOptions
    {
        public bool IsAngleRange;
        public double RotationAngle;
        public double OffsetX;
        public double OffsetY;
        public bool LockStart;
        public bool LockEnd;
    }
}
