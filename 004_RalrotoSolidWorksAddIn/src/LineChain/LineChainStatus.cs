namespace Ralroto.SolidWorksAddIn.LineChain
{
    internal enum LineChainStatus
    {
        /// <summary>Nothing in the selection was a line.</summary>
        NoLineSelected,
        /// <summary>
        /// A selection held a line, but it could not be resolved to a line chain.
        /// </summary>
        LineNotFound,
        Selected
    }
}
