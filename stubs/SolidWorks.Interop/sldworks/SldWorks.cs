// Stand-in for SolidWorks' interop (SolidWorks is not on this machine): members written from the callers.
namespace SolidWorks.Interop.sldworks
{
    /// <summary>
    /// Declares part of SolidWorks' SldWorks application interface: its ActiveDocChangeNotify and
    /// OnIdleNotify events and calls for documents, add-ins, macros and user preferences. The real
    /// interface has many more members. Having no body, it opens, loads or runs nothing itself. Its
    /// ref and out error codes hold only what an implementing object writes to them.
    /// </summary>
    public interface SldWorks
    {
        event DSldWorksEvents_ActiveDocChangeNotifyEventHandler ActiveDocChangeNotify;
        event DSldWorksEvents_OnIdleNotifyEventHandler OnIdleNotify;
        object ActivateDoc(string Name);
        object ActivateDoc2(string Name, bool Silent, ref int Errors);
        object ActivateDoc3(string Name, bool UseUserPreferences, int Option, ref int Errors);
        ModelDoc2 ActiveDoc { get; }
        bool AddMenuPopupItem2(int DocumentType, int Cookie, int SelectType, string Item, string CallbackFunction, string EnableMethod, string Hint, string CustomNames);
        bool CloseAllDocuments(bool IncludeUnsaved);
        void CloseDoc(string Name);
        void DocumentVisible(bool Visible, int DocumentType);
        object Frame();
        object GetAddInObject(string ClassId);
        CommandManager GetCommandManager(int Cookie);
        string GetCurrentWorkingDirectory();
        int GetDocumentCount();
        object GetDocumentDependencies2(string Document, bool Traverse, bool Search, bool AddReadOnlyInfo);
        object[] GetDocuments();
        string GetExecutablePath();
        object GetExportFileData(int FileType);
        object GetImportFileData(string FileName);
        int GetLatestSupportedFileVersion();
        object GetMathUtility();
        object GetOpenDocumentByName(string DocumentName);
        object GetRecentFiles();
        int GetRunningCommandInfo(out int CommandId, out string Title, out bool Active);
        string GetUserPreferenceStringValue(int UserPreference);
        bool GetUserPreferenceToggle(int UserPreference);
        int GetUserPreferenceIntegerValue(int UserPreference);
        bool SetUserPreferenceIntegerValue(int UserPreference, int Value);
        double GetUserPreferenceDoubleValue(int UserPreference);
        bool SetUserPreferenceDoubleValue(int UserPreference, double Value);
        bool SetUserPreferenceStringValue(int UserPreference, string Value);
        TextFormat GetUserPreferenceTextFormat(int UserPreference);
        bool SetUserPreferenceTextFormat(int UserPreference, TextFormat Value);
        bool RunMacro2(string FilePathName, string ModuleName, string ProcedureName, int Options, out int Error);
        ModelDoc2 IActiveDoc2 { get; }
        int IsSame(object Object1, object Object2);
        int LoadAddIn(string FileName);
        ModelDoc2 LoadFile4(string FileName, string ArgString, object ImportData, ref int Errors);
        object NewDocument(string TemplateName, int PaperSize, double Width, double Height);
        ModelDoc2 OpenDoc6(string FileName, int DocumentType, int Options, string Configuration, ref int Errors, ref int Warnings);
        ModelDoc2 OpenDocSilent(string FileName, int DocumentType, ref int Errors);
        bool RemoveMenuPopupItem2(int DocumentType, int Cookie, int SelectType, string Item, string CallbackFunction, string EnableMethod, string Hint, string CustomNames);
        bool ReplaceReferencedDocument(string ReferencingDocument, string ReferencedDocument, string NewReference);
        string RevisionNumber();
        bool RunCommand(int CommandId, string NewTitle);
        int SendMsgToUser2(string Message, int Icon, int Buttons);
        bool SetAddinCallbackInfo2(int ModuleHandle, object AddInCallbacks, int Cookie);
        bool SetCurrentWorkingDirectory(string CurrentWorkingDirectory);
        void SetUserPreferenceToggle(int UserPreference, bool OnFlag);
        int UnloadAddIn(string FileName);
        object VersionHistory(string FileName);
        bool Visible { get; set; }
    }
}
