using System;
using System.Collections.Generic;

namespace Ralroto.SolidWorksAddIn.Threads
{
    /// <summary>
    /// Writes driven dimension equations for generated thread features.
    /// </summary>
    internal sealed class ThreadEquationWriter
    {
        /// <summary>
        /// The name referenced by the helix height equation.
        /// </summary>
        private const string HeightName = "Height";

        /// <summary>
        /// The name referenced by the helix height equation.
        /// </summary>
        private const string PitchName = "Pitch";

        /// <summary>
        /// The name referenced by the cosmetic-thread depth equation.
        /// </summary>
        private const string CosmeticLengthName = "Length";

        /// <summary>
        /// The display name of the cosmetic-thread end depth.
        /// </summary>
        private const string CosmeticLengthDefaultName = "D1";

        /// <summary>
        /// The length factor between modelling metres and drawing millimetres.
        /// </summary>
        private const double MillimetresPerMetre = 1000;

        /// <summary>
        /// Tolerates floating-point noise when finding target dimensions by value.
        /// </summary>
        private const double ValueTolerance = 0.000000001;

        /// <summary>
        /// The generated part being updated.
        /// </summary>
        private readonly SolidWorks.Interop.sldworks.ModelDoc2 _model;

        /// <summary>
        /// Creates a writer for one generated model.
        /// </summary>
        public ThreadEquationWriter(SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            _model = model;
        }

        /// <summary>
        /// Relates lead-in, tapped depth and undercut-path clearance to axis length.
        /// </summary>
        public void SetLengthEquations(ThreadFeatureSet features, ThreadBuildPlan plan)
        {
            // Both the axis sketch and the helix are needed because every equation references
            // them. Without either one, no equations are written.
            if (features.AxisSketch == null || features.Helix == null)
            {
                return;
            }

            string tappedDepth = GetReference("ThreadLength", features.AxisSketch);
            string leadIn = GetReference("HelixLeadIn", features.AxisSketch);
            string undercut = features.UndercutSketch == null ? null : GetReference("UndercutWidthG2", features.UndercutSketch);
            // The undercut reference stays null when there is no undercut sketch, and each
            // equation then leaves out its undercut term.
            SetHelixHeight(features.Helix, plan, tappedDepth + " + " + leadIn, undercut);
            foreach (SolidWorks.Interop.sldworks.Feature cosmeticThread in features.Annotations)
            {
                SetCosmeticLength(cosmeticThread, plan.Parameters, tappedDepth, undercut);
            }
        }

        /// <summary>
        /// Sets the helix height from lead-in length and one pitch.
        /// </summary>
        private void SetHelixHeight(
            SolidWorks.Interop.sldworks.Feature helix,
            ThreadBuildPlan plan,
            string lengthWithLeadIn,
            string undercut)
        {
            this.SetEquation("THREADEQ-001", "helix height", () =>
            {
                // These calls rename the matched dimensions, so the helix must have exactly one
                // dimension at each value, or fall back to a default name.
                string pitch = GetNamedReference(helix, plan.Pitch, PitchName, null);
                string height = GetNamedReference(helix, plan.Height, HeightName, null);
                string undercutLength = undercut == null ? string.Empty : " - " + undercut + " / 2";
                // For example, the equation reads: "Height@Helix" = "ThreadLength@Axis" +
                // "HelixLeadIn@Axis" + "Pitch@Helix" / 2 - "UndercutWidthG2@Undercut" / 2.
                return height + " = " + lengthWithLeadIn + " + " + pitch + " / 2" + undercutLength;
            });
        }

        /// <summary>
        /// Sets the cosmetic-thread depth from tapped depth and undercut-path length.
        /// </summary>
        private void SetCosmeticLength(
            SolidWorks.Interop.sldworks.Feature cosmeticThread,
            ThreadParameters parameters,
            string length,
            string undercut)
        {
            this.SetEquation("THREADEQ-002", "cosmetic thread length", () =>
            {
                // Dimensions are found by system value in metres, so the full thread length in
                // millimetres is divided by 1000 first.
                string designDepth = GetNamedReference(
                    cosmeticThread,
                    parameters.GetFullThreadLength() / MillimetresPerMetre,
                    CosmeticLengthName,
                    CosmeticLengthDefaultName);
                // The cosmetic depth subtracts the whole undercut width, whereas the helix height
                // subtracts half of it.
                string undercutLength = undercut == null ? string.Empty : " - " + undercut;
                return designDepth + " = " + length + undercutLength;
            });
        }

        /// <summary>
        /// Adds one equation while retaining the already generated model on a rejected input.
        /// </summary>
        private void SetEquation(string errorCode, string target, System.Func<string> createEquation)
        {
            // Any failure only logs a warning, so the features already built stay in the model
            // without this equation.
            try
            {
                string equation = createEquation();
                SolidWorks.Interop.sldworks.EquationMgr equationMgr = this._model.GetEquationMgr();
                // Add2 with index -1 appends the equation; a negative return value means it was
                // rejected.
                if (equationMgr != null && equationMgr.Add2(-1, equation, true) >= 0)
                {
                    return;
                }

                AddInDiagnosticsLog.WriteWarning(
                    errorCode,
                    "SOLIDWORKS did not accept the equation of the " + target + ": " + equation);
            }
            catch (Exception ex) when (ex is InvalidOperationException || ex is System.Runtime.InteropServices.COMException)
            {
                AddInDiagnosticsLog.WriteWarning(errorCode, "The " + target + " was left without an equation: " + ex.Message);
            }
        }

        /// <summary>
        /// Assigns a stable name to one feature dimension and returns its reference.
        /// </summary>
        private static string GetNamedReference(SolidWorks.Interop.sldworks.Feature feature, double systemValue, string name, string defaultName = null)
        {
            SolidWorks.Interop.sldworks.Dimension dimension = GetDimensionByValue(feature, systemValue, defaultName);
            // The rename happens before the equation is built, so the reference in the equation
            // resolves to this dimension.
            dimension.Name = name;
            return GetReference(name, feature);
        }

        /// <summary>
        /// Finds the single dimension at a value. When several share the value, the one named
        /// defaultName wins. Throws when none match, or when several match and none carries the
        /// default name.
        /// </summary>
        private static SolidWorks.Interop.sldworks.Dimension GetDimensionByValue(
            SolidWorks.Interop.sldworks.Feature feature,
            double systemValue,
            string defaultName)
        {
            List<SolidWorks.Interop.sldworks.Dimension> matches = GetDimensionsByValue(feature, systemValue);
            if (matches.Count == 1)
            {
                return matches[0];
            }

            if (matches.Count == 0)
            {
                throw new InvalidOperationException("[THREADEQ-004] " + feature.Name + " has no dimension with the expected value.");
            }

            SolidWorks.Interop.sldworks.Dimension defaultMatch = matches.Find(dimension => dimension.Name == defaultName);
            if (defaultMatch != null)
            {
                return defaultMatch;
            }

            throw new InvalidOperationException("[THREADEQ-003] Two dimensions of " + feature.Name + " have the same value.");
        }

        /// <summary>
        /// Walks every display dimension of the feature and collects those whose system value is
        /// within 1e-9 of the target.
        /// </summary>
        private static List<SolidWorks.Interop.sldworks.Dimension> GetDimensionsByValue(
            SolidWorks.Interop.sldworks.Feature feature,
            double systemValue)
        {
            List<SolidWorks.Interop.sldworks.Dimension> matches = new List<SolidWorks.Interop.sldworks.Dimension>();
            object displayDimensionValue = feature.GetFirstDisplayDimension();
            SolidWorks.Interop.sldworks.DisplayDimension displayDimension = displayDimensionValue as SolidWorks.Interop.sldworks.DisplayDimension;
            while (displayDimension != null)
            {
                SolidWorks.Interop.sldworks.Dimension dimension = displayDimension.GetDimension2(0);
                if (dimension != null && Math.Abs(dimension.SystemValue - systemValue) <= ValueTolerance)
                {
                    matches.Add(dimension);
                }

                object nextDisplayDimensionValue = feature.GetNextDisplayDimension(displayDimension);
                displayDimension = nextDisplayDimensionValue as SolidWorks.Interop.sldworks.DisplayDimension;
            }

            return matches;
        }

        /// <summary>
        /// Builds a quoted "name@feature" reference of the kind used in SOLIDWORKS equations.
        /// </summary>
        private static string GetReference(string dimensionName, SolidWorks.Interop.sldworks.Feature feature)
        {
            return "\"" + dimensionName + "@" + feature.Name + "\"";
        }
    }
}
