// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface SketchSegment : ISketchSegment
    {
        bool ConstructionGeometry { get; set; }
        object GetConstraints();
        object GetID();
        double GetLength();
        string GetName();
        Sketch GetSketch();
        string Layer { get; set; }
        bool Select4(bool Append, SelectData Data);
        int Style { get; set; }
    }
}
