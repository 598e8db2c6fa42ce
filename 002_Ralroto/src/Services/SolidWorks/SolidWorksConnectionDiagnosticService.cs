/*
 * Builds the diagnostic event for a failed SolidWorks connection and decides whether a failure
 * should be reported at all. CreateEvent merges the connection result with a fresh snapshot of the
 * running SLDWORKS processes (count, file versions, elevation and Windows session) into one data
 * dictionary. It then adds a fingerprint that leaves out attempt counts, wait time and process
 * counts. ProcessSnapshot copies everything it needs while the Process objects are alive, because
 * GetProcessSnapshot disposes them as soon as Create returns. Elevation comes from
 * SolidWorksProcessPrivilegeService, and any value that cannot be read becomes "unknown" or null
 * rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ralroto.Models.SolidWorks;
using DiagnosticEvent = ralroto.Models.Diagnostics.DiagnosticEvent;

namespace ralroto.Services.SolidWorks
{
    internal sealed class SolidWorksConnectionDiagnosticService
    {
        public DiagnosticEvent CreateEvent(SolidWorksConnectionResult connectionResult)
        {
            if (connectionResult == null)
            {
                throw new ArgumentNullException("connectionResult");
            }

            // The snapshot is taken at report time, so its process count can differ from the
            // initial count stored in the connection result.
            var snapshot = GetProcessSnapshot();
            var data = new Dictionary<string, object>();
            AddConnectionData(data, connectionResult);
            AddProcessData(data, snapshot);
            // Attempt count, wait time and both process counts are not passed to the fingerprint.
            // Two occurrences of the same failure that differ only in timing or process count
            // therefore give it identical inputs.
            data["fingerprint"] = CreateFingerprint(connectionResult, snapshot);
            return ralroto.Services.Diagnostics.DiagnosticEventFactory.Create("solidworks.connection_failed", "error", data);
        }

        public bool IsReportableFailure(SolidWorksConnectionResult connectionResult)
        {
            if (connectionResult == null)
            {
                throw new ArgumentNullException("connectionResult");
            }

            return !IsExpectedEnvironmentState(connectionResult);
        }

        /// <summary>
        /// Two states count as expected: the executable was not found, or the API was unavailable
        /// while the connection result counted zero processes. ApiUnavailable with one or more
        /// processes running is still reportable.
        /// </summary>
        private static bool IsExpectedEnvironmentState(SolidWorksConnectionResult result)
        {
            if (result.FailureReason == SolidWorksConnectionFailureReason.ExecutableNotFound)
            {
                return true;
            }

            return result.FailureReason == SolidWorksConnectionFailureReason.ApiUnavailable
                && result.ProcessCount == 0;
        }

        private static string CreateFingerprint(
            SolidWorksConnectionResult result,
            ProcessSnapshot snapshot)
        {
            return ralroto.Services.Diagnostics.DiagnosticEventFactory.CreateStableFingerprint(
                "solidworks.connection_failed",
                GetFailureCode(result.FailureReason),
                GetHResult(result.HResult),
                GetOptionalValue(result.ExceptionType),
                snapshot.Version,
                snapshot.RalrotoElevation,
                snapshot.SolidWorksElevation);
        }

        private static void AddConnectionData(
            IDictionary<string, object> data,
            SolidWorksConnectionResult result)
        {
            // failure_reason and failure_stage map the same enum value in two ways. For example,
            // AccessDenied gives "access_denied" with stage "running_object_table".
            data["failure_reason"] = GetFailureCode(result.FailureReason);
            data["failure_stage"] = GetFailureStage(result.FailureReason);
            data["hresult"] = GetHResult(result.HResult);
            data["exception_type"] = GetOptionalValue(result.ExceptionType);
            data["connection_attempts"] = result.AttemptCount;
            data["connection_wait_seconds"] = result.WaitSeconds;
            data["initial_solidworks_process_count"] = result.ProcessCount;
            data["configured_executable_exists"] = result.ConfiguredExecutableExists;
            // The connection API and prog ID are fixed strings and are not read from the result.
            data["connection_api"] = "windows_running_object_table";
            data["solidworks_prog_id"] = "SldWorks.Application";
        }

        private static void AddProcessData(
            IDictionary<string, object> data,
            ProcessSnapshot snapshot)
        {
            data["solidworks_process_count"] = snapshot.ProcessCount;
            data["solidworks_version"] = snapshot.Version;
            data["ralroto_elevation"] = snapshot.RalrotoElevation;
            data["solidworks_elevation"] = snapshot.SolidWorksElevation;
            data["same_privilege_level"] = snapshot.HasSamePrivilegeLevel;
            data["same_windows_session"] = snapshot.HasSameWindowsSession;
        }

        private static ProcessSnapshot GetProcessSnapshot()
        {
            // Process objects hold operating-system handles, so every one is disposed in finally
            // after the snapshot has copied what it needs.
            Process[] processes = Process.GetProcessesByName("SLDWORKS");
            try
            {
                return ProcessSnapshot.Create(processes);
            }
            finally
            {
                foreach (Process process in processes)
                {
                    process.Dispose();
                }
            }
        }

        private static string GetFailureCode(SolidWorksConnectionFailureReason reason)
        {
            switch (reason)
            {
                case SolidWorksConnectionFailureReason.MultipleInstances:
                    return "multiple_instances";
                case SolidWorksConnectionFailureReason.ExecutableNotFound:
                    return "executable_not_found";
                case SolidWorksConnectionFailureReason.ApplicationStartFailed:
                    return "application_start_failed";
                case SolidWorksConnectionFailureReason.AccessDenied:
                    return "access_denied";
                case SolidWorksConnectionFailureReason.InteropMismatch:
                    return "interop_mismatch";
                // Any reason not listed, ApiUnavailable included, maps to "api_unavailable".
                default:
                    return "api_unavailable";
            }
        }

        private static string GetFailureStage(SolidWorksConnectionFailureReason reason)
        {
            switch (reason)
            {
                case SolidWorksConnectionFailureReason.MultipleInstances:
                    return "process_discovery";
                case SolidWorksConnectionFailureReason.ExecutableNotFound:
                case SolidWorksConnectionFailureReason.ApplicationStartFailed:
                    return "application_start";
                // AccessDenied, InteropMismatch and any other unlisted reason are reported as
                // failing at the running object table.
                default:
                    return "running_object_table";
            }
        }

        private static string GetHResult(int? hResult)
        {
            // Formats the 32-bit value as eight uppercase hex digits. Negative values print their
            // two's-complement bits, so -1 becomes "0xFFFFFFFF" and 5 becomes "0x00000005".
            return hResult == null ? null : "0x" + hResult.Value.ToString("X8");
        }

        private static string GetOptionalValue(string value)
        {
            // Blank or whitespace strings become null, so they appear as absent in both the data
            // and the fingerprint instead of as empty text.
            return string.IsNullOrWhiteSpace(value) ? null : value;
        }

        /// <summary>
        /// Holds a read-only copy of the process facts. Null members and "unknown" strings mean the
        /// value could not be determined; they do not mean false.
        /// </summary>
        private sealed class ProcessSnapshot
        {
            public int ProcessCount { get; private set; }

            public string Version { get; private set; }

            public string RalrotoElevation { get; private set; }

            public string SolidWorksElevation { get; private set; }

            public bool? HasSamePrivilegeLevel { get; private set; }

            public bool? HasSameWindowsSession { get; private set; }

            public static ProcessSnapshot Create(IEnumerable<Process> processes)
            {
                // The list is built once so the count and every per-process query below see the
                // same processes.
                List<Process> processList = processes.ToList();
                bool? currentElevation = GetCurrentElevation();
                List<bool> elevations = GetElevations(processList);
                // elevations holds only the processes whose token could be read, so comparing its
                // length with processList.Count reveals any unreadable process.
                string elevationState = GetElevationState(elevations, processList.Count);
                return new ProcessSnapshot
                {
                    ProcessCount = processList.Count,
                    Version = GetVersions(processList),
                    RalrotoElevation = GetElevationState(currentElevation),
                    SolidWorksElevation = elevationState,
                    HasSamePrivilegeLevel = GetPrivilegeMatch(currentElevation, elevations, processList.Count),
                    HasSameWindowsSession = GetSessionMatch(processList)
                };
            }

            private static bool? GetCurrentElevation()
            {
                bool isElevated;
                using (Process currentProcess = Process.GetCurrentProcess())
                {
                    return SolidWorksProcessPrivilegeService.TryGetIsElevated(
                            currentProcess, out isElevated)
                        ? (bool?)isElevated
                        : null;
                }
            }

            private static List<bool> GetElevations(IEnumerable<Process> processes)
            {
                var elevations = new List<bool>();
                foreach (Process process in processes)
                {
                    bool isElevated;
                    if (SolidWorksProcessPrivilegeService.TryGetIsElevated(
                        process, out isElevated))
                    {
                        elevations.Add(isElevated);
                    }
                }
                return elevations;
            }

            private static string GetElevationState(List<bool> elevations, int processCount)
            {
                // One unreadable process, or no process at all, makes the state unknown. Otherwise
                // two processes, one elevated and one not, give "mixed", and two elevated
                // processes give "elevated".
                if (processCount == 0 || elevations.Count != processCount)
                {
                    return "unknown";
                }
                if (elevations.All(value => value))
                {
                    return "elevated";
                }
                return elevations.All(value => !value) ? "standard" : "mixed";
            }

            private static string GetElevationState(bool? isElevated)
            {
                if (isElevated == null)
                {
                    return "unknown";
                }
                return isElevated.Value ? "elevated" : "standard";
            }

            private static bool? GetPrivilegeMatch(
                bool? ralrotoElevation,
                List<bool> solidWorksElevations,
                int processCount)
            {
                // The result is null unless three things hold: this process's elevation is known,
                // every SolidWorks process's elevation is known, and at least one process exists.
                // When they hold, it is true only if all processes match this process.
                return ralrotoElevation != null
                    && solidWorksElevations.Count == processCount
                    && processCount > 0
                    ? solidWorksElevations.All(value => value == ralrotoElevation.Value)
                    : (bool?)null;
            }

            private static bool? GetSessionMatch(List<Process> processes)
            {
                if (processes.Count == 0)
                {
                    return null;
                }
                using (Process currentProcess = Process.GetCurrentProcess())
                {
                    int currentSessionId = currentProcess.SessionId;
                    // A process whose session cannot be read yields null, which never equals an
                    // int. One such process therefore makes the result false rather than null.
                    return processes.All(
                        process => TryGetSessionId(process) == currentSessionId);
                }
            }

            private static int? TryGetSessionId(Process process)
            {
                try
                {
                    // An InvalidOperationException from reading the session, such as when no
                    // session is associated with the process, becomes null.
                    return process.SessionId;
                }
                catch (InvalidOperationException)
                {
                    return null;
                }
            }

            private static string GetVersions(IEnumerable<Process> processes)
            {
                // Blank versions from unreadable processes are dropped and duplicates are removed
                // case-insensitively. Two processes reporting the same version list it once, and
                // no readable version gives "unknown".
                string[] versions = processes
                    .Select(TryGetVersion)
                    .Where(version => version.Length > 0)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray();
                return versions.Length == 0 ? "unknown" : string.Join(", ", versions);
            }

            private static string TryGetVersion(Process process)
            {
                try
                {
                    // MainModule throws Win32Exception when the module cannot be read, for example
                    // without enough access, and InvalidOperationException once the process has
                    // exited. Both exceptions, and a null FileVersion, become an empty string.
                    return process.MainModule.FileVersionInfo.FileVersion ?? "";
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    return "";
                }
                catch (InvalidOperationException)
                {
                    return "";
                }
            }
        }
    }
}
