/*
 * Reads sketch features of a part into plain info objects, either list rows for the UI or a full
 * definition with frame, entities, dimensions and relations. GetSketchFeatures walks top-level
 * features plus one level of sub-features. Read then fills a PartSketchInfo from the specific
 * Sketch. Points are identified by GetPointKey, the colon-joined GetID array. Points owned by
 * lines and arcs get labels such as "Line1.start", and any other point counts as standalone.
 * Lengths and angles are converted from API meters and radians through ModelingArgumentReader.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Modeling;

namespace ralroto.Services.SolidWorks.Modeling
{
    internal static class PartSketchReader
    {
        /// <summary>
        /// Compared ordinally against GetTypeName2, so only this exact type string counts as a
        /// sketch.
        /// </summary>
        public const string SketchFeatureType = "ProfileFeature";
        public const string Sketch3DFeatureType = "3DProfileFeature";
        /// <summary>
        /// Caps the entities Read exports; EntityCount still reports the full total and IsTruncated
        /// flags the cut.
        /// </summary>
        public const int MaximumEntities = 500;

        /// <summary>
        /// Checked against raw point coordinates before any millimetre conversion.
        /// </summary>
        private const double OriginTolerance = 1e-9;
        /// <summary>
        /// API codes compared as integers; most have no named enum member.
        /// </summary>
        private const int AngularDimensionParamType = (int)swDimensionParamType_e.swDimensionParamTypeDoubleAngular;
        /// <summary>
        /// Mapped to "diameter" alongside the named diameter member.
        /// </summary>
        private const int SecondDiameterDimensionType = 15;
        /// <summary>
        /// This and the next two codes are treated as dimension relations and left out of the
        /// relation list.
        /// </summary>
        private const int DimensionRelationType41 = 41;
        private const int DimensionRelationType43 = 43;
        private const int DimensionRelationType44 = 44;

        /// <summary>Finds sketch features among the top-level features and their sub-features.</summary>
        public static List<Feature> GetSketchFeatures(ModelDoc2 document)
        {
            // Results keep feature-tree order, top-level feature first and then its sub-features.
            List<Feature> sketches = new List<Feature>();
            // Case-insensitive names let a sketch reached twice, or two sketches whose names
            // differ only in case, appear once; the first one seen wins.
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            for (Feature feature = document.FirstFeature() as Feature;
                 feature != null;
                 feature = feature.GetNextFeature() as Feature)
            {
                AddSketchFeature(feature, sketches, names);
                // Only direct sub-features are visited, not deeper levels.
                for (Feature child = feature.GetFirstSubFeature() as Feature;
                     child != null;
                     child = child.GetNextSubFeature() as Feature)
                {
                    AddSketchFeature(child, sketches, names);
                }
            }

            return sketches;
        }

        private static void AddSketchFeature(
            Feature feature,
            List<Feature> sketches,
            HashSet<string> names)
        {
            // A null name counts as "", so at most one unnamed sketch is kept.
            if (!IsSketchFeature(feature) || !names.Add(feature.Name ?? ""))
                return;

            sketches.Add(feature);
        }

        public static bool IsSketchFeature(Feature feature)
        {
            return feature != null &&
                string.Equals(
                    feature.GetTypeName2(),
                    SketchFeatureType,
                    StringComparison.Ordinal);
        }

        /// <summary>Creates a lightweight row for the UI sketch list.</summary>
        public static PartSketchListItem ReadListItem(Feature feature)
        {
            // A feature whose specific feature is not a Sketch still yields a row, with status
            // computed from 0 and entity count 0.
            Sketch sketch = feature.GetSpecificFeature2() as Sketch;
            return new PartSketchListItem
            {
                Name = feature.Name ?? "",
                ConstrainedStatus = GetStatusName(sketch),
                EntityCount = sketch == null
                    ? 0
                    : GetSegments(sketch).Count + GetStandalonePoints(sketch).Count,
                IsUsedByFeature = ModelingFeatureTools.GetDependentNames(feature).Count > 0,
            };
        }

        /// <summary>Reads sketch definition data without changing its editing state.</summary>
        public static PartSketchInfo Read(
            SldWorks application,
            Feature feature,
            Dictionary<string, string> idsByName)
        {
            // Entities, dimensions and relations are filled after the frame. The frame step throws
            // SKETCHREAD-002 or SKETCHREAD-003 if the coordinate system cannot be read, so Read
            // fails instead of returning partial info.
            Sketch sketch = feature.GetSpecificFeature2() as Sketch;
            if (sketch == null)
                throw new InvalidOperationException(
                    $"[SKETCHREAD-001] Sketch '{feature.Name}' could not be read.");

            PartSketchInfo info = new PartSketchInfo
            {
                Name = feature.Name ?? "",
                Reference = GetReferenceName(sketch),
                ConstrainedStatus = GetStatusName(sketch),
                IsUsedByFeature = ModelingFeatureTools.GetDependentNames(feature).Count > 0,
                Frame = PartSketchTransform.Create(application, sketch).GetFrame(),
            };
            // A null id map becomes empty, so every entity is exported without an Id.
            SetEntities(info, sketch, idsByName ?? new Dictionary<string, string>());
            SetDimensions(info, feature);
            SetRelations(info, sketch);
            return info;
        }

        /// <summary>
        /// A null sketch is looked up as status 0; any code not listed returns "unknown".
        /// </summary>
        public static string GetStatusName(Sketch sketch)
        {
            int status = sketch == null ? 0 : sketch.GetConstrainedStatus();
            switch (status)
            {
                case (int)swConstrainedStatus_e.swFullyConstrained:
                    return "fully_defined";
                case (int)swConstrainedStatus_e.swUnderConstrained:
                    return "under_defined";
                case (int)swConstrainedStatus_e.swOverConstrained:
                    return "over_defined";
                case (int)swConstrainedStatus_e.swNoSolution:
                    return "no_solution";
                case (int)swConstrainedStatus_e.swInvalidSolution:
                    return "invalid_solution";
                default:
                    return "unknown";
            }
        }

        /// <summary>
        /// A reference that is a feature, such as a plane, gives its name. A face reference gives
        /// the fixed text "planar face", and anything else gives "".
        /// </summary>
        private static string GetReferenceName(Sketch sketch)
        {
            int referenceType = 0;
            Feature reference = sketch.GetReferenceEntity(ref referenceType) as Feature;
            if (reference != null)
                return reference.Name ?? "";
            return referenceType == (int)swSelectType_e.swSelFACES
                ? "planar face"
                : "";
        }

        /// <summary>Line, arc, circle, ellipse, spline, and parabola entities.</summary>
        public static List<SketchSegment> GetSegments(Sketch sketch)
        {
            List<SketchSegment> segments = new List<SketchSegment>();
            // A null array from the API gives an empty list; elements that are not segments are
            // skipped.
            object[] values = sketch.GetSketchSegments() as object[];
            if (values == null)
                return segments;

            foreach (object value in values)
            {
                if (value is SketchSegment segment)
                    segments.Add(segment);
            }
            return segments;
        }

        public static List<SketchPoint> GetPoints(Sketch sketch)
        {
            List<SketchPoint> points = new List<SketchPoint>();
            object[] values = sketch.GetSketchPoints2() as object[];
            if (values == null)
                return points;

            foreach (object value in values)
            {
                if (value is SketchPoint point)
                    points.Add(point);
            }
            return points;
        }

        /// <summary>
        /// Only points of lines and arcs are labelled, so points belonging to ellipses, splines or
        /// parabolas count as standalone too.
        /// </summary>
        public static List<SketchPoint> GetStandalonePoints(Sketch sketch)
        {
            Dictionary<string, string> segmentPoints = GetSegmentPointLabels(sketch);
            List<SketchPoint> points = new List<SketchPoint>();
            foreach (SketchPoint point in GetPoints(sketch))
            {
                if (!segmentPoints.ContainsKey(GetPointKey(point)))
                    points.Add(point);
            }
            return points;
        }

        /// <summary>
        /// Uses only the last ID element: an ID of [3, 7] gives "Point7", and a missing or empty ID
        /// gives "Point0".
        /// </summary>
        public static string GetPointName(SketchPoint point)
        {
            int[] ids = point.GetID() as int[];
            int ownerId = ids == null || ids.Length == 0 ? 0 : ids[ids.Length - 1];
            return "Point" + ownerId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Joins the whole ID, so [3, 7] becomes "3:7". A null point or ID gives "", which
        /// AddPointLabel never stores, so such points always look standalone.
        /// </summary>
        private static string GetPointKey(SketchPoint point)
        {
            int[] ids = point == null ? null : point.GetID() as int[];
            if (ids == null)
                return "";
            string[] values = new string[ids.Length];
            for (int index = 0; index < ids.Length; index++)
                values[index] = ids[index].ToString(CultureInfo.InvariantCulture);
            return string.Join(":", values);
        }

        /// <summary>
        /// A point shared by two segments keeps the label of whichever segment comes first in
        /// GetSketchSegments order. Full circles label only their centre.
        /// </summary>
        private static Dictionary<string, string> GetSegmentPointLabels(Sketch sketch)
        {
            Dictionary<string, string> labels = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (SketchSegment segment in GetSegments(sketch))
            {
                string segmentName = segment.GetName() ?? "";
                SketchLine line = segment as SketchLine;
                SketchArc arc = segment as SketchArc;
                if (line != null)
                {
                    AddPointLabel(labels, line.GetStartPoint2() as SketchPoint, segmentName + ".start");
                    AddPointLabel(labels, line.GetEndPoint2() as SketchPoint, segmentName + ".end");
                }
                if (arc != null)
                {
                    AddPointLabel(labels, arc.GetCenterPoint2() as SketchPoint, segmentName + ".center");
                    if (arc.IsCircle() != 1)
                    {
                        AddPointLabel(labels, arc.GetStartPoint2() as SketchPoint, segmentName + ".start");
                        AddPointLabel(labels, arc.GetEndPoint2() as SketchPoint, segmentName + ".end");
                    }
                }
            }
            return labels;
        }

        private static void AddPointLabel(
            Dictionary<string, string> labels,
            SketchPoint point,
            string label)
        {
            string key = GetPointKey(point);
            if (key.Length > 0 && !labels.ContainsKey(key))
                labels.Add(key, label);
        }

        /// <summary>
        /// Segments go in before standalone points, and output stops at MaximumEntities. For
        /// example, 480 segments and 40 points give EntityCount 520, IsTruncated true, and only the
        /// first 20 points exported.
        /// </summary>
        private static void SetEntities(
            PartSketchInfo info,
            Sketch sketch,
            Dictionary<string, string> idsByName)
        {
            List<SketchSegment> segments = GetSegments(sketch);
            List<SketchPoint> points = GetStandalonePoints(sketch);
            info.EntityCount = segments.Count + points.Count;
            info.IsTruncated = info.EntityCount > MaximumEntities;

            foreach (SketchSegment segment in segments)
            {
                if (info.Entities.Count >= MaximumEntities)
                    return;
                info.Entities.Add(SetEntityId(ReadSegment(segment), idsByName));
            }
            foreach (SketchPoint sketchPoint in points)
            {
                if (info.Entities.Count >= MaximumEntities)
                    return;
                PartSketchEntityInfo point = new PartSketchEntityInfo
                {
                    Name = GetPointName(sketchPoint),
                    Type = "point",
                    AtMm = GetPointMm(sketchPoint),
                };
                info.Entities.Add(SetEntityId(point, idsByName));
            }
        }

        /// <summary>
        /// Id is set only when the caller's map holds the entity's name.
        /// </summary>
        private static PartSketchEntityInfo SetEntityId(
            PartSketchEntityInfo entity,
            Dictionary<string, string> idsByName)
        {
            string id;
            if (idsByName.TryGetValue(entity.Name, out id))
                entity.Id = id;
            return entity;
        }

        /// <summary>
        /// Every segment type gets name, type, construction flag and length; only lines and arcs
        /// also get coordinates.
        /// </summary>
        private static PartSketchEntityInfo ReadSegment(SketchSegment segment)
        {
            PartSketchEntityInfo entity = new PartSketchEntityInfo
            {
                Name = segment.GetName() ?? "",
                Type = GetSegmentTypeName(segment),
                IsConstruction = segment.ConstructionGeometry,
                LengthMm = ModelingArgumentReader.ToMillimeters(segment.GetLength()),
            };

            if (segment is SketchLine line)
            {
                entity.StartMm = GetPointMm(line.GetStartPoint2() as SketchPoint);
                entity.EndMm = GetPointMm(line.GetEndPoint2() as SketchPoint);
            }
            if (segment is SketchArc arc)
                SetArc(entity, arc);
            return entity;
        }

        private static void SetArc(PartSketchEntityInfo entity, SketchArc arc)
        {
            entity.CenterMm = GetPointMm(arc.GetCenterPoint2() as SketchPoint);
            entity.RadiusMm = ModelingArgumentReader.ToMillimeters(arc.GetRadius());
            if (arc.IsCircle() == 1)
                return;

            entity.StartMm = GetPointMm(arc.GetStartPoint2() as SketchPoint);
            entity.EndMm = GetPointMm(arc.GetEndPoint2() as SketchPoint);
            // A negative GetRotationDir is reported as clockwise, the same test GetRadialPosition
            // uses for placement.
            entity.Direction = arc.GetRotationDir() < 0 ? "clockwise" : "counterclockwise";
        }

        private static string GetSegmentTypeName(SketchSegment segment)
        {
            // The cast makes GetType call the API's segment-type method instead of object.GetType.
            int type = ((ISketchSegment)segment).GetType();
            switch (type)
            {
                case (int)swSketchSegments_e.swSketchLINE:
                    return "line";
                case (int)swSketchSegments_e.swSketchARC:
                    // Circles share the arc code and are told apart with IsCircle.
                    return segment is SketchArc arc && arc.IsCircle() == 1 ? "circle" : "arc";
                case (int)swSketchSegments_e.swSketchELLIPSE:
                    return "ellipse";
                case (int)swSketchSegments_e.swSketchSPLINE:
                    return "spline";
                case (int)swSketchSegments_e.swSketchPARABOLA:
                    return "parabola";
                default:
                    return "other";
            }
        }

        /// <summary>
        /// Reads only X and Y as sketch-plane coordinates; Z is not read. A null point gives null.
        /// </summary>
        public static double[] GetPointMm(SketchPoint point)
        {
            if (point == null)
                return null;
            return new[]
            {
                ModelingArgumentReader.ToMillimeters(point.X),
                ModelingArgumentReader.ToMillimeters(point.Y),
            };
        }

        /// <summary>All driving and driven display dimensions on the sketch.</summary>
        public static List<DisplayDimension> GetDisplayDimensions(Feature feature)
        {
            // The API works as a cursor: each display dimension is passed back in to get the next
            // one, until null.
            List<DisplayDimension> dimensions = new List<DisplayDimension>();
            for (object value = feature.GetFirstDisplayDimension();
                 value != null;
                 value = feature.GetNextDisplayDimension(value))
            {
                if (value is DisplayDimension dimension)
                    dimensions.Add(dimension);
            }
            return dimensions;
        }

        /// <summary>
        /// Matches, case-insensitively, the short name that SetDimensions exports as Name, not
        /// FullName; the first match wins.
        /// </summary>
        public static DisplayDimension FindDisplayDimension(Feature feature, string name)
        {
            foreach (DisplayDimension displayDimension in GetDisplayDimensions(feature))
            {
                Dimension dimension = displayDimension.GetDimension2(0);
                if (dimension != null &&
                    string.Equals(dimension.Name, name, StringComparison.OrdinalIgnoreCase))
                    return displayDimension;
            }
            return null;
        }

        public static bool IsAngular(Dimension dimension)
        {
            // The angular parameter type marks an angular dimension, which decides degrees versus
            // millimetres.
            return ((IDimension)dimension).GetType() == AngularDimensionParamType;
        }

        public static bool IsDriven(Dimension dimension)
        {
            return dimension.DrivenState ==
                (int)swDimensionDrivenState_e.swDimensionDriven;
        }

        /// <summary>API value converted from SolidWorks meters or radians.</summary>
        public static double GetValue(Dimension dimension)
        {
            double value = dimension.SystemValue;
            return IsAngular(dimension)
                ? ModelingArgumentReader.ToDegrees(value)
                : ModelingArgumentReader.ToMillimeters(value);
        }

        /// <summary>
        /// Display dimensions without a Dimension are skipped. Type comes from the display
        /// dimension's Type2, while Value and Unit both follow IsAngular, so they always agree.
        /// </summary>
        private static void SetDimensions(PartSketchInfo info, Feature feature)
        {
            foreach (DisplayDimension displayDimension in GetDisplayDimensions(feature))
            {
                Dimension dimension = displayDimension.GetDimension2(0);
                if (dimension == null)
                    continue;

                string name = dimension.Name ?? "";
                info.Dimensions.Add(new PartSketchDimensionInfo
                {
                    Name = name,
                    FullName = name + "@" + info.Name,
                    Type = GetDimensionTypeName(displayDimension.Type2),
                    Value = GetValue(dimension),
                    Unit = IsAngular(dimension) ? "deg" : "mm",
                    IsDriven = IsDriven(dimension),
                });
            }
        }

        /// <summary>
        /// Codes not listed map to "other".
        /// </summary>
        private static string GetDimensionTypeName(int type)
        {
            switch (type)
            {
                case (int)swDimensionType_e.swLinearDimension:
                    return "linear";
                case (int)swDimensionType_e.swHorLinearDimension:
                    return "horizontal_distance";
                case (int)swDimensionType_e.swVertLinearDimension:
                    return "vertical_distance";
                case (int)swDimensionType_e.swAngularDimension:
                    return "angle";
                case (int)swDimensionType_e.swRadialDimension:
                    return "radius";
                case (int)swDimensionType_e.swDiameterDimension:
                    return "diameter";
                case SecondDiameterDimensionType:
                    return "diameter";
                case (int)swDimensionType_e.swArcLengthDimension:
                    return "arc_length";
                default:
                    return "other";
            }
        }

        /// <summary>
        /// Counts every relation, including the dimension relations that GetRelations filters out.
        /// </summary>
        public static int GetAllRelationCount(Sketch sketch)
        {
            object[] relations = sketch.RelationManager.GetRelations((int)swSketchRelationFilterType_e.swAll) as object[];
            return relations == null ? 0 : relations.Length;
        }

        public static List<SketchRelation> GetRelations(Sketch sketch)
        {
            List<SketchRelation> relations = new List<SketchRelation>();
            object[] values = sketch.RelationManager.GetRelations(
                (int)swSketchRelationFilterType_e.swAll) as object[];
            if (values == null)
                return relations;
            foreach (object value in values)
            {
                // Only geometric relations are kept; dimension-driven ones are exported through
                // SetDimensions instead.
                if (!(value is SketchRelation relation) || IsDimensionRelation(relation.GetRelationType()))
                    continue;
                relations.Add(relation);
            }
            return relations;
        }

        private static bool IsDimensionRelation(int type)
        {
            return type == (int)swConstraintType_e.swConstraintType_DISTANCE ||
                type == (int)swConstraintType_e.swConstraintType_ANGLE ||
                type == (int)swConstraintType_e.swConstraintType_RADIUS ||
                type == (int)swConstraintType_e.swConstraintType_DIAMETER ||
                type == DimensionRelationType41 ||
                type == DimensionRelationType43 ||
                type == DimensionRelationType44;
        }

        /// <summary>
        /// Standalone points are added to the labels as "PointN", after the segment points. Index
        /// is the position in the filtered list, not in the API's full list.
        /// </summary>
        private static void SetRelations(PartSketchInfo info, Sketch sketch)
        {
            Dictionary<string, string> labels = GetSegmentPointLabels(sketch);
            foreach (SketchPoint point in GetStandalonePoints(sketch))
                AddPointLabel(labels, point, GetPointName(point));
            List<SketchRelation> relations = GetRelations(sketch);
            for (int index = 0; index < relations.Count; index++)
            {
                PartSketchRelationInfo relation = new PartSketchRelationInfo
                {
                    Index = index,
                    Type = GetRelationTypeName(relations[index].GetRelationType()),
                };
                // A null entity array gives a relation with no entities.
                foreach (object entity in relations[index].GetEntities() as object[] ?? new object[0])
                    relation.Entities.Add(GetRelationEntityLabel(entity, labels));
                info.Relations.Add(relation);
            }
        }

        /// <summary>
        /// Segments are named by their name and known points by their label. An unlabelled point at
        /// (0,0,0) within tolerance is "origin". Any other point or object is "external".
        /// </summary>
        private static string GetRelationEntityLabel(
            object entity,
            Dictionary<string, string> labels)
        {
            if (entity is SketchSegment segment)
                return segment.GetName() ?? "";
            if (!(entity is SketchPoint point))
                return "external";

            string label;
            if (labels.TryGetValue(GetPointKey(point), out label))
                return label;
            if (Math.Abs(point.X) < OriginTolerance &&
                Math.Abs(point.Y) < OriginTolerance &&
                Math.Abs(point.Z) < OriginTolerance)
                return "origin";
            return "external";
        }

        private static string GetRelationTypeName(int type)
        {
            switch (type)
            {
                // Pairs of API codes collapse into one name, and SAMELENGTH is exported as
                // "equal".
                case (int)swConstraintType_e.swConstraintType_HORIZONTAL:
                case (int)swConstraintType_e.swConstraintType_HORIZPOINTS:
                    return "horizontal";
                case (int)swConstraintType_e.swConstraintType_VERTICAL:
                case (int)swConstraintType_e.swConstraintType_VERTPOINTS:
                    return "vertical";
                case (int)swConstraintType_e.swConstraintType_COINCIDENT:
                    return "coincident";
                case (int)swConstraintType_e.swConstraintType_COLINEAR:
                    return "collinear";
                case (int)swConstraintType_e.swConstraintType_PARALLEL:
                    return "parallel";
                case (int)swConstraintType_e.swConstraintType_PERPENDICULAR:
                    return "perpendicular";
                case (int)swConstraintType_e.swConstraintType_TANGENT:
                    return "tangent";
                case (int)swConstraintType_e.swConstraintType_SAMELENGTH:
                    return "equal";
                case (int)swConstraintType_e.swConstraintType_CONCENTRIC:
                    return "concentric";
                case (int)swConstraintType_e.swConstraintType_ATMIDDLE:
                    return "midpoint";
                case (int)swConstraintType_e.swConstraintType_FIXED:
                    return "fix";
                case (int)swConstraintType_e.swConstraintType_CORADIAL:
                    return "coradial";
                case (int)swConstraintType_e.swConstraintType_SYMMETRIC:
                    return "symmetric";
                default:
                    return GetOtherRelationTypeName(type);
            }
        }

        /// <summary>
        /// Builds a name from the enum member: a member named swConstraintType_ABC gives "abc".
        /// Codes with no member, or members without the prefix, give "other".
        /// </summary>
        private static string GetOtherRelationTypeName(int type)
        {
            string value = Enum.GetName(typeof(swConstraintType_e), type) ?? "";
            if (!value.StartsWith("swConstraintType_", StringComparison.Ordinal))
                return "other";
            return value.Substring("swConstraintType_".Length).ToLowerInvariant();
        }
    }
}
