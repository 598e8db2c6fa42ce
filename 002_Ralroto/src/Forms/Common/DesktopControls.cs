/*
 * Gives WPF an editable combo box that re-raises selection and text edits as plain EventHandler
 * events, plus an AddRange extension for item collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ralroto.Forms.Common
{
    /// <summary>
    /// Editable ComboBox with compatibility events.
    /// </summary>
    public sealed class DesktopComboBox : ComboBox
    {
        public DesktopComboBox()
        {
            IsEditable = true;
            MinWidth = 220;
            MaxWidth = 420;
            // Fires on every SelectionChanged with empty args. The text event is caught with
            // AddHandler because TextChanged bubbles up from the inner editable text box.
            SelectionChanged += (_, __) => SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler((_, __) => TextChanged?.Invoke(this, EventArgs.Empty)));
        }

        public event EventHandler SelectedIndexChanged;

        public event EventHandler TextChanged;
    }

    internal static class DesktopMenuCollectionExtensions
    {
        public static void AddRange(this ItemCollection items, IEnumerable values)
        {
            foreach (var value in values)
                items.Add(value);
        }
    }
}
