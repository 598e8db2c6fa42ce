/*
 * Builds batch drawing-template requests from dictionaries, shaped as a tool call would give them.
 * It checks what TryCreate accepts, what it passes down to nested actions and what it refuses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ralroto.Models.Drawings;
using Xunit;

namespace Ralroto.Tests.Drawings
{
    public sealed class DrawingTemplateRequestTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets a unique .slddrt path. The constructor creates the file empty so
        /// that file_path names an existing file.
        /// </summary>
        private readonly string path = Path.Combine(Path.GetTempPath(), "ralroto-template-" + Guid.NewGuid().ToString("N") + ".slddrt");

        public DrawingTemplateRequestTests()
        {
            File.WriteAllText(path, "");
        }

        public void Dispose()
        {
            File.Delete(path);
        }

        /// <summary>
        /// Wraps the given actions in a batch for path and Sheet1. The nested actions set neither
        /// value, so the request has to pass them down.
        /// </summary>
        private Dictionary<string, object> Batch(params object[] actions)
        {
            return new Dictionary<string, object>
            {
                { "action", "batch" },
                { "file_path", path },
                { "sheet_name", "Sheet1" },
                { "actions", actions }
            };
        }

        [Fact]
        public void BatchActionsInheritTheSheetAndKeepTheirLines()
        {
            var line = new Dictionary<string, object> { { "x1_mm", 0 }, { "y1_mm", 0 }, { "x2_mm", 10 }, { "y2_mm", 0 } };
            var addLines = new Dictionary<string, object> { { "action", "add_lines" }, { "lines", new object[] { line } } };

            Assert.True(DrawingTemplateRequest.TryCreate(Batch(addLines), out DrawingTemplateRequest request, out string error), error);

            DrawingTemplateRequest nested = request.Actions.Single();
            Assert.Equal(DrawingTemplateAction.AddLines, nested.Action);
            Assert.Equal("Sheet1", nested.SheetName);
            // The line dictionary gives no type, and it comes back as "line".
            Assert.Equal("line", nested.Lines.Single().Type);
            Assert.Contains(path, request.GetAccessPaths());
        }

        [Fact]
        public void BatchRejectsNestedSessionsAndDegenerateLines()
        {
            var close = new Dictionary<string, object> { { "action", "close" } };
            // A nested close is refused with code DRAWTPLREQ-002, so a batch cannot hold a session
            // action of its own.
            Assert.False(DrawingTemplateRequest.TryCreate(Batch(close), out _, out string error));
            Assert.Contains("DRAWTPLREQ-002", error);

            // Both ends at (5, 5) make a zero-length line, which is refused.
            var point = new Dictionary<string, object> { { "x1_mm", 5 }, { "y1_mm", 5 }, { "x2_mm", 5 }, { "y2_mm", 5 } };
            var addLines = new Dictionary<string, object> { { "action", "add_lines" }, { "lines", new object[] { point } } };
            Assert.False(DrawingTemplateRequest.TryCreate(Batch(addLines), out _, out error));
            Assert.Contains("two different points", error);
        }
    }
}
