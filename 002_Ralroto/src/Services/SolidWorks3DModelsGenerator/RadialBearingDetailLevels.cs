/*
 * Maps detail levels of radial bearing models to lowercase string codes and back, and expands the
 * AllConfigurations choice into the concrete levels to build. Parse and GetCode both scan the same
 * Levels table, so a code added there becomes both parseable and printable. BuildLevels separately
 * lists what "all configurations" produces.
 */
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    internal static class RadialBearingDetailLevels
    {
        public const string Envelope = "envelope";
        public const string Rings = "rings";
        public const string RollingElements = "rolling_elements";
        public const string SimplifiedIso = "simplified_iso_8826";
        public const string SimplifiedGost = "simplified_gost_2420";
        public const string SimplifiedIsoSolid = "simplified_iso_8826_solid";
        public const string SimplifiedGostSolid = "simplified_gost_2420_solid";
        public const string AllConfigurations = "all_configurations";

        /// <summary>
        /// Code-to-level pairs are kept in one array so lookups can run in both directions; if two
        /// entries ever share a code or a level, the first match wins.
        /// </summary>
        private static readonly KeyValuePair<string, RadialBearingDetailLevel>[] Levels =
        {
            CreateLevel(Envelope, RadialBearingDetailLevel.Envelope),
            CreateLevel(Rings, RadialBearingDetailLevel.Rings),
            CreateLevel(RollingElements, RadialBearingDetailLevel.RollingElements),
            CreateLevel(SimplifiedIso, RadialBearingDetailLevel.SimplifiedIso),
            CreateLevel(SimplifiedGost, RadialBearingDetailLevel.SimplifiedGost),
            CreateLevel(SimplifiedIsoSolid, RadialBearingDetailLevel.SimplifiedIsoSolid),
            CreateLevel(SimplifiedGostSolid, RadialBearingDetailLevel.SimplifiedGostSolid),
            CreateLevel(AllConfigurations, RadialBearingDetailLevel.AllConfigurations)
        };

        /// <summary>
        /// AllConfigurations is left out because it stands for this whole set rather than being a
        /// single model to build.
        /// </summary>
        private static readonly RadialBearingDetailLevel[] BuildLevels =
        {
            RadialBearingDetailLevel.Envelope,
            RadialBearingDetailLevel.Rings,
            RadialBearingDetailLevel.RollingElements,
            RadialBearingDetailLevel.SimplifiedIso,
            RadialBearingDetailLevel.SimplifiedGost,
            RadialBearingDetailLevel.SimplifiedIsoSolid,
            RadialBearingDetailLevel.SimplifiedGostSolid
        };

        /// <summary>
        /// Returns a fresh copy on each call, so callers can change the list without altering the
        /// shared array.
        /// </summary>
        public static List<RadialBearingDetailLevel> GetAllBuildLevels()
        {
            return new List<RadialBearingDetailLevel>(BuildLevels);
        }

        /// <summary>
        /// AllConfigurations expands to the seven build levels; any other value, including one
        /// absent from the table, comes back alone in a one-element list.
        /// </summary>
        public static List<RadialBearingDetailLevel> GetBuildLevels(
            RadialBearingDetailLevel level)
        {
            return level == RadialBearingDetailLevel.AllConfigurations
                ? GetAllBuildLevels()
                : new List<RadialBearingDetailLevel> { level };
        }

        /// <summary>
        /// Matching ignores case, so "Rings" and "RINGS" both give Rings; null, empty or unknown
        /// codes silently fall back to Envelope rather than failing.
        /// </summary>
        public static RadialBearingDetailLevel Parse(string value)
        {
            foreach (KeyValuePair<string, RadialBearingDetailLevel> item in Levels)
            {
                if (string.Equals(value, item.Key, System.StringComparison.OrdinalIgnoreCase))
                {
                    return item.Value;
                }
            }
            return RadialBearingDetailLevel.Envelope;
        }

        /// <summary>
        /// An enum value with no table entry falls back to the "envelope" code, so the result is
        /// never null.
        /// </summary>
        public static string GetCode(RadialBearingDetailLevel level)
        {
            foreach (KeyValuePair<string, RadialBearingDetailLevel> item in Levels)
            {
                if (item.Value == level)
                {
                    return item.Key;
                }
            }
            return Envelope;
        }

        /// <summary>
        /// True for the four simplified ISO and GOST variants, whether solid or not.
        /// </summary>
        public static bool IsSimplified(RadialBearingDetailLevel level)
        {
            return level == RadialBearingDetailLevel.SimplifiedIso ||
                level == RadialBearingDetailLevel.SimplifiedGost ||
                level == RadialBearingDetailLevel.SimplifiedIsoSolid ||
                level == RadialBearingDetailLevel.SimplifiedGostSolid;
        }

        private static KeyValuePair<string, RadialBearingDetailLevel> CreateLevel(
            string code,
            RadialBearingDetailLevel level)
        {
            return new KeyValuePair<string, RadialBearingDetailLevel>(code, level);
        }
    }
}
