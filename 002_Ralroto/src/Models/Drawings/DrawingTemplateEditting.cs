/*
 * Plain data shapes for editing a drawing template. One request describes a segment to add,
 * another describes a note to create or change, and a report describes what an edit touched. The
 * report carries sheet and document details, counts, save state, warnings, and snapshots of the
 * affected segments and notes. A report can also hold further reports in Steps, so a single result
 * can nest per-step results. The only behaviour is default initialisation of the lists and of
 * NoteId.
 */
using System;
using System.Collections.Generic;

namespace ralroto.Models.Drawings
{
    /// <summary>
    /// Holds both endpoint coordinates and centre/radius coordinates. All of them are non-nullable
    /// doubles, so any that a request leaves unused stay at 0.
    /// </summary>
    internal sealed class DrawingTemplateLineRequest
    {
        public string Type { get; set; }
        public double X1Mm { get; set; }
        public double Y1Mm { get; set; }
        public double X2Mm { get; set; }
        public double Y2Mm { get; set; }
        public double CenterXMm { get; set; }
        public double CenterYMm { get; set; }
        public double RadiusMm { get; set; }
        public string Direction { get; set; }
        public bool Construction { get; set; }
        public string Layer { get; set; }
    }

    /// <summary>
    /// Nullable members here default to null, so a caller can tell which attributes a request
    /// supplies.
    /// </summary>
    internal sealed class DrawingTemplateNoteRequest
    {
        public string Name { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// HasText is kept separate from Text, so a request can flag empty or null text as given.
        /// </summary>
        public bool HasText { get; set; }
        public double? XMm { get; set; }
        public double? YMm { get; set; }
        public double? HeightMm { get; set; }
        public double? WidthMm { get; set; }
        public bool? WordWrap { get; set; }
        public double? AngleDegrees { get; set; }
        public string FontName { get; set; }
        public bool? Bold { get; set; }
        public bool? Italic { get; set; }
        public bool? Underline { get; set; }
        public string HorizontalJustification { get; set; }
        public string VerticalJustification { get; set; }
        public bool? LockPosition { get; set; }
        public string Layer { get; set; }
        /// <summary>
        /// NoteId is the only string here that starts empty. The other string properties start as
        /// null.
        /// </summary>
        public string NoteId { get; set; } = "";
    }

    internal sealed class DrawingTemplateEditReport
    {
        /// <summary>
        /// Steps is initialised inline and the other three lists are created here, so all four
        /// lists exist as soon as the object is constructed. Their setters are private or absent,
        /// so callers add to these lists rather than replacing them.
        /// </summary>
        public DrawingTemplateEditReport()
        {
            Segments = new List<DrawingTemplateSegmentInfo>();
            Notes = new List<DrawingTemplateNoteInfo>();
            Warnings = new List<string>();
        }

        /// <summary>
        /// Nested reports of this same type. Each step can carry its own counts, segments, notes
        /// and warnings.
        /// </summary>
        public List<DrawingTemplateEditReport> Steps { get; } = new List<DrawingTemplateEditReport>();
        public string Action { get; set; }
        public string Target { get; set; }
        public string DocumentName { get; set; }
        public string DocumentPath { get; set; }
        public string SourcePath { get; set; }
        public bool WasOpenedByTool { get; set; }
        public bool SessionOpen { get; set; }
        public bool PendingChanges { get; set; }
        public string SheetName { get; set; }
        public string SheetFormatName { get; set; }
        public string TemplateName { get; set; }
        public double SheetWidthMm { get; set; }
        public double SheetHeightMm { get; set; }
        /// <summary>
        /// ChangedCount and MatchedCount are kept apart, so a report can show how many items
        /// matched and how many of those were actually changed.
        /// </summary>
        public int ChangedCount { get; set; }
        public int MatchedCount { get; set; }
        public bool IsTruncated { get; set; }
        public bool IsSaved { get; set; }
        public string SavedPath { get; set; }
        public List<DrawingTemplateSegmentInfo> Segments { get; private set; }
        public List<DrawingTemplateNoteInfo> Notes { get; private set; }
        public List<string> Warnings { get; private set; }
    }

    /// <summary>
    /// Unlike the line request, the coordinates here are nullable, so a snapshot can leave out
    /// coordinates that do not apply to a segment. LengthMm is always a number.
    /// </summary>
    internal sealed class DrawingTemplateSegmentInfo
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Layer { get; set; }
        public bool Construction { get; set; }
        public double LengthMm { get; set; }
        public double? X1Mm { get; set; }
        public double? Y1Mm { get; set; }
        public double? X2Mm { get; set; }
        public double? Y2Mm { get; set; }
        public double? CenterXMm { get; set; }
        public double? CenterYMm { get; set; }
        public double? RadiusMm { get; set; }
    }

    /// <summary>
    /// Position, height and angle are plain numbers. Width and word wrap are nullable, so a note
    /// snapshot can leave them unset.
    /// </summary>
    internal sealed class DrawingTemplateNoteInfo
    {
        public string NoteId { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string LinkedText { get; set; }
        public string Layer { get; set; }
        public double XMm { get; set; }
        public double YMm { get; set; }
        public double HeightMm { get; set; }
        public double? WidthMm { get; set; }
        public bool? WordWrap { get; set; }
        public double AngleDegrees { get; set; }
        public string FontName { get; set; }
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool LockPosition { get; set; }
    }
}
