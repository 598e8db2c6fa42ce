// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface Configuration
    {
        bool ApplyDisplayState(string DisplayStateName);
        object GetDisplayStateProperties(string DisplayStateName);
        object GetDisplayStates();
        Component2 GetRootComponent3(bool Resolve);
        string Name { get; set; }
    }
}
