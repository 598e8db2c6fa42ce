/*
 * Runs setup command-line tools and locates the codex.exe, grok.exe and claude.exe executables.
 * RunAsync starts a hidden process, waits for it with a timeout, and returns its exit code and
 * standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace ralroto.Services.Automation.Setup {
  internal sealed class AiIntegrationProcess {
    public Int32 ExitCode { get; private set; }
    public String Output { get; private set; }

    internal AiIntegrationProcess(Int32 exitCode, String output) {
      ExitCode = exitCode;
      Output = output;
    }

    public static async Task<AiIntegrationProcess> RunAsync(String executable,
        String arguments, Int32 timeoutSeconds = 45) {
      var start = new ProcessStartInfo(executable, arguments) {
        UseShellExecute = false,
        CreateNoWindow = true,
        WindowStyle = ProcessWindowStyle.Hidden,
        RedirectStandardOutput = true,
        RedirectStandardError = true,
        StandardOutputEncoding = Encoding.UTF8,
        StandardErrorEncoding = Encoding.UTF8
      };
      using (var process = Process.Start(start)) {
        // Both streams are read concurrently from the start, so the child cannot stall on a full
        // output pipe before it exits.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        // The blocking wait runs on a pool thread; the default 45 seconds becomes 45000 ms.
        if (!await Task.Run(() => process.WaitForExit(timeoutSeconds * 1000))
            .ConfigureAwait(false)) {
          // On timeout the process is killed and the caller gets a TimeoutException instead of a
          // result.
          process.Kill();
          throw new TimeoutException("Integration setup timed out. Open the " +
              "assistant and try again.");
        }
        // Standard error is drained but discarded; only standard output is returned.
        await error.ConfigureAwait(false);
        return new AiIntegrationProcess(process.ExitCode,
            await output.ConfigureAwait(false));
      }
    }

    public static String FindCodexExecutable() {
      // PATH entries are tried in order with whitespace and quotes trimmed, and relative entries
      // are skipped.
      var paths = (Environment.GetEnvironmentVariable("PATH") ?? "").
          Split(Path.PathSeparator);
      foreach (var rawDirectory in paths) {
        var directory = rawDirectory.Trim().Trim('"');
        if (!Path.IsPathRooted(directory)) continue;
        var direct = Path.Combine(directory, "codex.exe");
        if (File.Exists(direct)) return direct;
        // Within one directory, a plain codex.exe is preferred over an npm package install.
        var npm = FindNpmExecutable(directory);
        if (npm != null) return npm;
      }
      return null;
    }

    public static String FindGrokExecutable(String userProfile,
        String searchPath) {
      return FindCliExecutable(Path.Combine(userProfile, ".grok", "bin",
          "grok.exe"), searchPath, "grok.exe");
    }

    public static String FindClaudeExecutable(String userProfile,
        String searchPath) {
      return FindCliExecutable(Path.Combine(userProfile, ".local", "bin",
          "claude.exe"), searchPath, "claude.exe");
    }

    private static String FindCliExecutable(String installedPath,
        String searchPath, String fileName) {
      // The per-user install location takes precedence over searchPath.
      if (File.Exists(installedPath)) return installedPath;
      foreach (var rawDirectory in (searchPath ?? "").Split(Path.PathSeparator)) {
        var directory = rawDirectory.Trim().Trim('"');
        if (!Path.IsPathRooted(directory)) continue;
        var candidate = Path.Combine(directory, fileName);
        if (File.Exists(candidate)) return candidate;
      }
      return null;
    }

    private static String FindNpmExecutable(String directory) {
      var packageRoot = Path.Combine(directory, "node_modules", "@openai",
          "codex");
      // x64 is tried before arm64. For each, the platform dependency package is checked before the
      // vendor folder inside the main package.
      foreach (var architecture in new[] { "x64", "arm64" }) {
        var target = architecture == "x64" ? "x86_64-pc-windows-msvc"
            : "aarch64-pc-windows-msvc";
        var dependency = Path.Combine(packageRoot, "node_modules", "@openai",
            "codex-win32-" + architecture, "vendor", target, "bin",
            "codex.exe");
        if (File.Exists(dependency)) return dependency;
        var bundled = Path.Combine(packageRoot, "vendor", target, "bin",
            "codex.exe");
        if (File.Exists(bundled)) return bundled;
      }
      return null;
    }
  }
}
