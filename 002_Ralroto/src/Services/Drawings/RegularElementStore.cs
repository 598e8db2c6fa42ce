/*
 * Persists captured regular elements as a JSON list in a folder under local application data, plus
 * one table template file per table element named after its id. GetElements loads the list on
 * first use and caches it. Add, Update and Delete each start from a copy of that list, change it
 * and write the whole list back through Save, which updates the cache only once the file is in
 * place. A list file that cannot be read is renamed aside and treated as empty, and the reason is
 * kept in LoadError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using ralroto.Models.Drawings;

namespace ralroto.Services.Drawings
{
    internal sealed class RegularElementStore
    {
        private const string ListFileName = "RegularElements.json";
        private const string TableTemplateExtension = ".sldtbt";
        private readonly string _folder;
        private readonly string _listPath;
        /// <summary>
        /// This is null until the first GetElements call. After that it mirrors what was last
        /// loaded or saved.
        /// </summary>
        private List<RegularElement> _elements;

        public RegularElementStore() : this(GetDefaultFolder()) { }
        /// <summary>
        /// Empty after a successful load. Set to a REGSTORE-001 message when the list file exists
        /// but cannot be read.
        /// </summary>
        public string LoadError { get; private set; } = "";

        internal RegularElementStore(string folder)
        {
            _folder = folder ?? "";
            _listPath = Path.Combine(_folder, ListFileName);
        }

        public IReadOnlyList<RegularElement> GetElements()
        {
            if (_elements == null) _elements = Load();
            // A copy is returned so that callers can change their list without touching the cache.
            return _elements.ToList();
        }

        public string GetTableTemplatePath(RegularElement element)
        {
            if (element == null || element.Table == null) return "";
            var fileName = Path.GetFileName(element.Table.TemplateFileName ?? "");
            // Path.GetFileName drops any folder part of the stored name, so the template is looked
            // up directly inside the store folder.
            return fileName.Length > 0 ? Path.Combine(_folder, fileName) : "";
        }

        private List<RegularElement> Load()
        {
            LoadError = "";
            // A missing file is treated as an empty list and sets no error.
            if (!File.Exists(_listPath)) return new List<RegularElement>();

            try
            {
                var json = File.ReadAllText(_listPath, Encoding.UTF8);
                // Entries that are null or have no id are dropped, because Update and Delete find
                // elements by id.
                return (CreateSerializer().Deserialize<List<RegularElement>>(json)
                        ?? new List<RegularElement>())
                    .Where(element => element != null && !string.IsNullOrEmpty(element.Id)).ToList();
            }
            catch (Exception exception) when (IsStorageException(exception))
            {
                // PreserveUnreadableList runs while this message is built, so the bad file has
                // already been renamed when the empty list is returned. A later Save then writes a
                // new file instead of replacing the unreadable one.
                LoadError = "[REGSTORE-001] Could not read the saved regular elements: " +
                    exception.Message + " " + PreserveUnreadableList();
                Trace.TraceWarning(LoadError);
                return new List<RegularElement>();
            }
        }

        private string PreserveUnreadableList()
        {
            // The local time stamp keeps earlier unreadable copies apart. If two failures fall in
            // the same second, File.Move throws because the target exists, and the warning below
            // is traced.
            var unreadablePath = _listPath + ".unreadable-" + DateTime.Now.ToString("yyyyMMddHHmmss");
            try
            {
                File.Move(_listPath, unreadablePath);
                return "The file was kept as " + unreadablePath + ".";
            }
            catch (Exception exception) when (IsStorageException(exception))
            {
                Trace.TraceWarning("[REGSTORE-002] Could not keep the unreadable list: " + exception.Message);
                return "";
            }
        }

        public void Add(IEnumerable<RegularElementCandidate> candidates)
        {
            var elements = GetElements().ToList();
            // The folder has to exist before any template is copied into it.
            Directory.CreateDirectory(_folder);
            foreach (var candidate in candidates ?? Enumerable.Empty<RegularElementCandidate>())
            {
                if (candidate == null || candidate.Element == null) continue;
                // Each template is copied before its element is added to the list. A missing
                // template therefore throws FileNotFoundException before Save runs, leaving the
                // list file unchanged, while templates already copied for earlier candidates in
                // the same call stay on disk.
                CopyTableTemplate(candidate);
                candidate.Element.SavedAtUtc = DateTime.UtcNow;
                elements.Add(candidate.Element);
            }
            Save(elements);
        }

        public void Update(IEnumerable<RegularElement> changedElements)
        {
            var elements = GetElements().ToList();
            foreach (var changed in changedElements ?? Enumerable.Empty<RegularElement>())
            {
                // A changed element whose id is not in the stored list is ignored rather than
                // added.
                var index = elements.FindIndex(element => element.Id == changed.Id);
                if (index >= 0) elements[index] = changed;
            }
            Save(elements);
        }

        public void Delete(RegularElement element)
        {
            if (element == null) return;
            var elements = GetElements().Where(item => item.Id != element.Id).ToList();
            // The list is saved before the template is deleted, so a failed save leaves both the
            // list and the template in place.
            Save(elements);
            DeleteTableTemplate(element);
        }

        private void CopyTableTemplate(RegularElementCandidate candidate)
        {
            var table = candidate.Element.Table;
            if (table == null) return;
            if (!File.Exists(candidate.TemporaryTemplatePath))
                throw new FileNotFoundException(
                    "[REGSTORE-003] The table template was not exported from the drawing.",
                    candidate.TemporaryTemplatePath);
            // The template takes the element's id as its file name, and an existing file with that
            // name is overwritten.
            table.TemplateFileName = candidate.Element.Id + TableTemplateExtension;
            File.Copy(candidate.TemporaryTemplatePath, GetTableTemplatePath(candidate.Element), true);
        }

        private void DeleteTableTemplate(RegularElement element)
        {
            var path = GetTableTemplatePath(element);
            if (path.Length == 0 || !File.Exists(path)) return;
            try
            {
                File.Delete(path);
            }
            catch (Exception exception) when (IsStorageException(exception))
            {
                Trace.TraceWarning("[REGSTORE-004] Could not delete a table template: " + exception.Message);
            }
        }

        private void Save(List<RegularElement> elements)
        {
            Directory.CreateDirectory(_folder);
            // Writing to a uniquely named temporary file and then swapping it in means a failure
            // while writing leaves the previous list file in place.
            var temporaryPath = _listPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temporaryPath,
                CreateSerializer().Serialize(elements), Encoding.UTF8);

            // File.Replace requires an existing destination, which is why the very first save uses
            // Move instead.
            if (File.Exists(_listPath)) File.Replace(temporaryPath, _listPath, null);
            else File.Move(temporaryPath, _listPath);

            // The cache is updated only after the file swap succeeds, so an exception thrown
            // earlier keeps the old cached list.
            _elements = elements;
        }

        private static JavaScriptSerializer CreateSerializer()
        {
            // The default MaxJsonLength caps the size of the JSON text. Raising it to int.MaxValue
            // lets large lists with many table cells be read and written.
            return new JavaScriptSerializer { MaxJsonLength = int.MaxValue };
        }

        private static bool IsStorageException(Exception exception)
        {
            // Only these exception types count as storage failures. Any other exception propagates
            // to the caller.
            return exception is IOException || exception is UnauthorizedAccessException
                || exception is ArgumentException || exception is InvalidOperationException;
        }

        private static string GetDefaultFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "RALROTO", "RegularElements");
        }
    }
}
