/*
 * Turns a press, a drag past the system's minimum distance and a drop on the same list box into
 * one call of the move action, passing the dragged index and the target index. The constructor
 * wires four list box events. Mouse down records the start point and the pressed item. Mouse move
 * starts a drag that carries that index under a private data format. Drag over accepts only that
 * format. Drop works out the target index and calls move only when it differs from the source.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ralroto.Forms.Common
{
    /// <summary>
    /// Lets the user reorder a list box by dragging an item; the move itself is left to the caller,
    /// which gets the old and the new index.
    /// </summary>
    public sealed class ListBoxDragReorder
    {
        private const string DataFormat = "ralroto.ListBoxDragReorder.Index";
        private readonly ListBox listBox;
        private readonly Orientation orientation;
        private readonly Action<int, int> move;
        private Point startPoint;
        /// <summary>
        /// -1 means nothing is pending: no item was pressed, or the drag has already started.
        /// </summary>
        private int dragIndex = -1;

        public ListBoxDragReorder(ListBox listBox, Orientation orientation, Action<int, int> move)
        {
            this.listBox = listBox ?? throw new ArgumentNullException(nameof(listBox));
            this.orientation = orientation;
            this.move = move ?? throw new ArgumentNullException(nameof(move));
            listBox.AllowDrop = true;
            listBox.PreviewMouseLeftButtonDown += OnMouseDown;
            listBox.PreviewMouseMove += OnMouseMove;
            listBox.DragOver += OnDragOver;
            listBox.Drop += OnDrop;
        }

        private void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(listBox);
            // A press outside any item gives -1, so no drag can start from it.
            dragIndex = GetIndex(e.OriginalSource as DependencyObject);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (dragIndex < 0 || e.LeftButton != MouseButtonState.Pressed)
                return;

            Vector offset = e.GetPosition(listBox) - startPoint;
            if (Math.Abs(offset.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(offset.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            // The pending index is cleared before DoDragDrop, which blocks until the drop ends, so
            // mouse moves during the drag do not start a second one.
            int index = dragIndex;
            dragIndex = -1;
            DragDrop.DoDragDrop(listBox, new DataObject(DataFormat, index), DragDropEffects.Move);
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Only data in this helper's own format gets a move effect. Marking the event handled
            // keeps the effect chosen here.
            e.Effects = e.Data.GetDataPresent(DataFormat) ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        }

        private void OnDrop(object sender, DragEventArgs e)
        {
            if (!e.Data.GetDataPresent(DataFormat))
                return;

            int fromIndex = (int)e.Data.GetData(DataFormat);
            int toIndex = GetDropIndex(e);
            e.Handled = true;
            // Dropping an item back onto its own place makes no call.
            if (fromIndex != toIndex)
                move(fromIndex, toIndex);
        }

        /// <summary>
        /// The item under the pointer; past the middle of the item the next one's place is taken.
        /// Below the last item the drop goes to the end.
        /// </summary>
        private int GetDropIndex(DragEventArgs e)
        {
            int lastIndex = listBox.Items.Count - 1;
            ListBoxItem item = FindItem(e.OriginalSource as DependencyObject);
            if (item == null)
                return lastIndex;

            int index = listBox.ItemContainerGenerator.IndexFromContainer(item);
            Point position = e.GetPosition(item);
            bool pastMiddle = orientation == Orientation.Vertical
                ? position.Y > item.ActualHeight / 2
                : position.X > item.ActualWidth / 2;
            int fromIndex = (int)e.Data.GetData(DataFormat);
            // Example: dragging item 4 onto the upper half of item 1 gives 1, and onto its lower
            // half gives 2. Dragging item 1 onto the upper half of item 4 gives 3, and onto its
            // lower half gives 4, so the item lands next to the one it was dropped on.
            if (pastMiddle && index < fromIndex)
                index++;
            else if (!pastMiddle && index > fromIndex)
                index--;
            return Math.Max(0, Math.Min(lastIndex, index));
        }

        private int GetIndex(DependencyObject source)
        {
            ListBoxItem item = FindItem(source);
            return item == null ? -1 : listBox.ItemContainerGenerator.IndexFromContainer(item);
        }

        private static ListBoxItem FindItem(DependencyObject source)
        {
            // Walks up from the hit element to its ListBoxItem, or to null when none encloses it.
            // Content elements such as text runs are not visuals, so the logical tree is used to
            // leave them.
            while (source != null && !(source is ListBoxItem))
                source = source is Visual ? VisualTreeHelper.GetParent(source) : LogicalTreeHelper.GetParent(source);
            return (ListBoxItem)source;
        }
    }
}
