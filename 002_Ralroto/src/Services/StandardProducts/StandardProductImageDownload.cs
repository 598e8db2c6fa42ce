using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.StandardProducts
{
    // Downloads public standard-product drawings without exposing UI-owned HTTP clients.
    internal delegate Task<StandardProductApiResult<byte[]>> StandardProductImageDownload(
        string imageUrl,
        CancellationToken cancellationToken);
}
