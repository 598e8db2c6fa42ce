/*
 * Turns a loosely typed argument dictionary into a read-only Part geometry inspection request,
 * then defines the plain data classes that an inspection report is filled with. TryCreate reads
 * the action first because the type-filter check depends on it. It then builds the object and runs
 * TrySetTypeName, TrySetNearPoint and TrySetLimit in that order, stopping at the first error
 * message, so a request is handed out only when every step succeeds. The private constructor's
 * defaults (empty names, limit 100) stand wherever an argument is absent. The info classes and
 * PartGeometryInspectionReport create their lists up front, so callers can add to them without
 * null checks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Services.Chat;

namespace ralroto.Models.SolidWorks.Modeling
{
    /// <summary>Reads a Part body, edge or face inspection request.</summary>
    internal sealed class PartGeometryInspectionRequest
    {
        /// <summary>
        /// DefaultLimit applies when 'limit' is absent; MaximumLimit is an inclusive upper bound
        /// checked in TrySetLimit.
        /// </summary>
        public const int DefaultLimit = 100;
        public const int MaximumLimit = 500;
        public const string EdgeTypeArgument = "edge_type";
        public const string FaceTypeArgument = "face_type";
        public const string NearPointArgument = "near_point_mm";
        public const string WithinArgument = "within_mm";

        /// <summary>
        /// The ordinal comparer makes action names case-sensitive, so "Edges" or "EDGES" finds no
        /// entry.
        /// </summary>
        private static readonly Dictionary<string, PartGeometryInspectionAction> ActionNames = new Dictionary<string, PartGeometryInspectionAction>(StringComparer.Ordinal)
        {
            { "summary", PartGeometryInspectionAction.Summary },
            { "check", PartGeometryInspectionAction.Check },
            { "edges", PartGeometryInspectionAction.Edges },
            { "faces", PartGeometryInspectionAction.Faces }
        };

        /// <summary>
        /// Each type name maps to itself, so the option reader returns the same text that was
        /// accepted, and that text becomes TypeName.
        /// </summary>
        private static readonly Dictionary<string, string> EdgeTypeNames = CreateTypeNames(
            "line", "circle", "arc", "ellipse", "spline", "other");

        private static readonly Dictionary<string, string> FaceTypeNames = CreateTypeNames(
            "plane", "cylinder", "cone", "sphere", "torus", "other");

        /// <summary>
        /// Private, so a request can only come from TryCreate after validation.
        /// </summary>
        private PartGeometryInspectionRequest()
        {
            BodyName = "";
            FeatureName = "";
            TypeName = "";
            Limit = DefaultLimit;
        }

        public PartGeometryInspectionAction Action { get; private set; }

        public string ActionName
        {
            // Reverse lookup of the parsed Action in the same ActionNames table that TryCreate
            // parsed it from.
            get { return ModelingArgumentReader.GetActionName(ActionNames, Action); }
        }

        public bool Rebuild { get; private set; }
        public string BodyName { get; private set; }
        public string FeatureName { get; private set; }
        public string TypeName { get; private set; }
        public double[] NearPointMm { get; private set; }
        public double? WithinMm { get; private set; }
        public int Limit { get; private set; }

        public static bool TryCreate(
            Dictionary<string, object> data,
            out PartGeometryInspectionRequest request,
            out string error)
        {
            request = null;
            PartGeometryInspectionAction action;
            // A missing or unknown action ends parsing here, with request left null and the
            // reader's error passed back.
            if (!ModelingArgumentReader.TryGetAction(data, ActionNames, out action, out error)) return false;

            var value = new PartGeometryInspectionRequest
            {
                Action = action,
                Rebuild = JsonObjectReader.GetBool(data, "rebuild"),
                BodyName = JsonObjectReader.GetString(data, "body").Trim(),
                FeatureName = JsonObjectReader.GetString(data, "feature").Trim()
            };

            // Each step writes its own property and stops at the first failure; request stays null
            // until all three pass.
            if (!value.TrySetTypeName(data, out error)) return false;
            if (!value.TrySetNearPoint(data, out error)) return false;
            if (!value.TrySetLimit(data, out error)) return false;

            request = value;
            return true;
        }

        private bool TrySetTypeName(Dictionary<string, object> data, out string error)
        {
            error = "";
            // A filter argument given with the wrong action is rejected, even if its value would
            // be valid; for example, edge_type with action 'faces' fails here.
            if (JsonObjectReader.HasValue(data, EdgeTypeArgument) && Action != PartGeometryInspectionAction.Edges)
            {
                error = "Argument 'edge_type' is used only with action 'edges'.";
                return false;
            }

            if (JsonObjectReader.HasValue(data, FaceTypeArgument) && Action != PartGeometryInspectionAction.Faces)
            {
                error = "Argument 'face_type' is used only with action 'faces'.";
                return false;
            }

            string typeName;
            // The faces action reads face_type against FaceTypeNames; every other action reads
            // edge_type. Both default to "" when the argument is not given, and an unlisted value
            // such as "circle" for faces is rejected by the reader.
            var parsed = Action == PartGeometryInspectionAction.Faces
                ? ModelingArgumentReader.TryGetOption(data, FaceTypeArgument, FaceTypeNames, "", out typeName, out error)
                : ModelingArgumentReader.TryGetOption(data, EdgeTypeArgument, EdgeTypeNames, "", out typeName, out error);
            // The null fallback keeps TypeName non-null whatever the reader outputs on failure.
            TypeName = typeName ?? "";
            return parsed;
        }

        private bool TrySetNearPoint(Dictionary<string, object> data, out string error)
        {
            double[] point;
            // The point must have exactly three coordinates [x, y, z] when it is given.
            if (!ModelingArgumentReader.TryGetPoint(data, NearPointArgument, 3, out point, out error))
                return false;

            double? within;
            if (!ModelingArgumentReader.TryGetPositiveLength(data, WithinArgument, false, out within, out error))
                return false;
            // A radius without a centre is refused, but near_point_mm alone is allowed, leaving
            // WithinMm null.
            if (within.HasValue && point == null)
            {
                error = "Argument 'within_mm' needs 'near_point_mm'.";
                return false;
            }

            // Both values are assigned only after every check has passed.
            NearPointMm = point;
            WithinMm = within;
            return true;
        }

        private bool TrySetLimit(Dictionary<string, object> data, out string error)
        {
            error = "";
            // An absent limit keeps DefaultLimit, which is 100.
            if (!JsonObjectReader.HasValue(data, "limit")) return true;

            var value = JsonObjectReader.GetNullableInt(data, "limit");
            // The range 1 to 500 is inclusive: 1 and 500 are accepted, while 0 and 501 fail. A
            // value that does not read as an integer gives null and also fails.
            if (value.HasValue && value.Value >= 1 && value.Value <= MaximumLimit)
            {
                Limit = value.Value;
                return true;
            }

            // Formatting with the invariant culture keeps the number in the message free of
            // locale-specific formatting.
            error = "Argument 'limit' must be an integer from 1 to "
                + MaximumLimit.ToString(CultureInfo.InvariantCulture) + ".";
            return false;
        }

        private static Dictionary<string, string> CreateTypeNames(params string[] names)
        {
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            // Dictionary.Add throws on a repeated name, so each list passed in must hold distinct
            // names.
            foreach (var name in names) values.Add(name, name);
            return values;
        }
    }

    /// <summary>Describes one solid body in a SolidWorks Part.</summary>
    internal sealed class PartBodyInfo
    {
        public PartBodyInfo()
        {
            Name = "";
            Type = "";
        }

        public string Name { get; set; }
        public string Type { get; set; }
        public ModelingBox BoundingBox { get; set; }
        public double VolumeMm3 { get; set; }
        public double SurfaceAreaMm2 { get; set; }
        public int FaceCount { get; set; }
        public int EdgeCount { get; set; }
    }

    /// <summary>Groups the fault codes of one SolidWorks body.</summary>
    internal sealed class PartBodyFaultInfo
    {
        public PartBodyFaultInfo()
        {
            BodyName = "";
            Faults = new List<PartFaultInfo>();
        }

        public string BodyName { get; set; }
        /// <summary>
        /// FaultCount is set separately and is not derived from Faults, so the two can differ.
        /// </summary>
        public int FaultCount { get; set; }
        public List<PartFaultInfo> Faults { get; private set; }
    }

    /// <summary>Identifies a SolidWorks body or entity fault by returned code.</summary>
    internal sealed class PartFaultInfo
    {
        public int Code { get; set; }
        public string Name { get; set; }
    }

    /// <summary>Describes an exact edge in a SolidWorks Part or assembly component.</summary>
    internal sealed class PartEdgeInfo
    {
        public PartEdgeInfo()
        {
            BodyName = "";
            Type = "";
        }

        public string BodyName { get; set; }
        public string Type { get; set; }
        public double[] PointMm { get; set; }
        public double[] StartMm { get; set; }
        public double[] EndMm { get; set; }
        public double LengthMm { get; set; }
        public double[] CenterMm { get; set; }
        /// <summary>
        /// Nullable, so a report can leave the radius and distance unset for edges where they are
        /// not filled.
        /// </summary>
        public double? RadiusMm { get; set; }
        public double[] Axis { get; set; }
        public double[] Direction { get; set; }
        public double? DistanceMm { get; set; }
    }

    /// <summary>Describes an exact face in a SolidWorks Part or assembly component.</summary>
    internal sealed class PartFaceInfo
    {
        public PartFaceInfo()
        {
            BodyName = "";
            Type = "";
            FeatureName = "";
        }

        public string BodyName { get; set; }
        public string Type { get; set; }
        public double[] PointMm { get; set; }
        public double AreaMm2 { get; set; }
        public double[] Normal { get; set; }
        public double[] Axis { get; set; }
        /// <summary>
        /// Nullable, like DistanceMm below, so a face report can leave them unset.
        /// </summary>
        public double? RadiusMm { get; set; }
        public string FeatureName { get; set; }
        public double? DistanceMm { get; set; }
    }

    /// <summary>Holds read-only Part geometry facts.</summary>
    internal sealed class PartGeometryInspectionReport
    {
        /// <summary>
        /// Every list is created here, while Summary is left null until a caller sets it.
        /// </summary>
        public PartGeometryInspectionReport()
        {
            ActionName = "";
            DocumentName = "";
            DocumentPath = "";
            Bodies = new List<PartBodyInfo>();
            BodyFaults = new List<PartBodyFaultInfo>();
            FeatureErrors = new List<ModelingFeatureInfo>();
            WhatsWrong = new List<ModelingFeatureInfo>();
            Edges = new List<PartEdgeInfo>();
            Faces = new List<PartFaceInfo>();
            Warnings = new List<string>();
        }

        public PartGeometryInspectionAction Action { get; set; }
        public string ActionName { get; set; }
        public string DocumentName { get; set; }
        public string DocumentPath { get; set; }
        public PartGeometrySummary Summary { get; set; }
        public List<PartBodyInfo> Bodies { get; private set; }
        public bool IsValid { get; set; }
        public bool IsRebuilt { get; set; }
        public List<PartBodyFaultInfo> BodyFaults { get; private set; }
        public List<ModelingFeatureInfo> FeatureErrors { get; private set; }
        public List<ModelingFeatureInfo> WhatsWrong { get; private set; }
        public List<PartEdgeInfo> Edges { get; private set; }
        public List<PartFaceInfo> Faces { get; private set; }
        /// <summary>
        /// MatchedCount is stored separately from the Edges and Faces lists, so it need not equal
        /// their counts; IsTruncated is likewise a separate flag.
        /// </summary>
        public int MatchedCount { get; set; }
        public bool IsTruncated { get; set; }
        public List<string> Warnings { get; private set; }
    }
}
