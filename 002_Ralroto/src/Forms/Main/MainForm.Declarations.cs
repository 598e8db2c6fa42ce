/*
 * Holds shared static state for MainForm's partial class files: two resource managers, two time
 * spans, and enums that select a formula scope, an open-file scope and how ribbon buttons are
 * displayed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Threading;
using Microsoft.VisualBasic;
using ralroto.Forms.Common;
using ralroto.Forms.Drawings;
using ralroto.Forms.Settings;
using ralroto.Models.Export;
using ralroto.Models.Materials;
using ralroto.Models.Tables;
using ralroto.Services.Windows;
using ralroto.Services.Export;
using ralroto.Services.Files;
using ralroto.Services.Localization;
using ralroto.Services.Materials;
using ralroto.Services.Tables;

namespace ralroto.Forms.Main
{
    public partial class MainForm : DesktopWindow
    {
        private static readonly ComponentResourceManager MainMenuResources = new ComponentResourceManager(typeof(MainForm));
        private static readonly TimeSpan StartupUpdateWaitLimit = TimeSpan.FromSeconds(3d);
        private static readonly TimeSpan BusyRecheckInterval = TimeSpan.FromSeconds(1d);
        /// <summary>
        /// Reads resources registered under DrawingProcessingWindow, not MainForm, so preview
        /// strings come from that window's resource set.
        /// </summary>
        private static readonly ComponentResourceManager PreviewResources = new ComponentResourceManager(typeof(DrawingProcessingWindow));

        private enum CellFormulaScope
        {
            /// <summary>
            /// Cancel is the zero value, so a default or uninitialized CellFormulaScope means
            /// Cancel.
            /// </summary>
            Cancel = 0,
            SelectedItems = 1,
            Column = 2,
        }

        private enum OpenFileScope
        {
            /// <summary>
            /// Row is the zero value and thus the default scope.
            /// </summary>
            Row = 0,
            Selected = 1,
            All = 2,
        }

        public enum RibbonButtonDisplay
        {
            ImageAndText = 0,
            ImageOnly = 1,
        }
    }
}
