/*
 * Wraps SolidWorks sketch selection and constraint calls into helpers that add relations and
 * dimensions between points and segments. Most helpers clear the selection, then select their
 * items in order: the first replaces the selection and the rest are appended. They then call the
 * API that acts on that selection. Relation helpers clear the selection again themselves, while
 * dimension helpers leave that to ValidateDimension, which also applies the optional name. Missing
 * or unselectable items throw InvalidOperationException with a tagged code, while a refused name
 * is only traced.
 */
using SolidWorks.Interop.sldworks;
using System;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class SketchConstraintBuilder
    {
        /// <summary>
        /// Relation names passed to SketchAddConstraints; GetPointPairRelation swaps the two point
        /// variants in for the horizontal and vertical ones.
        /// </summary>
        public const string CoincidentRelation = "sgCOINCIDENT";
        public const string HorizontalRelation = "sgHORIZONTAL2D";
        public const string VerticalRelation = "sgVERTICAL2D";
        public const string HorizontalPointsRelation = "sgHORIZPOINTS";
        public const string VerticalPointsRelation = "sgVERTPOINTS";
        public const string TangentRelation = "sgTANGENT";
        public const string SameLengthRelation = "sgSAMELENGTH";

        /// <summary>
        /// Clearing before and after keeps earlier selections out of the constraint and leaves
        /// nothing selected for the next helper.
        /// </summary>
        public static void AddSegmentRelation(ModelDoc2 model, SketchSegment segment, string relation)
        {
            model.ClearSelection2(true);
            SelectSegment(segment, false);
            model.SketchAddConstraints(relation);
            model.ClearSelection2(true);
        }

        /// <summary>
        /// The second segment is appended, so both segments are selected when the relation is
        /// applied.
        /// </summary>
        public static void AddSegmentPairRelation(ModelDoc2 model, SketchSegment first, SketchSegment second, string relation)
        {
            model.ClearSelection2(true);
            SelectSegment(first, false);
            SelectSegment(second, true);
            model.SketchAddConstraints(relation);
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Callers may pass HorizontalRelation or VerticalRelation, since GetPointPairRelation
        /// turns them into the point-pair forms before the relation is applied.
        /// </summary>
        public static void AddPointPairRelation(ModelDoc2 model, SketchPoint first, SketchPoint second, string relation)
        {
            model.ClearSelection2(true);
            SelectPoint(first, false);
            SelectPoint(second, true);
            model.SketchAddConstraints(GetPointPairRelation(relation));
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Any other string, unknown ones included, passes through unchanged.
        /// </summary>
        private static string GetPointPairRelation(string relation)
        {
            if (relation == HorizontalRelation)
            {
                return HorizontalPointsRelation;
            }
            if (relation == VerticalRelation)
            {
                return VerticalPointsRelation;
            }
            return relation;
        }

        /// <summary>
        /// When both arguments are the same object, it returns before touching the selection, so no
        /// constraint is requested and the current selection stays as it is.
        /// </summary>
        public static void AddCoincidentRelation(ModelDoc2 model, SketchPoint first, SketchPoint second)
        {
            if (ReferenceEquals(first, second))
            {
                return;
            }
            model.ClearSelection2(true);
            SelectPoint(first, false);
            SelectPoint(second, true);
            model.SketchAddConstraints(CoincidentRelation);
            model.ClearSelection2(true);
        }

        public static void AddPointOnSegmentRelation(ModelDoc2 model, SketchPoint point, SketchSegment segment)
        {
            model.ClearSelection2(true);
            SelectPoint(point, false);
            SelectSegment(segment, true);
            model.SketchAddConstraints(CoincidentRelation);
            model.ClearSelection2(true);
        }

        /// <summary>
        /// The point is selected first and the origin from SketchOriginSelector is appended; a null
        /// origin or a failed append throws before any constraint is added.
        /// </summary>
        public static void AddOriginRelation(ModelDoc2 model, SketchPoint point)
        {
            model.ClearSelection2(true);
            SelectPoint(point, false);
            var origin = SketchOriginSelector.GetOriginPoint(model);
            if (origin == null || !origin.Select4(true, null))
            {
                throw new InvalidOperationException("[SKETCHCONSTR-001] Failed to select the sketch origin.");
            }
            model.SketchAddConstraints(CoincidentRelation);
            model.ClearSelection2(true);
        }

        /// <summary>
        /// isHorizontal picks AddHorizontalDimension2 over AddVerticalDimension2, x and y place the
        /// dimension at z = 0, and an empty name keeps the default name.
        /// </summary>
        public static void AddSegmentDistanceDimension(ModelDoc2 model, SketchSegment first, SketchSegment second, bool isHorizontal, double x, double y, string name = "")
        {
            model.ClearSelection2(true);
            SelectSegment(first, false);
            SelectSegment(second, true);
            AddDimension(model, isHorizontal, x, y, name);
        }

        public static void AddSegmentLengthDimension(ModelDoc2 model, SketchSegment segment, bool isHorizontal, double x, double y, string name = "")
        {
            model.ClearSelection2(true);
            SelectSegment(segment, false);
            AddDimension(model, isHorizontal, x, y, name);
        }

        public static void AddPointDistanceDimension(ModelDoc2 model, SketchPoint first, SketchPoint second, bool isHorizontal, double x, double y, string name = "")
        {
            model.ClearSelection2(true);
            SelectPoint(first, false);
            SelectPoint(second, true);
            AddDimension(model, isHorizontal, x, y, name);
        }

        /// <summary>
        /// Uses the general AddDimension2, so the resulting dimension follows from the two selected
        /// segments rather than from a chosen direction.
        /// </summary>
        public static void AddAngleDimension(ModelDoc2 model, SketchSegment first, SketchSegment second, double x, double y, string name = "")
        {
            model.ClearSelection2(true);
            SelectSegment(first, false);
            SelectSegment(second, true);
            ValidateDimension(model, model.AddDimension2(x, y, 0.0), name);
        }

        /// <summary>
        /// This overload places the dimension at (x, y, 0); the overload further down takes a
        /// three-entry location instead.
        /// </summary>
        public static void AddRadialDimension(ModelDoc2 model, SketchSegment arc, double x, double y, string name = "")
        {
            model.ClearSelection2(true);
            SelectSegment(arc, false);
            ValidateDimension(model, model.AddRadialDimension2(x, y, 0.0), name);
        }

        public static void AddDiameterDimension(ModelDoc2 model, SketchSegment circle, double x, double y, string name = "")
        {
            model.ClearSelection2(true);
            SelectSegment(circle, false);
            ValidateDimension(model, model.AddDiameterDimension2(x, y, 0.0), name);
        }

        /// <summary>
        /// Dimensions whatever is already selected, without clearing or selecting anything, so
        /// callers must build the selection first; location needs at least three entries. The
        /// selection is cleared inside ValidateDimension before the result is returned as a
        /// DisplayDimension.
        /// </summary>
        public static DisplayDimension AddSelectionDimension(ModelDoc2 model, double[] location, string name = "")
        {
            var dimension = model.AddDimension2(location[0], location[1], location[2]);
            ValidateDimension(model, dimension, name);
            return (DisplayDimension)dimension;
        }

        /// <summary>
        /// Adds the dimension from the segment-and-axis selection, then sets Diametric on the
        /// returned display dimension.
        /// </summary>
        public static void AddAxisDiameterDimension(ModelDoc2 model, SketchSegment segment, SketchSegment axis, double[] location, string name = "")
        {
            model.ClearSelection2(true);
            SelectSegment(segment, false);
            SelectSegment(axis, true);
            AddSelectionDimension(model, location, name).Diametric = true;
        }

        public static void AddAxisDiameterDimension(ModelDoc2 model, SketchPoint point, SketchSegment axis, double[] location, string name = "")
        {
            model.ClearSelection2(true);
            SelectPoint(point, false);
            SelectSegment(axis, true);
            AddSelectionDimension(model, location, name).Diametric = true;
        }

        public static void AddRadialDimension(ModelDoc2 model, SketchSegment arc, double[] location, string name = "")
        {
            model.ClearSelection2(true);
            SelectSegment(arc, false);
            ValidateDimension(model, model.AddRadialDimension2(location[0], location[1], location[2]), name);
        }

        private static void AddDimension(ModelDoc2 model, bool isHorizontal, double x, double y, string name)
        {
            var dimension = isHorizontal ? model.AddHorizontalDimension2(x, y, 0.0) : model.AddVerticalDimension2(x, y, 0.0);
            ValidateDimension(model, dimension, name);
        }

        /// <summary>
        /// Common check for every dimension added in this class: a null result throws
        /// SKETCHCONSTR-002; otherwise the name is set, and only then is the selection cleared.
        /// </summary>
        private static void ValidateDimension(ModelDoc2 model, object dimension, string name)
        {
            if (dimension == null)
            {
                throw new InvalidOperationException("[SKETCHCONSTR-002] Failed to add a sketch dimension.");
            }
            SetDimensionName(dimension, name);
            model.ClearSelection2(true);
        }

        /// <summary>
        /// A null or empty name does nothing. Otherwise the object must be a DisplayDimension whose
        /// GetDimension2(0) returns a Dimension, or SKETCHCONSTR-009 is thrown. The name is read
        /// back after assignment, and a mismatch is traced rather than thrown, so the model keeps
        /// whatever name SolidWorks applied.
        /// </summary>
        public static void SetDimensionName(object dimension, string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            var display = dimension as DisplayDimension;
            var underlying = display == null ? null : display.GetDimension2(0);
            if (underlying == null)
            {
                throw new InvalidOperationException("[SKETCHCONSTR-009] Failed to name a sketch dimension.");
            }
            underlying.Name = name;
            TraceRefusedName(name, underlying.Name);
        }

        /// <summary>
        /// Uses an ordinal comparison, so a name kept with only different casing is still traced.
        /// </summary>
        private static void TraceRefusedName(string requestedName, string actualName)
        {
            if (string.Equals(requestedName, actualName, StringComparison.Ordinal))
            {
                return;
            }
            System.Diagnostics.Trace.TraceWarning("[SKETCHCONSTR-010] SolidWorks kept the dimension name " + actualName + " instead of " + requestedName + ": the sketch already has this name or one that differs only in case.");
        }

        /// <summary>
        /// The line lookup runs first, and the arc lookup runs only when it yields null. A null
        /// segment, or one that is neither a line nor an arc, ends in SKETCHCONSTR-003.
        /// </summary>
        public static SketchPoint GetSegmentPoint(SketchSegment segment, bool isStartPoint)
        {
            var point = GetLinePoint(segment as SketchLine, isStartPoint) ?? GetArcPoint(segment as SketchArc, isStartPoint);
            if (point == null)
            {
                throw new InvalidOperationException("[SKETCHCONSTR-003] Failed to resolve a sketch segment point.");
            }
            return point;
        }

        private static SketchPoint GetLinePoint(SketchLine line, bool isStartPoint)
        {
            return line == null ? null : isStartPoint ? line.GetStartPoint2() : line.GetEndPoint2();
        }

        /// <summary>
        /// Results are cast with as, so anything that is not a SketchPoint becomes null and leads
        /// to the exception in GetSegmentPoint.
        /// </summary>
        private static SketchPoint GetArcPoint(SketchArc arc, bool isStartPoint)
        {
            if (arc == null)
            {
                return null;
            }
            return isStartPoint ? arc.GetStartPoint2() as SketchPoint : arc.GetEndPoint2() as SketchPoint;
        }

        /// <summary>
        /// append false replaces the selection and true adds to it. A null point and a refused
        /// Select4 throw separate codes, so a missing point can be told apart from one that could
        /// not be selected.
        /// </summary>
        public static void SelectPoint(SketchPoint point, bool append)
        {
            if (point == null)
            {
                throw new InvalidOperationException("[SKETCHCONSTR-004] A sketch point is missing.");
            }
            if (!point.Select4(append, null))
            {
                throw new InvalidOperationException("[SKETCHCONSTR-005] Failed to select a sketch point.");
            }
        }

        public static void SelectSegment(SketchSegment segment, bool append)
        {
            if (segment == null)
            {
                throw new InvalidOperationException("[SKETCHCONSTR-006] A sketch segment is missing.");
            }
            if (!segment.Select4(append, null))
            {
                throw new InvalidOperationException("[SKETCHCONSTR-007] Failed to select a sketch segment.");
            }
        }
    }
}
