// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): a plain application object,
// so the add-in can start and its commands run. Command-manager and menu calls are accepted and kept,
// and messages to the user are kept, where a caller can read them. Parts and assemblies open as the
// stand-in documents of StandInDocuments.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SolidWorks.Interop.sldworks
{
    public sealed class StandInSldWorks : SldWorks
    {
        public StandInSldWorks()
        {
            Commands = new StandInCommandManager();
            MenuItems = new List<MenuItem>();
            Messages = new List<string>();
        }

        private readonly List<StandInModelDoc> _documents = new List<StandInModelDoc>();
        private readonly Queue<int> _buttons = new Queue<int>();
        private StandInModelDoc _activeDocument;

        /// <summary>
        /// Neither event is ever raised in this stub. OpenDoc6 and CloseAllDocuments change the
        /// active document silently, while SolidWorks raises ActiveDocChangeNotify when the active
        /// document changes and OnIdleNotify when it is idle.
        /// </summary>
        public event DSldWorksEvents_ActiveDocChangeNotifyEventHandler ActiveDocChangeNotify;
        public event DSldWorksEvents_OnIdleNotifyEventHandler OnIdleNotify;

        public object AddInCallbacks { get; private set; }
        public int Cookie { get; private set; }
        public StandInCommandManager Commands { get; }
        public List<MenuItem> MenuItems { get; }
        public List<string> Messages { get; }

        public ModelDoc2 ActiveDoc => _activeDocument;
        public ModelDoc2 IActiveDoc2 => _activeDocument;
        public bool Visible { get; set; }

        /// <summary>
        /// This only stores the callbacks object and the cookie; ModuleHandle is ignored. No menu
        /// or command callback is ever invoked through them here, unlike SolidWorks, which calls
        /// the named callback methods on that object.
        /// </summary>
        public bool SetAddinCallbackInfo2(int ModuleHandle, object AddInCallbacks, int Cookie)
        {
            this.AddInCallbacks = AddInCallbacks;
            this.Cookie = Cookie;
            return true;
        }

        /// <summary>
        /// The Cookie is ignored: every call returns the same command manager.
        /// </summary>
        public CommandManager GetCommandManager(int Cookie)
        {
            return Commands;
        }

        /// <summary>
        /// The item is only recorded in MenuItems and is always reported as added. No menu is
        /// shown, and Cookie and CustomNames are ignored.
        /// </summary>
        public bool AddMenuPopupItem2(int DocumentType, int Cookie, int SelectType, string Item, string CallbackFunction, string EnableMethod, string Hint, string CustomNames)
        {
            MenuItems.Add(new MenuItem(DocumentType, SelectType, Item, CallbackFunction, EnableMethod, Hint));
            return true;
        }

        public bool RemoveMenuPopupItem2(int DocumentType, int Cookie, int SelectType, string Item, string CallbackFunction, string EnableMethod, string Hint, string CustomNames)
        {
            return MenuItems.RemoveAll(item => item.DocumentType == DocumentType && item.SelectType == SelectType && item.Item == Item) > 0;
        }

        /// <summary>
        /// The message is kept; it returns the button pressed for it (swMessageBoxResult_e) with
        /// PressButton, or 0 when none was: nobody answered.
        /// </summary>
        public int SendMsgToUser2(string Message, int Icon, int Buttons)
        {
            // Icon and Buttons are ignored and no dialog appears, so a queued answer is returned
            // even when it is not one of the buttons offered.
            Messages.Add(Message);
            return _buttons.Count == 0 ? 0 : _buttons.Dequeue();
        }

        /// <summary>
        /// The user's press on the next message box.
        /// </summary>
        public void PressButton(int result)
        {
            _buttons.Enqueue(result);
        }

        /// <summary>
        /// Opens a saved part or assembly and makes it the active document; another file opens
        /// nothing (swFileLoadError_e 1, generic).
        /// </summary>
        public ModelDoc2 OpenDoc6(string FileName, int DocumentType, int Options, string Configuration, ref int Errors, ref int Warnings)
        {
            // DocumentType, Options and Configuration are ignored, and Warnings is left as passed.
            // Drawings do not open here, unlike in SolidWorks.
            StandInModelDoc document = Load(FileName);
            Errors = document == null ? 1 : 0;
            _activeDocument = document ?? _activeDocument;
            return document;
        }

        /// <summary>
        /// The open document of the file, or the file opened in the background.
        /// </summary>
        public StandInModelDoc Load(string path)
        {
            StandInModelDoc document = (StandInModelDoc)GetOpenDocumentByName(Path.GetFullPath(path));
            string extension = Path.GetExtension(path).ToUpperInvariant();
            if (document == null && File.Exists(path) && (extension == ".SLDPRT" || extension == ".SLDASM"))
            {
                document = extension == ".SLDPRT" ? new StandInPartDoc(this, path) : (StandInModelDoc)new StandInAssemblyDoc(this, path);
                _documents.Add(document);
            }

            return document;
        }

        /// <summary>
        /// Name and path pairs of the files the document's file lists, and of the files they list
        /// when traversed; null when it lists none.
        /// </summary>
        public object GetDocumentDependencies2(string Document, bool Traverse, bool Search, bool AddReadOnlyInfo)
        {
            // Search and AddReadOnlyInfo are ignored; references come only from
            // StandInModelDoc.ReadReferences.
            var paths = new List<string>();
            AddDependencies(Document, Traverse, paths);
            return paths.Count == 0 ? null : paths.SelectMany(path => new object[] { Path.GetFileName(path), path }).ToArray();
        }

        private static void AddDependencies(string document, bool traverse, List<string> paths)
        {
            foreach (string reference in StandInModelDoc.ReadReferences(document).Where(reference => !paths.Contains(reference)))
            {
                paths.Add(reference);
                if (traverse)
                {
                    AddDependencies(reference, true, paths);
                }
            }
        }

        public int IsSame(object Object1, object Object2) => ReferenceEquals(Object1, Object2) ? 1 : 0;

        /// <summary>
        /// This gives null, unlike SolidWorks, which gives its main frame object.
        /// </summary>
        public object Frame() => null;
        public int GetDocumentCount() => _documents.Count;
        public object[] GetDocuments() => _documents.ToArray<object>();

        public object GetOpenDocumentByName(string DocumentName)
        {
            return _documents.Find(document => string.Equals(document.GetPathName(), DocumentName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(document.GetTitle(), DocumentName, StringComparison.OrdinalIgnoreCase));
        }

        public bool CloseAllDocuments(bool IncludeUnsaved)
        {
            _documents.RemoveAll(document => IncludeUnsaved || !document.GetSaveFlag());
            _activeDocument = _documents.Contains(_activeDocument) ? _activeDocument : null;
            return true;
        }
        /// <summary>
        /// ActivateDoc activates nothing and gives null, and GetAddInObject gives null for any
        /// class id.
        /// </summary>
        public object ActivateDoc(string Name) => null;
        public object GetAddInObject(string ClassId) => null;

        /// <summary>
        /// These members throw NotImplementedException rather than doing what SolidWorks does.
        /// </summary>
        public object ActivateDoc2(string Name, bool Silent, ref int Errors) => throw new NotImplementedException();
        public object ActivateDoc3(string Name, bool UseUserPreferences, int Option, ref int Errors) => throw new NotImplementedException();
        public void CloseDoc(string Name) => throw new NotImplementedException();
        public void DocumentVisible(bool Visible, int DocumentType) => throw new NotImplementedException();
        public string GetCurrentWorkingDirectory() => throw new NotImplementedException();
        public string GetExecutablePath() => throw new NotImplementedException();
        public object GetExportFileData(int FileType) => throw new NotImplementedException();
        public object GetImportFileData(string FileName) => throw new NotImplementedException();
        public int GetLatestSupportedFileVersion() => throw new NotImplementedException();
        public object GetMathUtility() => throw new NotImplementedException();
        public object GetRecentFiles() => throw new NotImplementedException();
        public int GetRunningCommandInfo(out int CommandId, out string Title, out bool Active) => throw new NotImplementedException();
        public string GetUserPreferenceStringValue(int UserPreference) => throw new NotImplementedException();
        public bool GetUserPreferenceToggle(int UserPreference) => throw new NotImplementedException();
        public int GetUserPreferenceIntegerValue(int UserPreference) => throw new NotImplementedException();
        public bool SetUserPreferenceIntegerValue(int UserPreference, int Value) => throw new NotImplementedException();
        public double GetUserPreferenceDoubleValue(int UserPreference) => throw new NotImplementedException();
        public bool SetUserPreferenceDoubleValue(int UserPreference, double Value) => throw new NotImplementedException();
        public bool SetUserPreferenceStringValue(int UserPreference, string Value) => throw new NotImplementedException();
        public TextFormat GetUserPreferenceTextFormat(int UserPreference) => throw new NotImplementedException();
        public bool SetUserPreferenceTextFormat(int UserPreference, TextFormat Value) => throw new NotImplementedException();
        public bool RunMacro2(string FilePathName, string ModuleName, string ProcedureName, int Options, out int Error) => throw new NotImplementedException();
        public int LoadAddIn(string FileName) => throw new NotImplementedException();
        public ModelDoc2 LoadFile4(string FileName, string ArgString, object ImportData, ref int Errors) => throw new NotImplementedException();
        public object NewDocument(string TemplateName, int PaperSize, double Width, double Height) => throw new NotImplementedException();
        public ModelDoc2 OpenDocSilent(string FileName, int DocumentType, ref int Errors) => throw new NotImplementedException();
        public bool ReplaceReferencedDocument(string ReferencingDocument, string ReferencedDocument, string NewReference) => throw new NotImplementedException();
        public string RevisionNumber() => throw new NotImplementedException();
        public bool RunCommand(int CommandId, string NewTitle) => throw new NotImplementedException();
        public bool SetCurrentWorkingDirectory(string CurrentWorkingDirectory) => throw new NotImplementedException();
        public void SetUserPreferenceToggle(int UserPreference, bool OnFlag) => throw new NotImplementedException();
        public int UnloadAddIn(string FileName) => throw new NotImplementedException();
        public object VersionHistory(string FileName) => throw new NotImplementedException();

        public sealed class MenuItem
        {
            public MenuItem(int documentType, int selectType, string item, string callbackFunction, string enableMethod, string hint)
            {
                DocumentType = documentType;
                SelectType = selectType;
                Item = item;
                CallbackFunction = callbackFunction;
                EnableMethod = enableMethod;
                Hint = hint;
            }

            public int DocumentType { get; }
            public int SelectType { get; }
            public string Item { get; }
            public string CallbackFunction { get; }
            public string EnableMethod { get; }
            public string Hint { get; }
        }

        public sealed class StandInCommandManager : CommandManager
        {
            public List<StandInCommandGroup> Groups { get; } = new List<StandInCommandGroup>();
            public List<StandInCommandTab> Tabs { get; } = new List<StandInCommandTab>();

            /// <summary>
            /// Errors is left as passed, and a UserId that is already in use is not checked, so it
            /// adds a second group.
            /// </summary>
            public CommandGroup CreateCommandGroup2(int UserId, string Title, string ToolTip, string Hint, int Position, bool IgnorePreviousVersion, ref int Errors)
            {
                var group = new StandInCommandGroup(UserId, Title);
                Groups.Add(group);
                return group;
            }

            public bool RemoveCommandGroup(int UserId)
            {
                return Groups.RemoveAll(group => group.UserId == UserId) > 0;
            }

            public CommandTab AddCommandTab(int DocumentType, string Title)
            {
                var tab = new StandInCommandTab(DocumentType, Title);
                Tabs.Add(tab);
                return tab;
            }

            public CommandTab GetCommandTab(int DocumentType, string Title)
            {
                return Tabs.Find(tab => tab.DocumentType == DocumentType && tab.Title == Title);
            }

            public bool RemoveCommandTab(CommandTab Tab)
            {
                return Tabs.Remove(Tab as StandInCommandTab);
            }
        }

        public sealed class StandInCommandGroup : CommandGroup
        {
            public StandInCommandGroup(int userId, string title)
            {
                UserId = userId;
                Title = title;
            }

            public int UserId { get; }
            public string Title { get; }
            public bool IsActive { get; private set; }
            public List<CommandItem> Items { get; } = new List<CommandItem>();
            public bool HasMenu { get; set; }
            public bool HasToolbar { get; set; }
            public object IconList { get; set; }
            public object MainIconList { get; set; }

            public int AddCommandItem2(string Name, int Position, string HintString, string ToolTip, int ImageListIndex, string CallbackFunction, string EnableMethod, int UserId, int MenuToolbarOption)
            {
                Items.Add(new CommandItem(Name, HintString, ImageListIndex, CallbackFunction, EnableMethod, UserId));
                return Items.Count - 1;
            }

            /// <summary>
            /// This only sets IsActive; no menu or toolbar is built.
            /// </summary>
            public bool Activate()
            {
                IsActive = true;
                return true;
            }

            /// <summary>
            /// This gives back the UserId passed to AddCommandItem2 for that item, whereas
            /// SolidWorks gives a command ID that it assigns.
            /// </summary>
            public int get_CommandID(int Index)
            {
                return Items[Index].UserId;
            }
        }

        public sealed class CommandItem
        {
            public CommandItem(string name, string hint, int imageIndex, string callbackFunction, string enableMethod, int userId)
            {
                Name = name;
                Hint = hint;
                ImageIndex = imageIndex;
                CallbackFunction = callbackFunction;
                EnableMethod = enableMethod;
                UserId = userId;
            }

            public string Name { get; }
            public string Hint { get; }
            public int ImageIndex { get; }
            public string CallbackFunction { get; }
            public string EnableMethod { get; }
            public int UserId { get; }
        }

        public sealed class StandInCommandTab : CommandTab
        {
            public StandInCommandTab(int documentType, string title)
            {
                DocumentType = documentType;
                Title = title;
            }

            public int DocumentType { get; }
            public string Title { get; }
            public List<StandInCommandTabBox> Boxes { get; } = new List<StandInCommandTabBox>();

            public CommandTabBox AddCommandTabBox()
            {
                var box = new StandInCommandTabBox();
                Boxes.Add(box);
                return box;
            }
        }

        public sealed class StandInCommandTabBox : CommandTabBox
        {
            public List<int> CommandIds { get; } = new List<int>();

            /// <summary>
            /// TextTypes is ignored, and CommandIds must be an int array or the cast throws.
            /// </summary>
            public bool AddCommands(object CommandIds, object TextTypes)
            {
                this.CommandIds.AddRange((int[])CommandIds);
                return true;
            }
        }
    }
}
