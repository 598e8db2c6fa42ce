/*
 * Adds two toggle definitions for document properties to a list that the caller supplies. Both
 * belong to the section view labels group, apply to all document kinds, and carry a minimum
 * release year set through SinceVersion.
 */
using System.Collections.Generic;
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Preferences;
using DocumentKinds = ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds;
using ValueKind = ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceValueKind;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class DocumentPropertiesCatalog
    {
        private static void AddSectionViewLabelsGeneralDisplayDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The release gate comes from the shared constant SheetMetalBendNotesFontReleaseYear,
            // so changing that constant also moves this entry's gate.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "general_display_hide_section_view_cutting_line_shoulders",
                    SectionViewLabelsGroup,
                    "General display - Hide section view cutting line shoulders.",
                    swUserPreferenceToggle_e.swDetailingSectionHideShoulders,
                    DocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));
        }

        private static void AddSectionViewLabelsIncludeLocationLabelsForNewViewsDefinitions(
            List<SolidWorksPreferenceDefinition> definitions)
        {
            // This entry is gated to release year 2015. Its key must stay unique, because
            // SolidWorksPreferenceCatalog throws InvalidOperationException on a repeated key.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "section_view_labels_include_location_labels_for_new_views",
                    SectionViewLabelsGroup,
                    "Include location labels for new views.",
                    swUserPreferenceToggle_e.swDetailingSectionView_IncludeLocationLabelsForNewViews,
                    DocumentKinds.All),
                2015));
        }
    }
}
