/*
 * Orders bodies first by creation order, then by a shape signature. The signature holds the
 * rounded bounding-box values, the vertex count and the vertex coordinates sorted into a fixed
 * order. Rounding to a grid lets values that differ only by tiny numeric noise compare equal.
 * Sorting the vertices makes the signature independent of the order in which they were listed.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal sealed class ModelBodyOrderKey
        : System.IComparable<ModelBodyOrderKey>
    {
        public const long UnknownCreationOrder = long.MaxValue;

        private const double CoordinateQuantum = 0.000001;

        private readonly long creationOrder;
        private readonly long[] shape;

        public ModelBodyOrderKey(long creationOrder, System.Collections.Generic.IList<double> box, System.Collections.Generic.IEnumerable<double[]> vertices)
        {
            this.creationOrder = creationOrder;
            shape = GetShape(box, vertices);
        }

        public int CompareTo(ModelBodyOrderKey other)
        {
            // A key sorts before null.
            if (other == null) return -1;
            int order = creationOrder.CompareTo(other.creationOrder);
            return order != 0 ? order : CompareSequences(shape, other.shape);
        }

        private static long[] GetShape(System.Collections.Generic.IList<double> box, System.Collections.Generic.IEnumerable<double[]> vertices)
        {
            System.Collections.Generic.List<long> values = new System.Collections.Generic.List<long>(
                System.Linq.Enumerable.Select(box ?? new double[0], (double coordinate) => Quantize(coordinate)));
            System.Collections.Generic.List<long[]> normalizedVertices = new System.Collections.Generic.List<long[]>(
                System.Linq.Enumerable.Select(vertices ?? new double[0][], (double[] point) => System.Linq.Enumerable.ToArray(
                    System.Linq.Enumerable.Select(point, (double coordinate) => Quantize(coordinate)))));
            normalizedVertices.Sort(CompareSequences);

            // The count sits between the box values and the vertex coordinates, so bodies with
            // equal boxes but different vertex counts differ at that entry before any coordinate
            // is compared.
            values.Add(normalizedVertices.Count);
            foreach (long[] vertex in normalizedVertices) values.AddRange(vertex);
            return values.ToArray();
        }

        private static long Quantize(double coordinate)
        {
            // Example: 0.0123456 divided by the quantum is about 12345.6, which rounds to 12346;
            // exact halves round away from zero, so -2.5 units becomes -3.
            return (long)System.Math.Round(coordinate / CoordinateQuantum, System.MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Lexicographic: the first differing entry decides, and when one sequence is a prefix of
        /// the other, the shorter sorts first, so [1, 2] comes before [1, 2, 0].
        /// </summary>
        private static int CompareSequences(long[] first, long[] second)
        {
            int length = System.Math.Min(first.Length, second.Length);
            for (int index = 0; index < length; index++)
            {
                int comparison = first[index].CompareTo(second[index]);
                if (comparison != 0) return comparison;
            }
            return first.Length.CompareTo(second.Length);
        }
    }
}
