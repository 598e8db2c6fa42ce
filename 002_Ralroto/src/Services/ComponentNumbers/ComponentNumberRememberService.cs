/*
 * Records candidate part numbers in the component number registry, and can also preview that work
 * without changing anything. RememberAsync runs a fixed sequence: it refreshes the shared
 * ComponentNumberRegistryCache, filters candidates against that cache, writes ralroto_id into
 * SolidWorks files on a background worker, groups by number and owner, sends the groups in batches
 * and then refreshes the cache again. CreatePlan runs the same filtering and grouping against a
 * cache that already holds the scope, but writes no files and sends nothing. Every step adds its
 * errors, skips and counts to one report object and does not throw, so a caller always gets a
 * partial report back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Forms.Main;
using ralroto.Models.ComponentNumbers;
using ralroto.Models.SolidWorks;
using ralroto.Services.Chat;
using ralroto.Services.Localization;
using ralroto.Services.SolidWorks;

namespace ralroto.Services.ComponentNumbers
{
    /// <summary>
    /// Records candidate part numbers in the registry: refreshes the registry cache, filters
    /// candidates, makes sure each owning file carries a ralroto_id, then sends the numbers in
    /// batches of BatchSize and refreshes the cache again.
    /// </summary>
    internal sealed class ComponentNumberRememberService
    {
        /// <summary>
        /// CreateBatches cuts the grouped inputs into lists of at most this size, so 250 inputs are
        /// sent as 100, 100 and 50.
        /// </summary>
        public const int BatchSize = 100;

        /// <summary>
        /// apiClient is used only by SendToRegistryAsync, and ralrotoIdService only by the two
        /// file-writing helpers.
        /// </summary>
        private readonly ComponentNumberApiClient apiClient =
            new ComponentNumberApiClient();
        private readonly RalrotoIdPropertyService ralrotoIdService =
            new RalrotoIdPropertyService();

        /// <summary>
        /// Apart from a null scope, every outcome is returned in the report, including failure and
        /// cancellation. An early return leaves the report with whatever earlier steps added.
        /// </summary>
        public async Task<ComponentNumberRememberReport> RememberAsync(
            ComponentNumberScope scope,
            string? project,
            IReadOnlyList<ComponentNumberCandidate> candidates,
            IProgress<string>? progress,
            CancellationToken cancellationToken)
        {
            if (scope == null)
            {
                throw new ArgumentNullException(nameof(scope));
            }

            // A null or blank project becomes "default", and the same value is used for filtering,
            // for the inputs and for the API call.
            string targetProject =
                ComponentNumberSettingsService.GetProjectOrDefault(project);

            ComponentNumberRememberReport report =
                new ComponentNumberRememberReport();

            // This refresh has to come before GetPendingNumbers because GetSkipReason reads the
            // cache. A false result means an error or cancellation is already in the report.
            if (!await RefreshRegistryBeforeRememberAsync(
                scope,
                report,
                cancellationToken))
            {
                return report;
            }

            List<ComponentNumberSkippedDocument> skippedDocuments =
                new List<ComponentNumberSkippedDocument>();
            // skippedDocuments keeps each candidate with its skip entry, but only the skip entries
            // reach the report.
            List<PendingNumber> pending = GetPendingNumbers(
                candidates,
                targetProject,
                skippedDocuments);

            report.Skipped.AddRange(
                skippedDocuments.Select(document => document.Skipped));

            // When nothing is pending, no file is touched and the final cache refresh is skipped.
            if (pending.Count == 0)
            {
                return report;
            }

            // Only numbers whose owner file ends up with a ralroto_id continue. Write failures
            // are moved into report.Skipped as "write_failed".
            List<PendingNumber> readyNumbers = await SetRalrotoIdsAsync(
                pending,
                report,
                progress,
                cancellationToken);

            // Ids written before cancellation stay in the files and stay counted in the report,
            // but nothing is sent.
            if (IsCancelled(report, cancellationToken))
            {
                return report;
            }

            // Candidates that share a number and an owner collapse into one input here.
            List<ComponentNumberInput> inputs = CreateInputs(
                readyNumbers,
                targetProject);
            bool isSent = await SendToRegistryAsync(
                scope,
                targetProject,
                inputs,
                report,
                progress,
                cancellationToken);

            // The cache is refreshed after a partial send as well, because sentCount is above zero
            // as soon as one batch has been accepted.
            if (isSent)
            {
                await RefreshRegistryAsync(scope, report, progress);
            }

            return report;
        }

        /// <summary>
        /// Refreshes the cache for the scope and returns true only when the refresh succeeded and
        /// the cache now holds this scope. If the refresh reports success but the cache key
        /// differs, the run is marked cancelled instead of failed, so candidates are never checked
        /// against another scope's data.
        /// </summary>
        private static async Task<bool> RefreshRegistryBeforeRememberAsync(
            ComponentNumberScope scope,
            ComponentNumberRememberReport report,
            CancellationToken cancellationToken)
        {
            ChatOperationResult<bool> result =
                await ComponentNumberRegistryCache.Current.RefreshAsync(
                    scope,
                    cancellationToken);

            if (result.IsSuccessful)
            {
                if (!IsCachedScope(scope))
                {
                    report.IsCancelled = true;
                }

                return !report.IsCancelled;
            }

            // A failure caused by cancellation sets the cancelled flag and is not also logged as a
            // registry error.
            if (!IsCancelled(report, cancellationToken))
            {
                report.Errors.Add(GetRegistryErrorText(
                    "[CNREMEMBER-001] ",
                    result.ErrorMessage,
                    result.ErrorCode));
            }

            return false;
        }

        /// <summary>
        /// Matches on Key only, and returns false when the cache holds no scope.
        /// </summary>
        private static bool IsCachedScope(ComponentNumberScope scope)
        {
            ComponentNumberScope? cachedScope =
                ComponentNumberRegistryCache.Current.Scope;

            return cachedScope != null &&
                cachedScope.Key == scope.Key;
        }

        /// <summary>
        /// Besides checking, this copies the token's state into the report. The flag never resets,
        /// so once it is set this returns true even if the token itself was never cancelled.
        /// </summary>
        private static bool IsCancelled(
            ComponentNumberRememberReport report,
            CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                report.IsCancelled = true;
            }

            return report.IsCancelled;
        }

        /// <summary>
        /// Previews a run without refreshing the cache and returns null unless the cache already
        /// holds this scope. Because no ids are written yet, grouping uses any id a candidate
        /// already has, or otherwise its owner path.
        /// </summary>
        public static ComponentNumberRememberPlan? CreatePlan(
            ComponentNumberScope scope,
            string? project,
            IReadOnlyList<ComponentNumberCandidate> candidates)
        {
            if (scope == null || !IsCachedScope(scope))
            {
                return null;
            }

            string targetProject =
                ComponentNumberSettingsService.GetProjectOrDefault(project);

            ComponentNumberRememberPlan plan = new ComponentNumberRememberPlan();
            List<PendingNumber> pending = GetPendingNumbers(
                candidates,
                targetProject,
                plan.Skipped);

            plan.Numbers.AddRange(
                GroupByRecord(pending)
                    .Select(group => CreatePlannedNumber(group, targetProject)));
            return plan;
        }

        /// <summary>
        /// Takes the input fields from the first item of the group and keeps every candidate in it
        /// as an occurrence.
        /// </summary>
        private static ComponentNumberPlannedNumber CreatePlannedNumber(
            List<PendingNumber> group,
            string project)
        {
            ComponentNumberInput input = CreateInput(group[0], project);
            List<ComponentNumberCandidate> occurrences = group
                .Select(item => item.Candidate)
                .ToList();

            return new ComponentNumberPlannedNumber(input, occurrences);
        }

        /// <summary>
        /// Sorts candidates into pending and skipped. A null list gives an empty result, and null
        /// entries are dropped without being listed as skipped.
        /// </summary>
        private static List<PendingNumber> GetPendingNumbers(
            IReadOnlyList<ComponentNumberCandidate> candidates,
            string project,
            List<ComponentNumberSkippedDocument> skipped)
        {
            List<PendingNumber> pending = new List<PendingNumber>();

            if (candidates == null)
            {
                return pending;
            }

            foreach (ComponentNumberCandidate candidate in candidates)
            {
                if (candidate == null)
                {
                    continue;
                }

                ComponentNumberRecord? duplicate;
                string skipReason = GetSkipReason(
                    candidate,
                    project,
                    out duplicate);

                // An empty reason means the candidate should be recorded.
                if (skipReason.Length == 0)
                {
                    pending.Add(new PendingNumber(candidate));
                    continue;
                }

                skipped.Add(new ComponentNumberSkippedDocument(
                    candidate,
                    CreateSkipped(candidate,
                        skipReason,
                        duplicate)));
            }

            return pending;
        }

        /// <summary>
        /// Blank numbers return "empty_number" without a cache lookup, and duplicate stays null.
        /// Otherwise duplicate takes the mark's record, and the mark state is mapped: Registered or
        /// Unbound give "already_registered", Conflict gives "conflict", and any other state gives
        /// "" so the candidate stays pending.
        /// </summary>
        private static string GetSkipReason(
            ComponentNumberCandidate candidate,
            string project,
            out ComponentNumberRecord? duplicate)
        {
            duplicate = null;

            if (string.IsNullOrWhiteSpace(candidate.Number))
            {
                return "empty_number";
            }

            ComponentNumberSyncMark mark = ComponentNumberRegistryCache
                .Current
                .GetMark(
                    candidate.Number,
                    candidate.RalrotoId,
                    project);

            duplicate = mark.Record;

            if (mark.State == ComponentNumberSyncState.Registered ||
                mark.State == ComponentNumberSyncState.Unbound)
            {
                return "already_registered";
            }

            return mark.State == ComponentNumberSyncState.Conflict
                ? "conflict"
                : "";
        }

        private static ComponentNumberSkipped CreateSkipped(
            ComponentNumberCandidate candidate,
            string reason,
            ComponentNumberRecord? duplicate)
        {
            // A null number becomes an empty string.
            return new ComponentNumberSkipped
            {
                Number = (candidate.Number ?? "").Trim(),
                Reason = reason,
                Duplicate = duplicate
            };
        }

        /// <summary>
        /// Only items with no id yet are written, and items that already have one pass through
        /// unchanged. toWrite holds the same objects as pending, so writes that succeed set
        /// RalrotoId in place and the final filter keeps them. Items that were not reached before
        /// cancellation keep an empty id and are dropped without a write_failed entry.
        /// </summary>
        private async Task<List<PendingNumber>> SetRalrotoIdsAsync(
            List<PendingNumber> pending,
            ComponentNumberRememberReport report,
            IProgress<string>? progress,
            CancellationToken cancellationToken)
        {
            List<PendingNumber> toWrite = pending.FindAll(item =>
                item.RalrotoId.Length == 0);

            if (toWrite.Count == 0)
            {
                return pending;
            }

            RalrotoIdWriteResult result;

            if (IsSolidWorksConnected())
            {
                result = await WriteRalrotoIdsAsync(
                    toWrite,
                    progress,
                    cancellationToken);
            }
            else
            {
                // When no connection exists, every item is marked failed with one shared error
                // message.
                result = RalrotoIdWriteResult.CreateFailed(
                    toWrite,
                    GetSolidWorksUnavailableText());
            }

            SetWriteResult(result, report);
            return pending.FindAll(item => item.RalrotoId.Length > 0);
        }

        private static bool IsSolidWorksConnected()
        {
            return AppServices.solid_connect() != null;
        }

        /// <summary>
        /// Holds the ExecutionGate for the whole write. If the wait is cancelled, the method
        /// returns before entering the try, so Release runs only after the gate was actually
        /// acquired.
        /// </summary>
        private async Task<RalrotoIdWriteResult> WriteRalrotoIdsAsync(
            List<PendingNumber> items,
            IProgress<string>? progress,
            CancellationToken cancellationToken)
        {
            try
            {
                await ChatDesktopToolService.ExecutionGate.WaitAsync(
                    cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return RalrotoIdWriteResult.CreateCancelled();
            }

            try
            {
                return await SolidWorksBackgroundWorker.ExecuteAsync(
                    () => WriteRalrotoIds(items, progress, cancellationToken),
                    cancellationToken);
            }
            catch (OperationCanceledException)
            {
                return RalrotoIdWriteResult.CreateCancelled();
            }
            finally
            {
                ChatDesktopToolService.ExecutionGate.Release();
            }
        }

        /// <summary>
        /// Runs on the SolidWorks background worker and connects again, even though the caller
        /// already checked. The foreground lock is cleared in finally, even when a write throws.
        /// </summary>
        private RalrotoIdWriteResult WriteRalrotoIds(
            List<PendingNumber> items,
            IProgress<string>? progress,
            CancellationToken cancellationToken)
        {
            SolidWorksConnectionResult connection =
                SolidWorksConnectionService.ConnectToRunning();

            if (!connection.IsSuccessful)
            {
                return RalrotoIdWriteResult.CreateFailed(
                    items,
                    GetSolidWorksUnavailableText());
            }

            RalrotoIdWriteResult result = new RalrotoIdWriteResult();
            SolidWorksConnectionService.SetForegroundLock();

            try
            {
                for (int index = 0; index < items.Count; index++)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        result.IsCancelled = true;
                        break;
                    }

                    // The progress index is 1-based, so the first of three items reads "1 of 3".
                    ReportProgress(
                        progress,
                        Format("ComponentNumberRememberWritingProgress",
                            "Writing ralroto_id {0} of {1}: {2}",
                            index + 1,
                            items.Count,
                            items[index].Candidate.GetVisibleName()));

                    SetRalrotoId(
                        connection.Application,
                        items[index],
                        result);
                }
            }
            finally
            {
                SolidWorksConnectionService.ClearForegroundLock();
            }

            return result;
        }

        /// <summary>
        /// Reads or creates the id on the owner file, which is the model for a drawing that has a
        /// ModelPath. It then copies that id into the drawing. For a drawing D of model M, M ends
        /// up with id X, D is written with X, and the item gets X. If the drawing write fails, the
        /// whole item fails even though M kept its id.
        /// </summary>
        private void SetRalrotoId(
            global::SolidWorks.Interop.sldworks.SldWorks application,
            PendingNumber item,
            RalrotoIdWriteResult result)
        {
            ComponentNumberCandidate candidate = item.Candidate;
            string ownerPath = GetOwnerPath(candidate);
            string fileRalrotoId = GetOrCreateFileRalrotoId(
                application,
                ownerPath,
                result);

            if (fileRalrotoId.Length > 0 &&
                !IsSamePath(ownerPath, candidate.FilePath))
            {
                fileRalrotoId = WriteDrawingRalrotoId(
                    application,
                    candidate.FilePath,
                    fileRalrotoId,
                    result);
            }

            if (fileRalrotoId.Length == 0)
            {
                result.Failed.Add(item);
                return;
            }

            item.RalrotoId = fileRalrotoId;
        }

        /// <summary>
        /// Within one run, each normalized path is handled once, so candidates from the same file
        /// share one id. A failure is cached as "" too, so later candidates from a failing file
        /// fail without retrying it.
        /// </summary>
        private string GetOrCreateFileRalrotoId(
            global::SolidWorks.Interop.sldworks.SldWorks application,
            string path,
            RalrotoIdWriteResult result)
        {
            string normalized =
                SolidWorksDocumentSaveService.GetNormalizedPath(path);

            if (result.RalrotoIdsByPath.TryGetValue(
                    normalized,
                    out string? ralrotoId))
            {
                return ralrotoId ?? "";
            }

            string candidateRalrotoId = RalrotoIdPropertyService.CreateRalrotoId();
            string error;
            string value =
                ralrotoIdService.EnsureInFile(
                    application,
                    path,
                    candidateRalrotoId,
                    out error);

            result.RalrotoIdsByPath[normalized] = value;

            if (value.Length == 0)
            {
                result.Errors.Add(GetWriteFailedText(path, error));
            }
            else if (value == candidateRalrotoId)
            {
                result.WrittenCount++;
            }

            return value;
        }

        /// <summary>
        /// Writes the given id to the drawing whether or not it already has one. On success it
        /// records the id under the drawing's path and counts one write.
        /// </summary>
        private string WriteDrawingRalrotoId(
            global::SolidWorks.Interop.sldworks.SldWorks application,
            string drawingPath,
            string ralrotoId,
            RalrotoIdWriteResult result)
        {
            string error;

            if (!ralrotoIdService.WriteToFile(
                    application,
                    drawingPath,
                    ralrotoId,
                    out error))
            {
                result.Errors.Add(GetWriteFailedText(drawingPath, error));
                return "";
            }

            result.RalrotoIdsByPath[
                    SolidWorksDocumentSaveService
                        .GetNormalizedPath(drawingPath)] = ralrotoId;
            result.WrittenCount++;
            return ralrotoId;
        }

        /// <summary>
        /// Merges the write outcome into the report. Entries with an empty value mark failed files
        /// and are not copied. Each failed item becomes a write_failed skip with no duplicate.
        /// </summary>
        private static void SetWriteResult(
            RalrotoIdWriteResult result,
            ComponentNumberRememberReport report)
        {
            report.Errors.AddRange(result.Errors);
            report.WrittenRalrotoIdCount += result.WrittenCount;

            if (result.IsCancelled)
            {
                report.IsCancelled = true;
            }

            foreach (KeyValuePair<string, string> path in
                result.RalrotoIdsByPath)
            {
                if (path.Value.Length > 0)
                {
                    report.RalrotoIdsByPath[path.Key] = path.Value;
                }
            }

            foreach (PendingNumber item in result.Failed)
            {
                report.Skipped.Add(CreateSkipped(
                    item.Candidate,
                    "write_failed",
                    null));
            }
        }

        /// <summary>
        /// A drawing without a model path, like any non-drawing, owns itself.
        /// </summary>
        private static string GetOwnerPath(ComponentNumberCandidate candidate)
        {
            return !candidate.IsDrawing || string.IsNullOrWhiteSpace(
                candidate.ModelPath)
                ? candidate.FilePath
                : candidate.ModelPath!;
        }

        /// <summary>
        /// Compares normalized paths without regard to case.
        /// </summary>
        private static bool IsSamePath(string first, string second)
        {
            return string.Equals(
                SolidWorksDocumentSaveService.GetNormalizedPath(first),
                SolidWorksDocumentSaveService.GetNormalizedPath(second),
                StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Sends batches one at a time and stops at the first failure, while earlier batches stay
        /// recorded. The progress count is the number sent before each batch, so 250 inputs report
        /// 0, 100 and 200 of 250. Returns true if any batch was accepted.
        /// </summary>
        private async Task<bool> SendToRegistryAsync(
            ComponentNumberScope scope,
            string project,
            List<ComponentNumberInput> inputs,
            ComponentNumberRememberReport report,
            IProgress<string>? progress,
            CancellationToken cancellationToken)
        {
            int sentCount = 0;

            foreach (List<ComponentNumberInput> batch in CreateBatches(inputs))
            {
                if (IsCancelled(report, cancellationToken))
                {
                    break;
                }

                ReportProgress(
                    progress,
                    Format("ComponentNumberRememberSendingProgress",
                        "Saving numbers to the registry: {0} of {1}",
                        sentCount,
                        inputs.Count));

                ChatOperationResult<ComponentNumberRememberResult> result =
                    await apiClient.RememberAsync(
                        scope,
                        project,
                        batch,
                        cancellationToken);

                // When the failure came from cancellation, the loop stops without adding a
                // registry error.
                if (!result.IsSuccessful)
                {
                    if (IsCancelled(report, cancellationToken))
                    {
                        break;
                    }

                    report.Errors.Add(GetRegistryErrorText(
                        "[CNREMEMBER-004] ",
                        result.ErrorMessage,
                        result.ErrorCode));
                    break;
                }

                SetRememberResult(result.Value, report);
                sentCount += batch.Count;
            }

            return sentCount > 0;
        }

        private static List<ComponentNumberInput> CreateInputs(
            List<PendingNumber> items,
            string project)
        {
            return GroupByRecord(items)
                .Select(group => CreateInput(group[0], project))
                .ToList();
        }

        /// <summary>
        /// Groups with ordinal keys, and GroupBy keeps the order in which each key first appears.
        /// </summary>
        private static List<List<PendingNumber>> GroupByRecord(
            List<PendingNumber> items)
        {
            return items
                .GroupBy(GetRecordKey, StringComparer.Ordinal)
                .Select(group => group.ToList())
                .ToList();
        }

        /// <summary>
        /// Builds the key from the number key given by ComponentNumberSyncEvaluator, then "|", then
        /// the owner key. A drawing and its model that both show the same number and have no id
        /// resolve to the same model path, so they form one group.
        /// </summary>
        private static string GetRecordKey(PendingNumber item)
        {
            return ComponentNumberSyncEvaluator.GetNumberKey(
                    item.Candidate.Number.Trim()) + "|" +
                GetOwnerKey(item);
        }

        /// <summary>
        /// Uses the id when there is one, otherwise the normalized owner path in upper case, so
        /// paths that differ only in case group together.
        /// </summary>
        private static string GetOwnerKey(PendingNumber item)
        {
            if (item.RalrotoId.Length > 0)
            {
                return item.RalrotoId;
            }

            return SolidWorksDocumentSaveService.GetNormalizedPath(
                GetOwnerPath(item.Candidate)).ToUpperInvariant();
        }

        /// <summary>
        /// Number can be trimmed without a null check because GetSkipReason has already dropped
        /// blank numbers. A blank name or path is sent as null.
        /// </summary>
        private static ComponentNumberInput CreateInput(
            PendingNumber item,
            string project)
        {
            ComponentNumberCandidate candidate = item.Candidate;

            return new ComponentNumberInput
            {
                Project = project,
                Number = candidate.Number.Trim(),
                Name = GetTextOrNull(candidate.Name),
                LastKnownFullPath = GetTextOrNull(candidate.FilePath),
                RalrotoId = item.RalrotoId
            };
        }

        /// <summary>
        /// Yields lazily, and each batch is a separate list made by GetRange.
        /// </summary>
        private static IEnumerable<List<ComponentNumberInput>> CreateBatches(
            List<ComponentNumberInput> inputs)
        {
            for (int start = 0; start < inputs.Count; start += BatchSize)
            {
                yield return inputs.GetRange(
                    start,
                    Math.Min(BatchSize, inputs.Count - start));
            }
        }

        /// <summary>
        /// A null value is ignored. Numbers the server reports as skipped are added next to the
        /// local skips.
        /// </summary>
        private static void SetRememberResult(
            ComponentNumberRememberResult? result,
            ComponentNumberRememberReport report)
        {
            if (result == null)
            {
                return;
            }

            if (result.CreatedNumbers != null)
            {
                report.Created.AddRange(result.CreatedNumbers);
            }

            if (result.SkippedNumbers != null)
            {
                report.Skipped.AddRange(result.SkippedNumbers);
            }
        }

        /// <summary>
        /// Uses CancellationToken.None so that the cache is still updated after numbers were saved,
        /// even if the caller has since cancelled.
        /// </summary>
        private static async Task RefreshRegistryAsync(
            ComponentNumberScope scope,
            ComponentNumberRememberReport report,
            IProgress<string>? progress)
        {
            ReportProgress(
                progress,
                LocalizationText.Common(
                    "ComponentNumberRememberRefreshingProgress",
                    "Updating registry data after saving..."));

            ChatOperationResult<bool> refreshResult =
                await ComponentNumberRegistryCache.Current.RefreshAsync(
                    scope,
                    CancellationToken.None);

            if (!refreshResult.IsSuccessful)
            {
                report.Errors.Add(GetRegistryErrorText(
                    "[CNREMEMBER-005] ",
                    refreshResult.ErrorMessage,
                    refreshResult.ErrorCode));
            }
        }

        private static string GetSolidWorksUnavailableText()
        {
            return "[CNREMEMBER-002] " +
                LocalizationText.Common(
                    "ComponentNumberRememberSolidWorksUnavailable",
                    "SolidWorks is not available, so ralroto_id could not be written to the files.");
        }

        private static string GetWriteFailedText(
            string path,
            string error)
        {
            return "[CNREMEMBER-003] " +
                Format("ComponentNumberRememberWriteFailed",
                    "Could not write ralroto_id to {0}: {1}",
                    path,
                    error);
        }

        /// <summary>
        /// Adds the error code in parentheses when there is one, so "Timeout" with code "E42"
        /// becomes "Timeout (E42)".
        /// </summary>
        private static string GetRegistryErrorText(
            string codePrefix,
            string message,
            string errorCode)
        {
            string detail = string.IsNullOrEmpty(errorCode)
                ? message
                : message + " (" + errorCode + ")";

            return codePrefix +
                Format("ComponentNumberRegistryRequestFailed",
                    "The component number registry returned an error: {0}",
                    detail);
        }

        private static string? GetTextOrNull(string? value)
        {
            return string.IsNullOrWhiteSpace(value)
                ? null
                : value!.Trim();
        }

        /// <summary>
        /// Formats the text from LocalizationText.Common with the current culture.
        /// </summary>
        private static string Format(
            string key,
            string fallback,
            params object?[] values)
        {
            return string.Format(
                CultureInfo.CurrentCulture,
                LocalizationText.Common(key, fallback),
                values);
        }

        private static void ReportProgress(
            IProgress<string>? progress,
            string message)
        {
            if (progress != null)
            {
                progress.Report(message);
            }
        }

        /// <summary>
        /// RalrotoId starts as the candidate's normalized id. It is set later, after a write, and
        /// an empty value means no id yet.
        /// </summary>
        private sealed class PendingNumber
        {
            public PendingNumber(ComponentNumberCandidate candidate)
            {
                Candidate = candidate;
                RalrotoId = RalrotoIdPropertyService.NormalizeRalrotoId(
                    candidate.RalrotoId);
            }

            public ComponentNumberCandidate Candidate { get; private set; }

            /// <summary>
            /// SetRalrotoId assigns this after a write, and SetRalrotoIdsAsync and GetOwnerKey both
            /// read it.
            /// </summary>
            public string RalrotoId { get; set; }
        }

        /// <summary>
        /// Collects one run's write outcome, which SetWriteResult then merges into the report.
        /// </summary>
        private sealed class RalrotoIdWriteResult
        {
            public List<string> Errors { get; private set; } =
                new List<string>();

            public List<PendingNumber> Failed { get; private set; } =
                new List<PendingNumber>();

            /// <summary>
            /// Keys are normalized paths compared without regard to case, and a "" value marks a
            /// file whose write failed.
            /// </summary>
            public Dictionary<string, string> RalrotoIdsByPath
            {
                get;
                private set;
            } = new Dictionary<string, string>(
                StringComparer.OrdinalIgnoreCase);

            public int WrittenCount { get; set; }

            public bool IsCancelled { get; set; }

            public static RalrotoIdWriteResult CreateFailed(
                IEnumerable<PendingNumber> items,
                string error)
            {
                RalrotoIdWriteResult result = new RalrotoIdWriteResult
                {
                    Errors = { error }
                };

                result.Failed.AddRange(items);
                return result;
            }

            /// <summary>
            /// Lists no failed items, so unwritten items are dropped without a write_failed entry.
            /// </summary>
            public static RalrotoIdWriteResult CreateCancelled()
            {
                return new RalrotoIdWriteResult { IsCancelled = true };
            }
        }
    }
}
