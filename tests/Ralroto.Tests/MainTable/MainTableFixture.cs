using System;
using System.Collections.Generic;
using System.Linq;
using ralroto;
using ralroto.Forms.Main;
using ralroto.Models;
using ralroto.Models.Tables;
using ralroto.Models.Windows;
using ralroto.Properties;
using ralroto.Services.Windows;

namespace Ralroto.Tests.MainTable
{
    /// <summary>
    /// The main table as the main window builds it (fixed columns, the property columns of the
    /// settings, cells read and written through the models), with models loaded as rows.
    /// Settings it changes are put back on Dispose.
    /// </summary>
    internal sealed class MainTableFixture : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so these hold the settings as they
        /// were before the fixture changed them.
        /// </summary>
        private readonly string savedProperties = Settings.Default.additional_properties_table;
        private readonly string savedFormulas = Settings.Default.main_table_cell_formulas;
        private readonly string savedVisibility = Settings.Default.columns_visibility;

        public MainTableFixture(params string[] properties)
        {
            Settings.Default.main_table_cell_formulas = "";
            // A property named after a built-in field carries its key, as the rows of older settings do.
            AdditionalPropertySettingsService.SaveAdditionalPropertyRows(properties.Select(name => new AdditionalPropertyDefinition(name, true)
            {
                LegacyKey = name == "Position" || name == "Material" || name == "Weight" ? name.ToLowerInvariant() : ""
            }));
            // MainForm: SetMainTableColumnIndexes, CreateMainTableColumns, the Editing hooks.
            var columns = AppServices.columns;
            // Each index must match the position of its name in the array below, because column i
            // is added with names[i].
            columns.path = 0; columns.file_name = 1; columns.name_config = 2; columns.file_name_first_load = 3;
            columns.file_number = 4; columns.has_drawing = 5; columns.model_preview = 6;
            string[] names = { "File_path", "File_name", "configuration_name", "file_name_first_load", "file_number", "has_drawing", "model_preview" };
            for (int i = 0; i < names.Length; i++)
                Table.Columns.Add(new TableColumn { Name = names[i], HeaderText = names[i], ReadOnly = i != 1 });
            Table.ReadValue = (row, column) => GridRenderer.GetCellValue(Table, AppServices.models_store, row, column);
            Table.WriteValue = (row, column, value) => GridRenderer.SetCellValue(Table, AppServices.models_store, row, column, value);
            AppServices.my_dataGridView_main = Table;
            // Clearing the store makes the first AddModel get file_number 1.
            AppServices.models_store.Clear();
            AppServices.history.text_thread.Clear();
            AppServices.IsSameValueCheckEnabled = false;
            // This runs after the rows are saved, so the property columns follow the given names
            // and are added after the seven fixed columns.
            AdditionalPropertiesService.SynchronizeColumns(Table);
        }

        public TableState Table { get; } = new TableState();

        /// <summary>Adds a row for a file, its properties as loaded, with the load snapshot.</summary>
        public SWModelsData AddModel(string fileName, params string[] nameValuePairs)
        {
            var model = new SWModelsData
            {
                path = @"C:\models",
                file_name = System.IO.Path.GetFileNameWithoutExtension(fileName),
                file_name_first_load = fileName,
                name_config = "",
                file_number = AppServices.models_store.Count + 1
            };
            // The arguments are read as name and value pairs, and an odd trailing name is skipped:
            // for ("Material", "Steel", "Weight") only Material is added.
            for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
                model.AddCustomParameter(nameValuePairs[i], nameValuePairs[i + 1], nameValuePairs[i + 1], true);
            // The snapshot is taken after the parameters are added, so the loaded values count as
            // unchanged.
            model.OriginalSnapshot = model.Clone();
            AppServices.models_store.Add(model);
            GridRenderer.SetRowCount(Table, AppServices.models_store);
            return model;
        }

        public int Column(string header)
        {
            // First throws if no header matches, and if several match, the first one wins.
            return Table.Columns.First(column => column.HeaderText == header).Index;
        }

        public string Value(int row, string header)
        {
            return GridRenderer.GetCellValue(Table, AppServices.models_store, row, Column(header));
        }

        public void Dispose()
        {
            Settings.Default.additional_properties_table = savedProperties;
            Settings.Default.main_table_cell_formulas = savedFormulas;
            Settings.Default.columns_visibility = savedVisibility;
            Settings.Default.Save();
            AppServices.my_dataGridView_main = null;
        }
    }
}
