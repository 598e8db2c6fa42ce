/*
 * Calls the add-in's pure computations the way its commands do, without SOLIDWORKS. The covered
 * jobs are thread sizing and profiles, assembly tree order, project file move plans, view
 * placement on a sheet, BOM picture names and plans, image trimming, cut map cells, line chains,
 * rectangle detection, and the request files handed to the desktop. Each test gets a new temporary
 * folder that Dispose deletes; the private helpers at the end build inputs and read plans.
 */
extern alias addin;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using addin::Ralroto.ProjectOrganization;
using addin::Ralroto.SolidWorksAddIn;
using addin::Ralroto.SolidWorksAddIn.BomPreview;
using addin::Ralroto.SolidWorksAddIn.LineChain;
using addin::Ralroto.SolidWorksAddIn.PartViews;
using addin::Ralroto.SolidWorksAddIn.Threads;
using addin::Ralroto.SolidWorksAddIn.TreeOrganizer;
using Xunit;

namespace Ralroto.Tests.AddIn004
{
    /// <summary>
    /// What the add-in's jobs compute without SOLIDWORKS, called the way the commands call it.
    /// </summary>
    public sealed class AddInComputationTests : IDisposable
    {
        /// <summary>
        /// A new instance per test gives each test its own folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralroto-addin-" + Guid.NewGuid().ToString("N"));

        public AddInComputationTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ThreadFormPicksTheMetricSizeOfTheEdgeAndItsIsoFit()
        {
            // The thread form's search: an external cut thread on a 10 mm edge.
            ThreadSize best = ThreadCatalog.GetBestSize(ThreadStandardKind.Metric, size => GetExternalCutFit(size, 10.0));

            // GetBestSize tries each metric size through the fit delegate, and for a 10 mm edge it
            // should settle on M10.
            Assert.Equal(10.0, best.MajorDiameter);
            Assert.Equal(ThreadSizeFitVerdict.Good, GetExternalCutFit(best, 10.0).Verdict);
            // An edge 0.5 mm too large still fits but poorly, while one 0.5 mm too small asks for
            // another size.
            Assert.Equal(ThreadSizeFitVerdict.Poor, GetExternalCutFit(best, 10.5).Verdict);
            Assert.Equal(ThreadSizeFitVerdict.ChooseAnother, GetExternalCutFit(best, 9.5).Verdict);
            MetricThreadFit fit = MetricThreadFitTable.GetFit(best, false);
            // 6g is the usual ISO tolerance class for external threads; its first-diameter range
            // must lie below the 10 mm nominal, with minimum under maximum.
            Assert.Equal("6g", fit.ToleranceClass);
            Assert.True(fit.FirstDiameterMaximum < 10.0 && fit.FirstDiameterMinimum < fit.FirstDiameterMaximum);
        }

        [Fact]
        public void ThreadProfileToSweepIsOneClosedContourAndTheThreadIsValid()
        {
            ThreadSize size = ThreadCatalog.GetSizes(ThreadStandardKind.Metric).First(item => item.MajorDiameter == 10.0);
            // Built the same way as in GetExternalCutFit, so the profile matches the one the fit
            // checks use.
            ThreadProfileGeometry profile = ThreadProfileGeometryFactory.Create(size.Profile, size.Pitch, false);
            var parameters = new ThreadParameters(size.Profile, profile, size.Designation, 10.0, 20.0, 0.5,
                false, true, false, false, 0.0, size);

            Assert.True(parameters.IsValid(out ThreadValidationError error), error.ToString());
            List<ThreadContourSegment> contour = parameters.CreateSweptContour();
            // A closed area needs at least three segments.
            Assert.True(contour.Count >= 3);
            for (int index = 0; index < contour.Count; index++)
            {
                ThreadProfilePoint end = contour[index].End;
                // The modulo wraps the last segment back to the first, so the check also proves
                // the contour closes; values must agree to 9 decimal places.
                ThreadProfilePoint next = contour[(index + 1) % contour.Count].Start;
                Assert.Equal(end.AlongAxis, next.AlongAxis, 9);
                Assert.Equal(end.Depth, next.Depth, 9);
            }
        }

        [Fact]
        public void TreeOrderKeepsFoldersAndPutsStandardProductsApart()
        {
            // One name per group, so the natural-name comparer (a Windows library) is not reached.
            AssemblyTreeOrder order = AssemblyTreeOrderPlanner.GetOrder(new[]
            {
                new AssemblyTreeEntry("frame-1", @"C:\p\frame.sldasm", ""),
                new AssemblyTreeEntry("ISO 4762 M6-1", @"C:\p\ISO 4762 M6.sldprt", "fasteners"),
                new AssemblyTreeEntry("pin-1", @"C:\p\pin.sldprt", "kit"),
                new AssemblyTreeEntry("rod-1", @"C:\p\rod.sldprt", "Standard")
            });

            // By the expected lists: the .sldasm goes to subassemblies, the ISO-named part goes to
            // standard products although it sits in a folder, the part in a folder called Standard
            // still counts as a plain part, and pin-1 in "kit" stays in its folder, shows in no
            // list and is counted once.
            Assert.Equal(new[] { "frame-1" }, order.Subassemblies);
            Assert.Equal(new[] { "rod-1" }, order.Parts);
            Assert.Equal(new[] { "ISO 4762 M6-1" }, order.StandardProducts);
            Assert.Equal(1, order.KeptInFoldersCount);
        }

        [Fact]
        public void ProjectPlanMovesPartsStandardsDrawingsAndCompanions()
        {
            string assembly = Touch("machine.SLDASM");
            string plate = Touch("plate.SLDPRT");
            string screw = Touch("ISO 4762 M6.SLDPRT");
            string drawing = Touch("plate.SLDDRW");
            string pdf = Touch("plate.pdf");
            // The drawings map links each drawing path to the set of model paths it references.
            var drawings = new Dictionary<string, HashSet<string>> { { drawing, new HashSet<string> { plate } } };

            // The companion reader finds plate.pdf by the base name of plate and its drawing. The
            // expected moves send it and the drawing after the part into parts, send the ISO part
            // into standard, and leave the assembly where it is.
            ProjectFileMovePlan plan = new ProjectFileOrganizationPlanner().CreatePlan(
                folder, new[] { assembly, plate, screw }, new Dictionary<string, HashSet<string>>(), drawings,
                null, ProjectCompanionFileReader.GetCompanionFiles(new[] { plate, drawing }));

            Assert.True(plan.IsSuccessful, plan.ErrorMessage);
            Assert.Equal(Path.Combine(folder, "parts", "plate.SLDPRT"), Target(plan, plate));
            Assert.Equal(Path.Combine(folder, "standard", "ISO 4762 M6.SLDPRT"), Target(plan, screw));
            Assert.Equal(Path.Combine(folder, "parts", "plate.SLDDRW"), Target(plan, drawing));
            Assert.Equal(Path.Combine(folder, "parts", "plate.pdf"), Target(plan, pdf));
            Assert.Null(Target(plan, assembly));
        }

        [Fact]
        public void ProjectPlanRefusesToOverwriteAFileAtTheDestination()
        {
            string plate = Touch("plate.SLDPRT");
            Directory.CreateDirectory(Path.Combine(folder, "parts"));
            // A file already at plate's destination makes the plan fail with this error code
            // instead of planning an overwrite.
            File.WriteAllText(Path.Combine(folder, "parts", "plate.SLDPRT"), "");

            ProjectFileMovePlan plan = new ProjectFileOrganizationPlanner().CreatePlan(
                folder, new[] { plate }, new Dictionary<string, HashSet<string>>());

            Assert.StartsWith("[PROJORGAN-007]", plan.ErrorMessage);
        }

        [Fact]
        public void PartViewsArePlacedInsideTheSheetWithoutOverlap()
        {
            // An A3 landscape sheet in metres; the footprints are 0.2, 0.1 and 0.15 wide, 0.45 in
            // all, more than the 0.42 width, so they cannot all sit side by side in one row.
            var sheet = new SheetRegion(0, 0, 0.42, 0.297);
            var footprints = new[] { new SheetRegion(0, 0, 0.2, 0.1), new SheetRegion(0, 0, 0.1, 0.1), new SheetRegion(0, 0, 0.15, 0.12) };

            SheetRegion[] placements = PartViewLayoutPlanner.GetPlacements(sheet, new List<SheetRegion>(), footprints);

            Assert.All(placements, placement => Assert.True(placement != null
                && placement.Left >= 0 && placement.Bottom >= 0 && placement.Right <= 0.42 && placement.Top <= 0.297));
            for (int index = 0; index < placements.Length; index++)
            {
                // Equal widths show the views are moved but never scaled.
                Assert.Equal(footprints[index].Width, placements[index].Width, 9);
                for (int other = index + 1; other < placements.Length; other++)
                {
                    // Every pair is checked once, since other starts after index.
                    Assert.False(placements[index].Intersects(placements[other]));
                }
            }
        }

        [Fact]
        public void BomPictureNamesRoundTripAndRefreshKeepsOnlyUnchangedPictures()
        {
            string tableId = BomPictureName.GetTableId("Bill of Materials1");
            List<string> slots = BomPictureName.CreateSlotIds(tableId, new[]
            {
                BomPictureName.CreateRowKey(@"C:\P\Plate.sldprt", "Default", ""),
                BomPictureName.CreateRowKey(@"c:\p\plate.SLDPRT", "Default", "")
            });
            // The two paths differ only in letter case, and the second slot gets the first one's
            // id plus "-1", so they are taken as the same row and told apart by the suffix.
            Assert.Equal(slots[0] + "-1", slots[1]);
            // A name built from a slot and code parses back into both.
            Assert.True(BomPictureName.TryParse(BomPictureName.Create(slots[1], "c7"), out string slot, out string code));
            Assert.Equal(slots[1], slot);
            Assert.Equal("c7", code);

            BomPicturePlan plan = BomPicturePlan.Create(
                new[] { new BomPictureState(slots[0], "c1", "Sheet1"), new BomPictureState(slots[1], "c2", "Sheet1") },
                new[] { new BomPictureState(slots[0], "c1", "SHEET1"), new BomPictureState(slots[1], "old", "Sheet1") });

            // Slot 0 is kept although its sheet is "Sheet1" on one side and "SHEET1" on the other,
            // so sheet names compare without case. Slot 1's code differs ("c2" against "old"), so
            // it is both deleted and created.
            Assert.Equal(new[] { new KeyValuePair<int, int>(0, 0) }, plan.Kept);
            Assert.Equal(new[] { 1 }, plan.Created);
            Assert.Equal(new[] { 1 }, plan.Deleted);
        }

        [Fact]
        public void BomLinePictureKeepsItsLinesOnATransparentBackground()
        {
            string source = Path.Combine(folder, "lines-source.png");
            string target = Path.Combine(folder, "lines.png");
            // A 60 x 40 bitmap cleared to ARGB 0, which is fully transparent, with one opaque grey
            // line at y = 20 from x = 10 to 49.
            using (var drawing = new System.Drawing.Bitmap(60, 40, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (var graphics = System.Drawing.Graphics.FromImage(drawing))
                    graphics.Clear(System.Drawing.Color.FromArgb(0));
                for (int x = 10; x < 50; x++)
                    drawing.SetPixel(x, 20, System.Drawing.Color.FromArgb(64, 64, 64));
                drawing.Save(source, System.Drawing.Imaging.ImageFormat.Png);
            }

            Assert.True(PreviewImageTrimmer.TrySave(source, target, 250, true));

            // The centre pixel of the trimmed image still carries the line's exact opaque grey, so
            // trimming keeps the line centred and does not blend it with the background.
            using (var picture = new System.Drawing.Bitmap(target))
                Assert.Equal(System.Drawing.Color.FromArgb(64, 64, 64).ToArgb(), picture.GetPixel(picture.Width / 2, picture.Height / 2).ToArgb());
        }

        [Fact]
        public void CutMapCellsFillAnA3SheetRowByRowFromTheTop()
        {
            var layout = new CutMapLayout(0.42, 0.297);

            // The expected values fit three columns 0.13 wide and four rows 0.06675 high: 0.39 x
            // 0.267, which is the A3 sheet less a 0.015 margin on each side.
            Assert.Equal(12, layout.CellCount);
            CutMapCell first = layout.GetCell(0);
            CutMapCell fourth = layout.GetCell(3);
            Assert.Equal(0.015 + 0.065, first.CenterX, 9);
            // First cell centre: x = 0.015 + 0.065 = 0.080, and y = 0.297 - 0.015 - 0.033375 =
            // 0.248625, half a row below the top margin.
            Assert.Equal(0.297 - 0.015 - 0.066750 / 2, first.CenterY, 9);
            // Cell 3 shares cell 0's x but sits lower, so each row holds three cells and the next
            // row starts under the first.
            Assert.Equal(first.CenterX, fourth.CenterX, 9);
            Assert.True(fourth.CenterY < first.CenterY);
        }

        [Fact]
        public void LineChainFollowsJoinedLinesOfTheSameTypeAndStopsAtAJunction()
        {
            ChainLink seed = Link(1, 0, 2, 0);
            ChainLink before = Link(0, 0, 1, 0);
            ChainLink after = Link(2, 0, 2, 1);
            ChainLink branchA = Link(2, 1, 3, 1);
            // At (2,1) two links leave the end of after, a junction, so the trace stops there;
            // dashed touches before at (0,0) but has another type, so it is left out.
            ChainLink branchB = Link(2, 1, 2, 2);
            ChainLink dashed = new ChainLink("dashed", new ChainPoint(0, 0), new ChainPoint(-1, 0), "dashed");

            List<ChainLink> chain = LineChainTracer.Trace(new ChainLinkSet(new[] { seed },
                new[] { seed, before, after, branchA, branchB, dashed }));

            // The chain is ordered from end to end, not from the seed outward.
            Assert.Equal(new[] { before, seed, after }, chain);
        }

        [Fact]
        public void NewLinesMakeARectangleOnlyWhenTheirEndsTakeAllFourCorners()
        {
            // The ends of four new lines, two a line, as the rectangle command reads them.
            Assert.True(RectangleOutline.TryCreate(Points(0, 0, 4, 0, 4, 0, 4, 2, 4, 2, 0, 2, 0, 2, 0, 0), out _));
            // A right triangle (top, right side, diagonal drawn twice) leaves the corner 0,0 empty.
            Assert.False(RectangleOutline.TryCreate(Points(0, 2, 4, 2, 4, 2, 4, 0, 4, 0, 0, 2, 0, 2, 4, 0), out _));
        }

        [Fact]
        public void ScreenshotRequestIsHandedToTheDesktopOnceThroughItsFile()
        {
            // The share folder is outside the test folder, so Dispose does not clean it; the
            // request itself must be taken to leave nothing behind.
            string image = Path.Combine(ScreenshotShareRequest.GetShareFolder(), "test.png");
            Assert.True(ScreenshotShareRequest.Save(new ScreenshotShareRequest
            {
                SourceName = "plate.SLDPRT",
                ImagePath = image,
                DraftText = "first line" + Environment.NewLine + "second line"
            }));

            ScreenshotShareRequest taken = ScreenshotShareRequest.Take();

            Assert.Equal(image, taken.ImagePath);
            Assert.Equal("plate.SLDPRT", taken.SourceName);
            // The line break in the draft text survives the round trip through the file.
            Assert.Equal("first line" + Environment.NewLine + "second line", taken.DraftText);
            // The first Take consumes the request, so a second one finds nothing.
            Assert.Null(ScreenshotShareRequest.Take());
        }

        [Fact]
        public void ReplaceRequestIsHandedToTheDesktopOnceThroughItsFile()
        {
            var request = new StandardProductReplaceRequest { AssemblyName = "machine.SLDASM", PartPath = @"C:\p\ISO 4762 M6.sldprt" };
            request.ComponentNames.Add("ISO 4762 M6-1");
            Assert.True(StandardProductReplaceRequest.Save(request));

            StandardProductReplaceRequest taken = StandardProductReplaceRequest.Take();

            Assert.Equal("machine.SLDASM", taken.AssemblyName);
            Assert.Equal(request.PartPath, taken.PartPath);
            Assert.Equal(new[] { "ISO 4762 M6-1" }, taken.ComponentNames);
            // Taking the request also removes it, as with the screenshot request.
            Assert.Null(StandardProductReplaceRequest.Take());
        }

        private static ThreadSizeFit GetExternalCutFit(ThreadSize size, double edgeDiameter)
        {
            ThreadProfileGeometry profile = ThreadProfileGeometryFactory.Create(size.Profile, size.Pitch, false);
            // GetBestSize and the single-size asserts both go through this helper, so they share
            // one fit calculation.
            return ThreadSizeFit.Create(
                ThreadDiameterCalculator.GetBlankDiameter(size, false, true, 1.0), 0, edgeDiameter, profile.Depth, false, true);
        }

        private static SketchCoordinate[] Points(params double[] values)
        {
            // Consecutive values become x, y pairs, so 16 numbers give 8 coordinates.
            return Enumerable.Range(0, values.Length / 2).Select(index => new SketchCoordinate(values[2 * index], values[2 * index + 1])).ToArray();
        }

        private static ChainLink Link(double x1, double y1, double x2, double y2)
        {
            // The id is the start point as "x,y"; every link built here has the type "solid".
            return new ChainLink(x1 + "," + y1, new ChainPoint(x1, y1), new ChainPoint(x2, y2), "solid");
        }

        private static string Target(ProjectFileMovePlan plan, string source)
        {
            // Paths are compared with the planner's own AreSamePath, and a file with no move gives
            // null.
            ProjectFileMove move = plan.Moves.FirstOrDefault(item => ProjectFileOrganizationPlanner.AreSamePath(item.SourcePath, source));
            return move == null ? null : move.DestinationPath;
        }

        private string Touch(string name)
        {
            string path = Path.Combine(folder, name);
            // Each file holds its own name, so no test file is empty.
            File.WriteAllText(path, name);
            return path;
        }
    }
}
