/*
 * Registers the add-in under HKEY_LOCAL_MACHINE, in both the 64-bit and the 32-bit registry view
 * on a 64-bit OS. The unelevated side checks the existing keys and starts this same executable
 * again with "runas" when they are missing or stale. TryExecute is the entry-point hook for that
 * elevated instance: it recognises the install or uninstall switch, writes or deletes the keys,
 * and reports the result through the process exit code. The assembly path is validated on both
 * sides, so the elevated run registers only the installed RALROTO-AddIn.dll.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security;
using Microsoft.Win32;

namespace ralroto.Services.SolidWorks
{
    internal sealed class SolidWorksAddInMachineRegistrationService
    {
        /// <summary>
        /// Command-line switches shared by the unelevated caller, which builds them in
        /// CreateStartInfo, and the elevated instance, which parses them in GetOperation.
        /// </summary>
        internal const string InstallCommand =
            "--install-solidworks-addin-machine-registration";
        internal const string UninstallCommand =
            "--uninstall-solidworks-addin-machine-registration";
        private const string ClassesRegistryPath = @"SOFTWARE\Classes\";
        private const string SolidWorksRegistryPath =
            @"SOFTWARE\SOLIDWORKS\AddIns\";
        private readonly string _executablePath;

        /// <summary>
        /// Uses the entry assembly's location as the executable to relaunch; the constructor throws
        /// InvalidOperationException when that location is unavailable.
        /// </summary>
        public SolidWorksAddInMachineRegistrationService()
            : this(GetExecutablePath())
        {
        }

        internal SolidWorksAddInMachineRegistrationService(
            string executablePath)
        {
            _executablePath = Path.GetFullPath(executablePath);
        }

        /// <summary>
        /// Also used by SolidWorksAddInInstallationService as the host application path it records
        /// for the installation folder.
        /// </summary>
        public string ExecutablePath
        {
            get { return _executablePath; }
        }

        /// <summary>
        /// Validation runs first, so a path that fails it throws instead of returning false.
        /// </summary>
        public bool IsRegistered(string assemblyPath)
        {
            return IsRegisteredInEveryView(
                GetValidatedAssemblyPath(assemblyPath));
        }

        /// <summary>
        /// Skips elevation when every view already points at this assembly; otherwise it relaunches
        /// the executable elevated with the install switch and the path, and returns whether that
        /// run exited with 0.
        /// </summary>
        public bool Install(string assemblyPath)
        {
            string validatedPath = GetValidatedAssemblyPath(assemblyPath);
            return IsRegisteredInEveryView(validatedPath) ||
                RunElevated(InstallCommand, validatedPath);
        }

        /// <summary>
        /// Returns true at once when none of the add-in, CLSID or ProgID keys exists in any view;
        /// otherwise it needs an elevated run with the uninstall switch.
        /// </summary>
        public bool Uninstall()
        {
            return !IsRegisteredInAnyView() || RunElevated(UninstallCommand);
        }

        /// <summary>
        /// Returns false with exit code 0 when the arguments are not a machine command, so the
        /// caller can continue with normal startup. Otherwise the operation runs here and exitCode
        /// holds 0 on success or 1 on an expected registry failure.
        /// </summary>
        public static bool TryExecute(string[] arguments, out int exitCode)
        {
            SolidWorksAddInMachineOperation operation =
                GetOperation(arguments);
            if (operation == SolidWorksAddInMachineOperation.None)
            {
                exitCode = 0;
                return false;
            }

            exitCode = Execute(operation, arguments);
            return true;
        }

        /// <summary>
        /// Install is chosen from the first argument alone, and its path count is checked later in
        /// GetCommandAssemblyPath. Uninstall needs exactly one argument, e.g. { UninstallCommand }
        /// gives Uninstall, but { UninstallCommand, "x" } gives None. Matching is case-sensitive.
        /// </summary>
        internal static SolidWorksAddInMachineOperation GetOperation(
            string[] arguments)
        {
            if (arguments == null || arguments.Length == 0)
                return SolidWorksAddInMachineOperation.None;

            if (string.Equals(
                arguments[0],
                InstallCommand,
                StringComparison.Ordinal))
            {
                return SolidWorksAddInMachineOperation.Install;
            }

            if (arguments.Length == 1 &&
                string.Equals(
                    arguments[0],
                    UninstallCommand,
                    StringComparison.Ordinal))
            {
                return SolidWorksAddInMachineOperation.Uninstall;
            }

            return SolidWorksAddInMachineOperation.None;
        }

        /// <summary>
        /// Exceptions outside IsExpectedRegistryException are not caught here and propagate out of
        /// the elevated process.
        /// </summary>
        private static int Execute(
            SolidWorksAddInMachineOperation operation,
            string[] arguments)
        {
            try
            {
                if (operation ==
                    SolidWorksAddInMachineOperation.Install)
                {
                    Register(GetCommandAssemblyPath(arguments));
                }
                else
                {
                    Unregister();
                }

                return 0;
            }
            catch (Exception exception)
                when (IsExpectedRegistryException(exception))
            {
                Trace.TraceError(
                    "[SWADDREG-001] Failed to change SolidWorks add-in " +
                    "registry: " + exception.Message);
                return 1;
            }
        }

        /// <summary>
        /// Exactly two arguments are required, the switch and the path; any other count throws
        /// ArgumentException, which Execute turns into exit code 1.
        /// </summary>
        private static string GetCommandAssemblyPath(string[] arguments)
        {
            if (arguments == null || arguments.Length != 2)
                throw new ArgumentException(
                    "The add-in assembly path was not provided.");

            return GetValidatedAssemblyPath(arguments[1]);
        }

        /// <summary>
        /// Blocks until the elevated process exits, and succeeds only on exit code 0. A missing
        /// executable, a process that did not start, or a declined elevation prompt, which surfaces
        /// as Win32Exception, are each traced and return false.
        /// </summary>
        private bool RunElevated(
            string command,
            string assemblyPath = null)
        {
            if (!File.Exists(_executablePath))
            {
                Trace.TraceWarning(
                    "[SWADDREG-002] RALROTO executable was not found for " +
                    "elevation.");
                return false;
            }

            try
            {
                using (Process process = Process.Start(
                    CreateStartInfo(command, assemblyPath)))
                {
                    if (process == null)
                    {
                        Trace.TraceWarning(
                            "[SWADDREG-004] Elevated RALROTO process was not " +
                            "started.");
                        return false;
                    }

                    process.WaitForExit();
                    return process.ExitCode == 0;
                }
            }
            catch (System.ComponentModel.Win32Exception exception)
            {
                Trace.TraceWarning(
                    "[SWADDREG-003] Machine registration was not approved: " +
                    exception.Message);
                return false;
            }
        }

        private ProcessStartInfo CreateStartInfo(
            string command,
            string assemblyPath)
        {
            // The validated path contains no double quote, so wrapping it in quotes keeps it one
            // argument despite the space in "SolidWorks Add-in". An example is:
            // --install-solidworks-addin-machine-registration "C:\...\RALROTO\SolidWorks
            // Add-in\RALROTO-AddIn.dll".
            string arguments = command;
            if (!string.IsNullOrWhiteSpace(assemblyPath))
                arguments += " " + QuoteArgument(assemblyPath);

            return new ProcessStartInfo
            {
                FileName = _executablePath,
                Arguments = arguments,
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden
            };
        }

        private static string QuoteArgument(string value)
        {
            return "\"" + value + "\"";
        }

        /// <summary>
        /// The same add-in, CLSID and ProgID keys are written into each view returned by
        /// GetRegistryViews. A failure in a later view leaves the earlier views already written.
        /// </summary>
        private static void Register(string assemblyPath)
        {
            AssemblyName assemblyName =
                AssemblyName.GetAssemblyName(assemblyPath);
            foreach (RegistryView view in GetRegistryViews())
            {
                using (RegistryKey machineKey = RegistryKey.OpenBaseKey(
                    RegistryHive.LocalMachine,
                    view))
                {
                    RegisterSolidWorksAddIn(machineKey);
                    RegisterComClass(
                        machineKey,
                        assemblyPath,
                        assemblyName);
                    RegisterProgId(machineKey);
                }
            }
        }

        private static void RegisterSolidWorksAddIn(RegistryKey machineKey)
        {
            using (RegistryKey addInKey = CreateRequiredSubKey(
                machineKey,
                GetSolidWorksRegistryPath()))
            {
                // The default value 1 and the Title are exactly what IsExpectedAddInRegistration
                // later checks; changing either here without changing the check makes every later
                // Install call request elevation again.
                addInKey.SetValue(null, 1, RegistryValueKind.DWord);
                addInKey.SetValue("Title", "RALROTO Add-in");
                addInKey.SetValue(
                    "Description",
                    "RALROTO commands for SOLIDWORKS sketches.");
            }
        }

        private static void RegisterComClass(
            RegistryKey machineKey,
            string assemblyPath,
            AssemblyName assemblyName)
        {
            using (RegistryKey classKey = CreateRequiredSubKey(
                machineKey,
                GetComClassRegistryPath()))
            {
                classKey.SetValue(
                    null,
                    "Ralroto.SolidWorksAddIn.RalrotoSolidWorksAddIn");
                using (RegistryKey progIdKey =
                    CreateRequiredSubKey(classKey, "ProgId"))
                {
                    progIdKey.SetValue(null, "RALROTO.SolidWorksAddIn");
                }

                using (CreateRequiredSubKey(
                    classKey,
                    @"Implemented Categories\{62C8FE65-4EBB-45E7-B440-6E39B2CDBF29}"))
                {
                }

                WriteInprocServer(
                    classKey,
                    "InprocServer32",
                    assemblyPath,
                    assemblyName);
                // Adds a copy of the InprocServer32 values under a subkey named after the assembly
                // version; only the unversioned key is read back by IsExpectedComRegistration.
                WriteInprocServer(
                    classKey,
                    @"InprocServer32\" + assemblyName.Version,
                    assemblyPath,
                    assemblyName);
            }
        }

        private static void WriteInprocServer(
            RegistryKey classKey,
            string keyName,
            string assemblyPath,
            AssemblyName assemblyName)
        {
            using (RegistryKey serverKey =
                CreateRequiredSubKey(classKey, keyName))
            {
                serverKey.SetValue(null, "mscoree.dll");
                serverKey.SetValue("ThreadingModel", "Both");
                serverKey.SetValue(
                    "Class",
                    "Ralroto.SolidWorksAddIn.RalrotoSolidWorksAddIn");
                serverKey.SetValue("Assembly", assemblyName.FullName);
                serverKey.SetValue("RuntimeVersion", "v4.0.30319");
                serverKey.SetValue("CodeBase", assemblyName.CodeBase);
            }
        }

        private static void RegisterProgId(RegistryKey machineKey)
        {
            using (RegistryKey progIdKey = CreateRequiredSubKey(
                machineKey,
                GetProgIdRegistryPath()))
            using (RegistryKey clsidKey =
                CreateRequiredSubKey(progIdKey, "CLSID"))
            {
                progIdKey.SetValue(
                    null,
                    "Ralroto.SolidWorksAddIn.RalrotoSolidWorksAddIn");
                clsidKey.SetValue(null, GetClassId());
            }
        }

        /// <summary>
        /// CreateSubKey can return null; that case is turned into InvalidOperationException, which
        /// Execute reports as exit code 1.
        /// </summary>
        private static RegistryKey CreateRequiredSubKey(
            RegistryKey parentKey,
            string path)
        {
            RegistryKey key = parentKey.CreateSubKey(path);
            if (key == null)
                throw new InvalidOperationException(
                    "SolidWorks add-in registry key was not created.");

            return key;
        }

        /// <summary>
        /// Deletes the three key trees in every view and ignores those that are missing, so running
        /// it twice, or after a partial registration, does not fail.
        /// </summary>
        private static void Unregister()
        {
            foreach (RegistryView view in GetRegistryViews())
            {
                using (RegistryKey machineKey = RegistryKey.OpenBaseKey(
                    RegistryHive.LocalMachine,
                    view))
                {
                    machineKey.DeleteSubKeyTree(
                        GetSolidWorksRegistryPath(),
                        throwOnMissingSubKey: false);
                    machineKey.DeleteSubKeyTree(
                        GetComClassRegistryPath(),
                        throwOnMissingSubKey: false);
                    machineKey.DeleteSubKeyTree(
                        GetProgIdRegistryPath(),
                        throwOnMissingSubKey: false);
                }
            }
        }

        private static bool IsRegisteredInEveryView(string assemblyPath)
        {
            foreach (RegistryView view in GetRegistryViews())
            {
                if (!IsRegistrationValid(view, assemblyPath))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// A view is valid only if the add-in key has the expected default value and title and the
        /// unversioned InprocServer32 key has the expected class and a CodeBase for this assembly;
        /// any missing key makes it invalid.
        /// </summary>
        private static bool IsRegistrationValid(
            RegistryView view,
            string assemblyPath)
        {
            using (RegistryKey machineKey = RegistryKey.OpenBaseKey(
                RegistryHive.LocalMachine,
                view))
            using (RegistryKey addInKey = machineKey.OpenSubKey(
                GetSolidWorksRegistryPath()))
            using (RegistryKey inprocKey = machineKey.OpenSubKey(
                GetComClassRegistryPath() + @"\InprocServer32"))
            {
                return IsExpectedAddInRegistration(addInKey)
                    && IsExpectedComRegistration(inprocKey, assemblyPath);
            }
        }

        private static bool IsExpectedAddInRegistration(RegistryKey addInKey)
        {
            if (addInKey == null)
                return false;

            // A DWORD comes back from GetValue as a boxed int, so only an int 1 matches; a string
            // "1" or any other number does not.
            return object.Equals(addInKey.GetValue(null), 1)
                && string.Equals(
                    Convert.ToString(addInKey.GetValue("Title")),
                    "RALROTO Add-in",
                    StringComparison.Ordinal);
        }

        private static bool IsExpectedComRegistration(
            RegistryKey inprocKey,
            string assemblyPath)
        {
            if (inprocKey == null)
                return false;

            // CodeBase is compared case-insensitively against the URI computed from the given
            // assembly path, so keys left by an install in another folder count as stale.
            return string.Equals(
                    Convert.ToString(inprocKey.GetValue("Class")),
                    "Ralroto.SolidWorksAddIn.RalrotoSolidWorksAddIn",
                    StringComparison.Ordinal)
                && string.Equals(
                    Convert.ToString(inprocKey.GetValue("CodeBase")),
                    AssemblyName.GetAssemblyName(assemblyPath).CodeBase,
                    StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsRegisteredInAnyView()
        {
            foreach (RegistryView view in GetRegistryViews())
            {
                if (HasAnyRegistration(view))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Any one of the three keys existing is enough to require an elevated uninstall.
        /// </summary>
        private static bool HasAnyRegistration(RegistryView view)
        {
            using (RegistryKey machineKey = RegistryKey.OpenBaseKey(
                RegistryHive.LocalMachine,
                view))
            using (RegistryKey addInKey = machineKey.OpenSubKey(
                GetSolidWorksRegistryPath()))
            using (RegistryKey classKey = machineKey.OpenSubKey(
                GetComClassRegistryPath()))
            using (RegistryKey progIdKey = machineKey.OpenSubKey(
                GetProgIdRegistryPath()))
            {
                return addInKey != null || classKey != null ||
                    progIdKey != null;
            }
        }

        /// <summary>
        /// The path must end in RALROTO\SolidWorks Add-in\RALROTO-AddIn.dll, exist on disk and
        /// contain no double quote, so the elevated process only registers the installed copy. It
        /// throws ArgumentException or FileNotFoundException otherwise.
        /// </summary>
        private static string GetValidatedAssemblyPath(string assemblyPath)
        {
            if (string.IsNullOrWhiteSpace(assemblyPath) ||
                assemblyPath.IndexOf('"') >= 0)
            {
                throw new ArgumentException(
                    "The add-in assembly path is invalid.");
            }

            string fullPath = Path.GetFullPath(assemblyPath);
            string expectedSuffix = Path.Combine(
                "RALROTO",
                "SolidWorks Add-in",
                "RALROTO-AddIn.dll");
            if (!fullPath.EndsWith(
                expectedSuffix,
                StringComparison.OrdinalIgnoreCase)
                || !File.Exists(fullPath))
            {
                throw new FileNotFoundException(
                    "The installed RALROTO Add-in assembly was not found.",
                    fullPath);
            }

            // The file name alone is not enough: the assembly's own simple name must also be
            // RALROTO-AddIn. A non-.NET file already fails when its assembly name is read.
            ValidateAssemblyName(fullPath);
            return fullPath;
        }

        private static void ValidateAssemblyName(string assemblyPath)
        {
            AssemblyName assemblyName = AssemblyName.GetAssemblyName(
                assemblyPath);
            string expectedName = Path.GetFileNameWithoutExtension(
                "RALROTO-AddIn.dll");
            if (!string.Equals(
                assemblyName.Name,
                expectedName,
                StringComparison.Ordinal))
            {
                throw new BadImageFormatException(
                    "The selected assembly is not RALROTO Add-in.");
            }
        }

        /// <summary>
        /// A 32-bit OS has only the 32-bit view; on a 64-bit OS both views are used, so 64-bit and
        /// 32-bit COM clients resolve the same class.
        /// </summary>
        private static RegistryView[] GetRegistryViews()
        {
            if (!Environment.Is64BitOperatingSystem)
                return new[] { RegistryView.Registry32 };

            return new[] { RegistryView.Registry64, RegistryView.Registry32 };
        }

        private static bool IsExpectedRegistryException(Exception exception)
        {
            return exception is UnauthorizedAccessException ||
                exception is SecurityException ||
                exception is IOException ||
                exception is ArgumentException ||
                exception is BadImageFormatException ||
                exception is InvalidOperationException;
        }

        /// <summary>
        /// Must match the class ID used by SolidWorksAddInInstallationService for the per-user
        /// keys.
        /// </summary>
        private static string GetClassId()
        {
            return "{0EA0F28B-2C84-4DA8-B8B3-0C7BCAAC2F70}";
        }

        private static string GetSolidWorksRegistryPath()
        {
            return SolidWorksRegistryPath + GetClassId();
        }

        private static string GetComClassRegistryPath()
        {
            return ClassesRegistryPath + @"CLSID\" + GetClassId();
        }

        private static string GetProgIdRegistryPath()
        {
            return ClassesRegistryPath + "RALROTO.SolidWorksAddIn";
        }

        private static string GetExecutablePath()
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly == null ||
                string.IsNullOrWhiteSpace(entryAssembly.Location))
            {
                throw new InvalidOperationException(
                    "RALROTO executable path is unavailable.");
            }

            return entryAssembly.Location;
        }
    }
}
