/*
 * Represents one entry in the library filter list: either the global all or web filter, or a
 * filter bound to one local library identified by its file path. IsMatching decides whether a
 * search item belongs to the entry. SetCount and SetName update the caption state and raise
 * PropertyChanged for Title only, so bindings reread the combined caption.
 */
using System;
using System.ComponentModel;
using ralroto.Models.Materials;
using ralroto.Services.Materials;

namespace ralroto.Forms.Materials
{
    // Один вариант в списке библиотек: глобальный фильтр или локальная библиотека.
    // Количество обновляется отдельно; пока оно не известно, показывается «…».
    internal sealed class MaterialLibraryFilter : INotifyPropertyChanged
    {
        public const string AllKey = "*all";
        public const string WebKey = "*web";

        public event PropertyChangedEventHandler PropertyChanged;

        private readonly MaterialLibraryInfo library;
        private string name;
        private int count;
        private bool isPending;

        /// <summary>
        /// Private; instances come only from the three factories, which fix the key.
        /// </summary>
        private MaterialLibraryFilter(string key, string name, string toolTip, MaterialLibraryInfo library)
        {
            Key = key;
            ToolTip = toolTip;
            this.name = name ?? "";
            this.library = library;
        }

        public static MaterialLibraryFilter CreateAll(string name)
        {
            return new MaterialLibraryFilter(AllKey, name, null, null);
        }

        public static MaterialLibraryFilter CreateWeb(string name)
        {
            return new MaterialLibraryFilter(WebKey, name, null, null);
        }

        public static MaterialLibraryFilter CreateLibrary(MaterialLibraryInfo library)
        {
            // A library's file path serves as both key and tooltip; library must not be null,
            // since it is dereferenced here.
            return new MaterialLibraryFilter(library.FilePath, library.Name,
                library.FilePath, library);
        }

        public string Key { get; }
        public string ToolTip { get; }
        public string Title
        {
            get
            {
                // Example: name "Steel", count 12, not pending gives "Steel (12)"; while pending,
                // the ellipsis is shown whatever count holds.
                return name + " (" + (isPending ? "…" : count.ToString()) + ")";
            }
        }

        public bool IsMatching(MaterialSearchItem item)
        {
            if (item == null)
                return false;
            if (Key == AllKey)
                return true;
            if (Key == WebKey)
                return item.IsWeb;
            // Library filters accept only local items whose library path matches this one,
            // ignoring case; the all and web keys return earlier, so library is read only for
            // filters made by CreateLibrary.
            return !item.IsWeb && item.Library != null
                && string.Equals(item.Library.FilePath, library.FilePath,
                    StringComparison.OrdinalIgnoreCase);
        }

        public void SetCount(int value, bool pending)
        {
            // Both fields are set before notifying, so a handler reads a consistent Title.
            count = value;
            isPending = pending;
            OnTitleChanged();
        }

        public void SetName(string value)
        {
            name = value ?? "";
            OnTitleChanged();
        }

        private void OnTitleChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title)));
        }
    }
}
