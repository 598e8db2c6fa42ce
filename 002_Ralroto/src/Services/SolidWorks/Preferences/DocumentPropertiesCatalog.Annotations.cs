/*
 * Builds the annotation part of a static catalog of SolidWorks document-property definitions by
 * appending entries to a list the caller supplies; no fields or other state are touched here.
 * Page-level methods call section methods in a fixed order, and each section method calls Add once
 * per setting, so the list order matches the call order. Each entry is made by a
 * SolidWorksPreferenceFactory call from a key string, a group constant, a display label, a swconst
 * preference id, an option set for choices, and SolidWorksDocumentKinds.All. Some entries are then
 * wrapped by WithDetailingOption, SinceVersion or both before being added.
 */
using System.Collections.Generic;
using swconst = SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Preferences;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static partial class DocumentPropertiesCatalog
    {
        /// <summary>
        /// Appends the three surface-finish leader settings in this order: the straight/bent
        /// choice, the toggle for using the document leader length, and the length value. A null
        /// list throws on the first Add, and calling this twice adds duplicate entries with the
        /// same keys.
        /// </summary>
        private static void AddAnnotationSurfaceFinishesLeaderDisplayDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Reuses the shared leader-style option set, which the balloon leader-display choices
            // further down also use. Because the id is a swUserPreferenceIntegerValue_e member,
            // the stored setting is an integer that the options list must cover.
            definitions.Add(SolidWorksPreferenceFactory.Choice("annotation_surface_finishes_leader_display_straight_or_bent", AnnotationSurfaceFinishesGroup, "Leader display - Straight or Bent.", swconst.swUserPreferenceIntegerValue_e.swDetailingSFSymbolLeaderStyle, SolidWorksPreferenceOptionSets.GetLeaderStyleOptions(), SolidWorksDocumentKinds.All));
            // A swUserPreferenceToggle_e id means the setting is read and written as a boolean, so
            // Toggle takes no option set.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("annotation_surface_finishes_leader_display_use_document_leader_length", AnnotationSurfaceFinishesGroup, "Leader display - Use document leader length.", swconst.swUserPreferenceToggle_e.swDetailingSFSymbolUseDocBentLeaderLength, SolidWorksDocumentKinds.All));
            // The id is a swUserPreferenceDoubleValue_e member, so the value is a double. It is
            // built with Length rather than a plain number entry.
            definitions.Add(SolidWorksPreferenceFactory.Length("annotation_surface_finishes_leader_display_leader_length", AnnotationSurfaceFinishesGroup, "Leader display - Leader length.", swconst.swUserPreferenceDoubleValue_e.swDetailingSFSymbolBentLeaderLength, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds one toggle to the surface-finishes group. It is kept in its own method so that each
        /// dialog section has one builder.
        /// </summary>
        private static void AddAnnotationSurfaceFinishesDisplaySymbolsPer2002Definitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Unlike its neighbours, this key has no group prefix. Any other entry using the same
            // key string would collide with it.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("display_symbols_per_2002", AnnotationSurfaceFinishesGroup, "Display symbols per 2002.", swconst.swUserPreferenceToggle_e.swDetailingDisplaySFSymbolsPer2002, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Builds the weld-symbols page by calling its three section builders in order: leader
        /// style, then leader anchor, then fixed size.
        /// </summary>
        private static void AddAnnotationWeldSymbolsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Each section builder appends straight to the shared list, so changing the order of
            // these calls changes the order of the entries.
            AddAnnotationWeldSymbolsLeaderStyleDefinitions(definitions);
            AddAnnotationWeldSymbolsLeaderAnchorDefinitions(definitions);
            AddAnnotationWeldSymbolsFixedSizeWeldSymbolsDefinitions(definitions);
        }

        /// <summary>
        /// Adds the weld leader line style, line thickness and custom thickness. The same
        /// three-entry pattern is repeated for balloon leaders, balloon frames, datum leaders and
        /// datum frames.
        /// </summary>
        private static void AddAnnotationWeldSymbolsLeaderStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The key starts with the group name, so it does not clash with the balloon and datum
            // entries that share the suffix "leader_style_leader_style".
            definitions.Add(SolidWorksPreferenceFactory.Choice("annotation_weld_symbols_leader_style_leader_style", AnnotationWeldSymbolsGroup, "Leader style - Leader Style.", swconst.swUserPreferenceIntegerValue_e.swDetailingWeldSymbolLeaderLineStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("annotation_weld_symbols_leader_style_leader_thickness", AnnotationWeldSymbolsGroup, "Leader style - Leader Thickness.", swconst.swUserPreferenceIntegerValue_e.swDetailingWeldSymbolLeaderLineThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All));
            // The custom thickness is a separate double-valued Length entry, placed right after
            // the thickness choice that uses the line-weight options.
            definitions.Add(SolidWorksPreferenceFactory.Length("annotation_weld_symbols_leader_style_custom_thickness", AnnotationWeldSymbolsGroup, "Leader style - Custom thickness.", swconst.swUserPreferenceDoubleValue_e.swDetailingWeldSymbolLeaderLineThicknessCustom, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds one choice that selects which side the weld-symbol leader attaches to.
        /// </summary>
        private static void AddAnnotationWeldSymbolsLeaderAnchorDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The allowed values come from GetLeaderSideOptions, and the label names its three
            // choices: Closest, Left and Right.
            definitions.Add(SolidWorksPreferenceFactory.Choice("annotation_weld_symbols_leader_anchor_closest_left_or_right", AnnotationWeldSymbolsGroup, "Leader anchor - Closest, Left, or Right.", swconst.swUserPreferenceIntegerValue_e.swDetailingWeldSymbolLeaderSide, SolidWorksPreferenceOptionSets.GetLeaderSideOptions(), SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the fixed-size weld symbol toggle, with no detailing option and no version wrapper.
        /// </summary>
        private static void AddAnnotationWeldSymbolsFixedSizeWeldSymbolsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Like "display_symbols_per_2002", this key has no group prefix.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("fixed_size_weld_symbols", AnnotationWeldSymbolsGroup, "Fixed size weld symbols.", swconst.swUserPreferenceToggle_e.swDetailingFixedSizeWeldSymbol, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Builds the annotations section by calling four page builders in a fixed order: general
        /// annotations, balloons, datums, then geometric tolerances. Each one appends to the same
        /// list.
        /// </summary>
        private static void AddAnnotationsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The general annotations page comes first, so its entries come before every balloon
            // and datum entry in the list.
            AddAnnotationsPageDefinitions(definitions);
            AddAnnotationBalloonsPageDefinitions(definitions);
            AddAnnotationDatumsPageDefinitions(definitions);
            AddAnnotationGeometricTolerancesPageDefinitions(definitions);
        }

        /// <summary>
        /// Builds the general annotations page from four sections in this order: attachment arrow
        /// styles, bent leaders, and two thread-related toggles tied to a version.
        /// </summary>
        private static void AddAnnotationsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Each call adds a fixed number of entries: three, two, one and one, so seven entries
            // in total for this page.
            AddAnnotationsAttachmentsDefinitions(definitions);
            AddAnnotationsBentLeadersDefinitions(definitions);
            AddAnnotationsShowTypeInThreadCalloutsDefinitions(definitions);
            AddAnnotationsApplyNewCosmeticThreadBehaviorToNewPartsDefinitions(definitions);
        }

        /// <summary>
        /// Adds one arrow-style choice for each attachment kind: edge/vertex, face/surface and
        /// unattached.
        /// </summary>
        private static void AddAnnotationsAttachmentsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // All three entries call GetArrowStyleOptions separately, so each definition gets its
            // own result from that call.
            definitions.Add(SolidWorksPreferenceFactory.Choice("attachments_edge_vertex", AnnotationsGroup, "Attachments - Edge/vertex.", swconst.swUserPreferenceIntegerValue_e.swDetailingArrowStyleForEdgeVertexAttachment, SolidWorksPreferenceOptionSets.GetArrowStyleOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("attachments_face_surface", AnnotationsGroup, "Attachments - Face/Surface.", swconst.swUserPreferenceIntegerValue_e.swDetailingArrowStyleForFaceAttachment, SolidWorksPreferenceOptionSets.GetArrowStyleOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("attachments_unattached", AnnotationsGroup, "Attachments - Unattached.", swconst.swUserPreferenceIntegerValue_e.swDetailingArrowStyleForUnattached, SolidWorksPreferenceOptionSets.GetArrowStyleOptions(), SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the document-wide bent leader toggle and the bent leader length.
        /// </summary>
        private static void AddAnnotationsBentLeadersDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // This key lacks the "annotations_" prefix that the length entry on the next line has.
            // The two keys differ, so they do not collide.
            definitions.Add(SolidWorksPreferenceFactory.Toggle("bent_leaders_use_bent_leaders", AnnotationsGroup, "Bent leaders - Use bent leaders.", swconst.swUserPreferenceToggle_e.swDetailingAnnotationUseBentLeaders, SolidWorksDocumentKinds.All));
            // This is a double-valued length stored in a swUserPreferenceDoubleValue_e preference,
            // kept apart from the surface-finish and balloon leader lengths.
            definitions.Add(SolidWorksPreferenceFactory.Length("annotations_bent_leaders_leader_length", AnnotationsGroup, "Bent leaders - Leader length.", swconst.swUserPreferenceDoubleValue_e.swDetailingAnnotationBentLeaderLength, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the thread-callout type toggle, built first and then passed to SinceVersion.
        /// </summary>
        private static void AddAnnotationsShowTypeInThreadCalloutsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The toggle is built first and then wrapped by SinceVersion with the year 2020. The
            // added definition is the wrapped result, not the bare toggle.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("show_type_in_thread_callouts", AnnotationsGroup, "Show type in thread callouts.", swconst.swUserPreferenceToggle_e.swDetailingAnnotationShowTypeInThreadCallouts, SolidWorksDocumentKinds.All), 2020));
        }

        /// <summary>
        /// Adds one toggle tied to the version year 2022 through SinceVersion.
        /// </summary>
        private static void AddAnnotationsApplyNewCosmeticThreadBehaviorToNewPartsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The key and label speak of cosmetic thread behavior, while the preference id is
            // swDetailingAnnotationApplyNewCTDepthArchForToNewParts. The id is what selects the
            // SolidWorks setting.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.Toggle("apply_new_cosmetic_thread_behavior_to_new_parts", AnnotationsGroup, "Apply new cosmetic thread behavior to new parts.", swconst.swUserPreferenceToggle_e.swDetailingAnnotationApplyNewCTDepthArchForToNewParts, SolidWorksDocumentKinds.All), 2022));
        }

        /// <summary>
        /// Builds the balloons page from nine sections, called in the order the calls below list
        /// them.
        /// </summary>
        private static void AddAnnotationBalloonsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // Every balloon section wraps its entries with WithDetailingOption and
            // swDetailingBalloon. The SolidWorks detailing preferences that take a
            // swUserPreferenceOption_e argument use it to pick the annotation type whose setting
            // is read or written.
            AddAnnotationBalloonsLeaderStyleDefinitions(definitions);
            AddAnnotationBalloonsFrameStyleDefinitions(definitions);
            AddAnnotationBalloonsTextDefinitions(definitions);
            AddAnnotationBalloonsLeaderDisplayDefinitions(definitions);
            AddAnnotationBalloonsQuantityGapDefinitions(definitions);
            AddAnnotationBalloonsLayerDefinitions(definitions);
            AddAnnotationBalloonsSingleBalloonDefinitions(definitions);
            AddAnnotationBalloonsStackedBalloonsDefinitions(definitions);
            AddAnnotationBalloonsAutoBalloonLayoutDefinitions(definitions);
        }

        /// <summary>
        /// Adds the balloon leader line style, thickness and custom thickness. These match the weld
        /// and datum entries, except that each one also carries the balloon detailing option.
        /// </summary>
        private static void AddAnnotationBalloonsLeaderStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The wrapping order is Choice, then WithDetailingOption with swDetailingBalloon.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice("annotation_balloons_leader_style_leader_style", AnnotationBalloonsGroup, "Leader style - Leader Style.", swconst.swUserPreferenceIntegerValue_e.swDetailingBalloonLeaderLineStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice("annotation_balloons_leader_style_leader_thickness", AnnotationBalloonsGroup, "Leader style - Leader Thickness.", swconst.swUserPreferenceIntegerValue_e.swDetailingBalloonLeaderLineThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Length("annotation_balloons_leader_style_custom_thickness", AnnotationBalloonsGroup, "Leader style - Custom thickness.", swconst.swUserPreferenceDoubleValue_e.swDetailingBalloonLeaderLineThicknessCustom, SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
        }

        /// <summary>
        /// Adds the balloon frame line style, thickness and custom thickness, each carrying the
        /// balloon detailing option.
        /// </summary>
        private static void AddAnnotationBalloonsFrameStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice("annotation_balloons_frame_style_frame_style", AnnotationBalloonsGroup, "Frame style - Frame Style.", swconst.swUserPreferenceIntegerValue_e.swDetailingBalloonFrameLineStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice("annotation_balloons_frame_style_frame_thickness", AnnotationBalloonsGroup, "Frame style - Frame Thickness.", swconst.swUserPreferenceIntegerValue_e.swDetailingBalloonFrameLineThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
            // The label uses a lowercase "custom thickness", the same as the datum frame entry,
            // while the leader entries capitalise it.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Length("annotation_balloons_frame_style_custom_thickness", AnnotationBalloonsGroup, "Frame style - custom thickness.", swconst.swUserPreferenceDoubleValue_e.swDetailingBalloonFrameLineThicknessCustom, SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
        }

        /// <summary>
        /// Adds the upper and lower balloon text choices. Each choice is followed by a string entry
        /// for its custom property name.
        /// </summary>
        private static void AddAnnotationBalloonsTextDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The preference ids carry BOM in their names, but the entries go in the balloons
            // group and get the balloon detailing option.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice("annotation_balloons_text_upper", AnnotationBalloonsGroup, "Text - Upper.", swconst.swUserPreferenceIntegerValue_e.swDetailingBOMUpperText, SolidWorksPreferenceOptionSets.GetBalloonTextContentOptions(), SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
            // Text takes a swUserPreferenceStringValue_e id, so the value is a string that holds a
            // property name, not one of a set of options.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Text("text_upper_custom_property", AnnotationBalloonsGroup, "Text - Upper - Custom property.", swconst.swUserPreferenceStringValue_e.swDetailingBOMUpperCustomProperty, SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice("annotation_balloons_text_lower", AnnotationBalloonsGroup, "Text - Lower.", swconst.swUserPreferenceIntegerValue_e.swDetailingBOMLowerText, SolidWorksPreferenceOptionSets.GetBalloonTextContentOptions(), SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Text("text_lower_custom_property", AnnotationBalloonsGroup, "Text - Lower - Custom property.", swconst.swUserPreferenceStringValue_e.swDetailingBOMLowerCustomProperty, SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
        }

        /// <summary>
        /// Adds leader display settings: one choice for single or stacked balloons, one for auto
        /// balloons, and the bent leader length.
        /// </summary>
        private static void AddAnnotationBalloonsLeaderDisplayDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice("leader_display_single_stacked_balloons", AnnotationBalloonsGroup, "Leader display - Single/Stacked Balloons.", swconst.swUserPreferenceIntegerValue_e.swDetailingBalloonLeaderStyle, SolidWorksPreferenceOptionSets.GetLeaderStyleOptions(), SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
            // Here SinceVersion is the outermost wrapper, applied after WithDetailingOption, with
            // the year 2015. Both choices use the leader-style option set.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice("leader_display_auto_balloons", AnnotationBalloonsGroup, "Leader display - Auto Balloons.", swconst.swUserPreferenceIntegerValue_e.swDetailingBalloonAutoBalloons, SolidWorksPreferenceOptionSets.GetLeaderStyleOptions(), SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon), 2015));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Length("annotation_balloons_leader_display_leader_length", AnnotationBalloonsGroup, "Leader display - Leader length.", swconst.swUserPreferenceDoubleValue_e.swDetailingBalloonBentLeaderLength, SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
        }

        /// <summary>
        /// Adds the quantity gap distance, which is the only entry in its section.
        /// </summary>
        private static void AddAnnotationBalloonsQuantityGapDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The wrapping order is Length, then the balloon detailing option, then SinceVersion
            // with the year 2014.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Length("quantity_gap_distance", AnnotationBalloonsGroup, "Quantity gap - Distance.", swconst.swUserPreferenceDoubleValue_e.swDetailingBalloonQtyGapDistance, SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon), 2014));
        }

        /// <summary>
        /// Adds the balloon layer name as a string entry.
        /// </summary>
        private static void AddAnnotationBalloonsLayerDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The id swDetailingLayer has no annotation type in its name, so the
            // swDetailingBalloon option is the only thing that ties this entry to balloons.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Text("annotation_balloons_layer", AnnotationBalloonsGroup, "Layer.", swconst.swUserPreferenceStringValue_e.swDetailingLayer, SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
        }

        /// <summary>
        /// Adds the single-balloon style, size, user-defined size and padding.
        /// </summary>
        private static void AddAnnotationBalloonsSingleBalloonDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice("single_balloon_style", AnnotationBalloonsGroup, "Single balloon - Style.", swconst.swUserPreferenceIntegerValue_e.swDetailingBOMBalloonStyle, SolidWorksPreferenceOptionSets.GetBalloonStyleOptions(), SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
            // The size choice uses GetBalloonFitOptions, and the user-defined size follows it as a
            // double-valued Length entry.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice("single_balloon_size", AnnotationBalloonsGroup, "Single balloon - Size.", swconst.swUserPreferenceIntegerValue_e.swDetailingBOMBalloonFit, SolidWorksPreferenceOptionSets.GetBalloonFitOptions(), SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Length("single_balloon_user_defined", AnnotationBalloonsGroup, "Single balloon - User defined.", swconst.swUserPreferenceDoubleValue_e.swDetailingBOMBalloonCustomSize, SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
            // Instead of a literal year, SinceVersion gets the constant
            // SheetMetalBendNotesFontReleaseYear. The stacked padding entry uses the same
            // constant, so the two change together.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Length("single_balloon_padding", AnnotationBalloonsGroup, "Single balloon - Padding.", swconst.swUserPreferenceDoubleValue_e.swDetailingBOMBalloonPadding, SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon), SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Adds the same four settings for stacked balloons, using the Stacked ids and the same
        /// option sets as the single-balloon section.
        /// </summary>
        private static void AddAnnotationBalloonsStackedBalloonsDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The style and size choices reuse GetBalloonStyleOptions and GetBalloonFitOptions, so
            // single and stacked balloons offer the same values.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice("stacked_balloons_style", AnnotationBalloonsGroup, "Stacked balloons - Style.", swconst.swUserPreferenceIntegerValue_e.swDetailingBOMStackedBalloonStyle, SolidWorksPreferenceOptionSets.GetBalloonStyleOptions(), SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice("stacked_balloons_size", AnnotationBalloonsGroup, "Stacked balloons - Size.", swconst.swUserPreferenceIntegerValue_e.swDetailingBOMStackedBalloonFit, SolidWorksPreferenceOptionSets.GetBalloonFitOptions(), SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Length("stacked_balloons_user_defined", AnnotationBalloonsGroup, "Stacked balloons - User defined.", swconst.swUserPreferenceDoubleValue_e.swDetailingBOMStackedBalloonCustomSize, SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
            // Padding is tied to the same version constant as single-balloon padding, through the
            // same wrapping order.
            definitions.Add(SolidWorksPreferenceFactory.SinceVersion(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Length("stacked_balloons_padding", AnnotationBalloonsGroup, "Stacked balloons - Padding.", swconst.swUserPreferenceDoubleValue_e.swDetailingBOMStackedBalloonPadding, SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon), SheetMetalBendNotesFontReleaseYear));
        }

        /// <summary>
        /// Adds the auto-balloon layout choice, the last entry on the balloons page.
        /// </summary>
        private static void AddAnnotationBalloonsAutoBalloonLayoutDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The allowed values come from GetBalloonLayoutTypeOptions. The entry has the balloon
            // detailing option and no version wrapper.
            definitions.Add(SolidWorksPreferenceFactory.WithDetailingOption(SolidWorksPreferenceFactory.Choice("auto_balloon_layout", AnnotationBalloonsGroup, "Auto balloon layout.", swconst.swUserPreferenceIntegerValue_e.swDetailingAutoBalloonLayout, SolidWorksPreferenceOptionSets.GetBalloonLayoutTypeOptions(), SolidWorksDocumentKinds.All), swconst.swUserPreferenceOption_e.swDetailingBalloon));
        }

        /// <summary>
        /// Builds the datums page from six sections in this order: leader style, frame style, datum
        /// features, anchor style, the 1982 display toggle, then layer.
        /// </summary>
        private static void AddAnnotationDatumsPageDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The datum sections shown here do not wrap their entries with WithDetailingOption, so
            // these definitions carry no option argument.
            AddAnnotationDatumsLeaderStyleDefinitions(definitions);
            AddAnnotationDatumsFrameStyleDefinitions(definitions);
            AddAnnotationDatumsDatumFeaturesDefinitions(definitions);
            AddAnnotationDatumsAnchorStyleDefinitions(definitions);
            AddAnnotationDatumsDisplayDatumsPer1982Definitions(definitions);
            AddAnnotationDatumsLayerDefinitions(definitions);
        }

        /// <summary>
        /// Adds the datum leader line style, thickness and custom thickness, without a detailing
        /// option.
        /// </summary>
        private static void AddAnnotationDatumsLeaderStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The "annotation_datums_" prefix keeps this key apart from the weld and balloon keys
            // that end the same way.
            definitions.Add(SolidWorksPreferenceFactory.Choice("annotation_datums_leader_style_leader_style", AnnotationDatumsGroup, "Leader style - Leader Style.", swconst.swUserPreferenceIntegerValue_e.swDetailingDatumLeaderLineStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("annotation_datums_leader_style_leader_thickness", AnnotationDatumsGroup, "Leader style - Leader Thickness.", swconst.swUserPreferenceIntegerValue_e.swDetailingDatumLeaderLineThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("annotation_datums_leader_style_custom_thickness", AnnotationDatumsGroup, "Leader style - Custom thickness.", swconst.swUserPreferenceDoubleValue_e.swDetailingDatumLeaderLineThicknessCustom, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the datum frame line style, thickness and custom thickness.
        /// </summary>
        private static void AddAnnotationDatumsFrameStyleDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // This uses the same line-style option set as every other leader and frame style
            // choice in this file.
            definitions.Add(SolidWorksPreferenceFactory.Choice("annotation_datums_frame_style_frame_style", AnnotationDatumsGroup, "Frame style - Frame Style.", swconst.swUserPreferenceIntegerValue_e.swDetailingDatumFrameLineStyle, SolidWorksPreferenceOptionSets.GetLineStylesOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Choice("annotation_datums_frame_style_frame_thickness", AnnotationDatumsGroup, "Frame style - Frame Thickness.", swconst.swUserPreferenceIntegerValue_e.swDetailingDatumFrameLineThickness, SolidWorksPreferenceOptionSets.GetLineWeightsOptions(), SolidWorksDocumentKinds.All));
            definitions.Add(SolidWorksPreferenceFactory.Length("annotation_datums_frame_style_custom_thickness", AnnotationDatumsGroup, "Frame style - custom thickness.", swconst.swUserPreferenceDoubleValue_e.swDetailingDatumFrameLineThicknessCustom, SolidWorksDocumentKinds.All));
        }

        /// <summary>
        /// Adds the datum feature display type choice and the next label string.
        /// </summary>
        private static void AddAnnotationDatumsDatumFeaturesDefinitions(List<SolidWorksPreferenceDefinition> definitions)
        {
            // The allowed values come from GetDatumDisplayTypeOptions, which is used only here.
            definitions.Add(SolidWorksPreferenceFactory.Choice("datum_features_display_type", AnnotationDatumsGroup, "Datum features - Display type.", swconst.swUserPreferenceIntegerValue_e.swDetailingDatumDisplayType, SolidWorksPreferenceOptionSets.GetDatumDisplayTypeOptions(), SolidWorksDocumentKinds.All));
            // The next datum label is stored as a string preference through Text. No option set
            // limits its value.
            definitions.Add(SolidWorksPreferenceFactory.Text("datum_features_next_label", AnnotationDatumsGroup, "Datum features - Next label.", swconst.swUserPreferenceStringValue_e.swDetailingNextDatumFeatureLabel, SolidWorksDocumentKinds.All));
        }
    }
}
