using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolidWorks.Interop.sldworks;
using ralroto.Models.Drawings;
using ralroto.Models.SolidWorks.Preferences;
using ralroto.Services.SolidWorks.Tables;

namespace ralroto.Services.SolidWorks.Preferences
{
    /// <summary>
    /// Reads and writes the catalogued SolidWorks settings: system options on the application,
    /// document properties on the active document. The catalogue is filtered by the running
    /// release and, for documents, by the active document's kind.
    /// </summary>
    internal sealed class SolidWorksPreferenceService
    {
        private readonly Func<SldWorks> getApplication;

        public SolidWorksPreferenceService()
            : this(SolidWorksConnectionService.GetRunningApplication)
        {
        }

        /// <summary>
        /// A null getter is treated the same as SolidWorks not running; see Open.
        /// </summary>
        internal SolidWorksPreferenceService(Func<SldWorks> getApplication)
        {
            this.getApplication = getApplication;
        }

        /// <summary>Without SolidWorks the whole catalogue is listed (unknown release and kind).</summary>
        public SolidWorksPreferenceCatalogView GetGroups(SolidWorksPreferenceScope scope)
        {
            // This opens a session only for its filter. Any failure to open is dropped, and the
            // unknown filter then lists the whole catalogue.
            SolidWorksPreferenceFilter filter = GetFilter(scope);
            return SolidWorksPreferenceCatalogView.CreateGroups(filter.ReleaseYear,
                SolidWorksPreferenceCatalog.GetCatalog(scope).GetGroups(filter));
        }

        public SolidWorksPreferenceCatalogView GetDefinitions(SolidWorksPreferenceScope scope, string group, string search)
        {
            SolidWorksPreferenceFilter filter = GetFilter(scope);
            return SolidWorksPreferenceCatalogView.CreateDefinitions(filter.ReleaseYear,
                SolidWorksPreferenceCatalog.GetCatalog(scope).GetDefinitions(group, search, filter));
        }

        /// <summary>Reads the named keys and every key of the group; unknown keys are listed apart.</summary>
        public SolidWorksPreferenceReadResult GetValues(SolidWorksPreferenceScope scope, IEnumerable<string> keys, string group)
        {
            string error;
            Session session = Open(scope, out error);
            if (session == null)
                return SolidWorksPreferenceReadResult.CreateFailed(error);

            SolidWorksPreferenceCatalog catalog = SolidWorksPreferenceCatalog.GetCatalog(scope);
            var definitions = new List<SolidWorksPreferenceDefinition>();
            var unknown = new List<string>();
            // A null key list reads nothing beyond the group.
            foreach (string key in keys ?? Enumerable.Empty<string>())
            {
                SolidWorksPreferenceDefinition definition = catalog.GetDefinition(key);
                if (definition == null)
                    unknown.Add(key);
                else
                    definitions.Add(definition);
            }
            // The group is listed with the unknown filter so that every member is reached. Members
            // this release or document cannot use are reported as unavailable below rather than
            // dropped.
            if (!string.IsNullOrWhiteSpace(group))
                definitions.AddRange(catalog.GetDefinitions(group, "", SolidWorksPreferenceFilter.Unknown()));

            var values = new List<SolidWorksPreferenceValue>();
            var unavailable = new List<SolidWorksPreferenceUnavailable>();
            // Distinct stops a definition that is both named by key and reached through the group
            // from being read twice.
            foreach (SolidWorksPreferenceDefinition definition in definitions.Distinct())
            {
                string reason = GetUnavailableReason(session.Filter, definition);
                if (reason.Length > 0)
                {
                    // The flag is true when the release is too old and false when only the
                    // document kind rules the setting out.
                    unavailable.Add(new SolidWorksPreferenceUnavailable(definition, reason, !session.Filter.IsAvailable(definition)));
                    continue;
                }
                object value = ReadValue(session.Target, definition);
                values.Add(new SolidWorksPreferenceValue(definition, value, GetOptionName(definition, value)));
            }
            return SolidWorksPreferenceReadResult.CreateSuccessful(session.Info, session.Filter.ReleaseYear, values, unknown, unavailable);
        }

        /// <summary>Each update is checked and written on its own; a rejected one is reported as skipped.</summary>
        public SolidWorksPreferenceWriteResult SetValues(SolidWorksPreferenceScope scope, IEnumerable<SolidWorksPreferenceUpdate> updates)
        {
            string error;
            Session session = Open(scope, out error);
            if (session == null)
                return SolidWorksPreferenceWriteResult.CreateFailed(error);

            SolidWorksPreferenceCatalog catalog = SolidWorksPreferenceCatalog.GetCatalog(scope);
            var changes = new List<SolidWorksPreferenceChange>();
            foreach (SolidWorksPreferenceUpdate update in updates ?? Enumerable.Empty<SolidWorksPreferenceUpdate>())
            {
                SolidWorksPreferenceDefinition definition = catalog.GetDefinition(update.Key);
                // An unknown key is reported as skipped instead of failing the whole call, and
                // later updates still run.
                string reason = definition == null ? "Unknown setting." : GetUnavailableReason(session.Filter, definition);
                changes.Add(reason.Length > 0
                    ? SolidWorksPreferenceChange.CreateSkipped(update.Key, reason)
                    : WriteValue(session.Target, definition, update.Value));
            }
            // The document is marked modified only when at least one write applied. For system
            // options this call does nothing.
            if (changes.Any(change => change.IsApplied))
                session.Target.SetModified();
            return SolidWorksPreferenceWriteResult.CreateSuccessful(session.Info, session.Filter.ReleaseYear, changes);
        }

        private SolidWorksPreferenceFilter GetFilter(SolidWorksPreferenceScope scope)
        {
            string error;
            Session session = Open(scope, out error);
            return session == null ? SolidWorksPreferenceFilter.Unknown() : session.Filter;
        }

        private Session Open(SolidWorksPreferenceScope scope, out string error)
        {
            // The error stays empty whenever a session is returned.
            error = "";
            SldWorks application = getApplication == null ? null : getApplication();
            if (application == null)
            {
                error = "SolidWorks is not running or its API is unavailable.";
                return null;
            }
            // Both scopes filter by this release year.
            int releaseYear = SolidWorksVersionNumber.GetReleaseYear(application.RevisionNumber());
            if (scope == SolidWorksPreferenceScope.SystemOptions)
            {
                // System options have no document, so the kind is None and the title and path are
                // empty.
                return new Session(new ApplicationTarget(application),
                    new SolidWorksPreferenceFilter(SolidWorksDocumentKinds.None, releaseYear),
                    new SolidWorksPreferenceTargetInfo("", "", "application"));
            }
            ModelDoc2 document = application.ActiveDoc;
            if (document == null)
            {
                error = "SolidWorks has no active document.";
                return null;
            }
            // The cast calls the API's document type rather than object.GetType. Only 1, 2 and 3
            // map to a kind; any other type becomes None.
            int type = ((IModelDoc2)document).GetType();
            SolidWorksDocumentKinds kind = type == 1 ? SolidWorksDocumentKinds.Part
                : type == 2 ? SolidWorksDocumentKinds.Assembly
                : type == 3 ? SolidWorksDocumentKinds.Drawing
                : SolidWorksDocumentKinds.None;
            // A null path becomes empty, so the title fallback below yields an empty name instead
            // of failing.
            string path = document.GetPathName() ?? "";
            return new Session(new SolidWorksDocumentPreferenceTarget(document),
                new SolidWorksPreferenceFilter(kind, releaseYear),
                new SolidWorksPreferenceTargetInfo(document.GetTitle() ?? Path.GetFileName(path), path, kind.ToString().ToLowerInvariant()));
        }

        internal static string GetUnavailableReason(SolidWorksPreferenceFilter filter, SolidWorksPreferenceDefinition definition)
        {
            // The release check comes first, so a setting that is both too new and of the wrong
            // kind reports the release it needs.
            if (!filter.IsAvailable(definition))
                return "Requires SolidWorks " + definition.MinimumReleaseYear + " or newer.";
            if (!filter.IsApplicable(definition))
                return "Not available for this document type.";
            return "";
        }

        private static object ReadValue(ISolidWorksPreferenceTarget target, SolidWorksPreferenceDefinition definition)
        {
            int id = definition.PreferenceId;
            int option = definition.DetailingOption;
            switch (definition.ValueKind)
            {
                case SolidWorksPreferenceValueKind.Toggle:
                    return target.GetToggle(id, option);
                case SolidWorksPreferenceValueKind.Integer:
                    return target.GetInteger(id, option);
                case SolidWorksPreferenceValueKind.Double:
                    // Doubles are converted for display according to the definition, not returned
                    // as the raw API value.
                    return SolidWorksPreferenceValueConverter.GetDisplayNumber(definition, target.GetDouble(id, option));
                case SolidWorksPreferenceValueKind.Font:
                    return SolidWorksPreferenceValueConverter.GetFontValue(DrawingTableFormatReader.CreateFormat(target.GetTextFormat(id, option)));
                default:
                    return target.GetText(id, option);
            }
        }

        private static string GetOptionName(SolidWorksPreferenceDefinition definition, object value)
        {
            // Only integer values of definitions with options get an option name; everything else
            // gets an empty string.
            return definition.HasOptions && value is int ? definition.GetOptionName((int)value) : "";
        }

        private static SolidWorksPreferenceChange WriteValue(ISolidWorksPreferenceTarget target, SolidWorksPreferenceDefinition definition, object value)
        {
            int id = definition.PreferenceId;
            int option = definition.DetailingOption;
            // The value is read before writing so the change can report the old value next to the
            // new one.
            object previous = ReadValue(target, definition);
            string error;
            bool written;
            switch (definition.ValueKind)
            {
                case SolidWorksPreferenceValueKind.Toggle:
                    bool toggle;
                    // Because of &&, the target is written only when the value converts. A
                    // conversion failure leaves error set as the skip reason.
                    written = SolidWorksPreferenceValueConverter.TryGetToggle(value, out toggle, out error) && target.SetToggle(id, option, toggle);
                    break;
                case SolidWorksPreferenceValueKind.Integer:
                    int integer;
                    written = SolidWorksPreferenceValueConverter.TryGetInteger(definition, value, out integer, out error) && target.SetInteger(id, option, integer);
                    break;
                case SolidWorksPreferenceValueKind.Double:
                    double number;
                    written = SolidWorksPreferenceValueConverter.TryGetDouble(definition, value, out number, out error) && target.SetDouble(id, option, number);
                    break;
                case SolidWorksPreferenceValueKind.Font:
                    DrawingTableFormatUpdate update;
                    written = SolidWorksPreferenceValueConverter.TryGetFontUpdate(value, out update, out error) && WriteFont(target, id, option, update, out error);
                    break;
                default:
                    string text;
                    written = SolidWorksPreferenceValueConverter.TryGetText(value, out text, out error) && target.SetText(id, option, text);
                    break;
            }
            // An empty error means the value converted but SolidWorks returned false.
            if (!written)
                return SolidWorksPreferenceChange.CreateSkipped(definition.Key, string.IsNullOrEmpty(error) ? "SolidWorks rejected the value." : error);
            // The value is read back rather than echoing the input, so the reported value is the
            // one SolidWorks kept.
            object current = ReadValue(target, definition);
            return SolidWorksPreferenceChange.CreateApplied(definition.Key, previous, current, GetOptionName(definition, current));
        }

        private static bool WriteFont(ISolidWorksPreferenceTarget target, int id, int option, DrawingTableFormatUpdate update, out string error)
        {
            error = "";
            // The current format is edited in place, so font fields absent from the update keep
            // their values.
            TextFormat format = target.GetTextFormat(id, option);
            if (format == null)
                return false;
            DrawingTableFormatEditor.ApplyFontFields(format, update);
            if (!target.SetTextFormat(id, option, format))
                return false;
            // Even after SetTextFormat returns true, the format is read back and compared with the
            // update. A mismatch becomes the skip reason, and the format already set is not
            // reverted.
            error = SolidWorksPreferenceValueConverter.GetFontMismatch(DrawingTableFormatReader.CreateFormat(target.GetTextFormat(id, option)), update);
            return error.Length == 0;
        }

        private sealed class Session
        {
            public Session(ISolidWorksPreferenceTarget target, SolidWorksPreferenceFilter filter, SolidWorksPreferenceTargetInfo info)
            {
                Target = target;
                Filter = filter;
                Info = info;
            }

            public ISolidWorksPreferenceTarget Target { get; private set; }
            public SolidWorksPreferenceFilter Filter { get; private set; }
            public SolidWorksPreferenceTargetInfo Info { get; private set; }
        }

        /// <summary>System options live on the application; the detailing option does not apply to them.</summary>
        private sealed class ApplicationTarget : ISolidWorksPreferenceTarget
        {
            private readonly SldWorks application;

            public ApplicationTarget(SldWorks application)
            {
                this.application = application;
            }

            /// <summary>
            /// System options take no detailing option, so every member here ignores it.
            /// </summary>
            public bool GetToggle(int preferenceId, int detailingOption) { return application.GetUserPreferenceToggle(preferenceId); }
            /// <summary>
            /// The toggle setter returns nothing, so success is always reported and only the
            /// read-back shows the outcome.
            /// </summary>
            public bool SetToggle(int preferenceId, int detailingOption, bool value) { application.SetUserPreferenceToggle(preferenceId, value); return true; }
            public int GetInteger(int preferenceId, int detailingOption) { return application.GetUserPreferenceIntegerValue(preferenceId); }
            public bool SetInteger(int preferenceId, int detailingOption, int value) { return application.SetUserPreferenceIntegerValue(preferenceId, value); }
            public double GetDouble(int preferenceId, int detailingOption) { return application.GetUserPreferenceDoubleValue(preferenceId); }
            public bool SetDouble(int preferenceId, int detailingOption, double value) { return application.SetUserPreferenceDoubleValue(preferenceId, value); }
            public string GetText(int preferenceId, int detailingOption) { return application.GetUserPreferenceStringValue(preferenceId) ?? ""; }
            public bool SetText(int preferenceId, int detailingOption, string value) { return application.SetUserPreferenceStringValue(preferenceId, value); }
            public TextFormat GetTextFormat(int preferenceId, int detailingOption) { return application.GetUserPreferenceTextFormat(preferenceId); }
            public bool SetTextFormat(int preferenceId, int detailingOption, TextFormat value) { return application.SetUserPreferenceTextFormat(preferenceId, value); }
            /// <summary>
            /// There is no document to mark as modified.
            /// </summary>
            public void SetModified() { }
        }
    }
}
