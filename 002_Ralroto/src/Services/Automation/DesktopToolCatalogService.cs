/*
 * Holds the process-wide desktop tool catalog, always restricted to the tool names the executor
 * supports. The constructor loads the bundled catalog, then the cached file merged over it, and
 * falls back to the bundled catalog if the file is missing or unreadable. RefreshAsync posts the
 * supported names to the backend, merges the reply over the bundled catalog, swaps the reference
 * under syncRoot and writes the cache. Merging keeps the bundled input schemas and confirmation
 * requirements in force. Readers only take a reference under the lock.
 */
namespace ralroto.Services.Automation
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using ralroto.Models.Chat;
    using ralroto.Services.Chat;

    /// <summary>
    /// Keeps the latest desktop tool catalog centrally. A fresh process starts
    /// with the bundled catalog and then tries the authenticated API catalog.
    /// </summary>
    internal sealed class DesktopToolCatalogService
    {
        private readonly object syncRoot = new object();
        /// <summary>
        /// Allows one refresh at a time, so backend requests and cache writes never overlap.
        /// </summary>
        private readonly SemaphoreSlim refreshGate = new SemaphoreSlim(1, 1);
        private readonly ChatApiClient apiClient = new ChatApiClient();
        /// <summary>
        /// Read once. Every catalog is filtered to these names, and the same list is sent to the
        /// backend.
        /// </summary>
        private readonly string[] names = ChatDesktopToolService.GetSupportedToolNames();
        private readonly AutomationCatalog bundled;
        private AutomationCatalog current;

        /// <summary>
        /// Lazy's default thread-safe mode runs the constructor, including its cache file read,
        /// only once.
        /// </summary>
        private static readonly Lazy<DesktopToolCatalogService> instance = new Lazy<DesktopToolCatalogService>(() => new DesktopToolCatalogService());

        /// <summary>Gets the application's desktop tool catalog owner.</summary>
        public static DesktopToolCatalogService Current
        {
            get { return instance.Value; }
        }

        private DesktopToolCatalogService()
        {
            this.bundled = AutomationCatalog.Filter(AutomationCatalog.LoadBundled().Data, this.names);
            // Disk access happens on first use of Current, not at application start.
            this.current = this.LoadCached();
        }

        /// <summary>Returns the current immutable presentation and definition catalog.</summary>
        public AutomationCatalog GetCatalog()
        {
            lock (this.syncRoot)
            {
                return this.current;
            }
        }

        /// <summary>Refreshes only the advertised desktop tools from the backend.</summary>
        public async Task RefreshAsync(ChatLoginSession session, CancellationToken token)
        {
            // Returns before taking the gate, so there is nothing to release.
            if (session == null || !session.IsValid())
            {
                return;
            }

            // If the wait is cancelled it throws before the try block, so the finally never
            // releases a slot that was not taken.
            await this.refreshGate.WaitAsync(token).ConfigureAwait(false);
            try
            {
                ChatApiResult result = await this.apiClient.PostAsync(
                    "chat/desktop-tool-catalog",
                    session.AccessToken,
                    new { tools = this.names },
                    token).ConfigureAwait(false);
                // On failure the current catalog and the cache stay untouched.
                if (!result.IsSuccessful)
                {
                    return;
                }

                // The merge runs outside syncRoot, so readers are blocked only for the reference
                // swap.
                AutomationCatalog updated = this.MergeWithBundled(result.Data);
                lock (this.syncRoot)
                {
                    this.current = updated;
                }
                // The swap happens before the save, so a save failure caught below still leaves
                // the new catalog in memory.
                SaveCache(updated);
            }
            catch (Exception exception) when (IsCatalogException(exception))
            {
                // Only the types listed in IsCatalogException are caught.
                // OperationCanceledException is not among them, so cancellation reaches the
                // caller.
                System.Diagnostics.Trace.TraceWarning(
                    "[DESKCAT-001] Could not refresh the desktop tool catalog: " +
                    exception.GetType().Name);
            }
            finally
            {
                refreshGate.Release();
            }
        }

        private AutomationCatalog LoadCached()
        {
            try
            {
                string path = GetCachePath();
                return File.Exists(path)
                    ? this.MergeWithBundled(AutomationJson.Parse(File.ReadAllText(path)))
                    : this.bundled;
            }
            catch (Exception exception) when (IsCatalogException(exception))
            {
                System.Diagnostics.Trace.TraceWarning(
                    "[DESKCAT-002] Using the bundled desktop catalog: " +
                    exception.GetType().Name);
                return this.bundled;
            }
        }

        private AutomationCatalog MergeWithBundled(Dictionary<string, object> data)
        {
            AutomationCatalog remote = AutomationCatalog.Filter(data, this.names);
            // Starting from the bundled tools keeps every tool that the remote reply omits.
            Dictionary<string, Dictionary<string, object>> tools =
                new Dictionary<string, Dictionary<string, object>>(this.bundled.Tools, StringComparer.Ordinal);
            foreach (KeyValuePair<string, Dictionary<string, object>> pair in remote.Tools)
            {
                Dictionary<string, object> tool = new Dictionary<string, object>(pair.Value);
                Dictionary<string, object> fallback;
                // Schemas are compared as serialized JSON text. On any difference the whole
                // bundled definition replaces the remote one, not just its schema.
                if (this.bundled.Tools.TryGetValue(pair.Key, out fallback) &&
                    AutomationJson.Serialize(fallback["input_schema"]) != AutomationJson.Serialize(tool["input_schema"]))
                {
                    // A stale chat catalog cannot change schemas used by the UI.
                    tool = new Dictionary<string, object>(fallback);
                }
                Dictionary<string, object> bundledTool;
                // A remote entry can add a confirmation requirement but never remove one that the
                // bundled definition sets.
                if (this.bundled.Tools.TryGetValue(pair.Key, out bundledTool) &&
                    JsonObjectReader.GetBool(bundledTool, "requires_confirmation"))
                {
                    // This is an execution safety invariant, not ranking metadata.
                    tool["requires_confirmation"] = true;
                    tool["confirmation_policy"] = "required";
                }
                tools[pair.Key] = tool;
            }
            // Categories are grouped by code and the last one wins. Bundled [a, b] plus remote
            // [b', c] gives [a, b', c], because GroupBy keeps the order in which codes first
            // appear.
            object[] categories = JsonObjectReader.GetObjectList(this.bundled.Data, "categories")
                .Concat(JsonObjectReader.GetObjectList(remote.Data, "categories"))
                .GroupBy(category => JsonObjectReader.GetString(category, "code"))
                .Select(group => group.Last())
                .ToArray();
            return AutomationCatalog.Filter(new Dictionary<string, object>
            {
                { "schema_version", 1 },
                { "categories", categories },
                { "tools", tools.Values.ToArray() }
            }, this.names);
        }

        private static void SaveCache(AutomationCatalog catalog)
        {
            string path = GetCachePath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A unique temporary name keeps parallel writers from colliding, and readers never see
            // a half-written cache.
            string temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                File.WriteAllText(temporary, AutomationJson.Serialize(catalog.Data));
                if (File.Exists(path))
                {
                    // The passed null means no backup file is kept.
                    File.Replace(temporary, path, null);
                }
                else
                {
                    File.Move(temporary, path);
                }
            }
            finally
            {
                // The temporary file is still there only if the write, replace or move failed, so
                // it is removed.
                if (File.Exists(temporary))
                {
                    File.Delete(temporary);
                }
            }
        }

        private static string GetCachePath()
        {
            // The cache path is per user under local application data.
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "RALROTO",
                "Automation",
                "desktop-tool-catalog.json");
        }

        private static bool IsCatalogException(Exception exception)
        {
            return exception is IOException ||
                   exception is UnauthorizedAccessException ||
                   exception is ArgumentException ||
                   exception is InvalidOperationException;
        }
    }
}
