/*
 * Computes the right-hand (positive X) points of a bore ring lug that ends in a tip arc and meets
 * the inner rim through a root fillet. The builders mirror these points for the left lug.
 * SetDesignShape first places the inner edge end and the tip center. It then finds the fillet
 * center as an intersection of two circles around the rim center and the tip center, derives both
 * tangent points and validates the result. Each step reads values the previous one stored. Each
 * failed check throws ArgumentException with a BORETAPERED code.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// The bore thin sector with tapered lugs: each lug's inner edge ends in
    /// a tip arc, and a root fillet tangent to both that tip arc and the
    /// inner rim joins the lug to the rim. The geometry is rejected when the
    /// fillet cannot reach the rim, climbs too high, or cuts into the lug.
    /// </summary>
    internal sealed class BoreRetainingRingTaperedGeometry : BoreRetainingRingGeometry
    {
        /// <summary>
        /// The tip radius is this share of LugRadialWidth. For example, a width of 4 gives a tip
        /// radius of 1 and an inner edge length of 3.
        /// </summary>
        private const double LugTipRadiusFactor = 0.25;
        /// <summary>
        /// The rim tangent point must stay below InnerCenterY plus this fraction of InnerRadius.
        /// </summary>
        private const double RootClimbFactor = 0.5;

        public override ShaftRetainingRingDesign Design
        {
            get { return ShaftRetainingRingDesign.Tapered; }
        }

        protected override double TopSectionFactor
        {
            get { return 1.0; }
        }

        public double LugTipRadius
        {
            get { return LugTipRadiusFactor * LugRadialWidth; }
        }

        public double LugInnerEdgeLength
        {
            get { return LugRadialWidth - LugTipRadius; }
        }

        public double EdgeEndX { get; private set; }
        public double EdgeEndY { get; private set; }
        public double TipCenterX { get; private set; }
        public double TipCenterY { get; private set; }
        public double RootCenterX { get; private set; }
        public double RootCenterY { get; private set; }
        public double TipTangentX { get; private set; }
        public double TipTangentY { get; private set; }
        public double RimTangentX { get; private set; }
        public double RimTangentY { get; private set; }

        protected override void SetDesignShape()
        {
            SetLugEdge();

            double tipToCenterX = TipCenterX;
            double tipToCenterY = TipCenterY - InnerCenterY;
            double tipToCenter = System.Math.Sqrt(
                tipToCenterX * tipToCenterX + tipToCenterY * tipToCenterY);
            // The fillet sits inside the rim and touches it, so its center lies InnerRadius −
            // LugRootRadius from the rim center (0, InnerCenterY).
            double rimToRoot = InnerRadius - LugRootRadius;
            // The fillet touches the tip arc from outside, so the centers are the sum of the two
            // radii apart.
            double tipToRoot = LugTipRadius + LugRootRadius;

            // The two center circles meet only when their distance lies between the difference and
            // the sum of their radii. Outside that range no fillet can touch both.
            if (tipToCenter > rimToRoot + tipToRoot || tipToCenter < System.Math.Abs(rimToRoot - tipToRoot))
            {
                throw new System.ArgumentException(
                    "[BORETAPERED-001] The lug root fillet cannot reach the ring rim.");
            }

            // For example, with distance 5, rimToRoot 4 and tipToRoot 3, the chord foot lies 3.2
            // along the line to the tip center and the off-line height is sqrt(16 − 10.24) = 2.4.
            // Max(…, 0) keeps rounding from producing a negative root.
            double alongTipDirection = (tipToCenter * tipToCenter + rimToRoot * rimToRoot
                - tipToRoot * tipToRoot) / (2 * tipToCenter);
            double offTipDirection = System.Math.Sqrt(System.Math.Max(
                rimToRoot * rimToRoot - alongTipDirection * alongTipDirection, 0));
            double unitTipX = tipToCenterX / tipToCenter;
            double unitTipY = tipToCenterY / tipToCenter;

            // Takes the intersection on the left of the rim-center-to-tip direction, rotated by
            // (−uy, ux). With a tip center at (5, InnerCenterY), this gives a root center at (3.2,
            // InnerCenterY + 2.4).
            RootCenterX = alongTipDirection * unitTipX - offTipDirection * unitTipY;
            RootCenterY = InnerCenterY + alongTipDirection * unitTipY
                + offTipDirection * unitTipX;

            SetTangentPoints(rimToRoot, tipToRoot);
            ValidateLug();
        }

        /// <summary>
        /// Both points come from GetLugPoint at length LugInnerEdgeLength. The tip center call
        /// shifts the second argument by LugTipRadius.
        /// </summary>
        private void SetLugEdge()
        {
            double cornerAngle = -(OuterRadius - LugRadialWidth);
            double[] edgeEnd = GetLugPoint(LugInnerEdgeLength, cornerAngle);
            double[] tipCenter = GetLugPoint(LugInnerEdgeLength, cornerAngle - LugTipRadius);

            EdgeEndX = edgeEnd[0];
            EdgeEndY = edgeEnd[1];
            TipCenterX = tipCenter[0];
            TipCenterY = tipCenter[1];
        }

        /// <summary>
        /// The tip contact lies on the line to the root center, LugTipRadius from the tip center.
        /// The rim contact lies on the ray from the rim center through the root center, at
        /// InnerRadius. For example, with InnerRadius 5, LugRootRadius 1, LugTipRadius 2 and tip
        /// center (5, Cy), the tip contact is (3.8, Cy + 1.6) and the rim contact is (4, Cy + 3).
        /// </summary>
        private void SetTangentPoints(double rimToRoot, double tipToRoot)
        {
            TipTangentX = TipCenterX
                + LugTipRadius * (RootCenterX - TipCenterX) / tipToRoot;
            TipTangentY = TipCenterY
                + LugTipRadius * (RootCenterY - TipCenterY) / tipToRoot;
            RimTangentX = InnerRadius * RootCenterX / rimToRoot;
            RimTangentY = InnerCenterY + InnerRadius
                * (RootCenterY - InnerCenterY) / rimToRoot;
        }

        private void ValidateLug()
        {
            if (!IsInsideInnerCircle(InnerCornerX, InnerCornerY))
            {
                throw new System.ArgumentException(
                    "[BORETAPERED-002] The lug does not reach inside the ring rim.");
            }

            // With InnerRadius 5, the limit is InnerCenterY + 2.5, so the rim contact at Cy + 3
            // from the example above is rejected here.
            if (RimTangentX <= 0 || RimTangentY >= InnerCenterY + RootClimbFactor * InnerRadius)
            {
                throw new System.ArgumentException(
                    "[BORETAPERED-003] The lug root fillet climbs too high up the rim.");
            }

            if (!IsTipTangentPastEdgeEnd())
            {
                throw new System.ArgumentException(
                    "[BORETAPERED-004] The lug root fillet cuts into the lug inner edge.");
            }

            ValidateRootAndHole(RootCenterX, RootCenterY);
        }

        /// <summary>
        /// Z of the cross product from the tip-contact radius to the edge-end radius. A positive
        /// value means the edge end lies counterclockwise of the contact around the tip center,
        /// within half a turn.
        /// </summary>
        private bool IsTipTangentPastEdgeEnd()
        {
            double edgeInX = TipTangentX - TipCenterX;
            double edgeInY = TipTangentY - TipCenterY;
            double pastTipX = EdgeEndX - TipCenterX;
            double pastTipY = EdgeEndY - TipCenterY;
            return edgeInX * pastTipY - edgeInY * pastTipX > 0;
        }
    }
}
