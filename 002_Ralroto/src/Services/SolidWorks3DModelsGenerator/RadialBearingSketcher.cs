/*
 * Builds the closed 2D sections that SolidWorks features turn into bearing solids. The shapes are
 * an envelope ring with rounded corners, inner and outer rings with either a flat shoulder or a
 * ball groove, rolling-element and track sections, plain and housing outlines, and a symbol frame
 * with a cross. Every public builder runs the same steps: OpenSection selects a reference plane
 * and opens a named sketch, geometry is drawn inside SketchPrimitiveBuilder.BuildGeometry,
 * relations are added, dimensions are added inside SketchPrimitiveBuilder.AddDimensions, and
 * CloseSection exits the sketch and returns its feature. Sketch X runs along the bearing axis with
 * the width centred on the origin, and sketch Y is the radial distance from that axis. Ring-like
 * sections share a private BearingRingContour that records the loop order and the named segments
 * that the relation and dimension steps look up.
 */
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    /// <summary>
    /// Creates closed 2D bearing sections for the standard solid operations.
    /// </summary>
    internal static class RadialBearingSketcher
    {
        /// <summary>
        /// Plane index used by the OpenSection overload that takes no plane, so every builder
        /// except BuildSymbolSection opens its sketch on this plane.
        /// </summary>
        private const int FrontPlaneIndex = 0;
        /// <summary>
        /// Direction flags passed to SketchManager.CreateArc as its last argument. Corner arcs use
        /// the counterclockwise flag and groove and ball arcs the clockwise one, which decides
        /// which of the two possible arcs between the end points is drawn.
        /// </summary>
        private const short CounterClockwiseArc = 1;
        private const short ClockwiseArc = -1;
        /// <summary>
        /// Relation used to make the ball half-disk's closing line collinear with its datum, and to
        /// make the two shoulder pieces on either side of a ball groove collinear.
        /// </summary>
        private const string CollinearRelation = "sgCOLINEAR";
        private const int TopPlaneIndex = 1;
        /// <summary>
        /// Fraction of the smaller of width and wall thickness that GetCrossFrameGeometry trims
        /// from every side of the symbol frame.
        /// </summary>
        private const double CrossGapRatio = 0.1;
        /// <summary>
        /// Names in the order AddEnvelopeDimensions reads them: bore diameter, outer diameter,
        /// width, corner radius. These arrays are shared static instances whose elements can still
        /// be written, so changing an element would rename the dimensions of every sketch built
        /// afterwards.
        /// </summary>
        internal static readonly string[] EnvelopeDimensionNames =
        {
            "d",
            "D_o",
            "B",
            "r"
        };
        /// <summary>
        /// Read by index 0 to 2 in AddOutlineDimensions: inner line, outer line, width.
        /// </summary>
        internal static readonly string[] OutlineDimensionNames =
        {
            "d",
            "D_o",
            "B"
        };
        /// <summary>
        /// Used for the symbol frame, whose radial dimensions are plain radius dimensions because
        /// BuildSymbolSection passes isDiametric false.
        /// </summary>
        internal static readonly string[] CrossFrameDimensionNames =
        {
            "FrameInnerRadius",
            "FrameOuterRadius",
            "FrameWidth"
        };
        /// <summary>
        /// Matches only names made of D followed by digits, such as D1 or D12, and not D_o or D_pw.
        /// NameCreatedDimension can therefore skip dimensions that this class has already named.
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex DefaultDimensionName =
            new System.Text.RegularExpressions.Regex("^D[0-9]+$");

        /// <summary>
        /// Creates the full annular profile of the bearing envelope.
        /// </summary>
        public static BearingSectionSketch BuildEnvelopeSection(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RadialBearingGeometry geometry)
        {
            // The order of steps is fixed: the sketch must be open before drawing, segments must
            // exist before relations refer to them, and dimensions come last so they act on
            // geometry that is already linked. The envelope returns no revolution axis.
            string sketchName = OpenSection(model, "EnvelopeProfile");
            BearingRingContour contour = CreateEnvelopeGeometry(model.SketchManager, geometry);
            ConstrainRingContour(model, contour);
            AddEnvelopeDimensions(application, model, contour, geometry);
            return CloseSection(model, sketchName, null);
        }

        /// <summary>
        /// The contour is captured in a local because it is drawn inside a callback. If
        /// BuildGeometry did not run the callback, null would be returned and ConstrainRingContour
        /// would throw BEARINGREL-001.
        /// </summary>
        private static BearingRingContour CreateEnvelopeGeometry(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RadialBearingGeometry geometry)
        {
            BearingRingContour contour = null;

            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                contour = CreateEnvelopeContour(sketchManager, geometry);
                contour.AxisLine = CreateAxisDatumLine(sketchManager, geometry);
            });

            return contour;
        }

        /// <summary>
        /// Draws eight segments whose end points meet in a counterclockwise loop. Take half width
        /// 5, corner radius 1, bore 10 and outer 20: the inner line runs (-4,10) to (4,10), an arc
        /// goes to (5,11), the back line to (5,19), an arc to (4,20), the outer line to (-4,20), an
        /// arc to (-5,19), the front line to (-5,11), and a final arc returns to (-4,10). Contour
        /// lists the segments in this walking order, which chaining and tangency depend on.
        /// </summary>
        private static BearingRingContour CreateEnvelopeContour(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RadialBearingGeometry geometry)
        {
            double cornerRadius = geometry.CornerRadius;
            double halfWidth = geometry.HalfWidth;
            double boreRadius = geometry.BoreRadius;
            double outerRadius = geometry.OuterRadius;

            // The straight lines stop one corner radius short of each corner to leave room for the
            // quarter arcs. A corner radius larger than half the width or half the wall would make
            // them run backwards.
            SolidWorks.Interop.sldworks.SketchSegment innerLine = CreateLine(
                sketchManager,
                -halfWidth + cornerRadius,
                boreRadius,
                halfWidth - cornerRadius,
                boreRadius);

            SolidWorks.Interop.sldworks.SketchSegment backLine = CreateLine(
                sketchManager,
                halfWidth,
                boreRadius + cornerRadius,
                halfWidth,
                outerRadius - cornerRadius);

            SolidWorks.Interop.sldworks.SketchSegment outerLine = CreateLine(
                sketchManager,
                halfWidth - cornerRadius,
                outerRadius,
                -halfWidth + cornerRadius,
                outerRadius);

            SolidWorks.Interop.sldworks.SketchSegment frontLine = CreateLine(
                sketchManager,
                -halfWidth,
                outerRadius - cornerRadius,
                -halfWidth,
                boreRadius + cornerRadius);

            // The arcs are drawn after the lines but placed between them in Contour. Only the
            // array order matters to the relation steps, not the order of creation.
            SolidWorks.Interop.sldworks.SketchSegment[] boreArcs =
                CreateBoreCornerArcs(sketchManager, geometry);

            SolidWorks.Interop.sldworks.SketchSegment[] outerArcs =
                CreateOuterCornerArcs(sketchManager, geometry);

            // HorizontalLines receive the horizontal relation, CornerArcs receive the tangency and
            // equal-size relations, and the named sides feed the width symmetry and dimension
            // steps.
            return new BearingRingContour
            {
                Contour = new[]
                {
                    innerLine, boreArcs[0], backLine, outerArcs[0],
                    outerLine, outerArcs[1], frontLine, boreArcs[1]
                },
                HorizontalLines = new[] { innerLine, outerLine },
                CornerArcs = new[] { boreArcs[0], boreArcs[1], outerArcs[0], outerArcs[1] },
                FrontLine = frontLine,
                BackLine = backLine,
                InnerLine = innerLine,
                OuterLine = outerLine
            };
        }

        /// <summary>
        /// Each dimension helper selects its own entities and clears the selection afterwards, so
        /// the four calls do not depend on each other's selections. The bore diameter text sits at
        /// X 0, the outer diameter at X equal to the full width (past the back side), the width
        /// above the section at the outer radius plus half a wall, and the corner radius beside the
        /// first corner arc.
        /// </summary>
        private static void AddEnvelopeDimensions(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour contour,
            RadialBearingGeometry geometry)
        {
            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                AddAxisDiameterDimension(
                    model,
                    contour,
                    contour.InnerLine,
                    geometry.BoreRadius,
                    0.0,
                    EnvelopeDimensionNames[0]);
                AddAxisDiameterDimension(
                    model,
                    contour,
                    contour.OuterLine,
                    geometry.OuterRadius,
                    geometry.HalfWidth * 2.0,
                    EnvelopeDimensionNames[1]);
                AddWidthDimension(
                    model,
                    contour,
                    geometry.OuterRadius + (geometry.WallThickness * 0.5),
                    EnvelopeDimensionNames[2]);
                AddCornerRadiusDimension(
                    model,
                    contour,
                    geometry,
                    EnvelopeDimensionNames[3]);
            });
        }

        /// <summary>
        /// Index 0 is the back (+X) corner, running from the bore line up to the back line. Index 1
        /// is the front corner, running from the front line down to the bore line. Both centres sit
        /// one corner radius above the bore; for example, bore 10 and radius 1 put them at Y 11.
        /// Callers depend on this index order when they assemble Contour.
        /// </summary>
        private static SolidWorks.Interop.sldworks.SketchSegment[] CreateBoreCornerArcs(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RadialBearingGeometry geometry)
        {
            double cornerRadius = geometry.CornerRadius;
            double halfWidth = geometry.HalfWidth;
            double boreRadius = geometry.BoreRadius;
            double innerCenterRadius = boreRadius + cornerRadius;

            return new[]
            {
                CreateArcSegment(
                    sketchManager,
                    halfWidth - cornerRadius,
                    innerCenterRadius,
                    halfWidth - cornerRadius,
                    boreRadius,
                    halfWidth,
                    innerCenterRadius,
                    CounterClockwiseArc),
                CreateArcSegment(
                    sketchManager,
                    -halfWidth + cornerRadius,
                    innerCenterRadius,
                    -halfWidth,
                    innerCenterRadius,
                    -halfWidth + cornerRadius,
                    boreRadius,
                    CounterClockwiseArc)
            };
        }

        /// <summary>
        /// Index 0 is the back corner, running from the back line to the outer line. Index 1 is the
        /// front corner, running from the outer line to the front line. Both are centred one corner
        /// radius below the outer radius.
        /// </summary>
        private static SolidWorks.Interop.sldworks.SketchSegment[] CreateOuterCornerArcs(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RadialBearingGeometry geometry)
        {
            double cornerRadius = geometry.CornerRadius;
            double halfWidth = geometry.HalfWidth;
            double outerRadius = geometry.OuterRadius;
            double outerCenterRadius = outerRadius - cornerRadius;

            return new[]
            {
                CreateArcSegment(
                    sketchManager,
                    halfWidth - cornerRadius,
                    outerCenterRadius,
                    halfWidth,
                    outerCenterRadius,
                    halfWidth - cornerRadius,
                    outerRadius,
                    CounterClockwiseArc),
                CreateArcSegment(
                    sketchManager,
                    -halfWidth + cornerRadius,
                    outerCenterRadius,
                    -halfWidth + cornerRadius,
                    outerRadius,
                    -halfWidth,
                    outerCenterRadius,
                    CounterClockwiseArc)
            };
        }

        /// <summary>
        /// Centre line on the sketch X axis spanning the full width. AddWidthSymmetryRelations pins
        /// its midpoint to the origin and its ends to the front and back lines, and every diameter
        /// dimension measures against it.
        /// </summary>
        private static SolidWorks.Interop.sldworks.SketchSegment CreateAxisDatumLine(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RadialBearingGeometry geometry)
        {
            SolidWorks.Interop.sldworks.SketchSegment line = sketchManager.CreateCenterLine(
                -geometry.HalfWidth,
                0.0,
                0.0,
                geometry.HalfWidth,
                0.0,
                0.0);
            if (line == null)
            {
                throw new System.InvalidOperationException(
                    "[BEARINGSKETCH-001] Failed to create the bearing axis datum line.");
            }

            return line;
        }

        /// <summary>
        /// Vertical centre line from the origin up to anchorRadius. Its top end is later tied to a
        /// groove or ball centre, so one length dimension sets that centre's radius.
        /// </summary>
        private static SolidWorks.Interop.sldworks.SketchSegment CreateSymmetryDatumLine(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            double anchorRadius)
        {
            SolidWorks.Interop.sldworks.SketchSegment line = sketchManager.CreateCenterLine(
                0.0,
                0.0,
                0.0,
                0.0,
                anchorRadius,
                0.0);
            if (line == null)
            {
                throw new System.InvalidOperationException(
                    "[BEARINGSKETCH-002] Failed to create the bearing symmetry datum line.");
            }

            return line;
        }

        /// <summary>
        /// All segments lie at Z 0 of the sketch. A null result becomes BEARINGSKETCH-003 instead
        /// of letting a null segment reach the relation code.
        /// </summary>
        private static SolidWorks.Interop.sldworks.SketchSegment CreateLine(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            double startX,
            double startY,
            double endX,
            double endY)
        {
            SolidWorks.Interop.sldworks.SketchSegment line = sketchManager.CreateLine(
                startX,
                startY,
                0.0,
                endX,
                endY,
                0.0);
            if (line == null)
            {
                throw new System.InvalidOperationException(
                    "[BEARINGSKETCH-003] Failed to create a bearing section line.");
            }

            return line;
        }

        /// <summary>
        /// Every caller passes start and end points at the same distance from the centre, and
        /// direction selects which of the two arcs through them is drawn.
        /// </summary>
        private static SolidWorks.Interop.sldworks.SketchSegment CreateArcSegment(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            double centerX,
            double centerY,
            double startX,
            double startY,
            double endX,
            double endY,
            short direction)
        {
            SolidWorks.Interop.sldworks.SketchSegment arc = sketchManager.CreateArc(
                centerX,
                centerY,
                0.0,
                startX,
                startY,
                0.0,
                endX,
                endY,
                0.0,
                direction);
            if (arc == null)
            {
                throw new System.InvalidOperationException(
                    "[BEARINGSKETCH-004] Failed to create a bearing section arc.");
            }

            return arc;
        }

        private static string OpenSection(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            string sketchName)
        {
            return OpenSection(model, FrontPlaneIndex, sketchName);
        }

        /// <summary>
        /// The plane must be selected before InsertSketch(true) so that the new sketch is created
        /// on it. A null ActiveSketch afterwards means no sketch was opened. The name returned by
        /// SetActiveSketchName is the one the builders hand to CloseSection.
        /// </summary>
        private static string OpenSection(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            int planeIndex,
            string sketchName)
        {
            SelectSectionPlane(model, planeIndex);

            model.SketchManager.InsertSketch(true);
            if (model.SketchManager.ActiveSketch == null)
            {
                throw new System.InvalidOperationException(
                    "[BEARINGSKETCH-005] Failed to open a bearing section sketch.");
            }

            return SketchDefinitionTools.SetActiveSketchName(model, sketchName);
        }

        /// <summary>
        /// InsertSketch(true) toggles the open sketch closed, so the definition trace must run
        /// before it while the sketch is still active. After exiting, the last added feature is
        /// taken as the section's sketch. revolutionAxis is copied unchanged into the result and
        /// may be null.
        /// </summary>
        private static BearingSectionSketch CloseSection(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            string sketchName,
            SolidWorks.Interop.sldworks.SketchSegment revolutionAxis)
        {
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            model.SketchManager.InsertSketch(true);
            model.ClearSelection2(true);

            SolidWorks.Interop.sldworks.Feature sketchFeature =
                model.Extension.GetLastFeatureAdded();
            if (sketchFeature == null)
            {
                throw new System.InvalidOperationException(
                    "[BEARINGSKETCH-006] Failed to resolve a bearing section sketch.");
            }

            return new BearingSectionSketch
            {
                SketchFeature = sketchFeature,
                RevolutionAxis = revolutionAxis
            };
        }

        /// <summary>
        /// The selection is cleared so that the plane is the only selected entity when the sketch
        /// opens. A missing plane and a refused selection both raise BEARINGSKETCH-007.
        /// </summary>
        private static void SelectSectionPlane(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            int planeIndex)
        {
            SolidWorks.Interop.sldworks.Feature plane =
                ReferencePlaneSelector.GetReferencePlane(model, planeIndex);
            model.ClearSelection2(true);

            if (plane == null || !plane.Select2(false, 0))
            {
                throw new System.InvalidOperationException(
                    "[BEARINGSKETCH-007] A bearing section plane was not found.");
            }
        }

        /// <summary>
        /// Returns ring dimension names in creation order.
        /// </summary>
        internal static string[] GetRingDimensionNames(bool isInnerRing, bool isBall)
        {
            // AddInnerRingDimensions and AddOuterRingDimensions read these names by position. The
            // inner ring gets d, ShoulderDiameter, B, r, and the outer ring gets the same list
            // with D_o in first place.
            string diameterName = isInnerRing ? "d" : "D_o";
            string[] names =
            {
                diameterName,
                "ShoulderDiameter",
                "B",
                "r"
            };

            // Roller rings get only four names. AddGrooveDimensions, the only reader of indices 4
            // and 5, returns early for them because they have no groove arc.
            if (!isBall)
            {
                return names;
            }

            return new[]
            {
                names[0],
                names[1],
                names[2],
                names[3],
                "D_pw",
                "GrooveRadius"
            };
        }

        /// <summary>
        /// Returns rolling-section dimension names in creation order.
        /// </summary>
        internal static string[] GetRollingDimensionNames(bool isTrack, bool isBall)
        {
            // The four cases give these lists. Track with ball: PitchRadius, D_w. Track with
            // roller: RacewayRadius, D_w, L_w. Element with ball: PitchRadius, BallRadius. Element
            // with roller: PitchRadius, RollerRadius, L_w. Rollers need the third name for their
            // length.
            string pitchName = isTrack && !isBall ? "RacewayRadius" : "PitchRadius";
            string radiusName = isTrack ? "D_w" :
                isBall ? "BallRadius" : "RollerRadius";
            string[] names =
            {
                pitchName,
                radiusName
            };

            if (!isBall)
            {
                return new[] { names[0], names[1], "L_w" };
            }

            return names;
        }

        /// <summary>
        /// Creates the rolling-element track section on the Front Plane.
        /// </summary>
        public static BearingSectionSketch BuildRollingTrackSection(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RadialBearingGeometry geometry)
        {
            string sketchName = OpenSection(model, "RollingTrackProfile");
            string[] names = GetRollingDimensionNames(true, geometry.IsBall);
            // A ball track is drawn as a full circle and a roller track as a rectangle.
            if (geometry.IsBall)
            {
                BuildBallTrackSection(application, model, geometry, names);
            }
            else
            {
                // The rectangle starts one element radius below the pitch radius and is one full
                // diameter tall. With pitch 15 and radius 3 it spans Y 12 to 18, and the datum
                // dimension named RacewayRadius sets the 12.
                BuildRollerSection(
                    application,
                    model,
                    geometry,
                    geometry.PitchRadius - geometry.RollingElementRadius,
                    geometry.RollingElementDiameter,
                    names);
            }

            // Unlike BuildRollingElementSection, the track section carries no revolution axis.
            return CloseSection(model, sketchName, null);
        }

        /// <summary>
        /// Draws a circle with the element radius centred at (0, pitch), plus a vertical datum from
        /// the origin to that height. The datum's top end is tied to the circle centre, which pins
        /// the centre to X 0. The datum length then sets the centre's radius, and the diameter
        /// dimension sets the circle size.
        /// </summary>
        private static void BuildBallTrackSection(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RadialBearingGeometry geometry,
            string[] names)
        {
            SolidWorks.Interop.sldworks.SketchManager sketchManager = model.SketchManager;
            SolidWorks.Interop.sldworks.SketchSegment circle = null;
            SolidWorks.Interop.sldworks.SketchSegment symmetryLine = null;
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                circle = SketchPrimitiveBuilder.CreateCircle(
                    sketchManager,
                    0.0,
                    geometry.PitchRadius,
                    geometry.RollingElementRadius);
                symmetryLine = CreateSymmetryDatumLine(
                    sketchManager,
                    geometry.PitchRadius);
            });
            ConstrainSymmetryDatum(model, symmetryLine, SketchDefinitionTools.GetArcCenter(circle));
            AddBallSectionDimensions(application, model, geometry, circle, symmetryLine, names);
        }

        private static void AddBallSectionDimensions(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RadialBearingGeometry geometry,
            SolidWorks.Interop.sldworks.SketchSegment circle,
            SolidWorks.Interop.sldworks.SketchSegment symmetryLine,
            string[] names)
        {
            // The length text is placed at 1.4 element diameters to the right and the diameter
            // text at half that distance. A diameter of 6 gives X 8.4 and 4.2.
            double offsetX = geometry.RollingElementDiameter * 1.4;
            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                AddDatumLengthDimension(
                    model,
                    symmetryLine,
                    offsetX,
                    geometry.PitchRadius * 0.5,
                    names[0]);
                AddDiameterDimension(
                    model,
                    circle,
                    offsetX * 0.5,
                    geometry.PitchRadius,
                    names[1]);
            });
        }

        /// <summary>
        /// Creates one rolling-element axial section on the Front Plane.
        /// </summary>
        public static BearingSectionSketch BuildRollingElementSection(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RadialBearingGeometry geometry)
        {
            // The returned axis depends on the element. For a ball it is the vertical datum that
            // the half disk is closed against. For a roller it is the rectangle side at the pitch
            // radius. The roller rectangle here starts at the pitch radius and is only one element
            // radius tall, half the height used for the track.
            string sketchName = OpenSection(model, "RollingElementProfile");
            string[] names = GetRollingDimensionNames(false, geometry.IsBall);
            SolidWorks.Interop.sldworks.SketchSegment revolutionAxis =
                geometry.IsBall ?
                    BuildBallElementSection(
                        application,
                        model,
                        geometry,
                        names) :
                    BuildRollerSection(
                        application,
                        model,
                        geometry,
                        geometry.PitchRadius,
                        geometry.RollingElementRadius,
                        names);

            return CloseSection(model, sketchName, revolutionAxis);
        }

        /// <summary>
        /// The arc runs clockwise about (0, pitch) from the top point to the bottom point, passing
        /// the +X side. Together with the closing line on X 0 it forms the right half of the ball.
        /// Pitch 15 and radius 3 draw the arc from (0,18) through (3,15) to (0,12).
        /// </summary>
        private static SolidWorks.Interop.sldworks.SketchSegment BuildBallElementSection(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RadialBearingGeometry geometry,
            string[] names)
        {
            SolidWorks.Interop.sldworks.SketchManager sketchManager = model.SketchManager;
            double pitch = geometry.PitchRadius;
            double radius = geometry.RollingElementRadius;
            SolidWorks.Interop.sldworks.SketchSegment arc = null;
            SolidWorks.Interop.sldworks.SketchSegment closingLine = null;
            SolidWorks.Interop.sldworks.SketchSegment symmetryLine = null;

            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                arc = CreateArcSegment(
                    sketchManager,
                    0.0,
                    pitch,
                    0.0,
                    pitch + radius,
                    0.0,
                    pitch - radius,
                    ClockwiseArc);
                // The line runs from bottom to top, so its start meets the arc's end and its end
                // meets the arc's start, which is the order AddChainRelations expects for this
                // two-item loop.
                closingLine = CreateLine(
                    sketchManager,
                    0.0,
                    pitch - radius,
                    0.0,
                    pitch + radius);
                symmetryLine = CreateSymmetryDatumLine(sketchManager, pitch);
            });

            ConstrainBallElement(
                model,
                arc,
                closingLine,
                symmetryLine);
            AddBallElementDimensions(
                application,
                model,
                geometry,
                arc,
                symmetryLine,
                names);
            // The returned datum lies along the closing line and passes through the ball centre.
            return symmetryLine;
        }

        /// <summary>
        /// The chain joins the arc's end to the line's start and the line's end to the arc's start.
        /// The closing line is made vertical and collinear with the datum, whose top end sits on
        /// the arc centre. Because both arc ends and the centre then lie on one line, the arc spans
        /// exactly half a circle.
        /// </summary>
        private static void ConstrainBallElement(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchSegment arc,
            SolidWorks.Interop.sldworks.SketchSegment closingLine,
            SolidWorks.Interop.sldworks.SketchSegment symmetryLine)
        {
            AddChainRelations(model, new[] { arc, closingLine });
            SketchConstraintBuilder.AddSegmentRelation(
                model,
                closingLine,
                "sgVERTICAL2D");
            SketchConstraintBuilder.AddSegmentPairRelation(
                model,
                closingLine,
                symmetryLine,
                CollinearRelation);
            ConstrainSymmetryDatum(
                model,
                symmetryLine,
                SketchDefinitionTools.GetArcCenter(arc));
        }

        /// <summary>
        /// Works like AddBallSectionDimensions, but sizes the element with a radius on the half arc
        /// instead of a diameter on a full circle.
        /// </summary>
        private static void AddBallElementDimensions(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RadialBearingGeometry geometry,
            SolidWorks.Interop.sldworks.SketchSegment arc,
            SolidWorks.Interop.sldworks.SketchSegment symmetryLine,
            string[] names)
        {
            double offsetX = geometry.RollingElementDiameter * 1.4;
            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                AddDatumLengthDimension(
                    model,
                    symmetryLine,
                    offsetX,
                    geometry.PitchRadius * 0.5,
                    names[0]);
                AddRadialDimension(
                    model,
                    arc,
                    offsetX * 0.5,
                    geometry.PitchRadius,
                    names[1]);
            });
        }

        /// <summary>
        /// Shared by the roller track and the roller element. CreateRectangle is given X 0, Y
        /// baseRadius plus half the height, the roller length and the height. The constraints then
        /// tie the midpoint of HorizontalSides[0] to the datum's top, which the first dimension
        /// places at baseRadius, and set the distance between the horizontal sides to height. That
        /// same side is returned as the revolution axis.
        /// </summary>
        private static SolidWorks.Interop.sldworks.SketchSegment BuildRollerSection(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RadialBearingGeometry geometry,
            double baseRadius,
            double height,
            string[] names)
        {
            SolidWorks.Interop.sldworks.SketchManager sketchManager = model.SketchManager;
            RectangleSketch rectangle = null;
            SolidWorks.Interop.sldworks.SketchSegment symmetryLine = null;
            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                rectangle = SketchPrimitiveBuilder.CreateRectangle(
                    sketchManager,
                    0.0,
                    baseRadius + (height / 2.0),
                    geometry.RollerLength,
                    height);
                symmetryLine = CreateSymmetryDatumLine(sketchManager, baseRadius);
            });
            ConstrainRollerSection(model, rectangle, symmetryLine);
            SketchPrimitiveBuilder.AddDimensions(
                application,
                () => AddRollerSectionDimensions(
                    model,
                    geometry,
                    rectangle,
                    symmetryLine,
                    baseRadius,
                    height,
                    names));
            return rectangle.HorizontalSides[0];
        }

        /// <summary>
        /// The chain expects each listed side to end where the next one begins. After the
        /// orientation relations, the datum's top end becomes the midpoint of the first horizontal
        /// side. This centres the rectangle on X 0 and lets the datum length set that side's
        /// radius.
        /// </summary>
        private static void ConstrainRollerSection(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RectangleSketch rectangle,
            SolidWorks.Interop.sldworks.SketchSegment symmetryLine)
        {
            SolidWorks.Interop.sldworks.SketchSegment startSide =
                rectangle.HorizontalSides[0];
            AddChainRelations(model, new[]
            {
                startSide,
                rectangle.VerticalSides[0],
                rectangle.HorizontalSides[1],
                rectangle.VerticalSides[1]
            });
            foreach (SolidWorks.Interop.sldworks.SketchSegment side in
                rectangle.HorizontalSides)
            {
                SketchConstraintBuilder.AddSegmentRelation(
                    model,
                    side,
                    "sgHORIZONTAL2D");
            }

            foreach (SolidWorks.Interop.sldworks.SketchSegment side in
                rectangle.VerticalSides)
            {
                SketchConstraintBuilder.AddSegmentRelation(
                    model,
                    side,
                    "sgVERTICAL2D");
            }

            ConstrainSymmetryDatumToMidpoint(model, symmetryLine, startSide);
        }

        /// <summary>
        /// Placements scale with the roller length. With length 10, pitch 15 and height 3, the
        /// offset is 12: the datum text goes at (12, 7.5), the height text at (7.2, 16.5) and the
        /// length text at (0, 19.8).
        /// </summary>
        private static void AddRollerSectionDimensions(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RadialBearingGeometry geometry,
            RectangleSketch rectangle,
            SolidWorks.Interop.sldworks.SketchSegment symmetryLine,
            double baseRadius,
            double height,
            string[] names)
        {
            double sideOffset = geometry.RollerLength * 1.2;
            AddDatumLengthDimension(
                model,
                symmetryLine,
                sideOffset,
                baseRadius * 0.5,
                names[0]);
            AddSegmentDistanceDimension(
                model,
                rectangle.HorizontalSides[0],
                rectangle.HorizontalSides[1],
                false,
                sideOffset * 0.6,
                baseRadius + (height * 0.5),
                names[1]);
            AddSegmentDistanceDimension(
                model,
                rectangle.VerticalSides[0],
                rectangle.VerticalSides[1],
                true,
                0.0,
                baseRadius + (height * 1.6),
                names[2]);
        }

        /// <summary>
        /// Adds chain, tangency, orientation, width-symmetry, groove and equal-corner relations in
        /// turn. The same routine serves outlines and the symbol frame; their empty CornerArcs and
        /// missing groove members make the corner and groove steps add nothing. The null check
        /// catches a contour that was never drawn.
        /// </summary>
        private static void ConstrainRingContour(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour contour)
        {
            if (contour == null)
            {
                throw new System.InvalidOperationException(
                    "[BEARINGREL-001] Bearing section geometry was not created.");
            }

            AddChainRelations(model, contour.Contour);
            AddCornerTangencyRelations(model, contour);
            AddOrientationRelations(model, contour);
            AddWidthSymmetryRelations(model, contour);
            AddGrooveCenterRelations(model, contour);
            AddEqualCornerRelations(model, contour);
        }

        /// <summary>
        /// For each segment, the point taken with false is made coincident with the point taken
        /// with true on the next segment. The modulo closes the loop, so with eight segments the
        /// last is joined back to index 0. An empty array adds nothing.
        /// </summary>
        private static void AddChainRelations(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchSegment[] contour)
        {
            for (int index = 0; index < contour.Length; index++)
            {
                SolidWorks.Interop.sldworks.SketchSegment first = contour[index];
                SolidWorks.Interop.sldworks.SketchSegment second =
                    contour[(index + 1) % contour.Length];
                SketchConstraintBuilder.AddCoincidentRelation(
                    model,
                    SketchConstraintBuilder.GetSegmentPoint(first, false),
                    SketchConstraintBuilder.GetSegmentPoint(second, true));
            }
        }

        /// <summary>
        /// For each corner arc found in the loop, adds tangency to the segments before and after
        /// it, wrapping at both ends. Groove arcs are not in CornerArcs, so they meet the shoulder
        /// lines without tangency.
        /// </summary>
        private static void AddCornerTangencyRelations(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour contour)
        {
            SolidWorks.Interop.sldworks.SketchSegment[] items = contour.Contour;
            for (int index = 0; index < items.Length; index++)
            {
                if (!IsCornerArc(contour, items[index]))
                {
                    continue;
                }

                // Adding Length before subtracting 1 keeps the index non-negative for the first
                // element, where index - 1 would be -1.
                SolidWorks.Interop.sldworks.SketchSegment previous =
                    items[(index + items.Length - 1) % items.Length];
                SolidWorks.Interop.sldworks.SketchSegment next =
                    items[(index + 1) % items.Length];
                SketchConstraintBuilder.AddSegmentPairRelation(
                    model,
                    previous,
                    items[index],
                    "sgTANGENT");
                SketchConstraintBuilder.AddSegmentPairRelation(
                    model,
                    items[index],
                    next,
                    "sgTANGENT");
            }
        }

        /// <summary>
        /// Compares by reference. This works because CornerArcs and Contour hold the same instances
        /// that CreateArcSegment returned.
        /// </summary>
        private static bool IsCornerArc(
            BearingRingContour contour,
            SolidWorks.Interop.sldworks.SketchSegment segment)
        {
            foreach (SolidWorks.Interop.sldworks.SketchSegment arc in
                contour.CornerArcs)
            {
                if (object.ReferenceEquals(arc, segment))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Ring builders also put their shoulder lines in HorizontalLines, so those lines become
        /// horizontal here too.
        /// </summary>
        private static void AddOrientationRelations(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour contour)
        {
            foreach (SolidWorks.Interop.sldworks.SketchSegment line in contour.HorizontalLines)
            {
                SketchConstraintBuilder.AddSegmentRelation(
                    model,
                    line,
                    "sgHORIZONTAL2D");
            }

            SketchConstraintBuilder.AddSegmentRelation(
                model,
                contour.FrontLine,
                "sgVERTICAL2D");
            SketchConstraintBuilder.AddSegmentRelation(
                model,
                contour.BackLine,
                "sgVERTICAL2D");
        }

        /// <summary>
        /// Centres the width on the origin. The horizontal axis line has its midpoint on the origin
        /// and its ends on the front and back lines, so the two sides sit at mirror positions in X
        /// and a single width dimension sets both.
        /// </summary>
        private static void AddWidthSymmetryRelations(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour contour)
        {
            SketchConstraintBuilder.AddSegmentRelation(
                model,
                contour.AxisLine,
                "sgHORIZONTAL2D");
            SketchDefinitionTools.AddOriginMidpointRelation(model, contour.AxisLine);
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(contour.AxisLine, true),
                contour.FrontLine);
            SketchConstraintBuilder.AddPointOnSegmentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(contour.AxisLine, false),
                contour.BackLine);
        }

        /// <summary>
        /// Only ball rings have both a symmetry datum and a groove arc; envelopes, outlines and
        /// roller rings return at the first check. The groove centre is placed on the vertical
        /// datum. The two shoulder pieces are made collinear so that the single shoulder diameter,
        /// attached to ShoulderLine, also fixes the other piece.
        /// </summary>
        private static void AddGrooveCenterRelations(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour contour)
        {
            if (contour.SymmetryLine == null || contour.GrooveArc == null)
            {
                return;
            }

            ConstrainSymmetryDatum(
                model,
                contour.SymmetryLine,
                SketchDefinitionTools.GetArcCenter(contour.GrooveArc));
            if (contour.OppositeShoulderLine == null)
            {
                return;
            }

            SketchConstraintBuilder.AddSegmentPairRelation(
                model,
                contour.ShoulderLine,
                contour.OppositeShoulderLine,
                CollinearRelation);
        }

        /// <summary>
        /// Starts at 1 and ties every later arc to arc 0. A four-arc envelope gets three relations
        /// and a two-arc ring gets one, so the single corner radius dimension on arc 0 governs them
        /// all. Arrays with no arcs or one arc add nothing.
        /// </summary>
        private static void AddEqualCornerRelations(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour contour)
        {
            for (int index = 1; index < contour.CornerArcs.Length; index++)
            {
                SketchConstraintBuilder.AddSegmentPairRelation(
                    model,
                    contour.CornerArcs[index],
                    contour.CornerArcs[0],
                    "sgSAMELENGTH");
            }
        }

        /// <summary>
        /// Makes the datum vertical, puts its start on the sketch origin and its end on the anchor
        /// point. The anchor therefore lies on X 0 at a height equal to the datum length.
        /// </summary>
        private static void ConstrainSymmetryDatum(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchSegment symmetryLine,
            SolidWorks.Interop.sldworks.SketchPoint anchorPoint)
        {
            SketchConstraintBuilder.AddSegmentRelation(
                model,
                symmetryLine,
                "sgVERTICAL2D");
            SketchConstraintBuilder.AddOriginRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(symmetryLine, true));
            SketchConstraintBuilder.AddCoincidentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(symmetryLine, false),
                anchorPoint);
        }

        /// <summary>
        /// Same as ConstrainSymmetryDatum, except that the datum's end becomes the midpoint of a
        /// line; this is used for the roller rectangle.
        /// </summary>
        private static void ConstrainSymmetryDatumToMidpoint(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchSegment symmetryLine,
            SolidWorks.Interop.sldworks.SketchSegment anchorLine)
        {
            SketchConstraintBuilder.AddSegmentRelation(
                model,
                symmetryLine,
                "sgVERTICAL2D");
            SketchConstraintBuilder.AddOriginRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(symmetryLine, true));
            SketchDefinitionTools.AddMidpointRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(symmetryLine, false),
                anchorLine);
        }

        /// <summary>
        /// Selects the measured line and the axis centre line, adds a dimension between them, and
        /// marks it diametric so it reads as twice the radius: a bore line at radius 10 shows 20.
        /// The text is placed at half the radius above the axis.
        /// </summary>
        private static void AddAxisDiameterDimension(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour contour,
            SolidWorks.Interop.sldworks.SketchSegment line,
            double radius,
            double placementX,
            string name)
        {
            model.ClearSelection2(true);
            SketchConstraintBuilder.SelectSegment(line, false);
            SketchConstraintBuilder.SelectSegment(contour.AxisLine, true);
            AddDiametricDimension(model, placementX, radius * 0.5, name);
        }

        /// <summary>
        /// Uses the same selection without the diametric flag, so the value equals the radius.
        /// </summary>
        private static void AddAxisRadiusDimension(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour contour,
            SolidWorks.Interop.sldworks.SketchSegment line,
            double radius,
            double placementX,
            string name)
        {
            model.ClearSelection2(true);
            SketchConstraintBuilder.SelectSegment(line, false);
            SketchConstraintBuilder.SelectSegment(contour.AxisLine, true);
            ValidateDimension(
                model,
                model.AddDimension2(placementX, radius * 0.5, 0.0),
                name);
        }

        /// <summary>
        /// Measures from a point instead of a line. It is used for the groove centre, giving the
        /// diameter of the circle that centre traces.
        /// </summary>
        private static void AddPointDiameterDimension(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchPoint point,
            SolidWorks.Interop.sldworks.SketchSegment axisLine,
            double x,
            double y,
            string name)
        {
            model.ClearSelection2(true);
            SketchConstraintBuilder.SelectPoint(point, false);
            SketchConstraintBuilder.SelectSegment(axisLine, true);
            AddDiametricDimension(model, x, y, name);
        }

        /// <summary>
        /// By the time Diametric is set, ValidateDimension has named the dimension and cleared the
        /// selection, or has already thrown on a null result.
        /// </summary>
        private static void AddDiametricDimension(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            double x,
            double y,
            string name)
        {
            SolidWorks.Interop.sldworks.DisplayDimension dimension =
                ValidateDimension(model, model.AddDimension2(x, y, 0.0), name);
            dimension.Diametric = true;
        }

        /// <summary>
        /// Horizontal distance between the front and back lines, which is the full width, with its
        /// text at X 0 and the given height.
        /// </summary>
        private static void AddWidthDimension(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour contour,
            double placementY,
            string name)
        {
            AddSegmentDistanceDimension(
                model,
                contour.FrontLine,
                contour.BackLine,
                true,
                0.0,
                placementY,
                name);
        }

        /// <summary>
        /// Outlines have no corner arcs, so no radius dimension is added for them. The text is
        /// placed 1.6 half widths out on the same side as the arc centre and at the centre's
        /// height; half width 5 gives X 8 or -8.
        /// </summary>
        private static void AddCornerRadiusDimension(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour contour,
            RadialBearingGeometry geometry,
            string name)
        {
            if (contour.CornerArcs.Length == 0)
            {
                return;
            }

            SolidWorks.Interop.sldworks.SketchSegment arc = contour.CornerArcs[0];
            SolidWorks.Interop.sldworks.SketchPoint center =
                SketchDefinitionTools.GetArcCenter(arc);
            double placementX = geometry.HalfWidth * 1.6;
            AddRadialDimension(
                model,
                arc,
                center.X >= 0.0 ? placementX : -placementX,
                center.Y,
                name);
        }

        /// <summary>
        /// isHorizontal chooses a horizontal (X distance) or vertical (Y distance) dimension
        /// between the two selected segments. Either result is then validated and named.
        /// </summary>
        private static void AddSegmentDistanceDimension(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchSegment first,
            SolidWorks.Interop.sldworks.SketchSegment second,
            bool isHorizontal,
            double x,
            double y,
            string name)
        {
            model.ClearSelection2(true);
            SketchConstraintBuilder.SelectSegment(first, false);
            SketchConstraintBuilder.SelectSegment(second, true);
            object dimension = isHorizontal ?
                model.AddHorizontalDimension2(x, y, 0.0) :
                model.AddVerticalDimension2(x, y, 0.0);
            ValidateDimension(model, dimension, name);
        }

        /// <summary>
        /// With a single line selected, the dimension measures that line's length. For a datum that
        /// starts at the origin, this length is the radius of its top end.
        /// </summary>
        private static void AddDatumLengthDimension(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchSegment datumLine,
            double x,
            double y,
            string name)
        {
            model.ClearSelection2(true);
            SketchConstraintBuilder.SelectSegment(datumLine, false);
            ValidateDimension(model, model.AddDimension2(x, y, 0.0), name);
        }

        private static void AddRadialDimension(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchSegment arc,
            double x,
            double y,
            string name)
        {
            model.ClearSelection2(true);
            SketchConstraintBuilder.SelectSegment(arc, false);
            ValidateDimension(model, model.AddRadialDimension2(x, y, 0.0), name);
        }

        private static void AddDiameterDimension(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchSegment circle,
            double x,
            double y,
            string name)
        {
            model.ClearSelection2(true);
            SketchConstraintBuilder.SelectSegment(circle, false);
            ValidateDimension(model, model.AddDiameterDimension2(x, y, 0.0), name);
        }

        /// <summary>
        /// On null, throws and appends the sketch's constrained state from GetSectionStatusText.
        /// Otherwise it names the dimension and clears the selection so the next helper starts with
        /// nothing selected. The final cast throws InvalidCastException if the call returned some
        /// other type.
        /// </summary>
        private static SolidWorks.Interop.sldworks.DisplayDimension ValidateDimension(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            object dimension,
            string name)
        {
            if (dimension == null)
            {
                throw new System.InvalidOperationException(
                    "[BEARINGREL-009] Failed to add a bearing sketch dimension. " +
                    GetSectionStatusText(model));
            }

            SketchConstraintBuilder.SetDimensionName(dimension, name);
            model.ClearSelection2(true);
            return (SolidWorks.Interop.sldworks.DisplayDimension)dimension;
        }

        /// <summary>
        /// Finds the sketch feature as the active sketch cast to Feature, or as the last added
        /// feature when that cast gives null. It then walks the display dimensions in order and
        /// renames the first one whose name still matches the default pattern. This picks the
        /// intended dimension only if every earlier dimension in the sketch has already been
        /// renamed. If nothing matches, only a trace warning is written.
        /// </summary>
        private static void NameCreatedDimension(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            string name)
        {
            SolidWorks.Interop.sldworks.Feature sketchFeature =
                (model.SketchManager.ActiveSketch as SolidWorks.Interop.sldworks.Feature)
                ?? model.Extension.GetLastFeatureAdded();
            object dimension = sketchFeature == null ?
                null :
                sketchFeature.GetFirstDisplayDimension();
            while (dimension != null)
            {
                SolidWorks.Interop.sldworks.DisplayDimension display =
                    (SolidWorks.Interop.sldworks.DisplayDimension)dimension;
                SolidWorks.Interop.sldworks.Dimension item = display.GetDimension2(0);
                if (item != null && DefaultDimensionName.IsMatch(item.Name))
                {
                    SketchConstraintBuilder.SetDimensionName(dimension, name);
                    return;
                }

                dimension = sketchFeature.GetNextDisplayDimension(dimension);
            }

            System.Diagnostics.Trace.TraceWarning(
                "[BEARINGREL-011] The created bearing sketch dimension " + name +
                    " was not found.");
        }

        /// <summary>
        /// Builds the reason text for BEARINGREL-009. A null model or sketch gives the not-open
        /// message. Any status other than the four listed cases falls to the under-defined message.
        /// </summary>
        private static string GetSectionStatusText(
            SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            SolidWorks.Interop.sldworks.SketchManager sketchManager =
                model == null ? null : model.SketchManager;
            SolidWorks.Interop.sldworks.Sketch sketch =
                sketchManager == null ? null : sketchManager.ActiveSketch;
            if (sketch == null)
            {
                return "The section sketch is not open.";
            }

            switch ((swConstrainedStatus_e)sketch.GetConstrainedStatus())
            {
                case swConstrainedStatus_e.swFullyConstrained:
                    return "The section is already fully defined.";
                case swConstrainedStatus_e.swOverConstrained:
                    return "The section is over defined.";
                case swConstrainedStatus_e.swNoSolution:
                    return "The section has no solution.";
                case swConstrainedStatus_e.swInvalidSolution:
                    return "The section has an invalid solution.";
                default:
                    return "The section is still under defined.";
            }
        }

        /// <summary>
        /// Creates the inner ring section on the Front Plane.
        /// </summary>
        public static BearingSectionSketch BuildInnerRingSection(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RadialBearingGeometry geometry)
        {
            // Follows the envelope's sequence, but CreateRingGeometry picks the inner ring shape
            // and adds a symmetry datum for ball bearings.
            string sketchName = OpenSection(model, "InnerRingProfile");
            BearingRingContour contour = CreateRingGeometry(
                model.SketchManager,
                geometry,
                true);
            ConstrainRingContour(model, contour);
            AddInnerRingDimensions(application, model, contour, geometry);
            return CloseSection(model, sketchName, null);
        }

        /// <summary>
        /// Draws the bore line, the bore corner arcs and the two sides up to the shoulder radius,
        /// and leaves the top of the section to SetInnerRingRaceway, which also fills Contour and
        /// HorizontalLines. OuterLine stays null, so the inner ring dimensions use ShoulderLine in
        /// its place.
        /// </summary>
        private static BearingRingContour CreateInnerRingContour(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RadialBearingGeometry geometry)
        {
            double cornerRadius = geometry.CornerRadius;
            double halfWidth = geometry.HalfWidth;
            double boreRadius = geometry.BoreRadius;
            double shoulderRadius = geometry.InnerRingShoulderRadius;

            SolidWorks.Interop.sldworks.SketchSegment innerLine = CreateLine(
                sketchManager,
                -halfWidth + cornerRadius,
                boreRadius,
                halfWidth - cornerRadius,
                boreRadius);

            SolidWorks.Interop.sldworks.SketchSegment[] boreArcs =
                CreateBoreCornerArcs(sketchManager, geometry);

            // The sides end at the shoulder radius with no corner arc, so the top corners stay
            // sharp.
            SolidWorks.Interop.sldworks.SketchSegment backLine = CreateLine(
                sketchManager,
                halfWidth,
                boreRadius + cornerRadius,
                halfWidth,
                shoulderRadius);

            SolidWorks.Interop.sldworks.SketchSegment frontLine = CreateLine(
                sketchManager,
                -halfWidth,
                shoulderRadius,
                -halfWidth,
                boreRadius + cornerRadius);

            BearingRingContour contour = new BearingRingContour
            {
                CornerArcs = boreArcs,
                FrontLine = frontLine,
                BackLine = backLine,
                InnerLine = innerLine
            };
            SetInnerRingRaceway(
                sketchManager,
                geometry,
                contour,
                innerLine,
                boreArcs);
            return contour;
        }

        /// <summary>
        /// For rollers, one shoulder line from back to front closes the loop. With half width 5,
        /// corner radius 1, bore 10 and shoulder 14, the loop runs: bore line, arc to (5,11), back
        /// line to (5,14), shoulder to (-5,14), front line to (-5,11), arc to (-4,10).
        /// </summary>
        private static void SetInnerRingRaceway(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RadialBearingGeometry geometry,
            BearingRingContour contour,
            SolidWorks.Interop.sldworks.SketchSegment boreLine,
            SolidWorks.Interop.sldworks.SketchSegment[] boreArcs)
        {
            if (geometry.IsBall)
            {
                SetInnerRingGroove(
                    sketchManager,
                    geometry,
                    contour,
                    boreLine,
                    boreArcs);
                return;
            }

            // Drawn from back to front so that it starts where the back line ends.
            SolidWorks.Interop.sldworks.SketchSegment shoulderLine = CreateLine(
                sketchManager,
                geometry.HalfWidth,
                geometry.InnerRingShoulderRadius,
                -geometry.HalfWidth,
                geometry.InnerRingShoulderRadius);
            contour.ShoulderLine = shoulderLine;
            contour.HorizontalLines = new[] { boreLine, shoulderLine };
            contour.Contour = new[]
            {
                boreLine, boreArcs[0], contour.BackLine, shoulderLine,
                contour.FrontLine, boreArcs[1]
            };
        }

        /// <summary>
        /// Splits the shoulder into back and front pieces joined by a groove arc centred at (0,
        /// pitch), running clockwise from (grooveHalfWidth, shoulder) to (-grooveHalfWidth,
        /// shoulder). When the shoulder lies below the pitch radius, the arc passes the point
        /// straight below the centre and so cuts toward the bore. ShoulderLine is the back piece,
        /// which carries the shoulder diameter dimension.
        /// </summary>
        private static void SetInnerRingGroove(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RadialBearingGeometry geometry,
            BearingRingContour contour,
            SolidWorks.Interop.sldworks.SketchSegment boreLine,
            SolidWorks.Interop.sldworks.SketchSegment[] boreArcs)
        {
            double halfWidth = geometry.HalfWidth;
            double shoulderRadius = geometry.InnerRingShoulderRadius;
            double grooveHalfWidth = geometry.GrooveHalfWidth;
            SolidWorks.Interop.sldworks.SketchSegment backShoulderLine =
                CreateLine(
                    sketchManager,
                    halfWidth,
                    shoulderRadius,
                    grooveHalfWidth,
                    shoulderRadius);
            SolidWorks.Interop.sldworks.SketchSegment grooveArc =
                CreateArcSegment(
                    sketchManager,
                    0.0,
                    geometry.PitchRadius,
                    grooveHalfWidth,
                    shoulderRadius,
                    -grooveHalfWidth,
                    shoulderRadius,
                    ClockwiseArc);
            SolidWorks.Interop.sldworks.SketchSegment frontShoulderLine =
                CreateLine(
                    sketchManager,
                    -grooveHalfWidth,
                    shoulderRadius,
                    -halfWidth,
                    shoulderRadius);

            contour.ShoulderLine = backShoulderLine;
            contour.OppositeShoulderLine = frontShoulderLine;
            contour.GrooveArc = grooveArc;
            contour.HorizontalLines = new[]
            {
                boreLine, backShoulderLine, frontShoulderLine
            };
            contour.Contour = new[]
            {
                boreLine, boreArcs[0], contour.BackLine, backShoulderLine,
                grooveArc, frontShoulderLine, contour.FrontLine, boreArcs[1]
            };
        }

        /// <summary>
        /// Adds the bore diameter at X 0, the shoulder diameter at X equal to the full width, the
        /// width above the shoulder by 0.3 of a wall, and the corner radius. Ball rings also get
        /// the groove-centre diameter and the groove radius. Each dimension takes the name at the
        /// matching position from GetRingDimensionNames.
        /// </summary>
        private static void AddInnerRingDimensions(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour contour,
            RadialBearingGeometry geometry)
        {
            string[] names = GetRingDimensionNames(true, geometry.IsBall);
            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                AddAxisDiameterDimension(
                    model,
                    contour,
                    contour.InnerLine,
                    geometry.BoreRadius,
                    0.0,
                    names[0]);
                AddAxisDiameterDimension(
                    model,
                    contour,
                    contour.ShoulderLine,
                    geometry.InnerRingShoulderRadius,
                    geometry.HalfWidth * 2.0,
                    names[1]);
                AddWidthDimension(
                    model,
                    contour,
                    geometry.InnerRingShoulderRadius +
                        (geometry.WallThickness * 0.3),
                    names[2]);
                AddCornerRadiusDimension(model, contour, geometry, names[3]);
                AddGrooveDimensions(model, contour, geometry, names);
            });
        }

        /// <summary>
        /// Creates the outer ring section on the Front Plane.
        /// </summary>
        public static BearingSectionSketch BuildOuterRingSection(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RadialBearingGeometry geometry)
        {
            // Mirrors the inner ring build from the outer side, using the outer line and outer
            // corner arcs, with the raceway at the outer ring shoulder radius.
            string sketchName = OpenSection(model, "OuterRingProfile");
            BearingRingContour contour = CreateRingGeometry(
                model.SketchManager,
                geometry,
                false);
            ConstrainRingContour(model, contour);
            AddOuterRingDimensions(application, model, contour, geometry);
            return CloseSection(model, sketchName, null);
        }

        /// <summary>
        /// The sides run from the shoulder radius up to one corner radius below the outer radius.
        /// InnerLine stays null.
        /// </summary>
        private static BearingRingContour CreateOuterRingContour(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RadialBearingGeometry geometry)
        {
            double cornerRadius = geometry.CornerRadius;
            double halfWidth = geometry.HalfWidth;
            double outerRadius = geometry.OuterRadius;
            double shoulderRadius = geometry.OuterRingShoulderRadius;

            SolidWorks.Interop.sldworks.SketchSegment outerLine = CreateLine(
                sketchManager,
                halfWidth - cornerRadius,
                outerRadius,
                -halfWidth + cornerRadius,
                outerRadius);

            SolidWorks.Interop.sldworks.SketchSegment[] outerArcs =
                CreateOuterCornerArcs(sketchManager, geometry);

            SolidWorks.Interop.sldworks.SketchSegment backLine = CreateLine(
                sketchManager,
                halfWidth,
                shoulderRadius,
                halfWidth,
                outerRadius - cornerRadius);

            SolidWorks.Interop.sldworks.SketchSegment frontLine = CreateLine(
                sketchManager,
                -halfWidth,
                outerRadius - cornerRadius,
                -halfWidth,
                shoulderRadius);

            BearingRingContour contour = new BearingRingContour
            {
                CornerArcs = outerArcs,
                FrontLine = frontLine,
                BackLine = backLine,
                OuterLine = outerLine
            };
            SetOuterRingRaceway(
                sketchManager,
                geometry,
                contour,
                outerLine,
                outerArcs);
            return contour;
        }

        /// <summary>
        /// The roller shoulder line is drawn front to back so its end meets the back line's start.
        /// Contour starts with it and continues through the back line, back outer arc, outer line,
        /// front outer arc and front line, which ends at the shoulder's start.
        /// </summary>
        private static void SetOuterRingRaceway(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RadialBearingGeometry geometry,
            BearingRingContour contour,
            SolidWorks.Interop.sldworks.SketchSegment outerLine,
            SolidWorks.Interop.sldworks.SketchSegment[] outerArcs)
        {
            if (geometry.IsBall)
            {
                SetOuterRingGroove(
                    sketchManager,
                    geometry,
                    contour,
                    outerLine,
                    outerArcs);
                return;
            }

            SolidWorks.Interop.sldworks.SketchSegment shoulderLine = CreateLine(
                sketchManager,
                -geometry.HalfWidth,
                geometry.OuterRingShoulderRadius,
                geometry.HalfWidth,
                geometry.OuterRingShoulderRadius);
            contour.ShoulderLine = shoulderLine;
            contour.HorizontalLines = new[] { outerLine, shoulderLine };
            contour.Contour = new[]
            {
                shoulderLine, contour.BackLine, outerArcs[0], outerLine,
                outerArcs[1], contour.FrontLine
            };
        }

        /// <summary>
        /// The groove runs clockwise about (0, pitch) from the front piece's end to the back
        /// piece's start. When the shoulder lies above the pitch radius, the arc passes the point
        /// straight above the centre and so cuts toward the outer radius. The loop starts with the
        /// front shoulder piece and wraps back to it after the front line.
        /// </summary>
        private static void SetOuterRingGroove(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RadialBearingGeometry geometry,
            BearingRingContour contour,
            SolidWorks.Interop.sldworks.SketchSegment outerLine,
            SolidWorks.Interop.sldworks.SketchSegment[] outerArcs)
        {
            double halfWidth = geometry.HalfWidth;
            double shoulderRadius = geometry.OuterRingShoulderRadius;
            double grooveHalfWidth = geometry.GrooveHalfWidth;
            SolidWorks.Interop.sldworks.SketchSegment frontShoulderLine =
                CreateLine(
                    sketchManager,
                    -halfWidth,
                    shoulderRadius,
                    -grooveHalfWidth,
                    shoulderRadius);
            SolidWorks.Interop.sldworks.SketchSegment grooveArc =
                CreateArcSegment(
                    sketchManager,
                    0.0,
                    geometry.PitchRadius,
                    -grooveHalfWidth,
                    shoulderRadius,
                    grooveHalfWidth,
                    shoulderRadius,
                    ClockwiseArc);
            SolidWorks.Interop.sldworks.SketchSegment backShoulderLine =
                CreateLine(
                    sketchManager,
                    grooveHalfWidth,
                    shoulderRadius,
                    halfWidth,
                    shoulderRadius);

            contour.ShoulderLine = backShoulderLine;
            contour.OppositeShoulderLine = frontShoulderLine;
            contour.GrooveArc = grooveArc;
            contour.HorizontalLines = new[]
            {
                outerLine, backShoulderLine, frontShoulderLine
            };
            contour.Contour = new[]
            {
                frontShoulderLine, grooveArc, backShoulderLine,
                contour.BackLine, outerArcs[0], outerLine,
                outerArcs[1], contour.FrontLine
            };
        }

        /// <summary>
        /// Placements are swapped compared with the inner ring: the outer diameter text sits at X
        /// equal to the full width and the shoulder diameter at X 0.
        /// </summary>
        private static void AddOuterRingDimensions(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour contour,
            RadialBearingGeometry geometry)
        {
            string[] names = GetRingDimensionNames(false, geometry.IsBall);
            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                AddAxisDiameterDimension(
                    model,
                    contour,
                    contour.OuterLine,
                    geometry.OuterRadius,
                    geometry.HalfWidth * 2.0,
                    names[0]);
                AddAxisDiameterDimension(
                    model,
                    contour,
                    contour.ShoulderLine,
                    geometry.OuterRingShoulderRadius,
                    0.0,
                    names[1]);
                AddWidthDimension(
                    model,
                    contour,
                    geometry.OuterRadius + (geometry.WallThickness * 0.5),
                    names[2]);
                AddCornerRadiusDimension(model, contour, geometry, names[3]);
                AddGrooveDimensions(model, contour, geometry, names);
            });
        }

        /// <summary>
        /// All drawing for a ring happens in one BuildGeometry callback. Ball rings also get the
        /// vertical datum to the pitch radius, which the groove relations and groove dimensions
        /// require. Roller rings leave SymmetryLine null, so both of those steps skip.
        /// </summary>
        private static BearingRingContour CreateRingGeometry(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RadialBearingGeometry geometry,
            bool isInnerRing)
        {
            BearingRingContour contour = null;

            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                contour = isInnerRing ?
                    CreateInnerRingContour(sketchManager, geometry) :
                    CreateOuterRingContour(sketchManager, geometry);
                contour.AxisLine = CreateAxisDatumLine(sketchManager, geometry);
                if (geometry.IsBall)
                {
                    contour.SymmetryLine = CreateSymmetryDatumLine(
                        sketchManager,
                        geometry.PitchRadius);
                }
            });

            return contour;
        }

        /// <summary>
        /// Places the groove-centre diameter at 2.6 half widths and halfway up to the pitch, and
        /// the groove radius at 1.5 groove half widths at pitch height. Half width 5, pitch 15 and
        /// groove half width 2 give (13, 7.5) and (3, 15). Indices 4 and 5 exist only in the ball
        /// name list, and roller rings return before reaching them.
        /// </summary>
        private static void AddGrooveDimensions(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour contour,
            RadialBearingGeometry geometry,
            string[] names)
        {
            if (contour.GrooveArc == null || contour.SymmetryLine == null)
            {
                return;
            }

            SolidWorks.Interop.sldworks.SketchPoint grooveCenter =
                SketchDefinitionTools.GetArcCenter(contour.GrooveArc);
            AddPointDiameterDimension(
                model,
                grooveCenter,
                contour.AxisLine,
                geometry.HalfWidth * 2.6,
                geometry.PitchRadius * 0.5,
                names[4]);
            AddRadialDimension(
                model,
                contour.GrooveArc,
                geometry.GrooveHalfWidth * 1.5,
                geometry.PitchRadius,
                names[5]);
        }

        /// <summary>
        /// Creates a closed rectangular outline on the Front Plane.
        /// </summary>
        public static BearingSectionSketch BuildOutlineSection(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RadialBearingGeometry geometry)
        {
            // A plain rectangle with no corner arcs. Its lines stay normal geometry, and its bore
            // and outer dimensions are diametric.
            string sketchName = OpenSection(model, "OutlineProfile");
            BearingRingContour contour = CreateOutlineGeometry(
                model.SketchManager,
                geometry,
                false);
            ConstrainRingContour(model, contour);
            AddOutlineDimensions(
                application,
                model,
                contour,
                geometry,
                OutlineDimensionNames,
                true);
            return CloseSection(model, sketchName, null);
        }

        private static BearingRingContour CreateOutlineGeometry(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RadialBearingGeometry geometry,
            bool isConstruction)
        {
            BearingRingContour contour = null;

            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                contour = CreateOutlineContour(
                    sketchManager,
                    geometry,
                    isConstruction);
                contour.AxisLine = CreateAxisDatumLine(sketchManager, geometry);
            });

            return contour;
        }

        /// <summary>
        /// Four lines form a corner-to-corner loop. With half width 5, bore 10 and outer 20 it runs
        /// (-5,10), (5,10), (5,20), (-5,20) and back. CornerArcs is an empty array rather than null
        /// so that the corner loops and the Length checks in the relation and dimension code run
        /// zero times instead of throwing.
        /// </summary>
        private static BearingRingContour CreateOutlineContour(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RadialBearingGeometry geometry,
            bool isConstruction)
        {
            double halfWidth = geometry.HalfWidth;
            double innerRadius = geometry.BoreRadius;
            double outerRadius = geometry.OuterRadius;

            SolidWorks.Interop.sldworks.SketchSegment innerLine = CreateLine(
                sketchManager,
                -halfWidth,
                innerRadius,
                halfWidth,
                innerRadius);

            SolidWorks.Interop.sldworks.SketchSegment backLine = CreateLine(
                sketchManager,
                halfWidth,
                innerRadius,
                halfWidth,
                outerRadius);

            SolidWorks.Interop.sldworks.SketchSegment outerLine = CreateLine(
                sketchManager,
                halfWidth,
                outerRadius,
                -halfWidth,
                outerRadius);

            SolidWorks.Interop.sldworks.SketchSegment frontLine = CreateLine(
                sketchManager,
                -halfWidth,
                outerRadius,
                -halfWidth,
                innerRadius);

            SolidWorks.Interop.sldworks.SketchSegment[] items =
            {
                innerLine, backLine, outerLine, frontLine
            };
            // When isConstruction is true, every one of the four lines becomes construction
            // geometry.
            SetConstructionGeometry(items, isConstruction);

            BearingRingContour contour = new BearingRingContour();
            contour.Contour = items;
            contour.HorizontalLines = new[] { innerLine, outerLine };
            contour.CornerArcs = new SolidWorks.Interop.sldworks.SketchSegment[0];
            contour.FrontLine = frontLine;
            contour.BackLine = backLine;
            contour.InnerLine = innerLine;
            contour.OuterLine = outerLine;
            return contour;
        }

        /// <summary>
        /// isDiametric applies to both radial dimensions. The width is always a horizontal
        /// distance.
        /// </summary>
        private static void AddOutlineDimensions(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour contour,
            RadialBearingGeometry geometry,
            string[] names,
            bool isDiametric)
        {
            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                AddAxisDimension(
                    model,
                    contour,
                    contour.InnerLine,
                    geometry.BoreRadius,
                    0.0,
                    names[0],
                    isDiametric);
                AddAxisDimension(
                    model,
                    contour,
                    contour.OuterLine,
                    geometry.OuterRadius,
                    geometry.HalfWidth * 2.0,
                    names[1],
                    isDiametric);
                AddWidthDimension(
                    model,
                    contour,
                    geometry.OuterRadius + (geometry.WallThickness * 0.5),
                    names[2]);
            });
        }

        private static void AddAxisDimension(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour contour,
            SolidWorks.Interop.sldworks.SketchSegment line,
            double radius,
            double placementX,
            string name,
            bool isDiametric)
        {
            if (isDiametric)
            {
                AddAxisDiameterDimension(
                    model,
                    contour,
                    line,
                    radius,
                    placementX,
                    name);
                return;
            }

            AddAxisRadiusDimension(model, contour, line, radius, placementX, name);
        }

        /// <summary>
        /// Creates the closed housing outline on the Front Plane.
        /// </summary>
        public static BearingSectionSketch BuildOutlineFrameSection(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RadialBearingGeometry geometry)
        {
            // Builds the same outline as BuildOutlineSection, then adds an offset of the whole
            // outline while the sketch is still open and names the offset's dimension
            // WallThickness.
            string sketchName = OpenSection(model, "HousingProfile");
            BearingRingContour outline = CreateOutlineGeometry(
                model.SketchManager,
                geometry,
                false);
            ConstrainRingContour(model, outline);
            AddOutlineDimensions(
                application,
                model,
                outline,
                geometry,
                OutlineDimensionNames,
                true);
            AddWallOffset(application, model, outline);
            return CloseSection(model, sketchName, null);
        }

        /// <summary>
        /// The offset works on the current selection, so all four outline segments are selected
        /// first, with append true so each one is kept. Afterwards the selection is cleared and the
        /// new dimension is found by its default name.
        /// </summary>
        private static void AddWallOffset(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour outline)
        {
            model.ClearSelection2(true);
            foreach (SolidWorks.Interop.sldworks.SketchSegment segment in
                outline.Contour)
            {
                SketchConstraintBuilder.SelectSegment(segment, true);
            }

            SketchPrimitiveBuilder.AddDimensions(application, () =>
            {
                SetWallOffset(model);
            });
            model.ClearSelection2(true);
            NameCreatedDimension(model, "WallThickness");
        }

        private static void SetWallOffset(
            SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            // A false return from the offset call becomes BEARINGSKETCH-008. NameCreatedDimension
            // then expects the offset to have left a default-named dimension in the sketch.
            if (!model.SketchManager.SketchOffset2(
                    -1e-05,
                    false,
                    true,
                    0,
                    0,
                    true))
            {
                throw new System.InvalidOperationException(
                    "[BEARINGSKETCH-008] Failed to offset the bearing outline wall.");
            }
        }

        /// <summary>
        /// Does nothing when isConstruction is false.
        /// </summary>
        private static void SetConstructionGeometry(
            SolidWorks.Interop.sldworks.SketchSegment[] segments,
            bool isConstruction)
        {
            if (!isConstruction)
            {
                return;
            }

            foreach (SolidWorks.Interop.sldworks.SketchSegment segment in segments)
            {
                segment.ConstructionGeometry = true;
            }
        }

        /// <summary>
        /// Creates a rectangular symbol frame on the requested plane.
        /// </summary>
        public static BearingSectionSketch BuildSymbolSection(
            SolidWorks.Interop.sldworks.SldWorks application,
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            RadialBearingGeometry geometry,
            int planeIndex,
            RadialBearingSymbolCross cross,
            string sketchName)
        {
            // Unlike the other builders, this one takes the plane index and sketch name from the
            // caller. The frame is a shrunk construction rectangle dimensioned by radius under the
            // frame names. The cross arms are drawn inside it, tied to its sides or corners, and
            // then mirrored across the axis centre line.
            string openedSketchName = OpenSection(
                model,
                planeIndex,
                sketchName);
            RadialBearingGeometry frameGeometry = GetCrossFrameGeometry(geometry);
            BearingRingContour frame = CreateOutlineGeometry(
                model.SketchManager,
                frameGeometry,
                true);
            ConstrainRingContour(model, frame);
            AddOutlineDimensions(
                application,
                model,
                frame,
                frameGeometry,
                CrossFrameDimensionNames,
                false);

            SolidWorks.Interop.sldworks.SketchSegment[] arms =
                CreateCrossArms(model.SketchManager, frameGeometry, cross);
            ConstrainCrossArms(model, frame, arms, cross);
            MirrorCrossArms(model, frame, arms);
            return CloseSection(model, openedSketchName, null);
        }

        private static RadialBearingGeometry GetCrossFrameGeometry(
            RadialBearingGeometry geometry)
        {
            // The gap comes off every side. Width 20, bore 10, outer 20 and wall 10 give a gap of
            // 1, so the frame spans radius 11 to 19 and width 18.
            double gap = CrossGapRatio *
                System.Math.Min(geometry.Width, geometry.WallThickness);
            return RadialBearingGeometry.CreateOutline(
                geometry.BoreRadius + gap,
                geometry.OuterRadius - gap,
                geometry.Width - (gap * 2.0));
        }

        /// <summary>
        /// Any cross value other than Diagonal produces the upright cross. The two-null array is
        /// replaced inside the callback.
        /// </summary>
        private static SolidWorks.Interop.sldworks.SketchSegment[] CreateCrossArms(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RadialBearingGeometry geometry,
            RadialBearingSymbolCross cross)
        {
            SolidWorks.Interop.sldworks.SketchSegment[] arms =
                new SolidWorks.Interop.sldworks.SketchSegment[2];

            SketchPrimitiveBuilder.BuildGeometry(sketchManager, () =>
            {
                if (cross == RadialBearingSymbolCross.Diagonal)
                {
                    arms = CreateDiagonalArms(sketchManager, geometry);
                    return;
                }

                arms = CreateUprightArms(sketchManager, geometry);
            });
            return arms;
        }

        /// <summary>
        /// A vertical arm at X 0 from the frame's bore line to its outer line, and a horizontal arm
        /// at the mid radius across the width. A frame from 11 to 19 with width 18 gives (0,11) to
        /// (0,19) and (-9,15) to (9,15).
        /// </summary>
        private static SolidWorks.Interop.sldworks.SketchSegment[] CreateUprightArms(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RadialBearingGeometry geometry)
        {
            double halfWidth = geometry.HalfWidth;
            double middleRadius =
                (geometry.BoreRadius + geometry.OuterRadius) / 2.0;
            return new[]
            {
                CreateLine(
                    sketchManager,
                    0.0,
                    geometry.BoreRadius,
                    0.0,
                    geometry.OuterRadius),
                CreateLine(
                    sketchManager,
                    -halfWidth,
                    middleRadius,
                    halfWidth,
                    middleRadius)
            };
        }

        /// <summary>
        /// One arm runs from the front-bore corner to the back-outer corner, the other from the
        /// front-outer corner to the back-bore corner.
        /// </summary>
        private static SolidWorks.Interop.sldworks.SketchSegment[] CreateDiagonalArms(
            SolidWorks.Interop.sldworks.SketchManager sketchManager,
            RadialBearingGeometry geometry)
        {
            double halfWidth = geometry.HalfWidth;
            double innerRadius = geometry.BoreRadius;
            double outerRadius = geometry.OuterRadius;
            return new[]
            {
                CreateLine(
                    sketchManager,
                    -halfWidth,
                    innerRadius,
                    halfWidth,
                    outerRadius),
                CreateLine(
                    sketchManager,
                    -halfWidth,
                    outerRadius,
                    halfWidth,
                    innerRadius)
            };
        }

        /// <summary>
        /// Upright arms get their ends on the midpoints of opposite frame sides: the vertical arm
        /// on the bore and outer lines, the horizontal arm on the front and back lines.
        /// </summary>
        private static void ConstrainCrossArms(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour frame,
            SolidWorks.Interop.sldworks.SketchSegment[] arms,
            RadialBearingSymbolCross cross)
        {
            if (cross == RadialBearingSymbolCross.Diagonal)
            {
                ConstrainDiagonalArms(model, frame, arms);
                return;
            }

            ConstrainArmToSideMiddles(
                model,
                arms[0],
                frame.InnerLine,
                frame.OuterLine);
            ConstrainArmToSideMiddles(
                model,
                arms[1],
                frame.FrontLine,
                frame.BackLine);
        }

        private static void ConstrainArmToSideMiddles(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchSegment arm,
            SolidWorks.Interop.sldworks.SketchSegment startSide,
            SolidWorks.Interop.sldworks.SketchSegment endSide)
        {
            SketchDefinitionTools.AddMidpointRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(arm, true),
                startSide);
            SketchDefinitionTools.AddMidpointRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(arm, false),
                endSide);
        }

        /// <summary>
        /// Each diagonal arm's ends are made coincident with end points of the frame's bore and
        /// outer lines, the corners the arm was drawn through.
        /// </summary>
        private static void ConstrainDiagonalArms(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour frame,
            SolidWorks.Interop.sldworks.SketchSegment[] arms)
        {
            ConstrainArmToCorners(
                model,
                arms[0],
                SketchConstraintBuilder.GetSegmentPoint(frame.InnerLine, true),
                SketchConstraintBuilder.GetSegmentPoint(frame.OuterLine, true));
            ConstrainArmToCorners(
                model,
                arms[1],
                SketchConstraintBuilder.GetSegmentPoint(frame.OuterLine, false),
                SketchConstraintBuilder.GetSegmentPoint(frame.InnerLine, false));
        }

        private static void ConstrainArmToCorners(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            SolidWorks.Interop.sldworks.SketchSegment arm,
            SolidWorks.Interop.sldworks.SketchPoint startCorner,
            SolidWorks.Interop.sldworks.SketchPoint endCorner)
        {
            SketchConstraintBuilder.AddCoincidentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(arm, true),
                startCorner);
            SketchConstraintBuilder.AddCoincidentRelation(
                model,
                SketchConstraintBuilder.GetSegmentPoint(arm, false),
                endCorner);
        }

        /// <summary>
        /// Both arms are selected first and the axis centre line last, then the sketch is mirrored.
        /// The copies land on the other side of the sketch X axis.
        /// </summary>
        private static void MirrorCrossArms(
            SolidWorks.Interop.sldworks.ModelDoc2 model,
            BearingRingContour frame,
            SolidWorks.Interop.sldworks.SketchSegment[] arms)
        {
            model.ClearSelection2(true);
            foreach (SolidWorks.Interop.sldworks.SketchSegment arm in arms)
            {
                SketchConstraintBuilder.SelectSegment(arm, true);
            }

            SketchConstraintBuilder.SelectSegment(frame.AxisLine, true);
            model.SketchMirror();
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Holds one section's segments, shared by the geometry, relation and dimension steps.
        /// Contour must list segments in walking order, each ending where the next begins. Members
        /// a shape does not have stay null, and GrooveArc, SymmetryLine and OppositeShoulderLine
        /// are checked for null before use.
        /// </summary>
        private sealed class BearingRingContour
        {
            public SolidWorks.Interop.sldworks.SketchSegment[] Contour { get; set; }
            public SolidWorks.Interop.sldworks.SketchSegment[] HorizontalLines
            { get; set; }
            /// <summary>
            /// Empty rather than null for outlines, because several loops and Length checks read it
            /// without a null check.
            /// </summary>
            public SolidWorks.Interop.sldworks.SketchSegment[] CornerArcs { get; set; }
            public SolidWorks.Interop.sldworks.SketchSegment FrontLine { get; set; }
            public SolidWorks.Interop.sldworks.SketchSegment BackLine { get; set; }
            public SolidWorks.Interop.sldworks.SketchSegment InnerLine { get; set; }
            public SolidWorks.Interop.sldworks.SketchSegment OuterLine { get; set; }

            /// <summary>
            /// For ball rings this is the back shoulder piece, the one the shoulder diameter
            /// dimension is attached to.
            /// </summary>
            public SolidWorks.Interop.sldworks.SketchSegment ShoulderLine
            { get; set; }
            public SolidWorks.Interop.sldworks.SketchSegment
                OppositeShoulderLine
            { get; set; }
            public SolidWorks.Interop.sldworks.SketchSegment GrooveArc { get; set; }

            /// <summary>
            /// Set by each of the three geometry builders. The width symmetry, the axis dimensions
            /// and the mirror step all rely on it.
            /// </summary>
            public SolidWorks.Interop.sldworks.SketchSegment AxisLine { get; set; }

            public SolidWorks.Interop.sldworks.SketchSegment SymmetryLine
            {
                get;
                set;
            }
        }
    }
}
