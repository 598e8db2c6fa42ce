/*
 * Builds part of the system options catalog by appending SolidWorksPreferenceDefinition entries to
 * a list the caller owns. Each helper builds its entries through SolidWorksPreferenceFactory and
 * picks the factory method from the enum the setting lives in: Choice for integer values with an
 * option set, Toggle for toggles, Text for strings, and Number or Length for doubles. Every entry
 * gets a snake_case key, a group constant, a display label and SolidWorksDocumentKinds.All, and
 * some are wrapped in SinceVersion with a year. AddDrawingsDefinitions fans out to page helpers,
 * and those call single-setting helpers, so the list fills in call order.
 */
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Preferences;

namespace ralroto.Services.SolidWorks.Preferences
{
	internal static partial class SystemOptionsCatalog
	{
		/// <summary>
		/// Appends four FeatureManager hide/show tree item choices, Tables through Selection Sets,
		/// each backed by an integer preference and the shared auto/hide/show option set. A null
		/// list throws NullReferenceException at the first Add, before anything is appended.
		/// </summary>
		private static void AddFeatureManagerHideShowTreeItemsDefinitions2(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			// Not wrapped in SinceVersion, unlike the next three entries. The Choice result goes
			// into the list exactly as the factory returns it.
			definitions.Add(
				SolidWorksPreferenceFactory.Choice(
					"hide_show_tree_items_tables",
					FeatureManagerGroup,
					"Hide/show tree items - Tables.",
					swUserPreferenceIntegerValue_e.swFeatureManagerTableFolderVisibility,
					SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
					SolidWorksDocumentKinds.All));

			// The Choice definition is built first and then passed to SinceVersion with 2013. The
			// wrapper's result, not the bare definition, is what the list receives.
			definitions.Add(
				SolidWorksPreferenceFactory.SinceVersion(
					SolidWorksPreferenceFactory.Choice(
						"hide_show_tree_items_favorites",
						FeatureManagerGroup,
						"Hide/show tree items - Favorites.",
						swUserPreferenceIntegerValue_e.swFeatureManagerFavorites,
						SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
						SolidWorksDocumentKinds.All),
					2013));

			// The key is shorter than the label, so keys are not always a full slug of the label
			// text. Anything that looks entries up by key must use this exact string.
			definitions.Add(
				SolidWorksPreferenceFactory.SinceVersion(
					SolidWorksPreferenceFactory.Choice(
						"hide_show_tree_items_edrawing_markups_not_supported_in_solidworks_design_connected_to_the",
						FeatureManagerGroup,
						"Hide/show tree items - eDrawing Markups (not supported in SOLIDWORKS Design connected to the 3DEXPERIENCE platform).",
						swUserPreferenceIntegerValue_e.swFeatureManagerEDrawingMarkups,
						SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
						SolidWorksDocumentKinds.All),
					2013));

			// Wrapped with 2015, while the two entries above use 2013. The year is set per entry,
			// not per helper.
			definitions.Add(
				SolidWorksPreferenceFactory.SinceVersion(
					SolidWorksPreferenceFactory.Choice(
						"hide_show_tree_items_selection_sets",
						FeatureManagerGroup,
						"Hide/show tree items - Selection Sets.",
						swUserPreferenceIntegerValue_e.swFeatureManagerSelectionSetsVisibility,
						SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
						SolidWorksDocumentKinds.All),
					2015));
		}

		/// <summary>
		/// Appends five hide/show tree item choices: Equations, Material, Default Planes, Origin
		/// and Mate References. None of them is wrapped in SinceVersion.
		/// </summary>
		private static void AddFeatureManagerHideShowTreeItemsDefinitions3(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			// GetAutoHideShowResponseOptions is called again for each entry rather than shared
			// through a local. Whether each call yields a separate option collection depends on
			// that method.
			definitions.Add(
				SolidWorksPreferenceFactory.Choice(
					"hide_show_tree_items_equations",
					FeatureManagerGroup,
					"Hide/show tree items - Equations.",
					swUserPreferenceIntegerValue_e.swFeatureManagerEquationsVisibility,
					SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
					SolidWorksDocumentKinds.All));

			definitions.Add(
				SolidWorksPreferenceFactory.Choice(
					"hide_show_tree_items_material",
					FeatureManagerGroup,
					"Hide/show tree items - Material.",
					swUserPreferenceIntegerValue_e.swFeatureManagerMaterialVisibility,
					SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
					SolidWorksDocumentKinds.All));

			// Keys in this group all start with hide_show_tree_items_. Nothing here rejects a
			// repeated key, because List.Add accepts duplicates.
			definitions.Add(
				SolidWorksPreferenceFactory.Choice(
					"hide_show_tree_items_default_planes",
					FeatureManagerGroup,
					"Hide/show tree items - Default Planes.",
					swUserPreferenceIntegerValue_e.swFeatureManagerDefaultPlanesVisibility,
					SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
					SolidWorksDocumentKinds.All));

			definitions.Add(
				SolidWorksPreferenceFactory.Choice(
					"hide_show_tree_items_origin",
					FeatureManagerGroup,
					"Hide/show tree items - Origin.",
					swUserPreferenceIntegerValue_e.swFeatureManagerOriginVisibility,
					SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
					SolidWorksDocumentKinds.All));

			definitions.Add(
				SolidWorksPreferenceFactory.Choice(
					"hide_show_tree_items_mate_references",
					FeatureManagerGroup,
					"Hide/show tree items - Mate References.",
					swUserPreferenceIntegerValue_e.swFeatureManagerMateReferencesVisibility,
					SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
					SolidWorksDocumentKinds.All));
		}

		/// <summary>
		/// Appends four hide/show tree item choices. Design Table and Sensors are unwrapped;
		/// History and Graphic Bodies are wrapped with 2015 and 2018.
		/// </summary>
		private static void AddFeatureManagerHideShowTreeItemsDefinitions4(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Choice(
					"hide_show_tree_items_design_table",
					FeatureManagerGroup,
					"Hide/show tree items - Design Table.",
					swUserPreferenceIntegerValue_e.swFeatureManagerDesignTableVisibility,
					SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
					SolidWorksDocumentKinds.All));

			definitions.Add(
				SolidWorksPreferenceFactory.Choice(
					"hide_show_tree_items_sensors",
					FeatureManagerGroup,
					"Hide/show tree items - Sensors.",
					swUserPreferenceIntegerValue_e.swFeatureManagerSensorVisibility,
					SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
					SolidWorksDocumentKinds.All));

			definitions.Add(
				SolidWorksPreferenceFactory.SinceVersion(
					SolidWorksPreferenceFactory.Choice(
						"hide_show_tree_items_history",
						FeatureManagerGroup,
						"Hide/show tree items - History.",
						swUserPreferenceIntegerValue_e.swFeatureManagerHistory,
						SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
						SolidWorksDocumentKinds.All),
					2015));

			// The label says Graphic Bodies, but the backing value is
			// swFeatureManagerMeshBodiesVisibility. Key and label follow the UI wording, while the
			// enum member follows the API name.
			definitions.Add(
				SolidWorksPreferenceFactory.SinceVersion(
					SolidWorksPreferenceFactory.Choice(
						"hide_show_tree_items_graphic_bodies",
						FeatureManagerGroup,
						"Hide/show tree items - Graphic Bodies.",
						swUserPreferenceIntegerValue_e.swFeatureManagerMeshBodiesVisibility,
						SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
						SolidWorksDocumentKinds.All),
					2018));
		}

		/// <summary>
		/// Holds a single entry, Markups, wrapped with 2019.
		/// </summary>
		private static void AddFeatureManagerHideShowTreeItemsDefinitions5(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			// The same Choice-inside-SinceVersion shape as the other wrapped hide/show entries.
			// The only difference is the year argument.
			definitions.Add(
				SolidWorksPreferenceFactory.SinceVersion(
					SolidWorksPreferenceFactory.Choice(
						"hide_show_tree_items_markups",
						FeatureManagerGroup,
						"Hide/show tree items - Markups.",
						swUserPreferenceIntegerValue_e.swFeatureManagerMarkupsVisibility,
						SolidWorksPreferenceOptionSets.GetAutoHideShowResponseOptions(),
						SolidWorksDocumentKinds.All),
					2019));
		}

		/// <summary>
		/// Entry point for the drawing-related pages. Each page helper appends to the same list in
		/// turn, so the entries of one page stay together and come before those of the next page.
		/// </summary>
		private static void AddDrawingsDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			// The general Drawings page comes first. Its entries therefore come before any area
			// hatch/fill, display style or performance entries.
			AddDrawingsPageDefinitions(definitions);
			AddAreaHatchFillPageDefinitions(definitions);
			AddDrawingDisplayStylePageDefinitions(definitions);
			AddDrawingPerformancePageDefinitions(definitions);
		}

		/// <summary>
		/// Calls one helper per Drawings-page setting, in a fixed order. Each helper appends
		/// exactly one entry, so reordering these calls reorders the entries in the list by the
		/// same steps.
		/// </summary>
		private static void AddDrawingsPageDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			AddDrawingsZoomLevelToOpenDrawingsDefinitions(definitions);
			AddDrawingsEliminateDuplicateModelDimensionsOnInsertDefinitions(definitions);
			AddDrawingsEliminateDuplicateModelNotesOnInsertDefinitions(definitions);
			AddDrawingsMarkAllPartAssemblyDimensionForImportIntoDDefinitions(definitions);
			AddDrawingsAutomaticallyScaleNewDrawingViewsDefinitions(definitions);
			AddDrawingsEnableSymbolWhenAddingNewRevisionDefinitions(definitions);
			AddDrawingsDisplayNewDetailCirclesAsCirclesDefinitions(definitions);
			AddDrawingsSelectHiddenEntitiesDefinitions(definitions);
			AddDrawingsDisableNoteDimensionInferenceDefinitions(definitions);
			AddDrawingsDisableNoteMergingWhenDraggingDefinitions(definitions);
			AddDrawingsPrintOutOfSyncWaterMarkDefinitions(definitions);
			AddDrawingsShowReferenceGeometryNamesInDrawingsDefinitions(definitions);
			AddDrawingsAutomaticallyHideComponentsOnViewCreationDefinitions(definitions);
			AddDrawingsDisplaySketchArcCenterpointsDefinitions(definitions);
			AddDrawingsDisplaySketchEntityPointsDefinitions(definitions);
			AddDrawingsDisplaySketchHatchBehindGeometryDefinitions(definitions);
			AddDrawingsDisplaySketchPicturesOnSheetBehindGeometryDefinitions(definitions);
			AddDrawingsPrintBreaklinesInBreakViewDefinitions(definitions);
			AddDrawingsAlignBreaksWithParentViewForProjectedViewDefinitions(definitions);
			AddDrawingsAutomaticallyPopulateViewPaletteWithViewsDefinitions(definitions);
			AddDrawingsShowSheetFormatDialogWhenAddingNewSheetDefinitions(definitions);
			AddDrawingsReduceSpacingWhenDimensionsAreDeletedOrEdiDefinitions(definitions);
			AddDrawingsReuseViewLettersFromDeletedAuxiliaryDetailDefinitions(definitions);
			AddDrawingsEnableParagraphAutoNumberingDefinitions(definitions);
			// The override toggle is added directly before the "Name to use" text entry that holds
			// the overriding column name. That keeps the pair next to each other in the list.
			AddDrawingsOverrideQuantityColumnNameInBillOfMaterialDefinitions(definitions);
			AddDrawingsNameToUseDefinitions(definitions);
			AddDrawingsDetailViewScalingDefinitions(definitions);
			AddDrawingsCustomPropertyUsedAsRevisionDefinitions(definitions);
			AddDrawingsKeyboardMovementIncrementDefinitions(definitions);
			AddDrawingsSwDrawingAutomaticBomupdateDefinitions(definitions);
			AddDrawingsDisallowCreationOfMirrorViewsDefinitions(definitions);
		}

		/// <summary>
		/// The only Choice on the Drawings page. Its options come from
		/// GetZoomLevelOnOpenTypeOptions, not the hide/show set.
		/// </summary>
		private static void AddDrawingsZoomLevelToOpenDrawingsDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			// Wrapped with 2025, one of the highest years in this file after the 2026 mirror-view
			// entry.
			definitions.Add(
				SolidWorksPreferenceFactory.SinceVersion(
					SolidWorksPreferenceFactory.Choice(
						"zoom_level_to_open_drawings",
						DrawingsGroup,
						"Zoom level to open drawings.",
						swUserPreferenceIntegerValue_e.swZoomLevelOnOpen,
						SolidWorksPreferenceOptionSets.GetZoomLevelOnOpenTypeOptions(),
						SolidWorksDocumentKinds.All),
					2025));
		}

		/// <summary>
		/// Toggle entries take no option set. The factory receives only key, group, label, toggle
		/// enum member and document kinds.
		/// </summary>
		private static void AddDrawingsEliminateDuplicateModelDimensionsOnInsertDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			// Goes into DrawingsGroup rather than FeatureManagerGroup. The group constant, not the
			// helper's position, decides the group an entry carries.
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"eliminate_duplicate_model_dimensions_on_insert",
					DrawingsGroup,
					"Eliminate duplicate model dimensions on insert.",
					swUserPreferenceToggle_e.swDrawingEliminateDuplicateDimsOnInsert,
					SolidWorksDocumentKinds.All));
		}

		private static void AddDrawingsEliminateDuplicateModelNotesOnInsertDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"eliminate_duplicate_model_notes_on_insert",
					DrawingsGroup,
					"Eliminate duplicate model notes on insert.",
					swUserPreferenceToggle_e.swDrawingEliminateDuplicateModelNotesOnInsert,
					SolidWorksDocumentKinds.All));
		}

		private static void AddDrawingsMarkAllPartAssemblyDimensionForImportIntoDDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"mark_all_part_assembly_dimension_for_import_into_drawings_by_default",
					DrawingsGroup,
					"Mark all part/assembly dimension for import into drawings by default.",
					swUserPreferenceToggle_e.swDrawingMarkAllDimensionsForDrawing,
					SolidWorksDocumentKinds.All));
		}

		private static void AddDrawingsAutomaticallyScaleNewDrawingViewsDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"automatically_scale_new_drawing_views",
					DrawingsGroup,
					"Automatically scale new drawing views.",
					swUserPreferenceToggle_e.swAutomaticScaling3ViewDrawings,
					SolidWorksDocumentKinds.All));
		}

		/// <summary>
		/// Wrapped with 2015. The unwrapped toggles around it are added as returned by Toggle.
		/// </summary>
		private static void AddDrawingsEnableSymbolWhenAddingNewRevisionDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			// The Toggle definition is built first and then handed to SinceVersion together with
			// the year.
			definitions.Add(
				SolidWorksPreferenceFactory.SinceVersion(
					SolidWorksPreferenceFactory.Toggle(
						"enable_symbol_when_adding_new_revision",
						DrawingsGroup,
						"Enable symbol when adding new revision.",
						swUserPreferenceToggle_e.swDrawingEnableSymbolAddingNewRevision,
						SolidWorksDocumentKinds.All),
					2015));
		}

		private static void AddDrawingsDisplayNewDetailCirclesAsCirclesDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"display_new_detail_circles_as_circles",
					DrawingsGroup,
					"Display new detail circles as circles.",
					swUserPreferenceToggle_e.swDrawingCreateDetailAsCircle,
					SolidWorksDocumentKinds.All));
		}

		private static void AddDrawingsSelectHiddenEntitiesDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"select_hidden_entities",
					DrawingsGroup,
					"Select hidden entities.",
					swUserPreferenceToggle_e.swDrawingSelectHiddenEntities,
					SolidWorksDocumentKinds.All));
		}

		private static void AddDrawingsDisableNoteDimensionInferenceDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"disable_note_dimension_inference",
					DrawingsGroup,
					"Disable note/dimension inference.",
					swUserPreferenceToggle_e.swDrawingDisableNoteDimensionInference,
					SolidWorksDocumentKinds.All));
		}

		private static void AddDrawingsDisableNoteMergingWhenDraggingDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"disable_note_merging_when_dragging",
					DrawingsGroup,
					"Disable note merging when dragging.",
					swUserPreferenceToggle_e.swDrawingDisableNoteMergeWhenDragging,
					SolidWorksDocumentKinds.All));
		}

		/// <summary>
		/// The backing member is swRapidDraftPrintOutOfSynchWaterMark. The label and key spell it
		/// "out of sync", so searching the key for the enum spelling finds nothing.
		/// </summary>
		private static void AddDrawingsPrintOutOfSyncWaterMarkDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"print_out_of_sync_water_mark",
					DrawingsGroup,
					"Print out-of-sync water mark.",
					swUserPreferenceToggle_e.swRapidDraftPrintOutOfSynchWaterMark,
					SolidWorksDocumentKinds.All));
		}

		private static void AddDrawingsShowReferenceGeometryNamesInDrawingsDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"show_reference_geometry_names_in_drawings",
					DrawingsGroup,
					"Show reference geometry names in drawings.",
					swUserPreferenceToggle_e.swShowRefGeomName,
					SolidWorksDocumentKinds.All));
		}

		private static void AddDrawingsAutomaticallyHideComponentsOnViewCreationDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"automatically_hide_components_on_view_creation",
					DrawingsGroup,
					"Automatically hide components on view creation.",
					swUserPreferenceToggle_e.swDrawingViewAutoHideComponents,
					SolidWorksDocumentKinds.All));
		}

		private static void AddDrawingsDisplaySketchArcCenterpointsDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"display_sketch_arc_centerpoints",
					DrawingsGroup,
					"Display sketch arc centerpoints.",
					swUserPreferenceToggle_e.swDrawingDisplayArcCenterPoints,
					SolidWorksDocumentKinds.All));
		}

		private static void AddDrawingsDisplaySketchEntityPointsDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"display_sketch_entity_points",
					DrawingsGroup,
					"Display sketch entity points.",
					swUserPreferenceToggle_e.swDrawingDisplayEntityPoints,
					SolidWorksDocumentKinds.All));
		}

		/// <summary>
		/// This helper and the next are both wrapped with 2013, and they sit next to each other in
		/// the call order.
		/// </summary>
		private static void AddDrawingsDisplaySketchHatchBehindGeometryDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.SinceVersion(
					SolidWorksPreferenceFactory.Toggle(
						"display_sketch_hatch_behind_geometry",
						DrawingsGroup,
						"Display sketch hatch behind geometry.",
						swUserPreferenceToggle_e.swDrawingDisplaySketchHatchBehindGeometry,
						SolidWorksDocumentKinds.All),
					2013));
		}

		private static void AddDrawingsDisplaySketchPicturesOnSheetBehindGeometryDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.SinceVersion(
					SolidWorksPreferenceFactory.Toggle(
						"display_sketch_pictures_on_sheet_behind_geometry",
						DrawingsGroup,
						"Display sketch pictures on sheet behind geometry.",
						swUserPreferenceToggle_e.swDrawingDisplaySketchPicturesOnSheetBehindGeometry,
						SolidWorksDocumentKinds.All),
					2013));
		}

		private static void AddDrawingsPrintBreaklinesInBreakViewDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"print_breaklines_in_break_view",
					DrawingsGroup,
					"Print breaklines in break view.",
					swUserPreferenceToggle_e.swDrawingPrintBreaklinesInBrokenView,
					SolidWorksDocumentKinds.All));
		}

		/// <summary>
		/// The key says "projected view", while the enum member is swBreakAlignWithParent. The two
		/// names do not match word for word.
		/// </summary>
		private static void AddDrawingsAlignBreaksWithParentViewForProjectedViewDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.SinceVersion(
					SolidWorksPreferenceFactory.Toggle(
						"align_breaks_with_parent_view_for_projected_view",
						DrawingsGroup,
						"Align breaks with parent view for projected view.",
						swUserPreferenceToggle_e.swBreakAlignWithParent,
						SolidWorksDocumentKinds.All),
					2015));
		}

		private static void AddDrawingsAutomaticallyPopulateViewPaletteWithViewsDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"automatically_populate_view_palette_with_views",
					DrawingsGroup,
					"Automatically populate View Palette with views.",
					swUserPreferenceToggle_e.swShowDrawingViewPalette,
					SolidWorksDocumentKinds.All));
		}

		private static void AddDrawingsShowSheetFormatDialogWhenAddingNewSheetDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"show_sheet_format_dialog_when_adding_new_sheet",
					DrawingsGroup,
					"Show sheet format dialog when adding new sheet.",
					swUserPreferenceToggle_e.swDrawingShowSheetFormatDialog,
					SolidWorksDocumentKinds.All));
		}

		/// <summary>
		/// The key is the full label reduced to snake_case, punctuation dropped, which makes it
		/// much longer than the helper's shortened name.
		/// </summary>
		private static void AddDrawingsReduceSpacingWhenDimensionsAreDeletedOrEdiDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"reduce_spacing_when_dimensions_are_deleted_or_edited_add_or_change_tolerance_text_etc",
					DrawingsGroup,
					"Reduce spacing when dimensions are deleted or edited (add or change tolerance, text etc...).",
					swUserPreferenceToggle_e.swDrawingAutoSpaceDimsOnDelete,
					SolidWorksDocumentKinds.All));
		}

		/// <summary>
		/// The enum member is spelled swDrawingReuseViewLettersFromDeletedAuxilary. The key uses
		/// the label's spelling instead.
		/// </summary>
		private static void AddDrawingsReuseViewLettersFromDeletedAuxiliaryDetailDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"reuse_view_letters_from_deleted_auxiliary_detail_and_section_views",
					DrawingsGroup,
					"Reuse view letters from deleted auxiliary, detail, and section views.",
					swUserPreferenceToggle_e.swDrawingReuseViewLettersFromDeletedAuxilary,
					SolidWorksDocumentKinds.All));
		}

		private static void AddDrawingsEnableParagraphAutoNumberingDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.SinceVersion(
					SolidWorksPreferenceFactory.Toggle(
						"enable_paragraph_auto_numbering",
						DrawingsGroup,
						"Enable paragraph auto numbering.",
						swUserPreferenceToggle_e.swNoteParagraphAutoNumbering,
						SolidWorksDocumentKinds.All),
					2015));
		}

		/// <summary>
		/// Toggle that switches the quantity column override. The name to use lives in a separate
		/// string preference, added by AddDrawingsNameToUseDefinitions.
		/// </summary>
		private static void AddDrawingsOverrideQuantityColumnNameInBillOfMaterialDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"override_quantity_column_name_in_bill_of_materials",
					DrawingsGroup,
					"Override quantity column name in Bill Of Materials.",
					swUserPreferenceToggle_e.swOverrideQuantityColumnName,
					SolidWorksDocumentKinds.All));
		}

		/// <summary>
		/// A Text entry backed by swOverriddenQuantityColumnName. It is the value half of the
		/// override pair, even though its key "name_to_use" does not say so.
		/// </summary>
		private static void AddDrawingsNameToUseDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			// Text takes a string preference enum and no option set. The label is the short UI
			// text, so it reads as a bare "Name to use." on its own.
			definitions.Add(
				SolidWorksPreferenceFactory.Text(
					"name_to_use",
					DrawingsGroup,
					"Name to use.",
					swUserPreferenceStringValue_e.swOverriddenQuantityColumnName,
					SolidWorksDocumentKinds.All));
		}

		/// <summary>
		/// Number is used for a plain double. Compare
		/// AddDrawingsKeyboardMovementIncrementDefinitions, which uses Length for another double,
		/// so the factory method, not the enum type, tells a length apart from a plain number.
		/// </summary>
		private static void AddDrawingsDetailViewScalingDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Number(
					"detail_view_scaling",
					DrawingsGroup,
					"Detail view scaling.",
					swUserPreferenceDoubleValue_e.swDrawingDetailViewScale,
					SolidWorksDocumentKinds.All));
		}

		/// <summary>
		/// A string preference holding the name of the custom property used as Revision. It is
		/// built with Text, like the quantity column name.
		/// </summary>
		private static void AddDrawingsCustomPropertyUsedAsRevisionDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Text(
					"custom_property_used_as_revision",
					DrawingsGroup,
					"Custom property used as Revision.",
					swUserPreferenceStringValue_e.swDrawingCustomPropertyUsedAsRevision,
					SolidWorksDocumentKinds.All));
		}

		/// <summary>
		/// Backed by a double preference like detail view scaling, but built with Length rather
		/// than Number.
		/// </summary>
		private static void AddDrawingsKeyboardMovementIncrementDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			definitions.Add(
				SolidWorksPreferenceFactory.Length(
					"keyboard_movement_increment",
					DrawingsGroup,
					"Keyboard movement increment.",
					swUserPreferenceDoubleValue_e.swDrawingKeyboardMovementIncrement,
					SolidWorksDocumentKinds.All));
		}

		/// <summary>
		/// Key and label come from the enum-style name SwDrawingAutomaticBOMUpdate rather than a UI
		/// caption. The key is that name lowercased with no separators.
		/// </summary>
		private static void AddDrawingsSwDrawingAutomaticBomupdateDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			// The backing member is swDetailingAutoUpdateBOM, which differs from the name used in
			// the key and label.
			definitions.Add(
				SolidWorksPreferenceFactory.Toggle(
					"swdrawingautomaticbomupdate",
					DrawingsGroup,
					"SwDrawingAutomaticBOMUpdate.",
					swUserPreferenceToggle_e.swDetailingAutoUpdateBOM,
					SolidWorksDocumentKinds.All));
		}

		/// <summary>
		/// The last Drawings-page entry. It carries the highest year in this file, 2026.
		/// </summary>
		private static void AddDrawingsDisallowCreationOfMirrorViewsDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			// The SinceVersion wrapping is the same as for the other wrapped toggles. Only the
			// year differs.
			definitions.Add(
				SolidWorksPreferenceFactory.SinceVersion(
					SolidWorksPreferenceFactory.Toggle(
						"disallow_creation_of_mirror_views",
						DrawingsGroup,
						"Disallow creation of mirror views.",
						swUserPreferenceToggle_e.swDrawingDisallowCreationOfMirrorViews,
						SolidWorksDocumentKinds.All),
					2026));
		}

		/// <summary>
		/// Area hatch/fill page. Fill style goes in first, then pattern, scale and angle, all
		/// appended to the same list in that order.
		/// </summary>
		private static void AddAreaHatchFillPageDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			// The fill style Choice is appended before the pattern, scale and angle settings.
			AddAreaHatchFillNoneDefinitions(definitions);
			AddAreaHatchFillPatternDefinitions(definitions);
			AddAreaHatchFillScaleDefinitions(definitions);
			AddAreaHatchFillAngleDefinitions(definitions);
		}

		/// <summary>
		/// The key is just "none", taken from the label. It names one option, not the setting
		/// itself, which is the swDrawingAreaHatchFillStyle integer.
		/// </summary>
		private static void AddAreaHatchFillNoneDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			// Options come from GetAreaHatchFillStyleOptions. The setting uses AreaHatchFillGroup
			// rather than DrawingsGroup, so it is grouped apart from the Drawings-page entries.
			definitions.Add(
				SolidWorksPreferenceFactory.Choice(
					"none",
					AreaHatchFillGroup,
					"None.",
					swUserPreferenceIntegerValue_e.swDrawingAreaHatchFillStyle,
					SolidWorksPreferenceOptionSets.GetAreaHatchFillStyleOptions(),
					SolidWorksDocumentKinds.All));
		}

		/// <summary>
		/// A Text entry backed by swDrawingAreaHatchPattern. The pattern is kept as a string
		/// preference, not as a choice from an option set.
		/// </summary>
		private static void AddAreaHatchFillPatternDefinitions(System.Collections.Generic.List<SolidWorksPreferenceDefinition> definitions)
		{
			// The short key "pattern" carries no page prefix. Telling it apart from other settings
			// relies on the key staying unique across the catalog, and List.Add does not check
			// that.
			definitions.Add(
				SolidWorksPreferenceFactory.Text(
					"pattern",
					AreaHatchFillGroup,
					"Pattern.",
					swUserPreferenceStringValue_e.swDrawingAreaHatchPattern,
					SolidWorksDocumentKinds.All));
		}
	}
}
