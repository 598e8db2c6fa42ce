// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    public interface Dimension
    {
        double Value
        {
            get;
            set;
        }

        double SystemValue
        {
            get;
            set;
        }

        string Name
        {
            get;
            set;
        }

        string FullName
        {
            get;
        }

        int DrivenState
        {
            get;
            set;
        }
        int GetType();

        int SetSystemValue3(
            double NewValue,
            int WhichConfigurations,
            object Config_names);
    }
}
