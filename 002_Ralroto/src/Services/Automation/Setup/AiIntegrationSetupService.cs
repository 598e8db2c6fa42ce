/*
 * Installs and checks the bundled RALROTO bridge as an MCP server in the Codex, Grok and Claude
 * Code command-line tools by running them through an injected process runner and parsing what they
 * print. The constructors normalize the user profile and build an AiIntegrationPackage rooted at
 * AI\ralroto under the application directory; the internal overload lets callers replace the CLI
 * finders and the runner. The Grok and Claude installs read the current registration, add one only
 * when none exists, then read it again and require its command to be the bundled executable, so a
 * foreign ralroto entry raises an error instead of being replaced. Their check methods also run
 * the bridge with --check-connection against one process id. TryExecute and StartCodexRefresh are
 * static entry points for a command-line switch and for a background refresh.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.IO.Compression;
using System.Collections.Generic;

namespace ralroto.Services.Automation.Setup
{
    internal sealed class AiIntegrationSetupService
    {
        /// <summary>
        /// Used as the timeout for every Codex, Grok and Claude CLI call; only the bridge
        /// connection check uses its own value of 10.
        /// </summary>
        private const int CodexTimeoutSeconds = 45;
        private readonly string userProfile;
        private readonly Func<string> findGrok;
        private readonly Func<string> findClaude;
        private readonly Func<string> findCodex;
        /// <summary>
        /// Called with the executable path, the whole argument string and a timeout; the returned
        /// object's ExitCode and Output are all this class reads.
        /// </summary>
        private readonly Func<string, string, int, Task<AiIntegrationProcess>> runProcess;
        public AiIntegrationPackage Package { get; }

        public AiIntegrationSetupService() : this(
            AppDomain.CurrentDomain.BaseDirectory,
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)) { }

        /// <summary>
        /// The finder lambdas read PATH each time they run, so a CLI installed after construction
        /// can still be found.
        /// </summary>
        internal AiIntegrationSetupService(string applicationDirectory, string userProfile)
            : this(
                applicationDirectory,
                userProfile,
                () => AiIntegrationProcess.FindGrokExecutable(
                    userProfile,
                    Environment.GetEnvironmentVariable("PATH")),
                () => AiIntegrationProcess.FindClaudeExecutable(
                    userProfile,
                    Environment.GetEnvironmentVariable("PATH")),
                AiIntegrationProcess.RunAsync)
        { }

        /// <summary>
        /// findCodex is optional and falls back to the default lookup, while null for any of the
        /// other three delegates throws immediately.
        /// </summary>
        internal AiIntegrationSetupService(string applicationDirectory, string userProfile,
            Func<string> findGrok, Func<string> findClaude,
            Func<string, string, int, Task<AiIntegrationProcess>> runProcess,
            Func<string> findCodex = null)
        {
            this.userProfile = Path.GetFullPath(userProfile);
            this.findGrok = findGrok ?? throw new ArgumentNullException("findGrok");
            this.findClaude = findClaude ?? throw new ArgumentNullException("findClaude");
            this.runProcess = runProcess ?? throw new ArgumentNullException("runProcess");
            this.findCodex = findCodex ?? AiIntegrationProcess.FindCodexExecutable;
            Package = new AiIntegrationPackage(
                Path.Combine(applicationDirectory, "AI", "ralroto"), userProfile);
        }

        public async Task<bool> InstallCodexAsync()
        {
            // The package is prepared before Codex is looked up, so it is prepared even when the
            // method returns false because Codex is missing.
            Package.Prepare();
            var executable = findCodex();
            if (executable == null) return false;

            var result = await runProcess(
                executable,
                "plugin add ralroto@" + Package.MarketplaceName + " --json",
                CodexTimeoutSeconds).ConfigureAwait(false);
            // Only the exit code decides success; the --json output is not read. A false return
            // means Codex was not found, and TryExecute reports it as ready_for_app_install.
            if (result.ExitCode != 0)
                throw new InvalidOperationException(
                    "Codex could not complete installation. Open its plugin page to finish setup.");
            return true;
        }

        /// <summary>
        /// Runs the bundled bridge against one RALROTO process. A zero exit code with ready not equal
        /// to true means the process was reached but RALROTO has not finished starting.
        /// </summary>
        public async Task<string> CheckConnectionAsync(int processId)
        {
            var result = await runProcess(
                Package.BundledExecutablePath,
                "--check-connection --process-id " + processId,
                10).ConfigureAwait(false);
            if (result.ExitCode != 0)
                throw new InvalidOperationException(
                    "The bridge could not connect. Finish RALROTO startup and try again.");

            var status = AutomationJson.Parse(result.Output);
            // Equals(ready, true) needs a parsed boolean true; a missing key, false or the string
            // "true" all give the still-starting message, which is returned rather than thrown.
            return status.TryGetValue("ready", out var ready) && Equals(ready, true)
                ? "Connected to this RALROTO instance. Open a new conversation in your assistant."
                : "RALROTO is still starting. Complete its startup dialogs and check again.";
        }

        public static bool TryExecute(string[] arguments, out int exitCode)
        {
            exitCode = 0;
            // Returns false, leaving the arguments for other handlers, unless there is exactly one
            // argument and it is --install-codex-plugin; once handled it always returns true, with
            // exitCode 0 or 1.
            if (arguments.Length != 1 || arguments[0] != "--install-codex-plugin")
                return false;

            try
            {
                var setup = new AiIntegrationSetupService();
                // Writes one JSON object to standard output; status is installed when Codex took
                // the plugin and ready_for_app_install when Codex could not be found.
                Console.WriteLine(AutomationJson.Serialize(new {
                    status = setup.InstallCodexAsync().GetAwaiter().GetResult()
                        ? "installed"
                        : "ready_for_app_install",
                    plugin = "ralroto",
                    open_in_codex = setup.Package.CodexLink,
                    executable = setup.Package.ExecutablePath,
                    guidance = "Keep RALROTO open and start a new conversation after installation."
                }));
            }
            catch (Exception ex)
            {
                // The trace records only the exception type name, while the JSON written to the
                // console carries the message.
                System.Diagnostics.Trace.TraceError(
                    "[AISETUP-001] " + ex.GetType().Name);
                Console.WriteLine(AutomationJson.Serialize(new {
                    error = "[AISETUP-001] " + ex.Message
                }));
                exitCode = 1;
            }
            return true;
        }

        public static void StartCodexRefresh()
        {
            // Fire-and-forget: the task is not awaited or returned, and every exception is caught
            // and traced as a warning, so a failed refresh never reaches the caller.
            Task.Run(async () =>
            {
                try
                {
                    await new AiIntegrationSetupService().RefreshCodexAsync()
                        .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceWarning(
                        "[AISETUP-002] Codex plugin refresh failed. " + ex.GetType().Name);
                }
            });
        }

        public async Task<bool> RefreshCodexAsync()
        {
            // Checks run from cheapest to costliest: the local package comparison first, then
            // finding Codex, then asking Codex for its plugin list. Codex is reinstalled only when
            // all three pass.
            if (!Package.IsInstalledPluginOutdated()) return false;
            var executable = findCodex();
            if (executable == null) return false;
            if (!await IsCodexPluginInstalledAsync(executable).ConfigureAwait(false))
                return false;
            return await InstallCodexAsync().ConfigureAwait(false);
        }

        private async Task<bool> IsCodexPluginInstalledAsync(string executable)
        {
            var result = await runProcess(
                executable,
                "plugin list --json",
                CodexTimeoutSeconds).ConfigureAwait(false);
            if (result.ExitCode != 0)
                throw new InvalidOperationException("Codex could not list its plugins.");

            var response = AutomationJson.Parse(result.Output);
            // The list must be an object with an installed array; a missing key or any other shape
            // is an InvalidDataException, not a false result.
            if (!response.TryGetValue("installed", out var rawPlugins) ||
                !(rawPlugins is object[] plugins))
                throw new InvalidDataException(
                    "Codex returned an unsupported plugin list. Update Codex and retry.");

            foreach (var entry in plugins)
            {
                if (IsInstalledRalrotoPlugin(entry))
                    return true;
            }
            return false;
        }

        private bool IsInstalledRalrotoPlugin(object entry)
        {
            // An entry counts only if it is an object with installed set to boolean true and a
            // string source.path; anything else is skipped instead of raising an error.
            if (!(entry is Dictionary<string, object> plugin) ||
                !plugin.TryGetValue("installed", out var installed) ||
                !Equals(installed, true) ||
                !plugin.TryGetValue("source", out var rawSource) ||
                !(rawSource is Dictionary<string, object> source) ||
                !source.TryGetValue("path", out var rawPath) ||
                !(rawPath is string path))
                return false;

            // The \\?\ long-path prefix is removed and trailing backslashes are trimmed on both
            // sides, so \\?\C:\App\AI\ralroto\ and C:\app\AI\ralroto compare equal, ignoring case.
            var installedPath = Path.GetFullPath(
                path.Replace(@"\\?\", string.Empty)).TrimEnd('\\');
            var bundledPath = Package.PluginDirectory.TrimEnd('\\');
            return string.Equals(installedPath, bundledPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Adds the server only when no ralroto entry exists, then reads the list again. An existing
        /// entry is validated and never overwritten, so a conflicting registration causes an error
        /// rather than a replacement.
        /// </summary>
        public async Task InstallGrokAsync()
        {
            var executable = GetGrokExecutable();
            // The bridge files are checked before any Grok command runs, so a broken installation
            // fails without touching Grok's settings.
            RequireBridgeFiles();

            var server = await GetGrokServerAsync(executable).ConfigureAwait(false);
            if (server == null)
            {
                // After adding, the list is read again so validation runs on Grok's own stored
                // entry; if the add succeeded but nothing was registered, ValidateGrokServer
                // reports it as not registered.
                await RunGrokAsync(executable,
                    "mcp add --scope user --transport stdio ralroto -- " + QuotePath(Package.BundledExecutablePath))
                    .ConfigureAwait(false);
                server = await GetGrokServerAsync(executable).ConfigureAwait(false);
            }
            ValidateGrokServer(server);
        }

        public async Task<string> CheckGrokConnectionAsync(int processId)
        {
            var executable = GetGrokExecutable();
            RequireBridgeFiles();

            var server = await GetGrokServerAsync(executable).ConfigureAwait(false);
            // Registration is validated before the bridge or doctor run, so a missing, foreign or
            // disabled entry fails first.
            ValidateGrokServer(server);
            // Checks that the bridge itself can connect before asking Grok's doctor, so a RALROTO
            // startup problem surfaces with the bridge's message.
            var bridgeStatus = await CheckConnectionAsync(processId).ConfigureAwait(false);

            var doctor = ParseGrokObject(await RunGrokAsync(
                executable, "mcp doctor ralroto --json").ConfigureAwait(false));
            // Requires exactly one server result, named ralroto and reported healthy; any other shape
            // fails.
            if (!doctor.TryGetValue("servers", out var rawServers) ||
                !(rawServers is object[] servers) ||
                servers.Length != 1 ||
                !(servers[0] is Dictionary<string, object> verifiedServer) ||
                !verifiedServer.TryGetValue("name", out var name) ||
                !Equals(name, "ralroto") ||
                !verifiedServer.TryGetValue("healthy", out var healthy) ||
                !Equals(healthy, true))
            {
                throw new InvalidOperationException(
                    "Grok could not verify the MCP connection. Run grok mcp doctor ralroto for details.");
            }
            // The bridge message is appended, so the result can still say RALROTO is starting even
            // though the Grok check passed.
            return "Grok MCP check passed. " + bridgeStatus;
        }

        private string GetGrokExecutable()
        {
            return RequireCliExecutable(
                findGrok,
                "Grok CLI",
                "grok login");
        }

        /// <summary>
        /// A null or empty result throws FileNotFoundException naming the client and its login
        /// command; Grok and Claude share this check.
        /// </summary>
        private static string RequireCliExecutable(
            Func<string> find,
            string client,
            string loginCommand)
        {
            var executable = find();
            if (string.IsNullOrEmpty(executable))
                throw new FileNotFoundException(client + " was not found. Use Official setup guide to install it for Windows, run " + loginCommand + ", then retry.");
            return executable;
        }

        private void RequireBridgeFiles()
        {
            // The bridge needs both its executable and the .config file beside it; either one
            // missing stops setup.
            if (!File.Exists(Package.BundledExecutablePath) ||
                !File.Exists(Package.BundledExecutablePath + ".config"))
                throw new FileNotFoundException(
                    "The AI integration package is missing. Reinstall or update RALROTO.");
        }

        private async Task<string> RunGrokAsync(string executable, string arguments)
        {
            // Every Grok call runs with --cwd set to the quoted user profile, and any nonzero exit
            // throws, so callers only see output from successful runs.
            var result = await runProcess(
                executable,
                "--cwd " + QuotePath(userProfile) + " " + arguments,
                CodexTimeoutSeconds).ConfigureAwait(false);
            if (result.ExitCode != 0)
                throw new InvalidOperationException(
                    "Grok CLI could not complete setup or verification. Check grok mcp list and grok mcp doctor ralroto in a terminal, then retry.");
            return result.Output;
        }

        private async Task<Dictionary<string, object>> GetGrokServerAsync(string executable)
        {
            // The listed output is wrapped in {"servers": ...} before parsing so that the value
            // Grok prints becomes a property of an object; for example [] becomes {"servers":[]},
            // which yields no entries and a null result. Text that does not parse turns into
            // InvalidDataException.
            var response = ParseGrokObject("{\"servers\":" + await RunGrokAsync(
                executable, "mcp list --json").ConfigureAwait(false) + "}");
            if (!response.TryGetValue("servers", out var rawServers) ||
                !(rawServers is object[] servers))
                throw new InvalidDataException(
                    "Grok returned an unsupported server list. Update Grok and retry.");

            // Stays null when no entry is named ralroto; one entry without a name aborts the whole
            // scan.
            Dictionary<string, object> selected = null;
            foreach (var rawServer in servers)
            {
                if (!(rawServer is Dictionary<string, object> server) ||
                    !server.TryGetValue("name", out var rawName))
                    throw new InvalidDataException(
                        "Grok returned an invalid server entry. Update Grok and retry.");
                if (Equals(rawName, "ralroto"))
                {
                    // A second ralroto entry is an error rather than a choice, because either one
                    // could be the entry that is actually used.
                    if (selected != null)
                        throw new InvalidDataException(
                            "Multiple RALROTO connections were found. Resolve them in Grok first.");
                    selected = server;
                }
            }
            return selected;
        }

        private void ValidateGrokServer(Dictionary<string, object> server)
        {
            if (server == null)
                throw new InvalidOperationException(
                    "RALROTO is not registered in Grok. Select Install / Update first.");

            // Forward slashes are turned into backslashes and the comparison ignores case, so
            // C:/App/AI/ralroto/x.exe matches C:\app\AI\ralroto\x.exe; any other path counts as a
            // different server.
            if (!server.TryGetValue("command", out var rawCommand) ||
                !(rawCommand is string command) ||
                !string.Equals(command.Replace('/', '\\'), Package.BundledExecutablePath,
                    StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(
                    "Grok already has a different ralroto server. Use Copy instructions to resolve the connection without overwriting its settings.");

            // Enabled must be boolean true; a missing flag is treated as disabled.
            if (!server.TryGetValue("enabled", out var enabled) || !Equals(enabled, true))
                throw new InvalidOperationException(
                    "RALROTO is disabled in Grok. Enable it in Grok's /mcps menu, then retry.");
        }

        private static Dictionary<string, object> ParseGrokObject(string json)
        {
            // Only ArgumentException and InvalidOperationException from the parser become
            // InvalidDataException; any other exception passes through unchanged.
            try { return AutomationJson.Parse(json); }
            catch (Exception ex) when (ex is ArgumentException ||
                ex is InvalidOperationException)
            {
                throw new InvalidDataException(
                    "Grok returned an invalid response. Update Grok and retry.");
            }
        }

        private static string QuotePath(string path)
        {
            // Trailing backslashes are doubled so they do not escape the closing quote under the
            // usual Windows argument parsing; for example C:\Users\x\ becomes "C:\Users\x\\", and
            // the parsed argument is the original path again.
            var fullPath = Path.GetFullPath(path);
            return "\"" + fullPath + new string(
                '\\', fullPath.Length - fullPath.TrimEnd('\\').Length) + "\"";
        }

        public async Task InstallClaudeAsync()
        {
            var executable = GetClaudeExecutable();
            RequireBridgeFiles();

            var server = await GetClaudeServerAsync(executable).ConfigureAwait(false);
            if (server == null)
            {
                // Unlike Grok, Claude's runner does not check the exit code, so the add result is
                // passed through RequireClaudeSuccess explicitly.
                RequireClaudeSuccess(await RunClaudeAsync(executable,
                    "mcp add --scope user --transport stdio ralroto -- " + QuotePath(Package.BundledExecutablePath))
                    .ConfigureAwait(false));
                server = await GetClaudeServerAsync(executable).ConfigureAwait(false);
            }
            ValidateClaudeServer(server);
        }

        public async Task<string> CheckClaudeConnectionAsync(int processId)
        {
            var executable = GetClaudeExecutable();
            RequireBridgeFiles();

            var server = await GetClaudeServerAsync(executable).ConfigureAwait(false);
            ValidateClaudeServer(server);
            // As for Grok, the bridge check runs before the client's own status, so a RALROTO
            // startup problem shows the bridge's message.
            var bridgeStatus = await CheckConnectionAsync(processId).ConfigureAwait(false);
            // Status comes from the text fields that ParseClaudeServer read; it must contain
            // Connected, and a missing Status line fails the same way.
            if (!server.TryGetValue("Status", out var status) ||
                !status.Contains("Connected"))
                throw new InvalidOperationException(
                    "Claude could not verify the MCP connection. Run claude mcp get ralroto for details.");
            return "Claude MCP check passed. " + bridgeStatus;
        }

        private string GetClaudeExecutable()
        {
            return RequireCliExecutable(
                findClaude,
                "Claude CLI",
                "claude auth login");
        }

        private async Task<AiIntegrationProcess> RunClaudeAsync(
            string executable, string arguments)
        {
            // No --cwd prefix and no exit-code check here, because GetClaudeServerAsync must be
            // able to read the output of a failed lookup.
            return await runProcess(executable, arguments, CodexTimeoutSeconds)
                .ConfigureAwait(false);
        }

        private static AiIntegrationProcess RequireClaudeSuccess(
            AiIntegrationProcess result)
        {
            if (result.ExitCode != 0)
                throw new InvalidOperationException(
                    "Claude CLI could not complete setup or verification. Check claude mcp list and claude mcp get ralroto in a terminal, then retry.");
            return result;
        }

        private async Task<Dictionary<string, string>> GetClaudeServerAsync(
            string executable)
        {
            var result = await RunClaudeAsync(
                executable,
                "mcp get ralroto").ConfigureAwait(false);
            // Output starting with No MCP server named means not registered, whatever the exit
            // code; any other output is accepted only from a zero exit.
            if ((result.Output ?? string.Empty)
                .TrimStart().StartsWith("No MCP server named", StringComparison.Ordinal))
                return null;
            return ParseClaudeServer(RequireClaudeSuccess(result).Output);
        }

        private static Dictionary<string, string> ParseClaudeServer(string output)
        {
            var fields = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var rawLine in (output ?? string.Empty).Split('\n'))
            {
                // Only lines indented by exactly two spaces are read; deeper-indented lines are
                // skipped, and a later line with the same key overwrites an earlier one.
                if (!rawLine.StartsWith("  ") || rawLine.StartsWith("   ")) continue;
                // The split is at the first colon only, so "  Command: C:\x\ralroto.exe" gives the
                // key Command and the value C:\x\ralroto.exe, drive colon included; Trim also
                // removes a trailing \r left by splitting on \n.
                var separator = rawLine.IndexOf(':');
                if (separator >= 0)
                    fields[rawLine.Substring(0, separator).Trim()] =
                        rawLine.Substring(separator + 1).Trim();
            }
            if (!fields.ContainsKey("Command"))
                throw new InvalidDataException(
                    "Claude returned an unsupported server description. Update Claude Code and retry.");
            return fields;
        }

        private void ValidateClaudeServer(Dictionary<string, string> server)
        {
            if (server == null)
                throw new InvalidOperationException(
                    "RALROTO is not registered in Claude Code. Select Install / Update first.");
            // Indexing Command is safe because ParseClaudeServer throws when it is missing. Only
            // the command path is compared; unlike Grok there is no enabled check.
            if (!string.Equals(server["Command"].Replace('/', '\\'),
                    Package.BundledExecutablePath, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(
                    "Claude Code already has a different ralroto server. Use Copy instructions to resolve the connection without overwriting its settings.");
        }
    }
}
