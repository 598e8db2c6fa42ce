using System;
using System.Collections.Generic;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using Fields = StandardPartDimensions;

    // The resolved geometry of a DIN 546 slotted round nut.
    internal sealed class RoundSlottedNutGeometry
    {
        internal double ThreadDiameter { get; private set; }

        // Minor diameter D1, the bottom of the thread; computed from the thread
        // diameter and pitch rather than read from the catalog.
        internal double MinorDiameter { get; private set; }
        internal double OuterDiameter { get; private set; }
        internal double Height { get; private set; }
        internal double SlotWidth { get; private set; }

        // The slot depth t, given directly or as the midpoint of its limits.
        internal double SlotDepth { get; private set; }
        internal double OuterChamfer { get; private set; }

        // Thread entry diameter da; the catalog row gives it by its limits.
        internal double EntryDiameter { get; private set; }

        internal string ThreadCallout { get; private set; }

        internal double OuterRadius { get { return OuterDiameter / 2; } }
        internal double MinorRadius { get { return MinorDiameter / 2; } }

        // The thread entry has a 120° included angle.
        internal const double EntryIncludedAngleDegrees = 120;

        internal double EntryRadius { get { return EntryDiameter / 2; } }
        internal double FaceEdgeRadius { get { return OuterRadius - OuterChamfer; } }

        internal double EntryDepth
        {
            // This is the axial depth at which the cone narrows from da down to D1. For example,
            // da = 24 and D1 = 20 give 2 / tan 60° ≈ 1.15.
            get { return (EntryRadius - MinorRadius) / EntryHalfAngleTangent; }
        }

        // Where the 120° cone meets the axis, used to extend its reference line.
        internal double EntryApexPosition { get { return EntryRadius / EntryHalfAngleTangent; } }

        // Without a catalog value, the outer chamfer is 10% of the height.
        internal const double OuterChamferHeightRatio = 0.1;

        // The slot cut runs past the face by this share of the height.
        private const double SlotOverrunRatio = 0.25;

        internal double ThreadLength { get { return Height; } }

        private static double EntryHalfAngleTangent
        {
            // tan 60° ≈ 1.732.
            get { return Math.Tan(EntryIncludedAngleDegrees / 2 * Math.PI / 180); }
        }

        // Position of the slot floor, measured from the back face.
        internal double SlotFloor { get { return Height - SlotDepth; } }
        internal double SlotOverrun { get { return Height * SlotOverrunRatio; } }

        // t, or else the midpoint of its limits t min and t max.
        private static double GetSlotDepth(StandardProductParameters parameters)
        {
            // A direct t value takes priority over the limits.
            double? value = Fields.GetOptional(parameters, "slot_depth");
            if (value.HasValue)
            {
                return value.Value;
            }
            return GetMidpoint(parameters, "slot_depth",
                "[ROUNDNUT-006] The catalog row gives neither the slot depth t nor its limits t min and t max.",
                "[ROUNDNUT-007] The slot depth limit t min must not exceed t max.");
        }

        // da, the midpoint of the catalog's two limits.
        private static double GetEntryDiameter(StandardProductParameters parameters)
        {
            return GetMidpoint(parameters, "entry_diameter",
                "[ROUNDNUT-008] The catalog row has no thread entry diameter limits da min and da max.",
                "[ROUNDNUT-009] The thread entry diameter limit da min must not exceed da max.");
        }

        private static double GetOuterChamfer(StandardProductParameters parameters, double height)
        {
            double? value = Fields.GetOptional(parameters, "outer_chamfer");
            return value.HasValue ? value.Value : height * OuterChamferHeightRatio;
        }

        // Midpoint of the limits; both of them are required.
        private static double GetMidpoint(StandardProductParameters parameters, string field,
            string missingError, string orderError)
        {
            double? minimum = Fields.GetOptional(parameters, field + "_min");
            double? maximum = Fields.GetOptional(parameters, field + "_max");
            // The values are checked for presence before .Value is read, so a missing limit gives
            // the coded error rather than an InvalidOperationException.
            Require(minimum.HasValue && maximum.HasValue, missingError);
            Require(minimum.Value <= maximum.Value, orderError);
            // For example, limits of 4 and 5 give 4.5.
            return (minimum.Value + maximum.Value) / 2;
        }

        internal static RoundSlottedNutGeometry Read(StandardProductParameters parameters)
        {
            Dictionary<string, double> input = Fields.Read(parameters,
                "thread_diameter", "thread_pitch", "outer_diameter", "height", "slot_width");

            RoundSlottedNutGeometry geometry = new RoundSlottedNutGeometry();
            geometry.ThreadDiameter = input["thread_diameter"];
            // D1 comes from d and pitch, not from the catalog.
            geometry.MinorDiameter = Fields.GetThreadCore(input["thread_diameter"],
                input["thread_pitch"]);
            geometry.OuterDiameter = input["outer_diameter"];
            geometry.Height = input["height"];
            geometry.SlotWidth = input["slot_width"];
            geometry.SlotDepth = GetSlotDepth(parameters);
            // The fallback chamfer is 10% of the height. For example, m = 10 gives 1.
            geometry.OuterChamfer = GetOuterChamfer(parameters, input["height"]);
            geometry.EntryDiameter = GetEntryDiameter(parameters);
            geometry.ThreadCallout = MetricThread.GetCalloutText(parameters,
                GetUnit(parameters));
            // Every field has to be set before validation, because the derived radii and depths
            // depend on them.
            geometry.Validate();
            return geometry;
        }

        private static string GetUnit(StandardProductParameters parameters)
        {
            // A blank unit falls back to millimeters for the thread callout.
            return string.IsNullOrWhiteSpace(parameters.Unit) ? "mm" : parameters.Unit;
        }

        private void Validate()
        {
            Require(ThreadDiameter < OuterDiameter,
                "[ROUNDNUT-001] The thread diameter d must be smaller than the outer diameter dk.");
            Require(EntryDiameter > MinorDiameter && EntryDiameter < OuterDiameter,
                "[ROUNDNUT-002] The thread entry diameter da must lie between the thread minor diameter D1 and the outer diameter dk.");
            // The chamfer must leave the face edge outside D1, or the slotted face has no flat
            // ring.
            Require(OuterChamfer < Height && FaceEdgeRadius > MinorRadius,
                "[ROUNDNUT-003] The outer chamfer must leave a flat ring around the thread on the slotted face.");
            Require(SlotWidth < 2 * FaceEdgeRadius,
                "[ROUNDNUT-004] The slot width n must be smaller than the slotted face.");
            // The entry cone is cut at the back face and the slot at the front face. Together they
            // must be shorter than m.
            Require(EntryDepth + SlotDepth < Height,
                "[ROUNDNUT-005] The slot depth t and the thread entry must leave a cylindrical thread between them within the height m.");
        }

        private static void Require(bool condition, string message)
        {
            if (!condition)
            {
                throw new ArgumentException(message);
            }
        }

        // The revolved half-profile: back face from the minor diameter outward,
        // outer cylinder, chamfer, and the ring of the slotted face.
        internal double[][] GetBodyProfilePoints()
        {
            // The points are (axial x, radius) pairs. The profile stays at D1 instead of reaching
            // the axis, so the revolve leaves the bore open.
            return new double[][]
            {
                new double[] { 0, MinorRadius },
                new double[] { 0, OuterRadius },
                new double[] { Height - OuterChamfer, OuterRadius },
                new double[] { Height, FaceEdgeRadius },
                new double[] { Height, MinorRadius }
            };
        }

        // Widens from the minor diameter at the back of the body, the thread's mouth.
        internal double[][] GetEntryProfilePoints()
        {
            // This is a triangle at the back face, x = 0. The cone meets the bore at x =
            // EntryDepth.
            return new double[][]
            {
                new double[] { 0, MinorRadius },
                new double[] { 0, EntryRadius },
                new double[] { EntryDepth, MinorRadius }
            };
        }

        internal double[][] GetSlotProfilePoints()
        {
            double halfWidth = SlotWidth / 2;
            // The slot cut reaches a quarter of the height past the face, so it fully opens the
            // face edge.
            double back = Height + SlotOverrun;
            return new double[][]
            {
                new double[] { SlotFloor, -halfWidth },
                new double[] { back, -halfWidth },
                new double[] { back, halfWidth },
                new double[] { SlotFloor, halfWidth }
            };
        }

        internal double[] GetSlotFaceAnchor()
        {
            // This is the outer edge of the flat face ring, just inside the chamfer.
            return new double[] { Height, FaceEdgeRadius };
        }
    }
}
