/*
 * COM-visible add-in object that SOLIDWORKS connects to. ConnectToSW registers this object for
 * callbacks, builds every command object and adds the command UI through CommandManagerBuilder,
 * then starts the BOM image watcher and the component context menu. The public action methods and
 * their Can counterparts are the targets the UI calls back into. Each Can method returns
 * DisabledState, EnabledState or HiddenState, depending on whether its command object exists and,
 * for most, whether it reports itself available. Most actions first stop both rectangle commands,
 * so a running rectangle mode never overlaps another tool. DisconnectFromSW removes the UI and in
 * every case disposes or drops the command objects and clears the shared owner-window reference.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Ralroto.SolidWorksAddIn.BomPreview;
using Ralroto.SolidWorksAddIn.GeometricTolerance;
using Ralroto.SolidWorksAddIn.LineChain;
using Ralroto.SolidWorksAddIn.PartViews;
using Ralroto.SolidWorksAddIn.ProjectOrganizer;
using Ralroto.SolidWorksAddIn.ProjectPackaging;
using Ralroto.SolidWorksAddIn.Sharing;
using Ralroto.SolidWorksAddIn.StandardProducts;
using Ralroto.SolidWorksAddIn.SurfaceFinish;
using Ralroto.SolidWorksAddIn.Threads;
using Ralroto.SolidWorksAddIn.TreeOrganizer;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;

namespace Ralroto.SolidWorksAddIn
{
    [ComVisible(true)]
    [ProgId("RALROTO.SolidWorksAddIn")]
    [Guid("0EA0F28B-2C84-4DA8-B8B3-0C7BCAAC2F70")]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public sealed class RalrotoSolidWorksAddIn : SwAddin
    {
        /// <summary>
        /// Enable-state values returned by the Can methods; only CanReplaceStandardProduct uses
        /// HiddenState.
        /// </summary>
        private const int DisabledState = 0;
        private const int EnabledState = 1;
        private const int HiddenState = 4;
        /// <summary>
        /// Command identifiers handed to the two NativeRectangleCommand instances, one per
        /// rectangle style.
        /// </summary>
        private const int CenterRectangleCommandId = 2794;
        private const int CornerRectangleCommandId = 79;

        private NativeRectangleCommand _centerRectangleCommand;
        private NativeRectangleCommand _cornerRectangleCommand;
        private CutMapCommand _cutMapCommand;
        private PartViewCommand _partViewCommand;
        private OriginPlaneMateCommand _originPlaneMateCommand;
        private ComponentPlaneMateCommand _componentPlaneMateCommand;
        private ThreadCommand _threadCommand;
        private AssemblyTreeOrganizeCommand _treeOrganizeCommand;
        private ProjectOrganizeCommand _projectOrganizeCommand;
        private ProjectPackageCommand _projectPackageCommand;
        /// <summary>
        /// The catalog command is also handed to the replace command, and the main-window command
        /// to the screenshot command, so each of those pairs shares one object.
        /// </summary>
        private HostApplicationCommand _openApplicationCommand;
        private HostApplicationCommand _standardProductsCommand;
        private StandardProductReplaceCommand _standardProductReplaceCommand;
        private ComponentContextMenu _componentContextMenu;
        private SurfaceFinishCommand _surfaceFinishCommand;
        private GeometricToleranceCommand _geometricToleranceCommand;
        private BomPreviewCommand _bomPreviewCommand;
        private BomPreviewWatcher _bomPreviewWatcher;
        private LineChainCommand _lineChainCommand;
        private ScreenshotShareCommand _screenshotShareCommand;
        private CommandManagerBuilder _commandManagerBuilder;
        /// <summary>
        /// Set in ConnectToSW and cleared in DisconnectFromSW; every command object is built around
        /// this reference.
        /// </summary>
        private SldWorks _application;

        /// <summary>
        /// Returns false when callback registration fails, when the command UI cannot be added, or
        /// when anything in this method or SetUserInterface throws.
        /// </summary>
        public bool ConnectToSW(object thisSolidWorks, int cookie)
        {
            try
            {
                // The application is stored for the owner-window helper before anything else, so
                // windows opened later by commands can find the main frame.
                _application = (SldWorks)thisSolidWorks;
                SolidWorksOwnerWindow.SetApplication(_application);

                // Registers this object as the callback target for the given cookie; without it
                // the command callbacks cannot reach this class, so the connection stops here.
                if (!_application.SetAddinCallbackInfo2(0, this, cookie))
                {
                    AddInDiagnosticsLog.WriteError("TSFPADDIN-002", "SOLIDWORKS rejected the add-in callback registration.");
                    return false;
                }

                return SetUserInterface(cookie);
            }
            catch (Exception exception)
            {
                // If the cast above failed, _application is still null, so ShowConnectionError
                // only logs and shows no message.
                ShowConnectionError(exception);
                return false;
            }
        }

        public bool DisconnectFromSW()
        {
            try
            {
                // Any running rectangle command is stopped before its UI is removed.
                StopCommands();

                // Still null when the connection failed before the builder was created.
                if (_commandManagerBuilder != null)
                {
                    _commandManagerBuilder.RemoveCommands();
                }

                if (_componentContextMenu != null)
                {
                    _componentContextMenu.Remove();
                }

                return true;
            }
            finally
            {
                // Runs even if removing the UI throws: the objects are still disposed and the
                // references cleared, and that exception then propagates instead of the true
                // result.
                DisposeCommands();
                _commandManagerBuilder = null;
                _componentContextMenu = null;
                // Clearing the shared reference makes SolidWorksOwnerWindow.Get return null from
                // now on.
                SolidWorksOwnerWindow.ClearApplication();
                _application = null;
            }
        }

        /// <summary>
        /// Returns false only when AddCommands reports failure; exceptions, for example from
        /// GetCommandManager, reach the catch in ConnectToSW.
        /// </summary>
        private bool SetUserInterface(int cookie)
        {
            // Command objects are created before the UI is added, so the Can methods find them as
            // soon as the commands exist in the UI.
            SetCommands();

            CommandManager commandManager = _application.GetCommandManager(cookie);
            _commandManagerBuilder = new CommandManagerBuilder(commandManager);

            bool commandsAdded = _commandManagerBuilder.AddCommands();
            // A failure to add commands fails the whole connection, and the watcher and context
            // menu are then not started.
            if (!commandsAdded)
            {
                AddInDiagnosticsLog.WriteError("TSFPADDIN-003", "RALROTO commands were not added to the SOLIDWORKS user interface.");
                return false;
            }

            // Watcher and context menu failures are only logged inside their helpers, so they
            // never turn a successful command setup into a failed connection.
            StartBomPreviewWatcher();
            AddComponentContextMenu(cookie);
            AddInDiagnosticsLog.WriteInfo("RALROTO Add-in connected to SOLIDWORKS.");
            return true;
        }

        private void StartBomPreviewWatcher()
        {
            try
            {
                // _bomPreviewWatcher is always built by SetCommands before this runs.
                _bomPreviewWatcher.Start();
            }
            catch (Exception exception)
            {
                AddInDiagnosticsLog.WriteError("TSFPADDIN-004", "BOM image tracking was not started. " + exception);
            }
        }

        private void AddComponentContextMenu(int cookie)
        {
            try
            {
                // If the constructor throws, _componentContextMenu stays null and DisconnectFromSW
                // skips Remove.
                _componentContextMenu = new ComponentContextMenu(_application, cookie);
                _componentContextMenu.Add();
            }
            catch (Exception exception)
            {
                AddInDiagnosticsLog.WriteError("TSFPADDIN-005", "The component context menu was not added. " + exception);
            }
        }

        private void SetCommands()
        {
            // Both rectangle wrappers share the application and differ only in command identifier
            // and display label.
            _centerRectangleCommand = new NativeRectangleCommand(_application, CenterRectangleCommandId, "Center rectangle");
            _cornerRectangleCommand = new NativeRectangleCommand(_application, CornerRectangleCommandId, "Corner rectangle");
            _cutMapCommand = new CutMapCommand(_application);
            _partViewCommand = new PartViewCommand(_application);
            _originPlaneMateCommand = new OriginPlaneMateCommand(_application);
            _componentPlaneMateCommand = new ComponentPlaneMateCommand(_application);
            _threadCommand = new ThreadCommand(_application);
            _treeOrganizeCommand = new AssemblyTreeOrganizeCommand(_application);
            _projectOrganizeCommand = new ProjectOrganizeCommand(_application);
            _projectPackageCommand = new ProjectPackageCommand(_application);
            _openApplicationCommand = new HostApplicationCommand(_application, AddInHostApplication.MainWindowSignalName);
            _standardProductsCommand = new HostApplicationCommand(_application, AddInHostApplication.CatalogSignalName);
            // Built after _standardProductsCommand because it receives that instance; likewise,
            // the screenshot command below needs _openApplicationCommand.
            _standardProductReplaceCommand = new StandardProductReplaceCommand(_application, _standardProductsCommand);
            _surfaceFinishCommand = new SurfaceFinishCommand(_application);
            _geometricToleranceCommand = new GeometricToleranceCommand(_application);
            // One preview service is shared by the command and the watcher, so manual and tracked
            // image updates go through the same object.
            BomPreviewService bomPreviewService = new BomPreviewService(_application);
            _bomPreviewCommand = new BomPreviewCommand(_application, bomPreviewService);
            _bomPreviewWatcher = new BomPreviewWatcher(_application, bomPreviewService);
            _lineChainCommand = new LineChainCommand(_application);
            _screenshotShareCommand = new ScreenshotShareCommand(_application, _openApplicationCommand);
        }

        /// <summary>
        /// Unlike most actions, this does not stop the rectangle commands. With an assembly active
        /// it passes the active-assembly argument and signal name; otherwise it passes an empty
        /// argument and no signal name.
        /// </summary>
        public void OpenApplication()
        {
            if (_openApplicationCommand == null)
            {
                return;
            }

            // IActiveDoc2 is null when no document is open, and the type test then fails, so that
            // case takes the plain path below.
            if (_application.IActiveDoc2 is AssemblyDoc)
            {
                _openApplicationCommand.ShowWindow(
                    AddInHostApplication.ActiveAssemblyLaunchArgument,
                    AddInHostApplication.ActiveAssemblySignalName);
                return;
            }

            _openApplicationCommand.ShowWindow(string.Empty, null);
        }

        public int CanOpenApplication()
        {
            // Only checks that the command exists; there is no availability test.
            return _openApplicationCommand == null ? DisabledState : EnabledState;
        }

        public void SendScreenshot()
        {
            // Like SelectLineChain, this leaves a running rectangle command as it is.
            if (_screenshotShareCommand != null)
            {
                _screenshotShareCommand.SendScreenshot();
            }
        }

        public int CanSendScreenshot()
        {
            return _screenshotShareCommand == null ? DisabledState : EnabledState;
        }

        public void CreateCenterRectangle()
        {
            // Stops the corner command first, so only one rectangle mode runs at a time.
            StartCommand(_centerRectangleCommand, _cornerRectangleCommand);
        }

        public void CreateCornerRectangle()
        {
            StartCommand(_cornerRectangleCommand, _centerRectangleCommand);
        }

        public int CanCreateRectangle()
        {
            // Availability is read from the center rectangle command alone.
            if (_centerRectangleCommand == null || !_centerRectangleCommand.IsAvailable())
            {
                return DisabledState;
            }

            return EnabledState;
        }

        public void CreateCutMap()
        {
            // StopCommands runs before the null check, so rectangle modes end even when the cut
            // map command is missing.
            StopCommands();

            if (_cutMapCommand == null)
            {
                return;
            }

            _cutMapCommand.CreateViews();
        }

        public int CanCreateCutMap()
        {
            // This pattern repeats in the Can methods below: a missing object or a false
            // IsAvailable gives DisabledState, anything else EnabledState.
            if (_cutMapCommand == null || !_cutMapCommand.IsAvailable())
            {
                return DisabledState;
            }

            return EnabledState;
        }

        public void CreatePartViews()
        {
            StopCommands();

            if (_partViewCommand != null)
            {
                _partViewCommand.CreateViews();
            }
        }

        public int CanCreatePartViews()
        {
            if (_partViewCommand == null || !_partViewCommand.IsAvailable())
            {
                return DisabledState;
            }

            return EnabledState;
        }

        public void CreateOriginMates()
        {
            StopCommands();

            if (_originPlaneMateCommand == null)
            {
                return;
            }

            _originPlaneMateCommand.CreateOriginMates();
        }

        public int CanCreateOriginMates()
        {
            if (_originPlaneMateCommand == null || !_originPlaneMateCommand.IsAvailable())
            {
                return DisabledState;
            }

            return EnabledState;
        }

        public void CreateComponentMates()
        {
            StopCommands();

            if (_componentPlaneMateCommand == null)
            {
                return;
            }

            _componentPlaneMateCommand.CreateComponentMates();
        }

        public int CanCreateComponentMates()
        {
            if (_componentPlaneMateCommand == null || !_componentPlaneMateCommand.IsAvailable())
            {
                return DisabledState;
            }

            return EnabledState;
        }

        public void CreateThread()
        {
            StopCommands();

            if (_threadCommand == null)
            {
                return;
            }

            _threadCommand.CreateThread();
        }

        public int CanCreateThread()
        {
            if (_threadCommand == null || !_threadCommand.IsAvailable())
            {
                return DisabledState;
            }

            return EnabledState;
        }

        public void OrganizeTree()
        {
            StopCommands();

            if (_treeOrganizeCommand == null)
            {
                return;
            }

            _treeOrganizeCommand.OrganizeTree();
        }

        public int CanOrganizeTree()
        {
            if (_treeOrganizeCommand == null || !_treeOrganizeCommand.IsAvailable())
            {
                return DisabledState;
            }

            return EnabledState;
        }

        public void OrganizeProject()
        {
            StopCommands();

            if (_projectOrganizeCommand == null)
            {
                return;
            }

            _projectOrganizeCommand.OrganizeProject();
        }

        public int CanOrganizeProject()
        {
            if (_projectOrganizeCommand == null || !_projectOrganizeCommand.IsAvailable())
            {
                return DisabledState;
            }

            return EnabledState;
        }

        public void PackToZip()
        {
            StopCommands();

            if (_projectPackageCommand == null)
            {
                return;
            }

            _projectPackageCommand.CreatePackage();
        }

        public int CanPackToZip()
        {
            if (_projectPackageCommand == null || !_projectPackageCommand.IsAvailable())
            {
                return DisabledState;
            }

            return EnabledState;
        }

        public void ShowStandardProducts()
        {
            // Stops rectangle modes, then opens the catalog with its launch argument and no signal
            // name.
            StopCommands();

            if (_standardProductsCommand == null)
            {
                return;
            }

            _standardProductsCommand.ShowWindow(AddInHostApplication.CatalogLaunchArgument, null);
        }

        public int CanShowStandardProducts()
        {
            return _standardProductsCommand == null ? DisabledState : EnabledState;
        }

        public void ReplaceStandardProduct()
        {
            // Stops rectangle modes, then hands control to the replace command, which shares the
            // catalog command built in SetCommands.
            StopCommands();

            if (_standardProductReplaceCommand == null)
            {
                return;
            }

            _standardProductReplaceCommand.Run();
        }

        public int CanReplaceStandardProduct()
        {
            // Returns HiddenState rather than DisabledState, unlike every other Can method.
            if (_standardProductReplaceCommand == null || !_standardProductReplaceCommand.IsAvailable())
            {
                return HiddenState;
            }

            return EnabledState;
        }

        public void ShowSurfaceFinish()
        {
            StopCommands();

            if (_surfaceFinishCommand == null)
            {
                return;
            }

            _surfaceFinishCommand.ShowReference();
        }

        public int CanShowSurfaceFinish()
        {
            if (_surfaceFinishCommand == null || !_surfaceFinishCommand.IsAvailable())
            {
                return DisabledState;
            }

            return EnabledState;
        }

        public void ShowGeometricTolerance()
        {
            StopCommands();

            if (_geometricToleranceCommand == null)
            {
                return;
            }

            _geometricToleranceCommand.ShowReference();
        }

        public int CanShowGeometricTolerance()
        {
            if (_geometricToleranceCommand == null || !_geometricToleranceCommand.IsAvailable())
            {
                return DisabledState;
            }

            return EnabledState;
        }

        public void UpdateBomImages()
        {
            StopCommands();

            if (_bomPreviewCommand == null)
            {
                return;
            }

            _bomPreviewCommand.UpdateImages();
        }

        public int CanUpdateBomImages()
        {
            // Update and delete share _bomPreviewCommand and the same IsAvailable test.
            if (_bomPreviewCommand == null || !_bomPreviewCommand.IsAvailable())
            {
                return DisabledState;
            }

            return EnabledState;
        }

        public void DeleteBomImages()
        {
            StopCommands();

            if (_bomPreviewCommand == null)
            {
                return;
            }

            _bomPreviewCommand.DeleteImages();
        }

        public int CanDeleteBomImages()
        {
            if (_bomPreviewCommand == null || !_bomPreviewCommand.IsAvailable())
            {
                return DisabledState;
            }

            return EnabledState;
        }

        public void SelectLineChain()
        {
            // There is no StopCommands call here, so a rectangle mode that is already running
            // stays active while the chain is selected.
            if (_lineChainCommand != null)
            {
                _lineChainCommand.SelectChain();
            }
        }

        public int CanSelectLineChain()
        {
            if (_lineChainCommand == null || !_lineChainCommand.IsAvailable())
            {
                return DisabledState;
            }

            return EnabledState;
        }

        /// <summary>
        /// Stops otherCommand before starting command, so switching from one rectangle style to the
        /// other never leaves both active; null arguments are skipped.
        /// </summary>
        private static void StartCommand(NativeRectangleCommand command, NativeRectangleCommand otherCommand)
        {
            if (otherCommand != null)
            {
                otherCommand.Stop();
            }

            if (command != null)
            {
                command.Start();
            }
        }

        /// <summary>
        /// Only the two rectangle commands are stopped here; the other command objects have no stop
        /// call.
        /// </summary>
        private void StopCommands()
        {
            if (_centerRectangleCommand != null)
            {
                _centerRectangleCommand.Stop();
            }

            if (_cornerRectangleCommand != null)
            {
                _cornerRectangleCommand.Stop();
            }
        }

        /// <summary>
        /// Calls Dispose on the rectangle, surface finish, geometric tolerance, BOM watcher and
        /// screenshot objects, and only drops references to the rest. Every field ends as null, so
        /// a second call does nothing.
        /// </summary>
        private void DisposeCommands()
        {
            if (_centerRectangleCommand != null)
            {
                _centerRectangleCommand.Dispose();
                _centerRectangleCommand = null;
            }

            if (_cornerRectangleCommand != null)
            {
                _cornerRectangleCommand.Dispose();
                _cornerRectangleCommand = null;
            }

            _cutMapCommand = null;
            _partViewCommand = null;
            _originPlaneMateCommand = null;
            _componentPlaneMateCommand = null;
            _threadCommand = null;
            _treeOrganizeCommand = null;
            _projectOrganizeCommand = null;
            _projectPackageCommand = null;
            _openApplicationCommand = null;
            _standardProductsCommand = null;
            _standardProductReplaceCommand = null;

            if (_surfaceFinishCommand != null)
            {
                _surfaceFinishCommand.Dispose();
                _surfaceFinishCommand = null;
            }

            if (_geometricToleranceCommand != null)
            {
                _geometricToleranceCommand.Dispose();
                _geometricToleranceCommand = null;
            }

            DisposeBomPreviewCommands();

            _lineChainCommand = null;

            if (_screenshotShareCommand != null)
            {
                _screenshotShareCommand.Dispose();
                _screenshotShareCommand = null;
            }
        }

        /// <summary>
        /// The watcher is disposed, while the preview command and the service they share are only
        /// released.
        /// </summary>
        private void DisposeBomPreviewCommands()
        {
            if (_bomPreviewWatcher != null)
            {
                _bomPreviewWatcher.Dispose();
                _bomPreviewWatcher = null;
            }

            _bomPreviewCommand = null;
        }

        private void ShowConnectionError(Exception exception)
        {
            // The full exception text goes to the log; the user sees only its message.
            AddInDiagnosticsLog.WriteError("TSFPADDIN-001", exception.ToString());

            // No message box is shown when the application was never stored, for example when the
            // cast in ConnectToSW failed.
            if (_application == null)
            {
                return;
            }

            _application.SendMsgToUser2(
                "[TSFPADDIN-001] RALROTO Add-in could not be loaded. " + exception.Message,
                (int)swMessageBoxIcon_e.swMbStop,
                (int)swMessageBoxBtn_e.swMbOk);
        }
    }
}
