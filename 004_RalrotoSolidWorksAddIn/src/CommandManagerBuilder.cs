using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace Ralroto.SolidWorksAddIn
{
    /// <summary>
    /// Builds the RALROTO command group (menu and toolbar) and one command tab per document type.
    /// The definitions follow the icon order of AddInIconService, so each command's index is also
    /// its cell in the icon strip.
    /// </summary>
    internal sealed class CommandManagerBuilder
    {
        /// <summary>
        /// RemoveCommands removes the group by this id, so both must use the same value.
        /// </summary>
        private const int CommandGroupId = 1;
        /// <summary>
        /// Also the title of every tab, by which old tabs are found and removed.
        /// </summary>
        private const string GroupTitle = "RALROTO";
        /// <summary>
        /// Item options: shown in the menu (1) and on the toolbar (2); tab buttons show their text
        /// below the icon (2).
        /// </summary>
        private const int MenuAndToolbarItem = 3;
        private const int TextBelowButton = 2;

        private static readonly swDocumentTypes_e[] AllDocuments =
        {
            swDocumentTypes_e.swDocPART, swDocumentTypes_e.swDocASSEMBLY, swDocumentTypes_e.swDocDRAWING
        };
        private static readonly swDocumentTypes_e[] Models = { swDocumentTypes_e.swDocPART, swDocumentTypes_e.swDocASSEMBLY };
        private static readonly swDocumentTypes_e[] Parts = { swDocumentTypes_e.swDocPART };
        private static readonly swDocumentTypes_e[] Assemblies = { swDocumentTypes_e.swDocASSEMBLY };
        private static readonly swDocumentTypes_e[] Drawings = { swDocumentTypes_e.swDocDRAWING };

        private readonly CommandManager _commandManager;
        /// <summary>
        /// The list position is both the icon cell and the image index given to AddCommandItem2.
        /// </summary>
        private readonly List<AddInCommandDefinition> _definitions = CreateDefinitions();

        public CommandManagerBuilder(CommandManager commandManager)
        {
            _commandManager = commandManager ?? throw new ArgumentNullException(nameof(commandManager));
        }

        /// <summary>
        /// Returns false when the group is refused or not activated; the tabs are then not built.
        /// </summary>
        public bool AddCommands()
        {
            // The icon strips are sized to the number of definitions.
            AddInIconPaths icons = AddInIconService.EnsureIcons(_definitions.Count);
            int errors = 0;
            // -1 leaves the position to SOLIDWORKS. true ignores a group layout kept from an
            // earlier load, so added or reordered commands show. errors receives the failure code.
            CommandGroup group = _commandManager.CreateCommandGroup2(
                CommandGroupId, GroupTitle, AddInIdentity.Title, AddInIdentity.Description, -1, true, ref errors);
            if (group == null)
            {
                AddInDiagnosticsLog.WriteError("CMDMGR-001", "The command group was not created, error " + errors + ".");
                return false;
            }

            // The icon lists are set before the items that index into them.
            group.MainIconList = icons.MainIcons;
            group.IconList = icons.CommandIcons;
            int[] itemIndexes = new int[_definitions.Count];
            for (int index = 0; index < _definitions.Count; index++)
            {
                AddInCommandDefinition definition = _definitions[index];
                // The name also serves as the tooltip. The callback and enable names are looked up
                // as methods on the add-in object, so renaming such a method breaks its command.
                // The return value is an item index, not a command ID.
                itemIndexes[index] = group.AddCommandItem2(
                    definition.GetLocalizedName(), -1, definition.GetLocalizedHint(), definition.GetLocalizedName(),
                    index, definition.CallbackName, definition.EnableMethodName, definition.CommandId, MenuAndToolbarItem);
            }

            group.HasToolbar = true;
            group.HasMenu = true;
            // Command IDs exist only after activation, which is why the tabs are built afterwards.
            if (!group.Activate())
            {
                AddInDiagnosticsLog.WriteError("CMDMGR-002", "The command group was not activated.");
                return false;
            }

            foreach (swDocumentTypes_e documentType in AllDocuments)
            {
                AddTab(group, itemIndexes, documentType);
            }

            return true;
        }

        public void RemoveCommands()
        {
            foreach (swDocumentTypes_e documentType in AllDocuments)
            {
                // Tabs are keyed by document type and title.
                CommandTab tab = _commandManager.GetCommandTab((int)documentType, GroupTitle);
                if (tab != null)
                {
                    _commandManager.RemoveCommandTab(tab);
                }
            }

            // The group goes after its tabs.
            _commandManager.RemoveCommandGroup(CommandGroupId);
        }

        /// <summary>
        /// A tab left from an earlier session is replaced. Each block of commands shown in the
        /// document type gets its own box on the tab.
        /// </summary>
        private void AddTab(CommandGroup group, int[] itemIndexes, swDocumentTypes_e documentType)
        {
            CommandTab tab = _commandManager.GetCommandTab((int)documentType, GroupTitle);
            if (tab != null)
            {
                _commandManager.RemoveCommandTab(tab);
            }

            tab = _commandManager.AddCommandTab((int)documentType, GroupTitle);
            if (tab == null)
            {
                return;
            }

            // Blocks keep the order of their first use. For a drawing this gives boxes for block 0
            // (0, 1, 13), 1 (2, 3), 2 (4, 14, 17), 6 (11, 12) and 7 (15, 16). Blocks 3 to 5 have
            // no drawing commands, so they get no box.
            foreach (int block in _definitions.Select(definition => definition.Block).Distinct())
            {
                List<int> commandIds = new List<int>();
                for (int index = 0; index < _definitions.Count; index++)
                {
                    if (_definitions[index].Block == block && _definitions[index].IsShownInDocumentType(documentType))
                    {
                        commandIds.Add(group.get_CommandID(itemIndexes[index]));
                    }
                }

                if (commandIds.Count > 0)
                {
                    CommandTabBox box = tab.AddCommandTabBox();
                    // One text-below option per command; both arrays must have the same length.
                    box.AddCommands(commandIds.ToArray(), Enumerable.Repeat(TextBelowButton, commandIds.Count).ToArray());
                }
            }
        }

        private static List<AddInCommandDefinition> CreateDefinitions()
        {
            return new List<AddInCommandDefinition>
            {
                new AddInCommandDefinition(0, "RALROTO", "Open the RALROTO application", "OpenApplication", "CanOpenApplication", AllDocuments, 0),
                new AddInCommandDefinition(1, "Share screenshot", "Send a screenshot of SOLIDWORKS to RALROTO", "SendScreenshot", "CanSendScreenshot", AllDocuments, 0),
                new AddInCommandDefinition(2, "Center rectangle", "Draw a center rectangle with centerlines", "CreateCenterRectangle", "CanCreateRectangle", AllDocuments, 1),
                new AddInCommandDefinition(3, "Corner rectangle", "Draw a corner rectangle with centerlines", "CreateCornerRectangle", "CanCreateRectangle", AllDocuments, 1),
                new AddInCommandDefinition(4, "Cut map", "Place the weldment cut list bodies on the drawing", "CreateCutMap", "CanCreateCutMap", Drawings, 2),
                new AddInCommandDefinition(5, "Origin mates", "Mate the selected components to the assembly origin planes", "CreateOriginMates", "CanCreateOriginMates", Assemblies, 3),
                new AddInCommandDefinition(6, "Component mates", "Mate the planes of the selected components to each other", "CreateComponentMates", "CanCreateComponentMates", Assemblies, 3),
                new AddInCommandDefinition(7, "Thread", "Model a thread on the selected edge or face", "CreateThread", "CanCreateThread", Parts, 4),
                new AddInCommandDefinition(8, "Organize tree", "Sort the assembly tree", "OrganizeTree", "CanOrganizeTree", Assemblies, 5),
                new AddInCommandDefinition(9, "Organize project", "Move the project files into folders", "OrganizeProject", "CanOrganizeProject", Assemblies, 5),
                new AddInCommandDefinition(10, "Pack to ZIP", "Pack the document with its references into a ZIP archive", "PackToZip", "CanPackToZip", Models, 5),
                new AddInCommandDefinition(11, "Surface finish", "Place surface finish symbols", "ShowSurfaceFinish", "CanShowSurfaceFinish", Drawings, 6),
                new AddInCommandDefinition(12, "Geometric tolerance", "Place geometric tolerances", "ShowGeometricTolerance", "CanShowGeometricTolerance", Drawings, 6),
                new AddInCommandDefinition(13, "Standard products", "Open the standard products catalogue", "ShowStandardProducts", "CanShowStandardProducts", AllDocuments, 0),
                new AddInCommandDefinition(14, "Part views", "Place views of the assembly parts", "CreatePartViews", "CanCreatePartViews", Drawings, 2),
                new AddInCommandDefinition(15, "BOM images", "Put part pictures into the BOM", "UpdateBomImages", "CanUpdateBomImages", Drawings, 7),
                new AddInCommandDefinition(16, "Delete BOM images", "Remove the part pictures from the BOM", "DeleteBomImages", "CanDeleteBomImages", Drawings, 7),
                new AddInCommandDefinition(17, "Line chain", "Select the chain of lines joined to the selected line", "SelectLineChain", "CanSelectLineChain", Drawings, 2)
            };
        }
    }
}
