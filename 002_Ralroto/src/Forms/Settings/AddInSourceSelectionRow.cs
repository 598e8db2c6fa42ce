/*
 * Bindable row for a selectable list of add-in source candidates. Every display property reads
 * straight through to the candidate passed in, and only IsSelected can change after construction.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using ralroto.Models.AddIns;

namespace ralroto.Forms.Settings
{
    internal sealed class AddInSourceSelectionRow : INotifyPropertyChanged
    {
        private bool isSelected;

        public AddInSourceSelectionRow(AddInSourceCandidate candidate, bool isSelected)
        {
            Candidate = candidate;
            this.isSelected = isSelected;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public AddInSourceCandidate Candidate { get; }

        public string Name
        {
            get { return Candidate.Name; }
        }

        public string Version
        {
            get { return Candidate.Version; }
        }

        /// <summary>
        /// The build time is formatted again on every read, as short date and time in the current
        /// culture, and is not converted between time zones.
        /// </summary>
        public string BuiltAt
        {
            get { return Candidate.BuiltAt.ToString("g", CultureInfo.CurrentCulture); }
        }

        public string RelativeFolder
        {
            get { return Candidate.RelativeFolder; }
        }

        public string Folder
        {
            get { return Candidate.Folder; }
        }

        /// <summary>
        /// Setting the same value returns early, so binding round-trips raise no PropertyChanged.
        /// </summary>
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected == value)
                {
                    return;
                }
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsSelected"));
            }
        }
    }
}
