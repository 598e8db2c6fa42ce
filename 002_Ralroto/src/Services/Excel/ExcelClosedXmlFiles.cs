/*
 * Loads and saves ClosedXML workbooks through in-memory snapshots. Open canonicalizes the path
 * with GetPath, copies the file into a MemoryStream under size limits, hashes it and keeps the
 * stream as the document's BackingStream. Save serializes the workbook to a fresh snapshot and
 * commits it with the hash of the file now on disk. It then stores the new path and hash as the
 * baseline for the next changed-on-disk check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using ClosedXML.Excel;
using ralroto.Models.Excel;
using ralroto.Services.Office;

namespace ralroto.Services.Excel
{
    internal static class ExcelClosedXmlFiles
    {
        /// <summary>
        /// 256 * 1024 * 1024 = 268,435,456 bytes; a larger file is rejected before any copying.
        /// </summary>
        const long MaxFileBytes = 256L * 1024 * 1024;
        const long MaxExpandedBytes = 1024L * 1024 * 1024;
        /// <summary>
        /// New workbooks start with HasChanges true so Close will not drop them silently; a failed
        /// AddWorksheet disposes the document before rethrowing.
        /// </summary>
        public static ExcelClosedXmlDocument Create(string worksheet)
        {
            var document = new ExcelClosedXmlDocument { Workbook = new XLWorkbook(), HasChanges = true };
            try { document.Workbook.AddWorksheet(worksheet); return document; }
            catch { document.Dispose(); throw; }
        }

        /// <summary>
        /// The file is read once into memory so validation, hashing and loading all see the same
        /// bytes; the snapshot is disposed on any failure, including cancellation.
        /// </summary>
        public static ExcelClosedXmlDocument Open(string inputPath, CancellationToken cancellationToken)
        {
            string path = GetPath(inputPath);
            var snapshot = new MemoryStream();
            try
            {
                using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    if (file.Length > MaxFileBytes) throw new ExcelClosedXmlException("The workbook exceeds the 256 MB file limit.");
                    else file.CopyTo(snapshot);
                cancellationToken.ThrowIfCancellationRequested();
                ValidatePackage(snapshot);
                // The zip check, the hash and the loader each read this stream, so each one starts
                // from position 0.
                snapshot.Position = 0; string hash = OfficePackageFile.GetHash(snapshot); snapshot.Position = 0;
                return new ExcelClosedXmlDocument
                {
                    Workbook = new XLWorkbook(snapshot), BackingStream = snapshot, Path = path,
                    Extension = Path.GetExtension(path).ToLowerInvariant(), FileHash = hash
                };
            }
            catch { snapshot.Dispose(); throw; }
        }

        /// <summary>
        /// Every open and save passes through here, so stored paths are canonical full paths with
        /// one of the four Open XML workbook extensions.
        /// </summary>
        public static string GetPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !Path.IsPathRooted(path) || path.StartsWith(@"\\?\", StringComparison.Ordinal) || path.StartsWith(@"\\.\", StringComparison.Ordinal))
                throw new ExcelClosedXmlException("An absolute workbook file path is required; device paths are unsupported.");
            string root = Path.GetPathRoot(path);
            // On Windows a root shorter than three characters, such as "C:", means a drive-relative
            // path (a Unix root is "/"); any colon after the root would name an alternate data stream.
            if (root.Length < 3 && Path.DirectorySeparatorChar == '\\' || path.Substring(root.Length).Contains(':')) throw new ExcelClosedXmlException("Relative drive paths and alternate data streams are unsupported.");
            string full = Path.GetFullPath(path), extension = Path.GetExtension(full).ToLowerInvariant();
            if (extension != ".xlsx" && extension != ".xlsm" && extension != ".xltx" && extension != ".xltm")
                throw new ExcelClosedXmlException("ClosedXML supports .xlsx, .xlsm, .xltx and .xltm; use Excel COM for other formats.");
            return full;
        }

        /// <summary>
        /// Only the zip directory is read: more than 10,000 entries, or declared uncompressed sizes
        /// summing past 1 GiB, are rejected before ClosedXML expands anything. leaveOpen keeps the
        /// snapshot usable after the archive is disposed.
        /// </summary>
        static void ValidatePackage(MemoryStream stream)
        {
            stream.Position = 0;
            using (var archive = new ZipArchive(stream, ZipArchiveMode.Read, true))
                if (archive.Entries.Count > 10000 || archive.Entries.Sum(entry => entry.Length) > MaxExpandedBytes)
                    throw new ExcelClosedXmlException("The workbook package exceeds the expanded size or entry limit.");
        }

        public static void Save(ExcelClosedXmlDocument document, string inputPath, bool overwrite, bool evaluateFormulas, CancellationToken cancellationToken)
        {
            string path = GetPath(inputPath); ValidateSaveTarget(document, path, overwrite);
            // Null when the destination does not exist; CommitSnapshot receives it as the expected
            // current content of the target.
            string sourceHash = File.Exists(path) ? OfficePackageFile.GetFileHash(path) : null;
            if (IsSamePath(path, document.Path) && sourceHash != document.FileHash) throw new ExcelClosedXmlException("The workbook changed on disk. Reopen it or save to a different path.");
            // HasChanges is set first so a failed snapshot or commit leaves the workbook marked
            // unsaved; it is cleared only after the commit succeeds.
            cancellationToken.ThrowIfCancellationRequested(); document.HasChanges = true; CreateSnapshot(document, evaluateFormulas); cancellationToken.ThrowIfCancellationRequested();
            OfficePackageFile.CommitSnapshot(document.BackingStream, path, sourceHash, cancellationToken);
            document.Path = path; document.FileHash = OfficePackageFile.GetHash(document.BackingStream); document.HasChanges = false;
        }

        static void ValidateSaveTarget(ExcelClosedXmlDocument document, string path, bool overwrite)
        {
            // Compared case-insensitively with the document's recorded Extension, so a workbook
            // opened as .xlsm cannot be saved as .xlsx.
            if (!string.Equals(Path.GetExtension(path), document.Extension, StringComparison.OrdinalIgnoreCase)) throw new ExcelClosedXmlException("Save must preserve the workbook format. New workbooks use .xlsx.");
            if (!Directory.Exists(Path.GetDirectoryName(path))) throw new ExcelClosedXmlException("The destination directory does not exist.");
            if (File.Exists(path) && !overwrite) throw new ExcelClosedXmlException("The destination exists. Explicit overwrite=true is required.");
            if (IsSamePath(path, document.Path) && !File.Exists(path)) throw new ExcelClosedXmlException("The source file was removed. Save to a different path.");
        }

        static void CreateSnapshot(ExcelClosedXmlDocument document, bool evaluateFormulas)
        {
            var snapshot = new MemoryStream();
            try { document.Workbook.SaveAs(snapshot, new SaveOptions { ValidatePackage = true, EvaluateFormulasBeforeSaving = evaluateFormulas, GenerateCalculationChain = true }); }
            catch { snapshot.Dispose(); throw; }
            // BackingStream is replaced only after SaveAs succeeds, so a failed save keeps the
            // previous snapshot; the old stream is disposed after the swap.
            var previous = document.BackingStream; document.BackingStream = snapshot;
            if (previous != null) previous.Dispose();
        }

        /// <summary>
        /// Ordinal, case-insensitive string comparison, so "C:\A.xlsx" and "c:\a.XLSX" match.
        /// </summary>
        public static bool IsSamePath(string first, string second) { return string.Equals(first, second, StringComparison.OrdinalIgnoreCase); }
    }
}
