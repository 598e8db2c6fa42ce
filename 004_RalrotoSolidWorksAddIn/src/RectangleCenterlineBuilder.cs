/*
 * Adds two centerlines to a sketch rectangle, one from its center to its right side and one to its
 * top side, and ties them to it with sketch relations. TryAddCenterlines sets the order: remove
 * the rectangle's native construction extras, call SetCenterPoint, draw the lines, check that they
 * and the rectangle sides can be found, log probes, then add relations. Entities are passed around
 * as keys and looked up in the sketch again at each step, so a missing entity only skips that step
 * with a warning. Every relation goes through SetConstraint, which selects the entities, calls
 * SketchAddConstraints and clears the selection afterwards.
 */
namespace Ralroto.SolidWorksAddIn
{
    using System;
    using System.Globalization;
    using SolidWorks.Interop.sldworks;

    internal sealed class RectangleCenterlineBuilder
    {
        /// <summary>
        /// Relation identifiers passed to ModelDoc2.SketchAddConstraints: midpoint, coincident,
        /// horizontal and vertical.
        /// </summary>
        private const string MidpointConstraint = "sgATMIDDLE";
        private const string CoincidentConstraint = "sgCOINCIDENT";
        private const string HorizontalConstraint = "sgHORIZONTAL2D";
        private const string VerticalConstraint = "sgVERTICAL2D";

        /// <summary>
        /// Returns false when either centerline cannot be found after creation or the rectangle
        /// sides cannot be found. In those cases no relations are added, and any centerlines
        /// already drawn stay in the sketch. A true result means the lines exist, not that every
        /// relation succeeded, since relation failures are only logged.
        /// </summary>
        public bool TryAddCenterlines(ModelDoc2 document, Sketch sketch, SketchRectangle rectangle)
        {
            DeleteNativeExtras(document, sketch, rectangle);
            rectangle.SetCenterPoint(sketch);
            if (!TryCreateAxes(document.SketchManager, sketch, rectangle.Outline,
                out var horizontalAxisKey, out var verticalAxisKey))
            {
                return false;
            }
            // The side check comes after drawing, so it sees the sketch as it is once the
            // centerlines exist.
            if (!rectangle.HasSides(sketch))
            {
                AddInDiagnosticsLog.WriteWarning("RECTBLD-003",
                    "Rectangle sides were not found after the centerlines were created.");
                return false;
            }
            WriteSidesProbe(sketch, rectangle);
            WriteCenterPointProbe(sketch, rectangle);

            // Relations come last, once both axes and both sides have been found; GraphicsRedraw2
            // then refreshes the view.
            SetRelations(document, sketch, rectangle, horizontalAxisKey, verticalAxisKey);
            document.GraphicsRedraw2();
            return true;
        }

        private static void DeleteNativeExtras(ModelDoc2 document, Sketch sketch, SketchRectangle rectangle)
        {
            var count = GetNativeExtrasCount(rectangle);
            // With no construction keys and an empty center point key the count is 0, and the
            // remover is not called at all.
            if (count == 0)
            {
                return;
            }

            var deleted = SketchEntityRemover.DeleteEntities(document, sketch,
                rectangle.NativeConstructionKeys, rectangle.NativeCenterPointKey);
            AddInDiagnosticsLog.WriteInfo("Native rectangle extras deleted: "
                + deleted + " of " + count + ".");
        }

        /// <summary>
        /// Counts construction keys plus one for a non-empty center point key; for example, two
        /// construction keys and a center point key give 3, which is logged as "deleted of 3".
        /// </summary>
        private static int GetNativeExtrasCount(SketchRectangle rectangle)
        {
            var count = rectangle.NativeConstructionKeys.Count;
            if (!string.IsNullOrEmpty(rectangle.NativeCenterPointKey))
            {
                return count + 1;
            }
            return count;
        }

        private static bool TryCreateAxes(
            SketchManager manager,
            Sketch sketch,
            RectangleOutline outline,
            out string horizontalAxisKey,
            out string verticalAxisKey)
        {
            // Both lines start at the outline center at z 0. For left 0, right 0.04, bottom 0 and
            // top 0.02, the center is (0.02; 0.01), the horizontal line runs to (0.04; 0.01) and
            // the vertical one to (0.02; 0.02). Each start point sits at the center and each end
            // point on a side, which the relations below rely on.
            horizontalAxisKey = CreateCenterLineKey(manager, outline.CenterX, outline.CenterY, outline.Right, outline.CenterY);
            verticalAxisKey = CreateCenterLineKey(manager, outline.CenterX, outline.CenterY, outline.CenterX, outline.Top);
            // Looking the new lines up by key confirms they are in the sketch; either lookup
            // returning null makes the whole build fail.
            var horizontalAxis = SketchEntityLookup.FindLineByKey(sketch, horizontalAxisKey);
            var verticalAxis = SketchEntityLookup.FindLineByKey(sketch, verticalAxisKey);
            if (horizontalAxis == null || verticalAxis == null)
            {
                AddInDiagnosticsLog.WriteWarning("RECTBLD-001",
                    "SolidWorks did not create the centerlines.");
                return false;
            }
            WriteAxesProbe(horizontalAxis, verticalAxis);
            return true;
        }

        /// <summary>
        /// Returns the segment's key rather than the object, so later steps find the line again
        /// through the sketch.
        /// </summary>
        private static string CreateCenterLineKey(SketchManager manager, double startX, double startY, double endX, double endY)
        {
            var axis = manager.CreateCenterLine(startX, startY, 0d, endX, endY, 0d);
            return SketchEntityLookup.GetSegmentKey(axis);
        }

        private static void WriteAxesProbe(SketchLine horizontalAxis, SketchLine verticalAxis)
        {
            AddInDiagnosticsLog.WriteInfo("Centerlines created: horizontal "
                + GetLineBounds(horizontalAxis) + ", vertical "
                + GetLineBounds(verticalAxis) + ".");
        }

        /// <summary>
        /// Called only after HasSides has returned true.
        /// </summary>
        private static void WriteSidesProbe(Sketch sketch, SketchRectangle rectangle)
        {
            var rightSide = rectangle.GetRightSide(sketch);
            var topSide = rectangle.GetTopSide(sketch);
            AddInDiagnosticsLog.WriteInfo("Rectangle sides refreshed: right "
                + GetLineBounds(rightSide) + ", top " + GetLineBounds(topSide) + ".");
        }

        private static void WriteCenterPointProbe(Sketch sketch, SketchRectangle rectangle)
        {
            var centerPoint = rectangle.GetCenterPoint(sketch);
            if (centerPoint == null)
            {
                AddInDiagnosticsLog.WriteInfo("No sketch point at the rectangle center.");
                return;
            }
            AddInDiagnosticsLog.WriteInfo("Sketch point at the rectangle center: ("
                + GetNumberText(centerPoint.X) + "; " + GetNumberText(centerPoint.Y)
                + "), relations: " + centerPoint.GetRelationsCount() + ".");
        }

        private static string GetLineBounds(SketchLine line)
        {
            SketchPoint start = line.GetStartPoint2();
            SketchPoint end = line.GetEndPoint2();
            return "(" + GetNumberText(start.X) + "; " + GetNumberText(start.Y) + ")-("
                + GetNumberText(end.X) + "; " + GetNumberText(end.Y) + ")";
        }

        private static string GetNumberText(double value)
        {
            // Prints at most five decimals with '.' as the separator whatever the locale;
            // 0.0123456 becomes "0.01235" and 2.0 becomes "2".
            return value.ToString("0.#####", CultureInfo.InvariantCulture);
        }

        private static void SetRelations(
            ModelDoc2 document,
            Sketch sketch,
            SketchRectangle rectangle,
            string horizontalAxisKey,
            string verticalAxisKey)
        {
            // Each axis end point, the one drawn on a side, gets a midpoint relation to that side:
            // the horizontal axis to the right side, the vertical axis to the top side.
            SetAxisAtSideMidpoint(document, sketch, "horizontal axis at right side", rectangle.RightSideKey, horizontalAxisKey);
            SetAxisAtSideMidpoint(document, sketch, "vertical axis at top side", rectangle.TopSideKey, verticalAxisKey);
            // With a center point key, both axis start points are made coincident with that point.
            // Without one, the start points are joined to each other and the axes are fixed
            // horizontal and vertical instead.
            if (!string.IsNullOrEmpty(rectangle.CenterPointKey))
            {
                SetCenterPointRelations(document, sketch, rectangle.CenterPointKey, horizontalAxisKey, verticalAxisKey);
                return;
            }
            SetOwnCenterRelations(document, sketch, horizontalAxisKey, verticalAxisKey);
        }

        private static void SetAxisAtSideMidpoint(ModelDoc2 document, Sketch sketch,
            string step, string sideKey, string axisKey)
        {
            SketchLine side;
            SketchLine axis;
            if (!TryGetLinePair(sketch, sideKey, axisKey, step, out side, out axis))
            {
                return;
            }
            // The side is selected first and the axis end point is appended to it.
            SetConstraint(document, MidpointConstraint, step, side, axis.GetEndPoint2());
        }

        private static void SetCenterPointRelations(
            ModelDoc2 document,
            Sketch sketch,
            string centerPointKey,
            string horizontalAxisKey,
            string verticalAxisKey)
        {
            SetAxisAtCenterPoint(document, sketch, "horizontal axis at center point", horizontalAxisKey, centerPointKey);
            SetAxisAtCenterPoint(document, sketch, "vertical axis at center point", verticalAxisKey, centerPointKey);
        }

        private static void SetAxisAtCenterPoint(ModelDoc2 document, Sketch sketch,
            string step, string axisKey, string centerPointKey)
        {
            var axis = SketchEntityLookup.FindLineByKey(sketch, axisKey);
            var centerPoint = SketchEntityLookup.FindPointByKey(sketch, centerPointKey);
            if (axis == null || centerPoint == null)
            {
                WriteMissingEntityWarning(step);
                return;
            }
            // GetStartPoint2 is the end drawn at the rectangle center, so it is the one tied to
            // the center point.
            SetConstraint(document, CoincidentConstraint, step, axis.GetStartPoint2(), centerPoint);
        }

        private static void SetOwnCenterRelations(ModelDoc2 document, Sketch sketch,
            string horizontalAxisKey, string verticalAxisKey)
        {
            // Joining the two start points gives the axes a shared origin; the horizontal and
            // vertical relations then fix their directions.
            SetAxesCoincident(document, sketch, horizontalAxisKey, verticalAxisKey);
            SetAxisDirection(document, sketch, "horizontal axis", horizontalAxisKey, HorizontalConstraint);
            SetAxisDirection(document, sketch, "vertical axis", verticalAxisKey, VerticalConstraint);
        }

        private static void SetAxesCoincident(ModelDoc2 document, Sketch sketch,
            string horizontalAxisKey, string verticalAxisKey)
        {
            SketchLine horizontal;
            SketchLine vertical;
            if (!TryGetLinePair(sketch, horizontalAxisKey, verticalAxisKey, "axes joined", out horizontal, out vertical))
            {
                return;
            }
            SetConstraint(document, CoincidentConstraint, "axes joined",
                horizontal.GetStartPoint2(), vertical.GetStartPoint2());
        }

        private static void SetAxisDirection(ModelDoc2 document, Sketch sketch,
            string step, string axisKey, string constraintId)
        {
            var axis = SketchEntityLookup.FindLineByKey(sketch, axisKey);
            if (axis == null)
            {
                WriteMissingEntityWarning(step);
                return;
            }
            SetConstraint(document, constraintId, step, axis);
        }

        /// <summary>
        /// Returns true only when both lines exist; otherwise it logs one warning naming the step,
        /// and the out values may still hold whichever line was found.
        /// </summary>
        private static bool TryGetLinePair(
            Sketch sketch,
            string firstKey,
            string secondKey,
            string step,
            out SketchLine first,
            out SketchLine second)
        {
            first = SketchEntityLookup.FindLineByKey(sketch, firstKey);
            second = SketchEntityLookup.FindLineByKey(sketch, secondKey);
            if (first != null && second != null)
            {
                return true;
            }
            WriteMissingEntityWarning(step);
            return false;
        }

        private static void WriteMissingEntityWarning(string step)
        {
            AddInDiagnosticsLog.WriteWarning("RECTBLD-005",
                "A sketch entity was not found for step: " + step + ".");
        }

        /// <summary>
        /// Clears the selection, selects the given entities in order and adds the relation; if any
        /// selection fails, the relation is skipped. Exceptions are logged with the relation id and
        /// swallowed, so the remaining relations are still attempted.
        /// </summary>
        private static void SetConstraint(ModelDoc2 document, string constraintId, string step, params object[] entities)
        {
            try
            {
                AddInDiagnosticsLog.WriteInfo("Adding relation: " + step + ".");
                // Clearing first keeps anything already selected out of the relation.
                document.ClearSelection2(true);
                if (!TrySelectEntities(entities))
                {
                    AddInDiagnosticsLog.WriteWarning("RECTBLD-004",
                        "Entities were not selected for step: " + step + ".");
                    return;
                }
                document.SketchAddConstraints(constraintId);
                AddInDiagnosticsLog.WriteInfo("Added relation: " + step + ".");
            }
            catch (Exception exception)
            {
                AddInDiagnosticsLog.WriteWarning("RECTBLD-002",
                    "Relation " + constraintId + " failed for step: " + step + ". " + exception.Message);
            }
            finally
            {
                // Runs after success, a skipped selection or an exception, leaving nothing
                // selected.
                document.ClearSelection2(true);
            }
        }

        private static bool TrySelectEntities(object[] entities)
        {
            for (int index = 0; index < entities.Length; index++)
            {
                // Only the first entity starts a new selection; every later one is appended, and
                // the first failure stops the loop.
                if (!TrySelectEntity(entities[index], index > 0))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Segments and points are both selected with Select4; any other object, including null, is
        /// not selected and returns false.
        /// </summary>
        private static bool TrySelectEntity(object entity, bool isAppended)
        {
            var segment = entity as SketchSegment;
            if (segment != null)
            {
                return segment.Select4(isAppended, null);
            }

            var point = entity as SketchPoint;
            return point != null && point.Select4(isAppended, null);
        }
    }
}
