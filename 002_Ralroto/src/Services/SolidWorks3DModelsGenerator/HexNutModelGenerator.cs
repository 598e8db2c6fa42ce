/*
 * Builds a hexagonal nut part in SolidWorks. It derives the nut geometry, extrudes the hex
 * profile, and then cuts each end face, either with a spherical seat or with a conical chamfer, by
 * revolving a sketched profile a full turn around a vertical centreline; finally it adds a
 * cosmetic thread. Every face cut follows the same fixed sequence: open a sketch, draw the axis
 * and then the profile, constrain them, close the sketch, check for exactly one closed contour,
 * select the sketch with mark 0 and the axis with mark 4, and call FeatureRevolveCut2.
 * HexNutSphericalFace parses codes such as r17d14 into sphere and face-circle sizes in metres.
 * HexNutSphericalSeatBuilder turns those sizes into the arc and line points of the seat profile.
 */
using SolidWorks.Interop.sldworks;
using System;
using System.Globalization;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Creates hexagonal nut part models.
    /// </summary>
    internal sealed class HexNutModelGenerator
    {
        #region Fields

        /// <summary>
        /// Full revolution of the nut face chamfer around the vertical nut axis.
        /// </summary>
        private const double FullRevolution = Math.PI * 2.0;

        /// <summary>
        /// Outer radius of the tool body used to cut a nut face, expressed as a multiple of the nut width across flats.
        /// </summary>
        private const double ChamferToolOuterRadiusFactor = 2.0;

        /// <summary>
        /// Half of the chamfer revolution axis length, expressed as a multiple of half the nut height.
        /// </summary>
        private const double ChamferAxisHalfLengthFactor = 1.2;

        /// <summary>
        /// SolidWorks selection mark of the chamfer profile in the revolve cut.
        /// </summary>
        private const int RevolveProfileSelectionMark = 0;

        /// <summary>
        /// SolidWorks selection mark of the chamfer revolution axis in the revolve cut.
        /// </summary>
        private const int RevolveAxisSelectionMark = 4;

        #endregion

        #region Methods

        /// <summary>
        /// Generates a hexagonal nut part using the given SolidWorks application and product parameters.
        /// </summary>
        /// <param name="application">The SolidWorks application instance to use; cannot be null.</param>
        /// <param name="parameters">The product parameters that define the geometry of the hexagonal nut; cannot be null.</param>
        /// <returns>A <see cref="ModelDoc2"/> instance representing the newly generated hexagonal nut part document.</returns>
        public ModelDoc2 GenerateNut(SldWorks application, StandardProductParameters parameters)
        {
            // The null check runs first, so a missing application fails with NUTGEN-001 before any
            // parameters are read or a document is created.
            ValidateApplication(application);
            HexNutGeometry geometry = HexNutGeometry.CreateChamfered(parameters);
            ModelDoc2 model = HexNutBodyBuilder.CreatePartDocument(application);
            // Each step needs the one before it: the sketch needs the open part document, the face
            // cuts remove material from the extruded body, and the cosmetic thread is added to the
            // finished shape.
            HexNutBodyBuilder.SketchProfile(application, model, geometry);
            HexNutBodyBuilder.Extrude(model, geometry.Height);
            CutFaceChamfers(application, model, geometry);
            HexNutBodyBuilder.AddCosmeticThread(model, geometry);
            model.ViewZoomtofit2();
            return model;
        }

        private static void ValidateApplication(SldWorks application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application), "[NUTGEN-001] SolidWorks application is not connected.");
            }
        }

        /// <summary>
        /// Gives one of four fixed sketch names. The upper face maps to "Face2" and the lower face
        /// to "Face1"; spherical seats use "Seat" and conical chamfers use "Chamfer".
        /// </summary>
        internal static string GetFaceSketchName(bool isUpperFace, bool isSpherical)
        {
            if (isSpherical)
            {
                return isUpperFace ? "Face2SeatProfile" : "Face1SeatProfile";
            }

            return isUpperFace ? "Face2ChamferProfile" : "Face1ChamferProfile";
        }

        /// <summary>
        /// Names the cut features with the same Face1/Face2 and Seat/Chamfer pattern as
        /// GetFaceSketchName, so each sketch and its cut share a prefix.
        /// </summary>
        internal static string GetFaceCutName(bool isUpperFace, bool isSpherical)
        {
            if (isSpherical)
            {
                return isUpperFace ? "Face2SeatCut" : "Face1SeatCut";
            }

            return isUpperFace ? "Face2ChamferCut" : "Face1ChamferCut";
        }

        private static void CutFaceChamfers(SldWorks application, ModelDoc2 model, HexNutGeometry geometry)
        {
            // The cuts place the end faces at plus and minus half the height around the sketch
            // origin, so a height of 8 puts the lower face at -4 and the upper face at +4. The
            // lower face is always cut first.
            double upperFaceHeight = geometry.Height / 2.0;
            CutFace(application, model, geometry, geometry.FirstSphericalFace, geometry.FirstChamferAngle, -upperFaceHeight, false);
            CutFace(application, model, geometry, geometry.SecondSphericalFace, geometry.SecondChamferAngle, upperFaceHeight, true);
        }

        private static void CutFace(SldWorks application, ModelDoc2 model, HexNutGeometry geometry, HexNutSphericalFace sphericalFace, double chamferAngle, double faceHeight, bool isUpperFace)
        {
            // A spherical face takes priority over any chamfer angle. When the face is null and
            // the angle is zero or negative, that face is left uncut.
            if (sphericalFace != null)
            {
                CutSphericalFace(application, model, geometry, sphericalFace, faceHeight, isUpperFace);
            }
            else if (chamferAngle > 0.0)
            {
                CutFaceChamfer(application, model, geometry.Height, geometry.WidthAcrossFlats, chamferAngle, isUpperFace);
            }
        }

        private static void CutSphericalFace(SldWorks application, ModelDoc2 model, HexNutGeometry geometry, HexNutSphericalFace face, double faceHeight, bool isUpperFace)
        {
            // The first callback assigns seat and the second one reads it. This works because
            // SketchChamferProfile runs createProfile before constrainProfile, so seat is already
            // set when the axis is attached.
            HexNutSeatSketch seat = null;
            ChamferProfile profile = SketchChamferProfile(model, geometry.Height, GetFaceSketchName(isUpperFace, true), sketchManager =>
            {
                seat = HexNutSphericalSeatBuilder.CreateSeatProfile(sketchManager, face, faceHeight, isUpperFace);
            },
            axis =>
            {
                seat.Axis = axis;
                seat.FlatRadius = geometry.FlatRadius;
                HexNutFaceSketchConstraints.ConstrainSeat(application, model, seat);
            });
            // The profile sketch and the axis must both be selected, with their marks, immediately
            // before the revolve. A null feature from the revolve is turned into a face-specific
            // error code.
            SelectRevolveProfile(model, profile);
            Feature cut = CreateRevolvedCut(model);
            if (cut == null)
            {
                throw new InvalidOperationException(isUpperFace ?
                    "[NUTGEN-044] Failed to create the upper spherical face cut." :
                    "[NUTGEN-043] Failed to create the lower spherical face cut.");
            }

            // The cut is renamed only after it has been created successfully.
            SketchDefinitionTools.SetFeatureName(model, cut, GetFaceCutName(isUpperFace, true));
        }

        internal static void CutFaceChamfer(
            SldWorks application,
            ModelDoc2 model,
            double height,
            double widthAcrossFlats,
            double chamferAngle,
            bool isUpperFace)
        {
            // Places the sketched face at +height/2 for the upper face and at -height/2 for the
            // lower face, matching the heights used by CutFaceChamfers.
            double faceHeight = isUpperFace ? height / 2.0 : -height / 2.0;
            HexNutChamferSketch chamfer = CreateChamferSketchData(widthAcrossFlats, chamferAngle, faceHeight, isUpperFace);
            ChamferProfile profile = SketchChamferProfile(model, height, GetFaceSketchName(isUpperFace, false),
                sketchManager => CreateChamferTriangle(sketchManager, chamfer),
                axis =>
                {
                    chamfer.Axis = axis;
                    HexNutFaceSketchConstraints.ConstrainChamfer(application, model, chamfer);
                });
            SelectRevolveProfile(model, profile);
            Feature cut = CreateRevolvedCut(model);
            if (cut == null)
            {
                throw new InvalidOperationException(isUpperFace ?
                    "[NUTGEN-042] Failed to create the upper revolved chamfer cut." :
                    "[NUTGEN-041] Failed to create the lower revolved chamfer cut.");
            }
            SketchDefinitionTools.SetFeatureName(model, cut, GetFaceCutName(isUpperFace, false));
        }

        /// <summary>
        /// The inner corner of the cutting triangle moves from the face towards the middle of the
        /// nut by the tool height: downwards for the upper face and upwards for the lower face. For
        /// example, with a width across flats of 13, an angle of π/6 and an upper face at 3.25, the
        /// tool height is about 11.26 and the inner height is about -8.01.
        /// </summary>
        private static HexNutChamferSketch CreateChamferSketchData(double widthAcrossFlats, double angle, double faceHeight, bool isUpperFace)
        {
            double toolHeight = GetChamferToolHeight(widthAcrossFlats, angle);
            return new HexNutChamferSketch
            {
                FaceHeight = faceHeight,
                InnerHeight = faceHeight + (isUpperFace ? -toolHeight : toolHeight),
                FlatRadius = widthAcrossFlats / 2.0,
                ToolOuterRadius = GetChamferToolOuterRadius(widthAcrossFlats)
            };
        }

        private static ChamferProfile SketchChamferProfile(
            ModelDoc2 model,
            double height,
            string sketchBaseName,
            Action<SketchManager> createProfile,
            Action<SketchSegment> constrainProfile)
        {
            // The profile sketch is opened on the plane that
            // HexNutBodyBuilder.SelectReferencePlane chooses for index 1. All sketch X/Y
            // coordinates below lie in that plane, with X = 0 on the nut axis.
            HexNutBodyBuilder.SelectReferencePlane(model, 1);

            SketchManager sketchManager = model.SketchManager;
            // InsertSketch(true) toggles sketch mode. This call opens the sketch, and the matching
            // call after the constraints closes it.
            sketchManager.InsertSketch(true);
            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, sketchBaseName);
            double halfHeight = height / 2.0;
            SketchSegment axis = null;
            // The axis is created before the profile callback runs, so both callbacks and the
            // later selection can use the same axis segment.
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                axis = CreateChamferAxis(sketchManager, model, halfHeight);
                createProfile(sketchManager);
            });
            constrainProfile(axis);
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            // The Sketch object is captured while the sketch is still active, because the contour
            // check runs on it after the sketch has been closed.
            Sketch sketch = sketchManager.ActiveSketch;
            sketchManager.InsertSketch(true);
            // The feature added last after the sketch closes is taken as the profile sketch; if
            // none is found, the method throws NUTGEN-033.
            Feature sketchFeature = model.Extension.GetLastFeatureAdded();
            if (sketchFeature == null)
            {
                throw new InvalidOperationException("[NUTGEN-033] Failed to resolve the chamfer profile sketch.");
            }
            ValidateClosedChamferContour(sketch);

            return new ChamferProfile
            {
                Axis = axis,
                SketchFeature = sketchFeature
            };
        }

        private static SketchSegment CreateChamferAxis(SketchManager sketchManager, ModelDoc2 model, double halfHeight)
        {
            // The centreline lies on X = 0 and extends past both faces by a factor of 1.2. For a
            // height of 8 it runs from Y = -4.8 to Y = 4.8, covering faces at ±4.
            SketchSegment axis = sketchManager.CreateCenterLine(
                0.0,
                -halfHeight * ChamferAxisHalfLengthFactor,
                0.0,
                0.0,
                halfHeight * ChamferAxisHalfLengthFactor,
                0.0) as SketchSegment;

            if (axis == null)
            {
                throw new InvalidOperationException("[NUTGEN-023] Failed to create the chamfer revolution axis.");
            }

            // The axis is marked as construction geometry so it acts only as the revolve axis and
            // does not become an edge of the profile.
            axis.ConstructionGeometry = true;
            EnsureAxisIsVertical(model, axis);
            return axis;
        }

        /// <summary>
        /// Adds a vertical constraint only when the axis has none yet. The selection is cleared
        /// before and after so that the constraint applies to the axis alone.
        /// </summary>
        private static void EnsureAxisIsVertical(ModelDoc2 model, SketchSegment axis)
        {
            if (HasVerticalConstraint(axis))
            {
                return;
            }

            model.ClearSelection2(true);
            if (!axis.Select4(false, null))
            {
                throw new InvalidOperationException("[NUTGEN-037] Failed to select the chamfer axis for vertical alignment.");
            }

            model.SketchAddConstraints("sgVERTICAL2D");
            model.ClearSelection2(true);
        }

        private static bool HasVerticalConstraint(SketchSegment segment)
        {
            // Constraint names come back as an object array. A null result is treated as having no
            // vertical constraint; either the sgVERTICAL or the sgVERTICAL2D name counts as
            // vertical.
            object[] constraints = segment.GetConstraints() as object[];
            if (constraints == null)
            {
                return false;
            }

            foreach (object item in constraints)
            {
                string constraintName = Convert.ToString(item, CultureInfo.InvariantCulture);
                if (constraintName == "sgVERTICAL" ||
                    constraintName == "sgVERTICAL2D")
                {
                    return true;
                }
            }

            return false;
        }

        private static void ValidateClosedChamferContour(Sketch sketch)
        {
            // A null sketch or a null contour list leaves the count at zero. Zero closed contours
            // and two or more closed contours both throw NUTGEN-032.
            object[] contours = sketch?.GetSketchContours() as object[];
            int closedContourCount = 0;
            if (contours != null)
            {
                foreach (object item in contours)
                {
                    SketchContour contour = item as SketchContour;
                    if (contour != null && contour.IsClosed())
                    {
                        closedContourCount++;
                    }
                }
            }

            if (closedContourCount != 1)
            {
                throw new InvalidOperationException("[NUTGEN-032] Chamfer sketch must contain one closed contour.");
            }
        }

        /// <summary>
        /// The tool height is the radial span from the flat radius out to the tool outer radius,
        /// multiplied by the tangent of the angle in radians. For a width across flats of 13 and an
        /// angle of π/6, the span is 26 - 6.5 = 19.5 and the height is about 19.5 × 0.577 ≈ 11.26.
        /// </summary>
        private static double GetChamferToolHeight(double widthAcrossFlats, double angle)
        {
            return (GetChamferToolOuterRadius(widthAcrossFlats) - widthAcrossFlats / 2.0) * Math.Tan(angle);
        }

        /// <summary>
        /// The outer radius is twice the width across flats; for example, 13 gives 26.
        /// </summary>
        private static double GetChamferToolOuterRadius(double widthAcrossFlats)
        {
            return widthAcrossFlats * ChamferToolOuterRadiusFactor;
        }

        private static void CreateChamferTriangle(
            SketchManager sketchManager,
            HexNutChamferSketch chamfer)
        {
            double faceHeight = chamfer.FaceHeight;
            double innerHeight = chamfer.InnerHeight;
            double toolOuterRadius = chamfer.ToolOuterRadius;

            // Draws a closed triangle on the negative X side of the axis: one edge along the face
            // plane from the outer radius in to the flat radius, a slope back out to the outer
            // radius at the inner height, and a vertical edge closing the shape. With a width
            // across flats of 13, its corners are at X = -26 and X = -6.5.
            chamfer.FaceLine = sketchManager.CreateLine(-toolOuterRadius, faceHeight, 0.0, -chamfer.FlatRadius, faceHeight, 0.0);
            chamfer.Slope = sketchManager.CreateLine(-chamfer.FlatRadius, faceHeight, 0.0, -toolOuterRadius, innerHeight, 0.0);
            chamfer.ToolSide = sketchManager.CreateLine(-toolOuterRadius, innerHeight, 0.0, -toolOuterRadius, faceHeight, 0.0);

            if (chamfer.FaceLine == null || chamfer.Slope == null || chamfer.ToolSide == null)
            {
                throw new InvalidOperationException("[NUTGEN-024] Failed to create the nut chamfer profile.");
            }
        }

        private static void SelectRevolveProfile(ModelDoc2 model, ChamferProfile profile)
        {
            // Clears the selection first so that only the profile and the axis are selected when
            // the revolve runs.
            model.ClearSelection2(true);

            SelectionMgr selectionManager = model.SelectionManager;
            // Turning contour selection off makes Select2 pick the whole sketch feature rather
            // than a single contour.
            selectionManager.EnableContourSelection = false;
            // The sketch replaces any earlier selection with mark 0, and the axis is then appended
            // with mark 4. The revolve reads the two selections by these marks.
            if (!profile.SketchFeature.Select2(false, RevolveProfileSelectionMark))
            {
                throw new InvalidOperationException("[NUTGEN-034] Failed to select the chamfer profile sketch.");
            }

            SelectData selectData = selectionManager.CreateSelectData();
            selectData.Mark = RevolveAxisSelectionMark;
            if (!profile.Axis.Select4(true, selectData))
            {
                throw new InvalidOperationException("[NUTGEN-025] Failed to select the chamfer revolution axis.");
            }

            ValidateRevolveSelections(selectionManager);
        }

        private static void ValidateRevolveSelections(SelectionMgr selectionManager)
        {
            // Requires exactly one selected object under each mark; zero or duplicate selections
            // throw before the revolve is attempted.
            if (selectionManager.GetSelectedObjectCount2(RevolveProfileSelectionMark) != 1)
            {
                throw new InvalidOperationException("[NUTGEN-038] Chamfer profile is not assigned to the revolve feature.");
            }

            if (selectionManager.GetSelectedObjectCount2(RevolveAxisSelectionMark) != 1)
            {
                throw new InvalidOperationException("[NUTGEN-039] Vertical axis is not assigned to the revolve feature.");
            }
        }

        private static Feature CreateRevolvedCut(ModelDoc2 model)
        {
            // Revolves the selected profile a full 2π around the selected axis. Callers treat a
            // null return as a failed cut.
            return model.FeatureManager.FeatureRevolveCut2(
                FullRevolution,
                false,
                0.0,
                0,
                0,
                true,
                true,
                false,
                false,
                false);
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Keeps the closed profile sketch together with its axis segment so that
        /// SelectRevolveProfile can select both of them.
        /// </summary>
        private sealed class ChamferProfile
        {
            #region Properties

            /// <summary>
            /// Gets or sets the last feature added after the chamfer sketch closes.
            /// </summary>
            public Feature SketchFeature { get; set; }

            /// <summary>
            /// Gets or sets the construction line used as the revolution axis.
            /// </summary>
            public SketchSegment Axis { get; set; }

            #endregion
        }

        #endregion
    }

    /// <summary>
    /// Holds a spherical face read from a code string. Both lengths are stored in metres after unit
    /// conversion.
    /// </summary>
    internal sealed class HexNutSphericalFace
    {
        internal const string CodeFormatText = "r<radius>d<diameter>, for example r17d14";
        /// <summary>
        /// Accepts r or R, an unsigned number with optional decimals, d or D, and a second number,
        /// with nothing before or after. For example, r17d14 gives a sphere radius of 17 and a face
        /// circle diameter of 14; signs and exponents do not match.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex CodePattern =
            new System.Text.RegularExpressions.Regex(
                @"^[rR](?<radius>\d+(?:\.\d+)?)[dD](?<diameter>\d+(?:\.\d+)?)$",
                System.Text.RegularExpressions.RegexOptions.CultureInvariant);

        public double Radius { get; private set; }

        public double FaceDiameter { get; private set; }

        public double FaceRadius
        {
            get { return FaceDiameter / 2.0; }
        }

        /// <summary>
        /// This is the distance from the face plane to the sphere centre, chosen so that the sphere
        /// meets the face plane exactly at FaceRadius. For r17d14 it is √(289 − 49) = √240 ≈ 15.49.
        /// </summary>
        public double CentreDistance
        {
            get { return Math.Sqrt((Radius * Radius) - (FaceRadius * FaceRadius)); }
        }

        /// <summary>
        /// Gives the depth of the sphere surface below the face plane at a given radius, and zero
        /// inside the face circle. For r17d14 at radius 10, the depth is 15.49 − √(289 − 100) ≈
        /// 15.49 − 13.75 ≈ 1.74.
        /// </summary>
        public double GetDepthAt(double radius)
        {
            return radius <= FaceRadius
                ? 0.0
                : CentreDistance - Math.Sqrt((Radius * Radius) - (radius * radius));
        }

        /// <summary>
        /// Checks only the first non-blank character, so "r" alone returns true even though Parse
        /// would reject it.
        /// </summary>
        public static bool IsSphericalCode(string value)
        {
            string text = value?.Trim() ?? "";
            return text.Length > 0 && (text[0] == 'r' || text[0] == 'R');
        }

        public static HexNutSphericalFace Parse(string value, string unit, string key)
        {
            // A null value becomes an empty string, which fails the match and throws NUTSPHERE-001
            // naming the key.
            var match = CodePattern.Match(value?.Trim() ?? "");
            if (!match.Success)
            {
                throw new ArgumentException(
                    "[NUTSPHERE-001] " + key + " must be a spherical face code r<radius>d<diameter>, for example r17d14.");
            }

            var face = new HexNutSphericalFace
            {
                Radius = GetLength(match.Groups["radius"].Value, unit),
                FaceDiameter = GetLength(match.Groups["diameter"].Value, unit)
            };
            face.ValidateCode(key);
            return face;
        }

        /// <summary>
        /// The regex has already guaranteed a plain decimal number, which is parsed with the
        /// invariant culture and then converted to metres from the given unit.
        /// </summary>
        private static double GetLength(string text, string unit)
        {
            return ProductLengthUnits.GetLengthInMeters(
                decimal.Parse(
                    text,
                    System.Globalization.NumberStyles.AllowDecimalPoint,
                    System.Globalization.CultureInfo.InvariantCulture),
                unit);
        }

        /// <summary>
        /// A zero value can still pass the regex, as in r0d0, so positivity is checked here.
        /// FaceRadius must also be below Radius so that CentreDistance takes the square root of a
        /// positive number; r5d14, with a face radius of 7, is rejected.
        /// </summary>
        private void ValidateCode(string key)
        {
            if (Radius <= 0.0 || FaceDiameter <= 0.0)
            {
                throw new ArgumentException(
                    "[NUTSPHERE-002] The sphere radius and the face circle diameter of " + key + " must be greater than zero.");
            }

            if (FaceRadius >= Radius)
            {
                throw new ArgumentException(
                    "[NUTSPHERE-003] The sphere radius of " + key + " must be greater than half the face circle diameter.");
            }
        }

        /// <summary>
        /// Checks the face against the hexagon: the sphere must reach beyond the corner radius, and
        /// the face circle must lie between the thread core radius and the corner radius. For
        /// example, with a width across flats of 13 the corner radius is 13/√3 ≈ 7.51; r17d14
        /// passes because 7 &lt; 7.51 &lt; 17.
        /// </summary>
        public void ValidateFit(double coreRadius, double cornerRadius, string key)
        {
            if (Radius <= cornerRadius)
            {
                throw new ArgumentException(
                    "[NUTSPHERE-004] The sphere radius of " + key + " must be greater than the hexagon corner radius, width across flats / √3.");
            }

            if (FaceRadius <= coreRadius)
            {
                throw new ArgumentException(
                    "[NUTSPHERE-005] The face circle diameter of " + key + " must be greater than the thread core diameter.");
            }

            if (FaceRadius >= cornerRadius)
            {
                throw new ArgumentException(
                    "[NUTSPHERE-006] The face circle diameter of " + key + " must be smaller than the sharp-corner diameter of the hexagon.");
            }
        }
    }

    internal static class HexNutSphericalSeatBuilder
    {
        public static HexNutSeatSketch CreateSeatProfile(
            SketchManager sketchManager,
            HexNutSphericalFace face,
            double faceHeight,
            bool isUpperFace)
        {
            SeatProfile profile = GetSeatProfile(face, faceHeight, isUpperFace);
            // The three-point arc runs from the face circle to the sphere equator through a middle
            // point on the sphere. The vertical side at the sphere radius and the face line then
            // close the region, which the revolve removes.
            SketchSegment arc = sketchManager.Create3PointArc(
                profile.FaceCircleX, profile.FaceHeight, 0.0,
                profile.EquatorX, profile.EquatorHeight, 0.0,
                profile.ArcMiddleX, profile.ArcMiddleHeight, 0.0);
            SketchSegment side = sketchManager.CreateLine(
                profile.EquatorX, profile.EquatorHeight, 0.0,
                profile.EquatorX, profile.FaceHeight, 0.0);
            SketchSegment faceLine = sketchManager.CreateLine(
                profile.EquatorX, profile.FaceHeight, 0.0,
                profile.FaceCircleX, profile.FaceHeight, 0.0);
            if (arc == null || side == null || faceLine == null)
            {
                throw new InvalidOperationException("[NUTSEAT-001] Failed to create the spherical face profile.");
            }

            return new HexNutSeatSketch
            {
                Arc = arc,
                Side = side,
                FaceLine = faceLine,
                Profile = profile
            };
        }

        internal static SeatProfile GetSeatProfile(
            HexNutSphericalFace face,
            double faceHeight,
            bool isUpperFace)
        {
            // The sphere centre lies inside the nut relative to each face: above the lower face
            // (direction +1) and below the upper face (direction −1).
            double direction = isUpperFace ? -1.0 : 1.0;
            double equatorHeight = faceHeight + direction * face.CentreDistance;
            // The middle arc point sits halfway between the face radius and the sphere radius, on
            // the sphere. For r17d14 on a lower face at -4, the equator is at 11.49 and the middle
            // point is at radius 12, height 11.49 − √(289 − 144) ≈ −0.55.
            double arcMiddleRadius = (face.FaceRadius + face.Radius) / 2.0;
            return new SeatProfile
            {
                FaceHeight = faceHeight,
                FaceCircleX = -face.FaceRadius,
                EquatorX = -face.Radius,
                EquatorHeight = equatorHeight,
                ArcMiddleX = -arcMiddleRadius,
                ArcMiddleHeight = equatorHeight - direction * Math.Sqrt(face.Radius * face.Radius - arcMiddleRadius * arcMiddleRadius)
            };
        }

        /// <summary>
        /// X values are negative, so the seat is drawn on the same side of the axis as the chamfer
        /// triangle.
        /// </summary>
        internal sealed class SeatProfile
        {
            public double FaceHeight { get; set; }
            public double FaceCircleX { get; set; }
            public double EquatorX { get; set; }
            public double EquatorHeight { get; set; }
            public double ArcMiddleX { get; set; }
            public double ArcMiddleHeight { get; set; }
        }
    }
}
