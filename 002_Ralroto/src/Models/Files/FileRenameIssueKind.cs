/*
 * Problems a file rename can run into, from invalid names to name clashes between files.
 */
namespace ralroto.Models.Files
{
    internal enum FileRenameIssueKind
    {
        EmptyName,
        ForbiddenCharacters,
        ReservedName,
        EdgeCharacters,
        PathTooLong,
        TargetFileExists,
        SameFileDifferentNames,
        DifferentFilesSameName,
        SameAssemblyAndPartName
    }
}
