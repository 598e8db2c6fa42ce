/*
 * Registers a Replace popup item on the assembly context menu for each of two selection types,
 * components and faces. It also removes exactly those registrations again. Add records each type
 * that SOLIDWORKS accepted. Remove walks that record with the same item name, hint and method
 * names, so each removal call matches the call that added the item, and then clears the record.
 * Add must run before Remove, or Remove has nothing to undo.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn.StandardProducts
{
    /// <summary>
    /// Adds the Replace command to the assembly context menu of a selected
    /// component or face.
    /// </summary>
    internal sealed class ComponentContextMenu
    {
        public const string CallbackName = "ReplaceStandardProduct";
        public const string EnableMethodName = "CanReplaceStandardProduct";

        public const int MenuItemEnabled = 1;
        public const int MenuItemHidden = 4;

        /// <summary>
        /// swSelectType_e.swSelCOMPONENTS.
        /// </summary>
        private const int SelectionTypeComponents = 20;

        /// <summary>
        /// swSelectType_e.swSelFACES.
        /// </summary>
        private const int SelectionTypeFaces = 2;
        /// <summary>
        /// Each entry gets its own popup registration in Add, in this order.
        /// </summary>
        private static readonly int[] SelectionTypes = new int[]
        {
            SelectionTypeComponents,
            SelectionTypeFaces
        };

        private readonly SldWorks _application;
        /// <summary>
        /// Passed unchanged to both the add and the remove call.
        /// </summary>
        private readonly int _cookie;
        /// <summary>
        /// Holds only the types SOLIDWORKS accepted, so Remove never tries to remove a registration
        /// that was rejected.
        /// </summary>
        private readonly List<int> _addedSelectionTypes = new List<int>();
        /// <summary>
        /// Item name and hint are captured in Add. Remove then passes the same strings even if the
        /// localized text changed in between.
        /// </summary>
        private string _itemName = "";
        private string _hint = "";

        public ComponentContextMenu(SldWorks application, int cookie)
        {
            _application = application ?? throw new ArgumentNullException("application");
            _cookie = cookie;
        }

        public void Add()
        {
            _itemName = StandardProductReplaceTexts.MenuItem;
            _hint = StandardProductReplaceTexts.MenuHint;

            foreach (int type in SelectionTypes)
            {
                bool added = _application.AddMenuPopupItem2(
                    (int)swDocumentTypes_e.swDocASSEMBLY,
                    _cookie,
                    type,
                    _itemName,
                    CallbackName,
                    EnableMethodName,
                    _hint,
                    "");
                // A rejected type is logged and skipped, and the other type is still tried.
                if (added)
                {
                    _addedSelectionTypes.Add(type);
                    continue;
                }
                AddInDiagnosticsLog.WriteWarning(
                    "COMPMENU-002",
                    "SOLIDWORKS rejected the Replace popup item for selection type " + type + ".");
            }
        }

        public void Remove()
        {
            foreach (int type in _addedSelectionTypes)
            {
                // A COM failure for one type is logged, and the loop goes on to the next type.
                try
                {
                    _application.RemoveMenuPopupItem2(
                        (int)swDocumentTypes_e.swDocASSEMBLY,
                        _cookie,
                        type,
                        _itemName,
                        CallbackName,
                        EnableMethodName,
                        _hint,
                        "");
                }
                catch (COMException error)
                {
                    AddInDiagnosticsLog.WriteWarning(
                        "COMPMENU-001",
                        "The Replace popup item was not removed: " + error.Message);
                }
            }
            // Cleared even when some removals failed, so a second Remove call does nothing.
            _addedSelectionTypes.Clear();
        }
    }
}
