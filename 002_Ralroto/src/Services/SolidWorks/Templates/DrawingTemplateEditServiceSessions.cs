/*
 * Keeps SolidWorks template documents open between requests, keyed by file path without regard to
 * case, and closes them on request or when conversation state is cleared. A request with a file
 * path reuses its registered session, or opens a new one and registers it, unless it is a Save.
 * Requests with no path, and a Save with no registered session, run in a one-off session that is
 * disposed afterwards. Closing refuses while edits are pending unless they are explicitly
 * discarded.
 */
using ralroto.Models.Drawings;
using SolidWorks.Interop.sldworks;
using System;
using System.Collections.Generic;

namespace ralroto.Services.SolidWorks.Templates
{
    internal sealed partial class DrawingTemplateEditService
    {
        /// <summary>
        /// Holds at most eight sessions; the limit is enforced when a new session would be added.
        /// </summary>
        private readonly Dictionary<string, DrawingTemplateSession> sessions =
            new Dictionary<string, DrawingTemplateSession>(StringComparer.OrdinalIgnoreCase);

        private DrawingTemplateEditReport ExecuteWithSession(
            SldWorks application, DrawingTemplateRequest request, out string error)
        {
            error = "";
            if (request.Action == DrawingTemplateAction.Close) {
                return CloseSession(request, out error);
            }
            DrawingTemplateSession session = null;
            // An empty FilePath never reuses or registers a session.
            bool reusedSession = request.FilePath.Length > 0 &&
                sessions.TryGetValue(request.FilePath, out session);
            if (!reusedSession) {
                session = DrawingTemplateSession.Open(application, request, out error);
            }
            else if (!session.BeginRequest(request, out error)) {
                return null;
            }
            if (session == null) {
                return null;
            }
            // A reused session stays open even for Save. A first Save on an unregistered path runs
            // in a throwaway session, while a Save on an already-open path keeps that session
            // registered.
            bool keepOpen =
                reusedSession ||
                request.FilePath.Length > 0 &&
                request.Action != DrawingTemplateAction.Save;
            if (keepOpen && !reusedSession) {
                // With eight sessions registered, a ninth is disposed before any action runs.
                if (sessions.Count >= 8) {
                    session.Dispose();
                    error = "[DRAWTPLSESSION-001] Close an existing template session before opening another.";
                    return null;
                }
                sessions.Add(request.FilePath, session);
            }
            try {
                DrawingTemplateEditReport report = Execute(session, request, out error);
                if (report != null) {
                    report.SessionOpen = keepOpen;
                    report.PendingChanges = session.HasPendingChanges;
                }
                return report;
            }
            finally {
                // Runs even when Execute throws or returns null, so the request is always
                // completed and a one-off session is always disposed.
                session.CompleteRequest();
                if (!keepOpen) {
                    session.Dispose();
                }
            }
        }

        private DrawingTemplateEditReport CloseSession(DrawingTemplateRequest request, out string error)
        {
            error = "";
            DrawingTemplateSession session;
            if (!sessions.TryGetValue(request.FilePath, out session)) {
                error = "[DRAWTPLSESSION-002] No template session is open for file_path.";
                return null;
            }
            // Pending changes block closing unless the request sets DiscardChanges.
            if (session.HasPendingChanges && !request.DiscardChanges) {
                error = "[DRAWTPLSESSION-003] Save the document template or explicitly set discard_changes before closing.";
                return null;
            }
            // The report is built before Dispose because it reads from the open document.
            DrawingTemplateEditReport report = CreateReport(session, request);
            sessions.Remove(request.FilePath);
            session.Dispose();
            return report;
        }

        /// <summary>Closes all template sessions when the conversation state is cleared.</summary>
        public void ClearConversationState()
        {
            foreach (DrawingTemplateSession session in sessions.Values) {
                // Sessions with pending changes call KeepDocumentOpen before Dispose; clean
                // sessions are disposed directly.
                if (session.HasPendingChanges) {
                    session.KeepDocumentOpen();
                }
                session.Dispose();
            }
            sessions.Clear();
        }
    }
}
