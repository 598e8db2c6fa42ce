/*
 * Builds the list of models to choose from and turns the user's choice into a request.
 * UpdateStandardParts marks standard parts by file name and, from major revision 22 on, by the
 * Toolbox type SOLIDWORKS reports. CreateSelection wraps each source in a row that starts checked
 * unless the part is standard. SetIncluded and ExcludeStandardParts change rows in bulk, and each
 * real change raises PropertyChanged. CreateRequest collects the included sources and rejects an
 * empty selection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Ralroto.ProjectOrganization;

namespace Ralroto.SolidWorksAddIn.PartViews
{
    /// <summary>
    /// Selectable row for one source model.
    /// </summary>
    internal sealed class PartViewSelectionItem : System.ComponentModel.INotifyPropertyChanged
    {
        private bool _isIncluded;

        public PartViewSelectionItem(PartViewSource source)
        {
            Source = source ?? throw new ArgumentNullException(nameof(source));
            // Inclusion is decided once, from IsStandard at construction; a later change to
            // Source.IsStandard updates the IsStandard column but leaves the checkbox alone.
            _isIncluded = !source.IsStandard;
        }

        public PartViewSource Source { get; }

        public string Name => System.IO.Path.GetFileNameWithoutExtension(Source.Path);

        public string Configuration => Source.Configuration;

        public string Path => Source.Path;

        public bool IsStandard => Source.IsStandard;

        public bool IsIncluded
        {
            get => _isIncluded;
            set
            {
                // Setting the same value raises no event, so listeners do not recount after no-op
                // bulk updates.
                if (_isIncluded == value) return;
                _isIncluded = value;
                PropertyChanged?.Invoke(this,
                    new System.ComponentModel.PropertyChangedEventArgs(nameof(IsIncluded)));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }

    internal static class PartViewSelectionService
    {
        public static void UpdateStandardParts(IEnumerable<PartViewSource> parts, string revision)
        {
            bool toolboxSupported = IsToolboxPropertySupported(revision);
            foreach (PartViewSource part in parts)
            {
                // The file name result is always written first, which replaces any earlier flag.
                part.IsStandard = StandardModelNameClassifier.IsStandardModelName(part.Path);
                // The Toolbox check is skipped when the name already marks the part as standard,
                // the revision is too old, or no model is loaded; in those cases the name result
                // stands.
                if (part.IsStandard || !toolboxSupported || part.Model == null)
                {
                    continue;
                }

                // This only runs while the flag is false, so the Toolbox answer can turn a part
                // into a standard one but never clear a name match.
                try
                {
                    // SOLIDWORKS reports whether the model is a Toolbox part; the file name classification remains the fallback.
                    part.IsStandard = part.Model.Extension.ToolboxPartType !=
                        (int)SolidWorks.Interop.swconst.swToolboxPartType_e.swNotAToolboxPart;
                }
                catch (COMException exception)
                {
                    // After a COM failure the flag keeps the name-based value, which is false at
                    // this point.
                    AddInDiagnosticsLog.WriteWarning("PARTSELECT-001",
                        "Toolbox metadata could not be read; the file name classification was used. " + exception.GetType().Name);
                }
            }
        }

        public static bool IsToolboxPropertySupported(string revision)
        {
            // Only the text before the first dot is parsed: "30.1.0" gives 30, which is supported;
            // "21.5" gives 21, which is not; a null revision gives "", which fails to parse and
            // returns false.
            string major = (revision ?? "").Split('.')[0];
            return int.TryParse(major, out int year) && year >= 22;
        }

        public static List<PartViewSelectionItem> CreateSelection(IEnumerable<PartViewSource> parts)
        {
            return parts.Select(part => new PartViewSelectionItem(part)).ToList();
        }

        public static void SetIncluded(IEnumerable<PartViewSelectionItem> items, bool include, bool excludeStandard = false)
        {
            foreach (PartViewSelectionItem item in items)
            {
                // If include is false, every row is cleared. If include and excludeStandard are
                // both true, standard rows are cleared and all other rows are checked.
                item.IsIncluded = include && (!excludeStandard || !item.IsStandard);
            }
        }

        public static void ExcludeStandardParts(IEnumerable<PartViewSelectionItem> items)
        {
            // Only standard rows are touched; other rows keep their current state.
            foreach (PartViewSelectionItem item in items.Where(item => item.IsStandard))
            {
                item.IsIncluded = false;
            }
        }

        public static PartViewRequest CreateRequest(IEnumerable<PartViewSelectionItem> items, string template, bool drawBorders)
        {
            // The included sources keep the order of the rows.
            List<PartViewSource> selected = items.Where(item => item.IsIncluded)
                .Select(item => item.Source).ToList();
            if (selected.Count == 0)
            {
                // The window enables Create only when a row is included, so through the dialog
                // this mainly guards other callers.
                throw new ArgumentException("[PARTSELECT-002] Select at least one part to create its view.");
            }

            return new PartViewRequest { Parts = selected, Options = new PartViewOptions(template, drawBorders) };
        }
    }
}
