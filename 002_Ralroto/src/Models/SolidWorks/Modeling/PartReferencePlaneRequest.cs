using System;
using System.Collections.Generic;

namespace ralroto.Models.SolidWorks.Modeling
{
    /// <summary>
    /// A reference plane anchors a sketch away from the three origin planes of the model.
    /// </summary>
    internal sealed class PartReferencePlaneRequest
    {
        /// <summary>
        /// The distance of the plane from its reference, in millimeters.
        /// </summary>
        public const string OffsetArgument = "offset_mm";

        /// <summary>
        /// Ordinal keys: an action must be given in lowercase exactly as listed.
        /// </summary>
        private static readonly Dictionary<string, PartReferencePlaneAction> ActionNames
            = new Dictionary<string, PartReferencePlaneAction>(StringComparer.Ordinal)
        {
            { "list", PartReferencePlaneAction.List },
            { "create", PartReferencePlaneAction.Create },
            { "delete", PartReferencePlaneAction.Delete },
        };

        private PartReferencePlaneRequest()
        {
            Name = "";
        }

        public PartReferencePlaneAction Action { get; private set; }

        /// <summary>
        /// The feature name of the plane: required to delete one.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The planar feature, visible plane or origin plane the new plane is measured from: required to create one.
        /// </summary>
        public PlanarReference Reference { get; private set; }

        /// <summary>
        /// The distance of the plane from its reference in millimeters: positive.
        /// </summary>
        public double OffsetMm { get; private set; }

        /// <summary>
        /// True to offset the plane the other way from its reference.
        /// </summary>
        public bool IsReversed { get; private set; }

        /// <summary>
        /// Reads the operation the request asked for, and its arguments.
        /// </summary>
        public static bool TryCreate(
            Dictionary<string, object> data, out PartReferencePlaneRequest request, out string error)
        {
            request = null;
            PartReferencePlaneAction action;
            if (!ModelingArgumentReader.TryGetAction(data, ActionNames, out action, out error))
                return false;

            // Name and reverse are read for every action, even though only delete uses the name
            // and only create uses reverse.
            PartReferencePlaneRequest candidate = new PartReferencePlaneRequest
            {
                Action = action,
                Name = ralroto.Services.Chat.JsonObjectReader.GetString(data, "name").Trim(),
                IsReversed = ralroto.Services.Chat.JsonObjectReader.GetBool(data, "reverse"),
            };
            if (!candidate.IsValidAction(data, out error))
                return false;

            request = candidate;
            return true;
        }

        /// <summary>
        /// Gets the name an action uses in the agent's arguments.
        /// </summary>
        public static string GetActionName(PartReferencePlaneAction action)
        {
            return ModelingArgumentReader.GetActionName(ActionNames, action);
        }

        private bool IsValidAction(Dictionary<string, object> data, out string error)
        {
            error = "";
            if (Action == PartReferencePlaneAction.Create)
                return IsValidCreate(data, out error);
            // List needs nothing else, so every other case returns true.
            if (Action == PartReferencePlaneAction.Delete && Name.Length == 0)
            {
                error = "Argument 'name' is required for action 'delete' and must name a "
                    + "reference plane of the part.";
                return false;
            }
            return true;
        }

        private bool IsValidCreate(Dictionary<string, object> data, out string error)
        {
            PlanarReference reference;
            // The true argument makes the reference required, so a create without one fails.
            if (!PlanarReference.TryCreate(data, true, out reference, out error))
                return false;

            double? offsetMm;
            if (!ModelingArgumentReader.TryGetPositiveLength(data, OffsetArgument, true,
                out offsetMm, out error))
                return false;

            Reference = reference;
            // Value is safe to read here because the length was required, so a success always
            // carries a value.
            OffsetMm = offsetMm.Value;
            return true;
        }
    }
}
