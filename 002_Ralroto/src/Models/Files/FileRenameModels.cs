using System;
using System.Collections.Generic;
using System.IO;

namespace ralroto.Models.Files
{
    /// <summary>One main-table row as a rename: its file before and the name typed for it.</summary>
    internal sealed class FileRenameCandidate
    {
        public FileRenameCandidate(int rowIndex, int fileNumber, string path, string originalFileName, string newName, bool isSelected)
        {
            RowIndex = rowIndex;
            FileNumber = fileNumber;
            Path = path ?? "";
            OriginalFileName = originalFileName ?? "";
            NewName = newName ?? "";
            IsSelected = isSelected;
        }

        public int RowIndex { get; }
        public int FileNumber { get; }
        public string Path { get; }
        /// <summary>File name with extension, as loaded.</summary>
        public string OriginalFileName { get; }
        /// <summary>File name typed in the table, without extension.</summary>
        public string NewName { get; }
        public bool IsSelected { get; }

        public string Extension => System.IO.Path.GetExtension(OriginalFileName);
        public string OriginalPath => System.IO.Path.Combine(Path, OriginalFileName);
        /// <summary>The name the file gets: the typed one for a selected row, else the one it has.</summary>
        public string TargetFileName => IsSelected ? NewName + Extension : OriginalFileName;
        public string TargetPath => System.IO.Path.Combine(Path, TargetFileName);
        public bool IsNameChanged => IsSelected && !string.Equals(TargetFileName, OriginalFileName, StringComparison.Ordinal);
    }

    /// <summary>A broken rename rule on a row, and the other row of a clash.</summary>
    internal sealed class FileRenameIssue
    {
        public FileRenameIssue(FileRenameIssueKind kind, FileRenameCandidate row, FileRenameCandidate otherRow, bool isBlocking)
        {
            Kind = kind;
            Row = row;
            OtherRow = otherRow;
            IsBlocking = isBlocking;
        }

        public FileRenameIssueKind Kind { get; }
        public FileRenameCandidate Row { get; }
        public FileRenameCandidate OtherRow { get; }
        /// <summary>A blocking issue stops the rename; the others are only marked.</summary>
        public bool IsBlocking { get; }
    }

    /// <summary>What a rename does: the model and drawing files it moves and their folders.</summary>
    internal sealed class FileRenamePlan
    {
        public int SelectedRowCount { get; set; }
        /// <summary>{ old path, new path } of each model file, once per file.</summary>
        public List<string[]> FileNamePairs { get; } = new List<string[]>();
        /// <summary>{ old path, new path } of the drawing named like each renamed model.</summary>
        public List<string[]> DrawingPairs { get; } = new List<string[]>();
        public List<string> Directories { get; } = new List<string>();
        public bool HasChanges => FileNamePairs.Count > 0;
    }

    /// <summary>The choices of the rename dialog.</summary>
    internal sealed class FileNameChangeOptions
    {
        public FileNameChangeOptions(bool keepOriginalCopy, bool renameSameNameFiles, string referenceSearchFolder)
        {
            KeepOriginalCopy = keepOriginalCopy;
            RenameSameNameFiles = renameSameNameFiles;
            ReferenceSearchFolder = referenceSearchFolder ?? "";
        }

        public bool KeepOriginalCopy { get; }
        public bool RenameSameNameFiles { get; }
        /// <summary>An extra folder whose assemblies and drawings get their references updated; "" for none.</summary>
        public string ReferenceSearchFolder { get; }
    }
}
