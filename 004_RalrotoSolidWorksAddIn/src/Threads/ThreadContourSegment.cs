namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// One segment of an open thread profile contour.
    /// </summary>
    internal sealed class ThreadContourSegment
    {
        /// <summary>
        /// Private so that every segment is built through CreateLine or CreateArc, which keep IsArc
        /// consistent with Center.
        /// </summary>
        private ThreadContourSegment(ThreadProfilePoint start, ThreadProfilePoint end, ThreadProfilePoint center, bool isArc)
        {
            Start = start;
            End = end;
            Center = center;
            IsArc = isArc;
        }

        /// <summary>
        /// Start of the segment.
        /// </summary>
        public ThreadProfilePoint Start { get; }

        /// <summary>
        /// End of the segment.
        /// </summary>
        public ThreadProfilePoint End { get; }

        /// <summary>
        /// Arc center; meaningful only when <see cref="IsArc" /> is true.
        /// </summary>
        public ThreadProfilePoint Center { get; }

        /// <summary>
        /// True when the segment is a circular arc; false when it is a line.
        /// </summary>
        public bool IsArc { get; }

        /// <summary>
        /// Creates a line segment between two points.
        /// </summary>
        public static ThreadContourSegment CreateLine(ThreadProfilePoint start, ThreadProfilePoint end)
        {
            // A line has no center, so Center holds the default value, which must not be read as a
            // point.
            return new ThreadContourSegment(start, end, default(ThreadProfilePoint), false);
        }

        /// <summary>
        /// Creates an arc segment between two points about the given center.
        /// </summary>
        public static ThreadContourSegment CreateArc(ThreadProfilePoint start, ThreadProfilePoint end, ThreadProfilePoint center)
        {
            return new ThreadContourSegment(start, end, center, true);
        }
    }
}
