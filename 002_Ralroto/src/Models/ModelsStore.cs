/*
 * Keeps the ordered rows of the main table, where one model key may fill several rows, along with
 * the first row of each key and the set of distinct model files. In flat mode only models is used.
 * ApplyTreeLayout enters tree mode, where treeRows runs parallel to models row by row and
 * flatOrder keeps the order that RestoreFlatOrder returns to. Mutating methods edit models and, in
 * tree mode, treeRows at the same index, then call Reindex so indexByKey and modelFiles match the
 * rows. An optional limit delegate caps how many distinct model files may be added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace ralroto.Models
{
    internal sealed class ModelsStore
    {
        /// <summary>
        /// Returns the maximum number of distinct model files; a missing delegate or a null result
        /// means no limit.
        /// </summary>
        private readonly Func<int?> getModelLimit;
        private readonly List<SWModelsData> models = new List<SWModelsData>();
        /// <summary>
        /// Maps a key to the first row holding it; later rows with the same key do not overwrite
        /// it.
        /// </summary>
        private readonly Dictionary<string, int> indexByKey = new Dictionary<string, int>(StringComparer.Ordinal);
        /// <summary>
        /// Distinct file keys of all rows, counted against the model limit.
        /// </summary>
        private readonly HashSet<string> modelFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Null in flat mode; otherwise one layout row per entry of models, at the same index.
        /// </summary>
        private List<MainTableTreeRow> treeRows;
        /// <summary>
        /// Flat-view order saved on entering tree mode; it is non-null whenever treeRows is, since
        /// ApplyTreeLayout sets it first.
        /// </summary>
        private List<SWModelsData> flatOrder;

        public ModelsStore()
            : this(null)
        {
        }

        public ModelsStore(Func<int?> getModelLimit)
        {
            this.getModelLimit = getModelLimit;
        }

        public int Count
        {
            get { return models.Count; }
        }

        public int ModelFileCount
        {
            get { return modelFiles.Count; }
        }

        public IReadOnlyList<SWModelsData> GetAll()
        {
            return models;
        }

        public SWModelsData GetByIndex(int index)
        {
            return index < 0 || index >= models.Count ? null : models[index];
        }

        public SWModelsData GetByKey(string key)
        {
            if (key == null) return null;

            int index;
            return indexByKey.TryGetValue(key, out index) ? models[index] : null;
        }

        public bool Add(SWModelsData model)
        {
            if (model == null || !CanAdd(model)) return false;

            models.Add(model);
            // The primary index must exist before AddTreeRow, which reads indexByKey for this key
            // and would throw without it.
            SetPrimaryIndex(model, models.Count - 1);
            modelFiles.Add(GetModelFileKey(model));
            AddTreeRow(models.Count - 1, model);
            return true;
        }

        public void Update(SWModelsData model)
        {
            if (model == null) return;
            // Only a key already in the store is updated, and every row sharing that key gets the
            // new object.
            if (!indexByKey.ContainsKey(model.GetKey())) return;

            List<int> rows = GetRowIndexes(model);
            foreach (int row in rows)
            {
                models[row] = model;
                if (treeRows != null)
                    treeRows[row].Model = model;
            }
            if (flatOrder != null)
                for (int i = 0; i < flatOrder.Count; i++)
                    if (flatOrder[i].GetKey() == model.GetKey()) flatOrder[i] = model;

            // The new object may carry a different path or file name, so the file set is rebuilt.
            Reindex();
        }

        public void Clear()
        {
            models.Clear();
            indexByKey.Clear();
            modelFiles.Clear();
            treeRows = null;
            flatOrder = null;
        }

        public void Reindex()
        {
            indexByKey.Clear();
            modelFiles.Clear();

            // Walking in row order makes the lowest row of each key its primary index.
            for (int i = 0; i < models.Count; i++)
            {
                SetPrimaryIndex(models[i], i);
                modelFiles.Add(GetModelFileKey(models[i]));
            }
        }

        public void Move(int fromIndex, int toIndex)
        {
            if (!IsValidIndex(fromIndex) || toIndex < 0 || toIndex >= models.Count || fromIndex == toIndex)
                return;

            SWModelsData model = models[fromIndex];
            models.RemoveAt(fromIndex);
            models.Insert(toIndex, model);
            if (treeRows != null)
            {
                // Diff-style row drag while keeping RALROTO's parent/repeat indentation.
                MainTableTreeRow row = treeRows[fromIndex];
                treeRows.RemoveAt(fromIndex);
                treeRows.Insert(toIndex, row);
            }
            Reindex();
        }

        public void SwapRows(int a, int b)
        {
            if (!IsValidIndex(a) || !IsValidIndex(b) || a == b) return;

            SWModelsData modelA = models[a];
            models[a] = models[b];
            models[b] = modelA;
            if (treeRows != null)
            {
                MainTableTreeRow row = treeRows[a];
                treeRows[a] = treeRows[b];
                treeRows[b] = row;
            }
            Reindex();
        }

        public void RemoveAt(int index)
        {
            if (!IsValidIndex(index)) return;

            SWModelsData model = models[index];
            models.RemoveAt(index);
            if (treeRows != null) treeRows.RemoveAt(index);
            Reindex();
            int primary;
            // If a copy of the removed key remains, its first row becomes primary and is shown as
            // an ordinary row, e.g. rows A, B, repeated A with row 0 removed leave B, A, and A's
            // repeat flag is cleared.
            if (treeRows != null && indexByKey.TryGetValue(model.GetKey(), out primary) && treeRows[primary].IsRepeated)
                treeRows[primary].IsRepeated = false;
            // The key leaves the flat order only when no row holds it any more.
            if (flatOrder != null && !indexByKey.ContainsKey(model.GetKey()))
                flatOrder.RemoveAll(item => item.GetKey() == model.GetKey());
        }

        public bool InsertAt(int index, SWModelsData model)
        {
            // index may equal Count, which appends.
            if (model == null || !CanAdd(model) || index < 0 || index > models.Count) return false;

            models.Insert(index, model);
            if (treeRows != null)
            {
                // The row is marked repeated whenever its key is already stored, wherever it
                // lands; indexByKey is read before Reindex, which would otherwise already contain
                // the new row.
                treeRows.Insert(index, new MainTableTreeRow(model, 0, indexByKey.ContainsKey(model.GetKey())));
                if (!indexByKey.ContainsKey(model.GetKey())) flatOrder.Add(model);
            }
            Reindex();
            return true;
        }

        public void SortBy(Comparison<SWModelsData> comparison)
        {
            // Sorting is a flat-view action. In tree view the filter controls hierarchy limit instead.
            if (comparison == null || treeRows != null) return;

            // List.Sort is not stable, so rows that compare equal may change their relative order.
            models.Sort(comparison);
            Reindex();
        }

        public bool IsTreeLayout { get { return treeRows != null; } }
        public int TreeDepth { get { int depth = 0; if (treeRows != null) foreach (MainTableTreeRow row in treeRows) depth = Math.Max(depth, row.Level); return depth; } }

        public void ApplyTreeLayout(IReadOnlyList<MainTableTreeRow> rows)
        {
            if (rows == null) return;
            // The flat order is saved only on the first entry, so applying another tree layout
            // keeps the order from before tree mode.
            if (flatOrder == null) flatOrder = new List<SWModelsData>(models);
            models.Clear();
            // The caller's rows are copied into a new list, and models is rebuilt to follow them.
            treeRows = new List<MainTableTreeRow>(rows);
            foreach (MainTableTreeRow row in treeRows) models.Add(row.Model);
            Reindex();
        }

        public void RestoreFlatOrder()
        {
            if (treeRows == null) return;
            // E.g. saved order A, B, C with tree rows C, A, A, D after B was removed gives A, C,
            // D; repeated rows collapse to one.
            List<SWModelsData> restored = new List<SWModelsData>();
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            // First pass keeps saved keys still present, each once.
            foreach (SWModelsData model in flatOrder)
                if (indexByKey.ContainsKey(model.GetKey()) && seen.Add(model.GetKey())) restored.Add(model);
            foreach (SWModelsData model in models)
                if (seen.Add(model.GetKey())) restored.Add(model); // Keep drag-inserted rows when leaving tree view.
            models.Clear();
            models.AddRange(restored);
            treeRows = null; flatOrder = null;
            Reindex();
        }

        public IReadOnlyList<SWModelsData> GetFlatModels()
        {
            // In tree mode this is the saved flat order, not the tree rows.
            return flatOrder ?? models;
        }

        public MainTableTreeRow GetTreeRow(int index)
        {
            return treeRows == null || index < 0 || index >= treeRows.Count ? null : treeRows[index];
        }

        public IReadOnlyList<MainTableTreeRow> GetTreeRows()
        {
            IReadOnlyList<MainTableTreeRow> rows = treeRows;
            // Flat mode gives an empty list rather than null.
            return rows ?? new MainTableTreeRow[0];
        }

        public bool IsRepeatedRow(int index)
        {
            MainTableTreeRow row = GetTreeRow(index);
            return row != null && row.IsRepeated;
        }

        public int GetPrimaryIndex(SWModelsData model)
        {
            int index;
            return model != null && indexByKey.TryGetValue(model.GetKey(), out index) ? index : -1;
        }

        public List<int> GetRowIndexes(SWModelsData model)
        {
            List<int> rows = new List<int>();
            if (model == null) return rows;

            string key = model.GetKey();
            for (int i = 0; i < models.Count; i++)
                if (models[i].GetKey() == key)
                    rows.Add(i);
            return rows;
        }

        public IEnumerable<SWModelsData> GetPrimaryModels()
        {
            for (int i = 0; i < models.Count; i++)
                if (!IsRepeatedRow(i))
                    yield return models[i];
        }

        private void AddTreeRow(int index, SWModelsData model)
        {
            if (treeRows == null) return;

            // True when an earlier row already holds this key.
            bool isRepeated = indexByKey[model.GetKey()] != index;
            treeRows.Add(new MainTableTreeRow(model, 0, isRepeated));
            if (!isRepeated) flatOrder.Add(model);
        }

        private void SetPrimaryIndex(SWModelsData model, int index)
        {
            string key = model.GetKey();
            if (!indexByKey.ContainsKey(key))
                indexByKey[key] = index;
        }

        private bool IsValidIndex(int index)
        {
            return index >= 0 && index < models.Count;
        }

        private bool CanAdd(SWModelsData model)
        {
            string modelFile = GetModelFileKey(model);
            int? modelLimit = getModelLimit == null ? null : getModelLimit();
            // A model whose file is already counted is always accepted; otherwise the count must
            // stay under the limit, e.g. with limit 3 a new file is accepted while 2 are loaded
            // and rejected at 3.
            return modelFiles.Contains(modelFile) || !modelLimit.HasValue || modelFiles.Count < modelLimit.Value;
        }

        private static string GetModelFileKey(SWModelsData model)
        {
            // Null parts become empty before combining, so Path.Combine never sees null.
            return Path.Combine(model.path ?? "", model.file_name_first_load ?? "").Trim();
        }
    }
}
