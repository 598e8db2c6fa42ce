/*
 * Outcomes of installing, loading or unloading the SolidWorks add-in.
 */
namespace ralroto.Models.SolidWorks;

internal enum SolidWorksAddInOperationStatus
{
    Installed,
    InstalledAndLoaded,
    Uninstalled,
    PayloadMissing,
    MachineRegistrationFailed,
    InstallFailed,
    LoadFailed,
    UnloadFailed
}
