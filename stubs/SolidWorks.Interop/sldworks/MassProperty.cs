// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface MassProperty
    {
        bool UseSystemUnits { get; set; }
        double Mass { get; }
        double Volume { get; }
        double SurfaceArea { get; }
        object CenterOfMass { get; }
    }
}
