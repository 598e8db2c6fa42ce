/*
 * Sync states a component number can have, starting from none.
 */
namespace ralroto.Models.ComponentNumbers;

internal enum ComponentNumberSyncState
{
    None,
    Registered,
    Unbound,
    Conflict
}
