/*
 * Translates between the text codes stored in the service mapping and ScrewThreadDisplay values,
 * and turns a selection into the list of displays to build. One table holds each code, enum value
 * and configuration name, and Parse, GetCode and GetConfigurationName all search it.
 * GetBuildDisplays expands AllConfigurations, drops duplicates, defaults to Cosmetic and returns
 * the result in the fixed build order.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks3DModelsGenerator
{
    /// <summary>
    /// Maps stable codes stored in the service mapping to thread display states.
    /// </summary>
    internal static class ScrewThreadDisplays
    {
        private sealed class DisplayInfo
        {
            public DisplayInfo(string code, ScrewThreadDisplay display, string configurationName)
            {
                Code = code;
                Display = display;
                ConfigurationName = configurationName;
            }

            public string Code { get; private set; }
            public ScrewThreadDisplay Display { get; private set; }
            public string ConfigurationName { get; private set; }
        }

        public const string Cosmetic = "cosmetic";
        public const string HelixCurve = "helix_curve";
        public const string FullThread = "full_thread";
        public const string AllConfigurations = "all_configurations";
        /// <summary>
        /// AllConfigurations has an empty configuration name, so GetConfigurationName throws for
        /// it.
        /// </summary>
        private static readonly DisplayInfo[] Displays =
        {
            new DisplayInfo(Cosmetic, ScrewThreadDisplay.Cosmetic, "Cosmetic thread"),
            new DisplayInfo(HelixCurve, ScrewThreadDisplay.HelixCurve, "Helix curve"),
            new DisplayInfo(FullThread, ScrewThreadDisplay.FullThread, "Full thread"),
            new DisplayInfo(AllConfigurations, ScrewThreadDisplay.AllConfigurations, "")
        };

        /// <summary>
        /// This is the fixed build order, returned as a new list on each call.
        /// </summary>
        public static List<ScrewThreadDisplay> GetAllBuildDisplays()
        {
            return new List<ScrewThreadDisplay>
            {
                ScrewThreadDisplay.Cosmetic,
                ScrewThreadDisplay.HelixCurve,
                ScrewThreadDisplay.FullThread
            };
        }

        /// <summary>
        /// A null input counts as empty. Any AllConfigurations entry returns all three displays at
        /// once. An empty selection becomes Cosmetic alone. Example: [FullThread, Cosmetic,
        /// FullThread] gives [Cosmetic, FullThread].
        /// </summary>
        public static List<ScrewThreadDisplay> GetBuildDisplays(IEnumerable<ScrewThreadDisplay> displays)
        {
            List<ScrewThreadDisplay> result = new List<ScrewThreadDisplay>();
            foreach (ScrewThreadDisplay display in displays ?? new List<ScrewThreadDisplay>())
            {
                if (display == ScrewThreadDisplay.AllConfigurations)
                    return GetAllBuildDisplays();

                if (!result.Contains(display))
                    result.Add(display);
            }

            if (result.Count == 0)
                result.Add(ScrewThreadDisplay.Cosmetic);

            return GetOrderedDisplays(result);
        }

        /// <summary>
        /// Walks the fixed order and keeps the selected displays, so input order never affects the
        /// build order.
        /// </summary>
        private static List<ScrewThreadDisplay> GetOrderedDisplays(
            List<ScrewThreadDisplay> selected)
        {
            List<ScrewThreadDisplay> result = new List<ScrewThreadDisplay>();
            foreach (ScrewThreadDisplay display in GetAllBuildDisplays())
                if (selected.Contains(display))
                    result.Add(display);

            return result;
        }

        /// <summary>
        /// Matching ignores case, so "Helix_Curve" gives HelixCurve; null or unknown codes give
        /// Cosmetic.
        /// </summary>
        public static ScrewThreadDisplay Parse(string value)
        {
            foreach (DisplayInfo display in Displays)
            {
                if (string.Equals(value, display.Code, StringComparison.OrdinalIgnoreCase))
                    return display.Display;
            }

            return ScrewThreadDisplay.Cosmetic;
        }

        public static string GetCode(ScrewThreadDisplay display)
        {
            return GetInfo(display).Code;
        }

        public static string GetConfigurationName(ScrewThreadDisplay display)
        {
            string name = GetInfo(display).ConfigurationName;
            if (string.IsNullOrEmpty(name))
                throw new InvalidOperationException(
                    "[THREADDISPLAY-001] The thread display has no configuration name.");

            return name;
        }

        /// <summary>
        /// Linear search over the table; a value without an entry throws.
        /// </summary>
        private static DisplayInfo GetInfo(ScrewThreadDisplay display)
        {
            foreach (DisplayInfo item in Displays)
                if (item.Display == display)
                    return item;

            throw new InvalidOperationException(
                "[THREADDISPLAY-002] Unknown thread display.");
        }
    }
}
