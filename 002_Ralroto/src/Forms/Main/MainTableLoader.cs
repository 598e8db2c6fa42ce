/*
 * Loads SolidWorks part and assembly files into the shared model store and main grid through the
 * single instance kept in AppServices.load. Every entry point ends in LoadRows. LoadRows applies
 * the account's model limit, clears the store and the per-file value caches, then opens each file
 * in SolidWorks and adds its rows through AddRows. Assembly loads first count component instances
 * into a path-to-quantity map that travels with the file list, so each file's rows carry how often
 * it occurs. The configuration question is asked at most once per LoadRows run, and its answer is
 * kept in include_configurations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using ralroto.Forms.Dialogs;
using ralroto.Models;
using ralroto.Models.Tables;
using ralroto.Resources;
using ralroto.Services;
using ralroto.Services.Access;
using ralroto.Services.Localization;
using ralroto.Services.SolidWorks;
using ralroto.Services.Tables;
using ralroto.Services.Windows;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace ralroto.Forms.Main
{
    internal static partial class AppServices
    {
        internal static readonly MainTableLoader load = new MainTableLoader();
    }

    /// <summary>
    /// Loads SolidWorks models into the main table: a list of files, or the components of an
    /// assembly. Each file gives one row of its document properties; the table is replaced.
    /// </summary>
    internal sealed class MainTableLoader
    {
        private const string AssemblyExtension = ".SLDASM";
        private const string PartExtension = ".SLDPRT";

        /// <summary>Parts 1, assemblies 2, both 3; plus 10 for the top level only (see the load dialog).</summary>
        internal int load_from_assembly_type = 3;
        /// <summary>Set for one load: the active assembly loads without the choice dialog.</summary>
        internal bool fast_load;
        /// <summary>Whether this load gives configuration rows; null until asked.</summary>
        private bool? include_configurations;

        /// <summary>
        /// Set by an assembly load once its components are counted and cleared by LoadFiles, so it
        /// describes the last assembly load only.
        /// </summary>
        public AssemblyStructure LoadedAssemblyStructure { get; private set; }

        public void LoadFiles(string[] files, OperationProgress bar)
        {
            // A plain file list has no assembly, so the structure and main assembly path of an
            // earlier load are dropped; the empty quantity map leaves AssemblyQuantity null on
            // every row.
            LoadedAssemblyStructure = null;
            AppServices.my_main_assembly_path = "";
            LoadRows(files ?? new string[0], new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase), bar);
        }

        /// <summary>
        /// Loads the assembly file, or the active assembly for "", with the components the load
        /// dialog chooses (without the dialog when fast_load is set).
        /// </summary>
        public void LoadFromAssembly(string path)
        {
            // The flag is read and reset before anything can return, so it covers exactly one call
            // even when the load is cancelled or fails.
            bool fast = fast_load;
            fast_load = false;
            if (!fast && Application.Current?.MainWindow != null)
            {
                // Unless the dialog returns true, nothing loads.
                if (WpfWindowService.ShowDialog(new LoadFromAssemblyDialog(), Application.Current.MainWindow) != true) return;
            }
            SldWorks application = AppServices.solid_connect();
            if (application == null) return;
            // An empty path takes the active SolidWorks document; LoadAssembly rejects it unless
            // it is a saved assembly.
            ModelDoc2 document = string.IsNullOrEmpty(path) ? application.ActiveDoc as ModelDoc2 : AppServices.solid_get_model_doc_2(application, path);
            string error = LoadAssembly(document, load_from_assembly_type, AppServices.progress_bar_main);
            if (error.Length > 0) ShowError(error);
        }

        public ActiveModelLoadResult LoadActiveModel()
        {
            SldWorks application = AppServices.ConnectToRunningSolidWorks();
            ModelDoc2 document = application?.ActiveDoc as ModelDoc2;
            string path = document == null ? "" : Convert.ToString(document.GetPathName()) ?? "";
            if (path.Length == 0) return ActiveModelLoadResult.Fail("[MAINLOAD-001] SolidWorks has no saved active model.");
            if (!IsModelFile(path)) return ActiveModelLoadResult.Fail("[MAINLOAD-002] The active document is not a part or an assembly.");
            LoadFiles(new[] { path }, AppServices.progress_bar_main);
            // Reports the file, Part or Assembly by its extension, and the table's row count after
            // the load.
            return ActiveModelLoadResult.Success(path, GetDocumentType(path), AppServices.GetMainTableRowCount());
        }

        public ActiveModelLoadResult LoadActiveAssembly(AssemblyLoadOptions options)
        {
            options = options ?? AssemblyLoadOptions.Default();
            SldWorks application = AppServices.ConnectToRunningSolidWorks();
            ModelDoc2 document = application?.ActiveDoc as ModelDoc2;
            // Encodes the options in load_from_assembly_type's scheme: Assemblies with
            // TopLevelOnly give 2 + 10 = 12.
            int type = (options.Scope == AssemblyComponentScope.Parts ? 1 : options.Scope == AssemblyComponentScope.Assemblies ? 2 : 3)
                + (options.TopLevelOnly ? 10 : 0);
            string error = LoadAssembly(document, type, AppServices.progress_bar_main);
            return error.Length > 0
                ? ActiveModelLoadResult.Fail(error)
                : ActiveModelLoadResult.Success(AppServices.my_main_assembly_path, "Assembly", AppServices.GetMainTableRowCount());
        }

        /// <summary>
        /// The assembly first, then its components of the chosen kinds, each file once with the
        /// number of its instances as AssemblyQuantity. Returns an error text, or "".
        /// </summary>
        private string LoadAssembly(ModelDoc2 document, int type, OperationProgress bar)
        {
            string path = document == null ? "" : Convert.ToString(document.GetPathName()) ?? "";
            if (document == null || document.GetType() != (int)swDocumentTypes_e.swDocASSEMBLY || path.Length == 0)
                return "[MAINLOAD-003] Open or choose a saved assembly.";
            AssemblyDoc assembly = (AssemblyDoc)document;
            // The code splits into tens and units: 13 means top level only (13 >= 10) and, since
            // 13 % 10 = 3, both parts and assemblies.
            bool topLevelOnly = type >= 10;
            bool parts = type % 10 == 1 || type % 10 == 3;
            bool assemblies = type % 10 == 2 || type % 10 == 3;
            Dictionary<string, int> quantities = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // Lightweight components are resolved before the components and their paths are
                // read.
                assembly.ResolveAllLightweight();
                foreach (object value in (assembly.GetComponents(topLevelOnly) as Array) ?? new object[0])
                {
                    Component2 component = value as Component2;
                    // Suppressed components, and below, those without an existing file, are not
                    // counted.
                    if (component == null || component.IsSuppressed()) continue;
                    string componentPath = Convert.ToString(component.GetPathName()) ?? "";
                    if (componentPath.Length == 0 || !File.Exists(componentPath)) continue;
                    int count;
                    quantities.TryGetValue(componentPath, out count);
                    // Each instance adds one under its path, compared ignoring case: a bolt placed
                    // four times ends with 4 and gives one set of rows, not four.
                    quantities[componentPath] = count + 1;
                }
                LoadedAssemblyStructure = AssemblyStructureReader.Read(assembly, topLevelOnly);
            }
            catch (COMException exception)
            {
                // A COM failure returns before LoadRows, so the table keeps its earlier rows.
                return "[MAINLOAD-004] The assembly components could not be read: " + exception.Message;
            }
            List<string> files = new List<string> { path };
            // Kinds are told apart by extension; components of an unchosen kind keep their count
            // but are not loaded.
            IEnumerable<string> components = quantities.Keys.Where(file =>
                (parts && HasExtension(file, PartExtension)) || (assemblies && HasExtension(file, AssemblyExtension)));
            // Order: the assembly, then its subassemblies sorted by file name, then its parts
            // sorted by file name.
            files.AddRange(FilePathSortService.SortByFileName(components.Where(file => HasExtension(file, AssemblyExtension)))
                .Concat(FilePathSortService.SortByFileName(components.Where(file => HasExtension(file, PartExtension)))));
            quantities[path] = 1;
            AppServices.my_main_assembly_path = path;
            LoadRows(files.ToArray(), quantities, bar);
            return "";
        }

        /// <summary>
        /// Replaces the rows with the rows of each file (AddRows), as many files as the account's
        /// model limit allows.
        /// A file SolidWorks cannot open is listed in the errors and left out.
        /// </summary>
        private void LoadRows(string[] files, Dictionary<string, int> quantities, OperationProgress bar)
        {
            // Only part and assembly files count against the limit; any other file in the list is
            // dropped here.
            ModelLoadLimitResult limit = DesktopAccessService.Current.ApplyModelLimit(files.Where(IsModelFile).ToArray());
            // This return and the next one come before the clears below, so the table stays as it
            // was when nothing may load or SolidWorks can't be reached.
            if (limit.AllowedFiles.Length == 0) return;
            SldWorks application = AppServices.solid_connect();
            if (application == null) return;
            ModelsStore store = AppServices.models_store;
            TableState table = AppServices.my_dataGridView_main;
            List<string> errors = new List<string>();
            // Reset so that IncludeConfigurations asks again in this load.
            include_configurations = null;
            store.Clear();
            AppServices.history.text_thread.Clear();
            AppServices.context_menu_class.all_data_from_file.Clear();
            AppServices.context_menu_class.all_data_from_file_by_number.Clear();
            AppServices.progress_bar_start(limit.AllowedFiles.Length, bar);
            try
            {
                foreach (string file in limit.AllowedFiles)
                {
                    // When the progress bar reports false the loop ends; the files added so far
                    // stay in the table.
                    if (!AppServices.progress_bar_next_value(bar)) break;
                    AppServices.SetProgressMessage(Path.GetFileName(file));
                    ModelDoc2 document = AppServices.solid_get_model_doc_2(application, file);
                    if (document == null)
                    {
                        errors.Add(Globalization.CannotConnectToSolidWorksFile + " : " + file);
                        continue;
                    }
                    int quantity;
                    // Files absent from the quantity map, as in a plain file list, get a null
                    // quantity.
                    AddRows(document, file, quantities.TryGetValue(file, out quantity) ? quantity : (int?)null);
                    AppServices.SetProgressCounter(store.ModelFileCount, limit.AllowedFiles.Length);
                }
            }
            finally
            {
                // The bar is closed even if a file throws while loading.
                AppServices.progress_bar_close(bar);
            }
            // The distinct loaded file names with extension, one per file even when it gave
            // several configuration rows.
            AppServices.files_first_load = store.GetAll().Select(model => model.file_name_first_load).Distinct().ToArray();
            AppServices.history.UpdateUndoCounter();
            if (table != null)
            {
                table.ClearSelection();
                // The grid learns the new row count only after all files are in the store.
                GridRenderer.SetRowCount(table, store);
                AppServices.UpdateSameValueDuplicateMarks(-1);
            }
            // The limit note comes after the file errors; all are shown in one message, one per
            // line.
            if (limit.IsLimited)
                errors.Add(string.Format(LocalizationText.Common("ModelLimitReached", "Your account loads at most {0} models; {1} were chosen."),
                    limit.ModelLimit, limit.RequestedModelCount));
            if (errors.Count > 0) ShowError(string.Join(Environment.NewLine, errors));
        }

        /// <summary>
        /// Adds the file's row (its properties outside any configuration) and, for a model of more
        /// than config_count_to_load_extra_data configurations, a row for each of its first
        /// config_count_to_model_loading configurations, with their previews when
        /// get_image_during_model_loading asks. The rows of a file share its number and its values.
        /// </summary>
        internal void AddRows(ModelDoc2 document, string file, int? assemblyQuantity)
        {
            ModelsStore store = AppServices.models_store;
            // Numbers start at 1 and follow load order; every row of this file shares the number.
            int fileNumber = store.ModelFileCount + 1;
            List<string> configurations = new List<string> { Globalization.OutsideConfiguration };
            string[] names = document.GetConfigurationNames() as string[] ?? new string[0];
            // Because of the &&, IncludeConfigurations is reached only for a file with enough
            // configurations, so the question comes up on the first such file. Example: with the
            // settings at 1 and 5, a file of 8 configurations gives the outside row plus 5
            // configuration rows; a file of 1 configuration gives the outside row only.
            if (names.Length > Properties.Settings.Default.config_count_to_load_extra_data && IncludeConfigurations())
                configurations.AddRange(names.Take(Properties.Settings.Default.config_count_to_model_loading));
            foreach (string configuration in configurations)
            {
                SWModelsData model = CreateModel(file, fileNumber, assemblyQuantity);
                model.name_config = configuration;
                AdditionalPropertiesService.LoadModelValues(model, document, model.name_config);
                // The snapshot is taken after the values are loaded, so it holds the file's values
                // as read.
                model.OriginalSnapshot = model.Clone();
                // When the store refuses a row, the remaining configurations of this file are not
                // added.
                if (!store.Add(model)) return;
                if (Properties.Settings.Default.get_image_during_model_loading) MainTableDocumentService.LoadPreview(model);
                // Keyed by folder and file name with extension.
                string key = model.path + "\\" + model.file_name_first_load;
                string[] earlier;
                AppServices.context_menu_class.all_data_from_file.TryGetValue(key, out earlier);
                // The values merge with those stored earlier under the same key, with empty ones
                // dropped and duplicates removed, so after a file's last row the key holds the
                // distinct values of all its rows. Example: rows with A, B and then B, C give A,
                // B, C.
                string[] values = (earlier ?? new string[0]).Concat(model.Parameters.Select(item => item.Value)).Where(value => !string.IsNullOrEmpty(value)).Distinct().ToArray();
                AppServices.context_menu_class.all_data_from_file[key] = values;
                AppServices.context_menu_class.all_data_from_file_by_number[model.file_number] = values;
            }
        }

        /// <summary>
        /// Asked once a load while the question is on ("Don't show again" turns it off); with it
        /// off, the count settings alone decide.
        /// </summary>
        private bool IncludeConfigurations()
        {
            if (include_configurations == null)
                include_configurations = !ConfigurationLoadPromptService.IsPromptEnabled() || AskToIncludeConfigurations();
            return include_configurations.Value;
        }

        private static bool AskToIncludeConfigurations()
        {
            // With no main window there is nowhere to show the dialog, so configurations are
            // included.
            if (Application.Current?.MainWindow == null) return true;
            ConfigurationLoadPromptDialog dialog = new ConfigurationLoadPromptDialog();
            WpfWindowService.ShowDialog(dialog, Application.Current.MainWindow);
            // DoNotShowAgain turns the question off for later loads, which then include
            // configurations.
            if (dialog.DoNotShowAgain) ConfigurationLoadPromptService.SetPromptEnabled(false);
            return dialog.IncludeConfigurations;
        }

        internal static SWModelsData CreateModel(string file, int fileNumber, int? assemblyQuantity)
        {
            // Example: parts\bolt.SLDPRT gives path parts, file_name bolt and file_name_first_load
            // bolt.SLDPRT, and HasDrawing is set when parts\bolt.SLDDRW exists.
            return new SWModelsData
            {
                path = Path.GetDirectoryName(file) ?? "",
                file_name = Path.GetFileNameWithoutExtension(file),
                file_name_first_load = Path.GetFileName(file),
                name_config = Globalization.OutsideConfiguration,
                file_number = fileNumber,
                AssemblyQuantity = assemblyQuantity,
                HasDrawing = File.Exists(Path.ChangeExtension(file, ".SLDDRW"))
            };
        }

        private static bool IsModelFile(string file)
        {
            return HasExtension(file, PartExtension) || HasExtension(file, AssemblyExtension);
        }

        private static bool HasExtension(string file, string extension)
        {
            // Compared ignoring case, so .sldprt matches .SLDPRT; a null file counts as having no
            // extension.
            return string.Equals(Path.GetExtension(file ?? ""), extension, StringComparison.OrdinalIgnoreCase);
        }

        private static string GetDocumentType(string file)
        {
            return HasExtension(file, AssemblyExtension) ? "Assembly" : "Part";
        }

        private static void ShowError(string message)
        {
            if (Application.Current?.MainWindow != null)
                MessageBox.Show(Application.Current.MainWindow, message, "RALROTO", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
