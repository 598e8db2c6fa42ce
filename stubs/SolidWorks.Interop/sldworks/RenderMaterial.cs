// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface RenderMaterial
    {
        int PrimaryColor { get; set; }
        int SecondaryColor { get; set; }
        int TertiaryColor { get; set; }
        bool AddEntity(object Entity);
        int ColorForm { get; }
        object GetEntities();
        string TextureFilename { get; }
        double Transparency { get; set; }
    }
}
