/*
 * Runs the file services on a temporary tree of a.txt, sub/b.txt and sub/deep/c.doc. It covers
 * listing, move and rename, checking selected paths against a scan snapshot, and zip extraction.
 * Each test builds on the tree the constructor writes, and Dispose deletes the whole folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using ralroto.Models.FileExplorer;
using ralroto.Models.Files;
using ralroto.Services.FileExplorer;
using ralroto.Services.Files;
using Xunit;

namespace Ralroto.Tests.FileExplorer
{
    public sealed class FileExplorerFilesTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralroto-files-" + Guid.NewGuid().ToString("N"));

        public FileExplorerFilesTests()
        {
            Directory.CreateDirectory(Path.Combine(folder, "sub", "deep"));
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            File.WriteAllText(Path.Combine(folder, "sub", "b.txt"), "b");
            File.WriteAllText(Path.Combine(folder, "sub", "deep", "c.doc"), "c");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void ListingFollowsSubfoldersFiltersByMaskAndStopsAtTheLimit()
        {
            var browse = new FileSystemBrowseService();

            // A recursive listing with *.txt finds a.txt and sub/b.txt but not c.doc. A limit of 0
            // sets no cap, so nothing is cut.
            FileSystemListResult all = browse.GetEntries(folder, true, "*.txt", 0);
            // An empty mask matches every entry, and with a limit of 2 the result is cut and
            // marked as truncated.
            FileSystemListResult cut = browse.GetEntries(folder, true, "", 2);

            Assert.True(all.IsSuccess);
            Assert.Equal(new[] { "a.txt", "b.txt" }, all.Entries.Select(entry => entry.Name).OrderBy(name => name));
            Assert.False(all.WasTruncated);
            Assert.Equal(2, cut.Entries.Count);
            Assert.True(cut.WasTruncated);
            // A mask with a parent step is refused, and so is a folder that does not exist.
            Assert.False(browse.GetEntries(folder, false, "../*", 0).IsSuccess);
            Assert.False(browse.GetEntries(Path.Combine(folder, "none"), false, "*", 0).IsSuccess);
        }

        [Fact]
        public void ChangesKeepToTheirFoldersAndNeverOverwriteOnRename()
        {
            var change = new FileSystemChangeService();
            string sub = Path.Combine(folder, "sub");

            // Moving sub into its own child sub/deep is refused. The result list holds one item
            // per source.
            FileSystemItemResult intoItself = change.Move(new List<string> { sub }, Path.Combine(sub, "deep"), true)[0];
            // The renames come in this order because only the last one may move a.txt. "sub"
            // already names a folder there and "x/y.txt" holds a separator, so both are refused.
            FileSystemItemResult onExisting = change.Rename(Path.Combine(folder, "a.txt"), "sub");
            FileSystemItemResult badName = change.Rename(Path.Combine(folder, "a.txt"), "x/y.txt");
            FileSystemItemResult renamed = change.Rename(Path.Combine(folder, "a.txt"), "d.txt");

            Assert.False(intoItself.IsCompleted);
            Assert.False(onExisting.IsCompleted);
            Assert.False(badName.IsCompleted);
            Assert.True(renamed.IsCompleted);
            Assert.True(File.Exists(Path.Combine(folder, "d.txt")));
        }

        [Fact]
        public void SelectionOutsideTheScanOrThroughALinkIsRefused()
        {
            string link = Path.Combine(folder, "link.txt");
            // The outside file sits next to the folder with a name that begins with the folder's
            // path, and the snapshot lists it too. Being listed is not enough to pass the check.
            string outside = folder + ".outside";
            File.WriteAllText(outside, "o");
            // ln -s creates the symbolic link inside the folder, so this test needs a system with
            // ln.
            System.Diagnostics.Process.Start("ln", "-s \"" + outside + "\" \"" + link + "\"").WaitForExit();
            var snapshot = new FileGraphSnapshot { RootPath = folder };
            foreach (string path in new[] { Path.Combine(folder, "a.txt"), link, outside })
                snapshot.Files.Add(new FileGraphFile { Path = path });
            var files = new FileExplorerFileService();

            try
            {
                Assert.Single(files.GetValidatedPaths(snapshot, new[] { Path.Combine(folder, "a.txt") }));
                // The outside file fails with InvalidOperationException even though the snapshot
                // lists it. The link lies inside the folder yet fails with IOException.
                Assert.Throws<InvalidOperationException>(() => files.GetValidatedPaths(snapshot, new[] { outside }));
                Assert.Throws<IOException>(() => files.GetValidatedPaths(snapshot, new[] { link }));
            }
            finally
            {
                // The outside file lies beyond the folder, so Dispose would not remove it. The
                // link is removed along with the folder.
                File.Delete(outside);
            }
        }

        [Fact]
        public void ArchiveEntriesThatLeaveTheDestinationAreSkipped()
        {
            string archive = Path.Combine(folder, "pack.zip");
            using (ZipArchive zip = ZipFile.Open(archive, ZipArchiveMode.Create))
            {
                zip.CreateEntryFromFile(Path.Combine(folder, "a.txt"), "in/a.txt");
                // An entry name with a parent step would land at folder/escape.txt, outside the
                // out folder.
                zip.CreateEntryFromFile(Path.Combine(folder, "a.txt"), "../escape.txt");
            }

            FileSystemExtractResult result = new FileSystemArchiveService().Extract(archive, Path.Combine(folder, "out"), false);

            // The extraction still succeeds: the good entry is written and the other one is
            // reported under Skipped.
            Assert.True(result.IsSuccess);
            Assert.Single(result.Files);
            Assert.Equal("../escape.txt", Assert.Single(result.Skipped).Path);
            Assert.False(File.Exists(Path.Combine(folder, "escape.txt")));
        }
    }
}
