/*
 * Builds SolidWorksPreferenceDefinition objects for the catalogs. Each typed creator casts a
 * SolidWorks preference enum to an integer id and pairs it with a value kind. Some creators also
 * attach a unit, an options list, a range or a release year. All of them go through Create, which
 * starts every definition with no detailing option. WithDetailingOption, WithRange and
 * SinceVersion change an existing definition in place and return it, so they can wrap a creator
 * call as DocumentPropertiesCatalog does.
 */
using SolidWorks.Interop.swconst;
using ralroto.Models.SolidWorks.Preferences;
using DocumentKinds = ralroto.Models.SolidWorks.Preferences.SolidWorksDocumentKinds;
using ValueKind = ralroto.Models.SolidWorks.Preferences.SolidWorksPreferenceValueKind;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal static class SolidWorksPreferenceFactory
    {
        /// <summary>
        /// Zero marks a definition that has no detailing option; WithDetailingOption replaces it.
        /// </summary>
        private const int NoDetailingOption = 0;

        public static SolidWorksPreferenceDefinition Toggle(
            string key,
            string group,
            string title,
            swUserPreferenceToggle_e preference,
            DocumentKinds documentKinds = DocumentKinds.All)
        {
            // PreferenceId keeps only the number, so ValueKind records which kind of value the id
            // refers to.
            return Create(key, group, title, ValueKind.Toggle, (int)preference, documentKinds);
        }

        public static SolidWorksPreferenceDefinition Choice(
            string key,
            string group,
            string title,
            swUserPreferenceIntegerValue_e preference,
            System.Collections.Generic.IEnumerable<SolidWorksPreferenceOption> options,
            DocumentKinds documentKinds = DocumentKinds.All)
        {
            // Stored as an Integer preference like Integer; the options are attached afterwards
            // through SetOptions.
            SolidWorksPreferenceDefinition definition = Create(
                key,
                group,
                title,
                ValueKind.Integer,
                (int)preference,
                documentKinds);
            definition.SetOptions(options);
            return definition;
        }

        public static SolidWorksPreferenceDefinition Integer(
            string key,
            string group,
            string title,
            swUserPreferenceIntegerValue_e preference,
            DocumentKinds documentKinds = DocumentKinds.All)
        {
            return Create(key, group, title, ValueKind.Integer, (int)preference, documentKinds);
        }

        public static SolidWorksPreferenceDefinition Count(
            string key,
            string group,
            string title,
            swUserPreferenceIntegerValue_e preference,
            int minimum,
            int maximum,
            DocumentKinds documentKinds = DocumentKinds.All)
        {
            // Also stored as an Integer preference; the integer bounds are written into Minimum
            // and Maximum after creation.
            SolidWorksPreferenceDefinition definition = Create(
                key,
                group,
                title,
                ValueKind.Integer,
                (int)preference,
                documentKinds);
            definition.Minimum = minimum;
            definition.Maximum = maximum;
            return definition;
        }

        public static SolidWorksPreferenceDefinition Length(
            string key,
            string group,
            string title,
            swUserPreferenceDoubleValue_e preference,
            DocumentKinds documentKinds = DocumentKinds.All)
        {
            // Length, Angle and Number differ only in the unit passed to CreateDouble:
            // millimeters, degrees, or none.
            return CreateDouble(
                key,
                group,
                title,
                preference,
                SolidWorksPreferenceUnit.Millimeters,
                documentKinds);
        }

        public static SolidWorksPreferenceDefinition Angle(
            string key,
            string group,
            string title,
            swUserPreferenceDoubleValue_e preference,
            DocumentKinds documentKinds = DocumentKinds.All)
        {
            return CreateDouble(
                key,
                group,
                title,
                preference,
                SolidWorksPreferenceUnit.Degrees,
                documentKinds);
        }

        public static SolidWorksPreferenceDefinition Number(
            string key,
            string group,
            string title,
            swUserPreferenceDoubleValue_e preference,
            DocumentKinds documentKinds = DocumentKinds.All)
        {
            return CreateDouble(
                key,
                group,
                title,
                preference,
                SolidWorksPreferenceUnit.None,
                documentKinds);
        }

        public static SolidWorksPreferenceDefinition Text(
            string key,
            string group,
            string title,
            swUserPreferenceStringValue_e preference,
            DocumentKinds documentKinds = DocumentKinds.All)
        {
            return Create(key, group, title, ValueKind.Text, (int)preference, documentKinds);
        }

        public static SolidWorksPreferenceDefinition Font(
            string key,
            string group,
            string title,
            swUserPreferenceTextFormat_e preference,
            DocumentKinds documentKinds,
            int minimumReleaseYear)
        {
            // Unlike the other creators, Font requires a minimum release year and sets it directly
            // rather than through SinceVersion.
            SolidWorksPreferenceDefinition definition = Create(
                key,
                group,
                title,
                ValueKind.Font,
                (int)preference,
                documentKinds);
            definition.MinimumReleaseYear = minimumReleaseYear;
            return definition;
        }

        public static SolidWorksPreferenceDefinition WithDetailingOption(
            SolidWorksPreferenceDefinition definition,
            swUserPreferenceOption_e detailingOption)
        {
            // Changes the given instance and returns the same object; it does not copy it.
            definition.DetailingOption = (int)detailingOption;
            return definition;
        }

        public static SolidWorksPreferenceDefinition WithRange(
            SolidWorksPreferenceDefinition definition,
            double minimum,
            double maximum)
        {
            // Overwrites any bounds set earlier, for example by Count.
            definition.Minimum = minimum;
            definition.Maximum = maximum;
            return definition;
        }

        public static SolidWorksPreferenceDefinition SinceVersion(
            SolidWorksPreferenceDefinition definition,
            int releaseYear)
        {
            // Overwrites an earlier year. Wrapping Font(..., 2018) in SinceVersion(..., 2020)
            // leaves 2020.
            definition.MinimumReleaseYear = releaseYear;
            return definition;
        }

        private static SolidWorksPreferenceDefinition CreateDouble(
            string key,
            string group,
            string title,
            swUserPreferenceDoubleValue_e preference,
            SolidWorksPreferenceUnit unit,
            DocumentKinds documentKinds)
        {
            // Sets the unit after Create, so every double-valued definition carries the unit
            // chosen by its public creator.
            SolidWorksPreferenceDefinition definition = Create(
                key,
                group,
                title,
                ValueKind.Double,
                (int)preference,
                documentKinds);
            definition.Unit = unit;
            return definition;
        }

        private static SolidWorksPreferenceDefinition Create(
            string key,
            string group,
            string title,
            ValueKind valueKind,
            int preferenceId,
            DocumentKinds documentKinds)
        {
            // Properties not set here, such as Unit, the bounds and the release year, keep the
            // values the type gives them until a creator or a With/Since method sets them.
            return new SolidWorksPreferenceDefinition
            {
                Key = key,
                Group = group,
                Title = title,
                ValueKind = valueKind,
                PreferenceId = preferenceId,
                DetailingOption = NoDetailingOption,
                DocumentKinds = documentKinds
            };
        }
    }
}
