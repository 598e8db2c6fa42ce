/*
 * Tests the column visibility service and the additional property columns against a fixture table
 * whose additional columns are Mass and Price. Each test gets a new fixture, which is created with
 * the class instance and disposed after the test. The MainTable collection keeps this class from
 * running in parallel with the other classes in that collection, because they all use the static
 * AppServices and the saved settings.
 */
using System;
using System.Linq;
using ralroto.Forms.Main;
using ralroto.Models;
using ralroto.Properties;
using ralroto.Services;
using ralroto.Services.Windows;
using Xunit;

namespace Ralroto.Tests.MainTable
{
    /// <summary>Which columns the table shows, as settings, add-ins and the assistant change them.</summary>
    [Collection("MainTable")]
    public sealed class ColumnStateTests : IDisposable
    {
        /// <summary>
        /// xunit builds a new class instance for every test, so this field gives each test its own
        /// table with these two additional headers.
        /// </summary>
        private readonly MainTableFixture table = new MainTableFixture("Mass", "Price");

        public void Dispose()
        {
            table.Dispose();
        }

        [Fact]
        public void HidingAColumnIsSavedAndReported()
        {
            // The list mixes a built-in column, a property column and a name that no column has.
            // The asserts show that the unknown name is reported back and does not make the call
            // fail.
            ColumnsVisibilityResult result = MainTableColumnsService.SetVisibility(new[]
            {
                new ColumnVisibilityUpdate("File_path", false),
                new ColumnVisibilityUpdate("Price", false),
                new ColumnVisibilityUpdate("Nothing", true)
            });

            Assert.True(result.IsSuccessful);
            Assert.Equal(new[] { "Nothing" }, result.UnknownColumns);
            Assert.False(result.Columns.Single(column => column.Title == "Price").IsVisible);
            // Hiding File_path has to reach the saved visibility setting, which is checked through
            // index 0. Price is a property column, so it is checked in the saved property rows
            // instead.
            Assert.Contains(0, MainTableColumnsService.GetHiddenColumnIndexes(Settings.Default.columns_visibility));
            Assert.False(AdditionalPropertySettingsService.GetSavedAdditionalPropertyRows().Single(row => row.Name == "Price").IsVisible);
        }

        [Fact]
        public void OneColumnStaysVisible()
        {
            // A request to hide every column is refused as a whole, and the grid keeps at least
            // one visible column.
            ColumnsVisibilityResult result = MainTableColumnsService.SetVisibility(
                MainTableColumnsService.GetColumns().Select(column => new ColumnVisibilityUpdate(column.Name, false)).ToList());

            Assert.False(result.IsSuccessful);
            Assert.Contains(table.Table.Columns, column => column.Visible);
        }

        [Fact]
        public void PropertyColumnsAreAddedOnceAndDeleted()
        {
            bool created;
            string error;
            MainTableColumnState added = MainTableColumnsService.CreateAdditionalPropertyColumn("Supplier", true, out created, out error);
            bool createdAgain;
            // The same name, with spaces around it and in another case, finds the existing column
            // and returns it with created set to false. Trimming and case-insensitive matching are
            // therefore part of the contract.
            MainTableColumnState again = MainTableColumnsService.CreateAdditionalPropertyColumn(" supplier ", true, out createdAgain, out error);

            Assert.True(created);
            Assert.False(createdAgain);
            Assert.Equal(added.Index, again.Index);
            Assert.True(added.IsAdditionalProperty);
            // An empty name gives null instead of a column.
            Assert.Null(MainTableColumnsService.CreateAdditionalPropertyColumn("", true, out created, out error));

            Assert.True(MainTableColumnsService.DeleteAdditionalPropertyColumn("Supplier", out error));
            Assert.DoesNotContain(table.Table.Columns, column => column.HeaderText == "Supplier");
            // Deleting the same name a second time returns false, because that column is already
            // gone.
            Assert.False(MainTableColumnsService.DeleteAdditionalPropertyColumn("Supplier", out error));
        }
    }
}
