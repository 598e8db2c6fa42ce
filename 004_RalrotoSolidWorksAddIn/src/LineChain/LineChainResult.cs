/*
 * Immutable outcome of a chain selection: a status and the traced link count, which the service
 * leaves at 0 unless the status is Selected.
 */
namespace Ralroto.SolidWorksAddIn.LineChain
{
    internal sealed class LineChainResult
    {
        public LineChainResult(LineChainStatus status, int lineCount)
        {
            Status = status;
            LineCount = lineCount;
        }

        public LineChainStatus Status { get; }

        public int LineCount { get; }
    }
}
