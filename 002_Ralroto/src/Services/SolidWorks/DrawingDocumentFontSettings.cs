/*
 * Maps short snake_case setting names to SolidWorks drawing text-format preference keys. The
 * mapping is held in one fixed, ordered list. GetSettings hands that list out for iteration, and
 * GetSettingName turns a key back into its name.
 */
using SolidWorks.Interop.swconst;
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks
{
    internal static class DrawingDocumentFontSettings
    {
        /// <summary>
        /// Callers see the entries in the order they are declared in Settings.
        /// DrawingFontUsageReader.ReadDocumentFonts walks this sequence, so its results keep the
        /// same order.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, swUserPreferenceTextFormat_e>> GetSettings()
        {
            return Settings;
        }

        /// <summary>
        /// Reverse lookup by linear scan over the 29 entries, for example
        /// swDetailingBalloonTextFormat gives "balloon". If two names shared a key, the earlier
        /// entry would win.
        /// </summary>
        public static string GetSettingName(swUserPreferenceTextFormat_e key)
        {
            foreach (KeyValuePair<string, swUserPreferenceTextFormat_e> item in Settings)
            {
                if (item.Value == key)
                {
                    return item.Key;
                }
            }

            // A key that is not in the list yields an empty string rather than null or an
            // exception, so callers should check the length.
            return "";
        }

        /// <summary>
        /// Shorthand that keeps each line of the list initializer below to a name and a key.
        /// </summary>
        private static KeyValuePair<string, swUserPreferenceTextFormat_e> Setting(string name, swUserPreferenceTextFormat_e key)
        {
            return new KeyValuePair<string, swUserPreferenceTextFormat_e>(name, key);
        }

        /// <summary>
        /// The names become DrawingDocumentFont.Setting values in ReadDocumentFonts. An entry added
        /// here is read there with no other change. All entries but the last use the swDetailing
        /// prefix. The last is the sheet-metal bend-notes format.
        /// </summary>
        private static readonly List<KeyValuePair<string, swUserPreferenceTextFormat_e>> Settings = new List<KeyValuePair<string, swUserPreferenceTextFormat_e>>
        {
            Setting("note", swUserPreferenceTextFormat_e.swDetailingNoteTextFormat),
            Setting("dimension", swUserPreferenceTextFormat_e.swDetailingDimensionTextFormat),
            Setting("section", swUserPreferenceTextFormat_e.swDetailingSectionTextFormat),
            Setting("detail", swUserPreferenceTextFormat_e.swDetailingDetailTextFormat),
            Setting("view_arrow", swUserPreferenceTextFormat_e.swDetailingViewArrowTextFormat),
            Setting("surface_finish", swUserPreferenceTextFormat_e.swDetailingSurfaceFinishTextFormat),
            Setting("weld_symbol", swUserPreferenceTextFormat_e.swDetailingWeldSymbolTextFormat),
            Setting("general_table", swUserPreferenceTextFormat_e.swDetailingGeneralTableTextFormat),
            Setting("balloon", swUserPreferenceTextFormat_e.swDetailingBalloonTextFormat),
            Setting("detail_label", swUserPreferenceTextFormat_e.swDetailingDetailLabelTextFormat),
            Setting("section_label", swUserPreferenceTextFormat_e.swDetailingSectionLabelTextFormat),
            Setting("bill_of_material", swUserPreferenceTextFormat_e.swDetailingBillOfMaterialTextFormat),
            Setting("hole_table", swUserPreferenceTextFormat_e.swDetailingHoleTableTextFormat),
            Setting("revision_table", swUserPreferenceTextFormat_e.swDetailingRevisionTableTextFormat),
            Setting("datum", swUserPreferenceTextFormat_e.swDetailingDatumTextFormat),
            Setting("geometric_tolerance", swUserPreferenceTextFormat_e.swDetailingGeometricToleranceTextFormat),
            Setting("auxiliary_label", swUserPreferenceTextFormat_e.swDetailingAuxiliaryLabelTextFormat),
            Setting("table", swUserPreferenceTextFormat_e.swDetailingTableTextFormat),
            Setting("view", swUserPreferenceTextFormat_e.swDetailingViewTextFormat),
            Setting("annotation", swUserPreferenceTextFormat_e.swDetailingAnnotationTextFormat),
            Setting("title_block_table", swUserPreferenceTextFormat_e.swDetailingTitleBlockTableTextFormat),
            Setting("ortho_label", swUserPreferenceTextFormat_e.swDetailingOrthoLabelTextFormat),
            Setting("bend", swUserPreferenceTextFormat_e.swDetailingBendTextFormat),
            Setting("section_label_name", swUserPreferenceTextFormat_e.swDetailingSectionLabelNameTextFormat),
            Setting("section_label_label", swUserPreferenceTextFormat_e.swDetailingSectionLabelLabelTextFormat),
            Setting("section_label_scale", swUserPreferenceTextFormat_e.swDetailingSectionLabelScaleTextFormat),
            Setting("section_label_delimiter", swUserPreferenceTextFormat_e.swDetailingSectionLabelDelimiterTextFormat),
            Setting("punch", swUserPreferenceTextFormat_e.swDetailingPunchTextFormat),
            Setting("sheet_metal_bend_notes", swUserPreferenceTextFormat_e.swSheetMetalBendNotesTextFormat)
        };
    }
}
