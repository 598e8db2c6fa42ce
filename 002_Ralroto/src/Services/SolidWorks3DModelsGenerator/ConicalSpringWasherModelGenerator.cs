/*
 * Builds a conical spring washer part in SolidWorks and can add a cosmetic metric thread to an
 * existing part. Generate reads the washer geometry and sketches a centerline plus a closed
 * four-sided section on the front plane. It constrains and dimensions that section, closes the
 * sketch and revolves it a full turn about the centerline, then creates Free and Flattened
 * configurations that differ only in the value of the h dimension. ConicalSpringWasherSection
 * carries the sketch segments and the closed sketch feature between these steps.
 * MetricThreadBuilder works on its own: it finds a circular solid-body edge by radius and position
 * and applies a cosmetic thread there.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// The class has only constants and no fields, so each call to Generate works on the new part
    /// document it creates.
    /// </summary>
    internal sealed class ConicalSpringWasherModelGenerator
    {
        private const int FrontPlaneIndex = 0;
        /// <summary>
        /// Selection marks tell FeatureRevolve2 which selected item is the profile (mark 0) and
        /// which is the axis (mark 16); SelectRevolveProfile tags the two selections with them.
        /// </summary>
        private const int RevolveProfileSelectionMark = 0;
        private const int RevolveAxisSelectionMark = 16;
        /// <summary>
        /// Revolve angle in radians, a full turn, so the section sweeps into a closed ring.
        /// </summary>
        private const double FullRevolution = 2 * Math.PI;
        /// <summary>
        /// Each configuration name is used both to create the configuration and to aim
        /// SetSystemValue3 at it, so one constant serves both uses.
        /// </summary>
        private const string FreeConfigurationName = "Free";
        private const string FlattenedConfigurationName = "Flattened";

        /// <summary>
        /// Order matters: SketchBodyProfile stores the closed sketch feature on the section, and
        /// both the revolve selection and the h@&lt;sketch&gt; lookup in CreateStateConfigurations
        /// need it; FinishPart receives the revolve feature.
        /// </summary>
        public ModelDoc2 Generate(SldWorks application, StandardProductParameters parameters)
        {
            var geometry = ConicalSpringWasherGeometry.Create(parameters);
            var model = StandardPartCadBuilder.CreatePart(application);
            var section = SketchBodyProfile(application, model, geometry);
            var revolution = RevolveBody(model, section);
            CreateStateConfigurations(model, section, geometry);
            StandardPartCadBuilder.FinishPart(model, revolution);
            return model;
        }

        /// <summary>
        /// Both configurations are created first so SetSystemValue3 has them to target; the same h
        /// dimension then gets FreeHeight in Free and FlattenedHeight in Flattened, and Free is
        /// left showing.
        /// </summary>
        private static void CreateStateConfigurations(
            ModelDoc2 model,
            ConicalSpringWasherSection section,
            ConicalSpringWasherGeometry geometry)
        {
            ModelConfigurationBuilder.CreateConfigurations(
                model, new[] { FreeConfigurationName, FlattenedConfigurationName });
            Dimension height = GetHeightDimension(model, section);
            SetHeight(height, geometry.FreeHeight, FreeConfigurationName);
            SetHeight(height, geometry.FlattenedHeight, FlattenedConfigurationName);
            ModelConfigurationBuilder.ShowConfiguration(model, FreeConfigurationName);
        }

        private static Dimension GetHeightDimension(ModelDoc2 model, ConicalSpringWasherSection section)
        {
            // Dimension parameters are addressed as name@sketchname, so this depends on the sketch
            // dimension being named h in AddDimensions and on SketchFeature already being set; a
            // missing or non-Dimension result throws.
            if (model.Parameter("h@" + section.SketchFeature.Name) is Dimension height) return height;
            throw new InvalidOperationException("[CONEWASHGEN-006] Failed to find the washer height dimension h.");
        }

        private static void SetHeight(Dimension height, double value, string configuration)
        {
            // A nonzero status means the value was not applied; it becomes an exception carrying
            // the status number, so a part with a wrong height is not returned.
            int status = height.SetSystemValue3(value, (int)swSetValueInConfiguration_e.swSetValue_InSpecificConfigurations, new[] { configuration });
            if (status != 0)
            {
                string message = "[CONEWASHGEN-007] Failed to set the washer height h in the " + configuration
                    + " configuration (status " + status + ").";
                throw new InvalidOperationException(message);
            }
        }

        /// <summary>
        /// Relations are added before dimensions, and the incomplete-definition trace runs while
        /// the sketch is still open. The section is assigned inside the BuildGeometry callback, and
        /// the lines after it rely on that assignment.
        /// </summary>
        private static ConicalSpringWasherSection SketchBodyProfile(
            SldWorks application, ModelDoc2 model, ConicalSpringWasherGeometry geometry)
        {
            StandardPartCadBuilder.OpenSketch(model, FrontPlaneIndex);
            var sketchName = SketchDefinitionTools.SetActiveSketchName(model, "BodyProfile");
            var sketchManager = model.SketchManager;
            ConicalSpringWasherSection section = null;
            SketchPrimitiveBuilder.BuildGeometry(
                sketchManager,
                () => section = CreateSection(sketchManager, geometry));
            ConicalSpringWasherSketchConstraints.AddRelations(model, section);
            SketchPrimitiveBuilder.AddDimensions(application, () =>
                ConicalSpringWasherSketchConstraints.AddDimensions(model, section, geometry));
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            section.SketchFeature = CloseSketch(model);
            return section;
        }

        private static ConicalSpringWasherSection CreateSection(
            SketchManager sketchManager, ConicalSpringWasherGeometry geometry)
        {
            // The centerline runs along sketch X from the origin to FreeHeight, so X is the
            // revolution axis and the washer's axial direction. Example: FreeHeight 0.0015 gives
            // an axis from (0, 0) to (0.0015, 0).
            var axis = sketchManager.CreateCenterLine(
                0, 0, 0, geometry.FreeHeight, 0, 0);
            if (axis == null) throw new InvalidOperationException("[CONEWASHGEN-001] Failed to create the washer revolution axis.");

            // ConicalSpringWasherSection reads the returned segments by index, so the profile must
            // supply at least four sides in the order outer cylinder, upper face, inner cylinder,
            // lower face.
            var sides = SketchPrimitiveBuilder.CreateClosedProfile(sketchManager, geometry.GetSectionPoints());
            return new ConicalSpringWasherSection(axis, sides);
        }

        private static Feature CloseSketch(ModelDoc2 model)
        {
            // InsertSketch(true) leaves the open sketch and rebuilds, after which the sketch is
            // the last feature added.
            model.SketchManager.InsertSketch(true);
            var sketch = model.Extension.GetLastFeatureAdded() as Feature;
            if (sketch == null)
            {
                const string message = "[CONEWASHGEN-002] Failed to resolve the washer section sketch.";
                throw new InvalidOperationException(message);
            }
            model.ClearSelection2(true);
            return sketch;
        }

        private static Feature RevolveBody(ModelDoc2 model, ConicalSpringWasherSection section)
        {
            // FeatureRevolve2 takes its profile and axis from the current selection, so both must
            // be selected with their marks at the moment it is called.
            SelectRevolveProfile(model, section);
            // Single-direction, blind, solid revolve through FullRevolution, merged into the part;
            // the second direction's angle is 0.
            var revolution = model.FeatureManager.FeatureRevolve2(
                true, true, false, false, false, false,
                (int)swEndConditions_e.swEndCondBlind,
                (int)swEndConditions_e.swEndCondBlind,
                FullRevolution, 0, false, false,
                0, 0, 0, 0, 0, true, true, true)
                as Feature;
            if (revolution == null)
            {
                const string message = "[CONEWASHGEN-003] Failed to revolve the washer body.";
                throw new InvalidOperationException(message);
            }
            // Cleared so the rename and later steps start with nothing selected.
            model.ClearSelection2(true);
            SketchDefinitionTools.SetFeatureName(model, revolution, "BodyRevolve");
            return revolution;
        }

        private static void SelectRevolveProfile(ModelDoc2 model, ConicalSpringWasherSection section)
        {
            model.ClearSelection2(true);
            SelectionMgr selection = model.SelectionManager;
            // With contour selection off, selecting the sketch feature picks the whole sketch as
            // the profile rather than a single region.
            selection.EnableContourSelection = false;
            // Mark 0 tags the sketch as the profile; false replaces any earlier selection.
            if (!section.SketchFeature.Select2(false, RevolveProfileSelectionMark))
            {
                const string message = "[CONEWASHGEN-004] Failed to select the washer section sketch.";
                throw new InvalidOperationException(message);
            }
            // The axis needs a SelectData to carry mark 16; Select4 with true appends it, keeping
            // the sketch selected.
            SelectData axisData = selection.CreateSelectData();
            axisData.Mark = RevolveAxisSelectionMark;
            if (!section.Axis.Select4(true, axisData))
            {
                const string message = "[CONEWASHGEN-005] Failed to select the washer revolution axis.";
                throw new InvalidOperationException(message);
            }
        }
    }

    /// <summary>
    /// SketchFeature stays null until SketchBodyProfile closes the sketch and sets it; RevolveBody
    /// and GetHeightDimension both read it.
    /// </summary>
    internal sealed class ConicalSpringWasherSection
    {
        public ConicalSpringWasherSection(SketchSegment axis, SketchSegment[] sides)
        {
            Axis = axis;
            OuterCylinder = sides[0];
            UpperFace = sides[1];
            InnerCylinder = sides[2];
            LowerFace = sides[3];
        }

        public SketchSegment Axis { get; private set; }
        public SketchSegment OuterCylinder { get; private set; }
        public SketchSegment UpperFace { get; private set; }
        public SketchSegment InnerCylinder { get; private set; }
        public SketchSegment LowerFace { get; private set; }
        public Feature SketchFeature { get; set; }
    }

    /// <summary>
    /// Constrains the section: the axis starts at the origin, both cylindrical sides run parallel
    /// to the axis, the two faces stay parallel, and d2, d1, s and h set the remaining sizes.
    /// </summary>
    internal static class ConicalSpringWasherSketchConstraints
    {
        private const string ParallelRelation = "sgPARALLEL";
        private const double TextOffsetFactor = 0.3;
        /// <summary>
        /// Names of the four sketch dimensions, in the order AddDimensions creates them; h is also
        /// looked up by GetHeightDimension.
        /// </summary>
        internal static readonly string[] DimensionNames = { "d2", "d1", "s", "h" };

        public static void AddRelations(ModelDoc2 model, ConicalSpringWasherSection section)
        {
            // Pinning the axis start point to the sketch origin anchors the whole profile.
            SketchPoint origin = SketchConstraintBuilder.GetSegmentPoint(section.Axis, true);
            SketchConstraintBuilder.AddOriginRelation(model, origin);
            // Horizontal in this sketch means parallel to the X revolution axis, so both
            // cylindrical sides revolve into true cylinders.
            var horizontal = new[] { section.Axis, section.OuterCylinder, section.InnerCylinder };
            foreach (SketchSegment segment in horizontal)
            {
                SketchConstraintBuilder.AddSegmentRelation(model, segment, "sgHORIZONTAL2D");
            }
            SketchConstraintBuilder.AddSegmentPairRelation(
                model, section.UpperFace, section.LowerFace, ParallelRelation);
            // The seat point, at the start of the outer cylinder, is aligned vertically with the
            // origin, so it sits at axial position 0.
            SketchConstraintBuilder.AddPointPairRelation(
                model, GetSeatPoint(section), origin, "sgVERTICAL2D");
            // The top point, at the start of the inner cylinder, is aligned vertically with the
            // far end of the axis, so the axis length follows the axial distance from seat to top
            // that h drives.
            SketchConstraintBuilder.AddPointPairRelation(
                model, GetTopPoint(section), SketchConstraintBuilder.GetSegmentPoint(section.Axis, false), "sgVERTICAL2D");
        }

        public static void AddDimensions(ModelDoc2 model, ConicalSpringWasherSection section,
            ConicalSpringWasherGeometry geometry)
        {
            // Label positions are sketch coordinates, X axial and Y radial, scaled by washer size.
            // Example: OuterRadius 0.01 and FreeHeight 0.0015 give offset 0.003, so the d2 label
            // sits at (-0.003, 0.006) and the h label at (0.00075, 0.013).
            double offset = geometry.OuterRadius * TextOffsetFactor;
            double height = geometry.FreeHeight;
            SketchConstraintBuilder.AddAxisDiameterDimension(model, section.OuterCylinder, section.Axis,
                new[] { -offset, geometry.OuterRadius * 0.6, 0 }, "d2");
            SketchConstraintBuilder.AddAxisDiameterDimension(model, section.InnerCylinder, section.Axis,
                new[] { height + offset, geometry.InnerRadius * 0.5, 0 }, "d1");
            // s is the distance between the two parallel faces, the wall thickness, labelled
            // halfway up the height and between the two radii.
            AddThicknessDimension(model, section, new[]
            {
                height / 2 + offset, (geometry.InnerRadius + geometry.OuterRadius) / 2, 0
            });
            SketchConstraintBuilder.AddPointDistanceDimension(
                model, GetSeatPoint(section), GetTopPoint(section), true,
                height / 2, geometry.OuterRadius + offset, "h");
        }

        private static void AddThicknessDimension(ModelDoc2 model, ConicalSpringWasherSection section, double[] location)
        {
            // Selects the upper face, then appends the lower face, so the dimension is taken
            // between the two parallel lines.
            model.ClearSelection2(true);
            SketchConstraintBuilder.SelectSegment(section.UpperFace, false);
            SketchConstraintBuilder.SelectSegment(section.LowerFace, true);
            SketchConstraintBuilder.AddSelectionDimension(model, location, "s");
        }

        private static SketchPoint GetSeatPoint(ConicalSpringWasherSection section)
        {
            return SketchConstraintBuilder.GetSegmentPoint(section.OuterCylinder, true);
        }

        private static SketchPoint GetTopPoint(ConicalSpringWasherSection section)
        {
            return SketchConstraintBuilder.GetSegmentPoint(section.InnerCylinder, true);
        }
    }

    internal static class MetricThreadBuilder
    {
        internal static Feature AddInternalThread(
            ModelDoc2 model, double diameter, double pitch, double length,
            double zStart = 0, double x = 0, double y = 0)
        {
            // The mouth edge of a tapped hole lies at the core radius, so the edge search matches
            // that radius; zStart, x and y give the circle's center.
            double core = StandardPartDimensions.GetThreadCore(diameter, pitch);
            Edge mouth = GetCircularEdge(model, core / 2, zStart, x, y);
            model.ClearSelection2(true);
            // A null edge or a failed selection leaves InsertCosmeticThread2 nothing to act on, so
            // both cases throw.
            if (mouth == null || !((Entity)mouth).Select4(false, null))
            {
                const string message = "[METTHREAD-001] The requested thread mouth was not found.";
                throw new InvalidOperationException(message);
            }
            // Converts metres to millimetres using the invariant culture, so the decimal separator
            // is always a dot. Example: diameter 0.008 and pitch 0.00125 give "M8 x 1.25".
            string designation = "M" + (diameter * 1000).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture)
                + " x " + (pitch * 1000).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
            // Blind cosmetic thread at the nominal diameter over the given length, applied to the
            // selected mouth edge.
            Feature cosmetic = model.FeatureManager.InsertCosmeticThread2(
                (int)swCosmeticThreadEndCondition_e.swCosmeticThreadBlind,
                diameter, length, designation);
            if (cosmetic == null)
            {
                const string message = "[METTHREAD-002] Failed to add the thread designation.";
                throw new InvalidOperationException(message);
            }
            model.ClearSelection2(true);
            return cosmetic;
        }

        /// <summary>
        /// Returns the first match across the visible solid bodies, or null when the model is not a
        /// part, has no bodies or no edge matches.
        /// </summary>
        private static Edge GetCircularEdge(ModelDoc2 model, double radius, double z,
            double x, double y)
        {
            var part = model as PartDoc;
            var bodies = part == null ? null : part.GetBodies2(
                (int)swBodyType_e.swSolidBody, true) as object[];
            if (bodies == null) return null;
            foreach (object bodyObject in bodies)
            {
                var body = bodyObject as Body2;
                var edges = body == null ? null : body.GetEdges() as object[];
                if (edges == null) continue;
                foreach (object edgeObject in edges)
                {
                    var edge = edgeObject as Edge;
                    if (IsCircularEdgeAt(edge, radius, z, x, y)) return edge;
                }
            }
            return null;
        }

        private static bool IsCircularEdgeAt(Edge edge, double radius, double z,
            double x, double y)
        {
            // CircleParams holds the center at indexes 0-2, the axis direction at 3-5 and the
            // radius at 6. An edge matches when center and radius agree within 1e-7 and the axis Z
            // component is ±1, meaning the circle lies in a plane normal to Z.
            var curve = edge == null ? null : edge.GetCurve() as Curve;
            if (curve == null || !curve.IsCircle()) return false;
            double[] circle = curve.CircleParams as double[];
            return circle != null && circle.Length >= 7
                && Math.Abs(circle[6] - radius) < 1e-7
                && Math.Abs(circle[2] - z) < 1e-7
                && Math.Abs(circle[0] - x) < 1e-7
                && Math.Abs(circle[1] - y) < 1e-7
                && Math.Abs(Math.Abs(circle[5]) - 1) < 1e-7;
        }
    }
}
