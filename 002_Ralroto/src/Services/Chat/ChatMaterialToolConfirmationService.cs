using System;
using System.Collections.Generic;
using ralroto.Models.Chat;

namespace ralroto.Services.Chat
{
    /// <summary>
    /// Builds the confirmation text for tools that change material libraries or assign materials.
    /// Other tools get an empty text, so the tool's own message stays.
    /// </summary>
    internal sealed class ChatMaterialToolConfirmationService
    {
        public string GetMessage(ChatToolRequest request)
        {
            Dictionary<string, object> arguments = request?.Arguments;
            switch (request?.Tool)
            {
                case "desktop_ralroto_ensure_custom_material":
                    return "Add or update material \"" + GetText(JsonObjectReader.GetObject(arguments, "material"), "name") +
                        "\" in the custom material library" + GetLibraryText(arguments) + "?";
                case "desktop_ralroto_update_custom_material":
                    return "Change material \"" + GetText(arguments, "material_name") + "\" in the custom material library" +
                        GetLibraryText(arguments) + "?";
                case "desktop_ralroto_delete_custom_materials":
                    return "Delete these materials from the custom material library" + GetLibraryText(arguments) + "?" +
                        Environment.NewLine + string.Join(Environment.NewLine, JsonObjectReader.GetStringList(arguments, "material_names"));
                case "desktop_ralroto_apply_material_to_table":
                    return "Apply material \"" + GetText(arguments, "material_name") + "\" to the selected rows of the main table?";
                case "desktop_solidworks_apply_material_to_active_part":
                    return "Apply material \"" + GetText(arguments, "material_name") + "\" to the active SolidWorks part?";
                default:
                    return "";
            }
        }

        private static string GetLibraryText(Dictionary<string, object> arguments)
        {
            string library = GetText(arguments, "library_id");
            return library.Length == 0 ? "" : " \"" + library + "\"";
        }

        private static string GetText(Dictionary<string, object> arguments, string key)
        {
            return JsonObjectReader.GetString(arguments, key).Trim();
        }
    }
}
