/*
 * Builds the main window's ribbon from localized menu resources and keeps it in step with saved
 * settings, localization and the startup update check. Each Build…RibbonTab method returns a
 * MainMenuTab whose groups come from CreateGroup and CreateButton/CreateMenuButton, and each
 * command is wired to a form handler, some wrapped first in a confirmation or connection check.
 * Ribbon visibility and the selected tab are restored from Properties.Settings and written back
 * through DialogSettingsService on change. The quick access bar is rebuilt from the ribbon's
 * commands whenever its settings or the tree mode state change. StartAutomaticUpdateCheck must run
 * before RunStartupQuestions, because the latter awaits the automaticUpdateCheck task that the
 * former stores.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ralroto.Forms.Common;
using ralroto.Forms.Settings;
using ralroto.Models.Updates;
using ralroto.Properties;
using ralroto.Services;
using ralroto.Services.Localization;
using ralroto.Services.TaskPlanner;
using ralroto.Services.Tables;
using ralroto.Services.Updates;
using ralroto.Services.Windows;
using System.Drawing;

namespace ralroto.Forms.Main {
    public partial class MainForm : ralroto.Forms.Common.DesktopWindow {
        /// <summary>
        /// Takes the label from the "&lt;menuKey&gt;.Text" resource and the hint from
        /// "&lt;menuKey&gt;.ToolTipText". Both lookups return "" rather than null when the resource
        /// is missing, so the Length test cannot throw. The hint is assigned only when it is
        /// non-empty, so otherwise the button keeps whatever Hint CreateButton gave it.
        /// </summary>
        private MainMenuCommand CreateMenuButton(string id, string menuKey, string iconFile, EventHandler action) {
            var button = CreateButton(id, GetMenuText(menuKey), iconFile, action);
            var hint = GetMenuToolTip(menuKey);

            if (hint.Length > 0) {
                button.Hint = hint;
            }

            return button;
        }

        /// <summary>
        /// Picks the first manifest resource whose full name ends with iconFile, ignoring case, so
        /// a namespace-prefixed resource name matches by its file name alone. When several
        /// resources share that suffix, Array.Find returns the first one in the array. The method
        /// returns null when nothing matches.
        /// </summary>
        private static System.Drawing.Image LoadEmbeddedIcon(string iconFile) {
            var assembly = typeof(MainForm).Assembly;
            var resourceName = Array.Find(
                assembly.GetManifestResourceNames(),
                resource => resource.EndsWith(iconFile, StringComparison.OrdinalIgnoreCase));

            if (resourceName == null) {
                return null;
            }

            // An image created by Image.FromStream needs its stream to stay open for as long as
            // the image is used. Copying it into a new Bitmap lets both the stream and the
            // temporary image be disposed here, while the copy stays usable.
            using (var stream = assembly.GetManifestResourceStream(resourceName))
            using (var image = System.Drawing.Image.FromStream(stream))
            {
                return new System.Drawing.Bitmap(image);
            }
        }

        /// <summary>
        /// IsChecked is set before the two handlers are attached, so restoring the saved value does
        /// not immediately write it back to settings.
        /// </summary>
        private void RestoreRibbonState() {
            showRibbonToggle.IsChecked = Properties.Settings.Default.ribbon_visible;
            showRibbonToggle.Checked += SaveRibbonVisibility;
            showRibbonToggle.Unchecked += SaveRibbonVisibility;
            RestoreRibbonTabSelection(RibbonTabs, "ribbon_tab_index");
        }

        private void SaveRibbonVisibility(object sender, RoutedEventArgs e) {
            // IsChecked is a nullable bool, so the "== true" comparison stores false for both the
            // unchecked and the indeterminate states.
            DialogSettingsService.SetValue("ribbon_visible", showRibbonToggle.IsChecked == true);
        }

        /// <summary>
        /// Clamps the stored index into the range 0 to Count-1. For example, a saved 7 with five
        /// tabs selects index 4, and a saved -1 selects index 0. With no tabs the selection is left
        /// untouched. The save handler is attached only after this, so restoring a tab does not
        /// trigger a save.
        /// </summary>
        private static void RestoreRibbonTabSelection(TabControl ribbon, string settingName) {
            var tabIndex = (int)Properties.Settings.Default[settingName];

            if (ribbon.Items.Count > 0) {
                ribbon.SelectedIndex = Math.Min(Math.Max(tabIndex, 0), ribbon.Items.Count - 1);
            }

            ribbon.SelectionChanged += (sender, e) => SaveRibbonTabSelection(ribbon, e, settingName);
        }

        private static void SaveRibbonTabSelection(TabControl ribbon, SelectionChangedEventArgs e, string settingName) {
            // SelectionChanged is a routed event that bubbles up from selectors nested inside the
            // tabs. Checking OriginalSource limits saving to the ribbon's own tab changes. A
            // negative index, meaning nothing is selected, is never stored.
            if (e.OriginalSource != ribbon || ribbon.SelectedIndex < 0) {
                return;
            }

            // Skips the write when the stored index already equals the current one, so setting the
            // same value again does not produce a redundant settings write.
            if ((int)Properties.Settings.Default[settingName] == ribbon.SelectedIndex) {
                return;
            }

            DialogSettingsService.SetValue(settingName, ribbon.SelectedIndex);
        }

        private MainMenuTab BuildFileRibbonTab() {
            // The tab shows its groups in this order: load, save, export.
            return new MainMenuTab {
                Text = GetMenuText("fileToolStripMenuItem"),
                Groups = {
                    CreateFileLoadGroup(),
                    CreateFileSaveGroup(),
                    CreateFileExportGroup()
                }
            };
        }

        private MainMenuGroup CreateFileLoadGroup() {
            // Every load command is wrapped by CreateTableLoadCommandHandler, so each one asks to
            // confirm replacing the table and needs a working connection before its handler runs.
            return CreateGroup(
                GetCommonText("RibbonGroupSelect", "Select"),
                CreateMenuButton(
                    "file.selectFolder",
                    "selectFolderToolStripMenuItem1",
                    "file_select_folder.png",
                    CreateTableLoadCommandHandler(selectFolderToolStripMenuItem1_Click)
                ),
                CreateMenuButton(
                    "file.selectFile",
                    "selectFolderToolStripMenuItem",
                    "file_select_file.png",
                    CreateTableLoadCommandHandler(selectFolderToolStripMenuItem_Click)
                ),
                CreateMenuButton(
                    "file.loadFromAssembly",
                    "loadFromAssemblyToolStripMenuItem",
                    "file_select_assembly.png",
                    CreateTableLoadCommandHandler(loadFromAssemblyToolStripMenuItem_Click)
                ),
                CreateMenuButton(
                    "file.loadActiveModel",
                    "activeFileDownloadToolStripMenuItem",
                    "file_active_model_download.png",
                    CreateTableLoadCommandHandler(LoadActiveModel)
                ),
                CreateMenuButton(
                    "file.loadActiveAssembly",
                    "activeAssemblyDownloadToolStripMenuItem",
                    "file_active_assembly_download.png",
                    CreateTableLoadCommandHandler(LoadActiveAssembly)
                )
            );
        }

        private EventHandler CreateSolidWorksCommandHandler(EventHandler command) {
            // Tries to connect first through AppServices.ConnectToSolidWorksOrOfferStart. A null
            // result stops here, so the wrapped command only runs after a connection is returned.
            return (sender, e) => {
                if (AppServices.ConnectToSolidWorksOrOfferStart(this) == null) {
                    return;
                }

                command(sender, e);
            };
        }

        private EventHandler CreateTableLoadCommandHandler(EventHandler command) {
            var solidWorksCommand = CreateSolidWorksCommandHandler(command);

            // The confirmation comes before the connection attempt. If the user declines to
            // replace the table, no connection is attempted and the command does not run.
            return (sender, e) => {
                if (!IsTableReplaceConfirmed()) {
                    return;
                }

                solidWorksCommand(sender, e);
            };
        }

        private MainMenuGroup CreateFileSaveGroup() {
            // These save commands and the export command below are passed straight through, with
            // no confirmation or connection wrapper.
            return CreateGroup(
                GetCommonText("RibbonGroupSave", "Save"),
                CreateMenuButton(
                    "file.saveFileName",
                    "SaveFileNameToolStripMenuItem1",
                    "file_save_file_name.png",
                    fileNameChangingToolStripMenuItem1_Click
                ),
                CreateMenuButton(
                    "file.saveFileProperties",
                    "SaveFilePropertiesToolStripMenuItem",
                    "file_select_save_properties.png",
                    SaveFilePropertiesToolStripMenuItem_Click
                )
            );
        }

        private MainMenuGroup CreateFileExportGroup() {
            return CreateGroup(
                GetCommonText("RibbonGroupExport", "Export"),
                CreateMenuButton(
                    "file.exportFiles",
                    "filesToAnotherFormatToolStripMenuItem",
                    "file_file_to_other_format.png",
                    filesToAnotherFormatToolStripMenuItem_Click
                )
            );
        }

        private MainMenuTab BuildTableRibbonTab() {
            // TableRibbonTabTag marks this tab. GetQuickAccessCommandOptions uses that tag to add
            // the tree-sort option right after this tab's own commands.
            return new MainMenuTab {
                Text = GetMenuText("tableToolStripMenuItem"),
                Tag = TableRibbonTabTag,
                Groups = {
                    CreateTableSearchGroup(),
                    CreateTableResetGroup(),
                    GetTableAdditionalRibbonGroup()
                }
            };
        }

        private MainMenuGroup CreateTableSearchGroup() {
            // The label comes from the common texts instead of the menu resources, so CreateButton
            // is used and the button gets no tooltip from a "<key>.ToolTipText" resource.
            return CreateGroup(
                GetCommonText("RibbonGroupSearch", "Search"),
                CreateButton(
                    "table.find",
                    GetCommonText("TableSearchCommand", "Find (Ctrl+F)"),
                    "table_find.png",
                    OpenSearchFromMenu
                )
            );
        }

        private MainMenuGroup GetTableAdditionalRibbonGroup() {
            return CreateGroup(
                GetCommonText("RibbonGroupAdditional", "Additional"),
                CreateMenuButton(
                    "table.nameConstructor",
                    "designerToolStripMenuItem",
                    "table_name_designer.png",
                    ShowNameConstructor
                )
            );
        }

        private MainMenuGroup CreateTableResetGroup() {
            return CreateGroup(
                GetCommonText("RibbonGroupClearFormat", "Clear format"),
                CreateMenuButton(
                    "table.clearFormat",
                    "clearColorToolStripMenuItem",
                    "table_clear_format_all.png",
                    ClearTableMarks
                )
            );
        }

        private MainMenuTab BuildAdditionalRibbonTab() {
            // The groups appear in this order: properties, same-value check, file settings,
            // component numbers, add-ins.
            return new MainMenuTab {
                Text = GetMenuText("solidWorksToolStripMenuItem"),
                Groups = {
                    CreateAdditionalPropertiesGroup(),
                    CreateSameValueCheckGroup(),
                    CreateAdditionalFileSettingsGroup(),
                    CreateComponentNumbersGroup(),
                    CreateAddInsGroup()
                }
            };
        }

        private MainMenuGroup CreateAdditionalPropertiesGroup() {
            return CreateGroup(
                GetCommonText("RibbonGroupAdditional", "Additional"),
                CreateMenuButton(
                    "additional.standardParts",
                    "standardPartsToolStripMenuItem",
                    "additional_standart_parts.png",
                    ShowStandardProductsToolStripMenuItem_Click
                ),
                CreateMenuButton(
                    "additional.materialFromLibrary",
                    "materialFromLibraryToolStripMenuItem",
                    "additional_material_from_library.png",
                    ShowMaterialLibraries
                ),
                CreateButton(
                    "additional.allModelProperties",
                    GetCommonText("AllModelPropertiesTitle", "All model properties"),
                    "additional_file_properties.png",
                    ShowAllModelProperties
                )
            );
        }

        private MainMenuGroup CreateSameValueCheckGroup() {
            // The button is kept in sameValueRibbonButton so that RestoreRuntimeMenuState can set
            // its Checked state again after localization.
            sameValueRibbonButton = CreateMenuButton(
                "additional.sameValue",
                "samenessCheckToolStripMenuItem",
                "additional_check.png",
                ToggleSameValueCheckToolStripMenuItem_Click
            );
            sameValueRibbonButton.IsCheckable = true;
            // The initial check mark mirrors AppServices.IsSameValueCheckEnabled at the moment the
            // group is built.
            sameValueRibbonButton.Checked = AppServices.IsSameValueCheckEnabled;

            return CreateGroup(
                GetCommonText("RibbonGroupSameValue", "The same value"),
                sameValueRibbonButton
            );
        }

        private MainMenuGroup CreateAdditionalFileSettingsGroup() {
            return CreateGroup(
                GetCommonText("RibbonGroupFileSettings", "File settings"),
                CreateMenuButton(
                    "additional.draftingStandard",
                    "ToolStripMenuItem_draft_standard",
                    "additional_file_settings_change_draft_standart.png",
                    weightInKilogramsToolStripMenuItem_Click
                ),
                CreateMenuButton(
                    "additional.measurementUnits",
                    "measurementUnitsToolStripMenuItem",
                    "additional_file_settings_mesure_units.png",
                    measurementUnitsToolStripMenuItem_Click
                )
            );
        }

        private MainMenuGroup CreateComponentNumbersGroup() {
            // The same localized text serves as both the group caption and the label of its single
            // button.
            var label = GetMenuText("numbersToolStripMenuItem");

            return CreateGroup(
                label,
                CreateButton(
                    "additional.componentNumbers",
                    label,
                    "additional_numbers.png",
                    ShowComponentNumbers
                )
            );
        }

        private MainMenuGroup CreateAddInsGroup() {
            return CreateGroup(
                GetMenuText("addInsToolStripMenuItem"),
                CreateMenuButton(
                    "additional.installSolidWorksAddIn",
                    "installAddInToolStripMenuItem",
                    "sw_logo_install.png",
                    InstallAddInToolStripMenuItem_Click
                ),
                CreateMenuButton(
                    "additional.uninstallSolidWorksAddIn",
                    "uninstallAddInToolStripMenuItem",
                    "sw_logo_uninstall.png",
                    UninstallAddInToolStripMenuItem_Click
                ),
                CreateMenuButton(
                    "additional.aiIntegrations",
                    "aiIntegrationsToolStripMenuItem",
                    "settings_general_settings.png",
                    OpenAiIntegrations
                )
            );
        }

        private MainMenuTab BuildServiceRibbonTab() {
            return new MainMenuTab {
                Text = GetMenuText("settingsToolStripMenuItem"),
                Groups = {
                    CreateServiceSettingsGroup()
                }
            };
        }

        private MainMenuGroup CreateServiceSettingsGroup() {
            // The group holds three buttons in order: general settings, always on top, cursor
            // preview. The last two are stored in fields by their factory methods.
            return CreateGroup(
                GetCommonText("RibbonGroupSettings", "Settings"),
                CreateGeneralSettingsButton(),
                CreateTopMostButton(),
                CreatePreviewButton()
            );
        }

        private MainMenuCommand CreateGeneralSettingsButton() {
            return CreateMenuButton(
                "settings.general",
                "generalSettingsToolStripMenuItem",
                "settings_general_settings.png",
                ShowGeneralSettingsToolStripMenuItem_Click
            );
        }

        private MainMenuCommand CreatePreviewButton() {
            // The label comes from GetCursorPreviewText rather than the menu resources, so this
            // button gets no "<key>.ToolTipText" hint.
            previewRibbonButton = CreateButton(
                "settings.cursorPreview",
                GetCursorPreviewText("CursorPreviewContextMenuItem.Text", "Preview beside cursor"),
                "settings_show_preview_window.png",
                TogglePreviewToolStripMenuItem_Click
            );
            previewRibbonButton.IsCheckable = true;
            // The check mark starts from IsCursorPreviewEnabled. RestoreRuntimeMenuState syncs it
            // again later.
            previewRibbonButton.Checked = IsCursorPreviewEnabled;

            return previewRibbonButton;
        }

        private MainMenuCommand CreateTopMostButton() {
            topMostRibbonButton = CreateMenuButton(
                "settings.alwaysOnTop",
                "alwaysOnTopToolStripMenuItem",
                "settings_always_on_top.png",
                ToggleTopMostToolStripMenuItem_Click
            );
            topMostRibbonButton.IsCheckable = true;
            // The initial check mark copies the window's TopMost value at the moment the button is
            // created.
            topMostRibbonButton.Checked = TopMost;

            return topMostRibbonButton;
        }

        private MainMenuTab BuildHelpRibbonTab() {
            return new MainMenuTab {
                Text = GetMenuText("helpToolStripMenuItem"),
                Groups = {
                    CreateHelpGroup()
                }
            };
        }

        private MainMenuGroup CreateHelpGroup() {
            return CreateGroup(
                GetCommonText("RibbonGroupHelp", "Help"),
                CreateMenuButton(
                    "help.documentation",
                    "referenceToolStripMenuItem",
                    "help_manual.png",
                    OpenDocumentationToolStripMenuItem_Click
                ),
                CreateMenuButton(
                    "help.about",
                    "aboutToolStripMenuItem",
                    "help_about.png",
                    ShowAboutToolStripMenuItem_Click
                )
            );
        }

        private MainMenuTab BuildAiChatRibbonTab() {
            // This tab, like the account and open-application tabs below, has no groups. It is
            // identified only by its Tag.
            return new MainMenuTab {
                Text = GetMenuText("aiChatToolStripMenuItem"),
                Tag = AiChatRibbonTabTag
            };
        }

        private MainMenuTab BuildAccountRibbonTab() {
            return new MainMenuTab {
                Text = GetAccountCommandText(),
                Tag = AccountRibbonTabTag
            };
        }

        private MainMenuTab BuildOpenSolidWorksRibbonTab() {
            return new MainMenuTab {
                Text = GetMenuText("openSolidWorksToolStripMenuItem"),
                Tag = OpenSolidWorksRibbonTabTag
            };
        }

        private MainMenuTab BuildWorkspaceLayoutRibbonTab() {
            return new MainMenuTab {
                Text = GetMenuText("workspaceLayoutToolStripMenuItem"),
                Groups = {
                    CreateWorkspaceLayoutGroup()
                }
            };
        }

        private MainMenuGroup CreateWorkspaceLayoutGroup() {
            // The group caption reuses the tab's own text key, so the tab and the group show the
            // same label.
            return CreateGroup(
                GetMenuText("workspaceLayoutToolStripMenuItem"),
                CreateMenuButton(
                    "workspace.arrange",
                    "arrangeWorkspaceToolStripMenuItem",
                    "workspace_layout_arrange_workspace.png",
                    ArrangeWorkspaceToolStripMenuItem_Click
                ),
                CreateMenuButton(
                    "workspace.saveLayout",
                    "saveWorkspaceLayoutToolStripMenuItem",
                    "workspace_layout_save_layout.png",
                    SaveWorkspaceLayoutToolStripMenuItem_Click
                ),
                CreateMenuButton(
                    "workspace.resetLayout",
                    "resetWorkspaceLayoutToolStripMenuItem",
                    "workspace_layout_reset_layout.png",
                    ResetWorkspaceLayoutToolStripMenuItem_Click
                )
            );
        }

        /// <summary>
        /// The tree-sort button is recreated first, because GetQuickAccessCommandOptions reads the
        /// treeSortQuickButton field and must see the current instance. The bar is then rebuilt
        /// from the saved models, the available options and a new customize button.
        /// </summary>
        private void UpdateQuickCommandBar() {
            CreateTreeSortQuickButton();

            QuickAccessToolbarBuilder.Show(
                QuickCommandBar,
                QuickCommandGroups,
                QuickAccessToolbarSettingsService.Models,
                GetQuickAccessCommandOptions(),
                CreateQuickAccessCustomizeButton());
        }

        internal System.Collections.Generic.IReadOnlyList<QuickAccessCommandOption> GetQuickAccessCommandOptions() {
            var options = new System.Collections.Generic.List<QuickAccessCommandOption>();

            // If ItemsSource is null or not a sequence of MainMenuTab, the loop runs over an empty
            // sequence and the method returns an empty list.
            foreach (var tab in RibbonTabs.ItemsSource as System.Collections.Generic.IEnumerable<MainMenuTab> ?? Enumerable.Empty<MainMenuTab>()) {
                options.AddRange(QuickAccessToolbarBuilder.GetTabCommandOptions(tab));

                // The tree-sort command is not on any ribbon tab, so it is added here as an option
                // under the Table tab. This happens only when the button has already been created.
                if (tab.Tag == TableRibbonTabTag && treeSortQuickButton != null) {
                    options.Add(QuickAccessToolbarBuilder.CreateOption(treeSortQuickButton, tab));
                }
            }

            return options;
        }

        internal System.Collections.Generic.IReadOnlyList<QuickAccessCommandOption> GetDrawingQuickAccessCommandOptions() {
            // Returns null when TryGetOrCreateDrawingMode yields null, because of the
            // null-conditional call.
            return TryGetOrCreateDrawingMode()?.GetQuickAccessCommandOptions();
        }

        private MainMenuCommand CreateQuickAccessCustomizeButton() {
            return new MainMenuCommand {
                Text = GetMenuText("customizeQuickAccessToolbar"),
                Icon = (ImageSource)FindResource("SettingsMenuIcon"),
                Action = ShowQuickAccessToolbarSettings,
            };
        }

        private void ShowQuickAccessToolbarSettings(object sender, EventArgs e) {
            // Opens settings with the quick access page preselected through the callback passed to
            // ShowSettings.
            ShowSettings(form => form.ShowModelQuickAccessSettingsOnOpen());
        }

        /// <summary>
        /// Must be balanced by UnsubscribeQuickCommandState. While these handlers stay attached,
        /// both services keep a reference to this form and keep calling it for as long as they
        /// live.
        /// </summary>
        private void SubscribeQuickCommandState() {
            MainTableTreeModeService.StateChanged += OnTreeModeStateChanged;
            QuickAccessToolbarSettingsService.Models.Changed += OnQuickAccessToolbarSettingsChanged;
        }

        private void UnsubscribeQuickCommandState() {
            MainTableTreeModeService.StateChanged -= OnTreeModeStateChanged;
            QuickAccessToolbarSettingsService.Models.Changed -= OnQuickAccessToolbarSettingsChanged;
        }

        private void OnQuickAccessToolbarSettingsChanged(object sender, EventArgs e) {
            // Once the window is closed, a settings change no longer rebuilds its toolbar.
            if (IsClosed) {
                return;
            }

            UpdateQuickCommandBar();
        }

        private void CreateTreeSortQuickButton() {
            // A new instance is created on every rebuild. The Checked, Enabled and Hint values are
            // filled in right away by UpdateTreeSortQuickButton, since the initializer sets none
            // of them.
            treeSortQuickButton = new MainMenuCommand {
                Id = "table.treeSort",
                Text = GetMenuText("treeSortToolStripMenuItem"),
                Icon = (ImageSource)FindResource("TreeSortMenuIcon"),
                IsCheckable = true,
                Action = ToggleTreeSortMode
            };

            UpdateTreeSortQuickButton();
        }

        private void ToggleTreeSortMode(object sender, EventArgs e) {
            // Requests the opposite of the current state. The button's check mark is then updated
            // through the StateChanged event, not here.
            SetTreeSortMode(!MainTableTreeModeService.IsActive);
        }

        private void OnTreeModeStateChanged(object sender, EventArgs e) {
            UpdateTreeSortQuickButton();
        }

        private void UpdateTreeSortQuickButton() {
            // Does nothing before CreateTreeSortQuickButton has run, which covers state events
            // that arrive before the toolbar is first built.
            if (treeSortQuickButton == null) {
                return;
            }

            var available = MainTableTreeModeService.IsAvailable;

            // When tree mode is unavailable, the button is disabled and its hint switches to the
            // "treeSortUnavailableHint" text. When available, the button is enabled, shows
            // "treeSortHint", and is checked while the mode is active.
            treeSortQuickButton.Enabled = available;
            treeSortQuickButton.Checked = MainTableTreeModeService.IsActive;
            treeSortQuickButton.Hint = GetMenuText(available
                ? "treeSortHint"
                : "treeSortUnavailableHint");
        }

        public override void ApplyLocalization() {
            // Does nothing while ClassicMenu is null, so a localization pass that runs before that
            // menu exists touches no controls.
            if (ClassicMenu == null) {
                return;
            }

            LocalizeContextMenu(contextMenuStrip_columns);
            LocalizeColumnFilterComboBox();
            LocalizeContextMenu(contextMenuStrip_cell);
            LocalizeContextMenu(FillHandleContextMenu);
            LocalizeContextMenu(RowContextMenu);
            // These copies come after the LocalizeContextMenu calls. That way, any source item
            // inside those menus already carries its new text when it is copied.
            configureCellToolStripMenuItem.Text = configureColumnToolStripMenuItem.Text;
            configureCellToolStripMenuItem.ToolTipText = configureColumnToolStripMenuItem.ToolTipText;
            moveCellRowsToTopMenuItem.Text = moveRowsToTopToolStripMenuItem.Text;
            moveCellRowsToBottomMenuItem.Text = moveRowsToBottomToolStripMenuItem.Text;
            CopyMenuItemText(fillAutomaticallyToolStripMenuItem, fillAutomaticallyColumnMenuItem);
            CopyMenuItemText(fillAllAutomaticallyToolStripMenuItem, fillAllAutomaticallyColumnMenuItem);
            CopyMenuItemText(fillSelectedCellsAutomaticallyToolStripMenuItem, fillSelectedCellsAutomaticallyColumnMenuItem);
            CopyMenuItemText(fillColumnAutomaticallyToolStripMenuItem, fillColumnAutomaticallyColumnMenuItem);
            assignMaterialContextMenuItem.Text = GetMenuText("materialFromLibraryToolStripMenuItem");
            numbersContextMenuItem.Text = GetMenuText("numbersToolStripMenuItem");

            fileValuesLabel.Content = GetMenuText("fileValuesLabel");
            dictionaryValuesLabel.Content = GetMenuText("dictionaryValuesLabel");
            UpdateCellInsertMenu();
            SetMainTableColumnHeaders();
            // RestoreRuntimeMenuState runs after UpdateRibbonTabs, so the check marks are applied
            // to whichever toggle buttons the fields hold after that call.
            UpdateRibbonTabs();
            RestoreRuntimeMenuState();
            UpdateCursorPreviewMenu();
            UpdateRowHeightMenuText();
            UpdateModeTitle();
            ModeSelector.ApplyLocalization();
            chatCommandButton.Content = GetMenuText("aiChatToolStripMenuItem");
            solidWorksCommandButton.Content = GetMenuText("openSolidWorksToolStripMenuItem");
            showRibbonToggle.Content = GetMenuText("showRibbonToggle");
            showRibbonToggle.ToolTip = GetMenuText("showRibbonToggle");
            UndoLabel.Text = GetMenuText("undoLabel");
            MainSearchBar.ApplyLocalization();
            // Calls the selection handler directly with this form and empty args, so the status
            // text is rebuilt in the new language without waiting for a selection change.
            UpdateSelectionStatus(this, EventArgs.Empty);
        }

        /// <summary>
        /// Walks the menu tree depth-first. Only DesktopMenuItem entries are handled, so other
        /// entries such as separators are skipped. An item keeps its current text or tooltip when
        /// its resource is empty. When a hint is set, ShowOnDisabled lets it appear even on
        /// disabled items.
        /// </summary>
        private void LocalizeContextMenu(ItemsControl menu) {
            foreach (var item in menu.Items) {
                if (!(item is DesktopMenuItem menuItem)) {
                    continue;
                }

                var text = GetMenuText(menuItem.Name);

                if (!string.IsNullOrEmpty(text)) {
                    menuItem.Text = text;
                }

                var hint = GetMenuToolTip(menuItem.Name);

                if (!string.IsNullOrEmpty(hint)) {
                    menuItem.ToolTipText = hint;
                    ToolTipService.SetShowOnDisabled(menuItem, true);
                }

                // Each DesktopMenuItem is itself an ItemsControl, so this call localizes its
                // submenu items to any depth.
                LocalizeContextMenu(menuItem);
            }
        }

        private void LocalizeColumnFilterComboBox() {
            var hint = GetMenuToolTip(toolStripComboBox1.Name);
            // An empty hint sets ToolTip to null rather than to an empty string, so no blank
            // tooltip appears. The automation name still receives the hint text, even when it is
            // empty.
            toolStripComboBox1.ToolTip = hint.Length == 0 ? null : hint;
            AutomationProperties.SetName(toolStripComboBox1, hint);
        }

        private static void CopyMenuItemText(DesktopMenuItem source, DesktopMenuItem target) {
            target.Text = source.Text;

            // The text is always copied, but the tooltip only when the source has one, so an empty
            // source leaves the target's current tooltip unchanged.
            if (string.IsNullOrEmpty(source.ToolTipText)) {
                return;
            }

            target.ToolTipText = source.ToolTipText;
            ToolTipService.SetShowOnDisabled(target, true);
        }

        private void ShowLanguageSettingsOnFirstLaunch() {
            if (Properties.Settings.Default.language_selection_was_shown) {
                return;
            }

            // The flag is saved before the dialog opens, so the language page is offered only
            // once, even if the application exits while the dialog is open.
            Properties.Settings.Default.language_selection_was_shown = true;
            Properties.Settings.Default.Save();
            var additionalPropertiesChanged = false;

            using (var form = new MainSettings()) {
                form.ShowLanguageSettingsOnOpen();
                WpfWindowService.ShowDialog(form, this);
                // The flag is read while the form is still inside the using block, before it is
                // disposed. The reload then runs after the dialog is closed.
                additionalPropertiesChanged = form.AdditionalPropertiesChanged;
            }

            if (additionalPropertiesChanged) {
                PopulateAdditionalPropertiesFromFiles();
            }
        }

        private void RestoreRuntimeMenuState() {
            // Each button is null until its group or button factory has run, so each one is
            // updated only if it already exists.
            if (topMostRibbonButton != null) {
                topMostRibbonButton.Checked = TopMost;
            }

            if (sameValueRibbonButton != null) {
                sameValueRibbonButton.Checked = AppServices.IsSameValueCheckEnabled;
            }

            if (previewRibbonButton != null) {
                previewRibbonButton.Checked = IsCursorPreviewEnabled;
            }

            UpdateAccountCommandText();
        }

        private static string GetCommonText(string key, string fallback) {
            return LocalizationText.Common(key, fallback);
        }

        private void UpdateModeTitle() {
            // The first Title seen is cached, so later calls rebuild the title from that base
            // instead of stacking badges and mode names. For example, a base "App" with BadgeText
            // "3" and an unread count above zero becomes "(3) App — " followed by the mode text.
            if (_applicationTitle == null) {
                _applicationTitle = Title;
            }

            var unreadBadge = TaskPlannerIndicator.Current.UnreadCount > 0
                ? "(" + TaskPlannerIndicator.Current.BadgeText + ") "
                : "";

            Title = unreadBadge + _applicationTitle + " — " + GetWorkspaceModeTitle();
        }

        private string GetWorkspaceModeTitle() {
            // A visible drawing host takes precedence over the workspace mode selector.
            if (DrawingModeHost.Visibility == Visibility.Visible) {
                return GetMenuText("drawingsModeTitle");
            }

            return WorkspaceModeSelector.GetModeText(GetCurrentWorkspaceMode());
        }

        private static string GetMenuText(string resourceName) {
            // Appends ".Text" to the resource name and turns a missing resource into "", so
            // callers never receive null.
            return MainMenuResources.GetString(resourceName + ".Text") ?? "";
        }

        private static string GetMenuToolTip(string resourceName) {
            return MainMenuResources.GetString(resourceName + ".ToolTipText") ?? "";
        }

        private void StartAutomaticUpdateCheck() {
            // The check starts right away and its task is stored for RunStartupQuestions. When
            // checking is disabled, a completed task with a null result stands in, so the later
            // await returns at once and OfferUpdateAsync returns false.
            automaticUpdateCheck = Properties.Settings.Default.update_check_enabled
                ? GetUpdateToOfferAsync()
                : Task.FromResult<UpdateCheckResult>(null);
        }

        /// <summary>
        /// Because this method is async void, every exception from the update flow is caught and
        /// traced here, so none escapes it. isUpdatePending is cleared in every case. The deferred
        /// assembly offer runs whenever no update was accepted, including after a failure.
        /// </summary>
        private async void RunStartupQuestions() {
            var isUpdateAccepted = false;

            try {
                isUpdateAccepted = await OfferStartupUpdateAsync();
            } catch (Exception exception) {
                Trace.TraceWarning("[UPDUI-001] Automatic update check failed. " + exception.Message);
            } finally {
                isUpdatePending = false;
            }

            if (!isUpdateAccepted) {
                OfferDeferredActiveAssemblyLoad();
            }
        }

        private async Task<bool> OfferStartupUpdateAsync() {
            // If the check does not finish within StartupUpdateWaitLimit, the assembly offer is
            // made first, then the check is awaited. A fast check goes straight to the update
            // prompt.
            if (!await IsCompletedWithinAsync(automaticUpdateCheck, StartupUpdateWaitLimit)) {
                await OfferAssemblyBeforeLateUpdateAsync();
            }

            var result = await automaticUpdateCheck;
            return await OfferUpdateAsync(result);
        }

        private async Task OfferAssemblyBeforeLateUpdateAsync() {
            // isUpdatePending is false while the assembly offer is made, and is set back to true
            // once the slow check has finished and its prompt is about to follow.
            isUpdatePending = false;
            OfferDeferredActiveAssemblyLoad();
            await automaticUpdateCheck;
            isUpdatePending = true;
        }

        private static async Task<bool> IsCompletedWithinAsync(Task task, TimeSpan limit) {
            // Task.WhenAny returns whichever task finishes first, and comparing it with task tells
            // whether the work won. For example, with a 5-second limit and a check that ends after
            // 2 seconds, the result is true. Neither the delay nor the task is cancelled, and a
            // fault in the task only surfaces when it is awaited later.
            return await Task.WhenAny(task, Task.Delay(limit)) == task;
        }

        private async Task WaitUntilIdleAsync() {
            // Polls every BusyRecheckInterval. If the form is not busy, the method returns without
            // any delay.
            while (IsBusyForUpdate()) {
                await Task.Delay(BusyRecheckInterval);
            }
        }

        private bool IsBusyForUpdate() {
            // A closed window counts as not busy, so WaitUntilIdleAsync stops looping. Its callers
            // check IsClosed again afterwards.
            if (IsClosed) {
                return false;
            }

            // The form is busy while the load form is running or while a modal dialog blocks this
            // window.
            return AppServices.load_process.load_form_is_run || WpfWindowService.IsBlockedByModalDialog(this);
        }

        private static async Task<UpdateCheckResult> GetUpdateToOfferAsync() {
            var info = await new UpdateCheckService()
                .CheckAsync(System.Windows.Forms.Application.ProductVersion, System.Threading.CancellationToken.None);

            // A failed check and an up-to-date version both yield null, as does an optional
            // version the user skipped earlier, so only an update worth offering comes through.
            if (!info.IsSuccessful || !info.IsUpdateAvailable) {
                return null;
            }

            return IsSkippedOptionalUpdate(info) ? null : info;
        }

        private async Task<bool> OfferUpdateAsync(UpdateCheckResult result) {
            if (result == null) {
                return false;
            }

            // Waits for the form to be idle so the prompt does not appear over a running load or a
            // modal dialog. The window may close during that wait, so IsClosed is checked again
            // before prompting.
            await WaitUntilIdleAsync();

            if (IsClosed) {
                return false;
            }

            if (!IsUpdateAccepted(result)) {
                HandleDeclinedUpdate(result);
                return false;
            }

            return await InstallUpdateAsync(result.Manifest);
        }

        private bool IsUpdateAccepted(UpdateCheckResult result) {
            // A mandatory update gets OK/Cancel buttons and a warning icon, and only OK counts as
            // acceptance. An optional update gets Yes/No buttons and an information icon, and only
            // Yes counts.
            var buttons = result.IsMandatory ? System.Windows.Forms.MessageBoxButtons.OKCancel : System.Windows.Forms.MessageBoxButtons.YesNo;
            var icon = result.IsMandatory ? System.Windows.Forms.MessageBoxIcon.Warning : System.Windows.Forms.MessageBoxIcon.Information;
            var expectedResult = result.IsMandatory ? System.Windows.Forms.DialogResult.OK : System.Windows.Forms.DialogResult.Yes;
            var answer = System.Windows.Forms.MessageBox.Show(this, CreateUpdatePromptMessage(result), "RALROTO update available", buttons, icon);
            return answer == expectedResult;
        }

        private static string CreateUpdatePromptMessage(UpdateCheckResult result) {
            var message =
                "A new RALROTO version is available.\r\n\r\n" +
                "Current version: " + result.CurrentVersion + "\r\n" +
                "New version: " + result.Manifest.LatestVersion + "\r\n\r\n";

            // Release notes are added, followed by a blank line, only when they contain
            // non-whitespace text.
            if (!string.IsNullOrWhiteSpace(result.Manifest.ReleaseNotes)) {
                message += result.Manifest.ReleaseNotes + "\r\n\r\n";
            }

            message += result.IsMandatory
                ? "This update reminder will be shown every time until installed. Install it now?"
                : "Install it now? If you choose No, this version will not be shown again automatically.";

            return message;
        }

        private void HandleDeclinedUpdate(UpdateCheckResult result) {
            // Declining a mandatory update is not recorded, so it is offered again on the next
            // check. Declining an optional update stores its version, so it is skipped from then
            // on.
            if (result.IsMandatory) {
                return;
            }

            SaveSkippedUpdateVersion(result.Manifest);
        }

        private static bool IsSkippedOptionalUpdate(UpdateCheckResult result) {
            // A mandatory update is never treated as skipped, and neither is one without a
            // manifest. Otherwise the stored version is compared ignoring case, so "2.1.0-RC" and
            // "2.1.0-rc" count as the same version.
            if (result.IsMandatory || result.Manifest == null) {
                return false;
            }

            return string.Equals(
                Properties.Settings.Default.update_skipped_version,
                result.Manifest.LatestVersion,
                StringComparison.OrdinalIgnoreCase);
        }

        private static void SaveSkippedUpdateVersion(UpdateManifest manifest) {
            // A missing manifest or a blank version is not saved, so a skipped value is never
            // replaced with an empty one.
            if (manifest == null || string.IsNullOrWhiteSpace(manifest.LatestVersion)) {
                return;
            }

            Properties.Settings.Default.update_skipped_version = manifest.LatestVersion;
            Properties.Settings.Default.Save();
        }

        private async Task<bool> InstallUpdateAsync(UpdateManifest manifest) {
            // The wait cursor is cleared in the finally block, even when the download or installer
            // launch throws.
            UseWaitCursor = true;

            try {
                return await InstallUpdateAndExitAsync(manifest);
            } finally {
                UseWaitCursor = false;
            }
        }

        private async Task<bool> InstallUpdateAndExitAsync(UpdateManifest manifest) {
            var installService = new UpdateInstallService();
            // The steps run in order: download, wait until idle, start the installer, then shut
            // down. A failure at either of the first two checks shows its error message and
            // returns false without exiting.
            var download = await installService.DownloadAsync(manifest, System.Threading.CancellationToken.None);
            if (!download.IsSuccessful) {
                ShowUpdateError(download.ErrorMessage);
                return false;
            }

            await WaitUntilIdleAsync();

            var install = installService.StartInstaller(
                manifest,
                download.FilePath,
                GetRestartArguments());

            if (!install.IsSuccessful) {
                ShowUpdateError(install.ErrorMessage);
                return false;
            }

            // Records the exit request before Shutdown is called. The method returns true only on
            // this path.
            MarkApplicationExitRequested();
            Application.Current.Shutdown();
            return true;
        }

        private string GetRestartArguments() {
            // When ShouldOfferActiveAssemblyLoad is true, the restart receives
            // "--offer-active-assembly". Otherwise the argument string is empty.
            return ShouldOfferActiveAssemblyLoad
                ? "--offer-active-assembly"
                : "";
        }
    }
}
