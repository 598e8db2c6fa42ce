// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface Sketch
    {
        int GetConstrainedStatus();
        object GetLines2(int Options);
        object GetReferenceEntity(ref int EntityType);
        object GetSketchContours();
        object GetSketchPictures();
        object GetSketchPoints2();
        object GetSketchSegments();
        bool Is3D();
        MathTransform ModelToSketchTransform { get; }
        SketchRelationManager RelationManager { get; }
    }
}
