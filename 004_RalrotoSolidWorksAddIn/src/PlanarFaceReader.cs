using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn
{
    internal static class PlanarFaceReader
    {
        /// <summary>
        /// Every planar face of the body in body order; faces without a usable normal are skipped.
        /// A null body gives an empty list.
        /// </summary>
        public static List<PlanarFace> GetPlanarFaces(Body2 body)
        {
            var result = new List<PlanarFace>();
            object[] faces = body == null ? null : body.GetFaces() as object[];
            if (faces == null)
            {
                return result;
            }

            foreach (object value in faces)
            {
                Face2 face = value as Face2;
                Surface surface = face == null ? null : face.GetSurface() as Surface;
                double[] normal = face == null ? null : face.Normal as double[];
                Vector3 unitNormal;
                if (surface == null || !surface.IsPlane() || normal == null || normal.Length < 3
                    || !new Vector3(normal[0], normal[1], normal[2]).TryGetNormalized(out unitNormal))
                {
                    continue;
                }

                result.Add(new PlanarFace(face, unitNormal, face.GetArea()));
            }

            return result;
        }
    }
}
