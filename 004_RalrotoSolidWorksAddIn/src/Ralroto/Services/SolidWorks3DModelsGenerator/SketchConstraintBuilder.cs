/*
 * Applies SolidWorks sketch relations and dimensions by building a selection on the model and then
 * calling the matching add method, which acts on whatever is selected. The relation and dimension
 * methods follow one pattern. They clear the selection and select their points or segments in
 * order: the first replaces the selection and the rest are appended. Then they add the relation or
 * dimension. Dimension results go through ValidateDimension, which throws on a null result,
 * applies an optional name and clears the selection again. The model's selection set is the shared
 * state, and on success each of these methods leaves it empty for the next call.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Adds sketch relations and dimensions and resolves sketch segment end points.
    /// </summary>
    internal static class SketchConstraintBuilder
    {
        /// <summary>
        /// Relation names are passed as plain strings to SketchAddConstraints. The two point-pair
        /// names at 116 and 117 are only reached through GetPointPairRelation.
        /// </summary>
        public const string CoincidentRelation = "sgCOINCIDENT";
        public const string HorizontalRelation = "sgHORIZONTAL2D";
        public const string VerticalRelation = "sgVERTICAL2D";
        public const string HorizontalPointsRelation = "sgHORIZPOINTS";
        public const string VerticalPointsRelation = "sgVERTPOINTS";
        public const string TangentRelation = "sgTANGENT";
        public const string SameLengthRelation = "sgSAMELENGTH";

        /// <summary>
        /// Selects and relates one or two semantic sketch segments.
        /// </summary>
        public static void AddSegmentRelation(ModelDoc2 model, SketchSegment segment, string relation)
        {
            // Clearing first keeps entities left selected by earlier code from being drawn into
            // this relation.
            model.ClearSelection2(true);
            SelectSegment(segment, append: false);
            // With a single segment selected, the relation acts on that segment alone, for example
            // making a line horizontal.
            model.SketchAddConstraints(relation);
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Same pattern as AddSegmentRelation with a second entity appended, for relations between
        /// two segments such as tangent or equal length.
        /// </summary>
        public static void AddSegmentPairRelation(ModelDoc2 model, SketchSegment first,
            SketchSegment second, string relation)
        {
            model.ClearSelection2(true);
            SelectSegment(first, append: false);
            SelectSegment(second, append: true);
            model.SketchAddConstraints(relation);
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Relates two sketch points. Horizontal and vertical relations are replaced by their
        /// point-pair forms; any other relation is applied as given.
        /// </summary>
        public static void AddPointPairRelation(ModelDoc2 model, SketchPoint first,
            SketchPoint second, string relation)
        {
            model.ClearSelection2(true);
            SelectPoint(first, append: false);
            SelectPoint(second, append: true);
            // HorizontalRelation becomes HorizontalPointsRelation and VerticalRelation becomes
            // VerticalPointsRelation. TangentRelation or CoincidentRelation pass through
            // unchanged.
            model.SketchAddConstraints(GetPointPairRelation(relation));
            model.ClearSelection2(true);
        }

        private static string GetPointPairRelation(string relation)
        {
            if (relation == HorizontalRelation) return HorizontalPointsRelation;
            if (relation == VerticalRelation) return VerticalPointsRelation;
            return relation;
        }

        /// <summary>
        /// Adds a coincidence between two sketch points; does nothing when both are the same point.
        /// </summary>
        public static void AddCoincidentRelation(ModelDoc2 model, SketchPoint first, SketchPoint second)
        {
            // The check compares object references, not coordinates, so it only skips a call made
            // with the identical point object.
            if (ReferenceEquals(first, second)) return;
            model.ClearSelection2(true);
            SelectPoint(first, append: false);
            SelectPoint(second, append: true);
            model.SketchAddConstraints(CoincidentRelation);
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Ties a circle center or another independent point to its path.
        /// </summary>
        public static void AddPointOnSegmentRelation(ModelDoc2 model, SketchPoint point,
            SketchSegment segment)
        {
            // The point is selected first and the segment appended, so the coincident relation
            // places the point on the segment's path.
            model.ClearSelection2(true);
            SelectPoint(point, append: false);
            SelectSegment(segment, append: true);
            model.SketchAddConstraints(CoincidentRelation);
            model.ClearSelection2(true);
        }

        public static void AddOriginRelation(ModelDoc2 model, SketchPoint point)
        {
            model.ClearSelection2(true);
            SelectPoint(point, append: false);
            // The origin is looked up only after the point is selected. Select4 with append true
            // then adds it beside that point. If the origin is missing or cannot be selected, the
            // method throws and the point stays selected.
            var origin = SketchOriginSelector.GetOriginPoint(model);
            if (origin == null || !origin.Select4(true, null))
                throw new System.InvalidOperationException(
                    "[SKETCHCONSTR-001] Failed to select the sketch origin.");
            model.SketchAddConstraints(CoincidentRelation);
            model.ClearSelection2(true);
        }

        /// <summary>
        /// isHorizontal picks a horizontal or vertical distance dimension between the two segments.
        /// x and y place the dimension text at z = 0.
        /// </summary>
        public static void AddSegmentDistanceDimension(ModelDoc2 model, SketchSegment first,
            SketchSegment second, bool isHorizontal, double x, double y, string name = "")
        {
            model.ClearSelection2(true);
            SelectSegment(first, append: false);
            SelectSegment(second, append: true);
            AddDimension(model, isHorizontal, x, y, name);
        }

        /// <summary>
        /// The same horizontal or vertical choice, measured along one segment.
        /// </summary>
        public static void AddSegmentLengthDimension(ModelDoc2 model, SketchSegment segment,
            bool isHorizontal, double x, double y, string name = "")
        {
            model.ClearSelection2(true);
            SelectSegment(segment, append: false);
            AddDimension(model, isHorizontal, x, y, name);
        }

        public static void AddPointDistanceDimension(ModelDoc2 model, SketchPoint first,
            SketchPoint second, bool isHorizontal, double x, double y, string name = "")
        {
            model.ClearSelection2(true);
            SelectPoint(first, append: false);
            SelectPoint(second, append: true);
            AddDimension(model, isHorizontal, x, y, name);
        }

        /// <summary>
        /// The generic AddDimension2 lets the two selected segments decide the dimension it
        /// creates, here an angle placed at (x, y, 0).
        /// </summary>
        public static void AddAngleDimension(ModelDoc2 model, SketchSegment first,
            SketchSegment second, double x, double y, string name = "")
        {
            model.ClearSelection2(true);
            SelectSegment(first, append: false);
            SelectSegment(second, append: true);
            ValidateDimension(model, model.AddDimension2(x, y, 0), name);
        }

        public static void AddRadialDimension(ModelDoc2 model, SketchSegment arc, double x,
            double y, string name = "")
        {
            model.ClearSelection2(true);
            SelectSegment(arc, append: false);
            ValidateDimension(model, model.AddRadialDimension2(x, y, 0), name);
        }

        public static void AddDiameterDimension(ModelDoc2 model, SketchSegment circle,
            double x, double y, string name = "")
        {
            model.ClearSelection2(true);
            SelectSegment(circle, append: false);
            ValidateDimension(model, model.AddDiameterDimension2(x, y, 0), name);
        }

        /// <summary>
        /// Neither clears nor selects, so the caller must have made the selection. location needs
        /// at least three elements, indexed 0 to 2.
        /// </summary>
        public static DisplayDimension AddSelectionDimension(ModelDoc2 model,
            double[] location, string name = "")
        {
            object dimension = model.AddDimension2(location[0], location[1], location[2]);
            ValidateDimension(model, dimension, name);
            // The cast runs after ValidateDimension has ruled out a null result. The returned
            // dimension stays usable even though the selection has already been cleared.
            return (DisplayDimension)dimension;
        }

        public static void AddAxisDiameterDimension(ModelDoc2 model, SketchSegment segment,
            SketchSegment axis, double[] location, string name = "")
        {
            model.ClearSelection2(true);
            SelectSegment(segment, append: false);
            SelectSegment(axis, append: true);
            var dimension = AddSelectionDimension(model, location, name);
            // Diametric is set after creation, so the linear distance from the segment to the axis
            // is shown as a diameter.
            dimension.Diametric = true;
        }

        /// <summary>
        /// Point variant of the axis diameter dimension: the point is selected first and the axis
        /// appended.
        /// </summary>
        public static void AddAxisDiameterDimension(ModelDoc2 model, SketchPoint point,
            SketchSegment axis, double[] location, string name = "")
        {
            model.ClearSelection2(true);
            SelectPoint(point, append: false);
            SelectSegment(axis, append: true);
            var dimension = AddSelectionDimension(model, location, name);
            dimension.Diametric = true;
        }

        /// <summary>
        /// Overload that takes the text location as a three-element array instead of x and y at z =
        /// 0.
        /// </summary>
        public static void AddRadialDimension(ModelDoc2 model, SketchSegment arc,
            double[] location, string name = "")
        {
            model.ClearSelection2(true);
            SelectSegment(arc, append: false);
            ValidateDimension(model, model.AddRadialDimension2(location[0], location[1], location[2]), name);
        }

        private static void AddDimension(ModelDoc2 model, bool isHorizontal,
            double x, double y, string name)
        {
            // Both dimension calls place the text at z = 0 in sketch coordinates.
            object dim = isHorizontal
                ? model.AddHorizontalDimension2(x, y, 0)
                : model.AddVerticalDimension2(x, y, 0);
            ValidateDimension(model, dim, name);
        }

        private static void ValidateDimension(ModelDoc2 model, object dimension, string name)
        {
            if (dimension == null)
                throw new System.InvalidOperationException(
                    "[SKETCHCONSTR-002] Failed to add a sketch dimension.");
            // The name is applied before the selection is cleared. An empty name leaves the
            // default name.
            SetDimensionName(dimension, name);
            model.ClearSelection2(true);
        }

        public static void SetDimensionName(object dimension, string name)
        {
            // A null or empty name is skipped, but a whitespace-only name is still sent to
            // SolidWorks.
            if (string.IsNullOrEmpty(name)) return;
            var display = dimension as DisplayDimension;
            // The name lives on the underlying Dimension obtained from GetDimension2(0), not on
            // the display object.
            var body = display == null ? null : display.GetDimension2(0);
            if (body == null) throw new System.InvalidOperationException("[SKETCHCONSTR-009] Failed to name a sketch dimension.");
            body.Name = name;
            // The name is read back because SolidWorks can keep another name instead of raising an
            // error.
            TraceRefusedName(name, body.Name);
        }

        private static void TraceRefusedName(string requestedName, string actualName)
        {
            // The ordinal comparison also reports a name that came back differing only in letter
            // case.
            if (!string.Equals(requestedName, actualName, System.StringComparison.Ordinal))
                System.Diagnostics.Trace.TraceWarning("[SKETCHCONSTR-010] SolidWorks kept the dimension name "
                    + actualName + " instead of " + requestedName + ": the sketch already has this name or one that differs only in case.");
        }

        public static SketchPoint GetSegmentPoint(SketchSegment segment, bool isStartPoint)
        {
            // The line form is tried first, then the arc form. A segment that is neither leaves
            // both results null and throws below.
            SketchPoint point = GetLinePoint(segment as SketchLine, isStartPoint)
                ?? GetArcPoint(segment as SketchArc, isStartPoint);
            if (point == null)
                throw new System.InvalidOperationException(
                    "[SKETCHCONSTR-003] Failed to resolve a sketch segment point.");
            return point;
        }

        private static SketchPoint GetLinePoint(SketchLine line, bool isStartPoint)
        {
            if (line == null) return null;
            return isStartPoint ? line.GetStartPoint2() : line.GetEndPoint2();
        }

        private static SketchPoint GetArcPoint(SketchArc arc, bool isStartPoint)
        {
            if (arc == null) return null;
            // The arc's point getters return a plain object, so the result is cast with `as`.
            return (isStartPoint ? arc.GetStartPoint2() : arc.GetEndPoint2()) as SketchPoint;
        }

        public static void SelectPoint(SketchPoint point, bool append)
        {
            if (point == null)
                throw new System.InvalidOperationException("[SKETCHCONSTR-004] A sketch point is missing.");
            // A false return from Select4 is turned into an exception, so callers never go on with
            // an incomplete selection.
            if (!point.Select4(append, null))
                throw new System.InvalidOperationException(
                    "[SKETCHCONSTR-005] Failed to select a sketch point.");
        }

        public static void SelectSegment(SketchSegment segment, bool append)
        {
            if (segment == null)
                throw new System.InvalidOperationException(
                    "[SKETCHCONSTR-006] A sketch segment is missing.");
            // Same rule as SelectPoint: a false Select4 result throws instead of leaving a partial
            // selection.
            if (!segment.Select4(append, null))
                throw new System.InvalidOperationException(
                    "[SKETCHCONSTR-007] Failed to select a sketch segment.");
        }
    }
}
