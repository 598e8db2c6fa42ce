using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ralroto.ProjectOrganization;
using SolidWorks.Interop.sldworks;

namespace Ralroto.SolidWorksAddIn.ProjectPackaging
{
    /// <summary>
    /// Lists what goes into the archive. Each mode adds to the one before it: the models, then the
    /// drawings in the document's folder that reference them, then the files with the same name as
    /// a packed document, then everything in the folder.
    /// </summary>
    internal sealed class ProjectPackageFileCollector
    {
        private const string DrawingMask = "*.SLDDRW";
        private const string ArchiveExtension = ".zip";

        private readonly SolidWorksDependencyReader _reader;
        private readonly ProjectFileSearch _search;

        public ProjectPackageFileCollector(SolidWorksDependencyReader reader, ProjectFileSearch search)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
            _search = search ?? throw new ArgumentNullException(nameof(search));
        }

        public ProjectPackagePlan CreatePlan(ModelDoc2 document, ProjectPackageOptions options)
        {
            string documentPath = ProjectPackagePaths.NormalizePath(document.GetPathName());
            VirtualComponentIndex virtualComponents = _reader.GetVirtualComponents(document);
            List<string> models = new List<string> { documentPath };
            // Virtual components live inside their assembly and have no file of their own.
            models.AddRange(_reader.GetModelDependencies(document)
                .Where(dependency => !virtualComponents.Contains(dependency.Path))
                .Select(dependency => dependency.Path));

            List<string> notes = new List<string>();
            if (virtualComponents.Count > 0)
            {
                notes.Add("Virtual components packed inside their assembly: " + virtualComponents.Count + ".");
            }

            string rootFolder = Path.GetDirectoryName(documentPath);
            string archivePath = Path.Combine(rootFolder, Path.GetFileNameWithoutExtension(documentPath) + ArchiveExtension);
            return CreatePlan(rootFolder, archivePath, models, options.Mode, notes);
        }

        internal ProjectPackagePlan CreatePlan(
            string rootFolder,
            string archivePath,
            IEnumerable<string> modelPaths,
            ProjectPackageMode mode,
            List<string> notes)
        {
            var files = new List<string>();
            var known = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { ProjectPackagePaths.NormalizePath(archivePath) };
            foreach (string model in modelPaths)
            {
                AddFile(files, known, notes, model);
            }

            if (mode >= ProjectPackageMode.IncludeDrawings)
            {
                foreach (string drawing in GetReferencingDrawings(rootFolder, files))
                {
                    AddFile(files, known, notes, drawing);
                }
            }

            if (mode >= ProjectPackageMode.IncludeMatchingFiles)
            {
                foreach (List<string> companions in ProjectCompanionFileReader.GetCompanionFiles(files.ToList()).Values)
                {
                    companions.ForEach(companion => AddFile(files, known, notes, companion));
                }
            }

            if (mode >= ProjectPackageMode.EntireFolder)
            {
                _search.GetFiles(rootFolder, "*").ForEach(file => AddFile(files, known, notes, file));
            }

            return new ProjectPackagePlan(rootFolder, archivePath, files, notes);
        }

        /// <summary>
        /// A drawing is packed when it references at least one packed file.
        /// </summary>
        private IEnumerable<string> GetReferencingDrawings(string rootFolder, List<string> files)
        {
            var packed = new HashSet<string>(files, StringComparer.OrdinalIgnoreCase);
            foreach (string drawing in _search.GetFiles(rootFolder, DrawingMask))
            {
                if (_reader.GetDependencies(drawing, false).Any(dependency => packed.Contains(dependency.Path)))
                {
                    yield return drawing;
                }
            }
        }

        /// <summary>
        /// Each file is packed once; a referenced file that is not on disk is noted, not packed.
        /// </summary>
        private static void AddFile(List<string> files, HashSet<string> known, List<string> notes, string path)
        {
            string fullPath = ProjectPackagePaths.NormalizePath(path);
            if (!known.Add(fullPath))
            {
                return;
            }

            if (!File.Exists(fullPath))
            {
                notes.Add("Missing file, not packed: " + fullPath);
                return;
            }

            files.Add(fullPath);
        }
    }
}
