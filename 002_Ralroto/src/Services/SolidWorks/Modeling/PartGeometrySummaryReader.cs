/*
 * Summarises a part's geometry into a PartGeometrySummary: counts of visible solid and sheet
 * bodies from ModelingTopologyLocator, their names (solid bodies first) and one bounding box over
 * all of them. Each body's box comes from six GetExtremePoint queries along the negative and
 * positive axes, converted from metres to millimetres. The per-body boxes are then merged axis by
 * axis into the overall box.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Modeling;

namespace ralroto.Services.SolidWorks.Modeling
{
    // Read only summary of the geometry of a part: how many bodies, how big is their bounding box.
    internal static class PartGeometrySummaryReader
    {
        // Directions to query a body extent: -X,+X,-Y,+Y,-Z,+Z unit vectors.
        private static readonly double[][] Directions = new double[][]
        {
            new double[] { -1, 0, 0 }, new double[] { 1, 0, 0 },
            new double[] { 0, -1, 0 }, new double[] { 0, 1, 0 },
            new double[] { 0, 0, -1 }, new double[] { 0, 0, 1 }
        };

        public static PartGeometrySummary Read(PartDoc part)
        {
            PartGeometrySummary summary = new PartGeometrySummary();
            // Both lists come from ModelingTopologyLocator.GetBodies with the visible-only flag,
            // so hidden bodies are neither counted nor boxed.
            List<Body2> solidBodies = ModelingTopologyLocator.GetBodies(part, swBodyType_e.swSolidBody);
            List<Body2> sheetBodies = ModelingTopologyLocator.GetBodies(part, swBodyType_e.swSheetBody);
            summary.SolidBodyCount = solidBodies.Count;
            summary.SheetBodyCount = sheetBodies.Count;

            List<Body2> all = new List<Body2>(solidBodies);
            all.AddRange(sheetBodies);
            foreach (Body2 body in all)
            {
                summary.BodyNames.Add(body.Name ?? "");
            }
            // Null when no body yields a box, including a part with no bodies.
            summary.BoundingBox = GetBoundingBox(all);
            return summary;
        }

        // Bounding box over the given bodies, coordinates in millimetres.
        public static ModelingBox GetBoundingBox(IList<Body2> bodies)
        {
            double[] min = null, max = null;
            foreach (Body2 body in bodies)
            {
                ModelingBox b = GetBoundingBox(body);
                // A body whose extent cannot be read is skipped, not allowed to void the whole
                // box.
                if (b == null)
                {
                    continue;
                }
                // The first readable body seeds min and max, and later ones are merged per axis.
                // For A [0,0,0]-[10,10,10] and B [-5,2,0]-[4,20,3], the result is
                // [-5,0,0]-[10,20,10].
                min = min == null ? b.MinimumMm : Combine(min, b.MinimumMm, Math.Min);
                max = max == null ? b.MaximumMm : Combine(max, b.MaximumMm, Math.Max);
            }
            return min == null ? null : new ModelingBox(min, max);
        }

        public static ModelingBox GetBoundingBox(Body2 body)
        {
            double[] results = new double[Directions.Length];
            for (int index = 0; index < Directions.Length; index++)
            {
                double[] point;
                if (!TryGetExtremePoint(body, Directions[index], out point))
                {
                    // If any of the six directions fails, the whole body gets no box.
                    return null;
                }
                // index / 2 picks the axis: directions 0 and 1 give X, 2 and 3 give Y, 4 and 5
                // give Z. The extreme point along -X holds the minimum X, so even slots hold
                // minima and odd slots hold maxima, as used below.
                results[index] = point[index / 2];
            }
            return new ModelingBox(
                ModelingArgumentReader.ToMillimeters(new double[] { results[0], results[2], results[4] }),
                ModelingArgumentReader.ToMillimeters(new double[] { results[1], results[3], results[5] }));
        }

        private static bool TryGetExtremePoint(Body2 body, double[] direction, out double[] point)
        {
            double x, y, z;
            bool ok = body.GetExtremePoint(direction[0], direction[1], direction[2], out x, out y, out z);
            // The point is filled even when the call fails; the caller discards it in that case.
            point = new[] { x, y, z };
            return ok;
        }

        private static double[] Combine(double[] first, double[] second, Func<double, double, double> pick)
        {
            // pick is Math.Min or Math.Max, applied to each of the three coordinates separately.
            return new[] { pick(first[0], second[0]), pick(first[1], second[1]), pick(first[2], second[2]) };
        }
    }
}
