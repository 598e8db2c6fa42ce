/*
 * Stores the column widths of the drawing resources view in user settings as a JSON object keyed
 * by column name. Reading and writing both pass through GetValidWidths, so blank keys and widths
 * outside the range from above 0 up to 4000 are dropped in either direction. A missing or
 * unreadable setting yields an empty dictionary, and a failed save is only traced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Web.Script.Serialization;

namespace ralroto.Services.Drawings
{
    internal static class DrawingResourceLayoutService
    {
        private const double MaximumColumnWidth = 4000;

        public static Dictionary<string, double> GetColumnWidths()
        {
            var json = Properties.Settings.Default.drawings_resource_column_widths;
            if (string.IsNullOrWhiteSpace(json)) return new Dictionary<string, double>();

            try
            {
                // A JSON null deserializes to null, which is why there is a fallback to an empty
                // dictionary before filtering.
                var saved = new JavaScriptSerializer()
                    .Deserialize<Dictionary<string, double>>(json) ?? new Dictionary<string, double>();
                return GetValidWidths(saved);
            }
            catch (Exception exception) when (exception is InvalidOperationException
                                              || exception is ArgumentException)
            {
                Trace.TraceWarning("[DRAWRESLAYOUT-001] Saved column widths of drawing resources could not be read: " +
                    exception.Message);
                return new Dictionary<string, double>();
            }
        }

        public static void SetColumnWidths(IDictionary<string, double> widths)
        {
            // The setting is assigned before Save is called. If saving fails, the filtered widths
            // still stay in effect for the rest of the session.
            Properties.Settings.Default.drawings_resource_column_widths =
                new JavaScriptSerializer().Serialize(GetValidWidths(widths));
            try
            {
                Properties.Settings.Default.Save();
            }
            catch (System.Configuration.ConfigurationErrorsException exception)
            {
                Trace.TraceWarning("[DRAWRESLAYOUT-002] Column widths of drawing resources were not saved: " +
                    exception.Message);
            }
        }

        private static Dictionary<string, double> GetValidWidths(IDictionary<string, double> widths)
        {
            // Example: {"Name": 120, "": 80, "Size": 0, "Path": 5000} keeps only Name. Keys are
            // compared ordinally, so "Name" and "name" remain separate columns.
            return (widths ?? new Dictionary<string, double>())
                .Where(item => !string.IsNullOrWhiteSpace(item.Key) && item.Value > 0 && item.Value <= MaximumColumnWidth)
                .ToDictionary(item => item.Key, item => item.Value, StringComparer.Ordinal);
        }
    }
}
