using System.Collections.Generic;

namespace ralroto.Models.SolidWorks.Modeling
{
    /// <summary>Describes one SolidWorks Part reference plane.</summary>
    internal sealed class PartReferencePlaneInfo
    {
        /// <summary>
        /// Name starts empty. OriginMm and Normal stay null until set.
        /// </summary>
        public PartReferencePlaneInfo()
        {
            Name = "";
        }

        /// <summary>Display name from the FeatureManager tree.</summary>
        public string Name { get; set; }

        /// <summary>Point on the plane in millimetres [x, y, z].</summary>
        public double[] OriginMm { get; set; }

        /// <summary>Vector normal to the plane [x, y, z].</summary>
        public double[] Normal { get; set; }

        /// <summary>True for a standard plane.</summary>
        public bool IsStandard { get; set; }
    }

    /// <summary>Packages reference planes with the FeatureManager report.</summary>
    internal sealed class PartReferencePlaneReport
    {
        /// <summary>
        /// Planes starts empty. Plane is set separately and is not derived from Planes.
        /// </summary>
        public PartReferencePlaneReport(ModelingFeatureReport featureReport)
        {
            FeatureReport = featureReport;
            Planes = new List<PartReferencePlaneInfo>();
        }

        public ModelingFeatureReport FeatureReport { get; private set; }

        /// <summary>First matched plane.</summary>
        public PartReferencePlaneInfo Plane { get; set; }

        public List<PartReferencePlaneInfo> Planes { get; private set; }
    }
}
