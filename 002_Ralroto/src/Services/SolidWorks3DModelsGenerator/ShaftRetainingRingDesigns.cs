/*
 * Converts between the text design codes of the mapping and ShaftRetainingRingDesign, falling back
 * to Tapered in both directions.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Converts the design code of the mapping into the model enum.
    /// </summary>
    internal static class ShaftRetainingRingDesigns
    {
        public const string Tapered = "tapered";
        public const string Stepped = "stepped";

        private static readonly KeyValuePair<string, ShaftRetainingRingDesign>[] Designs =
            new KeyValuePair<string, ShaftRetainingRingDesign>[]
            {
                new KeyValuePair<string, ShaftRetainingRingDesign>(
                    Tapered,
                    ShaftRetainingRingDesign.Tapered),
                new KeyValuePair<string, ShaftRetainingRingDesign>(
                    Stepped,
                    ShaftRetainingRingDesign.Stepped)
            };

        /// <summary>
        /// Parses "tapered" or "stepped" regardless of case; anything else is tapered.
        /// </summary>
        public static ShaftRetainingRingDesign Parse(string value)
        {
            // Matching ignores case, so "STEPPED" gives Stepped; null, empty or unknown text gives
            // Tapered.
            foreach (KeyValuePair<string, ShaftRetainingRingDesign> design in Designs)
            {
                if (string.Equals(value, design.Key, StringComparison.OrdinalIgnoreCase))
                    return design.Value;
            }

            return ShaftRetainingRingDesign.Tapered;
        }

        /// <summary>
        /// Reverse lookup over the same table. A design without an entry gets the tapered code, so
        /// passing the result back to Parse gives Tapered or Stepped.
        /// </summary>
        public static string GetCode(ShaftRetainingRingDesign design)
        {
            foreach (KeyValuePair<string, ShaftRetainingRingDesign> entry in Designs)
            {
                if (entry.Value == design)
                    return entry.Key;
            }

            return Tapered;
        }
    }
}
