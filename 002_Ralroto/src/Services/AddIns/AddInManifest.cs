using System;
using System.Collections.Generic;
using System.IO;
using Ralroto.AddIn;
using ralroto.Services.Automation;
using ralroto.Services.Chat;

namespace ralroto.Services.AddIns
{
    /// <summary>
    /// The add-in's ralroto-add-in.json: {id, name, version, entry_assembly, sdk, min_host,
    /// author, description}. EntryAssembly is relative to the add-in folder.
    /// </summary>
    internal sealed class AddInManifest
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Version { get; set; } = "";
        public string EntryAssembly { get; set; } = "";
        public int SdkMajor { get; set; }
        public string MinHostVersion { get; set; } = "";
        public string Author { get; set; } = "";
        public string Description { get; set; } = "";
    }

    /// <summary>
    /// Reads a folder's manifest and adds an issue for each rule it breaks. Null only when the file
    /// is missing or is no JSON object; otherwise the manifest comes back with its issues.
    /// </summary>
    internal static class AddInManifestReader
    {
        public static AddInManifest ReadFolder(string folder, List<AddInValidationIssue> issues)
        {
            string path = Path.Combine(folder ?? "", RalrotoAddInSdk.ManifestFileName);
            if (!File.Exists(path))
            {
                issues.Add(new AddInValidationIssue("ADDINMAN-001", RalrotoAddInSdk.ManifestFileName + " was not found in " + folder + "."));
                return null;
            }

            Dictionary<string, object> data;
            try
            {
                data = AutomationJson.Parse(File.ReadAllText(path));
            }
            catch (Exception exception) when (exception is ArgumentException || exception is InvalidOperationException
                || exception is IOException || exception is UnauthorizedAccessException)
            {
                issues.Add(new AddInValidationIssue("ADDINMAN-002", RalrotoAddInSdk.ManifestFileName + " could not be read: " + exception.Message));
                return null;
            }

            AddInManifest manifest = new AddInManifest
            {
                Id = JsonObjectReader.GetString(data, "id").Trim(),
                Name = JsonObjectReader.GetString(data, "name").Trim(),
                Version = JsonObjectReader.GetString(data, "version").Trim(),
                EntryAssembly = JsonObjectReader.GetString(data, "entry_assembly").Trim(),
                SdkMajor = JsonObjectReader.GetInt(data, "sdk"),
                MinHostVersion = JsonObjectReader.GetString(data, "min_host").Trim(),
                Author = JsonObjectReader.GetString(data, "author").Trim(),
                Description = JsonObjectReader.GetString(data, "description").Trim()
            };
            AddIssues(manifest, folder, issues);
            return manifest;
        }

        /// <summary>
        /// Accepts "major.minor[.build[.revision]]", with no prefix or suffix.
        /// </summary>
        public static bool TryParseVersion(string text, out Version version)
        {
            return Version.TryParse((text ?? "").Trim(), out version);
        }

        private static void AddIssues(AddInManifest manifest, string folder, List<AddInValidationIssue> issues)
        {
            Version ignored;
            if (!AddInValidationService.IsValidId(manifest.Id))
                issues.Add(new AddInValidationIssue("ADDINMAN-003", "Add-in id '" + manifest.Id + "' is invalid: use 1 to 64 letters, digits, '.', '_' or '-', starting with a letter or digit."));
            if (!TryParseVersion(manifest.Version, out ignored))
                issues.Add(new AddInValidationIssue("ADDINMAN-004", "Add-in version '" + manifest.Version + "' is not a version such as 1.0.0."));
            if (AddInLoader.GetEntryPath(folder, manifest.EntryAssembly) == null)
                issues.Add(new AddInValidationIssue("ADDINMAN-005", "Entry assembly '" + manifest.EntryAssembly + "' must be a .dll inside the add-in folder."));
            if (manifest.SdkMajor <= 0)
                issues.Add(new AddInValidationIssue("ADDINMAN-006", "The SDK major version (sdk) is missing."));
            if (manifest.MinHostVersion.Length > 0 && !TryParseVersion(manifest.MinHostVersion, out ignored))
                issues.Add(new AddInValidationIssue("ADDINMAN-007", "Minimum host version '" + manifest.MinHostVersion + "' is not a version."));
        }
    }
}
