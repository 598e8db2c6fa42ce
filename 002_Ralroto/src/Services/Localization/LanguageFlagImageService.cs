using System.Drawing;
using System.IO;
using Ralroto.Localization;

namespace ralroto.Services.Localization
{
    /// <summary>
    /// Flag pictures of the languages, embedded as "ralroto.Resources.Flags.&lt;FlagFileName&gt;".
    /// </summary>
    public static class LanguageFlagImageService
    {
        private const string ResourcePrefix = "ralroto.Resources.Flags.";

        /// <summary>
        /// Returns a new image the caller disposes, or null when the flag is not embedded.
        /// </summary>
        public static Image GetFlagImage(SupportedLanguage language)
        {
            if (language == null)
                return null;

            using (Stream stream = typeof(LanguageFlagImageService).Assembly
                .GetManifestResourceStream(ResourcePrefix + language.FlagFileName))
            {
                if (stream == null)
                    return null;

                using (Image source = Image.FromStream(stream))
                    return new Bitmap(source);
            }
        }
    }
}
