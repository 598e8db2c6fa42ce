/*
 * Decides how a store item relates to the installed add-ins. GetState looks up the installed
 * record with the same id, ignoring case. It reports NotInstalled when there is no record or the
 * record is pending removal, and Installed for external, pending-update or manifest-less records.
 * It reports UpdateAvailable only when the catalog version is newer than the manifest version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ralroto.Models.AddIns;

namespace ralroto.Services.AddIns
{
    internal static class AddInStoreStateService
    {
        public static AddInStoreItemState GetState(AddInStoreItem item,
            IEnumerable<AddInRecord> installed)
        {
            AddInRecord record = FindRecord(item, installed);
            if (record == null || record.IsPendingRemoval)
                return AddInStoreItemState.NotInstalled;
            if (record.IsExternal || record.IsPendingUpdate || record.Manifest == null)
                return AddInStoreItemState.Installed;
            // IsNewer returns false when either version fails to parse, so an unparsable catalog
            // version shows the item as Installed rather than offering an update.
            return IsNewer(item.Version, record.Manifest.Version)
                ? AddInStoreItemState.UpdateAvailable
                : AddInStoreItemState.Installed;
        }

        public static string GetInstalledVersion(AddInStoreItem item,
            IEnumerable<AddInRecord> installed)
        {
            AddInRecord record = FindRecord(item, installed);
            // Returns "" when nothing is installed under the id or the record has no manifest.
            return record?.Manifest?.Version ?? "";
        }

        internal static bool IsNewer(string candidate, string current)
        {
            return AddInManifestReader.TryParseVersion(candidate, out Version candidateVersion)
                && AddInManifestReader.TryParseVersion(current, out Version currentVersion)
                && AddInValidationService.GetComparableVersion(candidateVersion)
                    > AddInValidationService.GetComparableVersion(currentVersion);
        }

        private static AddInRecord FindRecord(AddInStoreItem item,
            IEnumerable<AddInRecord> installed)
        {
            // If several records share the id, the first match wins. A null item, a null list or
            // null records yield no match.
            return item != null && installed != null
                ? installed.FirstOrDefault(record => record != null
                    && string.Equals(record.Id, item.Id,
                        StringComparison.OrdinalIgnoreCase))
                : null;
        }
    }
}
