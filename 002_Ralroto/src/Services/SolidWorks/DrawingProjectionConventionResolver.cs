/*
 * Decides whether drawings use first-angle projection by checking, in order, the saved projection
 * setting, the drawing's dimensioning standard and the region of the current UI culture. An
 * explicit first- or third-angle setting always wins. Otherwise ANSI and JIS mean third angle,
 * DIN, GOST and GB mean first angle, and any other standard defers to the culture's region.
 */
using System;
using System.Globalization;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.Drawings;
using ralroto.Properties;
using ralroto.Services.Localization;

namespace ralroto.Services.SolidWorks
{
    /// <summary>
    /// Resolves the SolidWorks projection convention from explicit settings, document standards or the UI culture.
    /// </summary>
    internal static class DrawingProjectionConventionResolver
    {
        /// <summary>
        /// Regions that resolve to third angle; e.g. "en-US" gives third angle, while a culture in
        /// any other region, such as "de-DE", gives first angle.
        /// </summary>
        private static readonly string[] ThirdAngleRegions = { "US", "CA", "AU", "NZ", "JP", "KR", "TW" };

        public static bool IsFirstAngle(ModelDoc2 drawingModel)
        {
            return IsFirstAngle(
                GetMode(Settings.Default.drawings_projection_type),
                GetDraftingStandard(drawingModel),
                LocalizationService.Current.CurrentLanguage.Culture);
        }

        public static bool IsFirstAngle(DrawingProjectionMode mode, int draftingStandard, CultureInfo culture)
        {
            if (mode == DrawingProjectionMode.FirstAngle) return true;
            if (mode == DrawingProjectionMode.ThirdAngle) return false;
            bool? byStandard = IsFirstAngleByStandard(draftingStandard);
            return byStandard ?? IsFirstAngle(culture);
        }

        public static DrawingProjectionMode GetMode(int settingValue)
        {
            // A stored value that is not a member of DrawingProjectionMode falls back to Automatic
            // instead of failing.
            return Enum.IsDefined(typeof(DrawingProjectionMode), settingValue) ? (DrawingProjectionMode)settingValue : DrawingProjectionMode.Automatic;
        }

        public static bool? IsFirstAngleByStandard(int draftingStandard)
        {
            // Returns null for any standard not listed, so the caller falls through to the culture
            // check.
            switch ((swDetailingStandard_e)draftingStandard)
            {
                case swDetailingStandard_e.swDetailingStandardANSI:
                case swDetailingStandard_e.swDetailingStandardJIS:
                    return false;
                case swDetailingStandard_e.swDetailingStandardDIN:
                case swDetailingStandard_e.swDetailingStandardGOST:
                case swDetailingStandard_e.swDetailingStandardGB:
                    return true;
                default:
                    return null;
            }
        }

        public static bool IsFirstAngle(CultureInfo culture)
        {
            // Neutral cultures such as "en" carry no region, so they default to first angle, as do
            // a null culture and a name that RegionInfo rejects.
            if (culture == null || culture.IsNeutralCulture) return true;
            RegionInfo region;
            try { region = new RegionInfo(culture.Name); }
            catch (ArgumentException) { return true; }
            foreach (string value in ThirdAngleRegions)
            {
                if (string.Equals(region.TwoLetterISORegionName, value, StringComparison.OrdinalIgnoreCase)) return false;
            }
            return true;
        }

        private static int GetDraftingStandard(ModelDoc2 drawingModel)
        {
            // Yields 0 when there is no document or extension, and that 0 is then classified like
            // any other standard value.
            ModelDocExtension extension = drawingModel == null ? null : drawingModel.Extension;
            return extension == null ? 0 : extension.GetUserPreferenceInteger((int)swUserPreferenceIntegerValue_e.swDetailingDimensionStandard, (int)swUserPreferenceOption_e.swDetailingNoOptionSpecified);
        }
    }
}
