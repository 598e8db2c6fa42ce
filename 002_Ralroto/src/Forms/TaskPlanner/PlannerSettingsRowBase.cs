using System.ComponentModel;

namespace ralroto.Forms.TaskPlanner
{
    /// <summary>
    /// Shared base for the planner settings dialog's work-hours rows.
    /// </summary>
    internal abstract class PlannerSettingsRowBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged once for each name given, in order, so one change can refresh
        /// several bound properties.
        /// </summary>
        protected void Notify(params string[] propertyNames)
        {
            foreach (string propertyName in propertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
