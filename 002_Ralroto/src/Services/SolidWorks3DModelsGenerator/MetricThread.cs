/*
 * Builds an ISO metric thread callout such as "M10 x 1.5" from product parameters, with both
 * values converted to millimetres, and computes a root diameter from a diameter and a pitch. Both
 * callout overloads share one parsing and formatting path. The root diameter is returned in the
 * unit of its inputs.
 */
using System.Globalization;
using System.Linq;
using ralroto.Models.StandardProducts;

namespace ralroto.Services.SolidWorks3DModelsGenerator {
    /// <summary>
    /// Provides ISO metric thread dimensions for 3D-model callouts.
    /// </summary>
    internal static class MetricThread {
        private const double RootDiameterFactor = 1.226869;

        /// <summary>
        /// Example: diameter 10 and pitch 1.5 give 10 - 1.226869 * 1.5 = 8.1597.
        /// </summary>
        public static double GetRootDiameter(double threadDiameter, double threadPitch) {
            return threadDiameter - RootDiameterFactor * threadPitch;
        }

        public static string GetCalloutText(StandardProductParameters parameters, string unit) {
            return GetCalloutText(parameters, unit, "thread_diameter");
        }

        public static string GetCalloutText(StandardProductParameters parameters, string unit, string diameterKey) {
            decimal threadDiameter, threadPitch;
            // A missing or unparseable value leaves the parsed value at 0, so the callout then
            // reads "M0".
            decimal.TryParse(parameters.GetValue(diameterKey), NumberStyles.Any, CultureInfo.InvariantCulture, out threadDiameter);
            decimal.TryParse(parameters.GetValue("thread_pitch"), NumberStyles.Any, CultureInfo.InvariantCulture, out threadPitch);
            return "M" + GetNumberText(ProductLengthUnits.GetMillimeters(threadDiameter, unit)) + " x " + GetNumberText(ProductLengthUnits.GetMillimeters(threadPitch, unit));
        }

        private static string GetNumberText(decimal value) {
            // Rounds to at most three decimals and drops trailing zeros, so 6.0 gives "6" and 1.25
            // gives "1.25".
            return value.ToString("0.###", CultureInfo.InvariantCulture);
        }
    }
}
