/*
 * Computes 2D cutting outlines for a cross recess from its span and depth: a wing trapezoid, a
 * tick trapezoid and a cone triangle. Each is an array of [x, y] points, where x runs along the
 * depth from the surface (x = 0) to the bottom (x = Depth) and y runs across the span. All sizes
 * are fixed ratios of Span or Depth, and TypeZ changes the wing bottom width and turns ticks on.
 * Each outline starts CutOverrun before the surface, with its sides extended on the same slope.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class CrossRecessGeometry
    {
        private const double WingWidthRatio = 0.2;
        private const double TypeZBottomSpanRatio = 0.55;
        private const double CutOverrunRatio = 0.10;
        private const double ConeDiameterRatio = 0.45;
        private const double TickSpanRatio = 0.8;
        private const double TickBottomSpanRatio = 0.5;
        private const double TickDepthRatio = 0.35;
        private const double TickWidthRatio = 0.06;

        public CrossRecessType RecessType { get; private set; }

        public double Span { get; private set; }

        public double Depth { get; private set; }

        /// <summary>
        /// Rejects zero or negative span or depth; Depth is later a divisor in ConeHalfAngle,
        /// GetConeOutline and GetHalfSpanAt.
        /// </summary>
        public CrossRecessGeometry(CrossRecessType recessType, double span, double depth)
        {
            if (span <= 0 || depth <= 0)
                throw new System.ArgumentException("[XRECGEOM-003] Cross recess span and depth must be greater than zero.");

            RecessType = recessType;
            Span = span;
            Depth = depth;
        }

        public double WingWidth
        {
            get { return Span * WingWidthRatio; }
        }

        public double WingBottomSpan
        {
            // TypeZ wings end at 55% of Span at the bottom; other types end at WingWidth, e.g.
            // span 4 gives a 0.8 bottom.
            get
            {
                return RecessType == CrossRecessType.TypeZ
                    ? Span * TypeZBottomSpanRatio
                    : WingWidth;
            }
        }

        public double CutOverrun
        {
            get { return Depth * CutOverrunRatio; }
        }

        public double ConeRadius
        {
            get { return Span * ConeDiameterRatio / 2; }
        }

        public double ConeHalfAngle
        {
            get { return System.Math.Atan(ConeRadius / Depth); }
        }

        public bool HasTicks
        {
            get { return RecessType == CrossRecessType.TypeZ; }
        }

        public double TickSpan
        {
            get { return Span * TickSpanRatio; }
        }

        public double TickBottomSpan
        {
            get { return Span * TickBottomSpanRatio; }
        }

        public double TickDepth
        {
            get { return Depth * TickDepthRatio; }
        }

        public double TickWidth
        {
            get { return Span * TickWidthRatio; }
        }

        public double[][] GetWingOutline()
        {
            return GetTrapezoid(Span, WingBottomSpan, Depth);
        }

        public double[][] GetTickOutline()
        {
            return GetTrapezoid(TickSpan, TickBottomSpan, TickDepth);
        }

        public double[][] GetConeOutline()
        {
            double overrun = CutOverrun;
            // Extends the cone side from its apex at (Depth, 0) back to x = -overrun: span 4 and
            // depth 2 give ConeRadius 0.9 and overrun 0.2, so 0.9 * 2.2 / 2 = 0.99, and the side
            // still crosses x = 0 at y = ConeRadius.
            double entrySpan = ConeRadius * (Depth + overrun) / Depth;
            return new[]
            {
                new[] { -overrun, 0d },
                new[] { Depth, 0d },
                new[] { -overrun, entrySpan }
            };
        }

        private double[][] GetTrapezoid(double topSpan, double bottomSpan, double depth)
        {
            double overrun = CutOverrun;
            // Span 4, depth 2, non-TypeZ wing: bottom span 0.8, overrun 0.2, entry half span 2 +
            // 1.6 * 0.2 / 2 = 2.16, giving (-0.2, 2.16), (2, 0.4), (2, -0.4), (-0.2, -2.16) in
            // order around the trapezoid.
            double entrySpan = GetHalfSpanAt(-overrun, topSpan, bottomSpan, depth);
            double bottomHalfSpan = bottomSpan / 2;
            return new[]
            {
                new[] { -overrun, entrySpan },
                new[] { depth, bottomHalfSpan },
                new[] { depth, -bottomHalfSpan },
                new[] { -overrun, -entrySpan }
            };
        }

        /// <summary>
        /// Linear interpolation of the half width from topSpan / 2 at x = 0 to bottomSpan / 2 at x
        /// = depth; an x outside that range extrapolates, which is how the negative overrun
        /// position widens the entry.
        /// </summary>
        internal static double GetHalfSpanAt(double x, double topSpan, double bottomSpan, double depth)
        {
            double topHalfSpan = topSpan / 2;
            return topHalfSpan - (topHalfSpan - bottomSpan / 2) * x / depth;
        }
    }
}
