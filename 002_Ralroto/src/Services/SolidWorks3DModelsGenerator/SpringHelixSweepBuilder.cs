/*
 * Builds a spring's coiled body in SolidWorks one helix segment at a time. For each segment,
 * CreateHelix sketches a circle at the mean radius and ties its centre to the control sketch. It
 * then turns that sketch into a helix and links the helix diameter to the control profile.
 * SweepSection then sketches the wire section, links its sizes and sweeps it along that helix.
 * Once all helices exist, LinkHelixHeights and LinkActiveCoils bind each helix height and the
 * active segment's turn count to equations. Nearly every step works through the SolidWorks
 * selection set, so the helpers clear it, select exactly what the next command needs, and clear it
 * again.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using System;
    using System.Collections.Generic;
    using global::SolidWorks.Interop.sldworks;

    internal sealed class SpringHelixSweepBuilder
    {
        /// <summary>
        /// Used as the wrap-around period when the start angle passed to the helix is computed.
        /// </summary>
        private const double FullTurn = 2 * Math.PI;
        /// <summary>
        /// Added to every segment start angle before the helix is inserted.
        /// </summary>
        private const double QuarterTurn = Math.PI / 2;
        /// <summary>
        /// Selection mark given to the helix when it is picked as the sweep path. The section
        /// sketch carries mark 1, so the sweep can tell the profile from the path.
        /// </summary>
        private const int SweepPathMark = 4;
        /// <summary>
        /// Position in a helix's dimension list where the height was last found, or -1 if none has
        /// been found yet. LinkHelixHeights resets it, and GetHeightDimension falls back to it when
        /// matching by value fails.
        /// </summary>
        private int heightDimensionIndex = -1;

        /// <summary>
        /// Needs the plane and the control sketch to exist already. The circle centre is made
        /// coincident with the control point at (segment.StartX, 0), so the helix follows the
        /// control sketch. The base sketch is renamed and its diameter is linked before the helix
        /// feature is returned.
        /// </summary>
        public Feature CreateHelix(SldWorks application, ModelDoc2 model, SpringGeometry geometry, SpringHelixSegment segment, Feature plane,
            Feature controlSketch, int segmentIndex)
        {
            // Filled inside the dimension delegate below and read only after the delegate has run,
            // so it lives in a captured local.
            object diameter = null;
            SpringControlSketchBuilder.OpenSketchOnPlane(model, plane);
            var circle = SketchPrimitiveBuilder.CreateCircle(model.SketchManager, 0, 0, geometry.MeanRadius);
            AnchorHelixCircle(model, circle, controlSketch, segment.StartX);

            SketchPrimitiveBuilder.AddDimensions(application, delegate
            {
                diameter = AddHelixDiameterDimension(model, circle, geometry);
            });

            // The trace uses the final per-segment sketch name, although that name is only given
            // to the feature later, in LinkHelixDiameter.
            SketchDefinitionTools.TraceIncompleteDefinition(model, SpringFeatureNames.GetHelixSketch(segmentIndex));
            // Closing the sketch makes it a feature, so the following GetLastFeatureAdded returns
            // the sketch, which is then selected alone for the helix command.
            model.SketchManager.InsertSketch(true);
            var helixBase = SelectLastFeature(model, "[SPRINGSWEEP-001] Failed to select the helix base sketch.");

            InsertHelix(model, geometry, segment);
            // Read right after the insertion. A null value means the helix command added no
            // feature.
            var helix = model.Extension.GetLastFeatureAdded();

            if (helix == null)
            {
                throw new InvalidOperationException("[SPRINGSWEEP-002] Failed to create the spring helix.");
            }

            model.ClearSelection2(true);
            LinkHelixDiameter(model, helixBase, diameter, segmentIndex);
            return helix;
        }

        /// <summary>
        /// Places the dimension text at 1.4 times the outer radius along Y. For example, an outer
        /// radius of 10 puts the text at y = 14.
        /// </summary>
        private static object AddHelixDiameterDimension(ModelDoc2 model, SketchSegment circle, SpringGeometry geometry)
        {
            model.ClearSelection2(true);

            // Select4 with false replaces the selection, so the dimension command sees only this
            // circle.
            if (!circle.Select4(false, null))
            {
                throw new InvalidOperationException("[SPRINGSWEEP-022] Failed to select the helix base circle for dimensioning.");
            }

            var dimension = model.AddDiameterDimension2(0, geometry.OuterRadius * 1.4, 0);

            if (dimension == null)
            {
                throw new InvalidOperationException("[SPRINGSWEEP-023] Failed to add the helix diameter dimension.");
            }

            model.ClearSelection2(true);
            return dimension;
        }

        /// <summary>
        /// Renames the base sketch first, because the link call is given that new name. The
        /// sketch's diameter is then driven by the D_m reference in the ControlProfile.
        /// </summary>
        private static void LinkHelixDiameter(ModelDoc2 model, Feature baseSketch, object diameter, int segmentIndex)
        {
            string sketchFeatureName = SpringFeatureNames.GetHelixSketch(segmentIndex);
            SpringEquationLinker.SetFeatureName(model, baseSketch, sketchFeatureName);
            SpringEquationLinker.LinkDimension(model, SpringEquationLinker.GetDimension(diameter), "D_m", sketchFeatureName,
                SpringFeatureNames.GetReference("D_m", "ControlProfile"));
        }

        /// <summary>
        /// The helices list must be indexed like geometry.Segments. The reset keeps a remembered
        /// index from an earlier pass from being used as a fallback here.
        /// </summary>
        public void LinkHelixHeights(ModelDoc2 model, SpringGeometry geometry, IList<Feature> helices)
        {
            heightDimensionIndex = -1;

            foreach (int index in GetLinkOrder(geometry))
            {
                LinkHelixHeight(model, helices[index], geometry.Segments[index], index);
            }
        }

        /// <summary>
        /// Only the active segment's revolution count gets an equation. With ClosedCoils 2, the
        /// expression is the n_t reference minus 2. With ClosedCoils 0 or below, it is the n_t
        /// reference alone.
        /// </summary>
        public void LinkActiveCoils(ModelDoc2 model, SpringGeometry geometry, IList<Feature> helices)
        {
            int active = geometry.ActiveSegmentIndex;
            SpringEquationLinker.LinkDimension(model, GetCoilsDimension(helices[active], geometry.Segments[active].Revolutions), "n",
                SpringFeatureNames.GetHelix(active), GetActiveCoilsExpression(geometry));
        }

        private static string GetActiveCoilsExpression(SpringGeometry geometry)
        {
            string total = SpringFeatureNames.GetReference("n_t", "ControlProfile");

            if (geometry.ClosedCoils <= 0)
            {
                return total;
            }

            // Invariant culture with at most six decimals keeps a dot in the equation text. For
            // example, 1.5 stays "1.5" and 2 becomes "2".
            return total + " - " + geometry.ClosedCoils.ToString("0.######", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Tries GetUniqueValueIndex first and then GetDrivingValueIndex, each with the expected
        /// revolution count; a negative index means no match. If both fail, the exception lists
        /// every dimension of the helix.
        /// </summary>
        private static Dimension GetCoilsDimension(Feature helix, double revolutions)
        {
            var dimensions = SpringEquationLinker.GetDimensions(helix);
            int index = SpringEquationLinker.GetUniqueValueIndex(dimensions, revolutions);

            if (index < 0)
            {
                index = SpringEquationLinker.GetDrivingValueIndex(dimensions, revolutions);
            }

            if (index < 0)
            {
                throw new InvalidOperationException("[SPRINGSWEEP-024] Could not identify the helix revolution dimension among: " +
                    SpringEquationLinker.Describe(dimensions) + ".");
            }

            return dimensions[index];
        }

        /// <summary>
        /// Returns segment indices with each segment within 1e-9 of one revolution moved to the
        /// end, keeping the original order inside each group. For example, revolutions [3, 1, 5, 1]
        /// give [0, 2, 1, 3]. Linking the other segments first lets heightDimensionIndex be
        /// recorded before the one-turn helices need it as a fallback.
        /// </summary>
        private static IList<int> GetLinkOrder(SpringGeometry geometry)
        {
            var others = new List<int>();
            var onePitch = new List<int>();

            for (int index = 0; index < geometry.Segments.Count; index++)
            {
                if (Math.Abs(geometry.Segments[index].Revolutions - 1) < 0.000000001)
                {
                    onePitch.Add(index);
                }
                else
                {
                    others.Add(index);
                }
            }

            others.AddRange(onePitch);
            return others;
        }

        /// <summary>
        /// Renames the helix first, because the link call names it. The height is then driven by
        /// the gap between two consecutive stations; for example, segment 0 gets station 1 minus
        /// station 0.
        /// </summary>
        private void LinkHelixHeight(ModelDoc2 model, Feature helix, SpringHelixSegment segment, int segmentIndex)
        {
            SpringEquationLinker.SetFeatureName(model, helix, SpringFeatureNames.GetHelix(segmentIndex));
            SpringEquationLinker.LinkDimension(model, GetHeightDimension(helix, segment.Length), "Height", SpringFeatureNames.GetHelix(segmentIndex),
                SpringFeatureNames.GetStationReference(segmentIndex + 1) + " - " + SpringFeatureNames.GetStationReference(segmentIndex));
        }

        /// <summary>
        /// Matches by value the same way as the coil lookup, then falls back to the index stored
        /// from an earlier helix. The range check guards that stored index against a helix with
        /// fewer dimensions. Any index that is used is stored for the next helix.
        /// </summary>
        private Dimension GetHeightDimension(Feature helix, double height)
        {
            var dimensions = SpringEquationLinker.GetDimensions(helix);
            int index = SpringEquationLinker.GetUniqueValueIndex(dimensions, height);

            if (index < 0)
            {
                index = SpringEquationLinker.GetDrivingValueIndex(dimensions, height);
            }

            if (index < 0)
            {
                index = heightDimensionIndex;
            }

            if (index < 0 || index >= dimensions.Count)
            {
                throw new InvalidOperationException("[SPRINGSWEEP-020] Could not identify the helix height dimension among: " +
                    SpringEquationLinker.Describe(dimensions) + ".");
            }

            heightDimensionIndex = index;
            return dimensions[index];
        }

        private static void InsertHelix(ModelDoc2 model, SpringGeometry geometry, SpringHelixSegment segment)
        {
            // Adds a quarter turn and wraps the result with the remainder operator. A start angle
            // of π gives 3π/2, and 2π gives π/2. The remainder keeps the sign, so -π gives -π/2.
            double startAngle = (QuarterTurn + segment.StartAngle) % FullTurn;
            // Passes IsRightHand as the turning direction and the segment's length and revolution
            // count as the helix size. The pitch and taper arguments are zero.
            model.InsertHelix(false, geometry.IsRightHand, false, false, 1, segment.Length, 0, segment.Revolutions, 0, startAngle);
        }

        /// <summary>
        /// Casts the circle to SketchArc to reach its centre point. A segment that is not an arc,
        /// or has no centre point, throws here.
        /// </summary>
        private static void AnchorHelixCircle(ModelDoc2 model, SketchSegment circle, Feature controlSketch, double startX)
        {
            var arc = circle as SketchArc;
            var center = arc == null ? null : arc.GetCenterPoint2() as SketchPoint;

            if (center == null)
            {
                throw new InvalidOperationException("[SPRINGSWEEP-003] Failed to resolve the helix circle center point.");
            }

            AddCoincidence(model, center, controlSketch, startX, 0);
        }

        /// <summary>
        /// Selects the point, then appends the control sketch point at (x, y) so that both are
        /// selected when the coincident relation is added.
        /// </summary>
        private static void AddCoincidence(ModelDoc2 model, SketchPoint point, Feature controlSketch, double x, double y)
        {
            model.ClearSelection2(true);

            if (!point.Select4(false, null))
            {
                throw new InvalidOperationException("[SPRINGSWEEP-005] Failed to select a sketch point for the coincident relation.");
            }

            SpringControlSketchBuilder.SelectControlPoint(controlSketch, x, y, true);
            model.SketchAddConstraints("sgCOINCIDENT");
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Expects the helix that CreateHelix built for the same segment. The sketch's dimensions
        /// are gathered while sketching and linked to the control profile. Then the sketch is
        /// selected as the profile and the helix appended as the path. Finally the sweep is
        /// inserted and renamed.
        /// </summary>
        public void SweepSection(SldWorks application, ModelDoc2 model, SpringGeometry geometry, SpringHelixSegment segment, Feature helix,
            Feature controlSketch, int segmentIndex)
        {
            var dimensions = new List<object>();
            var sectionSketch = CreateSectionSketch(application, model, geometry, segment, controlSketch, dimensions,
                SpringFeatureNames.GetSection(segmentIndex));
            LinkSectionDimensions(model, geometry, sectionSketch, dimensions, segmentIndex);
            model.ClearSelection2(true);

            // Select2 with false starts a new selection. The helix is appended to it next, so this
            // step has to come first.
            if (!sectionSketch.Select2(false, 1))
            {
                throw new InvalidOperationException("[SPRINGSWEEP-006] Failed to select the spring section sketch.");
            }

            SelectHelixPath(model, helix, SweepPathMark);
            var sweep = InsertSweep(model, segmentIndex);

            if (sweep == null)
            {
                throw new InvalidOperationException("[SPRINGSWEEP-007] Failed to sweep the spring section along the helix.");
            }

            model.ClearSelection2(true);
            SpringEquationLinker.SetFeatureName(model, sweep, SpringFeatureNames.GetSweep(segmentIndex));
        }

        private static Feature InsertSweep(ModelDoc2 model, int segmentIndex)
        {
            // The last sweep argument is 0 for the first segment and 2 for every later one; no
            // other argument depends on the segment.
            int offset = segmentIndex == 0 ? 0 : 2;

            return model.FeatureManager.InsertProtrusionSwept4(
                false,
                false,
                0,
                false,
                false,
                0,
                0,
                false,
                0,
                0,
                0,
                0,
                true,
                true,
                true,
                0,
                true,
                false,
                0,
                offset);
        }

        /// <summary>
        /// Any section value other than Round builds the rectangular profile. The profile helpers
        /// fill dimensions in the order LinkSectionDimensions pairs with its symbols.
        /// </summary>
        private static Feature CreateSectionSketch(SldWorks application, ModelDoc2 model, SpringGeometry geometry, SpringHelixSegment segment,
            Feature controlSketch, List<object> dimensions, string sketchName)
        {
            SpringControlSketchBuilder.OpenSketchOnAxisPlane(model);

            if (geometry.Section == SpringSectionShape.Round)
            {
                CreateRoundSection(application, model, geometry, segment, controlSketch, dimensions);
            }
            else
            {
                CreateRectangularSection(application, model, geometry, segment, controlSketch, dimensions);
            }

            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            model.SketchManager.InsertSketch(true);
            var sectionSketch = model.Extension.GetLastFeatureAdded();

            if (sectionSketch == null)
            {
                throw new InvalidOperationException("[SPRINGSWEEP-009] Failed to resolve the spring section sketch.");
            }

            return sectionSketch;
        }

        private static void CreateRoundSection(SldWorks application, ModelDoc2 model, SpringGeometry geometry, SpringHelixSegment segment,
            Feature controlSketch, List<object> dimensions)
        {
            // Centres the wire circle at (StartX, ±MeanRadius), with the sign taken from
            // GetSectionCenterY, and uses half the axial size as radius; for example, an axial
            // size of 2 gives radius 1.
            var circle = SketchPrimitiveBuilder.CreateCircle(model.SketchManager, segment.StartX, GetSectionCenterY(geometry, segment),
                geometry.AxialSize / 2);
            var arc = circle as SketchArc;
            var center = arc == null ? null : arc.GetCenterPoint2() as SketchPoint;

            if (center == null)
            {
                throw new InvalidOperationException("[SPRINGSWEEP-010] Failed to resolve the wire section center point.");
            }

            AnchorSectionCenter(model, center, controlSketch, geometry, segment);
            SketchPrimitiveBuilder.AddDimensions(application, delegate
            {
                dimensions.Add(AddDiameterDimension(model, circle, geometry));
            });
        }

        /// <summary>
        /// Forces the rectangle's sides horizontal and vertical, adds a centre point held by
        /// diagonals and anchors that point to the control sketch. Width and then height are
        /// dimensioned last.
        /// </summary>
        private static void CreateRectangularSection(SldWorks application, ModelDoc2 model, SpringGeometry geometry, SpringHelixSegment segment,
            Feature controlSketch, List<object> dimensions)
        {
            var rectangle = SketchPrimitiveBuilder.CreateRectangle(model.SketchManager, segment.StartX,
                GetSectionCenterY(geometry, segment), geometry.AxialSize, geometry.RadialSize);
            ConstrainRectangleSides(model, rectangle);
            var center = CreateRectangleCenter(model, geometry, segment, rectangle);
            AnchorSectionCenter(model, center, controlSketch, geometry, segment);
            SketchPrimitiveBuilder.AddDimensions(application, delegate
            {
                dimensions.AddRange(AddRectangleDimensions(model, rectangle, geometry));
            });
        }

        private static void ConstrainRectangleSides(ModelDoc2 model, RectangleSketch rectangle)
        {
            SpringControlSketchBuilder.ConnectRectangleCorners(model, rectangle);

            foreach (var side in rectangle.HorizontalSides)
            {
                SketchConstraintBuilder.AddSegmentRelation(model, side, "sgHORIZONTAL2D");
            }

            foreach (var side in rectangle.VerticalSides)
            {
                SketchConstraintBuilder.AddSegmentRelation(model, side, "sgVERTICAL2D");
            }
        }

        /// <summary>
        /// Draws the diagonals corner to corner around (StartX, centre Y), rising from lower-left
        /// to upper-right and falling from upper-left to lower-right, with a point at the centre.
        /// They are created inside BuildGeometry, so the captured locals are null-checked
        /// afterwards.
        /// </summary>
        private static SketchPoint CreateRectangleCenter(ModelDoc2 model, SpringGeometry geometry, SpringHelixSegment segment,
            RectangleSketch rectangle)
        {
            double halfWidth = geometry.AxialSize / 2;
            double halfHeight = geometry.RadialSize / 2;
            double centerX = segment.StartX;
            double centerY = GetSectionCenterY(geometry, segment);
            SketchPoint center = null;
            SketchSegment rising = null;
            SketchSegment falling = null;

            SketchPrimitiveBuilder.BuildGeometry(model.SketchManager, delegate
            {
                rising = model.SketchManager.CreateCenterLine(centerX - halfWidth, centerY - halfHeight, 0, centerX + halfWidth,
                    centerY + halfHeight, 0);
                falling = model.SketchManager.CreateCenterLine(centerX - halfWidth, centerY + halfHeight, 0, centerX + halfWidth,
                    centerY - halfHeight, 0);
                center = model.SketchManager.CreatePoint(centerX, centerY, 0);
            });

            AnchorDiagonals(model, rectangle, rising, falling, center);
            return center;
        }

        private static void AnchorDiagonals(ModelDoc2 model, RectangleSketch rectangle, SketchSegment rising, SketchSegment falling,
            SketchPoint center)
        {
            if (rising == null || falling == null || center == null)
            {
                throw new InvalidOperationException("[SPRINGSWEEP-011] Failed to create the rectangular section diagonals.");
            }

            // Making each diagonal end coincident with one horizontal and one vertical side pins
            // it to the corner where those sides meet. Putting the centre on both diagonals then
            // holds it at the rectangle's centre.
            AnchorDiagonalCorners(model, rising, rectangle.HorizontalSides[0], rectangle.VerticalSides[1],
                rectangle.HorizontalSides[1], rectangle.VerticalSides[0]);
            AnchorDiagonalCorners(model, falling, rectangle.HorizontalSides[1], rectangle.VerticalSides[1],
                rectangle.HorizontalSides[0], rectangle.VerticalSides[0]);
            AddPointOnSegment(model, center, rising);
            AddPointOnSegment(model, center, falling);
        }

        private static void AnchorDiagonalCorners(ModelDoc2 model, SketchSegment diagonal, SketchSegment startHorizontal,
            SketchSegment startVertical, SketchSegment endHorizontal, SketchSegment endVertical)
        {
            var line = diagonal as SketchLine;
            var startPoint = line == null ? null : line.GetStartPoint2() as SketchPoint;
            var endPoint = line == null ? null : line.GetEndPoint2() as SketchPoint;

            if (startPoint == null || endPoint == null)
            {
                throw new InvalidOperationException("[SPRINGSWEEP-012] Failed to resolve the section diagonal end points.");
            }

            AddPointOnSegment(model, startPoint, startHorizontal);
            AddPointOnSegment(model, startPoint, startVertical);
            AddPointOnSegment(model, endPoint, endHorizontal);
            AddPointOnSegment(model, endPoint, endVertical);
        }

        /// <summary>
        /// Selects the point first and appends the segment, since the coincident relation needs
        /// both.
        /// </summary>
        private static void AddPointOnSegment(ModelDoc2 model, SketchPoint point, SketchSegment segment)
        {
            model.ClearSelection2(true);

            if (!point.Select4(false, null) || !segment.Select4(true, null))
            {
                throw new InvalidOperationException("[SPRINGSWEEP-013] Failed to select a section point and segment.");
            }

            model.SketchAddConstraints("sgCOINCIDENT");
            model.ClearSelection2(true);
        }

        /// <summary>
        /// Picks the side of the axis from the sign of the start angle's cosine. An angle of 0
        /// gives +MeanRadius and π gives -MeanRadius. π/2 also gives +MeanRadius, because its
        /// computed cosine is a tiny positive number.
        /// </summary>
        private static double GetSectionCenterY(SpringGeometry geometry, SpringHelixSegment segment)
        {
            return Math.Cos(segment.StartAngle) >= 0 ? geometry.MeanRadius : -geometry.MeanRadius;
        }

        /// <summary>
        /// Ties the section centre to the control point at the same (StartX, ±MeanRadius) used to
        /// draw it.
        /// </summary>
        private static void AnchorSectionCenter(ModelDoc2 model, SketchPoint center, Feature controlSketch, SpringGeometry geometry,
            SpringHelixSegment segment)
        {
            model.ClearSelection2(true);

            if (!center.Select4(false, null))
            {
                throw new InvalidOperationException("[SPRINGSWEEP-014] Failed to select the wire section center point.");
            }

            SpringControlSketchBuilder.SelectControlPoint(controlSketch, segment.StartX, GetSectionCenterY(geometry, segment), true);
            model.SketchAddConstraints("sgCOINCIDENT");
            model.ClearSelection2(true);
        }

        private static void LinkSectionDimensions(ModelDoc2 model, SpringGeometry geometry, Feature sectionSketch, IList<object> dimensions,
            int segmentIndex)
        {
            string sketchFeatureName = SpringFeatureNames.GetSection(segmentIndex);
            SpringEquationLinker.SetFeatureName(model, sectionSketch, sketchFeatureName);
            // A round section links one dimension as d. A rectangular section links two, b then h,
            // matching the order the dimensions were added: width, then thickness.
            string[] symbols = geometry.Section == SpringSectionShape.Round ? new[] { "d" } : new[] { "b", "h" };

            // A count mismatch would pair a symbol with the wrong dimension, so the method throws
            // instead.
            if (dimensions.Count != symbols.Length)
            {
                throw new InvalidOperationException("[SPRINGSWEEP-021] Unexpected number of section dimensions.");
            }

            for (int index = 0; index < symbols.Length; index++)
            {
                SpringEquationLinker.LinkDimension(model, SpringEquationLinker.GetDimension(dimensions[index]),
                    SpringFeatureNames.GetSectionDimension(symbols[index]), sketchFeatureName,
                    SpringFeatureNames.GetReference(symbols[index], "ControlProfile"));
            }
        }

        private static object AddDiameterDimension(ModelDoc2 model, SketchSegment circle, SpringGeometry geometry)
        {
            model.ClearSelection2(true);
            if (!circle.Select4(false, null))
            {
                throw new InvalidOperationException("[SPRINGSWEEP-015] Failed to select the wire section circle.");
            }

            // Places the text at 1.6 times the outer radius along Y, while the helix diameter uses
            // 1.4.
            object dimension = model.AddDiameterDimension2(0, geometry.OuterRadius * 1.6, 0);
            if (dimension == null)
            {
                throw new InvalidOperationException("[SPRINGSWEEP-016] Failed to add the wire diameter dimension.");
            }
            model.ClearSelection2(true);
            return dimension;
        }

        /// <summary>
        /// Dimensioning the two vertical sides horizontally measures the width. Dimensioning the
        /// two horizontal sides vertically measures the thickness. Both texts go at 1.6 times the
        /// outer radius along Y.
        /// </summary>
        private static object[] AddRectangleDimensions(ModelDoc2 model, RectangleSketch rectangle, SpringGeometry geometry)
        {
            SelectSidePair(model, rectangle.VerticalSides);
            object width = model.AddHorizontalDimension2(0, geometry.OuterRadius * 1.6, 0);

            if (width == null)
            {
                throw new InvalidOperationException("[SPRINGSWEEP-017] Failed to add the section width dimension.");
            }

            SelectSidePair(model, rectangle.HorizontalSides);
            object height = model.AddVerticalDimension2(0, geometry.OuterRadius * 1.6, 0);

            if (height == null)
            {
                throw new InvalidOperationException("[SPRINGSWEEP-018] Failed to add the section thickness dimension.");
            }

            model.ClearSelection2(true);
            return new[] { width, height };
        }

        private static void SelectSidePair(ModelDoc2 model, SketchSegment[] sides)
        {
            model.ClearSelection2(true);

            // Needs at least two sides: the first replaces the selection and the second is
            // appended.
            if (!sides[0].Select4(false, null) || !sides[1].Select4(true, null))
            {
                throw new InvalidOperationException("[SPRINGSWEEP-019] Failed to select opposite section sides.");
            }
        }

        /// <summary>
        /// Selects the newest feature without appending, so it is the only selection for the next
        /// command. The caller's message is thrown if it is missing or cannot be selected.
        /// </summary>
        private static Feature SelectLastFeature(ModelDoc2 model, string errorMessage)
        {
            var feature = model.Extension.GetLastFeatureAdded();
            model.ClearSelection2(true);

            if (feature == null || !feature.Select2(false, 0))
            {
                throw new InvalidOperationException(errorMessage);
            }

            return feature;
        }

        private static void SelectHelixPath(ModelDoc2 model, Feature helix, int mark)
        {
            // Appends the helix, found by name as a reference curve, to the current selection with
            // the given mark.
            if (!model.Extension.SelectByID2(helix.Name, "REFERENCECURVES", 0, 0, 0, true, mark, null, 0))
            {
                throw new InvalidOperationException("[SPRINGSWEEP-008] Failed to select the spring helix curve.");
            }
        }
    }
}
