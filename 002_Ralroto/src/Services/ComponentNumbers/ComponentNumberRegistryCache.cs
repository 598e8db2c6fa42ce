/*
 * Keeps a process-wide in-memory copy of every component number record in one registry scope and
 * answers per-number sync marks from it. A refresh pages through the API client until it gets a
 * short page or reaches the reported total, then swaps in an immutable snapshot that includes an
 * index keyed by number. A version counter, incremented by every refresh and every Clear, makes a
 * refresh that is overtaken by a newer one or by a clear discard its result. A session change
 * clears the cache, and Changed is raised outside the lock after a snapshot swap, a clear, or a
 * change of highlight project.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ralroto.Models.Chat;
using ralroto.Models.ComponentNumbers;
using ralroto.Services.Account;
using ralroto.Services.Chat;

namespace ralroto.Services.ComponentNumbers
{
    internal sealed class ComponentNumberRegistryCache
    {
        /// <summary>
        /// Used both as the request limit and as the short-page test that ends paging.
        /// </summary>
        public const int PageSize = 2000;
        private static readonly ComponentNumberRegistryCache InstanceValue =
            new ComponentNumberRegistryCache();

        private readonly ComponentNumberApiClient apiClient = new ComponentNumberApiClient();
        private readonly object syncRoot = new object();
        /// <summary>
        /// Replaced as a whole and never changed in place, so a reader can use the reference it
        /// fetched under the lock after releasing the lock.
        /// </summary>
        private RegistrySnapshot snapshot = RegistrySnapshot.Empty;
        private string highlightProject;
        /// <summary>
        /// Increments on every BeginRefresh and Clear; a refresh may store its result only if the
        /// counter still holds the value it took at its start.
        /// </summary>
        private int refreshVersion;

        private ComponentNumberRegistryCache()
        {
            // Any sign-in, sign-out or account switch discards cached records, so data from one
            // account is not shown under another.
            AccountSessionService.Current.SessionChanged += delegate(object sender, EventArgs e)
            {
                Clear();
            };
        }

        public static ComponentNumberRegistryCache Current
        {
            get { return InstanceValue; }
        }

        public event EventHandler Changed;

        public ComponentNumberScope Scope
        {
            get { return GetSnapshot().Scope; }
        }

        public IReadOnlyList<ComponentNumberRecord> Records
        {
            get { return GetSnapshot().Records; }
        }

        public bool HasData
        {
            // Only RegistrySnapshot.Empty has a null scope, so this is false before the first
            // successful refresh and after any clear.
            get { return Scope != null; }
        }
        public string HighlightProject
        {
            get
            {
                lock (syncRoot)
                {
                    return highlightProject;
                }
            }
        }

        /// <summary>
        /// Blank input becomes null and other input is trimmed; Changed fires only if the value
        /// really changes under ordinal comparison, so setting " A " when "A" is stored raises
        /// nothing.
        /// </summary>
        public void SetHighlightProject(string project)
        {
            string normalized = string.IsNullOrWhiteSpace(project)
                ? null
                : project.Trim();
            lock (syncRoot)
            {
                if (string.Equals(highlightProject, normalized, StringComparison.Ordinal))
                {
                    return;
                }

                highlightProject = normalized;
            }

            RaiseChanged();
        }

        public ComponentNumberSyncMark GetMark(string number, string ralrotoId)
        {
            // Uses the current highlight project as the project for the sync evaluation.
            return GetMark(number, ralrotoId, HighlightProject);
        }

        public ComponentNumberSyncMark GetMark(string number, string ralrotoId, string project)
        {
            // The snapshot is captured once, so the scope check and the index lookup see the same
            // data even if a refresh swaps it meanwhile.
            RegistrySnapshot current = GetSnapshot();
            List<ComponentNumberRecord> records;
            // With no loaded scope, or no records under this number's key, the result is the empty
            // mark and the evaluator is not called.
            if (current.Scope == null
                || !current.RecordsByNumber.TryGetValue(
                    ComponentNumberSyncEvaluator.GetNumberKey(number),
                    out records))
            {
                return ComponentNumberSyncMark.Empty;
            }

            return ComponentNumberSyncEvaluator.Evaluate(
                records,
                number,
                ralrotoId,
                project);
        }

        public async Task<ChatOperationResult<bool>> RefreshAsync(
            ComponentNumberScope scope,
            CancellationToken cancellationToken)
        {
            // A null scope clears the cache and reports success with no change.
            if (scope == null)
            {
                Clear();
                return ChatOperationResult<bool>.Success(false);
            }

            // The version is taken before loading, so a Clear or another refresh that starts
            // during the await makes TrySetSnapshot reject this result.
            int version = BeginRefresh();
            ChatOperationResult<List<ComponentNumberRecord>> loadResult =
                await LoadAllRecordsAsync(scope, cancellationToken);
            if (!loadResult.IsSuccessful)
            {
                // On failure, cached data from a different scope is dropped, while data for the
                // same scope stays in place.
                ClearOtherScope(scope, version);
                return ChatOperationResult<bool>.Failure(
                    loadResult.ErrorMessage,
                    loadResult.ErrorCode);
            }

            // Changed is false when a newer refresh or clear has overtaken this one; the result
            // then reports success but no change, and no event fires.
            bool changed = TrySetSnapshot(
                version,
                new RegistrySnapshot(scope, loadResult.Value));
            if (changed)
            {
                RaiseChanged();
            }

            return ChatOperationResult<bool>.Success(changed);
        }

        public async Task<ChatOperationResult<bool>> RefreshWorkingAccountAsync(
            CancellationToken cancellationToken)
        {
            // Without sign-in or a linked model or drawing property, it returns success with no
            // change and leaves the cache untouched.
            if (!AccountSessionService.Current.IsSignedIn() || !IsAnyPropertyLinked())
            {
                return ChatOperationResult<bool>.Success(false);
            }

            ChatOperationResult<List<ComponentNumberScope>> scopesResult =
                await apiClient.GetScopesAsync(cancellationToken);
            if (!scopesResult.IsSuccessful)
            {
                return ChatOperationResult<bool>.Failure(
                    scopesResult.ErrorMessage,
                    scopesResult.ErrorCode);
            }

            // The preferred scope key comes from the working account's credit source and is passed
            // to GetPreferred along with the server's scope list.
            string preferredKey = ComponentNumberScope.GetKey(
                WorkingAccountService.Current.GetCreditSource());
            ComponentNumberScope scope = ComponentNumberScope.GetPreferred(
                scopesResult.Value,
                preferredKey);
            // A scope without read permission does not trigger a refresh; the existing cache is
            // kept and success with no change is returned.
            if (scope == null || scope.Permissions == null || !scope.Permissions.CanRead)
            {
                return ChatOperationResult<bool>.Success(false);
            }

            return await RefreshAsync(scope, cancellationToken);
        }
        private static bool IsAnyPropertyLinked()
        {
            ComponentNumberPropertyLink link =
                ComponentNumberSettingsService.GetPropertyLink();
            return link.IsModelLinked || link.IsDrawingLinked;
        }

        public void Clear()
        {
            lock (syncRoot)
            {
                // Bumping the version makes any refresh still loading discard its result.
                refreshVersion++;
                snapshot = RegistrySnapshot.Empty;
            }

            RaiseChanged();
        }

        /// <summary>
        /// The offset is the number of records loaded so far. With a total of 4500, requests at
        /// offsets 0, 2000 and 4000 return 2000, 2000 and 500 records, and the short last page
        /// stops the loop; with a total of 4000, the loop stops after the second page because the
        /// count reaches the total.
        /// </summary>
        private async Task<ChatOperationResult<List<ComponentNumberRecord>>> LoadAllRecordsAsync(
            ComponentNumberScope scope,
            CancellationToken cancellationToken)
        {
            List<ComponentNumberRecord> records = new List<ComponentNumberRecord>();
            while (true)
            {
                ChatOperationResult<ComponentNumberListResult> page =
                    await apiClient.GetNumbersAsync(
                        scope,
                        null,
                        null,
                        PageSize,
                        records.Count,
                        cancellationToken);
                // A failure on any page discards the pages already loaded.
                if (!page.IsSuccessful)
                {
                    return ChatOperationResult<List<ComponentNumberRecord>>.Failure(
                        page.ErrorMessage,
                        page.ErrorCode);
                }

                // A missing Numbers list counts as an empty page, and because 0 is less than
                // PageSize the loop ends.
                List<ComponentNumberRecord> pageRecords = page.Value.Numbers
                    ?? new List<ComponentNumberRecord>();
                records.AddRange(pageRecords);
                if (pageRecords.Count < PageSize || records.Count >= page.Value.Total)
                {
                    break;
                }
            }

            return ChatOperationResult<List<ComponentNumberRecord>>.Success(records);
        }

        private int BeginRefresh()
        {
            lock (syncRoot)
            {
                return ++refreshVersion;
            }
        }

        private bool TrySetSnapshot(int version, RegistrySnapshot value)
        {
            lock (syncRoot)
            {
                // A mismatch means a Clear or a newer refresh ran since BeginRefresh, so the older
                // result is dropped.
                if (version != refreshVersion)
                {
                    return false;
                }

                snapshot = value;
                return true;
            }
        }

        private void ClearOtherScope(ComponentNumberScope scope, int version)
        {
            bool changed;
            lock (syncRoot)
            {
                // Clears only when this refresh is still current and the cached scope is a
                // different scope, compared by Key.
                changed = version == refreshVersion
                    && snapshot.Scope != null
                    && snapshot.Scope.Key != scope.Key;
                if (changed)
                {
                    snapshot = RegistrySnapshot.Empty;
                }
            }

            if (changed)
            {
                RaiseChanged();
            }
        }

        private void RaiseChanged()
        {
            // Copying the handler to a local keeps an unsubscribe between the check and the call
            // from causing a null call; handlers run on the calling thread.
            EventHandler handler = Changed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private RegistrySnapshot GetSnapshot()
        {
            lock (syncRoot)
            {
                return snapshot;
            }
        }

        /// <summary>
        /// An immutable pairing of a scope, its records and a number index, built once so readers
        /// never see a half-updated state.
        /// </summary>
        private sealed class RegistrySnapshot
        {
            public static readonly RegistrySnapshot Empty = new RegistrySnapshot(
                null,
                new List<ComponentNumberRecord>());

            public RegistrySnapshot(
                ComponentNumberScope scope,
                List<ComponentNumberRecord> records)
            {
                Scope = scope;
                // AsReadOnly wraps the loaded list instead of copying it, and the list is not used
                // elsewhere after construction.
                Records = records.AsReadOnly();
                RecordsByNumber = CreateNumberIndex(records);
            }

            public ComponentNumberScope Scope { get; private set; }
            public IReadOnlyList<ComponentNumberRecord> Records { get; private set; }
            public Dictionary<string, List<ComponentNumberRecord>> RecordsByNumber
            {
                get; private set;
            }

            /// <summary>
            /// Records are grouped by GetNumberKey of their number with ordinal keys; a null record
            /// is passed as an empty number, and any record whose key comes out empty is left out
            /// of the index, though it stays in Records.
            /// </summary>
            private static Dictionary<string, List<ComponentNumberRecord>> CreateNumberIndex(
                List<ComponentNumberRecord> records)
            {
                Dictionary<string, List<ComponentNumberRecord>> result =
                    new Dictionary<string, List<ComponentNumberRecord>>(
                        StringComparer.Ordinal);
                foreach (ComponentNumberRecord record in records)
                {
                    string key = ComponentNumberSyncEvaluator.GetNumberKey(
                        record == null ? "" : record.Number);
                    if (key.Length == 0)
                    {
                        continue;
                    }

                    List<ComponentNumberRecord> matches;
                    if (!result.TryGetValue(key, out matches))
                    {
                        matches = new List<ComponentNumberRecord>();
                        result.Add(key, matches);
                    }

                    // Records that share a key are collected in one list, in the order they were
                    // loaded, so GetMark passes every match to the evaluator.
                    matches.Add(record);
                }

                return result;
            }
        }
    }
}
