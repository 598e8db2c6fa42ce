// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface Surface
    {
        object PlaneParams { get; }
        object CylinderParams { get; }
        object ConeParams { get; }
        bool IsPlane();
        bool IsCylinder();
        bool IsCone();
        bool IsSphere();
        bool IsTorus();
        int Identity();
        object Evaluate(double u, double v, int uDerivatives, int vDerivatives);
        object EvaluateAtPoint(double x, double y, double z);
    }
}
