/*
 * Tests the material library, search, web-import and assignment services against a library path in
 * a fresh temporary folder for each test. The library file exists only after WriteLibrary writes
 * it or an import creates it, so the import test starts with no library. Search works on items
 * built from the libraries that GetLibraries lists, and each mutation result carries flags for
 * what was created and where a backup went.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ralroto.Models.Materials;
using ralroto.Services.Materials;
using Xunit;

namespace Ralroto.Tests.SolidWorks
{
    public sealed class MaterialLibraryTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ralroto-mat-" + Guid.NewGuid().ToString("N"));
        private readonly string libraryPath;
        private readonly MaterialLibraryService libraries;

        public MaterialLibraryTests()
        {
            Directory.CreateDirectory(folder);
            libraryPath = Path.Combine(folder, "Custom.sldmat");
            // The service is bound to the library path before any file exists there.
            libraries = new MaterialLibraryService(libraryPath);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private void WriteLibrary()
        {
            // Writes one Steel category holding S235JR with matid 7 and a density of 7850, inside
            // the SolidWorks materials namespace.
            File.WriteAllText(libraryPath,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<mstns:materials xmlns:mstns=\"http://www.solidworks.com/sldmaterials\" version=\"2008.03\">" +
                "<curves id=\"curve0\"><point x=\"1.0\" y=\"1.0\"/><point x=\"2.0\" y=\"1.0\"/></curves>" +
                "<classification name=\"Steel\">" +
                "<material name=\"S235JR\" matid=\"7\" description=\"Structural steel\">" +
                "<physicalproperties><DENS displayname=\"Mass density\" value=\"7850\"/></physicalproperties>" +
                "</material></classification></mstns:materials>");
        }

        [Fact]
        public void LibraryMaterialsAreFoundBySearchWords()
        {
            WriteLibrary();
            var search = new MaterialSearchService(libraries);

            List<MaterialLibraryInfo> found = libraries.GetLibraries(null);
            // The two words "steel s235" both occur in the one material, so it is the single hit;
            // "aluminium" below occurs nowhere.
            List<MaterialSearchItem> hits = search.Search(search.GetLibraryItems(found), "steel s235");

            MaterialLibraryInfo library = Assert.Single(found);
            Assert.True(library.IsCustom);
            Assert.Equal(1, library.MaterialCount);
            MaterialSearchItem hit = Assert.Single(hits);
            Assert.Equal("Steel", hit.Material.CategoryPath);
            // Property values come back as the strings written in the file.
            Assert.Equal("7850", hit.Material.PhysicalProperties.Single(property => property.Code == "DENS").Value);
            Assert.Empty(search.Search(search.GetLibraryItems(found), "aluminium"));
        }

        [Fact]
        public void ImportedWebMaterialIsWrittenOnceAndMarksTheWebRowLocal()
        {
            var material = new SolidWorksMaterial
            {
                Id = 3,
                Code = "c45",
                Designation = "C45",
                Standards = new List<string> { "EN 10083-2" },
                ConditionKey = "normalized",
                Group = new SolidWorksMaterialGroup { Name = "Carbon steels" },
                Properties = new SolidWorksMaterialProperties
                {
                    MassDensity = new SolidWorksMaterialPropertyValue { Value = 7850 },
                    ElasticModulus = new SolidWorksMaterialPropertyValue { Value = -1 }
                }
            };
            var import = new SolidWorksMaterialImportService(libraries);
            var search = new MaterialSearchService(libraries);

            MaterialLibraryMutationResult first = import.Import(material, "EN 10083-2");
            // Importing the same material twice shows that the second call finds the first call's
            // entry instead of adding another.
            MaterialLibraryMutationResult second = import.Import(material, "EN 10083-2");

            Assert.True(first.IsSuccessful, first.ErrorMessage);
            Assert.True(first.LibraryCreated);
            Assert.True(first.MaterialCreated);
            // The name joins the designation and the standard with one space: "C45" and "EN
            // 10083-2" give "C45 EN 10083-2".
            Assert.Equal("C45 EN 10083-2", first.Material.Name);
            // A non-positive modulus is not written.
            Assert.Equal(new[] { "DENS" }, first.Material.PhysicalProperties.Select(property => property.Code));
            Assert.True(second.IsSuccessful);
            Assert.False(second.MaterialCreated);
            // With nothing created, the backup path comes back empty rather than null.
            Assert.Equal("", second.BackupPath);

            List<MaterialSearchItem> webItems = search.GetWebItems(new SolidWorksMaterialCatalog { Materials = { material } }, "web");
            // UpdateLocalState compares the web items with the items of the library the import
            // wrote, and it marks the matches as local.
            search.UpdateLocalState(webItems, search.GetLibraryItems(libraries.GetLibraries(null)));
            Assert.True(Assert.Single(webItems).IsLocal);
        }

        [Fact]
        public void UpdatesAndDeletionsKeepABackupAndReportMissingMaterials()
        {
            WriteLibrary();
            // The Id of the single listed library selects it in the update and delete calls below.
            string id = libraries.GetLibraries(null).Single().Id;

            // With RequireExisting set, the absent S355 makes the update fail with a message.
            MaterialLibraryMutationResult missing = libraries.UpdateCustomMaterial(null, id, new MaterialLibraryMutation
            {
                CategoryPath = "Steel",
                ExistingMaterialName = "S355",
                Material = new MaterialInfo { Name = "S355" },
                RequireExisting = true
            });
            // The existing name is given in lower case and still finds S235JR, which is then
            // renamed to S235J2.
            MaterialLibraryMutationResult renamed = libraries.UpdateCustomMaterial(null, id, new MaterialLibraryMutation
            {
                CategoryPath = "Steel",
                ExistingMaterialName = "s235jr",
                Material = new MaterialInfo { Name = "S235J2" },
                RequireExisting = true
            });
            // S235J2 exists after the rename and S355 never did, so the result splits them into
            // deleted and not found.
            MaterialLibraryDeletionResult deleted = libraries.DeleteCustomMaterials(null, id, new MaterialLibraryDeletion
            {
                CategoryPath = "Steel",
                MaterialNames = new List<string> { "S235J2", "S355" }
            });

            Assert.False(missing.IsSuccessful);
            Assert.Equal("Material was not found in the selected category.", missing.ErrorMessage);
            Assert.True(renamed.IsSuccessful, renamed.ErrorMessage);
            // The rename keeps the matid of 7 from the file.
            Assert.Equal("7", renamed.Material.MaterialId);
            Assert.True(File.Exists(renamed.BackupPath));
            Assert.Equal(new[] { "S235J2" }, deleted.DeletedNames);
            Assert.Equal(new[] { "S355" }, deleted.NotFoundNames);
            Assert.Null(libraries.GetMaterial(libraries.GetLibrary(null, id), "Steel", "S235J2"));
            // A path with no library file yields null.
            Assert.Null(libraries.GetLibrary(null, Path.Combine(folder, "Other.sldmat")));
        }

        [Fact]
        public void AssignedMaterialMatchesItsLibraryByPathOrByName()
        {
            // The reference "custom" matches Custom.sldmat by file name, ignoring case and
            // extension.
            Assert.True(MaterialAssignmentService.IsMaterialReferenceMatching("C45", "custom", "C45", libraryPath));
            // A full path with a "." segment and a different case still names the same file.
            Assert.True(MaterialAssignmentService.IsMaterialReferenceMatching("C45", Path.Combine(folder, ".", "custom.sldmat"), "C45", libraryPath));
            // Material names compare case-sensitively, and an empty library reference matches
            // nothing.
            Assert.False(MaterialAssignmentService.IsMaterialReferenceMatching("c45", "custom", "C45", libraryPath));
            Assert.False(MaterialAssignmentService.IsMaterialReferenceMatching("C45", "", "C45", libraryPath));
        }
    }
}
