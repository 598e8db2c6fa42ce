/*
 * Gathers the faces and edges of a part's solid bodies into flat lists, so that a position in a
 * list can serve as a face or edge index. Bodies are taken in the order returned by
 * ModelBodyOrder.Sort, and each body's faces and edges follow in the order SolidWorks returns
 * them. The static name helpers turn such an index, and optionally a configuration number, into a
 * name string. They do not need an instance.
 */
using System;
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks3DModelsGenerator {
    /// <summary>
    /// Provides deterministic face and edge indexes for generated 3D models.
    /// </summary>
    internal sealed class ModelTopologyIndex {
        /// <summary>
        /// Names are built from these prefixes plus a one-based index, so face 0 becomes
        /// "RALROTO-F1" and edge 4 becomes "RALROTO-E5".
        /// </summary>
        private const string FaceNamePrefix = "RALROTO-F";
        private const string EdgeNamePrefix = "RALROTO-E";
        private const string ConfigurationSuffix = "-C";

        /// <summary>
        /// Private, so instances come only from Read or CreateEmpty.
        /// </summary>
        private ModelTopologyIndex(List<Face2> faces, List<Edge> edges, int bodyCount) {
            Faces = faces;
            Edges = edges;
            BodyCount = bodyCount;
        }

        public IReadOnlyList<Face2> Faces { get; private set; }
        public IReadOnlyList<Edge> Edges { get; private set; }
        public int BodyCount { get; private set; }

        public static ModelTopologyIndex Read(ModelDoc2 model) {
            PartDoc partDoc = model as PartDoc;
            // Passing false for the visible-only flag asks for hidden solid bodies as well as
            // visible ones.
            object[] bodies = partDoc == null ? null : partDoc.GetBodies2((int)swBodyType_e.swSolidBody, false) as object[];
            // A document that is not a part, or a part with no bodies array, gives an empty index
            // with BodyCount 0.
            if (bodies == null) {
                return CreateEmpty();
            }

            List<Face2> faces = new List<Face2>();
            List<Edge> edges = new List<Edge>();
            // Faces of earlier bodies come before faces of later ones, so each index depends on
            // the body order as well as on the face order within a body.
            List<Body2> sortedBodies = ModelBodyOrder.Sort(bodies);
            foreach (Body2 body in sortedBodies) {
                AddItems(faces, body.GetFaces() as object[]);
                AddItems(edges, body.GetEdges() as object[]);
            }

            return new ModelTopologyIndex(faces, edges, sortedBodies.Count);
        }

        public static ModelTopologyIndex CreateEmpty() {
            return new ModelTopologyIndex(new List<Face2>(), new List<Edge>(), 0);
        }

        /// <summary>
        /// Null arrays and entries that are not of type T are skipped, so every skipped entry moves
        /// the later items down by one index.
        /// </summary>
        private static void AddItems<T>(List<T> target, object[] items) where T : class {
            if (items == null) {
                return;
            }

            foreach (object item in items) {
                T typedItem = item as T;
                if (typedItem != null) {
                    target.Add(typedItem);
                }
            }
        }

        public static string GetFaceName(int index) {
            return FaceNamePrefix + (index + 1);
        }

        public static string GetEdgeName(int index) {
            return EdgeNamePrefix + (index + 1);
        }

        /// <summary>
        /// Appends the configuration number, e.g. index 2 in configuration 3 gives
        /// "RALROTO-F3-C3".
        /// </summary>
        public static string GetFaceName(int index, int configurationNumber) {
            return GetFaceName(index) + ConfigurationSuffix + configurationNumber;
        }

        /// <summary>
        /// Example: edge index 0 in configuration 2 gives "RALROTO-E1-C2".
        /// </summary>
        public static string GetEdgeName(int index, int configurationNumber) {
            return GetEdgeName(index) + ConfigurationSuffix + configurationNumber;
        }
    }
}
