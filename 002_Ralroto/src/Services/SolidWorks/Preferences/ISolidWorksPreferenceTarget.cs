/*
 * Abstracts reading and writing SolidWorks preferences by preference id and detailing option, for
 * toggle, integer, double, text and TextFormat values. Every setter returns a bool outcome.
 * SetModified is a separate call, so callers issue it themselves after writing.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal interface ISolidWorksPreferenceTarget
    {
        bool GetToggle(int preferenceId, int detailingOption);
        bool SetToggle(int preferenceId, int detailingOption, bool value);
        int GetInteger(int preferenceId, int detailingOption);
        bool SetInteger(int preferenceId, int detailingOption, int value);
        double GetDouble(int preferenceId, int detailingOption);
        bool SetDouble(int preferenceId, int detailingOption, double value);
        string GetText(int preferenceId, int detailingOption);
        bool SetText(int preferenceId, int detailingOption, string value);
        TextFormat GetTextFormat(int preferenceId, int detailingOption);
        bool SetTextFormat(int preferenceId, int detailingOption, TextFormat value);
        void SetModified();
    }
}
