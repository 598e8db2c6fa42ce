/*
 * Holds what the sketch builder produced so later steps can look it up by spec id.
 * PartSketchCreatedEntity keeps one segment, one point or four named rectangle sides.
 * PartSketchEntityRegistry keeps these entities in creation order, finds them by id and maps the
 * names SolidWorks gave them back to spec ids for the report. PartSketchTarget wraps the one point
 * or segment that a relation or dimension refers to and selects it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Modeling;

namespace ralroto.Services.SolidWorks.Modeling
{
    // A spec entity after the sketch builder created it: the segments SolidWorks
    // returned for the geometry, and the sides of a rectangle.
    internal sealed class PartSketchCreatedEntity
    {
        public PartSketchCreatedEntity(string id, PartSketchEntityType type)
        {
            // A null id becomes empty, which Find never matches and GetIdsByName skips.
            Id = id ?? "";
            Type = type;
            Sides = new Dictionary<string, SketchSegment>(StringComparer.Ordinal);
        }

        public string Id { get; private set; }
        public PartSketchEntityType Type { get; private set; }
        public SketchSegment Segment { get; set; }
        public SketchPoint Point { get; set; }
        public Dictionary<string, SketchSegment> Sides { get; private set; }

        public bool HasGeometry
        {
            // A rectangle counts only when all four sides are present; three sides alone give
            // false.
            get { return Segment != null || Point != null || Sides.Count == 4; }
        }

        public List<SketchSegment> GetSegments()
        {
            // Rectangle sides come first and the single segment last. The point is never included,
            // so callers that set segment flags leave points alone.
            List<SketchSegment> segments = new List<SketchSegment>(Sides.Values);
            if (Segment != null)
            {
                segments.Add(Segment);
            }
            return segments;
        }
    }

    // Spec ids mapped to the entities SolidWorks created, so clauses given
    // in the same call can reference them.
    internal sealed class PartSketchEntityRegistry
    {
        readonly List<PartSketchCreatedEntity> entities = new List<PartSketchCreatedEntity>();

        public IList<PartSketchCreatedEntity> Entities
        {
            // Callers get a read-only view, and Add is the only way to change the list.
            get { return entities.AsReadOnly(); }
        }

        public int Count
        {
            get { return entities.Count; }
        }

        public void Add(PartSketchCreatedEntity entity)
        {
            entities.Add(entity);
        }

        public PartSketchCreatedEntity Find(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }
            // Matching is exact and case-sensitive; with duplicate ids the first entity added
            // wins.
            return entities.Find(entity => string.Equals(entity.Id, id, StringComparison.Ordinal));
        }

        // Generated names of the created entities mapped to their spec ids.
        public Dictionary<string, string> GetIdsByName()
        {
            Dictionary<string, string> ids = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (PartSketchCreatedEntity entity in entities)
            {
                // Entities without an id can't be referenced, so they get no name mapping.
                if (entity.Id.Length == 0)
                {
                    continue;
                }
                if (entity.Segment != null)
                {
                    // The indexer is used rather than Add, so a repeated name keeps the last id
                    // instead of throwing; a null name is stored under the empty key.
                    ids[entity.Segment.GetName() ?? ""] = entity.Id;
                }
                if (entity.Point != null)
                {
                    AddPointId(ids, entity);
                }
                foreach (var side in entity.Sides)
                {
                    // Sides map to the spec id plus their key, so a rectangle with id r1 yields
                    // r1.bottom, r1.right, r1.top and r1.left.
                    ids[side.Value.GetName() ?? ""] = entity.Id + "." + side.Key;
                }
            }
            return ids;
        }

        // SketchPoint.GetName throws for a point that SolidWorks merged into
        // another one; a degraded id mapping must not fail the whole read.
        static void AddPointId(Dictionary<string, string> ids, PartSketchCreatedEntity entity)
        {
            try
            {
                ids[PartSketchReader.GetPointName(entity.Point)] = entity.Id;
            }
            catch (COMException exception)
            {
                // Only a COMException is caught here; the point simply gets no entry and the
                // message goes to Trace.
                Trace.TraceInformation("Sketch point '" + entity.Id + "' was merged into another point: " + exception.Message);
            }
        }
    }

    // A sketch point or segment that a relation or a dimension clause points at.
    internal sealed class PartSketchTarget
    {
        public PartSketchTarget(string label, SketchSegment segment, SketchPoint point)
        {
            Label = label ?? "";
            Segment = segment;
            Point = point;
        }

        public string Label { get; private set; }
        public SketchSegment Segment { get; private set; }
        public SketchPoint Point { get; private set; }

        public bool IsPoint
        {
            get { return Point != null; }
        }

        public bool IsLine
        {
            // GetType here is the sketch segment's own call returning an int that is compared with
            // swSketchSegments_e, not Object.GetType.
            get { return Segment != null && Segment.GetType() == (int)swSketchSegments_e.swSketchLINE; }
        }

        public bool IsArc
        {
            get { return Segment != null && Segment.GetType() == (int)swSketchSegments_e.swSketchARC; }
        }

        public bool Select(bool append)
        {
            // The point wins when both are set. With append true the item is added to the current
            // selection instead of replacing it.
            return IsPoint ? Point.Select4(append, null) : Segment.Select4(append, null);
        }
    }
}
