/*
 * WinForms-style wrappers over WPF menus. DesktopMenuItem maps properties such as Text, Enabled,
 * Visible, Checked and DropDownItems onto MenuItem. DesktopContextMenu adds a cancellable Opening
 * event before it opens at the mouse pointer. Each item also listens for Click events bubbling up
 * from descendant items and re-raises them as DropDownItemClicked with the clicked item, so a
 * parent can handle all its children in one place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ralroto.Services;

namespace ralroto.Forms.Common
{
    public sealed class DesktopMenuItem : MenuItem, IDisposable
    {
        private System.Drawing.Image image;

        public DesktopMenuItem()
        {
            // A handler added for the routed Click event also receives clicks bubbling up from
            // child items; OnChildClick filters them.
            this.AddHandler(ClickEvent, new RoutedEventHandler(this.OnChildClick));
        }

        public DesktopMenuItem(string text) : this()
        {
            this.Text = text;
        }

        public string Text {
            get { return Convert.ToString(this.Header); }
            set { this.Header = value; }
        }

        public bool Enabled {
            get { return this.IsEnabled; }
            set { this.IsEnabled = value; }
        }

        public bool Visible {
            get { return this.Visibility == Visibility.Visible; }
            // Hiding uses Collapsed, so a hidden item takes no space in the menu.
            set { this.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool Checked {
            get { return this.IsChecked; }
            set { this.IsChecked = value; }
        }

        public bool CheckOnClick {
            get { return this.IsCheckable; }
            set { this.IsCheckable = value; }
        }

        public string ToolTipText {
            // The text is stored through MenuItemAvailability so it can be combined with a
            // disabled reason; no description reads as an empty string.
            get { return MenuItemAvailability.GetDescription(this) ?? ""; }
            set { MenuItemAvailability.SetDescription(this, value); }
        }

        public ItemCollection DropDownItems {
            get { return this.Items; }
        }

        public System.Drawing.Image Image {
            get { return this.image; }
            set
            {
                this.image = value;
                // The WPF icon is a 16x16 image built from the System.Drawing image; the original
                // is kept so Dispose can release it.
                this.Icon = value == null
                    ? null
                    : new System.Windows.Controls.Image {
                        Source = WpfImageSourceService.Create(value),
                        Width = 16,
                        Height = 16
                    };
            }
        }

        public event EventHandler<DesktopMenuItemEventArgs> DropDownItemClicked;

        private void OnChildClick(object sender, RoutedEventArgs e)
        {
            DesktopMenuItem item = e.OriginalSource as DesktopMenuItem;
            // Only descendant DesktopMenuItems count. The item's own click is excluded, and clicks
            // from plain MenuItems are ignored.
            if (item != null && item != this) {
                this.DropDownItemClicked?.Invoke(this, new DesktopMenuItemEventArgs(item));
            }
        }

        /// <summary>
        /// Does nothing when the item is disabled. The check state is toggled here because raising
        /// ClickEvent directly does not toggle it; the raised Click then bubbles to parents'
        /// DropDownItemClicked.
        /// </summary>
        public void PerformClick()
        {
            if (!this.IsEnabled) {
                return;
            }
            if (this.IsCheckable) {
                this.IsChecked = !this.IsChecked;
            }
            this.RaiseEvent(new RoutedEventArgs(ClickEvent, this));
        }

        public void Dispose()
        {
            this.Items.Clear();
            this.image?.Dispose();
            this.image = null;
        }
    }

    public sealed class DesktopMenuItemEventArgs : EventArgs
    {
        public DesktopMenuItemEventArgs(DesktopMenuItem item)
        {
            this.ClickedItem = item;
        }

        public DesktopMenuItem ClickedItem { get; }
    }

    public sealed class DesktopContextMenu : ContextMenu
    {
        public event System.ComponentModel.CancelEventHandler Opening;

        public void OpenAtPointer()
        {
            var args = new System.ComponentModel.CancelEventArgs();
            // A handler can set Cancel to keep the menu closed.
            this.Opening?.Invoke(this, args);
            if (args.Cancel) {
                return;
            }
            this.Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint;
            this.IsOpen = true;
        }

        public void Close()
        {
            this.IsOpen = false;
        }
    }
}
