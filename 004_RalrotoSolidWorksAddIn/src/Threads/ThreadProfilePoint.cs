/*
 * Immutable section coordinate: AlongAxis is the position on the thread axis, and Depth is the
 * distance below the crest line.
 */
namespace Ralroto.SolidWorksAddIn.Threads
{
    internal struct ThreadProfilePoint
    {
        public ThreadProfilePoint(double alongAxis, double depth)
        {
            AlongAxis = alongAxis;
            Depth = depth;
        }

        public double AlongAxis { get; }

        public double Depth { get; }
    }
}
