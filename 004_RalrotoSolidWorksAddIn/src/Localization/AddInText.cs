/*
 * Localizes add-in strings through one shared provider, using the current language setting's
 * culture. It relabels a form and all its nested controls from keys built from the form's type
 * name. Existing text is the fallback, so a missing key leaves the control unchanged.
 */
using System.Windows.Forms;

namespace Ralroto.SolidWorksAddIn.Localization
{
    internal static class AddInText
    {
        private static readonly AddInTextProvider provider =
            new AddInTextProvider(typeof(AddInText).Namespace + ".AddInTexts");

        public static string Get(string key, string fallback) =>
            provider.GetString(key, fallback, AddInLanguageSetting.Current.Culture);

        public static void ApplyToForm(Form form)
        {
            string prefix = form.GetType().Name;
            form.Text = Get(prefix + ".$this.Text", form.Text);
            ApplyToControls(form.Controls, prefix);
        }

        private static void ApplyToControls(Control.ControlCollection controls, string formName)
        {
            foreach (Control control in controls)
            {
                // Controls with no name or empty text are skipped. Nested controls still use the
                // form's prefix, giving keys like FormName.ControlName.Text.
                if (!string.IsNullOrEmpty(control.Name) && control.Text.Length > 0)
                {
                    control.Text = Get(formName + "." + control.Name + ".Text", control.Text);
                }
                ApplyToControls(control.Controls, formName);
            }
        }
    }
}
