/*
 * Declares three enums: outcomes of picking an open assembly, an add-in install or uninstall
 * choice, and a document version status.
 */
namespace ralroto.Services.SolidWorks
{
    internal enum OpenAssemblySelectionStatus
    {
        NoOpenDocuments,
        NoOpenAssemblies,
        AutomaticSelection,
        SelectionRequired,
        Failed
    }

    internal enum SolidWorksAddInMachineOperation
    {
        None,
        Install,
        Uninstall
    }

    internal enum SolidWorksDocumentVersionStatus
    {
        Unknown,
        Current,
        Previous,
        Future
    }
}
