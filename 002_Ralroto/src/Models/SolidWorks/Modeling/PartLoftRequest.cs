using System;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Services.Chat;

namespace ralroto.Models.SolidWorks.Modeling
{
    /// <summary>
    /// A loft blends a boss or a base through a series of sketches, one profile after another.
    /// </summary>
    internal sealed class PartLoftRequest
    {
        /// <summary>
        /// Fewer than two profiles cannot be blended.
        /// </summary>
        public const int MinimumProfileCount = 2;
        /// <summary>
        /// A closed loft returns to its first profile and needs at least three profiles to do that.
        /// </summary>
        public const int MinimumClosedProfileCount = 3;
        /// <summary>
        /// These limits bound the lists the reader accepts.
        /// </summary>
        public const int MaximumProfileCount = 50;
        public const int MaximumGuideCurveCount = 20;

        /// <summary>
        /// The names of the sketches the loft goes through, in order.
        /// </summary>
        public const string ProfilesArgument = "profiles";

        /// <summary>
        /// The names of the sketches whose curves the loft follows between the profiles.
        /// </summary>
        public const string GuideCurvesArgument = "guide_curves";

        /// <summary>
        /// True to delete the sketches the feature used.
        /// </summary>
        public const string DeleteSketchesArgument = "delete_sketches";

        /// <summary>
        /// True to connect the last profile back to the first.
        /// </summary>
        public const string ClosedArgument = "closed";

        /// <summary>
        /// How the loft leaves its first profile: none or normal_to_profile.
        /// </summary>
        public const string StartTangencyArgument = "start_tangency";

        /// <summary>
        /// How the loft enters its last profile: none or normal_to_profile.
        /// </summary>
        public const string EndTangencyArgument = "end_tangency";

        private PartLoftRequest()
        {
            Name = "";
            Profiles = new List<string>();
            GuideCurves = new List<string>();
        }

        public PartFeatureAction Action { get; private set; }

        /// <summary>
        /// The name of the feature to create or to delete: required to delete one.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The names of the sketches the loft goes through, in order (empty for a delete).
        /// </summary>
        public List<string> Profiles { get; private set; }

        /// <summary>
        /// The names of the sketches whose curves the loft follows between the profiles.
        /// </summary>
        public List<string> GuideCurves { get; private set; }

        public PartFeatureOperation Operation { get; private set; }

        /// <summary>
        /// True when the lofted boss fuses with the material already there: a boss only.
        /// </summary>
        public bool IsMergeResult { get; private set; }

        /// <summary>
        /// True when the loft goes back to its first profile: it then has no start or end profile.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// How the loft leaves its first profile: perpendicular to it, or with no tangency at all.
        /// </summary>
        public LoftTangency StartTangency { get; private set; }

        /// <summary>
        /// How the loft enters its last profile: perpendicular to it, or with no tangency at all.
        /// </summary>
        public LoftTangency EndTangency { get; private set; }

        /// <summary>
        /// True when the sketches the feature used are deleted with it: a delete only.
        /// </summary>
        public bool AreSketchesDeleted { get; private set; }

        /// <summary>
        /// Reads the operation the conversation asked to create or to delete, with its arguments.
        /// </summary>
        public static bool TryCreate(
            Dictionary<string, object> data, out PartLoftRequest request, out string error)
        {
            // Set to null first so that every early return leaves no half-read request behind.
            request = null;
            PartFeatureAction action;
            if (!ModelingArgumentReader.TryGetAction(data, PartFeatureArguments.GetActionNames(),
                out action, out error))
                return false;

            PartLoftRequest candidate = new PartLoftRequest
            {
                Action = action,
                Name = JsonObjectReader.GetString(data, "name").Trim(),
            };
            if (!(action == PartFeatureAction.Delete
                ? candidate.TrySetDelete(data, out error)
                : candidate.TrySetCreate(data, out error)))
                return false;

            request = candidate;
            return true;
        }

        /// <summary>
        /// Reads the feature to delete, which leaves nothing else to read.
        /// </summary>
        private bool TrySetDelete(Dictionary<string, object> data, out string error)
        {
            if (!PartFeatureArguments.IsNameGiven(Name, out error))
                return false;
            if (!PartFeatureArguments.IsNotGiven(data, CreateOnlyArguments, "create", out error))
                return false;

            AreSketchesDeleted = PartFeatureArguments.GetFlag(data, DeleteSketchesArgument, false);
            return true;
        }

        /// <summary>
        /// Reads the operation to create: its profiles, its guide curves and how its ends are tangent.
        /// </summary>
        private bool TrySetCreate(Dictionary<string, object> data, out string error)
        {
            // delete_sketches is rejected on a create; it applies only when the loft is removed.
            if (!PartFeatureArguments.IsNotGiven(data, new[] { DeleteSketchesArgument },
                "delete", out error))
                return false;
            // Sketches are read before the operation, so TrySetEnds can count Profiles for the
            // closed-loft check.
            if (!TrySetSketches(data, out error))
                return false;

            PartFeatureOperation operation;
            if (!PartFeatureArguments.TryGetOperation(data, out operation, out error))
                return false;
            Operation = operation;

            if (!TrySetMerge(data, out error))
                return false;
            return TrySetEnds(data, out error);
        }

        private bool TrySetSketches(Dictionary<string, object> data, out string error)
        {
            List<string> profiles;
            if (!TryGetSketchNames(data, ProfilesArgument, out profiles, out error))
                return false;
            // Example: one profile fails, two through fifty pass, and 51 fails.
            if (profiles.Count < MinimumProfileCount || profiles.Count > MaximumProfileCount)
            {
                error = "Argument 'profiles' must list from "
                    + MinimumProfileCount.ToString(CultureInfo.InvariantCulture) + " to "
                    + MaximumProfileCount.ToString(CultureInfo.InvariantCulture)
                    + " sketch names in loft order.";
                return false;
            }

            List<string> guideCurves;
            if (!TryGetSketchNames(data, GuideCurvesArgument, out guideCurves, out error))
                return false;
            if (guideCurves.Count > MaximumGuideCurveCount)
            {
                error = "Argument 'guide_curves' must not list more than "
                    + MaximumGuideCurveCount.ToString(CultureInfo.InvariantCulture)
                    + " sketch names.";
                return false;
            }
            // A name listed both as a profile and as a guide curve is rejected, naming the first
            // one found.
            foreach (string name in guideCurves)
            {
                if (!profiles.Contains(name))
                    continue;
                error = "The sketch '" + name + "' cannot be both a profile and a guide curve.";
                return false;
            }

            Profiles = profiles;
            GuideCurves = guideCurves;
            return true;
        }

        /// <summary>
        /// Reads an array of sketch names: rejecting an empty or a repeated name, which the part could not tell two sketches apart by.
        /// </summary>
        private static bool TryGetSketchNames(
            Dictionary<string, object> data, string key,
            out List<string> names, out string error)
        {
            error = "";
            names = new List<string>();
            // An omitted key gives an empty list, not an error, so guide_curves may be left out;
            // profiles then fails the minimum count.
            if (!JsonObjectReader.HasValue(data, key))
                return true;
            // The array check is done before reading items, so a single string is rejected rather
            // than read as a one-name list.
            if (!(data[key] is object[]))
            {
                error = "Argument '" + key + "' must be an array of sketch names.";
                return false;
            }

            foreach (string item in JsonObjectReader.GetStringList(data, key))
            {
                // A null item becomes empty and is rejected as an empty name.
                string name = (item ?? "").Trim();
                // Names are compared after trimming, so "Sketch1" and " Sketch1 " count as the
                // same name.
                if (name.Length == 0 || names.Contains(name))
                {
                    error = "Argument '" + key + "' must contain distinct non-empty sketch names.";
                    return false;
                }
                names.Add(name);
            }
            return true;
        }

        private bool TrySetMerge(Dictionary<string, object> data, out string error)
        {
            error = "";
            if (Operation == PartFeatureOperation.Boss)
            {
                // A boss merges unless merge_result is explicitly false; a cut rejects the
                // argument instead.
                IsMergeResult = PartFeatureArguments.GetFlag(data, "merge_result", true);
                return true;
            }
            return PartFeatureArguments.IsNotGiven(data, new[] { "merge_result" },
                "boss", "operation", out error);
        }

        private bool TrySetEnds(Dictionary<string, object> data, out string error)
        {
            IsClosed = PartFeatureArguments.GetFlag(data, ClosedArgument, false);
            // Profiles is already set by TrySetSketches, which runs before this method.
            if (IsClosed && Profiles.Count < MinimumClosedProfileCount)
            {
                error = "A closed loft needs at least "
                    + MinimumClosedProfileCount.ToString(CultureInfo.InvariantCulture)
                    + " profiles.";
                return false;
            }

            LoftTangency startTangency;
            if (!ModelingArgumentReader.TryGetOption(data, StartTangencyArgument,
                GetTangencyNames(), LoftTangency.None, out startTangency, out error))
                return false;
            LoftTangency endTangency;
            if (!ModelingArgumentReader.TryGetOption(data, EndTangencyArgument,
                GetTangencyNames(), LoftTangency.None, out endTangency, out error))
                return false;

            // A closed loft has no first or last profile, so any tangency other than none is
            // rejected.
            if (IsClosed && (startTangency != LoftTangency.None
                || endTangency != LoftTangency.None))
            {
                error = "A closed loft has no start or end profile: remove 'start_tangency' "
                    + "and 'end_tangency' or set them to 'none'.";
                return false;
            }

            StartTangency = startTangency;
            EndTangency = endTangency;
            return true;
        }

        private static Dictionary<string, LoftTangency> GetTangencyNames()
        {
            return new Dictionary<string, LoftTangency>(StringComparer.Ordinal)
            {
                { "none", LoftTangency.None },
                { "normal_to_profile", LoftTangency.NormalToProfile },
            };
        }

        private static readonly string[] CreateOnlyArguments = new[]
        {
            ProfilesArgument, GuideCurvesArgument, "operation",
            "merge_result", ClosedArgument, StartTangencyArgument, EndTangencyArgument,
        };
    }
}
