// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface SketchPoint
    {
        object GetID();
        int GetRelationsCount();
        Sketch GetSketch();
        bool Select4(bool Append, SelectData Data);
        double X { get; set; }
        double Y { get; set; }
        double Z { get; set; }
    }
}
