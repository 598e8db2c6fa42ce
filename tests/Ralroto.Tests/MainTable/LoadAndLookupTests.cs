/*
 * Exercises table commands that work on rows. It covers duplicate finding on a single column,
 * writing the evaluated weight, the model limit when rows are added, and the configuration rows
 * the loader adds. Each test here builds its own fixture in a using block, with only the columns
 * it needs, and disposes it before returning. The configuration test turns the load prompt off and
 * back on in a finally block, so the setting is restored even when an assert fails.
 */
using System.Drawing;
using System.Linq;
using ralroto.Forms.Common;
using ralroto.Forms.Main;
using ralroto.Resources;
using ralroto.Services.Access;
using ralroto.Services.Windows;
using SolidWorks.Interop.sldworks;
using Xunit;

namespace Ralroto.Tests.MainTable
{
    /// <summary>Rows as loads add them, and the property columns the table's commands look up.</summary>
    [Collection("MainTable")]
    public sealed class LoadAndLookupTests
    {
        [Theory]
        [InlineData("Material")]
        [InlineData("File_path")]
        public void FindDuplicatesMarksTheChosenColumnOnly(string header)
        {
            using (var table = new MainTableFixture("Material", "Mass"))
            {
                // Both rows are of one folder; Path is a read-only column.
                table.AddModel("a.SLDPRT", "Material", "Steel", "Mass", "2");
                table.AddModel("b.SLDPRT", "Material", "Steel", "Mass", "2");
                // The same test runs for a property column and for the read-only path column,
                // chosen by the inline header.
                int column = header == "Material" ? AppServices.columns.material : AppServices.columns.path;

                // MainForm.ClearAndFindSameCells, as Find duplicates › Material or › Path calls it.
                AppServices.clear_colors(column, Color.LightPink.ToString());
                AppServices.find_same_cells(column);

                // The AppServices column index has to match the fixture's lookup by header, or the
                // marks below would be checked on the wrong column.
                Assert.Equal(table.Column(header), column);
                Assert.All(AppServices.models_store.GetAll(), model =>
                {
                    // Both rows hold equal values in the chosen column, so each row is marked
                    // there. Mass is equal too, but it stays unmarked because it was not the
                    // chosen column.
                    Assert.NotNull(model.GetMark(column));
                    Assert.Null(model.GetMark(table.Column("Mass")));
                });
            }
        }

        [Fact]
        public void TheWeightTheUnitsCommandWritesShowsInTheEvaluatedWeightColumn()
        {
            using (var table = new MainTableFixture("Weight"))
            {
                table.AddModel("a.SLDPRT", "Weight", "2");

                // MainForm.ApplyMeasurementUnitsToModel, with the weight the rebuilt model reports.
                GridRenderer.SetValue(table.Table, AppServices.models_store, 0, AppServices.columns.weight_calculated, "2.5");

                Assert.Equal("2.5", GridRenderer.GetCellValue(table.Table, AppServices.models_store, 0, AppServices.columns.weight_calculated));
            }
        }

        [Fact]
        public void RowsAddedPastTheModelLimitAreRefused()
        {
            using (new MainTableFixture())
            {
                // The limit is read from the desktop access service at run time.
                int limit = DesktopAccessService.Current.GetCurrentModelLimit().Value;

                // Service window › Add sample rows.
                MainTableWindowAdapter.AddModels(DiagnosticWindowService.CreateModels(limit + 5));

                // File count and row count both stop at the limit, so each sample row counts as
                // its own file.
                Assert.Equal(limit, AppServices.models_store.ModelFileCount);
                Assert.Equal(limit, AppServices.models_store.Count);
            }
        }

        [Fact]
        public void AModelWithConfigurationsGivesARowForEachWithinTheCounts()
        {
            // "Don't show again" was ticked: the count settings (1 and 5 by default) decide alone.
            ConfigurationLoadPromptService.SetPromptEnabled(false);
            try
            {
                using (new MainTableFixture())
                {
                    var bracket = new StandInPartDoc(new StandInSldWorks(), @"C:\models\bracket.SLDPRT");
                    // Six configurations go to the bracket, and the plate gets one.
                    bracket.Configurations.AddRange(new[] { "A", "B", "C", "D", "E", "F" });
                    var plate = new StandInPartDoc(new StandInSldWorks(), @"C:\models\plate.SLDPRT");
                    plate.Configurations.Add("Default");
                    var loader = new MainTableLoader();

                    loader.AddRows(bracket, @"C:\models\bracket.SLDPRT", null);
                    loader.AddRows(plate, @"C:\models\plate.SLDPRT", null);

                    string outside = Globalization.OutsideConfiguration;
                    // The bracket gives its outside-configuration row and then A to E, which is
                    // five configurations, so F is dropped. The plate gives only its outside row,
                    // not Default.
                    Assert.Equal(new[] { outside, "A", "B", "C", "D", "E", outside },
                        AppServices.models_store.GetAll().Select(model => model.name_config));
                    // Every bracket row shares file number 1 and the plate row gets 2, so files
                    // are numbered in the order they are loaded.
                    Assert.Equal(new[] { 1, 1, 1, 1, 1, 1, 2 }, AppServices.models_store.GetAll().Select(model => model.file_number));
                }
            }
            finally
            {
                ConfigurationLoadPromptService.SetPromptEnabled(true);
            }
        }
    }
}
