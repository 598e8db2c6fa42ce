/*
 * Contract for storing the culture name and whether the user chose a language.
 */
namespace ralroto.Services.Localization;

public interface ICultureSettingsStore
{
    bool HasUserChosenLanguage { get; }

    string LoadCultureName();

    void SaveCultureName(string cultureName);
}
