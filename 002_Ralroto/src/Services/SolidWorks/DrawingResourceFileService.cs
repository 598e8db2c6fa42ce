/*
 * Checks and opens drawing resource files that must be given as absolute, already normalized paths
 * with an expected extension. IsValidPath is the shared gate: IsAvailable adds an existence check,
 * and OpenRead adds a full read before handing the stream back. IsFileException defines which
 * exceptions count as file problems, both here and in the sheet replacement service.
 */
using System;
using System.IO;
using System.Security;

namespace ralroto.Services.SolidWorks
{
    internal static class DrawingResourceFileService
    {
        public static bool IsValidPath(string path, string extension)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            try
            {
                // A rooted path that GetFullPath would change is rejected, so the caller must pass
                // the normalized form. For example, C:\a\..\b.slddrt normalizes to C:\b.slddrt and
                // fails the last comparison.
                return Path.IsPathRooted(path) &&
                    string.Equals(Path.GetExtension(path), extension, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(Path.GetFullPath(path), path, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception exception) when (IsFileException(exception))
            {
                return false;
            }
        }

        public static bool IsAvailable(string path, string extension)
        {
            return IsValidPath(path, extension) && File.Exists(path);
        }

        public static FileStream OpenRead(string path, string extension)
        {
            if (!IsValidPath(path, extension))
            {
                throw new IOException("[DRAWFILE-001] Select an absolute " + extension +
                    " file path: " + path);
            }

            FileStream stream = null;
            try
            {
                stream = new FileStream(
                    path, FileMode.Open, FileAccess.Read, FileShare.Read);
                // This IOException is also caught below and rewrapped as DRAWFILE-002.
                if (stream.Length == 0)
                {
                    throw new IOException("The resource file is empty.");
                }
                // Reading every byte makes an unreadable file fail here, inside the catch that
                // converts it, rather than later. The position is then rewound and the caller owns
                // the open stream.
                stream.CopyTo(Stream.Null);
                stream.Position = 0;
                return stream;
            }
            catch (Exception exception) when (IsFileException(exception))
            {
                // The stream is closed only on failure, so nothing stays locked when the exception
                // leaves.
                stream?.Dispose();
                throw new IOException("[DRAWFILE-002] Cannot read the drawing resource: " + path +
                    ". Reconnect the drive, download the cloud file, or select another resource. " +
                    exception.Message, exception);
            }
        }

        internal static bool IsFileException(Exception exception)
        {
            return exception is IOException ||
                exception is UnauthorizedAccessException ||
                exception is SecurityException ||
                exception is ArgumentException ||
                exception is NotSupportedException;
        }
    }
}
