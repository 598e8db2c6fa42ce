/*
 * Contract for loading a culture name and for trying to save one while reporting success.
 */
namespace Ralroto.Localization;

public interface ISharedLanguageStore
{
    string LoadCultureName();

    bool TrySaveCultureName(string cultureName);
}
