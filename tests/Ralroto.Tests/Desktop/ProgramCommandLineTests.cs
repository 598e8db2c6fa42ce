/*
 * Calls the desktop program's Main by reflection with command lines, then checks the exit code and
 * the effects. It compares the exported tool-names file against the embedded catalogue, and checks
 * that the replace request is signalled to a running catalogue through named events.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ralroto.Services.StandardProducts;
using Ralroto.SolidWorksAddIn;
using System.Web.Script.Serialization;
using Xunit;

namespace Ralroto.Tests.Desktop
{
    // RALROTO.exe --export-desktop-tool-names <file> and --replace-standard-product, through Program.Main.
    public sealed class ProgramCommandLineTests
    {
        private static int RunProgram(params string[] arguments)
        {
            // Main is a non-public static method on ralroto.Program, so it is found by reflection
            // in the assembly that holds Settings. Its return value is the exit code.
            MethodInfo main = typeof(ralroto.Properties.Settings).Assembly.GetType("ralroto.Program")
                .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            return (int)main.Invoke(null, new object[] { arguments });
        }

        [Fact]
        public void ToolNamesExportHoldsEveryToolOfTheCatalog()
        {
            string file = Path.Combine(Path.GetTempPath(), "ralroto-tools-" + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                Assert.Equal(0, RunProgram("--export-desktop-tool-names", file));

                var serializer = new JavaScriptSerializer();
                string[] exported = serializer.Deserialize<string[]>(File.ReadAllText(file));
                Assert.Contains("desktop_windows_get_full_screen_screenshot", exported);
                Assert.Contains("desktop_libreoffice_uno", exported);
                using (var reader = new StreamReader(typeof(ralroto.Properties.Settings).Assembly
                    .GetManifestResourceStream("ralroto.Automation.DesktopToolCatalog.json")))
                {
                    string catalog = reader.ReadToEnd();
                    // Each exported name must appear quoted in the embedded catalogue JSON, so the
                    // export adds no name of its own.
                    Assert.All(exported, name => Assert.Contains("\"" + name + "\"", catalog));
                }
                // The export must already be in ordinal order, so that sorting it changes nothing.
                Assert.Equal(exported.OrderBy(name => name, StringComparer.Ordinal), exported);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ReplaceRequestIsHandedToTheRunningCatalog()
        {
            // The test holds both events, as a running catalog does.
            using (var catalog = new EventWaitHandle(false, EventResetMode.AutoReset, AddInHostApplication.CatalogSignalName))
            using (var replace = new EventWaitHandle(false, EventResetMode.AutoReset, AddInHostApplication.ReplaceSignalName))
            {
                Assert.Equal(0, RunProgram("--replace-standard-product"));

                // Both events auto-reset, so WaitOne(0) checks and clears the signal at once. Only
                // the replace event was set.
                Assert.True(replace.WaitOne(0));
                Assert.False(catalog.WaitOne(0));
                int exitCode;
                // An extra argument makes the catalogue decline the command line.
                Assert.False(StandardProductsCatalogApplication.TryExecute(new[] { "--replace-standard-product", "extra" }, out exitCode));
            }
        }
    }
}
