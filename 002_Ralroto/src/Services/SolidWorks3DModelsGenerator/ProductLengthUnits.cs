/*
 * Converts product lengths to meters and reads a document's linear unit. Parameter text is parsed
 * as decimal, scaled to millimeters by GetMillimeters, then converted to double and divided by
 * 1000. Keeping decimal until that last step keeps factors such as 25.4 exact.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    using SolidWorks = global::SolidWorks;
    internal static class ProductLengthUnits
    {
        private const double MillimetersPerMeter = 1000d;

        /// <summary>
        /// Example: 12.7 with "in" gives 322.58 mm, which becomes 0.32258 m.
        /// </summary>
        public static double GetLengthInMeters(decimal value, string unit)
        {
            return Convert.ToDouble(GetMillimeters(value, unit)) / MillimetersPerMeter;
        }

        /// <summary>
        /// Halves the converted length. For example, a diameter of 10 mm gives a radius of 0.005 m.
        /// </summary>
        public static double GetRadiusInMeters(decimal diameter, string unit)
        {
            return GetLengthInMeters(diameter, unit) / 2d;
        }

        public static double GetMillimetersFromMeters(double meters)
        {
            return meters * MillimetersPerMeter;
        }

        public static double GetMetersFromMillimeters(double millimeters)
        {
            return millimeters / MillimetersPerMeter;
        }

        /// <summary>
        /// Case and surrounding spaces are ignored, and null counts as millimeters. Any
        /// unrecognized text, including "mm", returns the value unchanged. For example, " CM " with
        /// 2.5 gives 25.
        /// </summary>
        public static decimal GetMillimeters(decimal value, string unit)
        {
            switch ((unit ?? "mm").Trim().ToLowerInvariant())
            {
                case "m":
                    return value * 1000m;
                case "cm":
                    return value * 10m;
                case "in":
                case "inch":
                    return value * 25.4m;
                default:
                    return value;
            }
        }

        /// <summary>
        /// Reads the document's linear unit setting and maps it to meters. An unmapped unit type
        /// falls back to 1000 / 1,000,000 = 0.001, the millimeter value.
        /// </summary>
        public static double GetDocumentUnitInMeters(SolidWorks.Interop.sldworks.ModelDoc2 model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model", "[PRODUCTUNITS-001] Document is required to read its length unit.");
            }

            int unitType = model.GetUserPreferenceIntegerValue((int)SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swUnitsLinear);
            double unitLength;
            return GetUnitLengthsInMeters().TryGetValue(unitType, out unitLength) ? unitLength : MillimetersPerMeter / 1000000d;
        }

        /// <summary>
        /// Builds a new dictionary on each call. Feet-and-inches maps to the length of one foot.
        /// </summary>
        private static Dictionary<int, double> GetUnitLengthsInMeters()
        {
            return new Dictionary<int, double>
            {
                { (int)SolidWorks.Interop.swconst.swLengthUnit_e.swMM, 0.001d },
                { (int)SolidWorks.Interop.swconst.swLengthUnit_e.swCM, 0.01d },
                { (int)SolidWorks.Interop.swconst.swLengthUnit_e.swMETER, 1d },
                { (int)SolidWorks.Interop.swconst.swLengthUnit_e.swINCHES, 0.0254d },
                { (int)SolidWorks.Interop.swconst.swLengthUnit_e.swFEET, 0.3048d },
                { (int)SolidWorks.Interop.swconst.swLengthUnit_e.swFEETINCHES, 0.3048d },
                { (int)SolidWorks.Interop.swconst.swLengthUnit_e.swANGSTROM, 1e-10d },
                { (int)SolidWorks.Interop.swconst.swLengthUnit_e.swNANOMETER, 1e-9d },
                { (int)SolidWorks.Interop.swconst.swLengthUnit_e.swMICRON, 1e-6d },
                { (int)SolidWorks.Interop.swconst.swLengthUnit_e.swMIL, 2.54e-5d },
                { (int)SolidWorks.Interop.swconst.swLengthUnit_e.swUIN, 2.54e-8d }
            };
        }

        /// <summary>
        /// Returns false for null, empty or whitespace input.
        /// </summary>
        public static bool IsInchUnit(string unit)
        {
            string normalized = (unit ?? "").Trim().ToLowerInvariant();
            return normalized == "in" || normalized == "inch";
        }

        /// <summary>
        /// Parses with the invariant culture and with thousands separators disallowed, so "1,000"
        /// is rejected while "12.5" and "1e3" are accepted. A missing or invalid value throws
        /// ArgumentException carrying the caller's message. For example, "12.5" in mm returns
        /// 0.0125.
        /// </summary>
        public static double GetRequiredLength(
            ralroto.Models.StandardProducts.StandardProductParameters parameters,
            string key,
            string unit,
            string errorMessage)
        {
            decimal value;
            if (!decimal.TryParse(parameters.GetValue(key), System.Globalization.NumberStyles.Any & ~System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                throw new ArgumentException(errorMessage);
            }

            return GetLengthInMeters(value, unit);
        }
    }
}
