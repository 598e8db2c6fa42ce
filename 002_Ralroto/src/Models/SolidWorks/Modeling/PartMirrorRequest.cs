using System;
using System.Collections.Generic;
using ralroto.Services.Chat;

namespace ralroto.Models.SolidWorks.Modeling
{
    /// <summary>
    /// A plane mirror copies a body or a group of features, named from the model, to the other side of a given plane.
    /// </summary>
    internal sealed class PartMirrorRequest
    {
        public const string BodiesArgument = "bodies";
        public const string FeaturesArgument = "features";
        public const string MergeArgument = "merge_result";

        /// <summary>
        /// There is no list action here, unlike the reference-plane request.
        /// </summary>
        private static readonly Dictionary<string, PartMirrorAction> ActionNames
            = new Dictionary<string, PartMirrorAction>(StringComparer.Ordinal)
        {
            { "create", PartMirrorAction.Create },
            { "delete", PartMirrorAction.Delete },
        };

        private static readonly Dictionary<string, PartMirrorScope> ScopeNames
            = new Dictionary<string, PartMirrorScope>(StringComparer.Ordinal)
        {
            { "bodies", PartMirrorScope.Bodies },
            { "features", PartMirrorScope.Features },
        };

        private PartMirrorRequest()
        {
            Name = "";
            BodyNames = new List<string>();
            FeatureNames = new List<string>();
            // The default of true is kept for a delete and for a features scope, which never read
            // merge_result.
            IsMergeResult = true;
        }

        public PartMirrorAction Action { get; private set; }

        /// <summary>
        /// The listed name of the feature to delete: required to delete.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The planar feature, visible plane or origin plane the mirror is taken across: required to create a mirror.
        /// </summary>
        public PlanarReference MirrorPlane { get; private set; }

        public PartMirrorScope Scope { get; private set; }

        /// <summary>
        /// The names of the bodies to mirror, from the model (bodies scope only).
        /// </summary>
        public List<string> BodyNames { get; private set; }

        /// <summary>
        /// The names of the features to mirror, from the FeatureManager tree (features scope only).
        /// </summary>
        public List<string> FeatureNames { get; private set; }

        /// <summary>
        /// True when the mirrored body is also combined with the body it mirrors instead of adding a separate body: bodies scope only.
        /// </summary>
        public bool IsMergeResult { get; private set; }

        /// <summary>
        /// Reads the operation the request asked for, and its arguments.
        /// </summary>
        public static bool TryCreate(
            Dictionary<string, object> data, out PartMirrorRequest request, out string error)
        {
            request = null;
            PartMirrorAction action;
            if (!ModelingArgumentReader.TryGetAction(data, ActionNames, out action, out error))
                return false;

            PartMirrorRequest candidate = new PartMirrorRequest
            {
                Action = action,
                Name = JsonObjectReader.GetString(data, "name").Trim(),
            };
            if (!candidate.IsValidAction(data, out error))
                return false;

            request = candidate;
            return true;
        }

        /// <summary>
        /// Gets the name an action uses in the agent's arguments.
        /// </summary>
        public static string GetActionName(PartMirrorAction action)
        {
            return ModelingArgumentReader.GetActionName(ActionNames, action);
        }

        private bool IsValidAction(Dictionary<string, object> data, out string error)
        {
            error = "";
            if (Action == PartMirrorAction.Create)
                return IsValidCreate(data, out error);
            // Any action other than create is a delete, since the action names hold only two
            // entries.
            if (Name.Length == 0)
            {
                error = "Argument 'name' is required for action 'delete' and must name a mirror "
                    + "feature of the part.";
                return false;
            }
            return true;
        }

        private bool IsValidCreate(Dictionary<string, object> data, out string error)
        {
            PlanarReference mirrorPlane;
            if (!PlanarReference.TryCreate(data, true, out mirrorPlane, out error))
                return false;

            PartMirrorScope scope;
            // When scope is omitted, the mirror works on bodies.
            if (!ModelingArgumentReader.TryGetOption(data, "scope", ScopeNames,
                PartMirrorScope.Bodies, out scope, out error))
                return false;

            MirrorPlane = mirrorPlane;
            Scope = scope;
            // Both lists are read before the scope check, which then rejects the list the chosen
            // scope does not use.
            BodyNames = ModelingArgumentReader.GetNameList(data, BodiesArgument);
            FeatureNames = ModelingArgumentReader.GetNameList(data, FeaturesArgument);
            // Missing or null means merge, as in the constructor.
            IsMergeResult = JsonObjectReader.GetNullableBool(data, MergeArgument).GetValueOrDefault(true);

            if (scope == PartMirrorScope.Features)
                return IsValidFeaturesScope(data, out error);
            return IsValidBodiesScope(data, out error);
        }

        /// <summary>
        /// Rejects a feature list that a bodies-scope mirror could not use, with the argument that would.
        /// </summary>
        private bool IsValidBodiesScope(Dictionary<string, object> data, out string error)
        {
            error = "";
            if (!JsonObjectReader.HasValue(data, FeaturesArgument))
                return true;

            error = "Argument 'features' is used only with scope 'features'. Use "
                + "'" + BodiesArgument + "' to choose bodies, or set scope to 'features'.";
            return false;
        }

        /// <summary>
        /// Rejects a body list and a merge choice that only a bodies-scope mirror could use, and a missing feature list.
        /// </summary>
        private bool IsValidFeaturesScope(Dictionary<string, object> data, out string error)
        {
            error = "";
            // The bodies scope may have an empty list, but the features scope needs at least one
            // feature.
            if (FeatureNames.Count == 0)
            {
                error = "Argument 'features' is required for scope 'features' and must list "
                    + "feature names from the FeatureManager tree.";
                return false;
            }
            // HasValue is checked rather than the parsed value, so even an explicit merge_result
            // of true is rejected for features.
            if (JsonObjectReader.HasValue(data, BodiesArgument)
                || JsonObjectReader.HasValue(data, MergeArgument))
            {
                error = "Arguments 'bodies' and 'merge_result' are used only with scope "
                    + "'bodies'. A mirrored feature joins the body it is built on.";
                return false;
            }
            return true;
        }
    }
}
