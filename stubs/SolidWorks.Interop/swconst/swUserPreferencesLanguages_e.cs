// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.swconst
{
    public enum swUserPreferencesLanguages_e
    {
        swLang_Chinese,
        swLang_Chinese_Simplified,
        swLang_Czech,
        swLang_English,
        swLang_French,
        swLang_German,
        swLang_Italian,
        swLang_Japanese,
        swLang_Korean,
        swLang_Polish,
        swLang_Portuguese_Brazilian,
        swLang_Russian,
        swLang_Spanish,
        swLang_Turkish,
    }
}
