// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// Lacks the interop's ComImport and Guid, so COM objects cannot cast.
    /// </summary>
    public interface Annotation
    {
        int GetType();

        object GetSpecificAnnotation();

        object GetPosition();

        bool SetPosition(double X, double Y, double Z);

        string GetName();

        bool SetName(string NameIn);

        string Layer
        {
            get;
            set;
        }

        int Visible
        {
            get;
            set;
        }

        int GetTextFormatCount();

        bool GetUseDocTextFormat(int Index);

        object GetTextFormat(int Index);

        bool SetTextFormat(
            int Index,
            bool UseDoc,
            object TextFormat);

        bool Select2(bool Append, int Mark);

        bool Select3(bool Append, SelectData Data);

        int OwnerType
        {
            get;
            set;
        }

        Annotation GetNext3();

        int GetAttachedEntityCount3();

        bool SetPosition2(double X, double Y, double Z);
        bool SetLeader2(bool leader, int side, bool smartArrow, bool bentLeader, bool underlined, bool allAround);
    }
}
