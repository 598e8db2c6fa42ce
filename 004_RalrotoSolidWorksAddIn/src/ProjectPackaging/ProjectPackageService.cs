/*
 * Builds a ZIP package of the active part or assembly and its dependent files. Callers use
 * CreatePackage in one step, or PreparePackage for a plan followed by CreatePreparedPackage to
 * write it. Both paths check that the active document is a saved, unmodified part or assembly
 * matching the expected path. That check and the open-document check run again just before the
 * archive writer. Execute turns ProjectPackageException into a failure result carrying its message
 * and logs other exceptions by type name. SolidWorksDependencyReader turns SolidWorks name/path
 * arrays into dependencies with rooted, normalized paths, and VirtualComponentIndex records an
 * assembly's virtual components.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn.ProjectPackaging
{
    internal sealed class ProjectPackageService
    {
        private readonly SldWorks _application;

        public ProjectPackageService(SldWorks application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
        }

        public ProjectPackageResult CreatePackage(
            ProjectPackageOptions options,
            bool overwriteExisting)
        {
            // A null expected path skips the check that the active document is a particular file.
            return CreatePackage(null, options, overwriteExisting);
        }

        internal ProjectPackageResult CreatePackage(
            string expectedDocumentPath,
            ProjectPackageOptions options,
            bool overwriteExisting)
        {
            // The active document is checked first against the caller's expected path. It is then
            // checked against its own path inside PreparePackage and again in CreateArchive.
            return Execute(delegate
            {
                ValidateOptions(options);
                string documentPath = GetActiveSavedDocument(expectedDocumentPath).GetPathName();
                ProjectPackagePlan plan = PreparePackage(documentPath, options);
                return CreateArchive(documentPath, plan, overwriteExisting);
            });
        }

        /// <summary>
        /// This method is not wrapped in Execute, so failures reach the caller as exceptions. The
        /// plan is returned only after the execution-state check has passed.
        /// </summary>
        internal ProjectPackagePlan PreparePackage(
            string expectedDocumentPath,
            ProjectPackageOptions options)
        {
            ValidateOptions(options);
            ModelDoc2 document = GetActiveSavedDocument(expectedDocumentPath);
            ProjectPackagePlan plan = CreatePlan(document, options);
            ValidateExecutionState(document.GetPathName(), plan);
            return plan;
        }

        internal ProjectPackageResult CreatePreparedPackage(
            string expectedDocumentPath,
            ProjectPackagePlan plan,
            bool overwriteExisting)
        {
            return Execute(delegate
            {
                // If expectedDocumentPath is blank here, only the type, saved-state and
                // open-document checks apply.
                return CreateArchive(expectedDocumentPath, plan, overwriteExisting);
            });
        }

        private ProjectPackageResult CreateArchive(
            string expectedDocumentPath,
            ProjectPackagePlan plan,
            bool overwriteExisting)
        {
            // Re-validating right before writing stops the archive when the active document was
            // switched or modified after planning.
            ValidateExecutionState(expectedDocumentPath, plan);
            new ProjectPackageArchiveWriter().CreateArchive(plan, overwriteExisting);
            return ProjectPackageResult.CreateSuccess(
                plan.ArchivePath,
                plan.Files,
                plan.Notes);
        }

        private static ProjectPackageResult Execute(Func<ProjectPackageResult> action)
        {
            try
            {
                return action();
            }
            catch (ProjectPackageException exception)
            {
                // Package exceptions carry user-ready [PACK…] messages and are returned as they
                // are, without logging.
                return ProjectPackageResult.CreateFailure(exception.Message);
            }
            catch (Exception exception)
            {
                // Only the exception type name goes to the log, not its message.
                AddInDiagnosticsLog.WriteError(
                    "PACKSERV-001",
                    "Unexpected project packaging failure: " + exception.GetType().FullName);

                return ProjectPackageResult.CreateFailure(
                    "[PACKSERV-001] The ZIP archive was not created. See the RALROTO Add-in diagnostics log.");
            }
        }

        private ProjectPackagePlan CreatePlan(
            ModelDoc2 document,
            ProjectPackageOptions options)
        {
            var collector = new ProjectPackageFileCollector(
                new SolidWorksDependencyReader(_application),
                new ProjectFileSearch());

            return collector.CreatePlan(document, options);
        }

        private ModelDoc2 GetActiveSavedDocument(string expectedDocumentPath)
        {
            ModelDoc2 document = _application.IActiveDoc2;

            // The checks run in this order: type, file on disk, expected path, unsaved changes.
            // The first that fails decides the message.
            if (document == null || !IsSupportedDocument(document))
            {
                throw new ProjectPackageException(
                    "[PACKSERV-002] Open a part or assembly before packaging it.");
            }

            string documentPath = document.GetPathName();
            // A never-saved document has an empty path, and a path whose file no longer exists
            // also fails here.
            if (string.IsNullOrWhiteSpace(documentPath) || !File.Exists(documentPath))
            {
                throw new ProjectPackageException(
                    "[PACKSERV-003] Save the active part or assembly before packaging it.");
            }

            ValidateExpectedPath(documentPath, expectedDocumentPath);

            // GetSaveFlag is true while the document has unsaved changes.
            if (document.GetSaveFlag())
            {
                throw new ProjectPackageException(
                    "[PACKSERV-004] Save changes to the active document before packaging it.");
            }

            return document;
        }

        private void ValidateExecutionState(
            string documentPath,
            ProjectPackagePlan plan)
        {
            GetActiveSavedDocument(documentPath);
            // Besides the active document, every file in the plan is passed to the open-document
            // validator.
            new ProjectPackageOpenDocumentValidator(_application).Validate(plan.Files);
        }

        private static void ValidateExpectedPath(
            string actualPath,
            string expectedPath)
        {
            // A blank expected path means no expectation; otherwise ProjectPackagePaths.AreSame
            // decides the comparison.
            if (string.IsNullOrWhiteSpace(expectedPath) ||
                ProjectPackagePaths.AreSame(actualPath, expectedPath))
            {
                return;
            }

            throw new ProjectPackageException(
                "[PACKSERV-005] The active document changed before packaging started.");
        }

        private static void ValidateOptions(ProjectPackageOptions options)
        {
            if (options == null)
            {
                throw new ProjectPackageException(
                    "[PACKSERV-006] Packaging options were not provided.");
            }
        }

        private static bool IsSupportedDocument(ModelDoc2 document)
        {
            // This is ModelDoc2.GetType, which returns the SolidWorks document type as an int, not
            // Object.GetType. Drawings and every other type are rejected.
            int type = document.GetType();
            return type == (int)swDocumentTypes_e.swDocPART ||
                   type == (int)swDocumentTypes_e.swDocASSEMBLY;
        }
    }

    /// <summary>
    /// One dependency entry, in which a null name becomes empty while the path is stored as given.
    /// </summary>
    internal sealed class SolidWorksDependency
    {
        public SolidWorksDependency(string name, string path)
        {
            Name = name ?? string.Empty;
            Path = path;
        }

        public string Name { get; }

        public string Path { get; }
    }

    /// <summary>
    /// Counts virtual components and keeps their normalized full paths in a case-insensitive set
    /// for lookup.
    /// </summary>
    internal sealed class VirtualComponentIndex
    {
        private readonly HashSet<string> _paths = new HashSet<string>(
            StringComparer.OrdinalIgnoreCase);

        public int Count { get; private set; }

        public void Add(string path, string assemblyPath)
        {
            // Count rises before the path test, so blank and repeated paths are still counted even
            // though the set keeps at most one entry per path.
            Count++;

            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            // Relative paths are resolved against the assembly's folder. For example,
            // "sub\v.sldprt" for assembly "Project\top.sldasm" becomes "Project\sub\v.sldprt"
            // before normalization.
            string fullPath = Path.IsPathRooted(path)
                ? path
                : Path.Combine(Path.GetDirectoryName(assemblyPath), path);

            _paths.Add(ProjectPackagePaths.NormalizePath(fullPath));
        }

        public bool Contains(string path)
        {
            // Lookup normalizes the path the same way Add does, so callers can pass unnormalized
            // paths.
            return _paths.Contains(ProjectPackagePaths.NormalizePath(path));
        }
    }

    internal sealed class SolidWorksDependencyReader
    {
        private readonly SldWorks _application;

        public SolidWorksDependencyReader(SldWorks application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
        }

        public List<SolidWorksDependency> GetDependencies(string documentPath, bool traverse)
        {
            return ReadDependencies(GetDependencyValues(documentPath, traverse), documentPath);
        }

        public List<SolidWorksDependency> GetModelDependencies(ModelDoc2 document)
        {
            string documentPath = document.GetPathName();
            // On-disk dependencies come first, then those of the open document are appended; no
            // duplicates are removed here.
            List<SolidWorksDependency> dependencies = GetDependencies(documentPath, true);

            try
            {
                object values = document.GetDependencies2(true, true, false);
                dependencies.AddRange(ReadDependencies(GetDependencyArray(values, documentPath), documentPath));
                return dependencies;
            }
            catch (ProjectPackageException)
            {
                // Package exceptions already carry a specific code and are rethrown unchanged, and
                // only other failures are wrapped as [PACKDEPS-006].
                throw;
            }
            catch (Exception exception)
            {
                throw new ProjectPackageException(
                    "[PACKDEPS-006] SolidWorks could not read the open assembly dependencies.",
                    exception);
            }
        }

        private static List<SolidWorksDependency> ReadDependencies(
            Array values,
            string documentPath)
        {
            var dependencies = new List<SolidWorksDependency>();

            // A null result yields an empty list instead of an error.
            if (values == null)
            {
                return dependencies;
            }

            ValidateDependencyValues(values, documentPath);

            // COM arrays need not start at zero, so the loop runs from the array's own lower
            // bound.
            int lowerBound = values.GetLowerBound(0);
            int upperBound = values.GetUpperBound(0);

            // Entries are flat pairs, with the name at the even offset and the path right after
            // it. For example, "a", "a.sldprt", "b", "sub\b.sldprt" give two dependencies, both
            // resolved against the document's folder.
            for (int index = lowerBound; index <= upperBound; index += 2)
            {
                // Convert.ToString turns a null element into an empty string, so an absent path
                // reaches ResolveDependencyPath and throws [PACKDEPS-003].
                string name = Convert.ToString(values.GetValue(index)) ?? string.Empty;
                string rawPath = Convert.ToString(values.GetValue(index + 1)) ?? string.Empty;

                dependencies.Add(new SolidWorksDependency(
                    name,
                    ResolveDependencyPath(rawPath, documentPath, name)));
            }

            return dependencies;
        }

        private Array GetDependencyValues(string documentPath, bool traverse)
        {
            try
            {
                return GetDependencyArray(_application.GetDocumentDependencies2(
                    documentPath,
                    traverse,
                    true,
                    false), documentPath);
            }
            catch (ProjectPackageException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new ProjectPackageException(
                    "[PACKDEPS-001] SolidWorks could not read dependencies for: "
                    + documentPath,
                    exception);
            }
        }

        private static Array GetDependencyArray(object values, string documentPath)
        {
            if (values == null)
            {
                return null;
            }

            // Anything that is not an Array, such as a lone string, is rejected with
            // [PACKDEPS-005].
            if (values is Array array)
            {
                return array;
            }

            throw new ProjectPackageException(
                "[PACKDEPS-005] SolidWorks returned an invalid dependency list for: "
                + documentPath);
        }

        private static void ValidateDependencyValues(Array values, string documentPath)
        {
            // A one-dimensional array of even length is required; three values, for example, leave
            // a name without a path and raise [PACKDEPS-002].
            if (values.Rank == 1 && values.Length % 2 == 0)
            {
                return;
            }

            throw new ProjectPackageException(
                "[PACKDEPS-002] SolidWorks returned an invalid dependency list for: "
                + documentPath);
        }

        private static string ResolveDependencyPath(
            string path,
            string documentPath,
            string dependencyName)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ProjectPackageException(
                    "[PACKDEPS-003] SolidWorks returned a dependency without a path: " + dependencyName);
            }

            string fullPath = Path.IsPathRooted(path)
                ? path
                : Path.Combine(Path.GetDirectoryName(documentPath), path);

            return ProjectPackagePaths.NormalizePath(fullPath);
        }

        public VirtualComponentIndex GetVirtualComponents(ModelDoc2 document)
        {
            var result = new VirtualComponentIndex();
            AssemblyDoc assembly = document as AssemblyDoc;
            // Anything that is not an AssemblyDoc, such as a part, yields an empty index with
            // Count 0.
            if (assembly == null)
            {
                return result;
            }

            try
            {
                // GetComponents(false) asks for components at every level, not only the top-level
                // ones.
                AddVirtualComponents(
                    assembly.GetComponents(false) as Array,
                    document.GetPathName(),
                    result);
                return result;
            }
            catch (Exception exception)
            {
                throw new ProjectPackageException(
                    "[PACKDEPS-004] SolidWorks could not inspect virtual components.",
                    exception);
            }
        }

        private static void AddVirtualComponents(
            Array components,
            string assemblyPath,
            VirtualComponentIndex result)
        {
            if (components == null)
            {
                return;
            }

            foreach (object value in components)
            {
                Component2 component = value as Component2;
                // Entries that are not Component2 and non-virtual components are skipped. The
                // assembly path is passed so relative component paths can be resolved.
                if (component != null && component.IsVirtual)
                {
                    result.Add(component.GetPathName(), assemblyPath);
                }
            }
        }
    }
}
