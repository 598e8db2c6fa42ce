namespace Ralroto.SolidWorksAddIn.PartViews
{
    /// <summary>
    /// Describes the result of automatic layout.
    /// </summary>
    internal sealed class PartViewLayoutReport
    {
        public int Created { get; set; }

        public int Placed { get; set; }

        /// <summary>
        /// Negative when Placed exceeds Created; for example 5 created and 3 placed leaves 2.
        /// </summary>
        public int Remaining => Created - Placed;
    }
}
