/*
 * Exports, imports and resets the application's user settings. Save writes each name in
 * ExportedSettings as one 'name#value' line. Load parses such a file through GetValues, which
 * keeps only known names and converts each value to the setting's declared type, and then assigns
 * the values and saves once. SetDefaults assigns fixed values to the exported settings and to
 * several settings that are not exported, saves, and then has both Quick Access Toolbar services
 * reset and save their own settings. Only names in ExportedSettings travel through a file, and the
 * same list serves as the allow list on import.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ralroto.Properties;

namespace ralroto.Services.Windows
{
    internal static class SettingsFileService
    {
        // Quick-access toolbar settings are part of the existing export/import format.
        // Keeping the list explicit avoids exporting transient values such as the task planner timer reminder key.
        static readonly string[] ExportedSettings =
        {
            nameof(Settings.main_table_automatic_fill_rules),
            nameof(Settings.main_table_column_comments),
            nameof(Settings.additional_properties_table),
            nameof(Settings.main_table_file_name_overwrite),
            nameof(Settings.main_table_file_name_calculation_enabled),
            nameof(Settings.main_table_layout),
            nameof(Settings.main_table_row_height),
            nameof(Settings.main_table_cursor_preview_enabled),
            nameof(Settings.main_table_cursor_preview_size),
            nameof(Settings.close_file_if_changes_have_taken_force),
            nameof(Settings.columns_to_auto_fill_in),
            nameof(Settings.columns_visibility),
            nameof(Settings.config_count_to_load_extra_data),
            nameof(Settings.config_count_to_model_loading),
            nameof(Settings.date_format),
            nameof(Settings.default_approver),
            nameof(Settings.default_autor),
            nameof(Settings.default_checker),
            nameof(Settings.dictionary_file_name),
            nameof(Settings.drawings_document_template_catalog),
            nameof(Settings.drawings_drafting_standard_catalog),
            nameof(Settings.drawings_path_for_document_template),
            nameof(Settings.drawings_path_for_draft_standart),
            nameof(Settings.drawings_resource_column_widths),
            nameof(Settings.drawings_path_for_table_dopuska),
            nameof(Settings.drawings_path_for_table_izmeneniya),
            nameof(Settings.drawings_path_for_table_shtamp),
            nameof(Settings.drawings_path_for_table_svarka),
            nameof(Settings.drawings_path_for_template_A0),
            nameof(Settings.drawings_path_for_template_A1),
            nameof(Settings.drawings_path_for_template_A2),
            nameof(Settings.drawings_path_for_template_A3),
            nameof(Settings.drawings_path_for_template_A4),
            nameof(Settings.drawings_path_for_templates_folder),
            nameof(Settings.drawings_sheet_template_catalog),
            nameof(Settings.get_image_during_model_loading),
            nameof(Settings.hide_first_message),
            nameof(Settings.hide_settings_of_auto_fill_in),
            nameof(Settings.load_top_level),
            nameof(Settings.localization),
            nameof(Settings.main_table_columns_width),
            nameof(Settings.name_for_field_approved),
            nameof(Settings.name_for_field_autor),
            nameof(Settings.name_for_field_checked),
            nameof(Settings.name_for_field_date),
            nameof(Settings.name_for_field_description),
            nameof(Settings.name_for_field_file_name_first_load),
            nameof(Settings.name_for_field_file_number),
            nameof(Settings.name_for_field_height),
            nameof(Settings.name_for_field_length),
            nameof(Settings.name_for_field_material),
            nameof(Settings.name_for_field_material_calculated),
            nameof(Settings.name_for_field_name_config),
            nameof(Settings.name_for_field_nomination),
            nameof(Settings.name_for_field_position),
            nameof(Settings.name_for_field_project),
            nameof(Settings.name_for_field_surface_area),
            nameof(Settings.name_for_field_volume),
            nameof(Settings.name_for_field_weight),
            nameof(Settings.name_for_field_width),
            nameof(Settings.name_for_filed_weight_calculated),
            nameof(Settings.new_drawing_recalculate_scale),
            nameof(Settings.new_drawing_set_dimensions),
            nameof(Settings.selected_folder),
            nameof(Settings.show_changed_cells),
            nameof(Settings.solidworks_version),
            nameof(Settings.SolidWorks_version_remember_my_choice),
            "quick_access_toolbar_commands",
            "quick_access_toolbar_visible",
            "quick_access_toolbar_button_size",
            "drawings_quick_access_toolbar_commands",
            "drawings_quick_access_toolbar_visible",
            "drawings_quick_access_toolbar_button_size",
            nameof(Settings.task_planner_minimize_to_tray),
            nameof(Settings.task_planner_team_day_count),
            nameof(Settings.task_planner_team_days_in_past),
            nameof(Settings.task_planner_board_group_by_project)
        };

        public static void Save(string path)
        {
            // Values are formatted with the current culture, which is the culture GetValues parses
            // with; a bool, for example, is written as True or False.
            var lines = ExportedSettings.Select(name => name + "#" + Convert.ToString(Settings.Default[name], CultureInfo.CurrentCulture));
            // An existing file at path is overwritten.
            File.WriteAllLines(path, lines);
        }

        public static void Load(string path)
        {
            // GetValues builds its whole dictionary before the loop starts, so a line that fails
            // conversion throws before any setting is changed.
            foreach (KeyValuePair<string, object> pair in GetValues(File.ReadAllLines(path)))
                Settings.Default[pair.Key] = pair.Value;
            // Saved once after every value is assigned; settings missing from the file keep their
            // current values.
            Settings.Default.Save();
        }

        internal static Dictionary<string, object> GetValues(IEnumerable<string> lines)
        {
            Dictionary<string,object> result = new Dictionary<string, object>();
            foreach (string line in lines)
            {
                // Splits at the first '#', so a value may itself contain '#'. Example:
                // 'date_format#yyyy.MM.dd_HH:mm' gives the name date_format and the value
                // yyyy.MM.dd_HH:mm.
                int index = line.IndexOf('#');
                // Lines without '#', including empty lines, are skipped.
                if (index < 0)
                    continue;

                string name = line.Substring(0, index);
                // The file format is shared with previously exported settings. Ignoring unknown names keeps old files compatible.
                if (!ExportedSettings.Contains(name))
                    continue;

                // The conversion target is the type declared for the setting, so
                // 'main_table_row_height#48' yields the int 48; text that cannot be converted
                // throws here.
                var property = Settings.Default.Properties[name];
                // Assigning by key means a name repeated in the file keeps its last value.
                result[name] = Convert.ChangeType(line.Substring(index + 1), property.PropertyType, CultureInfo.CurrentCulture);
            }

            return result;
        }

        public static void SetDefaults()
        {
            // Values assigned from here on live only in memory until the Save call after the group
            // methods.
            Settings.Default.main_table_automatic_fill_rules = "";
            Settings.Default.main_table_column_comments = "";
            Settings.Default.main_table_file_name_overwrite = true;
            Settings.Default.main_table_file_name_calculation_enabled = true;
            Settings.Default.main_table_layout = "";
            Settings.Default.main_table_row_height = 48;
            Settings.Default.main_table_cursor_preview_enabled = false;
            Settings.Default.main_table_cursor_preview_size = 256;
            SetDefaultGroup0();
            SetDefaultGroup1();
            SetDefaultGroup2();
            // Task planner defaults also reset the tray hint flag and the timer reminder key,
            // which ExportedSettings leaves out.
            SetTaskPlannerDefaults();
            // The toolbar resets below each save again and raise their Changed events, so when
            // SetDefaults returns every value is persisted and both toolbars have been notified.
            Settings.Default.Save();
            // Each toolbar service restores its declared default command list, makes the toolbar
            // visible and sets the button size to 18.
            QuickAccessToolbarSettingsService.Models.SetDefaults();
            QuickAccessToolbarSettingsService.Drawings.SetDefaults();
        }

        static void SetDefaultGroup0()
        {
            Settings.Default.close_file_if_changes_have_taken_force = false;
            // A colon-separated list of column names; the trailing colon is part of the stored
            // default.
            Settings.Default.columns_to_auto_fill_in = "Position:Height x Width x Length:Project:Author:CheckedBy:ApprovedBy:Material:Weight:Volume:Surface area:";
            Settings.Default.columns_visibility = "";
            Settings.Default.config_count_to_load_extra_data = 1;
            Settings.Default.config_count_to_model_loading = 5;
            // The colon in this format string does not conflict with the '#' that separates name
            // and value in exported files.
            Settings.Default.date_format = "yyyy.MM.dd_HH:mm";
            Settings.Default.default_approver = "";
            Settings.Default.default_autor = "";
            Settings.Default.default_checker = "";
            Settings.Default.dictionary_file_name = "";
            Settings.Default.drawings_document_template_catalog = "";
            Settings.Default.drawings_drafting_standard_catalog = "";
            Settings.Default.drawings_path_for_document_template = "";
            Settings.Default.drawings_path_for_draft_standart = "";
            Settings.Default.drawings_resource_column_widths = "";
            Settings.Default.drawings_path_for_table_dopuska = "";
            Settings.Default.drawings_path_for_table_izmeneniya = "";
            Settings.Default.drawings_path_for_table_shtamp = "";
            Settings.Default.drawings_path_for_table_svarka = "";
            Settings.Default.drawings_path_for_template_A0 = "";
            Settings.Default.drawings_path_for_template_A1 = "";
            Settings.Default.drawings_path_for_template_A2 = "";
            Settings.Default.drawings_path_for_template_A3 = "";
            Settings.Default.drawings_path_for_template_A4 = "";
            Settings.Default.drawings_path_for_templates_folder = "";
            Settings.Default.drawings_sheet_template_catalog = "";
        }

        static void SetDefaultGroup1()
        {
            Settings.Default.get_image_during_model_loading = false;
            Settings.Default.hide_first_message = false;
            Settings.Default.hide_settings_of_auto_fill_in = false;
            Settings.Default.load_top_level = false;
            Settings.Default.localization = "en";
            Settings.Default.main_table_columns_width = "";
            Settings.Default.name_for_field_approved = "ApprovedBy";
            Settings.Default.name_for_field_autor = "Author";
            Settings.Default.name_for_field_checked = "CheckedBy";
            Settings.Default.name_for_field_date = "Date";
            Settings.Default.name_for_field_description = "Description";
            Settings.Default.name_for_field_file_name_first_load = "Original file name";
            Settings.Default.name_for_field_file_number = "File number";
            Settings.Default.name_for_field_height = "Height";
            Settings.Default.name_for_field_length = "Length";
            Settings.Default.name_for_field_material = "Material";
            Settings.Default.name_for_field_material_calculated = "Calculated material";
            Settings.Default.name_for_field_name_config = "Configuration name";
            Settings.Default.name_for_field_nomination = "Name";
            Settings.Default.name_for_field_position = "Position";
        }

        static void SetDefaultGroup2()
        {
            Settings.Default.name_for_field_project = "Project";
            Settings.Default.name_for_field_surface_area = "Surface area";
            Settings.Default.name_for_field_volume = "Volume";
            Settings.Default.name_for_field_weight = "Weight";
            Settings.Default.name_for_field_width = "Width";
            Settings.Default.name_for_filed_weight_calculated = "Calculated weight";
            Settings.Default.new_drawing_recalculate_scale = true;
            Settings.Default.new_drawing_set_dimensions = 1;
            // The default selected folder is the root of drive C.
            Settings.Default.selected_folder = @"C:\";
            Settings.Default.show_changed_cells = true;
            Settings.Default.solidworks_version = "";
            Settings.Default.SolidWorks_version_remember_my_choice = false;
            // The table fonts are reset here but are not in ExportedSettings, so they never appear
            // in an exported file.
            Settings.Default.table_font = new System.Drawing.Font("Arial", 8F);
            Settings.Default.table_font_assembly = new System.Drawing.Font("Arial", 8F, System.Drawing.FontStyle.Bold);
        }

        static void SetTaskPlannerDefaults()
        {
            Settings.Default.task_planner_minimize_to_tray = true;
            Settings.Default.task_planner_tray_hint_shown = false;
            // The reminder key is reset to empty; it is kept out of exports.
            Settings.Default.task_planner_timer_reminder_key = "";
            Settings.Default.task_planner_team_day_count = 40;
            Settings.Default.task_planner_team_days_in_past = 10;
            Settings.Default.task_planner_board_group_by_project = false;
        }
    }
}
