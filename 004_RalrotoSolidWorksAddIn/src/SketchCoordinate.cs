/*
 * Holds the X and Y of one sketch point, set only through its constructor.
 */
namespace Ralroto.SolidWorksAddIn
{
    internal struct SketchCoordinate
    {
        public SketchCoordinate(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; private set; }

        public double Y { get; private set; }
    }
}
