// Stand-in for SolidWorks' interop (SolidWorks is not on this machine).
// Placeholders only, so the drawing and topology stand-ins build before helper swdocs' files
// are merged: delete this file once ModelDoc2, Sketch and Feature stand in their own files.
namespace SolidWorks.Interop.sldworks
{
    public interface ModelDoc2
    {
    }

    public interface Sketch
    {
    }

    public interface Feature
    {
    }
}
