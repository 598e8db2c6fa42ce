/*
 * Generates a slotted spring pin part. The parameters become a validated SpringPinGeometry, and a
 * new part is opened from the default part template. A half cross-section is sketched on the front
 * plane and revolved a full turn around a centerline, then SpringPinSlotCutter cuts the slot. The
 * sketch is built in stages (lines, then relations, then named dimensions), and a SpringPinProfile
 * carries its segments from creation through constraints to the revolve selection. The sketch
 * feature is resolved right after the sketch closes, because it is taken as the last feature
 * added.
 */
using System;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Builds a spring pin by revolving a parametric profile.
    /// </summary>
    internal sealed class SpringPinModelGenerator
    {
        /// <summary>
        /// Index passed to ReferencePlaneSelector.GetReferencePlane to fetch the plane the profile
        /// is sketched on.
        /// </summary>
        private const int FrontPlaneIndex = 0;
        private const int RevolveProfileSelectionMark = 0;
        /// <summary>
        /// Mark given to the axis selection in SelectRevolveProfile, so the revolve can tell the
        /// axis apart from the selected profile sketch.
        /// </summary>
        private const int RevolveAxisSelectionMark = 16;
        /// <summary>
        /// A full turn in radians, used as the revolve angle.
        /// </summary>
        private const double FullRevolution = 2.0 * Math.PI;
        /// <summary>
        /// The axis length is the larger of the radius and this fraction of the pin length; see
        /// GetAxisLength.
        /// </summary>
        private const double AxisLengthRatio = 0.2;

        /// <summary>
        /// The dimension names given in AddBodyProfileDimensions, in the order they are added
        /// there.
        /// </summary>
        internal static readonly string[] DimensionNames = new string[]
        {
            "l",
            "d1",
            "s",
            "a",
            "ChamferAngle",
            "AxisLength"
        };

        public ModelDoc2 GenerateSpringPin(
            SldWorks application,
            StandardProductParameters parameters)
        {
            if (application == null)
            {
                throw new ArgumentNullException(
                    "application",
                    "[SPRINGPINGEN-001] SolidWorks application is not " +
                    "connected.");
            }

            // The geometry is created and validated before any document is opened, so bad
            // parameters throw without leaving an empty part behind.
            SpringPinGeometry geometry = SpringPinGeometry.Create(parameters);
            ModelDoc2 model = CreatePartDocument(application);
            // The slot is cut only after the revolved body exists, using the same geometry.
            CreateRevolvedBody(application, model, geometry);
            SpringPinSlotCutter.CutSlot(application, model, geometry);
            model.ViewZoomtofit2();
            return model;
        }

        private static ModelDoc2 CreatePartDocument(
            SldWorks application)
        {
            // A missing default part template fails with SPRINGPINGEN-002 before NewDocument is
            // called.
            string template = application.GetUserPreferenceStringValue(
                (int)swUserPreferenceStringValue_e
                    .swDefaultTemplatePart);
            if (string.IsNullOrEmpty(template))
            {
                throw new InvalidOperationException(
                    "[SPRINGPINGEN-002] Default SolidWorks part template " +
                    "is not configured.");
            }

            ModelDoc2 model =
                (ModelDoc2)application.NewDocument(template, 0, 0, 0);
            if (model == null)
            {
                throw new InvalidOperationException(
                    "[SPRINGPINGEN-003] Failed to create a new SolidWorks " +
                    "part document.");
            }

            return model;
        }

        private static void CreateRevolvedBody(
            SldWorks application,
            ModelDoc2 model,
            SpringPinGeometry geometry)
        {
            SpringPinProfile profile = SketchBodyProfile(
                application,
                model,
                geometry);
            SelectRevolveProfile(model, profile);
            // Single-direction solid revolve, neither thin nor a cut, through FullRevolution and
            // merged into the part; it relies on the profile sketch and the axis selected just
            // before.
            Feature feature = model.FeatureManager.FeatureRevolve2(
                true,
                true,
                false,
                false,
                false,
                false,
                0,
                0,
                FullRevolution,
                0,
                false,
                false,
                0,
                0,
                0,
                0,
                0,
                true,
                true,
                true);
            if (feature == null)
            {
                throw new InvalidOperationException(
                    "[SPRINGPINGEN-004] Failed to revolve the spring pin " +
                    "body.");
            }

            SketchDefinitionTools.SetFeatureName(
                model,
                feature,
                "BodyRevolve");
        }

        /// <summary>
        /// Opens a sketch on the front plane and names it BodyProfile. It draws the lines inside
        /// BuildGeometry, adds relations, then adds dimensions inside AddDimensions, reports any
        /// incomplete definition and closes the sketch. The profile is assigned by the lambda; if
        /// that never happens, AddBodyProfileRelations throws SPRINGPINGEN-012.
        /// </summary>
        private static SpringPinProfile SketchBodyProfile(
            SldWorks application,
            ModelDoc2 model,
            SpringPinGeometry geometry)
        {
            SelectFrontPlane(model);
            SketchManager sketchManager = model.SketchManager;
            // Opens sketch mode on the selected front plane; ActiveSketch stays null if no sketch
            // was opened.
            sketchManager.InsertSketch(true);
            if (sketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException(
                    "[SPRINGPINGEN-005] Failed to open the spring pin " +
                    "profile sketch.");
            }

            // The returned sketch name is used later to report an incomplete definition.
            string sketchName = SketchDefinitionTools.SetActiveSketchName(
                model,
                "BodyProfile");
            SpringPinProfile profile = null;
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                profile = CreateBodyProfile(sketchManager, geometry);
            });
            AddBodyProfileRelations(model, profile);
            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                AddBodyProfileDimensions(model, profile, geometry);
            });
            SketchDefinitionTools.TraceIncompleteDefinition(
                model,
                sketchName);
            // Closes the sketch. CompleteRevolveProfile then takes the last added feature as this
            // sketch, so nothing may be created in between.
            sketchManager.InsertSketch(true);
            return CompleteRevolveProfile(model, profile);
        }

        private static void SelectFrontPlane(ModelDoc2 model)
        {
            Feature plane = ReferencePlaneSelector.GetReferencePlane(
                model,
                FrontPlaneIndex);
            model.ClearSelection2(true);
            // A missing plane and a failed selection both end in SPRINGPINGEN-006.
            if (plane == null || !plane.Select2(false, 0))
            {
                throw new InvalidOperationException(
                    "[SPRINGPINGEN-006] Front reference plane was not " +
                    "found.");
            }
        }

        /// <summary>
        /// Draws the closed half-section with X along the pin axis and Y as the radius, going bore,
        /// end face, end chamfer, outer cylinder, start chamfer and start face back to the first
        /// point. With length 10, radius 2, inner radius 1.2 and chamfer 0.5, the bore runs from
        /// (0,1.2) to (10,1.2) and the cylinder from (9.5,2) to (0.5,2). The chamfers join the
        /// cylinder to the faces at ChamferRadius.
        /// </summary>
        private static SpringPinProfile CreateBodyProfile(
            SketchManager sketchManager,
            SpringPinGeometry geometry)
        {
            double length = geometry.Length;
            double radius = geometry.Radius;
            double innerRadius = geometry.InnerRadius;
            double chamferRadius = geometry.ChamferRadius;
            double chamfer = geometry.Chamfer;
            return new SpringPinProfile
            {
                Bore = CreateProfileLine(
                    sketchManager,
                    0,
                    innerRadius,
                    length,
                    innerRadius),
                EndFace = CreateProfileLine(
                    sketchManager,
                    length,
                    innerRadius,
                    length,
                    chamferRadius),
                EndChamfer = CreateProfileLine(
                    sketchManager,
                    length,
                    chamferRadius,
                    length - chamfer,
                    radius),
                Cylinder = CreateProfileLine(
                    sketchManager,
                    length - chamfer,
                    radius,
                    chamfer,
                    radius),
                StartChamfer = CreateProfileLine(
                    sketchManager,
                    chamfer,
                    radius,
                    0,
                    chamferRadius),
                StartFace = CreateProfileLine(
                    sketchManager,
                    0,
                    chamferRadius,
                    0,
                    innerRadius),
                Axis = CreateRevolutionAxis(sketchManager, geometry)
            };
        }

        /// <summary>
        /// Centerline from (-axisLength, 0) to the origin, lying on the X axis outside the profile,
        /// which starts at x = 0.
        /// </summary>
        private static SketchSegment CreateRevolutionAxis(
            SketchManager sketchManager,
            SpringPinGeometry geometry)
        {
            double axisLength = GetAxisLength(geometry);
            SketchSegment axis = sketchManager.CreateCenterLine(
                -axisLength,
                0,
                0,
                0,
                0,
                0);
            if (axis == null)
            {
                throw new InvalidOperationException(
                    "[SPRINGPINGEN-007] Failed to create the spring pin " +
                    "revolution axis.");
            }

            return axis;
        }

        private static double GetAxisLength(
            SpringPinGeometry geometry)
        {
            // A pin of length 20 and radius 2 gets max(2, 4) = 4; a pin of length 5 gets max(2, 1)
            // = 2.
            return Math.Max(
                geometry.Radius,
                geometry.Length * AxisLengthRatio);
        }

        private static SketchSegment CreateProfileLine(
            SketchManager sketchManager,
            double startX,
            double startY,
            double endX,
            double endY)
        {
            // All profile lines lie in the sketch plane at z = 0; a null result throws
            // SPRINGPINGEN-008.
            SketchSegment line = sketchManager.CreateLine(
                startX,
                startY,
                0,
                endX,
                endY,
                0);
            if (line == null)
            {
                throw new InvalidOperationException(
                    "[SPRINGPINGEN-008] Failed to create the spring pin " +
                    "profile.");
            }

            return line;
        }

        private static SpringPinProfile CompleteRevolveProfile(
            ModelDoc2 model,
            SpringPinProfile profile)
        {
            // Valid only right after the sketch is closed, since it takes the last added feature
            // to be the profile sketch.
            Feature sketchFeature = model.Extension.GetLastFeatureAdded()
                as Feature;
            if (sketchFeature == null)
            {
                throw new InvalidOperationException(
                    "[SPRINGPINGEN-009] Failed to resolve the spring pin " +
                    "profile sketch.");
            }

            profile.SketchFeature = sketchFeature;
            return profile;
        }

        private static void SelectRevolveProfile(
            ModelDoc2 model,
            SpringPinProfile profile)
        {
            // Contour selection is switched off and the whole sketch feature is selected, so the
            // revolve takes the entire sketch as its profile.
            model.ClearSelection2(true);
            SelectionMgr selectionManager = model.SelectionManager;
            selectionManager.EnableContourSelection = false;
            if (!profile.SketchFeature.Select2(false, 0))
            {
                throw new InvalidOperationException(
                    "[SPRINGPINGEN-010] Failed to select the spring pin " +
                    "profile sketch.");
            }

            // The axis is appended to the sketch selection and carries RevolveAxisSelectionMark; a
            // failed select throws SPRINGPINGEN-011.
            SelectData data = selectionManager.CreateSelectData();
            data.Mark = RevolveAxisSelectionMark;
            if (!profile.Axis.Select4(true, data))
            {
                throw new InvalidOperationException(
                    "[SPRINGPINGEN-011] Failed to select the spring pin " +
                    "revolution axis.");
            }
        }

        private static void AddBodyProfileRelations(
            ModelDoc2 model,
            SpringPinProfile profile)
        {
            if (profile == null)
            {
                throw new InvalidOperationException(
                    "[SPRINGPINGEN-012] Spring pin profile geometry was " +
                    "not created.");
            }

            // Joins the six lines end to end in the loop order given by GetContour; the axis is
            // not part of the contour.
            WasherSketchBuilder.ConnectClosedContour(
                model,
                profile.GetContour());
            AddProfileOrientationRelations(model, profile);
            // The axis point returned for false is fixed to the sketch origin and placed on
            // StartFace, which anchors the profile's x = 0 face to the origin.
            SketchPoint axisStart = SketchConstraintBuilder.GetSegmentPoint(
                profile.Axis,
                false);
            SketchConstraintBuilder.AddOriginRelation(model, axisStart);
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                axisStart,
                profile.StartFace);
            // Equal-length chamfers and equal-length end faces make the two ends of the pin match.
            AddSecondEndRelations(model, profile);
        }

        private static void AddProfileOrientationRelations(
            ModelDoc2 model,
            SpringPinProfile profile)
        {
            // The axis, bore and cylinder run parallel to X, and both end faces are vertical. The
            // chamfers get no orientation relation; their slope comes from the chamfer dimensions.
            SketchSegment[] horizontal = new SketchSegment[]
            {
                profile.Axis,
                profile.Bore,
                profile.Cylinder
            };
            foreach (SketchSegment segment in horizontal)
            {
                SketchConstraintBuilder.AddSegmentRelation(
                    model,
                    segment,
                    "sgHORIZONTAL2D");
            }

            SketchSegment[] vertical = new SketchSegment[]
            {
                profile.StartFace,
                profile.EndFace
            };
            foreach (SketchSegment segment in vertical)
            {
                SketchConstraintBuilder.AddSegmentRelation(
                    model,
                    segment,
                    "sgVERTICAL2D");
            }
        }

        private static void AddSecondEndRelations(
            ModelDoc2 model,
            SpringPinProfile profile)
        {
            SketchConstraintBuilder.AddSegmentPairRelation(
                model,
                profile.StartChamfer,
                profile.EndChamfer,
                "sgSAMELENGTH");
            SketchConstraintBuilder.AddSegmentPairRelation(
                model,
                profile.StartFace,
                profile.EndFace,
                "sgSAMELENGTH");
        }

        /// <summary>
        /// The names match DimensionNames. l is the distance between the end faces, d1 is the
        /// cylinder diameter measured about the axis, and s is the distance between bore and
        /// cylinder. a and ChamferAngle dimension EndChamfer against the cylinder, and AxisLength
        /// is the centerline length. The numeric arguments scale with the pin's length and radius.
        /// </summary>
        private static void AddBodyProfileDimensions(
            ModelDoc2 model,
            SpringPinProfile profile,
            SpringPinGeometry geometry)
        {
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
                new double[]
                {
                    geometry.Length * 0.65,
                    geometry.Radius / 2.0,
                    0
                },
                "d1");
            SketchConstraintBuilder.AddSegmentDistanceDimension(
                model,
                profile.Bore,
                profile.Cylinder,
                false,
                geometry.Length * 0.35,
                (geometry.Radius + geometry.InnerRadius) / 2.0,
                "s");
            PinChamferDimensions.AddChamferDimensions(
                model,
                profile.EndChamfer,
                profile.Cylinder,
                "a",
                "ChamferAngle");
            SketchConstraintBuilder.AddSegmentLengthDimension(
                model,
                profile.Axis,
                true,
                -GetAxisLength(geometry) / 2.0,
                -geometry.Radius * 0.6,
                "AxisLength");
        }

        /// <summary>
        /// Holds the sketch segments of one profile and, once the sketch is closed, its sketch
        /// feature.
        /// </summary>
        private sealed class SpringPinProfile
        {
            public Feature SketchFeature { get; set; }
            public SketchSegment Bore { get; set; }
            public SketchSegment EndFace { get; set; }
            public SketchSegment EndChamfer { get; set; }
            public SketchSegment Cylinder { get; set; }
            public SketchSegment StartChamfer { get; set; }
            public SketchSegment StartFace { get; set; }
            public SketchSegment Axis { get; set; }

            /// <summary>
            /// Returns the six profile lines in loop order, without the axis.
            /// </summary>
            public SketchSegment[] GetContour()
            {
                return new SketchSegment[]
                {
                    Bore,
                    EndFace,
                    EndChamfer,
                    Cylinder,
                    StartChamfer,
                    StartFace
                };
            }
        }
    }
}
