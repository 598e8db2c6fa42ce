/*
 * Collects the features created for one thread into four category lists and four single named
 * slots, and returns the listed ones as one flat list. The named slots are separate properties and
 * are not in that list unless a caller also adds them to a category.
 */
using System.Collections.Generic;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Keeps generated thread features out of the design tree view.
    /// </summary>
    internal sealed class ThreadFeatureSet
    {
        public ThreadFeatureSet()
        {
            ReferenceGeometry = new List<Feature>();
            Sketches = new List<Feature>();
            Solids = new List<Feature>();
            Annotations = new List<Feature>();
        }

        public List<Feature> ReferenceGeometry { get; }
        public List<Feature> Sketches { get; }
        public List<Feature> Solids { get; }
        public List<Feature> Annotations { get; }
        public Feature AxisSketch { get; set; }
        public Feature Helix { get; set; }
        public Feature UndercutSketch { get; set; }
        public Feature ThreadSweep { get; set; }

        /// <summary>
        /// Skips null, so a feature creation that returned nothing can be passed straight in; the
        /// group itself must be non-null.
        /// </summary>
        public void Add(List<Feature> group, Feature feature)
        {
            if (feature == null)
                return;

            group.Add(feature);
        }

        /// <summary>
        /// A new list is built on each call, in the order annotations, solids, reference geometry,
        /// then sketches.
        /// </summary>
        public List<Feature> GetFoldableFeatures()
        {
            var features = new List<Feature>();
            features.AddRange(Annotations);
            features.AddRange(Solids);
            features.AddRange(ReferenceGeometry);
            features.AddRange(Sketches);
            return features;
        }
    }
}
