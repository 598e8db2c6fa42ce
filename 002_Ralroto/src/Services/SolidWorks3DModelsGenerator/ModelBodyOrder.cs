/*
 * Puts a set of bodies into a repeatable order. Sort keeps only the Body2 items and builds a key
 * for each from its earliest feature ID, bounding box and vertex points. GetOrder sorts the body
 * indexes by those keys, breaking ties by original index so equal keys keep their input order.
 */
namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    internal static class ModelBodyOrder
    {
        public static System.Collections.Generic.List<SolidWorks.Interop.sldworks.Body2> Sort(object[] bodies)
        {
            System.Collections.Generic.List<SolidWorks.Interop.sldworks.Body2> solids = bodies == null ? new System.Collections.Generic.List<SolidWorks.Interop.sldworks.Body2>()
                : new System.Collections.Generic.List<SolidWorks.Interop.sldworks.Body2>(System.Linq.Enumerable.OfType<SolidWorks.Interop.sldworks.Body2>(bodies));
            // Empty and single-body lists are returned without reading any keys.
            if (solids.Count < 2) return solids;
            return new System.Collections.Generic.List<SolidWorks.Interop.sldworks.Body2>(System.Linq.Enumerable.Select(GetOrder(new System.Collections.Generic.List<ModelBodyOrderKey>(System.Linq.Enumerable.Select(solids, (SolidWorks.Interop.sldworks.Body2 body) => ReadKey(body)))), (int index) => solids[index]));
        }

        public static System.Collections.Generic.List<int> GetOrder(System.Collections.Generic.IList<ModelBodyOrderKey> keys)
        {
            // Positions are sorted rather than keys so the result maps back to the input. The
            // index fallback in CompareRead makes the order stable, which List.Sort alone does not
            // guarantee.
            System.Collections.Generic.List<int> order = new System.Collections.Generic.List<int>(System.Linq.Enumerable.Range(0, keys.Count));
            order.Sort((int first, int second) => CompareRead(keys, first, second));
            return order;
        }

        private static int CompareRead(System.Collections.Generic.IList<ModelBodyOrderKey> keys, int first, int second)
        {
            int comparison = keys[first].CompareTo(keys[second]);
            return comparison != 0 ? comparison : first.CompareTo(second);
        }

        private static ModelBodyOrderKey ReadKey(SolidWorks.Interop.sldworks.Body2 body)
        {
            return new ModelBodyOrderKey(GetCreationOrder(body), body.GetBodyBox() as double[], GetVertexPoints(body));
        }

        /// <summary>
        /// The body's smallest feature ID is its creation order. A body with no features or no
        /// feature list keeps UnknownCreationOrder and sorts after the others. Example: features
        /// with IDs 7 and 3 give 3.
        /// </summary>
        private static long GetCreationOrder(SolidWorks.Interop.sldworks.Body2 body)
        {
            object[] features = body.GetFeatures() as object[];
            if (features == null) return ModelBodyOrderKey.UnknownCreationOrder;

            long order = ModelBodyOrderKey.UnknownCreationOrder;
            foreach (SolidWorks.Interop.sldworks.Feature feature in System.Linq.Enumerable.OfType<SolidWorks.Interop.sldworks.Feature>(features))
            {
                order = System.Math.Min(order, feature.GetID());
            }
            return order;
        }

        /// <summary>
        /// Vertices without a point are skipped; a null vertex list gives an empty list.
        /// </summary>
        private static System.Collections.Generic.List<double[]> GetVertexPoints(SolidWorks.Interop.sldworks.Body2 body)
        {
            object[] vertices = body.GetVertices() as object[];
            return vertices == null ? new System.Collections.Generic.List<double[]>()
                : new System.Collections.Generic.List<double[]>(System.Linq.Enumerable.Where(System.Linq.Enumerable.Select(System.Linq.Enumerable.OfType<SolidWorks.Interop.sldworks.Vertex>(vertices), (SolidWorks.Interop.sldworks.Vertex vertex) => vertex.GetPoint() as double[]), (double[] point) => point != null));
        }
    }
}
