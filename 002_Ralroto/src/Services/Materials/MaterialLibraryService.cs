/*
 * Lists material libraries from the semicolon-separated material database folders in the
 * SolidWorks user preferences, plus the program's default library under the local application data
 * folder, and identifies each library by its full path. Reads and edits go through
 * MaterialLibraryXmlService on loaded XDocuments. An edit that changes something resolves a
 * writable target, applies the change, and writes the file after copying the old one to .bak.
 * Library lists are rebuilt from disk on every lookup, so no state is kept between calls beyond
 * the default path. A null SldWorks is allowed throughout: only the default library is seen, and
 * no restart or folder warnings are given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Models.Materials;

namespace ralroto.Services.Materials
{
    /// <summary>
    /// Finds the material libraries (*.sldmat) SolidWorks searches, plus the program's own custom
    /// library, and changes materials in custom libraries. A library is custom when its file can be
    /// written; the installed SolidWorks libraries are only read.
    /// </summary>
    internal sealed class MaterialLibraryService
    {
        private const string LibraryExtension = ".sldmat";
        private const string DefaultLibraryName = "RALROTO Materials";
        private readonly MaterialLibraryXmlService xml = new MaterialLibraryXmlService();
        private readonly string defaultLibraryPath;

        /// <summary>
        /// The default library is &lt;LocalApplicationData&gt;\RALROTO\Materials\RALROTO
        /// Materials.sldmat; it is not created here, only when a first material is written to it.
        /// </summary>
        public MaterialLibraryService()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "RALROTO", "Materials", DefaultLibraryName + LibraryExtension))
        {
        }

        /// <summary>
        /// Any path may be given; GetDefaultLibraryPath normalises it on each use, so a relative
        /// one resolves against the current directory at that moment.
        /// </summary>
        internal MaterialLibraryService(string defaultLibraryPath)
        {
            this.defaultLibraryPath = defaultLibraryPath;
        }

        public string GetDefaultLibraryPath()
        {
            return Path.GetFullPath(defaultLibraryPath);
        }

        public string GetRecommendedFolder()
        {
            return Path.GetDirectoryName(GetDefaultLibraryPath());
        }

        /// <summary>
        /// The libraries in the SolidWorks material database folders, then the default library when it
        /// exists. A null application gives only the default library.
        /// </summary>
        public List<MaterialLibraryInfo> GetLibraries(SldWorks application)
        {
            // Files come folder by folder in the order SolidWorks lists the folders, sorted by
            // name without case inside each folder, with the default library last.
            var paths = new List<string>();
            foreach (string folder in GetDatabaseFolders(application).Where(Directory.Exists))
            {
                paths.AddRange(Directory.GetFiles(folder, "*" + LibraryExtension).OrderBy(path => path, StringComparer.OrdinalIgnoreCase));
            }
            if (File.Exists(GetDefaultLibraryPath()))
            {
                paths.Add(GetDefaultLibraryPath());
            }
            // Distinct keeps the first occurrence, so a default library that also sits in a
            // searched folder keeps its place there; files that cannot be read or parsed are
            // dropped.
            return paths
                .Select(Path.GetFullPath)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(ReadLibrary)
                .Where(library => library != null)
                .ToList();
        }

        public MaterialLibraryInfo GetLibrary(SldWorks application, string libraryId)
        {
            if (string.IsNullOrWhiteSpace(libraryId))
            {
                return null;
            }
            // Ids are full paths, so the trimmed id must equal the normalised path (case aside);
            // each call reads every library from disk again.
            return GetLibraries(application).FirstOrDefault(library => string.Equals(library.Id, libraryId.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public List<MaterialInfo> GetMaterials(MaterialLibraryInfo library)
        {
            XDocument document = LoadDocument(library);
            if (document == null)
            {
                return new List<MaterialInfo>();
            }
            // The materials of all categories are concatenated in category order.
            return xml.GetCategories(document).SelectMany(category => xml.GetMaterials(document, category.Path)).ToList();
        }

        public List<MaterialInfo> GetMaterials(MaterialLibraryInfo library, string categoryPath)
        {
            XDocument document = LoadDocument(library);
            return document == null ? new List<MaterialInfo>() : xml.GetMaterials(document, categoryPath);
        }

        public MaterialInfo GetMaterial(MaterialLibraryInfo library, string categoryPath, string materialName)
        {
            XDocument document = LoadDocument(library);
            return document == null ? null : xml.GetMaterial(document, categoryPath, materialName);
        }

        /// <summary>
        /// Adds the material, or keeps (UpdateExisting off) or updates the one of the same name. A blank
        /// library id writes to the library named by the mutation's folder and name, else to the
        /// default library; either is created when missing.
        /// </summary>
        public MaterialLibraryMutationResult EnsureCustomMaterial(SldWorks application, string libraryId, MaterialLibraryMutation mutation)
        {
            if (mutation == null || mutation.Material == null)
            {
                return MaterialLibraryMutationResult.Failure("Material data is required.");
            }
            string path;
            string error = GetTargetPath(application, libraryId, mutation, out path);
            if (error.Length > 0)
            {
                return MaterialLibraryMutationResult.Failure(error);
            }
            // A missing file starts as a new document, and in that case no backup is written
            // later.
            bool libraryCreated = !File.Exists(path);
            XDocument document = libraryCreated ? xml.CreateDocument() : xml.Load(path);
            MaterialInfo existing = xml.GetMaterial(document, mutation.CategoryPath, mutation.ExistingMaterialName);
            // When the material exists and UpdateExisting is off, nothing is written: the result
            // reports the library as it reads now, the existing material, both created flags false
            // and no backup path.
            if (existing != null && !mutation.UpdateExisting)
            {
                return MaterialLibraryMutationResult.Success(ReadLibrary(path), existing, false, false, "");
            }
            return Save(application, path, document, mutation, libraryCreated);
        }

        /// <summary>Changes a material that must already stand in the given custom library.</summary>
        public MaterialLibraryMutationResult UpdateCustomMaterial(SldWorks application, string libraryId, MaterialLibraryMutation mutation)
        {
            MaterialLibraryInfo library = GetLibrary(application, libraryId);
            if (library == null)
            {
                return MaterialLibraryMutationResult.Failure("Material library was not found.");
            }
            if (!library.IsCustom)
            {
                return MaterialLibraryMutationResult.Failure("Only custom material libraries can be changed.");
            }
            // The library is reloaded from its file and backed up when written, since
            // libraryCreated is false here.
            return Save(application, library.FilePath, xml.Load(library.FilePath), mutation, false);
        }

        public MaterialLibraryDeletionResult DeleteCustomMaterials(SldWorks application, string libraryId, MaterialLibraryDeletion deletion)
        {
            MaterialLibraryInfo library = GetLibrary(application, libraryId);
            if (library == null)
            {
                return MaterialLibraryDeletionResult.Failure("Material library was not found.");
            }
            if (!library.IsCustom)
            {
                return MaterialLibraryDeletionResult.Failure("Only custom material libraries can be changed.");
            }
            if (deletion == null || deletion.MaterialNames == null || deletion.MaterialNames.Count == 0)
            {
                return MaterialLibraryDeletionResult.Failure("Material names are required.");
            }
            XDocument document = xml.Load(library.FilePath);
            List<string> notFound;
            // Names that are not found are reported back rather than failing the call.
            List<string> deleted = xml.DeleteMaterials(document, deletion.CategoryPath, deletion.MaterialNames, out notFound);
            string backupPath = "";
            // The file is written only when something was deleted and the document still
            // validates; on a validation error nothing is written and the deletion in memory is
            // dropped.
            if (deleted.Count > 0)
            {
                string error = xml.ValidateDocument(document);
                if (error.Length > 0)
                {
                    return MaterialLibraryDeletionResult.Failure(error);
                }
                backupPath = Write(library.FilePath, document, true);
            }
            MaterialLibraryDeletionResult result = MaterialLibraryDeletionResult.Success(ReadLibrary(library.FilePath), deleted, notFound, backupPath);
            // The restart warning appears only when SolidWorks is running and something was
            // deleted.
            result.Warning = GetRestartWarning(application, deleted.Count > 0);
            return result;
        }

        private MaterialLibraryMutationResult Save(SldWorks application, string path, XDocument document,
            MaterialLibraryMutation mutation, bool libraryCreated)
        {
            bool materialCreated;
            string error;
            // ApplyMutation reports failure as a null material with the error set, and nothing is
            // written then.
            MaterialInfo material = xml.ApplyMutation(document, mutation, out materialCreated, out error);
            if (material == null)
            {
                return MaterialLibraryMutationResult.Failure(error);
            }
            string backupPath = Write(path, document, !libraryCreated);
            MaterialLibraryMutationResult result = MaterialLibraryMutationResult.Success(ReadLibrary(path), material, libraryCreated, materialCreated, backupPath);
            // SolidWorks reads its libraries once; a running session shows the change after a restart.
            result.RestartRequired = application != null;
            // The warning names the library's folder when SolidWorks does not search it, so the
            // library would not be listed there.
            result.Warning = GetFolderWarning(application, path);
            return result;
        }

        private string GetTargetPath(SldWorks application, string libraryId, MaterialLibraryMutation mutation, out string path)
        {
            path = "";
            // Three cases: an id selects an existing custom library and ignores the mutation's
            // folder and name; a blank folder and name select the default library; otherwise a
            // blank name becomes RALROTO Materials and a blank folder becomes the recommended one.
            if (!string.IsNullOrWhiteSpace(libraryId))
            {
                MaterialLibraryInfo library = GetLibrary(application, libraryId);
                if (library == null)
                {
                    return "Material library was not found.";
                }
                if (!library.IsCustom)
                {
                    return "Only custom material libraries can be changed.";
                }
                path = library.FilePath;
                return "";
            }
            if (string.IsNullOrWhiteSpace(mutation.LibraryFolder) && string.IsNullOrWhiteSpace(mutation.LibraryName))
            {
                path = GetDefaultLibraryPath();
                return "";
            }
            string name = string.IsNullOrWhiteSpace(mutation.LibraryName) ? DefaultLibraryName : mutation.LibraryName.Trim();
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return "Material library name contains invalid characters.";
            }
            // With a blank folder and the name "Steel", the path is <recommended
            // folder>\Steel.sldmat, while "Steel.SLDMAT" is kept as written.
            if (!name.EndsWith(LibraryExtension, StringComparison.OrdinalIgnoreCase))
            {
                name += LibraryExtension;
            }
            string folder = string.IsNullOrWhiteSpace(mutation.LibraryFolder) ? GetRecommendedFolder() : mutation.LibraryFolder.Trim();
            // A relative folder is refused rather than resolved against the current directory.
            if (!Path.IsPathRooted(folder))
            {
                return "Material library folder must be an absolute path.";
            }
            path = Path.GetFullPath(Path.Combine(folder, name));
            return "";
        }

        /// <summary>Writes the library; an existing file is first copied to *.bak, whose path is returned.</summary>
        private static string Write(string path, XDocument document, bool backup)
        {
            string backupPath = "";
            // Only one backup is kept: each write overwrites the previous .bak.
            if (backup && File.Exists(path))
            {
                backupPath = path + ".bak";
                File.Copy(path, backupPath, true);
            }
            // The folder is created first, so a new library can be written into a folder that does
            // not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // DisableFormatting saves without added indentation or line breaks.
            document.Save(path, SaveOptions.DisableFormatting);
            return backupPath;
        }

        private string GetFolderWarning(SldWorks application, string path)
        {
            if (application == null)
            {
                return "";
            }
            string folder = Path.GetDirectoryName(path);
            // Compared without case against the normalised database folders; for ordinary folders,
            // neither side has a trailing separator.
            bool searched = GetDatabaseFolders(application).Any(item => string.Equals(item, folder, StringComparison.OrdinalIgnoreCase));
            return searched ? "" : "Add the folder '" + folder + "' to the SolidWorks material database folders to use this library.";
        }

        private static string GetRestartWarning(SldWorks application, bool changed)
        {
            return application != null && changed ? "Restart SolidWorks to refresh its material browser." : "";
        }

        private static IEnumerable<string> GetDatabaseFolders(SldWorks application)
        {
            if (application == null)
            {
                return Enumerable.Empty<string>();
            }
            // For example, "C:\Mats\; D:\Lib;rel" gives C:\Mats and D:\Lib: empty and relative
            // entries are dropped, and the rest are normalised with their trailing separator
            // trimmed.
            string folders = application.GetUserPreferenceStringValue((int)swUserPreferenceStringValue_e.swFileLocationsMaterialDatabases) ?? "";
            return folders
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(folder => folder.Trim())
                .Where(folder => folder.Length > 0 && Path.IsPathRooted(folder))
                .Select(folder => Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar))
                .ToList();
        }

        private MaterialLibraryInfo ReadLibrary(string path)
        {
            XDocument document;
            try
            {
                // Only I/O, access and XML parse errors make the library unreadable; it is then
                // left out of every list.
                document = xml.Load(path);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is System.Xml.XmlException)
            {
                return null;
            }
            List<MaterialCategoryInfo> categories = xml.GetCategories(document);
            bool writable = IsWritable(path);
            // Id and FilePath hold the same full path, and a library counts as custom exactly when
            // its file is writable now, so file permissions alone decide what can be edited.
            return new MaterialLibraryInfo
            {
                Id = Path.GetFullPath(path),
                Name = Path.GetFileNameWithoutExtension(path),
                FilePath = Path.GetFullPath(path),
                IsWritable = writable,
                IsCustom = writable,
                Categories = categories,
                MaterialCount = categories.Sum(category => category.MaterialCount)
            };
        }

        private XDocument LoadDocument(MaterialLibraryInfo library)
        {
            return library == null || !File.Exists(library.FilePath) ? null : xml.Load(library.FilePath);
        }

        private static bool IsWritable(string path)
        {
            try
            {
                // The read-only attribute is checked first; then the file is opened for read and
                // write with full sharing, so a file another process holds without sharing, or one
                // the user may not write, counts as not writable.
                if ((File.GetAttributes(path) & FileAttributes.ReadOnly) != 0)
                {
                    return false;
                }
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    return true;
                }
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
