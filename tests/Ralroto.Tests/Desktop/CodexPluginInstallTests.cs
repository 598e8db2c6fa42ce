/*
 * Runs the Codex plugin setup into a temporary profile, with the process runner and the Codex
 * locator replaced by lambdas. The runner records each command line in codexCalls and answers exit
 * code 0 with an empty JSON object. The locator returns the path the test passes in, or null for
 * no Codex. With no Codex the setup still writes the plugin files but returns false; with one it
 * also runs a single plugin add command.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using ralroto.Services.Automation.Setup;
using Xunit;

namespace Ralroto.Tests.Desktop
{
    // --install-codex-plugin: the setup that Program's handler runs, here into a profile of its own.
    public sealed class CodexPluginInstallTests : IDisposable
    {
        private readonly string profile = Path.Combine(Path.GetTempPath(), "ralroto-profile-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> codexCalls = new List<string>();

        public void Dispose()
        {
            if (Directory.Exists(profile)) Directory.Delete(profile, true);
        }

        private AiIntegrationSetupService CreateSetup(string codex)
        {
            return new AiIntegrationSetupService(AppDomain.CurrentDomain.BaseDirectory, profile,
                () => null, () => null,
                (executable, arguments, timeout) =>
                {
                    codexCalls.Add(executable + " " + arguments);
                    return Task.FromResult(new AiIntegrationProcess(0, "{}"));
                },
                () => codex);
        }

        [Fact]
        public async Task PluginIsBuiltListedAndHandedToCodex()
        {
            AiIntegrationSetupService setup = CreateSetup(null);
            Assert.False(await setup.InstallCodexAsync());

            Assert.True(File.Exists(setup.Package.ExecutablePath));
            var marketplace = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(
                File.ReadAllText(Path.Combine(profile, ".agents", "plugins", "marketplace.json")));
            var entry = (Dictionary<string, object>)((object[])marketplace["plugins"])[0];
            Assert.Equal("ralroto", entry["name"]);
            // Backslashes are doubled because the path sits inside a JSON string in .mcp.json.
            Assert.Contains(setup.Package.ExecutablePath.Replace("\\", "\\\\"),
                File.ReadAllText(Path.Combine(profile, "plugins", "ralroto", ".mcp.json")));
            Assert.StartsWith("codex://plugins/ralroto?marketplacePath=", setup.Package.CodexLink);

            // codexCalls is shared by both setups, so its single entry also shows that the first
            // run, with no Codex, started no process.
            Assert.True(await CreateSetup("/opt/codex/codex.exe").InstallCodexAsync());
            Assert.Equal(new[] { "/opt/codex/codex.exe plugin add ralroto@personal --json" }, codexCalls);
        }

        [Fact]
        public async Task MarketplaceWithABadNameStopsSetupBeforeAnyWrite()
        {
            string marketplace = Path.Combine(profile, ".agents", "plugins", "marketplace.json");
            Directory.CreateDirectory(Path.GetDirectoryName(marketplace));
            // A marketplace file that already exists under this name makes the setup throw
            // InvalidDataException. The following assertion shows that nothing under plugins was
            // written first.
            File.WriteAllText(marketplace, "{\"name\":\"my plugins\",\"plugins\":[]}");

            await Assert.ThrowsAsync<InvalidDataException>(() => CreateSetup(null).InstallCodexAsync());
            Assert.False(Directory.Exists(Path.Combine(profile, "plugins")));
        }

        [Fact]
        public void OtherCommandLinesAreLeftToTheNormalStart()
        {
            int exitCode;
            // An extra argument after the flag makes TryExecute decline the command line, which
            // leaves it to the normal start.
            Assert.False(AiIntegrationSetupService.TryExecute(new[] { "--install-codex-plugin", "now" }, out exitCode));
        }
    }
}
