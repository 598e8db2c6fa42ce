using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.LineChain
{
    /// <summary>
    /// The lines to search from, and the lines that may be joined to them.
    /// </summary>
    internal sealed class ChainLinkSet
    {
        public ChainLinkSet(IReadOnlyList<ChainLink> seeds, IReadOnlyList<ChainLink> links)
        {
            Seeds = seeds;
            Links = links;
        }

        public IReadOnlyList<ChainLink> Seeds { get; }
        public IReadOnlyList<ChainLink> Links { get; }
    }
}
