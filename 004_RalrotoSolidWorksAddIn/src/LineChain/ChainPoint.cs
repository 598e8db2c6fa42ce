/*
 * Holds a 2D point and tests nearness inclusively by comparing squared distance with squared
 * tolerance: (0,0) and (3,4) with tolerance 5 give 25 <= 25, so they are near.
 */
namespace Ralroto.SolidWorksAddIn.LineChain
{
    internal struct ChainPoint
    {
        public ChainPoint(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }

        public bool IsNear(ChainPoint other, double tolerance)
        {
            var dx = X - other.X;
            var dy = Y - other.Y;
            return dx * dx + dy * dy <= tolerance * tolerance;
        }
    }
}
