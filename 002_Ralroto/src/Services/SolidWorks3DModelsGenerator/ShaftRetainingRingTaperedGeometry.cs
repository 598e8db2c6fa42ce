/*
 * Derives the tapered lug shape: a rounded tip of radius LugTipRadius at the lug's bottom far
 * corner, and a root fillet tangent to both the tip and the rim. SetDesignShape places the root
 * fillet centre where two circles, drawn around the rim centre and the tip centre, intersect. It
 * then computes both tangent points from that centre. ValidateLug rejects results that miss the
 * lower right rim, cut into the inner edge or run into the assembly hole.
 */
using System;
namespace ralroto.Services.SolidWorks3DModelsGenerator {
    internal sealed class ShaftRetainingRingTaperedGeometry : ShaftRetainingRingGeometry {
        private const double LugTipRadiusFactor = 0.25;
        public override ShaftRetainingRingDesign Design {
            get { return ShaftRetainingRingDesign.Tapered; }
        }
        protected override double TopSectionFactor {
            get { return 1.0; }
        }
        public double LugTipRadius {
            get { return LugTipRadiusFactor * LugRadialWidth; }
        }
        public double LugBottomDepth {
            get { return InnerCornerHeight + LugRadialWidth; }
        }
        public double LugBottomLength {
            get { return LugWidth - LugTipRadius; }
        }
        /// <summary>
        /// The tip centre is inset by the tip radius from the far edge at x = LugFarX and from the
        /// lug bottom at y = -LugBottomDepth.
        /// </summary>
        public double TipCenterX {
            get { return LugFarX - LugTipRadius; }
        }
        public double TipCenterY {
            get { return -LugBottomDepth + LugTipRadius; }
        }
        public double RootCenterX { get; private set; }
        public double RootCenterY { get; private set; }
        public double TipTangentX { get; private set; }
        public double TipTangentY { get; private set; }
        public double RimTangentX { get; private set; }
        public double RimTangentY { get; private set; }
        protected override void SetDesignShape() {
            double tipX = TipCenterX;
            double dy = TipCenterY - OuterCenterOffset;
            double tipDistance = Math.Sqrt(tipX * tipX + dy * dy);
            double rimToRoot = OuterRadius + LugRootRadius;
            double tipToRoot = LugTipRadius + LugRootRadius;
            // The root centre must lie rimToRoot from the rim centre and tipToRoot from the tip
            // centre. Two circles with those radii meet only when their centre distance lies
            // between the difference and the sum of the radii.
            if (tipDistance > rimToRoot + tipToRoot ||
                tipDistance < Math.Abs(rimToRoot - tipToRoot)) {
                throw new ArgumentException(
                    "[RINGTAPERED-001] The lug root fillet cannot reach the ring rim."
                );
            }
            // proj is the distance along the rim-to-tip line to the chord through both
            // intersection points. halfChord is half that chord, clamped at zero against rounding.
            // The centre is taken on the side of the normal (-unitY, unitX). Example: a tip offset
            // of (6, -8) with rimToRoot 7 and tipToRoot 5 gives proj 6.2, halfChord about 3.25,
            // and a centre at (6.32, offset - 3.01), which is 7 and 5 from the two centres.
            double proj = (tipDistance * tipDistance + rimToRoot * rimToRoot
                - tipToRoot * tipToRoot) / (2 * tipDistance);
            double halfChord = Math.Sqrt(Math.Max(
                rimToRoot * rimToRoot - proj * proj, 0.0
            ));
            double unitX = tipX / tipDistance;
            double unitY = dy / tipDistance;
            RootCenterX = proj * unitX - halfChord * unitY;
            RootCenterY = OuterCenterOffset + proj * unitY +
                halfChord * unitX;
            SetTangentPoints(rimToRoot, tipToRoot);
            ValidateLug();
        }
        private void SetTangentPoints(double rimToRoot, double tipToRoot) {
            // Each tangent point lies on the line joining the root centre to the other circle's
            // centre, at that circle's radius from its own centre.
            TipTangentX = TipCenterX + LugTipRadius *
                (RootCenterX - TipCenterX) / tipToRoot;
            TipTangentY = TipCenterY + LugTipRadius *
                (RootCenterY - TipCenterY) / tipToRoot;
            RimTangentX = OuterRadius * RootCenterX / rimToRoot;
            RimTangentY = OuterCenterOffset + OuterRadius *
                (RootCenterY - OuterCenterOffset) / rimToRoot;
        }
        private void ValidateLug() {
            // The rim tangent point must fall right of the y axis and below the rim centre.
            if (RimTangentX <= 0.0 || RimTangentY >= OuterCenterOffset) {
                throw new ArgumentException(
                    "[RINGTAPERED-002] The lug root fillet does not land on the lower half of the rim."
                );
            }
            // The fillet's nearest approach to the origin must stay outside InnerRadius.
            if (Math.Sqrt(
                RootCenterX * RootCenterX + RootCenterY * RootCenterY
            ) - LugRootRadius <= InnerRadius) {
                throw new ArgumentException(
                    "[RINGTAPERED-003] The lug root fillet leaves no material at the inner edge."
                );
            }
            if (!IsHoleClearOfRoot(RootCenterX, RootCenterY)) {
                throw new ArgumentException(
                    "[RINGTAPERED-004] The assembly hole breaks through the lug side."
                );
            }
        }
    }
}
