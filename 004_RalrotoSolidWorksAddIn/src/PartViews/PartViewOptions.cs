/*
 * Holds a validated label template with line breaks normalised, and whether borders are drawn.
 */
using System;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    internal sealed class PartViewOptions
    {
        public PartViewOptions(string labelTemplate, bool drawBorders)
        {
            if (string.IsNullOrWhiteSpace(labelTemplate) || labelTemplate.IndexOf('\0') >= 0)
            {
                throw new ArgumentException("[PARTOPT-002] Enter a valid view label template.");
            }
            // CRLF, lone CR and lone LF all become Environment.NewLine, so "a\rb\r\nc" gives three
            // lines.
            var normalized = labelTemplate.Replace("\r\n", "\n").Replace('\r', '\n');
            LabelTemplate = normalized.Replace("\n", Environment.NewLine);
            DrawBorders = drawBorders;
        }

        public string LabelTemplate { get; }
        public bool DrawBorders { get; }
        public string GetLabelText() { return LabelTemplate; }

        public static string GetDefaultLabelTemplate()
        {
            // Uses the same reference forms GetReference builds for the ViewModel and Drawing
            // kinds.
            return "$PRPVIEW:\"SW-File Name\"" + Environment.NewLine + "Scale $PRP:\"SW-View Scale\"";
        }
    }
}
