/*
 * Adapts one open SolidWorks document to the preference-target interface, so callers can read and
 * write its document-level settings without touching the SolidWorks object model. Each getter and
 * setter forwards the preference id and detailing option unchanged to the document's extension
 * object and passes back the SolidWorks result. SetModified is a separate call that callers make
 * after writes they want to be saved.
 */
using SolidWorks.Interop.sldworks;

namespace ralroto.Services.SolidWorks.Preferences
{
    internal sealed class SolidWorksDocumentPreferenceTarget : ISolidWorksPreferenceTarget
    {
        /// <summary>
        /// Kept only so SetModified can flag the document; every preference call goes through the
        /// extension instead.
        /// </summary>
        private readonly ModelDoc2 document;
        private readonly ModelDocExtension extension;

        public SolidWorksDocumentPreferenceTarget(ModelDoc2 document)
        {
            this.document = document;
            // The extension is fetched once here and reused by every call, so the document passed
            // in must not be null.
            this.extension = document.Extension;
        }

        public bool GetToggle(int preferenceId, int detailingOption)
        {
            return extension.GetUserPreferenceToggle(preferenceId, detailingOption);
        }

        public bool SetToggle(int preferenceId, int detailingOption, bool value)
        {
            return extension.SetUserPreferenceToggle(preferenceId, detailingOption, value);
        }

        public int GetInteger(int preferenceId, int detailingOption)
        {
            return extension.GetUserPreferenceInteger(preferenceId, detailingOption);
        }

        public bool SetInteger(int preferenceId, int detailingOption, int value)
        {
            return extension.SetUserPreferenceInteger(preferenceId, detailingOption, value);
        }

        public double GetDouble(int preferenceId, int detailingOption)
        {
            return extension.GetUserPreferenceDouble(preferenceId, detailingOption);
        }

        public bool SetDouble(int preferenceId, int detailingOption, double value)
        {
            return extension.SetUserPreferenceDouble(preferenceId, detailingOption, value);
        }

        public string GetText(int preferenceId, int detailingOption)
        {
            // A null string from SolidWorks is turned into an empty string, so callers never have
            // to check for null.
            return extension.GetUserPreferenceString(preferenceId, detailingOption) ?? "";
        }

        public bool SetText(int preferenceId, int detailingOption, string value)
        {
            return extension.SetUserPreferenceString(preferenceId, detailingOption, value);
        }

        public TextFormat GetTextFormat(int preferenceId, int detailingOption)
        {
            return extension.GetUserPreferenceTextFormat(preferenceId, detailingOption);
        }

        public bool SetTextFormat(int preferenceId, int detailingOption, TextFormat value)
        {
            return extension.SetUserPreferenceTextFormat(preferenceId, detailingOption, value);
        }

        public void SetModified()
        {
            // Marks the document as needing to be saved; preference setters do not call this
            // themselves.
            document.SetSaveFlag();
        }
    }
}
