using System.IO;
using System.IO.Compression;
using System.Threading;

namespace ralroto.Services.AddIns
{
    /// <summary>
    /// Unpacks a store package (zip) into a folder; the manifest stands at the package root.
    /// </summary>
    internal static class AddInPackageExtractor
    {
        public static void Extract(string packagePath, string targetFolder, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // ExtractToDirectory refuses entries that would land outside the target folder.
                ZipFile.ExtractToDirectory(packagePath, targetFolder);
            }
            catch (InvalidDataException exception)
            {
                throw new AddInStoreException("ADDINPKG-006", "Add-in package is not a valid zip file: " + exception.Message, exception);
            }
        }
    }
}
