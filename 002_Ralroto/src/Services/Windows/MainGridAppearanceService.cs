using System.Drawing;
using ralroto.Models.Tables;
using ralroto.Properties;

namespace ralroto.Services.Windows
{
    /// <summary>The shading of every second row of the main table, as the settings keep it.</summary>
    internal static class MainGridAppearanceService
    {
        internal static void ApplySavedAlternatingRowStyle(TableState grid)
        {
            if (grid == null) return;
            // Color.Empty clears the shading rather than painting a colour.
            grid.AlternatingRowsDefaultCellStyle.BackColor = Settings.Default.shade_alternate_rows
                ? Settings.Default.alternate_row_color
                : Color.Empty;
            // Repaints so the change shows at once.
            grid.Invalidate();
        }

        internal static void SetAlternatingRowsEnabled(TableState grid, bool enabled)
        {
            // Saved first, then applied from the settings, so the grid shows what was stored. A
            // null grid is only saved.
            Settings.Default.shade_alternate_rows = enabled;
            Settings.Default.Save();
            ApplySavedAlternatingRowStyle(grid);
        }

        internal static void SetAlternatingRowColor(TableState grid, Color color)
        {
            Settings.Default.alternate_row_color = color;
            Settings.Default.Save();
            ApplySavedAlternatingRowStyle(grid);
        }
    }
}
