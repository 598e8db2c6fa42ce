/*
 * Builds regular-element sources, either from the active SolidWorks document or from a drawing
 * opened through the batch context. It also creates and deletes unique temporary folders under the
 * system temp path. Both read paths check the document type first and then share Read, which
 * collects the candidates, gives each one a default name and joins any errors into one text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using ralroto.Models.Drawings;
using ralroto.Services.Drawings;
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks.RegularElements
{
    /// <summary>
    /// Reads regular elements from the active drawing or selected drawings in a batch.
    /// </summary>
    internal sealed class RegularElementSourceService
    {
        /// <summary>
        /// Value that GetType is compared with to accept only drawing documents.
        /// </summary>
        private const int DrawingDocumentType = 3;

        /// <summary>
        /// Reads the active drawing and returns null when the active document is not a drawing.
        /// </summary>
        public RegularElementSource ReadActiveDrawing(SldWorks application, string templateFolder) {
            var document = application == null ? null : application.ActiveDoc as ModelDoc2;
            return document == null || ((IModelDoc2)document).GetType() != DrawingDocumentType
                ? null : Read(document, templateFolder);
        }

        /// <summary>
        /// Opens, reads, and closes one selected drawing through the batch context.
        /// </summary>
        public RegularElementSource ReadDrawing(DrawingProcessingContext context, string drawingPath,
            string templateFolder) {
            try {
                // CloseDocument runs in the finally block whether the document opened, turned out
                // not to be a drawing, or the read threw.
                ModelDoc2 document = context.OpenDocument(drawingPath);
                // A file that opens as another document type returns a failed source with no
                // candidates, not null.
                return document != null && ((IModelDoc2)document).GetType() == DrawingDocumentType
                    ? Read(document, templateFolder) : CreateFailedSource(drawingPath, "[REGSOURCE-001] The file could not be opened as a drawing.");
            } finally {
                context.CloseDocument(drawingPath);
            }
        }

        private static RegularElementSource Read(ModelDoc2 document, string templateFolder) {
            var source = new RegularElementSource { DrawingPath = Convert.ToString(document.GetPathName()) ?? "" };
            var errors = new List<string>();
            try {
                // If the reader throws a COM error, no candidates are kept, because AddRange
                // receives nothing; the error is recorded instead.
                source.Candidates.AddRange(RegularElementReader.Read((object)document as DrawingDoc, source.DrawingPath, templateFolder, errors));
            } catch (COMException ex) {
                errors.Add("[REGSOURCE-002] SolidWorks could not read the drawing: " + ex.Message);
            }
            foreach (RegularElementCandidate candidate in source.Candidates) {
                // Names are assigned after reading, so every candidate gets a default name
                // whichever access class built it.
                candidate.Element.Name = RegularElementNaming.GetDefaultName(candidate.Element);
            }
            // Several errors are joined one per line; with no errors, Error is empty.
            source.Error = string.Join(Environment.NewLine, errors);
            return source;
        }

        private static RegularElementSource CreateFailedSource(string drawingPath, string error) {
            return new RegularElementSource {
                DrawingPath = drawingPath ?? "",
                Error = error
            };
        }

        public string CreateTemporaryFolder() {
            // The GUID in N format has 32 hex digits and no hyphens, so each call gets its own
            // folder.
            string folder = Path.Combine(Path.GetTempPath(), "RALROTO", "RegularElements", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public void DeleteTemporaryFolder(string folder) {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return;
            try {
                Directory.Delete(folder, true);
            } catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException) {
                System.Diagnostics.Trace.TraceWarning("[REGSOURCE-003] Could not delete a temporary folder: " + ex.Message);
            }
        }
    }
}
