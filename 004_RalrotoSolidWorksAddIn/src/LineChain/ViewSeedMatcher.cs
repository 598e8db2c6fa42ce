/*
 * Finds which view links the selected entity corresponds to. It matches first by entity identity.
 * When that finds nothing and the selection is a model Edge, it compares curve type and end points
 * taken from each edge's curve parameters, so a different Edge object with the same geometry can
 * still be a seed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.LineChain
{
    internal static class ViewSeedMatcher
    {
        public static List<ChainLink> FindSeeds(SldWorks application, IReadOnlyList<ChainLink> links, object selected)
        {
            var seeds = links.Where(link => EntityIdentity.IsSame(application, link.Entity, selected)).ToList();
            if (seeds.Count > 0 || !(selected is Edge edge))
            {
                return seeds;
            }

            var selectedShape = EdgeShape.Create(edge);
            // Silhouette selections get no fallback, and only links backed by an Edge are
            // compared.
            return links.Where(link => link.Entity is Edge linkedEdge && selectedShape.Matches(EdgeShape.Create(linkedEdge))).ToList();
        }

        private sealed class EdgeShape
        {
            private const double Tolerance = 0.000000001;
            private readonly double[] _start;
            private readonly double[] _end;
            private readonly int _curveType;

            private EdgeShape(double[] start, double[] end, int curveType)
            {
                _start = start ?? new double[0];
                _end = end ?? new double[0];
                _curveType = curveType;
            }

            public static EdgeShape Create(Edge edge)
            {
                var data = edge.GetCurveParams3();
                return new EdgeShape(data.StartPoint as double[], data.EndPoint as double[], data.CurveType);
            }

            public bool Matches(EdgeShape other)
            {
                // A selection without start-point data never matches. The end points may match in
                // either order, within Tolerance on every coordinate, and arrays of different
                // lengths never match.
                if (_start.Length == 0 || other._curveType != _curveType)
                {
                    return false;
                }

                return IsNear(_start, other._start) && IsNear(_end, other._end)
                    || IsNear(_start, other._end) && IsNear(_end, other._start);
            }

            private static bool IsNear(double[] first, double[] second)
            {
                return first.Length == second.Length && first.Zip(second, (a, b) => Math.Abs(a - b)).All(delta => delta <= Tolerance);
            }
        }
    }
}
