/*
 * Builds part of the catalog of SolidWorks document-property definitions for the Detailing,
 * Borders, Centerlines and Center Marks, Virtual Sharps and font pages. Each Add method appends
 * entries to a caller-supplied list, and the page-level methods call their section methods in a
 * fixed order, so entries land in the list in call order. Each entry pairs a string key, a group,
 * a display title and a swconst preference id with the document kinds it applies to. Entries
 * wrapped in SolidWorksPreferenceFactory.SinceVersion carry a minimum release year. Font entries
 * go through CreateFont, which derives their key from the font preference itself and throws if no
 * name can be derived.
 */
using System;
using System.Collections.Generic;
using ralroto.Models.SolidWorks.Preferences;
using swconst = SolidWorks.Interop.swconst;
using static ralroto.Services.SolidWorks.Preferences.SolidWorksPreferenceOptionSets;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class DocumentPropertiesCatalog
    {
        /// <summary>
        /// Appends five assembly-related auto-insert toggles to the Detailing group, all for every
        /// document kind. The first three carry no SinceVersion wrapper. The last two are wrapped,
        /// so they carry a release year that the plain toggles lack.
        /// </summary>
        private static void AddDetailingAutoInsertOnViewCreationDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("auto_insert_on_view_creation_center_marks_holes_assembly", DetailingGroup, "Auto insert on view creation - Center marks-holes -assembly.", swconst.swUserPreferenceToggle_e.swDetailingAutoInsertCenterMarksForHolesAsm, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("auto_insert_on_view_creation_center_marks_fillets_assembly", DetailingGroup, "Auto insert on view creation - Center marks-fillets -assembly.", swconst.swUserPreferenceToggle_e.swDetailingAutoInsertCenterMarksForFilletsAsm, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("auto_insert_on_view_creation_center_marks_slots_assembly", DetailingGroup, "Auto insert on view creation - Center marks-slots -assembly.", swconst.swUserPreferenceToggle_e.swDetailingAutoInsertCenterMarksForSlotsAsm, SolidWorksDocumentKinds.All));
            // The dowel-symbol toggle reuses SheetMetalBendNotesFontReleaseYear as its minimum
            // year, so changing that constant also moves this entry's year.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("auto_insert_on_view_creation_dowel_symbols_assembly", DetailingGroup, "Auto insert on view creation - Dowel Symbols -assembly.", swconst.swUserPreferenceToggle_e.swDetailingAutoInsertDowelSymbolsAsm, SolidWorksDocumentKinds.All), SheetMetalBendNotesFontReleaseYear));
            // This entry uses a literal minimum year of 2015 rather than a named constant.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("auto_insert_on_view_creation_connection_lines_to_hole_patterns_with_center_marks", DetailingGroup, "Auto insert on view creation - Connection Lines to hole patterns with center marks.", swconst.swUserPreferenceToggle_e.swDetailingConnectionLinesHolePatternsCenterMarks, SolidWorksDocumentKinds.All), 2015));
        }

        /// <summary>
        /// Appends three auto-insert toggles with no version wrapper. Keys follow the same
        /// auto_insert_on_view_creation_ prefix as the other auto-insert method, so a new key here
        /// must not repeat one used there.
        /// </summary>
        private static void AddDetailingAutoInsertOnViewCreationDefinitions3(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("auto_insert_on_view_creation_centerlines", DetailingGroup, "Auto insert on view creation - Centerlines.", swconst.swUserPreferenceToggle_e.swDetailingAutoInsertCenterLines, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("auto_insert_on_view_creation_balloons", DetailingGroup, "Auto insert on view creation - Balloons.", swconst.swUserPreferenceToggle_e.swDetailingAutoInsertBalloons, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("auto_insert_on_view_creation_dimensions_marked_for_drawing", DetailingGroup, "Auto insert on view creation - Dimensions marked for drawing.", swconst.swUserPreferenceToggle_e.swDetailingAutoInsertDimsMarkedForDrawing, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// A single-entry section method for the Detailing group. Keeping it separate lets the page
        /// method decide where in the list this entry falls.
        /// </summary>
        private static void AddDetailingCosmeticThreadDisplayDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("cosmetic_thread_display_high_quality", DetailingGroup, "Cosmetic thread display - High quality.", swconst.swUserPreferenceToggle_e.swDetailingCThreadDisplayHighQuality, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// A single Detailing toggle kept in its own section method, like the cosmetic-thread entry
        /// above it.
        /// </summary>
        private static void AddDetailingAreaHatchDisplayDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle("area_hatch_display_show_halo_around_annotations", DetailingGroup, "Area hatch display - Show halo around annotations.", swconst.swUserPreferenceToggle_e.swDetailingShowHaloAroundAnnotation, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Mixes two Length entries, which map to double-valued preferences, with one Toggle. Only
        /// the jagged-style toggle is version-gated.
        /// </summary>
        private static void AddDetailingViewBreakLinesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Length takes a swUserPreferenceDoubleValue_e id, whereas Toggle takes a
            // swUserPreferenceToggle_e id. The factory method must match the enum family of the
            // preference it wraps.
            definitions.Add(SolidWorksPreferenceFactory.Length("view_break_lines_gap", DetailingGroup, "View break lines - Gap.", swconst.swUserPreferenceDoubleValue_e.swDetailingBreakLineGap, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("view_break_lines_extension", DetailingGroup, "View break lines - Extension.", swconst.swUserPreferenceDoubleValue_e.swDetailingBreakLineExtension, SolidWorksDocumentKinds.All));
            // The jagged-style scaling toggle is gated at 2017, the highest literal year in this
            // file.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("view_break_lines_scale_by_view_scale_for_jagged_style", DetailingGroup, "View break lines - Scale by view scale for Jagged Style.", swconst.swUserPreferenceToggle_e.swDetailingScaleForJaggedStyle, SolidWorksDocumentKinds.All), 2017));
        }

        /// <summary>
        /// Both center-of-mass entries share SheetMetalBendNotesFontReleaseYear as their minimum
        /// year.
        /// </summary>
        private static void AddDetailingCenterOfMassDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Length("center_of_mass_symbol_size", DetailingGroup, "Center of mass - Symbol size.", swconst.swUserPreferenceDoubleValue_e.swDetailingCenterOfMassSize, SolidWorksDocumentKinds.All), SheetMetalBendNotesFontReleaseYear));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("center_of_mass_scale_by_view_scale", DetailingGroup, "Center of mass - Scale by view scale.", swconst.swUserPreferenceToggle_e.swDetailingCenterOfMassScaleByView, SolidWorksDocumentKinds.All), SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Fills the Borders page by calling its six section methods in sequence. Reordering these
        /// calls reorders the resulting entries in the list.
        /// </summary>
        private static void AddBordersPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddBordersBorderDefinitions(definitions);
            AddBordersZoneFormattingDefinitions(definitions);
            AddBordersZoneDividerDefinitions(definitions);
            AddBordersCenterZoneDividerDefinitions(definitions);
            AddBordersZoneLabelsDefinitions(definitions);
            AddBordersLayerDefinitions(definitions);
        }

        /// <summary>
        /// Every Borders entry in this file is gated at 2016, so none applies to releases before
        /// that year.
        /// </summary>
        private static void AddBordersBorderDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Choice entries map to integer-valued preferences and take an option list. Here
            // GetLineStylesOptions supplies the allowed values.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("border_line_style_of_border", BordersGroup, "Border - Line Style of Border.", swconst.swUserPreferenceIntegerValue_e.swDetailingBorderLeaderLineStyle, GetLineStylesOptions(), SolidWorksDocumentKinds.All), 2016));
            // Line width uses the separate GetLineWeightsOptions list, not the line-style list
            // used just above.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("border_line_width_of_border", BordersGroup, "Border - Line Width of Border.", swconst.swUserPreferenceIntegerValue_e.swDetailingBorderLeaderLineThickness, GetLineWeightsOptions(), SolidWorksDocumentKinds.All), 2016));
            // The custom thickness is a Length entry next to the line-width Choice entry. It
            // stores a double value rather than an option index.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Length("borders_border_custom_thickness", BordersGroup, "Border - Custom thickness.", swconst.swUserPreferenceDoubleValue_e.swDetailingBorderLeaderCustomLineThickness, SolidWorksDocumentKinds.All), 2016));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("border_double_line_border", BordersGroup, "Border - Double-line border.", swconst.swUserPreferenceToggle_e.swDetailingBorderDoubleLine, SolidWorksDocumentKinds.All), 2016));
        }

        /// <summary>
        /// Repeats the style, width and custom-thickness pattern of the border section, this time
        /// for zone dividers, plus a show toggle.
        /// </summary>
        private static void AddBordersZoneFormattingDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("zone_formatting_show_zone_dividers", BordersGroup, "Zone Formatting - Show zone dividers.", swconst.swUserPreferenceToggle_e.swDetailingBorderShowZoneDividers, SolidWorksDocumentKinds.All), 2016));
            // Shares GetLineStylesOptions with the border line style, so changing that option set
            // affects both entries.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("zone_formatting_line_style_of_zone_divider", BordersGroup, "Zone Formatting - Line Style of Zone Divider.", swconst.swUserPreferenceIntegerValue_e.swDetailingBorderZoneDividerLineStyle, GetLineStylesOptions(), SolidWorksDocumentKinds.All), 2016));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Choice("zone_formatting_line_width_of_zone_divider", BordersGroup, "Zone Formatting - Line Width of Zone Divider.", swconst.swUserPreferenceIntegerValue_e.swDetailingBorderZoneDividerLineThickness, GetLineWeightsOptions(), SolidWorksDocumentKinds.All), 2016));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Length("zone_formatting_custom_thickness", BordersGroup, "Zone Formatting - Custom thickness.", swconst.swUserPreferenceDoubleValue_e.swDetailingBorderZoneDividerCustomLineThickness, SolidWorksDocumentKinds.All), 2016));
        }

        /// <summary>
        /// A single Length entry for the zone divider length.
        /// </summary>
        private static void AddBordersZoneDividerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Length("zone_divider_length_of_zone_divider", BordersGroup, "Zone Divider - Length of Zone Divider.", swconst.swUserPreferenceDoubleValue_e.swDetailingBorderZoneDividerLength, SolidWorksDocumentKinds.All), 2016));
        }

        /// <summary>
        /// Outer and inner center zone divider lengths are separate double-valued preferences with
        /// distinct keys and ids.
        /// </summary>
        private static void AddBordersCenterZoneDividerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Length("center_zone_divider_length_of_outer_center_zone_divider", BordersGroup, "Center Zone Divider - Length of outer Center Zone Divider.", swconst.swUserPreferenceDoubleValue_e.swDetailingBorderOuterCenterZoneDividerLength, SolidWorksDocumentKinds.All), 2016));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Length("center_zone_divider_length_of_inner_center_zone_divider", BordersGroup, "Center Zone Divider - Length of inner Center Zone Divider.", swconst.swUserPreferenceDoubleValue_e.swDetailingBorderInnerCenterZoneDividerLength, SolidWorksDocumentKinds.All), 2016));
        }

        /// <summary>
        /// Column and row label visibility are independent toggles.
        /// </summary>
        private static void AddBordersZoneLabelsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("zone_labels_show_columns", BordersGroup, "Zone Labels - Show columns.", swconst.swUserPreferenceToggle_e.swDetailingBorderShowColumns, SolidWorksDocumentKinds.All), 2016));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("zone_labels_show_rows", BordersGroup, "Zone Labels - Show rows.", swconst.swUserPreferenceToggle_e.swDetailingBorderShowRows, SolidWorksDocumentKinds.All), 2016));
        }

        /// <summary>
        /// The Borders layer is a Text entry, which maps to a swUserPreferenceStringValue_e
        /// preference.
        /// </summary>
        private static void AddBordersLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The title is just "Layer." with no section prefix, so the group is the only thing
            // that tells it apart from other layer entries with similar titles.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text("borders_layer", BordersGroup, "Layer.", swconst.swUserPreferenceStringValue_e.swBorderLayer, SolidWorksDocumentKinds.All), 2016));
        }

        /// <summary>
        /// Fills the Centerlines and Center Marks page from five section methods, called in this
        /// order.
        /// </summary>
        private static void AddCenterlinesAndCenterMarksPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddCenterlinesAndCenterMarksCenterlinesDefinitions(definitions);
            AddCenterlinesAndCenterMarksCenterMarksDefinitions(definitions);
            AddCenterlinesAndCenterMarksSlotCenterMarksDefinitions(definitions);
            AddCenterlinesAndCenterMarksCenterlineLayerDefinitions(definitions);
            AddCenterlinesAndCenterMarksCenterMarkLayerDefinitions(definitions);
        }

        /// <summary>
        /// A single ungated Length entry for centerline extension.
        /// </summary>
        private static void AddCenterlinesAndCenterMarksCenterlinesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Length("centerlines_centerline_extension", CenterlinesAndCenterMarksGroup, "Centerlines - Centerline extension.", swconst.swUserPreferenceDoubleValue_e.swDetailingCenterlineExtension, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Gap and scale-by-view-scale are gated at 2016. Extended lines and centerline font carry
        /// no version wrapper.
        /// </summary>
        private static void AddCenterlinesAndCenterMarksCenterMarksDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Length("center_marks_gap", CenterlinesAndCenterMarksGroup, "Center marks - Gap.", swconst.swUserPreferenceDoubleValue_e.swDetailingCenterMarkGap, SolidWorksDocumentKinds.All), 2016));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("center_marks_scale_by_view_scale", CenterlinesAndCenterMarksGroup, "Center marks - Scale by view scale.", swconst.swUserPreferenceToggle_e.swDetailingCenterMarkScaleByViewScale, SolidWorksDocumentKinds.All), 2016));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("center_marks_extended_lines", CenterlinesAndCenterMarksGroup, "Center marks - Extended lines.", swconst.swUserPreferenceToggle_e.swDetailingCenterMarkShowLines, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("center_marks_centerline_font", CenterlinesAndCenterMarksGroup, "Center marks - Centerline font.", swconst.swUserPreferenceToggle_e.swDetailingCenterMarkUseCenterLine, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// One orientation Choice followed by four placement toggles. These cover the centers and
        /// ends of straight slots and of arc slots.
        /// </summary>
        private static void AddCenterlinesAndCenterMarksSlotCenterMarksDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The orientation choice draws its allowed values from GetCenterLineMarkOrientOptions.
            definitions.Add(SolidWorksPreferenceFactory.Choice("slot_center_marks_orient_to_slot_or_orient_to_sheet", CenterlinesAndCenterMarksGroup, "Slot center marks - Orient to slot or Orient to sheet.", swconst.swUserPreferenceIntegerValue_e.swCenterLineMarkOrient, GetCenterLineMarkOrientOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("slot_center_marks_place_mark_at_centers_of_straight_slots", CenterlinesAndCenterMarksGroup, "Slot center marks - Place mark at centers of straight slots.", swconst.swUserPreferenceToggle_e.swCenterLineMarkLinear, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("slot_center_marks_place_mark_at_ends_of_straight_slots", CenterlinesAndCenterMarksGroup, "Slot center marks - Place mark at ends of straight slots.", swconst.swUserPreferenceToggle_e.swCenterLineMarkEndsOnlyLinear, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("slot_center_marks_place_mark_at_centers_of_arc_slots", CenterlinesAndCenterMarksGroup, "Slot center marks - Place mark at centers of arc slots.", swconst.swUserPreferenceToggle_e.swCenterLineMarkCircular, SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle("slot_center_marks_place_mark_at_ends_of_arc_slots", CenterlinesAndCenterMarksGroup, "Slot center marks - Place mark at ends of arc slots.", swconst.swUserPreferenceToggle_e.swCenterLineMarkEndsOnlyCircular, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The centerline and center mark layers are separate Text entries with separate section
        /// methods. Both are gated by SheetMetalBendNotesFontReleaseYear.
        /// </summary>
        private static void AddCenterlinesAndCenterMarksCenterlineLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text("centerline_layer", CenterlinesAndCenterMarksGroup, "Centerline layer.", swconst.swUserPreferenceStringValue_e.swCenterLineLayer, SolidWorksDocumentKinds.All), SheetMetalBendNotesFontReleaseYear));
        }

        private static void AddCenterlinesAndCenterMarksCenterMarkLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Text("center_mark_layer", CenterlinesAndCenterMarksGroup, "Center mark layer.", swconst.swUserPreferenceStringValue_e.swCenterMarkLayer, SolidWorksDocumentKinds.All), SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// The Virtual Sharps page has only one section. This wrapper keeps the same
        /// page-then-section shape as the other pages.
        /// </summary>
        private static void AddVirtualSharpsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddVirtualSharpsVirtualSharpStyleDefinitions(definitions);
        }

        /// <summary>
        /// Adds one ungated Choice entry for the virtual sharp style.
        /// </summary>
        private static void AddVirtualSharpsVirtualSharpStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The allowed style values come from GetDetailingVirtualSharpOptions.
            definitions.Add(SolidWorksPreferenceFactory.Choice("virtual_sharp_style", VirtualSharpsGroup, "Virtual sharp style.", swconst.swUserPreferenceIntegerValue_e.swDetailingVirtualSharpStyle, GetDetailingVirtualSharpOptions(), SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds all font entries in a fixed order: annotation, table, view-label and section-label
        /// fonts, then the sheet-metal bend-note font last.
        /// </summary>
        private static void AddFontDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddAnnotationFontDefinitions(definitions);
            AddTableFontDefinitions(definitions);
            AddViewLabelFontDefinitions(definitions);
            // Unlike the other font entries, this one uses the five-argument CreateFont overload.
            // That limits it to drawing documents and gates it by
            // SheetMetalBendNotesFontReleaseYear instead of the 2012 default.
            definitions.Add(CreateFont(SheetMetalGroup, "Bend notes - Text - Font.", swconst.swUserPreferenceTextFormat_e.swSheetMetalBendNotesTextFormat, SolidWorksDocumentKinds.Drawing, SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Each annotation type gets its own font entry under its own group. All eight share the
        /// TextFontTitle title, so the group is what tells them apart in display.
        /// </summary>
        private static void AddAnnotationFontDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The three-argument CreateFont applies to every document kind with a minimum year of
            // 2012. The key is derived from the preference id, so no key string is passed here.
            definitions.Add(CreateFont(AnnotationsGroup, TextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingAnnotationTextFormat));
            definitions.Add(CreateFont(AnnotationNotesGroup, TextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingNoteTextFormat));
            definitions.Add(CreateFont(DimensionsGroup, TextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingDimensionTextFormat));
            definitions.Add(CreateFont(AnnotationBalloonsGroup, TextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingBalloonTextFormat));
            definitions.Add(CreateFont(AnnotationDatumsGroup, TextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingDatumTextFormat));
            definitions.Add(CreateFont(AnnotationGeometricTolerancesGroup, TextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingGeometricToleranceTextFormat));
            definitions.Add(CreateFont(AnnotationSurfaceFinishesGroup, TextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingSurfaceFinishTextFormat));
            definitions.Add(CreateFont(AnnotationWeldSymbolsGroup, TextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingWeldSymbolTextFormat));
        }

        /// <summary>
        /// Eight table font entries, one per table group, all using TextFontTitle and the
        /// three-argument CreateFont defaults.
        /// </summary>
        private static void AddTableFontDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(CreateFont(TablesGroup, TextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingTableTextFormat));
            definitions.Add(CreateFont(GeneralTablesGroup, TextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingGeneralTableTextFormat));
            definitions.Add(CreateFont(BillOfMaterialsTablesGroup, TextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingBillOfMaterialTextFormat));
            definitions.Add(CreateFont(HoleTablesGroup, TextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingHoleTableTextFormat));
            definitions.Add(CreateFont(RevisionTablesGroup, TextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingRevisionTableTextFormat));
            definitions.Add(CreateFont(TitleBlockTablesGroup, TextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingTitleBlockTableTextFormat));
            definitions.Add(CreateFont(BendTablesGroup, TextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingBendTextFormat));
            definitions.Add(CreateFont(PunchTablesGroup, TextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingPunchTextFormat));
        }

        /// <summary>
        /// View label fonts mix the shared ViewLabelTextFontTitle with specific titles. Section
        /// view label fonts are added last through a separate method.
        /// </summary>
        private static void AddViewLabelFontDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(CreateFont(ViewLabelsGroup, TextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingViewTextFormat));
            // The auxiliary view group holds two font entries. This one gets its own title so it
            // can be told apart from the label-text font below it.
            definitions.Add(CreateFont(AuxiliaryViewLabelsGroup, "Auxiliary arrow text - Font.", swconst.swUserPreferenceTextFormat_e.swDetailingViewArrowTextFormat));
            definitions.Add(CreateFont(AuxiliaryViewLabelsGroup, ViewLabelTextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingAuxiliaryLabelTextFormat));
            // The detail view group also holds two font entries: the detail circle text and the
            // label text.
            definitions.Add(CreateFont(DetailViewLabelsGroup, "Detail circle text - Font.", swconst.swUserPreferenceTextFormat_e.swDetailingDetailTextFormat));
            definitions.Add(CreateFont(DetailViewLabelsGroup, ViewLabelTextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingDetailLabelTextFormat));
            definitions.Add(CreateFont(OrthographicViewLabelsGroup, ViewLabelTextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingOrthoLabelTextFormat));
            // Section view label fonts are appended after the orthographic entry, so they come
            // last among the view-label fonts.
            AddSectionViewLabelFontDefinitions(definitions);
        }

        /// <summary>
        /// Adds six font entries to SectionViewLabelsGroup. Each title is different so they can be
        /// told apart within the shared group.
        /// </summary>
        private static void AddSectionViewLabelFontDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(CreateFont(SectionViewLabelsGroup, "Section arrow text - Font.", swconst.swUserPreferenceTextFormat_e.swDetailingSectionTextFormat));
            definitions.Add(CreateFont(SectionViewLabelsGroup, ViewLabelTextFontTitle, swconst.swUserPreferenceTextFormat_e.swDetailingSectionLabelTextFormat));
            // The four "Label options" entries map to separate text-format preferences for the
            // name, label, scale and delimiter parts of a section label.
            definitions.Add(CreateFont(SectionViewLabelsGroup, "Label options - Name - Font.", swconst.swUserPreferenceTextFormat_e.swDetailingSectionLabelNameTextFormat));
            definitions.Add(CreateFont(SectionViewLabelsGroup, "Label options - Label - Font.", swconst.swUserPreferenceTextFormat_e.swDetailingSectionLabelLabelTextFormat));
            definitions.Add(CreateFont(SectionViewLabelsGroup, "Label options - Scale - Font.", swconst.swUserPreferenceTextFormat_e.swDetailingSectionLabelScaleTextFormat));
            definitions.Add(CreateFont(SectionViewLabelsGroup, "Label options - Delimiter - Font.", swconst.swUserPreferenceTextFormat_e.swDetailingSectionLabelDelimiterTextFormat));
        }

        /// <summary>
        /// Shorthand overload for the common case: it forwards to the full overload with
        /// SolidWorksDocumentKinds.All and a minimum release year of 2012.
        /// </summary>
        private static SolidWorksPreferenceDefinition CreateFont(string group, string title, swconst.swUserPreferenceTextFormat_e preference)
        {
            // Any font entry that needs a narrower document scope or a later year must call the
            // five-argument overload directly, as the bend-notes entry does.
            return CreateFont(group, title, preference, SolidWorksDocumentKinds.All, 2012);
        }

        /// <summary>
        /// Builds a font definition whose key comes from the text-format preference rather than
        /// from a literal. Two font entries get distinct keys only if GetSettingName returns
        /// distinct names for their preferences.
        /// </summary>
        private static SolidWorksPreferenceDefinition CreateFont(string group, string title, swconst.swUserPreferenceTextFormat_e preference, SolidWorksDocumentKinds documentKinds, int minimumReleaseYear)
        {
            // GetSettingName maps the swUserPreferenceTextFormat_e value to a setting name, and
            // that name becomes the base of the definition key.
            var fontSettingName = DrawingDocumentFontSettings.GetSettingName(preference);
            // A zero-length name stops the catalog build with an exception. Without this check,
            // the key would be FontKeySuffix alone and could repeat across entries.
            if (fontSettingName.Length == 0)
            {
                // The message includes the enum value's ToString() so that the failing preference
                // can be identified.
                throw new InvalidOperationException("SolidWorks font setting has no stable name: " + preference.ToString());
            }

            // The key is the setting name with FontKeySuffix appended; for a name abc the key is
            // abc followed by the suffix. The group, title, preference, document kinds and minimum
            // year pass through unchanged.
            return SolidWorksPreferenceFactory.Font(fontSettingName + FontKeySuffix, group, title, preference, documentKinds, minimumReleaseYear);
        }
    }
}
