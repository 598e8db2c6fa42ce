/*
 * Why connecting to SolidWorks failed, with None when nothing failed.
 */
namespace ralroto.Models.SolidWorks;

internal enum SolidWorksConnectionFailureReason
{
    None,
    MultipleInstances,
    ExecutableNotFound,
    ApplicationStartFailed,
    ApiUnavailable,
    AccessDenied,
    InteropMismatch
}
