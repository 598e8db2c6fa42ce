/*
 * Turns parsed JSON objects (string-keyed dictionaries) into sketch entity, relation, dimension
 * and dimension-value specs. Each kind has a public Try method that stops at the first failed
 * check and returns false with a message that starts with the caller's path. Entity reading picks
 * the type from a fixed name table and checks the id. It then dispatches on type to a geometry
 * setter, which reads required [x, y] points in millimeters and rejects degenerate shapes using
 * the shared MinimumSizeMm threshold. Relation and dimension reading share the type lookup, the
 * entity-reference list and the count check, with count ranges that depend on the type. No state
 * is kept between calls, and the name tables are built anew on each call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using ralroto.Services.Chat;

namespace ralroto.Models.SolidWorks.Modeling
{
    /// <summary>
    /// Converts JSON objects into part sketch entity, relation and dimension specifications.
    /// </summary>
    internal static class PartSketchSpecReader
    {
        /// <summary>
        /// Threshold in millimeters below which two points, a chord, a radius or a rectangle side
        /// count as degenerate; a distance exactly equal to it is also rejected.
        /// </summary>
        private const double MinimumSizeMm = 0.0001;
        /// <summary>
        /// Largest allowed difference between the start and end radii of a center arc, so start
        /// (10, 0) and end (0, 10.005) around center (0, 0) pass with a difference of 0.005 mm.
        /// </summary>
        private const double RadiusToleranceMm = 0.01;
        /// <summary>
        /// Limits dimension names only; entity ids are limited by IdPattern instead.
        /// </summary>
        private const int MaximumNameLength = 64;

        /// <summary>
        /// Whole-string match of 1 to 64 ASCII letters, digits, underscores or hyphens.
        /// </summary>
        private static readonly Regex IdPattern = new Regex(@"^[A-Za-z0-9_-]{1,64}$");

        /// <summary>
        /// The three name tables map exact lowercase JSON spellings to enum values with ordinal
        /// comparison, so "Line" or "LINE" are not found; each call returns a new dictionary.
        /// </summary>
        public static Dictionary<string, PartSketchEntityType> GetEntityTypeNames()
        {
            return new Dictionary<string, PartSketchEntityType>(StringComparer.Ordinal)
            {
                { "line", PartSketchEntityType.Line },
                { "arc", PartSketchEntityType.Arc },
                { "circle", PartSketchEntityType.Circle },
                { "rectangle", PartSketchEntityType.Rectangle },
                { "point", PartSketchEntityType.Point }
            };
        }

        public static Dictionary<string, PartSketchRelationType> GetRelationTypeNames()
        {
            return new Dictionary<string, PartSketchRelationType>(StringComparer.Ordinal)
            {
                { "horizontal", PartSketchRelationType.Horizontal },
                { "vertical", PartSketchRelationType.Vertical },
                { "coincident", PartSketchRelationType.Coincident },
                { "collinear", PartSketchRelationType.Collinear },
                { "parallel", PartSketchRelationType.Parallel },
                { "perpendicular", PartSketchRelationType.Perpendicular },
                { "tangent", PartSketchRelationType.Tangent },
                { "equal", PartSketchRelationType.Equal },
                { "concentric", PartSketchRelationType.Concentric },
                { "midpoint", PartSketchRelationType.Midpoint },
                { "fix", PartSketchRelationType.Fix },
                { "coradial", PartSketchRelationType.Coradial },
                { "symmetric", PartSketchRelationType.Symmetric }
            };
        }

        public static Dictionary<string, PartSketchDimensionType> GetDimensionTypeNames()
        {
            return new Dictionary<string, PartSketchDimensionType>(StringComparer.Ordinal)
            {
                { "length", PartSketchDimensionType.Length },
                { "distance", PartSketchDimensionType.Distance },
                { "horizontal_distance", PartSketchDimensionType.HorizontalDistance },
                { "vertical_distance", PartSketchDimensionType.VerticalDistance },
                { "radius", PartSketchDimensionType.Radius },
                { "diameter", PartSketchDimensionType.Diameter },
                { "angle", PartSketchDimensionType.Angle }
            };
        }

        /// <summary>
        /// Reverse lookups from enum value to JSON spelling, used to build error texts such as
        /// "tangent relation".
        /// </summary>
        public static string GetEntityTypeName(PartSketchEntityType type)
        {
            return ModelingArgumentReader.GetActionName(GetEntityTypeNames(), type);
        }

        public static string GetRelationTypeName(PartSketchRelationType type)
        {
            return ModelingArgumentReader.GetActionName(GetRelationTypeNames(), type);
        }

        public static string GetDimensionTypeName(PartSketchDimensionType type)
        {
            return ModelingArgumentReader.GetActionName(GetDimensionTypeNames(), type);
        }

        /// <summary>
        /// Checks run in the order type, id, geometry; spec stays null unless all of them pass, so
        /// a partly filled entity is never handed back.
        /// </summary>
        public static bool TryReadEntity(Dictionary<string, object> item, string path, out PartSketchEntitySpec spec, out string error)
        {
            spec = null;

            PartSketchEntityType type;
            if (!TryGetType(item, path, GetEntityTypeNames(), out type, out error))
            {
                return false;
            }

            // The id is trimmed before it is checked, so surrounding spaces are dropped from the
            // stored id.
            string id = JsonObjectReader.GetString(item, "id").Trim();
            if (!IsValidId(id, path, out error))
            {
                return false;
            }

            PartSketchEntitySpec parsed = new PartSketchEntitySpec();
            parsed.Id = id;
            parsed.Type = type;
            parsed.IsConstruction = JsonObjectReader.GetBool(item, "construction");

            // Geometry is read only after Type is set, because TrySetGeometry dispatches on
            // spec.Type.
            if (!TrySetGeometry(parsed, item, path, out error))
            {
                return false;
            }

            spec = parsed;
            return true;
        }

        /// <summary>
        /// An empty id passes, so an entity may go without one. A non-empty id must match IdPattern
        /// and must not equal "origin" in any letter case, so "Origin" fails while "origin_1"
        /// passes.
        /// </summary>
        private static bool IsValidId(string id, string path, out string error)
        {
            error = "";
            bool reservedKeyword = String.Equals(id, "origin", StringComparison.OrdinalIgnoreCase);
            if (id.Length == 0 || (!reservedKeyword && IdPattern.IsMatch(id)))
            {
                return true;
            }

            error = path + ".id must be 1-64 letters, digits, '_' or '-' and must not be 'origin'.";
            return false;
        }

        /// <summary>
        /// Any type other than line, arc, circle and rectangle falls through to the point reader;
        /// through TryGetType only Point can reach that branch.
        /// </summary>
        private static bool TrySetGeometry(PartSketchEntitySpec spec, Dictionary<string, object> item, string path, out string error)
        {
            switch (spec.Type)
            {
                case PartSketchEntityType.Line:
                    return TrySetLine(spec, item, path, out error);
                case PartSketchEntityType.Arc:
                    return TrySetArc(spec, item, path, out error);
                case PartSketchEntityType.Circle:
                    return TrySetCircle(spec, item, path, out error);
                case PartSketchEntityType.Rectangle:
                    return TrySetRectangle(spec, item, path, out error);
                default:
                    return TrySetPoint(spec, item, path, out error);
            }
        }

        /// <summary>
        /// Both ends are required, and ends closer than MinimumSizeMm, for example (0, 0) and (0,
        /// 0.00005), are rejected.
        /// </summary>
        private static bool TrySetLine(PartSketchEntitySpec spec, Dictionary<string, object> item, string path, out string error)
        {
            double[] start;
            if (!TryGetRequiredPoint(item, "start", path, out start, out error))
            {
                return false;
            }

            double[] end;
            if (!TryGetRequiredPoint(item, "end", path, out end, out error))
            {
                return false;
            }

            if (GetDistance(start, end) <= MinimumSizeMm)
            {
                error = path + ": the line start and end must differ.";
                return false;
            }

            spec.StartMm = start;
            spec.EndMm = end;
            return true;
        }

        /// <summary>
        /// An arc is passed either by its center or by a third point on the arc; passing both or
        /// neither is rejected.
        /// </summary>
        private static bool TrySetArc(PartSketchEntitySpec spec, Dictionary<string, object> item, string path, out string error)
        {
            double[] start;
            if (!TryGetRequiredPoint(item, "start", path, out start, out error))
            {
                return false;
            }

            double[] end;
            if (!TryGetRequiredPoint(item, "end", path, out end, out error))
            {
                return false;
            }

            if (GetDistance(start, end) <= MinimumSizeMm)
            {
                error = path + ": the arc start and end must differ. Use type 'circle' for a full circle.";
                return false;
            }

            // Start and end are stored before branching because both arc readers below read them
            // back from spec.
            spec.StartMm = start;
            spec.EndMm = end;

            bool hasCenter = JsonObjectReader.HasValue(item, "center");
            if (hasCenter == JsonObjectReader.HasValue(item, "through"))
            {
                error = path + ": pass either 'center' (with optional 'direction') or 'through' (a third point on the arc), not both.";
                return false;
            }

            // At this point exactly one of the two keys is present, so its presence alone picks
            // the reader.
            return hasCenter ? TrySetCenterArc(spec, item, path, out error) : TrySetThreePointArc(spec, item, path, out error);
        }

        /// <summary>
        /// The center must not coincide with start and must be equidistant from the stored start
        /// and end within RadiusToleranceMm; the error text reports both measured radii.
        /// </summary>
        private static bool TrySetCenterArc(PartSketchEntitySpec spec, Dictionary<string, object> item, string path, out string error)
        {
            double[] center;
            if (!TryGetRequiredPoint(item, "center", path, out center, out error))
            {
                return false;
            }

            double startRadius = GetDistance(center, spec.StartMm);
            double endRadius = GetDistance(center, spec.EndMm);
            if (startRadius <= MinimumSizeMm || Math.Abs(startRadius - endRadius) > RadiusToleranceMm)
            {
                error = path + ": 'start' and 'end' must lie at the same distance from 'center' (now "
                    + ModelingArgumentReader.FormatNumber(startRadius) + " and "
                    + ModelingArgumentReader.FormatNumber(endRadius) + " mm).";
                return false;
            }

            spec.CenterMm = center;
            return TrySetDirection(spec, item, path, out error);
        }

        /// <summary>
        /// An absent, blank or "counterclockwise" direction leaves IsClockwise untouched. Only the
        /// exact lowercase "clockwise" sets it, and any other text, such as "CW", fails.
        /// </summary>
        private static bool TrySetDirection(PartSketchEntitySpec spec, Dictionary<string, object> item, string path, out string error)
        {
            error = "";
            string direction = JsonObjectReader.GetString(item, "direction").Trim();
            if (direction.Length == 0 || direction == "counterclockwise")
            {
                return true;
            }

            if (direction == "clockwise")
            {
                spec.IsClockwise = true;
                return true;
            }

            error = path + ".direction must be 'counterclockwise' or 'clockwise'.";
            return false;
        }

        /// <summary>
        /// The third point is accepted only if it lies off the line through start and end by more
        /// than MinimumSizeMm.
        /// </summary>
        private static bool TrySetThreePointArc(PartSketchEntitySpec spec, Dictionary<string, object> item, string path, out string error)
        {
            double[] through;
            if (!TryGetRequiredPoint(item, "through", path, out through, out error))
            {
                return false;
            }

            double[] start = spec.StartMm;
            double[] end = spec.EndMm;
            // 2D cross product of the chord vector and the start-to-through vector; its magnitude
            // divided by the chord length is the perpendicular distance of through from the line.
            // For start (0, 0), end (10, 0) and through (5, 5): cross = 10·5 − 0·5 = 50, deviation
            // = 50 / 10 = 5 mm.
            double cross = ((end[0] - start[0]) * (through[1] - start[1])) - ((end[1] - start[1]) * (through[0] - start[0]));
            // TrySetArc has already checked that the chord length is above MinimumSizeMm, so this
            // never divides by zero.
            double deviation = Math.Abs(cross) / GetDistance(start, end);
            if (deviation <= MinimumSizeMm)
            {
                error = path + ": 'through' must not lie on the straight line through 'start' and 'end'.";
                return false;
            }

            spec.ThroughMm = through;
            return true;
        }

        /// <summary>
        /// Center and radius are stored only after both are read successfully; the radius error
        /// from ModelingArgumentReader gets the path prefixed.
        /// </summary>
        private static bool TrySetCircle(PartSketchEntitySpec spec, Dictionary<string, object> item, string path, out string error)
        {
            double[] center;
            if (!TryGetRequiredPoint(item, "center", path, out center, out error))
            {
                return false;
            }

            double? radiusMm;
            if (!ModelingArgumentReader.TryGetPositiveLength(item, "radius_mm", true, out radiusMm, out error))
            {
                error = path + ": " + error;
                return false;
            }

            spec.CenterMm = center;
            spec.RadiusMm = radiusMm.Value;
            return true;
        }

        /// <summary>
        /// The corners are opposite corners, so they must differ by more than MinimumSizeMm in x
        /// and in y separately; (0, 0) and (10, 0) fail even though they are 10 mm apart.
        /// </summary>
        private static bool TrySetRectangle(PartSketchEntitySpec spec, Dictionary<string, object> item, string path, out string error)
        {
            double[] corner1;
            if (!TryGetRequiredPoint(item, "corner1", path, out corner1, out error))
            {
                return false;
            }

            double[] corner2;
            if (!TryGetRequiredPoint(item, "corner2", path, out corner2, out error))
            {
                return false;
            }

            if (Math.Abs(corner1[0] - corner2[0]) <= MinimumSizeMm || Math.Abs(corner1[1] - corner2[1]) <= MinimumSizeMm)
            {
                error = path + ": 'corner1' and 'corner2' are opposite corners and must differ in both x and y.";
                return false;
            }

            spec.Corner1Mm = corner1;
            spec.Corner2Mm = corner2;
            return true;
        }

        private static bool TrySetPoint(PartSketchEntitySpec spec, Dictionary<string, object> item, string path, out string error)
        {
            double[] at;
            if (!TryGetRequiredPoint(item, "at", path, out at, out error))
            {
                return false;
            }

            spec.AtMm = at;
            return true;
        }

        /// <summary>
        /// The entity references are stored as trimmed strings; whether they name existing entities
        /// is not checked here.
        /// </summary>
        public static bool TryReadRelation(Dictionary<string, object> item, string path, out PartSketchRelationSpec spec, out string error)
        {
            spec = null;

            PartSketchRelationType type;
            if (!TryGetType(item, path, GetRelationTypeNames(), out type, out error))
            {
                return false;
            }

            List<string> entities;
            if (!TryGetEntityList(item, path, out entities, out error))
            {
                return false;
            }

            int minimum;
            int maximum;
            // The count range depends on the type; for example horizontal accepts 1 or more
            // entities and symmetric exactly 3.
            GetRelationCountRange(type, out minimum, out maximum);

            string kind = GetRelationTypeName(type) + " relation";
            if (!IsValidCount(kind, entities.Count, minimum, maximum, path, out error))
            {
                return false;
            }

            PartSketchRelationSpec parsed = new PartSketchRelationSpec();
            parsed.Type = type;
            parsed.Entities.AddRange(entities);
            spec = parsed;
            return true;
        }

        /// <summary>
        /// The default range of 2 to 500 applies to coincident, collinear, parallel, equal and
        /// concentric. GetCountText prints a maximum of 500 or more as "at least", so it works as
        /// an open upper end.
        /// </summary>
        private static void GetRelationCountRange(PartSketchRelationType type, out int minimum, out int maximum)
        {
            minimum = 2;
            maximum = 500;

            // Horizontal, vertical and fix can constrain a single entity, so only the minimum
            // drops to 1.
            if (type == PartSketchRelationType.Horizontal || type == PartSketchRelationType.Vertical || type == PartSketchRelationType.Fix)
            {
                minimum = 1;
                return;
            }

            if (type == PartSketchRelationType.Symmetric)
            {
                minimum = 3;
                maximum = 3;
                return;
            }

            // These four relations take exactly two entities: the minimum stays 2 and the maximum
            // becomes 2.
            if (type == PartSketchRelationType.Tangent || type == PartSketchRelationType.Midpoint
                || type == PartSketchRelationType.Perpendicular || type == PartSketchRelationType.Coradial)
            {
                maximum = 2;
            }
        }

        /// <summary>
        /// Steps run as type, entity list, count, value, name, position; the spec is assigned only
        /// at the end, so any failure returns null.
        /// </summary>
        public static bool TryReadDimension(Dictionary<string, object> item, string path, out PartSketchDimensionSpec spec, out string error)
        {
            spec = null;

            PartSketchDimensionType type;
            if (!TryGetType(item, path, GetDimensionTypeNames(), out type, out error))
            {
                return false;
            }

            List<string> entities;
            if (!TryGetEntityList(item, path, out entities, out error))
            {
                return false;
            }

            if (!IsValidDimensionCount(type, entities.Count, path, out error))
            {
                return false;
            }

            PartSketchDimensionSpec parsed = new PartSketchDimensionSpec();
            parsed.Type = type;
            parsed.Entities.AddRange(entities);

            if (!TrySetDimensionValue(parsed, item, path, out error))
            {
                return false;
            }
            if (!TrySetDimensionName(parsed, item, path, out error))
            {
                return false;
            }

            double[] position;
            if (!ModelingArgumentReader.TryGetPoint(item, "position", 2, out position, out error))
            {
                error = path + ": " + error;
                return false;
            }
            parsed.PositionMm = position;

            spec = parsed;
            return true;
        }

        /// <summary>
        /// Distance and angle dimensions need two entities; length, radius and diameter take exactly one.
        /// </summary>
        private static bool IsValidDimensionCount(PartSketchDimensionType type, int count, string path, out string error)
        {
            bool takesTwoEntities = type == PartSketchDimensionType.Distance || type == PartSketchDimensionType.Angle;
            bool exactlyOne = type == PartSketchDimensionType.Length || type == PartSketchDimensionType.Radius
                || type == PartSketchDimensionType.Diameter;
            // Horizontal and vertical distance fall into neither group and so accept 1 or 2
            // entities.
            int minimum = takesTwoEntities ? 2 : 1;
            int maximum = exactlyOne ? 1 : 2;

            string kind = GetDimensionTypeName(type) + " dimension";
            return IsValidCount(kind, count, minimum, maximum, path, out error);
        }

        /// <summary>
        /// Both optional values are read first, then the unit that doesn't fit the type is
        /// rejected: value_mm on an angle dimension, or value_deg on any other type. Passing
        /// neither is allowed and leaves both values null.
        /// </summary>
        private static bool TrySetDimensionValue(PartSketchDimensionSpec spec, Dictionary<string, object> item, string path, out string error)
        {
            double? valueMm;
            double? valueDegrees;
            if (!TryGetDimensionValues(item, path, out valueMm, out valueDegrees, out error))
            {
                return false;
            }

            bool angle = spec.Type == PartSketchDimensionType.Angle;
            if ((angle && valueMm.HasValue) || (!angle && valueDegrees.HasValue))
            {
                error = path + ": " + (angle
                    ? "an angle dimension takes 'value_deg', not 'value_mm'."
                    : "a " + GetDimensionTypeName(spec.Type) + " dimension takes 'value_mm', not 'value_deg'.");
                return false;
            }

            spec.ValueMm = valueMm;
            spec.ValueDegrees = valueDegrees;
            return true;
        }

        /// <summary>
        /// A blank name is allowed and stored as empty. A non-empty name may have at most
        /// MaximumNameLength characters and must not contain '@' or a double quote, so "D1@Sketch1"
        /// is refused here, though it is the form TryReadDimensionValue accepts.
        /// </summary>
        private static bool TrySetDimensionName(PartSketchDimensionSpec spec, Dictionary<string, object> item, string path, out string error)
        {
            error = "";
            string name = JsonObjectReader.GetString(item, "name").Trim();
            if (name.Length <= MaximumNameLength && name.IndexOfAny(new char[] { '@', '"' }) < 0)
            {
                spec.Name = name;
                return true;
            }

            error = path + ".name must have at most 64 characters and must not contain '@' or quotes.";
            return false;
        }

        /// <summary>
        /// Unlike dimension creation, this requires a name, and exactly one of value_mm and
        /// value_deg must be given; passing both or neither fails.
        /// </summary>
        public static bool TryReadDimensionValue(Dictionary<string, object> item, string path, out PartSketchDimensionValueSpec spec, out string error)
        {
            spec = null;

            string name = JsonObjectReader.GetString(item, "name").Trim();
            if (name.Length == 0)
            {
                error = path + ".name is required: a dimension name such as D1 or D1@Sketch1.";
                return false;
            }

            double? valueMm;
            double? valueDegrees;
            if (!TryGetDimensionValues(item, path, out valueMm, out valueDegrees, out error))
            {
                return false;
            }
            if (valueMm.HasValue == valueDegrees.HasValue)
            {
                error = path + ": pass exactly one of 'value_mm' (linear dimension) or 'value_deg' (angle).";
                return false;
            }

            PartSketchDimensionValueSpec parsed = new PartSketchDimensionValueSpec();
            parsed.Name = name;
            parsed.ValueMm = valueMm;
            parsed.ValueDegrees = valueDegrees;
            spec = parsed;
            return true;
        }

        /// <summary>
        /// value_mm goes through the shared positive-length check. When the value_deg key holds a
        /// value, it must read as a number strictly between 0 and 360, so 90 passes while 0, 360 or
        /// non-numeric text fail.
        /// </summary>
        private static bool TryGetDimensionValues(Dictionary<string, object> item, string path, out double? valueMm, out double? valueDegrees, out string error)
        {
            valueDegrees = null;

            if (!ModelingArgumentReader.TryGetPositiveLength(item, "value_mm", false, out valueMm, out error))
            {
                error = path + ": " + error;
                return false;
            }

            double? angle = JsonObjectReader.GetNullableDouble(item, "value_deg");
            if (JsonObjectReader.HasValue(item, "value_deg") && (!angle.HasValue || angle.Value <= 0.0 || angle.Value >= 360.0))
            {
                error = path + ".value_deg must be a number of degrees greater than 0 and less than 360.";
                return false;
            }

            valueDegrees = angle;
            return true;
        }

        /// <summary>
        /// Looks up the trimmed "type" text in the given table; on a miss the error lists every key
        /// of that table, so the message always matches the supported spellings.
        /// </summary>
        private static bool TryGetType<T>(Dictionary<string, object> item, string path, Dictionary<string, T> names, out T type, out string error)
        {
            error = "";
            string typeText = JsonObjectReader.GetString(item, "type").Trim();
            if (names.TryGetValue(typeText, out type))
            {
                return true;
            }

            string[] supported = new string[names.Count];
            names.Keys.CopyTo(supported, 0);
            error = path + ".type does not support value '" + typeText + "'. Supported values: " + String.Join(", ", supported) + ".";
            return false;
        }

        /// <summary>
        /// A missing key and a key holding JSON null both count as absent. Any other value goes to
        /// ModelingArgumentReader.TryReadPoint with two coordinates and the full key path for its
        /// errors.
        /// </summary>
        private static bool TryGetRequiredPoint(Dictionary<string, object> item, string key, string path, out double[] point, out string error)
        {
            point = null;
            object raw;
            if (!item.TryGetValue(key, out raw) || raw == null)
            {
                error = path + "." + key + " is required: [x, y] in sketch millimeters.";
                return false;
            }
            return ModelingArgumentReader.TryReadPoint(raw, 2, path + "." + key, out point, out error);
        }

        /// <summary>
        /// Accepts only an object array whose elements are all non-blank strings. The loop stops at
        /// the first element that isn't one, and the count comparison below turns that into an
        /// error. A missing key or a non-array value also fails, while an empty array passes here
        /// and is left to the count check.
        /// </summary>
        private static bool TryGetEntityList(Dictionary<string, object> item, string path, out List<string> entities, out string error)
        {
            error = "";
            entities = new List<string>();

            object raw;
            object[] items = item.TryGetValue("entities", out raw) ? raw as object[] : null;
            if (items != null)
            {
                foreach (object element in items)
                {
                    string text = element as string;
                    if (String.IsNullOrWhiteSpace(text))
                    {
                        break;
                    }
                    entities.Add(text.Trim());
                }

                // Equal counts mean the loop did not stop early at a bad element.
                if (entities.Count == items.Length)
                {
                    return true;
                }
            }

            error = path + ".entities must be an array of entity references (strings).";
            return false;
        }

        /// <summary>
        /// Inclusive range check; a failure reads, for example, "a symmetric relation needs 3
        /// entities, got 2."
        /// </summary>
        private static bool IsValidCount(string subject, int count, int minimum, int maximum, string path, out string error)
        {
            error = "";
            if (count >= minimum && count <= maximum)
            {
                return true;
            }

            error = path + ": a " + subject + " needs " + GetCountText(minimum, maximum) + " entities, got "
                + count.ToString(CultureInfo.InvariantCulture) + ".";
            return false;
        }

        /// <summary>
        /// Gives the exact count when both ends are equal, "at least N" for the open bound of 500,
        /// and otherwise "N or M", as in "1 or 2" for a horizontal distance.
        /// </summary>
        private static string GetCountText(int minimum, int maximum)
        {
            string minimumText = minimum.ToString(CultureInfo.InvariantCulture);
            if (minimum == maximum)
            {
                return minimumText;
            }
            if (maximum >= 500)
            {
                return "at least " + minimumText;
            }
            return minimumText + " or " + maximum.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Euclidean distance over the first two coordinates; (0, 0) to (3, 4) gives 5.
        /// </summary>
        private static double GetDistance(double[] first, double[] second)
        {
            double dx = second[0] - first[0];
            double dy = second[1] - first[1];
            return Math.Sqrt((dx * dx) + (dy * dy));
        }
    }
}
