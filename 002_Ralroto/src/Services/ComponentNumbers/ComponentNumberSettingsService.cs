/*
 * Stores the model and drawing property names that hold component numbers in application Settings.
 * It also supplies the ralroto_id property name and turns a blank project name into the default
 * project.
 */
using ralroto.Models.ComponentNumbers;
using ralroto.Properties;

namespace ralroto.Services.ComponentNumbers
{
    internal static class ComponentNumberSettingsService
    {
        public const string RalrotoIdPropertyName = "ralroto_id";

        public const string DefaultProject = "default";

        public static ComponentNumberPropertyLink GetPropertyLink()
        {
            Settings settings = Settings.Default;

            return new ComponentNumberPropertyLink(
                settings.component_number_model_property,
                settings.component_number_drawing_property);
        }

        /// <summary>
        /// A null link clears both property names, and the change is saved right away.
        /// </summary>
        public static void SetPropertyLink(
            ComponentNumberPropertyLink? link)
        {
            Settings settings = Settings.Default;
            settings.component_number_model_property =
                link == null ? "" : link.ModelPropertyName;
            string drawingPropertyName =
                link == null ? "" : link.DrawingPropertyName;
            settings.component_number_drawing_property = drawingPropertyName;
            settings.Save();
        }

        /// <summary>
        /// Trims the name and falls back to "default", so null, "" and "  " all give "default".
        /// </summary>
        public static string GetProjectOrDefault(string? project)
        {
            string value = (project ?? "").Trim();
            return value.Length == 0 ? DefaultProject : value;
        }
    }
}
