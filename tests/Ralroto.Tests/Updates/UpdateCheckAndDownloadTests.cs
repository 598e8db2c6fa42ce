/*
 * Serves the update check and download from an HttpListener on a free loopback port. The
 * update_api_base_url setting points at the listener during each test and is restored in Dispose.
 * Serve answers /api/v1/version with a manifest built from Package and any other path with
 * Package's bytes, so a check followed by a download sees a matching hash. One test then starts
 * the installer from an AppDomain rooted in the program's build output and waits for the updater's
 * log.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Updates;
using ralroto.Properties;
using ralroto.Services.Updates;
using Xunit;

namespace Ralroto.Tests.Updates
{
    /// <summary>
    /// The update service is an HttpListener on 127.0.0.1, named by update_api_base_url.
    /// </summary>
    public sealed class UpdateCheckAndDownloadTests : IDisposable
    {
        private static readonly byte[] Package = Encoding.ASCII.GetBytes("installer bytes");
        private readonly HttpListener listener = new HttpListener();
        private readonly string baseAddress;
        /// <summary>
        /// Read before the constructor overwrites it, and written back in Dispose.
        /// </summary>
        private readonly string savedBaseUrl = Settings.Default.update_api_base_url;

        public UpdateCheckAndDownloadTests()
        {
            // Binding to port 0 lets the system pick a free port; the probe is stopped so that the
            // listener can take it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            baseAddress = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(baseAddress);
            listener.Start();
            // Serve runs on a pool thread until Close makes GetContext throw.
            Task.Run(() => Serve());
            Settings.Default.update_api_base_url = baseAddress + "api/v1";
        }

        public void Dispose()
        {
            Settings.Default.update_api_base_url = savedBaseUrl;
            listener.Close();
        }

        [Fact]
        public async Task CheckDownloadAndHashStartTheUpdaterBesideTheProgram()
        {
            // The current 1.0.0 is below both the served latest 1.2.0 and the minimum supported
            // 1.1.0, so the update is available and mandatory.
            UpdateCheckResult result = await new UpdateCheckService().CheckAsync("1.0.0", CancellationToken.None);

            Assert.True(result.IsSuccessful);
            Assert.True(result.IsUpdateAvailable);
            Assert.True(result.IsMandatory);
            Assert.Equal("1.2.0", result.Manifest.LatestVersion);

            // The listener speaks plain HTTP; the HTTPS rule is the check's, the downloader takes
            // the address it is given.
            result.Manifest.DownloadUrl = baseAddress + "files/RALROTO-Setup-1.2.0.exe";
            UpdatePackageDownloadResult download = await new UpdateInstallService().DownloadAsync(result.Manifest, CancellationToken.None);

            Assert.True(download.IsSuccessful, download.ErrorMessage);
            Assert.Equal(Package, File.ReadAllBytes(download.FilePath));

            // The launcher runs as in RALROTO.exe: in a domain based in that program's own build
            // output. The package is gone first, so the updater stops at its first check instead
            // of waiting for this process to end.
            File.Delete(download.FilePath);
            // Deleted so that the wait below can match only this run's lines.
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RALROTO", "Updater", "updater.log");
            File.Delete(log);
            // ApplicationBase makes the new domain's base directory the program's build output, so
            // paths the install service builds from it point there.
            AppDomain domain = AppDomain.CreateDomain("RALROTO", null, new AppDomainSetup { ApplicationBase = ProgramFolder() });
            try
            {
                // Loads this test assembly into the new domain by path. Because the launcher is a
                // MarshalByRefObject, a proxy comes back, so Start runs inside that domain.
                ProgramLauncher launcher = (ProgramLauncher)domain.CreateInstanceFromAndUnwrap(typeof(ProgramLauncher).Assembly.Location, typeof(ProgramLauncher).FullName);
                // An empty error message means starting the installer reported no error.
                Assert.Equal("", launcher.Start(download.FilePath, result.Manifest.Sha256));
            }
            finally
            {
                AppDomain.Unload(domain);
            }

            // Up to 300 polls of 100 ms, about 30 seconds, for the updater to write its tag.
            for (int i = 0; i < 300 && !(File.Exists(log) && File.ReadAllText(log).Contains("[UPDATER-013]")); i++)
                Thread.Sleep(100);
            Assert.Contains("[UPDATER-013] Installer file was not found.", File.ReadAllText(log));
        }

        [Fact]
        public async Task PackageWithAnotherHashIsRefusedAndDeleted()
        {
            UpdateManifest manifest = new UpdateManifest
            {
                LatestVersion = "1.2.0",
                DownloadUrl = baseAddress + "files/RALROTO-Setup-bad.exe",
                Sha256 = new string('0', 64)
            };

            UpdatePackageDownloadResult download = await new UpdateInstallService().DownloadAsync(manifest, CancellationToken.None);

            Assert.False(download.IsSuccessful);
            Assert.Equal("Update package SHA-256 mismatch.", download.ErrorMessage);
            // The package would be saved under the URL's file name in the temp updates folder, so
            // its absence shows that a mismatch deletes it.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "RALROTO", "Updates", "RALROTO-Setup-bad.exe")));
        }

        /// <summary>
        /// Numbers compare numerically (2 &lt; 10). A leading v and +build metadata are dropped,
        /// and a missing patch counts as 0. A pre-release sorts below its release and below a
        /// longer pre-release with the same start, and numeric identifiers compare numerically (2
        /// &lt; 11).
        /// </summary>
        [Theory]
        [InlineData("1.2.0", "1.10.0", -1)]
        [InlineData("v1.2.0+build5", "1.2", 0)]
        [InlineData("1.2.0-rc.1", "1.2.0", -1)]
        [InlineData("1.2.0-alpha", "1.2.0-alpha.1", -1)]
        [InlineData("1.2.0-beta.2", "1.2.0-beta.11", -1)]
        public void VersionsCompareByNumbersThenPreRelease(string left, string right, int expected)
        {
            // Only the sign is checked, since the comparer may return any magnitude.
            Assert.Equal(expected, Math.Sign(UpdateVersionComparer.Compare(left, right)));
        }

        /// <summary>
        /// Handles one request at a time. No status or content type is set, so each reply is a
        /// default 200 carrying the raw body.
        /// </summary>
        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                byte[] body = context.Request.Url.AbsolutePath == "/api/v1/version"
                    ? Encoding.UTF8.GetBytes("{\"data\":{\"latest_version\":\"1.2.0\",\"minimum_supported_version\":\"1.1.0\","
                        + "\"package_type\":\"nsis\",\"download_url\":\"https://127.0.0.1/files/RALROTO-Setup-1.2.0.exe\","
                        + "\"sha256\":\"" + Hash(Package) + "\",\"size_bytes\":" + Package.Length + "}}")
                    : Package;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// RALROTO.exe's build output (002_Ralroto/bin/configuration/framework).
        /// </summary>
        private static string ProgramFolder()
        {
            // Walks up from the test output folder to the first folder that holds 002_Ralroto,
            // then reuses the output's configuration and framework folder names: tests running
            // from …/bin/Debug/X give …/002_Ralroto/bin/Debug/X.
            DirectoryInfo output = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'));
            DirectoryInfo root = output;
            while (!Directory.Exists(Path.Combine(root.FullName, "002_Ralroto")))
                root = root.Parent;
            return Path.Combine(root.FullName, "002_Ralroto", "bin", output.Parent.Name, output.Name);
        }

        /// <summary>
        /// Public and nested so that the other domain can create it by its full name.
        /// </summary>
        public sealed class ProgramLauncher : MarshalByRefObject
        {
            public string Start(string installerPath, string sha256)
            {
                UpdateManifest manifest = new UpdateManifest { LatestVersion = "1.2.0", Sha256 = sha256 };
                return new UpdateInstallService().StartInstaller(manifest, installerPath, "").ErrorMessage;
            }
        }

        private static string Hash(byte[] data)
        {
            using (SHA256 sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }
    }
}
