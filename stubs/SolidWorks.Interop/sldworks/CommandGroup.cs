// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface CommandGroup
    {
        bool Activate();
        int AddCommandItem2(string Name, int Position, string HintString, string ToolTip, int ImageListIndex, string CallbackFunction, string EnableMethod, int UserId, int MenuToolbarOption);
        bool HasMenu { get; set; }
        bool HasToolbar { get; set; }
        object IconList { get; set; }
        object MainIconList { get; set; }
        int get_CommandID(int Index);
    }
}
