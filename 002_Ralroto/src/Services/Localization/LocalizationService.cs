using System;
using System.Globalization;
using System.Threading;
using Ralroto.Localization;

namespace ralroto.Services.Localization
{
    /// <summary>
    /// Holds the desktop language. The choice is kept in the store the SolidWorks add-in reads too,
    /// so both follow the same language; until the user chooses one, the Windows UI language is used.
    /// </summary>
    public sealed class LocalizationService
    {
        private readonly ICultureSettingsStore store;
        private SupportedLanguage currentLanguage;

        public LocalizationService(ICultureSettingsStore store)
        {
            this.store = store ?? throw new ArgumentNullException(nameof(store));
        }

        public static LocalizationService Current { get; } = new LocalizationService(new SharedCultureSettingsStore());

        /// <summary>
        /// Raised after the language has changed; handlers may run on any thread.
        /// </summary>
        public event EventHandler LanguageChanged;

        /// <summary>
        /// The default language until Initialize has run.
        /// </summary>
        public SupportedLanguage CurrentLanguage => currentLanguage ?? SupportedLanguagesProvider.GetDefault();

        public void Initialize()
        {
            Apply(store.HasUserChosenLanguage
                ? SupportedLanguagesProvider.GetByCultureNameOrDefault(store.LoadCultureName())
                : SupportedLanguagesProvider.GetWindowsUiLanguageOrDefault());
        }

        public bool IsCurrentLanguage(string cultureName)
        {
            return string.Equals(CurrentLanguage.CultureName, cultureName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// An unknown name selects the default language. The choice is saved even when it is the
        /// current language, so it stops following the Windows language.
        /// </summary>
        public void ChangeLanguage(string cultureName)
        {
            SupportedLanguage language = SupportedLanguagesProvider.GetByCultureNameOrDefault(cultureName);
            store.SaveCultureName(language.CultureName);
            if (language == currentLanguage)
            {
                return;
            }

            Apply(language);
            LanguageChanged?.Invoke(this, EventArgs.Empty);
        }

        private void Apply(SupportedLanguage language)
        {
            currentLanguage = language;
            // Only texts follow the language; number and date formats stay with the user's culture.
            CultureInfo.DefaultThreadCurrentUICulture = language.Culture;
            Thread.CurrentThread.CurrentUICulture = language.Culture;
        }

        /// <summary>
        /// The shared registry store, with the settings file keeping a copy for export.
        /// </summary>
        private sealed class SharedCultureSettingsStore : ICultureSettingsStore
        {
            private readonly ISharedLanguageStore sharedStore = new RegistryLanguageStore();

            public bool HasUserChosenLanguage => !string.IsNullOrWhiteSpace(sharedStore.LoadCultureName());

            public string LoadCultureName()
            {
                return sharedStore.LoadCultureName();
            }

            public void SaveCultureName(string cultureName)
            {
                sharedStore.TrySaveCultureName(cultureName);
                Properties.Settings.Default.localization = cultureName;
                Properties.Settings.Default.Save();
            }
        }
    }
}
