/*
 * File property actions, plus the status strings reported for each property, from added to failed.
 */
namespace ralroto.Models.SolidWorks;

internal enum FilePropertyAction
{
    List,
    Set,
    Rename,
    Delete,
    Clear
}

internal static class FilePropertyStatus
{
    public const string Added = "added";
    public const string Updated = "updated";
    public const string Renamed = "renamed";
    public const string Deleted = "deleted";
    public const string Cleared = "cleared";
    public const string Unchanged = "unchanged";
    public const string Failed = "failed";
}
