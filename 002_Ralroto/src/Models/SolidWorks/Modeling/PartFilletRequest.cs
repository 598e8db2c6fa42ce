using System;
using System.Collections.Generic;
using System.Globalization;

namespace ralroto.Models.SolidWorks.Modeling
{
    /// <summary>
    /// A fillet rounds the present body's edges at one constant radius.
    /// </summary>
    internal sealed class PartFilletRequest
    {
        /// <summary>
        /// The radius of the round, in millimeters, at every point of the rounded edges.
        /// </summary>
        public const string RadiusArgument = "radius_mm";

        /// <summary>
        /// A point on each edge to round.
        /// </summary>
        public const string EdgePointsArgument = "edge_points_mm";

        /// <summary>
        /// A point inside each face whose edges the fillet rounds.
        /// </summary>
        public const string FacePointsArgument = "face_points_mm";

        /// <summary>
        /// The most edge and face points one fillet takes.
        /// </summary>
        public const int MaximumPointCount = 200;

        private static readonly Dictionary<string, PartFilletAction> ActionNames
            = new Dictionary<string, PartFilletAction>(StringComparer.Ordinal)
        {
            { "create", PartFilletAction.Create },
            { "delete", PartFilletAction.Delete },
        };

        private PartFilletRequest()
        {
            Name = "";
            EdgePointsMm = new List<double[]>();
            FacePointsMm = new List<double[]>();
            // Tangent propagation is on unless propagate_tangent is explicitly false.
            IsTangentPropagated = true;
        }

        public PartFilletAction Action { get; private set; }

        /// <summary>
        /// The listed name of the feature to delete: required to delete.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The radius of the round in millimeters: positive.
        /// </summary>
        public double RadiusMm { get; private set; }

        /// <summary>
        /// The points, in millimeters, on the edges the fillet rounds.
        /// </summary>
        public List<double[]> EdgePointsMm { get; private set; }

        /// <summary>
        /// The points, in millimeters, inside the faces whose edges the fillet rounds.
        /// </summary>
        public List<double[]> FacePointsMm { get; private set; }

        /// <summary>
        /// True when the fillet also rounds every edge tangent to one it was asked to round.
        /// </summary>
        public bool IsTangentPropagated { get; private set; }

        /// <summary>
        /// Reads the operation the request asked for, and its arguments.
        /// </summary>
        public static bool TryCreate(
            Dictionary<string, object> data, out PartFilletRequest request, out string error)
        {
            request = null;
            PartFilletAction action;
            if (!ModelingArgumentReader.TryGetAction(data, ActionNames, out action, out error))
                return false;

            PartFilletRequest candidate = new PartFilletRequest
            {
                Action = action,
                Name = ralroto.Services.Chat.JsonObjectReader.GetString(data, "name").Trim(),
            };
            if (!candidate.IsValidAction(data, out error))
                return false;

            request = candidate;
            return true;
        }

        /// <summary>
        /// Gets the name an action uses in the agent's arguments.
        /// </summary>
        public static string GetActionName(PartFilletAction action)
        {
            return ModelingArgumentReader.GetActionName(ActionNames, action);
        }

        private bool IsValidAction(Dictionary<string, object> data, out string error)
        {
            error = "";
            if (Action == PartFilletAction.Create)
                return IsValidCreate(data, out error);
            if (Name.Length == 0)
            {
                error = "Argument 'name' is required for action 'delete' and must name a "
                    + "fillet feature of the part.";
                return false;
            }
            return true;
        }

        private bool IsValidCreate(Dictionary<string, object> data, out string error)
        {
            double? radiusMm;
            if (!ModelingArgumentReader.TryGetPositiveLength(data, RadiusArgument, true,
                out radiusMm, out error))
                return false;

            List<double[]> edgePoints;
            // The 3 is passed as the point size, so each point is read as an x, y, z triple in
            // millimeters.
            if (!ModelingArgumentReader.TryGetPointList(data, EdgePointsArgument, 3,
                out edgePoints, out error))
                return false;
            List<double[]> facePoints;
            if (!ModelingArgumentReader.TryGetPointList(data, FacePointsArgument, 3,
                out facePoints, out error))
                return false;

            RadiusMm = radiusMm.Value;
            EdgePointsMm = edgePoints;
            FacePointsMm = facePoints;
            // Missing or null means that tangent edges are also rounded.
            IsTangentPropagated = ralroto.Services.Chat.JsonObjectReader.GetNullableBool(
                data, "propagate_tangent").GetValueOrDefault(true);
            return IsValidPointCount(out error);
        }

        /// <summary>
        /// Rejects a request with no point to round and with more points than one fillet takes, with the argument that would fix it.
        /// </summary>
        private bool IsValidPointCount(out string error)
        {
            error = "";
            // Edge and face points count together toward one limit. Example: 150 edge points plus
            // 60 face points makes 210, which is over 200.
            int count = EdgePointsMm.Count + FacePointsMm.Count;
            if (count == 0)
            {
                error = "Pass at least one point in '" + EdgePointsArgument
                    + "' (a point on each edge) or '" + FacePointsArgument
                    + "' (a point inside each face whose edges are filleted).";
                return false;
            }
            if (count > MaximumPointCount)
            {
                error = "Arguments '" + EdgePointsArgument + "' and '" + FacePointsArgument
                    + "' together must not contain more than "
                    + MaximumPointCount.ToString(CultureInfo.InvariantCulture) + " points.";
                return false;
            }
            return true;
        }
    }
}
