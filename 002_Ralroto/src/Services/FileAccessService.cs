/*
 * Writes a sequence of lines to a file and reports success as a bool instead of throwing. A null
 * or blank path or null lines return false at once, and the I/O, permission, security, argument
 * and unsupported-path exceptions raised by the write are caught and also turned into false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;

namespace ralroto.Services
{
    internal static class FileAccessService
    {
        public static bool TryWriteAllLines(string filePath, IEnumerable<string> lines)
        {
            if (string.IsNullOrWhiteSpace(filePath) || lines == null)
                return false;

            try
            {
                // Creates the file, or overwrites an existing one in full.
                File.WriteAllLines(filePath, lines);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
            catch (SecurityException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (NotSupportedException)
            {
                return false;
            }
        }
    }
}
