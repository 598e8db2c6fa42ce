/*
 * Loads the available document templates, sheet templates and drafting standards, and turns them
 * into the window's context menus and format menu. The catalog is read on a thread pool task and
 * rendered through the dispatcher. _templateRefreshVersion makes sure only the newest load is
 * applied. A reload runs after the settings dialog closes, and also after any settings property
 * whose name starts with "drawings_" changes. _templateRefreshQueued collapses a burst of such
 * changes into a single ContextIdle reload. The three lists fill submenus through FillVariantMenu,
 * and their clicks start create, drafting-standard or sheet-format commands through
 * RunDrawingCommandAsync.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Ralroto.AddIn;
using ralroto.Forms.Common;
using ralroto.Forms.Main;
using ralroto.Forms.Settings;
using ralroto.Models.Drawings;
using ralroto.Services;
using ralroto.Services.Drawings;
using ralroto.Services.SolidWorks;

// ReSharper disable once CheckNamespace
namespace ralroto.Forms.Drawings
{
    // Drawings feature partial for drawing processing window.
    public partial class DrawingProcessingWindow
    {
        private void OpenTemplateSettings()
        {
            OpenSettings(settings => settings.ShowDrawingTemplateSettingsOnOpen());
        }

        /// <summary>
        /// The settings dialog is disposed once its modal loop ends. Menus and templates are then
        /// refreshed whatever the dialog result was.
        /// </summary>
        private void OpenSettings(Action<MainSettings> showSection)
        {
            using (MainSettings settings = new MainSettings())
            {
                showSection(settings);
                WpfWindowService.ShowDialog(settings, HostWindow);
            }

            ApplyMenuAppearance();
            ReloadSheetTemplates();
        }

        private async void ReloadSheetTemplates()
        {
            // Each call takes a new version number. If reloads 5 and 6 overlap and 5 finishes
            // last, RenderSheetTemplates drops the result of 5 because the field now holds 6.
            int version = ++_templateRefreshVersion;

            try
            {
                // ConfigureAwait(false) lets the continuation resume off the UI thread, so all UI
                // work below goes through Dispatcher.InvokeAsync.
                DrawingTemplateCatalog available = await Task
                    .Run(() => LoadAvailableVariants())
                    .ConfigureAwait(false);
                if (!Dispatcher.HasShutdownStarted)
                {
                    await Dispatcher.InvokeAsync(() => RenderSheetTemplates(available, version));
                }
            }
            catch (Exception exception)
            {
                // Errors are shown on the UI thread, with the DRAWLOAD-006 prefix. Nothing is
                // shown when the dispatcher is shutting down or the window is already disposed.
                if (Dispatcher.HasShutdownStarted)
                {
                    return;
                }

                await Dispatcher.InvokeAsync(() =>
                {
                    if (!_isDisposed)
                    {
                        ShowError("[DRAWLOAD-006] Cannot refresh drawing templates: " + exception.Message);
                    }
                });
            }
        }

        /// <summary>
        /// Runs on the thread pool and reads no window state, building a fresh catalog snapshot on
        /// each call.
        /// </summary>
        private static DrawingTemplateCatalog LoadAvailableVariants()
        {
            DrawingTemplateCatalogService catalogService = new DrawingTemplateCatalogService();
            var catalog = catalogService.Load(true);
            return new DrawingTemplateCatalog
            {
                DocumentTemplates = catalogService.GetAvailableDocumentTemplates(catalog),
                SheetTemplates = catalogService.GetAvailableSheetTemplates(catalog),
                DraftingStandards = catalogService.GetAvailableDraftingStandards(catalog)
            };
        }

        private void RenderSheetTemplates(DrawingTemplateCatalog available, int version)
        {
            // A stale version or a disposed window discards the loaded catalog without touching
            // the UI.
            if (_isDisposed || version != _templateRefreshVersion)
            {
                return;
            }

            // Pending edits are committed, the cell before the row, before the template lists and
            // the row assignments change under the grid.
            DrawingTable.CommitEdit(DataGridEditingUnit.Cell, true);
            DrawingTable.CommitEdit(DataGridEditingUnit.Row, true);
            // The lists are cleared and refilled in place, so anything holding these list
            // instances sees the new contents.
            _sheetTemplates.Clear();
            _sheetTemplates.AddRange(available.SheetTemplates);
            _documentTemplates.Clear();
            _documentTemplates.AddRange(available.DocumentTemplates);
            _draftingStandards.Clear();
            _draftingStandards.AddRange(available.DraftingStandards);
            // The rows get the new sheet template list first, and the main format menu is rebuilt
            // from the same list.
            _tableService.SetSheetTemplates(_rows, _sheetTemplates);
            BuildSheetTemplateMenu();
        }

        private void DrawingResourceSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only property names starting with "drawings_" trigger a reload, compared ordinally
            // and so case-sensitively. Empty names and changes after disposal are ignored.
            if (_isDisposed || string.IsNullOrEmpty(e.PropertyName)
                || !e.PropertyName.StartsWith("drawings_", StringComparison.Ordinal))
            {
                return;
            }

            // The call is posted rather than run inline, so queueing always happens on the
            // dispatcher thread.
            Dispatcher.BeginInvoke((Action)QueueTemplateRefresh);
        }

        private void QueueTemplateRefresh()
        {
            // The flag stays set until the idle callback runs. Any further change before then
            // returns here, so a burst of changes yields one reload.
            if (_isDisposed || _templateRefreshQueued)
            {
                return;
            }

            _templateRefreshQueued = true;
            // ContextIdle priority lets pending input, render and background work run before the
            // reload starts.
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)(() =>
            {
                _templateRefreshQueued = false;
                if (!_isDisposed)
                {
                    ReloadSheetTemplates();
                }
            }));
        }

        private void BuildSheetTemplateMenu()
        {
            SetFormatMenuItem.Children.Clear();
            // The clear item has no Tag. This tells it apart from the template items, which share
            // the same click handler.
            MainMenuCommand clearTemplateItem = new MainMenuCommand
            {
                Text = GetText("ClearSheetTemplate.Text", "Clear template selection")
            };
            clearTemplateItem.Click += SheetTemplateMenuItem_Click;
            SetFormatMenuItem.Children.Add(clearTemplateItem);

            foreach (DrawingSheetTemplateDefinition template in _sheetTemplates)
            {
                MainMenuCommand menuItem = new MainMenuCommand
                {
                    Text = template.DisplayName,
                    Tag = template
                };
                menuItem.Click += SheetTemplateMenuItem_Click;
                SetFormatMenuItem.Children.Add(menuItem);
            }

            // The menu is enabled even when no templates exist, leaving only the clear item.
            SetFormatMenuItem.Enabled = true;
        }

        private void ApplyCreateDrawingContextMenu()
        {
            // The header shows the creation count. The submenu lists the document template
            // variants, then the separator and the template settings item. The whole item is
            // hidden when the count is zero.
            int count = GetDrawingCreationCount();
            CreateDrawingContextMenuItem.Header = GetCountText(
                GetText("CreateDrawingContextMenuItem.Text", "Create drawings"), count);
            CreateDrawingTemplateSettingsContextMenuItem.Header = TemplateSettingsText;
            FillVariantMenu(
                CreateDrawingContextMenuItem,
                _documentTemplates,
                DocumentTemplateVariantMenuItem_Click,
                CreateDrawingSettingsSeparator,
                CreateDrawingTemplateSettingsContextMenuItem);
            CreateDrawingContextMenuItem.Visibility = GetMenuVisibility(count > 0);
            SetRibbonBoundMenuItemState(CreateDrawingContextMenuItem);
        }

        private async void DocumentTemplateVariantMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Clicks from items whose Tag is not a document template definition are ignored, such
            // as the untagged no-variants placeholder.
            if (!(sender is FrameworkElement item) || !(item.Tag is DrawingDocumentTemplateDefinition template))
            {
                return;
            }

            await RunDrawingCommandAsync(() => ExecuteCreateDrawingsAsync(template.FilePath));
        }

        private bool ApplyChangeContextMenu()
        {
            // Returns whether any selected row has an existing drawing. Drafting standards can
            // change only for those rows, and the sheet format is enabled for existing drawings or
            // creation candidates. The whole Change item is hidden when neither exists.
            List<DrawingProcessingTableItem> rows = GetSelectedRows();
            bool hasSavedDrawings = rows.Exists(row => row.DrawingExists);
            bool hasChangeCandidates = rows.Exists(row => row.IsDrawingCreationAvailable);

            ApplyChangeContextMenuText();
            FillVariantMenu(
                ChangeDraftingStandardContextMenuItem,
                _draftingStandards,
                DraftingStandardVariantMenuItem_Click);
            FillVariantMenu(
                ChangeSheetFormatContextMenuItem,
                _sheetTemplates,
                SheetFormatVariantMenuItem_Click);
            MenuItemAvailability.Set(
                ChangeDraftingStandardContextMenuItem,
                hasSavedDrawings,
                GetText(
                    "ChangeDraftingStandardContextMenuItem.DisabledToolTip",
                    "The drafting standard can be changed only in existing drawings."));
            ChangeSheetFormatContextMenuItem.IsEnabled = hasSavedDrawings || hasChangeCandidates;
            ChangeContextMenuItem.Visibility = GetMenuVisibility(hasSavedDrawings || hasChangeCandidates);
            SetRibbonBoundMenuItemState(ChangeContextMenuItem);
            return hasSavedDrawings;
        }

        private void ApplyChangeContextMenuText()
        {
            ChangeContextMenuItem.Header = GetText("ChangeContextMenuItem.Text", "Change");
            ChangeDraftingStandardContextMenuItem.Header = GetText(
                "ChangeDraftingStandardContextMenuItem.Text",
                "Drafting standard");
            ChangeSheetFormatContextMenuItem.Header = GetText("ChangeSheetFormatContextMenuItem.Text", "Sheet format");
            TemplateSettingsContextMenuItem.Header = TemplateSettingsText;
        }

        /// <summary>
        /// The text is looked up again on each read.
        /// </summary>
        private static string TemplateSettingsText
        {
            get { return GetText("TemplateSettingsContextMenuItem.Text", "Template settings"); }
        }

        private void FillVariantMenu(
            MenuItem menu,
            IEnumerable<DrawingResourceVariant> variants,
            RoutedEventHandler click,
            params Control[] fixedItems)
        {
            // Clearing removes the fixed items as well, so they are added again after the variants
            // each time the menu is filled.
            menu.Items.Clear();
            foreach (DrawingResourceVariant variant in variants)
            {
                MenuItem item = new MenuItem
                {
                    Header = new TextBlock { Text = variant.DisplayName },
                    ToolTip = variant.FilePath,
                    Tag = variant,
                    Icon = CreateDefaultVariantIcon(variant)
                };
                item.Click += click;
                menu.Items.Add(item);
            }

            // With no variants, a disabled placeholder goes ahead of the fixed items, and its
            // tooltip explains why the list is empty.
            if (menu.Items.Count == 0)
            {
                menu.Items.Add(CreateNoVariantsMenuItem());
            }

            foreach (Control item in fixedItems)
            {
                menu.Items.Add(item);
            }
        }

        private static MenuItem CreateNoVariantsMenuItem()
        {
            MenuItem item = new MenuItem
            {
                Header = GetText("NoAvailableVariantsContextMenuItem.Text", "No available variants")
            };
            MenuItemAvailability.Set(
                item,
                false,
                GetText(
                    "NoAvailableVariantsContextMenuItem.DisabledToolTip",
                    "Add or turn on variants in Template settings and check that their files can be reached."));
            return item;
        }

        private static Object CreateDefaultVariantIcon(DrawingResourceVariant variant)
        {
            // Only the default variant gets an icon; the others return null and show none.
            if (!variant.IsDefault)
            {
                return null;
            }

            return new System.Windows.Shapes.Path
            {
                Data = DefaultVariantIcon,
                Fill = DefaultVariantBrush,
                Width = 14,
                Height = 14,
                Stretch = Stretch.Uniform
            };
        }

        private async void DraftingStandardVariantMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement item) ||
                !(item.Tag is DrawingDraftingStandardDefinition standard))
            {
                return;
            }

            await RunDrawingCommandAsync(() => ReplaceDraftingStandardAsync(standard.FilePath));
        }

        private Task ReplaceDraftingStandardAsync(string standardPath)
        {
            var options = CreateCommandOptions(DrawingsTableCommand.ReplaceDraftingStandard, null);
            // The chosen standard's path travels to the command in its options, and the command
            // then runs through the confirmed path.
            options.DraftingStandardPath = standardPath;
            return RunConfirmedTableCommandAsync(DrawingsTableCommand.ReplaceDraftingStandard, options);
        }

        private async void SheetFormatVariantMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement item) ||
                !(item.Tag is DrawingSheetTemplateDefinition template))
            {
                return;
            }

            await RunDrawingCommandAsync(() => ApplySheetTemplateAsync(template));
        }

        private async Task ApplySheetTemplateAsync(DrawingSheetTemplateDefinition template)
        {
            // Confirmation is asked only when a selected row already has a drawing. All selected
            // rows then get the template in the table. The ReplaceSheetFormats command runs only
            // when existing drawings are among them.
            List<DrawingProcessingTableItem> rows = GetSelectedRows();
            bool hasSavedDrawings = rows.Exists(row => row.DrawingExists);
            if (hasSavedDrawings && !IsSelectedDrawingChangeConfirmed())
            {
                return;
            }

            _tableService.SetSheetTemplate(rows, template);
            if (!hasSavedDrawings)
            {
                return;
            }

            var options = CreateCommandOptions(DrawingsTableCommand.ReplaceSheetFormats, null);
            options.SheetTemplate = template;
            await RunTableCommandAsync(DrawingsTableCommand.ReplaceSheetFormats, options);
        }

        private static Geometry CreateFrozenGeometry(string data)
        {
            Geometry geometry = Geometry.Parse(data);
            // Freezing makes the geometry immutable, so one instance can be shared and read from
            // any thread.
            geometry.Freeze();
            return geometry;
        }
    }
}
