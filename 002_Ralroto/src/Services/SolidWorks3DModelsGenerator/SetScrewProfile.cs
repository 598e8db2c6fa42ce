using System.Linq;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// The revolve sketch of a set screw. Point segments that a point type does not use stay null.
    /// </summary>
    internal sealed class SetScrewProfile
    {
        public Feature SketchFeature { get; set; }
        public SketchSegment EndFace { get; set; }
        public SketchSegment SocketChamfer { get; set; }
        public SketchSegment Crest { get; set; }
        public SketchSegment PointCone { get; set; }
        public SketchSegment DogCylinder { get; set; }
        public SketchSegment TipFace { get; set; }
        public SketchSegment CupCone { get; set; }
        public SketchSegment BaseLine { get; set; }
        public SketchSegment Axis { get; set; }

        /// <summary>The closed outline in drawing order, from the socket centre round to the axis.</summary>
        public SketchSegment[] GetContour()
        {
            return new[] { EndFace, SocketChamfer, Crest, PointCone, DogCylinder, TipFace, CupCone, BaseLine }
                .Where(segment => segment != null)
                .ToArray();
        }
    }
}
