// The part_sketch tool's JSON contract: the requested action and its
// entities, relations and dimensions, validated before SolidWorks is contacted.

using System;
using System.Collections.Generic;
using System.Globalization;
using ralroto.Services.Chat;

namespace ralroto.Models.SolidWorks.Modeling
{
    // One call of the part_sketch tool: one request = one action, validated
    // in full before SolidWorks is contacted.
    //
    // Optional arguments may be absent in every action. A present argument the
    // action cannot use is rejected, never ignored: the model chose a different
    // action than it meant.
    internal sealed class PartSketchRequest
    {
        /// <summary>
        /// Used by TrySetLimit whenever 'limit' is absent; MaximumLimit is the inclusive top of the
        /// accepted range 1 to 200. The limit is read for every action, not only for 'list'.
        /// </summary>
        public const int DefaultLimit = 50;
        public const int MaximumLimit = 200;

        // Bound on one action's arrays.
        public const int MaximumItems = 500;

        // The argument names, kept as string constants so the helpers below
        // never repeat a bare literal.
        public const string EntitiesArgument = "entities";
        public const string RelationsArgument = "relations";
        public const string DimensionsArgument = "dimensions";
        /// <summary>
        /// 'dimension_values', 'delete_entities' and 'delete_relations' are accepted only by action
        /// 'edit'; 'entities', 'relations' and 'dimensions' are accepted by 'create' and 'edit'
        /// (see IsValidChangeSet).
        /// </summary>
        public const string DimensionValuesArgument = "dimension_values";
        public const string DeleteEntitiesArgument = "delete_entities";
        public const string DeleteRelationsArgument = "delete_relations";

        /// <summary>
        /// Only TryCreate builds a request. Every list starts empty, so HasChanges and the per-list
        /// checks work when an argument is absent. Reference stays null unless the action makes a
        /// new sketch.
        /// </summary>
        private PartSketchRequest()
        {
            Name = "";
            Entities = new List<PartSketchEntitySpec>();
            Relations = new List<PartSketchRelationSpec>();
            Dimensions = new List<PartSketchDimensionSpec>();
            DimensionValues = new List<PartSketchDimensionValueSpec>();
            DeleteEntities = new List<string>();
            DeleteRelations = new List<int>();
        }

        /// <summary>
        /// Set once in TryCreate, before any validation step, because every later step branches on
        /// it.
        /// </summary>
        public PartSketchAction Action { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// Set only for 'create' and 'frame'. It is null for all other actions, which must not send
        /// a plane or a face point.
        /// </summary>
        public PlanarReference Reference { get; private set; }
        /// <summary>
        /// DefaultLimit unless a 'limit' from 1 to MaximumLimit was sent.
        /// </summary>
        public int Limit { get; private set; }
        public List<PartSketchEntitySpec> Entities { get; private set; }
        public List<PartSketchRelationSpec> Relations { get; private set; }
        public List<PartSketchDimensionSpec> Dimensions { get; private set; }
        public List<PartSketchDimensionValueSpec> DimensionValues { get; private set; }
        /// <summary>
        /// Replaced by GetNameList's result, so its names are trimmed, non-empty and distinct, in
        /// the order the model gave them.
        /// </summary>
        public List<string> DeleteEntities { get; private set; }
        /// <summary>
        /// Distinct, non-negative indexes. Duplicates are dropped through a HashSet, so the order
        /// of the input array is not kept.
        /// </summary>
        public List<int> DeleteRelations { get; private set; }
        /// <summary>
        /// Both actions need a plane or a face point. Create draws on it, and frame reports its
        /// sketch coordinate system without drawing anything.
        /// </summary>
        public bool IsNewSketchAction
        {
            get
            {
                return Action == PartSketchAction.Create || Action == PartSketchAction.Frame;
            }
        }

        /// <summary>
        /// True when any of the six change lists holds an item. For example, an edit with only
        /// "delete_relations": [2] has a total count of 1 and passes, while an edit with no lists
        /// fails IsValidChangeSet.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                return Entities.Count + Relations.Count + Dimensions.Count
                    + DimensionValues.Count + DeleteEntities.Count + DeleteRelations.Count
                    > 0;
            }
        }

        // Only 'action' is always required; which other arguments are read
        // and accepted depends on it.
        public static bool TryCreate(
            Dictionary<string, object> data,
            out PartSketchRequest request,
            out string error)
        {
            // Stays null on every failure path, so a caller gets either a fully validated request
            // or an error, never a partial one.
            request = null;

            PartSketchAction action;
            // The action word is trimmed, then matched ordinally and case-sensitively against
            // GetActionNames. "Create" is refused, and the error lists the six accepted words.
            if (!ModelingArgumentReader.TryGetAction(data, GetActionNames(), out action, out error))
            {
                return false;
            }

            // The name is trimmed before any check, so " Sketch1 " and "Sketch1" are the same
            // request.
            PartSketchRequest value = new PartSketchRequest
            {
                Action = action,
                Name = JsonObjectReader.GetString(data, "name").Trim()
            };
            // The order matters and the first failure wins. IsValidTarget checks name, limit and
            // reference. TrySetChanges parses the lists. IsValidChangeSet checks which lists the
            // action may carry, and IsValidReferences needs the parsed Entities, so it runs last.
            // Because lists are parsed before they are allowed, a malformed 'entities' on 'list'
            // reports its format error first.
            if (!value.IsValidTarget(data, out error)
                || !value.TrySetChanges(data, out error)
                || !value.IsValidChangeSet(data, out error)
                || !value.IsValidReferences(out error))
            {
                return false;
            }

            // Published only after all four checks have passed.
            request = value;
            return true;
        }

        /// <summary>
        /// A new dictionary on each call, so a caller that changes it cannot affect later lookups.
        /// Its Ordinal comparer makes action words case-sensitive.
        /// </summary>
        public static Dictionary<string, PartSketchAction> GetActionNames()
        {
            return new Dictionary<string, PartSketchAction>(StringComparer.Ordinal)
            {
                { "list", PartSketchAction.List },
                { "read", PartSketchAction.Read },
                { "create", PartSketchAction.Create },
                { "edit", PartSketchAction.Edit },
                { "delete", PartSketchAction.Delete },
                { "frame", PartSketchAction.Frame }
            };
        }

        /// <summary>
        /// A reverse lookup by linear scan over the six pairs. It returns "" for a value missing
        /// from the table.
        /// </summary>
        public static string GetActionName(PartSketchAction action)
        {
            return ModelingArgumentReader.GetActionName(GetActionNames(), action);
        }

        /// <summary>
        /// Name and limit are checked for every action. After that, the actions that work on an
        /// existing sketch must send no reference, and 'create' and 'frame' must send exactly one.
        /// </summary>
        private bool IsValidTarget(Dictionary<string, object> data, out string error)
        {
            if (!IsValidName(out error) || !TrySetLimit(data, out error))
            {
                return false;
            }

            if (!IsNewSketchAction)
            {
                // For list, read, edit and delete, sending either 'plane' or 'face_point_mm' is an
                // error rather than being ignored.
                return IsReferenceAbsent(data, out error);
            }

            PlanarReference value;
            // With isRequired true, this fails both when neither argument is sent and when both
            // are sent. A face point is also checked to be a three-number array.
            if (!PlanarReference.TryCreate(data, true, out value, out error))
            {
                return false;
            }

            Reference = value;
            return true;
        }

        private bool IsValidName(out string error)
        {
            error = "";

            if (Name.IndexOf('@') >= 0)
            {
                // '@' separates a sketch name from the plane it sits on in
                // SolidWorks, so a name containing it could never be found again.
                error = "Argument 'name' must not contain '@'.";
                return false;
            }

            // Only list, create and frame may leave the name empty. Read, edit and delete must
            // find one sketch by name.
            if ((Action == PartSketchAction.Read
                || Action == PartSketchAction.Edit
                || Action == PartSketchAction.Delete)
                && Name.Length == 0)
            {
                error = "Argument 'name' is required for action '" + GetActionName(Action)
                    + "'. Get sketch names with action 'list'.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Limit is reset to DefaultLimit first, so it holds a defined value on every path. For
        /// example, an absent limit gives 50, 120 gives 120, and 0 or 500 give an error.
        /// </summary>
        private bool TrySetLimit(Dictionary<string, object> data, out string error)
        {
            error = "";
            Limit = DefaultLimit;

            if (!JsonObjectReader.HasValue(data, "limit"))
            {
                return true;
            }

            int? limit = JsonObjectReader.GetNullableInt(data, "limit");
            if (limit.HasValue && limit.Value >= 1 && limit.Value <= MaximumLimit)
            {
                Limit = limit.Value;
                return true;
            }

            error = "Argument 'limit' must be an integer from 1 to "
                + MaximumLimit.ToString(CultureInfo.InvariantCulture) + ".";
            return false;
        }

        /// <summary>
        /// Presence is tested with HasValue on both keys independently, so either one alone is
        /// enough to fail.
        /// </summary>
        private static bool IsReferenceAbsent(Dictionary<string, object> data, out string error)
        {
            error = "";
            if (!JsonObjectReader.HasValue(data, PlanarReference.PlaneArgument)
                && !JsonObjectReader.HasValue(data, PlanarReference.FacePointArgument))
            {
                return true;
            }

            error = "Arguments '" + PlanarReference.PlaneArgument + "' and '"
                + PlanarReference.FacePointArgument
                + "' are accepted only by actions 'create' and 'frame'."
                + " An existing sketch keeps its plane.";
            return false;
        }

        /// <summary>
        /// The four object lists are read in the order entities, relations, dimensions,
        /// dimension_values, and the first malformed one stops the read. Whether the action may
        /// carry them is decided afterwards.
        /// </summary>
        private bool TrySetChanges(Dictionary<string, object> data, out string error)
        {
            if (!TryReadList(
                    data,
                    EntitiesArgument,
                    PartSketchSpecReader.TryReadEntity,
                    Entities,
                    out error)
                || !TryReadList(
                    data,
                    RelationsArgument,
                    PartSketchSpecReader.TryReadRelation,
                    Relations,
                    out error)
                || !TryReadList(
                    data,
                    DimensionsArgument,
                    PartSketchSpecReader.TryReadDimension,
                    Dimensions,
                    out error)
                || !TryReadList(
                    data,
                    DimensionValuesArgument,
                    PartSketchSpecReader.TryReadDimensionValue,
                    DimensionValues,
                    out error))
            {
                return false;
            }

            // This read cannot fail: non-string or blank rows are simply not kept by GetNameList.
            DeleteEntities = ModelingArgumentReader.GetNameList(data, DeleteEntitiesArgument);
            return TryReadDeleteRelations(data, out error);
        }

        /// <summary>
        /// Matches the signatures of the PartSketchSpecReader.TryRead methods, so they can be
        /// passed as method groups to the one generic TryReadList.
        /// </summary>
        private delegate bool ItemReader<T>(
            Dictionary<string, object> item,
            string path,
            out T spec,
            out string error);

        /// <summary>
        /// Appends each parsed spec to the target list it is given, which is one of the request's
        /// own lists. The reader receives a path such as "entities[3]" for its error text. On
        /// failure, items read earlier remain in the list, but TryCreate then discards the request.
        /// </summary>
        private static bool TryReadList<T>(
            Dictionary<string, object> data,
            string key,
            ItemReader<T> read,
            List<T> target,
            out string error)
        {
            List<Dictionary<string, object>> items;
            if (!TryGetObjectList(data, key, out items, out error))
            {
                return false;
            }

            for (int index = 0; index < items.Count; index++)
            {
                T spec;
                string path = GetItemPath(key, index);
                if (!read(items[index], path, out spec, out error))
                {
                    return false;
                }

                target.Add(spec);
            }

            return true;
        }

        /// <summary>
        /// An absent or null argument leaves the list empty. Otherwise the value must be an array
        /// whose every element GetIntList turns into an integer: the counts are compared, so an
        /// array where GetIntList yields fewer values than the array holds is refused, as is any
        /// negative index.
        /// </summary>
        private bool TryReadDeleteRelations(Dictionary<string, object> data, out string error)
        {
            error = "";
            object value;
            if (data == null || !data.TryGetValue(DeleteRelationsArgument, out value)
                || value == null)
            {
                return true;
            }

            object[] items = value as object[];
            List<int> indexes = JsonObjectReader.GetIntList(data, DeleteRelationsArgument);
            if (items != null && indexes.Count == items.Length
                && !indexes.Exists(delegate (int index) { return index < 0; }))
            {
                // For example, [1, 1, 3] passes and keeps {1, 3}.
                DeleteRelations = new List<int>(new HashSet<int>(indexes));
                return true;
            }

            error = "Argument '" + DeleteRelationsArgument + "' must be an array of relation"
                + " indexes (integers from 0) taken from the '" + RelationsArgument
                + "' of action 'read'.";
            return false;
        }

        /// <summary>
        /// Frame, list, read and delete accept no change list at all. Create and edit accept
        /// entities, relations and dimensions, and edit alone accepts dimension values and
        /// deletions. After that, create must add an entity and edit must change something.
        /// </summary>
        private bool IsValidChangeSet(Dictionary<string, object> data, out string error)
        {
            error = "";

            bool isEdit = Action == PartSketchAction.Edit;
            bool isCreate = Action == PartSketchAction.Create;
            if (!IsArgumentAllowed(data, EntitiesArgument, isCreate || isEdit, out error)
                || !IsArgumentAllowed(data, RelationsArgument, isCreate || isEdit, out error)
                || !IsArgumentAllowed(data, DimensionsArgument, isCreate || isEdit, out error)
                || !IsArgumentAllowed(data, DimensionValuesArgument, isEdit, out error)
                || !IsArgumentAllowed(data, DeleteEntitiesArgument, isEdit, out error)
                || !IsArgumentAllowed(data, DeleteRelationsArgument, isEdit, out error))
            {
                return false;
            }

            // Relations or dimensions alone cannot make a create valid, because they would have no
            // entities of this call to refer to.
            if (isCreate && Entities.Count == 0)
            {
                error = "Action 'create' needs at least one entity: SolidWorks discards an"
                    + " empty sketch. To learn the sketch coordinate system of a face or"
                    + " a plane before drawing, use action 'frame'.";
                return false;
            }

            // Actions other than edit have already passed here. An edit passes only when
            // HasChanges is true.
            if (!isEdit || HasChanges)
            {
                return true;
            }

            error = "Action 'edit' needs at least one of '" + EntitiesArgument + "', '"
                + RelationsArgument + "', '" + DimensionsArgument + "', '"
                + DimensionValuesArgument + "', '" + DeleteEntitiesArgument + "', '"
                + DeleteRelationsArgument + "'.";
            return false;
        }

        /// <summary>
        /// An absent argument is always allowed. A present one is refused for an action not
        /// permitted to use it, and the error names the action's word.
        /// </summary>
        private bool IsArgumentAllowed(
            Dictionary<string, object> data,
            string key,
            bool isAllowed,
            out string error)
        {
            error = "";
            if (isAllowed || !JsonObjectReader.HasValue(data, key))
            {
                return true;
            }

            error = "Argument '" + key + "' is not accepted by action '"
                + GetActionName(Action) + "'.";
            return false;
        }

        /// <summary>
        /// An absent or null argument yields an empty list. An array of more than MaximumItems
        /// elements is refused. The converted count is compared with the raw length, so any element
        /// ToObjectList does not return as an object, such as a bare number, makes the whole
        /// argument invalid.
        /// </summary>
        private static bool TryGetObjectList(
            Dictionary<string, object> data,
            string key,
            out List<Dictionary<string, object>> items,
            out string error)
        {
            items = new List<Dictionary<string, object>>();
            error = "";
            object value;
            if (data == null || !data.TryGetValue(key, out value) || value == null)
            {
                return true;
            }

            object[] raw = value as object[];
            if (raw != null && raw.Length <= MaximumItems)
            {
                items = JsonObjectReader.ToObjectList(raw);
                if (items.Count == raw.Length)
                {
                    return true;
                }
            }

            error = "Argument '" + key + "' must be an array of at most "
                + MaximumItems.ToString(CultureInfo.InvariantCulture) + " objects.";
            return false;
        }

        /// <summary>
        /// Invariant digits keep paths such as "relations[10]" the same in every culture.
        /// </summary>
        private static string GetItemPath(string key, int index)
        {
            return key + "[" + index.ToString(CultureInfo.InvariantCulture) + "]";
        }

        // New entities and their suffixes can only be checked once every id of
        // the call exists.
        private bool IsValidReferences(out string error)
        {
            // The ids of this call are collected first. Each relation's and dimension's references
            // are then parsed and checked against them. Dimension values and deletions name
            // existing items and are not checked here.
            Dictionary<string, PartSketchEntityType> ids;
            if (!TryGetEntityIds(out ids, out error))
            {
                return false;
            }

            for (int index = 0; index < Relations.Count; index++)
            {
                string path = GetItemPath(RelationsArgument, index);
                if (!IsValidReferenceList(Relations[index].Entities, ids, path, out error))
                {
                    return false;
                }
            }

            for (int index = 0; index < Dimensions.Count; index++)
            {
                string path = GetItemPath(DimensionsArgument, index);
                if (!IsValidReferenceList(Dimensions[index].Entities, ids, path, out error))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Entities without an id are skipped. Ids are compared ordinally, so "a" and "A" are two
        /// ids, while two entities with the same "a" fail.
        /// </summary>
        private bool TryGetEntityIds(
            out Dictionary<string, PartSketchEntityType> ids,
            out string error)
        {
            error = "";
            ids = new Dictionary<string, PartSketchEntityType>(StringComparer.Ordinal);
            foreach (PartSketchEntitySpec entity in Entities)
            {
                if (entity.Id.Length == 0)
                {
                    continue;
                }

                if (ids.ContainsKey(entity.Id))
                {
                    error = "Entity id '" + entity.Id + "' is used more than once.";
                    return false;
                }
                ids.Add(entity.Id, entity.Type);
            }

            return true;
        }

        /// <summary>
        /// Parse errors from PartSketchReference carry no path, so one is prefixed here, as in
        /// "relations[2]: Entity reference ...". IsValidReference's errors already include the
        /// path.
        /// </summary>
        private bool IsValidReferenceList(
            List<string> references,
            Dictionary<string, PartSketchEntityType> ids,
            string path,
            out string error)
        {
            error = "";
            foreach (string text in references)
            {
                PartSketchReference reference;
                if (!PartSketchReference.TryParse(text, out reference, out error))
                {
                    error = path + ": " + error;
                    return false;
                }

                if (!IsValidReference(reference, ids, path, out error))
                {
                    return false;
                }
            }
            return true;
        }

        private bool IsValidReference(
            PartSketchReference reference,
            Dictionary<string, PartSketchEntityType> ids,
            string path,
            out string error)
        {
            error = "";
            // "origin" in any case is accepted before the id lookup, so an entity given the id
            // "origin" is never consulted.
            if (reference.IsOrigin)
            {
                return true;
            }

            PartSketchEntityType type;
            // The lookup uses the reference's base name as written. A known id then has its side
            // and point suffix checked against the entity's type.
            if (ids.TryGetValue(reference.BaseName, out type))
            {
                return IsValidSuffix(type, reference, path, out error);
            }

            // Only create and edit reach here with references, since other actions carry no
            // relations or dimensions. An unknown name is accepted for edit and refused for
            // create.
            if (Action != PartSketchAction.Create)
            {
                // Existing sketches may hold entities of other names, so they
                // are not checked here.
                return true;
            }

            error = path + ": entity reference '" + reference.Text
                + "' is not an id of this call. A new sketch has no other entities:"
                + " give the entities an 'id' and refer to it.";
            return false;
        }

        // A rectangle's sides are its own words (bottom, right, top, left) and
        // only a rectangle has them; a point is either absent (the entity itself)
        // or one of start, end, center on the entity kinds that have it.
        private static bool IsValidSuffix(
            PartSketchEntityType type,
            PartSketchReference reference,
            string path,
            out string error)
        {
            error = "";
            bool isRectangle = type == PartSketchEntityType.Rectangle;
            // A rectangle needs a side, and nothing else may have one. For example, "r.top" passes
            // for rectangle r but "r" alone fails, and "l.top" fails for a line l.
            if (isRectangle != (reference.SideName.Length > 0))
            {
                error = path + ": " + (isRectangle
                    ? "refer to a side of rectangle '" + reference.BaseName
                        + "', for example '" + reference.BaseName + ".top' or '"
                        + reference.BaseName + ".bottom.start'."
                    : "entity '" + reference.BaseName + "' is not a rectangle and has no"
                        + " sides.");
                return false;
            }

            // A rectangle's point is checked on its side, so "r.top.start" passes and
            // "r.top.center" fails.
            if (IsPointAllowed(type, reference.PointName))
            {
                return true;
            }

            error = path + ": entity '" + reference.BaseName + "' of type "
                + PartSketchSpecReader.GetEntityTypeName(type) + " has no point '"
                + reference.PointName + "'.";
            return false;
        }

        /// <summary>
        /// An empty point, meaning the entity itself, always fits. An arc takes start, end or
        /// center. A circle takes only center, and a point entity takes none. Every other type,
        /// including a rectangle side, takes start or end but not center.
        /// </summary>
        private static bool IsPointAllowed(PartSketchEntityType type, string point)
        {
            if (point.Length == 0)
            {
                return true;
            }
            if (type == PartSketchEntityType.Arc)
            {
                return true;
            }
            if (type == PartSketchEntityType.Circle)
            {
                return point == "center";
            }
            if (type == PartSketchEntityType.Point)
            {
                return false;
            }
            return point != "center";
        }
    }

    // One entity to add, with the geometry its type reads. Coordinates are in
    // millimeters and two-dimensional, on the sketch's own XY plane of the
    // plane or face the sketch targets.
    internal sealed class PartSketchEntitySpec
    {
        /// <summary>
        /// The empty default marks an entity that cannot be referred to by id. TryGetEntityIds
        /// skips it.
        /// </summary>
        public PartSketchEntitySpec()
        {
            Id = "";
        }

        // "" when the entity has no id to be referred to within the call.
        public string Id { get; set; }

        public PartSketchEntityType Type { get; set; }

        // True for construction geometry.
        public bool IsConstruction { get; set; }

        // line, arc
        public double[] StartMm { get; set; }
        public double[] EndMm { get; set; }

        // circle, arc
        public double[] CenterMm { get; set; }

        // arc
        public double[] ThroughMm { get; set; }

        // circle
        public double RadiusMm { get; set; }

        // arc: true goes clockwise from `start` to `end`, false counter-clockwise
        public bool IsClockwise { get; set; }

        // rectangle, as its two opposite corners
        public double[] Corner1Mm { get; set; }
        public double[] Corner2Mm { get; set; }

        // point
        public double[] AtMm { get; set; }
    }

    // A relation between entities, as the model requests it.
    internal sealed class PartSketchRelationSpec
    {
        /// <summary>
        /// Each entry is a reference string parsed later by PartSketchReference.TryParse inside
        /// IsValidReferences.
        /// </summary>
        public PartSketchRelationSpec()
        {
            Entities = new List<string>();
        }

        public PartSketchRelationType Type { get; set; }
        public List<string> Entities { get; private set; }
    }

    // A driving dimension on the referenced entities.
    internal sealed class PartSketchDimensionSpec
    {
        public PartSketchDimensionSpec()
        {
            // Checked by the same reference rules as a relation's entities.
            Entities = new List<string>();
            Name = "";
        }

        public PartSketchDimensionType Type { get; set; }
        public List<string> Entities { get; private set; }

        // distance, radius, diameter
        public double? ValueMm { get; set; }

        // angle
        public double? ValueDegrees { get; set; }

        // "" lets SolidWorks name it.
        public string Name { get; set; }

        // Where its number is placed; omitted places it by itself.
        public double[] PositionMm { get; set; }
    }

    // A new value for an existing dimension, found by its name.
    internal sealed class PartSketchDimensionValueSpec
    {
        public PartSketchDimensionValueSpec()
        {
            Name = "";
        }

        /// <summary>
        /// Not checked against the sketch here. It is matched only when the edit is carried out.
        /// </summary>
        public string Name { get; set; }
        public double? ValueMm { get; set; }
        public double? ValueDegrees { get; set; }
    }

    // A reference to a sketch entity: its name or id, optionally a rectangle
    // side and a point (start, end, center), or "origin", which is a point
    // itself. Whether the suffix fits the entity can only be checked when the
    // entity's type is known.
    internal sealed class PartSketchReference
    {
        /// <summary>
        /// Matched case-insensitively by IsOrigin, whereas side and point words are lower-cased
        /// before they are matched.
        /// </summary>
        public const string OriginName = "origin";
        public const string StartPoint = "start";
        public const string EndPoint = "end";
        public const string CenterPoint = "center";

        /// <summary>
        /// Order bottom, right, top, left. GetSideNames hands out a clone, so callers cannot change
        /// this shared array.
        /// </summary>
        private static readonly string[] SideNames = { "bottom", "right", "top", "left" };
        private static readonly string[] PointNames = { StartPoint, EndPoint, CenterPoint };

        private PartSketchReference()
        {
            Text = "";
            BaseName = "";
            SideName = "";
            PointName = "";
        }

        /// <summary>
        /// The trimmed reference as the model wrote it, kept for error messages. BaseName keeps its
        /// case too, because ids are matched ordinally.
        /// </summary>
        public string Text { get; private set; }
        public string BaseName { get; private set; }

        // "bottom", "right", "top" or "left" on a rectangle, "" otherwise.
        public string SideName { get; private set; }

        // "start", "end" or "center" on the entity kinds that have them, "" for
        // the entity itself.
        public string PointName { get; private set; }

        public bool IsOrigin
        {
            get { return string.Equals(BaseName, OriginName, StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>
        /// False for a bare entity and for "origin", since both have an empty PointName.
        /// </summary>
        public bool IsPoint
        {
            get { return PointName.Length > 0; }
        }

        public static string[] GetSideNames()
        {
            return (string[])SideNames.Clone();
        }

        public static bool TryParse(string text, out PartSketchReference reference, out string error)
        {
            reference = null;

            // Null becomes "", which is refused. Splitting on '.' turns "a..b" or ".start" into an
            // empty part, and "a.b.c.d" into four parts, and both are refused.
            string value = (text ?? "").Trim();
            string[] parts = value.Split('.');
            if (value.Length == 0 || parts.Length > 3 || Array.IndexOf(parts, "") >= 0)
            {
                error = "Entity reference '" + value + "' is not valid. Use an id of this call"
                    + " or a sketch entity name, optionally with .start, .end or .center,"
                    + " or 'origin'.";
                return false;
            }

            PartSketchReference result = new PartSketchReference
            {
                Text = value,
                BaseName = parts[0]
            };
            if (!result.TrySetSuffix(parts, out error))
            {
                return false;
            }

            reference = result;
            return true;
        }

        private bool TrySetSuffix(string[] parts, out string error)
        {
            error = "";
            // Only the last part may be a point, and only the part right after the name may be a
            // side. So "l.start" sets the point, "r.top" sets the side and "r.top.start" sets
            // both. "l.start.end" and "r.start.top" fail at their second part.
            for (int index = 1; index < parts.Length; index++)
            {
                // Lower-casing makes "L.START" valid while the base name "L" keeps its case.
                string part = parts[index].ToLowerInvariant();
                if (index == parts.Length - 1 && Array.IndexOf(PointNames, part) >= 0)
                {
                    PointName = part;
                }
                else if (index == 1 && Array.IndexOf(SideNames, part) >= 0)
                {
                    SideName = part;
                }
                else
                {
                    error = "Entity reference '" + Text + "' has an unknown part '" + parts[index]
                        + "'. Rectangle sides are " + string.Join(", ", SideNames).TrimEnd(',')
                        + "; points are " + string.Join(", ", PointNames) + ".";
                    return false;
                }
            }

            // This runs after the loop, so "origin.foo" reports the unknown part and
            // "origin.start" reports this error.
            if (IsOrigin && parts.Length > 1)
            {
                error = "Entity reference '" + Text + "' is not valid: 'origin' is a point itself.";
                return false;
            }
            return true;
        }
    }

}
