/*
 * Holds a parallel block's length, width and height read from product parameters, and computes
 * two-coordinate label positions for the length and height dimensions.
 */
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class ParallelBlockGeometry
    {
        public double Length { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }

        /// <summary>
        /// The length label sits at x 0, half the height plus an offset up; the height label is
        /// placed the same way along X, at half the length plus the offset. Both use one offset
        /// derived from length and height.
        /// </summary>
        public double[] GetLengthLabel()
        {
            return new[] { 0, Height / 2 + GetLabelOffset() };
        }

        public double[] GetHeightLabel()
        {
            return new[] { Length / 2 + GetLabelOffset(), 0 };
        }

        private double GetLabelOffset()
        {
            return SketchDefinitionTools.GetLabelOffset(Length, Height);
        }

        public static ParallelBlockGeometry Create(StandardProductParameters parameters)
        {
            var values = StandardPartDimensions.Read(parameters, "length", "width", "height");
            return new ParallelBlockGeometry
            {
                Length = values["length"],
                Width = values["width"],
                Height = values["height"]
            };
        }
    }
}
