/*
 * Holds a Word package as a byte array and moves it between disk and memory with size, path and
 * format checks. Open checks the path and reads the file under a size cap. It then bounds the
 * zip's expanded size and entry count, opens the package read-only to confirm its type matches the
 * extension, and records a hash of the loaded bytes. Create builds a fresh package with one empty
 * paragraph, and CreateStream gives editors a writable copy of the stored bytes. Save checks the
 * destination, refuses a source file whose hash no longer matches, optionally validates, then
 * commits the bytes and updates the path, hash and change flag.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ralroto.Models.Word;
using ralroto.Services.Office;

namespace ralroto.Services.Word
{
    /// <summary>Editable state behind one open Word Open XML document handle.</summary>
    internal sealed class WordOpenXmlDocument
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, new for each instance.
        /// </summary>
        public string Handle { get; } = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Stays empty for a document made by Create until a save sets it.
        /// </summary>
        public string Path { get; set; } = "";
        public byte[] Content { get; set; }
        /// <summary>
        /// Holds the leading dot, as in ".docx"; GetStatus trims it off.
        /// </summary>
        public string Extension { get; set; }
        /// <summary>
        /// Hash of the bytes last read or committed. Save compares it with the file on disk to
        /// detect outside edits. It is null after Create.
        /// </summary>
        public string FileHash { get; set; }
        public string MainPart { get; set; }
        public int Revision { get; set; }
        /// <summary>
        /// Create sets this to true, and Save clears it.
        /// </summary>
        public bool HasChanges { get; set; }
        public System.Collections.Generic.Dictionary<string, object> GetStatus()
        {
            return new System.Collections.Generic.Dictionary<string, object> { { "handle", Handle }, { "path", Path }, { "format", Extension.TrimStart('.') }, { "main_part", MainPart }, { "revision", Revision }, { "has_changes", HasChanges } };
        }
    }

    /// <summary>Creates, opens and saves server-local Word packages as bounded in-memory files.</summary>
    internal static class WordOpenXmlFiles
    {
        /// <summary>
        /// 128 MiB, or 134,217,728 bytes, checked against the file length before reading.
        /// </summary>
        public const long MaxFileBytes = 128L * 1024L * 1024L;
        /// <summary>
        /// Passed to the SDK's OpenSettings as the per-part character limit: 16,777,216.
        /// </summary>
        public const long MaxCharactersInPart = 16L * 1024L * 1024L;

        /// <summary>Creates an isolated in-memory Word package.</summary>
        public static WordOpenXmlDocument Create(string format)
        {
            // format is given without a dot, and empty means docx. For example, "dotm" becomes
            // ".dotm", while an unsupported value fails in GetDocumentType.
            string extension = "." + (format.Length == 0 ? "docx" : format);
            using (MemoryStream stream = new MemoryStream())
            {
                // The package must be disposed before ToArray so that its parts are flushed into
                // the stream first.
                using (WordprocessingDocument document = WordprocessingDocument.Create(stream, GetDocumentType(extension)))
                {
                    MainDocumentPart part = document.AddMainDocumentPart();
                    part.Document = new Document(new Body(new Paragraph()));
                }
                // There is no path or hash yet, so saving this document needs an explicit path: an
                // empty path fails in GetAbsolutePath.
                return new WordOpenXmlDocument { Content = stream.ToArray(), Extension = extension, MainPart = "/word/document.xml", HasChanges = true };
            }
        }

        /// <summary>Opens a Word package into memory while retaining its disk hash.</summary>
        public static WordOpenXmlDocument Open(string inputPath, CancellationToken cancellationToken)
        {
            string path = GetPath(inputPath);
            byte[] content = ReadFile(path);
            // Cancellation is checked once, after the read and before the zip and SDK work.
            cancellationToken.ThrowIfCancellationRequested();
            // Zip limits are enforced before the SDK parses any part.
            ValidatePackageSize(content);
            using (MemoryStream stream = new MemoryStream(content, false))
            using (WordprocessingDocument document = OpenPackage(stream, false))
            {
                string extension = Path.GetExtension(path).ToLowerInvariant();
                // The declared package type must match the lowercased extension, so a
                // macro-enabled document renamed to .docx is refused.
                if (document.DocumentType != GetDocumentType(extension) || document.MainDocumentPart == null)
                    throw new OfficeComException("The Word package type does not match its file extension or has no main document part.");
                return new WordOpenXmlDocument { Content = content, Path = path, Extension = extension, FileHash = OfficePackageFile.GetHash(stream), MainPart = document.MainDocumentPart.Uri.ToString() };
            }
        }

        /// <summary>Reads a regular Word package while honoring the public file-size limit.</summary>
        public static byte[] ReadFile(string path)
        {
            path = GetAbsolutePath(path);
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (MemoryStream memory = new MemoryStream())
            {
                // The length is checked before copying, so an oversized file is never buffered.
                if (stream.Length > MaxFileBytes) throw new OfficeComException("The file exceeds the 128 MB limit.");
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        /// <summary>Opens the SDK package with external-resource hooks disabled.</summary>
        public static WordprocessingDocument OpenPackage(Stream stream, bool writable)
        {
            // AutoSave is off, so disposing the package does not write parts back into the stream.
            return WordprocessingDocument.Open(stream, writable, new OpenSettings { AutoSave = false, MaxCharactersInPart = MaxCharactersInPart });
        }

        /// <summary>Creates a writable copy from the selected immutable snapshot, never from disk.</summary>
        public static MemoryStream CreateStream(byte[] content)
        {
            // A growable stream is used instead of one that wraps the array, so edits can enlarge
            // the package while the stored snapshot stays untouched; the position is reset so
            // reading starts at the beginning.
            MemoryStream stream = new MemoryStream();
            stream.Write(content, 0, content.Length);
            stream.Position = 0;
            return stream;
        }

        /// <summary>Bounds the decompressed size and part count of a zip before SDK inspection.</summary>
        public static void ValidatePackageSize(byte[] content)
        {
            using (MemoryStream stream = new MemoryStream(content, false))
            using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
            {
                // Sums each entry's declared uncompressed length. The check runs inside the loop,
                // so it stops at the first entry that pushes the total past 512 MiB; the
                // 10000-entry limit is tested on the first pass.
                long total = 0;
                foreach (ZipArchiveEntry part in archive.Entries)
                {
                    total += part.Length;
                    if (archive.Entries.Count > 10000 || total > 512L * 1024L * 1024L)
                        throw new OfficeComException("The Word package exceeds the expanded size or part count limit.");
                }
            }
        }

        /// <summary>Normalizes and validates an exact local absolute path; streams and device paths are denied.</summary>
        public static string GetAbsolutePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !Path.IsPathRooted(path) ||
                path.StartsWith(@"\\?\", StringComparison.Ordinal) ||
                path.StartsWith(@"\\.\", StringComparison.Ordinal))
                throw new OfficeComException("An absolute file path is required; device paths are unsupported.");
            string root = Path.GetPathRoot(path);
            // On Windows a root shorter than 3 characters, such as "C:" or "\", is drive-relative (a
            // Unix root is "/"); a later ':' would name an alternate data stream.
            if (root.Length < 3 && Path.DirectorySeparatorChar == '\\' || path.Substring(root.Length).Contains(':'))
                throw new OfficeComException("Relative drive paths and alternate data streams are unsupported.");
            // GetFullPath collapses "." and ".." segments, so later path comparisons see one
            // normalized form.
            return System.IO.Path.GetFullPath(path);
        }

        /// <summary>Validates a local Word package path and canonical format.</summary>
        public static string GetPath(string path)
        {
            path = GetAbsolutePath(path);
            // Called only for its exception: an unsupported extension throws, and the returned
            // type is discarded. The extension is lowercased, so ".DOCX" passes.
            GetDocumentType(Path.GetExtension(path).ToLowerInvariant());
            return path;
        }

        private static WordprocessingDocumentType GetDocumentType(string extension)
        {
            switch (extension)
            {
                case ".docx": return WordprocessingDocumentType.Document;
                case ".docm": return WordprocessingDocumentType.MacroEnabledDocument;
                case ".dotx": return WordprocessingDocumentType.Template;
                case ".dotm": return WordprocessingDocumentType.MacroEnabledTemplate;
                default: throw new OfficeComException("Open XML supports docx, docm, dotx and dotm. Use Word COM for other formats.");
            }
        }

        /// <summary>Atomically saves the validated handle snapshot and refuses disk races.</summary>
        public static void Save(WordOpenXmlDocument document, System.Collections.Generic.Dictionary<string, object> data, CancellationToken cancellationToken)
        {
            // An empty path means saving back to the document's current path.
            string path = WordOpenXmlJson.GetText(data, "path");
            path = GetPath(path.Length == 0 ? document.Path : path);
            // Destination checks come first, so a missing directory, a different extension or an
            // existing file without overwrite fails before any hashing.
            ValidateSaveTarget(document, path, WordOpenXmlJson.GetBoolean(data, "overwrite"));
            string currentHash = File.Exists(path) ? OfficePackageFile.GetFileHash(path) : null;
            // Saving over the opened file requires the disk bytes to still hash to FileHash; if
            // the file changed since Open or the last save, the save is refused. A different
            // destination skips this comparison, but its current hash is still passed to
            // CommitSnapshot.
            if (IsSamePath(path, document.Path) && currentHash != document.FileHash)
                throw new OfficeComException("The document changed on disk. Reopen it or save to a different path.");
            using (MemoryStream stream = new MemoryStream(document.Content, false))
            {
                // Validation reads the stored bytes read-only; the call passes true as the
                // fallback for the validate flag.
                if (WordOpenXmlJson.GetBoolean(data, "validate", true)) ValidateBeforeSave(stream, data, cancellationToken);
                cancellationToken.ThrowIfCancellationRequested();
                OfficePackageFile.CommitSnapshot(stream, path, currentHash, cancellationToken);
                // The recorded hash comes from the committed bytes, so a later save to the same
                // path compares against what this save wrote.
                document.FileHash = OfficePackageFile.GetHash(stream);
            }
            document.Path = path;
            document.HasChanges = false;
        }

        private static void ValidateSaveTarget(WordOpenXmlDocument document, string path, bool overwrite)
        {
            // The comparison ignores case, so ".DOCX" matches ".docx", but a .docx document cannot
            // be saved as .docm.
            if (!string.Equals(Path.GetExtension(path), document.Extension, StringComparison.OrdinalIgnoreCase))
                throw new OfficeComException("Save must preserve the Word document format.");
            string directory = Path.GetDirectoryName(path);
            if (!Directory.Exists(directory)) throw new OfficeComException("The destination directory does not exist.");
            if (File.Exists(path) && !overwrite) throw new OfficeComException("The destination exists. Explicit overwrite=true is required.");
            // Covers a source file that has disappeared since Open; it applies only after the
            // overwrite check above has passed.
            if (IsSamePath(path, document.Path) && !File.Exists(path)) throw new OfficeComException("The source file was removed. Save to a different path.");
        }

        private static void ValidateBeforeSave(MemoryStream stream, System.Collections.Generic.Dictionary<string, object> data, CancellationToken cancellationToken)
        {
            using (WordprocessingDocument document = OpenPackage(stream, false))
            {
                System.Collections.Generic.Dictionary<string, object> result = WordOpenXmlPackage.Validate(document, data, cancellationToken);
                // Any value other than a boxed true, including false or null, counts as a failure.
                if (!object.Equals(result["valid"], true))
                    throw new OfficeComException("Word package validation failed. Use validate to inspect errors before saving.");
            }
        }

        /// <summary>Compares full paths using Windows file-system identity rules.</summary>
        public static bool IsSamePath(string first, string second)
        {
            // Compares full paths from GetAbsolutePath with ordinal, case-insensitive rules; the
            // empty Path of a created document never matches a real path.
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }
    }
}
