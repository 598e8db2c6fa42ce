// Stand-in for SolidWorks' interop (SolidWorks is not on this machine).
// Placeholders only, so the document and sketch stand-ins build before helper swdrawing's files
// are merged: delete this file once these types stand in their own files.
namespace SolidWorks.Interop.sldworks
{
    public interface Component2
    {
    }

    public interface Entity
    {
    }

    public interface MassProperty
    {
    }

    public interface MathPoint
    {
    }

    public interface MathTransform
    {
    }

    public interface SFSymbol
    {
    }

    public interface TableAnnotation
    {
    }

    public interface TextFormat
    {
    }

    public interface View
    {
    }
}
