/*
 * Builds the catalog of document-level SolidWorks preference definitions that GetDefinitions
 * returns. GetDefinitions creates a list, passes it to a fixed sequence of Add methods, and
 * returns it. Each page method only calls its section methods, so the order of the result follows
 * the order of the calls. Each entry is built from the inside out. A SolidWorksPreferenceFactory
 * call (Choice, Length, Toggle or Text) takes a key, a group constant, a title, a swconst
 * preference id and document kinds, and Choice also takes an option set. WithDetailingOption can
 * then attach a swUserPreferenceOption_e, and SinceVersion can wrap the result with a version
 * number. The group constants hold no state and are visible to every part of this partial class.
 */
using System.Collections.Generic;
using ralroto.Models.SolidWorks.Preferences;
using swconst = SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class DocumentPropertiesCatalog
    {
        /// <summary>
        /// Group identifiers. Each one is passed as the second factory argument and tags an entry
        /// with its page or section. The snake_case string value is what each definition receives,
        /// not the C# constant name.
        /// </summary>
        private const string AnnotationLocationLabelsGroup = "annotation_location_labels";
        private const string AnnotationNotesGroup = "annotation_notes";
        private const string AnnotationRevisionCloudsGroup = "annotation_revision_clouds";
        private const string AnnotationSurfaceFinishesGroup = "annotation_surface_finishes";
        private const string AnnotationWeldSymbolsGroup = "annotation_weld_symbols";
        /// <summary>
        /// A plain "annotations" group, separate from the more specific annotation_* groups around
        /// it. Entries that pass this constant are kept apart from the per-symbol pages by the
        /// group string.
        /// </summary>
        private const string AnnotationsGroup = "annotations";
        private const string AnnotationBalloonsGroup = "annotation_balloons";
        private const string AnnotationDatumsGroup = "annotation_datums";
        private const string AnnotationGeometricTolerancesGroup = "annotation_geometric_tolerances";
        private const string DraftingStandardGroup = "drafting_standard";
        private const string DimensionsGroup = "dimensions";
        private const string ImageQualityGroup = "image_quality";
        private const string GridGroup = "grid";
        private const string LinearDimensionsGroup = "linear_dimensions";
        private const string OrdinateDimensionsGroup = "ordinate_dimensions";
        private const string RadiusDimensionsGroup = "radius_dimensions";
        private const string ChamferDimensionsGroup = "chamfer_dimensions";
        private const string DiameterDimensionsGroup = "diameter_dimensions";
        private const string HoleCalloutsGroup = "hole_callouts";
        private const string AngleDimensionsGroup = "angle_dimensions";
        private const string AngularRunningDimensionsGroup = "angular_running_dimensions";
        private const string ArcLengthDimensionsGroup = "arc_length_dimensions";
        private const string DimxpertGroup = "dimxpert";
        private const string DimxpertChainDimensionsGroup = "dimxpert_chain_dimensions";
        private const string DimxpertChamfersGroup = "dimxpert_chamfers";
        private const string DimxpertDisplayGroup = "dimxpert_display";
        private const string DimxpertGeometricTolerancesGroup = "dimxpert_geometric_tolerances";
        private const string DimxpertLocationDimensionsGroup = "dimxpert_location_dimensions";
        private const string DimxpertSizeDimensionsGroup = "dimxpert_size_dimensions";
        private const string DimxpertStandardGroup = "dimxpert_standard";
        private const string DocumentColorsGroup = "document_colors";
        private const string PlaneDisplayGroup = "plane_display";
        private const string DrawingSheetsGroup = "drawing_sheets";
        private const string DetailingGroup = "detailing";
        private const string BordersGroup = "borders";
        private const string CenterlinesAndCenterMarksGroup = "centerlines_and_center_marks";
        private const string VirtualSharpsGroup = "virtual_sharps";
        /// <summary>
        /// Declared internal rather than private, so code elsewhere in the assembly can read it.
        /// Unlike its neighbours it is a suffix for keys, not a group identifier.
        /// </summary>
        internal const string FontKeySuffix = "_font";
        private const string ViewLabelsGroup = "view_labels";
        /// <summary>
        /// Titles in this class follow a "Section - Label." pattern with a trailing period. These
        /// two constants hold that pattern for font entries.
        /// </summary>
        private const string TextFontTitle = "Text - Font.";
        private const string ViewLabelTextFontTitle = "View label text - Font.";
        /// <summary>
        /// Reused below as the SinceVersion argument for the notes border padding and user-defined
        /// size, and for the revision cloud line style and maximum arc radius entries. Editing this
        /// one value (2013) moves the gate of all those entries together.
        /// </summary>
        private const int SheetMetalBendNotesFontReleaseYear = 2013;
        private const string LineFontGroup = "line_font";
        private const string LineThicknessGroup = "line_thickness";
        private const string MaterialPropertiesGroup = "material_properties";
        private const string MatesGroup = "mates";
        private const string DocumentPerformanceGroup = "document_performance";
        private const string ConfigurationsGroup = "configurations";
        private const string DocumentMiscellaneousGroup = "document_miscellaneous";
        private const string DocumentWindowGroup = "document_window";
        private const string SheetMetalGroup = "sheet_metal";
        private const string SheetMetalMbdGroup = "sheet_metal_mbd";
        private const string WeldmentsGroup = "weldments";
        private const string TablesGroup = "tables";
        private const string BendTablesGroup = "bend_tables";
        private const string BillOfMaterialsTablesGroup = "bill_of_materials_tables";
        private const string GeneralTablesGroup = "general_tables";
        private const string HoleTablesGroup = "hole_tables";
        private const string PunchTablesGroup = "punch_tables";
        private const string RevisionTablesGroup = "revision_tables";
        private const string TitleBlockTablesGroup = "title_block_tables";
        private const string WeldTablesGroup = "weld_tables";
        private const string UnitsGroup = "units";
        private const string AuxiliaryViewLabelsGroup = "auxiliary_view_labels";
        private const string DetailViewLabelsGroup = "detail_view_labels";
        private const string OrthographicViewLabelsGroup = "orthographic_view_labels";
        private const string OtherViewLabelsGroup = "other_view_labels";
        private const string SectionViewLabelsGroup = "section_view_labels";

        /// <summary>
        /// Nothing is cached: each call builds a new List and reruns every factory call. Callers
        /// therefore receive independent collections, and changes made through a cast to List do
        /// not affect later calls.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceDefinition> GetDefinitions()
        {
            // The list is shared by reference with every Add method below. Each method appends to
            // it in place and none returns a value.
            var definitions = new List<SolidWorksPreferenceDefinition>();
            // The order of these calls is the order of entries in the result. Units come first and
            // fonts come last, and within a page the order of its section methods decides the
            // order of its entries.
            AddUnitDefinitions(definitions);
            AddDraftingStandardDefinitions(definitions);
            // AddDimensionDefinitions here and AddDimensionsDefinitions further down are two
            // separate calls. Both run, at different points in the sequence.
            AddDimensionDefinitions(definitions);
            AddImageQualityDefinitions(definitions);
            AddGridDefinitions(definitions);
            AddAnnotationsDefinitions(definitions);
            // The annotation symbol pages are appended after the general annotations group. Their
            // entries therefore follow that group's entries in the result.
            AddAnnotationSymbolsDefinitions(definitions);
            AddDimensionsDefinitions(definitions);
            AddDimensionTypesDefinitions(definitions);
            AddDimensionFormsDefinitions(definitions);
            AddDimXpertDefinitions(definitions);
            AddTablesDefinitions(definitions);
            AddViewLabelsDefinitions(definitions);
            AddDraftingDefinitions(definitions);
            AddLinesDefinitions(definitions);
            AddDisplayDefinitions(definitions);
            AddSheetMetalDefinitions(definitions);
            AddModelDefinitions(definitions);
            AddFontDefinitions(definitions);
            return definitions;
        }

        /// <summary>
        /// Dispatches the annotation symbol pages in this order: location labels, notes, revision
        /// clouds, surface finishes, then weld symbols. It only forwards the list and adds no
        /// entries of its own.
        /// </summary>
        private static void AddAnnotationSymbolsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddAnnotationLocationLabelsPageDefinitions(definitions);
            AddAnnotationNotesPageDefinitions(definitions);
            AddAnnotationRevisionCloudsPageDefinitions(definitions);
            AddAnnotationSurfaceFinishesPageDefinitions(definitions);
            AddAnnotationWeldSymbolsPageDefinitions(definitions);
        }

        /// <summary>
        /// Location label entries appear in this order: frame style, text, the counterpart-zone
        /// toggle, layer, then style. The style section is split across two methods, so padding
        /// lands after the other style entries.
        /// </summary>
        private static void AddAnnotationLocationLabelsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddAnnotationLocationLabelsFrameStyleDefinitions(definitions);
            AddAnnotationLocationLabelsTextDefinitions(definitions);
            AddAnnotationLocationLabelsDisplayZoneOfCounterpartLocationLabelDefinitions(definitions);
            AddAnnotationLocationLabelsLayerDefinitions(definitions);
            AddAnnotationLocationLabelsStyleDefinitions(definitions);
            AddAnnotationLocationLabelsStyleDefinitions2(definitions);
        }

        /// <summary>
        /// Each frame style entry is wrapped twice. WithDetailingOption attaches
        /// swDetailingLocationLabel first, and SinceVersion then gates the wrapped result at 2015.
        /// </summary>
        private static void AddAnnotationLocationLabelsFrameStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Traced inside out: Choice builds the entry from key, group, title, integer
            // preference id, line style options and all document kinds. WithDetailingOption
            // receives that entry with swDetailingLocationLabel, SinceVersion receives the result
            // with 2015, and only the outermost value is added.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Choice(
                        "annotation_location_labels_frame_style_frame_style",
                        AnnotationLocationLabelsGroup,
                        "Frame style - Frame Style.",
                        swconst.swUserPreferenceIntegerValue_e.swDetailingLocationLabelFrameLineStyle,
                        SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                        SolidWorksDocumentKinds.All),
                    swconst.swUserPreferenceOption_e.swDetailingLocationLabel),
2015));
            // Thickness is a Choice over line weight options. The Length entry that follows holds
            // a separate custom thickness value under its own double preference id.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Choice(
                        "annotation_location_labels_frame_style_frame_thickness",
                        AnnotationLocationLabelsGroup,
                        "Frame style - Frame Thickness.",
                        swconst.swUserPreferenceIntegerValue_e.swDetailingLocationLabelFrameLineThickness,
                        SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                        SolidWorksDocumentKinds.All),
                    swconst.swUserPreferenceOption_e.swDetailingLocationLabel),
2015));
            // Length entries take no option set, and their preference id comes from
            // swUserPreferenceDoubleValue_e instead of the integer enum.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Length(
                        "annotation_location_labels_frame_style_custom_thickness",
                        AnnotationLocationLabelsGroup,
                        "Frame style - Custom Thickness.",
                        swconst.swUserPreferenceDoubleValue_e.swDetailingLocationLabelFrameLineThicknessCustom,
                        SolidWorksDocumentKinds.All),
                    swconst.swUserPreferenceOption_e.swDetailingLocationLabel),
2015));
        }

        /// <summary>
        /// Upper and lower text use the same option set from GetLocationLabelTextOptions but
        /// separate integer preference ids. Each entry is therefore read and written independently.
        /// </summary>
        private static void AddAnnotationLocationLabelsTextDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Same wrapping order as the frame style entries: Choice inside, WithDetailingOption
            // with swDetailingLocationLabel, then SinceVersion 2015.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Choice(
                        "annotation_location_labels_text_upper",
                        AnnotationLocationLabelsGroup,
                        "Text - Upper.",
                        swconst.swUserPreferenceIntegerValue_e.swDetailingLocationLabelUpperText,
                        SolidWorksPreferenceOptionSets.GetLocationLabelTextOptions(),
                        SolidWorksDocumentKinds.All),
                    swconst.swUserPreferenceOption_e.swDetailingLocationLabel),
2015));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Choice(
                        "annotation_location_labels_text_lower",
                        AnnotationLocationLabelsGroup,
                        "Text - Lower.",
                        swconst.swUserPreferenceIntegerValue_e.swDetailingLocationLabelLowerText,
                        SolidWorksPreferenceOptionSets.GetLocationLabelTextOptions(),
                        SolidWorksDocumentKinds.All),
                    swconst.swUserPreferenceOption_e.swDetailingLocationLabel),
2015));
            // This key has no annotation_location_labels prefix, unlike the two entries above.
            // Only the group argument places it on this page.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle(
                        "text_don_t_add_same_sheet_number",
                        AnnotationLocationLabelsGroup,
                        "Text - Don't add same sheet number.",
                        swconst.swUserPreferenceToggle_e.swDetailingLocationLabelAddSameSheetNumber,
                        SolidWorksDocumentKinds.All),
                    swconst.swUserPreferenceOption_e.swDetailingLocationLabel),
2015));
        }


        /// <summary>
        /// The only entry on the location labels page gated at 2017 instead of 2015.
        /// </summary>
        private static void AddAnnotationLocationLabelsDisplayZoneOfCounterpartLocationLabelDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // A Toggle with a swUserPreferenceToggle_e id, wrapped with the location label
            // detailing option like the other entries on the page.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Toggle(
                        "display_zone_of_counterpart_location_label",
                        AnnotationLocationLabelsGroup,
                        "Display zone of counterpart location label.",
                        swconst.swUserPreferenceToggle_e.swDisplayCounterpartLocationLabel,
                        SolidWorksDocumentKinds.All),
                    swconst.swUserPreferenceOption_e.swDetailingLocationLabel),
2017));
        }

        /// <summary>
        /// The layer entry is a Text kind keyed by a string preference id. It has no SinceVersion
        /// wrapper, unlike the other location label entries.
        /// </summary>
        private static void AddAnnotationLocationLabelsLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // swDetailingLayer is also the preference id of the revision cloud layer entry. Within
            // each definition, the detailing option passed here (swDetailingLocationLabel) is what
            // separates the two.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Text(
                    "annotation_location_labels_layer",
                    AnnotationLocationLabelsGroup,
                    "Layer.",
                    swconst.swUserPreferenceStringValue_e.swDetailingLayer,
                    SolidWorksDocumentKinds.All),
                swconst.swUserPreferenceOption_e.swDetailingLocationLabel));
        }

        /// <summary>
        /// The style entries use the balloon style and balloon fit option sets, the same sets the
        /// notes border entries use, but with location-label preference ids.
        /// </summary>
        private static void AddAnnotationLocationLabelsStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Choice(
                        "style_style",
                        AnnotationLocationLabelsGroup,
                        "Style - Style.",
                        swconst.swUserPreferenceIntegerValue_e.swDetailingLocationLabelStyle,
                        SolidWorksPreferenceOptionSets.GetBalloonStyleOptions(),
                        SolidWorksDocumentKinds.All),
                    swconst.swUserPreferenceOption_e.swDetailingLocationLabel),
2015));
            // Size picks from the balloon fit options through swDetailingLocationLabelFit. The
            // user-defined Length entry after it is a separate double value.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Choice(
                        "style_size",
                        AnnotationLocationLabelsGroup,
                        "Style - Size.",
                        swconst.swUserPreferenceIntegerValue_e.swDetailingLocationLabelFit,
                        SolidWorksPreferenceOptionSets.GetBalloonFitOptions(),
                        SolidWorksDocumentKinds.All),
                    swconst.swUserPreferenceOption_e.swDetailingLocationLabel),
2015));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Length(
                        "style_user_defined",
                        AnnotationLocationLabelsGroup,
                        "Style - User defined.",
                        swconst.swUserPreferenceDoubleValue_e.swDetailingLocationLabelStyleCustomSize,
                        SolidWorksDocumentKinds.All),
                    swconst.swUserPreferenceOption_e.swDetailingLocationLabel),
2015));
        }

        /// <summary>
        /// Adds only the padding entry, gated at 2015. Because it is called after
        /// AddAnnotationLocationLabelsStyleDefinitions, padding is the last location label entry.
        /// </summary>
        private static void AddAnnotationLocationLabelsStyleDefinitions2(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Length(
                        "style_padding",
                        AnnotationLocationLabelsGroup,
                        "Style - Padding.",
                        swconst.swUserPreferenceDoubleValue_e.swDetailingLocationLabelPadding,
                        SolidWorksDocumentKinds.All),
                    swconst.swUserPreferenceOption_e.swDetailingLocationLabel),
2015));
        }

        /// <summary>
        /// Notes entries appear in this order: leader style, text, leader anchor, leader display,
        /// border, then formatting. None of them is wrapped with WithDetailingOption.
        /// </summary>
        private static void AddAnnotationNotesPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddAnnotationNotesLeaderStyleDefinitions(definitions);
            AddAnnotationNotesTextDefinitions(definitions);
            AddAnnotationNotesLeaderAnchorDefinitions(definitions);
            AddAnnotationNotesLeaderDisplayDefinitions(definitions);
            AddAnnotationNotesBorderDefinitions(definitions);
            AddAnnotationNotesFormattingDefinitions(definitions);
        }

        /// <summary>
        /// All three leader style entries are added bare: no detailing option and no version gate.
        /// Thickness is a Choice over line weights, followed by a separate custom thickness length.
        /// </summary>
        private static void AddAnnotationNotesLeaderStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "annotation_notes_leader_style_leader_style",
                AnnotationNotesGroup,
                "Leader style - Leader Style.",
                swconst.swUserPreferenceIntegerValue_e.swDetailingNoteLeaderLineStyle,
                SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "annotation_notes_leader_style_leader_thickness",
                AnnotationNotesGroup,
                "Leader style - Leader Thickness.",
                swconst.swUserPreferenceIntegerValue_e.swDetailingNoteLeaderLineThickness,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "annotation_notes_leader_style_custom_thickness",
                AnnotationNotesGroup,
                "Leader style - Custom thickness.",
                swconst.swUserPreferenceDoubleValue_e.swDetailingNoteLeaderLineThicknessCustom,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Text alignment is a single Choice over the text justification option set.
        /// </summary>
        private static void AddAnnotationNotesTextDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "text_text_alignment",
                AnnotationNotesGroup,
                "Text - Text alignment.",
                swconst.swUserPreferenceIntegerValue_e.swDetailingNoteTextAlignment,
                SolidWorksPreferenceOptionSets.GetTextJustificationOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The leader anchor is one Choice over the leader side options, stored under
        /// swDetailingNoteLeaderSide.
        /// </summary>
        private static void AddAnnotationNotesLeaderAnchorDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "annotation_notes_leader_anchor_closest_left_or_right",
                AnnotationNotesGroup,
                "Leader anchor - Closest, Left, or Right.",
                swconst.swUserPreferenceIntegerValue_e.swDetailingNoteLeaderSide,
                SolidWorksPreferenceOptionSets.GetLeaderSideOptions(),
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Leader display holds four entries: the leader style choice, a toggle for using the
        /// document leader length, the leader length itself, and a justification snapping toggle.
        /// </summary>
        private static void AddAnnotationNotesLeaderDisplayDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "leader_display_straight_bent_or_underlined_or_spline",
                AnnotationNotesGroup,
                "Leader display - Straight, Bent, or Underlined, or Spline.",
                swconst.swUserPreferenceIntegerValue_e.swDetailingNotesLeaderStyle,
                SolidWorksPreferenceOptionSets.GetLeaderStyleOptions(),
                SolidWorksDocumentKinds.All));
            // This toggle and the leader length entry after it are separate definitions with
            // separate preference ids. Each is stored on its own.
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "annotation_notes_leader_display_use_document_leader_length",
                AnnotationNotesGroup,
                "Leader display - Use document leader length.",
                swconst.swUserPreferenceToggle_e.swDetailingNoteUseDocBentLeaderLength,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "annotation_notes_leader_display_leader_length",
                AnnotationNotesGroup,
                "Leader display - Leader length.",
                swconst.swUserPreferenceDoubleValue_e.swDetailingNoteBentLeaderLength,
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Toggle(
                "leader_display_leader_justification_snapping",
                AnnotationNotesGroup,
                "Leader display - Leader justification snapping.",
                swconst.swUserPreferenceToggle_e.swDetailingNotesLeaderJustificationSnapping,
                SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// The border style and size use swDetailingBalloonStyle and swDetailingBalloonFit ids with
        /// the balloon option sets. The padding and user-defined entries are gated by the shared
        /// constant.
        /// </summary>
        private static void AddAnnotationNotesBorderDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // "border_style" and "border_size" have no group prefix in their keys. The group
            // argument AnnotationNotesGroup is what ties them to the notes page.
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "border_style",
                AnnotationNotesGroup,
                "Border - Style.",
                swconst.swUserPreferenceIntegerValue_e.swDetailingBalloonStyle,
                SolidWorksPreferenceOptionSets.GetBalloonStyleOptions(),
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "border_size",
                AnnotationNotesGroup,
                "Border - Size.",
                swconst.swUserPreferenceIntegerValue_e.swDetailingBalloonFit,
                SolidWorksPreferenceOptionSets.GetBalloonFitOptions(),
                SolidWorksDocumentKinds.All));
            // SinceVersion receives SheetMetalBendNotesFontReleaseYear, which is 2013, so this
            // entry carries the same gate as a literal 2013.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Length(
                    "border_padding",
                    AnnotationNotesGroup,
                    "Border - Padding.",
                    swconst.swUserPreferenceDoubleValue_e.swDetailingBorderAddPadding,
                    SolidWorksDocumentKinds.All),
SheetMetalBendNotesFontReleaseYear));
            // Gated by the same shared constant (2013) as the padding entry above it.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Length(
                    "border_user_defined",
                    AnnotationNotesGroup,
                    "Border - User defined.",
                    swconst.swUserPreferenceDoubleValue_e.swDetailingBorderUserDefined,
                    SolidWorksDocumentKinds.All),
SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// The formatting entries have different gates: 2015 for paragraph spacing and 2016 for the
        /// period-with-borders toggle. Neither carries a detailing option.
        /// </summary>
        private static void AddAnnotationNotesFormattingDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
SolidWorksPreferenceFactory.Length(
                    "formatting_paragraph_spacing",
                    AnnotationNotesGroup,
                    "Formatting - Paragraph spacing.",
                    swconst.swUserPreferenceDoubleValue_e.swDetailingParaSpacing,
                    SolidWorksDocumentKinds.All),
2015));
            // The title and the preference id, swDetailingShowPeriodWithBorders, both come from
            // the code as written. The factory receives them unchanged.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
SolidWorksPreferenceFactory.Toggle(
                    "formatting_do_not_show_period_with_borders",
                    AnnotationNotesGroup,
                    "Formatting - Do not show period with borders.",
                    swconst.swUserPreferenceToggle_e.swDetailingShowPeriodWithBorders,
                    SolidWorksDocumentKinds.All),
2016));
        }

        /// <summary>
        /// Revision cloud entries appear in this order: line style, maximum arc radius, then layer.
        /// </summary>
        private static void AddAnnotationRevisionCloudsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddAnnotationRevisionCloudsLineStyleDefinitions(definitions);
            AddAnnotationRevisionCloudsMaximumArcRadiusDefinitions(definitions);
            AddAnnotationRevisionCloudsLayerDefinitions(definitions);
        }

        /// <summary>
        /// Every line style entry attaches swDetailingRevisionCloud and is then gated by
        /// SheetMetalBendNotesFontReleaseYear, which is 2013.
        /// </summary>
        private static void AddAnnotationRevisionCloudsLineStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Same wrapping order as the location label entries, with swDetailingRevisionCloud as
            // the detailing option and the shared 2013 constant as the version.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Choice(
                        "line_style_frame_style",
                        AnnotationRevisionCloudsGroup,
                        "Line style - Frame Style.",
                        swconst.swUserPreferenceIntegerValue_e.swDetailingRevisionCloudLineStyle,
                        SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                        SolidWorksDocumentKinds.All),
                    swconst.swUserPreferenceOption_e.swDetailingRevisionCloud),
SheetMetalBendNotesFontReleaseYear));
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Choice(
                        "line_style_frame_thickness",
                        AnnotationRevisionCloudsGroup,
                        "Line style - Frame Thickness.",
                        swconst.swUserPreferenceIntegerValue_e.swDetailingRevisionCloudLineThickness,
                        SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                        SolidWorksDocumentKinds.All),
                    swconst.swUserPreferenceOption_e.swDetailingRevisionCloud),
SheetMetalBendNotesFontReleaseYear));
            // Only this custom thickness key carries the annotation_revision_clouds prefix. The
            // two line style keys above it do not.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Length(
                        "annotation_revision_clouds_line_style_custom_thickness",
                        AnnotationRevisionCloudsGroup,
                        "Line style - Custom Thickness.",
                        swconst.swUserPreferenceDoubleValue_e.swDetailingRevisionCloudLineThicknessCustom,
                        SolidWorksDocumentKinds.All),
                    swconst.swUserPreferenceOption_e.swDetailingRevisionCloud),
SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// A single Length entry with the revision cloud detailing option, gated by the shared
        /// constant (2013).
        /// </summary>
        private static void AddAnnotationRevisionCloudsMaximumArcRadiusDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
SolidWorksPreferenceFactory.WithDetailingOption(
                    SolidWorksPreferenceFactory.Length(
                        "maximum_arc_radius",
                        AnnotationRevisionCloudsGroup,
                        "Maximum arc radius.",
                        swconst.swUserPreferenceDoubleValue_e.swDetailingRevisionCloudMaxArcRadius,
                        SolidWorksDocumentKinds.All),
                    swconst.swUserPreferenceOption_e.swDetailingRevisionCloud),
SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Like the location label layer, this entry has no version gate and reuses
        /// swDetailingLayer. It is distinguished only by the swDetailingRevisionCloud detailing
        /// option.
        /// </summary>
        private static void AddAnnotationRevisionCloudsLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(
                SolidWorksPreferenceFactory.Text(
                    "annotation_revision_clouds_layer",
                    AnnotationRevisionCloudsGroup,
                    "Layer.",
                    swconst.swUserPreferenceStringValue_e.swDetailingLayer,
                    SolidWorksDocumentKinds.All),
                swconst.swUserPreferenceOption_e.swDetailingRevisionCloud));
        }

        /// <summary>
        /// Surface finish entries appear in this order: symbol standard, leader style, leader
        /// display, then the display-symbols entries.
        /// </summary>
        private static void AddAnnotationSurfaceFinishesPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            AddAnnotationSurfaceFinishesSurfaceSymbolStandardDefinitions(definitions);
            AddAnnotationSurfaceFinishesLeaderStyleDefinitions(definitions);
            AddAnnotationSurfaceFinishesLeaderDisplayDefinitions(definitions);
            AddAnnotationSurfaceFinishesDisplaySymbolsPer2002Definitions(definitions);
        }

        /// <summary>
        /// The only entry in this class gated at 2025. It also has no detailing option.
        /// </summary>
        private static void AddAnnotationSurfaceFinishesSurfaceSymbolStandardDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The Choice draws on the options from GetDetailingSfsymbolStandardOptions and is
            // stored under swDetailingSFSymbolStandard.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(
                SolidWorksPreferenceFactory.Choice(
                    "surface_symbol_standard",
                    AnnotationSurfaceFinishesGroup,
                    "Surface symbol standard.",
                    swconst.swUserPreferenceIntegerValue_e.swDetailingSFSymbolStandard,
                    SolidWorksPreferenceOptionSets.GetDetailingSfsymbolStandardOptions(),
                    SolidWorksDocumentKinds.All),
2025));
        }

        /// <summary>
        /// Follows the same three-entry pattern as the notes leader style (style, thickness, custom
        /// thickness), but with the surface finish symbol preference ids and no wrappers.
        /// </summary>
        private static void AddAnnotationSurfaceFinishesLeaderStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "annotation_surface_finishes_leader_style_leader_style",
                AnnotationSurfaceFinishesGroup,
                "Leader style - Leader Style.",
                swconst.swUserPreferenceIntegerValue_e.swDetailingSFSymbolLeaderLineStyle,
                SolidWorksPreferenceOptionSets.GetLineStylesOptions(),
                SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice(
                "annotation_surface_finishes_leader_style_leader_thickness",
                AnnotationSurfaceFinishesGroup,
                "Leader style - Leader Thickness.",
                swconst.swUserPreferenceIntegerValue_e.swDetailingSFSymbolLeaderLineThickness,
                SolidWorksPreferenceOptionSets.GetLineWeightsOptions(),
                SolidWorksDocumentKinds.All));
            // The custom thickness is a separate double preference. The thickness Choice above it
            // does not write this value.
            definitions.Add(SolidWorksPreferenceFactory.Length(
                "annotation_surface_finishes_leader_style_custom_thickness",
                AnnotationSurfaceFinishesGroup,
                "Leader style - Custom thickness.",
                swconst.swUserPreferenceDoubleValue_e.swDetailingSFSymbolLeaderLineThicknessCustom,
                SolidWorksDocumentKinds.All));
        }
    }
}
