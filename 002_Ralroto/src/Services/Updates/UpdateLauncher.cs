/*
 * Starts the updater executable that sits next to the application. It first copies the updater,
 * and its .config file if present, into a temp folder and launches that copy. The command line
 * names the installer, this process's id, the expected SHA-256, the installer switches, and the
 * executable plus arguments to restart afterwards. A started process yields Success. A missing
 * updater or a null process yields Failed, and any exception is traced and also returned as Failed
 * rather than thrown.
 */
using System;
using System.Diagnostics;
using System.IO;
using ralroto.Models.Updates;

namespace ralroto.Services.Updates
{
    /// <summary>
    /// Starts the RALROTO.Updater executable with installer arguments.
    /// </summary>
    internal sealed class UpdateLauncher
    {
        private const string UpdaterFileName = "RALROTO.Updater.exe";
        private const string UpdaterConfigurationFileName = "RALROTO.Updater.exe.config";
        /// <summary>
        /// The same "/S" switch is passed as installer arguments for every package type.
        /// </summary>
        private const string InstallerArguments = "/S";

        /// <summary>
        /// Starts the updater process.
        /// </summary>
        /// <param name="manifest">Update manifest.</param>
        /// <param name="installerPath">Path to the downloaded installer.</param>
        /// <param name="restartArguments">Arguments to pass after installation completes.</param>
        /// <returns>Launch result.</returns>
        public UpdateInstallResult Launch(UpdateManifest manifest, string installerPath, string restartArguments)
        {
            try
            {
                var updaterPath = GetUpdaterPath();
                // The updater's existence is checked in the application directory before anything
                // is copied to the temp folder.
                if (!File.Exists(updaterPath))
                {
                    return MissingUpdater();
                }

                // The updater runs from the copy in the temp RALROTO\Updater folder, not from the
                // application directory. Any earlier copy there is overwritten.
                var stagedUpdaterPath = StageUpdater(updaterPath);
                var arguments = CreateArguments(manifest, installerPath, restartArguments);
                // Process.Start can return null when no process object is produced, and that is
                // reported as a failed start.
                var process = Process.Start(CreateStartInfo(stagedUpdaterPath, arguments));
                if (process == null)
                {
                    return StartFailed();
                }

                return UpdateInstallResult.Success();
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("[UPDLAUNCH-001] Could not launch updater. " + ex.Message);
                return UpdateInstallResult.Failed("Could not start the updater.");
            }
        }

        private static ProcessStartInfo CreateStartInfo(string updaterPath, string arguments)
        {
            // The working directory is the staged folder, so the updater starts beside its copied
            // configuration file.
            return new ProcessStartInfo
            {
                FileName = updaterPath,
                Arguments = arguments,
                WorkingDirectory = Path.GetDirectoryName(updaterPath),
                UseShellExecute = true
            };
        }

        private static string CreateArguments(UpdateManifest manifest, string installerPath, string restartArguments)
        {
            // For example, installer C:\t\a.exe and process id 1234 give: --installer "C:\t\a.exe"
            // --parent-pid 1234 --sha256 "<hash>" --installer-args "/S" --restart-exe "<exe
            // path>".
            var arguments = "--installer " + Quote(installerPath) +
                " --parent-pid " + Process.GetCurrentProcess().Id +
                " --sha256 " + Quote(manifest.Sha256) +
                " --installer-args " + Quote(InstallerArguments) +
                " --restart-exe " + Quote(GetApplicationPath());
            // --restart-args is appended only when restart arguments are not blank.
            if (string.IsNullOrWhiteSpace(restartArguments))
            {
                return arguments;
            }

            return arguments + " --restart-args " + Quote(restartArguments);
        }

        private static string GetUpdaterPath()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UpdaterFileName);
        }

        private static string StageUpdater(string sourceUpdaterPath)
        {
            var stagingRoot = Path.Combine(Path.GetTempPath(), "RALROTO", "Updater");
            // CreateDirectory does nothing when the folder already exists, and File.Copy with
            // overwrite replaces an earlier staged updater.
            Directory.CreateDirectory(stagingRoot);
            var stagedUpdaterPath = Path.Combine(stagingRoot, UpdaterFileName);
            File.Copy(sourceUpdaterPath, stagedUpdaterPath, true);
            CopyUpdaterConfiguration(stagingRoot);
            return stagedUpdaterPath;
        }

        private static void CopyUpdaterConfiguration(string stagingPath)
        {
            var sourcePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, UpdaterConfigurationFileName);
            // The configuration file is optional; without it only the executable is staged.
            if (!File.Exists(sourcePath))
            {
                return;
            }

            var targetPath = Path.Combine(stagingPath, UpdaterConfigurationFileName);
            File.Copy(sourcePath, targetPath, true);
        }

        private static string GetApplicationPath()
        {
            // Reads the full path of the running executable from its main module and disposes the
            // Process object afterwards.
            using (var process = Process.GetCurrentProcess())
            {
                return process.MainModule.FileName;
            }
        }

        private static string Quote(string value)
        {
            // Wraps the value in double quotes and puts a backslash before each embedded quote, so
            // a"b becomes "a\"b"; null becomes "".
            return "\"" + (value ?? "").Replace("\"", "\\\"") + "\"";
        }

        private static UpdateInstallResult MissingUpdater()
        {
            Trace.TraceWarning("[UPDLAUNCH-002] RALROTO.Updater.exe was not found.");
            return UpdateInstallResult.Failed("RALROTO.Updater.exe was not found.");
        }

        private static UpdateInstallResult StartFailed()
        {
            Trace.TraceWarning("[UPDLAUNCH-003] Updater process did not start.");
            return UpdateInstallResult.Failed("Updater process did not start.");
        }
    }
}
