/*
 * Turns text references into sketch entities and then uses them to change a SolidWorks part sketch
 * by adding relations and dimensions, setting dimension values and deleting relations, entities or
 * dimensions. PartSketchReferenceResolver looks up each reference in the session's registry of
 * newly created entities first, then among the sketch's named segments and points, and returns a
 * PartSketchTarget. PartSketchConstraintWriter first checks a whole request with
 * IsValidExistingReferences and returns the first error as text. Its apply methods then work
 * through each list and return how many elements took effect, adding a warning for each one that
 * SolidWorks refused. Every apply step clears the document selection afterwards, because
 * SolidWorks commands act on whatever is currently selected.
 */
using System;
using System.Collections.Generic;
using ralroto.Models.SolidWorks.Modeling;
using ralroto.Services.SolidWorks3DModelsGenerator;
using SwConst = SolidWorks.Interop.swconst;
using SwAnnotation = SolidWorks.Interop.sldworks.Annotation;
using SwDimension = SolidWorks.Interop.sldworks.Dimension;
using SwDisplayDimension = SolidWorks.Interop.sldworks.DisplayDimension;
using SwDoc = SolidWorks.Interop.sldworks.ModelDoc2;
using SwFeature = SolidWorks.Interop.sldworks.Feature;
using SwSketch = SolidWorks.Interop.sldworks.Sketch;
using SwSketchArc = SolidWorks.Interop.sldworks.SketchArc;
using SwSketchLine = SolidWorks.Interop.sldworks.SketchLine;
using SwSketchPoint = SolidWorks.Interop.sldworks.SketchPoint;
using SwSketchRelation = SolidWorks.Interop.sldworks.SketchRelation;
using SwSketchSegment = SolidWorks.Interop.sldworks.SketchSegment;

namespace ralroto.Services.SolidWorks.Modeling
{
    /// <summary>
    /// Resolves the sketch entity references used by the part sketch tools.
    /// </summary>
    internal sealed class PartSketchReferenceResolver
    {
        /// <summary>
        /// Used only to find the part origin point.
        /// </summary>
        private readonly SwDoc document;
        private readonly SwSketch sketch;
        /// <summary>
        /// Entities created earlier in the same request, keyed by their id; these are checked
        /// before the sketch itself so that new ids take priority over existing names.
        /// </summary>
        private readonly PartSketchEntityRegistry registry;

        public PartSketchReferenceResolver(SwDoc document, SwSketch sketch, PartSketchEntityRegistry registry)
        {
            this.document = document;
            this.sketch = sketch;
            this.registry = registry;
        }

        /// <summary>
        /// Resolution goes in this order: parse the text, handle the origin, find the base entity,
        /// then, for point references, narrow it to the named point. Each failure returns false
        /// with a coded message in error and a null target. On success the target holds either a
        /// segment or a point, never both, because the point branch clears the segment.
        /// </summary>
        public bool TryResolve(string text, out PartSketchTarget target, out string error)
        {
            target = null;
            PartSketchReference reference;
            if (!PartSketchReference.TryParse(text, out reference, out error))
                return false;

            if (reference.IsOrigin)
                return TryGetOrigin(reference, out target, out error);

            SwSketchSegment segment;
            SwSketchPoint point;
            if (!TryFindBase(reference, out segment, out point, out error))
                return false;

            // A point reference replaces the base with its start, end or center point. If the base
            // was found as a standalone point or a created entity with no segment, GetSegmentPoint
            // receives null, returns null, and the reference fails below with SKETCHBUILD-002.
            if (reference.IsPoint)
            {
                point = GetSegmentPoint(segment, reference.PointName);
                segment = null;
            }

            // This is reached as null and null only when a point name did not match the segment
            // kind, for example asking for the center of a line.
            if (segment == null && point == null)
            {
                error = "[SKETCHBUILD-002] Entity '" + reference.BaseName + "' has no point '" + reference.PointName + "'.";
                return false;
            }

            target = new PartSketchTarget(reference.Text, segment, point);
            return true;
        }

        private bool TryGetOrigin(PartSketchReference reference, out PartSketchTarget target, out string error)
        {
            error = "";
            // The origin comes from the document, not from this sketch, so it resolves even in a
            // sketch that has no entities.
            SwSketchPoint point = SketchOriginSelector.GetOriginPoint(document);
            target = point != null ? new PartSketchTarget(reference.Text, null, point) : null;
            if (target != null)
                return true;

            error = "[SKETCHBUILD-003] The part origin was not found.";
            return false;
        }

        /// <summary>
        /// A registry hit always succeeds, even when the side name is not found and segment is
        /// therefore null. In that case the created entity's point, if it has one, carries the
        /// target. Sketch lookups are case-insensitive, and a segment wins over a point with the
        /// same name because the point search runs only when no segment matched.
        /// </summary>
        private bool TryFindBase(PartSketchReference reference, out SwSketchSegment segment, out SwSketchPoint point, out string error)
        {
            error = "";
            point = null;

            PartSketchCreatedEntity created = registry.Find(reference.BaseName);
            if (created != null)
            {
                // With a side name, only that side's segment is used, for example one edge of a
                // created shape. Without one, the entity's main segment is used.
                segment = reference.SideName.Length > 0 ? GetSide(created, reference.SideName) : created.Segment;
                point = created.Point;
                return true;
            }

            segment = FindSegment(sketch, reference.BaseName);
            point = segment != null ? null : FindPoint(sketch, reference.BaseName);
            if (segment != null || point != null)
                return true;

            error = "[SKETCHBUILD-004] The sketch has no entity '" + reference.BaseName + "'. Entities: " +
                    GetEntityNameList(sketch) + ".";
            return false;
        }

        private static SwSketchSegment GetSide(PartSketchCreatedEntity entity, string side)
        {
            SwSketchSegment segment;
            return entity.Sides.TryGetValue(side, out segment) ? segment : null;
        }

        /// <summary>
        /// A line gives only start or end, and an arc gives center, start or end. Any name other
        /// than "center" or "start" is treated as the end point. Any other segment kind yields
        /// null.
        /// </summary>
        private static SwSketchPoint GetSegmentPoint(SwSketchSegment segment, string pointName)
        {
            SwSketchLine line = segment as SwSketchLine;
            SwSketchArc arc = segment as SwSketchArc;
            if (pointName == "center")
                return arc != null ? arc.GetCenterPoint2() as SwSketchPoint : null;

            bool start = pointName == "start";
            if (line != null)
                return (start ? line.GetStartPoint2() : line.GetEndPoint2()) as SwSketchPoint;
            if (arc != null)
                return (start ? arc.GetStartPoint2() : arc.GetEndPoint2()) as SwSketchPoint;
            return null;
        }

        /// <summary>
        /// Returns the first segment whose name matches, ignoring case, or null. Shared with the
        /// writer for deletion lookups.
        /// </summary>
        public static SwSketchSegment FindSegment(SwSketch sketch, string name)
        {
            foreach (SwSketchSegment segment in PartSketchReader.GetSegments(sketch))
            {
                if (string.Equals(segment.GetName(), name, StringComparison.OrdinalIgnoreCase))
                    return segment;
            }
            return null;
        }

        /// <summary>
        /// The search covers every point the reader returns, while the error listing below shows
        /// only standalone points, so a point can be found here without appearing in that list.
        /// </summary>
        public static SwSketchPoint FindPoint(SwSketch sketch, string name)
        {
            foreach (SwSketchPoint point in PartSketchReader.GetPoints(sketch))
            {
                if (string.Equals(PartSketchReader.GetPointName(point), name, StringComparison.OrdinalIgnoreCase))
                    return point;
            }
            return null;
        }

        /// <summary>
        /// Builds the entity list for error messages: segments first, then standalone points. An
        /// empty sketch gives "none". With 45 names, the first 30 are joined and ", ..." is
        /// appended, which keeps messages short.
        /// </summary>
        public static string GetEntityNameList(SwSketch sketch)
        {
            List<string> names = new List<string>();
            foreach (SwSketchSegment segment in PartSketchReader.GetSegments(sketch))
                names.Add(segment.GetName());
            foreach (SwSketchPoint point in PartSketchReader.GetStandalonePoints(sketch))
                names.Add(PartSketchReader.GetPointName(point));

            if (names.Count == 0)
                return "none";
            if (names.Count <= 30)
                return string.Join(", ", names.ToArray());
            return string.Join(", ", names.GetRange(0, 30).ToArray()) + ", ...";
        }
    }

    /// <summary>
    /// Applies relations, dimensions, dimension values, relation deletions and
    /// entity deletions to a part sketch. Elements that SolidWorks cannot apply
    /// become warnings.
    /// </summary>
    internal sealed class PartSketchConstraintWriter
    {
        /// <summary>
        /// Supplies the document, the application preferences and the dimension-input wrapper used
        /// when adding dimensions.
        /// </summary>
        private readonly ModelingPartSession session;
        private readonly SwSketch sketch;
        /// <summary>
        /// The sketch seen as a feature. When the cast gives null, SketchName is empty and
        /// FindDimension never finds a dimension.
        /// </summary>
        private readonly SwFeature feature;
        private readonly PartSketchReferenceResolver resolver;
        /// <summary>
        /// The caller owns this list; every method here only appends to it.
        /// </summary>
        private readonly List<string> warnings;

        public PartSketchConstraintWriter(ModelingPartSession session, SwSketch sketch, PartSketchReferenceResolver resolver, List<string> warnings)
        {
            this.session = session;
            this.sketch = sketch;
            this.feature = sketch as SwFeature;
            this.resolver = resolver;
            this.warnings = warnings;
        }

        private SwDoc Document
        {
            get { return session.Document; }
        }

        private string SketchName
        {
            get { return feature != null ? feature.Name ?? "" : ""; }
        }

        /// <summary>
        /// This is a read-only check run before any change. The checks go in this order: relations,
        /// dimensions, entity deletions, relation deletions, dimension values. The first failure
        /// wins, and its message carries the request path, such as "relations[0]".
        /// </summary>
        public bool IsValidExistingReferences(PartSketchRequest request, out string error)
        {
            // Relations may reference entities created by this request, so a
            // reference is checked only when it names an existing entity.
            HashSet<string> createdIds = new HashSet<string>(StringComparer.Ordinal);
            foreach (PartSketchEntitySpec entity in request.Entities)
                createdIds.Add(entity.Id);

            for (int i = 0; i < request.Relations.Count; i++)
            {
                string path = GetPath("relations", i);
                if (!AreExistingReferencesValid(request.Relations[i].Entities, createdIds, path, out error))
                    return false;
            }

            for (int i = 0; i < request.Dimensions.Count; i++)
            {
                string path = GetPath("dimensions", i);
                if (!AreExistingReferencesValid(request.Dimensions[i].Entities, createdIds, path, out error))
                    return false;
            }

            if (!AreDeletedEntitiesValid(request.DeleteEntities, out error))
                return false;
            if (!AreDeletedRelationsValid(request.DeleteRelations, out error))
                return false;
            return AreDimensionValuesValid(request.DimensionValues, out error);
        }

        /// <summary>
        /// Every reference is parsed, so syntax errors are caught even for new ids. Only references
        /// that are neither the origin nor a created id are resolved against the sketch, so a typo
        /// in an existing name is reported before anything is written.
        /// </summary>
        private bool AreExistingReferencesValid(IList<string> references, HashSet<string> ids, string path, out string error)
        {
            error = "";
            foreach (string text in references)
            {
                PartSketchReference reference;
                if (!PartSketchReference.TryParse(text, out reference, out error))
                    return false;
                if (reference.IsOrigin || ids.Contains(reference.BaseName))
                    continue;

                PartSketchTarget target;
                if (!resolver.TryResolve(text, out target, out error))
                {
                    error = path + ": " + error;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A name is valid if it matches a segment, a point or a dimension, in that order. The
        /// error left by a failed dimension lookup is replaced by the general SKETCHWRITE-001
        /// message.
        /// </summary>
        private bool AreDeletedEntitiesValid(IList<string> names, out string error)
        {
            error = "";
            foreach (string name in names)
            {
                if (PartSketchReferenceResolver.FindSegment(sketch, name) != null ||
                    PartSketchReferenceResolver.FindPoint(sketch, name) != null)
                    continue;
                if (FindDimension(name, out error) != null)
                    continue;

                error = "[SKETCHWRITE-001] Sketch '" + SketchName + "' has no entity or dimension '" + name +
                        "' to delete. Entities: " + PartSketchReferenceResolver.GetEntityNameList(sketch) + ".";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Indexes refer to the relation list as the reader returns it. For example, with 4
        /// relations, index 4 fails and 3 passes.
        /// </summary>
        private bool AreDeletedRelationsValid(IList<int> indexes, out string error)
        {
            error = "";
            int count = PartSketchReader.GetRelations(sketch).Count;
            foreach (int index in indexes)
            {
                if (index < count)
                    continue;

                error = "[SKETCHWRITE-002] Sketch '" + SketchName + "' has " + count.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                        " relations, so index " + index.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                        " does not exist. Read the sketch to get the relation indexes.";
                return false;
            }
            return true;
        }

        /// <summary>
        /// Besides existing, each dimension must get the matching kind of value. An angular
        /// dimension needs ValueDegrees and a linear one must not have it, so an angle given
        /// value_mm fails with a hint to pass value_deg.
        /// </summary>
        private bool AreDimensionValuesValid(IList<PartSketchDimensionValueSpec> values, out string error)
        {
            error = "";
            for (int i = 0; i < values.Count; i++)
            {
                SwDimension dimension = FindDimension(values[i].Name, out error);
                string path = GetPath("dimension_values", i);
                if (dimension == null)
                {
                    error = path + ": " + error;
                    return false;
                }

                if (PartSketchReader.IsAngular(dimension) != values[i].ValueDegrees.HasValue)
                {
                    error = path + ": dimension '" + values[i].Name + "' is " +
                            (PartSketchReader.IsAngular(dimension)
                                ? "an angle: pass 'value_deg'."
                                : "linear: pass 'value_mm'.");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A name may carry a sketch suffix. For "D1@Sketch2", the part before '@' is looked up,
        /// and "Sketch2" must equal this sketch's name, ignoring case; otherwise SKETCHWRITE-003 is
        /// set and null is returned. A name without '@' is looked up whole.
        /// </summary>
        private SwDimension FindDimension(string name, out string error)
        {
            error = "";
            string idName = name;
            int separator = name.IndexOf('@');
            if (separator >= 0)
            {
                idName = name.Substring(0, separator);
                string sketchName = name.Substring(separator + 1);
                if (!string.Equals(sketchName, SketchName, StringComparison.OrdinalIgnoreCase))
                {
                    error = "[SKETCHWRITE-003] Dimension '" + name + "' belongs to '" + sketchName + "', not to sketch '" + SketchName + "'.";
                    return null;
                }
            }

            SwDisplayDimension display = feature != null ? PartSketchReader.FindDisplayDimension(feature, idName) : null;
            SwDimension result = display != null ? display.GetDimension2(0) : null;
            // The check on error.Length keeps the more specific sketch-mismatch message when both
            // apply.
            if (result == null && error.Length == 0)
                error = "[SKETCHWRITE-004] Sketch '" + SketchName + "' has no dimension '" + name + "'.";
            return result;
        }

        /// <summary>
        /// Each relation is tried on its own, so one failure only adds a warning and the rest still
        /// run. The return value counts the relations that took effect.
        /// </summary>
        public int AddRelations(IList<PartSketchRelationSpec> specs)
        {
            int added = 0;
            for (int i = 0; i < specs.Count; i++)
            {
                if (AddRelation(specs[i], GetPath("relations", i)))
                    added++;
            }
            return added;
        }

        private bool AddRelation(PartSketchRelationSpec spec, string path)
        {
            List<PartSketchTarget> targets;
            if (!TryResolveAll(spec.Entities, path, out targets))
                return false;

            // SketchAddConstraints gives no usable result, so success is found by comparing counts
            // taken before and after.
            int relationCount = PartSketchReader.GetAllRelationCount(sketch);
            int pointCount = PartSketchReader.GetPoints(sketch).Count;
            if (SelectAll(GetSelectionOrder(spec.Type, targets)))
                Document.SketchAddConstraints(GetConstraintName(spec.Type, targets));
            Document.ClearSelection2(true);

            // A drop in the point count is also taken as success, so a relation that leaves the
            // sketch with fewer points counts as applied even when no new relation appears. If
            // selection failed, neither count changes and the warning below is added.
            if (PartSketchReader.GetAllRelationCount(sketch) > relationCount ||
                PartSketchReader.GetPoints(sketch).Count < pointCount)
                return true;

            warnings.Add("[SKETCHWRITE-005] " + path + ": SolidWorks did not add the " +
                         PartSketchSpecReader.GetRelationTypeName(spec.Type) + " relation between " +
                         string.Join(", ", spec.Entities.ToArray()) +
                         ". It does not apply to these entities or the geometry already has it.");
            return false;
        }

        /// <summary>
        /// For all other types, the request order is kept as given.
        /// </summary>
        private static List<PartSketchTarget> GetSelectionOrder(PartSketchRelationType type, List<PartSketchTarget> targets)
        {
            if (type != PartSketchRelationType.Midpoint)
                return targets;

            // The midpoint tool takes the point first and the line after it.
            List<PartSketchTarget> result = targets.FindAll(delegate(PartSketchTarget target) { return target.IsPoint; });
            // FindAll keeps the original order within each group. For example, [line, point]
            // becomes [point, line].
            result.AddRange(targets.FindAll(delegate(PartSketchTarget target) { return !target.IsPoint; }));
            return result;
        }

        /// <summary>
        /// Horizontal and vertical change name when every target is a point. Any type not listed,
        /// including symmetric, falls to sgSYMMETRIC.
        /// </summary>
        private static string GetConstraintName(PartSketchRelationType type, List<PartSketchTarget> targets)
        {
            bool pointsOnly = targets.TrueForAll(delegate(PartSketchTarget target) { return target.IsPoint; });
            switch (type)
            {
                case PartSketchRelationType.Horizontal: return pointsOnly ? "sgHORIZPOINTS" : "sgHORIZONTAL2D";
                case PartSketchRelationType.Vertical: return pointsOnly ? "sgVERTPOINTS" : "sgVERTICAL2D";
                case PartSketchRelationType.Coincident: return "sgCOINCIDENT";
                case PartSketchRelationType.Collinear: return "sgCOLINEAR";
                case PartSketchRelationType.Parallel: return "sgPARALLEL";
                case PartSketchRelationType.Perpendicular: return "sgPERPENDICULAR";
                case PartSketchRelationType.Tangent: return "sgTANGENT";
                case PartSketchRelationType.Equal: return "sgSAMELENGTH";
                case PartSketchRelationType.Concentric: return "sgCONCENTRIC";
                case PartSketchRelationType.Midpoint: return "sgATMIDDLE";
                case PartSketchRelationType.Fix: return "sgFIXED";
                case PartSketchRelationType.Coradial: return "sgCORADIAL";
                default: return "sgSYMMETRIC";
            }
        }

        /// <summary>
        /// Stops at the first reference that does not resolve and skips the whole element with one
        /// SKETCHWRITE-006 warning; a partial list is never used.
        /// </summary>
        private bool TryResolveAll(IList<string> references, string path, out List<PartSketchTarget> targets)
        {
            targets = new List<PartSketchTarget>();
            foreach (string text in references)
            {
                PartSketchTarget target;
                string error;
                if (!resolver.TryResolve(text, out target, out error))
                {
                    warnings.Add("[SKETCHWRITE-006] " + path + " was skipped: " + error);
                    return false;
                }
                targets.Add(target);
            }
            return true;
        }

        /// <summary>
        /// The first target replaces the selection and later ones are appended. Selection stops at
        /// the first target that cannot be selected, and the caller then skips the command.
        /// </summary>
        private bool SelectAll(List<PartSketchTarget> targets)
        {
            Document.ClearSelection2(true);
            for (int i = 0; i < targets.Count; i++)
            {
                if (!targets[i].Select(i > 0))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The sketch-to-model transform is built once for all specs. The loop runs inside both
        /// wrappers, so the preference changes and the suppressed dimension input cover every
        /// dimension and are undone once at the end.
        /// </summary>
        public int AddDimensions(IList<PartSketchDimensionSpec> specs)
        {
            if (specs.Count == 0)
                return 0;

            int added = 0;
            PartSketchTransform transform = PartSketchTransform.Create(session.Application, sketch);
            session.RunWithoutDimensionInput(delegate
            {
                RunWithDrivenOverdefiningDimensions(delegate
                {
                    for (int i = 0; i < specs.Count; i++)
                    {
                        string path = GetPath("dimensions", i);
                        if (AddDimension(specs[i], path, transform))
                            added++;
                    }
                });
            });
            return added;
        }

        /// <summary>
        /// Saves the two application toggles named driveDimensions and allowDuplicate, sets them to
        /// false and true for the action, and restores the saved values in finally, so the user's
        /// preferences come back even when the action throws.
        /// </summary>
        private void RunWithDrivenOverdefiningDimensions(Action action)
        {
            const int driveDimensions = 100;
            const int allowDuplicate = 101;
            bool driveValue = session.Application.GetUserPreferenceToggle(driveDimensions);
            bool allowValue = session.Application.GetUserPreferenceToggle(allowDuplicate);

            session.Application.SetUserPreferenceToggle(driveDimensions, false);
            session.Application.SetUserPreferenceToggle(allowDuplicate, true);
            try
            {
                action();
            }
            finally
            {
                session.Application.SetUserPreferenceToggle(driveDimensions, driveValue);
                session.Application.SetUserPreferenceToggle(allowDuplicate, allowValue);
            }
        }

        /// <summary>
        /// A dimension goes through resolving, type checks, placement, selection, creation, naming
        /// and finally value. Any failure before creation adds one warning and returns false,
        /// leaving the sketch unchanged.
        /// </summary>
        private bool AddDimension(PartSketchDimensionSpec spec, string path, PartSketchTransform transform)
        {
            List<PartSketchTarget> targets;
            if (!TryResolveAll(spec.Entities, path, out targets))
                return false;
            if (!IsDimensionTargetValid(spec.Type, targets, path))
                return false;

            // An explicit position in the spec takes priority. Otherwise the placement helper
            // computes one, and a null result is reported as parallel lines.
            double[] position = spec.PositionMm ?? PartSketchDimensionPlacement.GetPosition(spec.Type, targets);
            if (position == null)
            {
                warnings.Add("[SKETCHWRITE-007] " + path + " was skipped: the lines are parallel, so they form no angle.");
                return false;
            }

            object result = null;
            if (SelectAll(targets))
                result = CreateDimension(spec.Type, transform.ToModelMeters(position[0], position[1]));
            Document.ClearSelection2(true);

            // Creation is judged by the returned display dimension and its underlying dimension.
            // Any other result counts as a failure.
            SwDisplayDimension created = result as SwDisplayDimension;
            SwDimension dimension = created != null ? created.GetDimension2(0) : null;
            if (dimension == null)
            {
                warnings.Add("[SKETCHWRITE-008] " + path + ": SolidWorks did not add the " +
                             PartSketchSpecReader.GetDimensionTypeName(spec.Type) + " dimension for " +
                             string.Join(", ", spec.Entities.ToArray()) + ".");
                return false;
            }

            SetDimensionName(dimension, spec.Name, path);
            SetCreatedDimensionValue(dimension, spec, path);
            return true;
        }

        /// <summary>
        /// Length, Angle and any other type not listed use the general AddDimension2, whose result
        /// depends on the current selection.
        /// </summary>
        private object CreateDimension(PartSketchDimensionType type, double[] modelPosition)
        {
            double x = modelPosition[0];
            double y = modelPosition[1];
            double z = modelPosition[2];
            switch (type)
            {
                case PartSketchDimensionType.HorizontalDistance:
                    return Document.AddHorizontalDimension2(x, y, z);
                case PartSketchDimensionType.VerticalDistance:
                    return Document.AddVerticalDimension2(x, y, z);
                case PartSketchDimensionType.Radius:
                    return Document.AddRadialDimension2(x, y, z);
                case PartSketchDimensionType.Diameter:
                    return Document.AddDiameterDimension2(x, y, z);
                default:
                    return Document.AddDimension2(x, y, z);
            }
        }

        /// <summary>
        /// The checks run one after another, and a later match overwrites an earlier requirement.
        /// For example, HorizontalDistance on a single arc gives "a line or two entities", while
        /// Angle on a line and a point gives "two lines".
        /// </summary>
        private bool IsDimensionTargetValid(PartSketchDimensionType type, List<PartSketchTarget> targets, string path)
        {
            string requirement = "";
            if (type == PartSketchDimensionType.Length && !targets[0].IsLine)
                requirement = "a line";
            if ((type == PartSketchDimensionType.Radius || type == PartSketchDimensionType.Diameter) && !targets[0].IsArc)
                requirement = "an arc or a circle";
            if (type == PartSketchDimensionType.Angle &&
                !targets.TrueForAll(delegate(PartSketchTarget target) { return target.IsLine; }))
                requirement = "two lines";
            if (targets.Count == 1 && !targets[0].IsLine &&
                (type == PartSketchDimensionType.HorizontalDistance || type == PartSketchDimensionType.VerticalDistance))
                requirement = "a line or two entities";

            if (requirement.Length == 0)
                return true;

            warnings.Add("[SKETCHWRITE-009] " + path + " was skipped: a " +
                         PartSketchSpecReader.GetDimensionTypeName(type) + " dimension needs " + requirement + ".");
            return false;
        }

        /// <summary>
        /// An empty name leaves the name SolidWorks assigned. After assigning, the name is read
        /// back and compared exactly, ignoring nothing, and a difference becomes a warning rather
        /// than a failure, so the dimension still counts as added.
        /// </summary>
        private void SetDimensionName(SwDimension dimension, string name, string path)
        {
            if (name.Length == 0)
                return;

            dimension.Name = name;
            string actualName = dimension.Name ?? "";
            if (string.Equals(actualName, name, StringComparison.Ordinal))
                return;

            warnings.Add("[SKETCHWRITE-010] " + path + ": SolidWorks kept the dimension name '" + actualName +
                         "' instead of '" + name + "'. The sketch already has a dimension with this name.");
        }

        /// <summary>
        /// The driven check comes first and warns even when no value was requested. A dimension
        /// created as driven cannot take a value, and the warning explains how to free it.
        /// </summary>
        private void SetCreatedDimensionValue(SwDimension dimension, PartSketchDimensionSpec spec, string path)
        {
            bool hasValue = spec.ValueMm.HasValue || spec.ValueDegrees.HasValue;
            if (PartSketchReader.IsDriven(dimension))
            {
                warnings.Add("[SKETCHWRITE-011] " + path + ": dimension '" + dimension.Name +
                             "' was created as driven (reference) because the geometry is already defined" +
                             (hasValue ? ", so its value was not applied" : "") +
                             ". Remove a relation or another dimension that fixes this size, or delete this dimension.");
                return;
            }

            if (!hasValue)
                return;

            // Degrees take priority when both are present. Values are converted to the system
            // units that SetSystemValue3 expects, which are meters and radians.
            double systemValue = spec.ValueDegrees.HasValue
                ? ModelingArgumentReader.ToRadians(spec.ValueDegrees.Value)
                : ModelingArgumentReader.ToMeters(spec.ValueMm.Value);
            SetDimensionValue(dimension, systemValue, path);
        }

        /// <summary>
        /// Applies the value to the current configuration only. Any status other than success
        /// becomes a warning showing the enum member name, or the raw number when the status is not
        /// defined in the enum.
        /// </summary>
        private bool SetDimensionValue(SwDimension dimension, double systemValue, string path)
        {
            const int thisConfiguration = 1;
            int status = dimension.SetSystemValue3(systemValue, thisConfiguration, null);
            if (status == (int)SwConst.swSetValueReturnStatus_e.swSetValue_Successful)
                return true;

            string statusName = Enum.GetName(typeof(SwConst.swSetValueReturnStatus_e), status) ??
                                status.ToString(System.Globalization.CultureInfo.InvariantCulture);
            warnings.Add("[SKETCHWRITE-012] " + path + ": SolidWorks did not set the value of dimension '" +
                         dimension.Name + "' (" + statusName + ").");
            return false;
        }

        /// <summary>
        /// Each value is handled independently. A missing dimension becomes a SKETCHWRITE-013
        /// warning built from FindDimension's message, and the loop continues.
        /// </summary>
        public int SetDimensionValues(IList<PartSketchDimensionValueSpec> values)
        {
            int changed = 0;
            for (int i = 0; i < values.Count; i++)
            {
                string path = GetPath("dimension_values", i);
                string error;
                SwDimension dimension = FindDimension(values[i].Name, out error);
                if (dimension == null)
                {
                    warnings.Add("[SKETCHWRITE-013] " + path + " was skipped: " + error);
                    continue;
                }

                if (SetExistingDimensionValue(dimension, values[i], path))
                    changed++;
            }
            return changed;
        }

        /// <summary>
        /// The mm branch reads ValueMm.Value, so one of the two values must be set.
        /// AreDimensionValuesValid checks that the value kind matches the dimension.
        /// </summary>
        private bool SetExistingDimensionValue(SwDimension dimension, PartSketchDimensionValueSpec value, string path)
        {
            if (PartSketchReader.IsDriven(dimension))
            {
                warnings.Add("[SKETCHWRITE-014] " + path + ": dimension '" + dimension.Name +
                             "' is driven (reference): it shows the size set by other relations and dimensions and cannot take a value.");
                return false;
            }

            double systemValue = value.ValueDegrees.HasValue
                ? ModelingArgumentReader.ToRadians(value.ValueDegrees.Value)
                : ModelingArgumentReader.ToMeters(value.ValueMm.Value);
            return SetDimensionValue(dimension, systemValue, path);
        }

        /// <summary>
        /// The relation list is read once before any deletion, so every index refers to the sketch
        /// as it was when this call began, not as it shrinks. The indexes are expected to be below
        /// the relation count, which AreDeletedRelationsValid checks.
        /// </summary>
        public int DeleteRelations(IList<int> indexes)
        {
            if (indexes.Count == 0)
                return 0;

            List<SwSketchRelation> relations = PartSketchReader.GetRelations(sketch);
            int deleted = 0;
            foreach (int index in indexes)
            {
                if (sketch.RelationManager.DeleteRelation(relations[index]))
                    deleted++;
                else
                    warnings.Add("[SKETCHWRITE-015] SolidWorks did not delete relation " +
                                 index.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".");
            }
            return deleted;
        }

        public int DeleteEntities(IList<string> names)
        {
            int deleted = 0;
            foreach (string name in names)
            {
                if (DeleteEntity(name))
                    deleted++;
            }
            return deleted;
        }

        /// <summary>
        /// Selection is cleared before and after, so a leftover selection is neither deleted by
        /// mistake nor carried into the next name. The warning tells apart a name that could not be
        /// selected from a delete that SolidWorks refused.
        /// </summary>
        private bool DeleteEntity(string name)
        {
            Document.ClearSelection2(true);
            bool selected = SelectForDeletion(name);
            bool deleted = selected && Document.Extension.DeleteSelection2(0);
            Document.ClearSelection2(true);

            if (deleted)
                return true;

            warnings.Add("[SKETCHWRITE-016] SolidWorks did not delete '" + name + "' from sketch '" + SketchName +
                         "'" + (selected ? "." : ": it could not be selected."));
            return false;
        }

        private bool SelectForDeletion(string name)
        {
            SwSketchSegment segment = PartSketchReferenceResolver.FindSegment(sketch, name);
            if (segment != null)
                return segment.Select4(false, null);

            SwSketchPoint point = PartSketchReferenceResolver.FindPoint(sketch, name);
            if (point != null)
                return point.Select4(false, null);

            string error;
            SwDimension dimension = FindDimension(name, out error);
            SwDisplayDimension display = dimension != null && feature != null
                ? PartSketchReader.FindDisplayDimension(feature, dimension.Name)
                : null;
            SwAnnotation annotation = display != null ? display.GetAnnotation() as SwAnnotation : null;
            return annotation != null && annotation.Select3(false, null);
        }

        /// <summary>
        /// Builds request paths such as "dimension_values[3]" with invariant digits, so messages
        /// look the same under any culture.
        /// </summary>
        private static string GetPath(string key, int index)
        {
            return key + "[" + index.ToString(System.Globalization.CultureInfo.InvariantCulture) + "]";
        }
    }
}
