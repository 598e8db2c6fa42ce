// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swComponentIdentifier_e
    {
        swComponentIdentifier_None,
        swComponentIdentifier_PhysicalProductTitle,
        swComponentIdentifier_ComponentName,
        swComponentIdentifier_ComponentDescription,
        swComponentIdentifier_EnterpriseItemNumber,
        swComponentIdentifier_PhysicalProductDescription,
        swComponentIdentifier_ConfigurationName,
        swComponentIdentifier_ConfigurationDescription,
        swComponentIdentifier_DisplayStateName,
        swComponentIdentifier_FileTitle,
        swComponentIdentifier_PLMRevision,
    }
}
