/*
 * Builds fixed lists of named options for SolidWorks preference settings, pairing a lowercase
 * snake_case key with the integer value of a SolidWorks interop enumeration member. Every public
 * method allocates a new array, or for volume units a new list, from hard-coded Create calls on
 * each call, so no state is shared between calls and no call order is required. Create converts
 * each enum member to its integer, which lets options from many unrelated enum types share one
 * option model. Keys are unique only within a set: the same key, such as "custom" or "none",
 * appears in several sets with different numeric values.
 */
using System.Collections.Generic;
using ralroto.Models.SolidWorks.Preferences;
using swconst = SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks.Preferences
{
    /// <summary>
    /// Supplies curated preference option lists.
    /// </summary>
    internal static class SolidWorksPreferenceOptionSets
    {
        /// <summary>
        /// Eleven length units, the six metric ones from angstroms up to meters followed by the
        /// five imperial ones from microinches to feet_and_inches. Each call builds a new array, so
        /// a caller that casts the result back to an array and edits it does not change what later
        /// calls return.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetLengthUnits()
            => new[]
            {
                Create("angstroms", swconst.swLengthUnit_e.swANGSTROM),
                Create("nanometers", swconst.swLengthUnit_e.swNANOMETER),
                Create("microns", swconst.swLengthUnit_e.swMICRON),
                Create("millimeters", swconst.swLengthUnit_e.swMM),
                Create("centimeters", swconst.swLengthUnit_e.swCM),
                Create("meters", swconst.swLengthUnit_e.swMETER),
                Create("microinches", swconst.swLengthUnit_e.swUIN),
                Create("mils", swconst.swLengthUnit_e.swMIL),
                Create("inches", swconst.swLengthUnit_e.swINCHES),
                Create("feet", swconst.swLengthUnit_e.swFEET),
                Create("feet_and_inches", swconst.swLengthUnit_e.swFEETINCHES)
            };

        /// <summary>
        /// Four angle units, all from swAngleUnit_e. The combined forms degrees_minutes and
        /// degrees_minutes_seconds come straight after plain degrees, and radians comes last; a
        /// consumer that shows the list in enumeration order sees exactly that order.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetAngleUnits()
            => new[]
            {
                Create("degrees", swconst.swAngleUnit_e.swDEGREES),
                Create("degrees_minutes", swconst.swAngleUnit_e.swDEG_MIN),
                Create("degrees_minutes_seconds", swconst.swAngleUnit_e.swDEG_MIN_SEC),
                Create("radians", swconst.swAngleUnit_e.swRADIANS)
            };

        /// <summary>
        /// Five unit systems, with custom last. The key "custom" also appears in the shaded and
        /// wireframe image quality sets and in the line weight set, so any lookup by key has to
        /// know which set it is searching; the integer behind each "custom" comes from a different
        /// enum type.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetUnitSystems()
            => new[]
            {
                Create("mks", swconst.swUnitSystem_e.swUnitSystem_MKS),
                Create("cgs", swconst.swUnitSystem_e.swUnitSystem_CGS),
                Create("mmgs", swconst.swUnitSystem_e.swUnitSystem_MMGS),
                Create("ips", swconst.swUnitSystem_e.swUnitSystem_IPS),
                Create("custom", swconst.swUnitSystem_e.swUnitSystem_Custom)
            };

        /// <summary>
        /// Four mass units ordered from smallest to largest metric unit, milligrams to kilograms,
        /// then pounds. Each value is taken from swUnitsMassPropMass_e through Create, so the
        /// stored integer is the enum member's value and is never derived from the unit name.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetMassUnits()
            => new[]
            {
                Create("milligrams", swconst.swUnitsMassPropMass_e.swUnitsMassPropMass_Milligrams),
                Create("grams", swconst.swUnitsMassPropMass_e.swUnitsMassPropMass_Grams),
                Create("kilograms", swconst.swUnitsMassPropMass_e.swUnitsMassPropMass_Kilograms),
                Create("pounds", swconst.swUnitsMassPropMass_e.swUnitsMassPropMass_Pounds)
            };

        /// <summary>
        /// Builds the volume list in two passes instead of a single array literal: cubic units
        /// first, then liquid units, into one new List per call. The result has 21 entries, 11
        /// cubic and 10 liquid, all taken from swUnitsMassPropVolume_e.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetVolumeUnits()
        {
            // The list starts empty on every call; both helpers only append, so the final order is
            // the order in which they are called.
            var list = new List<SolidWorksPreferenceOption>();
            // Runs first, so the cubic units fill positions 0 to 10; for example, cubic_meters
            // lands at index 5 and imperial_cubic_yards at index 10.
            AddCubicVolumeUnits(list);
            // Runs second, so the liquid units fill positions 11 to 20; swapping these two calls
            // would move every entry and change the indices any positional consumer relies on.
            AddLiquidVolumeUnits(list);
            // Returned as IEnumerable, but the object is the List itself and not a read-only
            // wrapper; a new list per call keeps one caller's changes out of the next call's
            // result.
            return list;
        }

        /// <summary>
        /// Appends the eleven cubic units to the list it is given and never clears it first, so
        /// calling it twice on the same list leaves every cubic key in the list twice. It has no
        /// null check; a null list fails at the first Add.
        /// </summary>
        private static void AddCubicVolumeUnits(List<SolidWorksPreferenceOption> options)
        {
            // The smallest cubic unit goes first; the metric entries rise by size up to
            // cubic_meters before the imperial ones begin.
            options.Add(Create("cubic_angstroms", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_Angstroms3));
            options.Add(Create("cubic_nanometers", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_Nanometers3));
            options.Add(Create("cubic_microns", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_Microns3));
            options.Add(Create("cubic_millimeters", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_Millimeters3));
            options.Add(Create("cubic_centimeters", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_Centimeters3));
            // Last metric cubic entry, index 5 in the combined volume list.
            options.Add(Create("cubic_meters", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_Meters3));
            // First of the imperial cubic entries, which then run by increasing size up to
            // imperial_cubic_yards.
            options.Add(Create("cubic_microinches", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_Microinches3));
            options.Add(Create("cubic_mils", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_Mils3));
            options.Add(Create("cubic_inches", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_Inches3));
            options.Add(Create("cubic_feet", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_Feet3));
            // Closes the cubic group at index 10 of the combined list; it is the only cubic key
            // that carries an "imperial_" prefix.
            options.Add(Create("imperial_cubic_yards", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_IMPCubicYards));
        }

        /// <summary>
        /// Appends the ten liquid units after whatever the list already holds, with the same
        /// no-clear and no-null-check behaviour as the cubic helper. When called from
        /// GetVolumeUnits, it starts at index 11.
        /// </summary>
        private static void AddLiquidVolumeUnits(List<SolidWorksPreferenceOption> options)
        {
            // First liquid entry, index 11 of the combined list; the metric litre multiples follow
            // by size up to hectoliters.
            options.Add(Create("microliters", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_MicroLiters));
            options.Add(Create("milliliters", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_MilliLiters));
            options.Add(Create("centiliters", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_CentiLiters));
            options.Add(Create("deciliters", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_DeciLiters));
            options.Add(Create("liters", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_Liters));
            // Last metric liquid entry, index 16 of the combined list.
            options.Add(Create("hectoliters", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_HectoLiters));
            // First of the customary liquid units; the three US units come before the single
            // imperial one.
            options.Add(Create("us_fluid_ounces", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_USFluidOunce));
            options.Add(Create("us_pints", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_USPints));
            options.Add(Create("us_gallons", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_USGallons));
            // Final entry of the whole volume list, index 20, giving the total of 21.
            options.Add(Create("imperial_gallons", swconst.swUnitsMassPropVolume_e.swUnitsMassPropVolume_IMPGallons));
        }

        /// <summary>
        /// Eight force units, the five metric newton multiples, with dynes ahead of them, followed
        /// by three gravitational units. Each key is paired through Create with the enum member
        /// written beside it, so the stored integer always comes from that member, whatever the key
        /// text says.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetForceUnits()
            => new[]
            {
                Create("dynes", swconst.swUnitsForce_e.swUnitsForce_Dynes),
                Create("millinewtons", swconst.swUnitsForce_e.swUnitsForce_Millinewtons),
                Create("newtons", swconst.swUnitsForce_e.swUnitsForce_Newtons),
                Create("kilonewtons", swconst.swUnitsForce_e.swUnitsForce_Kilonewtons),
                Create("meganewtons", swconst.swUnitsForce_e.swUnitsForce_Meganewtons),
                Create("pound_force", swconst.swUnitsForce_e.swUnitsForce_Poundfeet),
                Create("kilogram_force", swconst.swUnitsForce_e.swUnitsForce_KgForce),
                Create("ounce_force", swconst.swUnitsForce_e.swUnitsForce_OunceForce)
            };

        /// <summary>
        /// Six time units in increasing size from nanoseconds to hours, all from swUnitsTimeUnit_e;
        /// the key "minutes" also appears in the autosave interval set with an unrelated value.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetTimeUnits()
            => new[]
            {
                Create("nanoseconds", swconst.swUnitsTimeUnit_e.swUnitsTimeUnit_Nanosecond),
                Create("microseconds", swconst.swUnitsTimeUnit_e.swUnitsTimeUnit_Microsecond),
                Create("milliseconds", swconst.swUnitsTimeUnit_e.swUnitsTimeUnit_Millisecond),
                Create("seconds", swconst.swUnitsTimeUnit_e.swUnitsTimeUnit_Second),
                Create("minutes", swconst.swUnitsTimeUnit_e.swUnitsTimeUnit_Minute),
                Create("hours", swconst.swUnitsTimeUnit_e.swUnitsTimeUnit_Hour)
            };

        /// <summary>
        /// Three power units: watts and kilowatts first, horsepower last. It is one of the smallest
        /// sets; like the others, it builds a fresh array on every call.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetPowerUnits()
            => new[]
            {
                Create("watts", swconst.swUnitsPowerUnit_e.swUnitsPowerUnit_Watt),
                Create("kilowatts", swconst.swUnitsPowerUnit_e.swUnitsPowerUnit_Kilowatt),
                Create("horsepower", swconst.swUnitsPowerUnit_e.swUnitsPowerUnit_Horsepower)
            };

        /// <summary>
        /// Four energy units. The keys are plain lowercase words or short forms such as "btu", and
        /// the numeric value is whatever Convert.ToInt32 yields for the matching
        /// swUnitsEnergyUnit_e member.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetEnergyUnits()
            => new[]
            {
                Create("joules", swconst.swUnitsEnergyUnit_e.swUnitsEnergyUnit_Joule),
                Create("ergs", swconst.swUnitsEnergyUnit_e.swUnitsEnergyUnit_Ergs),
                Create("btu", swconst.swUnitsEnergyUnit_e.swUnitsEnergyUnit_BTU),
                Create("kilowatt_hours", swconst.swUnitsEnergyUnit_e.swUnitsEnergyUnit_KilowattHour)
            };

        /// <summary>
        /// Eight drafting standards keyed by short lowercase codes, with user_defined last. The key
        /// "iso" also appears in the material condition symbol placement set, backed by a different
        /// enum.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDraftingStandards()
            => new[]
            {
                Create("ansi", swconst.swDetailingStandard_e.swDetailingStandardANSI),
                Create("iso", swconst.swDetailingStandard_e.swDetailingStandardISO),
                Create("din", swconst.swDetailingStandard_e.swDetailingStandardDIN),
                Create("jis", swconst.swDetailingStandard_e.swDetailingStandardJIS),
                Create("bs", swconst.swDetailingStandard_e.swDetailingStandardBS),
                Create("gost", swconst.swDetailingStandard_e.swDetailingStandardGOST),
                Create("gb", swconst.swDetailingStandard_e.swDetailingStandardGB),
                Create("user_defined", swconst.swDetailingStandard_e.swDetailingStandardUserDefined)
            };

        /// <summary>
        /// Three leading-zero modes. The key "show" is shared with the trailing-zero and auto
        /// hide/show sets, so the key alone does not identify which enum's integer is meant.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetLeadingZeroModes()
            => new[]
            {
                Create("follow_standard", swconst.swDetailingLeadingZero_e.swLeadingZero_FollowStandard),
                Create("show", swconst.swDetailingLeadingZero_e.swLeadingZero_Show),
                Create("do_not_show", swconst.swDetailingLeadingZero_e.swLeadingZero_DoNotShow)
            };

        /// <summary>
        /// Four trailing-zero modes from swDetailingDimTrailingZero_e; "smart" and "show" lead, and
        /// "standard" comes last.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetTrailingZeroModes()
            => new[]
            {
                Create("smart", swconst.swDetailingDimTrailingZero_e.swDimSmartTrailingZeroes),
                Create("show", swconst.swDetailingDimTrailingZero_e.swDimShowTrailingZeroes),
                Create("remove", swconst.swDetailingDimTrailingZero_e.swDimRemoveTrailingZeroes),
                Create("standard", swconst.swDetailingDimTrailingZero_e.swDimStandardTrailingZeroes)
            };

        /// <summary>
        /// Three shaded image quality modes, coarse, fine and custom. Like the wireframe set below,
        /// it ends in a "custom" entry whose integer belongs to its own enum.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetShadedImageQualityModes()
            => new[]
            {
                Create("coarse", swconst.swImageQualityShaded_e.swShadedImageQualityCoarse),
                Create("fine", swconst.swImageQualityShaded_e.swShadedImageQualityFine),
                Create("custom", swconst.swImageQualityShaded_e.swShadedImageQualityCustom)
            };

        /// <summary>
        /// Only two wireframe quality modes, optimal and custom; the set has no coarse or fine
        /// entry, unlike the shaded set above.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetWireframeImageQualityModes()
            => new[]
            {
                Create("optimal", swconst.swImageQualityWireframe_e.swWireframeImageQualityOptimal),
                Create("custom", swconst.swImageQualityWireframe_e.swWireframeImageQualityCustom)
            };

        /// <summary>
        /// Shared factory for every entry. The enum argument is boxed to object, and
        /// Convert.ToInt32 converts it through IConvertible to the member's underlying integer, so
        /// options from any enum type become the same (string, int) pair. System.Convert is written
        /// in full because the file imports only System.Collections.Generic. The object parameter
        /// accepts any value: null converts to 0, a value outside the Int32 range throws
        /// OverflowException, and a non-convertible object throws InvalidCastException. Every
        /// caller here passes an enum member directly.
        /// </summary>
        private static SolidWorksPreferenceOption Create(string name, object value)
            => new SolidWorksPreferenceOption(name, System.Convert.ToInt32(value));

        /// <summary>
        /// Five location label text options. The sheet, zone and view letter ideas reappear in the
        /// balloon text content set as view_sheet, view_zone and view_view_letter, but those come
        /// from swBalloonTextContent_e and are not interchangeable with these values.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetLocationLabelTextOptions()
            => new[]
            {
                Create("sheet", swconst.swLocationLabelText_e.swLocationLabelTextSheet),
                Create("sheet_with_label", swconst.swLocationLabelText_e.swLocationLabelTextSheetWithLabel),
                Create("zone", swconst.swLocationLabelText_e.swLocationLabelTextZone),
                Create("view_letter", swconst.swLocationLabelText_e.swLocationLabelTextViewLetter),
                Create("text", swconst.swLocationLabelText_e.swLocationLabelTextText)
            };

        /// <summary>
        /// Four justification options, with none ahead of left, center and right. The key "center"
        /// is reused by the line style and slot style sets.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetTextJustificationOptions()
            => new[]
            {
                Create("none", swconst.swTextJustification_e.swTextJustificationNone),
                Create("left", swconst.swTextJustification_e.swTextJustificationLeft),
                Create("center", swconst.swTextJustification_e.swTextJustificationCenter),
                Create("right", swconst.swTextJustification_e.swTextJustificationRight)
            };

        /// <summary>
        /// Three surface finish symbol standards, with keys that are purely numeric-looking
        /// strings. The key is text only; the stored value comes from the
        /// swDetailingSFSymbolStandard_e member, not from parsing the digits in the key.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingSfsymbolStandardOptions()
            => new[]
            {
                Create("1302_1992", swconst.swDetailingSFSymbolStandard_e.swDetailingSFSymbolStandard_1302_1992),
                Create("1302_2002", swconst.swDetailingSFSymbolStandard_e.swDetailingSFSymbolStandard_1302_2002),
                Create("21920_1", swconst.swDetailingSFSymbolStandard_e.swDetailingSFSymbolStandard_21920_1)
            };

        /// <summary>
        /// Eight line styles, with "default" placed last rather than first. The "hidden" and
        /// "phantom" keys also appear in display mode and tangent edge sets with different enum
        /// values.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetLineStylesOptions()
            => new[]
            {
                Create("continuous", swconst.swLineStyles_e.swLineCONTINUOUS),
                Create("hidden", swconst.swLineStyles_e.swLineHIDDEN),
                Create("phantom", swconst.swLineStyles_e.swLinePHANTOM),
                Create("chain", swconst.swLineStyles_e.swLineCHAIN),
                Create("center", swconst.swLineStyles_e.swLineCENTER),
                Create("stitch", swconst.swLineStyles_e.swLineSTITCH),
                Create("chainthick", swconst.swLineStyles_e.swLineCHAINTHICK),
                Create("default", swconst.swLineStyles_e.swLineDEFAULT)
            };

        /// <summary>
        /// Twelve line weights: thin and normal, then thick through thick6 in sequence, then
        /// number, layer, custom and none. The digits in thick2 to thick6 are part of the key only;
        /// each integer comes from its own swLineWeights_e member.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetLineWeightsOptions()
            => new[]
            {
                Create("thin", swconst.swLineWeights_e.swLW_THIN),
                Create("normal", swconst.swLineWeights_e.swLW_NORMAL),
                Create("thick", swconst.swLineWeights_e.swLW_THICK),
                Create("thick2", swconst.swLineWeights_e.swLW_THICK2),
                Create("thick3", swconst.swLineWeights_e.swLW_THICK3),
                Create("thick4", swconst.swLineWeights_e.swLW_THICK4),
                Create("thick5", swconst.swLineWeights_e.swLW_THICK5),
                Create("thick6", swconst.swLineWeights_e.swLW_THICK6),
                Create("number", swconst.swLineWeights_e.swLW_NUMBER),
                Create("layer", swconst.swLineWeights_e.swLW_LAYER),
                Create("custom", swconst.swLineWeights_e.swLW_CUSTOM),
                Create("none", swconst.swLineWeights_e.swLW_NONE)
            };

        /// <summary>
        /// Thirteen balloon text sources, one of the larger sets. The last four, prefixed view_,
        /// mirror the location label options but are backed by swBalloonTextContent_e, so a value
        /// looked up here is valid only where that enum is expected.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetBalloonTextContentOptions()
            => new[]
            {
                Create("custom", swconst.swBalloonTextContent_e.swBalloonTextCustom),
                Create("item_number", swconst.swBalloonTextContent_e.swBalloonTextItemNumber),
                Create("quantity", swconst.swBalloonTextContent_e.swBalloonTextQuantity),
                Create("custom_properties", swconst.swBalloonTextContent_e.swBalloonTextCustomProperties),
                Create("component_reference", swconst.swBalloonTextContent_e.swBalloonTextComponentReference),
                Create("spool_reference", swconst.swBalloonTextContent_e.swBalloonTextSpoolReference),
                Create("part_number_bom", swconst.swBalloonTextContent_e.swBalloonTextPartNumberBOM),
                Create("file_name", swconst.swBalloonTextContent_e.swBalloonTextFileName),
                Create("cutlist_properties", swconst.swBalloonTextContent_e.swBalloonTextCutlistProperties),
                Create("view_sheet", swconst.swBalloonTextContent_e.swBalloonTextViewSheet),
                Create("view_sheet_with_label", swconst.swBalloonTextContent_e.swBalloonTextViewSheetWithLabel),
                Create("view_zone", swconst.swBalloonTextContent_e.swBalloonTextViewZone),
                Create("view_view_letter", swconst.swBalloonTextContent_e.swBalloonTextViewViewLetter)
            };

        /// <summary>
        /// Eleven leader styles: six basic shapes from no_leader to vda, then five attachment
        /// choices, ending with always_attach_to_balloon. All come from swLeaderStyle_e, although
        /// the attachment entries describe placement rather than shape.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetLeaderStyleOptions()
            => new[]
            {
                Create("no_leader", swconst.swLeaderStyle_e.swNO_LEADER),
                Create("straight", swconst.swLeaderStyle_e.swSTRAIGHT),
                Create("bent", swconst.swLeaderStyle_e.swBENT),
                Create("underlined", swconst.swLeaderStyle_e.swUNDERLINED),
                Create("spline", swconst.swLeaderStyle_e.swSPLINE),
                Create("vda", swconst.swLeaderStyle_e.swVDA),
                Create("attach_leader_top", swconst.swLeaderStyle_e.swAttachLeaderTop),
                Create("attach_leader_center", swconst.swLeaderStyle_e.swAttachLeaderCenter),
                Create("attach_leader_bottom", swconst.swLeaderStyle_e.swAttachLeaderBottom),
                Create("attach_leader_nearest", swconst.swLeaderStyle_e.swAttachLeaderNearest),
                Create("always_attach_to_balloon", swconst.swLeaderStyle_e.swAlwaysAttachToBalloon)
            };

        /// <summary>
        /// Twenty-one balloon shapes, the largest single array literal in the class; only the
        /// combined volume list matches that count. Keys such as scircle, arclen_sym and fixed_sym
        /// are used as they stand and have to be matched exactly by any caller.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetBalloonStyleOptions()
            => new[]
            {
                Create("none", swconst.swBalloonStyle_e.swBS_None),
                Create("circular", swconst.swBalloonStyle_e.swBS_Circular),
                Create("triangle", swconst.swBalloonStyle_e.swBS_Triangle),
                Create("hexagon", swconst.swBalloonStyle_e.swBS_Hexagon),
                Create("box", swconst.swBalloonStyle_e.swBS_Box),
                Create("diamond", swconst.swBalloonStyle_e.swBS_Diamond),
                Create("pentagon", swconst.swBalloonStyle_e.swBS_Pentagon),
                Create("split_circ", swconst.swBalloonStyle_e.swBS_SplitCirc),
                Create("flag_pentagon", swconst.swBalloonStyle_e.swBS_FlagPentagon),
                Create("flag_triangle", swconst.swBalloonStyle_e.swBS_FlagTriangle),
                Create("underline", swconst.swBalloonStyle_e.swBS_Underline),
                Create("square", swconst.swBalloonStyle_e.swBS_Square),
                Create("scircle", swconst.swBalloonStyle_e.swBS_SCircle),
                Create("inspection", swconst.swBalloonStyle_e.swBS_Inspection),
                Create("arc_bracket", swconst.swBalloonStyle_e.swBS_ArcBracket),
                Create("rect_bracket", swconst.swBalloonStyle_e.swBS_RectBracket),
                Create("arclen_sym", swconst.swBalloonStyle_e.swBS_ArclenSym),
                Create("fixed_sym", swconst.swBalloonStyle_e.swBS_FixedSym),
                Create("double_arrow", swconst.swBalloonStyle_e.swBS_DoubleArrow),
                Create("split_square", swconst.swBalloonStyle_e.swBS_SplitSquare),
                Create("verbose", swconst.swBalloonStyle_e.swBS_Verbose)
            };

        /// <summary>
        /// Seven balloon fit sizes: tightest, then one to five characters, then user_def. The keys
        /// "1_char" to "5_chars" begin with a digit; the stored value still comes from the
        /// swBalloonFit_e member, not from that digit.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetBalloonFitOptions()
            => new[]
            {
                Create("tightest", swconst.swBalloonFit_e.swBF_Tightest),
                Create("1_char", swconst.swBalloonFit_e.swBF_1Char),
                Create("2_chars", swconst.swBalloonFit_e.swBF_2Chars),
                Create("3_chars", swconst.swBalloonFit_e.swBF_3Chars),
                Create("4_chars", swconst.swBalloonFit_e.swBF_4Chars),
                Create("5_chars", swconst.swBalloonFit_e.swBF_5Chars),
                Create("user_def", swconst.swBalloonFit_e.swBF_UserDef)
            };

        /// <summary>
        /// Six balloon layout types, square and circle ahead of the four sides. "square" is also a
        /// key in the balloon style and BOM set families, each with its own enum value.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetBalloonLayoutTypeOptions()
            => new[]
            {
                Create("square", swconst.swBalloonLayoutType_e.swDetailingBalloonLayout_Square),
                Create("circle", swconst.swBalloonLayoutType_e.swDetailingBalloonLayout_Circle),
                Create("top", swconst.swBalloonLayoutType_e.swDetailingBalloonLayout_Top),
                Create("bottom", swconst.swBalloonLayoutType_e.swDetailingBalloonLayout_Bottom),
                Create("right", swconst.swBalloonLayoutType_e.swDetailingBalloonLayout_Right),
                Create("left", swconst.swBalloonLayoutType_e.swDetailingBalloonLayout_Left)
            };

        /// <summary>
        /// Three datum display types; the third key, roundgb, is used as written.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDatumDisplayTypeOptions()
            => new[]
            {
                Create("default", swconst.swDatumDisplayType_e.swDatumDisplayType_Default),
                Create("square", swconst.swDatumDisplayType_e.swDatumDisplayType_Square),
                Create("roundgb", swconst.swDatumDisplayType_e.swDatumDisplayType_Roundgb)
            };

        /// <summary>
        /// Three leader directions for the GB datum style, from swDatumGbLeaderStyle_e;
        /// "perpendicular" comes last.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDatumGbLeaderStyleOptions()
            => new[]
            {
                Create("horizontal", swconst.swDatumGbLeaderStyle_e.swDatumLeaderStyle_Horizontal),
                Create("vertical", swconst.swDatumGbLeaderStyle_e.swDatumLeaderStyle_Vertical),
                Create("perpendicular", swconst.swDatumGbLeaderStyle_e.swDatumLeaderStyle_Perpendicular)
            };

        /// <summary>
        /// Three leader sides with smart first. The key "smart" is also used by the trailing-zero,
        /// arrow style and arrow side sets.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetLeaderSideOptions()
            => new[]
            {
                Create("smart", swconst.swLeaderSide_e.swLS_SMART),
                Create("left", swconst.swLeaderSide_e.swLS_LEFT),
                Create("right", swconst.swLeaderSide_e.swLS_RIGHT)
            };

        /// <summary>
        /// Two placement choices for the material condition symbol, asme and iso; the enum type
        /// name is long, but each entry is still a single Create call.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingGtolMaterialConditionSymbolPlacementOptions()
            => new[]
            {
                Create("asme", swconst.swDetailingGtolMaterialConditionSymbolPlacement_e.swDetailingGtolMaterialConditionSymbolPlacement_ASME),
                Create("iso", swconst.swDetailingGtolMaterialConditionSymbolPlacement_e.swDetailingGtolMaterialConditionSymbolPlacement_ISO)
            };

        /// <summary>
        /// Two decimal separators, period first and comma second. The option stores the enum
        /// integer, not the separator character itself.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetGtolDecimalSeparatorTypeOptions()
            => new[]
            {
                Create("period", swconst.swGtolDecimalSeparatorType_e.swGeometricTolerance_Decimal_Separator_Period),
                Create("comma", swconst.swGtolDecimalSeparatorType_e.swGeometricTolerance_Decimal_Separator_Comma)
            };

        /// <summary>
        /// Thirteen arrowhead styles, each key ending in _arrowhead; smart_arrowhead comes last,
        /// after no_arrowhead and shoulder_arrowhead.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetArrowStyleOptions()
            => new[]
            {
                Create("open_arrowhead", swconst.swArrowStyle_e.swOPEN_ARROWHEAD),
                Create("closed_arrowhead", swconst.swArrowStyle_e.swCLOSED_ARROWHEAD),
                Create("slash_arrowhead", swconst.swArrowStyle_e.swSLASH_ARROWHEAD),
                Create("dot_arrowhead", swconst.swArrowStyle_e.swDOT_ARROWHEAD),
                Create("origin_arrowhead", swconst.swArrowStyle_e.swORIGIN_ARROWHEAD),
                Create("wide_arrowhead", swconst.swArrowStyle_e.swWIDE_ARROWHEAD),
                Create("isowide_arrowhead", swconst.swArrowStyle_e.swISOWIDE_ARROWHEAD),
                Create("rus_arrowhead", swconst.swArrowStyle_e.swRUS_ARROWHEAD),
                Create("closetop_arrowhead", swconst.swArrowStyle_e.swCLOSETOP_ARROWHEAD),
                Create("closebot_arrowhead", swconst.swArrowStyle_e.swCLOSEBOT_ARROWHEAD),
                Create("no_arrowhead", swconst.swArrowStyle_e.swNO_ARROWHEAD),
                Create("shoulder_arrowhead", swconst.swArrowStyle_e.swSHOULDER_ARROWHEAD),
                Create("smart_arrowhead", swconst.swArrowStyle_e.swSMART_ARROWHEAD)
            };

        /// <summary>
        /// Three responses, stop, continue and prompt. The key "prompt" is also used by the
        /// external reference and prompt/always/never sets, with values from different enums.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetStopContinuePromptOptions()
            => new[]
            {
                Create("stop", swconst.swStopContinuePrompt_e.swContinueResponse_Stop),
                Create("continue", swconst.swStopContinuePrompt_e.swContinueResponse_Continue),
                Create("prompt", swconst.swStopContinuePrompt_e.swContinueResponse_Prompt)
            };

        /// <summary>
        /// Four feedback responses; the two remind entries follow the plain no and yes.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetPerformanceFeedbackOptions()
            => new[]
            {
                Create("no", swconst.swPerformanceFeedback_e.swPerformanceFeedback_No),
                Create("yes", swconst.swPerformanceFeedback_e.swPerformanceFeedback_Yes),
                Create("remind_later", swconst.swPerformanceFeedback_e.swPerformanceFeedback_RemindLater),
                Create("remind_now", swconst.swPerformanceFeedback_e.swPerformanceFeedback_RemindNow)
            };

        /// <summary>
        /// Three warning display levels, from all warnings through none to everything except the
        /// top level.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetFeatureManagerDisplayWarningsOptions()
            => new[]
            {
                Create("all_warnings", swconst.swFeatureManagerDisplayWarnings_e.swFeatureManagerDisplayAllWarnings),
                Create("no_warnings", swconst.swFeatureManagerDisplayWarnings_e.swFeatureManagerDisplayNoWarnings),
                Create("warnings_except_top_level", swconst.swFeatureManagerDisplayWarnings_e.swFeatureManagerDisplayWarningsExceptTopLevel)
            };

        /// <summary>
        /// Three display scopes for circular equation references. The next set uses the same three
        /// keys for potential circular references, so callers must choose between these two sets by
        /// setting, not by key.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDisplayCircularReferencesInEquationsOptions()
            => new[]
            {
                Create("everywhere", swconst.swDisplayCircularReferencesInEquations_e.swDisplayCircularReferencesInEquationsEverywhere),
                Create("in_equation_dialog_only", swconst.swDisplayCircularReferencesInEquations_e.swDisplayCircularReferencesInEquationsInEquationDialogOnly),
                Create("never", swconst.swDisplayCircularReferencesInEquations_e.swDisplayCircularReferencesInEquationsNever)
            };

        /// <summary>
        /// The same three keys as the set above, but each value comes from
        /// swDisplayPotentialCircularReferencesInEquations_e, so the integers need not match those
        /// of the circular-reference set.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDisplayPotentialCircularReferencesInEquationsOptions()
            => new[]
            {
                Create("everywhere", swconst.swDisplayPotentialCircularReferencesInEquations_e.swDisplayPotentialCircularReferencesInEquationsEverywhere),
                Create("in_equation_dialog_only", swconst.swDisplayPotentialCircularReferencesInEquations_e.swDisplayPotentialCircularReferencesInEquationsInEquationDialogOnly),
                Create("never", swconst.swDisplayPotentialCircularReferencesInEquations_e.swDisplayPotentialCircularReferencesInEquationsNever)
            };

        /// <summary>
        /// Two indexing modes, with idle-only indexing listed first and always_index second.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetSearchIndexingPerformanceOptions()
            => new[]
            {
                Create("index_only_when_computer_is_idle", swconst.swSearchIndexingPerformance_e.swSearchIndexingPerformanceIndexOnlyWhenComputerIsIdle),
                Create("always_index", swconst.swSearchIndexingPerformance_e.swSearchIndexingPerformanceAlwaysIndex)
            };

        /// <summary>
        /// Three update modes: all, none and with_rebuild_on_save_mark. Both "all" and "none" recur
        /// in other sets with other enum values.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetSpeedpakUpdateOptions()
            => new[]
            {
                Create("all", swconst.swSpeedpakUpdate_e.swSpeedpakUpdate_All),
                Create("none", swconst.swSpeedpakUpdate_e.swSpeedpakUpdate_None),
                Create("with_rebuild_on_save_mark", swconst.swSpeedpakUpdate_e.swSpeedpakUpdate_WithRebuildOnSaveMark)
            };

        /// <summary>
        /// Two component load modes, auto_load first and manual_load second.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetAssemblyLoadComponentsOptions()
            => new[]
            {
                Create("auto_load", swconst.swAssemblyLoadComponents_e.swAssemblyLoadComponents_AutoLoad),
                Create("manual_load", swconst.swAssemblyLoadComponents_e.swAssemblyLoadComponents_ManualLoad)
            };

        /// <summary>
        /// Three out-of-date handling choices, ordered from doing nothing, to indicating, to always
        /// resolving.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetCheckOutOfDateOptions()
            => new[]
            {
                Create("do_not_check", swconst.swCheckOutOfDate_e.swCheckOutOfDate_DoNotCheck),
                Create("indicate", swconst.swCheckOutOfDate_e.swCheckOutOfDate_Indicate),
                Create("always_resolve", swconst.swCheckOutOfDate_e.swCheckOutOfDate_AlwaysResolve)
            };

        /// <summary>
        /// Two icon colour choices, default and classic. The key "default" also appears in the
        /// datum display, line style and display mode sets.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetSystemColorsIconColorOptions()
            => new[]
            {
                Create("default", swconst.swSystemColorsIconColor_e.swSystemColorsIconColorDefault),
                Create("classic", swconst.swSystemColorsIconColor_e.swSystemColorsIconColorClassic)
            };

        /// <summary>
        /// Five brightness themes: light, medium and dark first, then medium_light and
        /// 3_dexperience. The last key starts with a digit and is matched as written.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetInterfaceBrightnessThemeOptions()
            => new[]
            {
                Create("light", swconst.swInterfaceBrightnessTheme_e.swInterfaceBrightnessTheme_Light),
                Create("medium", swconst.swInterfaceBrightnessTheme_e.swInterfaceBrightnessTheme_Medium),
                Create("dark", swconst.swInterfaceBrightnessTheme_e.swInterfaceBrightnessTheme_Dark),
                Create("medium_light", swconst.swInterfaceBrightnessTheme_e.swInterfaceBrightnessTheme_MediumLight),
                Create("3_dexperience", swconst.swInterfaceBrightnessTheme_e.swInterfaceBrightnessTheme_3DExperience)
            };

        /// <summary>
        /// Three highlight colour schemes: blue, green and orange, in that order.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetSystemColorsCurrentColorSchemeOptions()
            => new[]
            {
                Create("blue_highlight", swconst.swSystemColorsCurrentColorScheme_e.swSystemColorsCurrentColorSchemeBlueHighlight),
                Create("green_highlight", swconst.swSystemColorsCurrentColorScheme_e.swSystemColorsCurrentColorSchemeGreenHighlight),
                Create("orange_highlight", swconst.swSystemColorsCurrentColorScheme_e.swSystemColorsCurrentColorSchemeOrangeHighlight)
            };

        /// <summary>
        /// Four background appearance modes. document_scene comes after the plain, gradient and
        /// image entries.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetColorsBackgroundAppearanceOptions()
            => new[]
            {
                Create("plain", swconst.swColorsBackgroundAppearance_e.swColorsBackgroundAppearance_Plain),
                Create("gradient", swconst.swColorsBackgroundAppearance_e.swColorsBackgroundAppearance_Gradient),
                Create("image", swconst.swColorsBackgroundAppearance_e.swColorsBackgroundAppearance_Image),
                Create("document_scene", swconst.swColorsBackgroundAppearance_e.swColorsBackgroundAppearance_DocumentScene)
            };

        /// <summary>
        /// Three envelope display modes. do_not_change comes last, after the two visible styles.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetSystemColorsEnvelopesOptions()
            => new[]
            {
                Create("semi_transparent", swconst.swSystemColorsEnvelopes_e.swSystemColorsEnvelopes_SemiTransparent),
                Create("opaque", swconst.swSystemColorsEnvelopes_e.swSystemColorsEnvelopes_Opaque),
                Create("do_not_change", swconst.swSystemColorsEnvelopes_e.swSystemColorsEnvelopes_DoNotChange)
            };

        /// <summary>
        /// Four foreshortened linear dimension styles. The key double_arrow is also a balloon style
        /// key, backed by a different enum.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingLinearForeshortenedOptions()
            => new[]
            {
                Create("double_arrow", swconst.swDetailingLinearForeshortened_e.swDetailingLinearForeshortened_DoubleArrow),
                Create("zigzag", swconst.swDetailingLinearForeshortened_e.swDetailingLinearForeshortened_Zigzag),
                Create("line", swconst.swDetailingLinearForeshortened_e.swDetailingLinearForeshortened_Line),
                Create("single_arrow", swconst.swDetailingLinearForeshortened_e.swDetailingLinearForeshortened_SingleArrow)
            };

        /// <summary>
        /// Two arrowhead styles for collinear chain dimensions, point and oblique.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetCollinearChainDimArrowHeadStyleOptions()
            => new[]
            {
                Create("point", swconst.swCollinearChainDimArrowHeadStyle_e.swCollinearChainDimArrowHeadStyle_Point),
                Create("oblique", swconst.swCollinearChainDimArrowHeadStyle_e.swCollinearChainDimArrowHeadStyle_Oblique)
            };

        /// <summary>
        /// Three arrow placement modes, with legacy first, followed by two smart_arrow variants
        /// that differ only in their suffix.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetArrowPlacementOptions()
            => new[]
            {
                Create("legacy", swconst.swArrowPlacement_e.swArrowPlacementLegacy),
                Create("smart_arrow_follow_text", swconst.swArrowPlacement_e.swArrowPlacementSmartArrowFollowText),
                Create("smart_arrow_remain_attached_to_arc", swconst.swArrowPlacement_e.swArrowPlacementSmartArrowRemainAttachedToArc)
            };

        /// <summary>
        /// Five chamfer dimension leader styles: four horizontal or angled, beside or above
        /// combinations, then along_edge.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingChamferDimLeaderStyleOptions()
            => new[]
            {
                Create("horiz_beside", swconst.swDetailingChamferDimLeaderStyle_e.swDetailChamferDimLeaderHorizBeside),
                Create("horiz_above", swconst.swDetailingChamferDimLeaderStyle_e.swDetailChamferDimLeaderHorizAbove),
                Create("ang_beside", swconst.swDetailingChamferDimLeaderStyle_e.swDetailChamferDimLeaderAngBeside),
                Create("ang_above", swconst.swDetailingChamferDimLeaderStyle_e.swDetailChamferDimLeaderAngAbove),
                Create("along_edge", swconst.swDetailingChamferDimLeaderStyle_e.swDetailChamferDimLeaderAlongEdge)
            };

        /// <summary>
        /// Two chamfer "x" styles, upper case first and lower case second. The key names the case,
        /// while the stored value is the swDetailingChamferDimXStyle_e integer.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingChamferDimXstyleOptions()
            => new[]
            {
                Create("upper_case_x", swconst.swDetailingChamferDimXStyle_e.swDetailingChamferDimXStyleUpperCaseX),
                Create("lower_case_x", swconst.swDetailingChamferDimXStyle_e.swDetailingChamferDimXStyleLowerCaseX)
            };

        /// <summary>
        /// Two foreshortened diameter styles, double arrowhead and zig-zag leader.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingForeshortenedDiameterStyleOptions()
            => new[]
            {
                Create("double_arrowhead", swconst.swDetailingForeshortenedDiameterStyle_e.swForeshortenedStyleDoubleArrowhead),
                Create("zig_zag_leader", swconst.swDetailingForeshortenedDiameterStyle_e.swForeshortenedStyleZigZagLeader)
            };

        /// <summary>
        /// Three vertical alignments from top to bottom. "top" and "bottom" are also balloon layout
        /// keys with unrelated values.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetTextAlignmentVerticalOptions()
            => new[]
            {
                Create("top", swconst.swTextAlignmentVertical_e.swTextAlignmentTop),
                Create("middle", swconst.swTextAlignmentVertical_e.swTextAlignmentMiddle),
                Create("bottom", swconst.swTextAlignmentVertical_e.swTextAlignmentBottom)
            };

        /// <summary>
        /// Four leader and text pairings combining solid or broken leaders with aligned or
        /// horizontal text; the order is the enum listing written here, not grouped by leader type.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDisplayDimensionLeaderTextOptions()
            => new[]
            {
                Create("solid_leader_aligned_text", swconst.swDisplayDimensionLeaderText_e.swSolidLeaderAlignedText),
                Create("broken_leader_horizontal_text", swconst.swDisplayDimensionLeaderText_e.swBrokenLeaderHorizontalText),
                Create("broken_leader_aligned_text", swconst.swDisplayDimensionLeaderText_e.swBrokenLeaderAlignedText),
                Create("solid_leader_horizontal_text", swconst.swDisplayDimensionLeaderText_e.swSolidLeaderHorizontalText)
            };

        /// <summary>
        /// Four dual dimension positions: side by side, above and below, on the left and on the
        /// bottom.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingDualDimPositionOptions()
            => new[]
            {
                Create("side_by_side", swconst.swDetailingDualDimPosition_e.swDualDimensionsSideBySide),
                Create("above_and_below", swconst.swDetailingDualDimPosition_e.swDualDimensionsAboveAndBelow),
                Create("on_left", swconst.swDetailingDualDimPosition_e.swDualDimensionsOnLeft),
                Create("on_bottom", swconst.swDetailingDualDimPosition_e.swDualDimensionsOnBottom)
            };

        /// <summary>
        /// Three precision rules. The first names tolerance precision following the nominal value,
        /// the second follows the document setting, and the third leaves precision unchanged.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDimensionPrecisionSettingsOptions()
            => new[]
            {
                Create("tolerance_precision_follows_nominal", swconst.swDimensionPrecisionSettings_e.swTolerancePrecisionFollowsNominal),
                Create("precision_follows_document_setting", swconst.swDimensionPrecisionSettings_e.swPrecisionFollowsDocumentSetting),
                Create("do_not_change_precision_setting", swconst.swDimensionPrecisionSettings_e.swDoNotChangePrecisionSetting)
            };

        /// <summary>
        /// Four fraction styles: slash, stack, diagonal stack and dash.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingDimFractionStyleOptions()
            => new[]
            {
                Create("slash", swconst.swDetailingDimFractionStyle_e.swDetailingDimFractionStyle_Slash),
                Create("stack", swconst.swDetailingDimFractionStyle_e.swDetailingDimFractionStyle_Stack),
                Create("diagonal_stack", swconst.swDetailingDimFractionStyle_e.swDetailingDimFractionStyle_DiagonalStack),
                Create("dash", swconst.swDetailingDimFractionStyle_e.swDetailingDimFractionStyle_Dash)
            };

        /// <summary>
        /// Ten fraction scale entries in descending steps of ten, from 100_percent down to
        /// 10_percent. For example, "80_percent" stores Convert.ToInt32 of
        /// swDetailingDimFractionScale_80Percent; the 80 in the key is never parsed, so the stored
        /// integer need not be 80.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingDimFractionScaleIndexOptions()
            => new[]
            {
                Create("100_percent", swconst.swDetailingDimFractionScaleIndex_e.swDetailingDimFractionScale_100Percent),
                Create("90_percent", swconst.swDetailingDimFractionScaleIndex_e.swDetailingDimFractionScale_90Percent),
                Create("80_percent", swconst.swDetailingDimFractionScaleIndex_e.swDetailingDimFractionScale_80Percent),
                Create("70_percent", swconst.swDetailingDimFractionScaleIndex_e.swDetailingDimFractionScale_70Percent),
                Create("60_percent", swconst.swDetailingDimFractionScaleIndex_e.swDetailingDimFractionScale_60Percent),
                Create("50_percent", swconst.swDetailingDimFractionScaleIndex_e.swDetailingDimFractionScale_50Percent),
                Create("40_percent", swconst.swDetailingDimFractionScaleIndex_e.swDetailingDimFractionScale_40Percent),
                Create("30_percent", swconst.swDetailingDimFractionScaleIndex_e.swDetailingDimFractionScale_30Percent),
                Create("20_percent", swconst.swDetailingDimFractionScaleIndex_e.swDetailingDimFractionScale_20Percent),
                Create("10_percent", swconst.swDetailingDimFractionScaleIndex_e.swDetailingDimFractionScale_10Percent)
            };

        /// <summary>
        /// Four arrow side choices. follow_doc is last and defers to the document setting rather
        /// than naming a side.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDimensionArrowsSideOptions()
            => new[]
            {
                Create("inside", swconst.swDimensionArrowsSide_e.swDimArrowsInside),
                Create("outside", swconst.swDimensionArrowsSide_e.swDimArrowsOutside),
                Create("smart", swconst.swDimensionArrowsSide_e.swDimArrowsSmart),
                Create("follow_doc", swconst.swDimensionArrowsSide_e.swDimArrowsFollowDoc)
            };

        /// <summary>
        /// Three tolerance types, from bilateral to symmetric to general_or_block.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDimXpertTolTypeOptions()
            => new[]
            {
                Create("bilateral", swconst.swDimXpertTolType_e.swDimXpertTolType_Bilateral),
                Create("symmetric", swconst.swDimXpertTolType_e.swDimXpertTolType_Symmetric),
                Create("general_or_block", swconst.swDimXpertTolType_e.swDimXpertTolType_GeneralOrBlock)
            };

        /// <summary>
        /// Three tolerance methods: block, general, and the combined general_block_tolerance.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetPartDimXpertToleranceMethodOptions()
            => new[]
            {
                Create("block_tolerance", swconst.swPartDimXpertToleranceMethod_e.swPartDimXpertToleranceMethod_BlockTolerance),
                Create("general_tolerance", swconst.swPartDimXpertToleranceMethod_e.swPartDimXpertToleranceMethod_GeneralTolerance),
                Create("general_block_tolerance", swconst.swPartDimXpertToleranceMethod_e.swPartDimXpertToleranceMethod_GeneralBlockTolerance)
            };

        /// <summary>
        /// Three block precision entries, ordered by two, three and four decimal places as named by
        /// their enum members. The keys are the only text a caller can match on and must be used
        /// exactly as spelled.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDimXpertBlockPrecisionOptions()
            => new[]
            {
                Create("sion_two_decimals", swconst.swDimXpertBlockPrecision_e.swDimXpertBlockPrecsionTwoDecimals),
                Create("ision_three_decimals", swconst.swDimXpertBlockPrecision_e.swDimXpertBlockPrecisionThreeDecimals),
                Create("ision_four_decimals", swconst.swDimXpertBlockPrecision_e.swDimXpertBlockPrecisionFourDecimals)
            };

        /// <summary>
        /// Two hole dimension display types. The keys "s" and "depth" are used as they stand; their
        /// values come from the Diameters and DiameterDepth members.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDimXpertDisplayHoleDimensionTypeOptions()
            => new[]
            {
                Create("s", swconst.swDimXpertDisplayHoleDimensionType_e.swDimXpertDisplayHoleDimensionType_Diameters),
                Create("depth", swconst.swDimXpertDisplayHoleDimensionType_e.swDimXpertDisplayHoleDimensionType_DiameterDepth)
            };

        /// <summary>
        /// Three basic dimension layouts: chain, baseline and polar. "chain" is also a line style
        /// key.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetBasicDimTypeOptions()
            => new[]
            {
                Create("chain", swconst.swBasicDimType_e.swBasicDimType_Chain),
                Create("baseline", swconst.swBasicDimType_e.swBasicDimType_Baseline),
                Create("polar", swconst.swBasicDimType_e.swBasicDimType_Polar)
            };

        /// <summary>
        /// Six general tolerance classes: four graded from fine to very_coarse, then custom1 and
        /// custom2.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDimXpertGeneralTolClassOptions()
            => new[]
            {
                Create("fine", swconst.swDimXpertGeneralTolClass_e.swDimXpertGeneralTolClass_Fine),
                Create("medium", swconst.swDimXpertGeneralTolClass_e.swDimXpertGeneralTolClass_Medium),
                Create("coarse", swconst.swDimXpertGeneralTolClass_e.swDimXpertGeneralTolClass_Coarse),
                Create("very_coarse", swconst.swDimXpertGeneralTolClass_e.swDimXpertGeneralTolClass_VeryCoarse),
                Create("custom1", swconst.swDimXpertGeneralTolClass_e.swDimXpertGeneralTolClass_Custom1),
                Create("custom2", swconst.swDimXpertGeneralTolClass_e.swDimXpertGeneralTolClass_Custom2)
            };

        /// <summary>
        /// Two chamfer styles, keyed "dist" and "angle", backed by the distance-distance and
        /// distance-angle members.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingDimXpertChamferStyleOptions()
            => new[]
            {
                Create("dist", swconst.swDetailingDimXpertChamferStyle_e.swDetailingDimXpertChamferDistDist),
                Create("angle", swconst.swDetailingDimXpertChamferStyle_e.swDetailingDimXpertChamferDistAngle)
            };

        /// <summary>
        /// Two slot dimension styles, measured either to the center or overall.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingDimXpertSlotStyleOptions()
            => new[]
            {
                Create("center", swconst.swDetailingDimXpertSlotStyle_e.swDetailingDimXpertSlotCenter),
                Create("overall", swconst.swDetailingDimXpertSlotStyle_e.swDetailingDimXpertSlotOverall)
            };

        /// <summary>
        /// Three fillet instance styles: none, typ and instance. The chamfer set below uses the
        /// same three keys with its own enum.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingDimXpertFilletInstanceStyleOptions()
            => new[]
            {
                Create("none", swconst.swDetailingDimXpertFilletInstanceStyle_e.swDetailingDimXpertFilletNone),
                Create("typ", swconst.swDetailingDimXpertFilletInstanceStyle_e.swDetailingDimXpertFilletTyp),
                Create("instance", swconst.swDetailingDimXpertFilletInstanceStyle_e.swDetailingDimXpertFilletInstance)
            };

        /// <summary>
        /// Same keys as the fillet instance set, but each value is read from
        /// swDetailingDimXpertChamferInstanceStyle_e, so the two sets are not interchangeable even
        /// where the keys match.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingDimXpertChamferInstanceStyleOptions()
            => new[]
            {
                Create("none", swconst.swDetailingDimXpertChamferInstanceStyle_e.swDetailingDimXpertChamferNone),
                Create("typ", swconst.swDetailingDimXpertChamferInstanceStyle_e.swDetailingDimXpertChamferTyp),
                Create("instance", swconst.swDetailingDimXpertChamferInstanceStyle_e.swDetailingDimXpertChamferInstance)
            };

        /// <summary>
        /// Four zone origin corners, the two upper corners first and the two lower ones second,
        /// each ordered left then right.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDrawingSheetsZonesOriginOptions()
            => new[]
            {
                Create("upper_left", swconst.swDrawingSheetsZonesOrigin_e.swDrawingSheetsZones_UpperLeft),
                Create("upper_right", swconst.swDrawingSheetsZonesOrigin_e.swDrawingSheetsZones_UpperRight),
                Create("lower_left", swconst.swDrawingSheetsZonesOrigin_e.swDrawingSheetsZones_LowerLeft),
                Create("lower_right", swconst.swDrawingSheetsZonesOrigin_e.swDrawingSheetsZones_LowerRight)
            };

        /// <summary>
        /// Two zone letter layouts, column first and row second.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDrawingSheetsZonesLetterLayoutOptions()
            => new[]
            {
                Create("column", swconst.swDrawingSheetsZonesLetterLayout_e.swDrawingSheetsZonesLetterLayout_Column),
                Create("row", swconst.swDrawingSheetsZonesLetterLayout_e.swDrawingSheetsZonesLetterLayout_Row)
            };

        /// <summary>
        /// Two hidden edge styles, solid and dashed.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetEdgesHiddenEdgeDisplayOptions()
            => new[]
            {
                Create("solid", swconst.swEdgesHiddenEdgeDisplay_e.swEdgesHiddenEdgeDisplaySolid),
                Create("dashed", swconst.swEdgesHiddenEdgeDisplay_e.swEdgesHiddenEdgeDisplayDashed)
            };

        /// <summary>
        /// Three tangent edge styles: visible, phantom and removed. A separate tangent edge set
        /// further down uses different keys from a different enum.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetEdgesTangentEdgeDisplayOptions()
            => new[]
            {
                Create("visible", swconst.swEdgesTangentEdgeDisplay_e.swEdgesTangentEdgeDisplayVisible),
                Create("phantom", swconst.swEdgesTangentEdgeDisplay_e.swEdgesTangentEdgeDisplayPhantom),
                Create("removed", swconst.swEdgesTangentEdgeDisplay_e.swEdgesTangentEdgeDisplayRemoved)
            };

        /// <summary>
        /// Three edge display modes for shaded views: none, hlr and wireframe. The "wireframe" key
        /// also appears in the display mode set.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetEdgesShadedModeDisplayOptions()
            => new[]
            {
                Create("none", swconst.swEdgesShadedModeDisplay_e.swEdgesShadedModeDisplayNone),
                Create("hlr", swconst.swEdgesShadedModeDisplay_e.swEdgesShadedModeDisplayHLR),
                Create("wireframe", swconst.swEdgesShadedModeDisplay_e.swEdgesShadedModeDisplayWireframe)
            };

        /// <summary>
        /// Three transparency modes for in-context editing: opaque, force and maintain.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetInContextEditTransparencyTypeOptions()
            => new[]
            {
                Create("opaque", swconst.swInContextEditTransparencyType_e.swInContextEditTransparencyOpaque),
                Create("force", swconst.swInContextEditTransparencyType_e.swInContextEditTransparencyForce),
                Create("maintain", swconst.swInContextEditTransparencyType_e.swInContextEditTransparencyMaintain)
            };

        /// <summary>
        /// Three anti-aliasing levels, from none through edges to full_scene.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetSystemOptionDisplayAntiAliasingOptions()
            => new[]
            {
                Create("none", swconst.swSystemOptionDisplayAntiAliasing_e.swSystemOptionDisplayAntiAliasing_None),
                Create("edges", swconst.swSystemOptionDisplayAntiAliasing_e.swSystemOptionDisplayAntiAliasing_Edges),
                Create("full_scene", swconst.swSystemOptionDisplayAntiAliasing_e.swSystemOptionDisplayAntiAliasing_FullScene)
            };

        /// <summary>
        /// Fourteen interface languages, listed in alphabetical order of their keys, with chinese
        /// directly before chinese_simplified.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetUserPreferencesLanguagesOptions()
            => new[]
            {
                Create("chinese", swconst.swUserPreferencesLanguages_e.swLang_Chinese),
                Create("chinese_simplified", swconst.swUserPreferencesLanguages_e.swLang_Chinese_Simplified),
                Create("czech", swconst.swUserPreferencesLanguages_e.swLang_Czech),
                Create("english", swconst.swUserPreferencesLanguages_e.swLang_English),
                Create("french", swconst.swUserPreferencesLanguages_e.swLang_French),
                Create("german", swconst.swUserPreferencesLanguages_e.swLang_German),
                Create("italian", swconst.swUserPreferencesLanguages_e.swLang_Italian),
                Create("japanese", swconst.swUserPreferencesLanguages_e.swLang_Japanese),
                Create("korean", swconst.swUserPreferencesLanguages_e.swLang_Korean),
                Create("polish", swconst.swUserPreferencesLanguages_e.swLang_Polish),
                Create("portuguese_brazilian", swconst.swUserPreferencesLanguages_e.swLang_Portuguese_Brazilian),
                Create("russian", swconst.swUserPreferencesLanguages_e.swLang_Russian),
                Create("spanish", swconst.swUserPreferencesLanguages_e.swLang_Spanish),
                Create("turkish", swconst.swUserPreferencesLanguages_e.swLang_Turkish)
            };

        /// <summary>
        /// Eleven component identifier sources, none first. The key configuration_name also appears
        /// in the BOM part number source set with a different enum value.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetComponentIdentifierOptions()
            => new[]
            {
                Create("none", swconst.swComponentIdentifier_e.swComponentIdentifier_None),
                Create("physical_product_title", swconst.swComponentIdentifier_e.swComponentIdentifier_PhysicalProductTitle),
                Create("component_name", swconst.swComponentIdentifier_e.swComponentIdentifier_ComponentName),
                Create("component_description", swconst.swComponentIdentifier_e.swComponentIdentifier_ComponentDescription),
                Create("enterprise_item_number", swconst.swComponentIdentifier_e.swComponentIdentifier_EnterpriseItemNumber),
                Create("physical_product_description", swconst.swComponentIdentifier_e.swComponentIdentifier_PhysicalProductDescription),
                Create("configuration_name", swconst.swComponentIdentifier_e.swComponentIdentifier_ConfigurationName),
                Create("configuration_description", swconst.swComponentIdentifier_e.swComponentIdentifier_ConfigurationDescription),
                Create("display_state_name", swconst.swComponentIdentifier_e.swComponentIdentifier_DisplayStateName),
                Create("file_title", swconst.swComponentIdentifier_e.swComponentIdentifier_FileTitle),
                Create("plmrevision", swconst.swComponentIdentifier_e.swComponentIdentifier_PLMRevision)
            };

        /// <summary>
        /// Two tree view modes, keyed "only" and "and_configuration", taken from the CADFamilyOnly
        /// and CADFamilyAndConfiguration members.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetFeatureManagerTreeViewCadfamilyOptions()
            => new[]
            {
                Create("only", swconst.swFeatureManagerTreeViewCADFamily_e.swFeatureManagerTreeViewCADFamily_CADFamilyOnly),
                Create("and_configuration", swconst.swFeatureManagerTreeViewCADFamily_e.swFeatureManagerTreeViewCADFamily_CADFamilyAndConfiguration)
            };

        /// <summary>
        /// Three responses: automatic, hide and show.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetAutoHideShowResponseOptions()
            => new[]
            {
                Create("automatic", swconst.swAutoHideShowResponse_e.swAutoHideShowResponse_Automatic),
                Create("hide", swconst.swAutoHideShowResponse_e.swAutoHideShowResponse_Hide),
                Create("show", swconst.swAutoHideShowResponse_e.swAutoHideShowResponse_Show)
            };

        /// <summary>
        /// Two orientation choices keyed "lot" and "heet", matched exactly as written; their values
        /// come from the OrientToSlot and OrientToSheet members.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetCenterLineMarkOrientOptions()
            => new[]
            {
                Create("lot", swconst.swCenterLineMarkOrient_e.swCenterLineMarkOrientToSlot),
                Create("heet", swconst.swCenterLineMarkOrient_e.swCenterLineMarkOrientToSheet)
            };

        /// <summary>
        /// Five virtual sharp symbols: none, then plus, star, witness and dot.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingVirtualSharpOptions()
            => new[]
            {
                Create("none", swconst.swDetailingVirtualSharp_e.swDetailingVirtualSharpNone),
                Create("plus", swconst.swDetailingVirtualSharp_e.swDetailingVirtualSharpPlus),
                Create("star", swconst.swDetailingVirtualSharp_e.swDetailingVirtualSharpStar),
                Create("witness", swconst.swDetailingVirtualSharp_e.swDetailingVirtualSharpWitness),
                Create("dot", swconst.swDetailingVirtualSharp_e.swDetailingVirtualSharpDot)
            };

        /// <summary>
        /// Ten display modes: four plain modes, three faceted variants, shaded_edges, then
        /// display_mode_default and display_mode_unknown at the end. "hidden" and "wireframe" are
        /// keys here and in other sets, so lookups must stay within this set.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDisplayModeOptions()
            => new[]
            {
                Create("wireframe", swconst.swDisplayMode_e.swWIREFRAME),
                Create("hidden_greyed", swconst.swDisplayMode_e.swHIDDEN_GREYED),
                Create("hidden", swconst.swDisplayMode_e.swHIDDEN),
                Create("shaded", swconst.swDisplayMode_e.swSHADED),
                Create("faceted_wireframe", swconst.swDisplayMode_e.swFACETED_WIREFRAME),
                Create("faceted_hidden_greyed", swconst.swDisplayMode_e.swFACETED_HIDDEN_GREYED),
                Create("faceted_hidden", swconst.swDisplayMode_e.swFACETED_HIDDEN),
                Create("shaded_edges", swconst.swDisplayMode_e.swSHADED_EDGES),
                Create("display_mode_default", swconst.swDisplayMode_e.swDisplayModeDEFAULT),
                Create("display_mode_unknown", swconst.swDisplayMode_e.swDisplayModeUNKNOWN)
            };

        /// <summary>
        /// Three tangent edge display choices: hidden, visible_and_fonted and visible. This set
        /// comes from swDisplayTangentEdges_e, not the swEdgesTangentEdgeDisplay_e used in the
        /// earlier tangent edge set.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDisplayTangentEdgesOptions()
            => new[]
            {
                Create("hidden", swconst.swDisplayTangentEdges_e.swTangentEdgesHidden),
                Create("visible_and_fonted", swconst.swDisplayTangentEdges_e.swTangentEdgesVisibleAndFonted),
                Create("visible", swconst.swDisplayTangentEdges_e.swTangentEdgesVisible)
            };

        /// <summary>
        /// Three zoom behaviours on opening a document: last_save, to_fit and to_sheet.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetZoomLevelOnOpenTypeOptions()
            => new[]
            {
                Create("last_save", swconst.swZoomLevelOnOpenType_e.swZoomLevelOnOpenType_LastSave),
                Create("to_fit", swconst.swZoomLevelOnOpenType_e.swZoomLevelOnOpenType_ToFit),
                Create("to_sheet", swconst.swZoomLevelOnOpenType_e.swZoomLevelOnOpenType_ToSheet)
            };

        /// <summary>
        /// Two autosave interval modes, counted in changes or in minutes; "minutes" is also a time
        /// unit key.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetAutoSaveIntervalModeOptions()
            => new[]
            {
                Create("changes", swconst.swAutoSaveIntervalMode_e.swAutoSaveIntervalMode_Changes),
                Create("minutes", swconst.swAutoSaveIntervalMode_e.swAutoSaveIntervalMode_Minutes)
            };

        /// <summary>
        /// Three save-to-version choices: do_not_upgrade, penultimate and antepenultimate.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetSaveToVersionOptions()
            => new[]
            {
                Create("do_not_upgrade", swconst.swSaveToVersion_e.swSaveToVersion_DoNotUpgrade),
                Create("penultimate", swconst.swSaveToVersion_e.swSaveToVersion_Penultimate),
                Create("antepenultimate", swconst.swSaveToVersion_e.swSaveToVersion_Antepenultimate)
            };

        /// <summary>
        /// Four external reference loading modes: prompt first, then all, none and changed_only.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetLoadExternalReferencesOptions()
            => new[]
            {
                Create("prompt", swconst.swLoadExternalReferences_e.swLoadExternalReferences_Prompt),
                Create("all", swconst.swLoadExternalReferences_e.swLoadExternalReferences_All),
                Create("none", swconst.swLoadExternalReferences_e.swLoadExternalReferences_None),
                Create("changed_only", swconst.swLoadExternalReferences_e.swLoadExternalReferences_ChangedOnly)
            };

        /// <summary>
        /// Three design table update choices. Two keys start with design_table_ and the third with
        /// linked_design_table_, following the members' UpdateDesignTable and
        /// UpdateLinkedDesignTable prefixes.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetExternalReferencesUpdateOutOfDateLinkedDesignTableOptions()
            => new[]
            {
                Create("design_table_prompt", swconst.swExternalReferencesUpdateOutOfDateLinkedDesignTable_e.swUpdateDesignTable_Prompt),
                Create("design_table_model", swconst.swExternalReferencesUpdateOutOfDateLinkedDesignTable_e.swUpdateDesignTable_Model),
                Create("linked_design_table_excel_file", swconst.swExternalReferencesUpdateOutOfDateLinkedDesignTable_e.swUpdateLinkedDesignTable_ExcelFile)
            };

        /// <summary>
        /// Three line end caps: flat, round and square.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetLineEndCapsOptions()
            => new[]
            {
                Create("flat", swconst.swLineEndCaps_e.swLineEndCapFlat),
                Create("round", swconst.swLineEndCaps_e.swLineEndCapRound),
                Create("square", swconst.swLineEndCaps_e.swLineEndCapSquare)
            };

        /// <summary>
        /// Three responses: prompt, always and never. "never" is also used by both circular
        /// reference display sets, each with its own enum.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetPromptAlwaysNeverOptions()
            => new[]
            {
                Create("prompt", swconst.swPromptAlwaysNever_e.swResponsePrompt),
                Create("always", swconst.swPromptAlwaysNever_e.swResponseAlways),
                Create("never", swconst.swPromptAlwaysNever_e.swResponseNever)
            };

        /// <summary>
        /// Three rebuild-on-activation choices: leaving it to the user, not rebuilding, and
        /// rebuilding the active document.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetRebuildOnActivationOptions()
            => new[]
            {
                Create("user_decision", swconst.swRebuildOnActivation_e.swUserDecision),
                Create("dont_rebuild_active_doc", swconst.swRebuildOnActivation_e.swDontRebuildActiveDoc),
                Create("rebuild_active_doc", swconst.swRebuildOnActivation_e.swRebuildActiveDoc)
            };

        /// <summary>
        /// Four BOM anchor corners: the two top corners followed by the two bottom ones, each in
        /// left-then-right order.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetBomconfigurationAnchorTypeOptions()
            => new[]
            {
                Create("top_left", swconst.swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_TopLeft),
                Create("top_right", swconst.swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_TopRight),
                Create("bottom_left", swconst.swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_BottomLeft),
                Create("bottom_right", swconst.swBOMConfigurationAnchorType_e.swBOMConfigurationAnchor_BottomRight)
            };

        /// <summary>
        /// Three BOM display scopes, widening from parts only, to parts plus the top-level
        /// assembly, to everything as an indented list.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetBomconfigurationWhatToShowOptions()
            => new[]
            {
                Create("parts_only", swconst.swBOMConfigurationWhatToShow_e.swBOMConfiguration_ShowPartsOnly),
                Create("parts_and_top_level_asm", swconst.swBOMConfigurationWhatToShow_e.swBOMConfiguration_ShowPartsAndTopLevelAsm),
                Create("all_in_indented_list", swconst.swBOMConfigurationWhatToShow_e.swBOMConfiguration_ShowAllInIndentedList)
            };

        /// <summary>
        /// Three ways to display missing BOM rows: show, hide or strike.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetBomcontrolMissingRowDisplayOptions()
            => new[]
            {
                Create("show_missing_row", swconst.swBOMControlMissingRowDisplay_e.swBOMControlShowMissingRow),
                Create("hide_missing_row", swconst.swBOMControlMissingRowDisplay_e.swBOMControlHideMissingRow),
                Create("strike_missing_row", swconst.swBOMControlMissingRowDisplay_e.swBOMControlStrikeMissingRow)
            };

        /// <summary>
        /// Two BOM split directions, right first and left second.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetBomcontrolSplitDirectionOptions()
            => new[]
            {
                Create("right", swconst.swBOMControlSplitDirection_e.swBOMControlSplitRight),
                Create("left", swconst.swBOMControlSplitDirection_e.swBOMControlSplitLeft)
            };

        /// <summary>
        /// Two sources for default BOM part numbers, document_name and configuration_name.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDefaultBompartNumberSourceOptions()
            => new[]
            {
                Create("document_name", swconst.swDefaultBOMPartNumberSource_e.swDefaultBOMPartNumberSource_DocumentName),
                Create("configuration_name", swconst.swDefaultBOMPartNumberSource_e.swDefaultBOMPartNumberSource_ConfigurationName)
            };

        /// <summary>
        /// Three area hatch fills: none, pattern and solid. "solid" is also a hidden edge display
        /// key.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetAreaHatchFillStyleOptions()
            => new[]
            {
                Create("none", swconst.swAreaHatchFillStyle_e.swAreaHatchFillStyle_None),
                Create("pattern", swconst.swAreaHatchFillStyle_e.swAreaHatchFillStyle_Pattern),
                Create("solid", swconst.swAreaHatchFillStyle_e.swAreaHatchFillStyle_Solid)
            };

        /// <summary>
        /// Three default misalignment choices for concentric mates: align the first mate, align the
        /// second, or symmetric.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetMatesDefaultMisalignmentOptions()
            => new[]
            {
                Create("align_first_concentric_mate", swconst.swMatesDefaultMisalignment_e.swMatesAlignFirstConcentricMate),
                Create("align_second_concentric_mate", swconst.swMatesDefaultMisalignment_e.swMatesAlignSecondConcentricMate),
                Create("symmetric", swconst.swMatesDefaultMisalignment_e.swMatesSymmetric)
            };

        /// <summary>
        /// Three fraction display modes: none, decimal and fraction.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetFractionDisplayOptions()
            => new[]
            {
                Create("none", swconst.swFractionDisplay_e.swNONE),
                Create("decimal", swconst.swFractionDisplay_e.swDECIMAL),
                Create("fraction", swconst.swFractionDisplay_e.swFRACTION)
            };

        /// <summary>
        /// Four decimal rounding rules: half away from zero, half towards zero, half to even, and
        /// truncate.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetUnitsDecimalRoundingOptions()
            => new[]
            {
                Create("half_away", swconst.swUnitsDecimalRounding_e.swUnitsDecimalRounding_HalfAway),
                Create("half_towards", swconst.swUnitsDecimalRounding_e.swUnitsDecimalRounding_HalfTowards),
                Create("half_to_even", swconst.swUnitsDecimalRounding_e.swUnitsDecimalRounding_HalfToEven),
                Create("truncate", swconst.swUnitsDecimalRounding_e.swUnitsDecimalRounding_Truncate)
            };

        /// <summary>
        /// Three bend note positions. The MBD bend note set below repeats these three keys but
        /// draws its values from swSheetMetalMBDBendNotesStyle_e.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetBendNoteStyleOptions()
            => new[]
            {
                Create("above_bend_line", swconst.swBendNoteStyle_e.swAboveBendLine),
                Create("below_bend_line", swconst.swBendNoteStyle_e.swBelowBendLine),
                Create("with_leader", swconst.swBendNoteStyle_e.swWithLeader)
            };

        /// <summary>
        /// Seven bend note border sizes, from tight_fit through one to five characters, ending with
        /// user_defined. The balloon fit set uses digit keys for the same idea, so the two sets
        /// cannot share key lookups.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetSheetMetalBendNotesBorderSizeOptions()
            => new[]
            {
                Create("tight_fit", swconst.swSheetMetalBendNotesBorderSize_e.swSheetMetalBendNotesBorderSizeTightFit),
                Create("one_character", swconst.swSheetMetalBendNotesBorderSize_e.swSheetMetalBendNotesBorderSizeOneCharacter),
                Create("two_characters", swconst.swSheetMetalBendNotesBorderSize_e.swSheetMetalBendNotesBorderSizeTwoCharacters),
                Create("three_characters", swconst.swSheetMetalBendNotesBorderSize_e.swSheetMetalBendNotesBorderSizeThreeCharacters),
                Create("four_characters", swconst.swSheetMetalBendNotesBorderSize_e.swSheetMetalBendNotesBorderSizeFourCharacters),
                Create("five_characters", swconst.swSheetMetalBendNotesBorderSize_e.swSheetMetalBendNotesBorderSizeFiveCharacters),
                Create("user_defined", swconst.swSheetMetalBendNotesBorderSize_e.swSheetMetalBendNotesBorderSizeUserDefined)
            };

        /// <summary>
        /// Same three keys as the bend note style set above, with every value taken from the MBD
        /// enum, so a value from one set is not valid where the other enum is expected.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetSheetMetalMbdbendNotesStyleOptions()
            => new[]
            {
                Create("above_bend_line", swconst.swSheetMetalMBDBendNotesStyle_e.swSheetMetalMBDBendNotesStyle_AboveBendLine),
                Create("below_bend_line", swconst.swSheetMetalMBDBendNotesStyle_e.swSheetMetalMBDBendNotesStyle_BelowBendLine),
                Create("with_leader", swconst.swSheetMetalMBDBendNotesStyle_e.swSheetMetalMBDBendNotesStyle_WithLeader)
            };

        /// <summary>
        /// Two ways to apply the bounding box description: to new items only, or to existing and
        /// new.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetBboxDescriptionApplyMethodOptions()
            => new[]
            {
                Create("new", swconst.swBBoxDescriptionApplyMethod_e.swBBoxDescriptionApplyMethod_New),
                Create("existing_and_new", swconst.swBBoxDescriptionApplyMethod_e.swBBoxDescriptionApplyMethod_ExistingAndNew)
            };

        /// <summary>
        /// Two bend table tag styles, alpha_numeric_tags and numeric_tags; the hole and punch table
        /// sets reuse these keys.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetBendTableTagStyleOptions()
            => new[]
            {
                Create("alpha_numeric_tags", swconst.swBendTableTagStyle_e.swBendTable_AlphaNumericTags),
                Create("numeric_tags", swconst.swBendTableTagStyle_e.swBendTable_NumericTags)
            };

        /// <summary>
        /// Three ways to show a zero quantity: dashed, zero or blank.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetZeroQuantityDisplayOptions()
            => new[]
            {
                Create("dashed", swconst.swZeroQuantityDisplay_e.swZeroQuantityDashed),
                Create("zero", swconst.swZeroQuantityDisplay_e.swZeroQuantityZero),
                Create("blank", swconst.swZeroQuantityDisplay_e.swZeroQuantityBlank)
            };

        /// <summary>
        /// Three hole table tag styles. Besides the alpha_numeric_tags and numeric_tags pair found
        /// in the bend and punch sets, it adds manual_tags.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetHoleTableTagStyleOptions()
            => new[]
            {
                Create("alpha_numeric_tags", swconst.swHoleTableTagStyle_e.swHoleTable_AlphaNumericTags),
                Create("numeric_tags", swconst.swHoleTableTagStyle_e.swHoleTable_NumericTags),
                Create("manual_tags", swconst.swHoleTableTagStyle_e.swHoleTable_ManualTags)
            };

        /// <summary>
        /// Two punch table tag styles with the same keys as the bend table set, but backed by
        /// swPunchTableTagStyle_e.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetPunchTableTagStyleOptions()
            => new[]
            {
                Create("alpha_numeric_tags", swconst.swPunchTableTagStyle_e.swPunchTable_AlphaNumericTags),
                Create("numeric_tags", swconst.swPunchTableTagStyle_e.swPunchTable_NumericTags)
            };

        /// <summary>
        /// Four revision symbol shapes: circle, square, triangle and hexagon, each key ending in
        /// _symbol.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetRevisionTableSymbolShapeOptions()
            => new[]
            {
                Create("circle_symbol", swconst.swRevisionTableSymbolShape_e.swRevisionTable_CircleSymbol),
                Create("square_symbol", swconst.swRevisionTableSymbolShape_e.swRevisionTable_SquareSymbol),
                Create("triangle_symbol", swconst.swRevisionTableSymbolShape_e.swRevisionTable_TriangleSymbol),
                Create("hexagon_symbol", swconst.swRevisionTableSymbolShape_e.swRevisionTable_HexagonSymbol)
            };

        /// <summary>
        /// Two revision tag styles. It uses alphabetic_tags where the bend, hole and punch sets use
        /// alpha_numeric_tags, so these keys do not match across those sets.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetRevisionTableTagStyleOptions()
            => new[]
            {
                Create("alphabetic_tags", swconst.swRevisionTableTagStyle_e.swRevisionTable_AlphabeticTags),
                Create("numeric_tags", swconst.swRevisionTableTagStyle_e.swRevisionTable_NumericTags)
            };

        /// <summary>
        /// Three multi-sheet revision table styles: see_sheet1, linked_to_sheet1 and independent.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetRevisionTableMultipleSheetStyleOptions()
            => new[]
            {
                Create("see_sheet1", swconst.swRevisionTableMultipleSheetStyle_e.swRevisionTable_SeeSheet1),
                Create("linked_to_sheet1", swconst.swRevisionTableMultipleSheetStyle_e.swRevisionTable_LinkedToSheet1),
                Create("independent", swconst.swRevisionTableMultipleSheetStyle_e.swRevisionTable_Independent)
            };

        /// <summary>
        /// Five view label name styles, none first. The enum members mix upper- and lowercase
        /// suffixes, but every key is lowercase.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingViewLabelsNameOptions()
            => new[]
            {
                Create("none", swconst.swDetailingViewLabelsName_e.swDetailingViewLabelsName_none),
                Create("view", swconst.swDetailingViewLabelsName_e.swDetailingViewLabelsName_VIEW),
                Create("viewtype", swconst.swDetailingViewLabelsName_e.swDetailingViewLabelsName_viewtype),
                Create("custom", swconst.swDetailingViewLabelsName_e.swDetailingViewLabelsName_custom),
                Create("drawing_tree", swconst.swDetailingViewLabelsName_e.swDetailingViewLabelsName_DrawingTree)
            };

        /// <summary>
        /// Four view label styles. In the keys xdash_x and xspace_x, the separator word sits
        /// between the two x characters, following the member names.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingViewLabelsLabelOptions()
            => new[]
            {
                Create("none", swconst.swDetailingViewLabelsLabel_e.swDetailingViewLabelsLabel_none),
                Create("x", swconst.swDetailingViewLabelsLabel_e.swDetailingViewLabelsLabel_X),
                Create("xdash_x", swconst.swDetailingViewLabelsLabel_e.swDetailingViewLabelsLabel_XdashX),
                Create("xspace_x", swconst.swDetailingViewLabelsLabel_e.swDetailingViewLabelsLabel_XspaceX)
            };

        /// <summary>
        /// Five view rotation displays, none first. The key display_rotatedangle_cwccw lowercases
        /// the member suffix DisplayROTATEDAngleCWCCW.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingViewRotationOptions()
            => new[]
            {
                Create("none", swconst.swDetailingViewRotation_e.swDetailingViewRotation_None),
                Create("display_symbol_angle", swconst.swDetailingViewRotation_e.swDetailingViewRotation_DisplaySymbolAngle),
                Create("display_symbol", swconst.swDetailingViewRotation_e.swDetailingViewRotation_DisplaySymbol),
                Create("display_rotatedangle_cwccw", swconst.swDetailingViewRotation_e.swDetailingViewRotation_DisplayROTATEDAngleCWCCW),
                Create("display_angle", swconst.swDetailingViewRotation_e.swDetailingViewRotation_DisplayAngle)
            };

        /// <summary>
        /// Four scale label styles. scalecolon and scalecustom come from the SCALEcolon and
        /// SCALEcustom members with the case flattened.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingViewLabelsScaleOptions()
            => new[]
            {
                Create("none", swconst.swDetailingViewLabelsScale_e.swDetailingViewLabelsScale_none),
                Create("scale", swconst.swDetailingViewLabelsScale_e.swDetailingViewLabelsScale_SCALE),
                Create("scalecolon", swconst.swDetailingViewLabelsScale_e.swDetailingViewLabelsScale_SCALEcolon),
                Create("scalecustom", swconst.swDetailingViewLabelsScale_e.swDetailingViewLabelsScale_SCALEcustom)
            };

        /// <summary>
        /// Six delimiter styles: none, then two colon and slash forms, their parenthesised
        /// variants, and number_x last.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingViewLabelsDelimiterOptions()
            => new[]
            {
                Create("none", swconst.swDetailingViewLabelsDelimiter_e.swDetailingViewLabelsDelimiter_none),
                Create("xcolon_x", swconst.swDetailingViewLabelsDelimiter_e.swDetailingViewLabelsDelimiter_XcolonX),
                Create("xslash_x", swconst.swDetailingViewLabelsDelimiter_e.swDetailingViewLabelsDelimiter_XslashX),
                Create("xcolon_xparen", swconst.swDetailingViewLabelsDelimiter_e.swDetailingViewLabelsDelimiter_XcolonXparen),
                Create("xslash_xparen", swconst.swDetailingViewLabelsDelimiter_e.swDetailingViewLabelsDelimiter_XslashXparen),
                Create("number_x", swconst.swDetailingViewLabelsDelimiter_e.swDetailingViewLabelsDelimiter_numberX)
            };

        /// <summary>
        /// Two view indication methods, arrow_method and same_as_section.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetViewIndicationOptions()
            => new[]
            {
                Create("arrow_method", swconst.swViewIndication_e.swViewIndication_ArrowMethod),
                Create("same_as_section", swconst.swViewIndication_e.swViewIndication_SameAsSection)
            };

        /// <summary>
        /// Three section line styles; the two standard variants are split by the alternate one,
        /// following the order written here.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingSectionViewLineStyleOptions()
            => new[]
            {
                Create("standard_with_connector", swconst.swDetailingSectionViewLineStyle_e.swDetailingSectionViewLineStyleDisplay_StandardWithConnector),
                Create("alternate_without_connector", swconst.swDetailingSectionViewLineStyle_e.swDetailingSectionViewLineStyleDisplay_AlternateWithoutConnector),
                Create("standard_without_connector", swconst.swDetailingSectionViewLineStyle_e.swDetailingSectionViewLineStyleDisplay_StandardWithoutConnector)
            };

        /// <summary>
        /// Two half-section arrow displays, alternative first and standard second; it is the last
        /// set in the class.
        /// </summary>
        public static IEnumerable<SolidWorksPreferenceOption> GetDetailingHalfSectionArrowOptions()
            => new[]
            {
                Create("alternative_display", swconst.swDetailingHalfSectionArrow_e.swDetailingHalfSectionArrow_AlternativeDisplay),
                Create("standard_display", swconst.swDetailingHalfSectionArrow_e.swDetailingHalfSectionArrow_StandardDisplay)
            };
    }
}
