/*
 * Creates a SolidWorks part of a headless clevis pin from standard product parameters.
 * GenerateHeadlessClevisPin validates the geometry before any document exists and opens a new part
 * from the user's default part template. It draws a half profile on the front plane, revolves it a
 * full turn about a sketched centerline, and hands the hole centers to SplitPinHoleCutter for the
 * split pin cross holes. The profile sketch is built in a fixed sequence: lines inside
 * SketchPrimitiveBuilder.BuildGeometry, then coincident, orientation and equal-length relations,
 * then named dimensions. Then the sketch is closed and its feature fetched as the last one added.
 * HeadlessPinProfile carries the segments and that feature between these stages.
 */
using System;
using ralroto.Models.StandardProducts;
using ModelDoc2 = SolidWorks.Interop.sldworks.ModelDoc2;
using SketchSegment = SolidWorks.Interop.sldworks.SketchSegment;
using SelectData = SolidWorks.Interop.sldworks.SelectData;
using SelectionMgr = SolidWorks.Interop.sldworks.SelectionMgr;
using SldWorks = SolidWorks.Interop.sldworks.SldWorks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    internal sealed class HeadlessClevisPinModelGenerator
    {
        /// <summary>
        /// Same names that AddBodyProfileDimensions gives the sketch dimensions; keep both in step
        /// when renaming.
        /// </summary>
        internal static readonly string[] DimensionNames = new[] { "l", "d", "c", "ChamferAngle" };
        /// <summary>
        /// Dimension names handed to SplitPinHoleCutter for the hole positions.
        /// </summary>
        internal static readonly string[] HolePositionNames = new[] { "le", "HolePosition" };

        private const int FrontPlaneIndex = 0;
        /// <summary>
        /// The profile sketch and the axis are selected under these two marks just before
        /// FeatureRevolve2.
        /// </summary>
        private const int RevolveProfileSelectionMark = 0;
        private const int RevolveAxisSelectionMark = 16;
        /// <summary>
        /// A full turn in radians, so the half profile sweeps into a complete round body.
        /// </summary>
        private const double FullRevolution = 2.0 * Math.PI; // rad
        /// <summary>
        /// Share of the pin length used for the centerline; see CreateRevolutionAxis.
        /// </summary>
        private const double AxisLengthRatio = 0.2;

        public ModelDoc2 GenerateHeadlessClevisPin(SldWorks application, StandardProductParameters parameters)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application", "[HEADLESSPINGEN-001] SolidWorks application is not connected.");
            }

            // Geometry errors throw here, before a document is opened, so a bad parameter set
            // leaves no empty part behind.
            HeadlessClevisPinGeometry geometry = HeadlessClevisPinGeometry.Create(parameters);
            ModelDoc2 model = CreatePartDocument(application);
            CreateRevolvedBody(application, model, geometry);
            // HoleCenters is empty for a pin without holes; all values come from the same
            // validated geometry.
            SplitPinHoleCutter.CutCrossHoles(
                application,
                model,
                geometry.HoleCenters,
                geometry.SplitPinHoleDiameter,
                geometry.Diameter,
                HolePositionNames);
            model.ViewZoomtofit2();
            return model;
        }

        private static ModelDoc2 CreatePartDocument(SldWorks application)
        {
            const int documentType = 0;
            const double width = 0.0;
            const double height = 0.0;

            // The template path comes from the SolidWorks user preference; without one no document
            // is created.
            string templatePath = application.GetUserPreferenceStringValue(
                (int)SolidWorks.Interop.swconst.swUserPreferenceStringValue_e.swDefaultTemplatePart);
            if (string.IsNullOrEmpty(templatePath))
            {
                throw new InvalidOperationException("[HEADLESSPINGEN-002] Default SolidWorks part template is not configured.");
            }

            ModelDoc2 model = (ModelDoc2)application.NewDocument(templatePath, documentType, width, height);
            if (model == null)
            {
                throw new InvalidOperationException("[HEADLESSPINGEN-003] Failed to create a new SolidWorks part document.");
            }

            return model;
        }

        private static void CreateRevolvedBody(SldWorks application, ModelDoc2 model, HeadlessClevisPinGeometry geometry)
        {
            // The sketch is already closed when this returns, because SelectRevolveProfile selects
            // the sketch feature rather than its segments.
            var profile = SketchBodyProfile(application, model, geometry);
            SelectRevolveProfile(model, profile);
            const bool singleDirection = true;
            const bool isSolid = true;
            const bool isThin = false;
            const bool isCut = false;
            const bool reverseDirection = false;
            const bool bothDirectionsUpToSameEntity = false;
            const int firstDirectionType = 0;
            const int secondDirectionType = 0;
            const double secondAngle = 0.0; // rad
            const bool reverseFirstOffset = false;
            const bool reverseSecondOffset = false;
            const double offsetDistance = 0.0;
            const int thinType = 0;
            const double thinFeatureThickness = 0.0;
            const bool mergeSolids = true;
            const bool useFeatureScope = true;
            const bool useAutoSelect = true;

            // Revolves the selected profile about the selected axis by FullRevolution as a solid
            // in one direction; a null result throws and the feature is never named.
            SolidWorks.Interop.sldworks.Feature revolve = model.FeatureManager.FeatureRevolve2(
                singleDirection,
                isSolid,
                isThin,
                isCut,
                reverseDirection,
                bothDirectionsUpToSameEntity,
                firstDirectionType,
                secondDirectionType,
                FullRevolution,
                secondAngle,
                reverseFirstOffset,
                reverseSecondOffset,
                offsetDistance,
                offsetDistance,
                thinType,
                thinFeatureThickness,
                thinFeatureThickness,
                mergeSolids,
                useFeatureScope,
                useAutoSelect);

            if (revolve == null)
            {
                throw new InvalidOperationException("[HEADLESSPINGEN-004] Failed to revolve the clevis pin body.");
            }

            SketchDefinitionTools.SetFeatureName(model, revolve, "BodyRevolve");
        }

        private static HeadlessPinProfile SketchBodyProfile(SldWorks application, ModelDoc2 model, HeadlessClevisPinGeometry geometry)
        {
            SelectFrontPlane(model);
            SolidWorks.Interop.sldworks.SketchManager sketchManager = model.SketchManager;
            // This InsertSketch opens a sketch on the selected front plane; the second one, after
            // relations and dimensions, closes it.
            sketchManager.InsertSketch(true);
            if (sketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException("[HEADLESSPINGEN-005] Failed to open the clevis pin profile sketch.");
            }

            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "BodyProfile");
            // Assigned inside the BuildGeometry callback; AddBodyProfileRelations throws if it is
            // still null afterwards.
            HeadlessPinProfile profile = null;
            SketchPrimitiveBuilder.BuildGeometry(
                sketchManager,
                () => profile = CreateBodyProfile(sketchManager, geometry));
            AddBodyProfileRelations(model, profile);
            // Dimensions are added only after every relation exists, and they are applied through
            // SketchPrimitiveBuilder with the application passed in.
            SketchPrimitiveBuilder.AddDimensions(
                application,
                () => AddBodyProfileDimensions(model, profile, geometry));
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            sketchManager.InsertSketch(true);
            // Relies on the closed sketch being the newest feature, so nothing may be added
            // between the closing InsertSketch and this call.
            return CompleteRevolveProfile(model, profile);
        }

        private static void SelectFrontPlane(ModelDoc2 model)
        {
            SolidWorks.Interop.sldworks.Feature frontPlane = ReferencePlaneSelector.GetReferencePlane(model, FrontPlaneIndex);
            // Cleared first and selected with append false, so the plane is the only selection
            // when the sketch opens.
            model.ClearSelection2(true);

            if (frontPlane == null || !frontPlane.Select2(false, 0))
            {
                throw new InvalidOperationException("[HEADLESSPINGEN-006] Front reference plane was not found.");
            }
        }

        private static HeadlessPinProfile CreateBodyProfile(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            HeadlessClevisPinGeometry geometry)
        {
            // Sketch coordinates: x runs along the pin axis from 0 to Length, y is the radius. The
            // loop goes base line on the axis, end face up to ChamferRadius, end chamfer out to
            // full radius at Length - Chamfer, cylinder back to x = Chamfer, start chamfer down,
            // start face back to the origin. With Length 0.04, Radius 0.005 and Chamfer 0.001 the
            // cylinder line runs from x 0.039 to 0.001 at y 0.005.
            double length = geometry.Length;
            double radius = geometry.Radius;
            double chamferRadius = geometry.ChamferRadius;
            double chamfer = geometry.Chamfer;

            return new HeadlessPinProfile
            {
                BaseLine = CreateProfileLine(sketchManager, 0.0, 0.0, length, 0.0),
                EndFace = CreateProfileLine(sketchManager, length, 0.0, length, chamferRadius),
                EndChamfer = CreateProfileLine(sketchManager, length, chamferRadius, length - chamfer, radius),
                Cylinder = CreateProfileLine(sketchManager, length - chamfer, radius, chamfer, radius),
                StartChamfer = CreateProfileLine(sketchManager, chamfer, radius, 0.0, chamferRadius),
                StartFace = CreateProfileLine(sketchManager, 0.0, chamferRadius, 0.0, 0.0),
                Axis = CreateRevolutionAxis(sketchManager, geometry)
            };
        }

        private static SketchSegment CreateRevolutionAxis(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            HeadlessClevisPinGeometry geometry)
        {
            // Centerline on y = 0 from x = -axisLength to the origin, as long as the larger of
            // Radius and 20% of Length: Length 0.04 and Radius 0.005 give max(0.005, 0.008) =
            // 0.008.
            double axisLength = Math.Max(geometry.Radius, geometry.Length * AxisLengthRatio);
            const double rotation = 0.0;
            const double center = 0.0;
            SketchSegment axis = sketchManager.CreateCenterLine(
                -axisLength,
                center,
                rotation,
                center,
                center,
                rotation);
            if (axis == null)
            {
                throw new InvalidOperationException("[HEADLESSPINGEN-007] Failed to create the clevis pin revolution axis.");
            }

            return axis;
        }

        private static SketchSegment CreateProfileLine(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            double startX,
            double startY,
            double endX,
            double endY)
        {
            const double startZ = 0.0;
            const double endZ = 0.0;
            SketchSegment line = sketchManager.CreateLine(startX, startY, startZ, endX, endY, endZ);
            // A null segment aborts the whole sketch with a single error code, whichever of the
            // six lines failed.
            if (line == null)
            {
                throw new InvalidOperationException("[HEADLESSPINGEN-008] Failed to create the clevis pin profile.");
            }

            return line;
        }

        private static HeadlessPinProfile CompleteRevolveProfile(ModelDoc2 model, HeadlessPinProfile profile)
        {
            SolidWorks.Interop.sldworks.Feature sketch = model.Extension.GetLastFeatureAdded();
            if (sketch == null)
            {
                throw new InvalidOperationException("[HEADLESSPINGEN-009] Failed to resolve the clevis pin profile sketch.");
            }

            profile.SketchFeature = sketch;
            return profile;
        }

        private static void SelectRevolveProfile(ModelDoc2 model, HeadlessPinProfile profile)
        {
            model.ClearSelection2(true);

            SelectionMgr selectionManager = (SelectionMgr)model.SelectionManager;
            // Contour selection is off so Select2 picks the whole sketch feature; append false
            // replaces any selection, and the axis is then added with append true so both are
            // selected together.
            selectionManager.EnableContourSelection = false;

            if (!profile.SketchFeature.Select2(false, RevolveProfileSelectionMark))
            {
                throw new InvalidOperationException("[HEADLESSPINGEN-010] Failed to select the clevis pin profile sketch.");
            }

            SelectData selectData = selectionManager.CreateSelectData();
            selectData.Mark = RevolveAxisSelectionMark;
            if (!profile.Axis.Select4(true, selectData))
            {
                throw new InvalidOperationException("[HEADLESSPINGEN-011] Failed to select the clevis pin revolution axis.");
            }
        }

        private static void AddBodyProfileRelations(ModelDoc2 model, HeadlessPinProfile profile)
        {
            if (profile == null)
            {
                throw new InvalidOperationException("[HEADLESSPINGEN-012] Clevis pin profile geometry was not created.");
            }

            // Contour order matches drawing order, so joining one point of each segment to the
            // other point of the next closes the loop, and the modulo joins StartFace back to
            // BaseLine.
            SketchSegment[] contour = profile.GetContour();
            for (int index = 0; index < contour.Length; index++)
            {
                SketchConstraintBuilder.AddCoincidentRelation(
                    model,
                    SketchConstraintBuilder.GetSegmentPoint(contour[index], false),
                    SketchConstraintBuilder.GetSegmentPoint(contour[(index + 1) % contour.Length], true));
            }

            AddProfileOrientationRelations(model, profile);

            // The axis is tied to a base line point, and that same point is fixed to the sketch
            // origin, anchoring profile and axis together.
            var baseLineEnd = SketchConstraintBuilder.GetSegmentPoint(profile.BaseLine, true);
            SketchConstraintBuilder.AddCoincidentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(profile.Axis, false),
                baseLineEnd);
            SketchConstraintBuilder.AddOriginRelation(model, baseLineEnd);
            AddSecondEndRelations(model, profile);
        }

        private static void AddSecondEndRelations(ModelDoc2 model, HeadlessPinProfile profile)
        {
            // Equal lengths make the start end repeat the shape of the far end, so the single c
            // and ChamferAngle dimensions on EndChamfer govern both ends.
            SketchConstraintBuilder.AddSegmentPairRelation(model, profile.StartChamfer, profile.EndChamfer, "sgSAMELENGTH");
            SketchConstraintBuilder.AddSegmentPairRelation(model, profile.StartFace, profile.EndFace, "sgSAMELENGTH");
        }

        private static void AddProfileOrientationRelations(ModelDoc2 model, HeadlessPinProfile profile)
        {
            // The axis, base line and cylinder are set horizontal, and the two end faces vertical.
            SketchSegment[] horizontalSegments = new[]
            {
                profile.Axis,
                profile.BaseLine,
                profile.Cylinder
            };
            foreach (SketchSegment segment in horizontalSegments)
            {
                SketchConstraintBuilder.AddSegmentRelation(model, segment, "sgHORIZONTAL2D");
            }

            SketchSegment[] verticalSegments = new[] { profile.StartFace, profile.EndFace };
            foreach (SketchSegment segment in verticalSegments)
            {
                SketchConstraintBuilder.AddSegmentRelation(model, segment, "sgVERTICAL2D");
            }
        }

        private static void AddBodyProfileDimensions(
            ModelDoc2 model,
            HeadlessPinProfile profile,
            HeadlessClevisPinGeometry geometry)
        {
            // l spans the two end faces, d is a diameter of the cylinder line about the axis, and
            // c and ChamferAngle sit on the end chamfer against the cylinder. The extra numeric
            // arguments derive from Length and Radius, so they scale with the pin.
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model,
                profile.StartFace,
                profile.EndFace,
                true,
                geometry.Length / 2.0,
                geometry.Radius * 1.8,
                "l");
            SketchConstraintBuilder.AddAxisDiameterDimension(
                model,
                profile.Cylinder,
                profile.Axis,
                new[] { geometry.Length * 0.65, geometry.Radius / 2.0, 0.0 },
                "d");
            PinChamferDimensions.AddChamferDimensions(
                model,
                profile.EndChamfer,
                profile.Cylinder,
                "c",
                "ChamferAngle");
        }

        private sealed class HeadlessPinProfile
        {
            /// <summary>
            /// Null while the sketch is open; CompleteRevolveProfile sets it after the sketch is
            /// closed.
            /// </summary>
            public SolidWorks.Interop.sldworks.Feature SketchFeature { get; set; }
            public SketchSegment BaseLine { get; set; }
            public SketchSegment EndFace { get; set; }
            public SketchSegment EndChamfer { get; set; }
            public SketchSegment Cylinder { get; set; }
            public SketchSegment StartChamfer { get; set; }
            public SketchSegment StartFace { get; set; }
            public SketchSegment Axis { get; set; }

            /// <summary>
            /// Same order in which CreateBodyProfile draws the lines; AddBodyProfileRelations
            /// depends on it.
            /// </summary>
            public SketchSegment[] GetContour()
            {
                return new[]
                {
                    this.BaseLine,
                    this.EndFace,
                    this.EndChamfer,
                    this.Cylinder,
                    this.StartChamfer,
                    this.StartFace
                };
            }
        }
    }
}
