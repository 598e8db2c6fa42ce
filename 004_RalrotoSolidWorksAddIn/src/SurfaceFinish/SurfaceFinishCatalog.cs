namespace Ralroto.SolidWorksAddIn.SurfaceFinish
{
    internal static class SurfaceFinishCatalog
    {
        /// <summary>
        /// The Ra series of ISO 1302, smoothest first. One instance per grade: the window finds the
        /// row being placed by reference.
        /// </summary>
        public static readonly SurfaceFinishGrade[] Grades =
        {
            new SurfaceFinishGrade("Ra0025", 0.025),
            new SurfaceFinishGrade("Ra005", 0.05),
            new SurfaceFinishGrade("Ra01", 0.1),
            new SurfaceFinishGrade("Ra02", 0.2),
            new SurfaceFinishGrade("Ra04", 0.4),
            new SurfaceFinishGrade("Ra08", 0.8),
            new SurfaceFinishGrade("Ra16", 1.6),
            new SurfaceFinishGrade("Ra32", 3.2),
            new SurfaceFinishGrade("Ra63", 6.3),
            new SurfaceFinishGrade("Ra125", 12.5),
            new SurfaceFinishGrade("Ra25", 25),
            new SurfaceFinishGrade("Ra50", 50)
        };

        /// <summary>
        /// Lay keys with their codes; None (0) keeps the symbol's own lay.
        /// </summary>
        public static readonly string[] LayKeys =
        {
            "None", "Parallel", "Perpendicular", "Crossed", "Multidirectional", "Circular", "Radial", "Particulate"
        };
    }
}
