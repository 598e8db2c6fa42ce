using System.ComponentModel;

namespace ralroto.Models.Windows
{
    /// <summary>
    /// One property name offered from a source: checked when the main table settings hold it.
    /// HasChanges tells whether the check differs from how the list was opened.
    /// </summary>
    internal sealed class ModelPropertyCandidate : INotifyPropertyChanged
    {
        private bool isSelected;
        private bool isVisible;

        public ModelPropertyCandidate(string name, bool wasSelected, bool isVisible, bool isDrawingProperty)
        {
            Name = name ?? "";
            WasSelected = wasSelected;
            isSelected = wasSelected;
            this.isVisible = isVisible;
            IsDrawingProperty = isDrawingProperty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; }
        public bool WasSelected { get; }
        public bool IsDrawingProperty { get; }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                Raise(nameof(IsSelected));
                Raise(nameof(IsRemoved));
                Raise(nameof(HasChanges));
            }
        }

        public bool IsVisible
        {
            get { return isVisible; }
            set
            {
                if (isVisible == value)
                    return;
                isVisible = value;
                Raise(nameof(IsVisible));
            }
        }

        public bool HasChanges
        {
            get { return isSelected != WasSelected; }
        }

        public bool IsRemoved
        {
            get { return WasSelected && !isSelected; }
        }

        private void Raise(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
