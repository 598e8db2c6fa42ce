/*
 * Four packaging scopes that widen from models alone to an entire folder.
 */
using System.IO.Compression;

namespace Ralroto.SolidWorksAddIn.ProjectPackaging
{
    internal enum ProjectPackageMode
    {
        ModelsOnly,
        IncludeDrawings,
        IncludeMatchingFiles,
        EntireFolder
    }
}
