/*
 * Walks the model's feature list from FirstFeature until a feature's type name matches the origin
 * profile type, then returns that sketch's first point. It returns null when no feature matches or
 * when the matching sketch has no points. AddOriginRelation relies on this to select the origin.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Finds the built-in Origin point of a sketch through the origin feature's type name.
    /// </summary>
    internal static class SketchOriginSelector
    {
        private const string OriginFeatureTypeName = "OriginProfileFeature";

        public static SketchPoint GetOriginPoint(ModelDoc2 model)
        {
            Feature feature = (Feature)model.FirstFeature();
            while (feature != null)
            {
                if (feature.GetTypeName2() == OriginFeatureTypeName)
                    return GetFirstSketchPoint(feature.GetSpecificFeature2() as Sketch);
                feature = (Feature)feature.GetNextFeature();
            }
            return null;
        }

        private static SketchPoint GetFirstSketchPoint(Sketch sketch)
        {
            var points = sketch == null ? null : sketch.GetSketchPoints2() as object[];
            return points == null || points.Length == 0 ? null : points[0] as SketchPoint;
        }
    }
}
