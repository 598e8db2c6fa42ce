// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface CommandManager
    {
        CommandTab AddCommandTab(int DocumentType, string Title);
        CommandGroup CreateCommandGroup2(int UserId, string Title, string ToolTip, string Hint, int Position, bool IgnorePreviousVersion, ref int Errors);
        CommandTab GetCommandTab(int DocumentType, string Title);
        bool RemoveCommandGroup(int UserId);
        bool RemoveCommandTab(CommandTab Tab);
    }
}
