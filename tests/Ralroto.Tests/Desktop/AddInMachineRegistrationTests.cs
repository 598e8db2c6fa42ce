/*
 * Runs the machine-wide add-in install and uninstall commands through TryExecute against copies of
 * the built add-in DLL placed under a fresh temporary root. TryExecute returns true when it
 * handles the command, and the exit code separates success (0) from refusal (1). A copy under
 * RALROTO/SolidWorks Add-in is registered, and one under Downloads is refused without writing any
 * key.
 */
using System;
using System.IO;
using Microsoft.Win32;
using ralroto.Services.SolidWorks;
using Xunit;

namespace Ralroto.Tests.Desktop
{
    // --install- and --uninstall-solidworks-addin-machine-registration, as the elevated copy runs
    // them (Mono keeps its own registry).
    public sealed class AddInMachineRegistrationTests : IDisposable
    {
        /// <summary>
        /// This is the add-in's key under HKEY_LOCAL_MACHINE. Its absence shows that uninstall or a
        /// refusal left no registration behind.
        /// </summary>
        private const string AddInKey = @"SOFTWARE\SOLIDWORKS\AddIns\{0EA0F28B-2C84-4DA8-B8B3-0C7BCAAC2F70}";
        private readonly string root = Path.Combine(Path.GetTempPath(), "ralroto-reg-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Uninstall runs after every test, so a failing assertion does not leave the registration
        /// in place for the next test.
        /// </summary>
        public void Dispose()
        {
            int exitCode;
            SolidWorksAddInMachineRegistrationService.TryExecute(
                new[] { SolidWorksAddInMachineRegistrationService.UninstallCommand }, out exitCode);
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        private string CopyAddIn(string folder)
        {
            string path = Path.Combine(root, folder, "RALROTO-AddIn.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Copies the add-in built next to the test assembly, so each test works on its own
            // file under root.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RALROTO-AddIn.dll"), path);
            return path;
        }

        private static bool HasAddInKey()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(AddInKey))
                return key != null;
        }

        [Fact]
        public void InstallWritesTheEntriesAndUninstallRemovesThem()
        {
            string addIn = CopyAddIn(Path.Combine("RALROTO", "SolidWorks Add-in"));
            int exitCode;

            Assert.True(SolidWorksAddInMachineRegistrationService.TryExecute(
                new[] { SolidWorksAddInMachineRegistrationService.InstallCommand, addIn }, out exitCode));
            Assert.Equal(0, exitCode);
            Assert.True(new SolidWorksAddInMachineRegistrationService(addIn).IsRegistered(addIn));

            Assert.True(SolidWorksAddInMachineRegistrationService.TryExecute(
                new[] { SolidWorksAddInMachineRegistrationService.UninstallCommand }, out exitCode));
            Assert.Equal(0, exitCode);
            Assert.False(HasAddInKey());
        }

        [Fact]
        public void AnAddInOutsideItsInstallFolderIsRefused()
        {
            string addIn = CopyAddIn("Downloads");
            int exitCode;

            Assert.True(SolidWorksAddInMachineRegistrationService.TryExecute(
                new[] { SolidWorksAddInMachineRegistrationService.InstallCommand, addIn }, out exitCode));
            Assert.Equal(1, exitCode);
            Assert.False(HasAddInKey());
        }
    }
}
