/*
 * Walks the flat double array returned with a view's polylines and extracts, for each entity, its
 * line style and its first and last points. Records lie back to back: a geometry block whose
 * length is read from the record's second value, then the line style, a point count and that many
 * x, y, z triples. Records map to entities by position, so parsing stops at the first record that
 * would run past the array, leaving later entities without links.
 */
using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.LineChain
{
    internal sealed class ViewPolyline
    {
        public ViewPolyline(int entityIndex, int lineStyle, ChainPoint start, ChainPoint end)
        {
            EntityIndex = entityIndex;
            LineStyle = lineStyle;
            Start = start;
            End = end;
        }

        public int EntityIndex { get; }

        public int LineStyle { get; }

        public ChainPoint Start { get; }

        public ChainPoint End { get; }
    }

    internal static class ViewPolylineParser
    {
        private const int GeometrySizeOffset = 1;
        private const int GeometryOffset = 2;
        private const int LineStyleAfterGeometry = GeometrySizeOffset;
        private const int PointCountAfterGeometry = 6;
        private const int PointsAfterGeometry = PointCountAfterGeometry + 1;
        private const int PointSize = 3;

        public static List<ViewPolyline> Parse(double[] data, int entityCount)
        {
            var result = new List<ViewPolyline>();
            if (data == null)
            {
                return result;
            }

            var index = 0;
            for (var entityIndex = 0; entityIndex < entityCount; entityIndex++)
            {
                var nextIndex = GetNextRecordIndex(data, index);
                if (nextIndex < 0)
                {
                    break;
                }

                var polyline = CreatePolyline(data, index, entityIndex);
                if (polyline != null)
                {
                    result.Add(polyline);
                }

                index = nextIndex;
            }

            return result;
        }

        private static int GetNextRecordIndex(double[] data, int index)
        {
            // Rejects a record whose size field lies beyond the array or is negative, before
            // GetGeometryEnd uses that field.
            if (index + GeometryOffset > data.Length || data[index + GeometrySizeOffset] < 0)
            {
                return -1;
            }

            var geometryEnd = GetGeometryEnd(data, index);
            if (geometryEnd + PointsAfterGeometry > data.Length)
            {
                return -1;
            }

            var pointCount = (int)data[geometryEnd + PointCountAfterGeometry];
            // For a record at 0 whose geometry size is 4, geometryEnd is 6, the point count sits
            // at 12 and points start at 13; with two points, the next record begins at 19.
            var nextIndex = geometryEnd + PointsAfterGeometry + pointCount * PointSize;
            return pointCount >= 0 && nextIndex <= data.Length ? nextIndex : -1;
        }

        private static ViewPolyline CreatePolyline(double[] data, int index, int entityIndex)
        {
            var geometryEnd = GetGeometryEnd(data, index);
            var pointCount = (int)data[geometryEnd + PointCountAfterGeometry];
            // A record with fewer than two points yields no polyline, but Parse still moves past
            // it, so entity indices stay aligned.
            if (pointCount < 2)
            {
                return null;
            }

            var pointIndex = geometryEnd + PointsAfterGeometry;
            // The end point is the start of the last triple, and only x and y are kept.
            var endIndex = pointIndex + (pointCount - 1) * PointSize;
            return new ViewPolyline(
                entityIndex,
                (int)data[geometryEnd + LineStyleAfterGeometry],
                new ChainPoint(data[pointIndex], data[pointIndex + 1]),
                new ChainPoint(data[endIndex], data[endIndex + 1]));
        }

        private static int GetGeometryEnd(double[] data, int index)
        {
            return index + GeometryOffset + (int)data[index + GeometrySizeOffset];
        }
    }
}
