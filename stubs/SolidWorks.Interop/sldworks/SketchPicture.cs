// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface SketchPicture
    {
        Feature GetFeature();
        void GetOrigin(ref double X, ref double Y);
        void GetPixelmapSize(ref int Width, ref int Height);
        void GetSize(ref double Width, ref double Height);
        bool SetOrigin(double X, double Y);
        bool SetSize(double Width, double Height, bool KeepAspectRatio);
    }
}
