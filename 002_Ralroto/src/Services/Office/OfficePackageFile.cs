/*
 * Writes an in-memory snapshot to a path through a staging file in the same directory. When
 * expectedHash is given, it overwrites the destination only if the destination's SHA-256 hash, in
 * Base64, still matches that value. A null expectedHash moves the staged file to the path instead.
 * The staging file is deleted afterwards whether the commit succeeds or fails.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

namespace ralroto.Services.Office {
    internal static class OfficePackageFile {
        public static void CommitSnapshot(
            MemoryStream snapshot,
            string path,
            string expectedHash,
            CancellationToken cancellationToken
        ) {
            // Staging in the destination's directory keeps the move or replace on one volume.
            var stagingPath = Path.Combine(
                Path.GetDirectoryName(path),
                ".ralroto-office-" + Guid.NewGuid().ToString("N") + ".tmp"
            );
            try {
                // CreateNew fails rather than reusing an existing name, and Flush(true) also
                // flushes to disk.
                using (var stream = new FileStream(stagingPath, FileMode.CreateNew, FileAccess.Write, FileShare.None)) {
                    snapshot.Position = 0;
                    snapshot.CopyTo(stream);
                    stream.Flush(true);
                }
                cancellationToken.ThrowIfCancellationRequested();
                if (expectedHash == null) {
                    // With no expected hash the destination is treated as new, and File.Move
                    // throws if the path already exists.
                    File.Move(stagingPath, path);
                    return;
                }
                // Sharing Delete lets File.Replace swap the file while this handle stays open, so
                // the hash check and the replace happen under the same handle.
                using (var destination = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete)) {
                    if (GetHash(destination) != expectedHash)
                        throw new IOException("The destination changed during save. The file was not overwritten.");
                    File.Replace(stagingPath, path, null);
                }
            } finally {
                // After a successful move or replace the staging file no longer exists, so this
                // only cleans up after a failure.
                DeleteTemporary(stagingPath);
            }
        }

        /// <summary>
        /// Deletion errors are ignored so cleanup cannot hide the original exception.
        /// </summary>
        public static void DeleteTemporary(string path) {
            try {
                if (File.Exists(path))
                    File.Delete(path);
            } catch (IOException) {
            } catch (UnauthorizedAccessException) {
            }
        }

        public static string GetFileHash(string path) {
            using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                return GetHash(file);
        }

        public static string GetHash(Stream stream) {
            // Rewinds first so the whole stream is hashed; the stream must be seekable.
            stream.Position = 0;
            using (var sha256 = SHA256.Create())
                return Convert.ToBase64String(sha256.ComputeHash(stream));
        }
    }
}
