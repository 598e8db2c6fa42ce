/*
 * Turns a plain washer into a lock washer by cutting an inclined slot through it.
 * GenerateLockWasher first builds the washer through WasherModelGenerator, then GetSlot reads and
 * checks the slot size and angle from the product parameters. CutInclinedSlot sketches a
 * parallelogram on reference plane 1 and cuts it through all. LockWasherSlotConstraints adds
 * relations and named dimensions to that sketch so it can be edited later. LockWasherSlot carries
 * the slot values in meters and radians between these steps.
 */
using System;
using System.Globalization;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class LockWasherModelGenerator
    {
        private const double DefaultSlotAngleDegrees = 15.0;
        private const double DefaultSlotWidthFactor = 0.3;
        /// <summary>
        /// The slot sketch is made this many times taller than the washer thickness; a 2 mm washer
        /// gives a 6 mm tall profile.
        /// </summary>
        private const double SlotToolHeightFactor = 3.0;
        private const int SlotSketchPlaneIndex = 1;

        private readonly WasherModelGenerator washerGenerator = new WasherModelGenerator();

        public ModelDoc2 GenerateLockWasher(SldWorks application, StandardProductParameters parameters)
        {
            // The washer must already exist because the slot is cut into its body.
            ModelDoc2 model = washerGenerator.GenerateWasher(application, parameters);
            // Slot values are read and checked after the washer is built, so bad slot input throws
            // only after GenerateWasher has run.
            LockWasherSlot slot = GetSlot(parameters);

            CutInclinedSlot(application, model, slot);
            model.ViewZoomtofit2();
            return model;
        }

        private static void CutInclinedSlot(SldWorks application, ModelDoc2 model, LockWasherSlot slot)
        {
            Feature profile = SketchSlotProfile(application, model, slot);
            // The sketch is closed before the cut, so the cut feature is built from the selected
            // sketch feature.
            SelectSlotProfile(model, profile);

            Feature cut = CreateThroughCut(model);
            // FeatureCut4 gives null when SolidWorks cannot make the cut, for example when the
            // profile does not reach the washer body.
            if (cut == null)
            {
                throw new InvalidOperationException("[LOCKWASHGEN-013] Failed to cut the lock washer slot.");
            }
            SketchDefinitionTools.SetFeatureName(model, cut, "SlotCut");
        }

        private static Feature SketchSlotProfile(
            SldWorks application,
            ModelDoc2 model,
            LockWasherSlot slot)
        {
            // Plane index 1 is passed to ReferencePlaneSelector; the sketch opens on whatever
            // plane it returns, and a missing plane throws before any sketch is opened.
            SelectReferencePlane(model, SlotSketchPlaneIndex);

            SketchManager sketchManager = model.SketchManager;
            sketchManager.InsertSketch(true);
            if (sketchManager.ActiveSketch == null)
            {
                throw new InvalidOperationException("[LOCKWASHGEN-010] Failed to open the lock washer slot sketch.");
            }
            string sketchName = SketchDefinitionTools.SetActiveSketchName(model, "SlotProfile");

            SketchSegment[] sides = null;
            // BuildGeometry receives the line creation as a delegate, so sides is assigned inside
            // that call and is still null before it runs.
            SketchPrimitiveBuilder.BuildGeometry(
                sketchManager,
                delegate { sides = CreateSlotProfile(sketchManager, slot); });
            LockWasherSlotConstraints.ConstrainSlot(application, model, sides, slot);
            SketchDefinitionTools.TraceIncompleteDefinition(model, sketchName);
            // Calling InsertSketch again closes the active sketch, which then becomes the newest
            // feature that GetLastFeatureAdded returns.
            sketchManager.InsertSketch(true);

            Feature profile = model.Extension.GetLastFeatureAdded() as Feature;
            if (profile == null)
            {
                throw new InvalidOperationException("[LOCKWASHGEN-011] Failed to resolve the lock washer slot sketch.");
            }
            return profile;
        }

        private static SketchSegment[] CreateSlotProfile(SketchManager sketchManager, LockWasherSlot slot)
        {
            // Half width, half height and the top-to-centre shift place the parallelogram around
            // the sketch origin. For 2 mm thickness, 0.6 mm default width and 15°: half width 0.3,
            // half height 3, shift 3 × tan 15° ≈ 0.804, so the bottom edge runs from about −1.104
            // to −0.504 and the top edge from about 0.504 to 1.104.
            double width = slot.Width / 2.0;
            double height = slot.ToolHeight / 2.0;
            double shift = height * Math.Tan(slot.Angle);
            // The lines are stored in the order bottom, right, top, left, with each line starting
            // where the previous one ends; the side indexes in LockWasherSlotConstraints depend on
            // this order.
            var segments = new[]
            {
                sketchManager.CreateLine(-width - shift, -height, 0, width - shift, -height, 0) as SketchSegment,
                sketchManager.CreateLine(width - shift, -height, 0, width + shift, height, 0) as SketchSegment,
                sketchManager.CreateLine(width + shift, height, 0, -width + shift, height, 0) as SketchSegment,
                sketchManager.CreateLine(-width + shift, height, 0, -width - shift, -height, 0) as SketchSegment
            };
            foreach (SketchSegment segment in segments)
            {
                if (segment == null)
                {
                    throw new InvalidOperationException("[LOCKWASHGEN-009] Failed to create the lock washer slot profile.");
                }
            }
            return segments;
        }

        private static void SelectSlotProfile(ModelDoc2 model, Feature profile)
        {
            model.ClearSelection2(true);
            // With contour selection off, Select2 picks the whole sketch feature rather than one
            // region of it.
            model.SelectionManager.EnableContourSelection = false;
            if (!profile.Select2(false, 0))
            {
                throw new InvalidOperationException("[LOCKWASHGEN-012] Failed to select the lock washer slot sketch.");
            }
        }

        private static Feature CreateThroughCut(ModelDoc2 model)
        {
            FeatureManager featureManager = model.FeatureManager;
            // The cut runs one way with the through-all end condition, starting at the sketch
            // plane, so the depth values are zero.
            return featureManager.FeatureCut4(
                true,
                false,
                false,
                (int)swEndConditions_e.swEndCondThroughAll,
                0,
                0,
                0,
                false,
                false,
                false,
                false,
                0,
                0,
                false,
                false,
                false,
                false,
                false,
                true,
                true,
                false,
                false,
                false,
                (int)swStartConditions_e.swStartSketchPlane,
                0,
                false,
                false) as Feature;
        }

        private static void SelectReferencePlane(ModelDoc2 model, int planeIndex)
        {
            Feature plane = ReferencePlaneSelector.GetReferencePlane(model, planeIndex);
            model.ClearSelection2(true);
            if (plane == null || !plane.Select2(false, 0))
            {
                throw new InvalidOperationException("[LOCKWASHGEN-014] Required reference plane was not found.");
            }
        }

        private static LockWasherSlot GetSlot(StandardProductParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException(
                    "parameters",
                    "[LOCKWASHGEN-001] Lock washer parameters are not provided.");
            }

            // A blank unit defaults to millimetres, and the same unit is used for thickness, bore
            // and slot width.
            string unit = string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
            double thickness = ProductLengthUnits.GetRequiredLength(
                parameters,
                "thickness",
                unit,
                "[LOCKWASHGEN-002] Thickness is required.");
            // The inner diameter is halved to a radius because ValidateSlot compares it with
            // half-widths.
            double innerRadius = ProductLengthUnits.GetRequiredLength(
                parameters,
                "inner_diameter",
                unit,
                "[LOCKWASHGEN-003] Inner diameter is required.") / 2.0;
            if (thickness <= 0 || innerRadius <= 0)
            {
                throw new ArgumentException("[LOCKWASHGEN-007] Lock washer dimensions must be greater than zero.");
            }

            var slot = new LockWasherSlot
            {
                Width = GetSlotWidth(parameters, unit, thickness),
                Angle = GetSlotAngle(parameters),
                ToolHeight = thickness * SlotToolHeightFactor
            };
            ValidateSlot(slot, innerRadius);
            return slot;
        }

        private static double GetSlotWidth(
            StandardProductParameters parameters,
            string unit,
            double thickness)
        {
            decimal slotWidth;
            // A slot width that is missing, cannot be parsed, or is zero or less falls back to 30%
            // of the thickness; the thousands flag is removed from the number style.
            if (decimal.TryParse(
                    parameters.GetValue("slot_width"),
                    NumberStyles.Any & ~NumberStyles.AllowThousands,
                    CultureInfo.InvariantCulture,
                    out slotWidth) && slotWidth > 0)
            {
                return ProductLengthUnits.GetLengthInMeters(slotWidth, unit);
            }

            // Example: a 2 mm thickness gives a 0.6 mm slot.
            return thickness * DefaultSlotWidthFactor;
        }

        private static double GetSlotAngle(StandardProductParameters parameters)
        {
            decimal angle;
            // A trailing degree sign and outer spaces are removed before parsing, so "15°" and
            // "15" give the same angle.
            if (!decimal.TryParse(
                    parameters.GetValue("slot_angle").Trim().Replace("°", string.Empty),
                    NumberStyles.Any & ~NumberStyles.AllowThousands,
                    CultureInfo.InvariantCulture,
                    out angle))
            {
                // An unparseable or empty angle falls back to DefaultSlotAngleDegrees (15°).
                angle = (decimal)DefaultSlotAngleDegrees;
            }
            // Angles from 0 up to but not including 90 are accepted; 90 would make the tangent in
            // the shift calculation unbounded.
            if (angle < 0 || angle >= 90)
            {
                throw new ArgumentException("[LOCKWASHGEN-004] Slot angle must be between 0 and 90 degrees.");
            }
            // Degrees become radians here, and every later Math.Tan call relies on this.
            return (double)angle * Math.PI / 180.0;
        }

        private static void ValidateSlot(LockWasherSlot slot, double innerRadius)
        {
            if (slot.Width <= 0)
            {
                throw new ArgumentException("[LOCKWASHGEN-005] Slot width must be greater than zero.");
            }
            // Half width plus shift is the largest distance of any slot corner from the centre
            // line. With 0.3 + 0.804 ≈ 1.104 mm, a bore radius of 1.104 mm or less throws.
            double boreClearance = slot.Width / 2.0 + slot.ToolHeight / 2.0 * Math.Tan(slot.Angle);
            if (boreClearance >= innerRadius)
            {
                throw new ArgumentException("[LOCKWASHGEN-006] Slot width and angle do not fit inside the washer bore.");
            }
        }
    }

    internal sealed class LockWasherSlot
    {
        public double Width { get; set; }
        public double Angle { get; set; }
        public double ToolHeight { get; set; }
        /// <summary>
        /// An angle of exactly zero counts as a straight slot; ConstrainSlot then adds a vertical
        /// relation and no angle dimension.
        /// </summary>
        public bool IsInclined
        {
            get { return Angle > 0; }
        }
        /// <summary>
        /// This equals the shift used in CreateSlotProfile and ValidateSlot, so the three places
        /// agree on corner positions.
        /// </summary>
        public double Shift
        {
            get { return ToolHeight / 2.0 * Math.Tan(Angle); }
        }
    }

    internal static class LockWasherSlotConstraints
    {
        private const string ParallelRelation = "sgPARALLEL";
        /// <summary>
        /// These indexes follow the bottom, right, top, left order of the array from
        /// CreateSlotProfile.
        /// </summary>
        private const int BottomSide = 0;
        private const int RightSide = 1;
        private const int TopSide = 2;
        private const int LeftSide = 3;
        private const double AngleLabelHeightFactor = 0.35;

        /// <summary>
        /// SlotAngle is added only to inclined slots, so a straight slot has just the first two of
        /// these names.
        /// </summary>
        internal static readonly string[] DimensionNames =
        {
            "SlotWidth",
            "SlotHeight",
            "SlotAngle"
        };

        public static void ConstrainSlot(
            SldWorks application,
            ModelDoc2 model,
            SketchSegment[] sides,
            LockWasherSlot slot)
        {
            double height = slot.ToolHeight / 2.0;
            // The construction lines span the slot width along X and the full profile height along
            // Y, both centred on the origin; the dimensions are placed on them.
            SketchSegment widthAxis = SketchPrimitiveBuilder.CreateConstructionLine(
                model.SketchManager,
                -slot.Width / 2.0,
                0,
                slot.Width / 2.0,
                0);
            SketchSegment heightAxis = SketchPrimitiveBuilder.CreateConstructionLine(
                model.SketchManager,
                0,
                -height,
                0,
                height);

            AddRelations(model, sides, widthAxis, heightAxis, slot);
            // Relations are added before dimensions, so the dimensions act on an already connected
            // and oriented contour.
            SketchPrimitiveBuilder.AddDimensions(
                application,
                delegate { AddDimensions(model, sides[RightSide], widthAxis, heightAxis, slot); });
            model.ClearSelection2(true);
        }

        private static void AddRelations(
            ModelDoc2 model,
            SketchSegment[] sides,
            SketchSegment widthAxis,
            SketchSegment heightAxis,
            LockWasherSlot slot)
        {
            WasherSketchBuilder.ConnectClosedContour(model, sides);
            SketchConstraintBuilder.AddSegmentRelation(model, sides[BottomSide], "sgHORIZONTAL2D");
            SketchConstraintBuilder.AddSegmentRelation(model, sides[TopSide], "sgHORIZONTAL2D");
            // Top and bottom are horizontal and the two slanted sides are parallel, so the slot
            // stays a parallelogram and its tilt is set by the angle dimension.
            SketchConstraintBuilder.AddSegmentPairRelation(model, sides[RightSide], sides[LeftSide], ParallelRelation);

            if (!slot.IsInclined)
            {
                SketchConstraintBuilder.AddSegmentRelation(model, sides[RightSide], "sgVERTICAL2D");
            }

            // Each axis is passed with its own orientation and the pair of sides it lies between.
            WasherSketchBuilder.AddCenterAxisRelations(model, widthAxis, "sgHORIZONTAL2D", sides[LeftSide], sides[RightSide]);
            WasherSketchBuilder.AddCenterAxisRelations(model, heightAxis, "sgVERTICAL2D", sides[BottomSide], sides[TopSide]);
        }

        private static void AddDimensions(
            ModelDoc2 model,
            SketchSegment rightSide,
            SketchSegment widthAxis,
            SketchSegment heightAxis,
            LockWasherSlot slot)
        {
            double height = slot.ToolHeight / 2.0;
            WasherSketchBuilder.AddTopPlaneDimension(
                model,
                widthAxis,
                null,
                0,
                -height * 0.4,
                "SlotWidth");
            WasherSketchBuilder.AddTopPlaneDimension(
                model,
                heightAxis,
                null,
                -(slot.Width / 2.0 + slot.Shift) * 1.5,
                0,
                "SlotHeight");
            if (slot.IsInclined)
            {
                AddSlotAngleDimension(model, rightSide, heightAxis, slot);
            }
        }

        private static void AddSlotAngleDimension(
            ModelDoc2 model,
            SketchSegment rightSide,
            SketchSegment heightAxis,
            LockWasherSlot slot)
        {
            double labelHeight = AngleLabelHeightFactor * slot.ToolHeight;
            // The right side's X grows linearly from w/2 − shift at the bottom to w/2 + shift at
            // the top, so this is its X at labelHeight above the centre. Example: height 6,
            // labelHeight 2.1, X = 0.3 + 2 × 0.804 × 2.1 / 6 ≈ 0.863, and the label sits at half
            // that, between the height axis and the side.
            double dimensionX = slot.Width / 2.0 + 2.0 * slot.Shift * labelHeight / slot.ToolHeight;
            WasherSketchBuilder.AddTopPlaneDimension(
                model,
                heightAxis,
                rightSide,
                dimensionX / 2.0,
                labelHeight,
                "SlotAngle");
        }
    }
}
