// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface SketchSpline
    {
        bool GetEquationParameters2(out string XExpression, out string YExpression, out string ZExpression, out double RangeStart, out double RangeEnd, out bool IsAngleRange, out double RotationAngle, out double XOffset, out double YOffset, out bool LockStart, out bool LockEnd);
        object GetPoints2();
        bool SetEquationParameters2(string XExpression, string YExpression, string ZExpression, double RangeStart, double RangeEnd, bool IsAngleRange, double RotationAngle, double XOffset, double YOffset, bool LockStart, bool LockEnd);
    }
}
