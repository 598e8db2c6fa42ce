/*
 * Decides how a component number relates to the registry and builds the tooltip text for it.
 * Evaluate normalizes the number by trimming, collapsing whitespace and lowering case, then keeps
 * records with the same key. When a project is given, it also requires the same project key, and
 * it then picks a Registered, Unbound or Conflict mark. Tooltip lines come from
 * LocalizationText.Common with English fallbacks and are joined with newlines. Everything is
 * static, and the only shared state is the immutable regex and constants.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using ralroto.Models.ComponentNumbers;
using ralroto.Services.Localization;

namespace ralroto.Services.ComponentNumbers
{
    /// <summary>
    /// Классифицирует состояние номера компонента относительно реестра номеров.
    /// </summary>
    internal static class ComponentNumberSyncEvaluator
    {
        /// <summary>
        /// Matches runs of whitespace so that each run collapses to a single space.
        /// </summary>
        private static readonly Regex WhitespacePattern = new Regex(@"\s+");
        /// <summary>
        /// Shown when the creator or the creation time is missing.
        /// </summary>
        private const string MissingValueText = "—";
        /// <summary>
        /// Blank project names compare as this key. A model in project " " therefore matches
        /// records whose project is "" or "Default".
        /// </summary>
        private const string DefaultProjectKey = "default";

        /// <summary>
        /// Возвращает метку синхронизации для указанного номера и идентификатора модели.
        /// </summary>
        public static ComponentNumberSyncMark Evaluate(
            IReadOnlyList<ComponentNumberRecord> records,
            string number,
            string ralrotoId,
            string project)
        {
            // A blank number or a null record list gives Empty.
            string numberKey = GetNumberKey(number);
            if (numberKey.Length == 0 || records == null)
                return ComponentNumberSyncMark.Empty;

            // A null project turns the project filter off, while an empty string is mapped to
            // "default" and still filters.
            string projectKey = project == null ? null : GetProjectKey(project);
            List<ComponentNumberRecord> matches = GetMatches(records, numberKey, projectKey);
            if (matches.Count == 0)
                return ComponentNumberSyncMark.Empty;

            // Priority order: a record bound to this model's ralroto_id wins over an unbound record,
            // which wins over a conflict. Reordering these checks would report a number as
            // duplicate even when one matching record already belongs to this model.
            ComponentNumberRecord boundRecord = matches.Find(record => IsSameRalrotoId(record.RalrotoId, ralrotoId));
            if (boundRecord != null)
                return CreateRegisteredMark(boundRecord, true);

            ComponentNumberRecord unboundRecord = matches.Find(record => IsEmpty(record.RalrotoId));
            if (unboundRecord != null)
                return CreateRegisteredMark(unboundRecord, false);

            // Every match carries another model's ralroto_id (or the model has none), so the first
            // match in registry order is shown as the owner.
            return CreateConflictMark(matches[0], ralrotoId);
        }

        /// <summary>
        /// Keeps registry order, which Evaluate relies on when it falls back to the first match,
        /// and skips null records.
        /// </summary>
        private static List<ComponentNumberRecord> GetMatches(
            IReadOnlyList<ComponentNumberRecord> records,
            string numberKey,
            string projectKey)
        {
            List<ComponentNumberRecord> matches = new List<ComponentNumberRecord>();
            foreach (ComponentNumberRecord record in records)
            {
                if (record == null || GetNumberKey(record.Number) != numberKey)
                    continue;

                if (projectKey != null && GetProjectKey(record.Project) != projectKey)
                    continue;

                matches.Add(record);
            }
            return matches;
        }

        /// <summary>
        /// Возвращает ключ номера без внешних и повторяющихся пробелов в нижнем регистре.
        /// </summary>
        public static string GetNumberKey(string number)
        {
            // Example: "  AB  12\t3 " becomes "ab 12 3".
            return CollapseWhitespace(number).ToLowerInvariant();
        }

        /// <summary>
        /// Возвращает ключ проекта, используя значение по умолчанию для пустого имени.
        /// </summary>
        public static string GetProjectKey(string project)
        {
            // Whitespace is collapsed before the emptiness check, so a project of spaces alone
            // also becomes "default".
            string projectName = CollapseWhitespace(project);
            if (projectName.Length == 0)
                projectName = DefaultProjectKey;

            return projectName.ToLowerInvariant();
        }

        private static string CollapseWhitespace(string value)
        {
            return WhitespacePattern.Replace((value ?? "").Trim(), " ");
        }

        private static bool IsSameRalrotoId(string recordRalrotoId, string modelRalrotoId)
        {
            // Two blank ids are never treated as a match, so a model without ralroto_id never binds
            // to a registry record that has none.
            if (IsEmpty(recordRalrotoId) || IsEmpty(modelRalrotoId))
                return false;

            // Letter case is ignored, so identifiers that differ only in case still bind.
            return string.Equals(recordRalrotoId.Trim(), modelRalrotoId.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsEmpty(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// isBound false means the record found has no identifier, which gives the Unbound state.
        /// </summary>
        private static ComponentNumberSyncMark CreateRegisteredMark(ComponentNumberRecord record, bool isBound)
        {
            ComponentNumberSyncState state = isBound
                ? ComponentNumberSyncState.Registered
                : ComponentNumberSyncState.Unbound;

            // Lines run in this order: state, the registered message, record details, then the
            // binding line.
            List<string> lines = new List<string>
            {
                GetStateLabel(state),
                Format("ComponentNumberToolTipRegistered", "Number {0} is in the registry.",
                    record.Number)
            };
            AddRecordDetails(lines, record);
            lines.Add(isBound
                ? Format("ComponentNumberToolTipBound", "Bound to this model (ralroto_id {0}).",
                    record.RalrotoId)
                : LocalizationText.Common("ComponentNumberToolTipNotBound", "In the registry, not bound to a model yet."));
            return new ComponentNumberSyncMark(state, JoinLines(lines), record);
        }

        /// <summary>
        /// Besides the shared details, the conflict text shows both identifiers and, when known,
        /// the registry's file path.
        /// </summary>
        private static ComponentNumberSyncMark CreateConflictMark(ComponentNumberRecord record, string ralrotoId)
        {
            List<string> lines = new List<string>
            {
                GetStateLabel(ComponentNumberSyncState.Conflict),
                Format("ComponentNumberToolTipConflict", "Number {0} is in the registry and belongs to another model.",
                    record.Number)
            };
            AddRecordDetails(lines, record);
            lines.Add(Format("ComponentNumberToolTipRegistryRalrotoId", "ralroto_id in registry: {0}",
                record.RalrotoId));
            lines.Add(Format("ComponentNumberToolTipModelRalrotoId", "ralroto_id in model: {0}",
                GetModelRalrotoIdText(ralrotoId)));
            if (!IsEmpty(record.LastKnownFullPath))
            {
                lines.Add(Format("ComponentNumberToolTipPath", "File path in registry: {0}",
                    record.LastKnownFullPath));
            }

            return new ComponentNumberSyncMark(ComponentNumberSyncState.Conflict, JoinLines(lines), record);
        }

        private static string GetStateLabel(ComponentNumberSyncState state)
        {
            if (state == ComponentNumberSyncState.Registered)
                return LocalizationText.Common("ComponentNumberStateRegistered", "Status: registered");
            if (state == ComponentNumberSyncState.Unbound)
                return LocalizationText.Common("ComponentNumberStateUnbound", "Status: registered, not bound");
            // Any state other than Registered or Unbound gets the duplicate label.
            return LocalizationText.Common("ComponentNumberStateConflict", "Status: duplicate");
        }

        private static void AddRecordDetails(List<string> lines, ComponentNumberRecord record)
        {
            // The project line is added even when the project is blank, while the name line
            // appears only when the name is non-blank.
            lines.Add(Format("ComponentNumberToolTipProject", "Project in registry: {0}", record.Project));
            if (!IsEmpty(record.Name))
            {
                lines.Add(Format("ComponentNumberToolTipName", "Name in registry: {0}",
                    record.Name));
            }
            lines.Add(Format("ComponentNumberToolTipCreated", "Created by {0} on {1}",
                GetTextOrDash(record.CreatedByName), GetMomentText(record.CreatedAt)));
        }

        private static string GetModelRalrotoIdText(string ralrotoId)
        {
            return IsEmpty(ralrotoId)
                ? LocalizationText.Common("ComponentNumberToolTipRalrotoIdNotSet", "(not set)")
                : ralrotoId.Trim();
        }

        private static string GetMomentText(DateTimeOffset? moment)
        {
            if (!moment.HasValue)
                return MissingValueText;

            // Converted to local time and formatted as short date plus short time in the current
            // culture.
            return moment.Value.ToLocalTime().ToString("g", CultureInfo.CurrentCulture);
        }

        private static string GetTextOrDash(string value)
        {
            return IsEmpty(value) ? MissingValueText : value.Trim();
        }

        /// <summary>
        /// The values must fit the placeholders of the localized template, otherwise string.Format
        /// throws FormatException.
        /// </summary>
        private static string Format(string key, string fallback, params object[] values)
        {
            return string.Format(CultureInfo.CurrentCulture, LocalizationText.Common(key, fallback), values);
        }

        private static string JoinLines(List<string> lines)
        {
            return string.Join(Environment.NewLine, lines);
        }
    }
}
