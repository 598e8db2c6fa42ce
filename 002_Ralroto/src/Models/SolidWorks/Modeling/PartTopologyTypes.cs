/*
 * Lowercase string names for geometry types, with Other for any type not listed.
 */
namespace ralroto.Models.SolidWorks.Modeling
{
    internal static class PartTopologyTypes
    {
        /// <summary>
        /// Line through Spline name curve types, and Plane through Torus name surface types.
        /// </summary>
        public const string Line = "line";
        public const string Circle = "circle";
        public const string Arc = "arc";
        public const string Ellipse = "ellipse";
        public const string Spline = "spline";
        public const string Plane = "plane";
        public const string Cylinder = "cylinder";
        public const string Cone = "cone";
        public const string Sphere = "sphere";
        public const string Torus = "torus";
        public const string Other = "other";
    }
}
