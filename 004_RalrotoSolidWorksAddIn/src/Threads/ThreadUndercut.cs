namespace Ralroto.SolidWorksAddIn.Threads
{
    // The relief groove at a thread's end: its width, diameter and corner radius, with 30 deg flanks.
    internal sealed class ThreadUndercut
    {
        public ThreadUndercut(double width, double diameter, double radius)
        {
            Width = width;
            Diameter = diameter;
            Radius = radius;
        }

        public double Width { get; }
        public double Diameter { get; }
        public double Radius { get; }
        /// <summary>
        /// The groove's flank angle in degrees, the same for every undercut.
        /// </summary>
        public const double FlankAngle = 30;
    }
}
