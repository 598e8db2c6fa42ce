// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swRefPlaneReferenceConstraints_e
    {
        swRefPlaneReferenceConstraint_Parallel = 1,
        swRefPlaneReferenceConstraint_Coincident = 2,
        swRefPlaneReferenceConstraint_Distance = 8,
        swRefPlaneReferenceConstraint_OptionFlip = 256,
    }
}
