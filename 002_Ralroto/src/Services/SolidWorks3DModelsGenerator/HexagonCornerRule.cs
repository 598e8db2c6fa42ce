/*
 * Checks a hexagon's width across corners against its width across flats, allowing
 * RoundingAllowance above the sharp-corner diameter.
 */
using System;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class HexagonCornerRule
    {
        public const double RoundingAllowance = 0.00005; // m
        public const string RuleText = "Width across corners must be greater than the width across flats and at most 0.05 mm above the sharp-corner diameter.";

        public static double GetSharpCornerDiameter(double widthAcrossFlats)
        {
            // For example flats 0.01 give 0.011547, so corners up to 0.011597 are valid.
            return widthAcrossFlats / Math.Sqrt(3.0) * 2.0;
        }

        public static bool IsValid(double widthAcrossFlats, double widthAcrossCorners)
        {
            return widthAcrossCorners > widthAcrossFlats &&
                widthAcrossCorners <= GetSharpCornerDiameter(widthAcrossFlats) + RoundingAllowance;
        }
    }
}
