// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface Face2
    {
        object Normal { get; }
        object GetSurface();
        object GetEdges();
        object GetLoops();
        object GetBox();
        object GetUVBounds();
        double GetArea();
        Body2 GetBody();
        Feature GetFeature();
        bool FaceInSurfaceSense();
        object GetClosestPointOn(double x, double y, double z);
        object GetTessTriangles(bool noConversion);
        Texture GetTexture(string configuration);
        object GetMaterialPropertyValues2(int configurationOption, object configurations);
        bool RemoveMaterialProperty2(int configurationOption, object configurations);
    }
}
