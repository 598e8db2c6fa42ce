/*
 * Builds DiagnosticEvent objects. Create merges caller data with a snapshot of process and machine
 * facts. CreateExceptionEvent first turns an exception into bounded, text-only data: type,
 * HRESULT, a capped stack, the inner-exception chain and a SHA-256 fingerprint. Constants keep the
 * payload bounded: 25 frames for the main stack, 3 frames for each of up to 5 chained exceptions,
 * 20 assemblies, and strings capped at 128 or 256 characters. Helpers that query the runtime or OS
 * catch their failures and return 'unknown', -1, an empty string or null; callers filter these out
 * or pass them through.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using ralroto.Models.Diagnostics;

namespace ralroto.Services.Diagnostics
{
    internal static class DiagnosticEventFactory
    {
        private const string ApplicationName = "ralroto-desktop";
        private const int MaximumStackFrames = 25;
        private const int MaximumInnerStackFrames = 3;
        private const int MaximumExceptionDepth = 5;
        private const int MaximumLoadedAssemblies = 20;

        /// <summary>
        /// RtlGetVersion reports the running OS version without the manifest-based compatibility
        /// shimming that affects the Win32 version APIs.
        /// </summary>
        [DllImport("ntdll.dll", CharSet = CharSet.Unicode)]
        private static extern int RtlGetVersion(ref WindowsVersionInfo versionInfo);

        public static DiagnosticEvent Create(
            string eventType,
            string severity,
            IDictionary<string, object> data)
        {
            // Copied so the caller's dictionary is never changed. Environment keys are written
            // afterwards and replace any caller value under the same key.
            Dictionary<string, object> eventData = data == null
                ? new Dictionary<string, object>()
                : new Dictionary<string, object>(data);
            AddEnvironmentData(eventData);

            return new DiagnosticEvent(
                eventType,
                severity,
                ApplicationName,
                GetApplicationVersion(),
                eventData);
        }

        public static DiagnosticEvent CreateExceptionEvent(
            Exception exception,
            string eventType,
            string origin,
            bool isTerminating)
        {
            // A null exception is replaced with an empty Exception, so every field below can still
            // be filled.
            if (exception == null)
            {
                exception = new Exception();
            }

            // Computed once and used both as the reported frames and as the fingerprint input, so
            // the two always agree.
            string[] stackFrames = GetStackFrames(exception);
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "origin", origin ?? "unknown" },
                { "is_terminating", isTerminating },
                { "exception_type", GetExceptionType(exception) },
                { "hresult", GetHResult(exception.HResult) },
                { "exception_chain", GetExceptionChain(exception) },
                { "stack_frames", stackFrames },
                { "stack_fingerprint", GetFingerprint(exception, stackFrames) }
            };

            // Exception events always carry the severity 'critical'.
            return Create(eventType, "critical", data);
        }

        public static string CreateStableFingerprint(params string[] values)
        {
            // Null gives the hash of an empty string. Values are joined with '|', so ("a", "b")
            // and ("a|b") produce the same hash.
            string value = values == null ? "" : string.Join("|", values);
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(value));
                // BitConverter yields 'AB-CD-…'. Dropping the dashes and lowering the case gives
                // 64 lowercase hex characters for the 32-byte digest.
                return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
            }
        }

        private static void AddEnvironmentData(IDictionary<string, object> data)
        {
            // Architecture is reported only as x64 or x86; any 64-bit process or OS maps to x64.
            data["process_architecture"] = Environment.Is64BitProcess ? "x64" : "x86";
            data["os_architecture"] = Environment.Is64BitOperatingSystem ? "x64" : "x86";
            data["dotnet_version"] = Environment.Version.ToString();
            data["windows_version"] = GetWindowsVersion();
            data["ui_culture"] = CultureInfo.CurrentUICulture.Name;
            data["processor_count"] = Environment.ProcessorCount;
            // GetTotalMemory(false) reads the current managed heap size without forcing a
            // collection.
            data["managed_memory_mb"] = GetMegabytes(System.GC.GetTotalMemory(false));
            // A value of -1 from either helper below means the process query failed.
            data["working_set_mb"] = GetWorkingSetMegabytesOrUnknown();
            data["application_uptime_seconds"] = GetUptimeSecondsOrUnknown();
            data["loaded_assemblies"] = GetLoadedAssemblies();
        }

        private static string GetApplicationVersion()
        {
            // Prefers the informational version, which can carry pre-release or build text. Falls
            // back to the assembly version, then to 'unknown'.
            Assembly assembly = Assembly.GetExecutingAssembly();
            AssemblyInformationalVersionAttribute informationalVersion = assembly
                .GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false)
                .OfType<AssemblyInformationalVersionAttribute>()
                .FirstOrDefault();
            if (informationalVersion != null &&
                !string.IsNullOrWhiteSpace(informationalVersion.InformationalVersion))
            {
                return informationalVersion.InformationalVersion;
            }

            Version version = assembly.GetName().Version;
            return version == null ? "unknown" : version.ToString();
        }

        private static string[] GetStackFrames(Exception exception)
        {
            // Passing true requests file and line info, which is present only when symbols are
            // available.
            StackFrame[] frames = new StackTrace(exception, true).GetFrames();
            if (frames == null)
            {
                return new string[0];
            }

            // Frames without a resolvable method come back as empty strings and are dropped before
            // Take, so up to 25 named frames are kept, not just the first 25 raw frames.
            return frames
                .Select(TryGetMethodName)
                .Where(name => name.Length > 0)
                .Take(MaximumStackFrames)
                .ToArray();
        }

        private static string TryGetMethodName(StackFrame frame)
        {
            try
            {
                MethodBase method = frame == null ? null : frame.GetMethod();
                if (method == null)
                {
                    return "";
                }

                // DeclaringType can be null (for example for global methods), so 'unknown' is used
                // as the type part.
                string typeName = GetLimitedValue(
                    (method.DeclaringType == null ? "unknown" : method.DeclaringType.FullName) +
                        "." + method.Name,
                    256);
                // Only the file name is kept, without its directory. A missing name becomes
                // 'unknown' through GetLimitedValue, so the line number alone decides whether the
                // suffix is added.
                string fileName = GetLimitedValue(Path.GetFileName(frame.GetFileName()), 128);
                int lineNumber = frame.GetFileLineNumber();

                return string.IsNullOrWhiteSpace(fileName) || lineNumber <= 0
                    ? typeName
                    : typeName + " (" + fileName + ":" + lineNumber + ")";
            }
            catch (Exception)
            {
                // Any failure while reading the frame returns the empty marker that GetStackFrames
                // filters out.
                return "";
            }
        }

        private static object[] GetExceptionChain(Exception exception)
        {
            List<object> chain = new List<object>();
            Exception current = exception;
            // Walks from the outermost exception through InnerException, keeping at most 5 entries
            // of 3 frames each. Entry 0 is the same exception as the top-level fields.
            while (current != null && chain.Count < MaximumExceptionDepth)
            {
                string[] frames = GetStackFrames(current).Take(MaximumInnerStackFrames).ToArray();
                chain.Add(new Dictionary<string, object>
                {
                    { "exception_type", GetExceptionType(current) },
                    { "hresult", GetHResult(current.HResult) },
                    { "stack_frames", frames }
                });
                current = current.InnerException;
            }
            return chain.ToArray();
        }

        /// <summary>
        /// The input is the exception type plus the reported frames. The same throw site hashes the
        /// same across runs, but frames with file and line text hash differently from frames
        /// without it.
        /// </summary>
        private static string GetFingerprint(Exception exception, IEnumerable<string> stackFrames)
        {
            return CreateStableFingerprint(
                GetExceptionType(exception),
                string.Join("|", stackFrames));
        }

        private static string GetExceptionType(Exception exception)
        {
            // FullName can be null; the short Name is used in that case.
            return GetLimitedValue(exception.GetType().FullName ?? exception.GetType().Name, 256);
        }

        private static string GetHResult(int hResult)
        {
            // Eight uppercase hex digits, with negative values shown by their two's-complement
            // bits: 5 gives '0x00000005' and -1 gives '0xFFFFFFFF'.
            return "0x" + hResult.ToString("X8");
        }

        private static object[] GetLoadedAssemblies()
        {
            // Sorted by priority and then by name before Take, so the 20 kept favour priority-0
            // and priority-1 names over the rest. Assemblies whose name cannot be read are
            // skipped.
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(TryGetAssemblyInfo)
                .Where(info => info != null)
                .OrderBy(GetAssemblyPriority)
                .ThenBy(info => Convert.ToString(info["name"]))
                .Take(MaximumLoadedAssemblies)
                .Cast<object>()
                .ToArray();
        }

        private static string GetWindowsVersion()
        {
            // Size must hold the struct's marshalled size before the call, because the native
            // function reads it to tell which structure it received.
            WindowsVersionInfo versionInfo = new WindowsVersionInfo
            {
                Size = Marshal.SizeOf(typeof(WindowsVersionInfo))
            };

            try
            {
                // A nonzero NTSTATUS means the call failed.
                if (RtlGetVersion(ref versionInfo) != 0)
                {
                    return "unknown";
                }
            }
            catch (DllNotFoundException)
            {
                // A missing library or entry point returns 'unknown' instead of throwing.
                return "unknown";
            }
            catch (EntryPointNotFoundException)
            {
                return "unknown";
            }

            // Formatted with the invariant culture. Major 10, minor 0 and build 1234 give
            // 'Microsoft Windows NT 10.0.1234.0'.
            return string.Format(
                CultureInfo.InvariantCulture,
                "Microsoft Windows NT {0}.{1}.{2}.0",
                versionInfo.MajorVersion,
                versionInfo.MinorVersion,
                versionInfo.BuildNumber);
        }

        /// <summary>
        /// The field order and the 128-character inline string must match the native OSVERSIONINFOW
        /// layout that RtlGetVersion fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WindowsVersionInfo
        {
            public int Size;
            public int MajorVersion;
            public int MinorVersion;
            public int BuildNumber;
            public int PlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string ServicePack;
        }

        private static int GetAssemblyPriority(IDictionary<string, object> assemblyInfo)
        {
            string name = Convert.ToString(assemblyInfo["name"]);
            // Prefix matches ignore case. Names starting with 'ralroto' rank 0, the second prefix
            // ranks 1, and all others rank 2.
            if (name.StartsWith("ralroto", StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }

            if (name.StartsWith("SolidWorks", StringComparison.OrdinalIgnoreCase))
            {
                return 1;
            }

            return 2;
        }

        private static Dictionary<string, object> TryGetAssemblyInfo(Assembly assembly)
        {
            try
            {
                AssemblyName name = assembly.GetName();
                return new Dictionary<string, object>
                {
                    { "name", GetLimitedValue(name.Name, 128) },
                    { "version", name.Version == null ? "unknown" : name.Version.ToString() }
                };
            }
            catch (Exception)
            {
                // Null marks an assembly whose name could not be read; GetLoadedAssemblies filters
                // these out.
                return null;
            }
        }

        private static long GetWorkingSetMegabytesOrUnknown()
        {
            try
            {
                using (Process currentProcess = Process.GetCurrentProcess())
                {
                    return GetMegabytes(currentProcess.WorkingSet64);
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        private static long GetUptimeSecondsOrUnknown()
        {
            try
            {
                using (Process currentProcess = Process.GetCurrentProcess())
                {
                    // Local now minus the local StartTime, truncated to whole seconds, so 90.9 s
                    // becomes 90.
                    TimeSpan uptime = DateTime.Now - currentProcess.StartTime;
                    return (long)uptime.TotalSeconds;
                }
            }
            catch (Exception)
            {
                return -1;
            }
        }

        private static string GetLimitedValue(string value, int maximumLength)
        {
            // Null or empty becomes 'unknown', so capped fields are never empty. Longer values are
            // cut to maximumLength characters with no marker.
            if (string.IsNullOrEmpty(value))
            {
                return "unknown";
            }

            return value.Length <= maximumLength
                ? value
                : value.Substring(0, maximumLength);
        }

        private static long GetMegabytes(long bytes)
        {
            // Integer division truncates: 1,572,864 bytes (1.5 MB) gives 1.
            return bytes / 1024L / 1024L;
        }
    }
}
