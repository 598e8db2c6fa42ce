/*
 * Holds the nested helper types and the static, shared resources of the drawing-processing window,
 * split out from its other partial parts. The resources are the text providers, the brushes and
 * the shape for default variants, for modified cells and for the states of component-number sync,
 * plus a registered dependency property for the search result. DrawingSearchCell names one grid
 * cell by the identity of its row item and its column, so it can serve as a key even when the row
 * type overrides its own equality.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ralroto.Forms.Main;
using ralroto.Models.ComponentNumbers;
using ralroto.Models.Tables;
using ralroto.Services.ComponentNumbers;
using ralroto.Services.Drawings;
using ralroto.Services.Localization;
using ralroto.Services.SolidWorks;
using ralroto.Services.Tables;
using MessageBox = System.Windows.MessageBox;

// ReSharper disable SetItemCalledOnItemLoad

namespace ralroto.Forms.Drawings
{
    /// <summary>
    /// Form inside frame drawing processing
    /// </summary>
    public partial class DrawingProcessingWindow
    {
        /// <summary>
        /// Wraps a native window handle so it can be given wherever a Windows Forms IWin32Window
        /// owner is expected.
        /// </summary>
        private sealed class WindowHandle : System.Windows.Forms.IWin32Window
        {
            public WindowHandle(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; private set; }
        }

        /// <summary>
        /// Pairs a grid column with a string id, keeping the two together as one unchanging entry.
        /// </summary>
        private sealed class SystemTableColumn
        {
            public SystemTableColumn(DataGridColumn column, string id)
            {
                Column = column;
                Id = id;
            }

            public DataGridColumn Column { get; private set; }

            public string Id { get; private set; }
        }

        private static readonly ResourceTextProvider TextProvider = new ResourceTextProvider(
            "ralroto.Forms.Drawings.DrawingProcessingWindow");
        /// <summary>
        /// The path markup has coordinates between about 1 and 15, so it fits a 16-unit square. It
        /// is built once and shared by every window.
        /// </summary>
        private static readonly Geometry DefaultVariantIcon = CreateFrozenGeometry(
            "M8,1.2 L9.7,6.05 L14.85,6.18 L10.76,9.3 L12.23,14.22 L8,11.3 L3.77,14.22 L5.24,9.3 L1.15,6.18 L6.3,6.05 Z");
        /// <summary>
        /// Brushes are built from System.Drawing colours and stored as static fields, so all window
        /// instances share one instance of each.
        /// </summary>
        private static readonly Brush DefaultVariantBrush = CreateFrozenBrush(System.Drawing.Color.FromArgb(245, 158, 11));
        private static readonly Brush ModifiedCellBrush = CreateFrozenBrush(System.Drawing.Color.FromArgb(220, 252, 231));
        /// <summary>
        /// Only three sync states have a corner brush, and states not listed have no entry here.
        /// </summary>
        private static readonly Dictionary<ComponentNumberSyncState, Brush> NumberCornerBrushes =
            new Dictionary<ComponentNumberSyncState, Brush>
            {
                {
                    ComponentNumberSyncState.Registered,
                    CreateFrozenBrush(ComponentNumberSyncColors.Registered)
                },
                {
                    ComponentNumberSyncState.Unbound,
                    CreateFrozenBrush(ComponentNumberSyncColors.Unbound)
                },
                {
                    ComponentNumberSyncState.Conflict,
                    CreateFrozenBrush(ComponentNumberSyncColors.Conflict)
                }
            };
        private static readonly ResourceTextProvider MainFormTextProvider = new ResourceTextProvider(
            "ralroto.Forms.Main.MainForm");
        private static readonly TimeSpan FillScrollInterval = TimeSpan.FromMilliseconds(80);
        /// <summary>
        /// No metadata is given, so the value defaults to null and the property has no change
        /// callback. The owner type is the window.
        /// </summary>
        internal static readonly DependencyProperty SearchResultProperty =
            DependencyProperty.Register(
                nameof(SearchResult),
                typeof(TableSearchResult<DrawingSearchCell>),
                typeof(DrawingProcessingWindow));
        private static readonly Brush SearchMatchBrush = CreateSearchMatchBrush();

    }

    /// <summary>
    /// Equality compares item and column by reference, not by their own Equals overrides. Two cells
    /// match only when they hold the same row object and the same column object.
    /// </summary>
    internal struct DrawingSearchCell : IEquatable<DrawingSearchCell>
    {
        public DrawingSearchCell(
            DrawingProcessingTableItem item,
            DataGridColumn column)
        {
            Item = item;
            Column = column;
        }

        public DrawingProcessingTableItem Item { get; }

        public DataGridColumn Column { get; }

        public bool Equals(DrawingSearchCell other)
        {
            return ReferenceEquals(Item, other.Item)
                   && ReferenceEquals(Column, other.Column);
        }

        public override bool Equals(object obj)
        {
            // A boxed DrawingSearchCell compares by the same reference rule. Any other object, and
            // null, is unequal.
            return obj is DrawingSearchCell && Equals((DrawingSearchCell)obj);
        }

        public override int GetHashCode()
        {
            // RuntimeHelpers.GetHashCode gives the identity hash and ignores overrides, which
            // matches the ReferenceEquals test in Equals. A null member gives 0, so a default cell
            // hashes to 0.
            return (RuntimeHelpers.GetHashCode(Item) * 31)
                   + RuntimeHelpers.GetHashCode(Column);
        }
    }
}
