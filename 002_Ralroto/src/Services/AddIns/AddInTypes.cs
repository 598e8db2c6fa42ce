/*
 * Runtime states of an add-in, and the contract for downloading a store item's package to a file
 * path with cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace ralroto.Services.AddIns
{
    internal enum AddInRuntimeState
    {
        Connected,
        Disconnected,
        Failed
    }

    internal interface IAddInPackageDownloader
    {
        Task DownloadAsync(Models.AddIns.AddInStoreItem item, string filePath, CancellationToken cancellationToken);
    }
}
