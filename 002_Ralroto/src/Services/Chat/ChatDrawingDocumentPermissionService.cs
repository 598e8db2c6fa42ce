/*
 * Works out which drawing a chat write would touch and whether the user still has to approve it.
 * The active or named drawing becomes a key: the normalized path if the drawing has been saved,
 * otherwise "title:" plus its title. GetSaveTarget derives a second key from that one, so
 * approving edits never approves saving. Grant stores keys in a case-insensitive set, and Clear
 * empties it. Each target records IsPermissionRequired only when it is created, so callers should
 * build the target, ask the user, then call Grant, and fetch a new target to see the updated
 * state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using ralroto.Services.SolidWorks;

namespace ralroto.Services.Chat
{
    /// <summary>Tracks one-time write approval for the active .slddrw document and its save operation.</summary>
    internal sealed class ChatDrawingDocumentPermissionService
    {
        /// <summary>
        /// Save keys are the document key with this prefix in front, so a drawing's edit approval
        /// and save approval are stored as two separate entries.
        /// </summary>
        private const string SaveKeyPrefix = "save:";
        /// <summary>
        /// Case-insensitive, so two spellings of one path that differ only in letter case share one
        /// approval; the set grows only through Grant and is emptied only by Clear.
        /// </summary>
        private readonly ISet<string> grantedDocuments = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Gets the stable key and display name for the active .slddrw document.</summary>
        public ChatDrawingPermissionTarget GetActiveDrawingTarget()
        {
            ModelDoc2 document = GetActiveDrawing();
            // Covers no running application, no open document, a non-drawing document, and COM or
            // cast failures; the result has an empty key and IsPermissionRequired false.
            if (document == null)
            {
                return ChatDrawingPermissionTarget.NotRequired();
            }

            string path = GetDocumentPath(document);
            string title = GetDocumentTitle(document);
            // An unsaved drawing has an empty path, so its title becomes the key; the "title:"
            // prefix keeps it apart from path keys, e.g. an unsaved "Draw1" gives "title:Draw1".
            string key = path.Length > 0 ? SolidWorksDocumentSaveService.GetNormalizedPath(path) : "title:" + title;
            // The required flag is a snapshot of the set at this moment and is not updated by a
            // later Grant.
            return ChatDrawingPermissionTarget.ForDocument(key, GetDisplayName(path, title), !grantedDocuments.Contains(key));
        }

        /// <summary>Gets the stable key and display name for a specific drawing path.</summary>
        public ChatDrawingPermissionTarget GetDrawingTarget(string drawingPath)
        {
            // A blank path means the caller did not name a drawing, so the active one is used
            // instead.
            if (string.IsNullOrWhiteSpace(drawingPath))
            {
                return GetActiveDrawingTarget();
            }

            string key = SolidWorksDocumentSaveService.GetNormalizedPath(drawingPath);
            // No title is available here, so the display name is the file name taken from the
            // normalized key.
            return ChatDrawingPermissionTarget.ForDocument(key, GetDisplayName(key, ""), !grantedDocuments.Contains(key));
        }

        /// <summary>Creates the separate save key that belongs to one document target.</summary>
        public ChatDrawingPermissionTarget GetSaveTarget(ChatDrawingPermissionTarget documentTarget)
        {
            // A target without a key, such as one from NotRequired, has nothing to save, so its
            // save target also needs no permission.
            if (documentTarget == null || documentTarget.Key.Length == 0)
            {
                return ChatDrawingPermissionTarget.NotRequired();
            }

            string key = SaveKeyPrefix + documentTarget.Key;
            return ChatDrawingPermissionTarget.ForDocument(
                key,
                documentTarget.DisplayName,
                !grantedDocuments.Contains(key));
        }

        public void Grant(ChatDrawingPermissionTarget target)
        {
            // Empty keys are ignored, so granting a NotRequired target never adds an entry.
            if (target == null || target.Key.Length == 0)
            {
                return;
            }
            // Granting an already granted key leaves the set unchanged.
            grantedDocuments.Add(target.Key);
        }

        public void Clear()
        {
            // Drops document approvals and save approvals together.
            grantedDocuments.Clear();
        }

        private static ModelDoc2 GetActiveDrawing()
        {
            try
            {
                SldWorks application = SolidWorksConnectionService.GetRunningApplication();
                // The 'as' cast yields null for any ActiveDoc that is not a ModelDoc2, which is
                // handled below like "no document".
                ModelDoc2 document = application == null ? null : application.ActiveDoc as ModelDoc2;
                if (document == null)
                {
                    return null;
                }
                // This is ModelDoc2's own GetType, which returns the document type as an int, not
                // object.GetType; only drawings get through.
                return document.GetType() == (int)swDocumentTypes_e.swDocDRAWING ? document : null;
            }
            catch (Exception ex) when (ex is System.Runtime.InteropServices.COMException || ex is InvalidCastException)
            {
                // A COM failure or a cast failure counts as "no active drawing" and is not passed
                // to the caller.
                return null;
            }
        }

        private static string GetDocumentPath(ModelDoc2 document)
        {
            try
            {
                // A null path becomes an empty string, so callers can test Length without checking
                // for null.
                return Convert.ToString(document.GetPathName()) ?? "";
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // A COM failure reads as an unsaved drawing, so the caller falls back to the title
                // key.
                return "";
            }
        }

        private static string GetDocumentTitle(ModelDoc2 document)
        {
            try
            {
                return Convert.ToString(document.GetTitle()) ?? "";
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return "";
            }
        }

        private static string GetDisplayName(string path, string title)
        {
            if (path.Length > 0)
            {
                // A saved drawing is shown by its file name only, e.g. "part.slddrw" rather than
                // the full path.
                return Path.GetFileName(path);
            }
            // Used when there is neither a path nor a title.
            return title.Length > 0 ? title : "the active drawing";
        }
    }

    /// <summary>Describes one SolidWorks object that requires separate write permission.</summary>
    internal sealed class ChatDrawingPermissionTarget
    {
        /// <summary>
        /// This default state (empty key, empty name, IsPermissionRequired false) is exactly what
        /// NotRequired returns.
        /// </summary>
        private ChatDrawingPermissionTarget()
        {
            Key = "";
            DisplayName = "";
        }

        public string Key { get; private set; }
        public string DisplayName { get; private set; }
        public bool IsPermissionRequired { get; private set; }

        public static ChatDrawingPermissionTarget NotRequired()
        {
            return new ChatDrawingPermissionTarget();
        }

        public static ChatDrawingPermissionTarget ForDocument(
            string key,
            string displayName,
            bool isPermissionRequired)
        {
            // Null arguments become empty strings, so the Key.Length checks in the service never
            // meet a null.
            return new ChatDrawingPermissionTarget
            {
                Key = key ?? "",
                DisplayName = displayName ?? "",
                IsPermissionRequired = isPermissionRequired
            };
        }
    }
}
