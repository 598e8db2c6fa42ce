// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface Curve
    {
        object CircleParams { get; }
        object LineParams { get; }
        bool IsLine();
        bool IsCircle();
        bool IsEllipse();
        bool IsBcurve();
        int Identity();
        bool GetEndParams(out double start, out double end, out bool isClosed, out bool isPeriodic);
        double GetLength3(double start, double end);
        object Evaluate2(double parameter, int derivatives);
    }
}
