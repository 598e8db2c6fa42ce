/*
 * Tests packaging a project folder into a zip. ProjectPackageFileCollector turns a list of model
 * paths into a ProjectPackagePlan, and ProjectPackageArchiveWriter writes that plan to the archive
 * path it holds. Each test instance gets its own temporary folder with a sub folder, created by
 * the constructor and deleted by Dispose. xUnit makes a new instance for each test, so the tests
 * never share files. Touch writes each file with its own file name as its content, which lets an
 * archive entry be traced back to the file it came from.
 */
extern alias addin;

using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using addin::Ralroto.SolidWorksAddIn.ProjectPackaging;
using SolidWorks.Interop.sldworks;
using Xunit;

namespace Ralroto.Tests.AddIn004
{
    /// <summary>
    /// The packaging plan on a project folder, and the archive written from it and read back.
    /// </summary>
    public sealed class ProjectPackageTests : IDisposable
    {
        /// <summary>
        /// The 32-digit GUID in N format gives each instance a folder name that no other run uses.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralroto-package-" + Guid.NewGuid().ToString("N"));

        public ProjectPackageTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void PackageHoldsTheModelsAndTheirSameNameFilesUnderTheirFolders()
        {
            string assembly = Touch("machine.SLDASM");
            string part = Touch(Path.Combine("sub", "plate.SLDPRT"));
            Touch(Path.Combine("sub", "plate.pdf"));
            Touch("notes.txt");
            string missing = Path.Combine(folder, "lost.SLDPRT");
            string archive = Path.Combine(folder, "machine.zip");
            var notes = new List<string>();

            // The input repeats part and names a file that does not exist. The expected entries
            // show the duplicate packed once, plate.pdf added because it shares plate's base name,
            // and notes.txt left out because it matches no model.
            ProjectPackagePlan plan = CreateCollector().CreatePlan(
                folder, archive, new[] { assembly, part, missing, part }, ProjectPackageMode.IncludeMatchingFiles, notes);
            // With false, an existing archive is not replaced; none exists yet in this test.
            new ProjectPackageArchiveWriter().CreateArchive(plan, false);

            using (ZipArchive zip = ZipFile.OpenRead(archive))
            {
                // Entry names are relative to the project folder and use forward slashes, so
                // sub/plate.SLDPRT keeps its folder.
                Assert.Equal(new[] { "machine.SLDASM", "sub/plate.SLDPRT", "sub/plate.pdf" }, zip.Entries.Select(entry => entry.FullName));
                using (var reader = new StreamReader(zip.GetEntry("sub/plate.SLDPRT").Open()))
                {
                    Assert.Equal("plate.SLDPRT", reader.ReadToEnd());
                }
            }

            // The missing model is reported through notes, not as an exception, and the archive is
            // still written without it.
            Assert.Equal(new[] { "Missing file, not packed: " + missing }, notes);
        }

        [Fact]
        public void EntireFolderLeavesTheArchiveOutAndAnExistingArchiveIsKeptUnlessReplaced()
        {
            string assembly = Touch("machine.SLDASM");
            Touch("notes.txt");
            // The archive is created beforehand inside the folder being packed, so EntireFolder
            // has to skip it and the writer meets an existing file.
            string archive = Touch("machine.zip");

            ProjectPackagePlan plan = CreateCollector().CreatePlan(
                folder, archive, new[] { assembly }, ProjectPackageMode.EntireFolder, new List<string>());

            // The plan holds every file of the folder except machine.zip, even though the archive
            // lies in that folder.
            Assert.Equal(new[] { assembly, Path.Combine(folder, "notes.txt") }, plan.Files);
            // With replace false, the writer refuses the existing archive with PACKZIP-001, and
            // the next assert shows that its content is untouched.
            var exception = Assert.Throws<ProjectPackageException>(() => new ProjectPackageArchiveWriter().CreateArchive(plan, false));
            Assert.StartsWith("[PACKZIP-001]", exception.Message);
            Assert.Equal("machine.zip", File.ReadAllText(archive));
            // With true the archive is replaced; its two entries are the planned files, so the old
            // zip was not packed into itself.
            new ProjectPackageArchiveWriter().CreateArchive(plan, true);
            using (ZipArchive zip = ZipFile.OpenRead(archive))
            {
                Assert.Equal(2, zip.Entries.Count);
            }
        }

        private static ProjectPackageFileCollector CreateCollector()
        {
            return new ProjectPackageFileCollector(new SolidWorksDependencyReader(new StandInSldWorks()), new ProjectFileSearch());
        }

        private string Touch(string name)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, Path.GetFileName(name));
            return path;
        }
    }
}
