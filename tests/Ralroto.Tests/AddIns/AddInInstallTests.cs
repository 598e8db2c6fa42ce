/*
 * Tests installing the SDK's example add-in into a managed folder and then loading it as the host
 * does. The constructor points AddInFolders at a per-instance temporary root through a static
 * override. Dispose clears the override before deleting that root, so every install made by a test
 * lands under the root and is removed with it.
 */
using System;
using System.IO;
using ralroto.Services.AddIns;
using Xunit;

namespace Ralroto.Tests.AddIns
{
    public sealed class AddInInstallTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "ralroto-addins-" + Guid.NewGuid().ToString("N"));

        public AddInInstallTests()
        {
            AddInFolders.SetRootFolderOverride(root);
        }

        public void Dispose()
        {
            // The override is set through a static call, so it outlives this instance unless it is
            // reset to null here.
            AddInFolders.SetRootFolderOverride(null);
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Install from folder, then the load AddInHostService does at start: the file check and the
        /// loader give the example's IRalrotoAddIn.
        /// </summary>
        [Fact]
        public void ExampleInstallsAndLoadsFromItsManagedFolder()
        {
            // The catalog takes its validator as a delegate; here it runs the same file check that
            // the validation command uses.
            AddInCatalogService catalog = new AddInCatalogService(folder => new AddInValidationService().ValidateFiles(folder));

            AddInOperationResult result = catalog.Install(AddInValidationCommandTests.GetExampleFolder());

            Assert.True(result.IsSuccessful, result.Message);
            Assert.Equal(AddInCatalogService.InstalledStatus, result.Status);
            AddInRecord record = catalog.Find("ralroto.example");
            Assert.True(record.IsEnabled);
            Assert.Equal("Example add-in", record.DisplayName);
            // The installed folder is named after the manifest id and sits directly under the
            // overridden root.
            Assert.Equal(Path.Combine(root, "ralroto.example"), record.Folder);

            Assert.True(new AddInValidationService().ValidateFiles(record.Folder).IsValid);
            // The resolver is set up before Load, in the same order the host uses at start.
            AddInLoader.EnsureAssemblyResolver();
            AddInLoadResult load = AddInLoader.Load(record.Manifest, record.Folder);

            Assert.True(load.IsSuccessful, load.Message);
            Assert.Equal("Ralroto.AddIn.Example.ExampleAddIn", load.Instance.GetType().FullName);
            Assert.True(AddInLoader.IsFolderLoaded(record.Folder));
        }

        [Fact]
        public void StartKeepsAnAddInLeftOnlyInATransactionFolder()
        {
            Assert.True(new AddInCatalogService(folder => new AddInValidationService().ValidateFiles(folder))
                .Install(AddInValidationCommandTests.GetExampleFolder()).IsSuccessful);
            // An update whose swap and restore both failed leaves the old files only in the trash folder.
            string trash = Path.Combine(root, ".trash-" + Guid.NewGuid().ToString("N"));
            // Moving the installed folder to a .trash- name leaves the add-in only there, with no
            // folder under its id.
            Directory.Move(Path.Combine(root, "ralroto.example"), trash);

            new AddInCatalogService(folder => new AddInValidationService().ValidateFiles(folder)).ApplyPendingOperations();

            // Applying pending operations at start must keep a trash folder that holds the only
            // copy of an add-in.
            Assert.True(Directory.Exists(trash));
        }
    }
}
