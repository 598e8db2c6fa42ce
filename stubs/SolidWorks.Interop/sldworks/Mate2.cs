// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface Mate2
    {
        int Type { get; }
        int Alignment { get; }
        bool Flipped { get; }
        double MinimumVariation { get; }
        double MaximumVariation { get; }
        int GetMateEntityCount();
        MateEntity2 MateEntity(int index);
    }
}
