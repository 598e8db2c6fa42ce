using System;
using System.ComponentModel;
using ralroto.Models.ComponentNumbers;

namespace ralroto.Forms.Drawings
{
    /// <summary>
    /// One drawing property shown in a row: the value read from the drawing and the value in the
    /// table, which is modified until it is saved.
    /// </summary>
    internal sealed class DrawingPropertyCell : INotifyPropertyChanged
    {
        private readonly Action<DrawingPropertyCell, string, string> _edited;
        private string _value;
        private string _savedValue;

        public DrawingPropertyCell(string name, string savedValue, Action<DrawingPropertyCell, string, string> edited)
        {
            Name = name ?? "";
            _savedValue = savedValue ?? "";
            _value = _savedValue;
            _edited = edited;
            SyncToolTip = "";
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; }

        /// <summary>Setting a new value reports the edit, so it can be undone.</summary>
        public string Value
        {
            get { return _value; }
            set
            {
                string oldValue = _value;
                if (!SetValue(value)) return;
                _edited?.Invoke(this, oldValue, _value);
            }
        }

        public string SavedValue => _savedValue;
        public bool IsModified => !string.Equals(_value, _savedValue, StringComparison.Ordinal);
        public ComponentNumberSyncState SyncState { get; private set; }
        public string SyncToolTip { get; private set; }

        public void SetSyncMark(ComponentNumberSyncState state, string toolTip)
        {
            SyncState = state;
            SyncToolTip = toolTip ?? "";
            Notify(nameof(SyncState));
            Notify(nameof(SyncToolTip));
        }

        /// <summary>Sets the value without reporting an edit, as undo does.</summary>
        internal bool SetValue(string value)
        {
            string normalized = value ?? "";
            if (string.Equals(_value, normalized, StringComparison.Ordinal)) return false;
            bool wasModified = IsModified;
            _value = normalized;
            Notify(nameof(Value));
            if (wasModified != IsModified) Notify(nameof(IsModified));
            return true;
        }

        /// <summary>The drawing now holds this value: the cell counts as saved with it.</summary>
        internal void SetSavedValue(string value, bool keepEdit)
        {
            bool wasModified = IsModified;
            _savedValue = value ?? "";
            if (!keepEdit && !string.Equals(_value, _savedValue, StringComparison.Ordinal))
            {
                _value = _savedValue;
                Notify(nameof(Value));
            }

            if (wasModified != IsModified) Notify(nameof(IsModified));
        }

        private void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>One edit of a property cell, kept for undo.</summary>
    internal sealed class DrawingPropertyEdit
    {
        public DrawingPropertyEdit(DrawingPropertyCell cell, string oldValue, string newValue)
        {
            Cell = cell ?? throw new ArgumentNullException(nameof(cell));
            OldValue = oldValue ?? "";
            NewValue = newValue ?? "";
        }

        public DrawingPropertyCell Cell { get; }
        public string OldValue { get; }
        public string NewValue { get; }

        public void RestoreOldValue()
        {
            Cell.SetValue(OldValue);
        }
    }
}
