using Ralroto.Localization;

namespace Ralroto.SolidWorksAddIn
{
    /// <summary>
    /// The add-in's current language. It is the desktop program's language setting, read once
    /// from the shared store; a change is written back there.
    /// </summary>
    internal static class AddInLanguageSetting
    {
        private static readonly ISharedLanguageStore Store = new RegistryLanguageStore();
        private static SupportedLanguage _current;

        /// <summary>
        /// Always one of SupportedLanguagesProvider.GetAll's instances, so menu items compare by
        /// reference.
        /// </summary>
        public static SupportedLanguage Current
        {
            get
            {
                if (_current == null)
                {
                    // Until a language is chosen, the add-in follows the Windows display language,
                    // as the desktop program does.
                    string cultureName = Store.LoadCultureName();
                    _current = cultureName == null
                        ? SupportedLanguagesProvider.GetWindowsUiLanguageOrDefault()
                        : SupportedLanguagesProvider.GetByCultureNameOrDefault(cultureName);
                }

                return _current;
            }
            set
            {
                _current = value ?? SupportedLanguagesProvider.GetDefault();
                Store.TrySaveCultureName(_current.CultureName);
            }
        }
    }
}
