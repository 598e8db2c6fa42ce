using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn
{
    /// <summary>
    /// A flat face of a body with its unit normal and area.
    /// </summary>
    internal sealed class PlanarFace
    {
        public PlanarFace(Face2 face, Vector3 normal, double area)
        {
            Face = face;
            Normal = normal;
            Area = area;
        }

        public Face2 Face { get; }

        public Vector3 Normal { get; }

        public double Area { get; }
    }
}
