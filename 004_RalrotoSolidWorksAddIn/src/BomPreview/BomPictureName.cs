/*
 * Builds and parses the feature names of BOM pictures in the form Prefix + slotId + "_" +
 * imageCode. A slotId is tableId + "_" + rowHash, with "-n" appended for repeated rows. Table ids
 * and row hashes come from StableHash, which takes a truncated lowercase hex SHA-1, so the same
 * inputs give the same names in every session. These names let a picture be matched back to its
 * table, row and image using only its feature name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Ralroto.SolidWorksAddIn.BomPreview
{
    /// <summary>
    /// SOLIDWORKS の表示名だけで参照する BOM 画像名を直列化します。
    /// </summary>
    internal static class BomPictureName
    {
        public const string Prefix = "RALROTO_BOMIMG_";
        private const char Separator = '_';
        private const char RepeatSeparator = '-';
        private const int TableIdLength = 6;
        private const int RowIdLength = 8;

        /// <summary>BOM 固有の表示名から表識別子を作ります。</summary>
        public static string GetTableId(string bomFeatureName)
        {
            // 6 hex characters from the BOM feature name.
            return StableHash.Get(bomFeatureName, TableIdLength);
        }

        /// <summary>この表識別子に属する画像名の長い共通部分を返します。</summary>
        public static string GetTablePrefix(string tableId)
        {
            // Example: table id "a1b2c3" gives "RALROTO_BOMIMG_a1b2c3_", which prefix filtering
            // can use to find only this table's pictures.
            return Prefix + tableId + Separator;
        }

        /// <summary>表行と画像コードから表示名の一部へ収まる識別子を作ります。</summary>
        public static string Create(string slotId, string imageCode)
        {
            return Prefix + slotId + Separator + imageCode;
        }

        /// <summary>表示名が RALROTO の BOM 画像なら識別子と現在のコードを返します。</summary>
        public static bool TryParse(string featureName, out string slotId, out string imageCode)
        {
            slotId = null;
            imageCode = null;
            if (featureName == null || !featureName.StartsWith(Prefix, StringComparison.Ordinal))
            {
                return false;
            }
            // The last underscore is used because the slotId itself contains an underscore between
            // table id and row hash. Example: "RALROTO_BOMIMG_a1b2c3_0f1e2d3c-1_9a8b7c6d" gives
            // slot "a1b2c3_0f1e2d3c-1" and code "9a8b7c6d".
            int separator = featureName.LastIndexOf(Separator);
            // Rejects a last underscore that is the one ending Prefix (index Prefix.Length - 1),
            // an empty slot (index Prefix.Length) and an empty image code (underscore at the end).
            if (separator <= Prefix.Length || separator == featureName.Length - 1)
            {
                return false;
            }
            slotId = featureName.Substring(Prefix.Length, separator - Prefix.Length);
            imageCode = featureName.Substring(separator + 1);
            return true;
        }

        /// <summary>BOM の親路と部品を安定した行照合キーにします。</summary>
        public static string CreateRowKey(string modelPath, string configuration, string parentPath)
        {
            // Path and parent path are lower-cased so they match regardless of case; the
            // configuration keeps its case. Nulls become empty parts.
            return (modelPath ?? string.Empty).ToLowerInvariant() + "|"
                + (configuration ?? string.Empty) + "|"
                + (parentPath ?? string.Empty).ToLowerInvariant();
        }

        /// <summary>重複行があっても一意になる表行識別子を作ります。</summary>
        public static List<string> CreateSlotIds(string tableId, IList<string> rowKeys)
        {
            Dictionary<string, int> counts = new Dictionary<string, int>(StringComparer.Ordinal);
            List<string> slotIds = new List<string>();
            foreach (string key in rowKeys)
            {
                string hash = StableHash.Get(key, RowIdLength);
                // seen stays 0 for a hash not met before.
                counts.TryGetValue(hash, out int seen);
                counts[hash] = seen + 1;
                // Example: keys A, B, A give hash(A), hash(B), hash(A)-1. Counting is by hash, so
                // two different keys whose 8-character hashes match are numbered the same way.
                string repeat = seen == 0 ? string.Empty : RepeatSeparator + seen.ToString();
                slotIds.Add(tableId + Separator + hash + repeat);
            }
            return slotIds;
        }
    }

    internal static class StableHash
    {
        /// <summary>SHA-1 先頭文字列を作るため、実行間で同じ値になります。</summary>
        public static string Get(string text, int length)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                // Null text is hashed as an empty string.
                byte[] bytes = sha1.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
                StringBuilder builder = new StringBuilder(bytes.Length * 2);
                foreach (byte value in bytes)
                {
                    builder.Append(value.ToString("x2"));
                }
                // A SHA-1 gives 40 hex characters, so longer requests are capped at 40.
                return builder.ToString(0, Math.Min(length, builder.Length));
            }
        }
    }
}
