using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace ralroto.Models.Export
{
    /// <summary>
    /// One SOLIDWORKS export format: its file extension per document type, the translator and
    /// add-in it needs, the releases that offer it and the preference toggles set while exporting.
    /// </summary>
    internal sealed class ExportFormatDefinition
    {
        private readonly Dictionary<ExportFileType, string> extensions = new Dictionary<ExportFileType, string>();
        private readonly Dictionary<int, bool> exportToggles = new Dictionary<int, bool>();

        public ExportFormatDefinition(string name, string displayName)
        {
            Name = name ?? "";
            DisplayName = displayName ?? "";
        }

        public string Name { get; }
        public string DisplayName { get; }
        public string TranslatorFileName { get; private set; } = "";
        public string RequiredAddInId { get; private set; } = "";
        /// <summary>0 lets SaveAs use the current version.</summary>
        public int SaveAsVersion { get; private set; }
        /// <summary>0 means no limit on that side.</summary>
        public int FirstReleaseYear { get; private set; }
        public int LastReleaseYear { get; private set; }
        public IReadOnlyDictionary<int, bool> ExportToggles => exportToggles;
        /// <summary>The document types that have an extension in this format.</summary>
        public ExportFileType FileType => extensions.Where(pair => pair.Value.Length > 0).Aggregate((ExportFileType)0, (types, pair) => types | pair.Key);

        public ExportFormatDefinition SetExtensions(string partExtension, string assemblyExtension, string drawingExtension)
        {
            extensions[ExportFileType.Part] = partExtension ?? "";
            extensions[ExportFileType.Assembly] = assemblyExtension ?? "";
            extensions[ExportFileType.Drawing] = drawingExtension ?? "";
            return this;
        }

        public ExportFormatDefinition SetTranslator(string fileName)
        {
            TranslatorFileName = fileName ?? "";
            return this;
        }

        public ExportFormatDefinition SetRequiredAddIn(string addInId)
        {
            RequiredAddInId = addInId ?? "";
            return this;
        }

        public ExportFormatDefinition SetExportToggle(int toggle, bool value)
        {
            exportToggles[toggle] = value;
            return this;
        }

        public ExportFormatDefinition SetSaveAsVersion(int version)
        {
            SaveAsVersion = version;
            return this;
        }

        public ExportFormatDefinition SetReleaseYears(int firstYear, int lastYear)
        {
            FirstReleaseYear = firstYear;
            LastReleaseYear = lastYear;
            return this;
        }

        public string GetExtension(ExportFileType fileType)
        {
            string extension;
            return extensions.TryGetValue(fileType, out extension) ? extension : "";
        }

        /// <summary>An empty extension means the format cannot take that document type.</summary>
        public bool IsSupported(ExportFileType fileType)
        {
            return GetExtension(fileType).Length > 0;
        }

        public bool IsAvailableIn(int releaseYear)
        {
            return (FirstReleaseYear == 0 || releaseYear >= FirstReleaseYear)
                && (LastReleaseYear == 0 || releaseYear <= LastReleaseYear);
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>A SOLIDWORKS file found for export, as one row of the export list.</summary>
    internal sealed class ExportFileItem
    {
        public ExportFileItem(string fullPath, ExportFileType fileType, bool isInRootFolder = true, bool isSelected = false)
        {
            FullPath = fullPath ?? "";
            FileType = fileType;
            IsInRootFolder = isInRootFolder;
            IsSelected = isSelected;
        }

        public string FullPath { get; }
        public string FilePath => Path.GetDirectoryName(FullPath) ?? "";
        public string FileName => Path.GetFileName(FullPath);
        public ExportFileType FileType { get; }
        public string FileTypeName { get; set; } = "";
        public bool IsInRootFolder { get; }
        public bool IsSelected { get; set; }
        public int FileNumber { get; set; }
    }

    /// <summary>Which files a folder search keeps.</summary>
    internal sealed class ExportSelectionOptions
    {
        public bool IncludeSubfolders { get; set; }
        public bool IncludeAssemblies { get; set; }
        public bool IncludeParts { get; set; }
        public bool IncludeDrawings { get; set; }
        public bool ExcludeBackupFiles { get; set; }
        public bool ExcludeCopyFiles { get; set; }
        public bool ExcludeRussianCopyFiles { get; set; }
    }

    /// <summary>Sheets of a drawing that go into its PDF.</summary>
    internal sealed class ExportPdfSheetSelection
    {
        public ExportPdfSheetSelection(ExportSheetScope scope, IEnumerable<string> sheetNames)
        {
            Scope = scope;
            SheetNames = new List<string>(sheetNames ?? new string[0]);
        }

        public ExportSheetScope Scope { get; }
        public List<string> SheetNames { get; }
        public bool IsAllSheets => Scope == ExportSheetScope.All;
    }

    /// <summary>
    /// Where and how the exported files are written: beside the source or in OutputFolder, in one
    /// folder per format when asked, with an optional suffix on the file name.
    /// </summary>
    internal sealed class ExportOptions
    {
        public List<ExportFormatDefinition> Formats { get; } = new List<ExportFormatDefinition>();
        public bool UseFormatFolders { get; set; }
        public bool ReplaceExistingFiles { get; set; }
        public string OutputFolder { get; set; } = "";
        public string FileNameSuffix { get; set; } = "";
        public ExportPdfSheetSelection PdfSheets { get; set; }

        public string GetExportPath(ExportFormatDefinition format, ExportFileItem file)
        {
            if (format == null) throw new ArgumentNullException(nameof(format));
            if (file == null) throw new ArgumentNullException(nameof(file));

            string folder = string.IsNullOrWhiteSpace(OutputFolder) ? file.FilePath : OutputFolder;
            if (UseFormatFolders)
            {
                folder = Path.Combine(folder, format.Name);
            }

            return Path.Combine(folder,
                Path.GetFileNameWithoutExtension(file.FullPath) + (FileNameSuffix ?? "") + format.GetExtension(file.FileType));
        }
    }

    /// <summary>
    /// The outcome of a batch export: whether it ran to the end, and one message per failed file
    /// and format.
    /// </summary>
    internal sealed class ExportResult
    {
        public bool IsCompleted { get; set; }
        public List<string> FailedFiles { get; } = new List<string>();
    }

    /// <summary>The export formats the running SOLIDWORKS offers for the selected file types.</summary>
    internal sealed class ExportFormatCatalogResult
    {
        public int ReleaseYear { get; set; }
        public List<ExportFormatDefinition> Formats { get; } = new List<ExportFormatDefinition>();
        public string ErrorMessage { get; set; } = "";
        public bool IsSuccessful => ErrorMessage.Length == 0;
    }

    /// <summary>A format check box of the export window.</summary>
    internal sealed class ExportFormatOption
    {
        public ExportFormatOption(ExportFormatDefinition definition)
        {
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
        }

        public ExportFormatDefinition Definition { get; }
        public bool IsSelected { get; set; }
    }

    /// <summary>A table as it is exported: headers, rows of cells, and the sizes seen on screen.</summary>
    internal sealed class TableExportData
    {
        public List<string> Headers { get; } = new List<string>();
        public List<int> ColumnWidths { get; } = new List<int>();
        public List<List<TableExportCell>> Rows { get; } = new List<List<TableExportCell>>();
        public List<int> RowHeights { get; } = new List<int>();
    }

    /// <summary>One exported cell; a placeholder cell has source indexes of -1.</summary>
    internal sealed class TableExportCell
    {
        public string Value { get; set; } = "";
        public int SourceRowIndex { get; set; } = -1;
        public int SourceColumnIndex { get; set; } = -1;
        public Color Background { get; set; } = Color.Empty;
        public byte[] Image { get; set; }
    }
}
