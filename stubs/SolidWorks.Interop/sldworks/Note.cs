// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// Lacks the interop's COM import and GUID attributes, so real notes cannot be cast to it.
    /// </summary>
    public interface Note
    {
        double Angle { get; set; }
        bool LockPosition { get; set; }
        string PropertyLinkedText { get; set; }
        object GetAnnotation();
        string GetName();
        string GetText();
        string GetTextAtIndex(int index);
        bool SetText(string text);
        bool SetHeight(double height);
        int GetTextJustification();
        bool SetTextJustification(int justification);
        bool SetTextVerticalJustification(int justification);
        int GetBalloonStyle();
        int GetBalloonSize();
        bool SetBalloon(int style, int size);
        bool IsBomBalloon();
        bool IsAttached();
        object GetExtent();
    }
}
