/*
 * Supplies a localized string to XAML markup by looking up Key in a resource set chosen by
 * BaseName, or by Area when BaseName is empty, with Fallback as the default text.
 */
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using ralroto.Services.Localization;

namespace ralroto.Forms.Common
{
    [MarkupExtensionReturnType(typeof(string))]
    public sealed class DesktopTextExtension : MarkupExtension
    {
        /// <summary>
        /// One provider is cached per base name and shared by all instances for the life of the
        /// process. Keys match case-sensitively (ordinal), and the lock in GetProvider guards this
        /// static dictionary.
        /// </summary>
        private static readonly Dictionary<string, ResourceTextProvider> providers =
            new Dictionary<string, ResourceTextProvider>(StringComparer.Ordinal);

        public DesktopTextExtension()
        {
            Area = "Dialogs";
        }

        public string Area { get; set; }
        public string BaseName { get; set; }
        public string Key { get; set; }
        public string Fallback { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // A null Key or Fallback becomes an empty string, so the provider never receives null.
            return GetProvider().GetString(Key ?? string.Empty, Fallback ?? string.Empty);
        }

        private ResourceTextProvider GetProvider()
        {
            // Example: Area "Settings" with no BaseName gives
            // "ralroto.Resources.Localization.DesktopSettings".
            string baseName = string.IsNullOrEmpty(BaseName)
                ? "ralroto.Resources.Localization.Desktop" + Area
                : BaseName;
            ResourceTextProvider provider;
            lock (providers)
            {
                if (!providers.TryGetValue(baseName, out provider))
                {
                    provider = new ResourceTextProvider(baseName);
                    providers[baseName] = provider;
                }
            }

            return provider;
        }
    }
}
