/*
 * Fills a toolbar dropdown with one flagged item per supported language. Clicking an item stores
 * that language in AddInLanguageSetting.Current, updates the button's flag, text and check marks,
 * and then calls the optional callback.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Ralroto.Localization;

namespace Ralroto.SolidWorksAddIn
{
    /// <summary>
    /// Builds a compact language menu with flags for the add-in.
    /// </summary>
    internal static class AddInLanguageMenu
    {
        /// <summary>
        /// Fills the toolbar button with the supported languages.
        /// </summary>
        public static void Fill(ToolStripDropDownButton button, Action onLanguageChanged)
        {
            // Clearing first lets Fill be called again without duplicating items.
            button.DropDownItems.Clear();
            foreach (SupportedLanguage language in SupportedLanguagesProvider.GetAll())
            {
                SupportedLanguage selectedLanguage = language;
                ToolStripMenuItem item = new ToolStripMenuItem(
                    language.NativeName,
                    AddInFlagImageService.GetFlag(language));
                // Refresh reads this Tag to decide which item gets the check mark.
                item.Tag = language;
                item.Click += delegate
                {
                    SelectLanguage(button, selectedLanguage, onLanguageChanged);
                };
                button.DropDownItems.Add(item);
            }

            Refresh(button);
        }

        private static void SelectLanguage(
            ToolStripDropDownButton button,
            SupportedLanguage language,
            Action onLanguageChanged)
        {
            // Choosing the language already in effect does nothing, so the callback does not run.
            if (AddInLanguageSetting.Current == language)
            {
                return;
            }

            AddInLanguageSetting.Current = language;
            Refresh(button);
            if (onLanguageChanged != null)
            {
                onLanguageChanged();
            }
        }

        private static void Refresh(ToolStripDropDownButton button)
        {
            SupportedLanguage language = AddInLanguageSetting.Current;
            button.Image = AddInFlagImageService.GetFlag(language);
            // The ISO code is shown only when no flag image is available. Otherwise the button
            // shows the image alone.
            button.Text = button.Image == null ? language.Iso6391 : "";
            button.ToolTipText = language.NativeName;

            foreach (ToolStripItem rawItem in button.DropDownItems)
            {
                ToolStripMenuItem item = rawItem as ToolStripMenuItem;
                if (item != null)
                {
                    // Tag is typed as object, so == compares references. The check only matches if
                    // the provider returns the same instance that AddInLanguageSetting.Current
                    // holds.
                    item.Checked = item.Tag == language;
                }
            }
        }
    }
}
