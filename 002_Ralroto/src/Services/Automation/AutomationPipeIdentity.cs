/*
 * Builds and finds named-pipe names for running instances. GetPrefix combines the current user's
 * SID and session id. GetProcessIds lists the pipe namespace and takes the trailing process id
 * from each matching name. SelectProcessId picks the requested id if its pipe exists, otherwise
 * the only running instance, and throws IOException when the requested instance is missing, when
 * none runs, or when several run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace ralroto.Services.Automation
{
    /// <summary>
    /// Pipe names are "RALROTO.Tools.&lt;user SID&gt;.&lt;session id&gt;.&lt;process id&gt;". Because
    /// of this, clients only find instances run by the same user in the same session.
    /// </summary>
    internal static class AutomationPipeIdentity
    {
        public static string GetPrefix()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            using (Process process = Process.GetCurrentProcess())
                return "RALROTO.Tools." + identity.User.Value + "." + process.SessionId + ".";
        }

        public static string GetName(int processId)
        {
            // Zero and negative ids are rejected before any name is built.
            if (processId <= 0) throw new ArgumentOutOfRangeException(nameof(processId));
            return GetPrefix() + processId.ToString();
        }

        public static int[] GetProcessIds()
        {
            string prefix = GetPrefix();
            // For example, with the prefix "P." the pipe "P.4120" yields 4120, while "P.abc"
            // parses to 0 and is dropped; duplicate ids collapse and the rest are sorted.
            return Directory.GetFiles(@"\\.\pipe\").Select(Path.GetFileName)
                .Where(name => name.StartsWith(prefix, StringComparison.Ordinal))
                .Select(name => int.TryParse(name.Substring(prefix.Length), out int id) ? id : 0)
                .Where(id => id > 0).Distinct().OrderBy(id => id).ToArray();
        }

        public static int SelectProcessId(int? requestedId)
        {
            int[] ids = GetProcessIds();
            // A requested id is never swapped for another instance; if its pipe is absent, the
            // call fails even when other instances are running.
            if (requestedId.HasValue && ids.Contains(requestedId.Value)) return requestedId.Value;
            if (requestedId.HasValue)
                throw new IOException("The selected RALROTO instance is not running. Start the updated RALROTO desktop.");
            if (ids.Length == 1) return ids[0];
            if (ids.Length == 0)
                throw new IOException("RALROTO is not running. Start the updated RALROTO desktop and try again.");
            throw new IOException(
                "Several RALROTO instances are running (" + string.Join(", ", ids)
                + "). Set RALROTO_PROCESS_ID for this MCP server to choose the intended instance.");
        }
    }
}
