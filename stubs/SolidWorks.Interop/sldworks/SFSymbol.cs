// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface SFSymbol
    {
        object GetAnnotation();
        int GetSymbol();
        bool SetSymbol(int symbol, int surfaceTexture, bool allAround);
        bool SetSymbolType(int type);
        int GetSymbolSurfaceTexture();
        bool GetSymbolAllAround();
        int GetDirectionOfLay();
        bool SetDirectionOfLay(int lay);
        double GetAngle();
        bool SetAngle(double angle);
        string GetText(int field);
        bool SetText(int field, string text);
        bool IsAttached();
    }
}
