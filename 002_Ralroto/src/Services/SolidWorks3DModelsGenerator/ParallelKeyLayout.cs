using System;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    // DIN 6885-1 keyway design: how a key's end shape and its hole pattern follow
    // from its form.
    internal static class ParallelKeyLayout
    {
        internal const double ExitTaperAngleDegrees = 15;
        internal const double DrillPointAngleDegrees = 118;

        /// <summary>
        /// The key dimensions are in meters here, so 0.012 is b = 12 mm.
        /// </summary>
        internal const double JackingThreadMinimumWidth = 0.012;

        private const double Tolerance = 1e-9;

        // The forms are letters of the standard: "AB" rounds one end,
        // "AS"/"BS" carry no retaining hole.
        private static readonly string[] Forms =
        {
            "A", "B", "AB", "C", "D", "E", "F", "G", "H", "J", "AS", "BS", "EoS", "FoS"
        };

        internal static bool IsKnownForm(string form)
        {
            // The match is case-sensitive and exact, so "eos" is rejected. Callers trim the form
            // first.
            return Array.IndexOf(Forms, form) >= 0;
        }

        // Forms A, AS, C, E and EoS have two rounded ends, AB one; the rest are
        // square. A rounded end's radius is b/2.
        internal static ParallelKeyEnds GetEnds(string form)
        {
            if (form == "AB")
            {
                return ParallelKeyEnds.RoundSquare;
            }
            if (form == "A" || form == "AS" || form == "C" || form == "E" || form == "EoS")
            {
                return ParallelKeyEnds.Round;
            }
            return ParallelKeyEnds.Square;
        }

        internal static bool HasExitTaper(string form)
        {
            return form == "G" || form == "H" || form == "J";
        }

        // Form J carries one spring pin hole d6 in the middle of the key.
        internal static bool HasSpringPinHole(string form)
        {
            return form == "J";
        }

        // One centered hole for forms C, D and G; a pair at b from each end for
        // E, F, H, EoS and FoS.
        internal static double[] GetRetainingCenters(string form, double width, double length)
        {
            if (form == "C" || form == "D" || form == "G")
            {
                return new double[] { 0 };
            }
            if (form == "E" || form == "F" || form == "H" || form == "EoS" || form == "FoS")
            {
                // Each center sits at b from its end, which is l/2 - b from the middle.
                return GetSymmetricPair(length / 2 - width);
            }
            return new double[0];
        }

        // Forms AS and BS always carry jacking threads; E and F only from b = 12 mm.
        internal static bool HasJackingThreads(string form, double width)
        {
            if (form == "AS" || form == "BS")
            {
                return true;
            }
            return (form == "E" || form == "F")
                && width >= JackingThreadMinimumWidth - Tolerance;
        }

        // The pair lies at b (AS, BS) or 2b (E, F) from the ends. A key too short
        // for the pair gets a single centered thread.
        internal static double[] GetJackingCenters(string form, double width, double length)
        {
            if (!HasJackingThreads(form, width))
            {
                return new double[0];
            }

            double offset = (form == "E" || form == "F") ? 2 * width : width;
            // If fewer than b is left between the two centers, the pair would crowd together, so a
            // single thread is used instead.
            if (length - 2 * offset < width - Tolerance)
            {
                // This is a single center at 0.
                return new double[1];
            }
            return GetSymmetricPair(length / 2 - offset);
        }

        private static double[] GetSymmetricPair(double offset)
        {
            return new double[] { -offset, offset };
        }
    }
}
