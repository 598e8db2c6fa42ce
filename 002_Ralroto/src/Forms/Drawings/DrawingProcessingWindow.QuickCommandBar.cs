/*
 * Implements the drawings table view interface for this window and builds its own quick access
 * toolbar. Interface members either forward to the window's methods or turn the grid's columns
 * into column descriptions. InitializeQuickCommandBar creates the tree-sort and customize
 * commands, subscribes to the shared drawings quick-access settings and draws the bar, and
 * ReleaseQuickCommandBar must later remove that subscription. Each rebuild takes the commands of
 * every ribbon tab, adds the tree-sort command after the settings tab's commands, and hands them
 * to the toolbar builder.
 */
using Microsoft.Win32;
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Ralroto.AddIn;
using ralroto.Forms.Main;
using ralroto.Forms.Common;
using ralroto.Forms.Settings;
using ralroto.Services.Windows;
using ralroto.Services.Localization;
using ralroto.Services.Drawings;
using Button = System.Windows.Controls.Button;
using MenuItem = System.Windows.Controls.MenuItem;
using Separator = System.Windows.Controls.Separator;
using UserControl = System.Windows.Controls.UserControl;
using MessageBox = System.Windows.MessageBox;
using Rectangle = System.Windows.Shapes.Rectangle;
using DataFormats = System.Windows.DataFormats;
using DataGridRow = System.Windows.Controls.DataGridRow;
using Image = System.Windows.Controls.Image;
using Application = System.Windows.Application;
using ButtonBase = System.Windows.Controls.Primitives.ButtonBase;
using Control = System.Windows.Controls.Control;
using DragEventArgs = System.Windows.DragEventArgs;
using RadioButton = System.Windows.Controls.RadioButton;
using TabControl = System.Windows.Controls.TabControl;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;
namespace ralroto.Forms.Drawings
{
    /// <summary>
    /// Рабочий режим обработки чертежей.
    /// </summary>
    public partial class DrawingProcessingWindow : UserControl, ILocalizableWindow, IDisposable, IDrawingsTableView
    {
        /// <summary>
        /// System columns are gathered first and property columns second. Each description stays
        /// paired with its grid column so the list can be sorted by DisplayIndex, which is the
        /// on-screen position. For example, system columns at positions 0 and 2 and a property
        /// column at 1 come out as system, property, system.
        /// </summary>
        IReadOnlyList<DrawingsTableColumnInfo> IDrawingsTableView.GetColumns()
        {
            var columns = new List<KeyValuePair<DataGridColumn, DrawingsTableColumnInfo>>();

            foreach (var column in _systemColumns)
            {
                // A null header yields an empty title, not null.
                columns.Add(CreateColumnInfo(
                    column.Column,
                    column.Id,
                    Convert.ToString(column.Column.Header) ?? string.Empty,
                    false));
            }

            // Counts the controls and reads the property name at the same index, so
            // _propertyColumns must be at least as long as _propertyColumnControls. The property
            // name serves as both id and title.
            for (int index = 0; index < _propertyColumnControls.Count; index++)
            {
                string propertyName = _propertyColumns[index];
                columns.Add(CreateColumnInfo(
                    _propertyColumnControls[index],
                    propertyName,
                    propertyName,
                    true));
            }

            return columns
                .OrderBy(column => column.Key.DisplayIndex)
                .Select(column => column.Value)
                .ToList();
        }

        private static KeyValuePair<DataGridColumn, DrawingsTableColumnInfo> CreateColumnInfo(
            DataGridColumn column,
            string id,
            string title,
            bool isPropertyColumn)
        {
            // Only Visible counts as shown, so Hidden and Collapsed columns are both reported as
            // not visible.
            bool visible = column.Visibility == System.Windows.Visibility.Visible;

            return new KeyValuePair<DataGridColumn, DrawingsTableColumnInfo>(
                column,
                new DrawingsTableColumnInfo(
                    id,
                    title,
                    isPropertyColumn,
                    visible));
        }

        void IDrawingsTableView.RefreshPropertyColumns()
        {
            RefreshPropertyColumns();
        }

        string IDrawingsTableView.GetCommandTitle(DrawingsTableCommand command)
        {
            return GetCommandTitle(command);
        }

        Task<ActionResult> IDrawingsTableView.LoadFromMainTableAsync()
        {
            return LoadMainTableRowsAsync();
        }

        Task<ActionResult> IDrawingsTableView.LoadFilesAsync(
            IReadOnlyList<string> modelPaths,
            IReadOnlyList<string> drawingPaths)
        {
            // Null path lists become empty, and ToList copies them so the delegate run later by
            // LoadRowListAsync sees the lists as they were at call time.
            var models = (modelPaths ?? new List<string>()).ToList();
            var drawings = (drawingPaths ?? new List<string>()).ToList();

            return LoadRowListAsync(() =>
            {
                // Rows built from model paths come first, and pending drawing rows are appended
                // after them.
                var rows = _tableService.CreateFromModelPaths(models);
                rows.AddRange(_tableService.CreatePendingDrawings(drawings));
                return rows;
            }, null);
        }


        /// <summary>
        /// Создает локальный набор команд только для этого окна.
        /// </summary>
        private void InitializeQuickCommandBar()
        {
            // Checkable so the button can show whether tree mode is on; UpdateTreeSortQuickButton
            // keeps its state in step with the window.
            _treeSortQuickButton = new MainMenuCommand
            {
                Id = TreeSortQuickCommandId,
                Icon = (ImageSource)FindResource("TreeSortMenuIcon"),
                IsCheckable = true,
                Action = ToggleTreeModeFromQuickCommand,
            };

            _customizeQuickAccessButton = new MainMenuCommand
            {
                Icon = (ImageSource)FindResource("SettingsMenuIcon"),
                Action = ShowQuickAccessToolbarSettings,
            };

            // The settings source is shared across windows, so this handler keeps the window
            // referenced until ReleaseQuickCommandBar unsubscribes it.
            QuickAccessToolbarSettingsService.Drawings.Changed +=
                QuickAccessToolbarSettings_Changed;
            // Runs only after both commands exist, because UpdateQuickCommandBar returns early
            // while the customize button is still null.
            UpdateQuickCommandBar();
        }

        /// <summary>
        /// Снимает подписку на глобальный источник быстрого доступа.
        /// </summary>
        private void ReleaseQuickCommandBar()
        {
            QuickAccessToolbarSettingsService.Drawings.Changed -=
                QuickAccessToolbarSettings_Changed;
        }

        /// <summary>
        /// Перестраивает локальную строку быстрого доступа и видимость кнопок.
        /// </summary>
        private void UpdateQuickCommandBar()
        {
            // Skips rebuilding after disposal and before InitializeQuickCommandBar has run, since
            // a settings change can arrive at either time.
            if (_isDisposed || _customizeQuickAccessButton == null)
                return;

            QuickAccessToolbarBuilder.Show(
                QuickCommandBar,
                QuickCommandGroups,
                QuickAccessToolbarSettingsService.Drawings,
                GetQuickAccessCommandOptions(),
                _customizeQuickAccessButton);
        }

        /// <summary>
        /// Возвращает команды текущей ленты.
        /// </summary>
        internal IReadOnlyList<QuickAccessCommandOption> GetQuickAccessCommandOptions()
        {
            var options = new List<QuickAccessCommandOption>();

            // Only items that are MainMenuTab contribute commands. The tree-sort option is added
            // straight after the settings tab's own commands, so it is grouped with that tab.
            foreach (MainMenuTab tab in DrawingRibbon.Items.OfType<MainMenuTab>())
            {
                options.AddRange(QuickAccessToolbarBuilder.GetTabCommandOptions(tab));

                if (ReferenceEquals(tab, SettingsMenuItem) && _treeSortQuickButton != null)
                    options.Add(QuickAccessToolbarBuilder.CreateOption(_treeSortQuickButton, tab));
            }

            return options;
        }

        private void ApplyQuickCommandLocalization()
        {
            // Localization can run before the quick command bar exists, so it does nothing until
            // the button has been created.
            if (_customizeQuickAccessButton == null)
                return;

            _customizeQuickAccessButton.Text = GetMainFormText(
                "customizeQuickAccessToolbar.Text",
                "Customize quick access toolbar");
        }

        private void QuickAccessToolbarSettings_Changed(object sender, EventArgs e)
        {
            // Changed may be raised from another thread. In that case the rebuild is queued on the
            // window's dispatcher instead of touching controls directly.
            if (Dispatcher.CheckAccess())
                UpdateQuickCommandBar();
            else
                Dispatcher.BeginInvoke(new Action(UpdateQuickCommandBar));
        }

        /// <summary>
        /// The handler is async void, so RunDrawingActionAsync wraps the work that opens settings.
        /// </summary>
        private async void ShowQuickAccessToolbarSettings(object sender, EventArgs e)
        {
            await RunDrawingActionAsync(delegate
            {
                OpenSettings(delegate(MainSettings settings)
                {
                    // After settings open, they switch to the drawings quick access page.
                    settings.ShowDrawingQuickAccessSettingsOnOpen();
                });
            });
        }

        private void ToggleTreeModeFromQuickCommand(object sender, EventArgs e)
        {
            // Flips the current tree mode; the button's checked state is refreshed by
            // UpdateTreeSortQuickButton.
            SetTreeModeEnabled(!IsTreeModeEnabled);
        }


        private void UpdateTreeSortQuickButton()
        {
            if (_treeSortQuickButton == null)
                return;

            bool available = IsTreeAvailable;
            // Copies the ribbon item's text so both controls show the same label. When the tree is
            // unavailable the hint shows the reason instead of the usual description.
            _treeSortQuickButton.Text = TreeSortMenuItem.Text;
            _treeSortQuickButton.Enabled = available;
            _treeSortQuickButton.Checked = IsTreeActive;
            _treeSortQuickButton.Hint = available
                ? GetMainFormText(
                    "treeSortHint.Text",
                    "Every sub-assembly is followed by its components. A component used in several " +
                    "sub-assemblies is shown in each of them.")
                : GetTreeUnavailableMenuReason();
        }
    }
}
