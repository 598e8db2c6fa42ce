/*
 * Holds the two O-ring sizes read from product parameters and derives the radii and dimension
 * label positions that the O-ring sketch uses. Positions are sketch coordinates, with X radial and
 * Y axial.
 */
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class ORingGeometry
    {
        /// <summary>
        /// Vertical spacing, in cross-section diameters, between the stacked diameter labels: inner
        /// at 1, centerline at 1.75, outer at 2.5.
        /// </summary>
        private const double ReferenceLabelStep = 0.75;

        public double InnerDiameter { get; private set; }
        public double CrossSectionDiameter { get; private set; }
        public double SectionRadius { get { return CrossSectionDiameter / 2; } }
        /// <summary>
        /// Example: inner diameter 0.02 and cross-section 0.003 give section center radius 0.0115,
        /// bore radius 0.01 and outer radius 0.013.
        /// </summary>
        public double SectionCenterRadius { get { return (InnerDiameter + CrossSectionDiameter) / 2; } }
        public double BoreRadius { get { return InnerDiameter / 2; } }
        public double OuterRadius { get { return BoreRadius + CrossSectionDiameter; } }

        public double[] GetCrossSectionLabel()
        {
            // Places the d2 label one cross-section diameter beyond the section center and one
            // below the axis line.
            return new[] { SectionCenterRadius + CrossSectionDiameter, -CrossSectionDiameter, 0 };
        }

        public double[] GetInnerDiameterLabel()
        {
            return new[] { BoreRadius / 2, CrossSectionDiameter, 0 };
        }

        public double[] GetCenterlineDiameterLabel()
        {
            return new[] { SectionCenterRadius / 2, CrossSectionDiameter * (1 + ReferenceLabelStep), 0 };
        }

        public double[] GetOuterDiameterLabel()
        {
            return new[] { OuterRadius / 2, CrossSectionDiameter * (1 + 2 * ReferenceLabelStep), 0 };
        }

        public static ORingGeometry Create(StandardProductParameters parameters)
        {
            var values = StandardPartDimensions.Read(parameters,
                "inner_diameter", "cross_section_diameter");
            return new ORingGeometry
            {
                InnerDiameter = values["inner_diameter"],
                CrossSectionDiameter = values["cross_section_diameter"]
            };
        }
    }
}
