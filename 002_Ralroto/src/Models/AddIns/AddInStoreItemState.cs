/*
 * Install states that an add-in store item can be in.
 */
namespace ralroto.Models.AddIns
{
    internal enum AddInStoreItemState
    {
        NotInstalled,
        UpdateAvailable,
        Installed
    }
}
