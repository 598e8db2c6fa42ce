/*
 * Compares the pictures a BOM table should have (desired) with those found in the drawing
 * (existing). Each picture is described by slot id, image code and sheet name. The comparison
 * produces keep, create and delete lists of indexes into those two inputs. An existing picture is
 * kept only when its slot matches and both its image code and its sheet agree. Otherwise the row
 * is listed for creation and the old picture for deletion. Duplicate existing pictures for one
 * slot are always deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralroto.SolidWorksAddIn.BomPreview
{
    /// <summary>
    /// スロット識別子、画像コード、シート名を持つ画像の状態。
    /// </summary>
    internal sealed class BomPictureState
    {
        public BomPictureState(string slotId, string imageCode, string sheetName)
        {
            SlotId = slotId;
            ImageCode = imageCode;
            SheetName = sheetName;
        }

        public string SlotId { get; }
        public string ImageCode { get; }
        public string SheetName { get; }
    }

    /// <summary>
    /// 表行に対応する画像を保持、作成、削除するだけに分類します。
    /// </summary>
    internal sealed class BomPicturePlan
    {
        private BomPicturePlan()
        {
            // The lists start empty and are filled only through Create.
            Kept = new List<KeyValuePair<int, int>>();
            Created = new List<int>();
            Deleted = new List<int>();
        }

        /// <summary>desired のインデックスと existing のインデックスの保持ペア。</summary>
        public List<KeyValuePair<int, int>> Kept { get; }
        /// <summary>desired 上でまだ画像がない行番号。</summary>
        public List<int> Created { get; }
        /// <summary>図面に残してはいけない既存側のインデックス。</summary>
        public List<int> Deleted { get; }

        /// <summary>同一スロットの現在コード一致などから最小操作計画を作るだけです。</summary>
        public static BomPicturePlan Create(
            IList<BomPictureState> desired,
            IList<BomPictureState> existing)
        {
            BomPicturePlan plan = new BomPicturePlan();
            // Runs before the matching loop, so duplicate slots are already in Deleted.
            Dictionary<string, int> bySlot = plan.IndexExisting(existing);
            HashSet<int> used = new HashSet<int>();
            for (int index = 0; index < desired.Count; index++)
            {
                // Only the first existing picture of each slot is a candidate.
                if (bySlot.TryGetValue(desired[index].SlotId, out int found) &&
                    IsSamePicture(desired[index], existing[found]))
                {
                    plan.Kept.Add(new KeyValuePair<int, int>(index, found));
                    used.Add(found);
                    continue;
                }
                // Example: desired slot S with code X and existing slot S with code Y gives a
                // create for this row; the existing index stays unused and is deleted later.
                plan.Created.Add(index);
            }
            // Leaves Deleted sorted in ascending index order.
            plan.AddUnusedToDeleted(bySlot, used);
            return plan;
        }

        /// <summary>作成に失敗した行は、同じスロットとシートの既存画像の状態に置き換えます。</summary>
        public static List<BomPictureState> KeepExistingForFailed(
            IList<BomPictureState> desired,
            IList<BomPictureState> existing,
            IEnumerable<int> failedIndexes)
        {
            // Works on a copy, so the desired list passed in is not changed.
            List<BomPictureState> safe = new List<BomPictureState>(desired);
            foreach (int index in failedIndexes)
            {
                // The slot is compared ordinally and the sheet ignoring case. The first match
                // wins, and a failed row with no match on the same sheet keeps its desired state.
                BomPictureState current = existing.FirstOrDefault(state =>
                    state.SlotId == desired[index].SlotId &&
                    string.Equals(state.SheetName, desired[index].SheetName, StringComparison.OrdinalIgnoreCase));
                if (current != null)
                {
                    safe[index] = current;
                }
            }
            return safe;
        }

        /// <summary>既存画像を SlotId で引けるようにし、重複分は削除対象に入れます。</summary>
        private Dictionary<string, int> IndexExisting(IList<BomPictureState> existing)
        {
            Dictionary<string, int> bySlot = new Dictionary<string, int>(StringComparer.Ordinal);
            for (int index = 0; index < existing.Count; index++)
            {
                // The first occurrence of a slot is indexed; every later one goes straight to
                // Deleted.
                if (bySlot.ContainsKey(existing[index].SlotId))
                {
                    Deleted.Add(index);
                    continue;
                }
                bySlot.Add(existing[index].SlotId, index);
            }
            return bySlot;
        }

        /// <summary>使われなかった同 BOM 画像を削除対象に入れます。</summary>
        private void AddUnusedToDeleted(
            Dictionary<string, int> existingBySlot,
            HashSet<int> used)
        {
            // Duplicates never entered the dictionary, so none is added twice.
            foreach (int index in existingBySlot.Values)
            {
                if (!used.Contains(index))
                {
                    Deleted.Add(index);
                }
            }
            // The sort also orders the duplicate indexes added earlier.
            Deleted.Sort();
        }

        private static bool IsSamePicture(BomPictureState desired, BomPictureState existing)
        {
            // Image codes must match exactly; sheet names match ignoring case.
            return string.Equals(desired.ImageCode, existing.ImageCode, StringComparison.Ordinal)
                && string.Equals(desired.SheetName, existing.SheetName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
