using System.ComponentModel;

namespace ralroto.Forms.Drawings
{
    /// <summary>One column of the drawings table as the columns dialog lists it.</summary>
    internal sealed class DrawingTableColumnItem
    {
        public DrawingTableColumnItem(string id, string title, bool isVisible, bool canRemove)
        {
            Id = id ?? "";
            Title = title ?? "";
            IsVisible = isVisible;
            CanRemove = canRemove;
        }

        public string Id { get; }
        public string Title { get; }
        public bool IsVisible { get; set; }
        /// <summary>Property columns can be removed; the table's own columns can only be hidden.</summary>
        public bool CanRemove { get; }
    }

    /// <summary>A property that can be added as a column, with the title block keyword it comes from.</summary>
    internal sealed class DrawingPropertyCandidate : INotifyPropertyChanged
    {
        private bool _isAdded;

        public DrawingPropertyCandidate(string name, string keyword = "")
        {
            Name = name ?? "";
            Keyword = keyword ?? "";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; }
        public string Keyword { get; }

        public bool IsAdded
        {
            get { return _isAdded; }
            set
            {
                if (_isAdded == value) return;
                _isAdded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsAdded)));
            }
        }
    }
}
