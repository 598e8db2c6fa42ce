/*
 * Computes the sketch coordinates of the stepped ring outline. The outline has a back sector of
 * radius BackRadius at the top, a thin rim around a centre raised by OuterCenterOffset, and two
 * lugs at the bottom joined to the rim by root fillets. Points that depend only on the inherited
 * dimensions are computed properties. SetDesignShape solves the root fillet centre and its rim
 * tangent point and stores them. ValidateLug then rejects proportions that leave no straight far
 * edge, no material at the inner edge, or an assembly hole breaking out of the lug.
 */
using System;
namespace ralroto.Services.SolidWorks3DModelsGenerator {
    internal sealed class ShaftRetainingRingSteppedGeometry : ShaftRetainingRingGeometry {
        /// <summary>
        /// The back sector spans 30 degrees on each side of the y axis, so StepX is half of
        /// BackRadius and BackSectorWidth equals BackRadius. With BackRadius 12, StepX is 6 and
        /// StepTopY is about 10.39.
        /// </summary>
        private const double BackSectorHalfAngleDegrees = 30.0;
        public override ShaftRetainingRingDesign Design {
            get { return ShaftRetainingRingDesign.Stepped; }
        }
        protected override double TopSectionFactor {
            get { return 2.0 / 3.0; }
        }
        public double BackRadius {
            get { return InnerRadius + BackWidth; }
        }
        private static double BackSectorHalfAngle {
            get { return BackSectorHalfAngleDegrees * Math.PI / 180.0; }
        }
        public double StepX {
            get { return BackRadius * Math.Sin(BackSectorHalfAngle); }
        }
        public double BackSectorWidth {
            get { return 2.0 * StepX; }
        }
        public double StepTopY {
            get { return BackRadius * Math.Cos(BackSectorHalfAngle); }
        }
        /// <summary>
        /// Height at which the vertical step line x = StepX meets the upper half of the rim circle
        /// centred at (0, OuterCenterOffset). With OuterRadius 10.5, offset 0.5 and StepX 6, this
        /// gives 0.5 + sqrt(110.25 - 36), about 9.12.
        /// </summary>
        public double StepBottomY {
            get {
                double outerSquared = OuterRadius * OuterRadius;
                return OuterCenterOffset + Math.Sqrt(
                    outerSquared - StepX * StepX
                );
            }
        }
        public double LugOuterRadius {
            get { return InnerRadius + LugRadialWidth; }
        }
        /// <summary>
        /// The negative roots put GapCornerY and FarCornerY where the vertical lines x = HalfGap
        /// and x = LugFarX cut the lower half of the lug outer circle, which is centred at the
        /// origin.
        /// </summary>
        public double GapCornerY {
            get {
                double lugOuterSquared = LugOuterRadius * LugOuterRadius;
                return -Math.Sqrt(lugOuterSquared - HalfGap * HalfGap);
            }
        }
        public double FarCornerY {
            get {
                double lugOuterSquared = LugOuterRadius * LugOuterRadius;
                return -Math.Sqrt(lugOuterSquared - LugFarX * LugFarX);
            }
        }
        public double RootCenterX { get; private set; }
        public double RootCenterY { get; private set; }
        public double RimTangentX { get; private set; }
        public double RimTangentY { get; private set; }
        protected override void SetDesignShape() {
            // The fillet is tangent to the vertical far edge, so its centre lies at x = LugFarX +
            // LugRootRadius. It is also externally tangent to the rim, so the centre lies
            // OuterRadius + LugRootRadius from the rim centre. This guard keeps that x below the
            // centre distance, which keeps the square root argument positive. For example,
            // OuterRadius 10, LugRootRadius 1, LugFarX 8 and offset 0.5 give RootCenterY = 0.5 -
            // sqrt(121 - 81), about -5.82; the lower root is taken.
            if (LugFarX >= OuterRadius) {
                throw new ArgumentException(
                    "[RINGSTEPPED-001] The lug is wider than the thin rim allows for the stepped design."
                );
            }
            double rootToCenter = OuterRadius + LugRootRadius;
            RootCenterX = LugFarX + LugRootRadius;
            RootCenterY = OuterCenterOffset - Math.Sqrt(
                rootToCenter * rootToCenter - RootCenterX * RootCenterX
            );
            // The rim tangent point lies on the line joining the two centres, OuterRadius from the
            // rim centre; in the example above it is about (8.18, -5.25).
            RimTangentX = OuterRadius * RootCenterX / rootToCenter;
            RimTangentY = OuterCenterOffset + OuterRadius *
                (RootCenterY - OuterCenterOffset) / rootToCenter;
            ValidateLug();
        }
        private void ValidateLug() {
            // The far edge is drawn from FarCornerY up to RootCenterY, so it needs positive
            // length.
            if (RootCenterY <= FarCornerY) {
                throw new ArgumentException(
                    "[RINGSTEPPED-002] The lug root fillet leaves no straight far edge."
                );
            }
            // The distance from the origin to the fillet centre, minus the fillet radius, is the
            // fillet's nearest approach to the origin; it must stay outside InnerRadius.
            if (Math.Sqrt(
                RootCenterX * RootCenterX + RootCenterY * RootCenterY
            ) - LugRootRadius <= InnerRadius) {
                throw new ArgumentException(
                    "[RINGSTEPPED-003] The lug root fillet leaves no material at the inner edge."
                );
            }
            if (!IsHoleClearOfRoot(RootCenterX, RootCenterY)) {
                throw new ArgumentException(
                    "[RINGSTEPPED-004] The assembly hole breaks through the lug side."
                );
            }
            // holeReach is how far the lug outer circle reaches below the origin at the hole's x.
            // The hole's lowest point, HoleCenterY - HoleRadius, must stay above -holeReach.
            double holeReach = Math.Sqrt(
                LugOuterRadius * LugOuterRadius - HoleCenterX * HoleCenterX
            );
            if (HoleCenterY - HoleRadius + holeReach <= 0.0) {
                throw new ArgumentException(
                    "[RINGSTEPPED-005] The assembly hole breaks through the lug bottom."
                );
            }
        }
    }
}
