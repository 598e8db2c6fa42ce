/*
 * Orders paths by their file-name part alone, ignoring folders; OrderBy is stable, so equal names
 * keep their input order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ralroto.Services
{
    internal static class FilePathSortService
    {
        public static List<string> SortByFileName(IEnumerable<string> filePaths)
        {
            return filePaths.OrderBy(filePath => Path.GetFileName(filePath)).ToList();
        }
    }
}
