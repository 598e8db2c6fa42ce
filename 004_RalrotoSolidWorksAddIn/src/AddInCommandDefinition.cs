/*
 * Holds one add-in command's id, default name and hint, callback and enable-method names, toolbar
 * block and the document types it appears in, and builds localization keys from the callback name
 * to look up its translated name and hint.
 */
using SolidWorks.Interop.swconst;
using System;
using Ralroto.SolidWorksAddIn.Localization;

namespace Ralroto.SolidWorksAddIn
{
    internal sealed class AddInCommandDefinition
    {
        private const string TextKeyPrefix = "AddInCommand.";
        private readonly swDocumentTypes_e[] _documentTypes;

        public AddInCommandDefinition(
            int commandId,
            string name,
            string hint,
            string callbackName,
            string enableMethodName,
            swDocumentTypes_e[] documentTypes,
            int block = 0)
        {
            CommandId = commandId;
            Name = name;
            Hint = hint;
            CallbackName = callbackName;
            EnableMethodName = enableMethodName;
            // The array is stored as passed and must not be null, since IsShownInDocumentType
            // hands it straight to Array.IndexOf.
            _documentTypes = documentTypes;
            Block = block;
        }

        public int Block { get; }
        public int CommandId { get; }
        public string Name { get; }
        public string Hint { get; }
        public string CallbackName { get; }
        public string EnableMethodName { get; }

        public string GetLocalizedName()
        {
            // The stored Name goes to AddInText.Get alongside the key; Hint is handled the same
            // way below.
            return AddInText.Get(GetTextKey("Name"), Name);
        }

        public string GetLocalizedHint()
        {
            return AddInText.Get(GetTextKey("Hint"), Hint);
        }

        public string GetTextKey(string textName)
        {
            // Example: CallbackName "Open" with textName "Name" gives "AddInCommand.Open.Name", so
            // renaming a callback changes every key built from it.
            return TextKeyPrefix + CallbackName + "." + textName;
        }

        public bool IsShownInDocumentType(swDocumentTypes_e documentType)
        {
            return Array.IndexOf(_documentTypes, documentType) >= 0;
        }
    }
}
