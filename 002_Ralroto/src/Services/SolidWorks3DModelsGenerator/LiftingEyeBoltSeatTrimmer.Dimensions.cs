/*
 * Dimensions the seat trim rectangle: CutOverrun on the first horizontal side and SeatTrimWidth on
 * the first vertical side. The text positions are offset by multiples of extent so they sit
 * outside the rectangle.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static partial class LiftingEyeBoltSeatTrimmer
    {
        private static void AddCutSketchDimensions(
            ModelDoc2 model,
            RectangleSketch rectangle,
            double extent)
        {
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                rectangle.HorizontalSides[0],
                true,
                extent / 2d,
                -extent * 1.2,
                "CutOverrun");
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                rectangle.VerticalSides[0],
                false,
                extent * 1.2,
                0d,
                "SeatTrimWidth");
        }
    }
}
