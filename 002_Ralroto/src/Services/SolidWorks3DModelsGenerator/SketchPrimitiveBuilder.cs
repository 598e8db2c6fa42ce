/*
 * Draws basic sketch shapes through a SolidWorks SketchManager: circles, rectangles, closed
 * polylines, ellipses, construction lines and a regular hexagon. Each drawing call is wrapped in
 * BuildGeometry, which turns AddToDB on and DisplayWhenAdded off for the duration and then
 * restores the manager's earlier values. A creation call that yields null is turned into an
 * InvalidOperationException carrying a tagged code. The hexagon path chains three stages: drawing,
 * relations and dimensioning. It draws a construction circle and six sides, adds relations by
 * selecting entities and calling SketchAddConstraints, then adds a horizontal dimension inside
 * AddDimensions, which switches a user preference toggle off while it runs. Relations and
 * dimensions act on the current selection, so each step clears the selection before building its
 * own.
 */
using System;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class SketchPrimitiveBuilder
    {
        /// <summary>
        /// The segment is captured through a closure because BuildGeometry only takes an Action;
        /// the null check runs after the manager settings have been restored.
        /// </summary>
        public static SketchSegment CreateCircle(SketchManager sketchManager, double centerX, double centerY, double radius)
        {
            SketchSegment circle = null;
            BuildGeometry(sketchManager, delegate { circle = sketchManager.CreateCircleByRadius(centerX, centerY, 0, radius); });

            if (circle == null)
            {
                throw new InvalidOperationException("[SKETCHPRIM-001] Failed to create a sketch circle.");
            }

            return circle;
        }

        public static RectangleSketch CreateRectangle(SketchManager sketchManager, double centerX, double centerY, double width, double height)
        {
            // Corners come from the center and half sizes. For example, center (0,0) with width 4
            // and height 2 gives x from -2 to 2 and y from -1 to 1.
            double left = centerX - width / 2;
            double right = centerX + width / 2;
            double bottom = centerY - height / 2;
            double top = centerY + height / 2;
            SketchSegment bottomSide = null;
            SketchSegment rightSide = null;
            SketchSegment topSide = null;
            SketchSegment leftSide = null;

            BuildGeometry(sketchManager, delegate
            {
                // Sides are drawn counterclockwise from the bottom-left corner, so each line
                // starts where the previous one ends.
                bottomSide = sketchManager.CreateLine(left, bottom, 0, right, bottom, 0);
                rightSide = sketchManager.CreateLine(right, bottom, 0, right, top, 0);
                topSide = sketchManager.CreateLine(right, top, 0, left, top, 0);
                leftSide = sketchManager.CreateLine(left, top, 0, left, bottom, 0);
            });

            if (bottomSide == null || rightSide == null || topSide == null || leftSide == null)
            {
                throw new InvalidOperationException("[SKETCHPRIM-002] Failed to create a sketch rectangle.");
            }

            // The horizontal pair is bottom then top and the vertical pair is right then left.
            return new RectangleSketch(new SketchSegment[] { bottomSide, topSide }, new SketchSegment[] { rightSide, leftSide });
        }

        /// <summary>
        /// Each inner array is read as x at index 0 and y at index 1, with z fixed at 0. Point i
        /// joins point i+1, and the modulo wraps the last point back to the first. For example,
        /// three points give three sides forming a closed triangle.
        /// </summary>
        public static SketchSegment[] CreateClosedProfile(SketchManager sketchManager, double[][] points)
        {
            if (points == null || points.Length < 3)
            {
                throw new ArgumentException("[SKETCHPRIM-012] A closed sketch profile needs at least three points.");
            }

            SketchSegment[] sides = new SketchSegment[points.Length];
            BuildGeometry(sketchManager, delegate
            {
                for (int index = 0; index < points.Length; index++)
                {
                    double[] start = points[index];
                    double[] end = points[(index + 1) % points.Length];
                    sides[index] = sketchManager.CreateLine(start[0], start[1], 0, end[0], end[1], 0);
                    // Throwing inside the delegate still lets BuildGeometry's finally restore the
                    // manager settings. Sides already created are not removed here.
                    if (sides[index] == null)
                    {
                        throw new InvalidOperationException("[SKETCHPRIM-013] Failed to create a closed sketch profile side.");
                    }
                }
            });

            return sides;
        }

        public static SketchSegment CreateEllipse(SketchManager sketchManager, double centerX, double centerY, double majorRadius, double minorRadius)
        {
            SketchSegment ellipse = null;
            BuildGeometry(sketchManager, delegate
            {
                // The major-axis point sits straight above the center and the minor-axis point to
                // its right, so the major axis runs along Y. For example, center (0,0), major 3
                // and minor 1 pass the points (0,3) and (1,0).
                ellipse = sketchManager.CreateEllipse(
                    centerX,
                    centerY,
                    0,
                    centerX,
                    centerY + majorRadius,
                    0,
                    centerX + minorRadius,
                    centerY,
                    0);
            });

            if (ellipse == null)
            {
                throw new InvalidOperationException("[SKETCHPRIM-014] Failed to create a sketch ellipse.");
            }

            return ellipse;
        }

        /// <summary>
        /// The hexagon is centered on the sketch origin, and its across-flats width is held by a
        /// named horizontal dimension. The circle must exist before the sides so the tangent
        /// relations have something to attach to. The selection is cleared at the end so no entity
        /// stays selected for the caller.
        /// </summary>
        public static void CreateHexagon(SldWorks application, ModelDoc2 model, SketchManager sketchManager, double widthAcrossFlats, string acrossFlatsName = "")
        {
            SketchSegment inscribedCircle = CreateCircle(sketchManager, 0, 0, widthAcrossFlats / 2);
            // The circle is only a reference for tangency and centering, so it is flagged as
            // construction geometry rather than profile geometry.
            inscribedCircle.ConstructionGeometry = true;
            SketchSegment[] sides = CreateHexagonSides(sketchManager, widthAcrossFlats);

            ConstrainRegularHexagon(model, sides, inscribedCircle);
            AddAcrossFlatsDimension(application, model, sides, widthAcrossFlats, acrossFlatsName);
            model.ClearSelection2(true);
        }

        public static SketchSegment CreateConstructionLine(SketchManager sketchManager, double startX, double startY, double endX, double endY)
        {
            SketchSegment line = null;
            BuildGeometry(sketchManager, delegate { line = sketchManager.CreateLine(startX, startY, 0, endX, endY, 0); });

            if (line == null)
            {
                throw new InvalidOperationException("[SKETCHPRIM-015] Failed to create a sketch construction line.");
            }

            // The flag is set after BuildGeometry returns, on the segment it produced.
            line.ConstructionGeometry = true;
            return line;
        }

        private static SketchSegment[] CreateHexagonSides(SketchManager sketchManager, double widthAcrossFlats)
        {
            const int sideCount = 6;
            // For a regular hexagon with across-flats F, the circumradius is R = F/√3 and the
            // apothem is R·√3/2 = F/2. For example, F = 10 gives R ≈ 5.774 and an apothem of 5,
            // which matches the inscribed circle radius.
            double circumradius = widthAcrossFlats / Math.Sqrt(3);
            SketchSegment[] sides = new SketchSegment[sideCount];
            // Starting at -30° and stepping 60°, side 0 runs from -30° to 30°, a vertical line at
            // x = F/2. Side 3 runs from 150° to 210°, the opposite vertical line at x = -F/2. The
            // later steps rely on these two indices.
            const double startAngle = -Math.PI / 6;
            const double angleStep = Math.PI / 3;
            BuildGeometry(sketchManager, delegate
            {
                for (int index = 0; index < sideCount; index++)
                {
                    double firstAngle = startAngle + index * angleStep;
                    double secondAngle = firstAngle + angleStep;
                    sides[index] = sketchManager.CreateLine(
                        circumradius * Math.Cos(firstAngle),
                        circumradius * Math.Sin(firstAngle),
                        0,
                        circumradius * Math.Cos(secondAngle),
                        circumradius * Math.Sin(secondAngle),
                        0);
                    if (sides[index] == null)
                    {
                        throw new InvalidOperationException("[SKETCHPRIM-003] Failed to create a sketch hexagon side.");
                    }
                }
            });

            return sides;
        }

        /// <summary>
        /// One vertical side fixes the rotation, tangency to a single circle plus equal lengths
        /// keep the shape regular, and the coincident center fixes the position. The size is left
        /// to the across-flats dimension.
        /// </summary>
        private static void ConstrainRegularHexagon(ModelDoc2 model, SketchSegment[] sides, SketchSegment inscribedCircle)
        {
            MakeFirstSideVertical(model, sides);
            MakeSidesTangentToCircle(model, sides, inscribedCircle);
            MakeSidesEqualToFirst(model, sides);
            AnchorCircleCenterToOrigin(model, inscribedCircle);
        }

        private static void MakeFirstSideVertical(ModelDoc2 model, SketchSegment[] sides)
        {
            model.ClearSelection2(true);
            // Select4 with append false replaces the selection. SketchAddConstraints applies to
            // whatever is selected, so a failed selection throws instead of constraining the wrong
            // entities.
            if (sides[0].Select4(false, null) == false)
            {
                throw new InvalidOperationException("[SKETCHPRIM-004] Failed to select the first hexagon side for vertical alignment.");
            }

            model.SketchAddConstraints("sgVERTICAL2D");
            model.ClearSelection2(true);
        }

        private static void MakeSidesTangentToCircle(ModelDoc2 model, SketchSegment[] sides, SketchSegment inscribedCircle)
        {
            foreach (SketchSegment side in sides)
            {
                model.ClearSelection2(true);
                // The side replaces the selection and the circle is appended, so each call relates
                // exactly one side to the circle.
                if (side.Select4(false, null) == false || inscribedCircle.Select4(true, null) == false)
                {
                    throw new InvalidOperationException("[SKETCHPRIM-005] Failed to select a hexagon side and the inscribed circle.");
                }

                model.SketchAddConstraints("sgTANGENT");
            }

            model.ClearSelection2(true);
        }

        private static void MakeSidesEqualToFirst(ModelDoc2 model, SketchSegment[] sides)
        {
            // The loop starts at 1 so sides 1 to 5 are each tied to side 0; five relations make
            // all six sides equal.
            for (int index = 1; index < sides.Length; index++)
            {
                model.ClearSelection2(true);
                if (sides[index].Select4(false, null) == false || sides[0].Select4(true, null) == false)
                {
                    throw new InvalidOperationException("[SKETCHPRIM-006] Failed to select hexagon sides for the equal-length relation.");
                }

                model.SketchAddConstraints("sgSAMELENGTH");
            }

            model.ClearSelection2(true);
        }

        private static void AnchorCircleCenterToOrigin(ModelDoc2 model, SketchSegment inscribedCircle)
        {
            SketchArc inscribedArc = inscribedCircle as SketchArc;
            // The center point is read through SketchArc, so the circle segment is cast first. A
            // failed cast or a missing point throws SKETCHPRIM-007.
            SketchPoint circleCenter = inscribedArc == null ? null : inscribedArc.GetCenterPoint2() as SketchPoint;
            if (circleCenter == null)
            {
                throw new InvalidOperationException("[SKETCHPRIM-007] Failed to resolve the inscribed circle center point.");
            }

            model.ClearSelection2(true);
            if (circleCenter.Select4(false, null) == false)
            {
                throw new InvalidOperationException("[SKETCHPRIM-008] Failed to select the inscribed circle center point.");
            }

            // Selects the sketch origin by the EXTSKETCHPOINT type with an empty name, appending
            // it to the selected center so the coincident relation joins the two points.
            if (model.Extension.SelectByID2(string.Empty, "EXTSKETCHPOINT", 0, 0, 0, true, 0, null, 0) == false)
            {
                throw new InvalidOperationException("[SKETCHPRIM-009] Failed to select the sketch origin for the hexagon anchor.");
            }

            model.SketchAddConstraints("sgCOINCIDENT");
            model.ClearSelection2(true);
        }

        private static void AddAcrossFlatsDimension(SldWorks application, ModelDoc2 model, SketchSegment[] sides, double widthAcrossFlats, string acrossFlatsName)
        {
            AddDimensions(application, delegate
            {
                SelectVerticalSides(model, sides);
                // The dimension text is placed above the top vertex at 1.4 times the circumradius.
                // For example, F = 10 puts the text at y ≈ 8.08, while the vertex is at y ≈ 5.77.
                double dimensionY = widthAcrossFlats / Math.Sqrt(3) * 1.4;
                // A horizontal dimension between the two selected vertical sides measures the
                // across-flats width.
                object dimension = model.AddHorizontalDimension2(0, dimensionY, 0);
                if (dimension == null)
                {
                    throw new InvalidOperationException("[SKETCHPRIM-011] Failed to add the hexagon width-across-flats dimension.");
                }

                SketchConstraintBuilder.SetDimensionName(dimension, acrossFlatsName);
            });
        }

        private static void SelectVerticalSides(ModelDoc2 model, SketchSegment[] sides)
        {
            model.ClearSelection2(true);
            if (sides[0].Select4(false, null) == false || sides[3].Select4(true, null) == false)
            {
                throw new InvalidOperationException("[SKETCHPRIM-010] Failed to select the vertical hexagon sides.");
            }
        }

        /// <summary>
        /// The callback runs with the preference toggle off, and the previous value is restored in
        /// finally even if the callback throws.
        /// </summary>
        public static void AddDimensions(SldWorks application, Action addDimensions)
        {
            const int showSmartDimensionsPreference = 10;
            // The current value is read first so the finally block puts back whatever was set
            // before, rather than forcing the toggle on.
            bool previousSetting = application.GetUserPreferenceToggle(showSmartDimensionsPreference);
            application.SetUserPreferenceToggle(showSmartDimensionsPreference, false);
            try
            {
                addDimensions();
            }
            finally
            {
                application.SetUserPreferenceToggle(showSmartDimensionsPreference, previousSetting);
            }
        }

        /// <summary>
        /// With AddToDB on, entities go straight into the sketch database, and with
        /// DisplayWhenAdded off each one is not drawn as it is added. Both earlier values are
        /// restored in finally, so an exception from build leaves the manager as it was.
        /// </summary>
        public static void BuildGeometry(SketchManager sketchManager, Action build)
        {
            bool previousAddToDatabase = sketchManager.AddToDB;
            bool previousDisplayWhenAdded = sketchManager.DisplayWhenAdded;
            sketchManager.AddToDB = true;
            sketchManager.DisplayWhenAdded = false;
            try
            {
                build();
            }
            finally
            {
                sketchManager.AddToDB = previousAddToDatabase;
                sketchManager.DisplayWhenAdded = previousDisplayWhenAdded;
            }
        }
    }

    /// <summary>
    /// Holds the rectangle's sides grouped by direction, each array keeping the order
    /// CreateRectangle passes it.
    /// </summary>
    internal sealed class RectangleSketch
    {
        public SketchSegment[] HorizontalSides { get; private set; }
        public SketchSegment[] VerticalSides { get; private set; }

        public RectangleSketch(SketchSegment[] horizontalSides, SketchSegment[] verticalSides)
        {
            this.HorizontalSides = horizontalSides;
            this.VerticalSides = verticalSides;
        }
    }
}
