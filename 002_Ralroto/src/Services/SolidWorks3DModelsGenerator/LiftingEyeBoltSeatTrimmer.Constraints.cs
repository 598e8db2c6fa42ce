/*
 * Adds the relations for the seat trim rectangle. Its corners are joined end to start around the
 * perimeter, its sides are set horizontal or vertical, and the midpoint of the seat side is placed
 * on the origin.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static partial class LiftingEyeBoltSeatTrimmer
    {
        private static void AddCutSketchRelations(ModelDoc2 model, RectangleSketch rectangle)
        {
            SketchSegment[] perimeter = GetSidesInOrder(rectangle);

            // The modulo wraps the last side back to the first: with four sides, index 3 joins the
            // end of side 3 to the start of side 0.
            for (int index = 0; index < perimeter.Length; index++)
            {
                SketchConstraintBuilder.AddCoincidentRelation(
                    model,
                    SketchConstraintBuilder.GetSegmentPoint(perimeter[index], false),
                    SketchConstraintBuilder.GetSegmentPoint(
                        perimeter[(index + 1) % perimeter.Length],
                        true));
            }

            foreach (SketchSegment segment in rectangle.HorizontalSides)
            {
                SketchConstraintBuilder.AddSegmentRelation(model, segment, "sgHORIZONTAL2D");
            }

            foreach (SketchSegment segment in rectangle.VerticalSides)
            {
                SketchConstraintBuilder.AddSegmentRelation(model, segment, "sgVERTICAL2D");
            }

            SketchDefinitionTools.AddOriginMidpointRelation(model, GetSeatSide(rectangle));
        }

        /// <summary>
        /// The coincident loop treats this order as the walk around the rectangle, so each entry's
        /// end meets the next entry's start.
        /// </summary>
        private static SketchSegment[] GetSidesInOrder(RectangleSketch rectangle)
        {
            return new[]
            {
                rectangle.HorizontalSides[0],
                rectangle.VerticalSides[0],
                rectangle.HorizontalSides[1],
                rectangle.VerticalSides[1],
            };
        }

        /// <summary>
        /// The second vertical side is taken as the seat side, and its midpoint goes on the origin.
        /// </summary>
        private static SketchSegment GetSeatSide(RectangleSketch rectangle)
        {
            return rectangle.VerticalSides[1];
        }
    }
}
