/*
 * Turns a key's catalog parameters into a validated DIN 6885-1 parallel key layout. Read takes the
 * form and the outline b, h, l, then each optional feature in turn; any feature the form lacks
 * must have its fields left blank. ParallelKeyLayout decides the end shape and where the retaining
 * and jacking holes sit, while this class reads their diameters, derives the taper run and the
 * drill point depth, and checks that everything fits. The first broken rule throws an
 * ArgumentException carrying a KEYGEOM code. The finished object then gives the builders its
 * outline, taper and spring pin profiles and GetTaperRise, all in a frame whose X runs along the
 * key with zero at its middle.
 */
using System;
using System.Collections.Generic;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using Fields = StandardPartDimensions;

    // The resolved layout of a DIN 6885-1 parallel key (keyway dimensions b, h, l).
    internal sealed class ParallelKeyGeometry
    {
        /// <summary>
        /// The trimmed key_type text, which drives every form-dependent choice below through
        /// ParallelKeyLayout.
        /// </summary>
        internal string Form { get; private set; }
        internal ParallelKeyEnds Ends { get; private set; }
        internal double Width { get; private set; }
        internal double Height { get; private set; }
        internal double Length { get; private set; }

        /// <summary>
        /// d3, d4 and t3 of the retaining holes; they stay zero for forms that have no retaining
        /// holes.
        /// </summary>
        internal double RetainingHoleDiameter { get; private set; }
        internal double CounterboreDiameter { get; private set; }
        internal double CounterboreDepth { get; private set; }

        /// <summary>
        /// Positions of the retaining holes along the key, measured from its middle; the array is
        /// empty, never null, once Read has run. For form E with l = 0.1 and b = 0.014 they are
        /// ±0.036, b in from each end.
        /// </summary>
        internal double[] RetainingCenters { get; private set; }

        internal double ThreadDiameter { get; private set; }
        internal double ThreadPitch { get; private set; }

        /// <summary>
        /// Derived from the thread diameter and pitch by StandardPartDimensions.GetThreadCore, not
        /// read from the parameters.
        /// </summary>
        internal double ThreadCoreDiameter { get; private set; }
        /// <summary>
        /// Same frame as RetainingCenters; for the form E example above they are ±0.022, 2b in from
        /// each end, or a single 0 when the key is too short for a pair.
        /// </summary>
        internal double[] JackingCenters { get; private set; }

        /// <summary>
        /// Exit taper height a and its run a / tan 15°, about 3.73 a; both stay zero unless the
        /// form has the taper.
        /// </summary>
        internal double TaperHeight { get; private set; }
        internal double TaperRun { get; private set; }

        /// <summary>
        /// Spring pin hole d6, its straight depth t4, and the extra depth that its 118° drill point
        /// adds below t4.
        /// </summary>
        internal double SpringPinHoleDiameter { get; private set; }
        internal double SpringPinHoleDepth { get; private set; }
        internal double DrillPointDepth { get; private set; }

        /// <summary>
        /// Slack for the comparisons that allow equality, so a value lying exactly on a limit is
        /// not rejected because of rounding.
        /// </summary>
        private const double Tolerance = 1e-9;

        internal bool HasExitTaper
        {
            get { return ParallelKeyLayout.HasExitTaper(Form); }
        }

        internal bool HasSpringPinHole
        {
            get { return ParallelKeyLayout.HasSpringPinHole(Form); }
        }

        internal static ParallelKeyGeometry Read(StandardProductParameters parameters)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters",
                    "[KEYGEOM-002] Key parameters are required.");
            }

            // Surrounding blanks are trimmed before the form is matched against
            // ParallelKeyLayout's list, which is case-sensitive.
            string form = parameters.GetValue("key_type").Trim();
            Require(ParallelKeyLayout.IsKnownForm(form),
                "[KEYGEOM-003] Unknown key form '" + form + "'. DIN 6885-1 has forms "
                + "A, B, AB, C, D, E, F, G, H, J, AS, BS, EoS and FoS.");

            Dictionary<string, double> outline = Fields.Read(parameters, "key_width",
                "key_height", "key_length");
            ParallelKeyGeometry geom = new ParallelKeyGeometry();
            geom.Form = form;
            geom.Ends = ParallelKeyLayout.GetEnds(form);
            geom.Width = outline["key_width"];
            geom.Height = outline["key_height"];
            geom.Length = outline["key_length"];

            // The order matters: the outline is checked first, and each feature reader then fills
            // its own properties or rejects its fields. ValidateHoleLayout comes last because it
            // needs every hole centre, every diameter and the taper run at once.
            geom.ValidateOutline();
            geom.ReadRetainingHoles(parameters);
            geom.ReadJackingThreads(parameters);
            geom.ReadExitTaper(parameters);
            geom.ReadSpringPinHole(parameters);
            geom.ValidateHoleLayout();
            return geom;
        }

        private void ValidateOutline()
        {
            // Two rounded ends of radius b/2 use up b of the length, so l must exceed b; one
            // rounded end uses b/2. A form A key with b = 0.014 therefore needs l > 0.014.
            Require(Ends != ParallelKeyEnds.Round || Length > Width + Tolerance,
                "[KEYGEOM-004] A key with two rounded ends must be longer than its width b.");
            Require(Ends != ParallelKeyEnds.RoundSquare || Length > Width / 2 + Tolerance,
                "[KEYGEOM-005] A key with one rounded end must be longer than half its width b.");
        }

        private void ReadRetainingHoles(StandardProductParameters parameters)
        {
            RetainingCenters = ParallelKeyLayout.GetRetainingCenters(Form, Width, Length);

            // Forms A, B, AB, AS, BS and J get no centres here, and their three hole fields must
            // be blank.
            if (RetainingCenters.Length == 0)
            {
                RejectFields(parameters, "key_retaining_hole_diameter",
                    "key_counterbore_diameter", "key_counterbore_depth");
                return;
            }

            Dictionary<string, double> hole = Fields.Read(parameters,
                "key_retaining_hole_diameter", "key_counterbore_diameter",
                "key_counterbore_depth");
            RetainingHoleDiameter = hole["key_retaining_hole_diameter"];
            CounterboreDiameter = hole["key_counterbore_diameter"];
            CounterboreDepth = hole["key_counterbore_depth"];
            Require(CounterboreDiameter > RetainingHoleDiameter,
                "[KEYGEOM-006] The counterbore d4 must be wider than the retaining hole d3.");
            Require(CounterboreDepth < Height,
                "[KEYGEOM-007] The counterbore depth t3 must be smaller than the key height h.");
        }

        private void ReadJackingThreads(StandardProductParameters parameters)
        {
            // Whether threads exist also depends on the width: forms E and F only get them from b
            // = 0.012 on.
            JackingCenters = ParallelKeyLayout.GetJackingCenters(Form, Width, Length);

            if (JackingCenters.Length == 0)
            {
                RejectFields(parameters, "internal_thread_diameter", "thread_pitch");
                return;
            }

            Dictionary<string, double> thread = Fields.Read(parameters,
                "internal_thread_diameter", "thread_pitch");
            ThreadDiameter = thread["internal_thread_diameter"];
            ThreadPitch = thread["thread_pitch"];
            ThreadCoreDiameter = Fields.GetThreadCore(ThreadDiameter, ThreadPitch);
        }

        private void ReadExitTaper(StandardProductParameters parameters)
        {
            // Only forms G, H and J have the taper; any other form must leave both a and the angle
            // blank.
            if (!HasExitTaper)
            {
                RejectFields(parameters, "key_exit_taper_height", "key_exit_taper_angle");
                return;
            }

            TaperHeight = Fields.Read(parameters, "key_exit_taper_height")["key_exit_taper_height"];
            // The angle field is only checked, never used; the run always comes from the fixed
            // 15°.
            ValidateTaperAngle(parameters.GetValue("key_exit_taper_angle"));
            // For example, a = 0.002 gives a run of 0.002 / 0.2679 ≈ 0.00746.
            TaperRun = TaperHeight / Math.Tan(ToRadians(ParallelKeyLayout.ExitTaperAngleDegrees));
            Require(TaperHeight < Height,
                "[KEYGEOM-008] The exit taper height a must be smaller than the key height h.");
            Require(TaperRun < Length,
                "[KEYGEOM-009] The 15° exit taper of height a is longer than the key.");
        }

        private void ReadSpringPinHole(StandardProductParameters parameters)
        {
            if (!HasSpringPinHole)
            {
                RejectFields(parameters, "key_dowel_hole_diameter", "key_dowel_hole_depth");
                return;
            }

            Dictionary<string, double> hole = Fields.Read(parameters,
                "key_dowel_hole_diameter", "key_dowel_hole_depth");
            SpringPinHoleDiameter = hole["key_dowel_hole_diameter"];
            SpringPinHoleDepth = hole["key_dowel_hole_depth"];
            // A 118° point is a cone with a half-angle of 59°, so its depth is r / tan 59° ≈ 0.6
            // r; d6 = 0.004 gives about 0.0012.
            DrillPointDepth = SpringPinHoleDiameter / 2 / Math.Tan(
                ToRadians(ParallelKeyLayout.DrillPointAngleDegrees / 2));
            // With h = 0.009 and the example above, t4 must be under about 0.0078.
            Require(SpringPinHoleDepth + DrillPointDepth < Height,
                "[KEYGEOM-010] The spring pin hole d6 with its 118° drill point must end "
                + "below the top face: t4 is too deep for the key height h.");
        }

        // Every hole must be narrower than the key, keep clear of its ends and of
        // its neighbours, and no counterbore may reach into the exit taper.
        private void ValidateHoleLayout()
        {
            // Counterbores count with d4 and jacking threads with their nominal diameter, the
            // widest part of each hole.
            List<KeyValuePair<double, double>> holes = GetHoleFootprints();
            // Sorting by centre puts neighbours next to each other, so each hole only needs
            // checking against the one before it.
            holes.Sort(delegate(KeyValuePair<double, double> first,
                KeyValuePair<double, double> second) { return first.Key.CompareTo(second.Key); });

            for (int i = 0; i < holes.Count; i++)
            {
                double center = holes[i].Key;
                double diameter = holes[i].Value;
                Require(diameter < Width, "[KEYGEOM-011] A hole of the key is not narrower "
                    + "than its width b.");
                // Each hole must stay within (l − b)/2 of the middle, where the sides are straight
                // even with rounded ends. For l = 0.1 and b = 0.014 that limit is 0.043, and a
                // counterbore of d4 = 0.010 at 0.036 reaches 0.041.
                Require(Math.Abs(center) + diameter / 2 <= (Length - Width) / 2 + Tolerance,
                    "[KEYGEOM-012] The key is too short for its holes: they would reach "
                    + "the rounded or square ends.");
                // The gap between sorted centres must exceed the sum of the two radii; holes that
                // just touch fail because the comparison is strict.
                Require(i == 0 || center - holes[i - 1].Key > (diameter + holes[i - 1].Value) / 2,
                    "[KEYGEOM-013] The key is too short for its holes: neighbouring holes "
                    + "would overlap.");
            }

            foreach (double center in RetainingCenters)
            {
                // This is checked at the counterbore's edge nearest the +X end, where the taper
                // cuts deepest; the material left under the taper there must exceed t3.
                Require(Height - GetTaperRise(center + CounterboreDiameter / 2)
                        > CounterboreDepth,
                    "[KEYGEOM-014] The counterbore t3 would break into the exit taper.");
            }
        }

        /// <summary>
        /// Each entry is (centre along the key, footprint diameter); form J's spring pin hole sits
        /// at the middle.
        /// </summary>
        private List<KeyValuePair<double, double>> GetHoleFootprints()
        {
            List<KeyValuePair<double, double>> holes = new List<KeyValuePair<double, double>>();
            foreach (double center in RetainingCenters)
            {
                holes.Add(new KeyValuePair<double, double>(center, CounterboreDiameter));
            }
            foreach (double center in JackingCenters)
            {
                holes.Add(new KeyValuePair<double, double>(center, ThreadDiameter));
            }

            if (HasSpringPinHole)
            {
                holes.Add(new KeyValuePair<double, double>(0, SpringPinHoleDiameter));
            }
            return holes;
        }

        // How far the exit taper reaches down from the top face at position x along
        // the key. Zero before the taper starts.
        internal double GetTaperRise(double x)
        {
            if (!HasExitTaper)
            {
                return 0;
            }
            // The rise is linear, from zero at x = l/2 − run up to a at x = l/2, so the taper sits
            // only at the +X end. With l = 0.1 and a run of 0.00746, x = 0.05 gives the full a,
            // and any x below 0.04254 gives zero.
            return Math.Max(0, x - (Length / 2 - TaperRun)) * TaperHeight / TaperRun;
        }

        // The key's 2D outline: straight sides, with rounded ends closed by an arc
        // and square ends by a line.
        internal RoundedRectangleSegment[] GetOutline()
        {
            // Traced counter-clockwise from the bottom side. For b = 0.014 and l = 0.1, square
            // ends run the flats from −0.05 to 0.05, form A pulls both ends in to ±0.043, and AB
            // rounds only the −X end, with flats from −0.043 to 0.05.
            double radius = Width / 2;
            bool capped = Ends != ParallelKeyEnds.Square;
            bool rounded = Ends == ParallelKeyEnds.Round;
            double firstFlat = -Length / 2 + (capped ? radius : 0);
            double lastFlat = Length / 2 - (rounded ? radius : 0);

            // Each arc call passes the point on the centre line at the end of the flats first,
            // then the side end points in traversal order, so the loop closes on itself.
            return new RoundedRectangleSegment[]
            {
                RoundedRectangleSegment.CreateLine(firstFlat, -radius, lastFlat, -radius),
                rounded
                    ? RoundedRectangleSegment.CreateArc(lastFlat, 0, lastFlat, -radius,
                        lastFlat, radius)
                    : RoundedRectangleSegment.CreateLine(lastFlat, -radius, lastFlat, radius),
                RoundedRectangleSegment.CreateLine(lastFlat, radius, firstFlat, radius),
                capped
                    ? RoundedRectangleSegment.CreateArc(firstFlat, 0, firstFlat, radius,
                        firstFlat, -radius)
                    : RoundedRectangleSegment.CreateLine(firstFlat, radius, firstFlat, -radius)
            };
        }

        // The triangle of the 15° exit taper as (X, depth) pairs at the end of the key.
        internal double[][] GetExitTaperProfile()
        {
            // Depth is measured down from the top face, and the right angle of the triangle is at
            // the top corner of the +X end.
            return new double[][]
            {
                new double[] { Length / 2 - TaperRun, 0 },
                new double[] { Length / 2, 0 },
                new double[] { Length / 2, TaperHeight }
            };
        }

        // The spring pin hole profile about its own axis: straight hole down to t4,
        // closed by the 118° drill point.
        internal double[][] GetSpringPinHoleProfile()
        {
            // Points are (radius, depth) from the hole axis at the top face: the axis origin, the
            // rim, the bottom of the straight wall at t4, then the drill tip on the axis.
            double radius = SpringPinHoleDiameter / 2;
            return new double[][]
            {
                new double[2],
                new double[] { radius, 0 },
                new double[] { radius, SpringPinHoleDepth },
                new double[] { 0, SpringPinHoleDepth + DrillPointDepth }
            };
        }

        // An optional taper angle must be the standard's 15°.
        private void ValidateTaperAngle(string text)
        {
            // A blank angle is accepted, and the standard 15° is used.
            if (string.IsNullOrWhiteSpace(text))
            {
                return;
            }

            double angle;
            // The text is parsed with the invariant culture, so a comma decimal such as "15,0"
            // fails to parse and is rejected.
            Require(double.TryParse(text, System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out angle)
                && Math.Abs(angle - ParallelKeyLayout.ExitTaperAngleDegrees) < 1e-6,
                "[KEYGEOM-015] DIN 6885-1 exit taper is 15°, not " + text + "°.");
        }

        private void RejectFields(StandardProductParameters parameters, params string[] fields)
        {
            foreach (string field in fields)
            {
                // Whitespace-only counts as empty; a value given for a feature the form lacks
                // raises an error instead of being ignored.
                Require(string.IsNullOrWhiteSpace(parameters.GetValue(field)),
                    "[KEYGEOM-016] Form " + Form + " has no feature for " + field
                    + "; leave it empty.");
            }
        }

        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180;
        }

        private static void Require(bool condition, string message)
        {
            if (!condition)
            {
                throw new ArgumentException(message);
            }
        }
    }
}
