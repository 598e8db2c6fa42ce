/*
 * Describes the sync state shown for a file: a state, a tooltip and the backend record that now
 * belongs to the file, with a shared Empty mark for nothing to show. ComponentNumberSyncColors
 * maps the Registered, Unbound and Conflict states to fixed colours. It can also tell whether a
 * given colour is one of those three.
 */
using System.Drawing;

namespace ralroto.Models.ComponentNumbers
{
    internal sealed class ComponentNumberSyncMark
    {
        public ComponentNumberSyncState State { get; private set; }
        public string ToolTip { get; private set; }

        /// <summary>A fájlhoz most tartozó backend-rekord (ha van).</summary>
        public ComponentNumberRecord Record { get; private set; }

        public ComponentNumberSyncMark(ComponentNumberSyncState state, string toolTip, ComponentNumberRecord record)
        {
            State = state;
            // A null tooltip is stored as "", so display code never has to check for null.
            ToolTip = toolTip ?? "";
            Record = record;
        }

        /// <summary>Nincs mit jelezni: üres a cella, nincs Rekord-adat.</summary>
        public static readonly ComponentNumberSyncMark Empty = new ComponentNumberSyncMark(ComponentNumberSyncState.None, "", null);
    }

    internal static class ComponentNumberSyncColors
    {
        /// <summary>Kék (#2563EB).</summary>
        public static readonly Color Registered = Color.FromArgb(0x25, 0x63, 0xEB);

        /// <summary>Narancs (#F97316).</summary>
        public static readonly Color Unbound = Color.FromArgb(0xF9, 0x73, 0x16);

        /// <summary>Piros (#DC2626).</summary>
        public static readonly Color Conflict = Color.FromArgb(0xDC, 0x26, 0x26);

        /// <summary>A színhez kötött állapot (None → üres szín).</summary>
        public static Color GetColor(ComponentNumberSyncState state)
        {
            switch (state)
            {
                case ComponentNumberSyncState.Registered: return Registered;
                case ComponentNumberSyncState.Unbound: return Unbound;
                case ComponentNumberSyncState.Conflict: return Conflict;
                // None and any state without a colour get Color.Empty, and IsStateColor reports
                // false for that colour.
                default: return Color.Empty;
            }
        }

        /// <summary>Csak a három fenti szemantikus színre igaz.</summary>
        public static bool IsStateColor(Color color)
        {
            // Comparing ToArgb values matches on colour value alone, so a colour built from the
            // same ARGB counts even though Color equality would also compare names.
            int argb = color.ToArgb();
            return argb == Registered.ToArgb() || argb == Unbound.ToArgb() || argb == Conflict.ToArgb();
        }
    }
}
