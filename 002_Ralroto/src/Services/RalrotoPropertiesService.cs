using System;
using ralroto.Models;
using ralroto.Properties;

namespace ralroto.Services
{
    /// <summary>
    /// The program's own settings the chat tools read and change: the responsible persons written
    /// into rows, and the date template.
    /// </summary>
    internal static class RalrotoPropertiesService
    {
        public static ResponsiblePersonsSettings GetResponsiblePersons()
        {
            Settings settings = Settings.Default;
            return new ResponsiblePersonsSettings(settings.default_autor, settings.default_checker, settings.default_approver);
        }

        /// <summary>A null value keeps the stored one; an empty string clears it.</summary>
        public static ResponsiblePersonsSettings SetResponsiblePersons(string author, string checker, string approver)
        {
            Settings settings = Settings.Default;
            settings.default_autor = author ?? settings.default_autor;
            settings.default_checker = checker ?? settings.default_checker;
            settings.default_approver = approver ?? settings.default_approver;
            settings.Save();
            return GetResponsiblePersons();
        }

        public static DateTemplateSettings GetDateTemplate()
        {
            return CreateDateTemplate(Settings.Default.date_format);
        }

        /// <summary>An invalid template is returned without an example and is not saved.</summary>
        public static DateTemplateSettings SetDateTemplate(string template)
        {
            DateTemplateSettings settings = CreateDateTemplate(template);
            if (settings.IsValid)
            {
                Settings.Default.date_format = settings.Template;
                Settings.Default.Save();
            }
            return settings;
        }

        internal static DateTemplateSettings CreateDateTemplate(string template)
        {
            string text = (template ?? "").Trim();
            if (text.Length == 0)
                return new DateTemplateSettings(text, "");
            try
            {
                return new DateTemplateSettings(text, DateTime.Now.ToString(text));
            }
            catch (FormatException)
            {
                return new DateTemplateSettings(text, "");
            }
        }
    }
}
