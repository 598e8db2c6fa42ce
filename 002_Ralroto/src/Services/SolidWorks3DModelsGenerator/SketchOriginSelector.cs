/*
 * Finds the model's origin as a sketch point by walking the feature tree from the first feature to
 * the first feature whose type name matches the origin profile type. It then returns the first
 * point of that feature's sketch, or null when nothing matches.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class SketchOriginSelector
    {
        private const string OriginFeatureTypeName = "OriginProfileFeature";

        public static SketchPoint GetOriginPoint(ModelDoc2 model)
        {
            Feature feature = (Feature)model.FirstFeature();
            while (feature != null)
            {
                if (feature.GetTypeName2() == OriginFeatureTypeName)
                {
                    return GetFirstSketchPoint(feature.GetSpecificFeature2() as Sketch);
                }

                feature = (Feature)feature.GetNextFeature();
            }

            return null;
        }

        private static SketchPoint GetFirstSketchPoint(Sketch sketch)
        {
            // Only the first point is used; a missing sketch, a non-array result or an empty point
            // list all give null.
            object[] sketchPoints = sketch == null ? null : sketch.GetSketchPoints2() as object[];
            return sketchPoints != null && sketchPoints.Length > 0 ? sketchPoints[0] as SketchPoint : null;
        }
    }
}
