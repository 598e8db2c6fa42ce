using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ralroto.Services.Updates
{
    /// <summary>
    /// Calculates SHA-256 checksums.
    /// </summary>
    internal static class UpdateFileHashService
    {
        /// <summary>
        /// Calculates the lower-case SHA-256 checksum for a file.
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <returns>Lower-case SHA-256 checksum.</returns>
        public static string CalculateSha256(string filePath)
        {
            // The whole file is streamed through SHA-256 without loading it into memory.
            using (var stream = File.OpenRead(filePath))
            using (var sha256 = SHA256.Create())
            {
                return ToHex(sha256.ComputeHash(stream));
            }
        }

        private static string ToHex(byte[] data)
        {
            // Each byte becomes two lower-case hex digits, for example 10 becomes "0a". The
            // 32-byte hash therefore gives 64 characters.
            var builder = new StringBuilder(data.Length * 2);
            foreach (var value in data)
            {
                builder.Append(value.ToString("x2"));
            }

            return builder.ToString();
        }
    }
}
