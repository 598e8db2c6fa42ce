/*
 * Tests the attachment rules applied around an upload. They cover the order of checks on a chosen
 * file, storage warnings, the fallback error text, size formatting, file-name cleaning, thumbnail
 * scaling and which file types get a thumbnail.
 */
using System;
using System.Linq;
using ralroto.Models.TaskPlanner;
using ralroto.Services.TaskPlanner;
using Xunit;

namespace Ralroto.Tests.TaskPlanner
{
    public sealed class MessageAttachmentRulesTests
    {
        [Fact]
        public void AttachmentIsCheckedForTypeThenSizeThenFreeStorage()
        {
            // 900 of 1000 bytes are used, leaving 100 free, and one file may be at most 500 bytes.
            var storage = new TaskPlannerStorage { QuotaBytes = 1000, UsedBytes = 900, AvailableBytes = 100, MaxAttachmentBytes = 500 };

            // A 100-byte file exactly fills the free space and passes, with code left null. The
            // upper-case extension is accepted.
            Assert.Null(MessageAttachmentRules.GetFileProblem("part.SLDPRT", 100, storage, out string code));
            Assert.Null(code);
            // Even at 1 byte "setup.EXE" is refused for its type, so the type is checked first and
            // without regard to case.
            Assert.NotNull(MessageAttachmentRules.GetFileProblem("setup.EXE", 1, storage, out code));
            Assert.Equal(TaskPlannerCodes.ErrorAttachmentTypeForbidden, code);
            // 501 bytes exceeds both the 500-byte limit and the free space, yet the code is
            // TooLarge, so the size check comes before the quota check.
            Assert.NotNull(MessageAttachmentRules.GetFileProblem("big.pdf", 501, storage, out code));
            Assert.Equal(TaskPlannerCodes.ErrorAttachmentTooLarge, code);
            // 101 bytes is within the file limit but over the 100 free bytes.
            Assert.NotNull(MessageAttachmentRules.GetFileProblem("big.pdf", 101, storage, out code));
            Assert.Equal(TaskPlannerCodes.ErrorStorageQuotaExceeded, code);
            // At 90% used, storage counts as almost full but not full while bytes remain.
            Assert.True(MessageAttachmentRules.IsStorageAlmostFull(storage));
            Assert.False(MessageAttachmentRules.IsStorageFull(storage));
        }

        [Fact]
        public void UploadErrorOfAnUnknownCodeIsTheServersMessage()
        {
            string unknown = MessageAttachmentRules.GetUploadErrorText("SOMETHING_ELSE", "Server said no.", null);

            Assert.Equal("Server said no.", unknown);
        }

        [Fact]
        public void SizesNamesAndThumbnailsFollowTheirLimits()
        {
            Assert.Equal("512 B", MessageAttachmentRules.FormatSize(512));
            // The expected text is built with ToString, so the decimal separator follows the
            // current culture. 1536 / 1024 = 1.5.
            Assert.Equal((1.5).ToString("0.#") + " KB", MessageAttachmentRules.FormatSize(1536));
            // A name made only of dots becomes "file", and a path separator becomes an underscore.
            Assert.Equal("file", MessageAttachmentRules.GetSafeFileName(".."));
            Assert.Equal("a_b.txt", MessageAttachmentRules.GetSafeFileName("a/b.txt"));
            // A 2000×1000 image scaled into a 512 box keeps its 2:1 shape. A smaller image is not
            // enlarged, and a zero side gives (0, 0).
            Assert.Equal((512, 256), MessageAttachmentRules.GetScaledSize(2000, 1000, 512, 512));
            Assert.Equal((100, 50), MessageAttachmentRules.GetScaledSize(100, 50, 512, 512));
            Assert.Equal((0, 0), MessageAttachmentRules.GetScaledSize(0, 50, 512, 512));
            Assert.True(MessageAttachmentRules.CanCreateThumbnail("photo.JPG"));
            Assert.False(MessageAttachmentRules.CanCreateThumbnail("drawing.slddrw"));
        }
    }
}
