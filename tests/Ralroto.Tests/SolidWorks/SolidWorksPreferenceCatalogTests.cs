/*
 * Checks the preference catalogue and service with no SolidWorks instance. The catalogue still
 * lists and searches every definition while reading values fails, and availability reasons follow
 * a filter's document kind and release year.
 */
using System.Linq;
using ralroto.Models.SolidWorks.Preferences;
using ralroto.Services.SolidWorks.Preferences;
using Xunit;

namespace Ralroto.Tests.SolidWorks
{
    public sealed class SolidWorksPreferenceCatalogTests
    {
        /// <summary>
        /// Runs once for a system option and once for a document property, each with a key from
        /// that scope's catalogue.
        /// </summary>
        [Theory]
        [InlineData(true, "material_database_folders")]
        [InlineData(false, "linear_dimensions_dual_precision_tolerance_precision")]
        public void WithoutSolidWorksTheWholeCatalogIsListedButValuesCannotBeRead(bool systemOptions, string key)
        {
            SolidWorksPreferenceScope scope = systemOptions ? SolidWorksPreferenceScope.SystemOptions : SolidWorksPreferenceScope.DocumentProperties;
            // GetCatalog builds every numbered part of the catalog and throws on a repeated key.
            var service = new SolidWorksPreferenceService(() => null);

            SolidWorksPreferenceCatalogView groups = service.GetGroups(scope);
            SolidWorksPreferenceCatalogView found = service.GetDefinitions(scope, "", key);
            SolidWorksPreferenceReadResult read = service.GetValues(scope, new[] { key }, "");

            // With no application, the release year stays 0.
            Assert.Equal(0, groups.ReleaseYear);
            // The group counts add up to the whole catalogue, so grouping drops no definition.
            Assert.Equal(SolidWorksPreferenceCatalog.GetCatalog(scope).Count, groups.Groups.Sum(group => group.Count));
            Assert.Contains(found.Definitions, definition => definition.Key == key);
            Assert.False(read.IsSuccessful);
            Assert.Equal("SolidWorks is not running or its API is unavailable.", read.ErrorMessage);
        }

        [Fact]
        public void SettingsOutsideTheDocumentKindOrReleaseAreUnavailable()
        {
            SolidWorksPreferenceDefinition choice = SolidWorksPreferenceCatalog.GetCatalog(SolidWorksPreferenceScope.DocumentProperties)
                .GetDefinition("linear_dimensions_dual_precision_tolerance_precision");
            var drawingOnly = new SolidWorksPreferenceDefinition { Key = "x", DocumentKinds = SolidWorksDocumentKinds.Drawing, MinimumReleaseYear = 2020 };

            Assert.True(choice.HasOptions);
            // An empty reason means the setting is available.
            Assert.Equal("", SolidWorksPreferenceService.GetUnavailableReason(new SolidWorksPreferenceFilter(SolidWorksDocumentKinds.Part, 2024), choice));
            // A part in 2024 passes the release check, so only the document kind fails.
            Assert.Equal("Not available for this document type.",
                SolidWorksPreferenceService.GetUnavailableReason(new SolidWorksPreferenceFilter(SolidWorksDocumentKinds.Part, 2024), drawingOnly));
            // The drawing kind fits here, so the 2019 release is what fails.
            Assert.Equal("Requires SolidWorks 2020 or newer.",
                SolidWorksPreferenceService.GetUnavailableReason(new SolidWorksPreferenceFilter(SolidWorksDocumentKinds.Drawing, 2019), drawingOnly));
        }
    }
}
