/*
 * Pairs an opened ClosedXML workbook with its backing stream, path, extension, file hash and
 * change flag.
 */
using System;
using ClosedXML.Excel;

namespace ralroto.Services.Excel
{
    /// <summary>An opened ClosedXML workbook and its source file.</summary>
    internal sealed class ExcelClosedXmlDocument : IDisposable
    {
        public XLWorkbook Workbook { get; set; }
        public System.IO.MemoryStream BackingStream { get; set; }
        public string Path { get; set; } = "";
        public string Extension { get; set; } = ".xlsx";
        public string FileHash { get; set; }
        public bool HasChanges { get; set; }

        /// <summary>
        /// The stream is disposed in finally, so it is released even if disposing the workbook
        /// throws.
        /// </summary>
        public void Dispose()
        {
            try { Workbook?.Dispose(); }
            finally { BackingStream?.Dispose(); }
        }
    }
}
