/*
 * Checks the rename validation and the rename plan built from typed names, on rows that point into
 * a new temporary folder for each test. Row builds a candidate whose second number is the row
 * index plus one, and the formatted messages show that number, so index 0 appears as "Row 1".
 * Check runs the validation service over the rows and returns its issues. The tests that expect a
 * plan first assert that there are no issues, then pass the same rows to the plan builder. The
 * constructor creates the folder and Dispose deletes it with its contents, so files written by one
 * test do not reach another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ralroto.Models.Files;
using ralroto.Services.Files;
using Xunit;

namespace Ralroto.Tests.MainTable
{
    /// <summary>The checks the main window runs on typed file names before it renames files.</summary>
    public sealed class FileRenameRulesTests : IDisposable
    {
        /// <summary>
        /// The GUID in the folder name stops repeated or parallel runs from sharing files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralroto-rename-" + Guid.NewGuid().ToString("N"));

        public FileRenameRulesTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// newName has no extension, and the plan adds the original's extension to it: original
        /// bracket.SLDPRT with new name bracket-2 becomes bracket-2.SLDPRT.
        /// </summary>
        private FileRenameCandidate Row(int row, string original, string newName, bool selected = true)
        {
            return new FileRenameCandidate(row, row + 1, folder, original, newName, selected);
        }

        private static List<FileRenameIssue> Check(params FileRenameCandidate[] rows)
        {
            return new FileRenameValidationService().GetIssues(rows);
        }

        [Fact]
        public void RenamePlanMovesModelAndDrawingOncePerFile()
        {
            // Two configurations of one part, both renamed, and an unselected row.
            var rows = new[] { Row(0, "bracket.SLDPRT", "bracket-2"), Row(1, "bracket.SLDPRT", "bracket-2"), Row(2, "plate.SLDPRT", "plate-9", false) };

            Assert.Empty(Check(rows));
            FileRenamePlan plan = FileRenamePlanBuilder.GetPlan(rows);

            // Only the two selected rows are counted. The unselected plate row produces no pair.
            Assert.Equal(2, plan.SelectedRowCount);
            Assert.True(plan.HasChanges);
            // Both configuration rows name the same file, so the plan holds one file pair, not
            // two.
            Assert.Equal(new[] { Path.Combine(folder, "bracket.SLDPRT"), Path.Combine(folder, "bracket-2.SLDPRT") }, plan.FileNamePairs.Single());
            // The drawing with the same base name in the same folder is renamed along with the
            // part, from bracket.SLDDRW to bracket-2.SLDDRW, although no row names it.
            Assert.Equal(new[] { Path.Combine(folder, "bracket.SLDDRW"), Path.Combine(folder, "bracket-2.SLDDRW") }, plan.DrawingPairs.Single());
            Assert.Equal(new[] { folder }, plan.Directories);
        }

        [Theory]
        [InlineData("  ", "EmptyName")]
        [InlineData("a:b", "ForbiddenCharacters")]
        [InlineData("com1", "ReservedName")]
        [InlineData("name.", "EdgeCharacters")]
        public void BadNamesBlock(string name, string kind)
        {
            // Each bad name gives exactly one issue, whose kind name matches the inline data. All
            // four of these kinds are blocking.
            FileRenameIssue issue = Check(Row(0, "part.SLDPRT", name)).Single();

            Assert.Equal(kind, issue.Kind.ToString());
            Assert.True(issue.IsBlocking);
            Assert.StartsWith("Row 1: ", FileRenameIssueFormatter.GetMessage(issue));
        }

        [Fact]
        public void RowsOfOneFileMustAgree()
        {
            // Two selected rows of part.SLDPRT ask for a and for b. This gives one issue, with the
            // second row as OtherRow: index 1, shown in the message as "Rows 1 and 2".
            FileRenameIssue issue = Check(Row(0, "part.SLDPRT", "a"), Row(1, "part.SLDPRT", "b")).Single();

            Assert.Equal(FileRenameIssueKind.SameFileDifferentNames, issue.Kind);
            Assert.Equal(1, issue.OtherRow.RowIndex);
            Assert.StartsWith("Rows 1 and 2: ", FileRenameIssueFormatter.GetMessage(issue));
        }

        [Fact]
        public void TwoFilesCannotTakeOneName()
        {
            // The names c and C collide, so the name comparison ignores case.
            FileRenameIssue issue = Check(Row(0, "a.SLDPRT", "c"), Row(1, "b.SLDPRT", "C")).Single();

            Assert.Equal(FileRenameIssueKind.DifferentFilesSameName, issue.Kind);
            Assert.True(issue.IsBlocking);
        }

        [Fact]
        public void PartAndAssemblyOfOneNameOnlyWarn()
        {
            // The unselected assembly keeps its name, which the part now takes.
            FileRenameIssue issue = Check(Row(0, "a.SLDPRT", "top"), Row(1, "top.SLDASM", "top", false)).Single();

            Assert.Equal(FileRenameIssueKind.SameAssemblyAndPartName, issue.Kind);
            Assert.False(issue.IsBlocking);
        }

        [Fact]
        public void ExistingFileBlocksUnlessItIsRenamedAway()
        {
            // An empty file named b.SLDPRT in the folder is enough to trigger the existence check.
            File.WriteAllText(Path.Combine(folder, "b.SLDPRT"), "");

            Assert.Equal(FileRenameIssueKind.TargetFileExists, Check(Row(0, "a.SLDPRT", "b")).Single().Kind);
            // Renaming b to c in the same batch frees the name b. The check therefore takes the
            // other rows' renames into account and does not look only at the disk.
            Assert.Empty(Check(Row(0, "a.SLDPRT", "b"), Row(1, "b.SLDPRT", "c")));
        }

        [Fact]
        public void UnchangedNamesGiveNoPlan()
        {
            // One selected row keeps its own name, and one unselected row would change. Together
            // they give no issues and no changes.
            var rows = new[] { Row(0, "a.SLDPRT", "a"), Row(1, "b.SLDPRT", "x", false) };

            Assert.Empty(Check(rows));
            Assert.False(FileRenamePlanBuilder.GetPlan(rows).HasChanges);
        }
    }
}
