using System;

namespace ralroto.Services.SolidWorks.Tables
{
    /// <summary>
    /// Translates table and cell geometry between millimetres and metres (SOLIDWORKS).
    /// </summary>
    internal static class DrawingTableUnits
    {
        private const double MetersToMillimeters = 1000;

        /// <summary>Converts a SOLIDWORKS geometry value from metres to millimetres.</summary>
        public static double GetMillimeters(double meters)
        {
            // Rounded to two decimals; for example 0.0123456 m gives 12.35 mm. GetMeters does not
            // round, so a round trip may differ slightly.
            return Math.Round(meters * MetersToMillimeters, 2);
        }

        /// <summary>Converts a geometry value from millimetres to SOLIDWORKS metres.</summary>
        public static double GetMeters(double millimeters)
        {
            return millimeters / MetersToMillimeters;
        }
    }
}
