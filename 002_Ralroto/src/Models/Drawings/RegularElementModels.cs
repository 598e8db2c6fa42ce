/*
 * Working types for finding and inserting regular elements. They cover one candidate found on a
 * drawing, the candidates and any error text gathered from a source drawing, and the outcome of
 * one insertion.
 */
using System.Collections.Generic;

namespace ralroto.Models.Drawings
{
    internal sealed class RegularElementCandidate
    {
        /// <summary>
        /// ViewName and TemporaryTemplatePath start empty; Element stays null until set.
        /// </summary>
        public RegularElementCandidate()
        {
            ViewName = "";
            TemporaryTemplatePath = "";
        }

        public RegularElement Element { get; set; }
        public string ViewName { get; set; }
        public bool IsAttached { get; set; }
        public string TemporaryTemplatePath { get; set; }
        public double PositionXMm { get; set; }
        public double PositionYMm { get; set; }
    }

    internal sealed class RegularElementSource
    {
        /// <summary>
        /// DrawingPath and Error start empty, and Candidates is created once with a private setter,
        /// so results are added to it rather than assigned.
        /// </summary>
        public RegularElementSource()
        {
            DrawingPath = "";
            Error = "";
            Candidates = new List<RegularElementCandidate>();
        }

        public string DrawingPath { get; set; }
        public string Error { get; set; }
        public List<RegularElementCandidate> Candidates { get; private set; }
    }

    internal sealed class RegularElementInsertResult
    {
        public string DrawingPath { get; set; }
        public string SheetName { get; set; }
        public string ElementName { get; set; }
        public RegularElementInsertStatus Status { get; set; }
        public string Message { get; set; }
    }
}
