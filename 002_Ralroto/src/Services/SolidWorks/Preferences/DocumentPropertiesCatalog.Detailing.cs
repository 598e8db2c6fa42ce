/*
 * Builds part of a static catalog of SolidWorks document preference definitions, covering drawing
 * sheet, grid, image quality, drafting standard and detailing entries. Each private method takes
 * the caller's list and appends SolidWorksPreferenceDefinition objects made by
 * SolidWorksPreferenceFactory. Each definition pairs a snake_case key, a group constant, a display
 * label, a swconst preference enum value and the SolidWorksDocumentKinds it is marked for. Page
 * methods such as AddDetailingPageDefinitions only call section methods in a fixed order, so
 * entries reach the list in that order. Entries wrapped in SinceVersion carry a threshold of
 * SheetMetalBendNotesFontReleaseYear plus a literal offset; the rest are appended unwrapped.
 */
namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class DocumentPropertiesCatalog
    {
        /// <summary>
        /// Appends the two sheet-format entries for new sheets: a toggle read through
        /// swUserPreferenceToggle_e and a text value read through swUserPreferenceStringValue_e.
        /// Both use offset 1, so for a constant value Y they both get Y + 1. A null list throws on
        /// the first Add. Calling the method twice appends the pair twice, because List.Add does
        /// not check for duplicates.
        /// </summary>
        private static void AddDrawingSheetsSheetFormatForNewSheetsDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            // SinceVersion receives the finished Toggle definition plus the threshold, and its
            // return value is what gets appended.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "sheet_format_for_new_sheets_use_different_sheet_format",
                    DrawingSheetsGroup,
                    "Sheet format for new sheets - Use different sheet format.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDrawingSheetsUseDifferentSheetFormat,
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear + 1));
            // Text is the factory paired with the string-valued enum family. The key and label are
            // literals and are not derived from the enum name swFileLocationsNewSheetFormat.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Text(
                    "sheet_format_for_new_sheets_sheet_format_file_location",
                    DrawingSheetsGroup,
                    "Sheet format for new sheets - Sheet format file location.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceStringValue_e.swFileLocationsNewSheetFormat,
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear + 1));
        }

        /// <summary>
        /// Appends four zone entries, two choices followed by two toggles, all at offset 2. For a
        /// constant value Y they get Y + 2, one above the Y + 1 used by the sheet-format entries.
        /// Each entry states its offset separately, so all four must be edited together to stay
        /// aligned.
        /// </summary>
        private static void AddDrawingSheetsZonesDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            // Choice takes its allowed values from SolidWorksPreferenceOptionSets.
            // GetDrawingSheetsZonesOriginOptions is called each time this method runs, so the
            // option set is fetched while the list is being built.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "zones_origin",
                    DrawingSheetsGroup,
                    "Zones - Origin.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDrawingSheetsZonesOrigin,
                    SolidWorksPreferenceOptionSets.GetDrawingSheetsZonesOriginOptions(),
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear + 2));
            // Same shape as the origin entry, but with its own option set, mapped onto the integer
            // enum value swDrawingSheetsZonesLetterLayout.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "zones_letter_layout",
                    DrawingSheetsGroup,
                    "Zones - Letter Layout.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDrawingSheetsZonesLetterLayout,
                    SolidWorksPreferenceOptionSets.GetDrawingSheetsZonesLetterLayoutOptions(),
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear + 2));
            // Toggle takes no option set argument; only the two Choice entries above pass one.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "zones_list_number_first_in_zone_callout",
                    DrawingSheetsGroup,
                    "Zones - List number first in Zone callout.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDrawingSheetsListNumFirstInZoneCallout,
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear + 2));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "zones_continue_column_iteration_across_sheets",
                    DrawingSheetsGroup,
                    "Zones - Continue column iteration across sheets.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDrawingSheetsContinueColumnIteration,
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear + 2));
        }

        /// <summary>
        /// Appends a toggle and an integer for multi-sheet custom properties, both at offset 3. The
        /// sheet number uses Integer rather than Count, so unlike the wireframe quality entry it is
        /// given no extra numeric pair.
        /// </summary>
        private static void AddDrawingSheetsMultiSheetCustomPropertiesSourceDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            // The key stops at "..._on_all" while the label continues to "all sheets", so keys are
            // not produced mechanically from labels. Anything looking an entry up has to use the
            // literal key.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "multi_sheet_custom_properties_source_use_custom_property_values_from_this_sheet_on_all",
                    DrawingSheetsGroup,
                    "Multi-sheet custom properties source - Use custom property values from this sheet on all sheets.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDrawingSheetsMatchCustomPropVals,
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear + 3));
            // Integer pairs with the swUserPreferenceIntegerValue_e family, the same family that
            // Choice and Count use in this file.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Integer(
                    "multi_sheet_custom_properties_source_sheet_number",
                    DrawingSheetsGroup,
                    "Multi-sheet custom properties source - Sheet number.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swDrawingSheetCustomPropSheetNo,
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear + 3));
        }

        /// <summary>
        /// The grid page is a single section call, which matches the page-then-section structure of
        /// the other page methods.
        /// </summary>
        private static void AddGridPageDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            AddGridSnapPointsPerMinorDefinitions(definitions);
        }

        /// <summary>
        /// Adds one integer entry under GridGroup with no SinceVersion wrapper, so it has no
        /// version threshold and is marked for All document kinds.
        /// </summary>
        private static void AddGridSnapPointsPerMinorDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            // Integer is used here rather than Count, so no numeric pair is passed for snap
            // points.
            definitions.Add(SolidWorksPreferenceFactory.Integer(
                "snap_points_per_minor",
                GridGroup,
                "Snap points per minor.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swSnapPointsPerMinor,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Calls the four image-quality sections in order: shaded and draft resolution, wireframe
        /// and high-quality resolution, the isometric preview, then the old tangent edge toggle.
        /// Every entry these sections add uses the Part | Assembly mask, while the drawing-sheet,
        /// grid, drafting standard and detailing entries in this file use All.
        /// </summary>
        private static void AddImageQualityPageDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            AddImageQualityShadedAndDraftQualityHlrHlvResolutionDefinitions(definitions);
            AddImageQualityWireframeAndHighQualityHlrHlvResolutionDefinitions(definitions);
            AddImageQualityUseIsometricZoomToFitViewForDocumentPrevieDefinitions(definitions);
            AddImageQualityUsePre2009TangentEdgeDefinitionDefinitions(definitions);
        }

        /// <summary>
        /// Appends a double-valued deviation, read through swUserPreferenceDoubleValue_e, and the
        /// optimize edge length toggle. Neither is wrapped in SinceVersion.
        /// </summary>
        private static void AddImageQualityShadedAndDraftQualityHlrHlvResolutionDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            // Part | Assembly is a bitwise OR of SolidWorksDocumentKinds flags, so the mask holds
            // exactly those two bits instead of the All value used elsewhere.
            definitions.Add(SolidWorksPreferenceFactory.Number(
                "shaded_and_draft_quality_hlr_hlv_resolution_deviation",
                ImageQualityGroup,
                "Shaded and draft quality HLR/HLV resolution - Deviation.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swImageQualityShadedDeviation,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.Part | ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.Assembly));
            // Toggle counterpart of the deviation above. It uses the same Part | Assembly mask, so
            // both entries of this section are marked for the same document kinds.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "shaded_and_draft_quality_hlr_hlv_resolution_optimize_edge_length_higher_quality_but_slower",
                ImageQualityGroup,
                "Shaded and draft quality HLR/HLV resolution - Optimize edge length (higher quality, but slower).",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swImageQualityUseHighQualityEdgeSize,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.Part | ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.Assembly));
        }

        /// <summary>
        /// Appends wireframe quality, the overlapping-geometry toggle and the curve quality toggle.
        /// Only the last is version-gated, and it uses SheetMetalBendNotesFontReleaseYear with no
        /// offset.
        /// </summary>
        private static void AddImageQualityWireframeAndHighQualityHlrHlvResolutionDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            // Count is the only factory in this file that takes two extra integers, 1 and 100,
            // placed between the enum value and the document kinds. Swapping them would change
            // what Count receives.
            definitions.Add(SolidWorksPreferenceFactory.Count(
                "wireframe_and_high_quality_hlr_hlv_resolution_wireframe_quality",
                ImageQualityGroup,
                "Wireframe and high quality HLR/HLV resolution - wireframe quality.",
                global::SolidWorks.Interop.swconst.swUserPreferenceIntegerValue_e.swImageQualityWireframeValue,
                1,
                100,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.Part | ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.Assembly));
            // This toggle is not wrapped in SinceVersion, so unlike the next entry it carries no
            // version threshold.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "wireframe_and_high_quality_hlr_hlv_resolution_precisely_render_overlapping_geometry",
                ImageQualityGroup,
                "Wireframe and high quality HLR/HLV resolution - Precisely render overlapping geometry (higher quality, but slower).",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swPreciseRenderingOfOverlappingGeometry,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.Part | ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.Assembly));
            // Offset zero means the threshold is SheetMetalBendNotesFontReleaseYear itself. That
            // is the lowest threshold in this file, and only the dowel symbols entry shares it.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "wireframe_and_high_quality_hlr_hlv_resolution_improve_curve_quality_at_higher_settings",
                    ImageQualityGroup,
                    "Wireframe and high quality HLR/HLV resolution - Improve curve quality at higher settings.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swImageQualityWireframeHighCurveQuality,
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.Part | ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.Assembly),
                SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Adds one ungated toggle for document preview images, marked only for parts and
        /// assemblies.
        /// </summary>
        private static void AddImageQualityUseIsometricZoomToFitViewForDocumentPrevieDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "use_isometric_zoom_to_fit_view_for_document_preview",
                ImageQualityGroup,
                "Use isometric, zoom to fit view for document preview.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swImageQualityZoomToFitForPreviewImages,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.Part | ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.Assembly));
        }

        /// <summary>
        /// Adds one ungated toggle read through swImageQualityUseOldTangentEdgeDisplay. The key and
        /// label use the label's "pre-2009" wording rather than the enum's "Old".
        /// </summary>
        private static void AddImageQualityUsePre2009TangentEdgeDefinitionDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "use_pre_2009_tangent_edge_definition",
                ImageQualityGroup,
                "Use pre-2009 tangent edge definition.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swImageQualityUseOldTangentEdgeDisplay,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.Part | ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.Assembly));
        }

        /// <summary>
        /// Runs the drafting pages in this order: drafting standard, detailing, borders,
        /// centerlines and center marks, then virtual sharps. Each page's entries follow the
        /// previous page's entries in the list.
        /// </summary>
        private static void AddDraftingDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            AddDraftingStandardPageDefinitions(definitions);
            AddDetailingPageDefinitions(definitions);
            AddBordersPageDefinitions(definitions);
            AddCenterlinesAndCenterMarksPageDefinitions(definitions);
            AddVirtualSharpsPageDefinitions(definitions);
        }

        /// <summary>
        /// The drafting standard page delegates to a single section, the uppercase entries.
        /// </summary>
        private static void AddDraftingStandardPageDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            AddDraftingStandardUppercaseDefinitions(definitions);
        }

        /// <summary>
        /// Appends four uppercase entries under DraftingStandardGroup with different offsets: 1 for
        /// notes and the exclusion list, 5 for tables, and 7 for dimensions and hole callouts. List
        /// order is notes, tables, dimensions, exclusion list. For a constant value Y the
        /// thresholds in list order are Y + 1, Y + 5, Y + 7, Y + 1, so entries are not sorted by
        /// threshold.
        /// </summary>
        private static void AddDraftingStandardUppercaseDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "uppercase_all_uppercase_for_notes",
                    DraftingStandardGroup,
                    "Uppercase - All uppercase for notes.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDraftingStandardUppercase,
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear + 1));
            // Offset 5 puts this toggle four steps after the notes toggle, although both belong to
            // the same uppercase section.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "uppercase_all_uppercase_for_tables",
                    DraftingStandardGroup,
                    "Uppercase - All uppercase for tables.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDraftingStandardAllUppercaseForTable,
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear + 5));
            // Offset 7 is the highest in the uppercase section.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "uppercase_all_uppercase_for_dimensions_and_hole_callouts",
                    DraftingStandardGroup,
                    "Uppercase - All uppercase for dimensions and hole callouts.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDraftingStandardAllUppercaseForDimensionsAndHoleCallouts,
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear + 7));
            // The exclusion list is a string value, so it uses Text with
            // swUserPreferenceStringValue_e. It shares offset 1 with the notes toggle rather than
            // the later table and dimension offsets.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Text(
                    "uppercase_exclusion_list",
                    DraftingStandardGroup,
                    "Uppercase - Exclusion list.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceStringValue_e.swDraftStandardExclusionList,
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear + 1));
        }

        /// <summary>
        /// Calls every detailing section in a fixed order. The display filter toggles are split
        /// across two methods, and their calls sit next to each other so those entries stay
        /// adjacent in the list.
        /// </summary>
        private static void AddDetailingPageDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            AddDetailingDisplayFilterDefinitions(definitions);
            // Continues the display filter toggles started by the previous call. Keeping the two
            // calls together keeps all eleven display filter entries, six plus five, contiguous.
            AddDetailingDisplayFilterDefinitions2(definitions);
            AddDetailingPointAxisAndCoordinateSystemDefinitions(definitions);
            AddDetailingTextScaleDefinitions(definitions);
            AddDetailingAlwaysDisplayTextAtTheSameSizeDefinitions(definitions);
            AddDetailingDisplayItemsOnlyInTheViewInWhichTheyAreCreDefinitions(definitions);
            AddDetailingDisplayAnnotationsDefinitions(definitions);
            AddDetailingUseAssemblySettingForAllComponentsDefinitions(definitions);
            AddDetailingHideDanglingDimensionsAndAnnotationsDefinitions(definitions);
            AddDetailingHighlightAssociatedElementsOnReferenceDimeDefinitions(definitions);
            AddDetailingUseModelColorForHlrHlvInDrawingsDefinitions(definitions);
            AddDetailingUseModelColorForHlrHlvWithSpeedPakConfigurDefinitions(definitions);
            AddDetailingSeeThroughTransparentComponentsInHrlHlvDefinitions(definitions);
            AddDetailingLinkChildViewToParentViewConfigurationDefinitions(definitions);
            // The hatch density entry is placed after the view configuration link toggle and
            // before the import annotations entry in list order.
            AddDetailingHatchDensityLimitDefinitions(definitions);
            AddDetailingImportAnnotationsDefinitions(definitions);
            AddDetailingAutoInsertOnViewCreationDefinitions(definitions);
            AddDetailingAutoInsertOnViewCreationDefinitions2(definitions);
            AddDetailingAutoInsertOnViewCreationDefinitions3(definitions);
            AddDetailingCosmeticThreadDisplayDefinitions(definitions);
            AddDetailingAreaHatchDisplayDefinitions(definitions);
            AddDetailingViewBreakLinesDefinitions(definitions);
            AddDetailingCenterOfMassDefinitions(definitions);
        }

        /// <summary>
        /// Appends the first six display filter toggles. None is version-gated, all are marked for
        /// All document kinds, and each pairs a "Display filter - ..." label with a swDisplay...
        /// toggle.
        /// </summary>
        private static void AddDetailingDisplayFilterDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_filter_cosmetic_threads",
                DetailingGroup,
                "Display filter - Cosmetic threads.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayCosmeticThreads,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_filter_datums",
                DetailingGroup,
                "Display filter - Datums.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayDatums,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_filter_datum_targets",
                DetailingGroup,
                "Display filter - Datum targets.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayDatumTargets,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_filter_feature_dimensions",
                DetailingGroup,
                "Display filter - Feature dimensions.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayFeatureDimensions,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_filter_reference_dimensions",
                DetailingGroup,
                "Display filter - Reference dimensions.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayReferenceDimensions,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_filter_dimxpert_dimensions",
                DetailingGroup,
                "Display filter - DimXpert dimensions.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayDimXpertDimensions,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends the remaining five display filter toggles in the same shape as the first method.
        /// Splitting them across two methods does not change the entries produced.
        /// </summary>
        private static void AddDetailingDisplayFilterDefinitions2(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            // Shaded cosmetic threads has its own toggle, separate from swDisplayCosmeticThreads
            // in the first display filter method, so the catalog holds them as two independent
            // entries.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_filter_shaded_cosmetic_threads",
                DetailingGroup,
                "Display filter - Shaded cosmetic threads.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayShadedCosmeticThreads,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_filter_geometric_tolerances",
                DetailingGroup,
                "Display filter - Geometric tolerances.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayGeometricTolerances,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_filter_notes",
                DetailingGroup,
                "Display filter - Notes.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayNotes,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            // The key follows the label's "surface finish" wording rather than the enum's
            // "SurfaceFinishSymbols"; the welds entry below does the same with "WeldSymbols".
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_filter_surface_finish",
                DetailingGroup,
                "Display filter - Surface finish.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplaySurfaceFinishSymbols,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_filter_welds",
                DetailingGroup,
                "Display filter - Welds.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayWeldSymbols,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// One toggle gated at offset 3, the same threshold as the multi-sheet custom property
        /// entries.
        /// </summary>
        private static void AddDetailingPointAxisAndCoordinateSystemDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "point_axis_and_coordinate_system_hide_names",
                    DetailingGroup,
                    "Point, Axis, and Coordinate System - Hide names.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swPointAxisCoordSystemHideNames,
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear + 3));
        }

        /// <summary>
        /// Appends the text scale as two separate doubles, a numerator and a denominator, each read
        /// through swUserPreferenceDoubleValue_e. The catalog keeps the two parts as independent
        /// entries and computes no ratio from them.
        /// </summary>
        private static void AddDetailingTextScaleDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Number(
                "text_scale_numerator",
                DetailingGroup,
                "Text scale - numerator.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swAnnotationTextScaleNumerator,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Number(
                "text_scale_denominator",
                DetailingGroup,
                "Text scale - denominator.",
                global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swAnnotationTextScaleDenominator,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Single ungated toggle marked for All document kinds.
        /// </summary>
        private static void AddDetailingAlwaysDisplayTextAtTheSameSizeDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "always_display_text_at_the_same_size",
                DetailingGroup,
                "Always display text at the same size.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayTextAtSameSizeAlways,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        private static void AddDetailingDisplayItemsOnlyInTheViewInWhichTheyAreCreDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_items_only_in_the_view_in_which_they_are_created",
                DetailingGroup,
                "Display items only in the view in which they are created.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayOnlyInViewOfCreation,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The display annotations toggle is added immediately before the toggle for using the
        /// assembly setting for all components.
        /// </summary>
        private static void AddDetailingDisplayAnnotationsDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "display_annotations",
                DetailingGroup,
                "Display annotations.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayAnnotations,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The enum name swDisplayAnnotationsUseAssemblySettings ties this toggle to the display
        /// annotations toggle above, but the catalog stores them as independent entries.
        /// </summary>
        private static void AddDetailingUseAssemblySettingForAllComponentsDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "use_assembly_setting_for_all_components",
                DetailingGroup,
                "Use assembly setting for all components.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDisplayAnnotationsUseAssemblySettings,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        private static void AddDetailingHideDanglingDimensionsAndAnnotationsDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "hide_dangling_dimensions_and_annotations",
                DetailingGroup,
                "Hide dangling dimensions and annotations.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swAnnotationDisplayHideDanglingDim,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Gated at offset 1, the same threshold as the notes uppercase toggle and the sheet-format
        /// entries.
        /// </summary>
        private static void AddDetailingHighlightAssociatedElementsOnReferenceDimeDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "highlight_associated_elements_on_reference_dimension_selection",
                    DetailingGroup,
                    "Highlight associated elements on reference dimension selection.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingHighlightElements,
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear + 1));
        }

        /// <summary>
        /// This toggle and the next keep model color as two entries, one read through
        /// swUseModelColorInDrawings and one through swUseSpeedpakModelColorInDrawings.
        /// </summary>
        private static void AddDetailingUseModelColorForHlrHlvInDrawingsDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "use_model_color_for_hlr_hlv_in_drawings",
                DetailingGroup,
                "Use model color for HLR/HLV in drawings.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swUseModelColorInDrawings,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        private static void AddDetailingUseModelColorForHlrHlvWithSpeedPakConfigurDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "use_model_color_for_hlr_hlv_with_speedpak_configurations",
                DetailingGroup,
                "Use model color for HLR/HLV with SpeedPak configurations.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swUseSpeedpakModelColorInDrawings,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Offset 12 is the highest offset in this file. Only the assembly cosmetic threads
        /// auto-insert entry shares it.
        /// </summary>
        private static void AddDetailingSeeThroughTransparentComponentsInHrlHlvDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "see_through_transparent_components_in_hrl_hlv",
                    DetailingGroup,
                    "See through transparent components in HRL/HLV.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swSeeThroughTransparentComponents,
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear + 12));
        }

        /// <summary>
        /// Ungated toggle. Its key uses "link child view" wording while the enum is
        /// swDetailingLinkParentViewConfiguration.
        /// </summary>
        private static void AddDetailingLinkChildViewToParentViewConfigurationDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "link_child_view_to_parent_view_configuration",
                DetailingGroup,
                "Link child view to parent view configuration.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingLinkParentViewConfiguration,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Hatch density limit is the only version-gated Number in this file, at offset 11; the
        /// other Number entries are unwrapped.
        /// </summary>
        private static void AddDetailingHatchDensityLimitDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Number(
                    "hatch_density_limit",
                    DetailingGroup,
                    "Hatch density limit.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceDoubleValue_e.swDetailingHatchDensityLimit,
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear + 11));
        }

        /// <summary>
        /// Marked for All like every other detailing entry, so the assembly wording in the label
        /// does not narrow its document kinds.
        /// </summary>
        private static void AddDetailingImportAnnotationsDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "import_annotations_from_entire_assembly",
                DetailingGroup,
                "Import annotations - From entire assembly.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingImportEntireAssemblyAnnotations,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Appends five auto-insert toggles: three ungated center mark toggles for holes, fillets
        /// and slots, then cosmetic threads at offset 12 and dowel symbols at offset 0. For a
        /// constant value Y the two gated thresholds run Y + 12 then Y, so list order does not
        /// follow threshold order.
        /// </summary>
        private static void AddDetailingAutoInsertOnViewCreationDefinitions(System.Collections.Generic.List<ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "auto_insert_on_view_creation_center_marks_holes_part",
                DetailingGroup,
                "Auto insert on view creation - Center marks-holes -part.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingAutoInsertCenterMarksForHoles,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "auto_insert_on_view_creation_center_marks_fillets_part",
                DetailingGroup,
                "Auto insert on view creation - Center marks-fillets -part.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingAutoInsertCenterMarksForFillets,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "auto_insert_on_view_creation_center_marks_slots_part",
                DetailingGroup,
                "Auto insert on view creation - Center marks-slots -part.",
                global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingAutoInsertCenterMarksForSlots,
                ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All));
            // The label mentions a possible performance cost. The catalog only records the toggle
            // and gates it at offset 12.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "auto_insert_on_view_creation_cosmetic_threads_assembly_may_affect_performance",
                    DetailingGroup,
                    "Auto insert on view creation - Cosmetic Threads - assembly (may affect performance).",
                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingAutoInsertCosmeticThreadForHolesAsm,
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear + 12));
            // Offset zero, so this entry's threshold equals SheetMetalBendNotesFontReleaseYear,
            // the same as the improve curve quality toggle.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Toggle(
                    "auto_insert_on_view_creation_dowel_symbols_part",
                    DetailingGroup,
                    "Auto insert on view creation - Dowel symbols -part.",
                    global::SolidWorks.Interop.swconst.swUserPreferenceToggle_e.swDetailingAutoInsertDowelSymbols,
                    ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds.All),
                SheetMetalBendNotesFontReleaseYear));
        }
    }
}
