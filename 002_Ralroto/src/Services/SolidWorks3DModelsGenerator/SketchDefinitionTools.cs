/*
 * Gives features unique names by checking candidate names against the feature tree, renames
 * feature dimensions, adds midpoint relations through SketchConstraintBuilder's selection helpers,
 * and offers small sketch queries. Naming works in three steps: it validates the feature and base
 * name, finds a free name with GetUniqueName, then assigns that name and reads it back. When
 * SolidWorks keeps a different name, it traces a warning rather than throwing.
 */
using SolidWorks.Interop.sldworks;
using System;
using System.Diagnostics;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class SketchDefinitionTools
    {
        /// <summary>
        /// Names whichever feature was added last, so it has to run right after the sketch is
        /// created and before any other feature is added.
        /// </summary>
        public static string SetActiveSketchName(ModelDoc2 model, string baseName)
        {
            var feature = model.Extension.GetLastFeatureAdded();
            if (feature == null)
            {
                throw new InvalidOperationException("[SKETCHDEF-001] The sketch feature to name is unavailable.");
            }
            return SetFeatureName(model, feature, baseName);
        }

        /// <summary>
        /// Returns the name actually applied, which can differ from the unique name when SolidWorks
        /// refuses it, so callers should use the return value rather than baseName.
        /// </summary>
        public static string SetFeatureName(ModelDoc2 model, Feature feature, string baseName)
        {
            ValidateFeatureNaming(feature, baseName);
            var firstFeature = model.FirstFeature() as Feature;
            var uniqueName = GetUniqueName(baseName, candidate => IsFeatureNameInUse(firstFeature, candidate));
            feature.Name = uniqueName;
            var actualName = feature.Name;
            if (!IsNameApplied(uniqueName, actualName))
            {
                System.Diagnostics.Trace.TraceWarning("[SKETCHDEF-002] SolidWorks kept the feature name " + actualName + " instead of " + uniqueName + ".");
            }
            return actualName;
        }

        /// <summary>
        /// Looks up the dimension by the feature's parameter name and renames it. A missing feature
        /// or parameter throws SKETCHDEF-003, while a refused name is only traced.
        /// </summary>
        public static void SetFeatureDimensionName(Feature feature, string dimensionName, string name)
        {
            var dimension = feature == null ? null : feature.Parameter(dimensionName) as Dimension;
            if (dimension == null)
            {
                throw new InvalidOperationException("[SKETCHDEF-003] Feature dimension " + dimensionName + " is unavailable.");
            }
            dimension.Name = name;
            var actualName = dimension.Name;
            if (!IsNameApplied(name, actualName))
            {
                System.Diagnostics.Trace.TraceWarning("[SKETCHDEF-004] SolidWorks kept the feature dimension name " + actualName + " instead of " + name + ".");
            }
        }

        /// <summary>
        /// Tries baseName itself, then appends 2, 3 and so on until the predicate reports the name
        /// as free; for example, with Sketch and Sketch2 taken, the result is Sketch3. The suffix 1
        /// is never produced.
        /// </summary>
        internal static string GetUniqueName(string baseName, Func<string, bool> isNameInUse)
        {
            string uniqueName = baseName;
            int suffix = 1;
            while (isNameInUse(uniqueName))
            {
                uniqueName = baseName + (++suffix);
            }
            return uniqueName;
        }

        /// <summary>
        /// This check is case-sensitive while the in-use search ignores case, so a name kept with
        /// other casing still counts as not applied.
        /// </summary>
        internal static bool IsNameApplied(string requestedName, string actualName)
        {
            return string.Equals(requestedName, actualName, StringComparison.Ordinal);
        }

        private static void ValidateFeatureNaming(Feature feature, string baseName)
        {
            if (feature == null)
            {
                throw new ArgumentNullException("feature", "[SKETCHDEF-005] The feature to name is missing.");
            }
            if (string.IsNullOrWhiteSpace(baseName))
            {
                throw new ArgumentException("[SKETCHDEF-006] A feature name is required.", "baseName");
            }
        }

        /// <summary>
        /// Walks the top-level features and, for each, its direct sub-features; sub-features of
        /// sub-features are not visited. A null start feature means no name is in use.
        /// </summary>
        private static bool IsFeatureNameInUse(Feature feature, string name)
        {
            var current = feature;
            while (current != null)
            {
                if (string.Equals(current.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                if (IsSubFeatureNameInUse(current.GetFirstSubFeature() as Feature, name))
                {
                    return true;
                }
                current = current.GetNextFeature() as Feature;
            }
            return false;
        }

        private static bool IsSubFeatureNameInUse(Feature feature, string name)
        {
            var current = feature;
            while (current != null)
            {
                if (string.Equals(current.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                current = current.GetNextSubFeature() as Feature;
            }
            return false;
        }

        private const string MidpointRelation = "sgATMIDDLE";

        /// <summary>
        /// The origin is selected first, replacing the selection, and the line is appended, which
        /// is the reverse of the order in SketchConstraintBuilder.AddOriginRelation.
        /// </summary>
        public static void AddOriginMidpointRelation(ModelDoc2 model, SketchSegment line)
        {
            model.ClearSelection2(true);
            var origin = SketchOriginSelector.GetOriginPoint(model);
            if (origin == null || !origin.Select4(false, null))
            {
                throw new InvalidOperationException("[SKETCHDEF-007] Failed to select the sketch origin.");
            }
            SketchConstraintBuilder.SelectSegment(line, true);
            model.SketchAddConstraints(MidpointRelation);
            model.ClearSelection2(true);
        }

        public static void AddMidpointRelation(ModelDoc2 model, SketchPoint point, SketchSegment line)
        {
            model.ClearSelection2(true);
            SketchConstraintBuilder.SelectPoint(point, false);
            SketchConstraintBuilder.SelectSegment(line, true);
            model.SketchAddConstraints(MidpointRelation);
            model.ClearSelection2(true);
        }

        public static SketchPoint GetArcCenter(SketchSegment segment)
        {
            var arc = segment as SketchArc;
            var center = arc == null ? null : arc.GetCenterPoint2() as SketchPoint;
            if (center == null)
            {
                throw new InvalidOperationException("[SKETCHDEF-008] The sketch arc center is unavailable.");
            }
            return center;
        }

        public static void SetDimensionDriven(ModelDoc2 model, string sketchName, string name)
        {
            // The parameter is looked up by the full name@sketch form, for example W@Profile for
            // dimension W in sketch Profile.
            var dimension = model.Parameter(name + "@" + sketchName) as Dimension;
            if (dimension == null)
            {
                throw new InvalidOperationException("[SKETCHDEF-009] Reference dimension " + name + "@" + sketchName + " is unavailable.");
            }
            dimension.DrivenState = 1;
        }

        /// <summary>
        /// Only a constrained status of 3 passes silently. With no active sketch the status is
        /// taken as 0, so a warning is always written in that case.
        /// </summary>
        public static void TraceIncompleteDefinition(ModelDoc2 model, string sketchName)
        {
            var sketch = model.SketchManager.ActiveSketch;
            var status = sketch == null ? 0 : sketch.GetConstrainedStatus();
            if (status == 3)
            {
                return;
            }
            System.Diagnostics.Trace.TraceWarning("[SKETCHDEF-010] Sketch " + sketchName + " is not fully defined, constrained status " + status + ".");
        }

        /// <summary>
        /// The offset is 12 percent of the larger extent, for example 0.12 × 0.1 = 0.012 for a
        /// width of 0.1 and a height of 0.05.
        /// </summary>
        public static double GetLabelOffset(double width, double height)
        {
            return 0.12 * Math.Max(width, height);
        }
    }
}
