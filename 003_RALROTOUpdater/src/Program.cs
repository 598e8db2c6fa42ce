/*
 * Runs a downloaded setup program for RALROTO in a fixed order and reports each outcome as a
 * process exit code. The order is: parse the command line, check the installer and restart paths,
 * wait for a parent process to end, check the installer's SHA-256, run the installer and wait for
 * it, then optionally relaunch an executable. Each stage returns 0 to continue or a distinct
 * nonzero code that stops the chain at once. The logger is built from the raw arguments before
 * parsing, so even argument errors reach the log file. Every stage writes its failures to both
 * standard error and that file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace RALROTO.Updater
{
    /// <summary>
    /// Entry point. Exit codes across the document are 0 success, 1 bad arguments, 2 installer
    /// missing, 3 hash failure, 4 parent wait failure, 5 installer failure, 6 restart failure and
    /// 10 for any exception that escapes the stages.
    /// </summary>
    internal static class Program
    {
        private const int Success = 0;
        private const int InvalidArguments = 1;
        private const int UnexpectedError = 10;

        public static int Main(string[] args)
        {
            // The logger is created outside the try block and before parsing, so it must not throw
            // on malformed arguments; it scans for --log on its own.
            UpdaterLogger logger = UpdaterLogger.Create(args);
            try
            {
                return Run(args, logger);
            }
            catch (Exception ex)
            {
                logger.Error("UPDATER-010", "Unexpected updater error.", ex);
                return UnexpectedError;
            }
        }

        /// <summary>
        /// Stages run strictly in sequence. The hash is checked only after the parent has exited,
        /// right before the installer starts.
        /// </summary>
        private static int Run(string[] args, UpdaterLogger logger)
        {
            UpdaterOptions options;
            string error;
            if (!ArgumentParser.TryParse(args, out options, out error))
            {
                logger.Error("UPDATER-001", error, null);
                UsageWriter.Write();
                return InvalidArguments;
            }

            // Help wins over validation, so a command line with only --help exits 0 without
            // needing --installer.
            if (options.ShowHelp)
            {
                UsageWriter.Write();
                return Success;
            }

            int validationResult = UpdaterValidator.Validate(options, logger);
            if (validationResult != Success)
            {
                return validationResult;
            }

            // This stage may block for up to five minutes while the parent is still running.
            int waitResult = ProcessWaiter.WaitForParent(options, logger);
            if (waitResult != Success)
            {
                return waitResult;
            }

            int hashResult = FileHashVerifier.Verify(options, logger);
            if (hashResult != Success)
            {
                return hashResult;
            }

            return InstallerRunner.Run(options, logger);
        }
    }

    /// <summary>
    /// Parsed command-line values. Unset strings stay null, except InstallerArguments, which starts
    /// as "/S" so a run without --installer-args still passes that argument to the installer.
    /// </summary>
    internal sealed class UpdaterOptions
    {
        public const string DefaultInstallerArguments = "/S";

        public UpdaterOptions()
        {
            InstallerArguments = DefaultInstallerArguments;
        }

        public string InstallerPath { get; set; }
        /// <summary>
        /// Null means no parent to wait for. The parser only stores values greater than zero.
        /// </summary>
        public int? ParentProcessId { get; set; }
        public string ExpectedSha256 { get; set; }
        public string InstallerArguments { get; set; }
        public string RestartExePath { get; set; }
        public string RestartArguments { get; set; }
        public string LogPath { get; set; }
        public bool ShowHelp { get; set; }
    }

    internal static class ArgumentParser
    {
        /// <summary>
        /// Walks the arguments as key/value pairs; TryReadValue advances i past each value. A
        /// repeated key overwrites the earlier value. Parsing stops at the first help token and
        /// ignores anything after it, but an unknown key earlier in the list fails first: "--foo
        /// --help" gives an error, while "--help --foo" shows help.
        /// </summary>
        public static bool TryParse(string[] args, out UpdaterOptions options, out string error)
        {
            options = new UpdaterOptions();
            error = "";

            for (int i = 0; i < args.Length; i++)
            {
                string key = args[i];
                if (IsHelp(key))
                {
                    options.ShowHelp = true;
                    return true;
                }

                // Bare positional values are not accepted; any token that is not a listed key
                // fails here.
                if (!IsKnownKey(key))
                {
                    error = "Unknown argument: " + key;
                    return false;
                }

                string value;
                if (!TryReadValue(args, ref i, key, out value, out error))
                {
                    return false;
                }

                if (!SetValue(options, key, value, out error))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Used by the logger before full parsing. It returns the value after the first --log,
        /// while TryParse keeps the last one. The loop stops one short of the end, so a trailing
        /// --log with no value yields "" and the default log path.
        /// </summary>
        public static string GetLogPath(string[] args)
        {
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (string.Equals(args[i], "--log", StringComparison.OrdinalIgnoreCase))
                {
                    return args[i + 1];
                }
            }

            return "";
        }

        private static bool IsHelp(string key)
        {
            return string.Equals(key, "--help", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(key, "-h", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(key, "/?", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsKnownKey(string key)
        {
            return string.Equals(key, "--installer", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(key, "--parent-pid", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(key, "--sha256", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(key, "--installer-args", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(key, "--restart-exe", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(key, "--restart-args", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(key, "--log", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// On success, index is left on the consumed value, so the caller's loop increment moves on
        /// to the next key.
        /// </summary>
        private static bool TryReadValue(
            string[] args,
            ref int index,
            string key,
            out string value,
            out string error)
        {
            value = "";
            error = "";
            if (index + 1 >= args.Length)
            {
                error = "Argument requires a value: " + key;
                return false;
            }

            value = args[++index];
            // A value that is itself a key or help token is treated as missing, e.g. "--installer
            // --log x" fails for --installer. Other dash-led text such as "-silent" is accepted as
            // a value.
            if (IsKnownKey(value) || IsHelp(value))
            {
                error = "Argument requires a value: " + key;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only --installer and --parent-pid are handled here. Every other key that reaches this
        /// point has already passed IsKnownKey, so SetSimpleValue always has a branch for it.
        /// </summary>
        private static bool SetValue(
            UpdaterOptions options,
            string key,
            string value,
            out string error)
        {
            error = "";
            if (string.Equals(key, "--installer", StringComparison.OrdinalIgnoreCase))
            {
                options.InstallerPath = value;
                return true;
            }

            if (string.Equals(key, "--parent-pid", StringComparison.OrdinalIgnoreCase))
            {
                return SetParentProcessId(options, value, out error);
            }

            SetSimpleValue(options, key, value);
            return true;
        }

        private static bool SetParentProcessId(
            UpdaterOptions options,
            string value,
            out string error)
        {
            int pid;
            // Rejects non-numeric text as well as "0" and negative numbers such as "-5", so
            // ParentProcessId is either null or positive.
            if (!int.TryParse(value, out pid) || pid <= 0)
            {
                error = "Parent process id is invalid.";
                return false;
            }

            options.ParentProcessId = pid;
            error = "";
            return true;
        }

        private static void SetSimpleValue(UpdaterOptions options, string key, string value)
        {
            if (string.Equals(key, "--sha256", StringComparison.OrdinalIgnoreCase))
            {
                options.ExpectedSha256 = value;
                return;
            }

            if (string.Equals(key, "--installer-args", StringComparison.OrdinalIgnoreCase))
            {
                options.InstallerArguments = value;
                return;
            }

            if (string.Equals(key, "--restart-exe", StringComparison.OrdinalIgnoreCase))
            {
                options.RestartExePath = value;
                return;
            }

            if (string.Equals(key, "--restart-args", StringComparison.OrdinalIgnoreCase))
            {
                options.RestartArguments = value;
                return;
            }

            if (string.Equals(key, "--log", StringComparison.OrdinalIgnoreCase))
            {
                options.LogPath = value;
            }
        }
    }

    /// <summary>
    /// Checks paths before anything is waited on or run. Returns 0 when the installer exists and
    /// either no restart executable was given or it also exists.
    /// </summary>
    internal static class UpdaterValidator
    {
        public const int InstallerFileNotFound = 2;
        public const int InvalidArguments = 1;

        public static int Validate(UpdaterOptions options, UpdaterLogger logger)
        {
            if (string.IsNullOrWhiteSpace(options.InstallerPath))
            {
                logger.Error("UPDATER-011", "Installer argument is missing.", null);
                return InvalidArguments;
            }

            // Checked before File.Exists, so a URL reports code 1 rather than "not found" (2).
            if (IsRemotePath(options.InstallerPath))
            {
                logger.Error("UPDATER-012", "Installer path must be a local file.", null);
                return InvalidArguments;
            }

            if (!File.Exists(options.InstallerPath))
            {
                logger.Error("UPDATER-013", "Installer file was not found.", null);
                return InstallerFileNotFound;
            }

            return ValidateRestartExe(options, logger);
        }

        /// <summary>
        /// The restart executable is optional. It is checked only when given, so a wrong path stops
        /// the update before the installer runs, not after.
        /// </summary>
        private static int ValidateRestartExe(UpdaterOptions options, UpdaterLogger logger)
        {
            if (string.IsNullOrWhiteSpace(options.RestartExePath))
            {
                return 0;
            }

            if (File.Exists(options.RestartExePath))
            {
                return 0;
            }

            logger.Error("UPDATER-014", "Restart executable was not found.", null);
            return InvalidArguments;
        }

        private static bool IsRemotePath(string path)
        {
            Uri uri;
            if (!Uri.TryCreate(path, UriKind.Absolute, out uri))
            {
                return false;
            }

            if (uri.IsFile)
            {
                return false;
            }

            return path.IndexOf("://", StringComparison.Ordinal) >= 0;
        }
    }

    /// <summary>
    /// Blocks until the given process ends so files it holds can be replaced by the installer.
    /// </summary>
    internal static class ProcessWaiter
    {
        private const int ParentWaitTimeout = 4;
        /// <summary>
        /// 300000 ms is five minutes. With 100 ms sleeps, that is about 3000 checks of HasExited.
        /// </summary>
        private const int ParentWaitTimeoutMilliseconds = 300000;

        public static int WaitForParent(UpdaterOptions options, UpdaterLogger logger)
        {
            if (!options.ParentProcessId.HasValue)
            {
                return 0;
            }

            try
            {
                // GetProcessById throws ArgumentException when no process with that id is running.
                // That case is caught below and treated the same as an already exited parent.
                using (Process parent = Process.GetProcessById(options.ParentProcessId.Value))
                {
                    if (parent.HasExited)
                    {
                        return 0;
                    }

                    // Mono returns from WaitForExit at once for a process it did not start, so
                    // HasExited is polled until the timeout. A parent still running after it
                    // falls through to the timeout error below, and the setup is not run.
                    Stopwatch waited = Stopwatch.StartNew();
                    while (!parent.HasExited && waited.ElapsedMilliseconds < ParentWaitTimeoutMilliseconds)
                    {
                        System.Threading.Thread.Sleep(100);
                    }

                    if (parent.HasExited)
                    {
                        return 0;
                    }
                }
            }
            catch (ArgumentException)
            {
                return 0;
            }
            catch (Exception ex)
            {
                // Any other failure, such as an access error, gets the same exit code as a
                // timeout, and the installer is not run.
                logger.Error("UPDATER-021", "Failed while waiting for parent process.", ex);
                return ParentWaitTimeout;
            }

            // Reached only when the parent is still running after the polling loop.
            logger.Error("UPDATER-022", "Parent process wait timeout.", null);
            return ParentWaitTimeout;
        }
    }

    /// <summary>
    /// Compares the installer's SHA-256 with the --sha256 value. The check is skipped when that
    /// value is absent or only whitespace.
    /// </summary>
    internal static class FileHashVerifier
    {
        private const int Sha256Mismatch = 3;

        public static int Verify(UpdaterOptions options, UpdaterLogger logger)
        {
            if (string.IsNullOrWhiteSpace(options.ExpectedSha256))
            {
                return 0;
            }

            try
            {
                string actual = ComputeSha256(options.InstallerPath);
                // Spaces and dashes are stripped and the comparison ignores case. So "AB-CD EF..."
                // matches the lowercase hex "abcdef..." from ComputeSha256.
                string expected = NormalizeHash(options.ExpectedSha256);
                if (string.Equals(actual, expected, StringComparison.OrdinalIgnoreCase))
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                // A read failure, such as a file locked or deleted after validation, shares exit
                // code 3 with a real mismatch. The log code tells the two apart.
                logger.Error("UPDATER-031", "Failed to calculate installer SHA-256.", ex);
                return Sha256Mismatch;
            }

            logger.Error("UPDATER-032", "Installer SHA-256 mismatch.", null);
            return Sha256Mismatch;
        }

        /// <summary>
        /// Streams the file through SHA-256, so the installer is never loaded into memory whole.
        /// </summary>
        private static string ComputeSha256(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            using (SHA256 sha256 = SHA256.Create())
            {
                return ToHex(sha256.ComputeHash(stream));
            }
        }

        /// <summary>
        /// Two lowercase hex digits per byte, so a 32-byte SHA-256 digest becomes 64 characters.
        /// </summary>
        private static string ToHex(byte[] bytes)
        {
            StringBuilder builder = new StringBuilder(bytes.Length * 2);
            foreach (byte value in bytes)
            {
                builder.Append(value.ToString("x2"));
            }

            return builder.ToString();
        }

        private static string NormalizeHash(string value)
        {
            return (value ?? "").Replace(" ", "").Replace("-", "").Trim();
        }
    }

    internal static class InstallerRunner
    {
        private const int InstallerFailed = 5;
        private const int RestartFailed = 6;

        /// <summary>
        /// The restart step runs only when the installer exited with 0. A failed install leaves
        /// RALROTO not relaunched.
        /// </summary>
        public static int Run(UpdaterOptions options, UpdaterLogger logger)
        {
            int installerResult = RunInstaller(options, logger);
            if (installerResult != 0)
            {
                return installerResult;
            }

            return RestartRalroto(options, logger);
        }

        private static int RunInstaller(UpdaterOptions options, UpdaterLogger logger)
        {
            try
            {
                // With UseShellExecute set, Process.Start can return null when no new process is
                // created. That case is reported as a start failure instead of a null reference.
                using (Process process = Process.Start(CreateInstallerStartInfo(options)))
                {
                    if (process == null)
                    {
                        return LogInstallerStartFailure(logger);
                    }

                    // Waits without a timeout. The updater stays alive until the installer ends,
                    // however long that takes.
                    process.WaitForExit();
                    if (process.ExitCode == 0)
                    {
                        return 0;
                    }

                    return LogInstallerExitCode(logger, process.ExitCode);
                }
            }
            catch (Exception ex)
            {
                logger.Error("UPDATER-041", "Failed to run installer.", ex);
                return InstallerFailed;
            }
        }

        /// <summary>
        /// Runs the installer from its own folder, so a setup that uses relative paths finds its
        /// files.
        /// </summary>
        private static ProcessStartInfo CreateInstallerStartInfo(UpdaterOptions options)
        {
            return new ProcessStartInfo
            {
                FileName = options.InstallerPath,
                Arguments = options.InstallerArguments ?? "",
                WorkingDirectory = GetWorkingDirectory(options.InstallerPath),
                UseShellExecute = true
            };
        }

        /// <summary>
        /// A bare file name such as "setup.exe" has an empty directory part, and a root path gives
        /// null. Both fall back to the updater's current directory.
        /// </summary>
        private static string GetWorkingDirectory(string path)
        {
            string directory = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(directory))
            {
                return directory;
            }

            return Environment.CurrentDirectory;
        }

        private static int LogInstallerStartFailure(UpdaterLogger logger)
        {
            logger.Error("UPDATER-042", "Installer process did not start.", null);
            return InstallerFailed;
        }

        private static int LogInstallerExitCode(UpdaterLogger logger, int exitCode)
        {
            logger.Error(
                "UPDATER-043",
                "Installer failed with exit code " + exitCode + ".",
                null);
            return InstallerFailed;
        }

        /// <summary>
        /// Starts the executable and returns at once without waiting, so the updater can exit while
        /// the relaunched program keeps running. No restart executable means success with nothing
        /// to do.
        /// </summary>
        private static int RestartRalroto(UpdaterOptions options, UpdaterLogger logger)
        {
            if (string.IsNullOrWhiteSpace(options.RestartExePath))
            {
                return 0;
            }

            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = options.RestartExePath,
                    Arguments = options.RestartArguments ?? "",
                    WorkingDirectory = GetWorkingDirectory(options.RestartExePath),
                    UseShellExecute = true
                });
                return 0;
            }
            catch (Exception ex)
            {
                logger.Error("UPDATER-051", "Failed to restart RALROTO.", ex);
                return RestartFailed;
            }
        }
    }

    /// <summary>
    /// Writes error lines to standard error and appends them, with a UTC timestamp, to one log file
    /// fixed at creation.
    /// </summary>
    internal sealed class UpdaterLogger
    {
        private readonly string logPath;

        private UpdaterLogger(string logPath)
        {
            this.logPath = logPath;
        }

        /// <summary>
        /// The path comes only from the raw --log argument. UpdaterOptions.LogPath is not read
        /// here. With no usable --log, the default under local application data is used.
        /// </summary>
        public static UpdaterLogger Create(string[] args)
        {
            string path = ArgumentParser.GetLogPath(args);
            if (string.IsNullOrWhiteSpace(path))
            {
                path = GetDefaultLogPath();
            }

            return new UpdaterLogger(path);
        }

        /// <summary>
        /// The console line carries no timestamp. The file line is prefixed with a round-trip ISO
        /// 8601 UTC time such as 2000-01-01T00:00:00.0000000+00:00.
        /// </summary>
        public void Error(string code, string message, Exception exception)
        {
            string output = NormalizeCode(code) + " " + message;
            if (exception != null)
            {
                output += " " + exception.GetType().Name + ": " + exception.Message;
            }

            Console.Error.WriteLine(output);
            WriteLine(DateTimeOffset.UtcNow.ToString("o") + " " + output);
        }

        /// <summary>
        /// Wraps the code in brackets unless it already starts with "[". "UPDATER-001" becomes
        /// "[UPDATER-001]", and a null code becomes "[UPDATER-000]".
        /// </summary>
        private static string NormalizeCode(string code)
        {
            string value = (code ?? "UPDATER-000").Trim();
            if (value.StartsWith("[", StringComparison.Ordinal))
            {
                return value;
            }

            return "[" + value + "]";
        }

        /// <summary>
        /// Creates missing folders on each write. Any file error is caught and printed to standard
        /// error, so logging never throws and never changes an exit code.
        /// </summary>
        private void WriteLine(string text)
        {
            try
            {
                string directory = Path.GetDirectoryName(logPath);
                if (!string.IsNullOrWhiteSpace(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.AppendAllText(logPath, text + Environment.NewLine, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(
                    "[UPDATER-061] Failed to write updater log. " +
                    ex.GetType().Name + ": " + ex.Message);
            }
        }

        private static string GetDefaultLogPath()
        {
            return Path.Combine(
                Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "RALROTO"),
                Path.Combine("Updater", "updater.log"));
        }
    }

    /// <summary>
    /// Prints usage to standard output, unlike errors, which go to standard error. It is shown for
    /// --help and after argument parse errors.
    /// </summary>
    internal static class UsageWriter
    {
        public static void Write()
        {
            Console.WriteLine("RALROTO.Updater");
            Console.WriteLine("Usage:");
            Console.WriteLine("  RALROTO.Updater.exe --installer <path> [options]");
            Console.WriteLine();
            Console.WriteLine("Options:");
            Console.WriteLine("  --parent-pid <id>");
            Console.WriteLine("  --sha256 <expected-sha256>");
            Console.WriteLine("  --installer-args <arguments>");
            Console.WriteLine("  --restart-exe <path>");
            Console.WriteLine("  --restart-args <arguments>");
            Console.WriteLine("  --log <path>");
        }
    }
}
