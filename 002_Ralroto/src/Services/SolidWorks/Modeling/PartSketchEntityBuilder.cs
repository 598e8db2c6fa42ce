/*
 * Turns sketch entity specs into SolidWorks geometry on the open sketch and records each result in
 * a registry under its spec id. Create runs every spec through CreateEntity inside one
 * SketchPrimitiveBuilder.BuildGeometry call. It then adds horizontal and vertical relations to
 * rectangle sides and clears the selection. CreateEntity picks a creator by spec type, converts
 * the *Mm inputs with ModelingArgumentReader.ToMeters and places everything at z = 0. It fails the
 * whole call when SolidWorks returns nothing for a spec.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SolidWorks.Interop.sldworks;
using ralroto.Models.SolidWorks.Modeling;
using ralroto.Services.SolidWorks3DModelsGenerator;

namespace ralroto.Services.SolidWorks.Modeling
{
    // Creates sketch entities on the active sketch plane and stores the
    // segments SolidWorks returns for each spec id.
    internal static class PartSketchEntityBuilder
    {
        public static void Create(ModelDoc2 document, IList<PartSketchEntitySpec> specs, PartSketchEntityRegistry registry)
        {
            // With no specs nothing is built, related or deselected, and the registry stays as it
            // was.
            if (specs.Count == 0)
            {
                return;
            }

            SketchManager manager = document.SketchManager;
            // Each entity is added to the registry as soon as it is created, in spec order; an
            // exception from CreateEntity ends the loop after the earlier entities were already
            // added.
            SketchPrimitiveBuilder.BuildGeometry(manager, delegate
            {
                for (int index = 0; index < specs.Count; index++)
                {
                    registry.Add(CreateEntity(manager, specs[index], index));
                }
            });

            // Rectangle sides get horizontal and vertical relations.
            foreach (PartSketchCreatedEntity entity in registry.Entities)
            {
                // Relations are added only after BuildGeometry has finished, when all four sides
                // of every rectangle are stored.
                if (entity.Type == PartSketchEntityType.Rectangle)
                {
                    AddRectangleRelations(document, entity);
                }
            }
            // Leaves the document with an empty selection for whatever step the caller runs next.
            document.ClearSelection2(true);
        }

        static PartSketchCreatedEntity CreateEntity(SketchManager manager, PartSketchEntitySpec spec, int index)
        {
            PartSketchCreatedEntity entity = new PartSketchCreatedEntity(spec.Id, spec.Type);
            // Any type other than line, arc, circle or rectangle falls to the default branch and
            // is built as a point from AtMm.
            switch (spec.Type)
            {
                case PartSketchEntityType.Line:
                    entity.Segment = CreateLine(manager, spec); break;
                case PartSketchEntityType.Arc:
                    entity.Segment = CreateArc(manager, spec); break;
                case PartSketchEntityType.Circle:
                    entity.Segment = CreateCircle(manager, spec); break;
                case PartSketchEntityType.Rectangle:
                    SetRectangleSides(manager, spec, entity); break;
                default:
                    entity.Point = CreatePoint(manager, spec); break;
            }

            // A rectangle counts as created only when all four sides were stored. The index in the
            // message is the spec's position in the list, so entities[2] is the third spec.
            if (!entity.HasGeometry)
            {
                throw new InvalidOperationException("[SKETCHBUILD-001] SolidWorks did not create entities["
                    + index.ToString(CultureInfo.InvariantCulture) + "] ("
                    + PartSketchSpecReader.GetEntityTypeName(spec.Type) + "). Check that its points are distinct and not degenerate.");
            }
            // Construction marking runs after the check, so it only sees entities with geometry;
            // points keep their state because GetSegments returns segments only.
            SetConstruction(entity, spec.IsConstruction);
            return entity;
        }

        static SketchSegment CreateLine(SketchManager manager, PartSketchEntitySpec spec)
        {
            double[] start = ModelingArgumentReader.ToMeters(spec.StartMm);
            double[] end = ModelingArgumentReader.ToMeters(spec.EndMm);
            return manager.CreateLine(start[0], start[1], 0, end[0], end[1], 0);
        }

        static SketchSegment CreateArc(SketchManager manager, PartSketchEntitySpec spec)
        {
            double[] start = ModelingArgumentReader.ToMeters(spec.StartMm);
            double[] end = ModelingArgumentReader.ToMeters(spec.EndMm);
            // A through point takes priority: when ThroughMm is set, CenterMm and IsClockwise are
            // ignored and a three-point arc runs from start to end through it.
            if (spec.ThroughMm != null)
            {
                double[] through = ModelingArgumentReader.ToMeters(spec.ThroughMm);
                return manager.Create3PointArc(start[0], start[1], 0, end[0], end[1], 0, through[0], through[1], 0);
            }

            double[] center = ModelingArgumentReader.ToMeters(spec.CenterMm);
            // Clockwise passes -1 to CreateArc, anything else +1.
            short direction = spec.IsClockwise ? (short)-1 : (short)1;
            return manager.CreateArc(
                center[0], center[1], 0, start[0], start[1], 0, end[0], end[1], 0, direction);
        }

        static SketchSegment CreateCircle(SketchManager manager, PartSketchEntitySpec spec)
        {
            double[] center = ModelingArgumentReader.ToMeters(spec.CenterMm);
            return SketchPrimitiveBuilder.CreateCircle(
                manager, center[0], center[1], ModelingArgumentReader.ToMeters(spec.RadiusMm));
        }

        static SketchPoint CreatePoint(SketchManager manager, PartSketchEntitySpec spec)
        {
            double[] position = ModelingArgumentReader.ToMeters(spec.AtMm);
            return manager.CreatePoint(position[0], position[1], 0);
        }

        static void SetRectangleSides(SketchManager manager, PartSketchEntitySpec spec, PartSketchCreatedEntity entity)
        {
            double[] corner1 = ModelingArgumentReader.ToMeters(spec.Corner1Mm);
            double[] corner2 = ModelingArgumentReader.ToMeters(spec.Corner2Mm);
            // Corners may come in any order: the centre is their midpoint and width and height are
            // absolute differences. Corners (0.02, 0.01) and (0, 0) give centre (0.01, 0.005),
            // width 0.02 and height 0.01.
            RectangleSketch rectangle = SketchPrimitiveBuilder.CreateRectangle(
                manager,
                (corner1[0] + corner2[0]) / 2,
                (corner1[1] + corner2[1]) / 2,
                Math.Abs(corner2[0] - corner1[0]),
                Math.Abs(corner2[1] - corner1[1]));
            // These four keys are the names AddRectangleRelations looks up and the suffixes
            // GetIdsByName appends to the spec id, so all three places must use the same strings.
            entity.Sides.Add("bottom", rectangle.HorizontalSides[0]);
            entity.Sides.Add("right", rectangle.VerticalSides[0]);
            entity.Sides.Add("top", rectangle.HorizontalSides[1]);
            entity.Sides.Add("left", rectangle.VerticalSides[1]);
        }

        static void AddRectangleRelations(ModelDoc2 document, PartSketchCreatedEntity entity)
        {
            // Sides are looked up by key, so this needs an entity filled by SetRectangleSides; a
            // missing key throws KeyNotFoundException.
            SketchConstraintBuilder.AddSegmentRelation(document, entity.Sides["bottom"], "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddSegmentRelation(document, entity.Sides["top"], "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddSegmentRelation(document, entity.Sides["right"], "sgVERTICAL2D");
            SketchConstraintBuilder.AddSegmentRelation(document, entity.Sides["left"], "sgVERTICAL2D");
        }

        static void SetConstruction(PartSketchCreatedEntity entity, bool isConstruction)
        {
            if (!isConstruction)
            {
                return;
            }
            // For a rectangle this marks all four sides; for a line, arc or circle it marks the
            // single segment.
            foreach (SketchSegment segment in entity.GetSegments())
            {
                segment.ConstructionGeometry = true;
            }
        }
    }
}
