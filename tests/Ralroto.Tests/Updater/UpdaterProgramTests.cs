/*
 * Runs the updater's Program.Main in process, with small shell scripts as the installer and
 * restart programs, inside a fresh temporary folder that Dispose deletes. The scripts record their
 * arguments or leave a marker file. The tests then check the exit code: 0 after waiting,
 * installing and restarting, 3 on a hash mismatch, 5 when the installer exits nonzero, and 1 for
 * bad arguments. The helpers need sh, chmod and ps.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using RALROTO.Updater;
using Xunit;

namespace Ralroto.Tests.Updater
{
    public sealed class UpdaterProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own folder name.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralroto-updater-" + Guid.NewGuid().ToString("N"));

        public UpdaterProgramTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UpdateWaitsForParentRunsInstallerAndRestarts()
        {
            string installer = Script("installer.sh", "echo \"$@\" > " + Quote("installer.out"));
            string restart = Script("restart.sh", "echo \"$@\" > " + Quote("restart.out"));
            // The parent is started by a shell, as the desktop is not the updater's own child.
            string parent = Shell("sleep 1 >/dev/null 2>&1 & echo $!");

            // The sleep's output goes to /dev/null so it does not hold Shell's pipe open. Shell
            // returns at once with the pid from $!, and that process ends about a second later.
            int code = Program.Main(new[]
            {
                "--installer", installer, "--sha256", Hash(installer), "--parent-pid", parent,
                "--installer-args", "/S", "--restart-exe", restart, "--restart-args", "--offer-active-assembly",
                "--log", Path.Combine(folder, "updater.log")
            });

            Assert.Equal(0, code);
            // ps prints nothing for a pid that is no longer running, so this shows the parent had
            // ended by the time Main returned.
            Assert.Equal("", Shell("ps -p " + parent + " -o pid="));
            Assert.Equal("/S", File.ReadAllText(Path.Combine(folder, "installer.out")).Trim());
            Assert.Equal("--offer-active-assembly", WaitForFile(Path.Combine(folder, "restart.out")).Trim());
        }

        [Fact]
        public void WrongHashExitsThreeWithoutRunningInstallerAndLogsIt()
        {
            string installer = Script("installer.sh", "touch " + Quote("installer.out"));
            // The test does not create the logs folder, so reading the log afterwards shows that
            // the updater creates it.
            string log = Path.Combine(folder, "logs", "updater.log");

            int code = Program.Main(new[] { "--installer", installer, "--sha256", new string('0', 64), "--log", log });

            Assert.Equal(3, code);
            // A missing installer.out means the script never ran.
            Assert.False(File.Exists(Path.Combine(folder, "installer.out")));
            Assert.Contains("[UPDATER-032]", File.ReadAllText(log));
        }

        [Fact]
        public void FailedInstallerExitsFiveWithoutRestart()
        {
            // The script exits 7, yet Main is expected to return 5 and never run the restart
            // script.
            string installer = Script("installer.sh", "exit 7");
            string restart = Script("restart.sh", "touch " + Quote("restart.out"));

            int code = Program.Main(new[] { "--installer", installer, "--restart-exe", restart, "--log", Path.Combine(folder, "u.log") });

            Assert.Equal(5, code);
            Assert.False(File.Exists(Path.Combine(folder, "restart.out")));
        }

        [Theory]
        [InlineData("--bogus")]
        [InlineData("--installer --sha256 abc")]
        [InlineData("--installer x --parent-pid 0")]
        public void BadArgumentsExitOne(string arguments)
        {
            // Each case gets a --log path appended. The cases are an unknown option, --installer
            // followed by another option instead of a path, and a parent pid of 0.
            Assert.Equal(1, Program.Main(arguments.Split(' ').Concat(new[] { "--log", Path.Combine(folder, "u.log") }).ToArray()));
        }

        [Fact]
        public void HelpExitsZero()
        {
            // --help gives 0 even though an unknown option follows it.
            Assert.Equal(0, Program.Main(new[] { "--help", "--bogus" }));
        }

        [Fact]
        public void HashCheckIgnoresCaseSpacesAndDashes()
        {
            string installer = Script("installer.sh", "true");
            // Uppercases the hash, inserts a dash after the eighth character and then a space
            // after the fourth, which moves the dash one place: 0123456789ab… becomes 0123
            // 4567-89ab….
            string hash = Hash(installer).ToUpperInvariant().Insert(8, "-").Insert(4, " ");
            var options = new UpdaterOptions { InstallerPath = installer, ExpectedSha256 = hash };

            Assert.Equal(0, FileHashVerifier.Verify(options, UpdaterLogger.Create(new[] { "--log", Path.Combine(folder, "u.log") })));
        }

        private string Script(string name, string body)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Shell("chmod +x " + Quote(name));
            return path;
        }

        private static string Shell(string command)
        {
            // The command sits inside double quotes after -c, so commands must avoid double
            // quotes, which is why Quote uses single quotes. ReadToEnd returns only once every
            // writer has closed stdout.
            var start = new ProcessStartInfo("sh", "-c \"" + command + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                return process.StandardOutput.ReadToEnd().Trim();
            }
        }

        private string Quote(string name)
        {
            return "'" + Path.Combine(folder, name) + "'";
        }

        private static string Hash(string path)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                return BitConverter.ToString(sha256.ComputeHash(File.ReadAllBytes(path))).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Polls up to 50 times at 100 ms (about five seconds) until the file exists and is not
        /// empty, since it can appear before echo writes to it. If it never appears, ReadAllText
        /// throws and the test fails.
        /// </summary>
        private static string WaitForFile(string path)
        {
            // The restarted program is not awaited by the updater.
            for (int i = 0; i < 50 && (!File.Exists(path) || new FileInfo(path).Length == 0); i++)
            {
                System.Threading.Thread.Sleep(100);
            }

            return File.ReadAllText(path);
        }
    }
}
