using System;
using System.Collections.Generic;
using System.IO;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Export;
using ralroto.Services.SolidWorks;

namespace ralroto.Services.Export
{
    /// <summary>
    /// Front for the export windows: SOLIDWORKS documents through SolidWorksFileExportService,
    /// tables through TableExportService.
    /// </summary>
    internal sealed class ExportService
    {
        private readonly SolidWorksFileExportService fileExportService = new SolidWorksFileExportService();
        private readonly TableExportService tableExportService = new TableExportService();

        public ExportResult ExportFiles(SldWorks application, Func<SldWorks, string, ModelDoc2> openDocument,
            IEnumerable<ExportFileItem> files, ExportOptions options, Func<bool> reportProgress,
            Action<ExportFileItem, string> reportFailure)
        {
            return fileExportService.Export(application, openDocument, files, options, reportProgress, reportFailure);
        }

        public ExportResult ExportTable(TableExportData data, TableExportFormat format, string path, Func<bool> reportProgress)
        {
            return tableExportService.Export(data, format, path, reportProgress);
        }

        /// <summary>Target paths of the supported file and format pairs that already exist on disk.</summary>
        public List<string> GetConflictingExportPaths(IEnumerable<ExportFileItem> files, ExportOptions options)
        {
            var paths = new List<string>();
            if (files == null || options == null) return paths;

            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (ExportFileItem file in files)
            {
                foreach (ExportFormatDefinition format in options.Formats)
                {
                    if (!format.IsSupported(file.FileType)) continue;
                    string path = options.GetExportPath(format, file);
                    if (File.Exists(path) && seen.Add(path)) paths.Add(path);
                }
            }

            return paths;
        }
    }
}
