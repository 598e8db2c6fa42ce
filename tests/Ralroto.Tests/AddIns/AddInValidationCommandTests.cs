/*
 * Tests add-in validation in two ways. One goes through the console command, whose JSON output and
 * exit code Run captures. The other calls ValidateFiles directly and checks the codes in its
 * report. Each instance creates an empty temporary folder in which the failing cases write a
 * ralroto-add-in.json. GetExampleFolder finds the example add-in's build output, which
 * AddInInstallTests also uses.
 */
using System;
using System.IO;
using ralroto.Services.AddIns;
using Xunit;

namespace Ralroto.Tests.AddIns
{
    public sealed class AddInValidationCommandTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralroto-addin-" + Guid.NewGuid().ToString("N"));

        public AddInValidationCommandTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The build output of the SDK's example project (001_RalrotoAddIn/example).
        /// </summary>
        internal static string GetExampleFolder()
        {
            // For a test output at bin/Debug/X, output.Name is X and output.Parent.Name is Debug;
            // the example's path reuses both.
            DirectoryInfo output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            string configuration = output.Parent.Name;
            DirectoryInfo root = output;
            // Walks up from the output to the first folder holding 001_RalrotoAddIn; with no such
            // folder above, Parent reaches null and the next check throws a
            // NullReferenceException.
            while (!Directory.Exists(Path.Combine(root.FullName, "001_RalrotoAddIn")))
                root = root.Parent;
            return Path.Combine(root.FullName, "001_RalrotoAddIn", "example", "bin", configuration, output.Name);
        }

        [Fact]
        public void ExampleAddInPassesTheValidationCommand()
        {
            int exitCode;
            string output = Run(new[] { AddInValidationService.ValidateCommand, GetExampleFolder() }, out exitCode);

            Assert.Equal(0, exitCode);
            Assert.Contains("\"is_valid\":true", output);
        }

        [Fact]
        public void BrokenManifestGetsItsIssues()
        {
            // One manifest breaks three rules at once: the id starts with a dash and holds a
            // space, the version is not a number, and the entry assembly points outside the
            // folder. Three ADDINMAN codes are expected without tying any of them to a field.
            File.WriteAllText(Path.Combine(folder, "ralroto-add-in.json"),
                "{\"id\":\"-bad id\",\"version\":\"one\",\"entry_assembly\":\"../outside.dll\",\"sdk\":1}");

            int exitCode;
            string output = Run(new[] { AddInValidationService.ValidateCommand, folder }, out exitCode);

            // Exit code 1 goes with is_valid false, and 0 goes with a valid folder, as the first
            // test checks.
            Assert.Equal(1, exitCode);
            Assert.Contains("\"is_valid\":false", output);
            Assert.Contains("ADDINMAN-003", output);
            Assert.Contains("ADDINMAN-004", output);
            Assert.Contains("ADDINMAN-005", output);
        }

        [Fact]
        public void AddInForANewerHostOrAnotherSdkIsRefused()
        {
            File.WriteAllText(Path.Combine(folder, "ralroto-add-in.json"),
                "{\"id\":\"future\",\"version\":\"1.0\",\"entry_assembly\":\"future.dll\",\"sdk\":2,\"min_host\":\"99.0\"}");

            // The manifest asks for SDK 2 and a host of at least 99.0; the report must list
            // exactly three ADDINVAL codes, in this order.
            AddInValidationReport report = new AddInValidationService().ValidateFiles(folder);

            Assert.False(report.IsValid);
            Assert.Equal(new[] { "ADDINVAL-001", "ADDINVAL-002", "ADDINVAL-003" },
                System.Linq.Enumerable.Select(report.Issues, issue => issue.Code));
        }

        private static string Run(string[] arguments, out int exitCode)
        {
            // Console output is redirected to a StringWriter and restored in finally, so a failed
            // assert does not leave later tests writing into it.
            TextWriter console = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                // The assert requires TryExecute to take these arguments as the validate command;
                // the exit code comes back through the out parameter.
                Assert.True(AddInValidationService.TryExecute(arguments, out exitCode));
            }
            finally
            {
                Console.SetOut(console);
            }

            return writer.ToString();
        }
    }
}
