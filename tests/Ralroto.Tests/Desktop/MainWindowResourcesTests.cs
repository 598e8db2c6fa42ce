/*
 * Checks that the main form's texts, the drawing window's texts and the flag image of every
 * supported language are embedded in the desktop assembly. It reads them by resource name without
 * loading the WPF types.
 */
using System.Drawing;
using System.Reflection;
using System.Resources;
using ralroto.Services.Localization;
using Ralroto.Localization;
using Xunit;

namespace Ralroto.Tests.Desktop
{
    public sealed class MainWindowResourcesTests
    {
        [Fact]
        public void TheWindowTextsAndTheLanguageFlagsAreEmbeddedUnderTheNamesTheirReadersUse()
        {
            // ComponentResourceManager(typeof(MainForm)) and (typeof(DrawingProcessingWindow)) read
            // the types' full names; the types themselves are WPF and do not load under Mono.
            Assembly desktop = typeof(LanguageFlagImageService).Assembly;
            var mainForm = new ResourceManager("ralroto.Forms.Main.MainForm", desktop);
            Assert.Equal("File name", mainForm.GetString("File_name.HeaderText"));
            Assert.Equal("Find duplicates", mainForm.GetString("findDuplicatesToolStripMenuItem.Text"));
            Assert.Equal("Preview size", new ResourceManager("ralroto.Forms.Drawings.DrawingProcessingWindow", desktop)
                .GetString("CursorPreviewSizeLabel.Text"));

            // Each listed language must yield a flag image. Its flag file name is the failure
            // message when one is missing.
            foreach (SupportedLanguage language in SupportedLanguagesProvider.GetAll())
                using (Image flag = LanguageFlagImageService.GetFlagImage(language))
                    Assert.True(flag != null, language.FlagFileName);
        }
    }
}
