/*
 * Installs the bundled RALROTO MCP server as a plugin under a user profile.
 * AiIntegrationPackage.Prepare loads and checks the existing marketplace, plugin folder and server
 * configuration. It then writes a manifest with a fingerprinted version and copies the binaries
 * into a folder named by that fingerprint. Next it points .mcp.json at the copied executable, and
 * lastly CodexPersonalMarketplace adds the plugin entry. Before use, each path is checked by
 * AiIntegrationFiles to stay inside the profile and to pass through no reparse points. Text files
 * are replaced through a temporary sibling file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ralroto.Services.Automation.Setup {
  internal static class AiIntegrationFiles {
    public static void WriteText(String path, String text) {
      // Identical content means nothing is touched, so repeated setup leaves the file and its
      // backup alone.
      if (File.Exists(path) && File.ReadAllText(path) == text) return;
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      // Writing to a unique temporary sibling first keeps the target from ever being half-written.
      String temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
      try {
        File.WriteAllText(temporary, text, new UTF8Encoding(false));
        // File.Replace swaps the new file in and keeps the previous content at path + ".backup".
        if (File.Exists(path)) File.Replace(temporary, path, path + ".backup");
        else File.Move(temporary, path);
      } finally {
        // The temporary file is left behind only when the write, replace or move failed, so it is
        // removed here.
        if (File.Exists(temporary)) {
          File.Delete(temporary);
        }
      }
    }

    public static void RequireRegularPath(String path, String root) {
      String full = Path.GetFullPath(path);
      // Example: with root C:\Users\a, the path C:\Users\a\plugins\x passes, but C:\Users\ab\x
      // fails because the separator after the root is required; the root itself also fails.
      String boundary = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar);
      if (!full.StartsWith(boundary + Path.DirectorySeparatorChar,
          StringComparison.OrdinalIgnoreCase))
        throw new IOException("The integration path must stay inside the " +
            "selected user profile.");
      // Walks from the full path up through each parent until it reaches the root length. Any
      // existing file or folder marked as a reparse point, such as a symbolic link or junction, is
      // rejected. Parts that do not exist yet are skipped, and the root itself is never checked.
      while (full.Length > boundary.Length) {
        if ((File.Exists(full) || Directory.Exists(full)) &&
            (File.GetAttributes(full) & FileAttributes.ReparsePoint) != 0)
          throw new IOException("The integration path contains a link. Use " +
              "manual setup for this location.");
        full = Path.GetDirectoryName(full);
      }
    }
  }

  internal sealed class CodexPersonalMarketplace {
    private readonly Dictionary<String, Object> data;
    /// <summary>
    /// Text read at construction, or null if the file was absent; Save compares against it to
    /// detect edits made in between.
    /// </summary>
    private readonly String original;
    private readonly List<Object> entries;

    public String Path { get; }
    public String Name { get; }

    public CodexPersonalMarketplace(String userProfile) {
      Path = System.IO.Path.Combine(userProfile, ".agents", "plugins",
          "marketplace.json");
      AiIntegrationFiles.RequireRegularPath(Path, userProfile);
      original = File.Exists(Path) ? File.ReadAllText(Path) : null;
      // With no file, setup starts from a default document named personal with an empty plugins
      // array.
      data = original == null
          ? AutomationJson.Parse("{\"name\":\"personal\"," +
            "\"interface\":{\"displayName\":\"Personal\"},\"plugins\":[]}")
          : AutomationJson.Parse(original);
      Name = data.TryGetValue("name", out Object name) ? name as String : null;
      // The name must be non-empty and use only ASCII letters, digits, underscore or hyphen.
      if (Name == null || !Regex.IsMatch(Name, @"\A[A-Za-z0-9_-]+\z"))
        throw new InvalidDataException("The personal plugin marketplace " +
            "has an invalid name.");
      if (!data.TryGetValue("plugins", out Object plugins) ||
          plugins is not Object[] values)
        throw new InvalidDataException("The personal plugin marketplace " +
            "must contain a plugins array.");
      entries = values.ToList();
      ValidateExistingEntry();
    }

    private void ValidateExistingEntry() {
      // Entries that are not JSON objects are ignored when looking for the ralroto entry.
      var matches = entries.OfType<Dictionary<String, Object>>().Where(entry =>
          entry.TryGetValue("name", out Object name) &&
          Object.Equals(name, "ralroto")).ToArray();
      if (matches.Length > 1) throw new InvalidDataException(
          "The marketplace contains duplicate RALROTO entries.");
      if (matches.Length == 0) return;
      // An existing entry is accepted only if its source is exactly local with path
      // ./plugins/ralroto.
      if (!matches[0].TryGetValue("source", out Object sourceObject) ||
          sourceObject is not Dictionary<String, Object> source ||
          !source.TryGetValue("source", out Object type) ||
          !Object.Equals(type, "local") ||
          !source.TryGetValue("path", out Object path) ||
          !Object.Equals(path, "./plugins/ralroto"))
        throw new InvalidDataException("An existing RALROTO entry uses another " +
            "source. Manage it in Codex first.");
    }

    public void Save() {
      String current = File.Exists(Path) ? File.ReadAllText(Path) : null;
      // A file that was missing and is still missing also passes this check, and Save then creates
      // it.
      if (current != original) throw new IOException("The plugin marketplace " +
          "changed during setup. Please try again.");
      // Already registered, so nothing is written.
      if (entries.OfType<Dictionary<String, Object>>().Any(entry =>
          entry.TryGetValue("name", out Object name) &&
          Object.Equals(name, "ralroto"))) return;
      entries.Add(AutomationJson.Parse("{\"name\":\"ralroto\"," +
          "\"source\":{\"source\":\"local\",\"path\":\"./plugins/ralroto\"}," +
          "\"policy\":{\"installation\":\"AVAILABLE\"," +
          "\"authentication\":\"ON_INSTALL\"},\"category\":\"Productivity\"}"));
      // Other entries and top-level fields are kept; the new entry is appended at the end.
      data["plugins"] = entries.ToArray();
      AiIntegrationFiles.WriteText(Path, AutomationJson.Serialize(data));
    }
  }

  internal sealed class AiIntegrationPackage {
    private readonly String payloadDirectory;
    private readonly String userProfile;

    public String PluginDirectory { get; }
    public String ExecutablePath { get; private set; }
    public String Version { get; private set; }
    public String MarketplacePath { get; private set; }
    public String MarketplaceName { get; private set; }

    public String BundledExecutablePath =>
        Path.Combine(payloadDirectory, "bin", "RALROTO.Mcp.exe");
    public String CodexLink => "codex://plugins/ralroto?marketplacePath=" +
        Uri.EscapeDataString(MarketplacePath);

    public AiIntegrationPackage(String payloadDirectory, String userProfile) {
      this.payloadDirectory = Path.GetFullPath(payloadDirectory);
      // Both paths are made absolute so the later prefix checks compare full paths.
      this.userProfile = Path.GetFullPath(userProfile);
      PluginDirectory = Path.Combine(this.userProfile, "plugins", "ralroto");
    }

    public void Prepare() {
      // Building the marketplace validates it first, so a bad marketplace file stops setup before
      // any write.
      var marketplace = new CodexPersonalMarketplace(userProfile);
      var bundled = ReadBundledRuntime();
      ValidatePluginDirectory();
      var data = ReadServerConfiguration();
      Version = bundled.Version;
      bundled.Manifest["version"] = Version;
      // Each distinct payload gets its own fingerprint folder, so a new payload lands beside older
      // copies instead of replacing them.
      ExecutablePath = Path.Combine(PluginDirectory, "bin", bundled.Fingerprint,
          "RALROTO.Mcp.exe");
      AiIntegrationFiles.WriteText(InstalledManifestPath,
          AutomationJson.Serialize(bundled.Manifest));
      CopyBinary(ExecutablePath, bundled.Executable);
      CopyBinary(ExecutablePath + ".config", bundled.Configuration);
      // .mcp.json is pointed at the executable only after it has been copied, and the marketplace
      // is saved last.
      ConfigureServer(data);
      marketplace.Save();
      MarketplacePath = marketplace.Path;
      MarketplaceName = marketplace.Name;
    }

    public Boolean IsInstalledPluginOutdated() {
      // No installed manifest means not outdated; any version difference, including an older
      // bundle, counts as outdated.
      if (!File.Exists(InstalledManifestPath)) return false;
      ValidatePluginDirectory();
      AutomationJson.Parse(File.ReadAllText(InstalledManifestPath))
          .TryGetValue("version", out Object installed);
      return !Object.Equals(installed, ReadBundledRuntime().Version);
    }

    private String InstalledManifestPath =>
        Path.Combine(PluginDirectory, ".codex-plugin", "plugin.json");

    private BundledRuntime ReadBundledRuntime() {
      var executable = ReadPayload("bin", "RALROTO.Mcp.exe");
      var configuration = ReadPayload("bin", "RALROTO.Mcp.exe.config");
      var manifest = AutomationJson.Parse(Encoding.UTF8.GetString(
          ReadPayload(".codex-plugin", "plugin.json")));
      // The hash covers the manifest as bundled, before its version is rewritten.
      var fingerprint = GetFingerprint(executable, configuration,
          AutomationJson.Serialize(manifest));
      // Example: bundled version 2.1.0+build7 keeps 2.1.0 and becomes 2.1.0+codex.<fingerprint>;
      // everything from the first plus on is dropped.
      var baseVersion = Convert.ToString(manifest["version"]).Split('+')[0];
      return new BundledRuntime {
        Executable = executable, Configuration = configuration,
        Manifest = manifest, Fingerprint = fingerprint,
        Version = baseVersion + "+codex." + fingerprint
      };
    }

    private Byte[] ReadPayload(String folder, String file) {
      var path = Path.Combine(payloadDirectory, folder, file);
      if (!File.Exists(path)) throw new FileNotFoundException(
          "The AI integration package is missing. Reinstall or update RALROTO.");
      return File.ReadAllBytes(path);
    }

    private void ValidatePluginDirectory() {
      AiIntegrationFiles.RequireRegularPath(PluginDirectory, userProfile);
      // A missing folder is a fresh install; an existing one must hold a recognised manifest.
      if (!Directory.Exists(PluginDirectory)) return;
      var manifestPath = InstalledManifestPath;
      AiIntegrationFiles.RequireRegularPath(manifestPath, userProfile);
      if (!File.Exists(manifestPath)) throw new IOException(
          "The RALROTO plugin folder contains an unrecognized installation.");
      var manifest = AutomationJson.Parse(File.ReadAllText(manifestPath));
      // An existing folder is reused only if its manifest names the plugin "ralroto" and the
      // author "RALROTO".
      if (!manifest.TryGetValue("name", out Object name) ||
          !Object.Equals(name, "ralroto") ||
          !manifest.TryGetValue("author", out Object author) ||
          author is not Dictionary<String, Object> authorFields ||
          !authorFields.TryGetValue("name", out Object organization) ||
          !Object.Equals(organization, "RALROTO"))
        throw new IOException("The existing plugin was not published by RALROTO. " +
            "Manage it in Codex first.");
    }

    private Dictionary<String, Object> ReadServerConfiguration() {
      var path = Path.Combine(PluginDirectory, ".mcp.json");
      AiIntegrationFiles.RequireRegularPath(path, userProfile);
      var data = File.Exists(path)
          ? AutomationJson.Parse(File.ReadAllText(path))
          : AutomationJson.Parse("{\"mcpServers\":{\"ralroto\":{\"args\":[]}}}");
      if (!data.TryGetValue("mcpServers", out Object servers) ||
          servers is not Dictionary<String, Object> serverMap ||
          !serverMap.TryGetValue("ralroto", out Object ralroto) ||
          ralroto is not Dictionary<String, Object>) throw new InvalidDataException(
          "The existing RALROTO MCP configuration is invalid.");
      // Other servers and keys are kept, because ConfigureServer sets only the ralroto command.
      return data;
    }

    private void ConfigureServer(Dictionary<String, Object> data) {
      var servers = (Dictionary<String, Object>)data["mcpServers"];
      var ralroto = (Dictionary<String, Object>)servers["ralroto"];
      ralroto["command"] = ExecutablePath;
      AiIntegrationFiles.WriteText(Path.Combine(PluginDirectory, ".mcp.json"),
          AutomationJson.Serialize(data));
    }

    private void CopyBinary(String path, Byte[] content) {
      AiIntegrationFiles.RequireRegularPath(path, userProfile);
      if (File.Exists(path)) {
        // An existing file with identical bytes is left in place; different content stops setup
        // instead of being overwritten.
        if (!Convert.ToBase64String(File.ReadAllBytes(path)).Equals(
            Convert.ToBase64String(content))) throw new IOException(
            "An installed integration file has changed. Repair its plugin " +
            "folder first.");
        return;
      }
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      String temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
      try {
        File.WriteAllBytes(temporary, content);
        // File.Move fails if the target has appeared in the meantime; the finally block then
        // removes the temporary file.
        File.Move(temporary, path);
      }
      finally {
        if (File.Exists(temporary)) File.Delete(temporary);
      }
    }

    private static String GetFingerprint(Byte[] executable,
        Byte[] configuration, String manifest) {
      using (var sha = SHA256.Create()) using (var input = new MemoryStream()) {
        input.Write(executable, 0, executable.Length);
        input.Write(configuration, 0, configuration.Length);
        var manifestBytes = Encoding.UTF8.GetBytes(manifest);
        input.Write(manifestBytes, 0, manifestBytes.Length);
        // Lower-case hex of the SHA-256 digest, cut to its first 32 characters (16 bytes).
        return BitConverter.ToString(sha.ComputeHash(input.ToArray()))
            .Replace("-", "").ToLowerInvariant().Substring(0, 32);
      }
    }

    private sealed class BundledRuntime {
      public Byte[] Executable { get; set; }
      public Byte[] Configuration { get; set; }
      public Dictionary<String, Object> Manifest { get; set; }
      public String Fingerprint { get; set; }
      public String Version { get; set; }
    }
  }
}
