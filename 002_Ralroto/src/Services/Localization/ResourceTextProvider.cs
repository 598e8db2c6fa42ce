using System.Globalization;
using Ralroto.SolidWorksAddIn.Localization;

namespace ralroto.Services.Localization
{
    /// <summary>
    /// Texts of one resource set (base name such as "ralroto.Resources.Localization.DesktopDialogs")
    /// in the UI culture, which LocalizationService sets to the desktop language. The lookup is the
    /// add-in's: the culture, its parents, then the neutral set, and the fallback when none has the
    /// key.
    /// </summary>
    public sealed class ResourceTextProvider
    {
        private readonly AddInTextProvider provider;

        public ResourceTextProvider(string baseName)
        {
            provider = new AddInTextProvider(baseName);
        }

        public string GetString(string key, string fallback)
        {
            return provider.GetString(key, fallback, CultureInfo.CurrentUICulture);
        }
    }
}
