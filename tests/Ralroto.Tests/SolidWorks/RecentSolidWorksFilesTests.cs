/*
 * Checks that GetRecentFileEntries, with its flag false, returns every recent path, parts and
 * assemblies alike, in the given order.
 */
using System.Linq;
using ralroto.Services.SolidWorks;
using Xunit;

namespace Ralroto.Tests.SolidWorks
{
    public sealed class RecentSolidWorksFilesTests
    {
        [Fact]
        public void EveryRecentModelIsOffered()
        {
            // SolidWorks lists the recent files one path a position.
            string[] recent = { @"C:\p\frame.SLDASM", @"C:\p\plate.SLDPRT", @"C:\p\bolt.SLDPRT", @"C:\p\base.SLDASM" };

            // Comparing the sequences checks both count and order.
            Assert.Equal(recent, SolidWorksFileSelectionService.GetRecentFileEntries(recent, false).Select(file => file.FilePath));
        }
    }
}
