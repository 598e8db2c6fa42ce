/*
 * Installs, updates and removes the RALROTO add-in for SOLIDWORKS for the current user. The add-in
 * DLL is copied from the application's AddIns folder into a per-user folder under local
 * application data, and COM and startup keys are written under HKEY_CURRENT_USER. Machine-wide
 * registration is handed to SolidWorksAddInMachineRegistrationService, which may raise an
 * elevation prompt. If SOLIDWORKS is running, the add-in is unloaded before the copy and loaded
 * again afterwards. If the machine step fails, the per-user keys and the copied files are removed
 * again.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using SolidWorks.Interop.sldworks;
using ralroto.Models.SolidWorks;
using Ralroto.SolidWorksAddIn;

namespace ralroto.Services.SolidWorks
{
    internal sealed class SolidWorksAddInInstallationService
    {
        /// <summary>
        /// Largest gap, in seconds, between the installed and payload write times that still counts
        /// as the same file in IsInstalledAssemblyOutdated.
        /// </summary>
        private const double WriteTimeToleranceSeconds = 2.0;
        /// <summary>
        /// Status codes compared with the integers returned by SldWorks.LoadAddIn and UnloadAddIn;
        /// a load that reports the add-in as already loaded is also treated as success.
        /// </summary>
        private const int AddInLoadSuccess = 0;
        private const int AddInLoadAlreadyLoaded = 2;
        private const int AddInUnloadSuccess = 0;
        private readonly string _applicationFolder;
        private readonly string _localApplicationDataFolder;
        private readonly SolidWorksAddInMachineRegistrationService
            _machineRegistrationService;

        /// <summary>
        /// Uses the process base directory as the payload source and the user's
        /// LocalApplicationData as the install root; the machine service takes its executable path
        /// from the entry assembly.
        /// </summary>
        public SolidWorksAddInInstallationService()
            : this(
                AppDomain.CurrentDomain.BaseDirectory,
                Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData),
                new SolidWorksAddInMachineRegistrationService())
        {
        }

        /// <summary>
        /// The machine registration service is built from ralroto-2.exe in the given application
        /// folder rather than from the entry assembly.
        /// </summary>
        internal SolidWorksAddInInstallationService(
            string applicationFolder,
            string localApplicationDataFolder)
            : this(
                applicationFolder,
                localApplicationDataFolder,
                new SolidWorksAddInMachineRegistrationService(
                    Path.Combine(applicationFolder, "ralroto-2.exe")))
        {
        }

        internal SolidWorksAddInInstallationService(
            string applicationFolder,
            string localApplicationDataFolder,
            SolidWorksAddInMachineRegistrationService
                machineRegistrationService)
        {
            // Both folders are made absolute once here, so the derived payload and install paths,
            // and the comparison in IsInstallationFolderSafe, all start from the same normalized
            // roots; an invalid path throws from the constructor.
            _applicationFolder = Path.GetFullPath(applicationFolder);
            _localApplicationDataFolder =
                Path.GetFullPath(localApplicationDataFolder);
            _machineRegistrationService = machineRegistrationService ??
                throw new ArgumentNullException(
                    nameof(machineRegistrationService));
        }

        /// <summary>
        /// Returns PayloadMissing without touching anything when the bundled DLL is absent;
        /// otherwise each step below runs in order, and an expected exception in any of them
        /// becomes InstallFailed.
        /// </summary>
        public SolidWorksAddInOperationResult Install()
        {
            string payloadPath = GetPayloadPath();
            if (!File.Exists(payloadPath))
                return SolidWorksAddInOperationResult.Failure(
                    SolidWorksAddInOperationStatus.PayloadMissing);

            try
            {
                string targetPath = GetInstalledAssemblyPath();
                // Holds a null reference when SOLIDWORKS is not running; both the unload and the
                // final load steps skip their calls in that case.
                var application = SolidWorksConnectionService
                    .GetRunningApplication();
                // Unloads an existing installed copy first, so the overwrite below is not
                // attempted while the running application has that DLL loaded; the unload result
                // is not checked.
                TryUnloadBeforeUpdate(application, targetPath);
                CopyPayload(payloadPath, targetPath);
                SetHostApplicationPath(targetPath);
                // Per-user registration reads the assembly name from the copied file, so it must
                // run after CopyPayload.
                RegisterCurrentUserAddIn(targetPath);
                if (!_machineRegistrationService.Install(targetPath))
                {
                    // Machine registration was declined or failed, so the per-user keys and the
                    // installation folder just created are removed again before reporting failure.
                    RollbackCurrentUserInstall();
                    return SolidWorksAddInOperationResult.Failure(
                        SolidWorksAddInOperationStatus.MachineRegistrationFailed);
                }

                return LoadIntoRunningApplication(application, targetPath);
            }
            catch (Exception exception)
                when (IsExpectedInstallException(exception))
            {
                return SolidWorksAddInOperationResult.Failure(
                    SolidWorksAddInOperationStatus.InstallFailed);
            }
        }

        /// <summary>
        /// Runs in the reverse order of Install: unload from a running SOLIDWORKS, remove the
        /// machine keys, then the per-user keys and files; a failed unload or machine step stops
        /// here with nothing removed.
        /// </summary>
        public SolidWorksAddInOperationResult Uninstall()
        {
            try
            {
                string targetPath = GetInstalledAssemblyPath();
                if (!TryUnload(
                    SolidWorksConnectionService.GetRunningApplication(),
                    targetPath))
                {
                    return SolidWorksAddInOperationResult.Failure(
                        SolidWorksAddInOperationStatus.UnloadFailed);
                }

                if (!_machineRegistrationService.Uninstall())
                {
                    return SolidWorksAddInOperationResult.Failure(
                        SolidWorksAddInOperationStatus
                            .MachineRegistrationFailed);
                }

                UnregisterCurrentUserAddIn();
                DeleteInstallationFiles();

                return SolidWorksAddInOperationResult.Success(
                    SolidWorksAddInOperationStatus.Uninstalled);
            }
            catch (Exception exception)
                when (IsExpectedInstallException(exception))
            {
                return SolidWorksAddInOperationResult.Failure(
                    SolidWorksAddInOperationStatus.InstallFailed);
            }
        }

        /// <summary>
        /// Refreshes an existing installation from a newer payload and returns true only when
        /// Install succeeds. It returns false, without reinstalling, when nothing is installed,
        /// when the files match, when SOLIDWORKS is running, or when the machine keys do not point
        /// at the installed copy. The host application path is corrected even when no reinstall
        /// follows.
        /// </summary>
        public bool UpdateInstalledAddIn()
        {
            try
            {
                string installedPath = GetInstalledAssemblyPath();
                if (!File.Exists(installedPath))
                    return false;

                if (IsHostApplicationPathOutdated(installedPath))
                    SetHostApplicationPath(installedPath);

                if (!IsInstalledAssemblyOutdated(installedPath))
                    return false;

                if (SolidWorksConnectionService.IsApplicationRunning())
                    return false;

                // The machine registration is not refreshed here: if it does not point at this
                // installed copy, Install would need an elevation prompt, so the update is
                // skipped.
                if (!_machineRegistrationService.IsRegistered(installedPath))
                    return false;

                return Install().IsSuccessful;
            }
            catch (Exception exception)
                when (IsExpectedInstallException(exception))
            {
                Trace.TraceWarning(
                    "[ADDININSTALL-001] The installed SOLIDWORKS add-in was " +
                    "not updated. " + exception.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns false when no payload is bundled. A size difference marks the copy as outdated;
        /// equal sizes fall back to comparing write times, e.g. a gap of 1.5 s is within the 2.0 s
        /// tolerance and counts as current, while 3 s counts as outdated.
        /// </summary>
        private bool IsInstalledAssemblyOutdated(string installedPath)
        {
            var payload = new FileInfo(GetPayloadPath());
            if (!payload.Exists)
                return false;

            var installed = new FileInfo(installedPath);
            if (installed.Length != payload.Length)
                return true;

            double timeDelta = Math.Abs(
                (installed.LastWriteTimeUtc - payload.LastWriteTimeUtc)
                    .TotalSeconds);
            return timeDelta > WriteTimeToleranceSeconds;
        }

        /// <summary>
        /// Compares case-insensitively the executable path stored for the installation folder with
        /// the path of the executable that would perform elevation.
        /// </summary>
        private bool IsHostApplicationPathOutdated(string installedPath)
        {
            string registeredPath = AddInHostApplication.GetPath(
                Path.GetDirectoryName(installedPath));
            return !string.Equals(
                registeredPath,
                _machineRegistrationService.ExecutablePath,
                StringComparison.OrdinalIgnoreCase);
        }

        internal string GetInstalledAssemblyPath()
        {
            return Path.Combine(
                GetInstallationFolder(),
                "RALROTO-AddIn.dll");
        }

        /// <summary>
        /// Source location of the bundled add-in: &lt;application
        /// folder&gt;\AddIns\RALROTO-AddIn\RALROTO-AddIn.dll.
        /// </summary>
        internal string GetPayloadPath()
        {
            return Path.Combine(
                _applicationFolder,
                "AddIns",
                "RALROTO-AddIn",
                "RALROTO-AddIn.dll");
        }

        /// <summary>
        /// Per-user target folder. DeleteInstallationFiles removes it recursively, and
        /// IsInstallationFolderSafe rebuilds the same path on its own for comparison.
        /// </summary>
        private string GetInstallationFolder()
        {
            return Path.Combine(
                _localApplicationDataFolder,
                "RALROTO",
                "SolidWorks Add-in");
        }

        private static void TryUnloadBeforeUpdate(
            SldWorks application,
            string targetPath)
        {
            if (application == null || !File.Exists(targetPath))
                return;

            application.UnloadAddIn(targetPath);
        }

        private void SetHostApplicationPath(string targetPath)
        {
            AddInHostApplication.SetPath(
                Path.GetDirectoryName(targetPath),
                _machineRegistrationService.ExecutablePath);
        }

        /// <summary>
        /// Creates the target folder if needed and overwrites any earlier copy in place.
        /// </summary>
        private static void CopyPayload(string sourcePath, string targetPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(targetPath));
            File.Copy(sourcePath, targetPath, overwrite: true);
        }

        /// <summary>
        /// With no running SOLIDWORKS, the install is reported as Installed without a load attempt;
        /// otherwise a load result of success or already loaded gives InstalledAndLoaded, and any
        /// other code gives LoadFailed.
        /// </summary>
        private static SolidWorksAddInOperationResult
            LoadIntoRunningApplication(
                SldWorks application,
                string targetPath)
        {
            if (application == null)
                return SolidWorksAddInOperationResult.Success(
                    SolidWorksAddInOperationStatus.Installed);

            int loadStatus = application.LoadAddIn(targetPath);
            if (loadStatus == AddInLoadSuccess
                || loadStatus == AddInLoadAlreadyLoaded)
            {
                return SolidWorksAddInOperationResult.Success(
                    SolidWorksAddInOperationStatus.InstalledAndLoaded);
            }

            return SolidWorksAddInOperationResult.Failure(
                SolidWorksAddInOperationStatus.LoadFailed);
        }

        /// <summary>
        /// Counts as success when there is nothing to unload, either because SOLIDWORKS is not
        /// running or because the add-in object for this class ID is not present; only an actual
        /// unload call can fail it.
        /// </summary>
        private static bool TryUnload(SldWorks application, string targetPath)
        {
            if (application == null || !IsAddInLoaded(application))
                return true;

            int unloadStatus = application.UnloadAddIn(targetPath);
            return unloadStatus == AddInUnloadSuccess;
        }

        /// <summary>
        /// A COMException from GetAddInObject is read as "not loaded" rather than passed to the
        /// caller.
        /// </summary>
        private static bool IsAddInLoaded(SldWorks application)
        {
            try
            {
                return application.GetAddInObject(GetClassId()) != null;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the per-user COM class, the ProgID and the startup flag under HKEY_CURRENT_USER.
        /// These keys hold the same values the machine service writes under HKEY_LOCAL_MACHINE.
        /// BadImageFormatException from reading the assembly name is one of the exceptions Install
        /// expects.
        /// </summary>
        private static void RegisterCurrentUserAddIn(string assemblyPath)
        {
            var assemblyName =
                System.Reflection.AssemblyName.GetAssemblyName(assemblyPath);
            RegisterComClass(assemblyPath, assemblyName);
            RegisterProgId();
            RegisterStartup();
        }

        private static void RegisterComClass(
            string assemblyPath,
            System.Reflection.AssemblyName assemblyName)
        {
            string classPath = @"Software\Classes\CLSID\" + GetClassId();

            using (RegistryKey classKey = Registry.CurrentUser
                .CreateSubKey(classPath))
            {
                classKey.SetValue(
                    null,
                    "Ralroto.SolidWorksAddIn.RalrotoSolidWorksAddIn");
                using (RegistryKey progIdKey = classKey.CreateSubKey("ProgId"))
                {
                    progIdKey.SetValue(
                        null,
                        "RALROTO.SolidWorksAddIn");
                }

                // The category key is only created; it carries no values, so the empty using block
                // just disposes it.
                using (classKey.CreateSubKey(
                    @"Implemented Categories\{62C8FE65-4EBB-45E7-B440-6E39B2CDBF29}"))
                {
                }

                WriteInprocServer(
                    classKey,
                    "InprocServer32",
                    assemblyPath,
                    assemblyName);
                WriteInprocServer(
                    classKey,
                    @"InprocServer32\" + assemblyName.Version,
                    assemblyPath,
                    assemblyName);
            }
        }

        /// <summary>
        /// The default value names mscoree.dll, so COM hands activation to the .NET runtime, which
        /// loads the class from the Assembly and CodeBase values written here.
        /// </summary>
        private static void WriteInprocServer(
            RegistryKey classKey,
            string keyName,
            string assemblyPath,
            System.Reflection.AssemblyName assemblyName)
        {
            using (RegistryKey serverKey = classKey.CreateSubKey(keyName))
            {
                serverKey.SetValue(null, "mscoree.dll");
                serverKey.SetValue("ThreadingModel", "Both");
                serverKey.SetValue(
                    "Class",
                    "Ralroto.SolidWorksAddIn.RalrotoSolidWorksAddIn");
                serverKey.SetValue(
                    "Assembly",
                    assemblyName.FullName);
                serverKey.SetValue(
                    "RuntimeVersion",
                    "v4.0.30319");
                serverKey.SetValue(
                    "CodeBase",
                    assemblyName.CodeBase);
            }
        }

        private static void RegisterProgId()
        {
            string progIdPath = @"Software\Classes\RALROTO.SolidWorksAddIn";

            using (RegistryKey progIdKey = Registry.CurrentUser
                .CreateSubKey(progIdPath))
            {
                progIdKey.SetValue(
                    null,
                    "Ralroto.SolidWorksAddIn.RalrotoSolidWorksAddIn");
                using (RegistryKey clsidKey = progIdKey.CreateSubKey("CLSID"))
                {
                    clsidKey.SetValue(null, GetClassId());
                }
            }
        }

        private static void RegisterStartup()
        {
            string startupPath = @"Software\SOLIDWORKS\AddInsStartup\" +
                GetClassId();

            using (RegistryKey startupKey = Registry.CurrentUser
                .CreateSubKey(startupPath))
            {
                // Writes 1 as a DWORD under AddInsStartup for this class ID, the per-user startup
                // flag for the add-in.
                startupKey.SetValue(null, 1, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Each delete ignores keys that are missing, so this works after a partial install. It
        /// also clears a per-user SOLIDWORKS\AddIns key for the class ID, which
        /// RegisterCurrentUserAddIn does not create.
        /// </summary>
        private static void UnregisterCurrentUserAddIn()
        {
            DeleteRegistryTree(@"Software\Classes\CLSID\" + GetClassId());
            DeleteRegistryTree(@"Software\Classes\RALROTO.SolidWorksAddIn");
            DeleteRegistryTree(@"Software\SOLIDWORKS\AddIns\" + GetClassId());
            DeleteRegistryTree(
                @"Software\SOLIDWORKS\AddInsStartup\" + GetClassId());
        }

        private static void DeleteRegistryTree(string path)
        {
            Registry.CurrentUser.DeleteSubKeyTree(path, throwOnMissingSubKey: false);
        }

        private void RollbackCurrentUserInstall()
        {
            UnregisterCurrentUserAddIn();
            DeleteInstallationFiles();
        }

        /// <summary>
        /// Deletes the whole installation folder, including anything else placed in it. The
        /// computed folder must equal the expected per-user path first; otherwise
        /// InvalidOperationException is thrown, which Install and Uninstall map to InstallFailed.
        /// </summary>
        private void DeleteInstallationFiles()
        {
            string installationFolder =
                Path.GetFullPath(GetInstallationFolder());
            if (!IsInstallationFolderSafe(installationFolder))
                throw new InvalidOperationException(
                    "Unexpected add-in installation path.");

            if (Directory.Exists(installationFolder))
                Directory.Delete(installationFolder, recursive: true);
        }

        /// <summary>
        /// Trailing separators are trimmed before the case-insensitive comparison, so
        /// "...\SolidWorks Add-in\" and "...\SolidWorks Add-in" are treated as equal.
        /// </summary>
        private bool IsInstallationFolderSafe(string installationFolder)
        {
            string expectedFolder = Path.GetFullPath(
                Path.Combine(
                    _localApplicationDataFolder,
                    "RALROTO",
                    "SolidWorks Add-in"));
            return string.Equals(
                installationFolder.TrimEnd(Path.DirectorySeparatorChar),
                expectedFolder.TrimEnd(Path.DirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only these exception types are turned into failure results or a traced warning; any
        /// other type propagates out of Install, Uninstall and UpdateInstalledAddIn.
        /// </summary>
        private static bool IsExpectedInstallException(Exception exception)
        {
            return exception is IOException
                || exception is UnauthorizedAccessException
                || exception is System.Security.SecurityException
                || exception is ArgumentException
                || exception is BadImageFormatException
                || exception is System.Runtime.InteropServices.COMException
                || exception is InvalidOperationException;
        }

        /// <summary>
        /// Must match the class ID used by SolidWorksAddInMachineRegistrationService, because the
        /// per-user keys and the machine keys describe the same COM class.
        /// </summary>
        private static string GetClassId()
        {
            return "{0EA0F28B-2C84-4DA8-B8B3-0C7BCAAC2F70}";
        }
    }
}
