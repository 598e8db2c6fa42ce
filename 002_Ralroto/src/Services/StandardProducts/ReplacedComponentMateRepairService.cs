/*
 * Records which faces and edges of selected components each assembly mate uses, then later
 * rewrites mates that have lost their reference or now sit on the wrong body. Capture stores each
 * mate entity as a position in the component's ModelTopologyIndex, plus its surface or curve
 * identity. Repair reads the current topology and maps each saved position back to an assembly
 * entity. It reselects the mate with both entities and re-issues EditMate3. Repair depends on a
 * snapshot from an earlier Capture and rebuilds the assembly before it reports broken mates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using ralroto.Models.StandardProducts;
using ralroto.Services.SolidWorks3DModelsGenerator;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.StandardProducts
{
    /// <summary>
    /// Holds no instance state; only Capture and Repair are public, and every helper is static, so
    /// one instance can serve several snapshots.
    /// </summary>
    internal sealed class ReplacedComponentMateRepairService
    {
        /// <summary>
        /// Selects the new entity for a repaired mate.
        /// </summary>
        private const int SelectionMark = 1;

        /// <summary>
        /// Supports repair through these mate types.
        /// </summary>
        private static readonly int[] RepairableMateTypes = {
            (int)swMateType_e.swMateCOINCIDENT,
            (int)swMateType_e.swMateCONCENTRIC,
            (int)swMateType_e.swMatePERPENDICULAR,
            (int)swMateType_e.swMatePARALLEL,
            (int)swMateType_e.swMateTANGENT,
            (int)swMateType_e.swMateDISTANCE,
            (int)swMateType_e.swMateANGLE
        };

        /// <summary>
        /// Stores the entities needed to create and later find a topology.
        /// </summary>
        private sealed class ComponentTopology
        {
            /// <summary>
            /// Built lazily and kept in the same order as Index.Faces, so a position found here is
            /// also a valid index into Index.Faces; null means not built yet.
            /// </summary>
            private List<object> assemblyFaces;
            private List<object> assemblyEdges;

            public ComponentTopology(Component2 component, ModelTopologyIndex index)
            {
                Component = component;
                Index = index;
            }

            public Component2 Component { get; private set; }
            public ModelTopologyIndex Index { get; private set; }

            /// <summary>
            /// The first call maps every part face into assembly space, and later calls reuse that
            /// list. Returns -1 when no face matches the reference.
            /// </summary>
            public int FindFace(SldWorks application, object reference)
            {
                if (assemblyFaces == null) assemblyFaces = GetAssemblyEntities(Index.Faces);
                return FindSame(application, assemblyFaces, reference);
            }

            public int FindEdge(SldWorks application, object reference)
            {
                if (assemblyEdges == null) assemblyEdges = GetAssemblyEntities(Index.Edges);
                return FindSame(application, assemblyEdges, reference);
            }

            /// <summary>
            /// An element can be null when the component returns no corresponding entity; it is
            /// kept rather than dropped so positions stay aligned with the part index.
            /// </summary>
            private List<object> GetAssemblyEntities<T>(IReadOnlyList<T> partEntities)
            {
                return partEntities.Select(entity => Component.GetCorrespondingEntity(entity)).ToList();
            }

            /// <summary>
            /// Linear scan that returns the first position IsSame reports as 1; null slots are
            /// skipped, and -1 means no match.
            /// </summary>
            private static int FindSame(SldWorks application, List<object> entities, object reference)
            {
                for (int position = 0; position < entities.Count; position++) {
                    if (entities[position] != null && application.IsSame(entities[position], reference) == 1) return position;
                }

                return -1;
            }
        }

        /// <summary>
        /// Reads the saved mates and their stable topology links.
        /// </summary>
        public ComponentMateSnapshot Capture(SldWorks application, IEnumerable<Component2> components)
        {
            ComponentMateSnapshot snapshot = new ComponentMateSnapshot();
            // One reader serves all components and is disposed only after the last component has
            // been captured.
            using (ComponentTopologyReader reader = new ComponentTopologyReader()) {
                foreach (Component2 component in components) {
                    AddComponentMates(application, reader, component, snapshot);
                }
            }

            return snapshot;
        }

        /// <summary>
        /// Adds the links of one component to the snapshot.
        /// </summary>
        private static void AddComponentMates(SldWorks application, ComponentTopologyReader reader, Component2 component, ComponentMateSnapshot snapshot)
        {
            // A component without a mates array is skipped before its topology is read.
            object[] mates = component.GetMates() as object[];
            ModelTopologyIndex index = mates == null ? null : reader.Read(component);
            if (index == null) return;

            ComponentTopology topology = new ComponentTopology(component, index);
            // Each entry must cast to both Feature (for its name) and Mate2 (for its entities),
            // otherwise it is ignored.
            foreach (object matedEntity in mates) {
                Feature feature = matedEntity as Feature;
                Mate2 mate = matedEntity as Mate2;
                if (feature == null || mate == null) continue;
                // MateNames stays free of duplicates when two captured components share one mate.
                if (!snapshot.MateNames.Contains(feature.Name)) snapshot.MateNames.Add(feature.Name);
                // Each entity position is tried, but only positions on this component produce
                // links; the other side of the mate is linked when its own component is processed.
                for (int position = 0; position < mate.GetMateEntityCount(); position++) {
                    MateEntityLink link = CreateLink(application, topology, feature.Name, position, mate.MateEntity(position));
                    if (link != null) snapshot.Links.Add(link);
                }
            }
        }

        /// <summary>
        /// Creates a link for an entity of one component.
        /// </summary>
        private static MateEntityLink CreateLink(SldWorks application, ComponentTopology topology, string mateName, int position, MateEntity2 mateEntity)
        {
            // Components are matched by Name2, so an entity on any other component yields no link.
            if (!IsSameComponent(mateEntity.ReferenceComponent, topology.Component)) return null;

            object reference = mateEntity.Reference;
            // Only faces and edges can be indexed; any other reference gets -1 and no link.
            int topologyIndex = reference is Face2 face ? topology.FindFace(application, face) :
                reference is Edge edge ? topology.FindEdge(application, edge) : -1;
            if (topologyIndex < 0) return null;

            bool isFace = reference is Face2;
            // GeometryType is saved so a later lookup can reject an index that now points at a
            // different kind of geometry; for example, saved face 5 with a planar identity is
            // refused if face 5 is now cylindrical.
            return new MateEntityLink {
                MateName = mateName,
                EntityPosition = position,
                IsFace = isFace,
                TopologyIndex = topologyIndex,
                GeometryType = isFace ? GetSurfaceType(topology.Index.Faces[topologyIndex]) :
                    GetCurveType(topology.Index.Edges[topologyIndex])
            };
        }

        /// <summary>
        /// Checks whether two components are the same instance.
        /// </summary>
        private static bool IsSameComponent(Component2 first, Component2 second)
        {
            // A null on either side counts as different, even when both are null.
            return first != null && second != null && first.Name2 == second.Name2;
        }

        /// <summary>
        /// Finds dangling mates and mates moved to another body.
        /// </summary>
        public MateRepairResult Repair(SldWorks application, ModelDoc2 assembly, ComponentMateSnapshot snapshot)
        {
            MateRepairResult result = new MateRepairResult();
            // A missing or empty snapshot returns an empty result without touching or rebuilding
            // the assembly.
            if (snapshot == null || snapshot.MateNames.Count == 0) return result;

            Dictionary<string, Feature> mates = GetMateFeatures(assembly);
            using (ComponentTopologyReader reader = new ComponentTopologyReader()) {
                result.RepairedCount = RepairMates(application, assembly, reader, mates, snapshot);
            }

            // The rebuild comes before AddBrokenMates so that error codes reflect the edited
            // mates.
            assembly.ForceRebuild3(false);
            AddBrokenMates(result, mates, snapshot.MateNames);
            return result;
        }

        /// <summary>
        /// Fixes dangling or outdated mates.
        /// </summary>
        private static int RepairMates(SldWorks application, ModelDoc2 assembly, ComponentTopologyReader reader, Dictionary<string, Feature> mates, ComponentMateSnapshot snapshot)
        {
            int repaired = 0;
            // One group per mate name, which may hold links for position 0, position 1 or both.
            foreach (IGrouping<string, MateEntityLink> group in snapshot.Links.GroupBy(link => link.MateName)) {
                Feature feature;
                // A mate that no longer exists is skipped here; AddBrokenMates later reports it as
                // broken.
                if (!mates.TryGetValue(group.Key, out feature)) continue;
                // Mates that still resolve to their saved face are left untouched.
                if (!IsDangling(feature, group) && !IsMovedToAnotherBodyFace(application, reader, feature, group)) continue;
                if (RepairMate(assembly, reader, feature, group.ToList())) repaired++;
            }

            return repaired;
        }

        /// <summary>
        /// Returns all mates in a flat list.
        /// </summary>
        private static Dictionary<string, Feature> GetMateFeatures(ModelDoc2 assembly)
        {
            Dictionary<string, Feature> mates = new Dictionary<string, Feature>();
            // Walks only top-level features and collects the children of MateGroup features; a
            // later duplicate name overwrites an earlier one.
            for (Feature feature = assembly.FirstFeature() as Feature; feature != null; feature = feature.GetNextFeature() as Feature) {
                if (feature.GetTypeName2() == "MateGroup") AddSubFeatures(mates, feature);
            }

            return mates;
        }

        /// <summary>
        /// Adds the mates inside a mate group.
        /// </summary>
        private static void AddSubFeatures(Dictionary<string, Feature> mates, Feature group)
        {
            for (Feature subFeature = group.GetFirstSubFeature() as Feature; subFeature != null; subFeature = subFeature.GetNextSubFeature() as Feature) {
                mates[subFeature.Name] = subFeature;
            }
        }

        /// <summary>
        /// Checks whether the mate has no current reference.
        /// </summary>
        private static bool IsDangling(Feature feature, IEnumerable<MateEntityLink> links)
        {
            Mate2 mate = feature.GetSpecificFeature2() as Mate2;
            // The position check guards against a mate that now has fewer entities than when it
            // was captured.
            return mate != null && links.Any(link => {
                return link.EntityPosition < mate.GetMateEntityCount() &&
                    mate.MateEntity(link.EntityPosition).Reference == null;
            });
        }

        /// <summary>
        /// Checks whether the mate is now on a face of another body.
        /// </summary>
        private static bool IsMovedToAnotherBodyFace(SldWorks application, ComponentTopologyReader reader, Feature feature, IEnumerable<MateEntityLink> links)
        {
            Mate2 mate = feature.GetSpecificFeature2() as Mate2;
            // True as soon as any linked position resolves to a different entity than the saved
            // index.
            return mate != null && links.Any(link => {
                return link.EntityPosition < mate.GetMateEntityCount() &&
                    IsOnAnotherFace(application, reader, mate.MateEntity(link.EntityPosition), link);
            });
        }

        /// <summary>
        /// Checks a swapped face only for component parts with several bodies.
        /// </summary>
        private static bool IsOnAnotherFace(SldWorks application, ComponentTopologyReader reader, MateEntity2 mateEntity, MateEntityLink link)
        {
            object reference = mateEntity.Reference;
            Component2 component = mateEntity.ReferenceComponent;
            ModelTopologyIndex topology = reader.Read(component);
            // Single-body parts and dangling references never count as moved.
            if (topology == null || topology.BodyCount < 2 || reference == null) return false;
            object savedReference = GetCorrespondingEntity(component, topology, link);
            // If the saved index cannot be mapped, the mate is not treated as moved.
            return savedReference != null && application.IsSame(savedReference, reference) != 1;
        }

        /// <summary>
        /// Rewrites one mate entity pair.
        /// </summary>
        private static bool RepairMate(ModelDoc2 assembly, ComponentTopologyReader reader, Feature feature, List<MateEntityLink> links)
        {
            Mate2 mate = feature.GetSpecificFeature2() as Mate2;
            // Only two-entity mates are rewritten, because GetRepairedEntities and
            // SelectMateForEdit handle exactly two positions.
            if (mate == null || mate.GetMateEntityCount() != 2) return false;
            // Limit mates and types outside RepairableMateTypes are left as they are and not
            // counted as repaired.
            if (!RepairableMateTypes.Contains(mate.Type) || MateEditValues.IsLimitMate(mate)) return false;

            // A COM failure on one mate is logged and counted as not repaired, so the remaining
            // groups are still processed.
            try {
                object[] entities = GetRepairedEntities(mate, reader, links);
                if (entities == null) return false;
                return SetMateEntities(assembly, feature, mate, entities);
            }
            catch (COMException exception) {
                Trace.TraceWarning("[MATEREPAIR-001] Mate '" + feature.Name + "' was not repaired: " + exception.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns the existing or fixed entity for every position.
        /// </summary>
        private static object[] GetRepairedEntities(Mate2 mate, ComponentTopologyReader reader, List<MateEntityLink> links)
        {
            // Positions without a link keep their current reference; for example, with only a
            // position 1 link, entry 0 stays as is and entry 1 comes from the saved index.
            object[] entities = new object[2];
            for (int position = 0; position < entities.Length; position++) {
                MateEntity2 mateEntity = mate.MateEntity(position);
                MateEntityLink link = links.FirstOrDefault(item => item.EntityPosition == position);
                entities[position] = link == null ? mateEntity.Reference :
                    GetNewEntity(reader, mateEntity.ReferenceComponent, link);
                // Any unresolved position abandons the whole mate, so a mate is never edited with
                // a missing side.
                if (entities[position] == null) return null;
            }

            return entities;
        }

        /// <summary>
        /// Finds the fixed entity in the saved component model.
        /// </summary>
        private static object GetNewEntity(ComponentTopologyReader reader, Component2 component, MateEntityLink link)
        {
            // Reads the component's topology as it is now, so the saved index is applied to the
            // current geometry.
            return GetCorrespondingEntity(component, reader.Read(component), link);
        }

        /// <summary>
        /// Maps a stable topology link to the corresponding edit entity.
        /// </summary>
        private static object GetCorrespondingEntity(Component2 component, ModelTopologyIndex topology, MateEntityLink link)
        {
            object entity = topology == null ? null : GetTopologyEntity(topology, link);
            // A null topology or a rejected link gives null; otherwise the part entity is mapped
            // into the assembly through the component.
            return entity == null ? null : component.GetCorrespondingEntity(entity);
        }

        /// <summary>
        /// Gets the saved face or edge from the current component topology.
        /// </summary>
        private static object GetTopologyEntity(ModelTopologyIndex topology, MateEntityLink link)
        {
            // The index must be in range and the geometry identity must equal the saved one;
            // either failure gives null.
            if (link.IsFace) return link.TopologyIndex < topology.Faces.Count &&
                GetSurfaceType(topology.Faces[link.TopologyIndex]) == link.GeometryType ?
                    topology.Faces[link.TopologyIndex] : null;
            return link.TopologyIndex < topology.Edges.Count &&
                GetCurveType(topology.Edges[link.TopologyIndex]) == link.GeometryType ?
                    topology.Edges[link.TopologyIndex] : null;
        }

        /// <summary>
        /// Marks both new entities and writes the mate in assembly edit mode.
        /// </summary>
        private static bool SetMateEntities(ModelDoc2 assembly, Feature feature, Mate2 mate, object[] entities)
        {
            // Clearing first keeps older selections out of the edit, which works on the mate
            // feature plus the two marked entities.
            assembly.ClearSelection2(true);
            // Stays 0 if selection fails, since only EditMate3 changes it, and the method then
            // returns whatever 0 compares to.
            int status = 0;
            if (SelectMateForEdit(assembly, feature, entities)) {
                // Keeps the mate's current distance, angle and rotation lock; the same distance
                // and angle are passed as value and as both limits.
                MateEditValues values = MateEditValues.Read(feature, mate);
                ((AssemblyDoc)assembly).EditMate3(mate.Type, mate.Alignment, mate.Flipped,
                    values.Distance, values.Distance, values.Distance, 0, 0, values.Angle, values.Angle, values.Angle,
                    false, values.IsRotationLocked, 0, out status);
            }

            assembly.ClearSelection2(true);
            return status == (int)swAddMateError_e.swAddMateError_NoError;
        }

        /// <summary>
        /// Selects the mate and both repaired entities for the edit command.
        /// </summary>
        private static bool SelectMateForEdit(ModelDoc2 assembly, Feature feature, object[] entities)
        {
            // Selection is replaced with the mate feature (mark 0) before the two entities are
            // appended with SelectionMark.
            if (!feature.Select2(false, 0)) return false;
            return SelectMarked(assembly, entities[0]) &&
                SelectMarked(assembly, entities[1]);
        }

        /// <summary>
        /// Adds one entity to the current mate selection.
        /// </summary>
        private static bool SelectMarked(ModelDoc2 assembly, object entity)
        {
            // Entities that are features, such as reference geometry, are selected through the
            // feature; all other types go through Entity.Select4.
            Feature feature = entity as Feature;
            if (feature != null) return feature.Select2(true, SelectionMark);

            SelectData selectData = ((SelectionMgr)assembly.SelectionManager).CreateSelectData();
            selectData.Mark = SelectionMark;
            Entity selectableEntity = entity as Entity;
            // An object that is neither a Feature nor an Entity cannot be selected, so the edit is
            // skipped.
            return selectableEntity != null && selectableEntity.Select4(true, selectData);
        }

        /// <summary>
        /// Checks SolidWorks error codes after rebuild.
        /// </summary>
        private static void AddBrokenMates(MateRepairResult result, Dictionary<string, Feature> mates, List<string> mateNames)
        {
            foreach (string mateName in mateNames) {
                Feature feature;
                bool suppressed;
                // A name counts as broken when it is missing from the assembly or its error code
                // is nonzero; the suppressed flag is not used.
                if (!mates.TryGetValue(mateName, out feature) || feature.GetErrorCode2(out suppressed) != 0) {
                    result.BrokenMateNames.Add(mateName);
                }
            }
        }

        /// <summary>
        /// Returns the type of the face surface.
        /// </summary>
        private static int GetSurfaceType(Face2 face)
        {
            Surface surface = face.GetSurface() as Surface;
            // A face without a surface reports 0, and that 0 is then saved and compared like any
            // other identity.
            return surface == null ? 0 : surface.Identity();
        }

        /// <summary>
        /// Returns the type of the edge curve.
        /// </summary>
        private static int GetCurveType(Edge edge)
        {
            Curve curve = edge.GetCurve() as Curve;
            // An edge without a curve reports 0, in the same way as GetSurfaceType.
            return curve == null ? 0 : curve.Identity();
        }
    }
}
