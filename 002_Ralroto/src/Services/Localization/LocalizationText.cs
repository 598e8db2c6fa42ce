/*
 * Gives the windows their shared texts from three resource sets, each wrapped once in a
 * ResourceTextProvider when the class is first used. Each accessor asks its set for the key in the
 * current UI culture and returns the caller's fallback when no culture in the lookup has that key.
 */
namespace ralroto.Services.Localization
{
    /// <summary>
    /// Texts shared by several windows, one resource set per area.
    /// </summary>
    public static class LocalizationText
    {
        private static readonly ResourceTextProvider CommonTexts =
            new ResourceTextProvider("ralroto.Resources.Localization.DesktopCommon");
        private static readonly ResourceTextProvider StandardProductsTexts =
            new ResourceTextProvider("ralroto.Resources.Localization.StandardProducts");
        private static readonly ResourceTextProvider SpringGeneratorTexts =
            new ResourceTextProvider("ralroto.Resources.Localization.SpringGenerator");

        public static string Common(string key, string fallback)
        {
            return CommonTexts.GetString(key, fallback);
        }

        public static string StandardProducts(string key, string fallback)
        {
            return StandardProductsTexts.GetString(key, fallback);
        }

        public static string SpringGenerator(string key, string fallback)
        {
            return SpringGeneratorTexts.GetString(key, fallback);
        }
    }
}
