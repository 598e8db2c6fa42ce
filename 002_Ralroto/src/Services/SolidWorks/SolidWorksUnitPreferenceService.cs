/*
 * Applies unit settings to a SolidWorks document from a serialized string of semicolon-separated
 * entries, each in the form "key:unit:decimals". Two lookup tables built once at type load drive
 * the parsing. PreferenceDefinitions maps a key to the document preference for its unit and, where
 * one exists, its decimal places. UnitValues maps a unit name to the integer written to that
 * preference. Apply first sets a default of four linear decimal places, then ApplySetting writes
 * each entry that TryParseSetting accepts and silently skips the rest.
 */
using System.Collections.Generic;
using System.Globalization;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks
{
    internal static class SolidWorksUnitPreferenceService
    {
        /// <summary>
        /// Keys are matched case-sensitively. MassMass and MassVolume have no decimal preference,
        /// so their decimals field is validated but never written.
        /// </summary>
        private static readonly IDictionary<string, UnitPreferenceDefinition> PreferenceDefinitions
            = CreatePreferenceDefinitions();

        /// <summary>
        /// One case-insensitive table serves all keys, so TryParseSetting checks only that a unit
        /// name exists, not that it belongs to the key's category. For example, "MassMass:grams:0"
        /// resolves grams to 2.
        /// </summary>
        private static readonly IDictionary<string, int> UnitValues = CreateUnitValues();

        private static IDictionary<string, UnitPreferenceDefinition> CreatePreferenceDefinitions()
        {
            return new Dictionary<string, UnitPreferenceDefinition>(System.StringComparer.Ordinal)
            {
                { "BasicLength", CreateDefinition(
                    swUserPreferenceIntegerValue_e.swUnitsLinear,
                    swUserPreferenceIntegerValue_e.swUnitsLinearDecimalPlaces) },
                { "BasicDimLength", CreateDefinition(
                    swUserPreferenceIntegerValue_e.swUnitsDualLinear,
                    swUserPreferenceIntegerValue_e.swUnitsDualLinearDecimalPlaces) },
                { "BasicAngle", CreateDefinition(
                    swUserPreferenceIntegerValue_e.swUnitsAngular,
                    swUserPreferenceIntegerValue_e.swUnitsAngularDecimalPlaces) },
                { "MassLength", CreateDefinition(
                    swUserPreferenceIntegerValue_e.swUnitsMassPropLength,
                    swUserPreferenceIntegerValue_e.swUnitsMassPropDecimalPlaces) },
                { "MassMass", CreateDefinition(
                    swUserPreferenceIntegerValue_e.swUnitsMassPropMass) },
                { "MassVolume", CreateDefinition(
                    swUserPreferenceIntegerValue_e.swUnitsMassPropVolume) },
                { "MotionTime", CreateDefinition(
                    swUserPreferenceIntegerValue_e.swUnitsTimeUnits,
                    swUserPreferenceIntegerValue_e.swUnitsTimeDecimalPlaces) },
                { "MotionForce", CreateDefinition(
                    swUserPreferenceIntegerValue_e.swUnitsForce,
                    swUserPreferenceIntegerValue_e.swUnitsForceDecimalPlaces) },
                { "MotionPower", CreateDefinition(
                    swUserPreferenceIntegerValue_e.swUnitsPowerUnits,
                    swUserPreferenceIntegerValue_e.swUnitsPowerDecimalPlaces) },
                { "MotionEnergy", CreateDefinition(
                    swUserPreferenceIntegerValue_e.swUnitsEnergyUnits,
                    swUserPreferenceIntegerValue_e.swUnitsEnergyDecimalPlaces) }
            };
        }

        private static IDictionary<string, int> CreateUnitValues()
        {
            // Dictionary.Add throws on a repeated key, compared without case. A name added in two
            // groups would make the static initializer throw and leave the whole class unusable.
            var values = new Dictionary<string, int>(System.StringComparer.OrdinalIgnoreCase);
            AddLengthUnitValues(values);
            AddAngleAndMassUnitValues(values);
            AddVolumeUnitValues(values);
            AddMotionUnitValues(values);
            return values;
        }

        private static void AddLengthUnitValues(IDictionary<string, int> values)
        {
            // Some names share one value, so either spelling in a serialized setting resolves to
            // the same number; for example, "mils" and "mills" both give 9.
            values.Add("angstroms", 6);
            values.Add("nanometers", 7);
            values.Add("microns", 8);
            values.Add("millimeters", 0);
            values.Add("centimeters", 1);
            values.Add("meters", 2);
            values.Add("mocroinches", 10);
            values.Add("microinches", 10);
            values.Add("mills", 9);
            values.Add("mils", 9);
            values.Add("inches", 3);
            values.Add("feet", 4);
            values.Add("feet & inches", 5);
        }

        private static void AddAngleAndMassUnitValues(IDictionary<string, int> values)
        {
            // Angle and mass names are added in one method but go to different preferences. The
            // same number, such as 1, stands for different units depending on the key it is used
            // with.
            values.Add("degrees", 0);
            values.Add("deg/min", 1);
            values.Add("deg/min/sec", 2);
            values.Add("radians", 3);
            values.Add("milligrams", 1);
            values.Add("gramm", 2);
            values.Add("grams", 2);
            values.Add("kilograms", 3);
            values.Add("pounds", 4);
        }

        private static void AddVolumeUnitValues(IDictionary<string, int> values)
        {
            values.Add("angstroms^3", 1);
            values.Add("nanometers^3", 2);
            values.Add("microns^3", 3);
            values.Add("millimeters^3", 4);
            values.Add("centimeters^3", 5);
            values.Add("meters^3", 6);
            values.Add("microinches^3", 7);
            values.Add("mills^3", 8);
            values.Add("mils^3", 8);
            values.Add("inches^3", 9);
            values.Add("feet^3", 10);
            values.Add("microliters", 11);
            values.Add("milliliters", 12);
            values.Add("centiliters", 13);
            values.Add("deciliters", 14);
            values.Add("liters", 15);
            values.Add("hectoliters", 16);
            values.Add("US fluid ounces", 17);
            values.Add("US pints", 18);
            values.Add("US gallons", 19);
            values.Add("IMP gallons", 20);
            values.Add("IMP cubic yards", 21);
        }

        private static void AddMotionUnitValues(IDictionary<string, int> values)
        {
            // Time, force, power and energy names each start at 1 within their own group, and the
            // key decides which preference the number is written to.
            values.Add("second", 1);
            values.Add("millisecond", 2);
            values.Add("minute", 3);
            values.Add("hour", 4);
            values.Add("microsecond", 5);
            values.Add("nanosecond", 6);
            values.Add("dyne", 1);
            values.Add("millinewton", 2);
            values.Add("newton", 3);
            values.Add("kilonewton", 4);
            values.Add("meganewton", 5);
            values.Add("pound-force", 6);
            values.Add("kologram-force", 7);
            values.Add("kilogram-force", 7);
            values.Add("ounce-force", 8);
            values.Add("watt", 1);
            values.Add("horsepower", 2);
            values.Add("kilowatt", 3);
            values.Add("joule", 1);
            values.Add("ergs", 2);
            values.Add("BTU", 3);
            values.Add("kilowatt-hour", 4);
        }

        private static UnitPreferenceDefinition CreateDefinition(
            swUserPreferenceIntegerValue_e unitPreference,
            swUserPreferenceIntegerValue_e? decimalPreference = null)
        {
            // A missing decimal preference is kept as null so ApplySetting knows to write only the
            // unit value.
            return new UnitPreferenceDefinition(
                (int)unitPreference,
                decimalPreference == null ? (int?)null : (int)decimalPreference.Value);
        }

        public static void Apply(ModelDoc2 document, string serializedSettings)
        {
            // A null document or blank settings leaves the document untouched, including the
            // default set below.
            if (document == null || string.IsNullOrWhiteSpace(serializedSettings))
            {
                return;
            }

            ModelDocExtension extension = document.Extension;
            // This default is written before the entries, so a BasicLength entry can override it.
            // A string with no valid BasicLength entry still leaves four places.
            extension.SetUserPreferenceInteger(
                (int)swUserPreferenceIntegerValue_e.swUnitsLinearDecimalPlaces,
                (int)swUserPreferenceOption_e.swDetailingNoOptionSpecified,
                4);

            // Empty pieces, such as the one after a trailing semicolon, fail parsing and are
            // skipped.
            foreach (string setting in serializedSettings.Split(';'))
            {
                ApplySetting(extension, setting);
            }
        }

        private static void ApplySetting(ModelDocExtension extension, string serializedSetting)
        {
            UnitPreferenceDefinition definition;
            int unitValue;
            int decimalPlaces;
            if (!TryParseSetting(serializedSetting, out definition, out unitValue, out decimalPlaces))
            {
                return;
            }

            // The unit is written first, then its decimal places if the definition has them.
            extension.SetUserPreferenceInteger(
                definition.UnitPreferenceId,
                (int)swUserPreferenceOption_e.swDetailingNoOptionSpecified,
                unitValue);
            if (definition.DecimalPreferenceId != null)
            {
                extension.SetUserPreferenceInteger(
                    definition.DecimalPreferenceId.Value,
                    (int)swUserPreferenceOption_e.swDetailingNoOptionSpecified,
                    decimalPlaces);
            }
        }

        private static bool TryParseSetting(
            string serializedSetting,
            out UnitPreferenceDefinition definition,
            out int unitValue,
            out int decimalPlaces)
        {
            definition = null;
            unitValue = 0;
            decimalPlaces = 0;

            // Worked example: "BasicLength:millimeters:3" splits into three parts, finds the
            // linear unit definition, maps millimeters to 0 and accepts 3. Apply then writes 0 to
            // the linear unit and 3 to its decimal places. Two or four parts, an unknown key or
            // unit, or decimals outside 0 to 8 reject the entry.
            string[] parts = (serializedSetting ?? string.Empty).Split(':');
            if (parts.Length != 3 || !PreferenceDefinitions.TryGetValue(parts[0], out definition))
            {
                return false;
            }

            if (!UnitValues.TryGetValue(parts[1], out unitValue))
            {
                return false;
            }

            // NumberStyles.Integer with InvariantCulture allows surrounding whitespace and a
            // leading sign, so "-1" parses but then fails the range check.
            return int.TryParse(
                parts[2],
                NumberStyles.Integer,
                CultureInfo.InvariantCulture,
                out decimalPlaces)
                && decimalPlaces >= 0
                && decimalPlaces <= 8;
        }

        /// <summary>
        /// Holds the integer preference ids converted from the enums, so they can be passed
        /// straight to SetUserPreferenceInteger.
        /// </summary>
        private sealed class UnitPreferenceDefinition
        {
            public UnitPreferenceDefinition(int unitPreferenceId, int? decimalPreferenceId)
            {
                UnitPreferenceId = unitPreferenceId;
                DecimalPreferenceId = decimalPreferenceId;
            }

            public int UnitPreferenceId { get; private set; }

            public int? DecimalPreferenceId { get; private set; }
        }
    }
}
