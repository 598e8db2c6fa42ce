/*
 * Contracts for reading a file's dependencies as strings, and for setting a reader up
 * asynchronously with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ralroto.Services.FileExplorer
{
    internal interface IFileDependencyReader
    {
        string[] Read(string path);
    }

    internal interface IFileDependencyReaderInitializer
    {
        Task InitializeAsync(CancellationToken cancellation);
    }
}
