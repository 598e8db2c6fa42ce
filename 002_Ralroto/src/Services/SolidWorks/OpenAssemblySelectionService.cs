/*
 * Decides which open SolidWorks assembly a command should work on, without any user interface.
 * GetSelection reads the open documents, and an active assembly is chosen at once. Otherwise every
 * open assembly is collected, sorted and passed to ResolveSelection. That gives automatic
 * selection for one, a list requiring a choice for several, or a status telling the caller to
 * offer recent files when nothing suitable is open. COM and cast failures become a Failed result
 * rather than an exception, and OpenAssemblyInfo and OpenAssemblySelectionResult carry the outcome
 * through private setters.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Services.SolidWorks
{
    /// <summary>SolidWorks assembly document metadata.</summary>
    internal sealed class OpenAssemblyInfo
    {
        public OpenAssemblyInfo(string title, string filePath)
        {
            // Null title or path become empty strings, so the display properties below never see
            // null.
            Title = title ?? "";
            FilePath = filePath ?? "";
        }

        public string Title { get; private set; }
        public string FilePath { get; private set; }
        /// <summary>
        /// A document never saved to disk has an empty path, and that alone marks it unsaved.
        /// </summary>
        public bool IsSaved { get { return !string.IsNullOrWhiteSpace(FilePath); } }

        /// <summary>
        /// Falls back in order: the title, then "Untitled assembly" for unsaved documents, then the
        /// file name. Example: an empty title with path C:\a\frame.SLDASM gives frame.SLDASM.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Title))
                    return Title;

                if (!IsSaved)
                    return "Untitled assembly";

                return System.IO.Path.GetFileName(FilePath);
            }
        }

        public string DisplayText
        {
            // Saved assemblies show their full path, so same-named files in different folders read
            // differently. Unsaved ones show their name plus " (not saved)", e.g. "Assembly1 (not
            // saved)".
            get { return IsSaved ? FilePath : DisplayName + " (not saved)"; }
        }

        public string FileName
        {
            get { return IsSaved ? System.IO.Path.GetFileName(FilePath) : DisplayName; }
        }
    }

    /// <summary>Decision returned by assembly inspection.</summary>
    internal sealed class OpenAssemblySelectionResult
    {
        private OpenAssemblySelectionResult(
            OpenAssemblySelectionStatus status,
            IList<OpenAssemblyInfo> assemblies,
            OpenAssemblyInfo selectedAssembly,
            string errorMessage)
        {
            Status = status;
            // A missing list becomes an empty one, so callers can enumerate Assemblies without a
            // null check; SelectedAssembly may still be null.
            Assemblies = assemblies ?? new List<OpenAssemblyInfo>();
            SelectedAssembly = selectedAssembly;
            ErrorMessage = errorMessage ?? "";
        }

        public OpenAssemblySelectionStatus Status { get; private set; }
        public IList<OpenAssemblyInfo> Assemblies { get; private set; }
        public OpenAssemblyInfo SelectedAssembly { get; private set; }
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// True only for the two statuses where nothing could be taken from open documents, telling
        /// the caller to fall back to recent files.
        /// </summary>
        public bool NeedsRecentFiles
        {
            get
            {
                return Status == OpenAssemblySelectionStatus.NoOpenDocuments
                    || Status == OpenAssemblySelectionStatus.NoOpenAssemblies;
            }
        }

        public static OpenAssemblySelectionResult Create(
            OpenAssemblySelectionStatus status,
            IList<OpenAssemblyInfo> assemblies = null,
            OpenAssemblyInfo selectedAssembly = null,
            string errorMessage = "")
        {
            return new OpenAssemblySelectionResult(
                status,
                assemblies,
                selectedAssembly,
                errorMessage);
        }
    }

    /// <summary>Inspects SolidWorks without modal dialogs or UI code-behind.</summary>
    internal sealed class OpenAssemblySelectionService
    {
        public OpenAssemblySelectionResult GetSelection(SldWorks application)
        {
            if (application == null)
                return FailedResult("[OPENASSY-001] SolidWorks is not available.");

            try
            {
                // With no documents open, the result is NoOpenDocuments and ActiveDoc is never
                // read.
                if (application.GetDocumentCount() == 0)
                    return ResolveSelection(false, null, null);

                var activeModel = application.ActiveDoc as ModelDoc2;
                OpenAssemblyInfo activeAssembly = IsAssembly(activeModel) ? CreateAssemblyInfo(activeModel) : null;
                
                IList<OpenAssemblyInfo> inactiveAssemblies;
                // When the active document is an assembly, the list of others stays empty and
                // GetDocuments is not called.
                if (activeAssembly != null)
                {
                    inactiveAssemblies = new List<OpenAssemblyInfo>();
                }
                else
                {
                    inactiveAssemblies = GetOpenAssemblies(application);
                }

                return ResolveSelection(true, activeAssembly, inactiveAssemblies);
            }
            catch (Exception ex) when (ex is COMException || ex is InvalidCastException)
            {
                string message =
                    "[OPENASSY-002] Failed to inspect open SolidWorks documents: " + ex.Message;
                return FailedResult(message);
            }
        }

        /// <summary>
        /// Holds the decision rules apart from SolidWorks so they run on plain values. Having no
        /// documents outranks an active assembly, and an active assembly outranks the list.
        /// </summary>
        internal static OpenAssemblySelectionResult ResolveSelection(
            bool hasOpenDocuments,
            OpenAssemblyInfo activeAssembly,
            IList<OpenAssemblyInfo> assemblies)
        {
            if (!hasOpenDocuments)
                return OpenAssemblySelectionResult.Create(OpenAssemblySelectionStatus.NoOpenDocuments);

            if (activeAssembly != null)
                return OpenAssemblySelectionResult.Create(
                    OpenAssemblySelectionStatus.AutomaticSelection,
                    selectedAssembly: activeAssembly);

            return ResolveInactiveSelection(assemblies);
        }

        /// <summary>
        /// Example: zero assemblies give NoOpenAssemblies, one gives AutomaticSelection of that
        /// one, and three give SelectionRequired carrying all three. A null list counts as zero.
        /// </summary>
        private static OpenAssemblySelectionResult ResolveInactiveSelection(IList<OpenAssemblyInfo> assemblies)
        {
            IList<OpenAssemblyInfo> inactiveAssemblies = assemblies ?? new List<OpenAssemblyInfo>();
            if (inactiveAssemblies.Count == 0)
                return OpenAssemblySelectionResult.Create(OpenAssemblySelectionStatus.NoOpenAssemblies);

            if (inactiveAssemblies.Count == 1)
                return OpenAssemblySelectionResult.Create(
                    OpenAssemblySelectionStatus.AutomaticSelection,
                    selectedAssembly: inactiveAssemblies[0]);

            return OpenAssemblySelectionResult.Create(
                OpenAssemblySelectionStatus.SelectionRequired,
                inactiveAssemblies);
        }

        private static IList<OpenAssemblyInfo> GetOpenAssemblies(SldWorks application)
        {
            var result = new List<OpenAssemblyInfo>();
            // A return that is not an array is treated as no documents.
            var documents = application.GetDocuments() as Array;
            if (documents == null)
                return result;

            foreach (object item in documents)
            {
                var model = item as ModelDoc2;
                if (IsAssembly(model))
                    result.Add(CreateAssemblyInfo(model));
            }

            // Ordered by DisplayText using the current culture and ignoring case, so saved
            // assemblies sort by full path and unsaved ones by name.
            result.Sort(delegate(OpenAssemblyInfo left, OpenAssemblyInfo right)
            {
                return StringComparer.CurrentCultureIgnoreCase.Compare(
                    left.DisplayText, right.DisplayText);
            });

            return result;
        }

        private static bool IsAssembly(ModelDoc2 document)
        {
            // A null item, or one that is not a ModelDoc2, fails here, so such entries are skipped
            // rather than thrown on.
            return document != null && document.GetType() == (int)swDocumentTypes_e.swDocASSEMBLY;
        }

        private static OpenAssemblyInfo CreateAssemblyInfo(ModelDoc2 document)
        {
            return new OpenAssemblyInfo(
                Convert.ToString(document.GetTitle()) ?? "",
                Convert.ToString(document.GetPathName()) ?? "");
        }

        private static OpenAssemblySelectionResult FailedResult(string message)
        {
            return OpenAssemblySelectionResult.Create(
                OpenAssemblySelectionStatus.Failed,
                null,
                null,
                message);
        }
    }
}
