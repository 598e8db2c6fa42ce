/*
 * Walks the model's feature tree from its first feature and returns the RefPlane feature at the
 * given zero-based position among reference planes only, or null when the model has fewer planes
 * than that.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class ReferencePlaneSelector
    {
        public static Feature GetReferencePlane(ModelDoc2 model, int planeIndex)
        {
            var index = 0;
            var feature = (Feature)model.FirstFeature();
            while (feature != null)
            {
                if (feature.GetTypeName2() == "RefPlane")
                {
                    if (index == planeIndex)
                        return feature;
                    index++;
                }

                feature = (Feature)feature.GetNextFeature();
            }

            return null;
        }
    }
}
