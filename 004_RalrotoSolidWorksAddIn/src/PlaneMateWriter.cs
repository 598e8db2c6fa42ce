using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn
{
    /// <summary>
    /// Mates the three origin planes (Front, Top, Right: the first three reference planes of the
    /// tree) of a component to three other planes, each pair coincident with the closest alignment.
    /// </summary>
    internal static class PlaneMateWriter
    {
        private const int OriginPlaneCount = 3;
        private const string PlaneTypeName = "RefPlane";
        private const int CoincidentMate = 0;
        private const int ClosestAlignment = 2;

        public static List<Feature> GetOriginPlanes(Feature firstFeature)
        {
            List<Feature> planes = new List<Feature>();
            for (Feature feature = firstFeature; feature != null && planes.Count < OriginPlaneCount;
                feature = (Feature)feature.GetNextFeature())
            {
                if (feature.GetTypeName2() == PlaneTypeName)
                {
                    planes.Add(feature);
                }
            }

            return planes;
        }

        /// <summary>
        /// The component's origin planes as they stand in the assembly; a component whose model is
        /// not loaded has none.
        /// </summary>
        public static List<Feature> GetOriginPlanes(Component2 component)
        {
            ModelDoc2 model = component.GetModelDoc2() as ModelDoc2;
            return model == null
                ? new List<Feature>()
                : GetOriginPlanes((Feature)model.FirstFeature())
                    .Select(plane => component.GetCorrespondingEntity(plane) as Feature)
                    .ToList();
        }

        /// <summary>
        /// The axes whose origin plane of the component already stands in one of its mates.
        /// </summary>
        public static MateAxisSelection GetMatedAxes(SldWorks application, Component2 component, List<Feature> planes)
        {
            List<object> references = ((component.GetMates() as object[]) ?? new object[0]).OfType<Mate2>()
                .SelectMany(mate => Enumerable.Range(0, mate.GetMateEntityCount()).Select(index => mate.MateEntity(index).Reference))
                .ToList();
            Func<int, bool> isMated = index => index < planes.Count && planes[index] != null
                && references.Any(reference => application.IsSame(reference, planes[index].GetSpecificFeature2()) == 1);
            return new MateAxisSelection(isMated(2), isMated(1), isMated(0));
        }

        /// <summary>
        /// Returns the number of mates added; a plane whose axis is already mated is skipped, and a
        /// pair that SOLIDWORKS refuses is logged and skipped.
        /// </summary>
        public static int AddMates(ModelDoc2 assembly, List<Feature> planes, List<Feature> targetPlanes, MateAxisSelection matedAxes)
        {
            int count = 0;
            for (int index = 0; index < OriginPlaneCount && index < planes.Count && index < targetPlanes.Count; index++)
            {
                if (planes[index] == null || targetPlanes[index] == null || matedAxes.IsPlaneMated(index))
                {
                    continue;
                }

                assembly.ClearSelection2(true);
                planes[index].Select2(false, 1);
                targetPlanes[index].Select2(true, 1);
                int error = 0;
                object mate = ((AssemblyDoc)assembly).AddMate5(CoincidentMate, ClosestAlignment, false,
                    0, 0, 0, 0, 0, 0, 0, 0, false, false, 0, out error);
                if (mate == null)
                {
                    AddInDiagnosticsLog.WriteWarning("PLANEMATE-001", "Plane mate " + index + " was not added, error " + error + ".");
                    continue;
                }

                count++;
            }

            assembly.ClearSelection2(true);
            assembly.EditRebuild3();
            return count;
        }
    }
}
