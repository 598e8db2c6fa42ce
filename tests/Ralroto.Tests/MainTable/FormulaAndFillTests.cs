/*
 * Drives cell formulas, automatic fill, paste, position numbering, write guards and same-value
 * marks through the service calls the main window uses, on a fixture with Mass, Price and Position
 * property columns. ApplyCellFormula first stores the formula under a file key and a column key.
 * It then builds fill cells from the formula, computes the updates, writes them into the table and
 * finally marks refused cells, in that order. The tests read results back through the fixture and
 * the models store. The same-value test switches the static check flag on and turns it off again
 * at its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Forms.Main;
using ralroto.Models;
using ralroto.Models.Tables;
using ralroto.Services;
using ralroto.Services.Tables;
using Xunit;

namespace Ralroto.Tests.MainTable
{
    /// <summary>Cell formulas, automatic fill and paste, run the way the main window runs them.</summary>
    [Collection("MainTable")]
    public sealed class FormulaAndFillTests : IDisposable
    {
        private readonly MainTableFixture table = new MainTableFixture("Mass", "Price", "Position");

        public void Dispose()
        {
            table.Dispose();
        }

        /// <summary>MainForm.SetItemFormulas then ApplyAutomaticFill.</summary>
        private AutomaticFillResult ApplyCellFormula(int row, string header, string formula)
        {
            // Grid cells are indexed with the column first, then the row.
            TableCell cell = table.Table[table.Column(header), row];
            // The formula is stored before anything is evaluated. It is keyed by the row's model
            // file and by the column, which is what lets Get read it back in the asserts.
            MainTableCellFormulaService.Set(MainTableCellFormulaService.GetFileKey(AppServices.models_store.GetByIndex(row)),
                MainTableCellFormulaService.GetColumnKey(table.Table, cell.ColumnIndex), formula);
            // CreateCells turns the single cell and the formula into fill cells that are tied to
            // their models.
            List<AutomaticFillCell> cells = MainTableCellFormulaService.CreateCells(table.Table, AppServices.models_store, new[] { cell }, formula);
            AutomaticFillResult result = MainTableAutomaticFillService.GetUpdates(cells, DateTime.Now, null, null);
            AppServices.SetTableValues(result.Updates);
            // The refusal marks are set after the values are written, and they come from the same
            // result.
            AppServices.SetAutomaticFillRefusalMarks(result);
            return result;
        }

        [Fact]
        public void CellFormulaWritesItsResultAndUndoTakesItBack()
        {
            table.AddModel("bracket.SLDPRT", "Mass", "1,5", "Price", "");

            // Mass "1,5" times 2 gives 3, and & joins it with " EUR" to make "3 EUR". The comma is
            // read as a decimal separator here.
            AutomaticFillResult result = ApplyCellFormula(0, "Price", "=[Mass]*2 & \" EUR\"");

            Assert.Empty(result.Issues);
            Assert.Equal("3 EUR", table.Value(0, "Price"));
            Assert.Equal("=[Mass]*2 & \" EUR\"", MainTableCellFormulaService.Get(table.Table, AppServices.models_store.GetByIndex(0), table.Column("Price")).Formula);
            // The cell now differs from the row's snapshot, so it counts as changed.
            Assert.True(GridRenderer.IsChangedFromSnapshot(table.Table, AppServices.models_store.GetByIndex(0), table.Column("Price")));

            // Undo brings back the empty Price value. The formula's write therefore went through
            // the edit history.
            MainTableEditService.Undo(table.Table);

            Assert.Equal("", table.Value(0, "Price"));
        }

        [Fact]
        public void PastedBlockStartsAtTheTopLeftOfTheSelection()
        {
            table.AddModel("a.SLDPRT", "Mass", "", "Price", "");
            table.AddModel("b.SLDPRT", "Mass", "", "Price", "");
            int mass = table.Column("Mass"), price = table.Column("Price");
            // Selected from the bottom right up, so the first listed cell is not the top-left one.
            table.Table.SetSelection(new[] { table.Table[price, 1], table.Table[mass, 1], table.Table[price, 0], table.Table[mass, 0] });

            // A tab splits columns and CRLF splits rows. The 2 by 2 block starts at row 0 in the
            // Mass column, whatever order the cells were selected in.
            MainTableEditService.PasteText(table.Table, "1\t2\r\n3\t4");

            Assert.Equal(new[] { "1", "2", "3", "4" }, new[] { table.Value(0, "Mass"), table.Value(0, "Price"), table.Value(1, "Mass"), table.Value(1, "Price") });
        }

        [Fact]
        public void FailingFormulaLeavesTheCellAndReportsTheRow()
        {
            table.AddModel("a.SLDPRT", "Mass", "4", "Price", "old");

            // Division by zero fails for row 0. The issue carries row 0, and Price keeps "old".
            AutomaticFillResult result = ApplyCellFormula(0, "Price", "=[Mass]/0");

            Assert.Equal(0, result.Issues.Single().Row);
            Assert.Equal("old", table.Value(0, "Price"));
            // The validator catches a formula that ends in an operator. Any non-empty text counts
            // as an error message.
            Assert.NotEqual("", MainTableExpressionService.GetValidationError("=[Mass]*"));
        }

        [Fact]
        public void AutomaticFillKeepsValuesUnlessOverwriteIsOn()
        {
            SWModelsData model = table.AddModel("a.SLDPRT", "Mass", "2", "Price", "kept");
            // The rule takes Mass through ref and appends " kg" through suffix. CurrentValue is
            // the text already in the cell.
            var cell = new AutomaticFillCell { Row = 0, Column = table.Column("Price"), Rule = "{ref:\"Mass\"|suffix:\" kg\"}", CurrentValue = "kept", Model = model, OverwriteExisting = false };

            // One cell object is run three times, with one flag changed between runs. The first
            // run skips it because it holds a value. The second run overwrites it with "2 kg". The
            // third run skips it again, because calculation is off even though overwrite is still
            // on.
            AutomaticFillResult skipped = MainTableAutomaticFillService.GetUpdates(new[] { cell }, DateTime.Now, null, null);
            cell.OverwriteExisting = true;
            AutomaticFillResult filled = MainTableAutomaticFillService.GetUpdates(new[] { cell }, DateTime.Now, null, null);
            cell.IsCalculationEnabled = false;
            AutomaticFillResult disabled = MainTableAutomaticFillService.GetUpdates(new[] { cell }, DateTime.Now, null, null);

            Assert.Equal(1, skipped.SkippedCells);
            Assert.Empty(skipped.Updates);
            Assert.Equal("2 kg", filled.Updates.Single().Value);
            Assert.Equal(1, disabled.SkippedCells);
        }

        [Fact]
        public void PositionsCountFilesNotConfigurations()
        {
            SWModelsData first = table.AddModel("a.SLDPRT");
            SWModelsData second = table.AddModel("b.SLDPRT");
            // The clone has another configuration name but the same file as first, and it takes
            // the third row.
            SWModelsData firstAgain = first.Clone();
            firstAgain.name_config = "Other";
            int column = table.Column("Position");
            var cells = new[] { first, second, firstAgain }.Select((model, row) => new AutomaticFillCell
            {
                Row = row, Column = column, Rule = MainTableAutomaticFillService.PositionRule, Model = model
            });

            List<string> values = MainTableAutomaticFillService.GetUpdates(cells, DateTime.Now, null, null).Updates.Select(update => update.Value).ToList();

            // Positions count distinct files in row order, written four digits wide. The third row
            // is the same file as the first, so it repeats 0001.
            Assert.Equal(new[] { "0001", "0002", "0001" }, values);
        }

        [Fact]
        public void PositionFillNumbersTheSelectedRows()
        {
            table.AddModel("a.SLDPRT");
            table.AddModel("b.SLDPRT");
            table.AddModel("c.SLDPRT");
            // Only rows 0 and 2 are selected, so row 1 should stay empty after the fill.
            AppServices.SelectMainTableRows(MainTableSelectionMode.Rows, new[] { 0, 2 }, false);

            MainTableFillResult result = AppServices.FillMainTablePositions();

            Assert.True(result.IsApplied);
            Assert.Equal(2, result.UpdatedCells);
            // Numbering runs over the selected rows only, which gives 0001, a blank and 0002.
            Assert.Equal(new[] { "0001", "", "0002" }, new[] { 0, 1, 2 }.Select(row => table.Value(row, "Position")));
            Assert.False(AppServices.FillMainTableDate().IsApplied);
        }

        [Fact]
        public void ReadOnlyColumnsAreNotWritten()
        {
            table.AddModel("a.SLDPRT");

            // Neither update can be written: the path column is read-only, and row 5 does not
            // exist in a one-row table. Both come back as skipped, and nothing is written.
            var result = AppServices.SetTableValues(new[] { new CellUpdate(0, AppServices.columns.path, "D:\\"), new CellUpdate(5, table.Column("Price"), "1") });

            Assert.Equal(0, result.UpdatedCells);
            Assert.Equal(2, result.Skipped.Count);
            // File_path still holds the folder the fixture gave the model.
            Assert.Equal(@"C:\models", table.Value(0, "File_path"));
        }

        [Fact]
        public void SameValueCheckMarksRepeatedValues()
        {
            table.AddModel("a.SLDPRT", "Price", "10");
            table.AddModel("b.SLDPRT", "Price", "10");
            table.AddModel("c.SLDPRT", "Price", "11");
            // The flag is static, so the test turns it off again at the end.
            AppServices.IsSameValueCheckEnabled = true;

            AppServices.UpdateSameValueDuplicateMarks(-1);

            int column = table.Column("Price");
            // Rows 0 and 1 both hold 10, so both are marked. Row 2 holds 11, which is unique.
            Assert.True(GridRenderer.IsDuplicateCell(0, column));
            Assert.True(GridRenderer.IsDuplicateCell(1, column));
            Assert.False(GridRenderer.IsDuplicateCell(2, column));
            AppServices.IsSameValueCheckEnabled = false;
            // The check is turned off and the marks are refreshed before the test ends, so the
            // shared flag is not left on.
            AppServices.UpdateSameValueDuplicateMarks(-1);
        }
    }
}
