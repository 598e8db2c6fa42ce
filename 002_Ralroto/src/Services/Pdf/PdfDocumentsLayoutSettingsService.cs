/*
 * Loads and saves the PDF list's row height and page size from application settings, clamping each
 * to its minimum/maximum range both on load and on save. A ConfigurationException during a load is
 * traced and replaced by the default value. During a save it is traced and not rethrown.
 */
using System;
using System.Configuration;
using System.Diagnostics;

namespace ralroto.Services.Pdf
{
    // Trusted local settings; values are clamped and unreadable settings fall back to defaults.
    internal sealed class PdfDocumentsLayoutSettingsService
    {
        public const int MinimumRowHeight = 40;
        public const int MaximumRowHeight = 400;
        public const int DefaultRowHeight = 96;
        public const int MinimumPageSize = 120;
        public const int MaximumPageSize = 1200;
        public const int DefaultPageSize = 260;

        public int GetRowHeight()
        {
            try
            {
                // Clamping on read keeps an out-of-range stored value usable: 500 becomes 400, and
                // 10 becomes 40.
                return Clamp(Properties.Settings.Default.PdfDocumentsRowHeight, MinimumRowHeight, MaximumRowHeight);
            }
            catch (ConfigurationException ex)
            {
                Trace.TraceWarning("[PDFLAYOUT-001] Could not load the PDF list row height. " + ex.Message);
                return DefaultRowHeight;
            }
        }

        public int GetPageSize()
        {
            try
            {
                return Clamp(Properties.Settings.Default.PdfDocumentsPageSize, MinimumPageSize, MaximumPageSize);
            }
            catch (ConfigurationException ex)
            {
                Trace.TraceWarning("[PDFLAYOUT-002] Could not load the PDF page size. " + ex.Message);
                return DefaultPageSize;
            }
        }

        public void SaveLayout(int rowHeight, int pageSize)
        {
            try
            {
                // Both values are clamped before they are stored, so a later load returns the same
                // numbers.
                Properties.Settings.Default.PdfDocumentsRowHeight = Clamp(rowHeight, MinimumRowHeight, MaximumRowHeight);
                Properties.Settings.Default.PdfDocumentsPageSize = Clamp(pageSize, MinimumPageSize, MaximumPageSize);
                Properties.Settings.Default.Save();
            }
            catch (ConfigurationException ex)
            {
                Trace.TraceWarning("[PDFLAYOUT-003] Could not save the PDF documents layout. " + ex.Message);
            }
        }

        /// <summary>
        /// Applies the upper bound first, then the lower: Clamp(1500, 120, 1200) gives Min(1200,
        /// 1500) = 1200, then Max(120, 1200) = 1200.
        /// </summary>
        private static int Clamp(int value, int minimum, int maximum) => Math.Max(minimum, Math.Min(maximum, value));
    }
}
