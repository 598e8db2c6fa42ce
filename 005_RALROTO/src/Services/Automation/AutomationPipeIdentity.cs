/*
 * Derives the named-pipe names the desktop listens on and finds running desktops by listing
 * existing pipes. A name is a prefix built from the current user and login session, followed by
 * the desktop's process ID, so only pipes of the same user and session are found. SelectProcessId
 * turns the listed IDs and an optional requested ID into one ID, or into an IOException that
 * explains what to do.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace ralroto.Services.Automation
{
    internal static class AutomationPipeIdentity
    {
        private static readonly bool IsUnix = Environment.OSVersion.Platform == PlatformID.Unix;

        public static string GetPrefix()
        {
            using (var identity = WindowsIdentity.GetCurrent())
            using (var process = Process.GetCurrentProcess())
            {
                // Mono has no SIDs (User throws there), so on Unix the user name stands in.
                return "RALROTO.Tools." + (IsUnix ? identity.Name : identity.User.Value) + "." +
                    process.SessionId + ".";
            }
        }

        public static string GetName(int processId)
        {
            // Zero or negative IDs cannot name a pipe.
            if (processId <= 0) throw new ArgumentOutOfRangeException("processId");
            return GetPrefix() + processId;
        }

        public static int[] GetProcessIds()
        {
            var prefix = GetPrefix();
            // Lists the named-pipe namespace as files. Each matching name ends in the desktop
            // process ID. Mono on Unix keeps a pipe as the socket CoreFxPipe_<name> in the temp
            // folder.
            var unixPrefix = IsUnix ? "CoreFxPipe_" : "";
            return Directory.GetFiles(IsUnix ? Path.GetTempPath() : @"\\.\pipe\", unixPrefix + "*")
                .Select(path => Path.GetFileName(path).Substring(unixPrefix.Length))
                .Where(name => name.StartsWith(prefix, StringComparison.Ordinal))
                .Select(name =>
                {
                    int value;
                    // A suffix that is not a whole number, such as "12a", parses to 0, and the
                    // next filter drops it.
                    return int.TryParse(
                        name.Substring(prefix.Length), out value) ? value : 0;
                })
                .Where(id => id > 0)
                .Distinct()
                .OrderBy(id => id)
                .ToArray();
        }

        public static int SelectProcessId(int? requestedId)
        {
            var candidates = GetProcessIds();
            // A requested ID must be among the listed ones; it is never replaced by another
            // instance.
            if (requestedId.HasValue &&
                candidates.Contains(requestedId.Value))
                return requestedId.Value;
            if (requestedId.HasValue)
                throw new System.IO.IOException(
                    "The selected RALROTO instance is not running. Start the updated RALROTO desktop.");
            // Without a request, exactly one instance is picked automatically; zero or several
            // raise an error, and the latter lists the IDs in ascending order.
            if (candidates.Length == 1) return candidates[0];
            if (candidates.Length == 0)
                throw new System.IO.IOException(
                    "RALROTO is not running. Start the updated RALROTO desktop and try again.");
            throw new System.IO.IOException(
                "Several RALROTO instances are running (" +
                string.Join(", ", candidates) + "). Set RALROTO_PROCESS_ID for this MCP server to choose the intended instance.");
        }
    }
}
