/*
 * Keeps each add-in's own list of menu commands and merges the lists of all connected add-ins into
 * one catalog for the menus. An add-in adds and removes commands through AddInCommandRegistry,
 * which checks ids, rejects duplicates and raises Changed. AddInCommandCatalog watches every
 * registered runtime's registry and state, rebuilds entry lists on demand and passes clicks back
 * to the owning runtime. The catalog's Changed is moved onto the UI dispatcher when the change
 * comes from another thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using Ralroto.AddIn;

namespace ralroto.Services.AddIns
{
    /// <summary>
    /// Commands of one add-in, kept in insertion order and unique by id with a case-sensitive
    /// comparison. A lock guards every access to the list, but Changed is raised after the lock is
    /// released, so handlers can read Commands or call back into the registry.
    /// </summary>
    internal sealed class AddInCommandRegistry : ICommandRegistry
    {
        public const int MaxCommandIdLength = 64;

        /// <summary>
        /// Used only together with the length and empty checks in IsValidCommandId. For example,
        /// "export.csv-2" passes, while ".hidden" and "a b" fail.
        /// </summary>
        private static readonly Regex CommandIdPattern = new Regex(
            "^[A-Za-z0-9][A-Za-z0-9._-]*$",
            RegexOptions.CultureInvariant);

        private readonly object syncRoot = new object();
        private readonly List<AddInCommand> commands = new List<AddInCommand>();

        public AddInCommandRegistry(string addInId)
        {
            this.AddInId = addInId ?? "";
        }

        public string AddInId { get; }

        public IReadOnlyList<AddInCommand> Commands
        {
            get
            {
                lock (syncRoot)
                {
                    // Returns a copy, so callers can enumerate it while other threads add or
                    // remove commands.
                    return commands.ToArray();
                }
            }
        }

        public event EventHandler Changed;

        public void Add(AddInCommand command)
        {
            if (command == null)
            {
                throw new AddInException("ADDINHOST-012", "The command to add is required.");
            }

            // The id is checked before the lock is taken, so a command with a null, empty or
            // longer-than-64-character id is never stored.
            if (!IsValidCommandId(command.Id))
            {
                throw new AddInException(
                    "ADDINHOST-011",
                    "Command id \"" + command.Id + "\" is invalid: use up to "
                    + MaxCommandIdLength + " letters, digits, dots, underscores or hyphens, "
                    + "starting with a letter or digit.");
            }

            lock (syncRoot)
            {
                // Ids are compared case-sensitively, so "Run" and "run" can both be registered.
                if (IndexOf(command.Id) >= 0)
                {
                    throw new AddInException(
                        "ADDINHOST-010",
                        "Command \"" + command.Id + "\" is already registered by add-in \""
                        + AddInId + "\".");
                }

                commands.Add(command);
            }

            RaiseChanged();
        }

        public bool Remove(string id)
        {
            lock (syncRoot)
            {
                int index = IndexOf(id);
                if (index < 0)
                {
                    // An unknown or null id changes nothing and raises no Changed event.
                    return false;
                }

                commands.RemoveAt(index);
            }

            RaiseChanged();
            return true;
        }

        internal void Clear()
        {
            lock (syncRoot)
            {
                // Clearing an empty list returns early, so repeated releases do not send extra
                // Changed notifications.
                if (commands.Count == 0)
                {
                    return;
                }

                commands.Clear();
            }

            RaiseChanged();
        }

        internal bool Contains(AddInCommand command)
        {
            lock (syncRoot)
            {
                return commands.Contains(command);
            }
        }

        internal static bool IsValidCommandId(string id)
        {
            return !string.IsNullOrEmpty(id)
                && id.Length <= MaxCommandIdLength
                && CommandIdPattern.IsMatch(id);
        }

        /// <summary>
        /// Has no lock of its own, so it must be called while syncRoot is held, as Add and Remove
        /// do.
        /// </summary>
        private int IndexOf(string id)
        {
            return commands.FindIndex(delegate(AddInCommand command)
            {
                return string.Equals(command.Id, id, StringComparison.Ordinal);
            });
        }

        private void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Command from one connected add-in; works as a stable menu row source.
    /// </summary>
    internal sealed class AddInCommandEntry
    {
        public AddInCommandEntry(AddInRuntime runtime, AddInCommand command)
        {
            this.Runtime = runtime ?? throw new ArgumentNullException("runtime");
            this.Command = command ?? throw new ArgumentNullException("command");
        }

        public AddInRuntime Runtime { get; }

        public string AddInId
        {
            get { return Runtime.Id; }
        }

        public string AddInName
        {
            get { return Runtime.Record.DisplayName; }
        }

        public AddInCommand Command { get; }
    }

    /// <summary>
    /// Catalog of add-in commands. The Changed notification is raised on the UI thread.
    /// </summary>
    internal sealed class AddInCommandCatalog
    {
        private readonly object syncRoot = new object();
        private readonly List<AddInRuntime> runtimes = new List<AddInRuntime>();

        /// <summary>
        /// Looked up again on every notification. If the property or its result is null, handlers
        /// run on the calling thread.
        /// </summary>
        internal Func<System.Windows.Threading.Dispatcher> GetDispatcher { get; set; } =
            AddInUiServices.GetUiDispatcher;

        public event EventHandler Changed;

        public IReadOnlyList<AddInCommandEntry> GetCommands(CommandPlacement placement)
        {
            var result = new List<AddInCommandEntry>();

            // Only connected runtimes contribute, so a disabled or disconnected add-in's commands
            // drop out of every placement without leaving its registry.
            foreach (AddInRuntime runtime in GetConnectedRuntimes())
            {
                foreach (AddInCommand command in runtime.Commands.Commands)
                {
                    if (command.Placement == placement)
                    {
                        result.Add(new AddInCommandEntry(runtime, command));
                    }
                }
            }

            return result;
        }

        public void Execute(AddInCommandEntry entry)
        {
            if (!IsExecutable(entry))
            {
                return;
            }

            AddInCommand command = entry.Command;
            // The check mark is flipped before the command runs, and it stays flipped even if
            // Execute throws.
            if (command.IsCheckable)
            {
                command.IsChecked = !command.IsChecked;
            }

            // The "command <id>" operation name appears in the failure message and log. Run throws
            // if it is not called on the UI thread, and a failure counts toward the runtime's
            // failure threshold.
            entry.Runtime.Run("command " + command.Id, command.Execute);
        }

        private static bool IsExecutable(AddInCommandEntry entry)
        {
            return entry != null
                && entry.Runtime.State == AddInRuntimeState.Connected
                && entry.Command.IsEnabled
                && entry.Runtime.Commands.Contains(entry.Command);
        }

        private IEnumerable<AddInRuntime> GetConnectedRuntimes()
        {
            AddInRuntime[] snapshot;
            lock (syncRoot)
            {
                snapshot = runtimes.ToArray();
            }

            // Add-ins with display names "beta", "Alpha" and "alpha" are sorted by name in the
            // current culture, ignoring case. The two "alpha" entries are then ordered by their
            // ids, using a case-sensitive comparison.
            return snapshot
                .Where(delegate(AddInRuntime runtime)
                {
                    return runtime.State == AddInRuntimeState.Connected;
                })
                .OrderBy(delegate(AddInRuntime runtime)
                {
                    return runtime.Record.DisplayName;
                }, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(delegate(AddInRuntime runtime)
                {
                    return runtime.Id;
                }, StringComparer.Ordinal)
                .ToList();
        }

        internal void Register(AddInRuntime runtime)
        {
            if (runtime == null)
            {
                throw new ArgumentNullException("runtime");
            }

            lock (syncRoot)
            {
                // A runtime that is registered twice is ignored, so its events are never
                // subscribed twice.
                if (runtimes.Contains(runtime))
                {
                    return;
                }

                runtimes.Add(runtime);
            }

            // Command list edits and state changes, such as connect, disconnect and disable, both
            // make menus rebuild.
            runtime.Commands.Changed += OnSourceChanged;
            runtime.StateChanged += OnSourceChanged;
            RaiseChanged();
        }

        private void OnSourceChanged(object sender, EventArgs e)
        {
            RaiseChanged();
        }

        private void RaiseChanged()
        {
            Dispatcher dispatcher = GetDispatcher == null ? null : GetDispatcher();
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                // Queued without waiting, so the caller is not blocked and handlers on the UI
                // thread can read the catalog.
                dispatcher.BeginInvoke(new Action(InvokeChanged));
                return;
            }

            InvokeChanged();
        }

        private void InvokeChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
